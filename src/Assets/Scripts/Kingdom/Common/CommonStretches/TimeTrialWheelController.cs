/*
 * Runs a selection wheel that lets the player browse time trials and then teleport into the
 * selected one. OpenWheel freezes the king, disables the interaction collider and shows the
 * prompt. From then on, Update reads Rewired input each frame. In wheel mode the horizontal axis
 * steps through trials, cancel closes the wheel, and submit switches to a sub-menu unless the
 * trial is locked. In menu mode, cancel goes back to the wheel. Each step refreshes the animator
 * target, the leaderboard, the skill ticks, the medal times and the saved best for the current
 * index. TeleportToTrial records the return point and loads the trial level.
 */
using System.Collections;
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using MoreMountains.Tools;
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class TimeTrialWheelController : MonoBehaviour
{
    [SerializeField] private Animator promptAnimator;
    [SerializeField] private Animator portalAnimator;
    [SerializeField] private GameObject wheelGameObject;
    [SerializeField] private BoxCollider2D keyActionCollider;
    [SerializeField] private GameObject promptFather;
    /// <summary>
    /// Cooldown in seconds between wheel steps; holding the stick moves one trial per interval.
    /// </summary>
    [SerializeField] private float timeForEachWheelMovement;

    [Header("Skills")] [SerializeField] private TextMeshProUGUI dashCooldownText;

    [SerializeField] private TextMeshProUGUI arrowCooldownText;

    [SerializeField] private GameObject[] jumpsCheckTicks;

    [SerializeField] private GameObject wallClingingCheckTick;

    [SerializeField] private GameObject lightArrowCheckTick;

    [SerializeField] private GameObject crystalArrowCheckTick;

    [SerializeField] private GameObject[] numberArrowsCheckTicks;

    [Header("Times")] [SerializeField] private GameObject lockedGameObject;

    [SerializeField] private GameObject infoParent;

    [SerializeField] private GameObject menuParent;

    [SerializeField] private GameObject noTimeGameObject;

    [SerializeField] private TextMeshProUGUI bestText;
    [SerializeField] private TextMeshProUGUI trialNameText;

    [SerializeField] private GameObject platinumMedal;
    [SerializeField] private GameObject goldMedal;
    [SerializeField] private GameObject silverMedal;
    [SerializeField] private GameObject bronzeMedal;

    [SerializeField] private UILeaderboard uiLeaderboard;

    [Header("Medals")] [SerializeField] private TextMeshProUGUI platinumMedalText;

    [SerializeField] private TextMeshProUGUI goldMedalText;

    [SerializeField] private TextMeshProUGUI silverMedalText;

    [SerializeField] private TextMeshProUGUI bronzeMedalText;

    [Header("Feedbacks")] [SerializeField] private MMFeedbacks openFeedbacks;

    [SerializeField] private MMFeedbacks closeFeedbacks;

    [SerializeField] private MMFeedbacks moveFeedbacks;

    [SerializeField] private MMFeedbacks deniedFeedbacks;

    /// <summary>
    /// Set while a step coroutine runs, so extra steps started by a held stick end at once instead
    /// of stacking.
    /// </summary>
    private bool _movingWheel;

    /// <summary>
    /// _opened gates all input handling. _onMenu decides whether Update runs the wheel branch or
    /// the menu branch.
    /// </summary>
    private bool _opened;
    private bool _onMenu;

    private Player _player;
    /// <summary>
    /// Ranges over 0 to 12 and wraps at both ends, so GameManager.timeTrials needs at least 13
    /// entries.
    /// </summary>
    private int _currentWheelIndex;

    /// <summary>
    /// The animator parameter hash is computed once. The value passed to it is the wheel index plus
    /// one, so index 0 drives level 1 and index 12 drives level 13.
    /// </summary>
    private static readonly int TargetLevel = Animator.StringToHash("TargetLevel");
    private TimeTrial[] _timeTrials;


    private void Start()
    {
        _player = _player = ReInput.players.GetPlayer(0);
        _timeTrials = GameManager.Instance.timeTrials;
    }

    /// <summary>
    /// Input is ignored until the open coroutine sets _opened, one frame after OpenWheel.
    /// </summary>
    private void Update()
    {
        if (!_opened)
            return;

        if (!_onMenu)
        {
            if (_player.GetButtonDown((int)RewiredConsts.Action.UICancel))
            {
                CloseWheel();
            }

            // The dead zone is ±0.2. Readings inside it do nothing, and readings beyond it start a
            // step every frame; the _movingWheel guard throws away all but one step per interval.
            switch (_player.GetAxis((int)RewiredConsts.Action.UIHorizontal))
            {
                case > 0.2f:
                    StartCoroutine(MoveWheelCoroutine(true));
                    break;
                case < -0.2f:
                    StartCoroutine(MoveWheelCoroutine(false));
                    break;
            }

            if (!_player.GetButtonDown((int)RewiredConsts.Action.UISubmit)) return;
            // A locked trial shows lockedGameObject, so submit plays the denied feedback and stays
            // in wheel mode.
            if (lockedGameObject.activeSelf)
            {
                deniedFeedbacks.Play();
                return;
            }

            _onMenu = true;
            infoParent.SetActive(false);
            menuParent.SetActive(true);
        }

        // Reached in menu mode, or in the same frame submit has just switched into it. Cancel
        // there returns to the info view.
        if (!_onMenu || !_player.GetButtonDown((int)RewiredConsts.Action.UICancel)) return;
        GoBack();
    }


    /// <summary>
    /// The wrap works like this: moving right from 12 goes to 0, and moving left from 0 goes to 12.
    /// The index changes before the refresh, so every call below reads the new trial.
    /// </summary>
    private IEnumerator MoveWheelCoroutine(bool isRight)
    {
        if (_movingWheel)
            yield break;

        _movingWheel = true;

        if (isRight)
        {
            if (_currentWheelIndex == 12)
            {
                _currentWheelIndex = 0;
            }
            else
            {
                _currentWheelIndex += 1;
            }
        }
        else
        {
            if (_currentWheelIndex == 0)
            {
                _currentWheelIndex = 12;
            }
            else
            {
                _currentWheelIndex -= 1;
            }
        }

        // A trial counts as discovered only when its "Discovered" save flag is true. Undiscovered
        // trials hide the leaderboard and info and show the lock.
        if (!ESAsync.Load(_timeTrials[_currentWheelIndex].timeTrialName + "Discovered", false))
        {
            uiLeaderboard.gameObject.SetActive(false);
            lockedGameObject.SetActive(true);
            infoParent.SetActive(false);
        }
        else
        {
            uiLeaderboard.LeaderboardId = _timeTrials[_currentWheelIndex].leaderBoardId;
            // The leaderboard is loaded and shown only when PlayFab is initialized and the player
            // is not age-restricted.
            if (PlayFabManager.Initialized && !GameManager.Instance.ageRestricted)
            {
                uiLeaderboard.LoadLeaderboard();
                uiLeaderboard.gameObject.SetActive(true);
            }

            lockedGameObject.SetActive(false);
            infoParent.SetActive(true);
        }

        promptAnimator.SetInteger(TargetLevel, _currentWheelIndex + 1);
        UpdateText();
        UpdateMedalInfo(platinumMedalText, _timeTrials[_currentWheelIndex].platinumMedalTime);
        UpdateMedalInfo(goldMedalText, _timeTrials[_currentWheelIndex].goldMedalTime);
        UpdateMedalInfo(silverMedalText, _timeTrials[_currentWheelIndex].silverMedalTime);
        UpdateMedalInfo(bronzeMedalText, _timeTrials[_currentWheelIndex].bronzeMedalTime);
        UpdateBestInfo();

        moveFeedbacks.Play();

        // _movingWheel is cleared only after the wait, which is what spaces out held-stick steps.
        yield return new WaitForSeconds(timeForEachWheelMovement);

        _movingWheel = false;
    }

    /// <summary>
    /// Same skill display as the single-trial prompt, but read from the wheel's current entry. The
    /// first jump tick is always on, and the other ticks need more than 1 or more than 2 jumps or
    /// arrows.
    /// </summary>
    public void UpdateText()
    {
        dashCooldownText.text = $"{_timeTrials[_currentWheelIndex].dashCooldown}";

        var jumpsIndex = _timeTrials[_currentWheelIndex].numberOfJumps;

        jumpsCheckTicks[0].SetActive(true);
        jumpsCheckTicks[1].SetActive(jumpsIndex > 1);
        jumpsCheckTicks[2].SetActive(jumpsIndex > 2);

        wallClingingCheckTick.SetActive(_timeTrials[_currentWheelIndex].wallClinging);

        lightArrowCheckTick.SetActive(_timeTrials[_currentWheelIndex].lightArrowPermitted);

        crystalArrowCheckTick.SetActive(_timeTrials[_currentWheelIndex].crystalArrowPermitted);

        var shotIndex = _timeTrials[_currentWheelIndex].shotAmount;

        numberArrowsCheckTicks[0].SetActive(shotIndex > 0);
        numberArrowsCheckTicks[1].SetActive(shotIndex > 1);
        numberArrowsCheckTicks[2].SetActive(shotIndex > 2);

        arrowCooldownText.text = $"{_timeTrials[_currentWheelIndex].shotCooldown}";
    }

    public void OpenWheel()
    {
        StartCoroutine(OpenWheelCoroutine());
    }

    /// <summary>
    /// Freezes the king and turns off camera-look and the interaction collider before showing
    /// anything.
    /// </summary>
    private IEnumerator OpenWheelCoroutine()
    {
        FreezeKingScript.FreezeKingStatic();

        KingVariables._characterMoveCameraAround.AbilityPermitted = false;
        keyActionCollider.enabled = false;
        // _opened is set only after a frame, so a GetButtonDown press in the frame the wheel was
        // opened is no longer down when Update first handles input.
        yield return null;

        _opened = true;
        promptFather.SetActive(true);
        // Reopening keeps the last _currentWheelIndex, so the wheel starts on the trial the player
        // viewed before. The refresh below repeats the per-step refresh of MoveWheelCoroutine.
        promptAnimator.SetInteger(TargetLevel, _currentWheelIndex + 1);

        if (!ESAsync.Load(_timeTrials[_currentWheelIndex].timeTrialName + "Discovered", false))
        {
            uiLeaderboard.gameObject.SetActive(false);
            lockedGameObject.SetActive(true);
            infoParent.SetActive(false);
        }
        else
        {
            uiLeaderboard.LeaderboardId = _timeTrials[_currentWheelIndex].leaderBoardId;
            if (PlayFabManager.Initialized && !GameManager.Instance.ageRestricted)
            {
                uiLeaderboard.LoadLeaderboard();
                uiLeaderboard.gameObject.SetActive(true);
            }

            lockedGameObject.SetActive(false);
            infoParent.SetActive(true);
        }


        UpdateText();
        UpdateMedalInfo(platinumMedalText, _timeTrials[_currentWheelIndex].platinumMedalTime);
        UpdateMedalInfo(goldMedalText, _timeTrials[_currentWheelIndex].goldMedalTime);
        UpdateMedalInfo(silverMedalText, _timeTrials[_currentWheelIndex].silverMedalTime);
        UpdateMedalInfo(bronzeMedalText, _timeTrials[_currentWheelIndex].bronzeMedalTime);
        UpdateBestInfo();

        openFeedbacks.Play();
    }


    public void CloseWheel()
    {
        StartCoroutine(CloseWheelCoroutine());
    }

    /// <summary>
    /// Input stops and camera-look comes back right away. The interaction collider is re-enabled
    /// only a frame later, after the frame of the closing press.
    /// </summary>
    private IEnumerator CloseWheelCoroutine()
    {
        _opened = false;

        KingVariables._characterMoveCameraAround.AbilityPermitted = true;

        promptFather.SetActive(false);
        uiLeaderboard.gameObject.SetActive(false);
        yield return null;
        keyActionCollider.enabled = true;

        FreezeKingScript.UnFreezeKingStatic();

        closeFeedbacks.Play();
    }

    /// <summary>
    /// Formats seconds as minutes:seconds.hundredths, so 75.456 shows as "01:15.45".
    /// </summary>
    private void UpdateMedalInfo(TextMeshProUGUI tmp, float time)
    {
        var minutes = Mathf.FloorToInt(time / 60);
        float seconds = Mathf.FloorToInt(time % 60);
        float milliseconds = Mathf.FloorToInt(time % 1 * 100);
        tmp.text = $"{minutes:00}:{seconds:00}.{milliseconds:00}";
    }

    /// <summary>
    /// Medal ranks 1 to 4 map to bronze, silver, gold and platinum. Other values hide every medal
    /// and leave the text white. A best time of 0, the load default, hides the best-time text.
    /// </summary>
    private void UpdateBestInfo()
    {
        var medalIndex =
            ESAsync.Load(_timeTrials[_currentWheelIndex].timeTrialName + "MedalIndex", 0);

        switch (medalIndex)
        {
            case 1:
                platinumMedal.SetActive(false);
                goldMedal.SetActive(false);
                silverMedal.SetActive(false);
                bronzeMedal.SetActive(true);

                bestText.color = new Color(0.8784314f, 0.5411765f, 0.21176471f);

                break;

            case 2:
                platinumMedal.SetActive(false);
                goldMedal.SetActive(false);
                silverMedal.SetActive(true);
                bronzeMedal.SetActive(false);

                bestText.color = new Color(0.7529412f, 0.7529412f, 0.7529412f);

                break;

            case 3:
                platinumMedal.SetActive(false);
                goldMedal.SetActive(true);
                silverMedal.SetActive(false);
                bronzeMedal.SetActive(false);

                bestText.color = new Color(1f, 0.84313726f, 0f);

                break;

            case 4:
                platinumMedal.SetActive(true);
                goldMedal.SetActive(false);
                silverMedal.SetActive(false);
                bronzeMedal.SetActive(false);

                bestText.color = new Color(0.015686275f, 0.7058824f, 0.7058824f);

                break;

            default:
                platinumMedal.SetActive(false);
                goldMedal.SetActive(false);
                silverMedal.SetActive(false);
                bronzeMedal.SetActive(false);

                bestText.color = Color.white;

                break;
        }

        var bestTime = ESAsync.Load(_timeTrials[_currentWheelIndex].timeTrialName + ".PersonalBest", 0f);
        trialNameText.text =
            Fungus.Localization.GetLocalizedString(_timeTrials[_currentWheelIndex].timeTrialName +
                                                   ".Name");

        if (bestTime != 0)
        {
            bestText.gameObject.SetActive(true);
            UpdateMedalInfo(bestText, bestTime);
        }
        else
        {
            bestText.gameObject.SetActive(false);
        }
    }


    public void TeleportToTrial()
    {
        StartCoroutine(TeleportToTrialCoroutine());
    }

    /// <summary>
    /// Hides the prompt and then waits for the portal animation (1 s) and the walk animation (0.5
    /// s). It saves the current scene and a fixed entry index for the return trip, then enters the
    /// selected trial at point 0 facing right.
    /// </summary>
    private IEnumerator TeleportToTrialCoroutine()
    {
        promptFather.SetActive(false);

        portalAnimator.SetTrigger("Open");
        yield return new WaitForSeconds(1f);
        KingVariables._kingAnimator.SetBool("WalkBackground", true);
        yield return new WaitForSeconds(0.5f);

        ESAsync.Save("TrialLastSceneName", SceneManager.GetActiveScene().name);
        ESAsync.Save("TrialLastSceneIndex", 8);

        yield return null;

        GameManager.Instance.StorePointsOfEntry(_timeTrials[_currentWheelIndex].timeTrialName, 0,
            Character.FacingDirections.Right);

        LevelManager.Instance.GotoLevel(_timeTrials[_currentWheelIndex].timeTrialName);
    }

    public void GoBack()
    {
        StartCoroutine(GoBackCoroutine());
    }

    /// <summary>
    /// Swaps the menu back to the info view at once. _onMenu is cleared only after a frame, so
    /// Update keeps handling input in menu mode for the rest of this frame.
    /// </summary>
    private IEnumerator GoBackCoroutine()
    {
        infoParent.SetActive(true);
        menuParent.SetActive(false);

        yield return null;

        _onMenu = false;
    }
}
