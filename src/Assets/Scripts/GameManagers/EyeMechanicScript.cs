using System;
using System.Collections;
using System.Collections.Generic;
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using NaughtyAttributes;
using UnityEngine;

/// <summary>
/// Eye hazard. Outside the trigger the eye opens, and reaching fully open damages the King. Inside
/// the trigger it closes. Closing runs at twice the opening rate: with openTime 4, the speed is
/// -4.575 versus 2.2875.
/// </summary>
public class EyeMechanicScript : MonoBehaviour
{
   //Scriptable Object Variables
   [SerializeField] private Animator animator;
   [SerializeField] private Transform pupil;
   
   [BoxGroup("AudioController")]
   [SerializeField] private AudioClip growClip;
   [BoxGroup("AudioController")]
   [SerializeField] private AudioClip downClip;
   [BoxGroup("AudioController")]
   [SerializeField] private float volume;
   [BoxGroup("AudioController")]
   [SerializeField] private MMFeedbacks audioDeathImpact;
   
   [SerializeField] private float openTime = 4f;
   
   //PrivateVariables
   private int currentIdClip;
   private bool isShoot;
   private static readonly int AnimatorEyeOn = Animator.StringToHash("EyeOn");
   private static readonly int AnimatorEyeMultiplier = Animator.StringToHash("EyeMultiplier");
   
   private float animatorSpeed;
   private bool inside;
   private bool startEyeMechanic;
   
   private void Start()
   {
      animatorSpeed = 0;
      inside = false;
   }

   private void Update()
   {
      // The eye does nothing until StartEyeMechanic is called.
      if(!startEyeMechanic)
         return;
         
      //Get current frame on animation
      float currentAnimationTime = animator.GetCurrentAnimatorStateInfo(0).normalizedTime;
      
      //Change Speed when the state is open or close, set pupil next to king
      if (inside)
      {
         //Close Eye
         animatorSpeed = 18.3f / -openTime;
         //Point to center
         pupil.localPosition = Vector2.Lerp(pupil.localPosition, Vector2.zero, (3f) * Time.deltaTime);
      }
      else
      {
         //Open Eye
         animatorSpeed = 9.15f / openTime;

         //Point to King
         Vector2 lookPos = (KingVariables._theKing.transform.position - pupil.position).normalized;
         // Doubling x widens the pupil's horizontal swing, so the target is no longer unit length.
         lookPos = new Vector2(lookPos.x*2, lookPos.y);
         pupil.localPosition = Vector2.Lerp(pupil.localPosition, lookPos, 3 * Time.deltaTime);
      }
      
      
      //Fix animation bugs because was very rare but sometimes when use the two states change very fast, the animator didnt get the normalizedTimer fixed in 0 or 1
      if ((animatorSpeed < 0 && currentAnimationTime <= 0f) ||
          (animatorSpeed > 0 && currentAnimationTime >= 1f))
      {
         animatorSpeed = 0;
      }
      
      //In any case set the a new animator speed parameter
      this.animator.SetFloat(AnimatorEyeMultiplier, animatorSpeed);

      // This fires every frame while the eye is fully open. The isShoot guard in StopAudio keeps
      // the death feedback to a single play.
      if (KingVariables._health.IsAlive && !KingVariables._health.Invulnerable && !KingVariables._health.TemporaryInvulnerable && currentAnimationTime >= 1f)
      {
         StopAudio();
         KingVariables._health.Damage(50000, this.gameObject, 2f, 2f, false);
      }
   }

   /// <summary>
   /// This runs every physics step while the player is inside. Once inside is true,
   /// PlayAudio(false) does nothing, so only the first step starts the down clip.
   /// </summary>
   private void OnTriggerStay2D(Collider2D other)
   {
      if (other.CompareTag("Player"))
      {
         PlayAudio(false);
         inside = true;
      }
   }
   
   private void OnTriggerExit2D(Collider2D other)
   {
      if (other.CompareTag("Player"))
      {
         // This must run before inside is cleared, because the grow branch of PlayAudio needs
         // inside to still be true.
         PlayAudio(true);  
         inside = false;
      }
   }

   public void StartEyeMechanic()
   {
      startEyeMechanic = true;
      animator.SetTrigger(AnimatorEyeOn);
   }

   public void PlayAudio(bool isGrow)
   {
      if (!isGrow && !inside)
      {
         //Play down clip, perhaos entering first time, the player cant get damage for this (player start outside the eye) 
         StartCoroutine(PlayAudioClipInTime(downClip, isGrow));
      }
      else if (isGrow && (inside || currentIdClip == 0))
      {
         //Start the audio or Change audio when player is inside
         StartCoroutine(PlayAudioClipInTime(growClip, isGrow));
      }
   }

   /// <summary>
   /// isShoot is never reset, so this runs at most once per component.
   /// </summary>
   public void StopAudio()
   {
      if (!isShoot)
      {
         audioDeathImpact?.PlayFeedbacks();
         AudioManager.Instance.StopClipAndDestroy(AudioManager.AudioType.Sfx, currentIdClip, 0.5f);
         isShoot = true;
      }
   }

   /// <summary>
   /// Swaps the eye sound and aligns the new clip to the eye animation. For a 4 s clip at
   /// normalizedTime 0.25, grow seeks to 1 s and down seeks to 3 s. A currentIdClip of 0 means no
   /// clip has been started.
   /// </summary>
   private IEnumerator PlayAudioClipInTime(AudioClip clip, bool isGrow)
   {
      //Get the current audio
      AudioSource currentAudioSource = AudioManager.Instance.GetClip(currentIdClip);
      
      //Exit of if
      if(!isGrow && !currentAudioSource)
         yield break;
       
      //Start the clip in the next id
      int nextClipId = AudioManager.Instance.PlayClip(AudioManager.AudioType.Sfx, clip, false, true, true, true, true, volume);
      
      //If the first time no need seek
      if(currentIdClip == 0 || !currentAudioSource)
      {
         currentIdClip = nextClipId;
         yield break;
      }
       
      // The seek and the stop of the old clip happen one fixed step after the new clip starts.
      yield return new WaitForFixedUpdate();

      //Get the next clip that was created
      AudioSource nextAudioSource = AudioManager.Instance.GetClip(nextClipId);

      //Get the exact time from the old audiosource as a ref
      if (currentAudioSource.time > 0)
      {
         float normalizedTime = animator.GetCurrentAnimatorStateInfo(0).normalizedTime;
         if (isGrow)
         {
            nextAudioSource.time = Mathf.Lerp(0, clip.length, normalizedTime);
         }
         else
         {
            nextAudioSource.time = Mathf.Lerp(clip.length, 0, normalizedTime);
         }
      }
         
      //Destroy the last audio clip that was playing
      AudioManager.Instance.StopClipAndDestroy(AudioManager.AudioType.Sfx, currentIdClip, 0.5f);
       
      currentIdClip = nextClipId;
   }
}
