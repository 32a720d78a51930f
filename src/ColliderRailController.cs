/*
 * Hands the camera target over to a ProCamera2D rails path while something is inside this trigger,
 * and gives it back to normal camera following when it leaves. Each handover uses the Inspector
 * transition times. After leaving, the object named CameraTarget_OnRails is destroyed once the
 * exit transition has had time to finish.
 */
using System.Collections;
using Com.LuisPedroFonseca.ProCamera2D;
using UnityEngine;

public class ColliderRailController : MonoBehaviour
{
    [SerializeField] private ProCamera2D _proCamera;
    [SerializeField] private ProCamera2DRails _proCameraRails;
    [Tooltip("Time it takes to move from player target to the target rail")]
    [SerializeField] private float _timeTransitionIn;
    [Tooltip("Time it takes to move from a target rail to the player target")]
    [SerializeField] private float _timeTransitionOut;
    private Transform _CameraTarget;
    private Transform _cameraTargetRail;
    /// <summary>
    /// Guards OnTriggerStay2D so that the handover to the rails runs once per stay, not on every
    /// physics step.
    /// </summary>
    private bool _isOnRail;

    // Start is called before the first frame update
    void Start()
    {
        // The camera target is found by name once, so an object called CameraTarget must exist
        // when Start runs.
        _CameraTarget = GameObject.Find("CameraTarget").transform;
    }

    void OnTriggerStay2D(Collider2D other)
    {
        // No tag check is made here, so any collider that enters this trigger can start the
        // handover.
        if (_isOnRail) return;
        _isOnRail = true;
        GetOnTheRail();
    }

    void OnTriggerExit2D(Collider2D other)
    {
        _isOnRail = false;
        GetOffTheRail();
    }

    private void GetOnTheRail()
    {
        _proCamera.RemoveCameraTarget(_CameraTarget, _timeTransitionIn);             // Remove from player target
        _proCameraRails.AddRailsTarget(_CameraTarget, 1f, 1f, Vector2.zero, _timeTransitionIn); // Add to target rail
        _cameraTargetRail = GameObject.Find("CameraTarget_OnRails").transform;     // Get the target  
    }

    private void GetOffTheRail()
    {
        _proCamera.AddCameraTarget(_CameraTarget, 1f, 1f, _timeTransitionOut, new Vector2()); // Add to player target
        _proCameraRails.RemoveRailsTarget(_CameraTarget, _timeTransitionOut);                 // Remove from target rail
        // The extra 0.5 seconds lets the exit transition finish before the rails target object is
        // removed.
        StartCoroutine(DestroyOnRails(_timeTransitionOut + 0.5f));                            // Destroy the target rail
    }
    IEnumerator DestroyOnRails(float timeTransition)
    {
        yield return new WaitForSeconds(timeTransition);
        Destroy(GameObject.Find("CameraTarget_OnRails"));
    }
}
