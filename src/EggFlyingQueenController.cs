/*
 * Spawns an egg enemy one unit above this object, either when it lands or when it touches "The
 * King", and plays the hit feedbacks. After that it disables itself so this happens only once.
 */
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using UnityEngine;

public class EggFlyingQueenController : MonoBehaviour
{
    [SerializeField] MMFeedbacks hitFeedbacks;
    public CorgiController _corgiController;
    public GameObject eggEnemy;
    private void Update()
    {
        if (_corgiController.State.JustGotGrounded)
        {
            Instantiate(eggEnemy, transform.position + Vector3.up, Quaternion.identity);
            hitFeedbacks?.PlayFeedbacks();
            enabled = false;
        }
    }
    private void OnTriggerEnter2D(Collider2D other)
    {
        // The enabled check is needed because Unity still sends trigger messages to disabled
        // behaviours. Without it, the egg could spawn a second time after landing.
        if (enabled && other.gameObject.name == "The King")
        {
            Instantiate(eggEnemy, transform.position + Vector3.up, Quaternion.identity);
            hitFeedbacks?.PlayFeedbacks();
            enabled = false;
        }
    }
}
