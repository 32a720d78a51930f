/*
 * Runs one time-trial course. It arms the course on request, counts down, times the run in
 * unscaled seconds and records the king's position each frame. On finishing it compares the time
 * with the stored personal best, the medal limits and an online leaderboard. Start loads the
 * trial's settings, personal best and best-run track from save data, and StartTimeTrial,
 * EndTimeTrial, ResetTimeTrial and GoToNextLevel are public so other components can call them.
 * While a run is live, Update formats the clock and moves the ghost along the best run's track,
 * and a separate coroutine drains the medal fill bar. A personal best of zero means no record, and
 * that value gates the ghost, the replay button, the record display and medal progress.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Com.LuisPedroFonseca.ProCamera2D;
using DG.Tweening;
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using MoreMountains.Tools;
using NaughtyAttributes;
using Scripts.Controller;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Rewired;
using Debug = UnityEngine.Debug;

public class TimeTrialController : MonoBehaviour
{
    //TEXTS
    [SerializeField, Foldout("Skills")]
    private TextMeshProUGUI dashCooldownText;
    
    [SerializeField, Foldout("Skills")]
    private TextMeshProUGUI arrowCooldownText;

    /// <summary>
    /// Read by UpdateText at indices 0 to 2, so it needs at least three entries; the first one is
    /// shown for every trial.
    /// </summary>
    [SerializeField, Foldout("Skills")]
    private GameObject[] jumpsCheckTicks;
    
    [SerializeField, Foldout("Skills")]
    private GameObject wallClingingCheckTick;
    
    [SerializeField, Foldout("Skills")]
    private GameObject lightArrowCheckTick;
    
    [SerializeField, Foldout("Skills")]
    private GameObject crystalArrowCheckTick;
    
    /// <summary>
    /// Also read at indices 0 to 2 by UpdateText; entry i is shown when the trial allows more than
    /// i shots.
    /// </summary>
    [SerializeField, Foldout("Skills")]
    private GameObject[] numberArrowsCheckTicks;
    //----
    
    //START LINE
    [SerializeField, Foldout("StartLine")] 
    private BoxCollider2D startKeyActionCollider;

    [SerializeField, Foldout("StartLine")] 
    private BoxCollider2D startDoor;

    /// <summary>
    /// Where ResetTimeTrial teleports the king after each reset, whether it comes from the reset
    /// button, a replay running out or the end of a finished run.
    /// </summary>
    [SerializeField, Foldout("StartLine")] 
    private Transform resetTransform;

    [SerializeField, Foldout("StartLine")] 
    private CheckPoint resetCheckPoint;
    
    [SerializeField, Foldout("StartLine")] 
    private MMFeedbacks resetFeedbacks;
    
    [SerializeField, Foldout("StartLine")] 
    private MMFeedbacks resetButtonFeedbacks;
    //----
    [SerializeField, Foldout("StartLine")]
    private GameObject leaderBoardCollider;
    
    //END LINE
    [SerializeField, Foldout("FinishLine")] 
    private BoxCollider2D finishKeyActionCollider;
    //----
    
    //TIMERS
    [SerializeField, Foldout("TimersRace")]
    private float readyTime;
    
    /// <summary>
    /// Live clock, rewritten every frame during a run as mm:ss.cc inside monospace tags; its final
    /// text is copied into the end pop-up.
    /// </summary>
    [SerializeField, Foldout("TimersRace")]
    private TextMeshProUGUI raceText;
    
    [SerializeField, Foldout("TimersRace")]
    private TextMeshProUGUI record;

    [SerializeField, Foldout("TimersRace")]
    private TextMeshProUGUI recordTitle;

    /// <summary>
    /// Parent of the record display; hidden when the personal best is zero.
    /// </summary>
    [SerializeField, Foldout("TimersRace")]
    private GameObject recordFather;
    
    /// <summary>
    /// Drained by FillTimeCoroutine toward each medal limit in turn and set back to full on every
    /// reset.
    /// </summary>
    [SerializeField, Foldout("TimersRace")]
    private Image fillImage;
    //----
    
    //TIMERS AT THE END
    [SerializeField, Foldout("TimersDifference")]
    private TextMeshProUGUI endPopUpTitle;
    
    [SerializeField, Foldout("TimersDifference")]
    private TextMeshProUGUI endPopUpRaceText;
    
    /// <summary>
    /// Shows the gap to the previous best: empty on a first valid run, a green minus on an
    /// improvement, a red plus otherwise.
    /// </summary>
    [SerializeField, Foldout("TimersDifference")]
    private TextMeshProUGUI endPopUpRaceDiffText;
    
    //----
    
    //GHOST
    [SerializeField, Foldout("Ghost")] 
    private GameObject ghostGameObject;
    
    [SerializeField, Foldout("Ghost")] 
    private MMFeedbacks ghostStartFeedback;
    
    [SerializeField, Foldout("Ghost")] 
    private MMFeedbacks ghostResetFeedback;
    
    [SerializeField, Foldout("Ghost")] 
    private MMFeedbacks ghostRepeatFeedback;
    //----
    
    //MEDALS INFO
    [SerializeField, Foldout("Medals")] 
    private TextMeshProUGUI medalText;
    
    [SerializeField, Foldout("Medals")] 
    private TextMeshProUGUI platinumMedalText;
    
    [SerializeField, Foldout("Medals")] 
    private TextMeshProUGUI goldMedalText;
    
    [SerializeField, Foldout("Medals")] 
    private TextMeshProUGUI silverMedalText;
    
    [SerializeField, Foldout("Medals")] 
    private TextMeshProUGUI bronzeMedalText;
    //----
    
    //INDEX
    [SerializeField]
    private int timeTrialIndex;
    
    [SerializeField]
    private Animator startAnimator;

    [SerializeField]
    private Animator doorAnimator;
    
    /// <summary>
    /// Drives the on-screen timer through its Timer, TimerMedal, StopFlick and ReadyTimeMul
    /// parameters; its object is hidden while the game is paused.
    /// </summary>
    [SerializeField]
    private Animator pbAnimator;

    [SerializeField] 
    private Animator portalAnimator;
    
    /// <summary>
    /// End-of-run pop-up; its Medal integer is -1 for no new medal and 0 to 3 for platinum down to
    /// bronze, as set by CheckMedal.
    /// </summary>
    [SerializeField] 
    private Animator endTrialAnimator;

    /// <summary>
    /// Enabled three seconds after Start, when the portal close animation is triggered.
    /// </summary>
    [SerializeField] 
    private BoxCollider2D portalCollider;
    
    [SerializeField]
    private CanvasGroup leaderBoardCanvasGroup;

    /// <summary>
    /// Switched off one frame after Start and at the start of each run; turned on by the result
    /// sequence for players who are not age restricted.
    /// </summary>
    [SerializeField]
    private UILeaderboard uiLeaderboard;
    
    //ANIM CONTROLLER
    private static readonly int ShaderImmuneToDark = Shader.PropertyToID("ImmuneToDark");
    /// <summary>
    /// Parameter ids are hashed once here and reused in every Animator and shader call that takes a
    /// hash.
    /// </summary>
    private static readonly int TimerMedalFlick = Animator.StringToHash("TimerMedalFlick");
    private static readonly int TimerMedal = Animator.StringToHash("TimerMedal");
    private static readonly int Reset = Animator.StringToHash("Reset");
    private static readonly int Timer = Animator.StringToHash("Timer");
    private static readonly int AlreadyOpen = Animator.StringToHash("AlreadyOpen");
    private static readonly int Close = Animator.StringToHash("Close");
    private static readonly int ReadyTimeMul = Animator.StringToHash("ReadyTimeMul");
    private static readonly int Start1 = Animator.StringToHash("Start");
    private static readonly int Appear = Animator.StringToHash("Appear");
    private static readonly int Medal = Animator.StringToHash("Medal");
    private static readonly int Vanish = Animator.StringToHash("Vanish");
    private static readonly int StopFlick = Animator.StringToHash("StopFlick");
    
    //INFO
    private bool _startTimeTrial;
    /// <summary>
    /// Time.unscaledTime when the clock starts; race time is measured from it, so changes to
    /// Time.timeScale do not change the measured time.
    /// </summary>
    private float _initialTime;
    /// <summary>
    /// Best valid time in seconds; 0 stands for no record, and every comparison below treats it
    /// that way.
    /// </summary>
    private float _personalBestTime;
    /// <summary>
    /// Seconds since _initialTime, refreshed each frame during a run and left at its last value
    /// after the run stops; the fill coroutine and the result sequence read it.
    /// </summary>
    private float _raceTime;

    //GHOST
    private bool _ghostRunning;
    /// <summary>
    /// Camera target the camera followed before a replay, kept so ResetTimeTrial can restore it.
    /// </summary>
    private CameraTarget _kingTarget;
    /// <summary>
    /// Current run's track: race time in seconds mapped to the king's position, one entry per
    /// frame.
    /// </summary>
    private Dictionary<float, Vector3> _ghostTrack;
    /// <summary>
    /// Track of the best run, loaded at Start and replaced by a copy of _ghostTrack whenever a new
    /// best is set; the ghost follows it.
    /// </summary>
    private Dictionary<float, Vector3> _pbGhostTrack;
    
    //REWIRED
    private Player _player;
    
    //INFO TO SAVE
    private TimeTrial _timeTrial;
    /// <summary>
    /// Handle of the running FillTimeCoroutine so a reset can stop it mid-run.
    /// </summary>
    private Coroutine _fillTimeCoroutine;

    /// <summary>
    /// Scene and entry index that GoToNextLevel travels to, read from save data at Start with
    /// fallbacks when the keys are missing.
    /// </summary>
    private string _levelName;
    private int _pointOfEntryIndex;
    
    
    //LEADERBOARD
    private LeaderboardId _leaderboardId;
    
    
    //Cameras
    private GameObject[] _boundaries;

    /// <summary>
    /// Fraction of the current medal segment already used up; the bar shows 1 minus this.
    /// </summary>
    private float _fillValue;
    
    /// <summary>
    /// Unity runs this once as a coroutine; everything up to the single yield at the end happens in
    /// the first frame.
    /// </summary>
    private IEnumerator Start()
    {
        // The portal starts in its open pose; the delayed call below closes it.
        portalAnimator.SetTrigger(AlreadyOpen);
        
        // Trial settings come from GameManager by the inspector index; every medal limit, skill
        // rule and save key prefix below is read from this entry.
        _timeTrial = GameManager.Instance.timeTrials[timeTrialIndex];

        // Age-restricted players get no leaderboard trigger, and the result sequence skips the
        // leaderboard fade for them.
        if(GameManager.Instance.ageRestricted)
            leaderBoardCollider.SetActive(false);
        
        // If the stored value cannot be loaded, the trial behaves as never completed, with a
        // personal best of 0.
        try
        {
            _personalBestTime = ESAsync.Load(_timeTrial.timeTrialName + ".PersonalBest", 0.0f);
        }
        catch
        {
            _personalBestTime = 0.0f;
        }

        _leaderboardId = _timeTrial.leaderBoardId;
        _ghostTrack = new Dictionary<float, Vector3>();
        // Best-run track, or an empty dictionary when none is saved; while it is empty the start
        // sequence keeps the ghost hidden.
        _pbGhostTrack = ESAsync.Load(_timeTrial.timeTrialName + ".Ghost", new Dictionary<float, Vector3>());
        // Player 0 supplies the reset, replay and confirm buttons polled in Update and in the
        // result sequence.
        _player = ReInput.players.GetPlayer(0);   
        
        
        //MEDAL INFO
        UpdateMedalInfo(platinumMedalText, _timeTrial.platinumMedalTime);
        // Each medal label shows its limit in the same mm:ss.cc layout as the clock.
        UpdateMedalInfo(goldMedalText, _timeTrial.goldMedalTime);
        UpdateMedalInfo(silverMedalText, _timeTrial.silverMedalTime);
        UpdateMedalInfo(bronzeMedalText, _timeTrial.bronzeMedalTime);
        //------
        
        
        UpdatePB();
        // The skill panel shows this trial's restrictions before any run starts.
        UpdateText();
        // The healing loop runs for the whole life of this component, not just during runs.
        StartCoroutine(HealKingCoroutine());
        StartCoroutine(CheckQuest());
        
        // Destination for the exit portal; missing keys fall back to the given scene name and
        // index.
        _levelName = ESAsync.Load("TrialLastSceneName", "WOTFTown");
        _pointOfEntryIndex = ESAsync.Load("TrialLastSceneIndex", 8);

        // The last argument makes DOTween ignore time scale, so the portal closes and its collider
        // turns on after three real seconds.
        DOVirtual.DelayedCall(
            3.0f,
            () =>
            {
                portalAnimator.SetTrigger(Close);
                portalCollider.enabled = true;
            },
            true
        );
        
        // Boundary objects are collected once; GhostRep and ResetTimeTrial switch their targeting
        // between the ghost and the king.
        _boundaries = GameObject.FindGameObjectsWithTag("CameraBoundary");
        
        
        //Progress
        CheckProgressMedal(_personalBestTime);
        // The medal progress check above uses the saved best, so an earned medal is reported even
        // when no run is made. The leaderboard UI is switched off only after this frame ends.
        yield return new WaitForEndOfFrame();
        uiLeaderboard.enabled = false;
        
    }

    /// <summary>
    /// Each frame this advances the clock and tracks while a run is live, then polls the reset and
    /// replay buttons and hides the timer while paused.
    /// </summary>
    private void Update()
    {
        if (_startTimeTrial)
        {
            _raceTime = Time.unscaledTime - _initialTime;
            // Example: 75.437 s gives 1 minute, 15 seconds and floor(0.437×100) = 43 hundredths,
            // shown as 01:15.43.
            float raceMin = Mathf.FloorToInt(_raceTime / 60);
            float raceSec = Mathf.FloorToInt(_raceTime % 60);
            float raceMilSec = Mathf.FloorToInt(_raceTime % 1f * 100);
            raceText.text = $"<mspace=25>{raceMin:00}</mspace>:<mspace=25>{raceSec:00}</mspace>.<mspace=25>{raceMilSec:00}</mspace>";
            // One sample per frame keyed by race time; it becomes the saved ghost track if this
            // run sets a new best.
            _ghostTrack.Add(_raceTime, KingVariables._theKing.transform.position);

            if (_pbGhostTrack.Count != 0)
            {
                // Scans every recorded time for the one closest to the current race time and snaps
                // the ghost there. For example, keys 1.00, 1.02 and 1.04 at race time 1.025 pick
                // 1.02, so the ghost keeps the pace of the best run.
                ghostGameObject.transform.position = _pbGhostTrack[_pbGhostTrack.Keys.Aggregate((x, y) => Math.Abs(x - _raceTime) < Math.Abs(y - _raceTime) ? x : y)];
            }

            // During a replay the start sequence never unfreezes the king, so the replay ends here
            // once the clock passes the best time.
            if (_ghostRunning && _raceTime > _personalBestTime)
            {
                ResetTimeTrial();
            }
        } 
        // The reset button acts only during a live run, while the character component is enabled
        // and the game is not paused.
        if (_player.GetButtonDown(80) && KingVariables._Character.enabled && _startTimeTrial && !GameManager.Instance.Paused)
        {
            ResetTimeTrial();
            resetButtonFeedbacks.Play(true);
        }

        // The replay button needs no run or replay in progress, a stored best time, and pausing
        // both allowed and not active.
        if (_player.GetButtonDown(45) && KingVariables._Character.enabled && !_startTimeTrial && !_ghostRunning && _personalBestTime != 0.0f && !GameManager.Instance.CantPause && !GameManager.Instance.Paused)
        {
            GhostRep();
            ghostRepeatFeedback.Play(true);
        }
        // Checked every frame: the timer object is hidden while paused and shown again afterwards.
        if (GameManager.Instance.Paused && pbAnimator.gameObject.activeSelf)
        {
            pbAnimator.gameObject.SetActive(false);
        }

        if (!GameManager.Instance.Paused && !pbAnimator.gameObject.activeSelf)
        {
            pbAnimator.gameObject.SetActive(true);
        }
    }
    
    /// <summary>
    /// Starts the countdown. GhostRep also calls this with _ghostRunning already set, which changes
    /// several steps of the sequence.
    /// </summary>
    public void StartTimeTrial()
    {
        StartCoroutine(StartTimeTrialCoroutine());
    }

    /// <summary>
    /// Countdown: freeze the king and prepare the UI and ghost, open the door and apply the trial
    /// loadout halfway through, then release the king and start the clock after readyTime seconds
    /// of scaled time.
    /// </summary>
    private IEnumerator StartTimeTrialCoroutine()
    {
        FreezeKingScript.FreezeKingStatic();
        // Hides the first CanvasGroup under the skill text's canvas for the run; ResetTimeTrial
        // sets it back to 1.
        dashCooldownText.canvas.gameObject.GetComponentInChildren<CanvasGroup>().alpha = 0.0f;
        uiLeaderboard.enabled = false;
        leaderBoardCanvasGroup.alpha = 0;

        // The ghost is parked at the start line and shown only when a best-run track exists.
        ghostGameObject.SetActive(false);
        ghostGameObject.transform.position = startKeyActionCollider.transform.position;
        if (_pbGhostTrack.Count != 0)
        {
            ghostGameObject.SetActive(true);
            ghostStartFeedback.Play(true);
        }

        pbAnimator.SetTrigger(Reset);
        startAnimator.SetTrigger("Start");
        pbAnimator.SetBool(Timer, true);
        // The king starts every run at full health.
        KingVariables._health.CurrentHealth = KingVariables._health.MaximumHealth;
        // Swaps the live trigger: the start trigger turns off and the finish trigger on until the
        // run ends or resets.
        startKeyActionCollider.enabled = false;
        finishKeyActionCollider.enabled = true;
        raceText.text = "<mspace=25>00</mspace>:<mspace=25>00</mspace>:<mspace=25>00</mspace>";
        yield return null;
        
        
        // Scales the countdown animation to readyTime; for example, readyTime 3 gives a speed of
        // 1/3, so the animation plays three times slower.
        pbAnimator.SetFloat(ReadyTimeMul, 1/readyTime);
        pbAnimator.SetTrigger(Start1);
        
        // These waits use scaled time, unlike the race clock.
        yield return new WaitForSeconds(readyTime/2);

        doorAnimator.SetTrigger("Open");
        // The trial loadout is applied halfway through the countdown, while the king is still
        // frozen.
        LoadKingConfiguration();

        // On a normal run the king is lined up horizontally with the start trigger; during a
        // replay the king is left where it stands.
        if (!_ghostRunning)
        {
            Vector3 kingPos = KingVariables._theKing.transform.position;
            kingPos.x = startKeyActionCollider.transform.position.x;
            KingVariables._theKing.transform.position = kingPos;
        }

        yield return new WaitForSeconds(readyTime/2);
        
        // A replay keeps the king frozen for its whole length.
        if(!_ghostRunning)
            FreezeKingScript.UnFreezeKingStatic();
        
        startDoor.enabled = false;
        
        // The clock starts here; the previous run's track is cleared so the new recording starts
        // empty.
        _initialTime = Time.unscaledTime;
        if (_ghostTrack.Count != 0)
            _ghostTrack.Clear();
        // From here on, Update advances the clock each frame.
        _startTimeTrial = true;

        // Kept in a field so ResetTimeTrial can stop it.
        _fillTimeCoroutine = StartCoroutine(FillTimeCoroutine());
        yield return null;
        // Pausing is blocked one frame after the clock starts.
        GameManager.Instance.CantPause = true;
    }

    /// <summary>
    /// Animates the medal bar. Each medal gets a segment from the previous limit to its own, the
    /// bar flickers in the last three seconds before each limit, and TimerMedal counts from 0 to 4
    /// as the platinum, gold, silver and bronze limits pass. The segment maths expects platinum
    /// &lt; gold &lt; silver &lt; bronze.
    /// </summary>
    private IEnumerator FillTimeCoroutine()
    {
        fillImage.fillAmount = 1f;
        
        pbAnimator.SetInteger(TimerMedal, 0);
        // For the first readyTime seconds of the run the bar stays full.
        yield return new WaitForSeconds(readyTime);
        
        //---Platinum
        yield return new WaitUntil(() =>
        {
            // The platinum segment runs from 0 to the platinum limit; for example, a 30 s limit at
            // race time 15 s leaves the bar half full.
            _fillValue = _raceTime/_timeTrial.platinumMedalTime;
            fillImage.fillAmount = 1f - _fillValue;
            return _timeTrial.platinumMedalTime - _raceTime <= 3f; 
        });
        // The flicker starts once 3 s or less remain before the limit.
        pbAnimator.SetTrigger(TimerMedalFlick);
        yield return new WaitUntil(() =>
        {
            _fillValue = _raceTime/_timeTrial.platinumMedalTime;
            fillImage.fillAmount = 1f-_fillValue;
            return _raceTime > _timeTrial.platinumMedalTime;
        });
        //----
        
        pbAnimator.SetInteger(TimerMedal, 1);
        //---Gold
        yield return new WaitUntil(() =>
        {
            // The gold segment starts at the platinum limit. For example, platinum 30, gold 40 and
            // race 35 give (35-30)/(40-30) = 0.5, a half-full bar.
            _fillValue = (_raceTime-_timeTrial.platinumMedalTime)/(_timeTrial.goldMedalTime-_timeTrial.platinumMedalTime);
            fillImage.fillAmount = 1f - _fillValue;
            return _timeTrial.goldMedalTime - _raceTime <= 3f; 
        });
        pbAnimator.SetTrigger(TimerMedalFlick);
        yield return new WaitUntil(() =>
        {
            _fillValue = (_raceTime-_timeTrial.platinumMedalTime)/(_timeTrial.goldMedalTime-_timeTrial.platinumMedalTime);
            fillImage.fillAmount = 1f-_fillValue;
            return _raceTime > _timeTrial.goldMedalTime;
        });
        //----
        
        pbAnimator.SetInteger(TimerMedal, 2);
        //---Silver
        yield return new WaitUntil(() =>
        {
            _fillValue = (_raceTime-_timeTrial.goldMedalTime)/(_timeTrial.silverMedalTime-_timeTrial.goldMedalTime);
            fillImage.fillAmount = 1f-_fillValue;
            return _timeTrial.silverMedalTime - _raceTime <= 3f; 
        });
        pbAnimator.SetTrigger(TimerMedalFlick);
        yield return new WaitUntil(() =>
        {
            _fillValue = (_raceTime-_timeTrial.goldMedalTime)/(_timeTrial.silverMedalTime-_timeTrial.goldMedalTime);
            fillImage.fillAmount = 1f-_fillValue;
            return _raceTime > _timeTrial.silverMedalTime;
        });
        //----
        
        pbAnimator.SetInteger(TimerMedal, 3);
        //---Bronze
        yield return new WaitUntil(() =>
        {
            _fillValue = (_raceTime-_timeTrial.silverMedalTime)/(_timeTrial.bronzeMedalTime-_timeTrial.silverMedalTime);
            fillImage.fillAmount = 1f - _fillValue;
            return _timeTrial.bronzeMedalTime - _raceTime <= 3f; 
        });
        pbAnimator.SetTrigger(TimerMedalFlick);
        yield return new WaitUntil(() =>
        {
            _fillValue = (_raceTime-_timeTrial.silverMedalTime)/(_timeTrial.bronzeMedalTime-_timeTrial.silverMedalTime);
            fillImage.fillAmount = 1-_fillValue;
            return _raceTime > _timeTrial.bronzeMedalTime;
        });
        //----
        pbAnimator.SetInteger(TimerMedal, 4);
        // Past bronze the bar is left full with no further updates, and TimerMedal stays at 4.
        fillImage.fillAmount = 1f;
        
        
    }

    /// <summary>
    /// Called when the run finishes; starts the result sequence.
    /// </summary>
    public void EndTimeTrial() {
        StartCoroutine(EndTimeTrialCoroutine());
    }
    
    /// <summary>
    /// Result sequence: stop the run, compare it with the best time, save a new best and its track,
    /// report medals and the leaderboard, show the pop-up, wait for confirm, then reset the course.
    /// </summary>
    private IEnumerator EndTimeTrialCoroutine()
    {
        FreezeKingScript.FreezeKingStatic();
        // -1 means no new medal; CheckMedal may overwrite it below.
        endTrialAnimator.SetInteger(Medal, -1);
        finishKeyActionCollider.enabled = false;
        _startTimeTrial = false;
        ghostGameObject.SetActive(false);
        // Absolute gap to the old best, split like the clock. It is computed before the best is
        // replaced.
        float difMin = Mathf.FloorToInt(Math.Abs(_raceTime - _personalBestTime) / 60);
        float difSec = Mathf.FloorToInt(Math.Abs(_raceTime - _personalBestTime)  % 60);
        float difMilSec = Mathf.FloorToInt(Math.Abs(_raceTime - _personalBestTime) % 1f * 100);
        
        endPopUpRaceText.text = raceText.text;
        pbAnimator.SetBool(StopFlick, true);
        
        // Runs under the trial's minimum time are not valid: they never replace the best and show
        // a red gap.
        if (_raceTime >= _timeTrial.minTime)
        {
            
            // First valid completion, so there is no earlier best to compare with.
            if (_personalBestTime == 0.0f)
            {
                endPopUpRaceDiffText.text = "";
                // CheckMedal runs before _personalBestTime changes, because it compares against
                // the old best to decide whether to announce a new medal.
                CheckMedal();
                _personalBestTime = _raceTime;
                UpdatePB();
                    
                ESAsync.Save(_timeTrial.timeTrialName + ".PersonalBest", _personalBestTime);
                // A new dictionary built from the entries, so clearing _ghostTrack at the next
                // start leaves the best track intact.
                _pbGhostTrack = new Dictionary<float, Vector3>(_ghostTrack);
                // The track is saved only when the race is under 30000 seconds; the best time
                // itself is saved either way.
                if (_raceTime < 30000)
                    ESAsync.Save(_timeTrial.timeTrialName + ".Ghost", _pbGhostTrack);
                //------------------------------------
            }
            else if (_raceTime < _personalBestTime)
            {
                // An improvement shows a green minus gap; for example, an old best of 80.5 and a
                // race of 75.25 give -00:05.25.
                endPopUpRaceDiffText.text = $"-<mspace=25>{difMin:00}</mspace>:<mspace=25>{difSec:00}</mspace>.<mspace=25>{difMilSec:00}</mspace>";
                endPopUpRaceDiffText.color = Color.green;
                CheckMedal();
                _personalBestTime = _raceTime;
                UpdatePB();

                ESAsync.Save(_timeTrial.timeTrialName + ".PersonalBest", _personalBestTime);
                _pbGhostTrack = new Dictionary<float, Vector3>(_ghostTrack);
                if (_raceTime < 30000)
                    ESAsync.Save(_timeTrial.timeTrialName + ".Ghost", _pbGhostTrack);
                //---------------------------------------

            }
            else
            {
                // Not faster than the best: a red plus gap, and nothing is saved.
                endPopUpRaceDiffText.text = $"+<mspace=25>{difMin:00}</mspace>:<mspace=25>{difSec:00}</mspace>.<mspace=25>{difMilSec:00}</mspace>";
                endPopUpRaceDiffText.color = Color.red;
            }
            
        
        }
        else
        {
            endPopUpRaceDiffText.text = $"+<mspace=25>{difMin:00}</mspace>:<mspace=25>{difSec:00}</mspace>.<mspace=25>{difMilSec:00}</mspace>";
            endPopUpRaceDiffText.color = Color.red;
        }
        
        // Medal progress and the leaderboard use the best time, which equals this race only when
        // it just improved.
        if (_raceTime >= _timeTrial.minTime)
        {
            CheckProgressMedal(_personalBestTime);
            // The score is the best time in whole hundredths; for example, 75.25 s becomes 7525.
            StartCoroutine(CheckLeaderBoard(Mathf.FloorToInt(_personalBestTime * 100)));
        }

        yield return null;
        
        // The pop-up appears a frame after the result texts are set, and the save is written right
        // after.
        endTrialAnimator.SetTrigger(Appear);
        ESAsync.SaveGame(false);
        
        yield return new WaitForSeconds(4.0f);
        
        // After a 4 s wait the leaderboard panel fades in over 1.5 s, except for age-restricted
        // players.
        if (!GameManager.Instance.ageRestricted)
        {
            uiLeaderboard.enabled = true;
            DOTween.To((value) =>
                {
                    leaderBoardCanvasGroup.alpha = Mathf.Lerp(0, 1, value);
                }, 
                0.0f, 1.0f, 1.5f);
            yield return new WaitForSeconds(2f);
        }

        // Waits for button id 16 before closing the pop-up.
        yield return new WaitUntil(() => _player.GetButtonDown(16));
        
        endTrialAnimator.SetTrigger(Vanish);
        
        
        if (!GameManager.Instance.ageRestricted)
        {
            uiLeaderboard.enabled = false;
            DOTween.To((value) =>
                {
                    leaderBoardCanvasGroup.alpha = Mathf.Lerp(1, 0, value);
                }, 
                0.0f, 1.0f, 1.0f);
        }
            
        
        pbAnimator.SetBool(StopFlick, false);

        // The course resets one second after the pop-up is told to vanish.
        yield return new WaitForSeconds(1f);

        ResetTimeTrial();
    }
    
    /// <summary>
    /// Returns the course to idle: clock stopped, camera back on the king after a replay, timer UI
    /// cleared, start trigger live and king moved to the reset point. It is called by the reset
    /// button, by a replay running out and at the end of the result sequence.
    /// </summary>
    public void ResetTimeTrial()
    {
        FreezeKingScript.FreezePointOneStatic();
        LevelManager.Instance.CurrentCheckPoint = resetCheckPoint;
        
        // Clearing this first stops Update from advancing the clock and from repeating the replay
        // check.
        _startTimeTrial = false;
        //Ghost
        
        if (_ghostRunning)
        {
            _ghostRunning = false;
            // Camera targets are replaced by the one GhostRep saved, and the boundaries go back to
            // following the king.
            ProCamera2D.Instance.RemoveAllCameraTargets();
            ProCamera2D.Instance.CameraTargets.Add(_kingTarget);
            foreach (var boundary in _boundaries)
            {
                var p2DTriggerBoundary = boundary.GetComponent<ProCamera2DTriggerBoundaries>();
                p2DTriggerBoundary.UseTargetsMidPoint = false;
                p2DTriggerBoundary.UseKingAsTarget = true;
            }
        }
        

        startAnimator.SetTrigger(Reset);
        doorAnimator.SetTrigger(Reset);
        
        // Stops the medal bar; the bar and TimerMedal are then set back to their starting values.
        StopCoroutine(_fillTimeCoroutine);
        pbAnimator.SetBool(Timer, false);
        fillImage.fillAmount = 1f;
        
        pbAnimator.SetInteger(TimerMedal, 0);
        
        pbAnimator.SetTrigger(Reset);

        finishKeyActionCollider.enabled = false;
        startKeyActionCollider.enabled = true;

        
        pbAnimator.SetBool("Timer", false);
        
        dashCooldownText.canvas.gameObject.GetComponentInChildren<CanvasGroup>().alpha = 1.0f;
            
        startDoor.enabled = true;
        raceText.text = "<mspace=25>00</mspace>:<mspace=25>00</mspace>:<mspace=25>00</mspace>";
        // The king is moved only after all other state is reset.
        KingVariables._theKing.transform.position = resetTransform.position;
        resetFeedbacks.Play(true);
    }

    /// <summary>
    /// Removes this trial's saved best time and ghost track.
    /// </summary>
    private void DeleteSave()
    {
        ESAsync.DeleteKey(_timeTrial.timeTrialName + ".PersonalBest");
        ESAsync.DeleteKey(_timeTrial.timeTrialName + ".Ghost");
    }
    
    
    /// <summary>
    /// Submits the time to the trial's leaderboard and sends a new request every 2 s until one
    /// entry update succeeds. The score is the negated time, for example -7525 for 7525, so a
    /// faster time gives a higher score.
    /// </summary>
    private IEnumerator CheckLeaderBoard(int time)
    {
        bool done = false;
        do
        {
            LeaderboardManager.GetLatestLeaderboard(_leaderboardId, delegate(LeaderboardSourceBase leaderboard, bool error) 
            {
                // On a fetch or update error, done stays false and the loop tries again.
                if (error) 
                {
                    Debug.Log("ERROR UPDATE ENTRY");
                    return;
                }
                leaderboard.UpdatePlayerEntry(-time, delegate(LeaderboardDataEntry entry, bool entryError) {
                    if (entryError) 
                    {
                        Debug.Log("ERROR UPDATE ENTRY");
                        return;
                    }
                    done = true;
                    Debug.Log($"{entry.nickName}:\t{entry.rank}\t{entry.score}");
                    // The board UI reloads a second later in real time to show the new entry.
                    DOVirtual.DelayedCall(1.0f, () =>
                    {
                        uiLeaderboard.LoadLeaderboard();
                    },
                        true);
                    
                });
            });
            
            yield return new WaitForSeconds(2.0f);
        } while (!done);
    }

    /// <summary>
    /// Colours the final time by the medal reached and sets the pop-up medal only when it beats the
    /// medal of the old best. For example, with a gold limit of 40 and a race of 38, an old best of
    /// 42 sets gold because 42 &gt; 40, while an old best of 39 sets nothing.
    /// </summary>
    private void CheckMedal()
    {
        // Branches are checked from platinum down, so the first limit the race meets decides the
        // medal.
        if (_raceTime <= _timeTrial.platinumMedalTime)
        {
            endPopUpRaceText.color = new Color(4.0f / 255.0f, 180.0f / 255.0f, 180.0f / 255.0f);;
            if (_personalBestTime == 0.0f || _personalBestTime > _timeTrial.platinumMedalTime)
                endTrialAnimator.SetInteger(Medal, 0);
        }
        else if (_raceTime <= _timeTrial.goldMedalTime)
        {
            endPopUpRaceText.color = new Color(1.0f, 215.0f / 255.0f, 0.0f);
            if (_personalBestTime == 0.0f || _personalBestTime > _timeTrial.goldMedalTime)
                endTrialAnimator.SetInteger(Medal, 1);
        }
        else if (_raceTime <= _timeTrial.silverMedalTime)
        {
            if (_personalBestTime == 0.0f || _personalBestTime > _timeTrial.silverMedalTime)
                endTrialAnimator.SetInteger(Medal, 2);
            endPopUpRaceText.color = new Color(192.0f / 255.0f, 192.0f / 255.0f, 192.0f / 255.0f);
        }
        else if (_raceTime <= _timeTrial.bronzeMedalTime)
        {
            endPopUpRaceText.color = new Color(224.0f /255.0f, 138.0f/255.0f,54.0f/255.0f);
            if (_personalBestTime == 0.0f || _personalBestTime > _timeTrial.bronzeMedalTime)
                endTrialAnimator.SetInteger(Medal, 3);
        }
        else
        {
            // Slower than bronze: white text, and Medal stays -1.
            endPopUpRaceText.color = Color.white;
        }
    }

    /// <summary>
    /// Reports medal progress for this trial index. The two checks are independent, so a time
    /// within both limits reports both.
    /// </summary>
    private void CheckProgressMedal(float raceTime)
    {
        if (raceTime <= 0.0f)   //If not done, it can't get a medal
            return;

        if (raceTime <= _timeTrial.bronzeMedalTime)
            ProgressController.Progress.gotTrialMinMedal(timeTrialIndex);
        
        if (raceTime <= _timeTrial.platinumMedalTime)
            ProgressController.Progress.gotTrialMaxMedal(timeTrialIndex);
    }
    
    /// <summary>
    /// Shows the best time tinted by its medal and saves a medal index under the trial name: 4
    /// platinum, 3 gold, 2 silver, 1 bronze. A best slower than bronze is shown in its current
    /// colours and saves nothing, and 0 hides the record.
    /// </summary>
    private void UpdatePB()
    {
        float pbMin = Mathf.FloorToInt(_personalBestTime / 60);
        float pbSec = Mathf.FloorToInt(_personalBestTime % 60);
        float pbMilSec = Mathf.FloorToInt(_personalBestTime % 1f * 100);
        if (_personalBestTime <= _timeTrial.platinumMedalTime && _personalBestTime != 0.0f)
        {
            recordFather.SetActive(true);
            record.text = $"{pbMin:00}:{pbSec:00}.{pbMilSec:00}";
            record.color = new Color(4.0f / 255.0f, 180.0f / 255.0f, 180.0f / 255.0f);
            recordTitle.color = new Color(4.0f / 255.0f, 180.0f / 255.0f, 180.0f / 255.0f);
            
            ESAsync.Save(_timeTrial.timeTrialName + "MedalIndex", 4);
        }
        else if (_personalBestTime <= _timeTrial.goldMedalTime && _personalBestTime != 0.0f)
        {
            recordFather.SetActive(true);
            record.text = $"{pbMin:00}:{pbSec:00}.{pbMilSec:00}";
            record.color = new Color(1.0f, 215.0f / 255.0f, 0.0f);
            recordTitle.color = new Color(1.0f, 215.0f / 255.0f, 0.0f);
            
            ESAsync.Save(_timeTrial.timeTrialName + "MedalIndex", 3);
        }
        else if (_personalBestTime <= _timeTrial.silverMedalTime && _personalBestTime != 0.0f)
        {
            recordFather.SetActive(true);
            record.text = $"{pbMin:00}:{pbSec:00}.{pbMilSec:00}";
            record.color = new Color(192.0f / 255.0f, 192.0f / 255.0f, 192.0f / 255.0f);
            recordTitle.color = new Color(192.0f / 255.0f, 192.0f / 255.0f, 192.0f / 255.0f);
            
            ESAsync.Save(_timeTrial.timeTrialName + "MedalIndex", 2);
        }  
        else if (_personalBestTime <= _timeTrial.bronzeMedalTime && _personalBestTime != 0.0f)
        {
            recordFather.SetActive(true);
            record.text = $"{pbMin:00}:{pbSec:00}.{pbMilSec:00}";
            record.color = new Color(224.0f /255.0f, 138.0f/255.0f,54.0f/255.0f);
            recordTitle.color = new Color(224.0f /255.0f, 138.0f/255.0f,54.0f/255.0f);

            ESAsync.Save(_timeTrial.timeTrialName + "MedalIndex", 1);
        }
        else if (_personalBestTime != 0.0f)
        {
            recordFather.SetActive(true);
            record.text = $"{pbMin:00}:{pbSec:00}.{pbMilSec:00}";
        }
        else
            recordFather.SetActive(false);
    }

    /// <summary>
    /// Fills the skill panel from the trial settings. The first jump tick is shown for every trial;
    /// the other jump ticks and the arrow ticks follow the counts.
    /// </summary>
    public void UpdateText()
    {
        dashCooldownText.text = $"{_timeTrial.dashCooldown}";
        var numberJumps = _timeTrial.numberOfJumps;
        jumpsCheckTicks[0].SetActive(true);
        jumpsCheckTicks[1].SetActive(numberJumps > 1);
        jumpsCheckTicks[2].SetActive(numberJumps > 2);
        wallClingingCheckTick.SetActive(_timeTrial.wallClinging);
        lightArrowCheckTick.SetActive(_timeTrial.lightArrowPermitted);
        crystalArrowCheckTick.SetActive(_timeTrial.crystalArrowPermitted);
        var numberArrows = _timeTrial.shotAmount;
        numberArrowsCheckTicks[0].SetActive(numberArrows > 0);
        numberArrowsCheckTicks[1].SetActive(numberArrows > 1);
        numberArrowsCheckTicks[2].SetActive(numberArrows > 2);
        arrowCooldownText.text = $"{_timeTrial.shotCooldown}";
    }

    /// <summary>
    /// Formats a time in seconds like the race clock; for example, 90.5 gives 01:30.50.
    /// </summary>
    private void UpdateMedalInfo(TextMeshProUGUI tmp, float time)
    {
        float min = Mathf.FloorToInt(time / 60);
        float sec = Mathf.FloorToInt(time % 60);
        float milSec = Mathf.FloorToInt(time % 1f * 100);
        tmp.text = $"<mspace=25>{min:00}</mspace>:<mspace=25>{sec:00}</mspace>.<mspace=25>{milSec:00}</mspace>";
    }

    /// <summary>
    /// Refills the king's health every 5 seconds of scaled time for as long as this component
    /// lives; each run start also refills it once.
    /// </summary>
    private IEnumerator HealKingCoroutine()
    {
        while (true)
        {
            yield return new WaitForSeconds(5.0f);
            KingVariables._health.CurrentHealth = KingVariables._health.MaximumHealth;
        }
    }
    /// <summary>
    /// Applies the trial loadout: clears the listed perks, turns off other weapons and healing,
    /// then sets dash, jumps, wall moves and bow shots from the trial. It runs halfway through each
    /// countdown.
    /// </summary>
    private void LoadKingConfiguration()
    {
        KingPerks.Perks[KingPerks.PerkId.DashReloadArrow].Acquired = false;
        KingPerks.Perks[KingPerks.PerkId.AutoReloadArrow].Acquired = false;
        KingPerks.Perks[KingPerks.PerkId.ArrowCD1].Acquired = false;
        KingPerks.Perks[KingPerks.PerkId.ArrowCD2].Acquired = false;
        KingPerks.Perks[KingPerks.PerkId.DodgeInvulnerable].Acquired = false;
        KingPerks.Perks[KingPerks.PerkId.CelestialArrow].Acquired = false;
        KingPerks.Perks[KingPerks.PerkId.BulletTimeDuration1].Acquired = false;
        KingPerks.Perks[KingPerks.PerkId.BulletTimeDuration2].Acquired = false;
        KingPerks.Perks[KingPerks.PerkId.ExplosionOnCrit].Acquired = false;
        KingPerks.Perks[KingPerks.PerkId.GhostArrow].Acquired = false;
        KingPerks.Perks[KingPerks.PerkId.PowerArrow].Acquired = false;
        KingPerks.Perks[KingPerks.PerkId.MultiShot].Acquired = false;
        KingPerks.Perks[KingPerks.PerkId.InverseTPArrow].Acquired = false;
        KingPerks.Perks[KingPerks.PerkId.Cronofragment].Acquired = false;
        
        KingVariables._arrowCDPerks = 0;

        SkillController king = KingVariables._skillController;
        BowController bow = KingVariables._bowController;
        bow.bloodArrowPermitted = false;
        bow.darkArrowPermitted = false;
        bow.trueVisionArrowPermitted = false;
        
        // True when exactly one of light and crystal arrows is allowed; the bow then switches
        // arrow after readyTime/4 real seconds.
        if(_timeTrial.lightArrowPermitted && !_timeTrial.crystalArrowPermitted || !_timeTrial.lightArrowPermitted && _timeTrial.crystalArrowPermitted)
        {
            DOVirtual.DelayedCall(readyTime/4, () =>
                {
                    bow.SwitchArrow();
                },
                true);
        }

        KingVariables._characterHealing.AbilityPermitted = false;
        king.scytheAttackAllowed = false;
        king.throwScytheAllowed = false;
        king.darkPortalAllowed = false;
        king.darkPortalMaxLoads = 0;
        king.darkPortalCurrentLoads = 0;
        king.darkShieldAllowed = false;
        king.spearAttackAllowed = false;
        king.katanaSlashAllowed = false;
        king.katanaFeintAllowed = false;
        king.hardAttack = false;
        
        // The king is made immune to dark, and the flag is copied into a global shader int (1 or
        // 0) that shaders can read.
        KingVariables._health.ImmuneToDark = true;
        Shader.SetGlobalInt(ShaderImmuneToDark, KingVariables._health.ImmuneToDark?1:0);
        KingVariables._characterDash.AbilityPermitted = true;
        KingVariables._characterDash.DashCooldown = _timeTrial.dashCooldown; 
        KingVariables._characterJump.SetNumberOfJumps(_timeTrial.numberOfJumps);
        KingVariables._characterWalljump.AbilityPermitted = _timeTrial.wallClinging;
        KingVariables._characterWallClinging.AbilityPermitted = _timeTrial.wallClinging;
        bow.ShotAmount = _timeTrial.shotAmount;
        bow.ShotCoolDown = _timeTrial.shotCooldown;
        bow.lightArrowPermitted = _timeTrial.lightArrowPermitted;
        bow.crystalArrowPermitted = _timeTrial.crystalArrowPermitted;

        // With no shots allowed, the minion object is hidden if there is one.
        if (_timeTrial.shotAmount == 0 && KingVariables._minion != null)
            KingVariables._minion.gameObject.SetActive(false);
    }
    
    /// <summary>
    /// Starts a replay of the best run: the normal start sequence with the king frozen and the
    /// camera following the ghost, with boundaries using the targets' midpoint. The first camera
    /// target is stored as the king's so ResetTimeTrial can restore it.
    /// </summary>
    private void GhostRep()
    {
        _ghostRunning = true;
        // StartCoroutine runs the sequence up to its first yield before returning, so the freeze
        // and UI setup are already done when the camera switches below.
        StartTimeTrial();
        _kingTarget = ProCamera2D.Instance.CameraTargets[0];
        ProCamera2D.Instance.RemoveAllCameraTargets();
        ProCamera2D.Instance.AddCameraTarget(ghostGameObject.transform);
        
        foreach (var boundary in _boundaries)
        {
            var p2DTriggerBoundary = boundary.GetComponent<ProCamera2DTriggerBoundaries>();
            p2DTriggerBoundary.UseKingAsTarget = false;
            p2DTriggerBoundary.UseTargetsMidPoint = true;
        }
    }

    /// <summary>
    /// Once the king exists and one second has passed, the first visit to this trial marks it
    /// discovered and advances Quest39; later visits skip this.
    /// </summary>
    private IEnumerator CheckQuest()
    {
        
        yield return new WaitUntil(() => KingVariables._theKing != null);
        yield return new WaitForSeconds(1);
        if (!ESAsync.Load(_timeTrial.timeTrialName + "Discovered", false))
        {
            ESAsync.Save(_timeTrial.timeTrialName + "Discovered", true);
            // With no saved quest key, the quest starts at stage 1 and is shown as new. Otherwise
            // its stage goes up by one and it is shown as done when IsNextStageLast says so, or as
            // updated.
            if (!ESAsync.KeyExists("Quest." + QuestManager.QuestId.Quest39))
            {
                PersistentSingleton<QuestManager>.Instance.SetQuestStage(QuestManager.QuestId.Quest39, 1);
                FindObjectOfType<QuestInfoText>()?.QuestText(QuestManager.QuestId.Quest39.ToString(),
                    QuestManager.QuestNewUpdatedDone.New.ToString());
            }
            else
            {
                PersistentSingleton<QuestManager>.Instance.SetQuestStage(QuestManager.QuestId.Quest39,
                    PersistentSingleton<QuestManager>.Instance.GetQuestStage(QuestManager.QuestId.Quest39) + 1);
                FindObjectOfType<QuestInfoText>()?.QuestText(
                    QuestManager.QuestId.Quest39.ToString(),
                    PersistentSingleton<QuestManager>.Instance.IsNextStageLast(QuestManager.QuestId.Quest39)
                        ? QuestManager.QuestNewUpdatedDone.Done.ToString()
                        : QuestManager.QuestNewUpdatedDone.Updated.ToString());
            }
        }
    }

    /// <summary>
    /// Exit sequence: freeze the king, open the portal, play the walk-in, stop any dash and fall
    /// effects, make the king invulnerable, store the entry point and health, then load the
    /// destination read at Start.
    /// </summary>
    private IEnumerator GoToNextLevelCoroutine()
    {
        FreezeKingScript.FreezeKingStatic();
        portalAnimator.SetTrigger("Open");
        yield return new WaitForSeconds(1.0f);
        KingVariables._kingAnimator.SetBool("WalkBackground", true);
        //----  La animacion de entrar dura 0.5 -----

        yield return new WaitForSeconds(0.5f);

        if (KingVariables._theKing != null)
        {
            if (KingVariables._kingAnimator.GetBool("Dashing"))
            {
                KingVariables._characterDash.StopDash();
            }

            KingVariables._Character.highFallStartFeedbacks.StopFeedbacks();
        }

        if (KingVariables._health != null)
        {
            KingVariables._health.Invulnerable = true;
        }

        // The entry point is stored for the destination scene, facing right.
        GameManager.Instance.StorePointsOfEntry(_levelName, _pointOfEntryIndex, Character.FacingDirections.Right);

        if (KingVariables._theKing != null)
        {
            ESAsync.Save("currentHealth", KingVariables._health.CurrentHealth);
        }

        if (AudioManager.Instance)
        {
            AudioManager.Instance.InterTransitionScene();
        }

        LevelManager.Instance.GotoLevel(_levelName);
    }

    /// <summary>
    /// Starts the exit sequence.
    /// </summary>
    public void GoToNextLevel()
    {
        StartCoroutine(GoToNextLevelCoroutine());
    }
}
