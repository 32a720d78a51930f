/*
 * Door interaction that moves the king between levels. Opening hides the key prompt, freezes the
 * king, and animates the door and the king walking to the background. It then passes goToLevelName
 * and entryPointNumber to the GoToLevelEntryPoint on the same object. Closing runs only near
 * distanceReferenceGameObject and holds the king still for two timed phases while the door closes,
 * then unfreezes him and restores the prompt's collider. Both coroutines rely on the static
 * KingVariables references and on Animator, FreezeKingScript and GoToLevelEntryPoint components on
 * this object.
 */
using System.Collections;
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using UnityEngine;

public class APDoorScript : MonoBehaviour
{
    Animator doorAnimator;
    Animator kingAnimator;
    FreezeKingScript _freezeKingScript;
    
    [SerializeField]
    GameObject keyActionGameObject, distanceReferenceGameObject;
    

    [SerializeField]
    float openDoorAnimationTime, kingWalkBackgroundTime;

    [SerializeField]
    string goToLevelName;
    [SerializeField]
    private int entryPointNumber;
    [SerializeField]
    private MMFeedbacks openDoorFeedBack,preCloseDoorFeedBack,closeDoorFeedBack;

    GoToLevelEntryPoint _goToLevelEntryPoint;

    /// <summary>
    /// Caches the king animator from KingVariables and this object's components; Start repeats the
    /// same lookups, so the values read at Start are the ones used afterwards.
    /// </summary>
    private void Awake()
    {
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

        if ( openDoorFeedBack!=null)
        {
             openDoorFeedBack.PlayFeedbacks();

        }

        yield return new WaitForSeconds(openDoorAnimationTime);

        kingAnimator.SetBool("WalkBackground", true);

        // Only a fifth of kingWalkBackgroundTime passes before loading; for example, 2 seconds
        // gives a 0.4 second wait.
        yield return new WaitForSeconds(kingWalkBackgroundTime / 5);


        _goToLevelEntryPoint.GoToNextLevelFromMap(goToLevelName, entryPointNumber);
    }

    IEnumerator CloseDoorCoroutine()
    {
        // Beyond 16 units from the reference object the coroutine ends at once and nothing
        // changes.
        if (Vector3.Distance(KingVariables._theKing.transform.position, distanceReferenceGameObject.transform.position) < 16)
        {
            GameManager.Instance.avoidNormalState = true;
            keyActionGameObject.GetComponent<BoxCollider2D>().enabled = false;

            doorAnimator.SetTrigger("CloseDoor");
            if (preCloseDoorFeedBack!=null)
            {
                preCloseDoorFeedBack.PlayFeedbacks();
            }
           

            kingAnimator.SetBool("WalkForeGround", true);

            _freezeKingScript.FreezeKing();


            // The frame count is recomputed each iteration from the current deltaTime. At 60 fps
            // (about 0.0167 s) it runs about 40 frames, roughly 0.67 s. Each frame zeroes
            // horizontal force, cancels a dash and forces ControlledMovement so input cannot move
            // the king.
            for (int i = 0; i < .67 / Time.deltaTime; i++)
            {
                KingVariables._Character._controller.SetHorizontalForce(0);
                if (KingVariables._Character._animator.GetCurrentAnimatorStateInfo(0).IsName("Dashing"))
                {
                    KingVariables._characterDash.StopDash();
                }

                KingVariables._Character.ConditionState.ChangeState(CharacterStates.CharacterConditions.ControlledMovement);
                yield return null;
            }

            kingAnimator.SetBool("WalkForeGround", false);
            kingAnimator.SetBool("Idle", true);

            for (int i = 0; i < (.75f) / Time.deltaTime; i++)
            {
                KingVariables._Character._controller.SetHorizontalForce(0);
                if (KingVariables._Character._animator.GetCurrentAnimatorStateInfo(0).IsName("Dashing"))
                {
                    KingVariables._characterDash.StopDash();
                }

                KingVariables._Character.ConditionState.ChangeState(CharacterStates.CharacterConditions.ControlledMovement);
                yield return null;
            }

            if (closeDoorFeedBack !=null)
            {closeDoorFeedBack.PlayFeedbacks();}
               

            yield return new WaitForSeconds(.1f);

            // The collider stays off for another 0.1 s after unfreezing, so the door cannot be
            // triggered again at once.
            _freezeKingScript.UnFreezeKing();

            yield return new WaitForSeconds(.1f);

            keyActionGameObject.GetComponent<BoxCollider2D>().enabled = true;
          
        }
    }
}
