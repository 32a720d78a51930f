/*
 * Drives a flying enemy that first turns its codeTransform toward the king for preAttackDuration
 * and then lunges along its own down axis. A box cast shaped like impactCollider decides the
 * lunge. On a hit, the enemy stops at the hit, spawns an impact prefab aligned to the surface
 * normal and recoils. On a miss, it travels attackMaxDistance and recoils. Afterwards the root
 * moves to where codeTransform ended and codeTransform is reset to local zero, so the enemy
 * carries on from the lunge point. _working blocks new attacks until the cooldown ends, and
 * _resetting limits each king-death reset to one pending coroutine.
 */
using System.Collections;
using DG.Tweening;
using MoreMountains.Feedbacks;
using UnityEngine;

public class SwordEnemyController : IController
{
    #region Inspector

    [Header("Settings")]
    [SerializeField] private float attackCooldown;
    [SerializeField] private float preAttackDuration;
    [SerializeField] private float preAttackRotateSpeed;
    [SerializeField] private float attackSpeed;
    [SerializeField] private float attackMaxDistance;
    [SerializeField] private float recoverDuration;
    [SerializeField] private float recoverDistance;
    /// <summary>
    /// Layers the box cast tests; on a miss against these layers, the lunge runs its full
    /// attackMaxDistance.
    /// </summary>
    [SerializeField] private LayerMask impactLayers;
    [SerializeField] private SwordEnemyImpactController impactPrefab;
    
    [Header("References")]
    [SerializeField] private DefenseTowerBeanShield beanShield;
    [SerializeField] private BoxCollider2D impactCollider;
    [SerializeField] private SpriteRenderer[] enemyDeathSprites;
    [SerializeField] private Transform deathPos;

    [Header("FeedBacks")]
    [SerializeField] private MMFeedbacks composeFeedbacks;
    [SerializeField] private MMFeedbacks attackFeedbacks;
    [SerializeField] private MMFeedbacks impactFeedbacks;
    [SerializeField] private MMFeedbacks discomposeFeedbacks;

    #endregion

    #region Internal
    
    /// <summary>
    /// One-slot buffer for the box cast, so only one hit is read and no array is allocated per
    /// attack.
    /// </summary>
    private readonly RaycastHit2D[] _raycastHits = new RaycastHit2D[1];

    private CharacterSoulContainer _characterSoulContainer;

    private bool _working;

    /// <summary>
    /// Set while ResetSwordEnemy is pending, so repeated Action calls during a king death start
    /// just one reset; the reset, death and revive all clear it.
    /// </summary>
    private bool _resetting;

    private float _defaultSpeed;
    
    #endregion

    #region Parameter
    
    private static readonly int ShaderPosition = Shader.PropertyToID("_Pos");
    private static readonly int AnimatorStatus = Animator.StringToHash("status");
    private static readonly int AnimatorDeath = Animator.StringToHash("Death");

    private MaterialPropertyBlock _properties;
    
    #endregion

    #region Unity

    protected override void Awake () {
	    base.Awake ();

	    _characterSoulContainer = GetComponentInChildren<CharacterSoulContainer>(true);
	    if (_characterSoulContainer == null)
		    _characterSoulContainer = GetComponentInParent<CharacterSoulContainer>();
	    
	    _properties = new MaterialPropertyBlock();
    }

    public override void Action ()
    {
	    base.Action ();

	    if (MoreMountains.CorgiEngine.CharacterStates.CharacterConditions.Dead == KingVariables._Character.ConditionState.CurrentState && KingVariables._Character.TotalDie)
	    {
		    if (!_resetting)
		    {
			    _resetting = true;
			    StartCoroutine(ResetSwordEnemy());
		    }
	    }
	    
	    // The reset does not stop a running Attack; it only sets status 0 and clears _working
	    // after three seconds.
	    if (_working || !health.IsAlive)
		    return;
	    
	    StartCoroutine (Attack ());
    }
    
    private IEnumerator ResetSwordEnemy()
    {
	    yield return new WaitForSeconds(3f);
	    characterAnimator.SetInteger("status", 0);
	    _working = false;
	    _resetting = false;
    }
    
    #endregion

    #region Internal

    protected override void OnEnemyDeath ()
    {
	    base.OnEnemyDeath ();
	    StopAllCoroutines ();
	    _resetting = false;
	    // A death during an attack finds speed already at 0, so the earlier value is kept and
	    // revive restores a nonzero speed.
	    if (characterFly.FlySpeed != 0)
		    _defaultSpeed = characterFly.FlySpeed;
	    characterFly.FlySpeed = 0;
	    
	    characterAnimator.SetBool(AnimatorDeath, true);
	    
	    if (beanShield != null && beanShield.BeamController != null)
		    beanShield.BeamController.ClearShield();
	    
	    StartCoroutine(DelayedDeath());
    }

    private IEnumerator DelayedDeath()
    {
	    // Waits one frame, then zeroes the controller force and writes deathPos into each death
	    // sprite's _Pos property.
	    yield return null;

	    corgiController.SetForce(Vector2.zero);
	    
	    foreach (var spriteRenderer in enemyDeathSprites)
	    {
		    spriteRenderer.GetPropertyBlock(_properties);
		    _properties.SetVector(ShaderPosition, deathPos.position);
		    spriteRenderer.SetPropertyBlock(_properties);
	    }
	    
	    yield return new WaitForSeconds (1.8f);
	    autoRespawn.Kill ();
    }
    
