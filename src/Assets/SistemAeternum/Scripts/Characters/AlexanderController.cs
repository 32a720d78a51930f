/*
 * Drives a two-phase boss as a chain of coroutines, one per State value; each state sets its
 * animator status, waits, spawns its attacks and then calls Decide to start the next one. In phase
 * one the boss alternates Idle with a random Clap, Punch or Platform attack until OnHit has
 * counted hitsForSwitch hits. FallDown then switches to phase two, which alternates FallIdle with
 * Grenade, Mine or Laser until statesForSwitch of them have run, and StandUp returns to phase one.
 * Health events feed hit counts and invulnerability into this loop, and OnDeath makes the next
 * Decide end it.
 */
using System.Collections;
using System.Collections.Generic;
using Com.LuisPedroFonseca.ProCamera2D;
using MoreMountains.CorgiEngine;
using MoreMountains.Tools;
using Rewired;
using UnityEngine;
using Random = UnityEngine.Random;

public class AlexanderController : MonoBehaviour
{
    /// <summary>
    /// Only one state runs at a time; _currentState is set as the first step of its coroutine and
    /// is read by Update, OnHit and InvulnerableEndOfState.
    /// </summary>
    private enum State
    {
        Spawn,
        Idle,
        Clap,
        Punch,
        Platform,
        FallDown,
        FallIdle,
        Grenade,
        Mine,
        Laser,
        StandUp,
        Dead
    }

    /// <summary>
    /// FallDown clears this and StandUp sets it again; OnHit counts hits only while it is true.
    /// </summary>
    private bool _firstPhase = true;

    /// <summary>
    /// Hashed once so animator calls skip string lookups; Platform, Grenade and Mine set the smoke
    /// bool to true.
    /// </summary>
    private static readonly int AnimatorStatus = Animator.StringToHash("status");
    private static readonly int AnimatorSmoke = Animator.StringToHash("smoke");

    [Header("Idle State")]
    [SerializeField]
    private float idleStateDuration;

    [Header("Clap State")]
    [SerializeField]
    private Transform clapInstantiatePoint;

    [SerializeField]
    private GameObject clapPrefab;

    [Header("Punch State")]
    [SerializeField]
    private float punchAimDuration;

    [SerializeField]
    private int punchAmount;

    [SerializeField]
    private Transform punchInstantiatePoint;

    [SerializeField]
    private GameObject punchPrefab;

    [Header("Platform State")]
    [SerializeField]
    private float platformStateDuration;

    [SerializeField]
    private Transform platformEnemiesSpawnPoint;

    [SerializeField]
    private List<Transform> platformEnemiesPoints;

    [SerializeField]
    private CorgiController platformEnemyPrefab;

    [Header("FallIdle State")]
    [SerializeField]
    private float fallIdleStateDuration;

    [Header("Grenade State")]
    [SerializeField]
    private float grenadeStateDuration;

    [SerializeField]
    private int grenadesAmount;

    [SerializeField]
    private float grenadesAngleMin;

    [SerializeField]
    private float grenadesAngleMax;

    [SerializeField]
    private float grenadesForceMin;

    [SerializeField]
    private float grenadesForceMax;

    [SerializeField]
    private Transform grenadesInstantiatePoint;

    [SerializeField]
    private AlexanderGrenadeController grenadePrefab;

    [Header("Mine State")]
    [SerializeField]
    private float mineStateDuration;

    [SerializeField]
    private int minesAmount;

    [SerializeField]
    private float minesAngleMin;

    [SerializeField]
    private float minesAngleMax;

    [SerializeField]
    private float minesForceMin;

    [SerializeField]
    private float minesForceMax;

    [SerializeField]
    private Transform minesInstantiatePoint;

    [SerializeField]
    private AlexanderMineController minePrefab;

    [Header("Laser State")]
    [SerializeField]
    private float laserStateDuration;

    [Header("Phase 1 Config")]
    [SerializeField]
    private int hitsForSwitch;

    [Header("Phase 2 Config")]
    [SerializeField]
    private int statesForSwitch;

