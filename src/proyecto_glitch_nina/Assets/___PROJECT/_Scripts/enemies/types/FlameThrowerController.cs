/*
 * Drives a walking enemy that turns toward the King, sprays flames for a while and then reloads
 * before it can fire again. Action starts StartFlames. StartFlames sets shooting, grows the flames
 * transform from zero scale through TakeOutCollider, waits timeShooting, then hands off to
 * Reloading. Reloading hides the flames, eases the body back to zero rotation, waits timeReloading
 * and restores patrol speed and settings. Update plays gun step feedbacks on a timer and, while
 * shooting, keeps facing the King and turns the body toward it within the angle limits. OnDeath
 * stops every coroutine and resets flags, scale, rotation, speeds and animator.
 */
using System.Collections;
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using UnityEngine;

public class FlameThrowerController : IController
{    
    [Header("Settings")]
    [SerializeField] private float attackMinAngle;
    [SerializeField] private float attackMaxAngle;
    /// <summary>
    /// Maximum degrees per second that the body turns toward its clamped target.
    /// </summary>
    [SerializeField] private float aimSpeed;    
    [SerializeField] private float timeShooting;
    [SerializeField] private float timeReloading;
    [SerializeField] private Transform body;
    [SerializeField] private Transform flames;

    [Header("Feedbacks")]
    [SerializeField] private MMFeedbacks stepsFeedbacks;
    [SerializeField] private MMFeedbacks stepsGunFeedbacks;
    [SerializeField] private MMFeedbacks flamesFeedbacks;
    [SerializeField] private MMFeedbacks reloadFeedbacks;
    [SerializeField] private MMFeedbacks reloadHitsFeedbacks;

    /// <summary>
    /// These handles let Reloading and FindPlayer stop a running instance before the next one
    /// starts.
    /// </summary>
    Coroutine _returnToIdleCoroutine;
    Coroutine _startFlamesCoroutine;
    Coroutine _takeOutColliderCoroutine;
    
    private AIActionPatrol _aiActionPatrol;
    private CharacterHorizontalMovement _characterHorizontal;

    /// <summary>
    /// The facing that FindPlayer last chose, Vector3.left or Vector3.right, which Update uses as
    /// the zero angle for aiming. It starts as Vector3.zero, so the first time FindPlayer acts, the
    /// facing always counts as changed.
    /// </summary>
    private Vector3 _right;
    private bool returning;
    public float stepsTime;

    private bool reloading = false,
        shooting = false;
    /// <summary>
    /// Animator status values set here: 0 at rest and on death, 1 while shooting, 2 while
    /// reloading, 3 when a hole is detected mid-shot.
    /// </summary>
    private static readonly int Status = Animator.StringToHash("status");
    
    private Animator _animator;
    
    protected override void Awake()
    {
        base.Awake();
        _animator = GetComponent<Animator>();
        _characterHorizontal = GetComponent<CharacterHorizontalMovement>();
        _aiActionPatrol = GetComponent<AIActionPatrol>();
    }

    protected override void Start()
    {
        health.OnDeath += OnDeath;
        health.OnRevive += OnRevive;
        aiActionPatrol.OnHoleDetected += OnHoleDetected;
    }

    private void OnHoleDetected()
    {
        // Only a hole met while shooting stops movement here. Reloading later restores the speed
        // multiplier to 1.
        if (!shooting) return;
        characterHorizontalMovement.MovementSpeedMultiplier = 0; 
        characterAnimator.SetInteger(Status,3);
    }

    private void OnRevive()
    {
        _animator.enabled = true;
    }