    protected override void OnEnemyRevive ()
    {
	    base.OnEnemyRevive();
	    _working = false;
	    _resetting = false;
	    characterFly.FlySpeed = _defaultSpeed;
	    
	    characterAnimator.SetBool(AnimatorDeath, false);
	    
	    characterAnimator.SetInteger (AnimatorStatus, 0);
	    
	    // Death can cut an attack off while codeTransform is rotated and offset from the root;
	    // revive snaps it back.
	    codeTransform.rotation = Quaternion.identity;
	    codeTransform.localPosition = Vector3.zero;
    }
    #endregion

    #region Action

    private IEnumerator Attack()
    {
	    _working = true;
	    _defaultSpeed = characterFly.FlySpeed;
	    characterFly.FlySpeed = 0;
	    
	    composeFeedbacks?.PlayFeedbacks();
	    characterAnimator.SetInteger (AnimatorStatus, 1);

	    var startTime = Time.time;
	    
	    while (Time.time - startTime < preAttackDuration)
	    {
		    // The angle runs from straight down to the king, so the body's down axis turns to
		    // point at the king. Lerp with preAttackRotateSpeed * deltaTime eases toward that
		    // angle; for example, a speed of 5 at 60 fps closes about 8% of the remaining angle
		    // per frame.
		    var angle = Vector2.SignedAngle(Vector3.down, KingVariables._theKing.transform.position - codeTransform.position);
		    codeTransform.rotation = Quaternion.Lerp(codeTransform.rotation,Quaternion.AngleAxis(angle, Vector3.forward) , preAttackRotateSpeed * Time.deltaTime);
		    yield return null;
	    }
	    
	    var raycastFilter = new ContactFilter2D();
	    raycastFilter.SetLayerMask(impactLayers);

	    // Sweeps a box built from impactCollider's position plus offset, its size and its z
	    // rotation along -codeTransform.up, up to attackMaxDistance on impactLayers.
	    if (Physics2D.BoxCastNonAlloc(impactCollider.transform.position + (Vector3) impactCollider.offset,
		        impactCollider.size, impactCollider.transform.eulerAngles.z, -codeTransform.up, _raycastHits,
		        attackMaxDistance, impactLayers) > 0)
	    {
		    // The rotated collider offset is subtracted from the hit centroid so the collider, not
		    // the pivot, lands where the box stopped. SetSpeedBased makes attackSpeed a speed
		    // rather than a duration, so the lunge takes longer over longer distances.
		    var moveTweener = codeTransform.DOMove(_raycastHits[0].centroid - (Vector2) (codeTransform.rotation * impactCollider.offset), attackSpeed).SetSpeedBased().SetEase(Ease.InSine);
		    attackFeedbacks?.PlayFeedbacks();
		    yield return moveTweener.WaitForCompletion();
		    attackFeedbacks?.StopFeedbacks();
		    
		    impactFeedbacks?.PlayFeedbacks();
		    
		    // The rotation turns world up onto the hit normal, so the impact prefab points out of
		    // the struck surface.
		    var angle = Vector2.SignedAngle(Vector2.up, _raycastHits[0].normal);
		    var impact = Instantiate(impactPrefab, _raycastHits[0].point, Quaternion.AngleAxis(angle, Vector3.forward));
		    
		    if (_characterSoulContainer != null)
			    impact.gameObject.AddComponent<CharacterSoulContainerExtension>().SoulContainer = _characterSoulContainer;

		    // Status 2 is set, and the coroutine waits on what SetIntAndWait returns before
		    // starting the recoil.
		    yield return characterAnimator.SetIntAndWait(0, AnimatorStatus, 2);
		    
		    discomposeFeedbacks?.PlayFeedbacks();
		    characterAnimator.SetInteger (AnimatorStatus, 0);
		    
		    Sequence mySequence = DOTween.Sequence();
		    // The recoil backs off along codeTransform.up by recoverDistance, capped at the hit
		    // distance. For example, recoverDistance 2 and a hit at 0.5 back off 0.5. Rotation
		    // returns to zero over the same time.
		    mySequence.Append(codeTransform.DOMove(codeTransform.position + codeTransform.up * Mathf.Min(recoverDistance, _raycastHits[0].distance), recoverDuration).SetEase(Ease.OutBack));
		    mySequence.Join(codeTransform.DORotate(Vector3.zero, recoverDuration));
		    yield return mySequence.WaitForCompletion();
	    }
	    else
	    {

		    var moveTweener = codeTransform.DOMove(codeTransform.position + (-codeTransform.up * attackMaxDistance), attackSpeed).SetSpeedBased().SetEase(Ease.InSine);
		    
		    attackFeedbacks?.PlayFeedbacks();
		    yield return moveTweener.WaitForCompletion();
		    attackFeedbacks?.StopFeedbacks();
		    
		    Sequence mySequence = DOTween.Sequence();
		    // On a miss the recoil always covers the full recoverDistance, and the discompose
		    // feedback and status 0 fire as the sequence starts.
		    mySequence.Append(codeTransform.DOMove(codeTransform.position + codeTransform.up * recoverDistance, recoverDuration).SetEase(Ease.InSine));
		    mySequence.Join(codeTransform.DORotate(Vector3.zero, recoverDuration));
		    
		    discomposeFeedbacks?.PlayFeedbacks();
		    characterAnimator.SetInteger (AnimatorStatus, 0);
		    yield return mySequence.WaitForCompletion();
	    }
	    
	    // Moves the root to where the lunge ended and zeroes codeTransform's local offset, so the
	    // enemy carries on from the new spot without a visible jump.
	    transform.position = codeTransform.position;
	    codeTransform.localPosition = Vector3.zero;
	    
	    // Flight resumes before the cooldown, while _working stays set until the cooldown ends.
	    characterFly.FlySpeed = _defaultSpeed;
	    yield return new WaitForSeconds (attackCooldown);
	    
	    _working = false;
    }
    #endregion
}
