/*
 * Moves an arrow along its local right axis until it hits something. Most hits destroy it, while
 * spike and dark platforms nail it in place with its damage zeroed until a delayed destroy. The
 * lifetime timer started in Start removes only arrows that are not nailed.
 */
using MoreMountains.CorgiEngine;
using Scripts.Controller;
using UnityEngine;

public class DarkArrowController : MonoBehaviour
{
    private bool _isNailed;

    private DamageOnTouch _damageOnTouch;
    private Animator      _animator;
    
    [SerializeField] private float speed;
    [SerializeField] private float lifeTime;
    [SerializeField] private float lifeTimeNailed;
    
    private SkillController _skillController;

    void Start()
    {
        _damageOnTouch = GetComponent<DamageOnTouch>();
        _animator = GetComponent<Animator>();
        _skillController = KingVariables._skillController;
        Invoke(nameof(DestroyArrow), lifeTime);


    }
    void Update()
    {
        if (!_isNailed)
            transform.Translate(Time.deltaTime * speed * Vector2.right);
        if (_isNailed)
            _damageOnTouch.DamageCaused = 0;
    }

    private void OnTriggerEnter2D(Collider2D collider)
    {
        if (collider.CompareTag("NoArrowCollision"))
            return;
        
        // Layer 13 hits destroy the arrow only while it still deals damage. A nailed arrow, whose
        // damage is zeroed, falls through to the other checks.
        if (collider.gameObject.layer == 13 && _damageOnTouch.DamageCaused > 0)
        {
            DestroyArrow();
        }
        else if (collider.gameObject.CompareTag("SpikePlatform"))
        {
            _isNailed = true;
            transform.Translate(0, 0, 0);
            // Spike platforms destroy the arrow through the nailed path, because DestroyArrow
            // ignores it now that _isNailed is set.
            Invoke(nameof(DestroyNailedArrow), 0);
        }
        else if (collider.gameObject.CompareTag("DarkPlatform"))
        {
            _isNailed = true;
            transform.Translate(0, 0, 0);
            Invoke(nameof(DestroyNailedArrow), lifeTimeNailed);
        }
        else
            DestroyArrow();
    }

    private void DestroyArrow()
    {
        // Nailed arrows are ignored here, so the original lifetime cannot cut short their nailed
        // time.
        if (!_isNailed)
        {
            DestroyObject();
        }
    }

    private void DestroyNailedArrow()
    {
        DestroyObject();
    }
    
    public void DestroyObject()
    {
        _animator.SetInteger("status", 1);
        Destroy(gameObject);
    }
}