    private Animator _animator;
    private Health _health;
    /// <summary>
    /// Last value returned by NextState (1 to 3, or 0 before the first pick). Both phases share it,
    /// so the first phase-two attack can't have the same number as the last phase-one attack.
    /// </summary>
    private int _lastState;
    private State _currentState;
    private Coroutine _currentCoroutineState;
    /// <summary>
    /// Reaching hitsForSwitch sends the boss to FallDown, which resets this to zero.
    /// </summary>
    private int _hitsCount;
    /// <summary>
    /// Counts phase-two attacks started; StandUp resets it.
    /// </summary>
    private int _statesCount;
    /// <summary>
    /// Set by ClosePlatform after platformStateDuration, or by a phase-one hit during Platform;
    /// either one ends Platform's wait.
    /// </summary>
    private bool _readyToClosePlatforms;
    /// <summary>
    /// Alternates the mirroring of successive punches and keeps its value between Punch runs.
    /// </summary>
    private bool _flipPunch;

    private void Awake()
    {
        _animator = GetComponent<Animator>();
        _health = GetComponent<Health>();
    }

    // Start is called before the first frame update
    private void Start()
    {
        _health.OnHit += OnHit;
        _health.OnDeath += OnDeath;

        // Spawn plays status 1 and then calls Decide, which starts Idle.
        _currentCoroutineState = StartCoroutine(Spawn());
    }

    private void Update()
    {
        // During Punch the spawn point follows KingVariables._theKing on x only, so punches
        // parented to it track that target horizontally while they aim.
        if (_currentState == State.Punch)
        {
            var position = punchInstantiatePoint.position;
            position.x = KingVariables._theKing.transform.position.x;
            punchInstantiatePoint.position = position;
        }
    }

    /// <summary>
    /// Starts the next state from the phase flag, the counters and the state that just ended. Phase
    /// one goes to Idle after any non-Idle state and picks an attack after Idle; phase two does the
    /// same with FallIdle. The switch checks come first, so with statesForSwitch 2 the run is
    /// FallDown, FallIdle, attack, FallIdle, attack, StandUp, with no FallIdle before StandUp.
    /// </summary>
    private void Decide()
    {
        // After OnDeath no new state starts: the running state finishes and the chain ends here.
        if (_currentState == State.Dead) return;

        if (_firstPhase)
        {
            if (_hitsCount < hitsForSwitch)
            {
                if (_currentState == State.Idle)
                {
                    switch (NextState())
                    {
                        case 1:
                            _currentCoroutineState = StartCoroutine(Clap());
                            break;
                        case 2:
                            _currentCoroutineState = StartCoroutine(Punch());
                            break;
                        case 3:
                            _currentCoroutineState = StartCoroutine(Platform());
                            break;
                    }
                }
                else
                {
                    _currentCoroutineState = StartCoroutine(Idle());
                }
            }
            else
            {
                _currentCoroutineState = StartCoroutine(FallDown());
            }
        }
        else
        {
            if (_statesCount < statesForSwitch)
            {
                if (_currentState == State.FallIdle)
                {
                    switch (NextState())
                    {
                        case 1:
                            _currentCoroutineState = StartCoroutine(Grenade());
                            break;
                        case 2:
                            _currentCoroutineState = StartCoroutine(Mine());
                            break;
                        case 3:
                            _currentCoroutineState = StartCoroutine(Laser());
                            break;
                    }

                    // Counted when the attack starts, so the switch to StandUp happens at the
                    // Decide that follows the last allowed attack.
                    _statesCount++;
                }
                else
                {
                    _currentCoroutineState = StartCoroutine(FallIdle());
                }
            }
            else
            {
                _currentCoroutineState = StartCoroutine(StandUp());
            }
        }

        // StartCoroutine runs a coroutine up to its first yield, so _currentState here already
        // names the state just started.
        Debug.Log(_currentState);
    }

    #region States

    private IEnumerator Spawn()
    {
        _currentState = State.Spawn;

        yield return SetAnimatorStatusAndWait(1);

        Decide();
    }

    private IEnumerator<WaitForSeconds> Idle()
    {
        _currentState = State.Idle;

        SetAnimatorStatus(0);

        yield return new WaitForSeconds(idleStateDuration);

        Decide();
    }

    private IEnumerator Clap()
    {
        _currentState = State.Clap;

        yield return SetAnimatorStatusAndWait(9);

        SetAnimatorStatus(14);

        Destroy(Instantiate(clapPrefab, clapInstantiatePoint.position, Quaternion.identity), 12f);

        // This wait is half a second shorter than the clap object's 12 s lifetime, so status 7
        // starts while the clap still exists.
        yield return new WaitForSeconds(11.5f);

        yield return SetAnimatorStatusAndWait(7);

        Decide();
    }

