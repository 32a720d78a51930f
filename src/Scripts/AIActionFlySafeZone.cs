/*
 * Keeps a flying character hovering at random points in a ring sector beside the king. The sector
 * is a distance band plus one of two angle ranges, measured around the king's transform. Entering
 * the AI state starts a coroutine that picks a target and keeps it at a fixed offset from the king
 * as the king moves. On each step the coroutine asks a raycast obstacle check which way to go and
 * stores the answer in _moveDirection. PerformAction feeds that direction into CharacterFly as
 * horizontal and vertical input. InSafeZone and HasCollisions expose the same zone and probe tests
 * as queries, and gizmos draw the zone and the probe rays.
 */
using MoreMountains.CorgiEngine;
using NaughtyAttributes;
using System.Collections;
using System.Linq;
using UnityEngine;

/// <summary>
/// The two required components are reached through corgiController and characterFly. The controller
/// supplies the collider box and PlatformMask used for probing, and CharacterFly receives the
/// movement input and fly speed.
/// </summary>
[RequireComponent(typeof(CorgiController))]
[RequireComponent(typeof(MoreMountains.CorgiEngine.CharacterFly))]
public class AIActionFlySafeZone : AIActionBrarolio
{
    /// <summary>
    /// x is the minimum and y the maximum distance from the king, in world units. The same band is
    /// used to generate targets, to test InSafeZone and to draw the gizmo arcs.
    /// </summary>
    [SerializeField, MinMaxSlider(0, 100)] private Vector2 safeZoneDistance;
    /// <summary>
    /// Angles are in degrees, counterclockwise from the king's right axis. Targets are drawn
    /// uniformly between x and y, and InSafeZone compares against x and y after mapping the
    /// measured angle into 0 to 360.
    /// </summary>
    [SerializeField, MinMaxSlider(-360, 360)] private Vector2 safeZoneAngleLeft;
    [SerializeField, MinMaxSlider(-360, 360)] private Vector2 safeZoneAngleRight;

    /// <summary>
    /// Written into characterFly.FlySpeed on every coroutine step unless useCharacterFlySpeed is
    /// set; the inspector hides it in that case.
    /// </summary>
    [SerializeField, HideIf("useCharacterFlySpeed"), Min(0.1f)] private float safeZoneMoveSpeed = 6f;
    [SerializeField] private bool useCharacterFlySpeed;
    /// <summary>
    /// Maximum number of seconds spent chasing one target before a fresh one is generated, even if
    /// it was never reached.
    /// </summary>
    [SerializeField, Min(0.1f)] private float safeZoneNewPointTime = 3;
    /// <summary>
    /// Length of each probe ray beyond the collider edge, and also the length of the probe lines
    /// drawn in the selected gizmo.
    /// </summary>
    [SerializeField] private float obstaclesRaycastDistance = 0.2f;
    /// <summary>
    /// Zero applies _moveDirection instantly. A positive value is the largest change per second of
    /// each input axis: at 4, swinging horizontal input from -1 to 1 takes 0.5 s.
    /// </summary>
    [SerializeField, Min(0)] private float lerpDirectionSpeed;

    [Header("Debug")]
    [SerializeField] private bool drawGizmos;

    private Vector2 _initLeftAngles;
    private Vector2 _initRightAngles;

    private Coroutine _safeZoneCoroutine;
    /// <summary>
    /// World-space goal of the current chase, re-anchored to the king on each step; also drawn as
    /// the green gizmo sphere.
    /// </summary>
    private Vector3 _targetPosition;
    /// <summary>
    /// Holds only Left or Right, the side the last target was generated on. It starts as Left, the
    /// enum's zero value, and InSafeZone uses it to pick which angle range to test.
    /// </summary>
    private Side _currentSide;
    /// <summary>
    /// Written by the coroutine in the character's local frame and read by PerformAction, so each
    /// read sees the latest decision.
    /// </summary>
    private Vector2 _moveDirection;

    /// <summary>
    /// Result of CalculateMoveDirection. ToTarget heads straight for the target. Up, Down, Left and
    /// Right are world-axis detours held for 0.8 s. LeftSide and RightSide also replace the target
    /// with one from that side's range.
    /// </summary>
    protected enum MoveDirection
    {
        ToTarget,
        Up,
        Down,
        Left,
        LeftSide,
        Right,
        RightSide,
    }

    /// <summary>
    /// Closest is only a request to GenerateClosestSafeZoneRandomPosition; the side it actually
    /// picks and stores is Left or Right.
    /// </summary>
    protected enum Side
    {
        Left,
        Right,
        Closest,
    }

    private void OnValidate()
    {
        _initLeftAngles = safeZoneAngleLeft;
        _initRightAngles = safeZoneAngleRight;
    }

