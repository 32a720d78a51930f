/*
 * Runs a two-armed boss attack. The arms extend for `time` seconds, fire lasers in two phases,
 * then retract and destroy the object. Update lengthens the arm sprites and colliders and moves
 * the hands whenever `_wait` is clear, with `_direction` choosing between extending and
 * retracting. Throw drives everything else. In the first phase it starts two random-arm laser
 * loops and one center loop, staggered in time, and stops them through the shared `_lasers` flag.
 * In the second phase it fires two sweeping laser sequences whose left/right order depends on
 * which side of `KingVariables._theKing` the boss stands. Before retracting, it disables every
 * cached DamageOnTouch.
 */
using System.Collections;
using MoreMountains.CorgiEngine;
using UnityEngine;
using Random = UnityEngine.Random;

public class CradleBossHandsController : MonoBehaviour
{
    #region INSPECTOR

    [SerializeField] private float speed;
    [SerializeField] private float time;
    [SerializeField] private float timeBetweenRaysInSameSequence;
    [SerializeField]private float timeBetweenRaysInFirstPhase;
    [SerializeField] private float timeBetweenSequences;
    [SerializeField] private float retractWaitTime;
    [SerializeField] private GameObject[] hands;
    [SerializeField] private SpriteRenderer[] _spriteRenderers;
    [SerializeField] private BoxCollider2D[] _boxColliders;
    
    [Header("Arms Lasers Settings")]
    [SerializeField] private float laserSpeed;
    [SerializeField] private float laserMaxDistance;
    [SerializeField] private float laserAimTime;
    [SerializeField] private float laserActive;
    [SerializeField] private float laserBetweenTime;
    [SerializeField] private DamageOnTouch[] leftArmLasers;
    [SerializeField] private DamageOnTouch[] rightArmLasers;
    [SerializeField] private DamageOnTouch centerArmLaser;
    [SerializeField] private MoreMountains.Feedbacks.MMFeedbacks laserFeedbacks;
    [SerializeField] private MoreMountains.Feedbacks.MMFeedbacks laserCenterFeedbacks;
    [SerializeField] private MoreMountains.Feedbacks.MMFeedbacks sequenceLaserFeedbacks;
    #endregion
    private DamageOnTouch[] _allDamageOnTouch;
    private int _direction = 1;
    private bool _wait;
    private bool _lasers;
    private int _lastLeftRandom;
    private int _lastRightRandom;
    
