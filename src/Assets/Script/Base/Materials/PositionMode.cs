/// <summary>
/// Internal choice of world or local space, values 0 and 1.
/// </summary>
internal enum PositionMode
{
    World,
    Local
}
