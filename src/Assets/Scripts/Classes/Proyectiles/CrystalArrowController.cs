/*
 * A projectile flies along its own right axis until a trigger contact ends it, nails it in place
 * or lets it pass through portals. While alive it claims the first of three scene indicators whose
 * arrow animator has status 0. Each frame it points that indicator from the player toward the
 * arrow and sets the indicator's status by squared distance. Every ending goes through
 * DestroyObject, which sets the claimed indicator's animator parameters and then destroys the
 * arrow a frame later. Lifetimes are scheduled with Invoke by method name, so renaming
 * DestroyArrow or DestroyNailedArrow breaks them.
 */
using System.Collections;
using System.Collections.Generic;
using MoreMountains.CorgiEngine;
using UnityEngine;
using Scripts.Controller;

public class CrystalArrowController : MonoBehaviour
{
    [Header("Params")]
    [SerializeField] private float speed;
    [SerializeField] private float lifeTime;
    [SerializeField] private float lifeTimeNailed;
    
    private Vector3 _angleIndicator; //Vector de dirección a mostrar por el indicador.
    /// <summary>
    /// Indicator rotation in degrees, from Atan2 of the arrow-minus-player vector.
    /// </summary>
    private float _rotationIndicatorZ;
    private float distanceToArrow; //Distancia a la flecha.

    /// <summary>
    /// Once true, the arrow stops moving, deals no damage, and is no longer ended by the lifeTime
    /// timer, only by the nailed timer or a hit.
    /// </summary>
    protected bool isNailed;
    /// <summary>
    /// ActivateIndicator sets at most one of these three flags; none are set when all three
    /// indicators are busy.
    /// </summary>
    protected bool isIndicator1Active;//Especifica cual es el indicador utilizado.
    protected bool isIndicator2Active;//Especifica cual es el indicador utilizado.
    protected bool isIndicator3Active;//Especifica cual es el indicador utilizado.
    protected float ShootTime;//Cuenta interna del tiempo desde que se disparó.
    protected DamageOnTouch _damageOnTouch;
    protected GameObject player;
    /// <summary>
    /// These are looked up by name in Start. ActivateIndicator reads the IndArrow objects'
    /// animators, so those objects must exist in the scene.
    /// </summary>
    protected GameObject indicator1;
    protected GameObject indicator2;
    protected GameObject indicator3;
    protected GameObject indicatorArrow1;
    protected GameObject indicatorArrow2;
    protected GameObject indicatorArrow3;
    /// <summary>
    /// Stays null when no indicator was free; DestroyObject checks the animator for null for this
    /// reason.
    /// </summary>
    protected GameObject indicatorActive;
    protected Animator indicatorAnimatorActive;
    SkillController _skillController;

    private void Start()
    {
        ShootTime = Time.time;
        _damageOnTouch = GetComponent<DamageOnTouch>();
        player = KingVariables._theKing;
        indicator1 = GameObject.Find("Indicator1");
        indicator2 = GameObject.Find("Indicator2");
        indicator3 = GameObject.Find("Indicator3");
        indicatorArrow1 = GameObject.Find("IndArrow1");
        indicatorArrow2 = GameObject.Find("IndArrow2");
        indicatorArrow3 = GameObject.Find("IndArrow3");

            _skillController = KingVariables._skillController;
        ActivateIndicator();
        // After lifeTime, DestroyArrow ends only arrows that have not been nailed.
        Invoke("DestroyArrow", lifeTime);
    }

    private void Update()
    {
        // Runs even while nailed, so the indicator keeps tracking a stuck arrow.
        CalculateAngle();

        // Translate defaults to local space, so the arrow travels along its spawn rotation at
        // speed units per second.
        if (!isNailed) {
               //Mover la flecha a la derecha.
            transform.Translate(Time.deltaTime * speed * Vector2.right);
        }
      

        if (isNailed)
        {
            // Zeroing the damage each frame also stops a nailed arrow from taking the layer-13
            // branch in OnTriggerEnter2D.
            _damageOnTouch.DamageCaused = 0;
        }
        
    }

