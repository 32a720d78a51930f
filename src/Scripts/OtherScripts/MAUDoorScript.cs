/*
 * Plays the door sequences around a level change. OpenDoorCoroutine hides the key prompt, freezes
 * the king, starts the door animation and feedback, waits, switches the king to his
 * walk-into-background animation, and loads the target level entry point. CloseDoorCoroutine runs
 * only when the king is within 15 units of the reference object. It plays the king walking to the
 * foreground while pinning him in place for two timed holds, then closes the door, unfreezes him
 * and re-enables the key collider. The two public Start methods are the entry points that launch
 * these coroutines.
 */
using System.Collections;
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using MoreMountains.Tools;
using UnityEngine;

public class MAUDoorScript : MonoBehaviour
{
    private Animator doorAnimator;
    private Animator kingAnimator;
    private FreezeKingScript _freezeKingScript;

    [SerializeField]
    private GameObject keyActionGameObject;
    [SerializeField]
    private GameObject distanceReferenceGameObject;

    [SerializeField]
    private float openDoorAnimationTime;
    [SerializeField]
    private float kingWalkBackgroundTime;

    [SerializeField]
    private string goToLevelName;
    [SerializeField]
    private int entryPointNumber;

    [SerializeField]
    MMFeedbacks openDoorFeedBack;
    [SerializeField]
    MMFeedbacks preCloseDoorFeedBack;
    [SerializeField]
    MMFeedbacks closeDoorFeedBack;

    private GoToLevelEntryPoint _goToLevelEntryPoint;

    private void Awake()
    {
        // Awake and Start fetch the same references. Start runs after every Awake in the scene, so
        // it catches a king animator that KingVariables only receives during another object's
        // Awake.
        kingAnimator = KingVariables._kingAnimator;
        doorAnimator = GetComponent<Animator>();
        _freezeKingScript = GetComponent<FreezeKingScript>();
        _goToLevelEntryPoint = GetComponent<GoToLevelEntryPoint>();
    }

    private void Start()
    {
        kingAnimator = KingVariables._kingAnimator;
        doorAnimator = GetComponent<Animator>();
        _freezeKingScript = GetComponent<FreezeKingScript>();
        _goToLevelEntryPoint = GetComponent<GoToLevelEntryPoint>();
    }

    public void StartOpenDoorCoroutine()
    {
        StartCoroutine(OpenDoorCoroutine());
    }

    public void StartCloseDoorCoroutine()
    {
        StartCoroutine(CloseDoorCoroutine());
    }

    IEnumerator OpenDoorCoroutine()
    {
        keyActionGameObject.SetActive(false);
        _freezeKingScript.FreezeKing();
        doorAnimator.SetTrigger("OpenDoor");
        openDoorFeedBack?.PlayFeedbacks();
        
        yield return new WaitForSeconds(openDoorAnimationTime);

        kingAnimator.SetBool("WalkBackground", true);
        // Only a fifth of kingWalkBackgroundTime passes before the level change; for example, a
        // value of 2.5 gives a 0.5 second wait.
        yield return new WaitForSeconds(kingWalkBackgroundTime / 5);

        // The null-forgiving operator has no runtime effect, so the call throws if this object has
        // no GoToLevelEntryPoint.
        _goToLevelEntryPoint!.GoToNextLevelFromMap(goToLevelName, entryPointNumber);

    }

    IEnumerator CloseDoorCoroutine()
    {
        // If the king is 15 or more units away, the coroutine ends at once and does nothing.
        if (Vector3.Distance(KingVariables._theKing.transform.position, distanceReferenceGameObject.transform.position)<15)
        {
            // This flag is set here and is never reset anywhere in this method.
            GameManager.Instance.avoidNormalState = true;

            // The key collider stays off until the sequence ends, so the door cannot be triggered
            // again while it runs.
            keyActionGameObject.GetComponent<BoxCollider2D>().enabled = false;

            doorAnimator.SetTrigger("startOpen");
            preCloseDoorFeedBack?.PlayFeedbacks();
            kingAnimator.SetBool("WalkForeGround", true);
            _freezeKingScript.FreezeKing();

            // The bound is re-evaluated every frame with that frame's deltaTime, so this holds for
            // about 0.67 seconds (roughly 40 frames at 60 fps). Each frame it zeroes horizontal
            // force, cancels an active dash and forces ControlledMovement, so the player cannot
            // move the king.
            for (int i = 0; i < 0.67/Time.deltaTime; i++)
            {
                KingVariables._Character._controller.SetHorizontalForce(0);

                if (KingVariables._Character._animator.GetCurrentAnimatorStateInfo(0).IsName("Dashing"))
                {
                    KingVariables._characterDash.StopDash();
                }

                KingVariables._Character.ConditionState.ChangeState( CharacterStates.CharacterConditions.ControlledMovement );

                yield return null;
            }
            kingAnimator.SetBool("WalkForeGround", false);
            kingAnimator.SetBool("Idle", true);

            // This is a second hold of about 0.75 seconds (roughly 45 frames at 60 fps) while the
            // king shows his idle animation.
            for (int i = 0; i < 0.75 / Time.deltaTime; i++)
            {
                KingVariables._Character._controller.SetHorizontalForce(0);

                if (KingVariables._Character._animator.GetCurrentAnimatorStateInfo(0).IsName("Dashing"))
                {
                    KingVariables._characterDash.StopDash();
                }

                KingVariables._Character.ConditionState.ChangeState( CharacterStates.CharacterConditions.ControlledMovement );

                yield return null;
            }



            closeDoorFeedBack?.PlayFeedbacks();

            doorAnimator.SetTrigger("CloseDoor");
            yield return new WaitForSeconds(0.1f);
            _freezeKingScript.UnFreezeKing();
            yield return new WaitForSeconds(0.1f);

            keyActionGameObject.GetComponent<BoxCollider2D>().enabled = true;
        }

    }

}
