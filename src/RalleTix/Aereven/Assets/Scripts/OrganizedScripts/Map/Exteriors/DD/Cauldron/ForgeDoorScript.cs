/*
 * Runs the enter and leave sequences of a door the king passes through. StartOpenDoorCoroutine
 * hides the key action object, freezes the king and plays the door's open state. It then walks him
 * into the background and loads the target level at the chosen entry point.
 * StartCloseDoorCoroutine closes the door. If the king is within 15 units of the reference object,
 * it also walks him to the foreground and holds him in controlled movement before handing back
 * control. The door's Animator integer "status" carries each door state.
 */
using System.Collections;
using System.Collections.Generic;
using MoreMountains.CorgiEngine;
using UnityEngine;
using MoreMountains;
using MoreMountains.Tools;

public class ForgeDoorScript : MonoBehaviour
{
    private Animator doorAnimator;
    private Animator kingAnimator;
    
    [SerializeField] private GameObject keyActionGameObject;
    [SerializeField] private GameObject distanceReferenceGameObject;
    [SerializeField] private float openDoorAnimationTime;
    [SerializeField] private float kingWalkBackgroundTime;
    private FreezeKingScript _freezeKingScript;
    [SerializeField] private string goToLevelName;
    [SerializeField] private int entryPointNumber;
    [SerializeField] private bool fenixForgeMainDoorCondition;
    [SerializeField] private bool bsDaughterTurn;
    [SerializeField] private GameObject bsDaughterNPC;

    private GoToLevelEntryPoint _goToLevelEntryPoint;
    
    private void Awake() {
        kingAnimator = KingVariables._kingAnimator;
        doorAnimator = GetComponent<Animator>();
        _freezeKingScript = GetComponent<FreezeKingScript>();
        _goToLevelEntryPoint =GetComponent<GoToLevelEntryPoint>();
    }

    void Start()
    {
        // Start repeats the Awake lookups, so a king animator assigned to KingVariables between
        // Awake and Start is still picked up.
        kingAnimator = KingVariables._kingAnimator;
        doorAnimator = GetComponent<Animator>();
        _freezeKingScript = GetComponent<FreezeKingScript>();
        _goToLevelEntryPoint = GetComponent<GoToLevelEntryPoint>();
    }

    public void StartOpenDoorCoroutine() {
        StartCoroutine(OpenDoorCoroutine());
    }

    public void StartCloseDoorCoroutine() {
        StartCoroutine(CloseDoorCoroutine());
    }
    
    private IEnumerator OpenDoorCoroutine() {
        keyActionGameObject.SetActive(false);
        _freezeKingScript.FreezeKing();
        doorAnimator.SetInteger("status", 1);
        yield return new WaitForSeconds(openDoorAnimationTime);
        kingAnimator.SetBool("WalkBackground", true);
        // Only a fifth of kingWalkBackgroundTime passes before the level change; for example, a
        // value of 2.5 waits 0.5 seconds.
        yield return new WaitForSeconds(kingWalkBackgroundTime / 5);
        _goToLevelEntryPoint.GoToNextLevelFromMap(goToLevelName, entryPointNumber);
    }

    private IEnumerator CloseDoorCoroutine() {
        doorAnimator.SetInteger("status", -1);
        if (Vector3.Distance(KingVariables._theKing.transform.position, distanceReferenceGameObject.transform.position) < 15f)
        {
            // When the king is close, the game manager's avoidNormalState flag is set before the
            // walk-out sequence starts.
            PersistentSingleton<GameManager>.Instance.avoidNormalState = true;
            if (bsDaughterTurn)
            {
                // Negating the x scale mirrors the daughter NPC so she faces the other way.
                var scaleAux = bsDaughterNPC.transform.localScale;
                scaleAux.x *= -1;
                bsDaughterNPC.transform.localScale = scaleAux;
            }
            kingAnimator.SetBool("WalkForeGround", true);
            _freezeKingScript.FreezeKing();
            // Runs once per frame for about 0.67 seconds, with the bound recomputed from each
            // frame's deltaTime; at 60 fps that is about 40 frames. Every frame it stops a dash
            // and forces controlled movement again, so the king cannot break out of the scripted
            // walk.
            for (var k = 0; k < 0.67 / Time.deltaTime; k++)
            {
                if (KingVariables._Character._animator.GetCurrentAnimatorStateInfo(0).IsName("Dashing"))
                {
                    KingVariables._characterDash.StopDash();
                }
                KingVariables._Character.ConditionState.ChangeState(CharacterStates.CharacterConditions
                    .ControlledMovement);
                yield return null;
            }

            kingAnimator.SetBool("WalkForeGround", false);
            kingAnimator.SetBool("Idle", true);
            // This is the same per-frame hold, kept for about 0.75 seconds while the king stands
            // idle.
            for (var i = 0; i < 0.75 / Time.deltaTime; i ++)
            {
                if (KingVariables._Character._animator.GetCurrentAnimatorStateInfo(0).IsName("Dashing"))
                {
                    KingVariables._characterDash.StopDash();
                }
                KingVariables._Character.ConditionState.ChangeState(CharacterStates.CharacterConditions
                    .ControlledMovement);
                yield return null;
            }

            // Control returns to the king only after both holds have finished.
            _freezeKingScript.UnFreezeKing();
            KingVariables._Character.ConditionState.ChangeState(CharacterStates.CharacterConditions
                .Normal);

            doorAnimator.SetInteger("status",0);
        
        }
        else
        {
            // When the king is farther away, the door plays its -2 state and nothing is done to
            // the king.
            doorAnimator.SetInteger("status", -2);
        }
        // The key action collider is turned back on unless fenixForgeMainDoorCondition is set.
        if (!fenixForgeMainDoorCondition)
            keyActionGameObject.GetComponent<BoxCollider2D>().enabled = true;
    }
}
