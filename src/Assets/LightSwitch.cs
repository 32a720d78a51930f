/*
 * Drives a switch made of LightSwitchTrigger children, which report through TriggerEnabled and
 * TriggerDisabled. Once one trigger is on, or all of them when allRequired is set, Enable runs the
 * enable actions, records the switch by nameGO and optionally saves it. On Start, a saved key
 * restores the switch after a short delay, and a timer can later run the disable actions and reset
 * every trigger. While enabled, it listens for Corgi Engine respawn events and can reset itself on
 * one, or whenever ResetSwitch is called.
 */
using System.Collections;
using System.Collections.Generic;
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using MoreMountains.Tools;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

public class LightSwitch : MonoBehaviour, MMEventListener<CorgiEngineEvent>
{
    public delegate void OnEnabledDelegate();

    public delegate void OnDisabledDelegate();

    /// <summary>
    /// Static across scenes and instances; entries are only ever added here, keyed by nameGO.
    /// </summary>
    public static Dictionary<string, bool> switchs = new Dictionary<string, bool>();

    [SerializeField] private bool allRequired;
    [SerializeField] private bool timer;
    [SerializeField][Condition("timer", true)] private float disableActionsTime;
    [SerializeField][Condition("timer", true)] private float disableTime;

    [SerializeField] private bool deletePreviousSave;
    [SerializeField] private bool save;
    [SerializeField] private bool dontExecuteIfSaved;
    
    [SerializeField] private bool saveCustomVariable;
    [SerializeField] private string customVariableName;
    [SerializeField] private bool resetPositionWhenPlayerRespawns;

    [SerializeField] private UnityEvent enableActions;
    [SerializeField] private UnityEvent disableActions;

    [SerializeField] private string nameGO;
    
    [SerializeField] private MMFeedbacks allenabledFeedbacks;

    public bool Used { get; set; }

    private LightSwitchTrigger[] _triggers;
    /// <summary>
    /// Count of triggers currently on; used only when allRequired is set.
    /// </summary>
    private int _triggersEnabled;

    public OnEnabledDelegate OnEnabled;
    public OnDisabledDelegate OnDisabled;

    private void Awake()
    {
        _triggers = GetComponentsInChildren<LightSwitchTrigger>();
    }

    private void Start()
    {
        // The save key is the object name plus the active scene name, so same-named switches in
        // one scene share a key.
        if (ESAsync.KeyExists(name + SceneManager.GetActiveScene().name))
        {
            if (deletePreviousSave)
            {
                ESAsync.DeleteKey(name + SceneManager.GetActiveScene().name);
                // With deletePreviousSave set, the key is removed and nothing is restored.
                return;
            }

            Invoke(nameof(EnableFromEasySave), 0.1f);
        }
    }

    public void TriggerEnabled()
    {
        if (allRequired)
        {
            _triggersEnabled++;
            // For example, with three triggers, Enable runs on the third TriggerEnabled call.
            // dontExecuteIfSaved is not checked on this path.
            if (_triggersEnabled >= _triggers.Length)
            {
                Enable();
            }
        }
        else if (!dontExecuteIfSaved || !ESAsync.KeyExists(name + SceneManager.GetActiveScene().name))
        {
            Enable();
        }
    }

    public void TriggerDisabled()
    {
        if (allRequired)
        {
            _triggersEnabled--;
        }
    }

    private void Enable()
    {
        // Used makes Enable run only once, until Disable, DisableOnRespawn or DisableTriggers
        // clears it.
        if (Used)
        {
            return;
        }
        
        allenabledFeedbacks?.PlayFeedbacks();
        
        Used = true;
        foreach (LightSwitchTrigger trigger in _triggers)
        {
            trigger.CancelInvoke();
        }

        enableActions.Invoke();
        OnEnabled?.Invoke();
        
        // The name is added only once, so repeated enables do not throw.
        if (!switchs.ContainsKey(nameGO))
            switchs.Add(nameGO, true);

        if (save)
        {
            ESAsync.Save(name + SceneManager.GetActiveScene().name, true);
        }

        if (saveCustomVariable && customVariableName.Length > 0)
        {
            ESAsync.Save(customVariableName, true);
        }

        if (timer)
        {
            StartCoroutine(Disable());
        }
    }

    /// <summary>
    /// Restoring from a save skips the feedbacks, OnEnabled and the custom variable. It marks each
    /// trigger as triggered and runs enableActions only when dontExecuteIfSaved is off.
    /// </summary>
    private void EnableFromEasySave()
    {
        if (Used)
        {
            return;
        }

        Used = true;
        foreach (LightSwitchTrigger trigger in _triggers)
        {
            trigger.CancelInvoke();
            trigger.SetTriggered();
        }

        if (!dontExecuteIfSaved)
            enableActions.Invoke();

        if (!switchs.ContainsKey(nameGO))
            switchs.Add(nameGO, true);

        if (save)
        {
            ESAsync.Save(name + SceneManager.GetActiveScene().name, true);
        }

        if (timer)
        {
            StartCoroutine(Disable());
        }
    }

    private IEnumerator Disable()
    {
        if (!Used)
        {
            yield break;
        }

        // For example, with disableActionsTime 2 and disableTime 3, the disable actions run at 2
        // s, and the triggers reset and Used clears at 5 s.
        yield return new WaitForSeconds(disableActionsTime);
        disableActions.Invoke();
        OnDisabled?.Invoke();

        yield return new WaitForSeconds(disableTime);
        foreach (LightSwitchTrigger trigger in _triggers)
        {
            trigger.TriggerDisabled();
        }

        _triggersEnabled = 0;
        Used = false;
    }

    public void OnMMEvent(CorgiEngineEvent eventType)
    {
        if (eventType.EventType == CorgiEngineEventTypes.Respawn && resetPositionWhenPlayerRespawns)
        {
            // Stops the timer and any pending restore before resetting.
            StopAllCoroutines();
            CancelInvoke();

            StartCoroutine(DisableOnRespawn());
        }
    }

    private IEnumerator DisableOnRespawn()
    {
        disableActions.Invoke();
        OnDisabled?.Invoke();

        // Triggers are reset one frame after the disable actions run.
        yield return null;
        foreach (LightSwitchTrigger trigger in _triggers)
        {
            trigger.TriggerDisabled();
        }

        _triggersEnabled = 0;
        Used = false;
    }
    
    /// <summary>
    /// Resets the triggers and state without running the disable actions or OnDisabled.
    /// </summary>
    public void DisableTriggers()
    {
        foreach (LightSwitchTrigger trigger in _triggers)
        {
            trigger.TriggerDisabled();
        }

        _triggersEnabled = 0;
        Used = false;
    }

    protected virtual void OnEnable()
    {
        this.MMEventStartListening();
    }

    protected virtual void OnDisable()
    {
        this.MMEventStopListening();
    }
    
    public void ResetSwitch()
    {
        StopAllCoroutines();
        CancelInvoke();

        StartCoroutine(DisableOnRespawn());
    }
}
