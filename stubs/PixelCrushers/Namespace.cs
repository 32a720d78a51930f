// Stand-in for Pixel Crushers' common library (PixelCrushers): the game's files name the namespace in a using line but call nothing from it, so it only
// has to exist; an internal type is what declares it.
namespace PixelCrushers
{
    internal static class NamespaceMarker { }
}
