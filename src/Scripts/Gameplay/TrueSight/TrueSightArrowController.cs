/*
 * Arrow that moves along its local right axis until it enters any trigger, then stops and switches
 * to its explosion state by enabling its child circle collider and setting animator "status" to 1.
 * An arrow that never hits anything is destroyed after lifeTime.
 */
using MoreMountains.CorgiEngine;
using Scripts.Controller;
using UnityEngine;
using UnityEngine.Serialization;

public class TrueSightArrowController : MonoBehaviour
{
    private bool _isNailed = false;
    private CircleCollider2D _colliderExplosion;
    private DamageOnTouch _damageOnTouchArea;
    private Animator _animator;

    [SerializeField]
    private float speed;

    [SerializeField]
    private float lifeTime;

    [SerializeField]
    private float lifeTimeNailed;
    private SkillController _skillController;

    private void Start()
    {
        _colliderExplosion = GetComponentInChildren<CircleCollider2D>();
        _animator = GetComponent<Animator>();
        _colliderExplosion.enabled = false;
        _skillController = KingVariables._skillController;
        // Called by name, so renaming DestroyArrow silently breaks this timer; when it fires it
        // does nothing if the arrow has already nailed.
        Invoke("DestroyArrow", lifeTime);
    }
    
    private void Update()
    {
        if (_isNailed == false)
        {
            transform.Translate(Time.deltaTime * speed * Vector2.right);
        }
    }

    private void OnTriggerEnter2D(Collider2D collider)
    {
        if (collider.gameObject.layer == (int)Layers.LayerEnum.EnvironmentTop)
        {
            _isNailed = true;
            Invoke("DestroyNailedArrow", 0f);
            return;
        }
        if(collider.gameObject.CompareTag("SpikePlatform"))
        {
            _isNailed = true;
            transform.Translate(0, 0, 0);
            Invoke("DestroyNailedArrow", 0f);
            return;
        }
        // Whichever branch matches, every trigger contact nails the arrow and schedules the
        // explosion.
        _isNailed = true;
        transform.Translate(0, 0, 0);
        Invoke("DestroyNailedArrow", 0f);
    }

    private void DestroyArrow()
    {
        if(_isNailed == false)
        {
            DestroyObject();
        }
    }

    private void DestroyNailedArrow()
    {
        _colliderExplosion.enabled = true;
        _animator.SetInteger("status", 1);
    }

    /// <summary>
    /// Public; within this class only DestroyArrow calls it.
    /// </summary>
    public void DestroyObject()
    {
        Destroy( gameObject );
    }
}
