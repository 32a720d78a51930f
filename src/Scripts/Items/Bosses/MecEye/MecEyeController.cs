/*
 * Drives a patrolling eye enemy in one of two modes: flying around a path generated around an
 * attached platform, or moving along the floor. Start, which also runs again on revive, builds the
 * path, configures flight, sets patrol speed, waits one frame, and moves the AI brain into the
 * state named after the mode. The brain's Action and NoAction callbacks switch between alert and
 * patrol speeds, and each feedback set plays once per switch. A hit recorded by OnEnemyHitDamage
 * turns the next Action into a knockback, which Update eases out over `knockBackDuration`. Update
 * also sets the path's arrival distance for the current state and spins the body from the applied
 * forces.
 */
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using MoreMountains.Tools;
using NaughtyAttributes;
using System.Collections.Generic;
using UnityEngine;

public class MecEyeController : IController
{
    /// <summary>
    /// The member names must match AI brain state names, because Start passes `mode.ToString()` to
    /// TransitionToState.
    /// </summary>
    private enum PatrolMode
    {
        PathPatrol,
        FloorPatrol
    }

    /// <summary>
    /// Read-only inspector note. OnValidate reassigns it, so any edit to it is overwritten.
    /// </summary>
    [SerializeField]
    [TextArea(10, 30)]
    [ReadOnly]
    private string info = "Para cambiar el modo de patrulla:\n" +
               "    # PathPatrol:\n" +
               "      - MecEyeController.PatrolMode = PathPatrol\n" +
               "      - AIBrain.StateOnStart = PathPatrol\n" +
               "    # FloorPatrol:\n" +
               "      - MecEyeController.PatrolMode = FloorPatrol\n" +
               "      - AIBrain.StateOnStart = FloorPatrol\n" +
               "      - Quitar el DetectorLineAeternumStatic y poner un DetectorLineAeternum en el objeto \"Controller\" y asignarlo en AIBrain";

    private static readonly int AnimatorStatus = Animator.StringToHash("status");


    [Header("Movement")]
    [SerializeField] private PatrolMode mode;

    [SerializeField] private float patrolSpeed;
    [SerializeField] private float alertSpeed;
    /// <summary>
    /// Speed at the instant of a hit; Update eases away from it over `knockBackDuration` seconds.
    /// </summary>
    [SerializeField] private float knockBackMaxSpeed;
    [SerializeField] private float knockBackDuration;
    [SerializeField] private bool startRotationToTheRight;

    [Header("References")]
    [SerializeField] private Transform body;
    [SerializeField] private Animator bodyAnimator;

    [Header("Automatic Path")]
    [SerializeField] private SpriteRenderer attachedPlatform;
    /// <summary>
    /// Radius of each corner arc, measured outward from the platform corner.
    /// </summary>
    [SerializeField] private float distance;
    /// <summary>
    /// Points per corner arc; it must be at least 1, because CalculatePathAroundPlatform reads the
    /// first two path elements.
    /// </summary>
    [SerializeField] private int pointPerCorner;

    [Header("Feedbacks")]
    [SerializeField] private MMFeedbacks knockBackFeedbacks;
    [SerializeField] private MMFeedbacks patrolFeedbacks;
    [SerializeField] private MMFeedbacks alertFeedbacks;
    
    /// <summary>
    /// Each flag lets its feedback set play only on entry to its mode; entering one mode re-arms
    /// the other two.
    /// </summary>
    private bool _mustFbKnockBack = true;
    private bool _mustFbPatrol = true;
    private bool _mustFbAlert = true;



    private MMPath _mmPath;
    private DetectorLineAeternumStatic _detectorLineAeternumStatic;

    private float _knockBackStartTime;
    private float _knockBackCurrentLerp;
    private bool _knockBackDirectionChanged;
    private float _knockBackPreviousSpeed;

    /// <summary>
    /// Arrival distances scaled from the path spacing in CalculatePathAroundPlatform; they stay
    /// zero when there is no platform.
    /// </summary>
    private float _patrolPathDistance;
    private float _alertPathDistance;
    private float _knockBackPathDistance;

    private Coroutine _idleCoroutine;
    private Coroutine _alertCoroutine;

    private bool _inPatrol;
    private bool _inAlert;
    private bool _receivingDamage;
    private bool _inKnockBack;


    protected override void Awake()
    {
        base.Awake();
        _mmPath = GetComponent<MMPath>();
        // The static detector is looked up on the parent, so this object needs a parent transform.
        _detectorLineAeternumStatic = transform.parent.GetComponent<DetectorLineAeternumStatic>();
    }

