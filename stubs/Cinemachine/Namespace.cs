// Stand-in for Cinemachine: the game's files name the namespace in a using line but call nothing from it, so it only
// has to exist; an internal type is what declares it.
namespace Cinemachine
{
    internal static class NamespaceMarker { }
}
