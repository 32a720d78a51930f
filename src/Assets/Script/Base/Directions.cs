/// <summary>
/// Cardinal directions
/// </summary>
public enum Directions
{
    /// <summary>
    /// Up is 0. Unity stores the number, so keep this order.
    /// </summary>
    Up,
    Down,
    Left,
    Right
}
