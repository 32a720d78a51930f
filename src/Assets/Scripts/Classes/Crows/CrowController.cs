/*
 * A scenery crow idles through random animator statuses until a collider named "The King" enters
 * its trigger. It then optionally caws, switches to flying and tweens away at a random upward
 * angle. When the tween's duration has passed, it destroys itself. Setting _isFlying stops the
 * idle loop at its next check, and Fly reads currentAnimatorStatus to avoid cawing twice.
 */
using System.Collections;
using DG.Tweening;
using MoreMountains.Feedbacks;
using NaughtyAttributes;
using UnityEngine;

public class CrowController : MonoBehaviour
{
    [BoxGroup("Animator")] [SerializeField]
    private Animator _crowAnimator;

    [BoxGroup("Animator")] [SerializeField]
    private bool cawBeforeFly;

    [BoxGroup("Movement")] [SerializeField]
    private Ease _easeMovement;

    [BoxGroup("Movement")] [SerializeField]
    private float _crowSpeed;

    [BoxGroup("Movement")] [SerializeField]
    private float _crowRotateSpeed;

    [BoxGroup("Movement")] [SerializeField]
    private float distanceFactor;

    [MinMaxSlider(0f, 90f)] [BoxGroup("Random Values")] [SerializeField]
    private Vector2 randomChangeAnimationTime;

    [MinMaxSlider(0f, 90f)] [BoxGroup("Random Values")] [SerializeField]
    private Vector2 angleRange;

    [BoxGroup("Feedbacks")] [Label("CawFly")] [SerializeField]
    private MMFeedbacks flyFeedbacks;

    [BoxGroup("Feedbacks")] [SerializeField]
    private MMFeedbacks cawFeedbacks;

    /// <summary>
    /// Last status chosen by the idle loop: 0 to 2, where 2 is the caw with its 0.67-second unit.
    /// </summary>
    private int currentAnimatorStatus;
    private bool _isFlying;

    private void Start()
    {
        StartCoroutine(RandomAnimation());
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        // The match is on the exact GameObject name, so renaming the player object stops the crow
        // from reacting.
        if (other.gameObject.name == "The King")
            StartCoroutine(Fly());
    }

    private IEnumerator RandomAnimation()
    {
        while (!_isFlying)
        {
            // Because rndAnimation starts equal to the current status, the loop always draws at
            // least once. Integer Random.Range(0, 3) gives 0, 1 or 2, so status 1 yields 0 or 2.
            var rndAnimation = currentAnimatorStatus;
            while (rndAnimation == currentAnimatorStatus || rndAnimation >= 3) rndAnimation = Random.Range(0, 3);

            currentAnimatorStatus = rndAnimation;
            _crowAnimator.SetInteger("status", currentAnimatorStatus);
            // A caw lasts 0.67 or 1.34 seconds, since integer Random.Range(1, 3) gives 1 or 2.
            // Other statuses last a random float time inside randomChangeAnimationTime.
            if (currentAnimatorStatus == 2)
                yield return new WaitForSeconds(0.67f * Random.Range(1, 3));
            else
                yield return new WaitForSeconds(Random.Range(randomChangeAnimationTime.x, randomChangeAnimationTime.y));
        }
    }

    private IEnumerator Fly()
    {
        _isFlying = true;
        // The pre-flight caw is skipped when the idle loop is already cawing.
        if (cawBeforeFly && currentAnimatorStatus != 2)
        {
            _crowAnimator.SetInteger("status", 2);
            yield return new WaitForSeconds(0.67f);
        }

        _crowAnimator.SetInteger("status", 3);
        _crowAnimator.SetBool("fly", true);
        cawFeedbacks?.StopFeedbacks();
        flyFeedbacks?.PlayFeedbacks();

        var rndAngle = Random.Range(angleRange.x, angleRange.y);
        Vector3 finalPos = transform.position;
        // Random.Range(0, 10) gives 0 to 9, so values up to 7 send the crow left 8 times in 10.
        if (Random.Range(0, 10) <= 7)
        {
            // Rotating left about the back axis, or right about the forward axis, tilts both paths
            // upward. For example, 30 degrees with distanceFactor 10 gives an offset of (-8.66, 5)
            // or (8.66, 5).
            finalPos += Quaternion.AngleAxis(rndAngle, Vector3.back) * Vector3.left * distanceFactor;
            _crowAnimator.transform.DORotate(new Vector3(0, 0, -rndAngle), _crowRotateSpeed);
        }
        else
        {
            finalPos += Quaternion.AngleAxis(rndAngle, Vector3.forward) * Vector3.right * distanceFactor;
            _crowAnimator.transform.DORotate(new Vector3(0, 0, rndAngle), _crowRotateSpeed);
            _crowAnimator.GetComponent<SpriteRenderer>().flipX = true;
        }

        // Rotation keeps the length, so the distance equals distanceFactor. Duration is distance
        // over speed: 10 / 5 = 2 seconds, and the same wait precedes Destroy.
        transform.DOMove(finalPos, Vector3.Distance(transform.position, finalPos) / _crowSpeed).SetEase(_easeMovement);
        yield return new WaitForSeconds(Vector3.Distance(transform.position, finalPos) / _crowSpeed);
        Destroy(gameObject);
    }
}
