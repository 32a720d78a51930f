/*
 * Draws up to three bow cooldown slots from the BowController's CoolDowns array and colours them
 * by the arrow type in use. Start takes the controller from KingVariables and the per-arrow
 * charged feedbacks from arrowChargedFB's children, then starts a two-second delay before arrow
 * feedbacks may play. Each Update works out the effective arrow index (0 to 4) and its feedback,
 * then UpdateCd1, UpdateCd2 and UpdateCd3 each handle one CoolDowns entry. A slot is hidden when
 * the array is too short. Its fill is the cooldown value, and it plays the ready feedbacks once
 * when it leaves cooldown, unless a recent death mutes them.
 */
using System.Collections;
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using UnityEngine;
using UnityEngine.UI;

public class BowCoolDownHUD : MonoBehaviour
{
    [Header("References")] [SerializeField]
    private Image cd1BackgroundImage;

    [SerializeField] private GameObject cd1Image;
    [SerializeField] private Text cd1Time;
    [SerializeField] private Image cd2BackgroundImage;
    [SerializeField] private GameObject cd2Image;
    [SerializeField] private Text cd2Time;
    [SerializeField] private Image cd3BackgroundImage;
    [SerializeField] private GameObject cd3Image;
    [SerializeField] private Text cd3Time;

    /// <summary>
    /// Each arrow type has three colours: ready, in cooldown, and inside darkness; the switches in
    /// the slot updates pick one by _arrowSelected.
    /// </summary>
    [Header("Light Arrow")] [SerializeField]
    private Color lightColor = new(0.25f, 0.25f, 0f, 1f);

    [SerializeField] private Color lightColorInCD = Color.yellow;
    [SerializeField] private Color lightColorInsideDark = Color.yellow;

    [Header("Crystal Arrow")] [SerializeField]
    private Color crystalColor = new(0f, 0.166f, 0.25f, 1f);

    [SerializeField] private Color crystalColorInCD = Color.cyan;
    [SerializeField] private Color crystalColorInsideDark = Color.cyan;

    [Header("Dark Arrow")] [SerializeField]
    private Color darkColor = new(0.311f, 0, 0.311f);

    [SerializeField] private Color darkColorInCD = Color.magenta;
    [SerializeField] private Color darkColorInsideDark = Color.magenta;

    [Header("Blood Arrow")] [SerializeField]
    private Color bloodColor = new(0.321f, 0, 0);

    [SerializeField] private Color bloodColorInCD = Color.red;
    [SerializeField] private Color bloodColorInsideDark = Color.red;

    [Header("Ghost Arrow")] [SerializeField]
    private Color ghostColor = new(0.321f, 0, 0);

    [SerializeField] private Color ghostColorInCD = Color.red;
    [SerializeField] private Color ghostColorInsideDark = Color.red;

    [Header("Feedbacks")]
    [SerializeField] private MMFeedbacks coolDownLoadedFeedbacks;
    [SerializeField] private GameObject arrowChargedFB;
    
    private BowController _bowController;
    private Animator _cd1Animator;
    private Animator _cd2Animator;
    private Animator _cd3Animator;
    private static readonly int AnimatorStatus = Animator.StringToHash("status");
    /// <summary>
    /// Indexed directly by _arrowSelected, so arrowChargedFB needs at least five MMFeedbacks
    /// children ordered light, crystal, dark, blood, ghost.
    /// </summary>
    private MMFeedbacks[] _arrowChargedFeedbacksArray;
    private MMFeedbacks _arrowFeedbacks;

    /// <summary>
    /// After Update remaps it, this value is also the animator status of a ready slot and the index
    /// into _arrowChargedFeedbacksArray.
    /// </summary>
    private int _arrowSelected; // 0 is light, 1 is Crystal, 2 is dark, 3 is blood, 4 is ghost

    /// <summary>
    /// Hysteresis flags: a slot enters cooldown when its fill reaches 0 and leaves only when it
    /// reaches 1, so a fill of 0.5 keeps whichever state it already had.
    /// </summary>
    private bool _arrow1InCD;
    private bool _arrow2InCD;
    private bool _arrow3InCD;

    /// <summary>
    /// Starting true means no ready feedback plays until a slot has first gone through cooldown
    /// outside darkness.
    /// </summary>
    private bool _fb1Playing = true;
    private bool _fb2Playing = true;
    private bool _fb3Playing = true;
    private bool _firstShot;
    /// <summary>
    /// Becomes true two seconds after Start; before then only coolDownLoadedFeedbacks plays when a
    /// slot becomes ready.
    /// </summary>
    private bool fbIsStart;
    
