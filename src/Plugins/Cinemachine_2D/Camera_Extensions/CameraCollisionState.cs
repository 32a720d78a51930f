/*
 * Eight flags, one vertical and one horizontal for each camera corner, all false by default.
 */
namespace Com.LuisPedroFonseca.ProCamera2D
{
    public struct CameraCollisionState
    {
        public bool VTopLeft;
        public bool HTopLeft;

        public bool VTopRight;
        public bool HTopRight;

        public bool VBottomLeft;
        public bool HBottomLeft;

        public bool VBottomRight;
        public bool HBottomRight;
    }
}
