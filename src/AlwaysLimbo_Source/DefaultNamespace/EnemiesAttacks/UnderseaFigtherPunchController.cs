/*
 * Moves a punch projectile that, one frame after it spawns, box-casts along Direction and tweens
 * to the first hit or to maxDistance. After timeBeforeReturn it sets CanReturn. The owner polls
 * CanReturn, calls Return to tween back to the start position, and then polls Returned. Direction
 * has to be set before Start's first yield ends.
 */
using System.Collections;
using DG.Tweening;
using MoreMountains.Feedbacks;
using UnityEngine;

public class UnderseaFigtherPunchController : MonoBehaviour
{
    [SerializeField] private float speed;
    [SerializeField] private float maxDistance;
    [SerializeField] private float returnSpeed;
    [SerializeField] private float timeBeforeReturn;
    [SerializeField] private LayerMask hitLayers;

    [SerializeField] private MMFeedbacks startFeedbacks;
    [SerializeField] private MMFeedbacks returnedFeedbacks;
    [SerializeField] private MMFeedbacks goFeedbacks;
    [SerializeField] private MMFeedbacks backFeedbacks;

    private BoxCollider2D _boxCollider2D;
    private Animator _animator;
    /// <summary>
    /// The one-slot buffer keeps only the first hit the cast reports.
    /// </summary>
    private readonly RaycastHit2D[] _hits = new RaycastHit2D[1];

    private Vector3 _direction;
    private Vector3 _initPosition;

    private bool _canReturn;
    private bool _returned;

    private static readonly int Status = Animator.StringToHash("status");

    public Vector3 Direction
    {
        get => _direction;
        set => _direction = value;
    }

    public bool CanReturn => _canReturn;

    public bool Returned => _returned;

    private void Awake()
    {
        _boxCollider2D = GetComponent<BoxCollider2D>();
        _animator = GetComponent<Animator>();
    }

    private IEnumerator Start()
    {
        // The one-frame wait lets the spawner set Direction and scale before the cast and the
        // start position are read.
        yield return null;

        _initPosition = transform.position;
        // The cast uses the collider's bounds size and the z rotation, and is limited to
        // maxDistance along the hitLayers.
        var r = Physics2D.BoxCastNonAlloc(transform.position, _boxCollider2D.bounds.size, transform.eulerAngles.z,
            _direction, _hits, maxDistance, hitLayers);
        goFeedbacks?.PlayFeedbacks();
        startFeedbacks?.PlayFeedbacks();
        Tweener tween;
        if (r > 0)
        {
            // Example: a hit at distance 3 with maxDistance 6 moves the punch 3 units along the
            // direction.
            var targetPosition = transform.position + _direction * _hits[0].distance;
            // SetSpeedBased reads speed as units per second, so the tween's duration scales with
            // the distance.
            tween = transform.DOMove(targetPosition, speed).SetSpeedBased(true).SetEase(Ease.Linear);
        }
        else
        {
            var targetPosition = transform.position + (_direction) * maxDistance;
            tween = transform.DOMove(targetPosition, speed).SetSpeedBased(true).SetEase(Ease.Linear);
        }

        yield return tween.WaitForCompletion();

        _animator.SetInteger(Status, 1);
        yield return new WaitForSeconds(timeBeforeReturn);

        _canReturn = true;
    }

    public void Return()
    {
        StartCoroutine(ReturnCoroutine());
    }

    private IEnumerator ReturnCoroutine()
    {
        backFeedbacks?.PlayFeedbacks();
        _animator.SetInteger(Status, 2);
        // Returns to the position captured in Start, not to the owner's current spawn point.
        var tween = transform.DOMove(_initPosition, returnSpeed).SetSpeedBased(true).SetEase(Ease.Linear);
        yield return tween.WaitForCompletion();
        _returned = true;
        returnedFeedbacks?.PlayFeedbacks();
    }

    public void DestroyObject()
    {
        // Plays only returnedFeedbacks; the owner calls it on death for punches still in flight.
        returnedFeedbacks?.PlayFeedbacks();
    }
}
