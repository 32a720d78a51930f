/*
 * Stretches a beam sprite from this object to a target transform each frame, turning it toward the
 * target and passing the target position to both renderers' shaders as _MaskPos. Start raises the
 * animator's Beam flag; DestroyObject lowers it and removes the object 0.6 seconds later.
 */
using UnityEngine;

public class UnderseaBossEnemyBeam : MonoBehaviour
{
    [SerializeField] private Transform target;
    [SerializeField] private Animator animator;
    [SerializeField] private SpriteRenderer mainSpriteRenderer;
    [SerializeField] private SpriteRenderer childSpriteRenderer;
    private MaterialPropertyBlock _mainPropertyBlock;
    private MaterialPropertyBlock _childPropertyBlock;
    
    private static readonly int ShaderMaskPos = Shader.PropertyToID("_MaskPos");
    private static readonly int AnimatorBeam = Animator.StringToHash("Beam");

    public Transform Target
    {
        get => target;
        set => target = value;
    }

    private void Awake()
    {
        _mainPropertyBlock = new MaterialPropertyBlock();
        _childPropertyBlock = new MaterialPropertyBlock();
    }

    private void Start()
    {
        animator.SetBool(AnimatorBeam, true);
    }

    private void Update()
    {
        // With no target the beam keeps its last rotation, length and mask position.
        if (target == null) return;

        var mousePos = target.position;
        var direction = (Vector2)(mousePos - transform.position);
        var angle = Vector2.SignedAngle(Vector2.right, direction);
        var width = direction.magnitude;
        transform.rotation = Quaternion.AngleAxis(angle, Vector3.forward);
        var size = mainSpriteRenderer.size;
        // Sprite size is in local units, so the world distance is divided by world scale: a target
        // 3 units away at lossyScale.x 0.5 gives size.x 6.
        size.x = width / mainSpriteRenderer.transform.lossyScale.x;
        mainSpriteRenderer.size = size;
        var childSize = childSpriteRenderer.size;
        childSize.x = -width / childSpriteRenderer.transform.lossyScale.x;
        childSpriteRenderer.size = childSize;

        //Shader 作業
        mainSpriteRenderer.GetPropertyBlock(_mainPropertyBlock);
        childSpriteRenderer.GetPropertyBlock(_childPropertyBlock);
        // Each block was read back from its renderer first, so values already set there are kept
        // and only _MaskPos is replaced with the target's world position.
        _mainPropertyBlock.SetVector(ShaderMaskPos, mousePos);
        _childPropertyBlock.SetVector(ShaderMaskPos, mousePos);
        mainSpriteRenderer.SetPropertyBlock(_mainPropertyBlock);
        childSpriteRenderer.SetPropertyBlock(_childPropertyBlock);
    }

    public void DestroyObject()
    {
        animator.SetBool(AnimatorBeam, false);
        Destroy(gameObject, 0.6f);
    }
}
