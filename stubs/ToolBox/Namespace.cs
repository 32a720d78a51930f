// Stand-in for ToolBox's pools (ToolBox.Pools): the game's files name the namespace in a using line but call nothing from it, so it only
// has to exist; an internal type is what declares it.
namespace ToolBox.Pools
{
    internal static class NamespaceMarker { }
}
