/*
 * Keeps a flying enemy hovering at a randomly chosen point within an angular band and distance
 * band around a target transform, steering around nearby obstacles on the way. Start launches an
 * endless coroutine on the enemy controller. The coroutine picks a point with
 * GenerateClosestSafeZoneRandomPosition, stores it as an offset from the target, and each step
 * asks CalculateMoveDirection whether to fly straight or sidestep, feeding axis values to
 * CharacterFly. The fields _targetPosition and _currentSide are shared state: the coroutine and
 * generator write them, InSafeZone reads _currentSide, and the gizmo drawing reads
 * _targetPosition. Stop ends the coroutine so that Start can launch it again.
 */
using System.Collections;
using System.Linq;
using UnityEngine;

/// <summary>
/// Plain serializable class rather than a component, so its coroutine runs on the enemy controller
/// and its gizmo methods must be called by a host.
/// </summary>
[System.Serializable]
public class FlySafeZone
{
    /// <summary>
    /// Which angular band a new point is drawn from; Closest is only ever passed in as a request
    /// and is resolved to Left or Right before it is stored.
    /// </summary>
    public enum Side
    {
        Left,
        Right,
        Closest
    }

    /// <summary>
    /// Result of obstacle avoidance; ToTarget flies along the straight line, while the axis values
    /// sidestep an obstacle.
    /// </summary>
    public enum MoveDirection
    {
        ToTarget,
        Up,
        Down,
        Left,
        /// <summary>
        /// Unlike Left, LeftSide also makes the coroutine pick a fresh point in the left band, and
        /// RightSide does the same for the right band.
        /// </summary>
        LeftSide,
        Right,
        RightSide
    }

    /// <summary>
    /// Cast to Component wherever a transform is needed, so the implementing object must be a
    /// Component or the cast throws InvalidCastException.
    /// </summary>
    private IController _enemyController;
    private FlySafeZoneConfig _safeZoneConfig;
    private Transform _targetTransform;

    /// <summary>
    /// World-space goal of the current leg; it is recomputed every step from the target position
    /// plus a fixed offset, and the gizmo code draws it.
    /// </summary>
    private Vector3 _targetPosition;

    /// <summary>
    /// Starts at the enum default, Left, so InSafeZone checks the left band until a point has been
    /// generated.
    /// </summary>
    private Side _currentSide;

    /// <summary>
    /// Built once in the constructor and reused by every box cast in CalculateMoveDirection.
    /// </summary>
    private ContactFilter2D _rayFilter;
    /// <summary>
    /// One slot is enough because the casts only test whether the hit count is above zero, and
    /// reusing the buffer avoids a new array on each check.
    /// </summary>
    private readonly RaycastHit2D[] _rayHits = new RaycastHit2D[1];

    /// <summary>
    /// Non-null exactly while the movement coroutine is running; Start and Stop use it as a guard.
    /// </summary>
    private Coroutine _safeZoneCoroutine;

    public FlySafeZone(IController enemyController, FlySafeZoneConfig safeZoneConfig, Transform targetTransform)
    {
        _enemyController = enemyController;
        _safeZoneConfig = safeZoneConfig;
        _targetTransform = targetTransform;

        _rayFilter = new ContactFilter2D();
        // Limits the casts to the configured obstacle layers; SetLayerMask also switches on layer
        // filtering.
        _rayFilter.SetLayerMask(_safeZoneConfig.obstaclesLayers);
        // Trigger colliders on those layers count as obstacles as well.
        _rayFilter.useTriggers = true;
    }

    /// <summary>
    /// Does nothing if the coroutine is already running, so repeated calls never stack two movement
    /// loops.
    /// </summary>
    public void Start()
    {
        if (_safeZoneCoroutine == null)
        {
            _safeZoneCoroutine = _enemyController.StartCoroutine(MoveInSafeZone());
        }
    }

    /// <summary>
    /// Clearing the handle after stopping lets a later Start run the loop again; if nothing is
    /// running, the call does nothing.
    /// </summary>
    public void Stop()
    {
        if (_safeZoneCoroutine != null)
        {
            _enemyController.StopCoroutine(_safeZoneCoroutine);
            _safeZoneCoroutine = null;
        }
    }

