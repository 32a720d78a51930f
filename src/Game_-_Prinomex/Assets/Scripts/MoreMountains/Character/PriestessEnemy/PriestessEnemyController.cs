/*
 * Runs a flying enemy whose attack cycle halts it and charges for loadAttackDuration, then casts
 * for a fixed 0.75 s. It then spawns a CosmosMiniChaosLight at attackSpawnPoint and recoils with a
 * two-step DOTween sequence before resuming flight after a cooldown. LookAtPlayer is called from
 * Action only while _canTurn is set. Automatic model flipping is turned off for the whole attack
 * and turned back on afterwards. Action also checks the king's death state on every call and
 * starts ResetPriestessEnemy, which clears _working and dying after three seconds.
 */
using System.Collections;
using DG.Tweening;
using FluffyUnderware.DevTools.Extensions;
using MoreMountains.Feedbacks;
using UnityEngine;

public class PriestessEnemyController : IController
{
    #region Inspector

    [Header("Settings")]
    [SerializeField] private float attackCooldown;
    [SerializeField] private float loadAttackDuration;
    [SerializeField] private float recoverDuration;
    
    [Header("Prefabs")]
    [SerializeField] private CosmosMiniChaosLight attackPrefab;
    
    [Header("References")]
    [SerializeField] private Transform attackSpawnPoint;
    [SerializeField] private DefenseTowerBeanShield beanShield;
    [SerializeField] private SpriteRenderer[] enemyDeathSprites;
    [SerializeField] private Transform deathPos;

    [Header("Feedbacks")]
    [SerializeField] private MMFeedbacks startLoadAttackFeedbacks;
    [SerializeField] private MMFeedbacks stopLoadAttackFeedbacks;
    [SerializeField] private MMFeedbacks patrolFeedbacks;

    #endregion

    #region Internal

    private CharacterSoulContainer _characterSoulContainer;

    private bool _working;
    /// <summary>
    /// True while charging and after the recoil; false during the cast, after revive and after
    /// death, so the facing holds steady at those times.
    /// </summary>
    private bool _canTurn;
    /// <summary>
    /// Set while ResetPriestessEnemy is waiting; an attack that reaches its cast during that time
    /// skips spawning the projectile.
    /// </summary>
    private bool dying;

    private float _defaultSpeed;
    
    #endregion

    #region Parameters
    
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
    
    protected override void Start ()
    {
	    base.Start ();
	    patrolFeedbacks?.PlayFeedbacks();
    }
    public override void Action ()
    {
	    base.Action ();

	    if (_canTurn)
		    LookAtPlayer();
	    
	    // Each Action that sees the king dead with TotalDie stops every coroutine, including a
	    // reset already waiting, and starts a new three-second reset.
	    if (MoreMountains.CorgiEngine.CharacterStates.CharacterConditions.Dead == KingVariables._Character.ConditionState.CurrentState && KingVariables._Character.TotalDie)
	    {
		    // A running attack may have left speed at zero, so the captured default is put back,
		    // but only for a living enemy.
		    if (_working && health.IsAlive)
			    characterFly.FlySpeed = _defaultSpeed;
		    StopAllCoroutines();
		    StartCoroutine(ResetPriestessEnemy());
	    }
	    
	    if (_working || !health.IsAlive)
		    return;

	    // Flipping stays off for the whole attack so the facing chosen by LookAtPlayer holds;
	    // NoAction and the end of Attack turn it back on.
	    character.FlipModelOnDirectionChange = false;
	    StartCoroutine (Attack ());
    }
    
    private IEnumerator ResetPriestessEnemy()
    {
	    dying = true;
	    yield return new WaitForSeconds(3f);
	    
	    _working = false;
	    dying = false;
    }
    
    public override void NoAction ()
    {
	    base.NoAction ();
	    // A running attack keeps flipping disabled, and Attack turns it back on itself once its
	    // cooldown ends.
	    if (_working)
		    return;
	    character.FlipModelOnDirectionChange = true;
    }
    #endregion

    #region Internal

    protected override void OnEnemyDeath ()
    {
	    base.OnEnemyDeath ();
	    StopAllCoroutines ();
	    
	    // During an attack the speed is already 0, so the value captured at the start of Attack is
	    // kept for revive.
	    if (!_working)
		    _defaultSpeed = characterFly.FlySpeed;
	    characterFly.FlySpeed = 0;
	    
	    characterAnimator.SetBool(AnimatorDeath, true);
	    
	    if (beanShield != null && beanShield.BeamController != null)
		    beanShield.BeamController.ClearShield();
	    PriestessEnemyFeedBacks.ForEach(feedbacks => feedbacks?.StopFeedbacks());

	    StartCoroutine(DelayedDeath());
    }

