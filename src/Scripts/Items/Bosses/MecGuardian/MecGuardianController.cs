/*
 * Runs a flying guardian that, while the brain calls Action, moves toward the king in diagonal
 * bursts and then charges at where the king stood. The Pursuit coroutine ends with Attack once
 * within `attackMinDistance`. Otherwise it picks one of four diagonals and waits on
 * SpeedAndRotation, which ramps speed up and down, turns the body 90 degrees and pauses. Action
 * feeds the current direction to CharacterFly each call; a charge that gets within 1 unit of its
 * target starts a new pursuit after 1 second. Each frame, Shield makes the guardian invulnerable
 * unless the king lies inside the body's up-facing cone.
 */
using MoreMountains.CorgiEngine;
using System.Collections;
using UnityEngine;

public class MecGuardianController : IController
{
    private static readonly int AnimatorStatus = Animator.StringToHash("status");

    [Header("Configuration")]
    [SerializeField] private float receivingDamageAngle;

    [Header("Movement")]
    [SerializeField] private float pursuitSpeed;
    [SerializeField] private float pursuitPauseDuration;
    [SerializeField] private float pursuitRotationDuration;
    [SerializeField] private float attackSpeed;
    [SerializeField] private float attackMinDistance;

    [Header("References")]
    [SerializeField] private Transform body;


    private Animator _animator;
    private CorgiController _corgiController;
    private Character _character;
    private CharacterFly _characterFly;
    private Health _health;

    private bool _inPatrol = true;
    private bool _inPursuit;
    private bool _inAttack;
    /// <summary>
    /// A non-null handle means a pursuit owns movement, so Action starts no second one.
    /// </summary>
    private Coroutine _pursuitCoroutine;
    private Coroutine _speedAndRotation;
    private Vector3 _pursuitDirection;
    private Vector3 _attackKingPosition;

    protected override void Awake()
    {
        base.Awake();
        _corgiController = GetComponent<CorgiController>();
        _animator = GetComponent<Animator>();
        _character = GetComponent<Character>();
        _characterFly = GetComponent<CharacterFly>();
        _health = GetComponent<Health>();
    }

    public override void OnControllerEnter() { }

    public override void OnControllerExit()
    {
        // Clearing the flag ends the pursuit loop after the current burst, which then nulls its
        // handle.
        Patrol();
    }

    protected override void Update()
    {
        base.Update();

        Shield();
    }

    public override void Action()
    {
        if (_pursuitCoroutine == null)
            _pursuitCoroutine = StartCoroutine(Pursuit(0f));

        if (_inPursuit)
        {
            _characterFly.SetHorizontalMove(_pursuitDirection.x);
            _characterFly.SetVerticalMove(_pursuitDirection.y);
        }
        else if (_inAttack)
        {
            Vector2 direction = _attackKingPosition - transform.position;
            direction.Normalize();
            _characterFly.SetHorizontalMove(direction.x);
            _characterFly.SetVerticalMove(direction.y);
            
            // The pursuit that began this charge ended with a yield break and left its handle set,
            // which blocked a new pursuit during the charge; the handle is replaced here.
            if (Vector2.Distance(transform.position, _attackKingPosition) < 1f)
            {
                _inAttack = false;
                _pursuitCoroutine = StartCoroutine(Pursuit(1f));
            }
        }
    }

    private void Patrol()
    {
        _inPursuit = false;
    }

    private IEnumerator Pursuit(float delay)
    {
        yield return new WaitForSeconds(delay);

        // Waits for any burst still running from an earlier loop, so two never drive the body at
        // once.
        if (_speedAndRotation != null)
            yield return _speedAndRotation;

        _inPursuit = true;

        _characterFly.FlySpeed = 0f;

        while (_inPursuit)
        {
            // Comprobación de distancia mínima
            if ((KingVariables._theKing.transform.position - transform.position).magnitude < attackMinDistance)
            {
                _inPursuit = false;

                Attack();

                yield break;
            }

            CalculatePursuitDirection();

            _speedAndRotation = StartCoroutine(SpeedAndRotation());

            yield return _speedAndRotation;

            _speedAndRotation = null;
        }

        _pursuitCoroutine = null;
    }

