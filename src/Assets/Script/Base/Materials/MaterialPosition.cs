/// <summary>
/// Internal choice of object or world space, values 0 and 1.
/// </summary>
internal enum MaterialPosition
{
    Object,
    World
}