    private IEnumerator DelayedDeath()
    {
	    yield return null;
	    // After one frame turning is disabled, the controller force is zeroed and deathPos is
	    // written into each death sprite's _Pos property.
	    _canTurn = false;

	    corgiController.SetForce(Vector2.zero);

	    foreach (var spriteRenderer in enemyDeathSprites)
	    {
		    spriteRenderer.GetPropertyBlock(_properties);
		    _properties.SetVector(ShaderPosition, deathPos.position);
		    spriteRenderer.SetPropertyBlock(_properties);
	    }
	    
	    yield return new WaitForSeconds(1.8f);
	    autoRespawn.Kill ();
    }
    
    protected override void OnEnemyRevive ()
    {
	    base.OnEnemyRevive ();
	    
	    patrolFeedbacks?.PlayFeedbacks();
	    
	    _working = false;
	    _canTurn = false;
	    // Restores the speed saved at the last attack or death, and turns flipping back on in case
	    // death came mid-attack.
	    characterFly.FlySpeed = _defaultSpeed;
	    character.FlipModelOnDirectionChange = true;
	    
	    characterAnimator.SetBool(AnimatorDeath, false);
    }
    #endregion

    #region Action

    private IEnumerator Attack ()
    {
	    _working = true;
	    _canTurn = true;
	    _defaultSpeed = characterFly.FlySpeed;
	    // Speed drops to 0 at once, with no tween, so the enemy holds still for the whole charge.
	    characterFly.FlySpeed = 0;
	    
	    patrolFeedbacks?.StopFeedbacks();
	    
	    characterAnimator.SetInteger (AnimatorStatus, 1);
	    startLoadAttackFeedbacks?.PlayFeedbacks();
	    
	    yield return new WaitForSeconds (loadAttackDuration);
	    
	    // Turning stops as status 2 starts, so the facing stays fixed through the 0.75 s cast
	    // before the projectile appears.
	    _canTurn = false;
	    characterAnimator.SetInteger (AnimatorStatus, 2);
	    yield return new WaitForSeconds (0.75f);
	    startLoadAttackFeedbacks?.StopFeedbacks();
	    stopLoadAttackFeedbacks?.PlayFeedbacks();
	    
	    if (!dying)
	    {
		    var obj = Instantiate (attackPrefab, attackSpawnPoint.position, Quaternion.identity);
		    
		    if (_characterSoulContainer != null)
			    obj.gameObject.AddComponent<CharacterSoulContainerExtension> ().SoulContainer = _characterSoulContainer;
	    }
	    
	    Sequence mySequence = DOTween.Sequence();
	    // The recoil moves codeTransform relative to where it is, by 3 up and 3 away from the
	    // facing side, easing out over half of recoverDuration. It then returns to local zero in
	    // the other half. For example, facing right with recoverDuration 1, it moves by (-3, 3) in
	    // 0.5 s and comes back in 0.5 s.
	    mySequence.Append(codeTransform.DOMove (character.IsFacingRight ? new Vector3(-3, 3) : new Vector3(3, 3), recoverDuration / 2).SetRelative(true).SetEase(Ease.OutExpo));
	    mySequence.Append(codeTransform.DOLocalMove(Vector3.zero, recoverDuration / 2).SetEase(Ease.InOutSine));
	    
	    // This wait matches the sequence length, so flight resumes once the body is back at local
	    // zero.
	    yield return new WaitForSeconds (recoverDuration);
	    
	    // Turning and speed come back before the cooldown, but flipping and the patrol feedback
	    // only after it.
	    _canTurn = true;
	    characterFly.FlySpeed = _defaultSpeed;
	    
	    yield return new WaitForSeconds (attackCooldown);
	    
	    character.FlipModelOnDirectionChange = true;
	    patrolFeedbacks?.PlayFeedbacks();
	    _working = false;
    }
    #endregion
    
    /// <summary>
    /// Builds a new array on every access; OnEnemyDeath uses it to stop every feedback.
    /// </summary>
    public MMFeedbacks[] PriestessEnemyFeedBacks => new[] { startLoadAttackFeedbacks, stopLoadAttackFeedbacks, patrolFeedbacks };
}
