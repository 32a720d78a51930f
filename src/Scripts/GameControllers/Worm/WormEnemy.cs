/*
 * Drives a burrowing worm enemy that crawls hidden and pops out to attack. Start turns the worm
 * and its detector to the configured direction and makes it invulnerable. When the AI calls
 * Action, Attack turns off the brain, raises the worm by popDistance, and tracks the king. It
 * strikes if the king comes in range, then sinks back and resumes crawling. The soul child moves
 * opposite the worm on each pop and sink so it stays in place in the world. OnDeath stops the
 * cycle, and OnRevive restores it, undoing a pop that death left open.
 */
using System.Collections;
using MoreMountains.Feedbacks;
using UnityEngine;
using MoreMountains.CorgiEngine;
using MoreMountains.Tools;

public class WormEnemy : IController
{
    /// <summary>
    /// Values are set alongside the feedbacks: 1 with show, 2 with attack, 3 with hide, 4 between
    /// them, -1 on death, and 0 on revive and after the cooldown.
    /// </summary>
    private static readonly int Status = Animator.StringToHash("status");
    
    [Header("Settings")]
    [SerializeField] private float speed;
    [SerializeField] private float waitTime;
    [SerializeField] private float timeIdleLookingToAttack;
    [SerializeField] private float timeIdleAfterAttack;
    [SerializeField] private float attackDetectionRange;
    [SerializeField] private float timeBetweenAttacks;
    [SerializeField] private float timePreparingAttack;
    [SerializeField] private float attackTime;
    [SerializeField] private float hidingTime;
    [SerializeField] private Directions directions;

    [Header("Feedbacks")]
    [SerializeField] private MMFeedbacks crawlFeedbacks;
    [SerializeField] private MMFeedbacks detectionFeedbacks;
    [SerializeField] private MMFeedbacks showFeedbacks;
    [SerializeField] private MMFeedbacks attackFeedbacks;

    [SerializeField] private MMFeedbacks hideFeedbacks;

    private Animator _animator;
    private CharacterFly _characterFly;
    private AIBrain _aiBrain;
    private DetectorLineAeternum _detectorLineAeternum;
    private CapsuleCollider2D _damageCollider;
    private DamageOnTouch _damageOnTouch;
    
    /// <summary>
    /// Stops Action from starting a second Attack until the cooldown at the end of the running one.
    /// </summary>
    private bool _canAttack = true;
    /// <summary>
    /// These let OnRevive undo a pop that was still open when the worm died.
    /// </summary>
    private bool _popped;
    private Vector3 _poppedPosition;

    [SerializeField] private float popDistance = 6.7f;
    [SerializeField] ParticleSystem smokePar;
    [SerializeField] ParticleSystem rocksPar;
    private float _smokeAlphaParticle;
    private float _rocksAlphaParticle;
    private float _smokeAlphaParticleHiding;

    protected override void Awake()
    {
        base.Awake();
        
        _animator = GetComponent<Animator>();
        _characterFly = GetComponent<CharacterFly>();
        _aiBrain = GetComponent<AIBrain>();
        _detectorLineAeternum = GetComponent<DetectorLineAeternum>();
        _damageCollider = GetComponent<CapsuleCollider2D>();
        _damageOnTouch = GetComponent<DamageOnTouch>();
    }