    /// <summary>
    /// Ready feedbacks are muted while Time.time is below this value.
    /// </summary>
    private float _deathLastTime;
    
    
    private void Start()
    {
        _bowController = KingVariables._bowController;
        _cd1Animator = cd1Image.GetComponent<Animator>();
        _cd2Animator = cd2Image.GetComponent<Animator>();
        _cd3Animator = cd3Image.GetComponent<Animator>();
        _arrowChargedFeedbacksArray = arrowChargedFB.GetComponentsInChildren<MMFeedbacks>();
        StartCoroutine(CoolDownActiveFeedbacks());
    }

    private void Update()
    {
        // The controller is read once in Start; while it or its CoolDowns is missing nothing is
        // drawn or updated.
        if (!_bowController || _bowController.CoolDowns == null) return;

        if (KingVariables._Character.ConditionState.CurrentState == CharacterStates.CharacterConditions.Dead)
        {
            // Refreshed every frame the character is dead, so the mute lasts until 3 seconds after
            // the last dead frame when TotalDie is set, otherwise 1 second; dying at t=10 with
            // TotalDie gives no feedback before t=13.
            _deathLastTime = KingVariables._Character.TotalDie? Time.time + 3: Time.time + 1;
        }

        _arrowSelected = _bowController.SelectedArrowIndex;
        
        // Blood overrides any selection; otherwise light becomes dark when the dark arrow is
        // usable (index 0 becomes 2) and crystal becomes ghost once the GhostArrow perk is
        // acquired (1 becomes 4).
        if (_bowController.BloodArrow)
        {
            _arrowSelected = 3;
        }
        else if (_arrowSelected == 0 && _bowController.CanUseDarkArrow)
        {
            _arrowSelected = 2;
        }
        else if (_arrowSelected == 1 && KingPerks.Perks[KingPerks.PerkId.GhostArrow].Acquired)
        {
            _arrowSelected = 4;
        }
        
        // One feedback object is chosen per frame and shared by all three slots, which reposition
        // it before playing.
        _arrowFeedbacks = _arrowChargedFeedbacksArray[_arrowSelected];
        
        UpdateCd1();
        UpdateCd2();
        UpdateCd3();
    }

