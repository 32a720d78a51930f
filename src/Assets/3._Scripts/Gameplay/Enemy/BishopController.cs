/*
 * A flying enemy that hovers at random points in one of two angular bands around the king and,
 * between swoops, dives in an arc past the king to the mirrored side. OnControllerEnter starts two
 * coroutines: MoveInSafeZone, which steers toward a point that moves with the king and detours
 * around platforms found by raycasts, and AttackLoop, which waits for the cooldown and for the
 * bishop to be inside its band. AttackLoop then stops the movement coroutine, runs Attack to
 * completion and starts movement again. _currentSide, written when a point is picked, decides
 * which band InSafeZone tests. NoAction stops both loops unless the king is temporarily
 * invulnerable.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MoreMountains.Tools;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.Serialization;
using Random = UnityEngine.Random;

public class BishopController : IController
{
    /// <summary>
    /// Steering result of CalculateMoveDirection: ToTarget flies straight at the point,
    /// Up/Down/Left/Right are single-axis detours, and LeftSide/RightSide also pick a fresh point
    /// in that side's band.
    /// </summary>
    private enum MoveDirection
    {
        ToTarget,
        Up,
        Down,
        Left,
        LeftSide,
        Right,
        RightSide
    }

    /// <summary>
    /// Which angular band a new point comes from; Closest picks Left when the bishop's x is less
    /// than the king's, otherwise Right.
    /// </summary>
    private enum Side
    {
        Left,
        Right,
        Closest
    }

    /// <summary>
    /// Minimum (x) and maximum (y) distance from the king, used both to pick points and to test
    /// InSafeZone.
    /// </summary>
    [SerializeField, MinMaxSlider(0f,100)] private Vector2 safeZoneDistance;
    /// <summary>
    /// Angle bands in degrees, counterclockwise from the king's +x axis; InSafeZone compares them
    /// against an angle normalized to 0–360.
    /// </summary>
    [SerializeField, MinMaxSlider(0f,360)] private Vector2 safeZoneAngleLeft;
    [SerializeField, MinMaxSlider(0f,360)] private Vector2 safeZoneAngleRight;
    [SerializeField, Min(0.1f)] private float safeZoneMoveSpeed;
    /// <summary>
    /// Seconds spent chasing one point before a new one is picked, even if it was never reached.
    /// </summary>
    [SerializeField, Min(0.1f)] private float safeZoneNewPointTime;
    /// <summary>
    /// Length of each obstacle probe ray in CalculateMoveDirection, also drawn by the gizmos.
    /// </summary>
    [SerializeField] private float obstaclesRaycastDistance;
    
    [Header("Attack")] 
    [SerializeField] private float attackCooldown;
    /// <summary>
    /// Fly speed during the swoop, and also the per-second step length of the simulated path
    /// checked before it.
    /// </summary>
    [SerializeField] private float attackSpeed;

    [Header("Debug")] 
    [SerializeField] private bool drawGizmos;

    private Animator _animator;
    private Coroutine _safeZoneCoroutine;
    private Coroutine _attackLoopCoroutine;
    /// <summary>
    /// Current point being chased, kept as a field so the gizmos can draw it.
    /// </summary>
    private Vector3 _targetPosition;
    /// <summary>
    /// Band of the last generated point; only ever assigned Left or Right, and read by InSafeZone.
    /// </summary>
    private Side _currentSide;

    /// <summary>
    /// True while the two coroutines run, so NoAction stops them only once.
    /// </summary>
    private bool _inRange;
    
    protected override void Awake()
    {
        // Used only for the "status" integer the attack sets.
        _animator = GetComponent<Animator>();
    }

    /// <summary>
    /// The handles stored here are the ones NoAction and AttackLoop later stop.
    /// </summary>
    public override void OnControllerEnter()
    {
        _inRange = true;
        _safeZoneCoroutine = StartCoroutine(MoveInSafeZone());
        _attackLoopCoroutine = StartCoroutine(AttackLoop());
    }
    
    public override void NoAction()
    {
        // While the king is temporarily invulnerable the bishop keeps hovering and attacking even
        // when told to take no action.
        if (!_inRange || KingVariables._health.TemporaryInvulnerable)
        {
            return;
        }
        _inRange = false;
        StopCoroutine(_safeZoneCoroutine);
        StopCoroutine(_attackLoopCoroutine);
    }

    /// <summary>
    /// Each outer pass picks a point and records its offset from the king, so the point follows the
    /// king as it moves. The inner loop runs until the bishop is within 0.5 units (2D distance) or
    /// safeZoneNewPointTime has passed, then pauses 0.1 s and picks again.
    /// </summary>
    private IEnumerator MoveInSafeZone()
    {
        while (true)
        {
            _targetPosition = GenerateClosestSafeZoneRandomPosition(Side.Closest);
            
            var kingToTarget = _targetPosition - KingVariables._theKing.transform.position;
            var startTime = Time.time;

            while (Vector2.Distance(_targetPosition, transform.position) > 0.5f && Time.time - startTime < safeZoneNewPointTime)
            {
                // Re-anchor the point to the king's current position with the same offset.
                _targetPosition = KingVariables._theKing.transform.position + kingToTarget;
                
                var toTarget = _targetPosition - transform.position;
                var moveDirection = CalculateMoveDirection(kingToTarget, toTarget);

                switch (moveDirection)
                {
                    case MoveDirection.ToTarget:
                        // Normalized direction, e.g. toTarget (3, 4) gives horizontal 0.6 and
                        // vertical 0.8.
                        characterFly.SetHorizontalMove(toTarget.normalized.x);
                        characterFly.SetVerticalMove(toTarget.normalized.y);
                        break;
                    case MoveDirection.Up:
                        characterFly.SetHorizontalMove(0);
                        characterFly.SetVerticalMove(1);
                        break;
                    case MoveDirection.Down:
                        characterFly.SetHorizontalMove(0);
                        characterFly.SetVerticalMove(-1);
                        break;
                    case MoveDirection.Left:
                        characterFly.SetHorizontalMove(-1);
                        characterFly.SetVerticalMove(0);
                        break;
                    // Besides moving left, the point is replaced by one in the left band and the
                    // offset reset, so later steps chase the new point; startTime is not reset, so
                    // the time budget carries over.
                    case MoveDirection.LeftSide:
                        characterFly.SetHorizontalMove(-1);
                        characterFly.SetVerticalMove(0);
                        _targetPosition = GenerateClosestSafeZoneRandomPosition(Side.Left);
                        kingToTarget = _targetPosition - KingVariables._theKing.transform.position;
                        break;
                    case MoveDirection.Right:
                        characterFly.SetHorizontalMove(1);
                        characterFly.SetVerticalMove(0);
                        break;
                    case MoveDirection.RightSide:
                        characterFly.SetHorizontalMove(1);
                        characterFly.SetVerticalMove(0);
                        _targetPosition = GenerateClosestSafeZoneRandomPosition(Side.Right);
                        kingToTarget = _targetPosition - KingVariables._theKing.transform.position;
                        break;
                }
                
                // Set every step because Attack raises FlySpeed to attackSpeed and nothing else
                // restores it.
                characterFly.FlySpeed = safeZoneMoveSpeed;
                // Direct steering is re-evaluated every 0.05 s, while a detour is held for 0.8 s
                // before the rays are probed again.
                if (moveDirection == MoveDirection.ToTarget)
                {
                    yield return new WaitForSeconds(0.05f);
                }
                else
                {
                    yield return new WaitForSeconds(0.8f);
                }
            }

            yield return new WaitForSeconds(0.1f);
        }
    }

    /// <summary>
    /// Picks a random distance within safeZoneDistance and a random angle within the chosen band,
    /// then rotates (distance, 0) about the z axis. For example, distance 5 at angle 90 gives king
    /// + (0, 5), and at 180 gives king + (-5, 0). It also records the band in _currentSide.
    /// </summary>
    private Vector3 GenerateClosestSafeZoneRandomPosition(Side side)
    {
        var distance = 0f;
        var angle = 0f;
        
        distance = Random.Range(safeZoneDistance.x, safeZoneDistance.y);

        switch (side)
        {
            case Side.Closest:
                if (transform.position.x < KingVariables._theKing.transform.position.x) // Left
                {
                    angle = Random.Range(safeZoneAngleLeft.x, safeZoneAngleLeft.y);
                    _currentSide = Side.Left;
                }
                else // Right
                {
                    angle = Random.Range(safeZoneAngleRight.x, safeZoneAngleRight.y);
                    _currentSide = Side.Right;
                }
                break;
            case Side.Left:
                angle = Random.Range(safeZoneAngleLeft.x, safeZoneAngleLeft.y);
                _currentSide = Side.Left;
                break;
            case Side.Right:
                angle = Random.Range(safeZoneAngleRight.x, safeZoneAngleRight.y);
                _currentSide = Side.Right;
                break;
        }
        
        // AngleAxis about Vector3.forward rotates counterclockwise in the XY plane, matching the
        // angle convention InSafeZone uses.
        return KingVariables._theKing.transform.position + Quaternion.AngleAxis(angle, Vector3.forward) * new Vector3(distance, 0);
    }

    /// <summary>
    /// Casts five rays from each face of the collider against the platform mask; a hit is any
    /// result with a transform. It then applies ordered rules chosen by the quadrant of
    /// kingToTarget, the point's offset from the king, and returns the first match, or ToTarget if
    /// none matches.
    /// </summary>
    private MoveDirection CalculateMoveDirection(Vector2 kingToTarget, Vector2 meToTarget)
    {
        // Upward rays start on the top edge at x offsets -w/2, -w/4, 0, w/4 and w/2; the down rays
        // mirror these on the bottom edge.
        var raysUp = new[]
        {
            Physics2D.Raycast(transform.position + new Vector3(-corgiController.Width() / 2, corgiController.Height() / 2), Vector3.up, obstaclesRaycastDistance, corgiController.PlatformMask),
            Physics2D.Raycast(transform.position + new Vector3(-corgiController.Width() / 4, corgiController.Height() / 2), Vector3.up, obstaclesRaycastDistance, corgiController.PlatformMask),
            Physics2D.Raycast(transform.position + new Vector3(0, corgiController.Height() / 2), Vector3.up, obstaclesRaycastDistance, corgiController.PlatformMask),
            Physics2D.Raycast(transform.position + new Vector3(corgiController.Width() / 4, corgiController.Height() / 2), Vector3.up, obstaclesRaycastDistance, corgiController.PlatformMask),
            Physics2D.Raycast(transform.position + new Vector3(corgiController.Width() / 2, corgiController.Height() / 2), Vector3.up, obstaclesRaycastDistance, corgiController.PlatformMask)
        };

        var raysDown = new[]
        {
            Physics2D.Raycast(transform.position + new Vector3(-corgiController.Width() / 2, -corgiController.Height() / 2), Vector3.down, obstaclesRaycastDistance, corgiController.PlatformMask),
            Physics2D.Raycast(transform.position + new Vector3(-corgiController.Width() / 4, -corgiController.Height() / 2), Vector3.down, obstaclesRaycastDistance, corgiController.PlatformMask),
            Physics2D.Raycast(transform.position + new Vector3(0, -corgiController.Height() / 2), Vector3.down, obstaclesRaycastDistance, corgiController.PlatformMask),
            Physics2D.Raycast(transform.position + new Vector3(corgiController.Width() / 4, -corgiController.Height() / 2), Vector3.down, obstaclesRaycastDistance, corgiController.PlatformMask),
            Physics2D.Raycast(transform.position + new Vector3(corgiController.Width() / 2, -corgiController.Height() / 2), Vector3.down, obstaclesRaycastDistance, corgiController.PlatformMask)
        };

        // Sideways rays start on the left or right edge at y offsets -h/2, -h/4, 0, h/4 and h/2.
        var raysLeft = new[]
        {
            Physics2D.Raycast(transform.position + new Vector3(-corgiController.Width() / 2, -corgiController.Height() / 2), Vector3.left, obstaclesRaycastDistance, corgiController.PlatformMask),
            Physics2D.Raycast(transform.position + new Vector3(-corgiController.Width() / 2, -corgiController.Height() / 4), Vector3.left, obstaclesRaycastDistance, corgiController.PlatformMask),
            Physics2D.Raycast(transform.position + new Vector3(-corgiController.Width() / 2, 0), Vector3.left, obstaclesRaycastDistance, corgiController.PlatformMask),
            Physics2D.Raycast(transform.position + new Vector3(-corgiController.Width() / 2, corgiController.Height() / 4), Vector3.left, obstaclesRaycastDistance, corgiController.PlatformMask),
            Physics2D.Raycast(transform.position + new Vector3(-corgiController.Width() / 2, corgiController.Height() / 2), Vector3.left, obstaclesRaycastDistance, corgiController.PlatformMask)
        };

        var raysRight = new[]
        {
            Physics2D.Raycast(transform.position + new Vector3(corgiController.Width() / 2, -corgiController.Height() / 2), Vector3.right, obstaclesRaycastDistance, corgiController.PlatformMask),
            Physics2D.Raycast(transform.position + new Vector3(corgiController.Width() / 2, -corgiController.Height() / 4), Vector3.right, obstaclesRaycastDistance, corgiController.PlatformMask),
            Physics2D.Raycast(transform.position + new Vector3(corgiController.Width() / 2, 0), Vector3.right, obstaclesRaycastDistance, corgiController.PlatformMask),
            Physics2D.Raycast(transform.position + new Vector3(corgiController.Width() / 2, corgiController.Height() / 4), Vector3.right, obstaclesRaycastDistance, corgiController.PlatformMask),
            Physics2D.Raycast(transform.position + new Vector3(corgiController.Width() / 2, corgiController.Height() / 2), Vector3.right, obstaclesRaycastDistance, corgiController.PlatformMask)
        };

        // Point up-left of the king. Blocked above, left and below, switch to the right band;
        // blocked above and left, go down; blocked in the vertical direction it is heading, go
        // left; blocked in the horizontal direction, go up. The three-way test must come before
        // the two-way one that shares its first check.
        if (kingToTarget.x < 0 && kingToTarget.y > 0) // Second quadrant
        {
            if (raysUp.Any(hit => hit.transform)) // up
            {
                if (raysLeft.Any(hit => hit.transform) && raysDown.Any(hit => hit.transform)) // left & down
                {
                    return MoveDirection.RightSide;
                }
            }

            if (raysUp.Any(hit => hit.transform)) // up
            {
                if (raysLeft.Any(hit => hit.transform)) // left
                {
                    return MoveDirection.Down;
                }
            }

            if ((meToTarget.y > 0 && raysUp.Any(hit => hit.transform)) ||
                (meToTarget.y < 0 && raysDown.Any(hit => hit.transform))) // up | down
            {
                return MoveDirection.Left;
            }

            if ((meToTarget.x < 0 && raysLeft.Any(hit => hit.transform)) ||
                (meToTarget.x > 0 && raysRight.Any(hit => hit.transform))) // left | right
            {
                return MoveDirection.Up;
            }
        }
        else if (kingToTarget.x > 0 && kingToTarget.y > 0) // First quadrant
        {
            if (raysUp.Any(hit => hit.transform)) // up
            {
                if (raysRight.Any(hit => hit.transform) && raysDown.Any(hit => hit.transform)) // right & down
                {
                    return MoveDirection.LeftSide;
                }
            }

            if (raysUp.Any(hit => hit.transform)) // up
            {
                if (raysRight.Any(hit => hit.transform)) // right
                {
                    return MoveDirection.Down;
                }
            }

            if ((meToTarget.y > 0 && raysUp.Any(hit => hit.transform)) ||
                (meToTarget.y < 0 && raysDown.Any(hit => hit.transform))) // up | down
            {
                return MoveDirection.Right;
            }

            if ((meToTarget.x < 0 && raysLeft.Any(hit => hit.transform)) ||
                (meToTarget.x > 0 && raysRight.Any(hit => hit.transform))) // left | right
            {
                return MoveDirection.Up;
            }
        }
        else if (kingToTarget.x < 0 && kingToTarget.y < 0) // Third quadrant
        {
            if (raysDown.Any(hit => hit.transform)) // down
            {
                if (raysLeft.Any(hit => hit.transform) && raysUp.Any(hit => hit.transform)) // left & up
                {
                    return MoveDirection.RightSide;
                }
            }

            if (raysDown.Any(hit => hit.transform)) // down
            {
                if (raysLeft.Any(hit => hit.transform)) // left
                {
                    return MoveDirection.Up;
                }
            }

            if ((meToTarget.y < 0 && raysDown.Any(hit => hit.transform)) ||
                (meToTarget.y > 0 && raysUp.Any(hit => hit.transform))) // down | up
            {
                return MoveDirection.Left;
            }

            if ((meToTarget.x < 0 && raysLeft.Any(hit => hit.transform)) ||
                (meToTarget.x > 0 && raysRight.Any(hit => hit.transform))) // left | right
            {
                return MoveDirection.Down;
            }
        }
        else
        {
            if (raysDown.Any(hit => hit.transform)) // down
            {
                if (raysRight.Any(hit => hit.transform) && raysUp.Any(hit => hit.transform)) // right & up
                {
                    return MoveDirection.LeftSide;
                }
            }

            if (raysDown.Any(hit => hit.transform)) // down
            {
                if (raysRight.Any(hit => hit.transform)) // right
                {
                    return MoveDirection.Up;
                }
            }

            if ((meToTarget.y < 0 && raysDown.Any(hit => hit.transform)) ||
                (meToTarget.y > 0 && raysUp.Any(hit => hit.transform))) // down | up
            {
                return MoveDirection.Right;
            }

            if ((meToTarget.x < 0 && raysLeft.Any(hit => hit.transform)) ||
                (meToTarget.x > 0 && raysRight.Any(hit => hit.transform))) // left | right
            {
                return MoveDirection.Down;
            }
        }

        return MoveDirection.ToTarget;
    }

    /// <summary>
    /// Tests the bishop against the band of _currentSide and against the distance range.
    /// SignedAngle returns -180 to 180, so negatives are shifted up, e.g. a bishop straight below
    /// the king gives -90, which becomes 270.
    /// </summary>
    private bool InSafeZone()
    {
        var kingToEnemyAngle = Vector2.SignedAngle(Vector2.right, transform.position - KingVariables._theKing.transform.position);
        if (kingToEnemyAngle < 0)
        {
            kingToEnemyAngle = 360 + kingToEnemyAngle;
        }
        
        if (_currentSide == Side.Left && (kingToEnemyAngle < safeZoneAngleLeft.x || kingToEnemyAngle > safeZoneAngleLeft.y))
        {
            return false;
        }
        
        if (_currentSide == Side.Right && (kingToEnemyAngle < safeZoneAngleRight.x || kingToEnemyAngle > safeZoneAngleRight.y))
        {
            return false;
        }

        var kingToEnemyDistance = Vector2.Distance(transform.position, KingVariables._theKing.transform.position);

        if (kingToEnemyDistance < safeZoneDistance.x || kingToEnemyDistance > safeZoneDistance.y)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// WaitUntil polls InSafeZone once per frame after each cooldown. Movement is stopped first so
    /// its steering inputs do not compete with the swoop's, and it is restarted only after Attack
    /// has finished.
    /// </summary>
    private IEnumerator AttackLoop()
    {
        while (true)
        {
            yield return new WaitForSeconds(attackCooldown);
            yield return new WaitUntil(InSafeZone);
            StopCoroutine(_safeZoneCoroutine);
            _animator.SetInteger("status", 1);
            yield return StartCoroutine(Attack());
            _safeZoneCoroutine = StartCoroutine(MoveInSafeZone());
        }
    }

    /// <summary>
    /// The swoop passes through midPos, 0.5 above the king, to finalPos, the start mirrored across
    /// midPos.x at the start height. For example, start (-4, 3) with the king at (0, 0) gives mid
    /// (0, 0.5) and final (4, 3). The heading is remapped from height: -70° at the start, 0° at mid
    /// height, then up to 70° on the way out.
    /// </summary>
    private IEnumerator Attack()
    {
        var initPos = (Vector2)transform.position;
        var midPos = (Vector2)KingVariables._theKing.transform.position + new Vector2(0, .5f);
        var finalPos = (Vector2)transform.position + Vector2.right * ((midPos.x - initPos.x) * 2);
        float initAngle;
        float midAngle;
        float finalAngle;
        
        // Calculate the max angle between the init and target positions
        if (initPos.x < midPos.x) // Enemy in left side
        {
            initAngle = -70;
            midAngle = 0;
            finalAngle = 70;
            var currentPos = (Vector3)initPos;
            bool hitSomething;
            
            // Check if the enemy hit something before making the big loop
            do
            {
                // On the left side, AngleAxis(-70) applied to right gives about (0.34, -0.94),
                // pointing down-right. The step length is attackSpeed times the current frame's
                // deltaTime.
                var move = Quaternion.AngleAxis(MMMaths.Remap(currentPos.y, initPos.y, midPos.y, initAngle, midAngle), Vector3.forward) * Vector3.right * (attackSpeed * Time.deltaTime);
                
                // A box the size of the collider is swept along each simulated step to look for
                // platforms.
                var hit = Physics2D.BoxCast(currentPos, corgiController.ColliderSize, 0, move, attackSpeed * Time.deltaTime, corgiController.PlatformMask);
                hitSomething = hit.transform;
                
                Debug.DrawLine(currentPos, currentPos + move, Color.cyan, 1);
                currentPos += move;
            }
            while (!hitSomething && currentPos.x < midPos.x);
            
            if (!hitSomething)
            {
                characterFly.FlySpeed = attackSpeed;
                
                do
                {
                    currentPos = transform.position;
                    
                    // Before mid the start-to-mid mapping is used, after it the mid-to-final one;
                    // Clamp keeps the heading within ±70° when the height overshoots either end.
                    var moveOffset = currentPos.x < midPos.x 
                        ? Mathf.Clamp(MMMaths.Remap(currentPos.y, initPos.y, midPos.y, initAngle, midAngle), initAngle, finalAngle) 
                        : Mathf.Clamp(MMMaths.Remap(currentPos.y, midPos.y, finalPos.y, midAngle, finalAngle), initAngle, finalAngle);
                    
                    var move = Quaternion.AngleAxis(moveOffset, Vector3.forward);
                    // The body sprite is turned to face the heading and reset to identity when the
                    // swoop ends.
                    enemyBody.transform.rotation = move;
                    
                    var moveDir = move * Vector3.right;
                
                    characterFly.SetHorizontalMove(moveDir.x);
                    characterFly.SetVerticalMove(moveDir.y);
                    
                    yield return null;
                }
                while (currentPos.x < finalPos.x && !corgiController.State.IsCollidingRight);
                _animator.SetInteger("status", 2);
                enemyBody.transform.rotation = Quaternion.identity;
            }
        }
        else // Enemy in right side
        {
            finalAngle = 70;
            midAngle = 0;
            initAngle = -70;
            // The right side, which also takes an exact tie on x, uses Vector3.left as the base:
            // AngleAxis(70) applied to left gives about (-0.34, -0.94), down-left, and -70 later
            // turns it up-left.
            var currentPos = (Vector3)initPos;
            bool hitSomething;
            
            // Check if the enemy hit something before making the big loop
            do
            {
                var move = Quaternion.AngleAxis(MMMaths.Remap(currentPos.y, initPos.y, midPos.y, finalAngle, midAngle), Vector3.forward) * Vector3.left * (attackSpeed * Time.deltaTime);
                
                var hit = Physics2D.BoxCast(currentPos, corgiController.ColliderSize, 0, move, attackSpeed * Time.deltaTime, corgiController.PlatformMask);
                hitSomething = hit.transform;
                
                Debug.DrawLine(currentPos, currentPos + move, Color.cyan, 1);
                currentPos += move;
            }
            while (!hitSomething && currentPos.x > midPos.x);
            
            if (!hitSomething)
            {
                characterFly.FlySpeed = attackSpeed;
                
                do
                {
                    currentPos = transform.position;
                    
                    var moveOffset = currentPos.x > midPos.x 
                        ? Mathf.Clamp(MMMaths.Remap(currentPos.y, initPos.y, midPos.y, finalAngle, midAngle), initAngle, finalAngle) 
                        : Mathf.Clamp(MMMaths.Remap(currentPos.y, midPos.y, finalPos.y, midAngle, initAngle), initAngle, finalAngle);
                    
                    var move = Quaternion.AngleAxis(moveOffset, Vector3.forward);
                    enemyBody.transform.rotation = move;
                
                    var moveDir = move * Vector3.left;
                
                    characterFly.SetHorizontalMove(moveDir.x);
                    characterFly.SetVerticalMove(moveDir.y);
                    
                    yield return null;
                }
                while (currentPos.x > finalPos.x && !corgiController.State.IsCollidingLeft);
                enemyBody.transform.rotation = Quaternion.identity;
            }
        }
    }

    protected override void OnEnemyDeath()
    {
        base.OnEnemyDeath();
        // Sets the death flag on the base class's character animator after the base handling.
        characterAnimator.SetBool("Death", true);
    }

    protected override void OnEnemyRevive()
    {
        base.OnEnemyRevive();
        characterAnimator.SetBool("Death", false);
    }

    /// <summary>
    /// Drawn only in play mode with drawGizmos set: the current point, the 20 probe rays at the
    /// same offsets CalculateMoveDirection uses (red up, green down, cyan left, yellow right), then
    /// each band's edges and arcs.
    /// </summary>
    private void OnDrawGizmos()
    {
        if (!drawGizmos || !Application.isPlaying) return;
        Gizmos.color = Color.green;
        Gizmos.DrawSphere(_targetPosition, .2f);
        
        Gizmos.color = Color.red;
        Gizmos.DrawLine(transform.position + new Vector3(-corgiController.Width() / 2, corgiController.Height() / 2), transform.position + new Vector3(-corgiController.Width() / 2, corgiController.Height() / 2) + Vector3.up * obstaclesRaycastDistance);
        Gizmos.DrawLine(transform.position + new Vector3(-corgiController.Width() / 4, corgiController.Height() / 2), transform.position + new Vector3(-corgiController.Width() / 4, corgiController.Height() / 2) + Vector3.up * obstaclesRaycastDistance);
        Gizmos.DrawLine(transform.position + new Vector3(0, corgiController.Height() / 2), transform.position + new Vector3(0, corgiController.Height() / 2) + Vector3.up * obstaclesRaycastDistance);
        Gizmos.DrawLine(transform.position + new Vector3(corgiController.Width() / 4, corgiController.Height() / 2), transform.position + new Vector3(corgiController.Width() / 4, corgiController.Height() / 2) + Vector3.up * obstaclesRaycastDistance);
        Gizmos.DrawLine(transform.position + new Vector3(corgiController.Width() / 2, corgiController.Height() / 2), transform.position + new Vector3(corgiController.Width() / 2, corgiController.Height() / 2) + Vector3.up * obstaclesRaycastDistance);
        
        Gizmos.color = Color.green;
        Gizmos.DrawLine(transform.position + new Vector3(-corgiController.Width() / 2, - corgiController.Height() / 2), transform.position + new Vector3(- corgiController.Width() / 2, - corgiController.Height() / 2) + Vector3.down * obstaclesRaycastDistance);
        Gizmos.DrawLine(transform.position + new Vector3(-corgiController.Width() / 4, - corgiController.Height() / 2), transform.position + new Vector3(- corgiController.Width() / 4, - corgiController.Height() / 2) + Vector3.down * obstaclesRaycastDistance);
        Gizmos.DrawLine(transform.position + new Vector3(0, - corgiController.Height() / 2), transform.position + new Vector3(0, - corgiController.Height() / 2) + Vector3.down * obstaclesRaycastDistance);
        Gizmos.DrawLine(transform.position + new Vector3(corgiController.Width() / 4, - corgiController.Height() / 2), transform.position + new Vector3(corgiController.Width() / 4, - corgiController.Height() / 2) + Vector3.down * obstaclesRaycastDistance);
        Gizmos.DrawLine(transform.position + new Vector3(corgiController.Width() / 2, - corgiController.Height() / 2), transform.position + new Vector3(corgiController.Width() / 2, - corgiController.Height() / 2) + Vector3.down * obstaclesRaycastDistance);
        
        Gizmos.color = Color.cyan;
        Gizmos.DrawLine(transform.position + new Vector3(-corgiController.Width() / 2, -corgiController.Height() / 2), transform.position + new Vector3(-corgiController.Width() / 2, -corgiController.Height() / 2) + Vector3.left * obstaclesRaycastDistance);
        Gizmos.DrawLine(transform.position + new Vector3(-corgiController.Width() / 2, -corgiController.Height() / 4), transform.position + new Vector3(-corgiController.Width() / 2, -corgiController.Height() / 4) + Vector3.left * obstaclesRaycastDistance);
        Gizmos.DrawLine(transform.position + new Vector3(-corgiController.Width() / 2, 0), transform.position + new Vector3(-corgiController.Width() / 2, 0) + Vector3.left * obstaclesRaycastDistance);
        Gizmos.DrawLine(transform.position + new Vector3(-corgiController.Width() / 2, corgiController.Height() / 4), transform.position + new Vector3(-corgiController.Width() / 2, corgiController.Height() / 4) + Vector3.left * obstaclesRaycastDistance);
        Gizmos.DrawLine(transform.position + new Vector3(-corgiController.Width() / 2, corgiController.Height() / 2), transform.position + new Vector3(-corgiController.Width() / 2, corgiController.Height() / 2) + Vector3.left * obstaclesRaycastDistance);

        Gizmos.color = Color.yellow;
        Gizmos.DrawLine(transform.position + new Vector3(corgiController.Width() / 2, -corgiController.Height() / 2), transform.position + new Vector3(corgiController.Width() / 2, -corgiController.Height() / 2) + Vector3.right * obstaclesRaycastDistance);
        Gizmos.DrawLine(transform.position + new Vector3(corgiController.Width() / 2, -corgiController.Height() / 4), transform.position + new Vector3(corgiController.Width() / 2, -corgiController.Height() / 4) + Vector3.right * obstaclesRaycastDistance);
        Gizmos.DrawLine(transform.position + new Vector3(corgiController.Width() / 2, 0), transform.position + new Vector3(corgiController.Width() / 2, 0) + Vector3.right * obstaclesRaycastDistance);
        Gizmos.DrawLine(transform.position + new Vector3(corgiController.Width() / 2, corgiController.Height() / 4), transform.position + new Vector3(corgiController.Width() / 2, corgiController.Height() / 4) + Vector3.right * obstaclesRaycastDistance);
        Gizmos.DrawLine(transform.position + new Vector3(corgiController.Width() / 2, corgiController.Height() / 2), transform.position + new Vector3(corgiController.Width() / 2, corgiController.Height() / 2) + Vector3.right * obstaclesRaycastDistance);
        
            // Bishop's safe zone bounds
        Gizmos.color = Color.magenta;
        // Radial lines at each band's minimum and maximum angle, from the inner to the outer
        // radius.
        Gizmos.DrawLine(
            KingVariables._theKing.transform.position + Quaternion.AngleAxis(safeZoneAngleLeft.x, Vector3.forward) * new Vector3(safeZoneDistance.x, 0), 
            KingVariables._theKing.transform.position + Quaternion.AngleAxis(safeZoneAngleLeft.x, Vector3.forward) * new Vector3(safeZoneDistance.y, 0));
        Gizmos.DrawLine(
            KingVariables._theKing.transform.position + Quaternion.AngleAxis(safeZoneAngleLeft.y, Vector3.forward) * new Vector3(safeZoneDistance.x, 0), 
            KingVariables._theKing.transform.position + Quaternion.AngleAxis(safeZoneAngleLeft.y, Vector3.forward) * new Vector3(safeZoneDistance.y, 0));
        
        Gizmos.DrawLine(
            KingVariables._theKing.transform.position + Quaternion.AngleAxis(safeZoneAngleRight.x, Vector3.forward) * new Vector3(safeZoneDistance.x, 0), 
            KingVariables._theKing.transform.position + Quaternion.AngleAxis(safeZoneAngleRight.x, Vector3.forward) * new Vector3(safeZoneDistance.y, 0));
        Gizmos.DrawLine(
            KingVariables._theKing.transform.position + Quaternion.AngleAxis(safeZoneAngleRight.y, Vector3.forward) * new Vector3(safeZoneDistance.x, 0), 
            KingVariables._theKing.transform.position + Quaternion.AngleAxis(safeZoneAngleRight.y, Vector3.forward) * new Vector3(safeZoneDistance.y, 0));
        
        // Each arc starts at the band's minimum angle and is rotated in 1° steps, joining each
        // point to the previous one. With a band of 100–260 the loop runs i = 0 to 160 and ends at
        // 260; no line is drawn at i = 0 because there is no previous point yet.
        Vector3 lastPoint = Vector3.zero;
        Vector3 circlePoint = Quaternion.AngleAxis(safeZoneAngleLeft.x, Vector3.forward) * new Vector3(safeZoneDistance.x, 0);
        float steps1 = (safeZoneAngleLeft.y - safeZoneAngleLeft.x) + 1f;
        for (int i = 0; i < steps1; i++)
        {
            float angle = i;
            Quaternion rot = Quaternion.AngleAxis(angle, Vector3.forward);
            Vector3 point = KingVariables._theKing.transform.position + rot * circlePoint;
            if (i > 0)
            {
                Gizmos.DrawLine(point, lastPoint);
            }
            lastPoint = point;
        }
        
        lastPoint = Vector3.zero;
        // The same arc at the outer radius.
        circlePoint = Quaternion.AngleAxis(safeZoneAngleLeft.x, Vector3.forward) * new Vector3(safeZoneDistance.y, 0);
        float steps2 = (safeZoneAngleLeft.y - safeZoneAngleLeft.x) + 1f;
        for (int i = 0; i < steps2; i++)
        {
            float angle = i;
            Quaternion rot = Quaternion.AngleAxis(angle, Vector3.forward);
            Vector3 point = KingVariables._theKing.transform.position + rot * circlePoint;
            if (i > 0)
            {
                Gizmos.DrawLine(point, lastPoint);
            }
            lastPoint = point;
        }
        
        lastPoint = Vector3.zero;
        // Inner and outer arcs for the right band, built the same way.
        circlePoint = Quaternion.AngleAxis(safeZoneAngleRight.x, Vector3.forward) * new Vector3(safeZoneDistance.x, 0);
        float steps3 = (safeZoneAngleRight.y - safeZoneAngleRight.x) + 1f;
        for (int i = 0; i < steps3; i++)
        {
            float angle = i;
            Quaternion rot = Quaternion.AngleAxis(angle, Vector3.forward);
            Vector3 point = KingVariables._theKing.transform.position + rot * circlePoint;
            if (i > 0)
            {
                Gizmos.DrawLine(point, lastPoint);
            }
            lastPoint = point;
        }
        
        lastPoint = Vector3.zero;
        circlePoint = Quaternion.AngleAxis(safeZoneAngleRight.x, Vector3.forward) * new Vector3(safeZoneDistance.y, 0);
        float steps4 = (safeZoneAngleRight.y - safeZoneAngleRight.x) + 1f;
        for (int i = 0; i < steps4; i++)
        {
            float angle = i;
            Quaternion rot = Quaternion.AngleAxis(angle, Vector3.forward);
            Vector3 point = KingVariables._theKing.transform.position + rot * circlePoint;
            if (i > 0)
            {
                Gizmos.DrawLine(point, lastPoint);
            }
            lastPoint = point;
        }
    }
}