    /// <summary>
    /// Start runs as a coroutine here, so the soul offset below is applied one frame after the
    /// setup.
    /// </summary>
    protected IEnumerator Start()
    {
        base.Start();
        
        _characterFly.FlySpeed = speed;
        _damageOnTouch.enabled = false;
        health.Invulnerable = true;

        var oldRayWidth = _detectorLineAeternum.RayWidth;

        // Directions not listed leave the detector and rotation as they are. For Left and Right
        // the ray's width and distance swap roles: offset y 1, distance 3 and width 4 become
        // offset x -2 (Left) or 2 (Right), width 6 and distance 2.
        switch (directions)
        {
            case Directions.Down:
                _detectorLineAeternum.DetectionOriginOffset.x = 0;
                _detectorLineAeternum.DetectionOriginOffset.y = - _detectorLineAeternum.DetectionOriginOffset.y;
                transform.rotation = Quaternion.AngleAxis(180, Vector3.forward);
                break;
            case Directions.Left:
                _detectorLineAeternum.DetectionOriginOffset.x = -2*_detectorLineAeternum.DetectionOriginOffset.y;
                _detectorLineAeternum.DetectionOriginOffset.y = 0;
                _detectorLineAeternum.RayWidth = _detectorLineAeternum.DetectionDistance*2;
                _detectorLineAeternum.DetectionDistance = oldRayWidth/2;
                transform.rotation = Quaternion.AngleAxis(90, Vector3.forward);
                break;
            case Directions.Right:
                _detectorLineAeternum.DetectionOriginOffset.x = 2*_detectorLineAeternum.DetectionOriginOffset.y;
                _detectorLineAeternum.DetectionOriginOffset.y = 0;
                _detectorLineAeternum.RayWidth = _detectorLineAeternum.DetectionDistance*2;
                _detectorLineAeternum.DetectionDistance = oldRayWidth/2;
                transform.rotation = Quaternion.AngleAxis(270, Vector3.forward);
                break;
        }
        
        GetComponent<MMPath>().InitFalso();
        
        crawlFeedbacks?.PlayFeedbacks();
        
        health.OnDeath += OnDeath;
        health.OnRevive += OnRevive;

        yield return null;
        
        // The soul is raised by popDistance while the worm is hidden, and Attack lowers it by the
        // same amount when popping, so its world position stays fixed.
        var characterSouls = GetComponentInChildren<CharacterSoulTiny>(true);
        if (characterSouls != null)
        {
            characterSouls.transform.position += transform.up * popDistance;
        }
    }

    void OnRevive()
    {
        _animator.SetInteger(Status, 0);
        rocksPar.Play();
        smokePar.Play();

        _canAttack = true;
        _aiBrain.enabled = true;
        _damageOnTouch.enabled = false;
        // If death came while popped and the worm is still at the popped spot, it is lowered back.
        // The soul is raised either way, cancelling the drop made when popping.
        if (_popped)
        {
            if (transform.position == _poppedPosition)
                transform.position -= transform.up * popDistance;
            var soul = GetComponentInChildren<CharacterSoulTiny>(true);
            if (soul != null)
            {
                soul.transform.position += transform.up * popDistance;
            }
            _popped = false;
        }
        _animator.enabled = true;
        _damageCollider.enabled = true;
        _characterFly.FlySpeed = speed;
        health.Invulnerable = true;
    }

    void OnDeath()
    {
        // This ends any running Attack, so _canAttack stays false until OnRevive sets it again.
        StopAllCoroutines();
        _animator.SetInteger(Status, -1);
        rocksPar.Stop();
        smokePar.Stop();
        _animator.enabled = false;
        _damageCollider.enabled = false;
    }

    IEnumerator DisableAnimator()
    {
        _animator.SetInteger(Status, -1);
        yield return null;
        _animator.enabled = false;
    }

    public override void Action()
    {
        // The IsAlive check matters because a death outside an attack leaves _canAttack true.
        if (_canAttack && health.IsAlive)
        {
            StartCoroutine(Attack());
        }
    }

