/*
 * Plays an in or out teleport feedback and blocks repeat calls for as long as the animator's
 * current state on layer 0 lasts. Each public method routes into FBTeleport, which starts the
 * PlayTeleportSound coroutine. That coroutine sets _isPlaying and clears it after the wait ends.
 */
using System.Collections;
using MoreMountains.Feedbacks;
using UnityEngine;

public class UFTeleporterSound : MonoBehaviour
{
    #region Field
    [Header("Settings")] 
    [SerializeField] private float coolDown;
    [SerializeField] private Animator animator;

    [Header("Feedbacks")] 
    [SerializeField] private MMFeedbacks inTeleportFeedback;
    [SerializeField] private MMFeedbacks outTeleportFeedback;

    private bool _isPlaying;
    #endregion

    #region Public Methods

    public void FBTeleportIn()
    {
        FBTeleport(true);
    }
    public void FBTeleportOut()
    {
        FBTeleport(false);
    }
    public void FBTeleport(bool inTp)
    {
        // A call that arrives while a sound is running does not play anything. It clears
        // _isPlaying instead, so the call after it can start a new sound before the first
        // coroutine ends.
        if (animator && !_isPlaying)
        {
            StartCoroutine(PlayTeleportSound(inTp));
        }
        else
        {
            _isPlaying = false;
        }
    }
    #endregion

    #region Private Methood

    private IEnumerator PlayTeleportSound(bool inTp)
    {
        _isPlaying = true;
        
        // The length is read before the fixed-update wait, so it reflects the state as it was when
        // the call came in.
        float time = animator.GetCurrentAnimatorStateInfo(0).length;

        yield return new WaitForFixedUpdate();
        
        if (inTp)
        {
            inTeleportFeedback?.PlayFeedbacks();
        }
        else
        {
            outTeleportFeedback?.PlayFeedbacks();
        }
        
        // Realtime waiting means the block lasts the same time even when Time.timeScale is changed
        // or zero.
        yield return new WaitForSecondsRealtime(time);

        _isPlaying = false;
    }


    #endregion
    
}
