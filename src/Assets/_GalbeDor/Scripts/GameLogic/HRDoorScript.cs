/*
 * Runs a door that either sends the king into another level or plays him stepping out of it.
 * Opening hides the key-action object, freezes the king, animates the door, then sets
 * WalkBackground and loads goToLevelName at entryPointNumber through GoToLevelEntryPoint. Closing
 * acts only when the king is within 15 units of the reference object. It blocks the normal state
 * and pins the king in place for about 0.67 s of walking out and 0.75 s of idle. It then shuts the
 * door and unfreezes him unless the quest check holds. Farther away, the door is simply set
 * closed.
 */
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class HRDoorScript : MonoBehaviour
{
    Animator doorAnimator;
    Animator kingAnimator;
    FreezeKingScript _freezeKingScript;
    [SerializeField] GameObject keyActionGameObject;
    [SerializeField] GameObject distanceReferenceGameObject;
    [SerializeField] float openDoorAnimationTime;
    [SerializeField] float kingWalkBackgroundTime;
    [SerializeField] string goToLevelName;
    [SerializeField] int entryPointNumber;
    [SerializeField] MMFeedbacks openDoorFeedBack;
    [SerializeField] MMFeedbacks preCloseDoorFeedBack;
    [SerializeField] MMFeedbacks closeDoorFeedBack;
    [SerializeField] bool checkQuestStage;
    GoToLevelEntryPoint _goToLevelEntryPoint;

    void Awake()
    {
        kingAnimator = KingVariables._kingAnimator;
        doorAnimator = GetComponent<Animator>();
        _freezeKingScript = GetComponent<FreezeKingScript>();
        _goToLevelEntryPoint = GetComponent<GoToLevelEntryPoint>();
    }

    private void Start()
    {
        // Start fetches the same references again, so a king animator stored in KingVariables
        // between this Awake and Start is still used.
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
        doorAnimator.SetInteger("status", 1);
        openDoorFeedBack?.PlayFeedbacks();
        yield return new WaitForSeconds(openDoorAnimationTime);
        kingAnimator.SetBool("WalkBackground", true);
        // Only a fifth of kingWalkBackgroundTime is waited before loading, e.g. 2.5 gives 0.5 s.
        yield return new WaitForSeconds(kingWalkBackgroundTime/5);
        _goToLevelEntryPoint.GoToNextLevelFromMap(goToLevelName, entryPointNumber);
    }
    IEnumerator CloseDoorCoroutine()
    {
        if(Vector3.Distance(KingVariables._theKing.transform.position, distanceReferenceGameObject.transform.position)<15f)
        {
            GameManager.Instance.avoidNormalState = true;
            keyActionGameObject.GetComponent<BoxCollider2D>().enabled = false;
            doorAnimator.SetInteger("status", 1);
            preCloseDoorFeedBack?.PlayFeedbacks();
            kingAnimator.SetBool("WalkForeGround", true);
            _freezeKingScript.FreezeKing();
            // The loop counts frames rather than time and re-reads deltaTime on each check. At a
            // steady 60 fps, 0.67*60 = 40.2, so it runs 41 frames.
            for (int i = 0; i < 0.67 / Time.deltaTime;)
            {
                // Each frame the king's horizontal force is zeroed, any dash is stopped and
                // ControlledMovement is reasserted, so input cannot move him during the walk
                // animation.
                KingVariables._Character._controller.SetHorizontalForce(0);
                if (KingVariables._Character._animator.GetCurrentAnimatorStateInfo(0).IsName("Dashing"))
                {
                    KingVariables._characterDash.StopDash();
                }
                KingVariables._Character.ConditionState.ChangeState(CharacterStates.CharacterConditions.ControlledMovement);
                yield return null;
                i++;
            }
            kingAnimator.SetBool("WalkForeGround", false);
            kingAnimator.SetBool("Idle", true);
            for (int i = 0; i < 0.75 / Time.deltaTime;)
            {
                KingVariables._Character._controller.SetHorizontalForce(0);
                if (KingVariables._Character._animator.GetCurrentAnimatorStateInfo(0).IsName("Dashing"))
                {
                    KingVariables._characterDash.StopDash();
                }
                KingVariables._Character.ConditionState.ChangeState(CharacterStates.CharacterConditions.ControlledMovement);
                yield return null;
                i++;
            }
            closeDoorFeedBack?.PlayFeedbacks();
            doorAnimator.SetInteger("status", 0);
            yield return new WaitForSeconds(0.1f);
            // The king stays frozen only when checkQuestStage is set and the saved Quest.Quest8
            // value is 3; a missing key reads as 0 and unfreezes him.
            if (!checkQuestStage || ESAsync.Load<int>("Quest.Quest8", 0) != 3)
            {
                _freezeKingScript.UnFreezeKing();
            }
            yield return new WaitForSeconds(0.1f);
            // The door's collider comes back only after the unfreeze, so the door cannot be
            // re-triggered mid-sequence.
            keyActionGameObject.GetComponent<BoxCollider2D>().enabled = true;
        }
        else
        {
            doorAnimator.SetInteger("status", 0);
        }
    }
}
