/*
 * Declares a component with no fields or methods; it adds no behaviour.
 */
using UnityEngine;
using UnityEngine.U2D;

[System.Serializable]
public class SpriteShapeOptimizer : MonoBehaviour
{
    
}