    private void Awake()
    {
        // The default GetComponentsInChildren skips inactive children, so only DamageOnTouch
        // components on objects active at Awake end up in this list.
        _allDamageOnTouch = GetComponentsInChildren<DamageOnTouch>();
    }
    private void Start()
    {
        StartCoroutine(Throw());
    }
    private void Update()
    {
        if (!_wait)
        {
            float move = speed * _direction * Time.deltaTime;
            float moveAdjusted = move / 2;
            foreach (var spriteRenderer in _spriteRenderers)
            {
                // Each arm moves by half of its growth along its own right axis, so a centered
                // sprite keeps its base fixed while the tip extends.
                spriteRenderer.transform.position += spriteRenderer.transform.right * moveAdjusted;
                spriteRenderer.size += (Vector2)spriteRenderer.transform.right * move;
            }

            foreach (var boxCollider2D in _boxColliders)
            {
                boxCollider2D.enabled = true;
                // Taking absolute values of the right axis makes the collider grow along its main
                // axis whichever way the arm faces. A negative move during retraction shrinks it
                // again.
                boxCollider2D.size += new Vector2(Mathf.Abs(boxCollider2D.transform.right.x), Mathf.Abs(boxCollider2D.transform.right.y)) * move;
            }

            foreach (var offset in hands)
            {
                offset.transform.position += offset.transform.right * moveAdjusted;
            }
        }
    }
    private IEnumerator Throw()
    {
        _direction = 1;
        _wait = false;
        yield return new WaitForSeconds(time);
        _wait = true;

        _lasers = true;
        Coroutine lasersCoroutine = StartCoroutine(ArmLaser());
        // The stagger means the second random loop starts one interval after the first, and the
        // center loop after two. For example, with an interval of 0.5, the flag is cleared 11 s
        // after the first loop begins.
        yield return new WaitForSeconds(timeBetweenRaysInFirstPhase);
        Coroutine lasers2Coroutine = StartCoroutine(ArmLaser());
        yield return new WaitForSeconds(timeBetweenRaysInFirstPhase);
        Coroutine lasers3Coroutine = StartCoroutine(ArmLaserCenter());
        yield return new WaitForSeconds(timeBetweenRaysInFirstPhase * 20);
        // Clearing `_lasers` only stops each loop after its current aim-and-fire cycle. Yielding
        // on the three Coroutine handles waits until all of them have finished.
        _lasers = false;
        yield return lasersCoroutine;
        yield return lasers2Coroutine;
        yield return lasers3Coroutine;

        // Runs two sweeps. The first is followed by timeBetweenSequences, the second by
        // retractWaitTime. The last laser started in each sweep is not awaited.
        for (int i = 0; i < 2; i++)
        {
            // When the boss is right of the king, the sweep goes through left lasers 2, 1, 0, then
            // the center, then right lasers 0, 1. The else branch mirrors this order.
            if (transform.position.x > KingVariables._theKing.transform.position.x)
            {
                sequenceLaserFeedbacks?.PlayFeedbacks();
                StartCoroutine(ArmLaserSequence(2, true));
                yield return new WaitForSeconds(timeBetweenRaysInSameSequence);
                StartCoroutine(ArmLaserSequence(1, true));
                yield return new WaitForSeconds(timeBetweenRaysInSameSequence);
                StartCoroutine(ArmLaserSequence(0, true));
                yield return new WaitForSeconds(timeBetweenRaysInSameSequence);
                StartCoroutine(ArmLaserSequence(-1, true));
                yield return new WaitForSeconds(timeBetweenRaysInSameSequence);
                StartCoroutine(ArmLaserSequence(0, false));
                yield return new WaitForSeconds(timeBetweenRaysInSameSequence);
                StartCoroutine(ArmLaserSequence(1, false));
            }
            else
            {
                sequenceLaserFeedbacks?.PlayFeedbacks();
                StartCoroutine(ArmLaserSequence(2, false));
                yield return new WaitForSeconds(timeBetweenRaysInSameSequence);
                StartCoroutine(ArmLaserSequence(1, false));
                yield return new WaitForSeconds(timeBetweenRaysInSameSequence);
                StartCoroutine(ArmLaserSequence(0, false));
                yield return new WaitForSeconds(timeBetweenRaysInSameSequence);
                StartCoroutine(ArmLaserSequence(-1, true));
                yield return new WaitForSeconds(timeBetweenRaysInSameSequence);
                StartCoroutine(ArmLaserSequence(0, true));
                yield return new WaitForSeconds(timeBetweenRaysInSameSequence);
                StartCoroutine(ArmLaserSequence(1, true));
            }
            
            if (i == 1)
            {
                yield return new WaitForSeconds(retractWaitTime);
            }
            else
            {
                yield return new WaitForSeconds(timeBetweenSequences);
            }
        }

        // Damage is switched off before the arms pull back, and the retraction runs for the same
        // `time` as the extension.
        _direction = -1;
        _wait = false;
        foreach (var damageOnTouch in _allDamageOnTouch)
        {
            damageOnTouch.enabled = false;
        }
        yield return new WaitForSeconds(time);
        Destroy(gameObject);
    }
    /// <summary>
    /// Passing -1 as number selects the center laser; any other value indexes the left or right
    /// array. Each laser stays active for laserAimTime plus laserActive.
    /// </summary>
    private IEnumerator ArmLaserSequence(int number, bool left)
    {
        DamageOnTouch laser;
        if (number == -1)
        {
            laser = centerArmLaser;
        }
        else if (!left)
        {
            laser = rightArmLasers[number];
        }
        else
        {
            laser = leftArmLasers[number];
        }
        laser.gameObject.SetActive(true);
        yield return new WaitForSeconds(laserAimTime);
        yield return new WaitForSeconds(laserActive);
        laser.gameObject.SetActive(false);
    }
    private IEnumerator ArmLaser()
    {
        while (_lasers)
        {
            laserFeedbacks.Initialization();
            laserFeedbacks?.PlayFeedbacks();
            // Both random loops share `_lastLeftRandom` and `_lastRightRandom`, so no side picks
            // the same laser twice in a row, even across the two loops.
            var leftLaser = leftArmLasers[NextRandom(0, leftArmLasers.Length - 1, ref _lastLeftRandom)];
            var rightLaser = rightArmLasers[NextRandom(0, rightArmLasers.Length - 1, ref _lastRightRandom)];
            leftLaser.gameObject.SetActive(true);
            rightLaser.gameObject.SetActive(true);
            yield return new WaitForSeconds(laserAimTime);
            yield return new WaitForSeconds(laserActive);
            leftLaser.gameObject.SetActive(false);
            rightLaser.gameObject.SetActive(false);
        }
    }
    private IEnumerator ArmLaserCenter()
    {
        while (_lasers)
        {
            laserCenterFeedbacks.Initialization();

            laserCenterFeedbacks?.PlayFeedbacks();
            var centerLaser = centerArmLaser;
            centerLaser.gameObject.SetActive(true);
            yield return new WaitForSeconds(laserAimTime);
            yield return new WaitForSeconds(laserActive);
            centerLaser.gameObject.SetActive(false);
        }
    }
    
    /// <summary>
    /// Draws repeatedly until the result differs from lastExclusive, then stores it. The +1 is
    /// needed because the integer Random.Range excludes its upper bound. For example, with range
    /// 0..2 and last 1, it returns 0 or 2. Because the fields start at 0, index 0 cannot be the
    /// first pick. The range must hold a value other than lastExclusive.
    /// </summary>
    private int NextRandom(int minInclusive, int maxInclusive, ref int lastExclusive)
    {
        int next;
        do
        {
            next = Random.Range(minInclusive, maxInclusive + 1);
        } while (next == lastExclusive);

        lastExclusive = next;
        return next;
    }
}
