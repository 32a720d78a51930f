/*
 * Watches the child rock and plays the reach feedbacks on the first frame its local y sits at
 * zero; canFB then stays false, so they play only once.
 */
using UnityEngine;
using MoreMountains.Feedbacks;

public class FenixRockController : MonoBehaviour
{
    [SerializeField] private float fallSpeed;
    [SerializeField] private Transform rock;
    [SerializeField] private bool canFB = true;
    [SerializeField] private MMFeedbacks reachFeedbacks;
    void Update()
    {
        if (TargetReached() && canFB) {
            canFB = false;
            reachFeedbacks?.PlayFeedbacks();
        }
    }

    public bool TargetReached()
    {
        // Mathf.Approximately allows only a tiny tolerance, so the rock has to land on 0 almost
        // exactly.
        return Mathf.Approximately(rock.localPosition.y, 0f);
    }
}
