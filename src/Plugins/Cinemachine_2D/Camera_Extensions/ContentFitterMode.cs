/*
 * Fitting choices: keep aspect ratio, fixed width or fixed height, values 0 to 2.
 */
namespace Com.LuisPedroFonseca.ProCamera2D
{
    public enum ContentFitterMode
    {
        AspectRatio,
        FixedWidth,
        FixedHeight
    }
}