    protected override void Awake()
    {
        base.Awake();

        _initLeftAngles = safeZoneAngleLeft;
        _initRightAngles = safeZoneAngleRight;
    }

    /// <summary>
    /// Each entry starts a fresh chase loop from a new target on the character's current side, and
    /// keeps the handle so OnExitState can stop that loop.
    /// </summary>
    public override void OnEnterState()
    {
        base.OnEnterState();

        _safeZoneCoroutine = StartCoroutine(MoveInSafeZone());
    }

    /// <summary>
    /// Stops the chase loop; _moveDirection keeps the last value the loop wrote.
    /// </summary>
    public override void OnExitState()
    {
        base.OnExitState();

        StopCoroutine(_safeZoneCoroutine);
    }

    /// <summary>
    /// Turns the stored direction into fly input, either eased toward it or set directly.
    /// </summary>
    public override void PerformAction()
    {
        base.PerformAction();

        // MoveTowards steps each axis by at most lerpSpeed per call. At a speed of 4 and a 0.02 s
        // frame, input moves 0.08 per frame, so it never overshoots the stored value.
        if (lerpDirectionSpeed > 0)
        {
            float lerpSpeed = lerpDirectionSpeed * Time.deltaTime;

            characterFly.SetHorizontalMove(Mathf.MoveTowards(characterFly.HorizontalMovement, _moveDirection.x, lerpSpeed));
            characterFly.SetVerticalMove(Mathf.MoveTowards(characterFly.VerticalMovement, _moveDirection.y, lerpSpeed));
        }
        else
        {
            characterFly.SetHorizontalMove(_moveDirection.x);
            characterFly.SetVerticalMove(_moveDirection.y);
        }
    }