    /// <summary>
    /// Spawns punchAmount punches one after another; each stays parented to the moving spawn point
    /// for punchAimDuration, then is detached and struck. With punchAmount 3, punch 0 spawns at
    /// once and each later punch follows the previous aim time plus 1.8 s. The boss waits 3 s after
    /// the last strike before status 7.
    /// </summary>
    private IEnumerator Punch()
    {
        _currentState = State.Punch;

        yield return SetAnimatorStatusAndWait(9);

        SetAnimatorStatus(14);

        for (var i = 0; i < punchAmount; i++)
        {
            // Every punch after the first waits 1.8 s, so the previous strike has time before the
            // next spawn.
            if (i > 0 && i < punchAmount)
            {
                yield return new WaitForSeconds(1.8f);
            }

            var punch = Instantiate(punchPrefab, punchInstantiatePoint.position, Quaternion.identity);
            punch.transform.parent = punchInstantiatePoint;

            // Mirrors every second punch. The last punch never sets the flag, so it always ends
            // false and the next Punch starts unmirrored.
            if (_flipPunch)
            {
                var localScale = punch.transform.localScale;
                localScale.x *= -1;
                punch.transform.localScale = localScale;

                _flipPunch = false;
            }
            else if (i + 1 < punchAmount)
            {
                _flipPunch = true;
            }

            yield return new WaitForSeconds(punchAimDuration);

            // Detached before striking, so the strike stays where it was aimed while the spawn
            // point keeps following.
            punch.transform.parent = null;

            // The last punch uses animator status 2 and lives 4.5 s; the others use status 1 and
            // live 3.5 s.
            if (i + 1 >= punchAmount)
            {
                punch.GetComponent<Animator>().SetInteger(AnimatorStatus, 2);

                StartCoroutine(VibrationTime());

                Destroy(punch, 4.5f);
            }
            else
            {
                punch.GetComponent<Animator>().SetInteger(AnimatorStatus, 1);

                StartCoroutine(VibrationTime());

                Destroy(punch, 3.5f);
            }
        }

        yield return new WaitForSeconds(3f);

        yield return SetAnimatorStatusAndWait(7);

        Decide();
    }

    /// <summary>
    /// Started with each strike. The camera shake lands 0.3 s after the strike status is set,
    /// together with a 1 s rumble at level 0.5 on motors 0 and 1 of Rewired player 0. The rumble
    /// runs only when the GameManager vibration setting is on.
    /// </summary>
    private IEnumerator<WaitForSeconds> VibrationTime()
    {
        yield return new WaitForSeconds(0.3f);
        ProCamera2DShake.Instance.Shake(0.5f, new Vector2(10, 10), 400, 0.1f, -1, default, 0.1f);
        if (PersistentSingleton<GameManager>.Instance.haveVibration)
        {
            ReInput.players.GetPlayer(0).SetVibration(0, 0.5f, 1f);
            ReInput.players.GetPlayer(0).SetVibration(1, 0.5f, 1f);
        }
    }

    /// <summary>
    /// Plays statuses 4 and 8, spawns one enemy per point 0.2 s apart, then plays status 11. It
    /// then holds until _readyToClosePlatforms is set. After status 5 it kills every enemy still
    /// alive and destroys all spawned ones 0.5 s later.
    /// </summary>
    private IEnumerator Platform()
    {
        _currentState = State.Platform;

        yield return SetAnimatorStatusAndWait(4);

        yield return SetAnimatorStatusAndWait(8);

        _animator.SetBool(AnimatorSmoke, true);

        var enemies = new List<CorgiController>();

        for (var i = 0; i < platformEnemiesPoints.Count; i++)
        {
            if (i > 0 && i < platformEnemiesPoints.Count)
            {
                yield return new WaitForSeconds(0.2f);
            }

            // Created at its target point; MoveEnemyToPosition then moves it to the shared spawn
            // point and slides it back out to here.
            var enemy = Instantiate(platformEnemyPrefab, platformEnemiesPoints[i].position, Quaternion.identity);

            foreach (var sprite in enemy.GetComponentsInChildren<SpriteRenderer>())
            {
                // Raises every child sprite 100 places in sorting order, so it draws above sprites
                // at its former order in the same sorting layer.
                sprite.sortingOrder += 100;
            }

            StartCoroutine(MoveEnemyToPosition(enemy, platformEnemiesPoints[i].position));
            enemies.Add(enemy);
        }

        yield return SetAnimatorStatusAndWait(11);

        // Cleared before ClosePlatform starts, so a flag left true by an earlier run or hit
        // doesn't end this wait at once.
        _readyToClosePlatforms = false;

        StartCoroutine(ClosePlatform());

        yield return new WaitUntil(() => _readyToClosePlatforms);

        yield return SetAnimatorStatusAndWait(5);

        foreach (var e in enemies)
        {
            // Unity's null check skips enemies already destroyed. Enemies already in the Dead
            // condition aren't killed again, but every remaining one is destroyed.
            if (e != null)
            {
                if (e.gameObject.GetComponent<Character>()?.ConditionState.CurrentState !=
                    CharacterStates.CharacterConditions.Dead)
                {
                    e.gameObject.GetComponent<Health>()?.Kill();
                }

                Destroy(e.gameObject, 0.5f);
            }
        }

        enemies.Clear();

        Decide();
    }

