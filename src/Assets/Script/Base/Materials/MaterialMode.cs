/// <summary>
/// Internal list of nine material kinds, numbered 0 to 8 in order.
/// </summary>
internal enum MaterialMode
{
    Base,
    Decals,
    Scroll,
    Wind,
    Deform,
    Mesh,
    Particle,
    Weapon,
    SimpleEnemy
}
