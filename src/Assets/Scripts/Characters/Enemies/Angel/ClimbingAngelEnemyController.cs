/*
 * Drives an angel enemy that slides up and down a fixed vertical track, aims its arms at the king,
 * and fires volleys of homing missiles while the player is in range. Each Action frame moves the
 * body toward one end of its MMPath, sets the wheel animation from that movement and recomputes an
 * aim height that Update eases moveIK toward. When no attack is running, Action starts the Attack
 * coroutine, which loops until NoAction clears playerInRange. Each missile gets its own
 * ProjectileCoroutine that launches it, pauses it and then re-aims it at the king. Death stops all
 * coroutines, clears any tower beam shield and kills the enemy after a delay; revive restores the
 * saved fly speed.
 */
using System;
using System.Collections;
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using MoreMountains.Tools;
using UnityEngine;

public class ClimbingAngelEnemyController : IController
{
    [SerializeField]
    private ShotConfig[] shotsConfigs = Array.Empty<ShotConfig>();

    [SerializeField] [Header("Settings")] private Character.FacingDirections lookDirection;
    [SerializeField]
    private float followSpeed;
    [SerializeField]
    private float maxAttackAngle;
    [SerializeField]
    private float timeBetweenShots;
    [SerializeField]
    private float projectileTimeToStop;
    [SerializeField]
    private float projectileTimeToFindPlayer;
    [SerializeField]
    private float wheelsSpeedMultiplier;
    [SerializeField]
    private float IKMoveSpeed;
    [SerializeField] [Min(0f)]
    private float maxYIK;
    [SerializeField] [Min(0f)]
    private float minYIK;

    [SerializeField] [Header("References")] private DefenseTowerBeanShield beanShield;
    
    [SerializeField] 
    private SpriteRenderer[] enemyDeathSprites;
    
    [SerializeField]
    private Transform deathPos;
    [SerializeField]
    private Transform moveIK;

    private CharacterSoulContainer _characterSoulContainer;
    private bool _working;
    private float _currentLookIk;
    private float _defaultSpeed;

    private MMPath _mmPath;
    private Vector2 _initialPathPosition;
    private DetectorLineAeternum _detectorLineAeternum;

    private MaterialPropertyBlock _properties;
    private static readonly int ShaderPosition = Shader.PropertyToID("_Pos");
    private static readonly int AnimatorStatus = Animator.StringToHash("status");
    private static readonly int AnimatorAttackRight = Animator.StringToHash("AttackRight");
    private static readonly int AnimatorAttackLeft = Animator.StringToHash("AttackLeft");
    private static readonly int AnimatorWheelsSpd = Animator.StringToHash("WheelsSpd");
    private static readonly int AnimatorDeath = Animator.StringToHash("Death");

    protected override void Awake()
    {
        base.Awake();
        
        _characterSoulContainer = GetComponentInChildren<CharacterSoulContainer>(true);
        if (_characterSoulContainer == null)
        {
            _characterSoulContainer = GetComponentInParent<CharacterSoulContainer>();
        }
        
        _mmPath = GetComponent<MMPath>();
        _detectorLineAeternum = GetComponent<DetectorLineAeternum>();
        
        if (lookDirection != Character.FacingDirections.Right)
        {
            // The detector offset is authored for a right-facing enemy, so it is mirrored for any
            // other facing.
            _detectorLineAeternum.DetectionOriginOffset *= -1f;
        }
        
        // The spawn position is the bottom of the track; the second path element's offset added to
        // it gives the top.
        _initialPathPosition = transform.position;
        _properties = new MaterialPropertyBlock();
    }

    protected override void Start()
    {
        base.Start();
        StartCoroutine(FaceCoroutine());
    }
    
