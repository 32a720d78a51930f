/*
 * Drives a spear trap in which one damaging spear and two decorative spears thrust out from their
 * pivots using DOTween. PlaySequence builds one combined sequence from four parts that run in
 * parallel: the real spear's warn, attack and retract motion, two delayed decoy motions aimed to
 * either side, and a pure-delay cooldown that sets the minimum length of each pass. In
 * always-works mode the sequence loops from OnEnable. Otherwise, any collider staying in this
 * object's trigger starts one pass when none is running. Update stretches the box collider to
 * follow the spear. Respawns kill a running sequence, put the bodies back at their cached
 * positions and restart looping mode.
 */
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using MoreMountains.Tools;
using UnityEngine;
using DG.Tweening;
using System.Collections;
using NaughtyAttributes;

public class SpearTrap : MonoBehaviour, Respawnable, MMEventListener<CorgiEngineEvent>
{
    [SerializeField] private Transform spearPivot;
    [SerializeField] private Transform spearBody;
    [SerializeField] private BoxCollider2D spearCollider;
    [SerializeField] private SpriteRenderer spearRenderer;
    /// <summary>
    /// Extra idle seconds that CooldownSequence adds after the real spear's full motion.
    /// </summary>
    [SerializeField] private float coolDown;
    /// <summary>
    /// When set, the sequence loops from OnEnable and trigger contact is ignored; when clear, each
    /// contact can play a single pass.
    /// </summary>
    [SerializeField] private bool alwaysWorks;
    /// <summary>
    /// When set, this class never toggles the spear's KillPlayerOnTouch, so it keeps its configured
    /// state; when clear, it is armed only from the start of the thrust to the end of the retract.
    /// </summary>
    [SerializeField] private bool alwaysKill;
    /// <summary>
    /// Distances are measured from spearPivot along its up axis. Speeds are in units per second and
    /// become tween durations as distance divided by speed.
    /// </summary>
    [SerializeField] private float warnDistance;
    [SerializeField] private float warnSpeed;
    [SerializeField] private float warnWaitTime;
    [SerializeField] private float attackDistance;
    [SerializeField] private float attackSpeed;
    [SerializeField] private float attackWaitTime;
    [SerializeField] private float retractSpeed;

    [Header("Feedbacks")]
    [SerializeField] private MMFeedbacks prepareFeedbacks;
    [SerializeField] private MMFeedbacks attackFeedbacks;
    [SerializeField] private MMFeedbacks returnFeedbacks;
    
    [Header("DecoSpears")]
    [SerializeField] private float accuracy;
    [SerializeField] private float minAccuracy;
    [SerializeField] private Transform deco1Pivot;
    [SerializeField] private Transform deco1Body;
    [SerializeField] private SpriteRenderer deco1Renderer;
    [SerializeField] private Transform deco2Pivot;
    [SerializeField] private Transform deco2Body;
    [SerializeField] private SpriteRenderer deco2Renderer;

    private KillPlayerOnTouch _killPlayerOnTouch;
    
    /// <summary>
    /// World positions captured in Awake; respawn handling snaps the bodies back to these.
    /// </summary>
    private Vector3 _realBodyInitPos;
    private Vector3 _deco1BodyInitPos;
    private Vector3 _deco2BodyInitPos;
    
    /// <summary>
    /// Written by RealSequence and then read by DecoSequence and CooldownSequence, so the real
    /// sequence must be built first.
    /// </summary>
    private Vector3 _warmTarget;
    private Vector3 _attackTarget;

    /// <summary>
    /// The running combined sequence; null or inactive means a new pass may start.
    /// </summary>
    private Sequence _mainSequence;
    
    private static readonly int MaskPos = Shader.PropertyToID("_maskPos");
    private static readonly int MaskRot = Shader.PropertyToID("_maskRot");
    private static readonly int MaskOffset = Shader.PropertyToID("_maskOffset");
    
    private void Awake()
    {
        // Taken from spearBody, so only the real spear can kill; the decoys have no kill toggle.
        _killPlayerOnTouch = spearBody.GetComponent<KillPlayerOnTouch>();

        _realBodyInitPos = spearBody.position;
        _deco1BodyInitPos = deco1Body.position;
        _deco2BodyInitPos = deco2Body.position;
    }

