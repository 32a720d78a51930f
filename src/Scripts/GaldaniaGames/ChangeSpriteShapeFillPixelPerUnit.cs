/*
 * Editor button that scales the fill pixels-per-unit of every SpriteShapeController in loaded
 * scenes whose shape is in the shapes list, logging each changed object's name.
 */
using System.Linq;
using MoreMountains.CorgiEngine;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.U2D;

public class ChangeSpriteShapeFillPixelPerUnit : MonoBehaviour
{
    [SerializeField] private SpriteShape[] shapes;
    [SerializeField] private float pixelPerUnitMultiplier;

    [Button()]
    private void SearchSpriteShape()
    {
        var shapeControllers = FindObjectsOfType<SpriteShapeController>();
        foreach (var shapeController in shapeControllers)
        {
            if (shapes.Contains(shapeController.spriteShape))
            {
                // This multiplies rather than sets, so pressing the button twice applies the
                // factor twice.
                shapeController.fillPixelsPerUnit *= pixelPerUnitMultiplier;
                Debug.Log(shapeController.gameObject.name);
            }
        }
    }
}
