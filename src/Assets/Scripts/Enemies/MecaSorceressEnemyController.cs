/*
 * Controls a flying enemy that stops in its safe zone and fires repeated volleys of bouncing
 * missiles at the player, one missile per ShotConfig entry. Action starts the Attack coroutine,
 * and _working blocks a second one and keeps NoAction from restoring automatic flipping until the
 * volley ends. Attack goes on only if AIActionFlySafeZone reports the enemy inside the zone after
 * timeInsideSafeZone. It then cycles the shot configs while the player stays in range and dying is
 * clear. Update raises dying when the player character is dead with TotalDie set, which ends the
 * volley loop.
 */
using System;
using System.Collections;
using DG.Tweening;
using MoreMountains.Feedbacks;
using Rewired;
using UnityEngine;
using MoreMountains.CorgiEngine;

public class MecaSorceressEnemyController : IController
{
    [Serializable]
    private class ShotConfig
    {
        public BouncingMissileController projectilePrefab;
        public Transform shotSpawnPoint;
        
        public MMFeedbacks loadShotFeedbacks;
        public MMFeedbacks shootFeedbacks;
    }
    
    [Header("Settings")]
    [SerializeField] private float timeInsideSafeZone;
    [SerializeField] private float timeBetweenShots;
    [SerializeField] private float timeToAttack;
    [SerializeField] [Min(0)] private float topIKMaxX;
    [SerializeField] [Min(0)] private float botIKMaxX;
    /// <summary>
    /// Only indices 0, 1 and 2 get spawn and fire animator triggers; further entries still fire
    /// missiles, without those triggers.
    /// </summary>
    [SerializeField] private ShotConfig[] shotsConfigs = Array.Empty<ShotConfig>();
    
    [Header("References")]
    [SerializeField] private Transform topMoveIK;
    [SerializeField] private Transform botMoveIK;
    [SerializeField] private SpriteRenderer[] enemyDeathSprites;
    [SerializeField] private Transform deathPos;
    
    [Header("FeedBacks")]
    [SerializeField] private MMFeedbacks sealComposeFeedbacks;
    [SerializeField] private MMFeedbacks sealDiscomposeFeedbacks;

    private DefenseTowerBeanShield _beanShield;
    private AIActionFlySafeZone _flySafeZone;
    private CharacterSoulContainer _characterSoulContainer;
    
    private static readonly int ShaderPosition = Shader.PropertyToID("_Pos");
    private static readonly int AnimatorStatus = Animator.StringToHash("status");
    private static readonly int AnimatorShot1 = Animator.StringToHash("Shot1");
    private static readonly int AnimatorShot2 = Animator.StringToHash("Shot2");
    private static readonly int AnimatorShot3 = Animator.StringToHash("Shot3");
    private static readonly int AnimatorShot1Spawn = Animator.StringToHash("Shot1Spawn");
    private static readonly int AnimatorShot2Spawn = Animator.StringToHash("Shot2Spawn");
    private static readonly int AnimatorShot3Spawn = Animator.StringToHash("Shot3Spawn");
    private static readonly int AnimatorDeath = Animator.StringToHash("Death");
    
    private bool _working;
    /// <summary>
    /// Checked by Attack before each shot and at the end of each volley pass.
    /// </summary>
    private bool dying= false;
    private float _defaultSpeed;
    
    private MaterialPropertyBlock _properties;
    
    protected override void Awake()
    {
        base.Awake();

        _beanShield = GetComponentInChildren<DefenseTowerBeanShield>(true);
        _flySafeZone = GetComponent<AIActionFlySafeZone>();
        _characterSoulContainer = GetComponentInChildren<CharacterSoulContainer>(true);
        
        if (_characterSoulContainer == null)
        {
            _characterSoulContainer = GetComponentInParent<CharacterSoulContainer>();
        }
        
        // Cached in Awake; it is the speed restored after each volley and on revive.
        _defaultSpeed = characterFly.FlySpeed;
        _properties = new MaterialPropertyBlock();
    }

    protected override void Update()
    {
        base.Update();

        // Checked every frame; each frame this holds starts another ResetSorceressEnemy.
        if (CharacterStates.CharacterConditions.Dead == KingVariables._Character.ConditionState.CurrentState && KingVariables._Character.TotalDie)
        {
            StartCoroutine(ResetSorceressEnemy());
        }
    }

    /// <summary>
    /// Raises dying for three seconds, then clears it.
    /// </summary>
    IEnumerator ResetSorceressEnemy()
    {
        dying = true;
        yield return new WaitForSeconds(3f);
        dying = false;
    }

    public override void Action()
    {
        base.Action();

        if (_working || !health.IsAlive) return;

        // Locks the facing for the whole attack; OnEnemyRevive or NoAction after the attack turns
        // it back on.
        character.FlipModelOnDirectionChange = false;
        
        StartCoroutine(Attack());
    }

