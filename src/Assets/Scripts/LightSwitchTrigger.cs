/*
 * Turns a switch on when a collider tagged LightArrow enters its trigger. It plays the matching
 * feedbacks, sets the child animator's status and notifies the LightSwitch in its parents. In
 * timer mode it schedules its own shutoff after the configured delay instead of setting the
 * animator status.
 */
using MoreMountains.Feedbacks;
using UnityEngine;

public class LightSwitchTrigger : MonoBehaviour
{
    private static readonly int AnimatorStatus = Animator.StringToHash("status");

    [SerializeField]
    private bool timer;

    [SerializeField]
    private float time;

    private Animator _animator;
    private LightSwitch _lightSwitch;
    private bool _triggerEnabled;

    [SerializeField]
    private MMFeedbacks enableFeedbacks, disableFeedbacks, timerFeedbacks;

    private void Awake()
    {
        _animator = GetComponentInChildren<Animator>();
        _lightSwitch = GetComponentInParent<LightSwitch>();
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        // The _triggerEnabled guard stops repeat hits from restarting feedbacks or scheduling
        // another timed shutoff while the switch is on.
        if (!_triggerEnabled && other.CompareTag("LightArrow")) TriggerEnabled();
    }

    public void TriggerEnabled()
    {
        if (timer)
        {
            timerFeedbacks?.PlayFeedbacks();
            disableFeedbacks?.StopFeedbacks();
        }
        else
        {
            enableFeedbacks?.PlayFeedbacks();
            disableFeedbacks?.StopFeedbacks();
        }
        
        _triggerEnabled = true;
        if (timer) 
            Invoke("TriggerDisabled", time);
        else
            _animator.SetInteger(AnimatorStatus, 1);
        
        _lightSwitch.TriggerEnabled();
    }

    public void TriggerDisabled()
    {
        enableFeedbacks?.StopFeedbacks();
        timerFeedbacks?.StopFeedbacks();
        disableFeedbacks?.PlayFeedbacks();
        
        _triggerEnabled = false;
        _animator.SetInteger(AnimatorStatus, 0);
        _lightSwitch.TriggerDisabled();
    }

    public void SetTriggered()
    {
        // Sets the on state and animation without playing feedbacks or notifying the LightSwitch.
        _triggerEnabled = true;
        _animator.SetInteger(AnimatorStatus, 1);
    }
}