    /// <summary>
    /// Runs until Stop. Each outer pass picks one goal, and the inner loop steers toward it until
    /// the goal is within 0.5 units or safeZoneNewPointTime seconds have passed since it was
    /// chosen. Then the loop pauses for 0.1 s and picks again.
    /// </summary>
    protected virtual IEnumerator MoveInSafeZone()
    {
        while (true)
        {
            // Closest picks the band on whichever side of the target the enemy is on now, so a new
            // goal never forces a crossing by itself.
            _targetPosition = GenerateClosestSafeZoneRandomPosition(Side.Closest);

            // The goal is kept as an offset from the target so that it moves along with the
            // target.
            Vector3 kingToTarget = _targetPosition - _targetTransform.position;

            // Not reset when the goal is swapped to the other side, so the time limit still counts
            // from this first pick.
            float startTime = Time.time;

            // Vector2.Distance drops z, so only the 2D gap is tested against the 0.5 threshold.
            while (Vector2.Distance(_targetPosition, ((Component)_enemyController).transform.position) > 0.5f &&
                Time.time - startTime < _safeZoneConfig.safeZoneNewPointTime)
            {
                // Rebuilt each step from the current target position, so the goal follows a moving
                // target.
                _targetPosition = _targetTransform.position + kingToTarget;

                Vector3 meToTarget = _targetPosition - ((Component)_enemyController).transform.position;

                // The result is based on box casts from this frame's collider position and the
                // quadrant of the stored offset.
                MoveDirection moveDirection = CalculateMoveDirection(kingToTarget, meToTarget);
                if (moveDirection == MoveDirection.ToTarget)
                {
                    // Normalized components give a unit-length heading, e.g. an offset of (3, 4)
                    // yields a horizontal move of 0.6 and a vertical move of 0.8.
                    _enemyController.CharacterFly.SetHorizontalMove(meToTarget.normalized.x);
                    _enemyController.CharacterFly.SetVerticalMove(meToTarget.normalized.y);
                }
                else if (moveDirection == MoveDirection.Up)
                {
                    _enemyController.CharacterFly.SetHorizontalMove(0);
                    _enemyController.CharacterFly.SetVerticalMove(1);
                }
                else if (moveDirection == MoveDirection.Down)
                {
                    _enemyController.CharacterFly.SetHorizontalMove(0);
                    _enemyController.CharacterFly.SetVerticalMove(-1);
                }
                else if (moveDirection == MoveDirection.Left)
                {
                    _enemyController.CharacterFly.SetHorizontalMove(-1);
                    _enemyController.CharacterFly.SetVerticalMove(0);
                }
                else if (moveDirection == MoveDirection.LeftSide)
                {
                    _enemyController.CharacterFly.SetHorizontalMove(-1);
                    _enemyController.CharacterFly.SetVerticalMove(0);

                    // Switches the goal to the left band, and the new offset takes effect from the
                    // next inner step onward.
                    _targetPosition = GenerateClosestSafeZoneRandomPosition(Side.Left);
                    kingToTarget = _targetPosition - _targetTransform.position;
                }
                else if (moveDirection == MoveDirection.Right)
                {
                    _enemyController.CharacterFly.SetHorizontalMove(1);
                    _enemyController.CharacterFly.SetVerticalMove(0);
                }
                else if (moveDirection == MoveDirection.RightSide)
                {
                    _enemyController.CharacterFly.SetHorizontalMove(1);
                    _enemyController.CharacterFly.SetVerticalMove(0);

                    // Mirror of the LeftSide case, with a new goal in the right band.
                    _targetPosition = GenerateClosestSafeZoneRandomPosition(Side.Right);
                    kingToTarget = _targetPosition - _targetTransform.position;
                }

                // Straight flight is re-aimed every 0.05 s, while a sidestep is held for 0.8 s so
                // the enemy moves clear of the obstacle before the next check.
                if (moveDirection == MoveDirection.ToTarget)
                {
                    yield return new WaitForSeconds(0.05f);
                }
                else
                {
                    yield return new WaitForSeconds(0.8f);
                }
            }

            // Short pause before the next outer pass draws a new goal.
            yield return new WaitForSeconds(0.1f);
        }
    }

