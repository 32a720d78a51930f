/*
 * Runs a cinematic door. Entering the trigger, unless dontUseCollider is set, or calling
 * FreezePlayer takes control from the king. After a delay it plays a ProCamera2D cinematic while
 * the time scale eases to 0. ActiveTimeCoroutine eases time back to 1, returns the camera to
 * scaled time and destroys the camera collider objects. CanSave optionally stores a flag keyed by
 * the parent object's name plus the scene name.
 */
using System;
using System.Collections;
using Com.LuisPedroFonseca.ProCamera2D;
using MoreMountains.CorgiEngine;
using UnityEngine;
using UnityEngine.SceneManagement;
using Random = UnityEngine.Random;

public class CinematicDoorAC1 : MonoBehaviour
{
    [SerializeField] float timeBeforeCinematicStart = 0.5f;
    [SerializeField] private ProCamera2DCinematics cinematicDoor;
    [SerializeField] private ProCamera2D camera2D;

    [SerializeField] private bool save;

    [SerializeField] private GameObject[] collidersCamera;

    [SerializeField] private bool dontUseCollider;

    private void OnTriggerEnter2D(Collider2D other)
    {
        if(!dontUseCollider && other.CompareTag("Player"))
        {
            FreezePlayer();
        }
    }


    public void FreezePlayer()
    {
        if((KingVariables._Character.GetComponent<Animator>()).GetCurrentAnimatorStateInfo(0).IsName("Dashing"))
        {
            KingVariables._Character.GetComponent<CharacterDash>().StopDash();
        }

        KingVariables._Character.ConditionState.ChangeState(CharacterStates.CharacterConditions.ControlledMovement);
        KingVariables._Character._controller.SetForce(Vector2.zero);
        ActiveFreezeTime();
    }

    public void UnFreezePlayer()
    {
        KingVariables._Character.ConditionState.ChangeState(CharacterStates.CharacterConditions.Normal);
    }
    
    public void ActiveFreezeTime()
    {
        StartCoroutine(FreezeTime());
    }

    private IEnumerator FreezeTime()
    {
        // The game is still running at full speed during this scaled-time delay, before the
        // slowdown starts.
        yield return new WaitForSeconds(timeBeforeCinematicStart);
        cinematicDoor.Play();
        // The camera has to ignore the time scale, or it would freeze along with the game.
        camera2D.IgnoreTimeScale = true;

        // The steps use unscaled time because the scaled delta shrinks toward zero. Dividing by
        // 0.2 carries i from 0 to 1 in about 0.2 s, and the assignment after the loop sets the
        // exact final value.
        for(float i = 0; i <= 1; i += Time.unscaledDeltaTime / 0.2f)
        {
            Time.timeScale = Mathf.Lerp(1, 0, i);
            yield return null;
        }

        Time.timeScale = 0;
    }

    public void ActiveTimeCoroutine()
    {
        StartCoroutine(ActiveTime());
    }

    private IEnumerator ActiveTime()
    {
        for(float i = 0; i <= 1; i += Time.unscaledDeltaTime / 0.2f)
        {
            Time.timeScale = Mathf.Lerp(0, 1, i);
            yield return null;
        }

        print("Reanudo el tiempo");
        Time.timeScale = 1;

        camera2D.IgnoreTimeScale = false;
        DestroyThisObject();
    }

    public void DestroyThisObject()
    {
        foreach(var t in collidersCamera)
        {
            Destroy(t);
        }
    }

    public void CanSave()
    {
        if(save)
        {
            // The key joins the parent object's name and the scene name; for example, a parent
            // named Door in a scene named Cave gives DoorCave.
            ESAsync.Save((transform.parent.gameObject.name + SceneManager.GetActiveScene().name), false);
            print("ES3 Save: " + transform.parent.gameObject.name + SceneManager.GetActiveScene().name);
        }
    }
}
