/*
 * Runs a sequence of Z rotations from Start. Each RotationPhase repeats Repetitions times: play
 * the cycle feedback, wait DelayBefore, turn by Angle over Time seconds from the current rotation,
 * snap to the target, then wait DelayAfter. Phases run in list order, and the whole list starts
 * over while loop is set.
 */
using System.Collections;
using System.Collections.Generic;
using MoreMountains.Feedbacks;
using NaughtyAttributes;
using UnityEngine;

public class RotationController : MonoBehaviour {
   [SerializeField] private bool loop;
   [SerializeField, ReorderableList] private List<RotationPhase> phases;
   [SerializeField] private MMFeedbacks FFfeedbackLoopCicle;

   private void Start() {
      StartCoroutine(Rotate());
   }

   private IEnumerator Rotate() {
      do {
         foreach (var phase in phases) {
            for (var i = 0; i < phase.Repetitions; i++) {
               FFfeedbackLoopCicle?.PlayFeedbacks();
               
               // A zero delay is skipped entirely, so no frame is spent on a wait.
               if (!Mathf.Approximately(phase.DelayBefore, 0))
                  yield return new WaitForSeconds(phase.DelayBefore);

               // Angles add up from the current Z: at z = 90 with Angle -45 the target is 45.
               // Lerping raw degrees turns 270 the long way rather than -90.
               var initialRotation = transform.rotation.eulerAngles.z;
               var targetRotation = initialRotation + phase.Angle;
               
               // With Time 0 the step is infinite, so one frame passes at the start angle and the
               // snap below completes the turn.
               for (var j = 0.0f; j <= 1.0f; j += Time.deltaTime / phase.Time) {
                  transform.rotation = Quaternion.AngleAxis(Mathf.Lerp(initialRotation, targetRotation, j), Vector3.forward);
                  yield return null;
               }

               transform.rotation = Quaternion.AngleAxis(targetRotation, Vector3.forward);

               if (!Mathf.Approximately(phase.DelayAfter, 0))
                  yield return new WaitForSeconds(phase.DelayAfter);
            }
         }
      } while (loop && phases.Count > 0);
   }
   private void OnDrawGizmos() {
      // Each direct child draws a circle centred on this object that passes through that child's
      // position.
      foreach (Transform rotationPoint in transform) {
         Gizmos.color = Color.magenta;
         Gizmos.DrawWireSphere(transform.position, Vector3.Distance(transform.position, rotationPoint.position));
      }
   }
}


/// <summary>
/// Inspector-editable settings for one phase; the MinValue limits keep time and delays at 0 or
/// above and repetitions at 1 or above.
/// </summary>
[System.Serializable]
public class RotationPhase {
   [SerializeField] private float angle;
   [SerializeField, AllowNesting, MinValue(0)] private float time;
   [SerializeField, AllowNesting, MinValue(0)] private float delayBefore;
   [SerializeField, AllowNesting, MinValue(0)] private float delayAfter;
   
   [SerializeField, AllowNesting, MinValue(1)] private int repetitions = 1;

   public float Angle {
      get => angle;
      set => angle = value;
   }

   public float Time {
      get => time;
      set => time = value;
   }

   public float DelayBefore {
      get => delayBefore;
      set => delayBefore = value;
   }

   public float DelayAfter {
      get => delayAfter;
      set => delayAfter = value;
   }

   public int Repetitions {
      get => repetitions;
      set => repetitions = value;
   }
}
