/*
 * Handles the player reaching a door. When an object named "The King" enters the trigger, it plays
 * the door feedbacks, stops a running dash, switches the character to ControlledMovement with zero
 * force, starts the signal animation, and saves false under a key built from this object's name
 * and the scene's name. The public methods drive camera shake, controller vibration and releasing
 * the player. UnFreezePlayer uses the character stored on entry, so it must come after a trigger
 * entry.
 */
using System.Collections;
using Com.LuisPedroFonseca.ProCamera2D;
using DG.Tweening;
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using Rewired;
using UnityEngine;

public class BullDoorController : MonoBehaviour
{
    public Animator signalAnim;
    private Character _character;
    [SerializeField] private MMFeedbacks doorFeedbacks;

    private void OnTriggerEnter2D(Collider2D other)
    {
        if (other.gameObject.name == "The King")
        {
            doorFeedbacks?.Initialization();
            doorFeedbacks?.PlayFeedbacks();

            _character = other.gameObject.GetComponent<Character>();
            // A dash is detected from the current state named Dashing on animator layer 0.
            if (_character.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Dashing"))
            {
                _character.GetComponent<CharacterDash>().StopDash();
            }
            _character.ConditionState.ChangeState(CharacterStates.CharacterConditions.ControlledMovement);
            _character._controller.SetForce(Vector2.zero);
            signalAnim.SetInteger("status", 1);
            // Key example: an object named Door in scene Arena saves under DoorArena.
            ESAsync.Save(name + UnityEngine.SceneManagement.SceneManager.GetActiveScene().name, false);
        }
    }

    public void ShakeCameraFinal()
    {
        StartCoroutine(vibrationConstant());
        Vector2 w = new(4, 4);
        ProCamera2DShake.Instance.Shake(7.5f, w, 150, 0.1f, 0, new Vector3(), .1f, false);
    }

    public void ShakeCameraInitial()
    {
        if (GameManager.Instance.haveVibration)
        {
            // Runs both motors of player 0 at full level for one second.
            ReInput.players.GetPlayer(0).SetVibration(0, 1, 1);
            ReInput.players.GetPlayer(0).SetVibration(1, 1, 1);
        }
        ProCamera2DShake.Instance.Shake("BullDoorShake");
    }

    /// <summary>
    /// The pulses chain, each wait matching the motor duration: 4, 1, 0.8, 1 and 0.8 seconds, then
    /// a last 1.5-second pulse, about 9.1 seconds in all.
    /// </summary>
    private IEnumerator vibrationConstant()
    {
        if (GameManager.Instance.haveVibration)
        {
            ReInput.players.GetPlayer(0).SetVibration(0, 1, 4);
            ReInput.players.GetPlayer(0).SetVibration(1, 1, 4);
            yield return new WaitForSeconds(4);

            ReInput.players.GetPlayer(0).SetVibration(0, .5f, 1);
            ReInput.players.GetPlayer(0).SetVibration(1, .5f, 1);
            yield return new WaitForSeconds(1);

            ReInput.players.GetPlayer(0).SetVibration(0, .2f, .8f);
            ReInput.players.GetPlayer(0).SetVibration(1, .2f, .8f);
            yield return new WaitForSeconds(.8f);

            ReInput.players.GetPlayer(0).SetVibration(0, .9f, 1);
            ReInput.players.GetPlayer(0).SetVibration(1, .9f, 1);
            yield return new WaitForSeconds(1);

            ReInput.players.GetPlayer(0).SetVibration(0, .2f, .8f);
            ReInput.players.GetPlayer(0).SetVibration(1, .2f, .8f);
            yield return new WaitForSeconds(.8f);

            ReInput.players.GetPlayer(0).SetVibration(0, .9f, 1.5f);
            ReInput.players.GetPlayer(0).SetVibration(1, .9f, 1.5f);
        }
    }

    public void StopShake() => ProCamera2DShake.Instance.StopConstantShaking(0.3f);

    public void UnFreezePlayer()
    {
        _character.ConditionState.ChangeState(CharacterStates.CharacterConditions.Normal);
    }
}
