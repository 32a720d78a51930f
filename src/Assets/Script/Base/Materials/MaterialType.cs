/// <summary>
/// Internal choice between linear and radial, values 0 and 1.
/// </summary>
internal enum MaterialType
{
    Linear,
    Radial
}