    private void DestroyArrow()
    {
        if (!isNailed)
        {
            StartCoroutine(DestroyObject());
        }
    }

    private void DestroyNailedArrow()
    {
        StartCoroutine(DestroyObject());
    }
    
    private void OnTriggerEnter2D(Collider2D collider)
    {
             // Only the first matching branch of this chain applies. The Health check below is
             // separate and can end the arrow as well.
             if (collider.gameObject.layer == 13 && _damageOnTouch.DamageCaused > 0)
                //layer 13 es de los player hitboxes.
            {
                StartCoroutine(DestroyObject());
            }
            else if (collider.gameObject.CompareTag("MovingPlatform"))
            {
                // Parenting makes the nailed arrow ride along with the moving platform.
                transform.SetParent(collider.transform);
                isNailed = true;
                Invoke("DestroyNailedArrow", lifeTimeNailed);
            }
            else if (collider.gameObject.CompareTag("SpikePlatform"))
            {
                //Si colisiona con una plataforma de púas entonces que detenga la flecha.
                isNailed = true;
                transform.Translate(0, 0, 0);
                // Zero delay, so spike platforms end the arrow at once instead of after
                // lifeTimeNailed.
                Invoke("DestroyNailedArrow", 0);
            }
            else if (!collider.CompareTag("Portal"))
            {
                isNailed = true;
                transform.Translate(0, 0, 0);
                Invoke("DestroyNailedArrow", lifeTimeNailed);
            }

            // Touching anything with a non-invulnerable Health ends the arrow, whichever branch
            // above ran.
            if (collider.GetComponent<Health>() != null &&
                !collider.GetComponent<Health>().Invulnerable)
            {
                StartCoroutine(DestroyObject());
            }
    }

    IEnumerator destroyNailedWhenColliderDissapear(Collider2D collider)
    {
        WaitForSeconds wait = new WaitForSeconds(0.1f); //Espero cada 100 ms.
        
        for (int i = 0; i < 30; i++) { yield return wait; }
        
    }
    
    
    void ActivateIndicator()
    {

        // Indicators are tried in order 1, 2, 3, and the first arrow animator with status 0 is
        // claimed. From the next frame CalculateAngle moves that status off 0, so later arrows
        // skip it.
        if(indicatorArrow1.GetComponent<Animator>().GetInteger("status") == 0)
        {
            indicatorActive = indicator1;
            indicatorAnimatorActive = indicatorArrow1.GetComponent<Animator>();
            isIndicator1Active = true;
        }
        else if(indicatorArrow2.GetComponent<Animator>().GetInteger("status") == 0)
        {
            indicatorActive = indicator2;
            indicatorAnimatorActive = indicatorArrow2.GetComponent<Animator>();
            isIndicator2Active = true;
        }
        else if(indicatorArrow3.GetComponent<Animator>().GetInteger("status") == 0)
        {
            indicatorActive = indicator3;
            indicatorAnimatorActive = indicatorArrow3.GetComponent<Animator>();
            isIndicator3Active = true;
        }
        
    }
    
