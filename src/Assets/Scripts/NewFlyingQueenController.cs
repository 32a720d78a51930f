/*
 * Steers a flying enemy that alternates between laying eggs and brief flights away from the
 * player, and circles in place while idle. Movement never aims at the player directly. Awake
 * creates a Tracker child at the queen's origin and an Oscillator one unit out from it; rotating
 * the tracker swings that point around the queen, and FlyToPoint flies toward it. Action starts an
 * egg cycle (SpawnEgg, then FlyAway) whenever no state flag is set, and otherwise steers according
 * to the active flag. OnControllerExit resets those flags, turns collisions off and starts Idle.
 * OnControllerEnter stops idling and turns collisions back on once the queen is clear of geometry.
 */
using System.Collections;
using System.Linq;
using MoreMountains.CorgiEngine;
using MoreMountains.Tools;
using UnityEngine;
using Random = UnityEngine.Random;

[RequireComponent(typeof(AIBrain)), RequireComponent(typeof(Character)), RequireComponent(typeof(CharacterFly))]
[RequireComponent(typeof(CorgiController))]
public class NewFlyingQueenController : IController
{
    private static readonly int AnimatorStatus = Animator.StringToHash("status");

    [Header("Configuration"), SerializeField]
    private bool startInIdle;
    [SerializeField]
    private float idleTime = 5f;
    /// <summary>
    /// When true, Idle may teleport the queen back to its Start position after it has been
    /// off-camera.
    /// </summary>
    [SerializeField]
    private bool goHome;
    [SerializeField]
    private float goHomeTime = 5f;

    [Header("Movement"), SerializeField]
    private float flySpeed = 2f;
    /// <summary>
    /// maxHeight and minHeight bound the queen's height above the player. FlyAway adds a downward
    /// or upward component to keep it between them.
    /// </summary>
    [SerializeField]
    private float maxHeight = 10f;
    [SerializeField]
    private float minHeight = 7f;

    [Header("Oscillator"), SerializeField]
    private float oscillatorSpeed = 90f;
    /// <summary>
    /// Full width of the zigzag the oscillator sweeps while flying away. For example, 90 swings it
    /// from 45° above to 45° below the tracker direction.
    /// </summary>
    [SerializeField]
    private float oscillatorAngle = 90f;
    [SerializeField]
    private float oscillatorIdleSpeed = 90f;

    [Header("Egg Spawn"), SerializeField]
    private float eggSpawnRate = 1f;
    [SerializeField]
    private GameObject eggPrefab;
    [SerializeField]
    private Transform eggSpawnPosition;
    /// <summary>
    /// Clearance wanted below eggSpawnPosition. FindEggSpawnPosition climbs until the floor is at
    /// least this far down.
    /// </summary>
    [SerializeField]
    private float minFloorDistance = 1f;

    private Character _character;
    private CharacterFly _characterFly;
    private CorgiController _corgiController;
    private Animator _animator;
    private int _oscillatorDirection = 1;
    private Renderer[] _renderers;

    private GameObject _tracker;
    private GameObject _oscillator;

    private Vector3 _initialPosition;
    private bool _returnedToHome;

    private float _lastEggTime;
    private Coroutine _enableCollisionsCoroutine;
    private Coroutine _enableModelFlippingCoroutine;
    /// <summary>
    /// State flags read by Action; while any of them is set, no new egg cycle starts.
    /// </summary>
    private bool _flyingAway;
    private bool _findingCorrectHeight;
    private bool _spawningEgg;
    private bool _findingEggSpawnPosition;
    private bool _idling;
    private Coroutine _idlingCoroutine;

    protected override void Awake()
    {
        base.Awake();
        _character = GetComponent<Character>();
        _characterFly = GetComponent<CharacterFly>();
        _corgiController = GetComponent<CorgiController>();
        _animator = GetComponent<Animator>();
        _renderers = GetComponentsInChildren<Renderer>();
        
        // Tracker sits at the queen's origin and is rotated to choose a heading. Oscillator, its
        // child one unit to the right, becomes the point FlyToPoint steers at.
        _tracker = new GameObject("Tracker");
        _tracker.transform.SetParent(transform);
        _tracker.transform.localPosition = Vector3.zero;

        _oscillator = new GameObject("Oscillator");
        _oscillator.transform.SetParent(_tracker.transform);
        _oscillator.transform.localPosition = _tracker.transform.localPosition + Vector3.right;
    }

    protected override void Start()
    {
        base.Start();
        _initialPosition = transform.position;

        if (startInIdle)
        {
            _idlingCoroutine = StartCoroutine(Idle());
        }
    }

    public override void OnControllerEnter()
    {
        // Stops the idle loop and disables model flipping, cancelling any re-enable still pending
        // from OnControllerExit, then starts EnableCollisions.
        if(_idlingCoroutine != null)
        {
            StopCoroutine(_idlingCoroutine);
            _idlingCoroutine = null;
            _idling = false;
        }

        _enableCollisionsCoroutine = StartCoroutine(EnableCollisions());

        if (_enableModelFlippingCoroutine != null)
        {
            StopCoroutine(_enableModelFlippingCoroutine);
            _enableModelFlippingCoroutine = null;
        }
        _character.FlipModelOnDirectionChange = false;
    }
    
