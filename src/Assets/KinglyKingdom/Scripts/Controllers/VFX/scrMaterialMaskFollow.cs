/*
 * Writes the king's world position into the shader property paramName on this object's renderer
 * each frame, skipping frames where the renderer's bounds are off the main camera.
 */
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.U2D;
using UnityEngine.Serialization;

public class scrMaterialMaskFollow : MonoBehaviour
{
   [SerializeField] private string paramName;
   MaterialPropertyBlock properties;
   private SpriteRenderer spriteRenderer;
   private SpriteShapeRenderer shapeRenderer;
   private MeshRenderer meshRenderer;
   private Renderer _renderer;
   // Start is called before the first frame update
    void Start()
    {
       // With no Renderer the component disables itself, so Update never runs without _renderer
       // and the block.
       if (!TryGetComponent(out _renderer))
       {
           enabled = false;
           return;
       }
        properties = new MaterialPropertyBlock();
    }

    // Update is called once per frame
    void Update()
    {
        if (!MainCameraUtilities.VisibleOnMainCamera(_renderer.bounds)) return;
        _renderer.GetPropertyBlock(properties);
        properties.SetVector(paramName, KingVariables._theKing.transform.position);
        _renderer.SetPropertyBlock(properties);
        

    }
}
