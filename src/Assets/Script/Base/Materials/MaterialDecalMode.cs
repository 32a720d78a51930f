/// <summary>
/// Internal decal blend choice: overlay, multiply, additive or alpha, values 0 to 3.
/// </summary>
internal enum MaterialDecalMode
{
    Overlay,
    Multiply,
    Additive,
    Alpha
}