    public override void OnControllerExit()
    {
        // StopAllCoroutines cuts any egg or fly-away cycle short, so its flags are cleared by hand
        // below.
        StopAllCoroutines();
        _enableModelFlippingCoroutine = StartCoroutine(EnableModelFlipping());
        _enableCollisionsCoroutine = null;
        _flyingAway = false;
        _findingCorrectHeight = false;
        _spawningEgg = false;
        _findingEggSpawnPosition = false;
        // Collisions stay off while idling; EnableCollisions turns them back on at the next enter.
        _corgiController.CollisionsOff();
        _idlingCoroutine = StartCoroutine(Idle());
    }

    public override void Action()
    {
        // Facing always follows the player, whatever the flight direction.
        FindPlayer();

        // With every flag clear a new cycle begins. SpawnEgg sets _spawningEgg before its first
        // yield, so the next call does not start a second cycle.
        if (!_flyingAway && !_findingCorrectHeight && !_spawningEgg && !_findingEggSpawnPosition && !_idling)
        {
            StartCoroutine(SpawnEgg());
            return;
        }

        // While laying, the queen steers only during the climb. While flying away, it zigzags by
        // moving the oscillator before steering at it.
        if (_spawningEgg)
        {
            if (_findingEggSpawnPosition)
            {
                FlyToPoint(_oscillator.transform.position);
            }
        } else if (_flyingAway)
        {
            MoveOscillator();
            FlyToPoint(_oscillator.transform.position);
        }
    }

    public override void NoAction()
    {
        if (_idling)
        {
            // Scaled by Time.deltaTime, so it expects one call per frame. The tracker then spins
            // oscillatorIdleSpeed degrees per second, which walks the queen around a circle.
            _tracker.transform.rotation *= Quaternion.AngleAxis(oscillatorIdleSpeed * Time.deltaTime, Vector3.forward);
            FlyToPoint(_oscillator.transform.position);
        }
    }

    private void FindPlayer()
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
    
    private void TrackerLookAt(Vector3 lookPoint)
    {
        var direction = (lookPoint - transform.position).normalized;
        TrackerDirection(direction);
    }

    private void TrackerDirection(Vector3 direction)
    {
        // SignedAngle gives -180 to 180 degrees measured from +x, so the tracker's local +x, and
        // with it the oscillator, points along direction.
        var angleForDirection = Vector2.SignedAngle(Vector2.right, direction);
        _tracker.transform.rotation = Quaternion.AngleAxis(angleForDirection, Vector3.forward);
    }

    private void MoveOscillator()
    {
        // Rotating the oscillator around the tracker also turns the oscillator itself, so its
        // local z angle shows how far it has swung.
        _oscillator.transform.RotateAround(_tracker.transform.position, Vector3.forward, _oscillatorDirection * oscillatorSpeed * Time.deltaTime);
        var angle = _oscillator.transform.localRotation.eulerAngles.z;

        // Euler angles come back in the range 0 to 360. On the way up, the swing reverses once it
        // reaches half of oscillatorAngle (45 for 90). On the way down, it reverses once it falls
        // to 360 minus that half (315, which is -45).
        if (_oscillatorDirection > 0)
        {
            if (angle >= oscillatorAngle / 2f && angle <= 180f)
            {
                _oscillatorDirection = -1;
            }
        } else if (_oscillatorDirection < 0)
        {
            if (angle <= 360f - oscillatorAngle / 2f && angle >= 180f)
            {
                _oscillatorDirection = 1;
            }
        }
    }

    private void ResetOscillatorAngle()
    {
        // Undoes the swing so idle circling starts with the oscillator pointing straight out along
        // the tracker.
        _oscillator.transform.localRotation = Quaternion.identity;
        _oscillator.transform.localPosition = _tracker.transform.localPosition + Vector3.right;
    }

    private void FlyToPoint(Vector3 flyPoint)
    {
        // Normalized, so only the heading is passed on; speed comes from CharacterFly.FlySpeed.
        var direction = (flyPoint - transform.position).normalized;
        _characterFly.SetHorizontalMove(direction.x);
        _characterFly.SetVerticalMove(direction.y);
    }
    
    private IEnumerator SpawnEgg()
    {
        _spawningEgg = true;

        // If the cooldown has not passed, nothing yields and the coroutine goes straight on to
        // FlyAway.
        if ((Time.time - _lastEggTime) * eggSpawnRate >= 1f)
        {
            yield return StartCoroutine(FindEggSpawnPosition());
            _animator.SetInteger(AnimatorStatus, 1);
            yield return new WaitForSeconds(0.8f);
            // FlySpeed 0 holds the queen still for the drop; FlyAway sets it again.
            _characterFly.FlySpeed = 0f;
            Instantiate(eggPrefab, eggSpawnPosition.position, Quaternion.identity);
            _animator.SetInteger(AnimatorStatus, 0);
            _lastEggTime = Time.time;
            yield return new WaitForSeconds(0.5f);
        }

        _spawningEgg = false;
        StartCoroutine(FlyAway());
    }