    /// <summary>
    /// Runs forever until stopped. For each target it loops until the character is within 0.5 units
    /// or safeZoneNewPointTime has passed. On every pass it re-anchors the target to the king,
    /// picks a direction from the probes, converts it to local space and waits before
    /// re-evaluating. Between targets it pauses 0.1 s.
    /// </summary>
    protected virtual IEnumerator MoveInSafeZone()
    {
        while (true)
        {
            // Closest picks the angle range on the side the character is already on, so new
            // targets rarely need a long trip around the king.
            _targetPosition = GenerateClosestSafeZoneRandomPosition(Side.Closest);

            // The offset from the king, not the world point, is what stays fixed for this target,
            // so the goal follows the king.
            Vector3 kingToTarget = _targetPosition - KingVariables._theKing.transform.position;

            // The timer is set once per target. It is not reset when LeftSide or RightSide swaps
            // the target below, so a swapped target only gets the time that remains.
            float startTime = Time.time;

            // Vector2.Distance drops z from both positions, so only the x/y gap counts toward the
            // 0.5 unit arrival radius.
            while (Vector2.Distance(_targetPosition, transform.position) > 0.5f && Time.time - startTime < safeZoneNewPointTime)
            {
                // If the king moves by (2, 0) since the target was picked, the target moves by (2,
                // 0) as well.
                _targetPosition = KingVariables._theKing.transform.position + kingToTarget;

                Vector3 meToTarget = _targetPosition - transform.position;

                var moveDirection = CalculateMoveDirection(kingToTarget, meToTarget);

                if (moveDirection == MoveDirection.ToTarget)
                {
                    // Normalized, so the distance to the target does not scale the input; speed
                    // comes from FlySpeed.
                    _moveDirection = meToTarget.normalized;
                }
                else if (moveDirection == MoveDirection.Up)
                {
                    _moveDirection = new Vector2(0, 1);
                }
                else if (moveDirection == MoveDirection.Down)
                {
                    _moveDirection = new Vector2(0, -1);
                }
                else if (moveDirection == MoveDirection.Left)
                {
                    _moveDirection = new Vector2(-1, 0);
                }
                else if (moveDirection == MoveDirection.LeftSide)
                {
                    // The detour goes left and the goal is replaced with a point in the left
                    // range. kingToTarget is recomputed so later passes follow the new point.
                    _moveDirection = new Vector2(-1, 0);
                    _targetPosition = GenerateClosestSafeZoneRandomPosition(Side.Left);
                    kingToTarget = _targetPosition - KingVariables._theKing.transform.position;
                }
                else if (moveDirection == MoveDirection.Right)
                {
                    _moveDirection = new Vector2(1, 0);
                }
                else if (moveDirection == MoveDirection.RightSide)
                {
                    // Mirror of LeftSide: the character heads right and the offset is rebuilt for
                    // a point in the right range.
                    _moveDirection = new Vector2(1, 0);
                    _targetPosition = GenerateClosestSafeZoneRandomPosition(Side.Right);
                    kingToTarget = _targetPosition - KingVariables._theKing.transform.position;
                }

                // Directions above are in world axes, and this rotates them into the character's
                // own frame. With the character rotated 90°, world up (0, 1) becomes (1, 0), so
                // SetHorizontalMove receives 1.
                _moveDirection = (Quaternion.Inverse(transform.rotation) * _moveDirection);

                // FlySpeed is reapplied on every pass, so any other change to it is overwritten
                // while this state runs.
                if (!useCharacterFlySpeed)
                {
                    characterFly.FlySpeed = safeZoneMoveSpeed;
                }

                // Straight pursuit re-aims every 0.05 s. A detour is held for 0.8 s before the
                // probes are read again, so the character travels some distance along it.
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
    /// Returns a world point at a random distance in safeZoneDistance, at a random angle from the
    /// chosen side's range. The angle is measured from the king's right axis. As a side effect it
    /// records the chosen side in _currentSide.
    /// </summary>
    protected virtual Vector3 GenerateClosestSafeZoneRandomPosition(Side side)
    {
        float distance = 0;
        float angle = 0;

        distance = Random.Range(safeZoneDistance.x, safeZoneDistance.y);

        // SignedAngle is positive when the character lies counterclockwise of the king's up axis.
        // In the Closest case a positive value selects the left range.
        bool isToTheRight = Vector2.SignedAngle(KingVariables._theKing.transform.up, transform.position - KingVariables._theKing.transform.position) > 0;

        switch (side)
        {
            case Side.Closest:

                if (isToTheRight)
                {
                    angle = Random.Range(safeZoneAngleLeft.x, safeZoneAngleLeft.y);
                    _currentSide = Side.Left;
                }
                else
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

        // The offset (distance, 0) is turned by the king's rotation and then by angle about z. For
        // an unrotated king, distance 5 and angle 90, the result is the king's position plus (0,
        // 5); angle 180 gives plus (-5, 0).
        return KingVariables._theKing.transform.position + Quaternion.AngleAxis(angle, Vector3.forward) * KingVariables._theKing.transform.rotation * new Vector3(distance, 0);
    }

    /// <summary>
    /// Probes the four sides of the collider with five short rays each against PlatformMask. It
    /// then applies rules chosen by the quadrant of kingToTarget and returns ToTarget when no rule
    /// fires.
    /// </summary>
    protected virtual MoveDirection CalculateMoveDirection(Vector2 kingToTarget, Vector2 meToTarget)
    {
        // Ray origins are offset from the collider centre along world x/y, at the half and quarter
        // points of the width and height. The ray directions follow the transform's up and right.
        Vector3 boundsCenter = corgiController.ColliderCenterPosition;

        float xLeft = -corgiController.Width() / 2;
        float xLeftCenter = -corgiController.Width() / 4;
        float xCenter = 0;
        float xRightCenter = corgiController.Width() / 4;
        float xRight = corgiController.Width() / 2;

        float yBottom = -corgiController.Height() / 2;
        float yBottomCenter = -corgiController.Height() / 4;
        float yCenter = 0;
        float yTopCenter = corgiController.Height() / 4;
        float yTop = corgiController.Height() / 2;

        Vector2 localUp = transform.up;
        Vector2 localDown = -localUp;
        Vector2 localRight = transform.right;
        Vector2 localLeft = -localRight;

        // Top rays start on the upper edge at five evenly spaced x positions, from the left corner
        // to the right corner.
        var topHits = new RaycastHit2D[] {
            Physics2D.Raycast(boundsCenter + new Vector3(xLeft, yTop), localUp, obstaclesRaycastDistance, corgiController.PlatformMask),
            Physics2D.Raycast(boundsCenter + new Vector3(xLeftCenter, yTop), localUp, obstaclesRaycastDistance, corgiController.PlatformMask),
            Physics2D.Raycast(boundsCenter + new Vector3(xCenter, yTop), localUp, obstaclesRaycastDistance, corgiController.PlatformMask),
            Physics2D.Raycast(boundsCenter + new Vector3(xRightCenter, yTop), localUp, obstaclesRaycastDistance, corgiController.PlatformMask),
            Physics2D.Raycast(boundsCenter + new Vector3(xRight, yTop), localUp, obstaclesRaycastDistance, corgiController.PlatformMask),
        };

        var bottomHits = new RaycastHit2D[] {
            Physics2D.Raycast(boundsCenter + new Vector3(xLeft, yBottom), localDown, obstaclesRaycastDistance, corgiController.PlatformMask),
            Physics2D.Raycast(boundsCenter + new Vector3(xLeftCenter, yBottom), localDown, obstaclesRaycastDistance, corgiController.PlatformMask),
            Physics2D.Raycast(boundsCenter + new Vector3(xCenter, yBottom), localDown, obstaclesRaycastDistance, corgiController.PlatformMask),
            Physics2D.Raycast(boundsCenter + new Vector3(xRightCenter, yBottom), localDown, obstaclesRaycastDistance, corgiController.PlatformMask),
            Physics2D.Raycast(boundsCenter + new Vector3(xRight, yBottom), localDown, obstaclesRaycastDistance, corgiController.PlatformMask),
        };

        // Side rays start on the left edge at five evenly spaced heights, from the bottom corner
        // to the top corner.
        var leftHits = new RaycastHit2D[] {
            Physics2D.Raycast(boundsCenter + new Vector3(xLeft, yBottom), localLeft, obstaclesRaycastDistance, corgiController.PlatformMask),
            Physics2D.Raycast(boundsCenter + new Vector3(xLeft, yBottomCenter), localLeft, obstaclesRaycastDistance, corgiController.PlatformMask),
            Physics2D.Raycast(boundsCenter + new Vector3(xLeft, yCenter), localLeft, obstaclesRaycastDistance, corgiController.PlatformMask),
            Physics2D.Raycast(boundsCenter + new Vector3(xLeft, yTopCenter), localLeft, obstaclesRaycastDistance, corgiController.PlatformMask),
            Physics2D.Raycast(boundsCenter + new Vector3(xLeft, yTop), localLeft, obstaclesRaycastDistance, corgiController.PlatformMask),
        };

        var rightHits = new RaycastHit2D[] {
            Physics2D.Raycast(boundsCenter + new Vector3(xRight, yBottom), localRight, obstaclesRaycastDistance, corgiController.PlatformMask),
            Physics2D.Raycast(boundsCenter + new Vector3(xRight, yBottomCenter), localRight, obstaclesRaycastDistance, corgiController.PlatformMask),
            Physics2D.Raycast(boundsCenter + new Vector3(xRight, yCenter), localRight, obstaclesRaycastDistance, corgiController.PlatformMask),
            Physics2D.Raycast(boundsCenter + new Vector3(xRight, yTopCenter), localRight, obstaclesRaycastDistance, corgiController.PlatformMask),
            Physics2D.Raycast(boundsCenter + new Vector3(xRight, yTop), localRight, obstaclesRaycastDistance, corgiController.PlatformMask),
        };

        // Quadrants are chosen by strict signs, so an offset with a zero component, such as (0,
        // 3), falls into the final else branch.
        if (kingToTarget.x < 0 && kingToTarget.y > 0)//Left Up
        {
            // Top, left and bottom all blocked means the way toward the upper-left target is
            // walled in, so the target is moved to the right side.
            if (topHits.Any(hit => hit.transform))
            {
                if (leftHits.Any(hit => hit.transform))
                {
                    if (bottomHits.Any(hit => hit.transform))
                    {
                        return MoveDirection.RightSide;
                    }
                }
            }

            // Only reached with the bottom clear, so backing downward out of the top-left corner
            // is possible.
            if (topHits.Any(hit => hit.transform))
            {
                if (leftHits.Any(hit => hit.transform))
                {
                    return MoveDirection.Down;
                }
            }

            // && binds tighter than ||. The rule fires when the target is above and the top is
            // blocked, or below and the bottom is blocked; it then sidesteps horizontally.
            if (meToTarget.y > 0 && topHits.Any(hit => hit.transform) ||
                meToTarget.y < 0 && bottomHits.Any(hit => hit.transform))
            {
                return MoveDirection.Left;
            }
            else if (meToTarget.x < 0 && leftHits.Any(hit => hit.transform) ||
                meToTarget.x > 0 && rightHits.Any(hit => hit.transform))
            {
                return MoveDirection.Up;
            }
        }
        else if (kingToTarget.x > 0 && kingToTarget.y > 0)//Right Up
        {
            if (topHits.Any(hit => hit.transform))
            {
                if (rightHits.Any(hit => hit.transform))
                {
                    if (bottomHits.Any(hit => hit.transform))
                    {
                        return MoveDirection.LeftSide;
                    }
                }
            }

            if (topHits.Any(hit => hit.transform))
            {
                if (rightHits.Any(hit => hit.transform))
                {
                    return MoveDirection.Down;
                }
            }

            if (meToTarget.y > 0 && topHits.Any(hit => hit.transform) ||
                meToTarget.y < 0 && bottomHits.Any(hit => hit.transform))
            {
                return MoveDirection.Right;
            }
            else if (meToTarget.x < 0 && leftHits.Any(hit => hit.transform) ||
                meToTarget.x > 0 && rightHits.Any(hit => hit.transform))
            {
                return MoveDirection.Up;
            }
        }
        else if (kingToTarget.x < 0 && kingToTarget.y < 0)//Left Down
        {
            if (bottomHits.Any(hit => hit.transform))
            {
                if (leftHits.Any(hit => hit.transform))
                {
                    if (topHits.Any(hit => hit.transform))
                    {
                        return MoveDirection.RightSide;
                    }
                }
            }

            if (bottomHits.Any(hit => hit.transform))
            {
                if (leftHits.Any(hit => hit.transform))
                {
                    return MoveDirection.Up;
                }
            }

            if (meToTarget.y < 0 && bottomHits.Any(hit => hit.transform) ||
                meToTarget.y > 0 && topHits.Any(hit => hit.transform))
            {
                return MoveDirection.Left;
            }
            else if (meToTarget.x < 0 && leftHits.Any(hit => hit.transform) ||
                meToTarget.x > 0 && rightHits.Any(hit => hit.transform))
            {
                return MoveDirection.Down;
            }
        }
        else
        {
            if (bottomHits.Any(hit => hit.transform))
            {
                if (rightHits.Any(hit => hit.transform))
                {
                    if (topHits.Any(hit => hit.transform))
                    {
                        return MoveDirection.LeftSide;
                    }
                }
            }

            if (bottomHits.Any(hit => hit.transform))
            {
                if (rightHits.Any(hit => hit.transform))
                {
                    return MoveDirection.Up;
                }
            }

            if (meToTarget.y < 0 && bottomHits.Any(hit => hit.transform) ||
                meToTarget.y > 0 && topHits.Any(hit => hit.transform))
            {
                return MoveDirection.Right;
            }
            else if (meToTarget.x < 0 && leftHits.Any(hit => hit.transform) ||
                meToTarget.x > 0 && rightHits.Any(hit => hit.transform))
            {
                return MoveDirection.Down;
            }
        }

        // No rule fired, either because no relevant ray hit or because the hits did not block the
        // direction of travel.
        return MoveDirection.ToTarget;
    }

    /// <summary>
    /// Tests the character's current position against the zone of the side last generated. It does
    /// not probe obstacles or look at the target.
    /// </summary>
    public virtual bool InSafeZone()
    {
        float angleToMe = Vector2.SignedAngle(KingVariables._theKing.transform.right, transform.position - KingVariables._theKing.transform.position);

        // Maps SignedAngle's -180 to 180 result into 0 to 360, so -30 becomes 330 before it is
        // compared with the configured range.
        if (angleToMe < 0)
        {
            angleToMe = 360 + angleToMe;
        }

        // _currentSide is only Left or Right, so exactly one of these two angle tests runs.
        if (_currentSide == Side.Left)
        {
            if (angleToMe < safeZoneAngleLeft.x || angleToMe > safeZoneAngleLeft.y)
            {
                return false;
            }
        }

        if (_currentSide == Side.Right)
        {
            if (angleToMe < safeZoneAngleRight.x || angleToMe > safeZoneAngleRight.y)
            {
                return false;
            }
        }

        // The distance band is checked after the angle, inclusive at both ends.
        float distanceToMe = Vector2.Distance(transform.position, KingVariables._theKing.transform.position);

        if (distanceToMe < safeZoneDistance.x || distanceToMe > safeZoneDistance.y)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Casts the same 20 probe rays as CalculateMoveDirection, in the order top, bottom, left,
    /// right. It returns true at the first side with any hit and skips the remaining casts.
    /// </summary>
    public virtual bool HasCollisions()
    {
        Vector3 boundsCenter = corgiController.ColliderCenterPosition;

        float xLeft = -corgiController.Width() / 2;
        float xLeftCenter = -corgiController.Width() / 4;
        float xCenter = 0;
        float xRightCenter = corgiController.Width() / 4;
        float xRight = corgiController.Width() / 2;

        float yBottom = -corgiController.Height() / 2;
        float yBottomCenter = -corgiController.Height() / 4;
        float yCenter = 0;
        float yTopCenter = corgiController.Height() / 4;
        float yTop = corgiController.Height() / 2;

        Vector2 localUp = transform.up;
        Vector2 localDown = -localUp;

        Vector2 localRight = transform.right;
        Vector2 localLeft = -localRight;

        var topHits = new RaycastHit2D[] {
            Physics2D.Raycast(boundsCenter + new Vector3(xLeft, yTop), localUp, obstaclesRaycastDistance, corgiController.PlatformMask),
            Physics2D.Raycast(boundsCenter + new Vector3(xLeftCenter, yTop), localUp, obstaclesRaycastDistance, corgiController.PlatformMask),
            Physics2D.Raycast(boundsCenter + new Vector3(xCenter, yTop), localUp, obstaclesRaycastDistance, corgiController.PlatformMask),
            Physics2D.Raycast(boundsCenter + new Vector3(xRightCenter, yTop), localUp, obstaclesRaycastDistance, corgiController.PlatformMask),
            Physics2D.Raycast(boundsCenter + new Vector3(xRight, yTop), localUp, obstaclesRaycastDistance, corgiController.PlatformMask),
        };

        if (topHits.Any(h => h.transform))
        {
            return true;
        }

        var bottomHits = new RaycastHit2D[] {
            Physics2D.Raycast(boundsCenter + new Vector3(xLeft, yBottom), localDown, obstaclesRaycastDistance, corgiController.PlatformMask),
            Physics2D.Raycast(boundsCenter + new Vector3(xLeftCenter, yBottom), localDown, obstaclesRaycastDistance, corgiController.PlatformMask),
            Physics2D.Raycast(boundsCenter + new Vector3(xCenter, yBottom), localDown, obstaclesRaycastDistance, corgiController.PlatformMask),
            Physics2D.Raycast(boundsCenter + new Vector3(xRightCenter, yBottom), localDown, obstaclesRaycastDistance, corgiController.PlatformMask),
            Physics2D.Raycast(boundsCenter + new Vector3(xRight, yBottom), localDown, obstaclesRaycastDistance, corgiController.PlatformMask),
        };

        if (bottomHits.Any(h => h.transform))
        {
            return true;
        }

        var leftHits = new RaycastHit2D[] {
            Physics2D.Raycast(boundsCenter + new Vector3(xLeft, yBottom), localLeft, obstaclesRaycastDistance, corgiController.PlatformMask),
            Physics2D.Raycast(boundsCenter + new Vector3(xLeft, yBottomCenter), localLeft, obstaclesRaycastDistance, corgiController.PlatformMask),
            Physics2D.Raycast(boundsCenter + new Vector3(xLeft, yCenter), localLeft, obstaclesRaycastDistance, corgiController.PlatformMask),
            Physics2D.Raycast(boundsCenter + new Vector3(xLeft, yTopCenter), localLeft, obstaclesRaycastDistance, corgiController.PlatformMask),
            Physics2D.Raycast(boundsCenter + new Vector3(xLeft, yTop), localLeft, obstaclesRaycastDistance, corgiController.PlatformMask),
        };

        if (leftHits.Any(h => h.transform))
        {
            return true;
        }

        var rightHits = new RaycastHit2D[] {
            Physics2D.Raycast(boundsCenter + new Vector3(xRight, yBottom), localRight, obstaclesRaycastDistance, corgiController.PlatformMask),
            Physics2D.Raycast(boundsCenter + new Vector3(xRight, yBottomCenter), localRight, obstaclesRaycastDistance, corgiController.PlatformMask),
            Physics2D.Raycast(boundsCenter + new Vector3(xRight, yCenter), localRight, obstaclesRaycastDistance, corgiController.PlatformMask),
            Physics2D.Raycast(boundsCenter + new Vector3(xRight, yTopCenter), localRight, obstaclesRaycastDistance, corgiController.PlatformMask),
            Physics2D.Raycast(boundsCenter + new Vector3(xRight, yTop), localRight, obstaclesRaycastDistance, corgiController.PlatformMask),
        };

        if (rightHits.Any(h => h.transform))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// In edit mode the zone is drawn around the character itself, as a preview of its shape; in
    /// play mode this draws nothing.
    /// </summary>
    private void OnDrawGizmos()
    {
        if (Application.isPlaying)
            return;

        DrawGizmosFromOrigin(transform);
    }

    /// <summary>
    /// In play mode, with the object selected, the zone is drawn around the king, followed by the
    /// probe rays.
    /// </summary>
    private void OnDrawGizmosSelected()
    {
        if (!Application.isPlaying)
            return;

        DrawGizmosFromOrigin(KingVariables._theKing.transform);

        // These lines repeat the ray origins, directions and length of CalculateMoveDirection and
        // HasCollisions. Red is top, green bottom, cyan left and yellow right; they must be edited
        // together for the drawing to match the probes.
        Vector3 boundsCenter = corgiController.ColliderCenterPosition;

        Gizmos.color = Color.red;

        Vector3 topLeft = boundsCenter + new Vector3(-corgiController.Width() / 2, corgiController.Height() / 2);
        Gizmos.DrawLine(topLeft, topLeft + transform.up * obstaclesRaycastDistance);
        Vector3 topLeftCenter = boundsCenter + new Vector3(-corgiController.Width() / 4, corgiController.Height() / 2);
        Gizmos.DrawLine(topLeftCenter, topLeftCenter + transform.up * obstaclesRaycastDistance);
        Vector3 topCenter = boundsCenter + new Vector3(0, corgiController.Height() / 2);
        Gizmos.DrawLine(topCenter, topCenter + transform.up * obstaclesRaycastDistance);
        Vector3 topRightCenter = boundsCenter + new Vector3(corgiController.Width() / 4, corgiController.Height() / 2);
        Gizmos.DrawLine(topRightCenter, topRightCenter + transform.up * obstaclesRaycastDistance);
        Vector3 topRight = boundsCenter + new Vector3(corgiController.Width() / 2, corgiController.Height() / 2);
        Gizmos.DrawLine(topRight, topRight + transform.up * obstaclesRaycastDistance);

        Gizmos.color = Color.green;

        Vector3 bottomLeft = boundsCenter + new Vector3(-corgiController.Width() / 2, -corgiController.Height() / 2);
        Gizmos.DrawLine(bottomLeft, bottomLeft + -transform.up * obstaclesRaycastDistance);
        Vector3 bottomLeftCenter = boundsCenter + new Vector3(-corgiController.Width() / 4, -corgiController.Height() / 2);
        Gizmos.DrawLine(bottomLeftCenter, bottomLeftCenter + -transform.up * obstaclesRaycastDistance);
        Vector3 bottomCenter = boundsCenter + new Vector3(0, -corgiController.Height() / 2);
        Gizmos.DrawLine(bottomCenter, bottomCenter + -transform.up * obstaclesRaycastDistance);
        Vector3 bottomRightCenter = boundsCenter + new Vector3(corgiController.Width() / 4, -corgiController.Height() / 2);
        Gizmos.DrawLine(bottomRightCenter, bottomRightCenter + -transform.up * obstaclesRaycastDistance);
        Vector3 bottomRight = boundsCenter + new Vector3(corgiController.Width() / 2, -corgiController.Height() / 2);
        Gizmos.DrawLine(bottomRight, bottomRight + -transform.up * obstaclesRaycastDistance);

        Gizmos.color = Color.cyan;

        Vector3 leftBottom = boundsCenter + new Vector3(-corgiController.Width() / 2, -corgiController.Height() / 2);
        Gizmos.DrawLine(leftBottom, leftBottom + -transform.right * obstaclesRaycastDistance);
        Vector3 leftBottomCenter = boundsCenter + new Vector3(-corgiController.Width() / 2, -corgiController.Height() / 4);
        Gizmos.DrawLine(leftBottomCenter, leftBottomCenter + -transform.right * obstaclesRaycastDistance);
        Vector3 leftCenter = boundsCenter + new Vector3(-corgiController.Width() / 2, 0);
        Gizmos.DrawLine(leftCenter, leftCenter + -transform.right * obstaclesRaycastDistance);
        Vector3 leftTopCenter = boundsCenter + new Vector3(-corgiController.Width() / 2, corgiController.Height() / 4);
        Gizmos.DrawLine(leftTopCenter, leftTopCenter + -transform.right * obstaclesRaycastDistance);
        Vector3 leftTop = boundsCenter + new Vector3(-corgiController.Width() / 2, corgiController.Height() / 2);
        Gizmos.DrawLine(leftTop, leftTop + -transform.right * obstaclesRaycastDistance);

        Gizmos.color = Color.yellow;

        Vector3 rightBottom = boundsCenter + new Vector3(corgiController.Width() / 2, -corgiController.Height() / 2);
        Gizmos.DrawLine(rightBottom, rightBottom + transform.right * obstaclesRaycastDistance);
        Vector3 rightBottomCenter = boundsCenter + new Vector3(corgiController.Width() / 2, -corgiController.Height() / 4);
        Gizmos.DrawLine(rightBottomCenter, rightBottomCenter + transform.right * obstaclesRaycastDistance);
        Vector3 rightCenter = boundsCenter + new Vector3(corgiController.Width() / 2, 0);
        Gizmos.DrawLine(rightCenter, rightCenter + transform.right * obstaclesRaycastDistance);
        Vector3 rightTopCenter = boundsCenter + new Vector3(corgiController.Width() / 2, corgiController.Height() / 4);
        Gizmos.DrawLine(rightTopCenter, rightTopCenter + transform.right * obstaclesRaycastDistance);
        Vector3 rightTop = boundsCenter + new Vector3(corgiController.Width() / 2, corgiController.Height() / 2);
        Gizmos.DrawLine(rightTop, rightTop + transform.right * obstaclesRaycastDistance);
    }

    /// <summary>
    /// Draws the target sphere, the four radial edges of both angle ranges between the inner and
    /// outer distance, and the inner and outer arcs of each range. Nothing is drawn when drawGizmos
    /// is off.
    /// </summary>
    private void DrawGizmosFromOrigin(Transform transformOrigin)
    {
        if (!drawGizmos)
        {
            return;
        }

        Gizmos.color = Color.green;
        Gizmos.DrawSphere(_targetPosition, 0.2f);

        Gizmos.color = Color.magenta;

        Vector3 position = transformOrigin.position;
        Quaternion rotation = transformOrigin.rotation;

        // Both operands are rotations about z, so this order gives the same directions as the
        // order used when targets are generated.
        var angleLeftMin = rotation * Quaternion.AngleAxis(safeZoneAngleLeft.x, Vector3.forward);
        var angleLeftMax = rotation * Quaternion.AngleAxis(safeZoneAngleLeft.y, Vector3.forward);
        var angleRightMin = rotation * Quaternion.AngleAxis(safeZoneAngleRight.x, Vector3.forward);
        var angleRightMax = rotation * Quaternion.AngleAxis(safeZoneAngleRight.y, Vector3.forward);
        var pointLeftMin1 = angleLeftMin * new Vector3(safeZoneDistance.x, 0);
        var pointLeftMin2 = angleLeftMin * new Vector3(safeZoneDistance.y, 0);
        var pointLeftMax1 = angleLeftMax * new Vector3(safeZoneDistance.x, 0);
        var pointLeftMax2 = angleLeftMax * new Vector3(safeZoneDistance.y, 0);
        var pointRightMin1 = angleRightMin * new Vector3(safeZoneDistance.x, 0);
        var pointRightMin2 = angleRightMin * new Vector3(safeZoneDistance.y, 0);
        var pointRightMax1 = angleRightMax * new Vector3(safeZoneDistance.x, 0);
        var pointRightMax2 = angleRightMax * new Vector3(safeZoneDistance.y, 0);

        Gizmos.DrawLine(position + pointLeftMin1, position + pointLeftMin2);
        Gizmos.DrawLine(position + pointLeftMax1, position + pointLeftMax2);
        Gizmos.DrawLine(position + pointRightMin1, position + pointRightMin2);
        Gizmos.DrawLine(position + pointRightMax1, position + pointRightMax2);

        var prevPoint = Vector3.zero;
        // One step per degree. For a left range of 90 to 180, angles is 91: points at 90° through
        // 180° on the inner radius are joined by 90 segments. A range with equal ends gives one
        // point and no lines.
        var angles = safeZoneAngleLeft.y - safeZoneAngleLeft.x + 1;

        for (int i = 0; i < angles; i++)
        {
            var nextAngle = Quaternion.AngleAxis(i, Vector3.forward);
            var nextPoint = position + nextAngle * pointLeftMin1;

            // The first point only seeds prevPoint; no segment is drawn from the zero vector.
            if (i > 0)
            {
                Gizmos.DrawLine(nextPoint, prevPoint);
            }

            prevPoint = nextPoint;
        }

        prevPoint = Vector3.zero;
        angles = safeZoneAngleLeft.y - safeZoneAngleLeft.x + 1;

        for (int i = 0; i < angles; i++)
        {
            var nextAngle = Quaternion.AngleAxis(i, Vector3.forward);
            var nextPoint = position + nextAngle * pointLeftMin2;

            if (i > 0)
            {
                Gizmos.DrawLine(nextPoint, prevPoint);
            }

            prevPoint = nextPoint;
        }

        // The right range arcs repeat the same one-degree stepping, starting from the right
        // range's minimum-angle edge at the inner and then the outer distance.
        prevPoint = Vector3.zero;
        angles = safeZoneAngleRight.y - safeZoneAngleRight.x + 1;

        for (int i = 0; i < angles; i++)
        {
            var nextAngle = Quaternion.AngleAxis(i, Vector3.forward);
            var nextPoint = position + nextAngle * pointRightMin1;

            if (i > 0)
            {
                Gizmos.DrawLine(nextPoint, prevPoint);
            }

            prevPoint = nextPoint;
        }

        prevPoint = Vector3.zero;
        angles = safeZoneAngleRight.y - safeZoneAngleRight.x + 1;

        for (int i = 0; i < angles; i++)
        {
            var nextAngle = Quaternion.AngleAxis(i, Vector3.forward);
            var nextPoint = position + nextAngle * pointRightMin2;

            if (i > 0)
            {
                Gizmos.DrawLine(nextPoint, prevPoint);
            }

            prevPoint = nextPoint;
        }
    }
}