    public override void NoAction()
    {
        base.NoAction();

        if (_working) return;
        character.FlipModelOnDirectionChange = true;
    }

    protected override void OnEnemyDeath()
    {
        base.OnEnemyDeath();
        // Ends Attack without its own cleanup; OnEnemyRevive resets _working and flipping instead.
        StopAllCoroutines();
        
        characterFly.FlySpeed = 0;

        foreach (var r in enemyDeathSprites)
        {
            r.GetPropertyBlock(_properties);
            _properties.SetVector(ShaderPosition, deathPos.position);
            r.SetPropertyBlock(_properties);
        }

        characterAnimator.SetBool(AnimatorDeath, true);
        characterAnimator.SetInteger(AnimatorStatus, 0);

        if (_beanShield != null && _beanShield.BeamController != null)
        {
            _beanShield.BeamController.ClearShield();
        }
        
        corgiController.SetForce(Vector2.zero);
        sealComposeFeedbacks?.StopFeedbacks();
        sealDiscomposeFeedbacks?.StopFeedbacks();

        StartCoroutine(DelayedDeath());
    }

    /// <summary>
    /// Cancels force every frame for 2.66 s so the body holds its position, then calls
    /// autoRespawn.Kill.
    /// </summary>
    private IEnumerator DelayedDeath()
    {
        var endTime = Time.time + 2.66f;
        while (Time.time < endTime)
        {
            corgiController.SetForce(Vector2.zero); // To avoid fall
            yield return null;
        }

        autoRespawn.Kill();
    }

    protected override void OnEnemyRevive()
    {
        base.OnEnemyRevive();
        
        _working = false;
        character.FlipModelOnDirectionChange = true;
        
        characterFly.FlySpeed = _defaultSpeed;
        characterAnimator.SetBool(AnimatorDeath, false);
    }

    private IEnumerator Attack()
    {
        _working = true;

        yield return new WaitForSeconds(timeInsideSafeZone);

        // Leaving the zone during the wait cancels before any seal feedback plays.
        if (!_flySafeZone.InSafeZone())
        {
            _working = false;
            yield break;
        }
        
        sealComposeFeedbacks?.PlayFeedbacks();
        characterAnimator.SetInteger(AnimatorStatus, 1);

        yield return new WaitForSeconds(timeToAttack);

        do
        {
            // Flight stops on each volley pass and is restored only after the loop ends.
            characterFly.FlySpeed = 0;

            // The volley stops mid-way if the player leaves range.
            for (var i = 0; i < shotsConfigs.Length && playerInRange; ++i)
            {
                var c = shotsConfigs[i];
                if(dying)
                {
                    break;
                }

                c.loadShotFeedbacks?.PlayFeedbacks();
                switch (i)
                {
                    case 0:
                        // The coroutine waits on what SetTriggerAndWait returns before the missile
                        // is created.
                        yield return characterAnimator.SetTriggerAndWait(2, AnimatorShot1Spawn);
                        break;
                    case 1:
                        yield return characterAnimator.SetTriggerAndWait(3, AnimatorShot2Spawn);
                        break;
                    case 2:
                        yield return characterAnimator.SetTriggerAndWait(4, AnimatorShot3Spawn);
                        break;
                }

                var missile = Instantiate(c.projectilePrefab, c.shotSpawnPoint.position, Quaternion.identity);
                // Aims at the player's position at the moment of firing, measured from the spawn
                // point and normalized.
                missile.MoveDirection = (KingVariables._theKing.transform.position - c.shotSpawnPoint.position).normalized;
                
                if (_characterSoulContainer != null)
                {
                    // Passes the soul container on to the missile when one was found.
                    missile.gameObject.AddComponent<CharacterSoulContainerExtension>().SoulContainer = _characterSoulContainer;
                }
                
                c.shootFeedbacks?.PlayFeedbacks();
                
                switch (i)
                {
                    case 0:
                        characterAnimator.SetTrigger(AnimatorShot1);
                        break;
                    case 1:
                        characterAnimator.SetTrigger(AnimatorShot2);
                        break;
                    case 2:
                        characterAnimator.SetTrigger(AnimatorShot3);
                        break;
                }

                yield return new WaitForSeconds(timeBetweenShots);
            }
            // Without this yield, an empty shotsConfigs with the player in range would loop
            // forever in one frame.
            yield return null;
        } while (playerInRange&&!dying);
        
        sealComposeFeedbacks?.StopFeedbacks();
        sealDiscomposeFeedbacks?.PlayFeedbacks();

        // Flight resumes only after the status-0 wait completes.
        yield return characterAnimator.SetIntAndWait(0, AnimatorStatus, 0);
        
        characterFly.FlySpeed = _defaultSpeed;
        
        _working = false;
    }
}
