/// <summary>
/// Internal choice between transparent and additive blending, values 0 and 1.
/// </summary>
internal enum BlendMode
{
    Transparent,
    Additive
}
