/*
 * A persistent singleton type with no members beyond those it inherits.
 */
using MoreMountains.Tools;

public class MyNPToolkitCustomWrapper : PersistentSingleton<MyNPToolkitCustomWrapper>
{
}
