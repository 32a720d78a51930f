/// <summary>
/// Internal axis mask choice: X, Y, or both, values 0 to 2.
/// </summary>
internal enum MaterialWindMask
{
    X,
    Y,
    XY
}
