/*
 * Casts a 2D ray every physics step and plays a feedback when the ray hits anything on the chosen
 * layers. The ray starts at the position plus an unrotated offset and points along rayAngle, which
 * inheritRotation can turn by the object's z rotation. fireOnlyIfMoving limits casting to steps
 * where the parent Rigidbody2D is moving. After a hit, disableOnEvent latches _fired and turns the
 * component off until a respawn reset clears it.
 */
using MoreMountains.Feedbacks;
using MoreMountains.CorgiEngine;
using MoreMountains.Tools;
using UnityEngine;

/// <summary>
/// Event on raycast.
/// </summary>
public class EventOnRaycast : MonoBehaviour, Respawnable, MMEventListener<CorgiEngineEvent>
{
    #region Exposed Variable

    [SerializeField] private Vector2 rayOrigin;
    [SerializeField] private float rayAngle;
    [SerializeField] private float distance;
    [SerializeField] private LayerMask hitLayers;
    [SerializeField] private MMFeedbacks feedbacks;
    [SerializeField] private bool fireOnlyIfMoving;
    [SerializeField] private bool inheritRotation;
    [SerializeField] private bool disableOnEvent = true;
    [SerializeField] private bool resetOnPlayerDeath = true;
    #endregion
    
    #region Privates variable
    
    private Rigidbody2D _rigidbody2D;
    private bool _fired;
    /// <summary>
    /// The angle in degrees last used for the ray. The gizmos draw with it, and it stays 0 until
    /// FixedUpdate first runs.
    /// </summary>
    private float finalAngle;
    
    #endregion
    
    #region UNITY METHODS
    
    private void Awake()
    {
        _rigidbody2D = GetComponentInParent<Rigidbody2D>();
    }

    
    private void FixedUpdate()
    {
        finalAngle = rayAngle;
        if (_fired)
        {
            return;
        }
        if (inheritRotation)
        {
            // Example: rayAngle 90 and a z rotation of 30 give 120 degrees, so the direction is
            // about (-0.5, 0.87).
            finalAngle = rayAngle + transform.rotation.eulerAngles.z;
        }
        // With no Rigidbody2D in the parents, the moving check is skipped and the ray is still
        // cast.
        if (fireOnlyIfMoving && _rigidbody2D != null && Mathf.Approximately(_rigidbody2D.velocity.x, 0f) &&
            Mathf.Approximately(_rigidbody2D.velocity.y, 0f))
        {
            return;
        }

        if (Physics2D.Raycast((Vector2)transform.position + rayOrigin,
            Quaternion.AngleAxis(finalAngle, Vector3.forward) * Vector3.right, distance, hitLayers))
        {
            feedbacks?.Initialization();
            feedbacks?.PlayFeedbacks();
            if (disableOnEvent)
            {
                _fired = true;
                // Disabling also runs OnDisable, which stops listening for CorgiEngine events, so
                // the Respawn event no longer reaches this component. OnPlayerRespawn still
                // re-arms it when called.
                enabled = false;
            }
        }
    }
    
    public void OnMMEvent(CorgiEngineEvent eventType)
    {
        if ((eventType.EventType == CorgiEngineEventTypes.Respawn) && resetOnPlayerDeath)
        {
            _fired = false;
            enabled = true;
            feedbacks.StopFeedbacks();
        }
    }

    public void OnPlayerRespawn(CheckPoint checkpoint, Character player)
    {
        if (resetOnPlayerDeath)
        {
            _fired = false;
            enabled = true;
            feedbacks.StopFeedbacks();
        }
    }

    protected virtual void OnEnable()
    {
        this.MMEventStartListening<CorgiEngineEvent>();
    }

    protected virtual void OnDisable()
    {
        this.MMEventStopListening<CorgiEngineEvent>();
    }
    
    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.red;
        Vector2 origin = (Vector2)transform.position + rayOrigin;
        Gizmos.DrawLine(origin, origin + (Vector2)(Quaternion.AngleAxis(finalAngle, Vector3.forward) * Vector3.right * distance));
    }

    private void OnDrawGizmos()
    {
        // No check on _fired here for the editor, to be able to see it 
        Gizmos.color = Color.red;
        Vector2 origin = (Vector2)transform.position + rayOrigin;
        Gizmos.DrawLine(origin, origin + (Vector2)(Quaternion.AngleAxis(finalAngle, Vector3.forward) * Vector3.right * distance));
    }

    #endregion
}