    /// <summary>
    /// Returns the target position plus a vector of random length in safeZoneDistance, rotated
    /// counterclockwise about z by a random angle in the chosen band, and records the band in
    /// _currentSide. For example, a distance of 3 and an angle of 90 give the target plus (0, 3).
    /// </summary>
    protected virtual Vector3 GenerateClosestSafeZoneRandomPosition(Side side)
    {
        float distance = 0;
        float angle = 0;

        // Random.Range on floats can return either end of the range.
        distance = Random.Range(_safeZoneConfig.safeZoneDistance.x, _safeZoneConfig.safeZoneDistance.y);

        switch (side)
        {
            case Side.Closest:
                // An enemy left of the target gets the left band; an equal x falls through to the
                // right band.
                if (((Component)_enemyController).transform.position.x < _targetTransform.position.x)
                {
                    angle =
                        Random.Range(_safeZoneConfig.safeZoneAngleLeft.x, _safeZoneConfig.safeZoneAngleLeft.y);
                    _currentSide = Side.Left;
                }
                else
                {
                    angle = Random.Range(_safeZoneConfig.safeZoneAngleRight.x,
                        _safeZoneConfig.safeZoneAngleRight.y);
                    _currentSide = Side.Right;
                }

                break;
            case Side.Left:
                angle = Random.Range(_safeZoneConfig.safeZoneAngleLeft.x,
                    _safeZoneConfig.safeZoneAngleLeft.y);
                _currentSide = Side.Left;
                break;
            case Side.Right:
                angle = Random.Range(_safeZoneConfig.safeZoneAngleRight.x,
                    _safeZoneConfig.safeZoneAngleRight.y);
                _currentSide = Side.Right;
                break;
        }

        // A zero angle points along +x from the target, and angles grow counterclockwise.
        return _targetTransform.position + Quaternion.AngleAxis(angle, Vector3.forward) * new Vector3(distance, 0);
    }

    /// <summary>
    /// Box-casts the enemy collider obstacleRaycastDistance in each of the four directions, then
    /// picks a move from a table keyed on the quadrant of kingToTarget (the goal's offset from the
    /// target). Within a quadrant the rules run in order. If both walls facing the quadrant are
    /// hit, the enemy backs off vertically, or switches sides when the third wall is also hit. If a
    /// vertical wall blocks travel, it slides outward horizontally. If a horizontal wall blocks
    /// travel, it moves vertically toward the quadrant. Otherwise it flies straight at the goal.
    /// </summary>
    protected virtual MoveDirection CalculateMoveDirection(Vector2 kingToTarget, Vector2 meToTarget)
    {
        BoxCollider2D enemyCollider = _enemyController.CorgiController.BoxCollider;

        // Cast returns the number of hits written to _rayHits, so a value above zero means at
        // least one obstacle was found in that direction.
        bool upRaycastHit = enemyCollider.Cast(Vector2.up, _rayFilter, _rayHits, _safeZoneConfig.obstaclesRaycastDistance) > 0;
        bool downRaycastHit = enemyCollider.Cast(Vector2.down, _rayFilter, _rayHits, _safeZoneConfig.obstaclesRaycastDistance) > 0;
        bool leftRaycastHit = enemyCollider.Cast(Vector2.left, _rayFilter, _rayHits, _safeZoneConfig.obstaclesRaycastDistance) > 0;
        bool rightRaycastHit = enemyCollider.Cast(Vector2.right, _rayFilter, _rayHits, _safeZoneConfig.obstaclesRaycastDistance) > 0;

        // Upper-left quadrant. For example, with the top and left blocked and the bottom clear,
        // the result is Down; with all three blocked, the enemy moves over to the right band.
        if (kingToTarget.x < 0 && kingToTarget.y > 0)
        {
            // When both the top and the left, the walls toward this quadrant, are blocked, the
            // only ways out are down or across to the other side.
            if (upRaycastHit && leftRaycastHit)
            {
                if (downRaycastHit)
                {
                    return MoveDirection.RightSide;
                }

                return MoveDirection.Down;
            }

            // A vertical blocker in the direction of travel is side-stepped outward, to the left
            // in the left quadrants.
            if (upRaycastHit && meToTarget.y > 0 || downRaycastHit && meToTarget.y < 0)
            {
                return MoveDirection.Left;
            }

            // A horizontal blocker in the direction of travel is passed vertically, upward in the
            // upper quadrants.
            if (leftRaycastHit && meToTarget.x < 0 || rightRaycastHit && meToTarget.x > 0)
            {
                return MoveDirection.Up;
            }
        }
        else if (kingToTarget.x > 0 && kingToTarget.y > 0)
        {
            if (upRaycastHit && rightRaycastHit)
            {
                if (downRaycastHit)
                {
                    return MoveDirection.LeftSide;
                }

                return MoveDirection.Down;
            }

            if (upRaycastHit && meToTarget.y > 0 || downRaycastHit && meToTarget.y < 0)
            {
                return MoveDirection.Right;
            }

            if (leftRaycastHit && meToTarget.x < 0 || rightRaycastHit && meToTarget.x > 0)
            {
                return MoveDirection.Up;
            }
        }
        else if (kingToTarget.x < 0 && kingToTarget.y < 0)
        {
            if (downRaycastHit && leftRaycastHit)
            {
                if (upRaycastHit)
                {
                    return MoveDirection.RightSide;
                }

                return MoveDirection.Up;
            }

            if (downRaycastHit && meToTarget.y < 0 || upRaycastHit && meToTarget.y > 0)
            {
                return MoveDirection.Left;
            }

            if (leftRaycastHit && meToTarget.x < 0 || rightRaycastHit && meToTarget.x > 0)
            {
                return MoveDirection.Down;
            }
        }
        else
        {
            if (downRaycastHit && rightRaycastHit)
            {
                if (upRaycastHit)
                {
                    return MoveDirection.LeftSide;
                }

                return MoveDirection.Up;
            }

            if (downRaycastHit && meToTarget.y < 0 || upRaycastHit && meToTarget.y > 0)
            {
                return MoveDirection.Right;
            }

            if (leftRaycastHit && meToTarget.x < 0 || rightRaycastHit && meToTarget.x > 0)
            {
                return MoveDirection.Down;
            }
        }

        // No relevant obstacle was found, so the enemy flies straight.
        return MoveDirection.ToTarget;
    }