    private void CalculateAngle()
    {

        // The three blocks differ only in their flag; since at most one flag is set, at most one
        // block runs, always on indicatorActive.
        if (isIndicator1Active)
        {
            distanceToArrow = (transform.position - player.transform.position).sqrMagnitude;
            _angleIndicator = transform.position - player.transform.position;//calculado por cada frame.
            // Example: an arrow 10 units right of and 10 units above the player gives Atan2(10,
            // 10) = 45 degrees.
            _rotationIndicatorZ = Mathf.Atan2(_angleIndicator.y, _angleIndicator.x) * Mathf.Rad2Deg;
            indicatorActive.transform.rotation = Quaternion.AngleAxis(_rotationIndicatorZ, Vector3.forward);

            // The first frame only sets isActive; from the next frame, status follows distance.
            if (indicatorAnimatorActive.GetInteger("status") == 0 && !indicatorAnimatorActive.GetBool("isActive"))
            {
                indicatorAnimatorActive.SetBool("isActive", true);
            }
            else if (distanceToArrow <= 350)
            {
                indicatorAnimatorActive.SetInteger("status", 1);
            }
            else if(distanceToArrow > 350 && distanceToArrow <= 1000)
            {
                indicatorAnimatorActive.SetInteger("status", 2);
            }
            else if(distanceToArrow > 1000)
            {
                indicatorAnimatorActive.SetInteger("status", 3);
            }

            // The time is measured from the shot, not from nailing. For example, lifeTimeNailed 5
            // sets timeClose once more than 4 seconds have passed.
            if (Time.time - ShootTime > lifeTimeNailed - 1)
            {
                indicatorAnimatorActive.SetBool("timeClose", true);
            }
        }

        if (isIndicator2Active)
        {
            distanceToArrow = (transform.position - player.transform.position).sqrMagnitude;
            _angleIndicator = transform.position - player.transform.position;//calculado por cada frame.
            _rotationIndicatorZ = Mathf.Atan2(_angleIndicator.y, _angleIndicator.x) * Mathf.Rad2Deg;
            indicatorActive.transform.rotation = Quaternion.AngleAxis(_rotationIndicatorZ, Vector3.forward);

            if (indicatorAnimatorActive.GetInteger("status") == 0 && !indicatorAnimatorActive.GetBool("isActive"))
            {
                indicatorAnimatorActive.SetBool("isActive", true);
            }
            else if (distanceToArrow <= 350)
            {
                indicatorAnimatorActive.SetInteger("status", 1);
            }
            else if(distanceToArrow > 350 && distanceToArrow <= 1000)
            {
                indicatorAnimatorActive.SetInteger("status", 2);
            }
            else if(distanceToArrow > 1000)
            {
                indicatorAnimatorActive.SetInteger("status", 3);
            }

            if (Time.time - ShootTime > lifeTimeNailed - 1)
            {
                indicatorAnimatorActive.SetBool("timeClose", true);
            }
        }

        if (isIndicator3Active)
        {
            distanceToArrow = (transform.position - player.transform.position).sqrMagnitude;
            _angleIndicator = transform.position - player.transform.position;//calculado por cada frame.
            _rotationIndicatorZ = Mathf.Atan2(_angleIndicator.y, _angleIndicator.x) * Mathf.Rad2Deg;
            indicatorActive.transform.rotation = Quaternion.AngleAxis(_rotationIndicatorZ, Vector3.forward);

            if (indicatorAnimatorActive.GetInteger("status") == 0 && !indicatorAnimatorActive.GetBool("isActive"))
            {
                indicatorAnimatorActive.SetBool("isActive", true);
            }
            else if (distanceToArrow <= 350)
            {
                indicatorAnimatorActive.SetInteger("status", 1);
            }
            else if(distanceToArrow > 350 && distanceToArrow <= 1000)
            {
                indicatorAnimatorActive.SetInteger("status", 2);
            }
            else if(distanceToArrow > 1000)
            {
                indicatorAnimatorActive.SetInteger("status", 3);
            }

            if (Time.time - ShootTime > lifeTimeNailed - 1)
            {
                indicatorAnimatorActive.SetBool("timeClose", true);
            }
        }
    }

    IEnumerator DestroyObject()
    {
        // Status 4 with both flags cleared marks the claimed indicator as released; the arrow is
        // then destroyed one frame later.
        if (indicatorAnimatorActive != null)
        {
            indicatorAnimatorActive.SetInteger("status", 4);
            indicatorAnimatorActive.SetBool("timeClose", false);
            indicatorAnimatorActive.SetBool("isActive", false);
        }
           
        yield return null;
        DestroyImmediate(gameObject); //Destroy inmediato de la flecha
    }

}
