/// <summary>
/// Two refresh choices: on every read, or on read at an interval.
/// </summary>
public enum RefreshMode
{
    OnReadAlways,
    OnReadInterval
}