    /// <summary>
    /// Same decision table as CalculateMoveDirection, but each side is probed with five Physics2D
    /// raycasts starting from the collider edge rather than with one box cast.
    /// </summary>
    protected virtual MoveDirection CalculateMoveDirectionOld(Vector2 kingToTarget, Vector2 meToTarget)
    {
        Vector3 enemyPosition = ((Component)_enemyController).transform.position;
        float width = _enemyController.CorgiController.Width();
        float height = _enemyController.CorgiController.Height();
        float rayDistance = _safeZoneConfig.obstaclesRaycastDistance;
        int layers = _safeZoneConfig.obstaclesLayers;

        // The origins sit at -w/2, -w/4, 0, w/4 and w/2 along the top edge; the other three arrays
        // do the same along their own edges. Each call allocates a new array.
        RaycastHit2D[] upHits = new RaycastHit2D[]
        {
            Physics2D.Raycast(enemyPosition + new Vector3(-width / 2f, height / 2f), Vector2.up, rayDistance, layers),
            Physics2D.Raycast(enemyPosition + new Vector3(-width / 4f, height / 2f), Vector2.up, rayDistance, layers),
            Physics2D.Raycast(enemyPosition + new Vector3(0, height / 2f), Vector2.up, rayDistance, layers),
            Physics2D.Raycast(enemyPosition + new Vector3(width / 4f, height / 2f), Vector2.up, rayDistance, layers),
            Physics2D.Raycast(enemyPosition + new Vector3(width / 2f, height / 2f), Vector2.up, rayDistance, layers),
        };
        RaycastHit2D[] downHits = new RaycastHit2D[]
        {
            Physics2D.Raycast(enemyPosition + new Vector3(-width / 2f, -height / 2f), Vector2.down, rayDistance, layers),
            Physics2D.Raycast(enemyPosition + new Vector3(-width / 4f, -height / 2f), Vector2.down, rayDistance, layers),
            Physics2D.Raycast(enemyPosition + new Vector3(0, -height / 2f), Vector2.down, rayDistance, layers),
            Physics2D.Raycast(enemyPosition + new Vector3(width / 4f, -height / 2f), Vector2.down, rayDistance, layers),
            Physics2D.Raycast(enemyPosition + new Vector3(width / 2f, -height / 2f), Vector2.down, rayDistance, layers),
        };
        RaycastHit2D[] leftHits = new RaycastHit2D[]
        {
            Physics2D.Raycast(enemyPosition + new Vector3(-width / 2f, -height / 2f), Vector2.left, rayDistance, layers),
            Physics2D.Raycast(enemyPosition + new Vector3(-width / 2f, -height / 4f), Vector2.left, rayDistance, layers),
            Physics2D.Raycast(enemyPosition + new Vector3(-width / 2f, 0), Vector2.left, rayDistance, layers),
            Physics2D.Raycast(enemyPosition + new Vector3(-width / 2f, height / 4f), Vector2.left, rayDistance, layers),
            Physics2D.Raycast(enemyPosition + new Vector3(-width / 2f, height / 2f), Vector2.left, rayDistance, layers),
        };
        RaycastHit2D[] rightHits = new RaycastHit2D[]
        {
            Physics2D.Raycast(enemyPosition + new Vector3(width / 2f, -height / 2f), Vector2.right, rayDistance, layers),
            Physics2D.Raycast(enemyPosition + new Vector3(width / 2f, -height / 4f), Vector2.right, rayDistance, layers),
            Physics2D.Raycast(enemyPosition + new Vector3(width / 2f, 0), Vector2.right, rayDistance, layers),
            Physics2D.Raycast(enemyPosition + new Vector3(width / 2f, height / 4f), Vector2.right, rayDistance, layers),
            Physics2D.Raycast(enemyPosition + new Vector3(width / 2f, height / 2f), Vector2.right, rayDistance, layers),
        };

        // A default RaycastHit2D has a null transform, which converts to false, so Any is true
        // when at least one of the five rays hit something.
        bool upHit = upHits.Any(hit => hit.transform);
        bool downHit = downHits.Any(hit => hit.transform);
        bool leftHit = leftHits.Any(hit => hit.transform);
        bool rightHit = rightHits.Any(hit => hit.transform);

        if (kingToTarget.x < 0 && kingToTarget.y > 0)
        {
            if (upHit && leftHit)
            {
                if (downHit)
                {
                    return MoveDirection.RightSide;
                }

                return MoveDirection.Down;
            }

            if (meToTarget.y > 0 && upHit || meToTarget.y < 0 && downHit)
            {
                return MoveDirection.Left;
            }

            if (meToTarget.x < 0 && leftHit || meToTarget.x > 0 && rightHit)
            {
                return MoveDirection.Up;
            }
        }
        else if (kingToTarget.x > 0 && kingToTarget.y > 0)
        {
            if (upHit && rightHit)
            {
                if (downHit)
                {
                    return MoveDirection.LeftSide;
                }

                return MoveDirection.Down;
            }

            if (meToTarget.y > 0 && upHit || meToTarget.y < 0 && downHit)
            {
                return MoveDirection.Right;
            }

            if (meToTarget.x < 0 && leftHit || meToTarget.x > 0 && rightHit)
            {
                return MoveDirection.Up;
            }
        }
        else if (kingToTarget.x < 0 && kingToTarget.y < 0)
        {
            if (downHit && leftHit)
            {
                if (upHit)
                {
                    return MoveDirection.RightSide;
                }

                return MoveDirection.Up;
            }

            if (meToTarget.y < 0 && downHit || meToTarget.y > 0 && upHit)
            {
                return MoveDirection.Left;
            }

            if (meToTarget.x < 0 && leftHit || meToTarget.x > 0 && rightHit)
            {
                return MoveDirection.Down;
            }
        }
        else
        {
            if (downHit && rightHit)
            {
                if (upHit)
                {
                    return MoveDirection.LeftSide;
                }

                return MoveDirection.Up;
            }

            if (meToTarget.y < 0 && downHit || meToTarget.y > 0 && upHit)
            {
                return MoveDirection.Right;
            }

            if (meToTarget.x < 0 && leftHit || meToTarget.x > 0 && rightHit)
            {
                return MoveDirection.Down;
            }
        }

        return MoveDirection.ToTarget;
    }


