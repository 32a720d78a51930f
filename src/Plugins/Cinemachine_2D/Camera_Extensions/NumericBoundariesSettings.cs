/*
 * Numeric boundary settings: a master switch plus a use flag and a float limit for each of four
 * sides; in a default struct every flag is false.
 */
using UnityEngine;

namespace Com.LuisPedroFonseca.ProCamera2D
{
    public struct NumericBoundariesSettings
    {
        public bool UseNumericBoundaries;
        public bool UseTopBoundary;

        public float TopBoundary;
        public bool UseBottomBoundary;

        public float BottomBoundary;
        public bool UseLeftBoundary;

        public float LeftBoundary;
        public bool UseRightBoundary;
        public float RightBoundary;
    }
}
