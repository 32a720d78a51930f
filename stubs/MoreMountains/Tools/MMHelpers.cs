// Stand-in for MoreMountains Tools' small helpers that the game calls: MMMaths, MMLists, MMLayers, MMGetComponentNoAlloc.
using System.Collections.Generic;
using UnityEngine;

namespace MoreMountains.Tools
{
    public static class MMMaths
    {
        // Maps x from the range [a, b] to the range [c, d] (no clamping).
        public static float Remap(float x, float a, float b, float c, float d)
        {
            if (Mathf.Approximately(a, b)) return c;
            return c + (x - a) / (b - a) * (d - c);
        }

        // A roll of a dice with the given number of sides: 1 to numberOfSides.
        public static int RollADice(int numberOfSides) => Random.Range(1, numberOfSides + 1);

        // The clockwise angle in degrees (0 to 360) that turns vectorA onto vectorB.
        public static float AngleBetween(Vector2 vectorA, Vector2 vectorB)
        {
            float counterClockwise = Mathf.Atan2(vectorA.x * vectorB.y - vectorA.y * vectorB.x, vectorA.x * vectorB.x + vectorA.y * vectorB.y) * Mathf.Rad2Deg;
            float angle = -counterClockwise;
            if (angle < 0f) angle += 360f;
            return angle;
        }
    }

    public static class MMLists
    {
        // Shuffles the list in place (Fisher-Yates on Unity's random generator).
        public static void Shuffle<T>(this IList<T> list)
        {
            for (int i = list.Count - 1; i > 0; i--)
            {
                int j = Random.Range(0, i + 1);
                (list[i], list[j]) = (list[j], list[i]);
            }
        }
    }

    public static class MMLayers
    {
        public static bool LayerInLayerMask(int layer, LayerMask layerMask) => ((1 << layer) & layerMask.value) != 0;
    }

    public static class MMGameObjectExtensions
    {
        static readonly List<Component> buffer = new List<Component>();

        public static T MMGetComponentNoAlloc<T>(this GameObject gameObject) where T : Component
        {
            gameObject.GetComponents(buffer);
            T found = null;
            foreach (var c in buffer)
                if (c is T t) { found = t; break; }
            buffer.Clear();
            return found;
        }
    }
}
