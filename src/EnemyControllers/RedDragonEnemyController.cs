/*
 * While the player is in range, turns on an aura animator bool and runs one Attack coroutine at a
 * time, guarded by _working; out of range, it turns the aura off. An attack triggers the
 * animation, waits for the public canShoot flag, stops flight and plays the loading feedbacks.
 * After 1.27 s it fires a missile along the spawn point's right axis, mirrored to the facing, then
 * restores speed and waits 0.5 s plus attackCooldown. _canTurn lets Action call LookAtPlayer only
 * during windows of the attack. Death stops coroutines, freezes flight, and after 2.66 s calls
 * Kill on autoRespawn.
 */
using DG.Tweening;
using MoreMountains.Feedbacks;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RedDragonEnemyController : IController
{
    private static readonly int AnimatorAttack = Animator.StringToHash("Attack");
    private static readonly int AnimatorDeath = Animator.StringToHash("Death");
    #region Variables

    [Header("Settings")]
    [SerializeField] [Min(0)]
    private float attackCooldown;

    [Header("Prefabs")]
    [SerializeField]
    private BouncingMissileController projectilePrefab;

    [Header("References")]
    [SerializeField]
    private Transform projectileSpawnPoint;

    [Header("Feedbacks")]
    [SerializeField]
    private MMFeedbacks loadShotFeedbacks;

    [SerializeField]
    private MMFeedbacks shootFeedbacks;

    [SerializeField]
    private MMFeedbacks patrolFeedbacks;

    [SerializeField]
    private MMFeedbacks auraOnFeedbacks;

    /// <summary>
    /// Polled by Attack and reset to false as soon as it is seen; revive also clears it.
    /// </summary>
    [HideInInspector]
    public bool canShoot;

    private CharacterSoulContainer _characterSoulContainer;
    /// <summary>
    /// True from the start of Attack until its cooldown ends; it blocks new attacks and keeps
    /// NoAction from turning model flipping back on mid-attack.
    /// </summary>
    private bool _working;
    private bool _canTurn;
    /// <summary>
    /// Flight speed saved before it is zeroed; Attack and revive restore it.
    /// </summary>
    private float _defaultSpeed;

    #endregion

    #region MonoBehaviour Functions

    protected override void Awake()
    {
        base.Awake();
        // Searches children, including inactive ones, then falls back to parents.
        _characterSoulContainer = GetComponentInChildren<CharacterSoulContainer>(true);

        if (_characterSoulContainer == null) 
        {
            _characterSoulContainer = GetComponentInParent<CharacterSoulContainer>();
        }
    }

    #endregion

    #region Enemy Controller Functions

    public override void Action()
    {
        base.Action();

        // The aura bool switches only on change, so its feedbacks play once per transition rather
        // than every frame.
        if(characterAnimator.GetBool("Aura") == false)
        {
            characterAnimator.SetBool("Aura", true);
            patrolFeedbacks?.StopFeedbacks();
            auraOnFeedbacks?.PlayFeedbacks();
        }

        if (_canTurn)
        {
            LookAtPlayer();
        }

        if (_working || !health.IsAlive) 
        {
            return;
        }

        character.FlipModelOnDirectionChange = false;
        StartCoroutine(Attack());
    }

    public override void NoAction()
    {
        base.NoAction();

        if (characterAnimator.GetBool("Aura"))
        {
            characterAnimator.SetBool("Aura", false);
            patrolFeedbacks?.PlayFeedbacks();
            auraOnFeedbacks?.StopFeedbacks();
        }

        if (_working)
        {
            return;
        }
        
        character.FlipModelOnDirectionChange = true;
    }

    protected override void OnEnemyDeath()
    {
        base.OnEnemyDeath();
        StopAllCoroutines();
        _canTurn = false;
        // Saving only a positive speed matters when death lands mid-attack: Attack saved 4 and set
        // 0, so this keeps 4, and revive restores 4.
        if (characterFly.FlySpeed > 0f)
        {
            _defaultSpeed = characterFly.FlySpeed;
        }
        characterFly.FlySpeed = 0f;
        characterAnimator.SetBool(AnimatorDeath, true);
        loadShotFeedbacks?.StopFeedbacks();
        shootFeedbacks?.StopFeedbacks();
        // StopAllCoroutines above also ends any running Attack, leaving _working true until revive
        // resets it.
        StartCoroutine(DelayedDeath());
    }

    private IEnumerator DelayedDeath()
    {
        yield return new WaitForSeconds(2.66f);
        autoRespawn.Kill();
    }

    protected override void OnEnemyRevive()
    {
        base.OnEnemyRevive();
        _working = false;
        _canTurn = false;
        canShoot = false;
        character.FlipModelOnDirectionChange = true;
        characterFly.FlySpeed = _defaultSpeed;
        characterAnimator.SetBool(AnimatorDeath, false);
    }

    #endregion

    #region Specific Enemy Functions

    private IEnumerator Attack()
    {
        _working = true;
        _canTurn = true;
        characterAnimator.SetTrigger(AnimatorAttack);
        yield return new WaitUntil(() =>
        {
            return canShoot;
        });
        canShoot = false;
        _canTurn = false;
        // Overwrites the saved speed with the current one each attack, before zeroing it.
        _defaultSpeed = characterFly.FlySpeed;
        characterFly.FlySpeed = 0f;
        loadShotFeedbacks?.PlayFeedbacks();

        yield return new WaitForSeconds(1.27f);
        
        BouncingMissileController newProjectile = Instantiate(projectilePrefab, projectileSpawnPoint.position,
            Quaternion.identity);
        // The spawn point's right axis is negated when the Character faces left.
        newProjectile.MoveDirection = (character.IsFacingRight ? projectileSpawnPoint.right : -projectileSpawnPoint.right);
        
        if (_characterSoulContainer != null)
        {
            newProjectile.gameObject.AddComponent<CharacterSoulContainerExtension>().SoulContainer = _characterSoulContainer;
        }
        
        shootFeedbacks?.PlayFeedbacks();
        // Example timeline from canShoot with attackCooldown 2: the shot comes at 1.27 s, turning
        // and speed return at 1.47 s, and the next attack may start at 3.77 s.
        yield return new WaitForSeconds(0.2f);
        _canTurn = true;
        characterFly.FlySpeed = _defaultSpeed;
        yield return new WaitForSeconds(0.3f + attackCooldown);
        _canTurn = false;
        _working = false;
    }

    #endregion
}
