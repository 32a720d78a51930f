/*
 * Bitwise helpers that treat a LayerMask as a 32-bit set of layers.
 */
using UnityEngine;

public static class LayerMaskExtensions
{
    //check if a layermask contains anohter
    public static bool Match(this LayerMask layerMask, LayerMask otherLayerMask)
    {
        return (layerMask.value & otherLayerMask.value) != 0;
    }

    //check if a layermask contains a gameobject layer
    public static bool Match(this LayerMask layerMask, GameObject gameObject)
    {
        return ((layerMask.value & (1 << gameObject.layer)) != 0);
    }

    //check if a layermask contains a component layer
    public static bool Match(this LayerMask layerMask, Component component)
    {
        return ((layerMask.value & (1 << component.gameObject.layer)) != 0);
    }

    /// <summary>
    /// The ref receiver changes the caller's mask in place; Combine returns a new mask instead.
    /// </summary>
    public static void Add(this ref LayerMask layerMask, LayerMask addLayerMask)
    {
        layerMask.value |= addLayerMask;
    }

    public static void Subtract(this ref LayerMask layerMask, LayerMask subtractLayerMask)
    {
        layerMask.value &= ~subtractLayerMask;
    }

    public static LayerMask Combine(this LayerMask layerMask, LayerMask combineLayerMask)
    {
        return layerMask | combineLayerMask;
    }

    /// <summary>
    /// Returns the index of the highest set bit: mask 8 (binary 1000) shifts three times and gives
    /// 3, and masks 0 or 1 give 0.
    /// </summary>
    public static int GetLayerIndex(this LayerMask layerMask)
    {
        int maskValue = layerMask.value,
            layerNumber = 0;

        while (maskValue > 1)
        {
            maskValue = maskValue >> 1;
            layerNumber++;
        }
        return layerNumber;
    }

}
