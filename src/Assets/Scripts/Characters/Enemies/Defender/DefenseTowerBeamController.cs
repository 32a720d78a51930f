/*
 * Draws a beam from a defense tower to the shield it protects. SetOrigin must come before
 * SetShield, because once a target is set Update follows the origin each frame, turns toward the
 * shield's pivot and stretches the sprite to reach it. SetShield links the shield back to this
 * beam and opens it. ClearShield closes the shield, waits for the connection animation to finish
 * and then destroys the beam.
 */
using System.Linq;
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using UnityEngine;
using UnityEngine.Serialization;

public class DefenseTowerBeamController : MonoBehaviour
{
    [SerializeField]
    private Transform beamEnd;

    [SerializeField]
    [InspectorName("ShieldImpactFeedBack")]
    private MMFeedbacks addImpactMmFeedbacks;

    [SerializeField]
    private MMFeedbacks shieldOpenFeedbacks;
    [SerializeField]
    private MMFeedbacks shieldCloseFeedbacks;
    [SerializeField]
    private MMFeedbacks rayFeedbacks;
    
    private Animator _animator;
    private SpriteRenderer _spriteRenderer;
    private bool _closing;
    private bool _hasTarget;
    private DefenseTowerBeanShield _targetShield;
    private Transform _origin;

    private Character _character;

    private static readonly int AnimatorConnection = Animator.StringToHash("Connection");
    public DefenseTowerBeanShield TargetShield => _targetShield;
    
    private void Awake()
    {
        _animator = GetComponent<Animator>();
        _spriteRenderer = GetComponentInChildren<SpriteRenderer>();
        _character = GetComponentInParent<Character>();
    }

    private void Update()
    {
        if (!_hasTarget) return;

        transform.position = _origin.position;

        var direction = (Vector2)(_targetShield.BeamTargetPivot.position - transform.position);
        var angle = Vector2.SignedAngle(Vector2.right, direction);
        var rotation = Quaternion.AngleAxis(angle, Vector3.forward);

        // Dividing by the renderer's world x scale turns the world distance into sprite units. For
        // example, a 4 unit gap at scale 2 gives a sprite width of 2.
        var distance = Vector2.Distance(transform.position,
                                        _targetShield.BeamTarget.position) /
                       Mathf.Abs(_spriteRenderer.transform.lossyScale.x);
        
        transform.rotation = rotation;
        
        var inverseRotation = Quaternion.AngleAxis(angle, Vector3.forward);
        _targetShield.BeamTargetPivot.rotation = inverseRotation;
        
        beamEnd.position = _targetShield.BeamTarget.position;

        _spriteRenderer.size = new Vector2(distance, _spriteRenderer.size.y);
    }

    public void SetOrigin(Transform towerEnemy)
    {
        _origin = towerEnemy;
    }

    public void SetShield(DefenseTowerBeanShield shield)
    {
        // A beam binds to one shield only; later calls are ignored until it is cleared.
        if (_hasTarget)
        {
            return;
        }

        _hasTarget = true;
        _targetShield = shield;
        _targetShield.BeamController = this;
        
        rayFeedbacks?.PlayFeedbacks();

        // The impact feedbacks are copied into the shield only when none of their labels are
        // already there, so several beams hitting one shield do not stack duplicate effects.
        if (addImpactMmFeedbacks &&
            shield.ImpactFeedbacks &&
            !shield.ImpactFeedbacks.Feedbacks.Any(feedbackTarget =>
                                                      addImpactMmFeedbacks
                                                          .Feedbacks.Any(feedBackOrigin =>
                                                                             feedbackTarget.Label.Equals(
                                                                              feedBackOrigin.Label))))
        {
            var shieldImpact = Instantiate(addImpactMmFeedbacks, shield.ImpactFeedbacks.transform);
            shield.ImpactFeedbacks.Feedbacks.AddRange(shieldImpact.Feedbacks);
        }
        
        _animator.SetBool(AnimatorConnection, true);
        shieldOpenFeedbacks?.PlayFeedbacks();
        _targetShield.OpenShield();
    }

    public void ClearShield()
    {
        shieldCloseFeedbacks?.PlayFeedbacks();
        // _closing stops a second close sequence from starting while one is already running.
        if (!_hasTarget || _closing) return;

        StartCoroutine(ClearShieldCoroutine());
    }

    private System.Collections.IEnumerator ClearShieldCoroutine()
    {
        _closing = true;
        if (_targetShield != null)
        {
            _targetShield.CloseShield();
        }

        // The target is released and the beam destroyed only after the connection animation
        // reports it is done.
        yield return AnimatorUtilities.SetBoolAndWait(_animator, 0, AnimatorConnection, false);

        _hasTarget = false;
        _targetShield = null;

        Destroy(gameObject);
    }
}
