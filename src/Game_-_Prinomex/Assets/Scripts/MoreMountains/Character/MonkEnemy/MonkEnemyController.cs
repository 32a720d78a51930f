/*
 * Drives a flying enemy that stops, charges and then spawns a damage prefab at the king's
 * position. It does this each time Action is called while it is idle and alive. The _working flag
 * stops a second Attack coroutine from starting while one is running. Update watches for the king
 * being dead with TotalDie set, and then ResetMonk cancels the attack and restores the idle state
 * after three seconds. Death stops all coroutines, freezes movement and passes deathPos to the
 * sprites' shader before autoRespawn takes over.
 */
using System.Collections;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using FluffyUnderware.DevTools.Extensions;
using MoreMountains.Feedbacks;
using UnityEngine;

public class MonkEnemyController : IController {

    #region Inspector

    [Header("Settings")]
    [SerializeField] private float loadShotDuration;
    [SerializeField] private float shotCooldown;
    [SerializeField] private float IKMovementMaxX;
    
    [Header("References")]
    [SerializeField] private Transform IKMovement;

    [Header("Prefabs")] 
    [SerializeField] private GameObject damagePrefab;
    
    [SerializeField] private SpriteRenderer[] enemyDeathSprites;
    [SerializeField] private Transform deathPos;
    
    [Header("FeedBacks")]
    [SerializeField] private MMFeedbacks loadAttackFeedbacks;
    [SerializeField] private MMFeedbacks shootAttackFeedbacks;
    [SerializeField] private MMFeedbacks patrolFeedbacks;
    #endregion

    #region Internal

    private DefenseTowerBeanShield _beanShield;
    private CharacterSoulContainer _characterSoulContainer;

    /// <summary>
    /// True from the start of Attack until its cooldown ends, so Action will not start another
    /// attack; ResetMonk and OnEnemyRevive clear it when an attack is cut short.
    /// </summary>
    private bool _working;
    private bool kingDying;

    /// <summary>
    /// Fly speed to restore after an attack, reset or revive; read in Start and read again at the
    /// start of each Attack.
    /// </summary>
    private float _defaultSpeed;
    
    #endregion

    #region Parameters
    
    private static readonly int ShaderPosition = Shader.PropertyToID("_Pos");
    private static readonly int AnimatorStatus = Animator.StringToHash("status");
    private static readonly int AnimatorAimSpd = Animator.StringToHash("AimSpd");
    private static readonly int AnimatorDeath = Animator.StringToHash("death");
    private MaterialPropertyBlock _properties;
    
    #endregion

    #region Unity

    protected override void Awake () {
	    base.Awake ();
	    
	    _beanShield = GetComponentInChildren<DefenseTowerBeanShield>(true);

	    _characterSoulContainer = GetComponentInChildren<CharacterSoulContainer>(true);
	    if (_characterSoulContainer == null)
		    _characterSoulContainer = GetComponentInParent<CharacterSoulContainer>();
	    
	    _properties = new MaterialPropertyBlock();
    }

    protected override void Start () {
	    base.Start ();
	    _defaultSpeed = characterFly.FlySpeed;
	    patrolFeedbacks?.PlayFeedbacks();
    }

    protected override void Update()
    {
	    base.Update();

	    // kingDying makes sure only one ResetMonk runs per king death, even though this check runs
	    // every frame.
	    if (!kingDying && MoreMountains.CorgiEngine.CharacterStates.CharacterConditions.Dead == KingVariables._Character.ConditionState.CurrentState && KingVariables._Character.TotalDie)
	    {
		    StartCoroutine(ResetMonk());
	    }
    }

    private IEnumerator ResetMonk()
    {
	    kingDying = true;
	    yield return new WaitForSeconds(3f);
	    // Cancels any running Attack coroutine, so it cannot fire a shot or clear _working later
	    // on its own schedule.
	    StopAllCoroutines();
			
	    characterAnimator.SetInteger("status", 0);
	    characterAnimator.SetFloat(AnimatorAimSpd, 1);
	    // Speed is restored only for a living monk; a dead one keeps the zero set in OnEnemyDeath.
	    if (health.IsAlive)
		    characterFly.FlySpeed = _defaultSpeed;
	    _working = false;
	    kingDying = false;
    }

    public override void Action()
    {
	    base.Action();
	    if (_working || !health.IsAlive)
		    return;

	    StartCoroutine(Attack());
    }

    #endregion

    #region Internal

