/*
 * Drives a slime enemy that patrols on the floor or on the ceiling, leaves a crystal trail, and at
 * half health or on death sprays bouncing projectiles over a half circle; each projectile then
 * turns toward the king. Update starts one DropCrystal coroutine at a time through _canDrop,
 * begins the explosion countdown at low health, toggles the trail particles with surface contact
 * and calls CheckFalling to drop a ceiling walker to floor mode. OnDeath, OnSlimeDeadCoroutine and
 * OnRevive share the alreadyExploded and exploding flags, so the burst fires once per life and
 * both flags are cleared on revive. Each spawned projectile runs its own ProjectileMovement
 * coroutine, which lets it fly out and then steers it.
 */
using System.Collections;
using System.Collections.Generic;
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using MoreMountains.Tools;
using UnityEngine;
using DG.Tweening;

public class DragonSlimeGreenController : MonoBehaviour
{
    /// <summary>
    /// When true at Start, the slime begins upside down on the ceiling; CheckFalling clears it when
    /// the slime leaves the ceiling.
    /// </summary>
    [SerializeField]
    private bool ceilingWalking = false;
    [SerializeField]
    private Transform model;
    [SerializeField]
    BouncingMissileController projectilePrefab = null;
    [SerializeField]
    float healthPointsToDie = 0f;
    /// <summary>
    /// Longest wait, in seconds, of the countdown before the burst is forced.
    /// </summary>
    [SerializeField] private float timeToExplode = 2f;
    [SerializeField]
    int shrapnelCount = 0;
    bool alreadyExploded = false;
    private static readonly int AnimatorExplosion = Animator.StringToHash("Explosion");

    [Header("Crystal Trail")]
    [SerializeField]
    Transform _crystalInstantiationPos = null;

    [SerializeField]
    GameObject _crystalTrail;
    [SerializeField]
    GameObject _crystalTrailCeiling;
    [SerializeField]
    GameObject _smokeSlime;
    [SerializeField]
    ParticleSystem trailParticles;

    [Header("Feedbacks")]
    [SerializeField]
    MMFeedbacks stepsFeedbacks;
    [SerializeField] MMFeedbacks deathFeedbacks;
    [SerializeField] MMFeedbacks explosionFeedbacks;
    [SerializeField] MMFeedbacks patrolFeedbacks;

    CorgiController _corgiController;
    AIActionPatrolAeternum _aiActionPatrolTelvitor;
    Character _character;
    Health _health;
    /// <summary>
    /// Handshake with DropCrystal: Update starts a drop while this is true and clears it in the
    /// same frame, and the coroutine sets it again after spawning, so only one drop is pending at a
    /// time.
    /// </summary>
    bool _canDrop = true;
    /// <summary>
    /// Armed after the first ceiling contact, so the fall check ignores the time before the slime
    /// reaches the ceiling.
    /// </summary>
    bool _canCheckFalling = false;
    /// <summary>
    /// Guards OnSlimeDeadCoroutine, which Update starts every frame at low health; later copies
    /// exit at once.
    /// </summary>
    bool exploding;
    float _timeBetweenDropCrystal;
    float _randomFlip;
    Animator _animator;
    /// <summary>
    /// Cached at Start so OnRevive can undo the zero speed set by the countdown.
    /// </summary>
    float _startSpeed;
    public Vector3 HoleDetectionOffsetIfCeilingWalking = new Vector3(0f, 0f, 0f);

    void Awake()
    {
        _corgiController = GetComponent<CorgiController>();
        _aiActionPatrolTelvitor = GetComponent<AIActionPatrolAeternum>();
        _character = GetComponent<Character>();
        _health = GetComponent<Health>();
        _animator = GetComponent<Animator>();
    }

    void Start()
    {
        _health.SlimeDeath = true;
        _animator.SetBool(AnimatorExplosion, false);
        if (model != null && _corgiController != null && ceilingWalking)
            WalkOnCeil();

        if (_character != null)
        {
            // The facing values are compared by their string names; a mismatch negates the model's
            // x scale.
            if (!_character.InitialFacingDirection.ToString().Equals(_character.DirectionOnSpawn.ToString()))
            {
                Vector3 scale = model.localScale;
                scale.x *= -1;
                model.localScale = scale;
            }
        }

        _startSpeed = GetComponent<CharacterHorizontalMovement>().MovementSpeed;
        _health.OnRevive += OnRevive;
        _health.OnDeath += OnDeath;

        if (patrolFeedbacks && !patrolFeedbacks.IsPlaying)
            patrolFeedbacks.PlayFeedbacks();
    }

    /// <summary>
    /// Restores the slime for a new life: it stops coroutines, re-enables the AI and the animator,
    /// restores the speed and resets the drop and explosion flags.
    /// </summary>
    void OnRevive()
    {
        StopAllCoroutines();
        GetComponent<AIBrain>().BrainActive = true;
        _health.SlimeDeath = true;
        _animator.enabled = true;
        _animator.SetBool(AnimatorExplosion, false);
        GetComponent<CharacterHorizontalMovement>().MovementSpeed = _startSpeed;
        alreadyExploded = false;
        exploding = false;
        _canDrop = true;
    }