    /// <summary>
    /// Slot 1 mirrors CoolDowns[0] and is shown only when the array has at least one entry.
    /// </summary>
    private void UpdateCd1()
    {
        if (_bowController.CoolDowns.Length > 0)
        {
            cd1Image.transform.parent.gameObject.SetActive(true);
            cd1BackgroundImage.fillAmount = _bowController.CoolDowns[0];

            // With fill 0 after a shot the slot enters cooldown; it stays there through partial
            // fills until the fill reaches 1.
            if (!_arrow1InCD && cd1BackgroundImage.fillAmount <= 0)
            {
                _arrow1InCD = true;
            }
            else if (_arrow1InCD && cd1BackgroundImage.fillAmount >= 1)
            {
                _arrow1InCD = false;
            }

            // Darkness takes precedence over cooldown, uses animator status -1 and leaves
            // _fb1Playing alone, so a cooldown that starts and ends entirely inside darkness plays
            // no ready feedback.
            if (_bowController.InsideDark)
            {
                switch (_arrowSelected)
                {
                    case 0:
                        cd1BackgroundImage.color = lightColorInsideDark;
                        break;
                    case 1:
                        cd1BackgroundImage.color = crystalColorInsideDark;
                        break;
                    case 2:
                        cd1BackgroundImage.color = darkColorInsideDark;
                        break;
                    case 3:
                        cd1BackgroundImage.color = bloodColorInsideDark;
                        break;
                    case 4:
                        cd1BackgroundImage.color = ghostColorInsideDark;
                        break;
                }

                _cd1Animator.SetInteger(AnimatorStatus, -1);
            }
            else if (_arrow1InCD)
            {
                switch (_arrowSelected)
                {
                    case 0:
                        cd1BackgroundImage.color = lightColorInCD;
                        break;
                    case 1:
                        cd1BackgroundImage.color = crystalColorInCD;
                        break;
                    case 2:
                        cd1BackgroundImage.color = darkColorInCD;
                        break;
                    case 3:
                        cd1BackgroundImage.color = bloodColorInCD;
                        break;
                    case 4:
                        cd1BackgroundImage.color = ghostColorInCD;
                        break;
                }

                _cd1Animator.SetInteger(AnimatorStatus, -1);
                // Arms the one-shot ready feedback for when the slot leaves cooldown.
                _fb1Playing = false;
            }
            else
            {
                switch (_arrowSelected)
                {
                    case 0:
                        cd1BackgroundImage.color = lightColor;
                        break;
                    case 1:
                        cd1BackgroundImage.color = crystalColor;
                        break;
                    case 2:
                        cd1BackgroundImage.color = darkColor;
                        break;
                    case 3:
                        cd1BackgroundImage.color = bloodColor;
                        break;
                    case 4:
                        cd1BackgroundImage.color = ghostColor;
                        break;
                }

                // A ready slot shows the arrow index (0 to 4) as its animator status; the other
                // states use -1.
                _cd1Animator.SetInteger(AnimatorStatus, _arrowSelected);

                if (!_fb1Playing)
                {
                    if (_deathLastTime < Time.time)
                    {
                        // Moves the shared arrow feedback onto this slot so the effect appears
                        // over the slot that became ready.
                        _arrowFeedbacks.transform.position = cd1BackgroundImage.rectTransform.position;

                        if (fbIsStart)
                        {
                            _arrowFeedbacks?.PlayFeedbacks();
                        }
                        coolDownLoadedFeedbacks?.PlayFeedbacks();
                    }
                    // Cleared even when the death mute blocked playback, so a muted feedback is
                    // dropped rather than replayed later.
                    _fb1Playing = true;
                }
            }
        }
        else
        {
            // Hides the slot's parent object when CoolDowns is empty.
            cd1Image.transform.parent.gameObject.SetActive(false);
        }
    }

    
    /// <summary>
    /// Same logic as UpdateCd1 for CoolDowns[1], shown only when the array has at least two
    /// entries, using its own in-cooldown and feedback flags.
    /// </summary>
    private void UpdateCd2()
    {
        if (_bowController.CoolDowns.Length > 1)
        {
            cd2Image.transform.parent.gameObject.SetActive(true);
            cd2BackgroundImage.fillAmount = _bowController.CoolDowns[1];

            // Enters cooldown at fill 0 and leaves at fill 1, keeping its state in between.
            if (!_arrow2InCD && cd2BackgroundImage.fillAmount <= 0)
            {
                _arrow2InCD = true;
            }
            else if (_arrow2InCD && cd2BackgroundImage.fillAmount >= 1)
            {
                _arrow2InCD = false;
            }

            // Inside darkness the slot takes the dark colours and status -1 without arming the
            // ready feedback.
            if (_bowController.InsideDark)
            {
                switch (_arrowSelected)
                {
                    case 0:
                        cd2BackgroundImage.color = lightColorInsideDark;
                        break;
                    case 1:
                        cd2BackgroundImage.color = crystalColorInsideDark;
                        break;
                    case 2:
                        cd2BackgroundImage.color = darkColorInsideDark;
                        break;
                    case 3:
                        cd2BackgroundImage.color = bloodColorInsideDark;
                        break;
                    case 4:
                        cd2BackgroundImage.color = ghostColorInsideDark;
                        break;
                }

                _cd2Animator.SetInteger(AnimatorStatus, -1);
            }
            else if (_arrow2InCD)
            {
                switch (_arrowSelected)
                {
                    case 0:
                        cd2BackgroundImage.color = lightColorInCD;
                        break;
                    case 1:
                        cd2BackgroundImage.color = crystalColorInCD;
                        break;
                    case 2:
                        cd2BackgroundImage.color = darkColorInCD;
                        break;
                    case 3:
                        cd2BackgroundImage.color = bloodColorInCD;
                        break;
                    case 4:
                        cd2BackgroundImage.color = ghostColorInCD;
                        break;
                }

                _cd2Animator.SetInteger(AnimatorStatus, -1);
                // Arms the ready feedback for slot 2.
                _fb2Playing = false;
            }
            else
            {
                switch (_arrowSelected)
                {
                    case 0:
                        cd2BackgroundImage.color = lightColor;
                        break;
                    case 1:
                        cd2BackgroundImage.color = crystalColor;
                        break;
                    case 2:
                        cd2BackgroundImage.color = darkColor;
                        break;
                    case 3:
                        cd2BackgroundImage.color = bloodColor;
                        break;
                    case 4:
                        cd2BackgroundImage.color = ghostColor;
                        break;
                }

                _cd2Animator.SetInteger(AnimatorStatus, _arrowSelected);

                // Plays once when slot 2 turns ready, unless a death mute is active.
                if (!_fb2Playing)
                {
                    if (_deathLastTime < Time.time)
                    {
                        // The shared feedback is moved here, so if several slots turn ready in one
                        // frame the last slot updated gets the effect.
                        _arrowFeedbacks.transform.position = cd2BackgroundImage.rectTransform.position;
                        
                        if (fbIsStart)
                        {
                            _arrowFeedbacks?.PlayFeedbacks();
                        }
                        coolDownLoadedFeedbacks?.PlayFeedbacks();
                    }
                    
                    _fb2Playing = true;
                }
            }
        }
        else
        {
            // Hidden when CoolDowns has fewer than two entries.
            cd2Image.transform.parent.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Same logic as UpdateCd1 for CoolDowns[2], shown only when the array has at least three
    /// entries.
    /// </summary>
    private void UpdateCd3()
    {
        if (_bowController.CoolDowns.Length > 2)
        {
            cd3Image.transform.parent.gameObject.SetActive(true);
            cd3BackgroundImage.fillAmount = _bowController.CoolDowns[2];

            // Same hysteresis: in cooldown from fill 0 until fill 1.
            if (!_arrow3InCD && cd3BackgroundImage.fillAmount <= 0)
            {
                _arrow3InCD = true;
            }
            else if (_arrow3InCD && cd3BackgroundImage.fillAmount >= 1)
            {
                _arrow3InCD = false;
            }

            if (_bowController.InsideDark)
            {
                switch (_arrowSelected)
                {
                    case 0:
                        cd3BackgroundImage.color = lightColorInsideDark;
                        break;
                    case 1:
                        cd3BackgroundImage.color = crystalColorInsideDark;
                        break;
                    case 2:
                        cd3BackgroundImage.color = darkColorInsideDark;
                        break;
                    case 3:
                        cd3BackgroundImage.color = bloodColorInsideDark;
                        break;
                    case 4:
                        cd3BackgroundImage.color = ghostColorInsideDark;
                        break;
                }

                _cd3Animator.SetInteger(AnimatorStatus, -1);
            }
            else if (_arrow3InCD)
            {
                switch (_arrowSelected)
                {
                    case 0:
                        cd3BackgroundImage.color = lightColorInCD;
                        break;
                    case 1:
                        cd3BackgroundImage.color = crystalColorInCD;
                        break;
                    case 2:
                        cd3BackgroundImage.color = darkColorInCD;
                        break;
                    case 3:
                        cd3BackgroundImage.color = bloodColorInCD;
                        break;
                    case 4:
                        cd3BackgroundImage.color = ghostColorInCD;
                        break;
                }

                _cd3Animator.SetInteger(AnimatorStatus, -1);
                // Arms the ready feedback for slot 3.
                _fb3Playing = false;
            }
            else
            {
                switch (_arrowSelected)
                {
                    case 0:
                        cd3BackgroundImage.color = lightColor;
                        break;
                    case 1:
                        cd3BackgroundImage.color = crystalColor;
                        break;
                    case 2:
                        cd3BackgroundImage.color = darkColor;
                        break;
                    case 3:
                        cd3BackgroundImage.color = bloodColor;
                        break;
                    case 4:
                        cd3BackgroundImage.color = ghostColor;
                        break;
                }

                _cd3Animator.SetInteger(AnimatorStatus, _arrowSelected);

                // Fires once on the transition out of cooldown, subject to the death mute.
                if (!_fb3Playing)
                {
                    if (_deathLastTime < Time.time)
                    {
                        _arrowFeedbacks.transform.position = cd3BackgroundImage.rectTransform.position;
                        
                        if (fbIsStart)
                        {
                            _arrowFeedbacks?.PlayFeedbacks();
                        }
                        coolDownLoadedFeedbacks?.PlayFeedbacks();
                    }
                    
                    _fb3Playing = true;
                }
            }
        }
        else
        {
            // Hidden when CoolDowns has fewer than three entries.
            cd3Image.transform.parent.gameObject.SetActive(false);
        }
    }
    
    /// <summary>
    /// Delays arrow feedbacks by two seconds after Start, so slots that fill at load time play only
    /// coolDownLoadedFeedbacks.
    /// </summary>
    private IEnumerator CoolDownActiveFeedbacks()
    {
        yield return new WaitForSeconds(2f);
        fbIsStart = true;
    }
}