    private void Start()
    {
        if (!alwaysKill)
        {
            _killPlayerOnTouch.Activate = false;
        }

        // One block is reused: GetPropertyBlock refills it from each renderer before that
        // renderer's mask values are written.
        var propertyBlock = new MaterialPropertyBlock();
        spearRenderer.GetPropertyBlock(propertyBlock);
        // The mask anchor is the body's resting world position, the offset is (0, -3) rotated into
        // the body's orientation, and the mask angle is the body's Z angle plus 90 degrees.
        propertyBlock.SetVector(MaskPos, spearBody.position);
        propertyBlock.SetVector(MaskOffset, spearBody.rotation * new Vector2(0, -3));
        propertyBlock.SetFloat(MaskRot, spearBody.eulerAngles.z + 90);
        spearRenderer.SetPropertyBlock(propertyBlock);
        
        deco1Renderer.GetPropertyBlock(propertyBlock);
        propertyBlock.SetVector(MaskPos, deco1Body.position);
        propertyBlock.SetVector(MaskOffset, deco1Body.rotation * new Vector2(0, -3));
        propertyBlock.SetFloat(MaskRot, deco1Body.eulerAngles.z + 90);
        deco1Renderer.SetPropertyBlock(propertyBlock);
        
        deco2Renderer.GetPropertyBlock(propertyBlock);
        propertyBlock.SetVector(MaskPos, deco2Body.position);
        propertyBlock.SetVector(MaskOffset, deco2Body.rotation * new Vector2(0, -3));
        propertyBlock.SetFloat(MaskRot, deco2Body.eulerAngles.z + 90);
        deco2Renderer.SetPropertyBlock(propertyBlock);
    }

    private void OnEnable()
    {
        if (alwaysWorks)
        {
            // Prevents stacking a second sequence on top of a live one.
            if (_mainSequence == null || !_mainSequence.IsActive())
            {
                PlaySequence(true);
            }
        }
        
        this.MMEventStartListening();
    }

    private void OnDisable()
    {
        // Kill(true) completes the sequence before killing it; clearing the field lets OnEnable or
        // the trigger start a fresh one.
        _mainSequence?.Kill(true);
        _mainSequence = null;
        this.MMEventStopListening();
    }

    private void OnTriggerStay2D(Collider2D other)
    {
        // Contact from any collider replays the attack each time the previous pass, cooldown
        // included, has ended.
        if (!alwaysWorks)
        {
            if (_mainSequence == null || !_mainSequence.IsActive())
            {
                PlaySequence(false);
            }
        }
    }

    private void Update()
    {
        var size = spearCollider.size;
        // The box length is the distance from the spear body to the pivot plus the collider's
        // rotated local position, so it follows the spear as it moves.
        size.y = Vector2.Distance(spearBody.position, spearPivot.position + spearCollider.transform.rotation * spearCollider.transform.localPosition);
        spearCollider.size = size;

        var offset = spearCollider.offset;
        // Places the box so it spans back from the tip. For example, with a zero local position
        // and the body 2 units out, size.y is 2 and offset.y is 1 - 2 = -1, covering local y from
        // -2 to 0.
        offset.y = (size.y / 2) - Vector2.Distance(spearBody.position, spearPivot.position);
        spearCollider.offset = offset;
    }

    private void PlaySequence(bool loop)
    {
        float time1 = 0;
        float time2 = 0;
        
        // One decoy gets a short delay (0.03 to 0.06 s) and the other a longer one (0.07 to 0.1
        // s), with a coin flip deciding which side starts first.
        if (Random.value > 0.5)
        {
            time1 = Random.Range(0.03f, 0.06f);
            time2 = Random.Range(0.07f, 0.1f);
        }
        else
        {
            time1 = Random.Range(0.07f, 0.1f);
            time2 = Random.Range(0.03f, 0.06f);
        }
        
        // Join runs all four parts in parallel. RealSequence is evaluated first because it sets
        // the targets the later calls read.
        _mainSequence = DOTween.Sequence()
            .Join(RealSequence(Mathf.Max(time1, time2)))
            .Join(DecoSequence(deco1Pivot, deco1Body, false, time1))
            .Join(DecoSequence(deco2Pivot, deco2Body, true, time2))
            .Join(CooldownSequence())
            .SetLoops(loop ? -1 : 1);
    }

