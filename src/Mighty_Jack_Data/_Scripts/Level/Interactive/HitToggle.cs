/*
 * A switch that the King's attack colliders toggle between enabled and disabled. Each change fires
 * UnityEvents and feedbacks, and enabled is shown as a green, vertically flipped sprite. Start
 * restores a saved state stored under the object name plus the scene name. OnTriggerEnter2D flips
 * the state and uses Invoke to schedule AllowToggle, and with timer also an automatic Disable.
 * _toggleAllowed blocks hits in between. On a respawn event, if resetPositionWhenPlayerRespawns is
 * set, pending invokes and coroutines are cancelled and the switch returns to disabled one frame
 * later.
 */
using System.Collections;
using Fungus;
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using MoreMountains.Tools;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.Serialization;

public class HitToggle : MonoBehaviour, MMEventListener<CorgiEngineEvent>
{
    /// <summary>
    /// When false, _used lets only the first hit through.
    /// </summary>
    [SerializeField] private bool multipleUses = true;
    [SerializeField] [Condition("multipleUses")] private float toggleWaitTime;
    
    [Space]
    [SerializeField] private bool timer;
    [SerializeField] [Condition("timer")] private float disableActionsTime;
    
    [Header("Saving Settings")]
    [SerializeField] private bool save;
    [SerializeField] private bool deletePreviousSave;
    [SerializeField] private bool saveCustomVariable;
    [SerializeField] private string customVariableName;
    [SerializeField] private bool resetPositionWhenPlayerRespawns;
    
    [Space]
    [SerializeField] private UnityEvent enableActions;
    [SerializeField] private UnityEvent disableActions;
    [SerializeField] private UnityEvent executeWhenSavedActions;

    private SpriteRenderer _spriteRenderer;
    private Color _spriteColorBackup;
    private bool _enabled;
    private bool _toggleAllowed = true;
    private bool _used;

    public bool triggerAnyWay;

    public bool withCinematic;
    
    public MMFeedbacks enableFeedbacks;
    public MMFeedbacks enableLoadFeedbacks;
    public MMFeedbacks disableFeedbacks;
    public MMFeedbacks executeWhenSaveFeedbacks;
    
    private void Awake()
    {
        _spriteRenderer = GetComponent<SpriteRenderer>();
        if (_spriteRenderer)
        {
            _spriteColorBackup = _spriteRenderer.color;
        }
    }

    private void Start()
    {
        // The save key is the object name plus the scene name, so two switches with the same name
        // in one scene share a key.
        if (ESAsync.KeyExists(name + SceneManager.GetActiveScene().name))
        {
            
            if (deletePreviousSave)
            {
                // The old save is deleted and the switch starts untouched.
                ESAsync.DeleteKey(name + SceneManager.GetActiveScene().name);
            }
            else
            {
                // A restored switch stays locked against normal hits. Only Disable, a pending
                // AllowToggle or triggerAnyWay can get past this.
                _toggleAllowed = false;
                _used = true;
                
                if (withCinematic)
                {
                    // With a cinematic, the saved actions run instead of Enable, so enableActions
                    // and the saving in Enable are skipped.
                    Invoke(nameof(ExecuteWhenSaved), 0.1f);
                }
                else
                {
                    // Enable runs at 0.1 s, inside the 0.2 s window in which OverrideIEnumerator
                    // swaps in the load feedbacks. A restore therefore plays enableLoadFeedbacks
                    // instead of enableFeedbacks.
                    if (enableLoadFeedbacks) StartCoroutine(OverrideIEnumerator());
                    Invoke(nameof(Enable), 0.1f);
                }
            }
        }
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        if (!multipleUses && _used) return;
        
        // && binds tighter than ||, so triggerAnyWay alone passes this test. It ignores the layer,
        // the collider name and _toggleAllowed, though the single-use check above still applies.
        if (_toggleAllowed && 
            other.gameObject.layer == LayerMask.NameToLayer("Attack") 
            && other.name.StartsWith("AttackCollider") || triggerAnyWay)
        {
            _toggleAllowed = false;
            _used = true;
            if (_enabled)
            {
                Disable();
                // Disable already re-allows toggling immediately, so this delayed call only sets
                // the flag again.
                Invoke(nameof(AllowToggle), toggleWaitTime);
            }
            else
            {
                Enable();
                if (timer)
                {
                    // For example, with disableActionsTime 3 and toggleWaitTime 1, Disable runs at
                    // 3 s and re-allows toggling then. The AllowToggle at 4 s repeats it.
                    Invoke(nameof(Disable), disableActionsTime);
                    Invoke(nameof(AllowToggle), disableActionsTime + toggleWaitTime);
                }
                else
                {
                    Invoke(nameof(AllowToggle), toggleWaitTime);
                }
            }
        }
    }