    private void OnDeath()
    {
        StopAllCoroutines();
        
        stepsFeedbacks?.StopFeedbacks();
        flamesFeedbacks?.StopFeedbacks();
        reloadFeedbacks?.StopFeedbacks();
        reloadHitsFeedbacks?.StopFeedbacks();
        reloading = false;
        shooting = false;
        returning = false;
        // StopAllCoroutines can kill a StepsGun that is still waiting, and that StepsGun would
        // never set the flag back. Setting it here lets Update restart the step timer.
        canStepsGun = true;
        flames.localScale = Vector3.zero;
        body.rotation = Quaternion.AngleAxis(0, Vector3.forward);
        
        // Speed 5 is the same walking speed that Reloading restores when it ends.
        _characterHorizontal.MovementSpeed = 5;
        characterHorizontalMovement.MovementSpeedMultiplier = 1;
        aiActionPatrol.AvoidFalling = true;
        aiActionPatrol.ChangeDirectionOnWall = true;
        
        _animator.SetInteger(Status,0);
        _animator.enabled = false;

    }

    protected override void Update()
    {

        // StepsGun clears canStepsGun at once, so only one step timer runs at a time, and none
        // starts during a reload.
        if (!reloading && canStepsGun)
        {
            StartCoroutine(StepsGun());
        }

        if (shooting)
        {
            //Estoy parando los pasos aquí y no en OnTriggerEnter2D porque si lo paro nada más bloquear la acción, me queda un poco cortado el sonido de pasos
            stepsGunFeedbacks?.StopFeedbacks(); 
            
            //Ajuste cañón
            FindPlayer();
            Quaternion initRotation = body.rotation;
            // Example: with _right = right and the King straight above the body, SignedAngle gives
            // 90. With limits -30 and 45 the target becomes 45 degrees.
            Quaternion targetRotation = Quaternion.AngleAxis(Mathf.Clamp(
                Vector3.SignedAngle(_right, KingVariables._theKing.transform.position - body.position, Vector3.forward), 
                attackMinAngle, attackMaxAngle), Vector3.forward);
            // RotateTowards turns at most aimSpeed × deltaTime degrees per frame. For example, 90
            // degrees per second at 60 fps gives 1.5 degrees a frame.
            body.rotation = Quaternion.RotateTowards(initRotation, targetRotation, aimSpeed * Time.deltaTime);

        }
    }

    bool canStepsGun = true;
    
    /// <summary>
    /// Plays the gun step feedbacks, then blocks further plays for stepsTime seconds.
    /// </summary>
    IEnumerator StepsGun()
    {
        canStepsGun = false;
            
        stepsGunFeedbacks?.PlayFeedbacks();
        
        yield return new WaitForSeconds(stepsTime);
        
        canStepsGun = true;
    }

    public override void Action()
    {
        // Firing only begins between cycles, and only while the King's health is not temporarily
        // invulnerable.
        if (!reloading && !shooting && !KingVariables._health.TemporaryInvulnerable)
        {
            // Slows to 2 while firing. Reloading sets 0 and then 5.
            _characterHorizontal.MovementSpeed = 2;
            FindPlayer();
            
            if(_returnToIdleCoroutine != null) StopCoroutine(_returnToIdleCoroutine);

            _startFlamesCoroutine = StartCoroutine(StartFlames());
        }
    }

    private IEnumerator StartFlames()
    {
        // Starts from both Action and FindPlayer can overlap, and this guard makes a duplicate
        // exit without effect.
        if (reloading || shooting)
        {
            yield break;
        }

        shooting = true;
        
        // While firing, patrol no longer turns back at ledges or walls. Reloading and OnDeath
        // restore both settings.
        aiActionPatrol.AvoidFalling = false;
        aiActionPatrol.ChangeDirectionOnWall = false;
        
        flamesFeedbacks?.PlayFeedbacks();
        
        _takeOutColliderCoroutine = StartCoroutine(TakeOutCollider());

        _animator.SetInteger(Status, 1);
        
        yield return new WaitForSeconds(timeShooting);

        // Shooting must be cleared first, because Reloading's guard exits if the flag is still
        // set.
        shooting = false;

        StartCoroutine(Reloading());
    }

