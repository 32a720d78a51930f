// Stand-in for Unity's UnityEngine.AI (navigation): the game's files name the namespace in a using line but call nothing from it, so it only
// has to exist; an internal type is what declares it.
namespace UnityEngine.AI
{
    internal static class NamespaceMarker { }
}
