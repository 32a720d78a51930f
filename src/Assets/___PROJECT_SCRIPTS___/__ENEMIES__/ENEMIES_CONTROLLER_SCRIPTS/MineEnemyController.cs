/*
 * Mine that arms when an object tagged Player enters its trigger. It sets status 1 with start
 * feedbacks, after timerDuration sets status 2 with explosion feedbacks, and kills its Health a
 * second later. _timer turns re-entries into no-ops. Death stops the countdown and start
 * feedbacks, and revive clears the flag and resets status to 0 so the mine can arm again.
 */
using System.Collections;
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using UnityEngine;


public class MineEnemyController : MonoBehaviour
{
    [SerializeField]
    private float timerDuration;

    [SerializeField]
    private MMFeedbacks startTimerFeedbacks;

    [SerializeField]
    private MMFeedbacks explosionFeedbacks;

    private static readonly int AnimatorStatus = Animator.StringToHash("status");

    private Animator _animator;
    private Health _health;

    private bool _timer;

    private void Awake()
    {
        _animator = GetComponent<Animator>();
        _health = GetComponent<Health>();
    }

    private void Start()
    {
        // Subscribed in Start because Awake has already fetched _health by then.
        _health.OnDeath += OnDeath;
        _health.OnRevive += OnRevive;
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        if (!other.gameObject.CompareTag("Player")) return;

        Debug.Log(_timer);
        StartCoroutine(Timer());
    }

    private IEnumerator Timer()
    {
        // Every trigger entry starts a coroutine, but once _timer is set the later ones end
        // immediately.
        if (!_timer)
        {
            _timer = true;
            _animator.SetInteger(AnimatorStatus, 1);
            startTimerFeedbacks?.PlayFeedbacks();
            yield return new WaitForSeconds(timerDuration);
            _animator.SetInteger(AnimatorStatus, 2);
            explosionFeedbacks?.PlayFeedbacks();
            yield return new WaitForSeconds(1);
            _health.Kill(); // Debe de morir.
        }
    }

    private void OnDeath()
    {
        StopAllCoroutines();
        startTimerFeedbacks?.StopFeedbacks();
    }

    private void OnRevive()
    {
        _timer = false;
        _animator.SetInteger(AnimatorStatus, 0);
    }
}