    /// <summary>
    /// Waits one frame before setting the facing scale. Left keeps scale x at 1 and Right mirrors
    /// it to -1; any other facing throws.
    /// </summary>
    private IEnumerator FaceCoroutine()
    {
        yield return null;
        switch (lookDirection)
        {
            case Character.FacingDirections.Left:
                enemyBody.transform.localScale = new Vector3(1f, 1f, 1f);
                break;
            case Character.FacingDirections.Right:
                enemyBody.transform.localScale = new Vector3(-1f, 1f, 1f);
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    protected override void Update()
    {
        base.Update();
        var y = moveIK.localPosition;
        // Eases the IK target's local height toward the value that Action or NoAction last
        // computed, so the aim never snaps.
        y.y = Mathf.Lerp(y.y, _currentLookIk, IKMoveSpeed * Time.deltaTime);
        moveIK.localPosition = y;
    }

    public override void Action()
    {
        base.Action();
        var position = transform.position;

        // True when the body is within 0.1 units of either end of the track; only the wheel
        // animation reads it, and the position update below still runs.
        var dontMove = Mathf.Abs(position.y - _initialPathPosition.y) < 0.1f
                           || Mathf.Abs(position.y - (_initialPathPosition.y + _mmPath.PathElements[1].PathElementPosition.y)) < 0.1f;
        
        // Mathf.Lerp clamps its factor to 0..1, so the step is full speed once the king is at
        // least one unit away vertically and shrinks as he gets closer. For example, with
        // followSpeed 4, deltaTime 0.02 and a 0.5 unit gap, the step is 0.04.
        var speed = Mathf.Lerp(0f, followSpeed * Time.deltaTime,
                               Mathf.Abs(position.y - KingVariables._theKing.transform.position.y));

        // Heads for the top of the track while below the king and for the bottom otherwise. This
        // needs at least two path elements.
        position.y = Mathf.MoveTowards(position.y,
                                       position.y < KingVariables._theKing.transform.position.y
                                           ? _initialPathPosition.y + _mmPath.PathElements[1].PathElementPosition.y
                                           : _initialPathPosition.y, speed);

        if (dontMove)
        {
            characterAnimator.SetFloat(AnimatorWheelsSpd, 0f);
        }
        else if (position.y > transform.position.y)
        {
            // Dividing the per-frame step by deltaTime turns it back into units per second. Upward
            // movement gives a negative wheel speed and downward a positive one.
            characterAnimator.SetFloat(AnimatorWheelsSpd, -speed / Time.deltaTime * wheelsSpeedMultiplier);
        }
        else
        {
            characterAnimator.SetFloat(AnimatorWheelsSpd, speed / Time.deltaTime * wheelsSpeedMultiplier);
        }

        // Locks x to the spawn column so only vertical movement is ever applied.
        position.x = _initialPathPosition.x;
        transform.position = position;

        var ikEndAngle = Vector2.SignedAngle(
                                          lookDirection == Character.FacingDirections.Right
                                              ? Vector2.right
                                              : Vector2.left, KingVariables._theKing.transform.position - transform.position);

        // The signed angle from the facing direction to the king is clamped and then remapped onto
        // the IK height range. For example, with maxAttackAngle 45, minYIK 0 and maxYIK 2, an
        // angle of 22.5 gives (22.5+45)/90*2 = 1.5.
        ikEndAngle = Mathf.Clamp(ikEndAngle, -maxAttackAngle, maxAttackAngle);

        _currentLookIk = MMMaths.Remap(ikEndAngle, -maxAttackAngle, maxAttackAngle, minYIK, maxYIK);

        // _working keeps a second Attack coroutine from starting while one is running, and dead
        // enemies never start one.
        if (_working || !health.IsAlive)
        {
            return;
        }

        StartCoroutine(Attack());
    }

    public override void NoAction()
    {
        base.NoAction();
        // Clearing playerInRange is what ends the for and do-while loops in Attack.
        playerInRange = false;
        characterAnimator.SetFloat(AnimatorWheelsSpd, -corgiController.Speed.y * wheelsSpeedMultiplier);
        _currentLookIk = MMMaths.Remap(
                                       corgiController.Speed.y, -characterFly.FlySpeed, characterFly.FlySpeed,
                                       minYIK, maxYIK);

        // When FlySpeed is zero, as it is after death, the remap range collapses and can produce
        // NaN, so the aim height falls back to 0.
        if (float.IsNaN(_currentLookIk))
        {
            _currentLookIk = 0f;
        }
    }

    protected override void OnEnemyDeath()
    {
        base.OnEnemyDeath();
        StopAllCoroutines();

        // The fly speed is saved here so OnEnemyRevive can restore it.
        _defaultSpeed = characterFly.FlySpeed;
        characterFly.FlySpeed = 0f;
        foreach (var spriteRenderer in enemyDeathSprites)
        {
            // A property block lets each renderer get the death position in the shader's _Pos
            // without changing the shared material.
            spriteRenderer.GetPropertyBlock(_properties);
            _properties.SetVector(ShaderPosition, deathPos.position);
            spriteRenderer.SetPropertyBlock(_properties);
        }

        characterAnimator.SetBool(AnimatorDeath, true);
        characterAnimator.SetBool(AnimatorAttackLeft, false);
        characterAnimator.SetBool(AnimatorAttackRight, false);

        if (beanShield != null && beanShield.BeamController != null)
        {
            // The shield's beam back-reference is set by DefenseTowerBeamController.SetShield;
            // clearing it lets the tower's beam close and destroy itself.
            beanShield.BeamController.ClearShield();
        }
        
        StartCoroutine(DelayedDeath());
    }

    private IEnumerator DelayedDeath()
    {
        // The force is zeroed one frame after death, then the respawn kill waits 1.8 seconds,
        // presumably so the death animation can play out.
        yield return null;
        corgiController.SetForce(Vector2.zero);
        yield return new WaitForSeconds(1.8f);
        autoRespawn.Kill();
    }

    protected override void OnEnemyRevive()
    {
        base.OnEnemyRevive();
        // StopAllCoroutines at death can cut Attack off before it resets _working, so revive
        // clears the flag or no new attack could ever start.
        _working = false;
        characterFly.FlySpeed = _defaultSpeed;
        characterAnimator.SetBool(AnimatorDeath, false);
    }

    private IEnumerator Attack()
    {
        _working = true;
        characterAnimator.SetInteger(AnimatorStatus, 1);

        // Fires each configured shot in order, stopping early if the player leaves range, and
        // repeats the whole volley while they stay. The yield after each pass keeps an empty
        // shotsConfigs from looping endlessly within one frame.
        do
        {
            for (var i = 0; i < shotsConfigs.Length && playerInRange; ++i)
            {
                var shotsConfig = shotsConfigs[i];
                shotsConfig.loadShotFeedbacks?.PlayFeedbacks();

                switch (shotsConfig.arm)
                {
                    case Arm.Left:
                        characterAnimator.SetBool(AnimatorAttackLeft, true);
                        break;
                    case Arm.Right:
                        characterAnimator.SetBool(AnimatorAttackRight, true);
                        break;
                }
                // This fixed 0.87-second wait sits between the arm's load animation and the
                // missile spawning.
                yield return new WaitForSeconds(0.87f);
                var angel = Instantiate(shotsConfig.projectilePrefab, shotsConfig.shotSpawnPoint.position,
                                        Quaternion.identity);
                
                // The coroutine runs on the missile, not on this enemy, so StopAllCoroutines at
                // death does not stop the missile's homing sequence.
                angel.StartCoroutine(ProjectileCoroutine(angel));
                
                shotsConfig.shootFeedbacks?.PlayFeedbacks();
                
                switch (shotsConfig.arm)
                {
                    case Arm.Left:
                        characterAnimator.SetBool(AnimatorAttackLeft, false);
                        break;
                    case Arm.Right:
                        characterAnimator.SetBool(AnimatorAttackRight, false);
                        break;
                }

                yield return new WaitForSeconds(timeBetweenShots);
            }
            yield return null;
        } while (playerInRange);

        characterAnimator.SetInteger(AnimatorStatus, 0);
        _working = false;
    }

    private enum Arm
    {
        Left,
        Right,
    }

    [Serializable]
    private class ShotConfig
    {
        public Arm arm;
        public BouncingMissileController projectilePrefab;
        public Transform shotSpawnPoint;
        public MMFeedbacks loadShotFeedbacks;
        public MMFeedbacks shootFeedbacks;
    }
    /// <summary>
    /// Launches the missile at 35 degrees for a right-facing enemy or 145 degrees for a left-facing
    /// one. After projectileTimeToStop it halts the missile and makes its body kinematic. After
    /// projectileTimeToFindPlayer it points the missile at where the king is at that moment and
    /// restores the original speed.
    /// </summary>
    private IEnumerator ProjectileCoroutine(BouncingMissileController projectile)
    {
        var isFacingRight = lookDirection == Character.FacingDirections.Right;
        projectile.MoveDirection = Quaternion.AngleAxis((isFacingRight ? 35 : 145), Vector3.forward) * Vector2.right;

        if (_characterSoulContainer != null)
        {
            // Attaches this enemy's soul container to the missile so anything reading the
            // extension can trace the missile back to it.
            projectile.gameObject.AddComponent<CharacterSoulContainerExtension>().SoulContainer =
                _characterSoulContainer;
        }
        
        yield return new WaitForSeconds(projectileTimeToStop);
        var defaultSpeed = projectile.Speed;
        projectile.Speed = 0f;
        if (projectile.TryGetComponent(out Rigidbody2D body))
        {
            body.isKinematic = true;
            body.velocity = Vector2.zero;
        }

        yield return new WaitForSeconds(projectileTimeToFindPlayer);
        
        projectile.MoveDirection = KingVariables._theKing.transform.position - projectile.transform.position;
        projectile.Speed = defaultSpeed;
    }
}
