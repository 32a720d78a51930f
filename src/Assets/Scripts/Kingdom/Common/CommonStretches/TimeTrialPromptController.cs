/*
 * Fills a static info panel for the one trial chosen by the linked TimeTrialMonolithController.
 * Start caches GameManager.timeTrials and then fills the panel once from the entry at the
 * monolith's TimeTrialIndex. It shows the allowed skills as text and check ticks, the four medal
 * target times, the saved best medal and personal best, and the localized trial name. OpenPrompt
 * and ClosePrompt only show and hide the panel root. Nothing refreshes the panel after Start, so
 * changing the monolith's index later leaves old values on screen.
 */
using MoreMountains.CorgiEngine;
using MoreMountains.Tools;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class TimeTrialPromptController : MonoBehaviour
{
    [SerializeField] private TimeTrialMonolithController _timeTrialMonolithController;
    [SerializeField] private GameObject promptFather;

    [Header("Skills")] [SerializeField] private TextMeshProUGUI dashCooldownText;

    [SerializeField] private TextMeshProUGUI arrowCooldownText;

    [SerializeField] private GameObject[] jumpsCheckTicks;

    [SerializeField] private GameObject wallClingingCheckTick;

    [SerializeField] private GameObject lightArrowCheckTick;

    [SerializeField] private GameObject crystalArrowCheckTick;

    [SerializeField] private GameObject[] numberArrowsCheckTicks;

    [Header("Times")] [SerializeField] private TextMeshProUGUI bestText;
    [SerializeField] private TextMeshProUGUI trialNameText;

    [SerializeField] private GameObject platinumMedal;
    [SerializeField] private GameObject goldMedal;
    [SerializeField] private GameObject silverMedal;
    [SerializeField] private GameObject bronzeMedal;

    [Header("Medals")] [SerializeField] private TextMeshProUGUI platinumMedalText;

    [SerializeField] private TextMeshProUGUI goldMedalText;

    [SerializeField] private TextMeshProUGUI silverMedalText;

    [SerializeField] private TextMeshProUGUI bronzeMedalText;


    private bool _movingWheel;

    private bool _opened;
    private bool _onMenu;

    private Rewired.Player _player;
    private TimeTrial[] _timeTrials;


    /// <summary>
    /// The monolith's TimeTrialIndex must be a valid index into GameManager.timeTrials, or every
    /// lookup below throws.
    /// </summary>
    private void Start()
    {
        _timeTrials = GameManager.Instance.timeTrials;
        UpdateText();
        UpdateMedalInfo(platinumMedalText, _timeTrials[_timeTrialMonolithController.TimeTrialIndex].platinumMedalTime);
        UpdateMedalInfo(goldMedalText, _timeTrials[_timeTrialMonolithController.TimeTrialIndex].goldMedalTime);
        UpdateMedalInfo(silverMedalText, _timeTrials[_timeTrialMonolithController.TimeTrialIndex].silverMedalTime);
        UpdateMedalInfo(bronzeMedalText, _timeTrials[_timeTrialMonolithController.TimeTrialIndex].bronzeMedalTime);
        UpdateBestInfo();
    }

    /// <summary>
    /// Reads the trial's skill limits straight into the UI, and needs at least three entries in
    /// each tick array.
    /// </summary>
    public void UpdateText()
    {
        dashCooldownText.text = $"{_timeTrials[_timeTrialMonolithController.TimeTrialIndex].dashCooldown}";

        var jumpsIndex = _timeTrials[_timeTrialMonolithController.TimeTrialIndex].numberOfJumps;

        // The first jump tick is always on. The next two light up for more than one and more than
        // two jumps, so two jumps show ticks 0 and 1.
        jumpsCheckTicks[0].SetActive(true);
        jumpsCheckTicks[1].SetActive(jumpsIndex > 1);
        jumpsCheckTicks[2].SetActive(jumpsIndex > 2);

        wallClingingCheckTick.SetActive(_timeTrials[_timeTrialMonolithController.TimeTrialIndex].wallClinging);

        lightArrowCheckTick.SetActive(_timeTrials[_timeTrialMonolithController.TimeTrialIndex].lightArrowPermitted);

        crystalArrowCheckTick.SetActive(_timeTrials[_timeTrialMonolithController.TimeTrialIndex].crystalArrowPermitted);

        var shotIndex = _timeTrials[_timeTrialMonolithController.TimeTrialIndex].shotAmount;

        // Shows one tick per allowed arrow, up to three. A shotAmount of 0 hides all of them, and
        // any value above 3 still shows only three.
        numberArrowsCheckTicks[0].SetActive(shotIndex > 0);
        numberArrowsCheckTicks[1].SetActive(shotIndex > 1);
        numberArrowsCheckTicks[2].SetActive(shotIndex > 2);

        arrowCooldownText.text = $"{_timeTrials[_timeTrialMonolithController.TimeTrialIndex].shotCooldown}";
    }

    public void OpenPrompt()
    {
        promptFather.SetActive(true);
    }

    public void ClosePrompt()
    {
        promptFather.SetActive(false);
    }


    /// <summary>
    /// Writes a time in seconds as minutes:seconds.hundredths. For example, 75.456 gives minutes 1,
    /// seconds 15 and floor(0.456 * 100) = 45, which shows as "01:15.45". Floating-point error in
    /// the remainder can make the last digit one lower.
    /// </summary>
    private void UpdateMedalInfo(TextMeshProUGUI tmp, float time)
    {
        var minutes = Mathf.FloorToInt(time / 60);
        float seconds = Mathf.FloorToInt(time % 60);
        float milliseconds = Mathf.FloorToInt(time % 1 * 100);
        tmp.text = $"{minutes:00}:{seconds:00}.{milliseconds:00}";
    }

    /// <summary>
    /// Loads the saved medal rank and personal best for this trial from keys built on its
    /// timeTrialName. The two key suffixes differ: "MedalIndex" has no dot, while ".PersonalBest"
    /// does.
    /// </summary>
    private void UpdateBestInfo()
    {
        var medalIndex =
            ESAsync.Load(_timeTrials[_timeTrialMonolithController.TimeTrialIndex].timeTrialName + "MedalIndex", 0);

        // Ranks 1 to 4 show bronze, silver, gold and platinum in turn, each with its own text
        // tint. Any other value, including the default 0, hides all medals and uses white.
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

        var bestTime = ESAsync.Load(_timeTrials[_timeTrialMonolithController.TimeTrialIndex].timeTrialName + ".PersonalBest", 0f);
        // The title is looked up in Fungus localization under the trial name plus ".Name", and is
        // set whether or not a best time exists.
        trialNameText.text = Fungus.Localization.GetLocalizedString(_timeTrials[_timeTrialMonolithController.TimeTrialIndex].timeTrialName + ".Name");

        // A stored best of 0, which is also the load default, is treated as no attempt and hides
        // the best-time text.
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
}
