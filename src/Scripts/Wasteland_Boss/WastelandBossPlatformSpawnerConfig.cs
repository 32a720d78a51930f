/*
 * Spawns platforms on a random timer while the component stays active and enabled, and moves each
 * one with a DOTween sequence before destroying it. Each platform first travels a random distance
 * at a random speed; in hard mode it then pauses and makes a second move, and otherwise it fades
 * out or just waits. Working is set by DoWork but cleared only when a sequence completes after
 * StopWork, not by StopWork itself.
 */
using System.Collections;
using DG.Tweening;
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using NaughtyAttributes;
using Unity.Mathematics;
using UnityEngine;
using Random = UnityEngine.Random;

public class WastelandBossPlatformSpawnerConfig : MonoBehaviour
{
    public bool horizontal;
    public bool fromRight;

    [SerializeField]
    [MinMaxSlider(0, 100)]
    private Vector2 initialSpeed;

    [SerializeField]
    [MinMaxSlider(0, 100)]
    private Vector2 initialDistance;

    [SerializeField]
    [MinMaxSlider(0, 100)]
    private Vector2 timeBetweenSpawns;

    [Header("Hard Mode")]
    [SerializeField]
    [MinMaxSlider(0, 100)]
    private Vector2 hardModeInitialDistance;

    [SerializeField]
    [MinMaxSlider(0, 100)]
    private Vector2 waitBeforeMove;

    [SerializeField]
    [MinMaxSlider(0, 100)]
    private Vector2 speed;

    [SerializeField]
    private float distance;

    [Header("Prefab")]
    [SerializeField]
    private GameObject platformPrefab;

    [Header("Feedbacks")]
    [SerializeField]
    private MMFeedbacks spawnPlatformFeedbacks;

    [SerializeField]
    private MMFeedbacks movePlatformFeedbacks;

    /// <summary>
    /// The first hard-mode platform sets this, so only that platform gets the random pause;
    /// StopWork resets it so the next run pauses once again.
    /// </summary>
    private bool workDone;
    private bool _stopWork;
    public bool Working { get; private set; }
    public bool HardMode { get; set; }

    public void DoWork()
    {
        Working = true;
        _stopWork = false;
        StartCoroutine(Action());
    }

    public void StopWork()
    {
        // StopAllCoroutines halts spawning but not tweens already running; their completion
        // callbacks still destroy the platforms and, seeing _stopWork, clear Working.
        workDone = false;
        _stopWork = true;
        StopAllCoroutines();
    }

    private IEnumerator Action()
    {
        // isActiveAndEnabled is checked only after a platform has been spawned, so disabling the
        // component ends the loop after the current spawn, not before it.
        do // Loop forever if active
        {
            // The same wait is reused below as the fade or hold time in normal mode.
            var waitTime = Random.Range(timeBetweenSpawns.x, timeBetweenSpawns.y);
            yield return new WaitForSeconds(waitTime);
            spawnPlatformFeedbacks?.PlayFeedbacks();
            var platform = Instantiate(platformPrefab, transform.position, quaternion.identity).transform;
            var movingPlatform = platform.GetComponent<MovingPlatform>();

            var mySequence = DOTween.Sequence();
            var horizontalDistance = HardMode
                ? Random.Range(hardModeInitialDistance.x, hardModeInitialDistance.y)
                : Random.Range(initialDistance.x, initialDistance.y);
            var platformSpeed = Random.Range(initialSpeed.x, initialSpeed.y);
            Tweener tweener = null;

            if (horizontal)
            {
                // Duration is distance over speed, so the platform really moves at platformSpeed;
                // distance 10 at speed 4 takes 2.5 seconds. OnUpdate copies that velocity into the
                // MovingPlatform's CurrentSpeed on every tween update.
                tweener = platform.DOMoveX(platform.position.x + (fromRight ? -horizontalDistance : horizontalDistance),
                        horizontalDistance / platformSpeed)
                    .SetEase(Ease.Linear)
                    .OnUpdate(() =>
                        movingPlatform.CurrentSpeed =
                            (fromRight ? Vector3.left : Vector3.right) * platformSpeed);
                mySequence.Append(tweener);
            }
            else
            {
                // Vertical platforms always rise; fromRight has no effect here.
                tweener = platform.DOMoveY(platform.position.y + horizontalDistance,
                        horizontalDistance / platformSpeed)
                    .SetEase(Ease.Linear)
                    .OnUpdate(() => movingPlatform.CurrentSpeed = Vector3.up * platformSpeed);
                mySequence.Append(tweener);
            }


            if (HardMode)
            {
                var timeToWait = Random.Range(waitBeforeMove.x, waitBeforeMove.y);
                //Always wait only one time
                if (workDone)
                {
                    timeToWait = 0;
                }
                else
                {
                    workDone = true;
                }

                // CurrentSpeed is zeroed for the pause, since nothing else resets it after the
                // first tween's last update.
                mySequence.AppendCallback(() => movingPlatform.CurrentSpeed = Vector3.zero);
                mySequence.AppendInterval(timeToWait);

                var platformHardSpeed = Random.Range(speed.x, speed.y);
                if (horizontal)
                {
                    // The target is measured from the spawn position, because it is computed here
                    // before the first move has run.
                    tweener = platform
                        .DOMoveX(platform.position.x + (fromRight ? -distance : distance), distance / platformHardSpeed)
                        .SetEase(Ease.Linear)
                        .OnUpdate(() =>
                            movingPlatform.CurrentSpeed =
                                (fromRight ? Vector3.left : Vector3.right) * platformHardSpeed);
                }
                else
                {
                    tweener = platform.DOMoveY(platform.position.y + distance, distance / platformHardSpeed)
                        .SetEase(Ease.Linear)
                        .OnUpdate(() => movingPlatform.CurrentSpeed = Vector3.up * platformHardSpeed);
                }

                mySequence.AppendCallback(() => movePlatformFeedbacks?.PlayFeedbacks());
                mySequence.Append(tweener);
            }
            else if (platform.TryGetComponent(out SpriteRenderer sr))
            {
                var color = sr.color;
                color.a = 0;
                // Only alpha is changed, so the platform fades to transparent while keeping its
                // colour.
                tweener = sr.DOColor(color, waitTime);
                mySequence.Append(tweener);
            }
            else
            {
                mySequence.AppendInterval(waitTime);
            }


            // The platform is destroyed only when its whole sequence ends, so in hard mode it
            // lasts through the pause and the second move.
            mySequence.onComplete += () =>
            {
                Destroy(platform.gameObject);
                if (_stopWork)
                {
                    Working = false;
                }
            };
        } while (isActiveAndEnabled);
    }
}
