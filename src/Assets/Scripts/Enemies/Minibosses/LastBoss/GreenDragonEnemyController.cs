/*
 * Runs a flying boss's aimed shot on top of IController's Action and NoAction calls, with aura,
 * turning and death handling matching the other dragon controllers. Attack waits for canShoot,
 * freezes flight and loads for 0.96 s. It spawns a missile, hands it to ProjectileMovement, then
 * restores speed and waits out the cooldown. ProjectileMovement sends the missile at the player's
 * position at launch and, once it has covered that distance, turns it toward the player's current
 * position. Missiles get a CharacterSoulContainerExtension when a soul container was found.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;

public class GreenDragonEnemyController : IController
{
    private static readonly int AnimatorAttack = Animator.StringToHash("Attack");
    private static readonly int AnimatorDeath = Animator.StringToHash("Death");
    
    [Header("Settings")]
    [SerializeField, Min(0)] private float attackCooldown;
    
    [Header("Prefabs")]
    [SerializeField] private BouncingMissileController projectilePrefab;
    
    [Header("References")]
    [SerializeField] private Transform projectileSpawnPoint;

    [Header("Feedbacks")]
    [SerializeField] private MoreMountains.Feedbacks.MMFeedbacks loadShotFeedbacks;
    [SerializeField] private MoreMountains.Feedbacks.MMFeedbacks shootFeedbacks;
    [SerializeField] private MoreMountains.Feedbacks.MMFeedbacks patrolFeedbacks;
    [SerializeField] private MoreMountains.Feedbacks.MMFeedbacks auraOnFeedbacks;
    
    [HideInInspector] public bool canShoot;

    private CharacterSoulContainer _characterSoulContainer;
    
    private bool _working;
    private bool _canTurn;
    private float _defaultSpeed;

    protected override void Awake()
    {
        base.Awake();
        // Looks in children, inactive ones included, then in parents; may stay null, which Attack
        // checks.
        _characterSoulContainer = GetComponentInChildren<CharacterSoulContainer>(true);
        if (_characterSoulContainer == null)
            _characterSoulContainer = GetComponentInParent<CharacterSoulContainer>();
    }

    public override void Action()
    {
        base.Action();

        if (!characterAnimator.GetBool("Aura"))
        {
            characterAnimator.SetBool("Aura", true);
            patrolFeedbacks?.StopFeedbacks();
            auraOnFeedbacks?.PlayFeedbacks(); 
        }
        
        if (_canTurn)
            this.LookAtPlayer();
        
        if (_working || !health.IsAlive)
            return;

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
            return;
        
        character.FlipModelOnDirectionChange = true;
    }

    protected override void OnEnemyDeath()
    {
        base.OnEnemyDeath();
        StopAllCoroutines();
        
        _canTurn = false;
        // Saved only when non-zero, so dying mid-attack keeps the speed from before the freeze.
        if (characterFly.FlySpeed != 0)
            _defaultSpeed = characterFly.FlySpeed;
        characterFly.FlySpeed = 0;

        characterAnimator.SetBool(AnimatorDeath, true);
        loadShotFeedbacks?.StopFeedbacks();
        shootFeedbacks?.StopFeedbacks();
        StartCoroutine(DelayedDeath());
    }

    IEnumerator DelayedDeath()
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

    IEnumerator Attack()
    {
        _working = true;
        _canTurn = true;
        
        //Animation
        characterAnimator.SetTrigger(AnimatorAttack);
        // The boss aims at the player while waiting for canShoot, set from outside this class.
        yield return new WaitUntil(() => canShoot);

        canShoot = false;
        _canTurn = false;
        
        _defaultSpeed = characterFly.FlySpeed;
        characterFly.FlySpeed = 0;

        loadShotFeedbacks?.PlayFeedbacks();
        yield return new WaitForSeconds(0.96f);
        
        var projectile = Instantiate(projectilePrefab, projectileSpawnPoint.position, Quaternion.identity);
        // Started on the missile, so the steering keeps running after StopAllCoroutines on this
        // boss at death.
        projectile.StartCoroutine(ProjectileMovement(projectile));
        
        if (_characterSoulContainer != null)
            projectile.gameObject.AddComponent<CharacterSoulContainerExtension>().SoulContainer = _characterSoulContainer;

        shootFeedbacks?.PlayFeedbacks();
        
        yield return new WaitForSeconds(0.2f);

        _canTurn = true;
        characterFly.FlySpeed = _defaultSpeed;
        
        // From canShoot to the end: 0.96 + 0.2 + 0.39 = 1.55 s plus attackCooldown before the next
        // attack can start.
        yield return new WaitForSeconds(0.39f + attackCooldown);

        _canTurn = false;
        _working = false;
    }

    /// <summary>
    /// The distance is measured once at launch. With the player 6 units away, the wait ends when
    /// the missile is 6 units from its spawn point, near where the player stood.
    /// </summary>
    IEnumerator ProjectileMovement(BouncingMissileController projectile)
    {
        var spawnPoint = (Vector2)projectile.transform.position;
        var distance = Vector2.Distance(spawnPoint, KingVariables._theKing.transform.position);
        
        projectile.MoveDirection = (KingVariables._theKing.transform.position - projectileSpawnPoint.position).normalized;
        projectile.CanChaseTarget = false;
        
        yield return new WaitWhile(() => distance > Vector2.Distance(spawnPoint, projectile.transform.position));

        var moveDirection = (Vector2)(KingVariables._theKing.transform.position - projectile.transform.position).normalized;
        // DOTween blends MoveDirection to the new direction over 0.3 s instead of snapping, and
        // chasing stays off.
        DOTween.To(() => projectile.MoveDirection, v => projectile.MoveDirection = v, moveDirection, 0.3f);
    }
}