    private IEnumerator<WaitForSeconds> ClosePlatform()
    {
        yield return new WaitForSeconds(platformStateDuration);

        _readyToClosePlatforms = true;
    }

    /// <summary>
    /// Switches to phase two before the animation starts, so hits taken while falling aren't
    /// counted. The following Decide starts FallIdle, because the state isn't FallIdle.
    /// </summary>
    private IEnumerator FallDown()
    {
        _currentState = State.FallDown;

        _firstPhase = false;
        _hitsCount = 0;

        yield return SetAnimatorStatusAndWait(3);

        _animator.SetBool("isUp", false);

        ProCamera2DShake.Instance.Shake(0.5f, new Vector2(10, 10), 100, 0.1f, -1, default, 0.1f);
        if (PersistentSingleton<GameManager>.Instance.haveVibration)
        {
            ReInput.players.GetPlayer(0).SetVibration(0, 0.5f, 1f);
            ReInput.players.GetPlayer(0).SetVibration(1, 0.5f, 1f);
        }

        Decide();
    }

    private IEnumerator<WaitForSeconds> FallIdle()
    {
        _currentState = State.FallIdle;

        SetAnimatorStatus(2);

        yield return new WaitForSeconds(fallIdleStateDuration);

        Decide();
    }

    /// <summary>
    /// Throws grenadesAmount grenades halfway through grenadeStateDuration, between status 12 and
    /// status 13.
    /// </summary>
    private IEnumerator Grenade()
    {
        _currentState = State.Grenade;

        yield return SetAnimatorStatusAndWait(12);

        _animator.SetBool(AnimatorSmoke, true);

        yield return new WaitForSeconds(grenadeStateDuration / 2f);

        for (var i = 0; i < grenadesAmount; i++)
        {
            // Both random rolls happen again for each grenade, so the fan isn't fixed. With 3
            // grenades, a first roll of 60 tilts the base force 30 from up. A second roll of 40
            // gives a step of 40 / 2 = 20, so that grenade turns by -20 * i, and grenade 0 keeps
            // its base force.
            var force = Vector2.up.Rotate(Random.Range(grenadesAngleMin, grenadesAngleMax) / 2f) *
                        Random.Range(grenadesForceMin, grenadesForceMax);
            // With a single grenade the step would divide by zero, so it is 0.
            var angle = grenadesAmount > 1 ? Random.Range(grenadesAngleMin, grenadesAngleMax) / (grenadesAmount - 1) : 0;

            Instantiate(grenadePrefab, grenadesInstantiatePoint.position, Quaternion.identity)
                .SetForce(force.Rotate(-angle * i));
        }

        yield return new WaitForSeconds(grenadeStateDuration / 2f);

        yield return SetAnimatorStatusAndWait(13);

        Decide();
    }

    /// <summary>
    /// Follows Grenade's timing and throwing pattern with the mine settings; each mine arms itself
    /// when it lands.
    /// </summary>
    private IEnumerator Mine()
    {
        _currentState = State.Mine;

        yield return SetAnimatorStatusAndWait(12);

        _animator.SetBool(AnimatorSmoke, true);

        yield return new WaitForSeconds(mineStateDuration / 2f);

        for (var i = 0; i < minesAmount; i++)
        {
            var force = Vector2.up.Rotate(Random.Range(minesAngleMin, minesAngleMax) / 2f) *
                        Random.Range(minesForceMin, minesForceMax);
            // A zero step for a single mine avoids dividing by zero.
            var angle = minesAmount > 1 ? Random.Range(minesAngleMin, minesAngleMax) / (minesAmount - 1) : 0;

            Instantiate(minePrefab, minesInstantiatePoint.position, Quaternion.identity)
                .SetForce(force.Rotate(-angle * i));
        }

        yield return new WaitForSeconds(mineStateDuration / 2f);

        yield return SetAnimatorStatusAndWait(13);

        Decide();
    }

