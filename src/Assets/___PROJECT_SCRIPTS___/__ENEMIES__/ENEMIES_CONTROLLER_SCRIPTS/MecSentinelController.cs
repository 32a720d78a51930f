/*
 * Flying enemy that patrols at patrolSpeed until OnControllerEnter starts a single alert
 * coroutine. The alert records where the king is, stops the sentinel, faces it toward the king,
 * plays animator status 1 to its end, disables the AI brain, waits alertTime and then charges at
 * attackSpeed toward the recorded point. Update drives the charge until the sentinel comes within
 * distanceToExplode; Explode then holds it still, fires a ring of damage dummies and kills it half
 * a second later. Awake also builds a tracker child and an oscillator child one unit from it, and
 * the oscillator is drawn as a gizmo.
 */
using System.Collections;
using MoreMountains.CorgiEngine;
using MoreMountains.Tools;
using UnityEngine;

public class MecSentinelController : IController
{
    [Header("Configuration")] [SerializeField]
    private float alertTime;

    [SerializeField]
    private float distanceToExplode;

    [Header("Oscillator")] [SerializeField]
    private float oscillatorSpeed = 90;

    [SerializeField]
    private float oscillatorAngle = 90;

    [Header("Movement")] [SerializeField]
    private float patrolSpeed;

    [SerializeField]
    private float attackSpeed;

    [Header("Dummies")] [SerializeField]
    private int damageDummyCount;

    [SerializeField]
    private Transform damageDummy;

    /// <summary>
    /// Hashing the parameter name once lets every SetInteger call use the int id instead of looking
    /// up the string each time.
    /// </summary>
    private static readonly int AnimatorStatus = Animator.StringToHash("status");

    private Animator _animator;
    private SpriteRenderer _spriteRenderer;
    private AIBrain _aiBrain;
    private Character _character;
    private CharacterFly _characterFly;
    private Health _health;

    private GameObject _tracker;
    private GameObject _oscillator;
    /// <summary>
    /// Non-null once the alert has begun, which is how OnControllerEnter keeps repeated entries
    /// from restarting the sequence.
    /// </summary>
    private Coroutine _alertCoroutine;

    private bool _attacking;
    private bool _exploding;

    private int _oscillatorDirection = -1;
    /// <summary>
    /// Snapshot taken when the alert starts, so the charge flies to this fixed point rather than
    /// following the king.
    /// </summary>
    private Vector3 _kingPositionAlerted;

    protected override void Awake()
    {
        base.Awake();

        _animator = GetComponent<Animator>();
        _spriteRenderer = GetComponentInChildren<SpriteRenderer>();
        _aiBrain = GetComponent<AIBrain>();
        _character = GetComponent<Character>();
        _characterFly = GetComponent<CharacterFly>();
        _health = GetComponent<Health>();

        // The tracker sits on the sentinel's origin, so rotating it swings the oscillator child
        // around the sentinel.
        _tracker = new GameObject("Tracker");
        _tracker.transform.SetParent(transform);
        _tracker.transform.localPosition = Vector3.zero;

        _oscillator = new GameObject("Oscillator");
        _oscillator.transform.SetParent(_tracker.transform);
        // The tracker's local position is zero, so this places the oscillator exactly one unit
        // along the tracker's right axis.
        _oscillator.transform.localPosition = _tracker.transform.localPosition + Vector3.right;
    }

    protected override void Start()
    {
        base.Start();

        _characterFly.FlySpeed = patrolSpeed;
    }

    private void Update()
    {
        if (_attacking)
        {
            // Casting to Vector2 drops z before normalizing, so the inputs stay in the plane: a
            // target 3 right and 4 up gives moves of 0.6 and 0.8.
            var direction = (Vector2) (_kingPositionAlerted - transform.position);
            direction.Normalize();
            _characterFly.SetHorizontalMove(direction.x);
            _characterFly.SetVerticalMove(direction.y);

            // Clearing _attacking first keeps Update out of this branch afterwards, so Explode is
            // started only once.
            if (Vector2.Distance(transform.position, _kingPositionAlerted) < distanceToExplode)
            {
                _attacking = false;
                StartCoroutine(Explode());
            }
        }
    }

    public override void OnControllerEnter()
    {
        if (_alertCoroutine == null)
        {
            _alertCoroutine = StartCoroutine(Alert());
        }
    }

