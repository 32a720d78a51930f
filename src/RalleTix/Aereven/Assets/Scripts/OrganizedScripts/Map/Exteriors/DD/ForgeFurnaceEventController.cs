/*
 * Scripts a furnace encounter through the animator integer "status" and two moving-platform doors.
 * StartFurnaceEvent closes the exit door, turns off this object's trigger collider, sets the
 * furnace to state 1 and starts the ArenaSystem on the same object. FinishFurnaceEvent plays the
 * furnace feedbacks and state 2, then freezes time through the cinematic door nine seconds later.
 * OpenDoorsEvent sends the elevator door to path index 1 and the exit door back to index 0.
 */
using System.Collections;
using System.Collections.Generic;
using MoreMountains.Feedbacks;
using MoreMountains.CorgiEngine;
using UnityEngine;

[RequireComponent(typeof(BoxCollider2D))]
public class ForgeFurnaceEventController : MonoBehaviour
{
    [SerializeField] private Animator furnaceAnimator;
    [SerializeField] private MMFeedbacks furnaceFeedbacks;
    [SerializeField] private Animator blacksmithAnimator;
    [SerializeField] private MovingPlatform exitDoor;
    [SerializeField] private MovingPlatform elevatorDoor;
    [SerializeField] private MMFeedbacks closeDoor;
    [SerializeField] private MMFeedbacks openDoor;
    [SerializeField] CinematicDoorDefinitive cinematicDoor;

    private BoxCollider2D flowchartCollider;

    private void Start() {
        flowchartCollider = GetComponent<BoxCollider2D>();
        
        // The blacksmith animator is optional; its status is reset to 0 only when one is assigned.
        if (blacksmithAnimator)
        {
            blacksmithAnimator.SetInteger("status", 0);    
        }
    }

    public void StartFurnaceEvent() {
        closeDoor?.Initialization();
        closeDoor?.PlayFeedbacks();
        // The required BoxCollider2D is switched off as soon as the event starts.
        flowchartCollider.enabled = false;
        furnaceAnimator.SetInteger("status", 1);
        exitDoor.GoToPathIndex(1);
        // ArenaSystem must be on the same GameObject, because it is fetched here at call time.
        GetComponent<ArenaSystem>().StartArena();
    }

    public void FinishFurnaceEvent() {
        StartCoroutine(FinishFurnaceEventCoroutine());
    }

    private IEnumerator FinishFurnaceEventCoroutine() {
        furnaceFeedbacks?.Initialization();
        furnaceFeedbacks?.PlayFeedbacks();
        furnaceAnimator.SetInteger("status", 2);
        // The nine-second wait uses scaled time, so changes to the time scale stretch or shorten
        // it.
        yield return new WaitForSeconds(9.0f);

        cinematicDoor.ActiveFreezeTime();
    }

    public void OpenDoorsEvent() {
        openDoor?.Initialization();
        openDoor?.PlayFeedbacks();
        elevatorDoor.GoToPathIndex(1);
        exitDoor.GoToPathIndex(0);
    }

    public void DisableCollider() {
        flowchartCollider.enabled = false;
    }
}
