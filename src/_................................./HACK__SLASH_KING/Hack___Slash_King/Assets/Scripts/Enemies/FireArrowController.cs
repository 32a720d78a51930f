/*
 * Moves an arrow along its local right axis until any trigger contact pins it. It then explodes by
 * enabling a child explosion collider and setting animator status 1.
 */
using MoreMountains.CorgiEngine;
using Scripts.Controller;
using UnityEngine;

public class FireArrowController : MonoBehaviour
{
    private bool _isNailed;
    private CircleCollider2D _colliderExplosion;
    private DamageOnTouch _damageOnTouchArea;
    private SkillController _skillController;
    private Animator _animator;
    [SerializeField] private float speed;
    [SerializeField] private float lifeTime;
    [SerializeField] private float lifeTimeNailed;


    private void Start()
    {
        // The explosion collider starts disabled; after lifeTime an unpinned arrow explodes in the
        // air.
        _colliderExplosion = GetComponentInChildren<CircleCollider2D>();
        _animator = GetComponent<Animator>();
        _skillController = KingVariables._skillController;
        _colliderExplosion.enabled = false;
        Invoke(nameof(DestroyArrow), lifeTime);
    }

    private void Update()
    {
        if (!_isNailed)
        {
            transform.Translate(Time.deltaTime * speed * Vector2.right);
        }
    }

    private void OnTriggerEnter2D(Collider2D collider)
    {
        // Layer 13 and SpikePlatform objects explode the arrow without delay. Any other contact
        // sticks it for lifeTimeNailed seconds first.
        if (collider.gameObject.layer == 13)
        {
            _isNailed = true;
            Invoke(nameof(DestroyNailedArrow), 0f);
        }
        else if (collider.gameObject.CompareTag("SpikePlatform"))
        {
            _isNailed = true;
            transform.Translate(0, 0, 0);
            Invoke(nameof(DestroyNailedArrow), 0f);
        }
        else
        {
            _isNailed = true;
            transform.Translate(0, 0, 0);
            Invoke(nameof(DestroyNailedArrow), lifeTimeNailed);
        }

        // A target with Health that is not invulnerable makes the arrow explode at once.
        if (collider.GetComponent<Health>() != null && collider.GetComponent<Health>().Invulnerable == false)
        {
            DestroyNailedArrow();
        }
    }

    private void DestroyArrow()
    {
        if (!_isNailed)
        {
            _animator.SetInteger("status", 1);
        }
    }

    private void DestroyNailedArrow()
    {
        _colliderExplosion.enabled = true;
        _animator.SetInteger("status", 1);
    }

    public void DestroyObject()
    {
        Destroy(gameObject);
    }
}
