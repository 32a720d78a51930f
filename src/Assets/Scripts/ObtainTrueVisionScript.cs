/*
 * Plays a power-up sequence of about 13.5 seconds. It freezes the player, points the minion at
 * bobReference instead of its usual target, and plays feedbacks and a power-up animation. It then
 * saves the arrow as obtained, restores the minion target and finally runs the Fungus block
 * "Init".
 */
using System.Collections;
using System.Collections.Generic;
using Com.LuisPedroFonseca.ProCamera2D;
using Fungus;
using MoreMountains.Feedbacks;
using UnityEngine;

public class ObtainTrueVisionScript : MonoBehaviour
{
        [SerializeField] private GameObject bobReference;
        private Animator bobPowerUpAnimator;
        [SerializeField] private Flowchart _flowchart;

        [SerializeField] private BoxCollider2D activatorCollider;

        [SerializeField] private GameObject spikeCollider;
        
        [SerializeField] private MMFeedbacks trueVisionFeedbacks;

        void Start()
        {
                bobPowerUpAnimator = GetComponent<Animator>();
        }
        
        public void ObtainTrueVisionArrow()
        {
                StartCoroutine(ChangeFollowForSeconds());
        }

        private IEnumerator ChangeFollowForSeconds()
        {
                FreezeKingScript.FreezeKingStatic();

                spikeCollider.SetActive(false);
                // The current target is kept so it can be put back after the sequence.
                var kingTarget = KingVariables._bowController.minionTarget;
                activatorCollider.enabled = false;
                KingVariables._bowController.minionTarget = bobReference;
                KingVariables._minion.cancelOffset = true;
                // SetFollowTarget is restarted after each change of minionTarget; here
                // cancelOffset is set, and it is cleared before the second restart.
                StartCoroutine(KingVariables._minion.SetFollowTarget());

                trueVisionFeedbacks?.PlayFeedbacks();
            
                yield return new WaitForSeconds(0.5f);
                bobPowerUpAnimator.SetTrigger("PowerUpAni");
                
                yield return new WaitForSeconds(10.5f);

                // Both keys are saved together, and then the bow is allowed to use the arrow.
                ESAsync.Save("HaveTrueVisionArrow", true);
                //TO see diplomat.
                ESAsync.Save("GotTrueVisionArrow", true);
                KingVariables._bowController.trueVisionArrowPermitted = true;                
                KingVariables._minion.cancelOffset = false;
                KingVariables._bowController.minionTarget = kingTarget;
                StartCoroutine(KingVariables._minion.SetFollowTarget());
                yield return new WaitForSeconds(2.5f);
        
                // Runs 2.5 s after the minion target is restored.
                _flowchart.ExecuteBlock("Init");
        }
}
