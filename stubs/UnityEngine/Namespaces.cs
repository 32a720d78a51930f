// Stand-in for Unity namespaces that the game's files name in a using line but take nothing from: an internal type
// is what declares each of them.

namespace UnityEngine.Animations
{
    internal static class NamespaceMarker { }
}

namespace UnityEngine.Assertions
{
    internal static class NamespaceMarker { }
}