    private IEnumerator SpeedAndRotation()
    {
        Quaternion currentRotation = body.rotation;
        float targetAngle;

        // A target to the right turns the body clockwise by 90°; one to the left turns it
        // counterclockwise.
        if (_pursuitDirection.x > 0)
            targetAngle = -90f;
        else
            targetAngle = 90f;

        yield return null;

        _animator.SetInteger(AnimatorStatus, 1);

        // i runs from 0 to 1 over `pursuitRotationDuration` seconds. PingPong(i*2,1) peaks at
        // i=0.5; with pursuitSpeed 6 and 1 s, the speed is 3 at 0.25 s, 6 at 0.5 s and 3 at 0.75
        // s.
        for (float i = 0; i <= 1f; i += (1f / pursuitRotationDuration) * Time.deltaTime)
        {
            _characterFly.FlySpeed = Mathf.PingPong(i * 2, 1) * pursuitSpeed;
            body.rotation = Quaternion.AngleAxis(Mathf.Lerp(0f, targetAngle, i), Vector3.forward) * currentRotation;

            yield return null;
        }

        // Snaps to the exact end angle, since the loop can stop just short of i=1.
        body.rotation = currentRotation * Quaternion.AngleAxis(targetAngle, Vector3.forward);

        _characterFly.FlySpeed = 0f;

        yield return new WaitForSeconds(pursuitPauseDuration);

        _animator.SetInteger(AnimatorStatus, 0);
    }

    private void CalculatePursuitDirection()
    {
        // The king counts as above unless more than 0.75 below; for example, king y=2 and guardian
        // y=2.5 gives 2.75 > 2.5, so the guardian goes up.
        if (KingVariables._theKing.transform.position.y + 0.75f > transform.position.y)
        {
            if (KingVariables._theKing.transform.position.x > transform.position.x)
                _pursuitDirection = new Vector2(1, 1).normalized;
            else
                _pursuitDirection = new Vector2(-1, 1).normalized;
        }
        else
        {
            if (KingVariables._theKing.transform.position.x > transform.position.x)
                _pursuitDirection = new Vector2(1, -1).normalized;
            else
                _pursuitDirection = new Vector2(-1, -1).normalized;
        }
    }

    private void Attack()
    {
        _inAttack = true;
        // Stores a snapshot, so the charge goes to where the king was, not where the king is now.
        _attackKingPosition = KingVariables._theKing.transform.position;
        _characterFly.FlySpeed = attackSpeed;
    }

    private void LookToKing()
    {
        if (transform.position.x > KingVariables._theKing.transform.position.x)
        {
            _character.Face(Character.FacingDirections.Left);
        }
        else
        {
            _character.Face(Character.FacingDirections.Right);
        }
    }

    private void Shield()
    {
        // Angle between the body's up vector and the direction to the king. With
        // receivingDamageAngle 45, a king 30° off is hittable and one 60° off is not.
        float angle = Mathf.Abs(Vector3.Angle(body.up, (KingVariables._theKing.transform.position - body.position).normalized));
        _health.Invulnerable = angle > receivingDamageAngle;
    }

    private void OnDrawGizmos()
    {
        Quaternion q1 = Quaternion.AngleAxis(receivingDamageAngle, Vector3.forward);
        Quaternion q2 = Quaternion.AngleAxis(-receivingDamageAngle, Vector3.forward);

        Gizmos.color = Color.cyan;
        // Draws the two edges of the vulnerable cone, each 2 units long.
        Gizmos.DrawLine(body.position, body.position + q1 * body.up * 2f);
        Gizmos.DrawLine(body.position, body.position + q2 * body.up * 2f);
    }
}
