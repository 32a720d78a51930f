/*
 * Tells a sprite's shader whether the object faces away by setting the _Flip material property to
 * 1 while the world yaw is between 90 and 270 degrees, and back to 0 otherwise. The value goes
 * through a per-renderer property block, so the shared material itself is not changed.
 */
using UnityEngine;

public class DoubleSideMat : MonoBehaviour
{
    private static readonly int ShaderFlip = Shader.PropertyToID("_Flip");
    private SpriteRenderer _spriteRenderer;

    private MaterialPropertyBlock _materialPropertyBlock;
    /// <summary>
    /// Tracks whether _Flip is currently set to 1 on this renderer.
    /// </summary>
    private bool _flipped;

    private void Awake()
    {
        _spriteRenderer = GetComponent<SpriteRenderer>();
        _materialPropertyBlock = new MaterialPropertyBlock();
    }

    private void Update()
    {
        if (!_spriteRenderer)
            return;

        if (!_flipped && transform.rotation.eulerAngles.y > 90f && transform.rotation.eulerAngles.y < 270f)
        {
            _flipped = true;
            _spriteRenderer.GetPropertyBlock(_materialPropertyBlock);
            _materialPropertyBlock.SetInt(ShaderFlip, 1);
            _spriteRenderer.SetPropertyBlock(_materialPropertyBlock);
        }
        else if (_flipped && transform.rotation.eulerAngles.y < 90f || transform.rotation.eulerAngles.y > 270f)
        {
            _flipped = false;
            _spriteRenderer.GetPropertyBlock(_materialPropertyBlock);
            _materialPropertyBlock.SetInt(ShaderFlip, 0);
            _spriteRenderer.SetPropertyBlock(_materialPropertyBlock);
        }
    }
}