    IEnumerator Attack()
    {
        _canAttack = false;
        _aiBrain.enabled = false;
        _characterFly.FlySpeed = 0;
        _damageCollider.enabled = false;
        crawlFeedbacks?.StopFeedbacks();
        detectionFeedbacks?.PlayFeedbacks();
        yield return new WaitForSeconds(waitTime);
        var initialY = transform.position.y;
        // From here until it sinks, the worm can be hurt and deals damage on touch.
        transform.position += transform.up * popDistance;
        _popped = true;
        _poppedPosition = transform.position;
        
        var characterSoul = GetComponentInChildren<CharacterSoulTiny>(true);
        if (characterSoul != null)
        {
            characterSoul.transform.position -= transform.up * popDistance;
        }
        
        FindPlayer();
        _damageCollider.enabled = true;
        _damageOnTouch.enabled = true;
        health.Invulnerable = false;
        _animator.SetInteger(Status, 1);

        detectionFeedbacks?.StopFeedbacks();
        showFeedbacks?.PlayFeedbacks();
        yield return new WaitForSeconds(1f);
        _animator.SetInteger(Status, 4);
        // t grows by deltaTime/timeIdleLookingToAttack, so the worm watches for about that many
        // seconds. If the king comes within attackDetectionRange, it attacks once and the loop
        // breaks.
        for (var t = 0f; t <= 1; t += Time.deltaTime / timeIdleLookingToAttack)
        {
            FindPlayer();
            if (Vector3.Distance(gameObject.transform.position, KingVariables._theKing.transform.position) < attackDetectionRange)
            {
                yield return new WaitForSeconds(timePreparingAttack);
                _animator.SetInteger(Status, 2);
                showFeedbacks?.StopFeedbacks();
                attackFeedbacks?.PlayFeedbacks();
                yield return new WaitForSeconds(attackTime);
                _animator.SetInteger(Status, 4);
                yield return new WaitForSeconds(timeIdleAfterAttack);
                break;
            }
            yield return null;
        }
        var angle = 0f;
        var rotYAxis = Quaternion.identity;
        switch (directions)
        {
            case Directions.Left:
                angle = 90;
                rotYAxis = Quaternion.Euler(0, 0, angle);
                print(rotYAxis.eulerAngles);
                break;
            case Directions.Right:
                angle = -90;
                rotYAxis = Quaternion.Euler(0, 0, angle);
                print(rotYAxis.eulerAngles);
                break;
        }

        _damageCollider.enabled = false;
        _animator.SetInteger(Status, 3);
        attackFeedbacks?.StopFeedbacks();
        hideFeedbacks?.PlayFeedbacks();
        yield return new WaitForSeconds(hidingTime);
        var position = transform.position;
        position -= transform.up * popDistance;
        transform.position = position;
        _popped = false;
        // Reuses the soul found when popping and searches again only if that reference is missing
        // or destroyed.
        characterSoul = characterSoul ? characterSoul : GetComponentInChildren<CharacterSoulTiny>(true);
        if (characterSoul != null)
        {
            characterSoul.transform.position += transform.up * popDistance;
        }
        crawlFeedbacks?.PlayFeedbacks();
        _characterFly.FlySpeed = speed;
        _damageOnTouch.enabled = false;
        health.Invulnerable = true;
        _aiBrain.enabled = true;
        // During the cooldown the worm already crawls with the brain on, but Action does nothing
        // until _canAttack is set.
        yield return new WaitForSeconds(timeBetweenAttacks);
        _animator.SetInteger(Status, 0);
        _damageCollider.enabled = false;
        _canAttack = true;
    }

    IEnumerator ChangeAlphaParticleSystem(ParticleSystem parSys, float parAlpha, float timeTransition)
    {
        yield return new WaitForSeconds(2);
        parAlpha = parSys.main.startColor.color.a;
        var mainModule = parSys.main;
        var mainModuleStartColor = mainModule.startColor;
        var mainModColor = mainModuleStartColor.color;
        for (float transition = 0; transition <= 1; transition += Time.deltaTime / timeTransition)
        {
            parAlpha = Mathf.Lerp(1, 0, transition);
            mainModColor.a = parAlpha;
            mainModuleStartColor.color = mainModColor;
            yield return null;
        }
    }

    void FindPlayer()
    {
        // A king to the left gives a positive x scale and one to the right a negative one, keeping
        // the size.
        if (transform.position.x > KingVariables._theKing.transform.position.x)
        { //Check if player is in the Left.
            transform.localScale = new Vector3(Mathf.Abs(transform.localScale.x), transform.localScale.y, transform.localScale.z);
        }
        else
        {
            transform.localScale = new Vector3(-Mathf.Abs(transform.localScale.x), transform.localScale.y, transform.localScale.z);
        }
    }
}
