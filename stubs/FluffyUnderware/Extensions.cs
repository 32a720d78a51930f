// Stand-in for Curvy's FluffyUnderware.DevTools.Extensions: the extension methods that the game calls.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace FluffyUnderware.DevTools.Extensions
{
    public static class EnumerableExtensions
    {
        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (T item in source) action(item);
        }

        public static int IndexOf<T>(this T[] array, T item) => Array.IndexOf(array, item);

        // A copy of the array without the element at the index.
        public static T[] RemoveAt<T>(this T[] array, int index)
        {
            var list = new List<T>(array);
            list.RemoveAt(index);
            return list.ToArray();
        }
    }

    public static class UnityExtensions
    {
        // "#RRGGBB", as a rich-text colour tag takes it.
        public static string ToHtml(this Color color) =>
            "#" + Channel(color.r) + Channel(color.g) + Channel(color.b);

        static string Channel(float v) => Mathf.RoundToInt(Mathf.Clamp01(v) * 255f).ToString("X2");

        public static Vector2 ToVector2(this Vector3 v) => new Vector2(v.x, v.y);

        public static void Destroy(this GameObject gameObject) => UnityEngine.Object.Destroy(gameObject);
    }
}
