/*
 * Moves an arrow along its local right axis until it touches a trigger, then pins it and starts
 * its removal animation, at once or after lifeTimePlatform on a frost platform. A hit on a
 * collider in layer 13 while the arrow still deals damage freezes that collider's Character and
 * animator for freezeTimeEnemy seconds. An arrow that hits nothing is destroyed after lifeTime.
 */
using System.Collections;
using System.Collections.Generic;
using MoreMountains.CorgiEngine;
using UnityEngine;
using Scripts.Controller;

public class FrostArrowController : MonoBehaviour
{

    private bool _isNailed = false;
    private DamageOnTouch _damageOnTouch;
    private Animator _animator;
    
    [SerializeField] 
    private float speed;
    [SerializeField] 
    private float lifeTime;
    
    [SerializeField] 
    private float lifeTimePlatform;
    
    [SerializeField] 
    private float freezeTimeEnemy;
    
    private SkillController _skillController;
    
    
    // Start is called before the first frame update
    void Start()
    {

        _damageOnTouch = GetComponent<DamageOnTouch>();
        _animator = GetComponent<Animator>();
        _skillController = KingVariables._skillController;
        

        // DestroyArrow ignores this timer once the arrow is nailed.
        Invoke("DestroyArrow", lifeTime);
    }


    // Update is called once per frame
    private void Update()
    {

        if (!_isNailed)
        {
            transform.Translate(Time.deltaTime * speed * Vector2.right);
        }

        if (_isNailed)
        {
            // Zeroing damage once nailed also stops later triggers from freezing again, since the
            // freeze branch needs damage above 0.
            _damageOnTouch.DamageCaused = 0;
        }
        
    }

    private void OnTriggerEnter2D(Collider2D collider)
    {

        var collisionLayer = collider.gameObject.layer;
        
        // The collider must carry a Character, read in DestroyFreezeArrow.
        if (collisionLayer == 13 && _damageOnTouch.DamageCaused > 0)
        {
            _isNailed = true;
            transform.Translate(0, 0, 0);
            StartCoroutine(DestroyFreezeArrow(collider));
            return;
        }

        if (collider.gameObject.CompareTag("SpikePlatform"))
        {
            _isNailed = true;
            transform.Translate(0, 0, 0);
            Invoke("DestroyNailedArrow", 0);
            return;
        }
        
        // Only here is removal delayed; spikes and every other collider start it at once.
        if (collider.gameObject.CompareTag("FrostPlatform"))
        {
            _isNailed = true;
            transform.Translate(0, 0, 0);
            Invoke("DestroyNailedArrow", lifeTimePlatform);
            return;
        }
        
        _isNailed = true;
        transform.Translate(0, 0, 0);
        Invoke("DestroyNailedArrow", 0);

    }

    private IEnumerator DestroyFreezeArrow(Collider2D collider)
    {
        collider.GetComponent<Character>().Freeze();
        if(collider.GetComponent<Animator>()!= null)
            collider.GetComponent<Animator>().enabled = false;
        // The target's Animator, when present, is paused for the freeze; the arrow's removal
        // animation starts as the freeze ends.
        yield return new WaitForSeconds(freezeTimeEnemy);
        DestroyNailedArrow();
        collider.GetComponent<Character>().UnFreeze();
        if(collider.GetComponent<Animator>()!= null)
            collider.GetComponent<Animator>().enabled = true;
    }

    private void DestroyArrow()
    {
        if (!_isNailed)
        {
            DestroyObject();
        }
    }

    private void DestroyNailedArrow()
    {
        // Status 1 starts the removal animation.
        _animator.SetInteger("status", 1);
    }

    public void DestroyObject()
    {
        Destroy(gameObject);
    }

}
