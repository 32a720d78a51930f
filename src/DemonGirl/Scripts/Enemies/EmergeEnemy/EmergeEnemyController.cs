/*
 * Runs an enemy that launches upward, freezes, then flies at the player along a weaving path, and
 * kills itself after destroyTime seconds regardless. Awake builds a child Tracker at the enemy's
 * origin, with an Oscillator one unit along the tracker's local right. TakeOff faces the player,
 * adds upward force and freezes the character after takeOffTime, then Decide moves on to Attack.
 * Attack aims the tracker at the player once. Each Update after that swings the oscillator around
 * the tracker and steps the enemy toward the oscillator, so the heading sweeps back and forth
 * across the aim line.
 */
using System.Collections;
using MoreMountains.CorgiEngine;
using UnityEngine;

public class EmergeEnemyController : MonoBehaviour
{
    [Header("Configuration")]
    [SerializeField] private float destroyTime;
    [SerializeField] private Transform model;
    
    [Header("Movement")]
    [SerializeField] private float takeOffSpeed;
    [SerializeField] private float takeOffTime;
    [SerializeField] private float attackSpeed;
    
    [Header("Oscillator")]
    [SerializeField] private float oscillatorSpeed = 90f;
    [SerializeField] private float oscillatorAngle = 90f;
    /// <summary>
    /// Sign of the swing: -1 starts it turning clockwise about the z axis.
    /// </summary>
    private int _oscillatorDirection = -1;
    
    private Character         _character;
    private CorgiController   _corgiController;
    private GameObject        _tracker;
    private GameObject        _oscillator;

    /// <summary>
    /// Starts true so the first Decide, called from Start, runs TakeOff.
    /// </summary>
    private bool _takingOff = true;
    private bool _attacking;

    private void Awake()
    {
        _character = GetComponent<Character>();
        _corgiController = GetComponent<CorgiController>();

        _tracker = new GameObject("Tracker");
        _tracker.transform.SetParent(transform);
        _tracker.transform.localPosition = Vector3.zero;
        
        _oscillator = new GameObject("Oscillator");
        _oscillator.transform.SetParent(_tracker.transform);
        // One unit from the tracker in its local space, which is the point the enemy steers toward
        // while the tracker is unrotated.
        _oscillator.transform.localPosition = _tracker.transform.localPosition + Vector3.right;
    }

    private void Start()
    {
        StartCoroutine(AutoKillCoroutine());
        Decide();
    }

    private IEnumerator AutoKillCoroutine()
    {
        yield return new WaitForSeconds(destroyTime);
        GetComponent<Health>().Kill();
    }

    private void Update()
    {
        if (!_attacking)
            return;
        
        MoveOscillator();

        var directionToOscillator = (_oscillator.transform.position - transform.position).normalized;
        // The oscillator is a child of the enemy and moves with it, always one unit away, so the
        // enemy keeps moving and never arrives.
        transform.position += Time.deltaTime * attackSpeed * directionToOscillator;
    }

    private void Decide()
    {
        if (_takingOff)
            StartCoroutine(TakeOff());
        else
            Attack();
    }

    private IEnumerator TakeOff()
    {
        _takingOff = true;
        var directionToPlayer = (Vector2) (KingVariables._theKing.transform.position - transform.position).normalized;

        var localScale = model.localScale;
        // Faces the player: a positive x scale when the player is to the left, negative otherwise.
        if (directionToPlayer.x < 0)
            localScale.x = Mathf.Abs(localScale.x);
        else
            localScale.x = -Mathf.Abs(localScale.x);
        model.localScale = localScale;
        
        _corgiController.AddVerticalForce(takeOffSpeed);
        _corgiController.AddHorizontalForce(0);
        
        yield return new WaitForSeconds(takeOffTime);
        
        // From here, Update moves the transform directly.
        _character.Freeze();
        
        _takingOff = false;
        Decide();
    }

    private void Attack()
    {
        _attacking = true;

        var directionToPlayer = (Vector2) (KingVariables._theKing.transform.position - transform.position).normalized;
        // The tracker is aimed once, and later swings are relative to this direction, so the enemy
        // does not follow a moving player.
        TrackerDirection(directionToPlayer);

        var localScale = model.localScale;
        if (directionToPlayer.x < 0)
            localScale.x = Mathf.Abs(localScale.x);
        else
            localScale.x = -Mathf.Abs(localScale.x);
        model.localScale = localScale;
    }
    
    private void TrackerLookAt(Vector3 lookPoint)
    {
        var directionToPoint = (lookPoint - transform.position).normalized;
        TrackerDirection(directionToPoint);
    }
    
    private void TrackerDirection(Vector3 direction)
    {
        // SignedAngle measures counterclockwise from the right, from -180 to 180. For example, a
        // direction straight up gives 90.
        var angle = Vector2.SignedAngle(Vector2.right, direction);
        _tracker.transform.rotation = Quaternion.AngleAxis(angle, Vector3.forward);
    }
    
    private void MoveOscillator()
    {
        _oscillator.transform.RotateAround(_tracker.transform.position, Vector3.forward, _oscillatorDirection * oscillatorSpeed * Time.deltaTime);
        
        var rot = _oscillator.transform.localRotation.eulerAngles.z;
        // Euler z reads from 0 to 360, so values below 180 lie counterclockwise of the aim and
        // values above lie clockwise. With oscillatorAngle 90, the swing turns back at 45 and at
        // 315, that is, 45 degrees either side.
        if (_oscillatorDirection > 0 && rot >= oscillatorAngle / 2 && rot <= 180)
            _oscillatorDirection = -1;
        else if (_oscillatorDirection < 0 && rot <= 360 - oscillatorAngle / 2 && rot >= 180)
            _oscillatorDirection = 1;
    }

    private void OnDrawGizmos()
    {
        if (_tracker && _oscillator)
        {
            Gizmos.color = Color.red;
            Gizmos.DrawSphere(_oscillator.transform.position, 0.15f);
        }
    }
}