    /// <summary>
    /// Plays status 6 between two halves of laserStateDuration and spawns nothing itself.
    /// </summary>
    private IEnumerator Laser()
    {
        _currentState = State.Laser;

        yield return new WaitForSeconds(laserStateDuration / 2f);

        yield return SetAnimatorStatusAndWait(6);

        yield return new WaitForSeconds(laserStateDuration / 2f);

        Decide();
    }

    /// <summary>
    /// Returns to phase one before its animation, so OnHit counts hits again from the start of
    /// status 10. The following Decide starts Idle.
    /// </summary>
    private IEnumerator StandUp()
    {
        _currentState = State.StandUp;

        _firstPhase = true;
        _statesCount = 0;

        yield return SetAnimatorStatusAndWait(10);

        Decide();
    }

    #endregion

    #region Events

    /// <summary>
    /// Counts phase-one hits, and during Platform also ends the platform wait early. A hit during
    /// Punch keeps the boss invulnerable until Punch ends; any other hit gives 2 s.
    /// </summary>
    private void OnHit()
    {
        if (_firstPhase)
        {
            _hitsCount++;

            if (_currentState == State.Platform)
            {
                _readyToClosePlatforms = true;
            }
        }

        if (_currentState == State.Punch)
        {
            StartCoroutine(InvulnerableEndOfState());
            return;
        }

        StartCoroutine(Invulnerable(2f));
    }

    /// <summary>
    /// Only marks the state; the running coroutine finishes and its Decide call ends the chain.
    /// </summary>
    private void OnDeath()
    {
        _currentState = State.Dead;
    }

    #endregion

    private void SetAnimatorStatus(int status)
    {
        _animator.SetInteger(AnimatorStatus, status);
    }

    /// <summary>
    /// Waits one frame so the Animator can apply the new status before the current clip length on
    /// layer 0 is read, then waits that length.
    /// </summary>
    private IEnumerator SetAnimatorStatusAndWait(int status)
    {
        _animator.SetInteger(AnimatorStatus, status);

        yield return null;

        yield return new WaitForSeconds(_animator.GetCurrentAnimatorStateInfo(0).length);
    }

    /// <summary>
    /// Disables the detector, moves the enemy to the spawn point a frame later and, one more frame
    /// later, disables its controller and AIBrain while it slides to the target. Each frame
    /// advances by half the frame time, so the slide takes about 2 s (about 120 frames at 60 fps).
    /// All three components are enabled again at the end.
    /// </summary>
    private IEnumerator<object> MoveEnemyToPosition(CorgiController enemy, Vector3 position)
    {
        var aiBrain = enemy.GetComponent<AIBrain>();
        var detector = enemy.GetComponent<DetectorLineAeternum>();

        detector.enabled = false;

        yield return null;

        enemy.transform.position = platformEnemiesSpawnPoint.position;

        yield return null;

        enemy.enabled = false;
        aiBrain.enabled = false;

        for (var i = 0f; i <= 1; i += Time.deltaTime / 2)
        {
            enemy.transform.position = Vector3.Lerp(platformEnemiesSpawnPoint.position, position, i);
            yield return null;
        }

        detector.enabled = true;
        enemy.enabled = true;
        aiBrain.enabled = true;
    }

    private IEnumerator<WaitForSeconds> Invulnerable(float time)
    {
        _health.Invulnerable = true;
        yield return new WaitForSeconds(time);
        _health.Invulnerable = false;
    }

    /// <summary>
    /// Captures the state at the hit and stays invulnerable until _currentState changes, which for
    /// Punch means until Decide starts the next state.
    /// </summary>
    private IEnumerator<WaitWhile> InvulnerableEndOfState()
    {
        _health.Invulnerable = true;
        var state = _currentState;
        yield return new WaitWhile(() => _currentState == state);
        _health.Invulnerable = false;
    }

    /// <summary>
    /// Integer Random.Range excludes its upper bound, so this draws 1 to 3 and redraws until the
    /// value differs from the previous pick. The caller's phase decides which attack the number
    /// maps to.
    /// </summary>
    private int NextState()
    {
        int state;
        do
        {
            state = Random.Range(1, 4);
        } while (state == _lastState);

        _lastState = state;

        return state;
    }
}