    protected override void OnEnemyDeath()
    {
	    base.OnEnemyDeath();
	    StopAllCoroutines();
	    characterFly.FlySpeed = 0;
	    
	    // Each death sprite gets deathPos's world position in its _Pos shader property.
	    // GetPropertyBlock runs first so that other per-renderer overrides in the shared block are
	    // kept.
	    foreach (var spriteRenderer in enemyDeathSprites)
	    {
		    spriteRenderer.GetPropertyBlock(_properties);
		    _properties.SetVector(ShaderPosition, deathPos.position);
		    spriteRenderer.SetPropertyBlock(_properties);
	    }
	    
	    characterAnimator.SetBool(AnimatorDeath, true);
	    if (_beanShield != null && _beanShield.BeamController != null)
		    _beanShield.BeamController.ClearShield();
	    // The property builds a fresh three-item array, and ?. skips any feedback slot left
	    // unassigned.
	    MonkEnemyFeedbacks.ForEach(feedbacks => feedbacks?.StopFeedbacks());
	    StartCoroutine(DelayedDeath());
    }

    private IEnumerator DelayedDeath ()
    {
	    var endTime = Time.time + 1.8f;

	    // For 1.8 seconds the controller force is zeroed every frame so the body stays in place,
	    // then the object is handed to autoRespawn.
	    while (Time.time < endTime)
	    {
		    corgiController.SetForce(Vector2.zero);
		    yield return null;
	    }
	    autoRespawn.Kill ();
    }

    protected override void OnEnemyRevive () {
	    base.OnEnemyRevive ();
	    _working = false;
	    kingDying = false;
	    characterFly.FlySpeed = _defaultSpeed;
	    characterAnimator.SetBool(AnimatorDeath, false);
	    
	    characterAnimator.SetInteger(AnimatorStatus, 0);
	    characterAnimator.SetFloat(AnimatorAimSpd, 1);
    }
    
    #endregion

    #region Action

    private IEnumerator Attack()
    {
	    _working = true;
	    // Captured before the slow-down tween, so the ramp at the end returns to the speed the
	    // monk had before attacking.
	    _defaultSpeed = characterFly.FlySpeed;
	    
	    patrolFeedbacks?.StopFeedbacks();
	    loadAttackFeedbacks?.PlayFeedbacks();
	    
	    characterAnimator.SetInteger(AnimatorStatus, 1);
	    // Speed tweens to 0 over 1 s inside the 1.5 s wait, so the monk is already stopped when
	    // the loadShotDuration charge begins. The full windup is 1.5 s plus loadShotDuration plus
	    // the 1 s aim ramp.
	    DOVirtual.Float(_defaultSpeed, 0, 1f, v => characterFly.FlySpeed = v);
	    yield return new WaitForSeconds (1.5f);
	    
	    yield return new WaitForSeconds (loadShotDuration);
	    
	    // AimSpd ramps from 1 to 10 over one second, and the shot waits for this tween to finish.
	    var tweener = DOVirtual.Float(1, 10, 1f, v => characterAnimator.SetFloat(AnimatorAimSpd, v));
	    yield return tweener.WaitForCompletion();
	    
	    // If a king reset began during the windup, nothing is spawned and only the charge feedback
	    // is stopped.
	    if (!kingDying)
	    {
		    var obj= Instantiate (damagePrefab, KingVariables._theKing.transform.position, Quaternion.identity);
		    loadAttackFeedbacks?.StopFeedbacks();
		    shootAttackFeedbacks?.PlayFeedbacks();
		    
		    if (_characterSoulContainer != null)
			    obj.gameObject.AddComponent<CharacterSoulContainerExtension>().SoulContainer = _characterSoulContainer;
	    
		    characterAnimator.SetInteger(AnimatorStatus, 0);
	    }
	    else
	    {
		    loadAttackFeedbacks?.StopFeedbacks();
	    }
	    // Speed ramps back up to the captured default over 1 s, overlapping the shotCooldown wait.
	    DOVirtual.Float(0, _defaultSpeed, 1f, v => characterFly.FlySpeed = v);
	    yield return new WaitForSeconds (shotCooldown);
	    
	    patrolFeedbacks?.PlayFeedbacks();
	    
	    characterAnimator.SetFloat(AnimatorAimSpd, 1);
	    _working = false;
    }

    #endregion

    /// <summary>
    /// Builds a new array on every access; OnEnemyDeath uses it to stop every feedback.
    /// </summary>
    public MMFeedbacks[] MonkEnemyFeedbacks => new[] { loadAttackFeedbacks, shootAttackFeedbacks, patrolFeedbacks };
}
