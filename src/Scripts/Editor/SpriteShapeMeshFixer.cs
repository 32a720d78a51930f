/*
 * Holds inspector references to a sprite shape controller and renderer; its ApplySettings button
 * has an empty body.
 */
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.U2D;

public class SpriteShapeMeshFixer : MonoBehaviour
{
    [SerializeField] private SpriteShapeController shapeController;
    [SerializeField] private SpriteShapeRenderer shapeRenderer;

    [Button]
    private void ApplySettings()
    {
    }
}