    private IEnumerator FlyAway()
    {
        _flyingAway = true;
        _characterFly.FlySpeed = flySpeed;
        Vector3 direction;

        // Heads horizontally away from the player.
        if (transform.position.x > KingVariables._theKing.transform.position.x)
        {
            direction = Vector3.right;
        }
        else
        {
            direction = Vector3.left;
        }

        var heightDifference = transform.position.y - KingVariables._theKing.transform.position.y;
        
        // Example with maxHeight 10 and minHeight 7: being 12 units above the player adds down, 5
        // adds up, and 8 keeps the heading flat. The sum is not normalized, but TrackerDirection
        // uses only its angle, which gives 45° diagonals.
        if (heightDifference > maxHeight)
        {
            direction += Vector3.down;
        } else if (heightDifference < minHeight)
        {
            direction += Vector3.up;
        }

        TrackerDirection(direction);
        // Flies for 0.5 s and then stops; the next Action call starts another egg cycle.
        yield return new WaitForSeconds(0.5f);
        _characterFly.FlySpeed = 0f;
        _flyingAway = false;
    }

    private IEnumerator FindEggSpawnPosition()
    {
        _findingEggSpawnPosition = true;
        // The ray starts level with the queen, above the spawn point, and reaches minFloorDistance
        // below the spawn point. A hit therefore means the floor is closer than minFloorDistance
        // to the spawn point.
        var heightDifference = transform.position.y - eggSpawnPosition.position.y;
        var floorHit = Physics2D.Raycast(eggSpawnPosition.position + Vector3.up * heightDifference, Vector2.down,
            minFloorDistance + heightDifference, _corgiController.PlatformMask);

        if(floorHit && floorHit.collider)
        {
            TrackerDirection(Vector3.up);
            _characterFly.FlySpeed = flySpeed;
            // Time needed to climb the missing gap at flySpeed. For example, with minFloorDistance
            // 1, heightDifference 0.5 and a hit at 1, the gap is 0.5, and at flySpeed 2 the climb
            // lasts 0.25 s.
            var distanceDifference = (minFloorDistance + heightDifference - floorHit.distance) / flySpeed;
            yield return new WaitForSeconds(distanceDifference);
        }

        _findingEggSpawnPosition = false;
    }

    private IEnumerator Idle()
    {
        _idling = true;
        _animator.SetInteger(AnimatorStatus, 0);
        ResetOscillatorAngle();

        // Checks every idleTime seconds. If goHome is false or the queen stays visible, the loop
        // keeps running until the coroutine is stopped.
        while (!_returnedToHome)
        {
            yield return new WaitForSeconds(idleTime);

            if (!IsVisibleOnCamera() && goHome)
            {
                yield return StartCoroutine(GoToInitialPosition());
            }
        }

        // After a return home, clearing _idling ends the circling in NoAction and lets Action
        // start egg cycles.
        _returnedToHome = false;
        _idling = false;
    }

    private IEnumerator GoToInitialPosition()
    {
        yield return new WaitForSeconds(goHomeTime);

        // Visibility is checked again after the wait, so the teleport never happens on screen.
        if (!IsVisibleOnCamera())
        {
            transform.position = _initialPosition;
            _returnedToHome = true;
        }
    }

    private IEnumerator EnableCollisions()
    {
        // StartCoroutine runs this body up to its first yield before returning, so the field still
        // holds the handle from an earlier entry. A second entry without an exit in between
        // therefore ends here at once; OnControllerExit clears the field.
        if (_enableCollisionsCoroutine != null)
        {
            yield break;
        }

        while (true)
        {
            // Polls every 0.1 s and turns collisions on only once no side reports contact, so they
            // are not switched on while the queen overlaps geometry.
            if (!_corgiController.State.IsCollidingAbove && !_corgiController.State.IsCollidingBelow &&
                !_corgiController.State.IsCollidingLeft && !_corgiController.State.IsCollidingRight)
            {
                _corgiController.CollisionsOn();
                yield break;
            }
            yield return new WaitForSeconds(0.1f);
        }
    }

    private IEnumerator EnableModelFlipping()
    {
        yield return new WaitForSeconds(1f);
        _character.FlipModelOnDirectionChange = true;
    }

    private bool IsVisibleOnCamera()
    {
        // Renderer.isVisible is true when any camera renders it, including the Scene view in the
        // editor.
        return _renderers.Any(renderer1 => renderer1.isVisible);
    }

    private void OnDrawGizmos()
    {
        // The children exist only after Awake, so the red marker appears in play mode.
        if (_tracker && _oscillator)
        {
            Gizmos.color = Color.red;
            Gizmos.DrawSphere(_oscillator.transform.position, 0.15f);
        }
    }
}
