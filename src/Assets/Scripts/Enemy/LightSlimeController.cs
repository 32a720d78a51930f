/*
 * Controls a patrolling slime that may start on the ceiling, drops crystal trail objects on a
 * timer, and bursts into a fan of bouncing lasers when it dies. Update keeps one DropCrystal
 * coroutine pending through _canDrop. Once health reaches a threshold scaled by zone level, Update
 * starts OnSlimeDeadCoroutine to freeze the slime, wait, run SlimeExplode and kill it. OnDeath
 * covers deaths from other causes, and both paths set alreadyExploded so the lasers spawn once per
 * life until OnRevive clears it. A ceiling walker that loses the ceiling switches to floor walking
 * for good.
 */
using System.Collections;
using NaughtyAttributes;
using DG.Tweening;
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using MoreMountains.Tools;
using UnityEngine;

public class LightSlimeController : MonoBehaviour
{
    [SerializeField] private bool ceilingWalking;

    [SerializeField] private Transform model;
    public Vector3 HoleDetectionOffsetIfCeilingWalking = new Vector3(0, 0, 0);

    [SerializeField] private float healthPointsToDie;

    [SerializeField] private float timeToExplode = 2;

    [Header("Death")]
    [SerializeField] private BouncingLaserSlime laserPrefab;
    /// <summary>
    /// Number of lasers spawned per explosion; SlimeExplode divides 250 degrees among them.
    /// </summary>
    [SerializeField] private int laserCount;

    /// <summary>
    /// Set by whichever of OnDeath or OnSlimeDeadCoroutine fires the lasers first, so they spawn
    /// once until OnRevive clears it.
    /// </summary>
    private bool alreadyExploded;

    [Header("Crystal Trail")]
    [SerializeField] private bool haveTrail = true;
    [SerializeField] private Transform _crystalInstantiationPos;
    [SerializeField] private GameObject _crystalTrail;
    [SerializeField] private GameObject _crystalTrailCeiling;
    [SerializeField] private GameObject _smokeSlime;

    [SerializeField] private float timeBetweenDropCrystal;

    [Header("Feedbacks")]
    [SerializeField] private MMFeedbacks stepsFeedbacks;
    [SerializeField] private MMFeedbacks deathFeedbacks;
    [SerializeField] private MMFeedbacks explosionFeedbacks;
    [SerializeField] private MMFeedbacks patrolFeedbacks;
    /// <summary>
    /// True while no drop coroutine is pending; DropCrystal sets it back after each drop.
    /// </summary>
    private bool _canDrop = true;

    private CorgiController _corgiController;
    private AIActionPatrolAeternum _aiActionPatrolTelvitor;
    private Character _character;
    private Health _health;

    /// <summary>
    /// Armed only after the slime has touched the ceiling, so CheckFalling can tell a fall from
    /// never having reached the ceiling.
    /// </summary>
    private bool _canCheckFalling;
    private bool exploding;

    private float _randomFlip;

    private static readonly int AnimatorExplosion = Animator.StringToHash("Explosion");
    private Animator _animator;
    private float _startSpeed;
    /// <summary>
    /// Health at or below which the explosion starts; zero or less means not yet computed.
    /// </summary>
    private float _minHealth;


    private void Awake()
    {
        _corgiController = GetComponent<CorgiController>();
        _aiActionPatrolTelvitor = GetComponent<AIActionPatrolAeternum>();
        _character = GetComponent<Character>();
        _health = GetComponent<Health>();
        _animator = GetComponent<Animator>();
    }

    private void Start()
    {
        _health.SlimeDeath = true;
        _animator.SetBool(AnimatorExplosion, false);

        if (model && _corgiController && ceilingWalking)
        {
            WalkOnCeil();
        }

        // Flips the model on x when the spawn direction's name differs from the initial facing's.
        if (_character && !_character.InitialFacingDirection.ToString().Equals(_character.DirectionOnSpawn.ToString()))
        {
            var scale = model.localScale;
            scale.x *= -1;
            model.localScale = scale;
        }

        _startSpeed = GetComponent<CharacterHorizontalMovement>().MovementSpeed;
        _health.OnRevive += OnRevive;
        _health.OnDeath += OnDeath;
    }

    private void OnRevive()
    {
        // Stops pending drop and explosion coroutines, then restores the AI, animator, speed and
        // trail for the new life.
        StopAllCoroutines();
        GetComponent<AIBrain>().BrainActive = true;
        _health.SlimeDeath = true;
        _animator.enabled = true;
        _animator.SetBool(AnimatorExplosion, false);
        GetComponent<CharacterHorizontalMovement>().MovementSpeed = _startSpeed;
        alreadyExploded = false;
        _canDrop = true;
    }

    private void OnDeath()
    {
        patrolFeedbacks?.StopFeedbacks();
        // Spawns lasers only when the explosion coroutine has not already done so.
        if (!alreadyExploded)
        {
            alreadyExploded = true;
            deathFeedbacks.StopFeedbacks();
            SlimeExplode();
        }
    }


    private void WalkOnCeil()
    {
        _aiActionPatrolTelvitor.HoleDetectionOffset = HoleDetectionOffsetIfCeilingWalking;
        // Positive gravity pairs with the negative y scale for walking on the ceiling; WalkOnFloor
        // restores both signs.
        _corgiController.Parameters.Gravity = Mathf.Abs(_corgiController.Parameters.Gravity);
        var modelScales = model.localScale;
        modelScales.y = -Mathf.Abs(modelScales.y);
        model.localScale = modelScales;
        var pos = _crystalInstantiationPos.localPosition;
        pos.y = Mathf.Abs(pos.y);
        // The spawn point moves to the other side plus 2 units, so y = -1 becomes 3; the smoke
        // moves by 1 unit the same way.
        pos.y += 2;
        _crystalInstantiationPos.localPosition = pos;
        var smokePos = _smokeSlime.transform.localPosition;
        smokePos.y = Mathf.Abs(smokePos.y);
        smokePos.y++;
        _smokeSlime.transform.localPosition = smokePos;
    }