    /// <summary>
    /// alreadyExploded stops a second burst when the countdown has already exploded and killed the
    /// slime.
    /// </summary>
    void OnDeath()
    {
        if (patrolFeedbacks) patrolFeedbacks.StopFeedbacks();
        if (!alreadyExploded)
        {
            alreadyExploded = true;
            deathFeedbacks.StopFeedbacks();
            SlimeExplode();
        }
    }


    /// <summary>
    /// Positive gravity pulls the controller upward; the model is flipped vertically and the
    /// crystal and smoke points move to the positive side, so a crystal point at -0.5 becomes 2.5.
    /// </summary>
    void WalkOnCeil()
    {
        _aiActionPatrolTelvitor.HoleDetectionOffset = HoleDetectionOffsetIfCeilingWalking;
        _corgiController.Parameters.Gravity = Mathf.Abs(_corgiController.Parameters.Gravity);
        Vector3 scaleModel = model.localScale;
        scaleModel.y = -Mathf.Abs(scaleModel.y);
        model.localScale = scaleModel;
        Vector3 posCrystal = _crystalInstantiationPos.localPosition;
        posCrystal.y = Mathf.Abs(posCrystal.y);
        posCrystal.y += 2;
        _crystalInstantiationPos.localPosition = posCrystal;
        Vector3 posSmoke = _smokeSlime.transform.localPosition;
        posSmoke.y = Mathf.Abs(posSmoke.y);
        posSmoke.y += 1;
        _smokeSlime.transform.localPosition = posSmoke;
    }

    /// <summary>
    /// Returns to floor walking: negative gravity, upright model, and the crystal and smoke points
    /// placed on the negative side, 2 and 1 lower.
    /// </summary>
    void WalkOnFloor()
    {
        _aiActionPatrolTelvitor.HoleDetectionOffset = default;

        _corgiController.Parameters.Gravity = -Mathf.Abs(_corgiController.Parameters.Gravity);
        Vector3 scaleModel = model.localScale;
        scaleModel.y = Mathf.Abs(scaleModel.y);
        model.localScale = scaleModel;
        Vector3 posCrystal = _crystalInstantiationPos.localPosition;
        posCrystal.y = -Mathf.Abs(posCrystal.y);
        posCrystal.y -= 2;
        _crystalInstantiationPos.localPosition = posCrystal;
        Vector3 posSmoke = _smokeSlime.transform.localPosition;
        posSmoke.y = -Mathf.Abs(posSmoke.y);
        posSmoke.y -= 1;
        _smokeSlime.transform.localPosition = posSmoke;
    }

    void Update()
    {
        if (_canDrop)
            StartCoroutine(DropCrystal());

        // Half of MaximumHealth is the trigger; with a prefab set, drops stop and the countdown
        // starts, and losing the Health component stops all coroutines.
        if (_health && _health.CurrentHealth <= _health.MaximumHealth / 2)
        {
            if (!projectilePrefab)
                return;

            _canDrop = false;
            StartCoroutine(OnSlimeDeadCoroutine());
        }
        else if (!_health)
            StopAllCoroutines();

        // Particles play again only from the paused state while the slime touches its current
        // surface, and pause when it is off that surface.
        if (trailParticles)
        {
            if (ceilingWalking)
            {
                if (_corgiController.State.IsCollidingAbove && trailParticles.isPaused)
                    trailParticles.Play();
                else if (!_corgiController.State.IsCollidingAbove && trailParticles.isPlaying)
                    trailParticles.Pause();
            }
            else
            {
                if (_corgiController.State.IsGrounded && trailParticles.isPaused)
                    trailParticles.Play();
                else if (!_corgiController.State.IsGrounded && trailParticles.isPlaying)
                    trailParticles.Pause();
            }
        }

        // Clearing the flag here means a new drop waits until the running DropCrystal sets it
        // back.
        _canDrop = false;

        CheckFalling();
    }

    /// <summary>
    /// Only acts in ceiling mode: after contact with the ceiling has been seen once, losing it
    /// switches the slime to floor mode, and later calls return early.
    /// </summary>
    void CheckFalling()
    {
        if (!ceilingWalking) return;

        if (!_canCheckFalling && _corgiController.State.IsCollidingAbove == true)
        {
            _canCheckFalling = true;
        }

        if (_canCheckFalling && !_corgiController.State.IsCollidingAbove)
        {
            ceilingWalking = false;
            WalkOnFloor();
        }
    }

