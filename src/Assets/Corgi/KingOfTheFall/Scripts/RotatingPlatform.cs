/*
 * Flips a platform between two Z rotations with a timed coroutine. It tracks which end it sits at
 * in _horizontal and refuses new turns while _rotating is set. While turning, its collider is off,
 * and every frame it destroys any crystal arrows nailed to it or to its children. The public
 * RotateAll methods find every platform in the scene and send each one to its opposite end.
 * Feedbacks play on each request, even when no turn starts.
 */
using System.Collections;
using System.Collections.Generic;
using MoreMountains.Feedbacks;
using UnityEngine;

public class RotatingPlatform : MonoBehaviour {
   [SerializeField] private float initialRotation;
   [SerializeField] private float finalRotation = -90.0f;
   [SerializeField] private float rotationDuration = 0.1f;
   [SerializeField] private MMFeedbacks changePolarityFeedback;
   [SerializeField] private MMFeedbacks playNegativeFeedback;
   [SerializeField] private MMFeedbacks playPositiveFeedback;
   
   private Collider2D _collider;
   /// <summary>
   /// True while at initialRotation; it flips only when a rotation coroutine finishes.
   /// </summary>
   private bool _horizontal = true;
   private bool _rotating;

   
   private void Awake() {
      _collider = GetComponent<Collider2D>();
   }


   private IEnumerator Rotate(float rotation) {
      _rotating = true;
      if (_collider != null) _collider.enabled = false;

      var initialRot = transform.rotation;
      var targetRot = Quaternion.AngleAxis(rotation, Vector3.forward);
      
      // Each frame advances i by that frame's share of rotationDuration, so 0.1 s at 60 fps spans
      // about six frames.
      for (var i = 0f; i <= 1f; i+= Time.deltaTime/rotationDuration) {
         transform.rotation = Quaternion.Lerp(initialRot, targetRot, i);
         CheckCrystalArrows();
         yield return null;
      }
      
      // The last loop step can lerp with i below 1, so the rotation is snapped to the exact
      // target.
      transform.rotation = targetRot;
      _horizontal = !_horizontal;
      
      if (_collider != null) _collider.enabled = true;
      _rotating = false;
   }


   private void CheckCrystalArrows() {
      var crystalArrowsRemove = new List<NewCrystalArrowController>();
      
      foreach (var arrow in NewCrystalArrowController.CrystalArrows) {
         // IsChildOf also matches this transform itself, so arrows nailed directly to the platform
         // count too.
         if (arrow != null && arrow.NailedOn != null && arrow.NailedOn.transform.IsChildOf(transform)) {
            crystalArrowsRemove.Add(arrow);
         }
      }

      // Destruction is done in a second pass, after the enumeration of CrystalArrows has finished.
      foreach (var arrow in crystalArrowsRemove) {
         arrow.DestroyObject();
      }
      crystalArrowsRemove.Clear();
   }

   public void RotateAll() {
      var platforms = FindObjectsOfType<RotatingPlatform>();

      foreach (var platform in platforms) {
         platform.ToOpposite();
      }

      // Also toggles the first HitToggle found, if there is one.
      var teleport = FindObjectOfType<HitToggle>();
      teleport?.polarizeToggle();
   }
   
   public void RotateAllHitToggle() {
      // Invierte el valor del toggle
      var currentState = ESAsync.Load("PolarizedDefault", false);
      var newState = !currentState; // Si estaba activado, ahora desactivado y viceversa
      ESAsync.Save("PolarizedDefault", newState);

      // Rota todas las plataformas al estado correspondiente
      var platforms = FindObjectsOfType<RotatingPlatform>();
      foreach (var platform in platforms) {
         platform.ToOpposite();
      }
   }


   public void ToInitial() {
      playPositiveFeedback?.Initialization();
      playPositiveFeedback?.PlayFeedbacks();
      
      changePolarityFeedback?.PlayFeedbacks();
      // The feedbacks above have already played even when this return skips the turn.
      if (_horizontal || _rotating) return; 
      StartCoroutine(Rotate(initialRotation));
   }


   public void ToFinal() {
      playNegativeFeedback?.Initialization();
      playNegativeFeedback?.PlayFeedbacks();
      
      changePolarityFeedback?.PlayFeedbacks();
      if (!_horizontal || _rotating) return; 
      StartCoroutine(Rotate(finalRotation));
   }

   public void ToOpposite() {
      if (_horizontal) {
         ToFinal();
         return;
      }

      ToInitial();
   }
}
