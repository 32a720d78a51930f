/*
 * Plays a one-time story cutscene when the object named "The King" enters this trigger while
 * freezeCharacter is set. On entry it stops any dash, hides the HUD, puts the King into controlled
 * movement with zero force and blocks sleeping. It also points the camera at the first story
 * position, switches the zoom areas, and starts the music and StartStory1. StartStory1 is a fixed
 * timeline of waits that turns Stainless1–7 on and off and moves the camera. At its end it
 * restores the HUD, the camera follow, the King's normal state, sleeping and the background music.
 */
using System.Collections;
using System.Collections.Generic;
using Com.LuisPedroFonseca.ProCamera2D;
using MoreMountains.CorgiEngine;
using MoreMountains.Tools;
using UnityEngine;

public class StainlessStory1Controller : MonoBehaviour
{
    private Character _character;

    /// <summary>
    /// Set on the first valid entry, so the cutscene can never start a second time.
    /// </summary>
    private bool entered;

    public bool freezeCharacter;

    public GameObject StoryCameraPos1;
    public GameObject StoryCameraPos3;
    public GameObject StoryCameraFinalPos;
    public Animator StainlessStart;
    public GameObject Stainless1;
    public GameObject Stainless2;
    public GameObject Stainless3;
    public GameObject Stainless4;
    public GameObject Stainless5;
    public GameObject Stainless6;
    public GameObject Stainless7;

    public GameObject ZoomCameraRoom;
    public GameObject ZoomCameraEnter;

    private void OnTriggerEnter2D(Collider2D other)
    {
        if (other.gameObject.name == "The King" && !entered && freezeCharacter)
        {
            entered = true;
            _character = other.gameObject.GetComponent<Character>();
            // The dash is stopped only if layer 0 of the King's animator is currently in the
            // "Dashing" state.
            if (_character.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Dashing"))
            {
                _character.GetComponent<CharacterDash>().StopDash(); 
            }
            GetComponent<HudAnimationController>().HideHud();

            _character.ConditionState.ChangeState(CharacterStates.CharacterConditions.ControlledMovement);
            // Zeroing the force stops any motion the King carries into the cutscene.
            _character._controller.SetForce(Vector2.zero);
            KingVariables._skillController.canSleep = false;

            // Removing all targets before adding one makes the camera follow only the story point.
            ProCamera2D.Instance.RemoveAllCameraTargets(); 
            ProCamera2D.Instance.AddCameraTarget(StoryCameraPos1.transform);

            ZoomCameraEnter.SetActive(true);
            ZoomCameraRoom.SetActive(false);

            StartMusic();
            StartCoroutine(StartStory1());
        }

       

        
    }
    
    public void UnFreezeChar()
    {  
        _character.ConditionState.ChangeState(CharacterStates.CharacterConditions.Normal);
    }

    public void StartMusic()
    {
        StartCoroutine(SoundManager.Instance.PlayBackgroundMusic(SoundManager.Instance.FateOfTheKings, 2f, immediate:false, loop:true, bypassCurrentMusicStart: false));
    }

    private IEnumerator StartStory1()
    {
       
        
        // The waits add up to about 108.1 s from entry until control returns to the King.
        yield return new WaitForSeconds(2.5f);
        StainlessStart.SetInteger("status", 1);
        
        yield return new WaitForSeconds(1f);
        Stainless1.SetActive(true);
        
        yield return new WaitForSeconds(14f);
        Stainless1.SetActive(false);
        Stainless2.SetActive(true);

        yield return new WaitForSeconds(14f);
        Stainless3.SetActive(true);
        
        // The camera stays on StoryCameraPos3 for 12.3 s, then goes back to StoryCameraPos1.
        ProCamera2D.Instance.RemoveAllCameraTargets(); 
        ProCamera2D.Instance.AddCameraTarget(StoryCameraPos3.transform);
        yield return new WaitForSeconds(12.3f);
        
        ProCamera2D.Instance.RemoveAllCameraTargets(); 
        ProCamera2D.Instance.AddCameraTarget(StoryCameraPos1.transform);
        yield return new WaitForSeconds(0.3f);
        
        Stainless2.SetActive(false);
        Stainless3.SetActive(false);
        Stainless4.SetActive(true);
            
        yield return new WaitForSeconds(9f);
        Stainless5.SetActive(true);
        yield return new WaitForSeconds(1f);
        Stainless4.SetActive(false);   
        
        yield return new WaitForSeconds(11f);
        Stainless6.SetActive(true);
        
        yield return new WaitForSeconds(9f);
        
        Stainless5.SetActive(false);
        
        yield return new WaitForSeconds(10);
        
        Stainless6.SetActive(false);
        
        Stainless7.SetActive(true);

        yield return new WaitForSeconds(18f);
        StainlessStart.SetInteger("status", 2);
        
        yield return new WaitForSeconds(2f);
        
        ProCamera2D.Instance.RemoveAllCameraTargets(); 
        ProCamera2D.Instance.AddCameraTarget(StoryCameraFinalPos.transform);

        Stainless7.SetActive(false);

        
        yield return new WaitForSeconds(4f);
        GetComponent<HudAnimationController>().ShowHud();
        ProCamera2D.Instance.RemoveAllCameraTargets(); 
        // The camera returns to the King's own camera target before he is unfrozen.
        ProCamera2D.Instance.AddCameraTarget(KingVariables._Character.CameraTarget.transform);
        
        // Uses the _character stored on entry, so this relies on the trigger having run first.
        UnFreezeChar();  

        // The sleep timer is reset before sleeping is allowed again, so the cutscene time does not
        // count toward it.
        KingVariables._skillController.ResetSleepTime();
        KingVariables._skillController.canSleep = true;
        StartCoroutine(SoundManager.Instance.PlayBackgroundMusic(SoundManager.Instance.WastelandWalls, 0f, immediate:false, loop:true, bypassCurrentMusicStart: false));
    }


}