    private void WalkOnFloor()
    {
        _aiActionPatrolTelvitor.HoleDetectionOffset = Vector3.zero;
        _corgiController.Parameters.Gravity = -Mathf.Abs(_corgiController.Parameters.Gravity);
        var modelScales = model.localScale;
        modelScales.y = Mathf.Abs(modelScales.y);
        model.localScale = modelScales;
        var pos = _crystalInstantiationPos.localPosition;
        pos.y = -Mathf.Abs(pos.y);
        pos.y -= 2;
        _crystalInstantiationPos.localPosition = pos;
        var smokePos = _smokeSlime.transform.localPosition;
        smokePos.y = -Mathf.Abs(smokePos.y);
        smokePos.y--;
        _smokeSlime.transform.localPosition = smokePos;
    }

    private void Update()
    {
        // _canDrop is cleared at the end of every Update, so only one DropCrystal coroutine is
        // waiting at any time.
        if (_canDrop)
        {
            StartCoroutine(DropCrystal());
        }

        if (_minHealth <= 0)
        {
            var zoneLevel = PersistentSingleton<GameManager>.Instance.CurrentSceneConfig.zoneLevel;
            var modifier = PersistentSingleton<GameManager>.Instance.mobsLifeModifier;
            // Example: maximum health 200, healthPointsToDie 30, zone level 2 and modifier 1 give
            // 200 - (30 + 2³) = 162. A result of zero or less is recomputed each frame.
            _minHealth = _health.MaximumHealth - (healthPointsToDie + Mathf.Pow(zoneLevel, 2 + modifier));
        }

        if (_health && _health.CurrentHealth <= _minHealth)
        {
            // Without a laser prefab the slime never enters the explosion sequence, and this frame
            // skips the rest of Update, CheckFalling included.
            if (!laserPrefab) return;
            _canDrop = false;
            // Started again on each frame below the threshold; the exploding flag turns the extra
            // starts into no-ops.
            StartCoroutine(OnSlimeDeadCoroutine());
        }
        else if (!_health)
        {
            StopAllCoroutines();
        }

        _canDrop = false;

        CheckFalling();
    }

    private void CheckFalling()
    {
        if (!ceilingWalking) return;

        if (!_canCheckFalling && _corgiController.State.IsCollidingAbove)
        {
            _canCheckFalling = true;
        }

        // Once ceiling contact has been made and then lost, the slime switches to floor walking;
        // clearing ceilingWalking makes this happen once.
        if (_canCheckFalling && !_corgiController.State.IsCollidingAbove)
        {
            ceilingWalking = false;
            WalkOnFloor();
        }
    }


    private IEnumerator OnSlimeDeadCoroutine()
    {
        if (exploding) yield break;
        exploding = true;
        GetComponent<AIBrain>().BrainActive = false;
        GetComponent<CharacterHorizontalMovement>().MovementSpeed = 0;
        deathFeedbacks?.PlayFeedbacks();
        _animator.SetBool(AnimatorExplosion, true);
        float startTime = Time.time;
        // Ends after timeToExplode seconds, or sooner once the player is dead with TotalDie set.
        yield return new WaitUntil(() => Time.time - startTime > timeToExplode || (KingVariables._Character.ConditionState.CurrentState == CharacterStates.CharacterConditions.Dead && KingVariables._Character.TotalDie));

        // alreadyExploded is set before Kill, so if Kill raises OnDeath, that handler does not
        // spawn lasers a second time.
        if (_health.IsAlive && !alreadyExploded)
        {
            alreadyExploded = true;
            SlimeExplode();
            _health.SlimeDeath = false;
            _health.Kill();
        }

        // The animator stays off until OnRevive turns it back on.
        _animator.enabled = false;
        exploding = false;
    }

    private void SlimeExplode()
    {
        // With 5 lasers the spacing is 50 degrees; a random start of 10 gives 10, 60, 110, 160 and
        // 210 degrees about z. Explosion feedbacks are played once per laser.
        var distBetweenLasers = 250.0f / laserCount;
        var rotation = Random.Range(-20f, 20f);

        for (var i = 0; i < laserCount; i++)
        {
            Instantiate(laserPrefab, transform.position, Quaternion.AngleAxis(rotation, Vector3.forward));
            rotation += distBetweenLasers;
            explosionFeedbacks.PlayFeedbacks();
        }
    }

    private IEnumerator DropCrystal()
    {
        // When haveTrail is false, nothing is dropped and _canDrop is never set again, so the
        // trail stops for good.
        if (haveTrail)
        {
            if (!ceilingWalking)
            {
                yield return new WaitForSeconds(timeBetweenDropCrystal);
                Instantiate(_crystalTrail, _crystalInstantiationPos.position, Quaternion.identity);
                _canDrop = true;
            }
            else
            {
                yield return new WaitForSeconds(timeBetweenDropCrystal);
                Instantiate(_crystalTrailCeiling, _crystalInstantiationPos.position, Quaternion.identity);
                _canDrop = true;
            }
        }
    }

    /// <summary>
    /// The null-conditional lets this run on a slime with no step feedbacks assigned.
    /// </summary>
    private void PlayStepFeedback()
    {
        stepsFeedbacks?.PlayFeedbacks();
    }
}