    /// <summary>
    /// Declared as an IEnumerator so Unity runs it as a coroutine; OnEnemyRevive starts it again to
    /// rebuild the setup.
    /// </summary>
    private System.Collections.IEnumerator Start()
    {
        base.Start();

        if (mode == PatrolMode.PathPatrol)
        {
            CalculatePathAroundPlatform();

            characterFly.AlwaysFlying = true;
            // InitPublic is called before StartFlight so the flight ability is initialised before
            // it is used.
            characterFly.InitPublic();
            characterFly.StartFlight();
        }
        else
        {
            characterFly.AlwaysFlying = false;
            characterFly.StopFlight();
        }

        // SetSpeed picks the fly or horizontal-movement speed from the mode.
        SetSpeed(patrolSpeed);

        yield return null;

        // Esto lo ponemos después de characterFly.StartFlight() para que no cause problema si empezamos en estado de ataque
        aiBrain.TransitionToState(mode.ToString());
    }

    protected override void OnEnemyHitDamage(Health receiver, GameObject instigator, int damage, float flickerDuration, float invincibilityDuration)
    {
        base.OnEnemyHitDamage(receiver, instigator, damage, flickerDuration, invincibilityDuration);

        // Only flags the hit; the knockback itself begins in the next Action call.
        _receivingDamage = true;
    }

    protected override void OnEnemyDeath()
    {
        base.OnEnemyDeath();

        // En caso de estar lanzando un feedback, dejamos de lanzarlo
        StopAllCoroutines();
        knockBackFeedbacks?.StopFeedbacks();
        patrolFeedbacks?.StopFeedbacks();
        alertFeedbacks?.StopFeedbacks();
    }

    protected override void OnEnemyRevive()
    {
        base.OnEnemyRevive();
        // Re-running Start replaces the path elements and sends the brain back to its patrol
        // state.
        StartCoroutine(Start());
    }

    public override void OnControllerEnter()
    {
        bodyAnimator.SetInteger(AnimatorStatus, 2);
    }

    public override void OnControllerExit()
    {
        bodyAnimator.SetInteger(AnimatorStatus, 1);
    }

    public override void Action()
    {
        // Alert is entered once per transition and never interrupts a knockback.
        if (!_inAlert && !_inKnockBack)
        {
            if (_mustFbAlert)
            {
                knockBackFeedbacks?.StopFeedbacks();
                patrolFeedbacks?.StopFeedbacks();
                alertFeedbacks?.PlayFeedbacks();

                _mustFbAlert = false;
                _mustFbPatrol = true;
                _mustFbKnockBack = true;
            }

            _inPatrol = false;
            _inAlert = true;
            SetSpeed(alertSpeed);
        }
        

        // Checked after the alert block, so a hit during alert switches to knockback in the same
        // call. A hit seen only during NoAction waits until the next Action.
        if (_receivingDamage)
        {
            if (_mustFbKnockBack)
            {
                knockBackFeedbacks?.PlayFeedbacks();
                patrolFeedbacks?.StopFeedbacks();
                alertFeedbacks?.StopFeedbacks();

                _mustFbAlert = true;
                _mustFbPatrol = true;
                _mustFbKnockBack = false;
            }
            _receivingDamage = false;
            _inAlert = false;
            _inKnockBack = true;
            _knockBackStartTime = Time.time;
            // Saves the speed at the moment of the hit, which is alert speed if alert was set just
            // above, as the value the knockback eases back to.
            _knockBackPreviousSpeed = GetSpeed();
            CheckKnockBackDirection();
        }
    }

    public override void NoAction()
    {
        // Patrol is entered once per transition and never interrupts a knockback.
        if (!_inPatrol && !_inKnockBack)
        {
            if (_mustFbPatrol)
            {
                knockBackFeedbacks?.StopFeedbacks();
                patrolFeedbacks?.PlayFeedbacks();
                alertFeedbacks?.StopFeedbacks();

                _mustFbAlert = true;
                _mustFbPatrol = false;
                _mustFbKnockBack = true;
            }

            _inAlert = false;
            _inPatrol = true;
            SetSpeed(patrolSpeed);
        }
    }

