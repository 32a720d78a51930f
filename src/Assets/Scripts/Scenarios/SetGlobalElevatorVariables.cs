/*
 * Sends an elevator platform to its second path point and, when the king is near, wraps the ride
 * in a short scripted sequence. GoUpElevator starts the GoUp coroutine. If the king is more than
 * 15 units away, the platform is simply rushed to the point. Otherwise the king is frozen and
 * pinned in place, feedbacks and an optional rotation run, and control returns after a fixed hold
 * plus extraTimeWaiting. The platform, freeze and rotation components come from this GameObject in
 * Awake, so GoUpElevator must not run before Awake.
 */
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using System.Collections;
using UnityEngine;

public class SetGlobalElevatorVariables : MonoBehaviour
{
    #region fields

    private MovingPlatform _elevator;
    private FreezeKingScript _freezeKingScript;
    private ActiveRotation _activeRotation;

    [SerializeField] private KeyRequiredScript _keyRequiredScript;
    [SerializeField] private GameObject dialogueFather;

    /// <summary>
    /// Extra seconds the king stays held after the 150-step loop and before he is released.
    /// </summary>
    [SerializeField] private float extraTimeWaiting;

    [SerializeField] MMFeedbacks GoUpEndFeedbacks;
    [SerializeField] MMFeedbacks GoUpStartFeedbacks;

    #endregion fields

    #region Initialization

    private void Awake()
    {
        _freezeKingScript = GetComponent<FreezeKingScript>();
        _elevator = GetComponent<MovingPlatform>();
        _activeRotation = GetComponent<ActiveRotation>();
    }

    #endregion Initialization

    public void GoUpElevator()
    {
        StartCoroutine(GoUp());
    }
    private IEnumerator GoUp()
    {
        _elevator.GoToPathIndex(1);

        // In the far case, speed 500 for two seconds moves the platform to index 1 quickly, and it
        // is then left at a fixed speed of 5.
        if(Vector3.Distance(KingVariables._theKing.transform.position,transform.position) > 15)
        {
            _elevator.SetMovementSpeed(500);
            yield return new WaitForSeconds(2);
            _elevator.SetMovementSpeed(5);
        }
        else
        {
            GameManager.Instance.avoidNormalState = true;

            GoUpStartFeedbacks?.PlayFeedbacks();
            _freezeKingScript.FreezeKing();
            // The key script is optional; its visual prompt is hidden only for the length of the
            // ride.
            if(_keyRequiredScript != null)
            {
                _keyRequiredScript.UseVisualPrompt = false;
            }

            // Started separately so the rotation begins 0.5 s into the hold while this coroutine
            // keeps pinning the king.
            StartCoroutine(ActivateRotationCoroutine());

            // Negating localScale.x mirrors the dialogue object horizontally; this coroutine does
            // not flip it back.
            if (dialogueFather != null)
            {
                Vector3 scale = dialogueFather.transform.localScale;
                scale.x *= -1;
                dialogueFather.transform.localScale = scale;
            }

            // Each pass zeroes horizontal force, cancels an active dash and forces
            // ControlledMovement, so input cannot move the king. 150 waits of 0.01 s last at least
            // 1.5 s, and longer at low frame rates, since each wait spans at least one frame.
            for (int i = 0; i < 150; i++)
            {
                KingVariables._Character._controller.SetHorizontalForce(0);
                if (KingVariables._Character._animator.GetCurrentAnimatorStateInfo(0).IsName("Dashing"))
                {
                    KingVariables._characterDash.StopDash();
                }
                KingVariables._Character.ConditionState.ChangeState(CharacterStates.CharacterConditions.ControlledMovement);
                yield return new WaitForSeconds(.01f);
            }

            yield return new WaitForSeconds(extraTimeWaiting);

            if (_keyRequiredScript != null)
            {
                _keyRequiredScript.UseVisualPrompt = true;
            }

            if (_activeRotation != null)
            {
                _activeRotation.DisableRotation();
            }

            GoUpEndFeedbacks?.PlayFeedbacks();

            _freezeKingScript.UnFreezeKing();
        }

    }

    private IEnumerator ActivateRotationCoroutine()
    {
        yield return new WaitForSeconds(.5f);
        if (_activeRotation != null)
        {
            _activeRotation.CanRotation();
        }
    }
}
