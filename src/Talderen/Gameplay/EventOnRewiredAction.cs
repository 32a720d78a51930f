/*
 * Raises a UnityEvent and plays a feedback on a Rewired action for player 0. It fires either on
 * the press itself or after the button is held for holdButtonTime seconds, and onlyInEditor limits
 * it to the editor. onlyOnce keeps _fired set after the first firing, so it never fires again.
 * Without onlyOnce, hold mode re-arms when the button is released.
 */
using MoreMountains.Feedbacks;
using Rewired;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Event on rewired action.
/// </summary>
public class EventOnRewiredAction : MonoBehaviour
{
    #region Exposed Variable
    [SerializeField] [ActionIdProperty(typeof(RewiredConsts.Action))] private int rewiredAction;
    [SerializeField] private bool onlyOnce = false;
    [SerializeField] private bool onlyInEditor = false;
    [SerializeField] private bool holdButton = false;
    [SerializeField] private float holdButtonTime = 0;
    [SerializeField] private Animator chragePrompt = default;
    [SerializeField] private MMFeedbacks feedbacks;
    [SerializeField] private UnityEvent rewiredEvent;
    private static readonly int AnimatorCharging = Animator.StringToHash("Charging");
    #endregion 

    #region UNITY METHODS
    private Player _player;
    private bool _fired;
    
    private void Start()
    {
        _player = ReInput.players.GetPlayer(0);
    }

    private void Update()
    {
        // The ifs have no braces, so each guard covers only the one if statement below it.
        if (!onlyInEditor || Application.isEditor)

            if (!holdButton)
            {
                Fire();
            }

        if (!onlyInEditor || Application.isEditor)
            if (holdButton)
            {
                FireWithPressTime();
            }
    }

    private void Fire()
    {

        if (!_fired && _player.GetButtonDown(rewiredAction))
        {
            _fired = onlyOnce;
            rewiredEvent?.Invoke();
            feedbacks?.PlayFeedbacks();
        }
    }

    private void FireWithPressTime()
    {
        double timePressed = _player.GetButtonTimePressed(rewiredAction);

        if (timePressed == 0)
        {
            if (!onlyOnce) _fired = false;
            chragePrompt.SetBool(AnimatorCharging, false);
            return;
        }

        // Example: with holdButtonTime 1.5, a 1.0 s hold keeps the charging prompt on, and at 1.5
        // s the action fires once for that hold.
        if (timePressed < holdButtonTime)
        {
            chragePrompt.SetBool(AnimatorCharging, true);
            return;
        }
            
        if (!_fired)
        {
            _fired = true;
            rewiredEvent?.Invoke();
            feedbacks?.PlayFeedbacks();
        }
    }
    #endregion
}