    protected override void Update()
    {
        base.Update();

        if (_inKnockBack)
        {
            // A smaller arrival distance would need the eye to get closer to each point before
            // moving on; the value depends on the state.
            if (attachedPlatform)
                _mmPath.MinDistanceToGoal = _knockBackPathDistance;

            // Runs from 0 at the hit to 1 after `knockBackDuration` seconds; Mathf.Lerp clamps
            // anything above 1.
            _knockBackCurrentLerp = (Time.time - _knockBackStartTime) / knockBackDuration;

            if (_knockBackDirectionChanged)
            {
                // When the direction was reversed, the speed falls to zero before the original
                // heading returns. For example, with max speed 10 it is 5 halfway through.
                SetSpeed(Mathf.Lerp(knockBackMaxSpeed, 0f, _knockBackCurrentLerp));
            }
            else
            {
                // Example: with max 10, previous speed 4 and duration 0.5 s, the speed is 7 at
                // 0.25 s and back to 4 at 0.5 s.
                SetSpeed(Mathf.Lerp(knockBackMaxSpeed, _knockBackPreviousSpeed, _knockBackCurrentLerp));
            }

            if (_knockBackCurrentLerp >= 1f)
            {
                if (_knockBackDirectionChanged)
                {
                    // A second reversal restores the heading the eye had before the hit.
                    _mmPath.ChangeDirection();
                    _knockBackDirectionChanged = false;
                }

                _inKnockBack = false;
            }
        }
        else if (_inAlert)
        {
            if (attachedPlatform)
                _mmPath.MinDistanceToGoal = _alertPathDistance;
        }
        else if (_inPatrol)
        {
            if (attachedPlatform)
                _mmPath.MinDistanceToGoal = _patrolPathDistance;
        }


        BodyRotation();
    }

    /// <summary>
    /// Decides whether to reverse along the path so the knockback moves away from the king. It
    /// takes the dominant axis of the applied force; if the eye is moving toward the king on that
    /// axis, it reverses. Example: force (3, 1) with the king to the right means moving toward the
    /// king, so the direction flips.
    /// </summary>
    private void CheckKnockBackDirection()
    {
        Vector2 kingPosition = KingVariables._theKing.transform.position;

        Vector2 forceApllied = corgiController.ForcesApplied;
        bool movingHorizontally;

        // Si la máxima fuerza (entre en eje X y en eje Y) es en el eje X, indica que nos estamos moviendo horizontalmente
        movingHorizontally = Mathf.Abs(forceApllied.x) > Mathf.Abs(forceApllied.y);

        if (movingHorizontally)
        {
            if (forceApllied.x > 0)
            {
                if (kingPosition.x > transform.position.x)
                {
                    _mmPath.ChangeDirection();
                    _knockBackDirectionChanged = true;
                }
            }
            else
            {
                if (kingPosition.x < transform.position.x)
                {
                    _mmPath.ChangeDirection();
                    _knockBackDirectionChanged = true;
                }
            }
        }
        else
        {
            if (forceApllied.y > 0)
            {
                if (kingPosition.y > transform.position.y)
                {
                    _mmPath.ChangeDirection();
                    _knockBackDirectionChanged = true;
                }
            }
            else
            {
                if (kingPosition.y < transform.position.y)
                {
                    _mmPath.ChangeDirection();
                    _knockBackDirectionChanged = true;
                }
            }
        }
    }

    /// <summary>
    /// Adds a rotation each frame in proportion to speed. In path mode the size comes from the
    /// dominant force axis, the sign is set by `startRotationToTheRight`, and the sign flips during
    /// a reversed knockback. Example: force (5, -2), no start flag, gives angle 5, so 2 degrees are
    /// added per frame.
    /// </summary>
    private void BodyRotation()
    {
        float angle = 0f;

        if (mode == PatrolMode.PathPatrol)
        {
            if (Mathf.Abs(corgiController.ForcesApplied.x) > Mathf.Abs(corgiController.ForcesApplied.y))
                angle = Mathf.Abs(corgiController.ForcesApplied.x);
            else
                angle = Mathf.Abs(corgiController.ForcesApplied.y);

            if (startRotationToTheRight)
                angle = -angle;

            if (_inKnockBack && _knockBackDirectionChanged)
                angle = -angle;
        }
        else
            angle = -corgiController.ForcesApplied.x;

        body.rotation *= Quaternion.AngleAxis(angle * 0.4f, Vector3.forward);
    }

    private void DetectorFollow()
    {
        // Only floor mode with a static detector present uses the offset.
        if (mode != PatrolMode.FloorPatrol || _detectorLineAeternumStatic == null)
            return;

        Vector3 myEntityPosition = transform.localPosition;

        _detectorLineAeternumStatic.DetectionOriginOffset = myEntityPosition;
    }

    /// <summary>
    /// The mode decides which ability's speed is read and written, so GetSpeed and SetSpeed always
    /// act on the same field.
    /// </summary>
    private float GetSpeed()
    {
        if (mode == PatrolMode.PathPatrol)
            return characterFly.FlySpeed;
        else
            return characterHorizontalMovement.MovementSpeed;
    }

    private void SetSpeed(float speed)
    {
        if (mode == PatrolMode.PathPatrol)
            characterFly.FlySpeed = speed;
        else
            characterHorizontalMovement.MovementSpeed = speed;
    }