    private IEnumerator Alert()
    {
        // Turned off so the facing set by LookToKing is not overridden by the movement direction
        // during the charge.
        _character.FlipModelOnDirectionChange = false;
        _kingPositionAlerted = KingVariables._theKing.transform.position;
        _characterFly.FlySpeed = 0;

        LookToKing();
        yield return SetAnimatorStatusAndWait(1);
        // The brain is switched off only after the alert animation ends, so its actions stop while
        // Update steers the charge.
        _aiBrain.enabled = false;

        yield return new WaitForSeconds(alertTime);

        Attack();
    }

    private void Attack()
    {
        _attacking = true;
        _animator.SetInteger(AnimatorStatus, 2);
        _characterFly.FlySpeed = attackSpeed;
    }

    private IEnumerator Explode()
    {
        _exploding = true;
        // Speed zero holds the sentinel in place for the half second before Kill.
        _characterFly.FlySpeed = 0;

        DamageDummy();

        yield return new WaitForSeconds(0.5f);

        _health.Kill(); // Debe de morir.
    }

    private void DamageDummy()
    {
        // With 8 dummies each slice is 45 degrees; a random offset in [0, 45) rotates the whole
        // ring so the spread differs per explosion.
        var angleSlice = 360f / damageDummyCount;
        var randomAngleOffset = Random.Range(0, angleSlice);

        for (var i = 0; i < damageDummyCount; i++)
        {
            // Rotating about z points each dummy's right axis outward, which is the axis
            // MecSentinelDummyDamage moves along.
            Instantiate(damageDummy, transform.position,
                Quaternion.AngleAxis(angleSlice * i + randomAngleOffset, Vector3.forward));
        }
    }


    private void LookToKing()
    {
        LookTo(KingVariables._theKing.transform.position);
    }

    public void LookTo(Vector3 position)
    {
        // Equal x values fall through to facing right.
        if (transform.position.x > position.x)
        {
            _character.Face(Character.FacingDirections.Left);
        }
        else
        {
            _character.Face(Character.FacingDirections.Right);
        }
    }


    private void TrackerLookAt(Vector3 lookPoint)
    {
        var direction = (lookPoint - transform.position).normalized;
        TrackerDirection(direction);
    }

    private void TrackerDirection(Vector3 direction)
    {
        // The signed angle from +x lies in [-180, 180]; for example (0, 1) gives 90, turning the
        // tracker's right axis toward the direction.
        var angle = Vector2.SignedAngle(Vector2.right, direction);
        _tracker.transform.rotation = Quaternion.AngleAxis(angle, Vector3.forward);
    }


    private void MoveOscillator()
    {
        // Orbits the oscillator around the tracker's centre by oscillatorSpeed degrees per second,
        // with the sign taken from the current direction.
        _oscillator.transform.RotateAround(
            _tracker.transform.position,
            Vector3.forward,
            _oscillatorDirection * oscillatorSpeed * Time.deltaTime
        );

        // Euler z comes back in [0, 360), so a swing below zero reads near 360. With
        // oscillatorAngle 90 the direction reverses at 45 going up and at 315 going down, sweeping
        // 45 degrees each way.
        var zRotation = _oscillator.transform.localRotation.eulerAngles.z;

        if (_oscillatorDirection > 0 && zRotation >= oscillatorAngle / 2)
        {
            if (zRotation >= oscillatorAngle / 2 && zRotation <= 180)
            {
                _oscillatorDirection = -1;
            }
        }
        else if (_oscillatorDirection < 0 && zRotation <= 360 - oscillatorAngle / 2)
        {
            if (zRotation >= 180 && zRotation <= 360 - oscillatorAngle / 2)
            {
                _oscillatorDirection = 1;
            }
        }
    }


    private IEnumerator SetAnimatorStatusAndWait(int status)
    {
        _animator.SetInteger(AnimatorStatus, status);
        // The one-frame wait lets the animator enter the new state, so the length read next
        // belongs to that state and not the previous one.
        yield return null; // Wait for status transition;
        yield return new WaitForSeconds(_animator.GetCurrentAnimatorStateInfo(0).length);
    }

    private void OnDrawGizmos()
    {
        // Both objects exist only after Awake, so the gizmo is skipped before then.
        if (_tracker && _oscillator)
        {
            Gizmos.color = Color.red;
            Gizmos.DrawSphere(_oscillator.transform.position, 0.15f);
        }
    }
}
