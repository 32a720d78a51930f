/*
 * Links a LightSwitch's on and off events to feedbacks. Turning it on starts the alert and enables
 * the trigger. A Player-tagged collider reaching the trigger plays victory and disables it.
 * Turning it off while still running plays fail. _isWorking keeps these states apart, so repeated
 * on events and stray off events are ignored.
 */
using MoreMountains.Feedbacks;
using UnityEngine;

public class TimerSwitchAlert : MonoBehaviour
{
    [Header("FeedBacks")] 
    [SerializeField] private MMFeedbacks alertFeedbacks;
    [SerializeField] private MMFeedbacks victoryFeedbacks;
    [SerializeField] private MMFeedbacks failFeedbacks;

    private LightSwitch _lightSwitch;
    private bool _isWorking;
    private Collider2D _collider2D;

    private void Awake()
    {
        _lightSwitch = GetComponent<LightSwitch>();
        TryGetComponent(out _collider2D);

        _lightSwitch.OnEnabled += OnEnabled;
        _lightSwitch.OnDisabled += OnDisabled;
    }

    private void OnTriggerEnter2D(Collider2D collider)
    {
        if (collider.CompareTag("Player"))
        {
            alertFeedbacks?.StopFeedbacks();
            victoryFeedbacks?.PlayFeedbacks();
            _isWorking = false;
            _collider2D.enabled = false;
        }
    }

    private void OnEnabled()
    {
        if (_isWorking)
            return;

        if (_collider2D && !_collider2D.enabled)
            _collider2D.enabled = true;
        
        // Stopping first makes the alert restart from the beginning if it was already playing.
        alertFeedbacks?.StopFeedbacks();
        alertFeedbacks?.PlayFeedbacks();
        _isWorking = true;
    }

    private void OnDisabled()
    {
        if (!_isWorking)
            return;
        
        alertFeedbacks?.StopFeedbacks();
        failFeedbacks?.PlayFeedbacks();
        _isWorking = false;
    }
}
