/*
 * Runs a multi-phase boss encounter as a coroutine state machine. StartBoss launches StatesLoop,
 * which plays a fixed spawn intro, then keeps asking NextState for the next attack coroutine and
 * waits for each one to finish. Each attack reads its timings, prefabs and anchor transforms from
 * the PhaseConfig at _currentPhaseIndex, so moving to a later phase swaps every tunable at once. A
 * hit reported by the Health component sets _damaged, and NextState consumes that flag to advance
 * the phase, or to pick Death on the last phase. Mythic difficulty changes several things: a
 * damage multiplier, an extra spikes attack, returning waves and flipped gravity.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using MoreMountains.Tools;
using NaughtyAttributes;
using UnityEngine;
using Random = UnityEngine.Random;

public class InfiniteSeaBossController : MonoBehaviour
{
    #region Inspector
    [HeaderAttribute("Common References")]
    [SerializeField]
    private Transform bossModel;

    [SerializeField]
    private Transform roomCenter, topLeftCorner, topRightCorner, botLeftCorner, botRightCorner;

    /// <summary>
    /// Spawn points for the spikes attack, one array per side. SpikesState picks a random entry
    /// from whichever side it rolls, so every array it can select must be non-empty.
    /// </summary>
    [SerializeField]
    private Transform[] leftSpikePositions;
    
    [SerializeField]
    private Transform[] rightSpikePositions;
    
    [SerializeField]
    private Transform[] botSpikePositions;
    
    [SerializeField]
    private Transform[] topSpikePositions;
    
    /// <summary>
    /// Indexed by the same side number SpikesState uses (0 left, 1 right, 2 bottom, 3 top), so it
    /// needs at least four entries. Entry n is where the boss stands while attacking from side n.
    /// </summary>
    [SerializeField]
    private Transform[] bossSpikePositions;

    [HeaderAttribute("SpikesFeedbacks")]
    [SerializeField]
    private MMFeedbacks startSpikesFeedbacks, endSpikesFeedbacks, attackSpikesFeedbacks;
    
    /// <summary>
    /// One entry per phase, walked in order by NextState. A hit during the last index leads to
    /// Death. KingDeath's percentage table covers indices 0 to 2 and falls back to 100 for any
    /// other index.
    /// </summary>
    [SerializeField]
    private PhaseConfig[] phasesConfig;
    
    [SerializeField]
    private GameObject spikesMythic;
    /// <summary>
    /// On Mythic difficulty, Start writes this into GameManager.enemyDamageMultiplier, and
    /// OnDestroy resets that multiplier to 1.
    /// </summary>
    [SerializeField]
    private int mythicDamageMultiplier = 2;
    
    [HeaderAttribute("Debug")]
    [SerializeField, DropdownAttribute("StatesValues")]
    private string forceState;

    /// <summary>
    /// Read with int.Parse in NextState, so it must hold one of the index strings from PhasesValues
    /// whenever forceState is valid.
    /// </summary>
    [SerializeField, DropdownAttribute("PhasesValues"), ShowIf("ValidState")]
    private string forcePhase;

    [System.Serializable]
    private class PhaseConfig
    {
        public WavesStateConfig wavesStateConfig;
        public ProjectilesStateConfig projectilesStateConfig;
        public IllusionsStateConfig illusionsStateConfig;
    }

    [System.Serializable]
    private class WavesStateConfig
    {
        [HeaderAttribute("Settings")]
        public float timeBeforeBossAppear;
        public float timeBeforeFirstWave;
        public int wavesAmount;
        public float wavesSpeed, timeBetweenWaves, timeBeforeBossDisappear;

        [HeaderAttribute("Prefabs")]
        public GameObject[] wavesPrefabs;
        
        [HeaderAttribute("References")]
        public Transform leftTopLimit, leftBopLimit, rightTopLimit, rightBopLimit, waveSpawnPoint;
        /// <summary>
        /// Spike rows that WavesState activates, slides in with local y tweens, and deactivates
        /// again after the last wave.
        /// </summary>
        public Transform bottomSpikes, topSpikes;
        
        [HeaderAttribute("Feedbacks")]
        public MMFeedbacks waveSpawnFeedbacks, waveAuraInstanceFeedbacks, readyToAttackFeedbacks, bossAppearFeedbacks, bossDisappearFeedbacks;
    }
    
    [System.Serializable]
    private class ProjectilesStateConfig
    {
        [HeaderAttribute("Settings")]
        public int amount;

        [MinMaxSlider(0, 50)]
        public float timeBeforeBossAppear;
        
        /// <summary>
        /// Each projectile's speed is drawn uniformly between x and y.
        /// </summary>
        public Vector2 speedRange;
        public float timeBeforeSpawn, timeBeforeStop, timeBeforeGoBoss, goBossDuration, timeBeforeBossDisappear;
        
        [HeaderAttribute("Prefabs")]
        public Rigidbody2D projectilePrefab;

        [HeaderAttribute("References")]
        public Transform bossPosition;
        
        [HeaderAttribute("Feedbacks")]
        public MMFeedbacks projectilesSpawnFeedbacks, projectilesEndFeedbacks, bossAppearFeedbacks, bossDisappearFeedbacks;
    }
    
    [System.Serializable]
    private class IllusionsStateConfig
    {
        [HeaderAttribute("Settings")]
        public float timeBeforeBossAppear;
        public float timeBeforeDisappear;

        [HeaderAttribute("Prefabs")]
        public GameObject illusionPrefab;
        
        [HeaderAttribute("References")]
        public Transform[] possiblesPositions;
        /// <summary>
        /// Decoy bosses placed on every possible position except the boss's own. IllusionsState
        /// uses one per remaining position, so it needs at least possiblesPositions.Length - 1
        /// entries. A decoy's OnHitZero counts as a fake hit.
        /// </summary>
        public Health[] fakesBosses;
        
        [HeaderAttribute("Feedbacks")]
        public MMFeedbacks bossAppearFeedbacks;
        public MMFeedbacks bossDisappearFeedbacks, clueFeedbacks, commonFeedbacks;
    }
    #endregion
    
    private Animator _animator;
    private CircleCollider2D _circleCollider2D;
    /// <summary>
    /// Cached entry of phasesConfig at _currentPhaseIndex. StatesLoop and NextState always update
    /// the two together.
    /// </summary>
    private PhaseConfig _currentPhase;
    private int _currentPhaseIndex;
    private State _currentState;
    /// <summary>
    /// The Health hit callback raises _damaged, and IllusionsState and NextState read it.
    /// _fakeDamaged is raised when a decoy reports OnHitZero and only ends the illusions wait.
    /// </summary>
    private bool _damaged, _fakeDamaged;
    private Health _health;
    /// <summary>
    /// Animator parameter names are hashed once here, so setting parameters later avoids hashing
    /// strings on every call.
    /// </summary>
    private static readonly int AnimatorStatus = Animator.StringToHash("status");
    private static readonly int AnimatorHurt = Animator.StringToHash("Hurt");
    private static readonly int AnimatorFakeHurt = Animator.StringToHash("FakeHurt");
    private static readonly int AnimatorClue = Animator.StringToHash("Clue");
    
    private static readonly int AnimatorHurtFake1 = Animator.StringToHash("FakeHurt1");
    private static readonly int AnimatorClueFake1 = Animator.StringToHash("FakeClue1");
    private static readonly int AnimatorHurtFake2 = Animator.StringToHash("FakeHurt2");
    private static readonly int AnimatorClueFake2 = Animator.StringToHash("FakeClue2");
    private static readonly int AnimatorHurtFake3 = Animator.StringToHash("FakeHurt3");
    private static readonly int AnimatorClueFake3 = Animator.StringToHash("FakeClue3");
    
    private static readonly int AnimatorAreaColor = Animator.StringToHash("statusAreaColor");
    private static readonly int AnimatorShieldHit = Animator.StringToHash("ShieldHit");
    private static readonly int AnimatorShield = Animator.StringToHash("Shield");
    private static readonly int AnimatorRoomActive = Animator.StringToHash("RoomActive");
    
    #region UNITY_CALLS
    private void Awake()
    {
        _circleCollider2D = GetComponent<CircleCollider2D>();
        // Searched from this object upward, so the Animator that every state drives may sit on a
        // parent.
        _animator = GetComponentInParent<Animator>();
        _health = GetComponent<Health>();
        // KingDeath is only subscribed in boss-rush scenes.
        if (LevelManager.Instance.IsBossRushScene)
        {
            KingVariables._health.OnDeath += KingDeath;
        }
    }

    private void Start()
    {
        // Any damage hit marks the real boss as damaged. NextState uses this flag to move the
        // fight to the next phase.
        _health.OnHitDamage += (receiver, instigator, damage, duration, invincibilityDuration) =>
        {
            _damaged = true;
        };

        if (PersistentSingleton<GameManager>.Instance.BossDifficulty == BossDifficulty.Mythic)
        {
            PersistentSingleton<GameManager>.Instance.enemyDamageMultiplier = mythicDamageMultiplier;
        }
    }
    
    /// <summary>
    /// Reports how much of the boss was left when the king dies in boss rush. The phase index is
    /// mapped to a percentage; for example, dying in phase index 1, after one successful hit, sends
    /// 66.66.
    /// </summary>
    private void KingDeath()
    {
        // Nothing is reported while the king still has health above zero.
        if (KingVariables._health.CurrentHealth > 0)
        {
            return;
        }
        float BossHealthEditable;
        switch (_currentPhaseIndex)
        {
            case 0:
                BossHealthEditable = 100f;
                break;
            case 1:
                BossHealthEditable = 66.66f;
                break;
            case 2:
                BossHealthEditable = 33.33f;
                break;
            default:
                BossHealthEditable = 100f;
                break;
        }
        
        Debug.Log("BOSS PERCENT: " + BossHealthEditable);
        
        BossRushManager.Instance.KingDefeated(BossHealthEditable);
    }
    
    private void OnDestroy()
    {
        // The handler is removed whether or not Awake subscribed it. Removing a handler that was
        // never added leaves a C# event unchanged.
        if (KingVariables._health != null)
        {
            KingVariables._health.OnDeath -= KingDeath;
        }
        
        // Undoes the multiplier set in Start. GameManager is a persistent singleton, so the value
        // would otherwise carry past this boss.
        if (PersistentSingleton<GameManager>.Instance.BossDifficulty == BossDifficulty.Mythic)
        {
            PersistentSingleton<GameManager>.Instance.enemyDamageMultiplier = 1;
        }
    }
    #endregion
    
    #region STATES
    /// <summary>
    /// Enables the collider, but SpawnState disables it again before its first wait, because
    /// StartCoroutine runs a coroutine synchronously up to its first yield.
    /// </summary>
    public void StartBoss()
    {
        _circleCollider2D.enabled = true;
        StartCoroutine(StatesLoop());
    }

    /// <summary>
    /// Runs one state coroutine at a time and waits for it, since yielding on StartCoroutine
    /// suspends until the nested coroutine ends. The active and alive checks run only after a whole
    /// state has finished, so losing health mid-state does not cut the current attack short.
    /// </summary>
    private IEnumerator StatesLoop()
    {
        // The intro always uses the phase at the current index (0 on a fresh start) and is not
        // chosen through NextState.
        _currentPhase = phasesConfig[_currentPhaseIndex];
        _currentState = State.Spawn;
        yield return StartCoroutine(SpawnState());
        
        do
        {
            _currentState = NextState();
            switch (_currentState)
            {
                case State.Spawn:
                    yield return StartCoroutine(SpawnState());
                    break;
                case State.Waves:
                    yield return StartCoroutine(WavesState());
                    break;
                case State.Spikes:
                    yield return StartCoroutine(SpikesState());
                    break;
                case State.Projectiles:
                    yield return StartCoroutine(ProjectilesState());
                    break;
                case State.Illusions:
                    yield return StartCoroutine(IllusionsState());
                    break;
                case State.Death:
                    yield return StartCoroutine(DeathState());
                    break;
            }
        } while (isActiveAndEnabled && _health.IsAlive);
    }

    /// <summary>
    /// Intro sequence lasting 12.5 seconds in total (8.5 + 3.5 + 0.5). It also makes the level
    /// reload on player death and blocks the dark portal; DeathState reverts both.
    /// </summary>
    private IEnumerator SpawnState()
    {
        _animator.SetBool(AnimatorRoomActive, true); 
        
        _animator.SetInteger(AnimatorStatus, 0);

        _circleCollider2D.enabled = false;

        LevelManager.Instance.ReloadLevelOnPlayerDeath = true;
        LevelManager.Instance.DarkPortalAllowed = false;

        yield return new WaitForSeconds(8.5f);

        _animator.SetBool(AnimatorShield, true);
        
        yield return new WaitForSeconds(3.5f);

        _animator.SetBool(AnimatorShield, false);
        yield return new WaitForSeconds(0.5f);
    }

    private IEnumerator WavesState()
    {
        _circleCollider2D.enabled = false;

        _currentPhase.wavesStateConfig.bottomSpikes.gameObject.SetActive(true);
        _currentPhase.wavesStateConfig.topSpikes.gameObject.SetActive(true);

        // The spike sequence is not awaited, so the rows close in over about 2.45 seconds (1 + 0.7
        // + 0.75) while the first wave is already being scheduled.
        startSpikesFeedbacks?.PlayFeedbacks();
        var closeSeaSpikesSequence = DOTween.Sequence();
        closeSeaSpikesSequence.Append(_currentPhase.wavesStateConfig.bottomSpikes.DOLocalMoveY(-13.5f, 1f));
        closeSeaSpikesSequence.Join(_currentPhase.wavesStateConfig.topSpikes.DOLocalMoveY(17.24f, 1f));
        
        closeSeaSpikesSequence.AppendInterval(0.7f);
        closeSeaSpikesSequence.Append(_currentPhase.wavesStateConfig.bottomSpikes.DOLocalMoveY(-12.85f, 0.75f));
        closeSeaSpikesSequence.Join(_currentPhase.wavesStateConfig.topSpikes.DOLocalMoveY(16.32f, 0.75f));
        
        for (int i = 0; i < _currentPhase.wavesStateConfig.wavesAmount; i++)
        {
            bool bossInLeftSide;
            Vector3 topLimit, botLimit;
            // The boss appears on the side opposite the king. If the king is left of roomCenter,
            // the boss uses the right limits, its model is not flipped, and the wave later travels
            // left.
            if (KingVariables._theKing.transform.position.x < roomCenter.position.x)
            {
                bossInLeftSide = false;
                topLimit = _currentPhase.wavesStateConfig.rightTopLimit.position;
                botLimit = _currentPhase.wavesStateConfig.rightBopLimit.position;
                bossModel.localScale = new Vector3(1f,1,1);
            }
            else
            {
                bossInLeftSide = true;
                topLimit = _currentPhase.wavesStateConfig.leftTopLimit.position;
                botLimit = _currentPhase.wavesStateConfig.leftBopLimit.position;
                bossModel.localScale = new Vector3(-1f,1,1);
            }
            
            // The int overload of Random.Range excludes its upper bound, so any prefab index can
            // be picked. The array must be non-empty.
            GameObject wavePrefab = _currentPhase.wavesStateConfig.wavesPrefabs[Random.Range(0, _currentPhase.wavesStateConfig.wavesPrefabs.Length)];
            Vector3 chosenPosition = new Vector3();
            
            SpriteRenderer spriteRenderer = wavePrefab.GetComponentInChildren<SpriteRenderer>();
            if (spriteRenderer)
            {
                // Shrinks the vertical range so the wave sprite stays inside the limits. A sprite
                // 6 units tall with a 2-unit collider gives an offset of 2, so the boss y is
                // lerped between top - 2 and bottom + 2.
                Vector3 localOffset = new Vector3(0f, spriteRenderer.bounds.size.y / 2f - _circleCollider2D.bounds.size.y / 2f);
                chosenPosition = Vector3.Lerp(topLimit - localOffset, botLimit + localOffset, Random.value);
            }
            else
            {
                chosenPosition = Vector3.Lerp(topLimit, botLimit, Random.value);
            }
            
            transform.position = chosenPosition; 
            yield return new WaitForSeconds(_currentPhase.wavesStateConfig.timeBeforeBossAppear);
            // The first wave adds a wind-up of 0.2 + 0.2 + (timeBeforeFirstWave - 0.4) + 0.15. The
            // wave therefore spawns timeBeforeFirstWave + 0.15 seconds after the boss is placed;
            // later waves wait only 0.15.
            if (i == 0)
            {
                yield return new WaitForSeconds(0.2f);
                _animator.SetInteger(AnimatorStatus, 1);
                _animator.SetBool(AnimatorShield, true);
                yield return new WaitForSeconds(0.2f);
                _currentPhase.wavesStateConfig.readyToAttackFeedbacks?.PlayFeedbacks();
                _animator.SetInteger(AnimatorStatus, 4);
                yield return new WaitForSeconds(_currentPhase.wavesStateConfig.timeBeforeFirstWave - 0.4f);
                _currentPhase.wavesStateConfig.bossAppearFeedbacks?.PlayFeedbacks();
                yield return new WaitForSeconds(0.15f);
            }
            else
            {
                _animator.SetInteger(AnimatorStatus, 4);
                _animator.SetBool(AnimatorShield, true);
                yield return new WaitForSeconds(0.15f);
            }

            // Waves spawn at the fixed waveSpawnPoint, not at the boss. Only the boss's x is used
            // below, as the reference for travel distance.
            GameObject wave = Instantiate(wavePrefab, _currentPhase.wavesStateConfig.waveSpawnPoint.position, Quaternion.identity);
            if (_currentPhase.wavesStateConfig.waveAuraInstanceFeedbacks)
            {
                Instantiate(_currentPhase.wavesStateConfig.waveAuraInstanceFeedbacks, wave.transform);
            }
            
            // Mirrored for waves that travel left, which happens when the boss is on the right
            // side.
            if (!bossInLeftSide)
            {
                wave.transform.localScale = new Vector3(-1, 1, 1);
            }
            
            float startPosition = transform.position.x;
            // The travel target is measured from the boss's x, not the wave's: a boss at x = 10 on
            // the left sends the wave to x = 63. SetSpeedBased makes wavesSpeed a rate in units
            // per second rather than a duration.
            int units = bossInLeftSide ? 53 : -53;
            wave.transform.DOMoveX(startPosition + units, _currentPhase.wavesStateConfig.wavesSpeed).SetEase(Ease.Linear).SetSpeedBased().OnComplete(() =>
            {
                // On Mythic the wave flips and then tweens to the boss's x minus the same offset
                // before being destroyed. In the example above, it goes from 63 to -43.
                if (PersistentSingleton<GameManager>.Instance.BossDifficulty == BossDifficulty.Mythic)
                {
                    Vector3 flipVector3 = wave.transform.localScale;
                    flipVector3.x *= -1f;
                    wave.transform.localScale = flipVector3;
                   wave.transform.DOMoveX(startPosition + -units, _currentPhase.wavesStateConfig.wavesSpeed).SetEase(Ease.Linear).SetSpeedBased().OnComplete(() =>
                    {
                        Destroy(wave);
                    }); 
                }
                else
                {
                    Destroy(wave);
                }
            });
            
            _currentPhase.wavesStateConfig.waveSpawnFeedbacks?.PlayFeedbacks();
            yield return new WaitForSeconds(0.15f);
            _animator.SetInteger(AnimatorStatus, 5);
            _animator.SetBool(AnimatorShield, false);
            yield return new WaitForSeconds(0.15f);
            _currentPhase.wavesStateConfig.bossDisappearFeedbacks?.PlayFeedbacks();
            // This pause also follows the last wave, before the spike rows retract.
            yield return new WaitForSeconds(_currentPhase.wavesStateConfig.timeBetweenWaves);
        }

        // Only the bottom tween is awaited. Both tweens last 1.75 seconds, so the top row has also
        // arrived when both rows are hidden.
        Tween farSeaSpikesTween = _currentPhase.wavesStateConfig.bottomSpikes.DOLocalMoveY(-15f, 1.75f);
        endSpikesFeedbacks?.PlayFeedbacks();
        _currentPhase.wavesStateConfig.topSpikes.DOLocalMoveY(18.36f, 1.75f);
        
        yield return farSeaSpikesTween.WaitForCompletion();
        _currentPhase.wavesStateConfig.bottomSpikes.gameObject.SetActive(false);
        _currentPhase.wavesStateConfig.topSpikes.gameObject.SetActive(false);
    }

    /// <summary>
    /// Mythic-only attack; NextState routes here only on Mythic or through forceState. It fires
    /// four volleys from random sides, never the same side twice in a row, and reuses the waves
    /// config's feedbacks and first-wave timing. Each later volley takes 3.15 seconds (1 + 0.15 +
    /// 2).
    /// </summary>
    private IEnumerator SpikesState()
    {
        yield return new WaitForSeconds(3);

        Transform[] selectedSide = new Transform[0];
        int lastRand = -1;

        for (int i = 0; i < 4; i++)
        {
            int rand;

            // Re-rolls until the side differs from the previous one.
            do
            {
                rand = Random.Range(0, 4);
            } while (rand == lastRand);

            lastRand = rand;

            // Side index: 0 left, 1 right, 2 bottom, 3 top. The same index flips or rotates the
            // model and selects the entry in bossSpikePositions.
            switch (lastRand)
            {
                case 0:
                    selectedSide = leftSpikePositions;
                    bossModel.localScale = new Vector3(-1,1,1);
                    bossModel.rotation = Quaternion.identity;
                    break;
                case 1:
                    selectedSide = rightSpikePositions;
                    bossModel.localScale = new Vector3(1,1,1);
                    bossModel.rotation = Quaternion.identity;
                    break;
                case 2:
                    selectedSide = botSpikePositions;
                    bossModel.localScale = new Vector3(1,1,1);
                    bossModel.rotation = Quaternion.AngleAxis(-90f, Vector3.forward);
                    break;
                case 3:
                    selectedSide = topSpikePositions;
                    bossModel.localScale = new Vector3(1,1,1);
                    bossModel.rotation = Quaternion.AngleAxis(90f, Vector3.forward);
                    break;
            }
        
            transform.position = bossSpikePositions[lastRand].position;
            yield return new WaitForSeconds(1f);
            if (i == 0)
            {
                yield return new WaitForSeconds(0.2f);
                _animator.SetInteger(AnimatorStatus, 1);
                _animator.SetBool(AnimatorShield, true);
                yield return new WaitForSeconds(0.2f);
                _currentPhase.wavesStateConfig.readyToAttackFeedbacks?.PlayFeedbacks();
                _animator.SetInteger(AnimatorStatus, 4);
                yield return new WaitForSeconds(_currentPhase.wavesStateConfig.timeBeforeFirstWave - 0.4f);
                _currentPhase.wavesStateConfig.bossAppearFeedbacks?.PlayFeedbacks();
                yield return new WaitForSeconds(0.15f);
            }
            else
            {
                _animator.SetInteger(AnimatorStatus, 4);
                _animator.SetBool(AnimatorShield, true);
                _currentPhase.wavesStateConfig.bossAppearFeedbacks.Play(true);
                yield return new WaitForSeconds(0.15f);
            }

            // Bottom and top volleys (index above 1) are spawned rotated 90 degrees, unlike the
            // horizontal ones.
            GameObject spikes = Instantiate(spikesMythic, selectedSide[Random.Range(0, selectedSide.Length)].position, (lastRand > 1) ? Quaternion.AngleAxis(90, Vector3.forward) : Quaternion.identity);

            Vector3 spikesStart = spikes.transform.position;
            
            // Horizontal volleys cross 65 units and vertical ones cross 40 units, each in 4
            // seconds at a linear pace, and then destroy themselves. The loop waits only 2
            // seconds, so consecutive volleys overlap on screen.
            switch (lastRand)
            {
                case 0:
                    spikes.transform.DOMoveX(spikesStart.x + 65, 4f).SetEase(Ease.Linear).OnComplete(() =>
                    {
                        Destroy(spikes);
                    });
                    break;
                case 1:
                    spikes.transform.DOMoveX(spikesStart.x - 65, 4f).SetEase(Ease.Linear).OnComplete(() =>
                    {
                        Destroy(spikes);
                    });
                    break;
                case 2:
                    spikes.transform.DOMoveY(spikesStart.y + 40, 4f).SetEase(Ease.Linear).OnComplete(() =>
                    {
                        Destroy(spikes);
                    });
                    break;
                case 3:
                    spikes.transform.DOMoveY(spikesStart.y - 40, 4f).SetEase(Ease.Linear).OnComplete(() =>
                    {
                        Destroy(spikes);
                    });
                    break;
            }
            
            yield return new WaitForSeconds(2f);
        }

        // Resets the model's flip and rotation, so later states start from the default
        // orientation.
        _animator.SetInteger(AnimatorStatus, 5);
        _animator.SetBool(AnimatorShield, false);
        bossModel.localScale = new Vector3(1,1,1);
        bossModel.rotation = Quaternion.identity;
        yield return null;
    }
    
    private IEnumerator ProjectilesState()
    {
        yield return new WaitForSeconds(_currentPhase.projectilesStateConfig.timeBeforeBossAppear);

        // For the rest of the attack, no collisions occur between the Enemies and
        // PlayerProjectiles layers; they are restored near the end. The switch applies to every
        // object on those layers, not just to this boss.
        Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer("Enemies"), LayerMask.NameToLayer("PlayerProjectiles"));
        
        transform.position = _currentPhase.projectilesStateConfig.bossPosition.position;
        _circleCollider2D.enabled = false; 
        _currentPhase.projectilesStateConfig.bossAppearFeedbacks?.PlayFeedbacks();
        _animator.SetInteger(AnimatorStatus, 1);
        _animator.SetBool(AnimatorShield, true);
        yield return new WaitForSeconds(0.5f);
        _animator.SetInteger(AnimatorStatus, 3);
        yield return new WaitForSeconds(2.8f);
        _animator.SetBool(AnimatorShield, false);
        if (PersistentSingleton<GameManager>.Instance.BossDifficulty == BossDifficulty.Mythic)
        {
            // On Mythic, the king's gravity angle is set to -180 for the projectile attack and
            // returned to 0 after the projectiles have been recalled.
            KingVariables._characterGravity.SetGravityAngle(-180f);
        }
        yield return new WaitForSeconds(.25f);

        // Projectiles are spaced evenly on a circle of radius 3 around the boss; with amount 8 the
        // step is 45 degrees. With an amount of 0 the step is infinite, but the loop body never
        // runs.
        float angleBetweenProjectiles = 360f / _currentPhase.projectilesStateConfig.amount;
        
        List<Rigidbody2D> projectiles = new List<Rigidbody2D>();
        
        for (int i = 0; i < _currentPhase.projectilesStateConfig.amount; i++)
        {
            float spawnAngle = angleBetweenProjectiles * i;
            
            Vector3 spawnDirection = Quaternion.AngleAxis(spawnAngle, Vector3.forward) * (Vector3.right * 3);
            
            Rigidbody2D projectile = Instantiate(_currentPhase.projectilesStateConfig.projectilePrefab, transform.position + spawnDirection, Quaternion.identity);
            float randomSpeed = Random.Range(_currentPhase.projectilesStateConfig.speedRange.x, _currentPhase.projectilesStateConfig.speedRange.y);
            
            // Projectiles whose angle is a multiple of 90 degrees (0 included) have their velocity
            // turned by half a step. With amount 8, those at 0, 90, 180 and 270 fly at 22.5,
            // 112.5, 202.5 and 292.5 degrees, while the rest fly straight outward.
            if (Mathf.Approximately(spawnAngle, 0) || Mathf.Approximately(spawnAngle % 90f, 0))
            {
                projectile.velocity = Quaternion.AngleAxis(angleBetweenProjectiles / 2, Vector3.forward) * spawnDirection.normalized * randomSpeed;
            }
            else
            {
                projectile.velocity = spawnDirection.normalized * randomSpeed;
            }
            
            // Kept in a list so the same projectiles can be frozen and then recalled to the boss
            // below.
            projectiles.Add(projectile);
        }

        _currentPhase.projectilesStateConfig.projectilesSpawnFeedbacks?.PlayFeedbacks();

        yield return new WaitForSeconds(_currentPhase.projectilesStateConfig.timeBeforeStop);

        // Stops the appear feedbacks that were played at the start of this state.
        _currentPhase.projectilesStateConfig.bossAppearFeedbacks?.StopFeedbacks();
        
        foreach (Rigidbody2D projectile in projectiles)
        {
            projectile.velocity = Vector2.zero;
        }
        
        _currentPhase.projectilesStateConfig.projectilesEndFeedbacks?.PlayFeedbacks();
        yield return new WaitForSeconds(_currentPhase.projectilesStateConfig.timeBeforeGoBoss);
        
        foreach (Rigidbody2D projectile in projectiles)
        {
            // Each projectile is tweened back to bossPosition over goBossDuration and destroyed on
            // arrival. The wait below matches that duration, so the state continues once they are
            // gone.
            projectile.DOMove(_currentPhase.projectilesStateConfig.bossPosition.position, _currentPhase.projectilesStateConfig.goBossDuration).SetEase(Ease.Linear).OnComplete(() =>
            {
                Destroy(projectile.gameObject);
            });
        }
        
        yield return new WaitForSeconds(_currentPhase.projectilesStateConfig.goBossDuration);

        if (PersistentSingleton<GameManager>.Instance.BossDifficulty == BossDifficulty.Mythic)
        {
            KingVariables._characterGravity.SetGravityAngle(0f);
        }
        
        _animator.SetInteger(AnimatorStatus, 0);
        _animator.SetBool(AnimatorShield, true);
        
        _currentPhase.projectilesStateConfig.bossDisappearFeedbacks?.PlayFeedbacks();
        yield return new WaitForSeconds(1.875f);
        _animator.SetBool(AnimatorShield, false);
        Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer("Enemies"), LayerMask.NameToLayer("PlayerProjectiles"), false);
        yield return new WaitForSeconds(.455f);
    }

    /// <summary>
    /// Hides the boss among decoys: the boss takes one random entry of possiblesPositions and
    /// decoys fill the others. The state then waits for a real hit, a decoy hit or a timeout. Only
    /// a real hit leaves _damaged set, which NextState uses to advance the phase.
    /// </summary>
    private IEnumerator IllusionsState()
    {
        yield return new WaitForSeconds(_currentPhase.illusionsStateConfig.timeBeforeBossAppear);

        foreach (Health health in _currentPhase.illusionsStateConfig.fakesBosses)
        {
            System.Delegate.RemoveAll(health.OnHitZero, health.OnHitZero);
            health.OnHitZero += ()=>
            {
                _fakeDamaged = true;
            };
        }
        
        // Index of the real boss's position. j counts decoys separately, so exactly one decoy is
        // used per remaining position: with 4 positions and randPosIndex 2, positions 0, 1 and 3
        // receive decoys 0, 1 and 2.
        int randPosIndex = Random.Range(0, _currentPhase.illusionsStateConfig.possiblesPositions.Length);
        int j = 0;
        for (int i = 0; i < _currentPhase.illusionsStateConfig.possiblesPositions.Length; i++)
        {
            Transform pos = _currentPhase.illusionsStateConfig.possiblesPositions[i];
            
            if (i == randPosIndex)
            {
                transform.position = pos.position;
                // Right of center keeps the default scale and left of center mirrors it, the same
                // rule applied to the decoys below.
                bossModel.localScale = transform.position.x > roomCenter.position.x ? new Vector3(1,1,1) : new Vector3(-1,1,1);
                continue;
            }
            
            Transform fakeBoss =_currentPhase.illusionsStateConfig.fakesBosses[j++].transform;
            fakeBoss.position = pos.position;
            fakeBoss.localScale = fakeBoss.position.x > roomCenter.position.x ? new Vector3(1,1,1) : new Vector3(-1,1,1);
        }

        _currentPhase.illusionsStateConfig.bossAppearFeedbacks?.PlayFeedbacks();
        
        _animator.SetInteger(AnimatorStatus, 2);
        yield return new WaitForSeconds(.5f);

        // This is where the class makes the boss vulnerable and enables its collider; both are
        // switched off again as soon as the wait ends.
        _health.Invulnerable = false;
        _circleCollider2D.enabled = true;
        
        // Both flags are cleared just before the wait, so a hit flagged in an earlier state cannot
        // end it at once.
        _damaged = false;
        _fakeDamaged = false;
        // Ends on the first real hit, the first decoy hit, or after timeBeforeDisappear seconds.
        float maxTime = Time.time + _currentPhase.illusionsStateConfig.timeBeforeDisappear;
        yield return new WaitWhile(() => !_damaged && !_fakeDamaged && Time.time < maxTime);

        _health.Invulnerable = true;
        _circleCollider2D.enabled = false;
        
        // Only _damaged is tested here, so FakeHurt plays both for a decoy hit and for a timeout.
        _animator.SetTrigger(_damaged ? AnimatorHurt : AnimatorFakeHurt);
        _animator.SetTrigger(AnimatorHurtFake1);
        _animator.SetTrigger(AnimatorHurtFake2);
        _animator.SetTrigger(AnimatorHurtFake3);

        if (!_damaged)
        {
            _currentPhase.illusionsStateConfig.bossDisappearFeedbacks?.PlayFeedbacks();
        }

        yield return new WaitForSeconds(.5f);
        _animator.SetInteger(AnimatorStatus, 0);
        yield return new WaitForSeconds(.6f);
    }

    /// <summary>
    /// Outside boss rush, passes 8 to saveBossDefeated; in boss rush, it freezes the king and
    /// reports the defeat to BossRushManager instead. It then restores the level flags set by
    /// SpawnState and plays 6.8 seconds of death animation before killing the Health.
    /// </summary>
    private IEnumerator DeathState()
    {
        if (!LevelManager.Instance.IsBossRushScene)
        {
            ProgressController.Progress.saveBossDefeated(8);
        }

        if (LevelManager.Instance.IsBossRushScene)
        {
            FreezeKingScript.FreezeKingStatic();
            BossRushManager.Instance.BossDefeated(5f);
        }

        LevelManager.Instance.ReloadLevelOnPlayerDeath = false;
        LevelManager.Instance.DarkPortalAllowed = true;
        
        // Moves the boss back to its parent's origin for the death animation.
        transform.localPosition = Vector3.zero;
        
        _animator.SetInteger(AnimatorStatus, 1);
        yield return new WaitForSeconds(.5f);
        _animator.SetInteger(AnimatorStatus, 6);
        yield return new WaitForSeconds(6.3f);

        _health.Kill();
    }
    
    /// <summary>
    /// Chooses the state that follows the one just finished. A forced debug state wins first.
    /// Otherwise a hit advances the phase, or returns Death on the last phase, and then the fixed
    /// cycle Waves, Spikes (Mythic only), Projectiles, Illusions, Waves is followed. With three
    /// phases, a hit in phase index 2 returns Death.
    /// </summary>
    private State NextState()
    {
        // The forced path skips damage handling and clears both hit flags, so while forcing is
        // active the phase never advances by itself.
        if (System.Enum.TryParse(forceState, out State force))
        {
            _damaged = false;
            _fakeDamaged = false;
            _currentPhaseIndex = int.Parse(forcePhase);
            _currentPhase = phasesConfig[_currentPhaseIndex];
            return force;
        }

        // A phase change keeps the cycle position: after a successful hit during Illusions, the
        // next state is Waves in the new phase.
        if (_damaged)
        {
            _damaged = false;
            if (_currentPhaseIndex == phasesConfig.Length - 1)
            {
                return State.Death;
            }

            _currentPhaseIndex++;
            _currentPhase = phasesConfig[_currentPhaseIndex];
        }

        switch (_currentState)
        {
            case State.Spawn:
                return State.Waves;
            case State.Waves:
                return PersistentSingleton<GameManager>.Instance.BossDifficulty == BossDifficulty.Mythic ? State.Spikes : State.Projectiles;
            case State.Spikes:
                return State.Projectiles;
            case State.Projectiles:
                return State.Illusions;
            case State.Illusions:
                return State.Waves;
            // Death, or any other state, falls back to Waves.
            default:
                return State.Waves;
        }
    }

    /// <summary>
    /// Dropdown source for forceState. The extra first entry fails Enum.TryParse, which turns
    /// forcing off.
    /// </summary>
    private List<string> StatesValues()
    {
        List<string> list = System.Enum.GetNames(typeof(State)).ToList();
        list.Insert(0, "--NONE--");
        return list;
    }

    /// <summary>
    /// Dropdown source for forcePhase: each phase's index as a string, such as "0", "1" and "2" for
    /// three phases, which int.Parse reads back in NextState.
    /// </summary>
    private List<string> PhasesValues()
    {
        return phasesConfig.Select((config, i) => $"{i}").ToList();
    }
    
    /// <summary>
    /// ShowIf condition, so forcePhase appears only once forceState names a real state.
    /// </summary>
    private bool ValidState()
    {
        return System.Enum.TryParse(forceState, out State _);
    }
    
    /// <summary>
    /// The debug dropdown stores state names, not numbers, so the serialized forceState string does
    /// not depend on the order of these members.
    /// </summary>
    private enum State
    {
        Spawn,
        Waves,
        Projectiles,
        Illusions,
        Death,
        Spikes
    }
    #endregion
}