    private Sequence RealSequence(float randomTime)
    {
        _warmTarget = spearPivot.position + spearPivot.up * warnDistance;
        _attackTarget = spearPivot.position + spearPivot.up * attackDistance;

        // The steps run in order: prepare feedback, move to the warn point, wait, arm the kill and
        // play the attack feedback, thrust, wait, retract. Each duration is computed now as
        // distance over speed; for example, a 2-unit thrust at attackSpeed 8 takes 0.25 s.
        var sequence = DOTween.Sequence()
            .AppendCallback(() =>
                {
                    // The prepare feedback plays only when there is a warn pause.
                    if (warnWaitTime > 0 && prepareFeedbacks != null && prepareFeedbacks.isActiveAndEnabled)
                    {
                        prepareFeedbacks.PlayFeedbacks();
                    }
                })
            .Append(spearBody.DOMove(_warmTarget, Vector3.Distance(spearBody.position, _warmTarget) / warnSpeed))
            .AppendInterval(warnWaitTime)
            .AppendCallback(() =>
                {
                    // Armed exactly as the thrust begins.
                    if (!alwaysKill)
                    {
                        _killPlayerOnTouch.Activate = true;
                    }
                    if (attackFeedbacks != null && attackFeedbacks.isActiveAndEnabled)
                    {
                        attackFeedbacks.PlayFeedbacks();
                    }
                    
                })
            .Append(spearBody.DOMove(_attackTarget, Vector3.Distance(_warmTarget, _attackTarget) / attackSpeed))
            .AppendInterval(attackWaitTime);

        // The spear retracts to the pivot's position, not to the cached start position.
        var retractDuration = Vector3.Distance(_attackTarget, spearPivot.position) / retractSpeed;
        sequence.AppendCallback(() =>
                {
                    if (returnFeedbacks != null && returnFeedbacks.isActiveAndEnabled)
                    {
                        returnFeedbacks.PlayFeedbacks();
                    }

                    // Stops the return feedback 0.2 s before the retract ends; a 1 s retract gives
                    // a 0.8 s wait.
                    StartCoroutine(StopFeedbacks(retractDuration - 0.2f));
                })
            .Append(spearBody.DOMove(spearPivot.position, retractDuration))
            .AppendCallback(() =>
                {
                    // Disarmed only once the retract has finished.
                    if (!alwaysKill)
                    {
                        _killPlayerOnTouch.Activate = false;
                    }
                });

        return sequence;
    }

    private Sequence DecoSequence(Transform decoPivot, Transform decoBody, bool rightSide, float randomTime)
    {
        var angleAccuracy = Random.Range(minAccuracy, accuracy);
        // Right-side decoys shift against spearPivot.right and left-side ones along it.
        var decoAttackTarget = _attackTarget + spearPivot.right * (rightSide ? -angleAccuracy : angleAccuracy);
        
        // The angle between the real spear's line and the line from the decoy pivot to its target;
        // it sets the decoy pivot's local Z rotation, which decoPivot.up then reflects.
        var angle = Vector2.SignedAngle(_attackTarget - spearBody.position, decoAttackTarget - decoPivot.position);
        decoPivot.localRotation = Quaternion.AngleAxis(angle, Vector3.forward);

        // Scales the warn reach by (2 - cos angle): 0 degrees gives warnDistance, 60 degrees gives
        // 1.5 times warnDistance.
        var decoWarmTarget =
            decoPivot.position + decoPivot.up * (warnDistance + warnDistance * (1 - Mathf.Cos(angle * Mathf.Deg2Rad)));

        // The decoy waits its random delay, then follows the same warn, attack and retract phases
        // with no feedback or kill toggling.
        var sequence = DOTween.Sequence()
            .AppendInterval(randomTime)
            .Append(decoBody.DOMove(decoWarmTarget, Vector3.Distance(decoBody.position, decoWarmTarget) / warnSpeed))
            .AppendInterval(warnWaitTime)
            .Append(decoBody.DOMove(decoAttackTarget, Vector3.Distance(decoWarmTarget, decoAttackTarget) / attackSpeed))
            .AppendInterval(attackWaitTime)
            .Append(decoBody.DOMove(decoPivot.position, Vector3.Distance(decoAttackTarget, decoPivot.position) / retractSpeed));

        return sequence;
    }