    private IEnumerator TakeOutCollider()
    {
        // Grows the flames from zero to full scale over about one second, since i advances by
        // deltaTime / 1. At 60 fps that is roughly 0.0167 per frame.
        flames.localScale = Vector3.zero;
        //Asumo velocidad de la animación a 1
        for (var i = 0f; i <= 1f; i += Time.deltaTime / 1)
        {
            flames.localScale = Vector3.Lerp(Vector3.zero, Vector3.one, i);
            yield return null;
        }
    }

    private IEnumerator Reloading()
    {
        if (reloading || shooting)
        {
            yield break;
        }

        reloading = true;

        if (flamesFeedbacks && flamesFeedbacks.IsPlaying)
        {
            flamesFeedbacks.StopFeedbacks();
        }
        
        reloadFeedbacks?.PlayFeedbacks();
        
        _animator.SetInteger(Status,2);
        
        _characterHorizontal.MovementSpeed = 0;
        
        // This stops the StartFlames coroutine that started this one, which is already past its
        // wait. It also stops any growing flames, so they cannot scale back up during the reload.
        if(_startFlamesCoroutine != null) StopCoroutine(_startFlamesCoroutine);
        if(_takeOutColliderCoroutine != null) StopCoroutine(_takeOutColliderCoroutine);
        
        flames.localScale = Vector3.zero;

        Quaternion initRotation = body.rotation;
        Quaternion targetRotation = Quaternion.AngleAxis(0, Vector3.forward);
        // i advances by deltaTime / 0.5, so the body returns to zero rotation in about half a
        // second, roughly 30 frames at 60 fps.
        for (var i = 0f; i <= 1f; i += Time.deltaTime / 0.5f)
        {
            body.rotation = Quaternion.Lerp(initRotation, targetRotation, i);
            yield return null;
        }
        
        yield return new WaitForSeconds(timeReloading);

        // The end of the reload restores rest animation, ledge and wall turning, full multiplier
        // and walking speed, then reopens firing.
        _animator.SetInteger(Status, 0);
        aiActionPatrol.AvoidFalling = true;
        aiActionPatrol.ChangeDirectionOnWall = true;
        characterHorizontalMovement.MovementSpeedMultiplier = 1;
        _characterHorizontal.MovementSpeed = 5;

        reloading = false;
    }

    /// <summary>
    /// FindPlayer reacts only when the horizontal gap exceeds 3 units either way. Small x
    /// differences therefore do not flip the enemy back and forth.
    /// </summary>
    private void FindPlayer()
    {
        //En el eje x me ralentiza menos
        if(transform.position.x - KingVariables._theKing.transform.position.x > 3|| transform.position.x - KingVariables._theKing.transform.position.x < -3)
        {
            if (transform.position.x > KingVariables._theKing.transform.position.x)
            {
                character.Face(Character.FacingDirections.Left);

                // A change of facing regrows the flames from zero and tries StartFlames.
                // StartFlames exits at once if a shot or reload is already running.
                if (_right != Vector3.left)
                {
                    if(_takeOutColliderCoroutine != null) StopCoroutine(_takeOutColliderCoroutine);
                    _takeOutColliderCoroutine = StartCoroutine(TakeOutCollider());
                    
                    _startFlamesCoroutine = StartCoroutine(StartFlames());
                }
                _right = Vector3.left;
                
                // The patrol direction follows the new facing.
                _aiActionPatrol.GoLeft();
                return;
            }

            character.Face(Character.FacingDirections.Right);
            if (_right != Vector3.right)
            {
                if(_takeOutColliderCoroutine != null) StopCoroutine(_takeOutColliderCoroutine);
                _takeOutColliderCoroutine = StartCoroutine(TakeOutCollider());
                    
                _startFlamesCoroutine = StartCoroutine(StartFlames());
            }
            _right = Vector3.right;
            
            _aiActionPatrol.GoRight();
        }
    }

    private void PlayStepsFeedbacks()
    {
        stepsFeedbacks?.PlayFeedbacks();
    }

    private void PlayReloadHitsFeedbacks()
    {
        reloadHitsFeedbacks?.PlayFeedbacks();
    }
}