    /// <summary>
    /// True when the enemy's direction from the target lies inside the band recorded in
    /// _currentSide and its distance lies within safeZoneDistance; both ranges include their ends.
    /// </summary>
    public virtual bool InSafeZone()
    {
        // SignedAngle gives a value in (-180, 180], counterclockwise from +x, so it is mapped to
        // [0, 360); for example, an offset of (-1, -1) gives -135, which becomes 225. The
        // configured band angles are compared on that scale.
        float angle = Vector2.SignedAngle(Vector2.right, ((Component)_enemyController).transform.position - _targetTransform.position);

        if (angle < 0)
        {
            angle = 360 + angle;
        }

        // Only one band is tested, the one recorded by the last generated point, so a position in
        // the other band fails this check.
        if (_currentSide == Side.Left)
        {
            if (angle < _safeZoneConfig.safeZoneAngleLeft.x || angle > _safeZoneConfig.safeZoneAngleLeft.y)
            {
                return false;
            }
        }

        if (_currentSide == Side.Right)
        {
            if (angle < _safeZoneConfig.safeZoneAngleRight.x || angle > _safeZoneConfig.safeZoneAngleRight.y)
            {
                return false;
            }
        }

        // The distance is taken in 2D and ignores z.
        float distance = Vector2.Distance(((Component)_enemyController).transform.position, _targetTransform.position);

        if (distance < _safeZoneConfig.safeZoneDistance.x || distance > _safeZoneConfig.safeZoneDistance.y)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Unity calls this only on components, so a host must forward it. In edit mode the zone is
    /// drawn around the enemy's own position.
    /// </summary>
    public void OnDrawGizmos()
    {
        if (Application.isPlaying)
        {
            return;
        }

        DrawGizmosFromOrigin(((Component)_enemyController).transform.position);
    }

    /// <summary>
    /// In play mode the zone is drawn around the target, together with the five probe rays per side
    /// that CalculateMoveDirectionOld casts.
    /// </summary>
    public void OnDrawGizmosSelected()
    {
        if (!Application.isPlaying)
        {
            return;
        }

        DrawGizmosFromOrigin(_targetTransform.position);

        Gizmos.color = Color.red;

        // Red lines are the upward probes from five points across the top edge, at -w/2, -w/4, 0,
        // w/4 and w/2.
        Vector3 startPoint = ((Component)_enemyController).transform.position + new Vector3(-_enemyController.CorgiController.Width() / 2f, _enemyController.CorgiController.Height() / 2f);
        Gizmos.DrawLine(startPoint, startPoint + Vector3.up * _safeZoneConfig.obstaclesRaycastDistance);

        Vector3 leftPoint = ((Component)_enemyController).transform.position + new Vector3(-_enemyController.CorgiController.Width() / 2f / 2f, _enemyController.CorgiController.Height() / 2f);
        Gizmos.DrawLine(leftPoint, leftPoint + Vector3.up * _safeZoneConfig.obstaclesRaycastDistance);

        Vector3 midPoint = ((Component)_enemyController).transform.position + new Vector3(0, _enemyController.CorgiController.Height() / 2f);
        Gizmos.DrawLine(midPoint, midPoint + Vector3.up * _safeZoneConfig.obstaclesRaycastDistance);

        Vector3 rightPoint = ((Component)_enemyController).transform.position + new Vector3(_enemyController.CorgiController.Width() / 2f / 2f, _enemyController.CorgiController.Height() / 2f);
        Gizmos.DrawLine(rightPoint, rightPoint + Vector3.up * _safeZoneConfig.obstaclesRaycastDistance);

        Vector3 endPoint = ((Component)_enemyController).transform.position + new Vector3(_enemyController.CorgiController.Width() / 2f, _enemyController.CorgiController.Height() / 2f);
        Gizmos.DrawLine(endPoint, endPoint + Vector3.up * _safeZoneConfig.obstaclesRaycastDistance);

        Gizmos.color = Color.green;

        // Green lines are the downward probes along the bottom edge.
        startPoint = ((Component)_enemyController).transform.position + new Vector3(-_enemyController.CorgiController.Width() / 2f, -_enemyController.CorgiController.Height() / 2f);
        Gizmos.DrawLine(startPoint, startPoint + Vector3.down * _safeZoneConfig.obstaclesRaycastDistance);

        leftPoint = ((Component)_enemyController).transform.position + new Vector3(-_enemyController.CorgiController.Width() / 2f / 2f, -_enemyController.CorgiController.Height() / 2f);
        Gizmos.DrawLine(leftPoint, leftPoint + Vector3.down * _safeZoneConfig.obstaclesRaycastDistance);

        midPoint = ((Component)_enemyController).transform.position + new Vector3(0, -_enemyController.CorgiController.Height() / 2f);
        Gizmos.DrawLine(midPoint, midPoint + Vector3.down * _safeZoneConfig.obstaclesRaycastDistance);

        rightPoint = ((Component)_enemyController).transform.position + new Vector3(_enemyController.CorgiController.Width() / 2f / 2f, -_enemyController.CorgiController.Height() / 2f);
        Gizmos.DrawLine(rightPoint, rightPoint + Vector3.down * _safeZoneConfig.obstaclesRaycastDistance);

        endPoint = ((Component)_enemyController).transform.position + new Vector3(_enemyController.CorgiController.Width() / 2f, -_enemyController.CorgiController.Height() / 2f);
        Gizmos.DrawLine(endPoint, endPoint + Vector3.down * _safeZoneConfig.obstaclesRaycastDistance);

        Gizmos.color = Color.cyan;

        // Cyan lines are the leftward probes along the left edge, from bottom to top.
        startPoint = ((Component)_enemyController).transform.position + new Vector3(-_enemyController.CorgiController.Width() / 2f, -_enemyController.CorgiController.Height() / 2f);
        Gizmos.DrawLine(startPoint, startPoint + Vector3.left * _safeZoneConfig.obstaclesRaycastDistance);

        leftPoint = ((Component)_enemyController).transform.position + new Vector3(-_enemyController.CorgiController.Width() / 2f, -_enemyController.CorgiController.Height() / 2f / 2f);
        Gizmos.DrawLine(leftPoint, leftPoint + Vector3.left * _safeZoneConfig.obstaclesRaycastDistance);

        midPoint = ((Component)_enemyController).transform.position + new Vector3(-_enemyController.CorgiController.Width() / 2f, 0);
        Gizmos.DrawLine(midPoint, midPoint + Vector3.left * _safeZoneConfig.obstaclesRaycastDistance);

        rightPoint = ((Component)_enemyController).transform.position + new Vector3(-_enemyController.CorgiController.Width() / 2f, _enemyController.CorgiController.Height() / 2f / 2f);
        Gizmos.DrawLine(rightPoint, rightPoint + Vector3.left * _safeZoneConfig.obstaclesRaycastDistance);

        endPoint = ((Component)_enemyController).transform.position + new Vector3(-_enemyController.CorgiController.Width() / 2f, _enemyController.CorgiController.Height() / 2f);
        Gizmos.DrawLine(endPoint, endPoint + Vector3.left * _safeZoneConfig.obstaclesRaycastDistance);

        Gizmos.color = Color.yellow;

        // Yellow lines are the rightward probes along the right edge.
        startPoint = ((Component)_enemyController).transform.position + new Vector3(_enemyController.CorgiController.Width() / 2f, -_enemyController.CorgiController.Height() / 2f);
        Gizmos.DrawLine(startPoint, startPoint + Vector3.right * _safeZoneConfig.obstaclesRaycastDistance);

        leftPoint = ((Component)_enemyController).transform.position + new Vector3(_enemyController.CorgiController.Width() / 2f, -_enemyController.CorgiController.Height() / 2f / 2f);
        Gizmos.DrawLine(leftPoint, leftPoint + Vector3.right * _safeZoneConfig.obstaclesRaycastDistance);

        midPoint = ((Component)_enemyController).transform.position + new Vector3(_enemyController.CorgiController.Width() / 2f, 0);
        Gizmos.DrawLine(midPoint, midPoint + Vector3.right * _safeZoneConfig.obstaclesRaycastDistance);

        rightPoint = ((Component)_enemyController).transform.position + new Vector3(_enemyController.CorgiController.Width() / 2f, _enemyController.CorgiController.Height() / 2f / 2f);
        Gizmos.DrawLine(rightPoint, rightPoint + Vector3.right * _safeZoneConfig.obstaclesRaycastDistance);

        endPoint = ((Component)_enemyController).transform.position + new Vector3(_enemyController.CorgiController.Width() / 2f, _enemyController.CorgiController.Height() / 2f);
        Gizmos.DrawLine(endPoint, endPoint + Vector3.right * _safeZoneConfig.obstaclesRaycastDistance);
    }

    /// <summary>
    /// Draws the current goal and the outline of both bands around the given origin, but only when
    /// drawGizmos is set. The sphere is placed at the world-space goal whatever the origin is.
    /// </summary>
    private void DrawGizmosFromOrigin(Vector3 gizmosOrigin)
    {
        if (!_safeZoneConfig.drawGizmos)
        {
            return;
        }

        Gizmos.color = Color.green;
        Gizmos.DrawSphere(_targetPosition, 0.2f);

        Gizmos.color = Color.magenta;
        // The four magenta radial lines mark the start and end angles of each band, from the inner
        // to the outer distance.
        Gizmos.DrawLine(gizmosOrigin + Quaternion.AngleAxis(_safeZoneConfig.safeZoneAngleLeft.x, Vector3.forward) * new Vector3(_safeZoneConfig.safeZoneDistance.x, 0), gizmosOrigin + Quaternion.AngleAxis(_safeZoneConfig.safeZoneAngleLeft.x, Vector3.forward) * new Vector3(_safeZoneConfig.safeZoneDistance.y, 0));
        Gizmos.DrawLine(gizmosOrigin + Quaternion.AngleAxis(_safeZoneConfig.safeZoneAngleLeft.y, Vector3.forward) * new Vector3(_safeZoneConfig.safeZoneDistance.x, 0), gizmosOrigin + Quaternion.AngleAxis(_safeZoneConfig.safeZoneAngleLeft.y, Vector3.forward) * new Vector3(_safeZoneConfig.safeZoneDistance.y, 0));
        Gizmos.DrawLine(gizmosOrigin + Quaternion.AngleAxis(_safeZoneConfig.safeZoneAngleRight.x, Vector3.forward) * new Vector3(_safeZoneConfig.safeZoneDistance.x, 0), gizmosOrigin + Quaternion.AngleAxis(_safeZoneConfig.safeZoneAngleRight.x, Vector3.forward) * new Vector3(_safeZoneConfig.safeZoneDistance.y, 0));
        Gizmos.DrawLine(gizmosOrigin + Quaternion.AngleAxis(_safeZoneConfig.safeZoneAngleRight.y, Vector3.forward) * new Vector3(_safeZoneConfig.safeZoneDistance.x, 0), gizmosOrigin + Quaternion.AngleAxis(_safeZoneConfig.safeZoneAngleRight.y, Vector3.forward) * new Vector3(_safeZoneConfig.safeZoneDistance.y, 0));

        Vector3 previousPoint = Vector3.zero;

        Vector3 gizmosVectorOne, gizmosVectorTwo;
        float rotatationCount;

        gizmosVectorOne = Quaternion.AngleAxis(_safeZoneConfig.safeZoneAngleLeft.x, Vector3.forward) * new Vector3(_safeZoneConfig.safeZoneDistance.x, 0);
        // The arc is traced in 1-degree steps from the band's start angle. For example, a band of
        // 100 to 140 degrees gives 41 points and 40 segments.
        rotatationCount = _safeZoneConfig.safeZoneAngleLeft.y - _safeZoneConfig.safeZoneAngleLeft.x + 1;
        // Starting from i = 0 with the i > 0 guard skips a segment from the reset previousPoint.
        for (int i = 0; i < rotatationCount; i++)
        {
            Quaternion rotation = Quaternion.AngleAxis(i, Vector3.forward);
            Vector3 gizmosPoint = gizmosOrigin + rotation * gizmosVectorOne;
            if (i > 0)
            {
                Gizmos.DrawLine(gizmosPoint, previousPoint);
            }

            previousPoint = gizmosPoint;
        }

        previousPoint = Vector3.zero;

        // Same arc traced at the outer radius, safeZoneDistance.y.
        gizmosVectorOne = Quaternion.AngleAxis(_safeZoneConfig.safeZoneAngleLeft.x, Vector3.forward) * new Vector3(_safeZoneConfig.safeZoneDistance.y, 0);
        rotatationCount = _safeZoneConfig.safeZoneAngleLeft.y - _safeZoneConfig.safeZoneAngleLeft.x + 1;
        for (int i = 0; i < rotatationCount; i++)
        {
            Quaternion rotation = Quaternion.AngleAxis(i, Vector3.forward);
            Vector3 gizmosPoint = gizmosOrigin + rotation * gizmosVectorOne;
            if (i > 0)
            {
                Gizmos.DrawLine(gizmosPoint, previousPoint);
            }

            previousPoint = gizmosPoint;
        }

        previousPoint = Vector3.zero;

        // The right band's arcs, at the inner radius here and at the outer radius in the next
        // loop.
        gizmosVectorTwo = Quaternion.AngleAxis(_safeZoneConfig.safeZoneAngleRight.x, Vector3.forward) * new Vector3(_safeZoneConfig.safeZoneDistance.x, 0);
        rotatationCount = _safeZoneConfig.safeZoneAngleRight.y - _safeZoneConfig.safeZoneAngleRight.x + 1;
        for (int i = 0; i < rotatationCount; i++)
        {
            Quaternion rotation = Quaternion.AngleAxis(i, Vector3.forward);
            Vector3 gizmosPoint = gizmosOrigin + rotation * gizmosVectorTwo;
            if (i > 0)
            {
                Gizmos.DrawLine(gizmosPoint, previousPoint);
            }

            previousPoint = gizmosPoint;
        }

        previousPoint = Vector3.zero;

        gizmosVectorTwo = Quaternion.AngleAxis(_safeZoneConfig.safeZoneAngleRight.x, Vector3.forward) * new Vector3(_safeZoneConfig.safeZoneDistance.y, 0);
        rotatationCount = _safeZoneConfig.safeZoneAngleRight.y - _safeZoneConfig.safeZoneAngleRight.x + 1;
        for (int i = 0; i < rotatationCount; i++)
        {
            Quaternion rotation = Quaternion.AngleAxis(i, Vector3.forward);
            Vector3 gizmosPoint = gizmosOrigin + rotation * gizmosVectorTwo;
            if (i > 0)
            {
                Gizmos.DrawLine(gizmosPoint, previousPoint);
            }

            previousPoint = gizmosPoint;
        }
    }
}