    private void Enable()
    {
        _enabled = true;
        enableActions.Invoke();
        // The key is written only on enable, and nothing here removes it on disable.
        if (save) ESAsync.Save(name + SceneManager.GetActiveScene().name, true);
        // The custom flag is saved only when a non-empty name is set.
        if(saveCustomVariable && customVariableName.Length > 0) ESAsync.Save(customVariableName, true);
        if (_spriteRenderer)
        {
            _spriteRenderer.color = Color.green;
            _spriteRenderer.flipY = true;
        }

        enableFeedbacks?.PlayFeedbacks();
    }

    /// <summary>
    /// Runs the saved-state actions instead of enableActions and writes no save.
    /// </summary>
    private void ExecuteWhenSaved()
    {
        executeWhenSaveFeedbacks?.PlayFeedbacks();
        _enabled = true;
        executeWhenSavedActions.Invoke();
        if (_spriteRenderer)
        {
            _spriteRenderer.color = Color.green;
            _spriteRenderer.flipY = true;
        }
    }
    
    private void Disable()
    {
        disableFeedbacks?.PlayFeedbacks();
        _enabled = false;
        disableActions.Invoke();
        // Toggling is allowed again at once, before any pending AllowToggle.
        AllowToggle();
        if (_spriteRenderer)
        {
            _spriteRenderer.color = _spriteColorBackup;
            _spriteRenderer.flipY = false;
        }
    }

    private void AllowToggle()
    {
        _toggleAllowed = true;
    }

    private IEnumerator OverrideIEnumerator()
    {
        var controlEnableFeedbacks = enableFeedbacks;
        enableFeedbacks = enableLoadFeedbacks;
        // The 0.2 s window outlasts the 0.1 s Invoke of Enable in Start.
        yield return new WaitForSeconds(0.2f);
        enableFeedbacks = controlEnableFeedbacks;
    }

    /// <summary>
    /// Flips the Animator "status" integer on every HitToggle in the scene. A 0 becomes 1, and any
    /// other value becomes 0. Each one must have an Animator, since anim is used without a check.
    /// </summary>
    public void polarizeToggle()
    {
        foreach (var ht in FindObjectsOfType<HitToggle>())
        {
            var anim = ht.GetComponent<Animator>();
            if (anim.GetInteger("status") == 0)
            {
                anim.SetInteger("status", 1);
            }
            else
            {
                anim.SetInteger("status", 0);
            }
        }
    }

    public void OnMMEvent(CorgiEngineEvent eventType)
    {
        if (eventType.EventType == CorgiEngineEventTypes.Respawn && resetPositionWhenPlayerRespawns) 
        {
            StopAllCoroutines();
            // CancelInvoke also drops a scheduled Disable or AllowToggle. A pending AllowToggle is
            // applied now, so the switch does not stay locked.
            var allowPending = IsInvoking(nameof(AllowToggle));
            CancelInvoke();
            if (allowPending) AllowToggle();
            StartCoroutine(DisableOnRespawn());
        }
    }

    private IEnumerator DisableOnRespawn()
    {
        // The reset waits one frame after the respawn event.
        yield return null;
        // Resets without feedbacks and without touching _toggleAllowed.
        _enabled = false;
        disableActions.Invoke();
        if (_spriteRenderer)
        {
            _spriteRenderer.color = _spriteColorBackup;
            _spriteRenderer.flipY = false;
        }
    }

    /// <summary>
    /// Same as Disable but does not re-allow toggling.
    /// </summary>
    public void DisableManual()
    {
        disableFeedbacks?.PlayFeedbacks();
        _enabled = false;
        disableActions.Invoke();
        if (_spriteRenderer)
        {
            _spriteRenderer.color = _spriteColorBackup;
            _spriteRenderer.flipY = false;
        }
    }
    protected virtual void OnEnable()
    {
        // Registration lets OnMMEvent receive respawn events only while the component is enabled.
        this.MMEventStartListening<CorgiEngineEvent>();
    }
    protected virtual void OnDisable()
    {
        this.MMEventStopListening<CorgiEngineEvent>();
    }
}