    private Sequence CooldownSequence()
    {
        // The sum of all real-spear phases plus cooldown and 0.15 s. For example, coolDown 1,
        // waits 0.5 and 0.2, and moves of 0.5, 0.2 and 1 s give 3.55 s.
        var sequence = DOTween.Sequence().AppendInterval(
            coolDown +
            warnWaitTime +
            attackWaitTime +
            Vector3.Distance(spearBody.position, _warmTarget) / warnSpeed +
            Vector3.Distance(_warmTarget, _attackTarget) / attackSpeed +
            Vector3.Distance(_attackTarget, spearPivot.position) / retractSpeed + 0.15f
        );

        return sequence;
    }

    private IEnumerator StopFeedbacks(float delay)
    {
        // Waits and stops only if the return feedbacks exist and are enabled when the coroutine
        // starts; otherwise it returns at once.
        if (returnFeedbacks != null && returnFeedbacks.isActiveAndEnabled)
        {
            yield return new WaitForSeconds(delay);
            returnFeedbacks.StopFeedbacks();
        }
    }

    private void OnDrawGizmos()
    {
        // Preview spheres are drawn from this transform, not from spearPivot: yellow marks the
        // warn point, red the attack point, and green the decoy offset bounds.
        Gizmos.color = Color.yellow;
        Gizmos.DrawSphere(transform.position + transform.up * warnDistance, 0.1f);
        Gizmos.color = Color.red;
        Gizmos.DrawSphere(transform.position + transform.up * attackDistance, 0.1f);
        Gizmos.color = Color.green;
        Gizmos.DrawSphere(transform.position + transform.up * attackDistance + transform.right * accuracy, 0.05f);
        Gizmos.DrawSphere(transform.position + transform.up * attackDistance + transform.right * -accuracy, 0.05f);
        Gizmos.DrawSphere(transform.position + transform.up * attackDistance + transform.right * minAccuracy, 0.05f);
        Gizmos.DrawSphere(transform.position + transform.up * attackDistance + transform.right * -minAccuracy, 0.05f);
    }

    public void OnPlayerRespawn(CheckPoint checkpoint, Character player)
    {
        // Acts only on an active sequence. Kill without completion leaves the bodies mid-path, so
        // they are snapped back to their cached positions.
        if (_mainSequence != null && _mainSequence.IsActive())
        {
            _mainSequence.Kill();
            
            spearBody.position = _realBodyInitPos;
            deco1Body.position = _deco1BodyInitPos;
            deco2Body.position = _deco2BodyInitPos;

            if (!alwaysKill)
            {
                _killPlayerOnTouch.Activate = false;
            }
            
            if (alwaysWorks)
            {
                // Only looping mode restarts here; trigger mode waits for the next contact.
                PlaySequence(true);
            }
        }
    }
    
    public void OnMMEvent(CorgiEngineEvent eventType)
    {
        // Applies the same reset as OnPlayerRespawn when a Respawn engine event arrives.
        if (eventType.EventType == CorgiEngineEventTypes.Respawn)
        {
            if (_mainSequence != null && _mainSequence.IsActive())
            {
                _mainSequence.Kill();
            
                spearBody.position = _realBodyInitPos;
                deco1Body.position = _deco1BodyInitPos;
                deco2Body.position = _deco2BodyInitPos;

                if (!alwaysKill)
                {
                    _killPlayerOnTouch.Activate = false;
                }
            
                if (alwaysWorks)
                {
                    PlaySequence(true);
                }
            }
        }
    }
}
