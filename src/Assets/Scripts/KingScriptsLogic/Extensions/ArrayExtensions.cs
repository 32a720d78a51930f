/*
 * Picks a uniformly random element; the integer Random.Range excludes its upper bound, so indices
 * run from 0 to length minus 1, and an empty collection throws.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class ArrayExtensions
{
    public static T RandomElement<T>(this T[] array)
    {
        return array[Random.Range(0, array.Length)];
    }

    public static T RandomElement<T>(this List<T> list)
    {
        return list[Random.Range(0, list.Count)];
    }

    public static T RandomElement<T>(this IEnumerable<T> source)
    {
        // Copies any other sequence into an array and uses the array overload.
        var arr = source.ToArray();
        return arr.RandomElement();
    }
}