    /// <summary>
    /// Builds a clockwise loop of four quarter-arcs around the platform corners: top-left,
    /// top-right, bottom-right, bottom-left. Example: center (0,0), extents (2,1), distance 1,
    /// three points per corner; the top-left arc is (-3,1), (-2.71,1.71), (-2,2).
    /// </summary>
    private void CalculatePathAroundPlatform()
    {
        if (!attachedPlatform)
            return;

        Bounds platformBounds = attachedPlatform.bounds;

        // Esquinas +1 / +1
        Vector3 bounds1TopLeft = new Vector2(platformBounds.center.x - platformBounds.extents.x, platformBounds.center.y + platformBounds.extents.y);
        Vector3 bounds1TopRight = platformBounds.max;

        // Esquinas +1 / -1
        Vector3 bounds2TopRight = new Vector2(platformBounds.center.x + platformBounds.extents.x, platformBounds.center.y - platformBounds.extents.y);
        Vector3 bounds2DownLeft = platformBounds.min;


        Vector3 pointTopLeft1 = bounds1TopLeft + new Vector3(-1f, 0f).normalized * distance;
        Vector3 pointTopLeft2 = bounds1TopRight + new Vector3(0f, 1f).normalized * distance;

        Vector3 pointDownRight1 = bounds2TopRight + new Vector3(1f, 0f).normalized * distance;
        Vector3 pointDownRight2 = bounds2DownLeft + new Vector3(0f, -1f).normalized * distance;

        List<MMPathMovementElement> pathElementList = new List<MMPathMovementElement>();

        // Medio arriba /Izquierda -> Arriba izquierda
        pathElementList.AddRange(CalculateCornerPoints(bounds1TopLeft, pointTopLeft1, pointPerCorner));

        // Arriba a la izquierda -> Arriba a la derecha
        pathElementList.AddRange(CalculateCornerPoints(bounds1TopRight, pointTopLeft2, pointPerCorner));
        

        // Arriba a la derecha -> Medio abajo / Derecha
        pathElementList.AddRange(CalculateCornerPoints(bounds2TopRight, pointDownRight1, pointPerCorner));

        // Abajo a la derecha -> Abajo a la izquierda
        pathElementList.AddRange(CalculateCornerPoints(bounds2DownLeft, pointDownRight2, pointPerCorner));

        // Replaces the whole element list, so rebuilding on revive does not append duplicates.
        _mmPath.PathElements = pathElementList;


        // A la hora de pasar de largo el punto de destino, decimos que la distancia al destino para detenernos debe de ser el 30% del producto de la distancia entre los dos
        // primeros puntos de la lista de puntos de patrulla. Esto debería de bastarles a todos los tamaños de plataforma
        float distanceBetweenFirstPoints = Vector3.Distance(pathElementList[0].PathElementPosition, pathElementList[1].PathElementPosition);
        _patrolPathDistance = distanceBetweenFirstPoints * 0.3f;
        _alertPathDistance = distanceBetweenFirstPoints * 0.4f;
        _knockBackPathDistance = distanceBetweenFirstPoints * 0.5f;
    }

    private List<MMPathMovementElement> CalculateCornerPoints(Vector3 pivot, Vector3 point, int pointAmount)
    {
        List<MMPathMovementElement> pathElemntList = new List<MMPathMovementElement>();

        // Calculamos un ángulo delimitado entre los puntos que tenemos que calcular
        float angle = 90f / (pointAmount > 1 ? pointAmount - 1 : pointAmount);

        Vector3 origin = point - pivot;

        for (int i = 0; i < pointAmount; i++)
        {
            // A negative angle rotates clockwise about Z; for example, a start direction pointing
            // left sweeps up to pointing above the corner.
            Vector3 characterPosition = Quaternion.AngleAxis(-angle * i, Vector3.forward) * origin + pivot;
            MMPathMovementElement pathElement = new MMPathMovementElement
            {
                PathElementPosition = characterPosition - transform.position
            };
            pathElemntList.Add(pathElement);
        }

        return pathElemntList;
    }

    /// <summary>
    /// Runs on inspector changes and keeps the note text fixed.
    /// </summary>
    private void OnValidate()
    {
        info = "Para cambiar el modo de patrulla:\n" +
               "    # PathPatrol:\n" +
               "      - MecEyeController.PatrolMode = PathPatrol\n" +
               "      - AIBrain.StateOnStart = PathPatrol\n" +
               "    # FloorPatrol:\n" +
               "      - MecEyeController.PatrolMode = FloorPatrol\n" +
               "      - AIBrain.StateOnStart = FloorPatrol\n" +
               "      - Quitar el DetectorLineAeternumStatic y poner un DetectorLineAeternum en el objeto \"Controller\" y asignarlo en AIBrain";
    }
}