    IEnumerator OnSlimeDeadCoroutine()
    {
        if (exploding)
            yield break;

        exploding = true;
        GetComponent<AIBrain>().BrainActive = false;
        GetComponent<CharacterHorizontalMovement>().MovementSpeed = 0;
        if (deathFeedbacks)
            deathFeedbacks.PlayFeedbacks();

        _animator.SetBool(AnimatorExplosion, true);

        float startTime = Time.time;
        yield return new WaitUntil(() =>
        {
            // Waits for the timeout, or for the KingVariables character to be Dead with TotalDie
            // set; && is evaluated before ||.
            return ((Time.time - startTime > timeToExplode) || (KingVariables._Character.ConditionState.CurrentState == CharacterStates.CharacterConditions.Dead) && KingVariables._Character.TotalDie);
        });

        // Setting alreadyExploded before Kill lets a resulting OnDeath see that the burst is done.
        if (_health.IsAlive && !alreadyExploded)
        {
            alreadyExploded = true;
            SlimeExplode();
            _health.SlimeDeath = false;
            _health.Kill();
        }

        _animator.enabled = false;
        exploding = false;
    }

    void SlimeExplode()
    {
        if (explosionFeedbacks) explosionFeedbacks.PlayFeedbacks();

        if (projectilePrefab)
        {
            // Spreads the pieces over a half circle: 4 pieces give 45° steps, and with a random
            // offset of 10 the directions are 10, 55, 100 and 145°, all pointing into the upper
            // half plane.
            float angle = 180f / shrapnelCount;
            float randomOffset = Random.Range(0,angle);

            for (int i = 0; i < shrapnelCount; i++)
            {
                var shrap = Instantiate(projectilePrefab, transform.position,
                                        Quaternion.identity);

                shrap.MoveDirection = Quaternion.AngleAxis(angle * i + randomOffset, Vector3.forward) * Vector2.right;
                // The coroutine runs on the projectile itself, so it lasts as long as that
                // projectile rather than the slime.
                shrap.StartCoroutine(ProjectileMovement(shrap));
            }
        }
    }
    /// <summary>
    /// Flies straight for a distance equal to the king's distance from the spawn point, then turns
    /// toward where the king is now. For example, with the king 6 units away at spawn, the turn
    /// begins after 6 units of travel.
    /// </summary>
    IEnumerator ProjectileMovement(BouncingMissileController projectile)
    {
        Vector2 spawnPoint = projectile.transform.position;
        float distance = Vector2.Distance(spawnPoint, KingVariables._theKing.transform.position);
        // CanChaseTarget is cleared before the flight, and the tween below makes this coroutine's
        // only turn.
        projectile.CanChaseTarget = false;

        // Keeps waiting while the distance travelled from spawnPoint is still below the recorded
        // distance.
        yield return new WaitWhile(() => distance > Vector2.Distance(spawnPoint, projectile.transform.position));

        Vector2 dir = (KingVariables._theKing.transform.position - projectile.transform.position).normalized;

        // DOTween blends MoveDirection from its current value to dir over 0.3 seconds through the
        // getter and setter lambdas.
        DOTween.To(() => projectile.MoveDirection, (Vector2 v) => projectile.MoveDirection = v, dir, 0.3f);

    }

    /// <summary>
    /// After a random 0.5–1.5 s wait it spawns a crystal and sets _canDrop for the next cycle.
    /// Without _crystalTrail it ends without setting the flag, so dropping stops.
    /// </summary>
    IEnumerator DropCrystal()
    {

        if (_crystalTrail)
        {

            if (!ceilingWalking)
            {
                _timeBetweenDropCrystal = Random.Range(0.5f, 1.5f);
                _randomFlip = Random.Range(0.0f, 2.0f);

                if (_crystalTrail)
                {
                    var spriteRenderer = _crystalTrail.GetComponentInChildren<SpriteRenderer>();

                    // A 0–2 roll of 1 or less, about half the time, flips the sprite on the
                    // referenced _crystalTrail object, which the following Instantiate copies.
                    if (spriteRenderer && _randomFlip <= 1f)
                        spriteRenderer.flipY = true;
                    else if (spriteRenderer && _randomFlip > 1f)
                        spriteRenderer.flipY = false;
                }

                yield return new WaitForSeconds(_timeBetweenDropCrystal);
                Instantiate(_crystalTrail, _crystalInstantiationPos.position, Quaternion.identity);

                _canDrop = true;
            }
            else
            {
                _timeBetweenDropCrystal = Random.Range(0.5f, 1.5f);
                _randomFlip = Random.Range(0.0f, 2.0f);

                var spriteRenderer = _crystalTrail.GetComponentInChildren<SpriteRenderer>();

                if (spriteRenderer && _randomFlip <= 1f)
                    spriteRenderer.flipY = true;
                else if (spriteRenderer && _randomFlip > 1f)
                    spriteRenderer.flipY = false;

                yield return new WaitForSeconds(_timeBetweenDropCrystal);
                // Ceiling mode spawns the ceiling crystal variant instead.
                Instantiate(_crystalTrailCeiling, _crystalInstantiationPos.position, Quaternion.identity);
                _canDrop = true;
            }
        }
    }

    void PlayStepFeedback()
    {
        if (stepsFeedbacks)
            stepsFeedbacks.PlayFeedbacks();
    }
}
