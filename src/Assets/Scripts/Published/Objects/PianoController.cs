/*
 * Runs an in-game piano as a small state machine driven by Rewired input. TurnOn moves the king to
 * the piano and slides in a music sheet list, from which the player either improvises freely or
 * plays a chosen sheet note by note, and TurnOff reverses this. Each public entry point only
 * starts a coroutine. The TurnOn, TurnOff, Improvise and Play coroutines proceed only from On or
 * Off as expected, and BackToOn only from Improvise or Play, so the Turning* states block re-entry
 * while tweens and waits run. Update handles list submit, back and octave keys every frame, while
 * the Improvise and Play coroutines read note keys themselves and send each sounded note through
 * PlayNote. A completed sheet hands off to PlayPianoTheme, which animates the piano until the song
 * time ends or the player backs out, then returns to the list through BackToOn.
 */
#region

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using MoreMountains.Tools;
using NaughtyAttributes;
using Rewired;
using Scripts.Controller.AchievementControllers;
using TMPro;
using Unity.Mathematics;
using UnityEngine;
using Character = MoreMountains.CorgiEngine.Character;
using ControllerType = Rewired.ControllerType;
using GameManager = MoreMountains.CorgiEngine.GameManager;
using Random = UnityEngine.Random;

#endregion

/// <summary>
/// Expects an Animator on the same GameObject, fetched in Awake, and Rewired player 0, fetched in
/// Start. The king is reached through the static KingVariables and FreezeKingScript members rather
/// than through references on this component.
/// </summary>
public class PianoController : MonoBehaviour
{
    #region Fields

    /// <summary>
    /// One playable octave. order is the value matched against _currentOctave and against
    /// PlayNote's octave argument, and order 0 is shown as 4 on scaleText. selectable decides
    /// whether the octave keys in Update may step to it.
    /// </summary>
    [Serializable]
    public class Octave
    {
        public int order;
        public bool selectable;
        /// <summary>
        /// PlayNote reads notes[(int)pianoNote], so an array shorter than the highest enum value
        /// played throws IndexOutOfRangeException.
        /// </summary>
        public AudioClip[] notes;
    }

    /// <summary>
    /// A sheet stored as parallel arrays: notes gives the expected sequence and octaves gives a
    /// per-note octave in displayed numbering.
    /// </summary>
    [Serializable]
    public class MusicSheetNotes
    {
        public PianoNote[] notes;
        /// <summary>
        /// PlayCoroutine uses this only when its length equals notes.Length. Each value has 4
        /// subtracted to get an Octave order, so 5 selects order 1. With any other length, the
        /// player's octave keys decide the octave.
        /// </summary>
        public int[] octaves;
    }

    /// <summary>
    /// Each entry's integer value, from DO = 0 to SI = 11, indexes Octave.notes and notesRows, so
    /// reordering entries changes which clip and which row every note uses. The entries ending in s
    /// are the ones PlayCoroutine draws with the sharp mark.
    /// </summary>
    public enum PianoNote
    {
        DO,
        DOs,
        RE,
        REs,
        MI,
        FA,
        FAs,
        SOL,
        SOLs,
        LA,
        LAs,
        SI
    }

    /// <summary>
    /// Update gates its Controls block on (int)_currentState &gt; (int)TurningOff, so Off and
    /// TurningOff must stay first in this order. Each Turning* value is held while a coroutine
    /// tweens and waits. Because every coroutine starts only from its expected state, a second call
    /// during a transition does nothing.
    /// </summary>
    public enum PianoState
    {
        Off,
        TurningOff,
        On,
        TurningOn,
        Improvise,
        TurningImprovise,
        Play,
        TurningPlay
    }

    /// <summary>
    /// status is set to 0 when turning off, 1 on the sheet list and 2 while improvising or playing.
    /// Note1 to Note7 are the per-key triggers fired by PlayNote and PlayPianoTheme.
    /// </summary>
    private static readonly int AnimatorStatus = Animator.StringToHash("status");
    private static readonly int AnimatorNote1 = Animator.StringToHash("Note1");
    private static readonly int AnimatorNote2 = Animator.StringToHash("Note2");
    private static readonly int AnimatorNote3 = Animator.StringToHash("Note3");
    private static readonly int AnimatorNote4 = Animator.StringToHash("Note4");
    private static readonly int AnimatorNote5 = Animator.StringToHash("Note5");
    private static readonly int AnimatorNote6 = Animator.StringToHash("Note6");
    private static readonly int AnimatorNote7 = Animator.StringToHash("Note7");
    /// <summary>
    /// Set on the king's animator, not this one: true in TurnOnCoroutine and false near the end of
    /// TurnOffCoroutine.
    /// </summary>
    private static readonly int KingAnimatorHide = Animator.StringToHash("Hide");
    /// <summary>
    /// One of these four packs is picked at random for each improvisation or theme and switched on
    /// in audienceAnimator.
    /// </summary>
    private static readonly int AudienceAnimatorGhostPack1 = Animator.StringToHash("GhostPack1");
    private static readonly int AudienceAnimatorGhostPack2 = Animator.StringToHash("GhostPack2");
    private static readonly int AudienceAnimatorGhostPack3 = Animator.StringToHash("GhostPack3");
    private static readonly int AudienceAnimatorGhostPack4 = Animator.StringToHash("GhostPack4");


    /// <summary>
    /// Update's octave steps and PlayNote look octaves up by order. At least one octave must be
    /// selectable, because Min and Max on an empty selection throw InvalidOperationException.
    /// </summary>
    [Header("Settings")] [SerializeField] private Octave[] octaves = new Octave[0];

    /// <summary>
    /// Instantiated once per displayed note, both in PlacePrompt and in PlayCoroutine, and parented
    /// to bottomPanel.
    /// </summary>
    [Header("Prefabs")] [SerializeField] private PianoPrompt pianoPromptPrefab;

    /// <summary>
    /// PlayNote uses these round-robin, so a new note cuts off only the source it reuses. At least
    /// one source is required, since the index is taken modulo the length and modulo zero throws.
    /// </summary>
    [Header("References")] [SerializeField]
    private AudioSource[] audioSources;

    /// <summary>
    /// The king is tweened here by TurnOn. The spot it left is kept in _initialKingPosition.
    /// </summary>
    [SerializeField] private Transform kingTargetPosition;
    /// <summary>
    /// The side panels slide between anchored x 0 (shown) and -800 or 800 (hidden). The bottom
    /// panel slides between y 0 and -450.
    /// </summary>
    [SerializeField] private RectTransform leftPanel;
    [SerializeField] private RectTransform rightPanel;
    [SerializeField] private RectTransform bottomPanel;
    [SerializeField] private TMP_Text scaleText;
    [SerializeField] private TMP_Text sharpText;
    /// <summary>
    /// pcSharpTones and sharpTonesButton are alternative hints for the sharp control. The Controls
    /// block of Update shows one and hides the other.
    /// </summary>
    [SerializeField] private GameObject pcSharpTones;
    [SerializeField] private GameObject sharpTonesButton;
    [SerializeField] private GameObject acceptButton;
    [SerializeField] private GameObject backButton;
    [SerializeField] private GameObject stopButton;
    /// <summary>
    /// CurrentItemSelected decides between improvise and play, and it supplies the MusicSheet that
    /// PlayCoroutine reads throughout.
    /// </summary>
    [SerializeField] private ListUI<MusicSheetsListItem> musicSheetsList;

    /// <summary>
    /// notesRows is indexed by (int)PianoNote to give a prompt's y, and notesCols by slot to give
    /// its x. notesCols.Length is both the improvise window size and the largest number of notes a
    /// sheet can show.
    /// </summary>
    [SerializeField] private RectTransform[] notesRows;
    [SerializeField] private RectTransform[] notesCols;
    /// <summary>
    /// The first value is the delay after a completed sheet before the panels hide. The second is
    /// the interval between random key triggers during the theme.
    /// </summary>
    [SerializeField] private float timeBeforeKingPlayingPiano = .5f;
    [SerializeField] private float timeBetweenKingPlayingPiano = 1.5f;
    [SerializeField] private Animator audienceAnimator;
    /// <summary>
    /// This class only re-enables the collider, at the end of TurnOffCoroutine.
    /// </summary>
    [SerializeField] private BoxCollider2D pianoFlowChartCollider;

    [Header("Feedbacks")] 
    [SerializeField] private MMFeedbacks playNoteFeedbacks;
    [SerializeField] private MMFeedbacks turnOnFeedbacks;
    [SerializeField] private MMFeedbacks turnOffFeedbacks;
    [SerializeField] private MMFeedbacks selectImproviseFeedbacks;
    [SerializeField] private MMFeedbacks selectMusicSheetFeedbacks;
    [SerializeField] private MMFeedbacks selectErrorMusicSheetFeedbacks;
    [SerializeField] private MMFeedbacks backToListFeedbacks;
    [SerializeField] private MMFeedbacks successPlayFeedbacks;
    [SerializeField] private MMFeedbacks failPlayFeedbacks;


    /// <summary>
    /// Prompts of the sheet being played. PlayCoroutine relies on index i matching sheet note i.
    /// This holds because both the back branch and PlayPianoTheme clear the list.
    /// </summary>
    private readonly List<PianoPrompt> _pianoPrompts = new List<PianoPrompt>();
    private Animator _animator;
    private Player _player;
    private PianoState _currentState;

    /// <summary>
    /// Set on every TurnOn and cleared by the first note PlayNote sounds, so the achievement call
    /// happens once per visit to the piano.
    /// </summary>
    private bool _firstNotePlayed;
    /// <summary>
    /// True while PlayPianoTheme's loop runs. It guards against a second theme starting, and
    /// StopPianoTheme clears it.
    /// </summary>
    private bool _kingLoopPlay;
    /// <summary>
    /// Starts at -1 so the first pre-increment in PlayNote selects source 0. With three sources the
    /// sequence is 0, 1, 2, 0 and so on.
    /// </summary>
    private int _currentAudioSource = -1;

    /// <summary>
    /// An Octave.order value, not the displayed number: order 0 shows as 4. BackToOn resets it to
    /// 0.
    /// </summary>
    private int _currentOctave;
    /// <summary>
    /// Captured on each TurnOn and tweened back to in TurnOffCoroutine.
    /// </summary>
    private Vector3 _initialKingPosition;

    #endregion

    #region Unity Events

    private void Awake()
    {
        _animator = GetComponent<Animator>();
    }

    private void Start()
    {
        // Start runs only after the GameObject is active, and TurnOn activates it before starting
        // any coroutine, so _player is set before Update needs it.
        _player = ReInput.players.GetPlayer(0);
    }

    /// <summary>
    /// Handles the list submit and back actions, octave stepping and on-screen hints. The note keys
    /// themselves are read inside the Improvise and Play coroutines.
    /// </summary>
    private void Update()
    {
        if (_currentState == PianoState.On)
        {
            // Submit on an unavailable item only plays the error feedback, and the state stays On.
            if (_player.GetButtonDown(RewiredConsts.Action.UISubmit))
            {
                if (musicSheetsList.CurrentItemSelected.AvailableItem)
                {
                    if (musicSheetsList.CurrentItemSelected.ImproviseItem)
                    {
                        Improvise();
                    }
                    else
                    {
                        Play();
                    }
                }
                else
                {
                    selectErrorMusicSheetFeedbacks?.PlayFeedbacks();
                }
            }
            else if (_player.GetButtonDown(RewiredConsts.Action.PianoBack))
            {
                // TurnOffCoroutine checks again that the state is still On before doing anything.
                TurnOff();
            }
        }
        else if (_currentState == PianoState.Improvise || _currentState == PianoState.Play)
        {
            // Octave keys clamp to the range of selectable orders. With selectable orders -1, 0
            // and 1, pressing up at 1 gives min(2, 1) = 1. In Play, the sheet may overwrite this
            // value on the next press when its octaves array matches its notes.
            if (_player.GetButtonDown(RewiredConsts.Action.PianoScaleUp))
            {
                _currentOctave =
                    math.min(_currentOctave + 1,
                        octaves.Where(o => o.selectable).Select(o => o.order).Max());
            }
            else if (_player.GetButtonDown(RewiredConsts.Action.PianoScaleDown))
            {
                _currentOctave =
                    math.max(_currentOctave - 1,
                        octaves.Where(o => o.selectable).Select(o => o.order).Min());
            }

            // Shown while the sharp action is pressed this frame or held.
            sharpText.gameObject.SetActive(_player.GetButtonDown(RewiredConsts.Action.PianoSostenido) ||
                                           _player.GetButton(RewiredConsts.Action.PianoSostenido));
            // For example, order -1 shows 3.
            scaleText.text = (_currentOctave + 4).ToString();
        }

        #region Controls

        // True for On, TurningOn and every later state. The hints therefore keep updating through
        // improvise and play, and stop updating once turning off begins.
        if ((int)_currentState > (int)PianoState.TurningOff)
        {
            ControllerType controllerType = ReInput.controllers.GetLastActiveControllerType();

            // forceKeyboard takes priority over the console flags. With no flag forced, the last
            // active controller decides. Controller types other than keyboard, mouse or joystick
            // leave both hints as they were.
            if (GameManager.Instance.forceKeyboard)
            {
                pcSharpTones.SetActive(true);
                sharpTonesButton.SetActive(false);
            }
            else if (GameManager.Instance.forcePlaystation || GameManager.Instance.forceXbox ||
                     GameManager.Instance.forceSwitch)
            {
                pcSharpTones.SetActive(false);
                sharpTonesButton.SetActive(true);
            }
            else if (controllerType.Equals(ControllerType.Keyboard) || controllerType.Equals(ControllerType.Mouse))
            {
                pcSharpTones.SetActive(true);
                sharpTonesButton.SetActive(false);
            }
            else if (controllerType.Equals(ControllerType.Joystick))
            {
                pcSharpTones.SetActive(false);
                sharpTonesButton.SetActive(true);
            }
        }

        #endregion
    }

    #endregion

    #region Methods

    /// <summary>
    /// Records the king's position and activates this GameObject before starting the coroutine, so
    /// the coroutine can run even if the piano object was inactive.
    /// </summary>
    [Button]
    public void TurnOn()
    {
        _initialKingPosition = KingVariables._theKing.transform.position;
        gameObject.SetActive(true);
        _firstNotePlayed = true;
        StartCoroutine(TurnOnCoroutine());
    }

    /// <summary>
    /// Freezes the king, turns off its gravity, hides the HUD and moves the king to
    /// kingTargetPosition. After fixed waits it shows the list buttons and slides both side panels
    /// in. The state becomes On only once the list is enabled, so Update ignores submit and back
    /// until then.
    /// </summary>
    private IEnumerator TurnOnCoroutine()
    {
        if (_currentState != PianoState.Off)
        {
            yield break;
        }

        _currentState = PianoState.TurningOn;

        GUIManager.Instance.HideHUD();
        FreezeKingScript.FreezeKingStatic();
        FreezeKingScript.GravityOffStatic();

        KingVariables._kingAnimator.SetBool(KingAnimatorHide, true);
        _animator.SetInteger(AnimatorStatus, 1);
        turnOnFeedbacks?.PlayFeedbacks();

        yield return null;
        KingVariables._theKing.transform.DOMove(kingTargetPosition.position, 0.5f).SetEase(Ease.Linear);

        // The 2 s wait outlasts the 0.5 s king tween before any UI appears.
        yield return new WaitForSeconds(2f);

        acceptButton.SetActive(true);
        backButton.SetActive(true);
        stopButton.SetActive(false);

        leftPanel.DOAnchorPosX(0, 0.5f).SetEase(Ease.OutQuint);
        rightPanel.DOAnchorPosX(0, 0.5f).SetEase(Ease.OutQuint);

        // 0.667 s lets the 0.5 s panel slides finish before the list takes input.
        yield return new WaitForSeconds(0.667f);

        musicSheetsList.Enable();
        // The selection is reset to the first item on every turn-on, whereas BackToOn keeps the
        // current selection.
        musicSheetsList.SetSelected(0);

        _currentState = PianoState.On;
    }

    [Button]
    public void TurnOff()
    {
        StartCoroutine(TurnOffCoroutine());
    }

    /// <summary>
    /// Runs only from On, so leaving improvise or play requires backing out to the list first. The
    /// list is disabled and the panels slide out, then the king is tweened back. Only after 0.792 s
    /// is the king unfrozen and its gravity restored, so gravity is off for the whole tween.
    /// </summary>
    private IEnumerator TurnOffCoroutine()
    {
        if (_currentState != PianoState.On)
        {
            yield break;
        }

        _currentState = PianoState.TurningOff;

        yield return null;
        musicSheetsList.Disable();
        GUIManager.Instance.ShowHUD();

        leftPanel.DOAnchorPosX(-800, 0.5f).SetEase(Ease.OutQuint);
        rightPanel.DOAnchorPosX(800, 0.5f).SetEase(Ease.OutQuint);

        turnOffFeedbacks?.PlayFeedbacks();
        _animator.SetInteger(AnimatorStatus, 0);

        KingVariables._theKing.transform.DOMove(_initialKingPosition, 0.5f).SetEase(Ease.Linear);

        yield return new WaitForSeconds(0.792f);

        FreezeKingScript.UnFreezeKingStatic();
        FreezeKingScript.GravityOnStatic();
        // The king always ends facing left, whatever its facing was before TurnOn.
        KingVariables._Character.Face(Character.FacingDirections.Left);
        KingVariables._kingAnimator.SetBool(KingAnimatorHide, false);

        yield return new WaitForSeconds(0.792f);

        // The state returns to Off only after a second 0.792 s wait, so TurnOn is ignored for
        // about 1.6 s after TurnOff starts.
        pianoFlowChartCollider.enabled = true;
        _currentState = PianoState.Off;
    }

    #region Improvise Piano

    [Button]
    public void Improvise()
    {
        StartCoroutine(ImproviseCoroutine());
    }

    /// <summary>
    /// Slides the bottom panel up, swaps Accept and Back for Stop, and switches on a random
    /// audience ghost pack. It then loops reading note keys until the back action ends it through
    /// BackToOn. Each natural-note action plays its sharp when the sharp action is pressed or held,
    /// and each action ending in an underscore always plays the sharp.
    /// </summary>
    private IEnumerator ImproviseCoroutine()
    {
        if (_currentState != PianoState.On)
        {
            yield break;
        }

        _currentState = PianoState.TurningImprovise;

        acceptButton.SetActive(false);
        backButton.SetActive(false);
        stopButton.SetActive(true);
        musicSheetsList.Disable();
        bottomPanel.DOAnchorPosY(0, 0.5f).SetEase(Ease.OutQuint);

        selectImproviseFeedbacks?.PlayFeedbacks();
        // The chosen hash is kept so the back branch can switch off exactly this pack.
        int randomGhostPack = new[]
        {
            AudienceAnimatorGhostPack1, AudienceAnimatorGhostPack2, AudienceAnimatorGhostPack3,
            AudienceAnimatorGhostPack4
        }.RandomElement();
        audienceAnimator.SetBool(randomGhostPack, true);

        _animator.SetInteger(AnimatorStatus, 2);

        yield return new WaitForSeconds(0.5f);

        // From this point Update's octave keys are live, and the note loop below reads
        // _currentOctave at each press.
        _currentState = PianoState.Improvise;

        // A local list, separate from _pianoPrompts, so improvised prompts never mix with sheet
        // prompts.
        List<PianoPrompt> currentPrompts = new List<PianoPrompt>();
        while (true)
        {
            // Resumes on any button press, not only piano ones. A press that matches none of the
            // checks below just returns to waiting.
            yield return new WaitUntil(() => _player.GetAnyButtonDown());

            // Back is checked first, so the same press cannot also sound a note. Prompts are
            // destroyed after the same 0.5 s that BackToOn uses to slide the bottom panel down.
            if (_player.GetButtonDown(RewiredConsts.Action.PianoBack))
            {
                foreach (PianoPrompt prompt in currentPrompts)
                {
                    Destroy(prompt.gameObject, 0.5f);
                }

                backToListFeedbacks?.PlayFeedbacks();
                audienceAnimator.SetBool(randomGhostPack, false);

                _animator.SetInteger(AnimatorStatus, 1);

                BackToOn();
                yield break;
            }

            #region C

            // The letter blocks are separate ifs, not else-ifs, so several note actions pressed in
            // the same frame each play and each add a prompt.
            if (_player.GetButtonDown(RewiredConsts.Action.PianoDO))
            {
                if (_player.GetButtonDown(RewiredConsts.Action.PianoSostenido) ||
                    _player.GetButton(RewiredConsts.Action.PianoSostenido))
                {
                    PlayNote(PianoNote.DOs, _currentOctave);
                    PlacePrompt(PianoNote.DOs, true, currentPrompts);
                }
                else
                {
                    PlayNote(PianoNote.DO, _currentOctave);
                    PlacePrompt(PianoNote.DO, false, currentPrompts);
                }
            }

            if (_player.GetButtonDown(RewiredConsts.Action.PianoDO_))
            {
                PlayNote(PianoNote.DOs, _currentOctave);
                PlacePrompt(PianoNote.DOs, true, currentPrompts);
            }

            #endregion

            #region D

            if (_player.GetButtonDown(RewiredConsts.Action.PianoRE))
            {
                if (_player.GetButtonDown(RewiredConsts.Action.PianoSostenido) ||
                    _player.GetButton(RewiredConsts.Action.PianoSostenido))
                {
                    PlayNote(PianoNote.REs, _currentOctave);
                    PlacePrompt(PianoNote.REs, true, currentPrompts);
                }
                else
                {
                    PlayNote(PianoNote.RE, _currentOctave);
                    PlacePrompt(PianoNote.RE, false, currentPrompts);
                }
            }

            if (_player.GetButtonDown(RewiredConsts.Action.PianoRE_))
            {
                PlayNote(PianoNote.REs, _currentOctave);
                PlacePrompt(PianoNote.REs, true, currentPrompts);
            }

            #endregion

            #region E

            if (_player.GetButtonDown(RewiredConsts.Action.PianoMI))
            {
                if (_player.GetButtonDown(RewiredConsts.Action.PianoSostenido) ||
                    _player.GetButton(RewiredConsts.Action.PianoSostenido))
                {
                    // The enum has no MI-sharp entry, so MI with sharp plays the FA clip while the
                    // prompt stays on the MI row with the sharp mark.
                    PlayNote(PianoNote.FA, _currentOctave);
                    PlacePrompt(PianoNote.MI, true, currentPrompts);
                }
                else
                {
                    PlayNote(PianoNote.MI, _currentOctave);
                    PlacePrompt(PianoNote.MI, false, currentPrompts);
                }
            }

            // Same mapping as above: the FA clip plays, drawn as a sharp on the MI row.
            if (_player.GetButtonDown(RewiredConsts.Action.PianoMI_))
            {
                PlayNote(PianoNote.FA, _currentOctave);
                PlacePrompt(PianoNote.MI, true, currentPrompts);
            }

            #endregion

            #region F

            if (_player.GetButtonDown(RewiredConsts.Action.PianoFA))
            {
                if (_player.GetButtonDown(RewiredConsts.Action.PianoSostenido) ||
                    _player.GetButton(RewiredConsts.Action.PianoSostenido))
                {
                    PlayNote(PianoNote.FAs, _currentOctave);
                    PlacePrompt(PianoNote.FAs, true, currentPrompts);
                }
                else
                {
                    PlayNote(PianoNote.FA, _currentOctave);
                    PlacePrompt(PianoNote.FA, false, currentPrompts);
                }
            }

            if (_player.GetButtonDown(RewiredConsts.Action.PianoFA_))
            {
                PlayNote(PianoNote.FAs, _currentOctave);
                PlacePrompt(PianoNote.FAs, true, currentPrompts);
            }

            #endregion

            #region G

            if (_player.GetButtonDown(RewiredConsts.Action.PianoSOL))
            {
                if (_player.GetButtonDown(RewiredConsts.Action.PianoSostenido) ||
                    _player.GetButton(RewiredConsts.Action.PianoSostenido))
                {
                    PlayNote(PianoNote.SOLs, _currentOctave);
                    PlacePrompt(PianoNote.SOLs, true, currentPrompts);
                }
                else
                {
                    PlayNote(PianoNote.SOL, _currentOctave);
                    PlacePrompt(PianoNote.SOL, false, currentPrompts);
                }
            }

            if (_player.GetButtonDown(RewiredConsts.Action.PianoSOL_))
            {
                PlayNote(PianoNote.SOLs, _currentOctave);
                PlacePrompt(PianoNote.SOLs, true, currentPrompts);
            }

            #endregion

            #region A

            if (_player.GetButtonDown(RewiredConsts.Action.PianoLA))
            {
                if (_player.GetButtonDown(RewiredConsts.Action.PianoSostenido) ||
                    _player.GetButton(RewiredConsts.Action.PianoSostenido))
                {
                    PlayNote(PianoNote.LAs, _currentOctave);
                    PlacePrompt(PianoNote.LAs, true, currentPrompts);
                }
                else
                {
                    PlayNote(PianoNote.LA, _currentOctave);
                    PlacePrompt(PianoNote.LA, false, currentPrompts);
                }
            }

            if (_player.GetButtonDown(RewiredConsts.Action.PianoLA_))
            {
                PlayNote(PianoNote.LAs, _currentOctave);
                PlacePrompt(PianoNote.LAs, true, currentPrompts);
            }

            #endregion

            #region B

            if (_player.GetButtonDown(RewiredConsts.Action.PianoSI))
            {
                if (_player.GetButtonDown(RewiredConsts.Action.PianoSostenido) ||
                    _player.GetButton(RewiredConsts.Action.PianoSostenido))
                {
                    // SI with sharp plays DO of the next octave. If that order does not exist,
                    // PlayNote falls back one order, so at the highest octave it sounds DO of the
                    // current octave.
                    PlayNote(PianoNote.DO, _currentOctave + 1);
                    PlacePrompt(PianoNote.SI, true, currentPrompts);
                }
                else
                {
                    PlayNote(PianoNote.SI, _currentOctave);
                    PlacePrompt(PianoNote.SI, false, currentPrompts);
                }
            }

            if (_player.GetButtonDown(RewiredConsts.Action.PianoSI_))
            {
                // Same next-octave DO as the held-sharp case above.
                PlayNote(PianoNote.DO, _currentOctave + 1);
                PlacePrompt(PianoNote.SI, true, currentPrompts);
            }

            #endregion
        }
    }

    /// <summary>
    /// Keeps a scrolling window of at most notesCols.Length prompts. When the window is full, the
    /// oldest prompt is destroyed and the rest shift one column left before the new prompt takes
    /// the last column. The row comes from (int)pianoNote and sharp only changes the mark, so MI
    /// and SI with sharp still use their natural rows.
    /// </summary>
    private void PlacePrompt(PianoNote pianoNote, bool sharp, List<PianoPrompt> prompts)
    {
        // With 8 columns and 8 prompts, prompt 0 is destroyed, the remaining 7 move to columns 0
        // to 6, and the new prompt is placed at column 7.
        if (prompts.Count >= notesCols.Length)
        {
            Destroy(prompts[0].gameObject);
            prompts.RemoveAt(0);

            for (int i = 0; i < prompts.Count; i++)
            {
                // Only x is rewritten, so each prompt keeps its row's y.
                Vector2 position = prompts[i].transform.position;
                position.x = notesCols[i].position.x;
                prompts[i].transform.position = position;
            }
        }

        // This is the count before the new prompt is added, capped at the last column.
        int position2 = Mathf.Min(prompts.Count, notesCols.Length - 1);
        Vector2 pianoPromptPosition =
            new Vector2(notesCols[position2].position.x, notesRows[(int)pianoNote].position.y);

        // Created at a world position and then parented to bottomPanel. SetParent with one
        // argument keeps that world position.
        PianoPrompt pianoPrompt = Instantiate(pianoPromptPrefab, pianoPromptPosition, Quaternion.identity);
        pianoPrompt.transform.SetParent(bottomPanel);

        prompts.Add(pianoPrompt);

        #region Prompt Switch

        // Cross, Circle, Square, Triangle, R1, R2 and L1 follow the seven letters from DO to SI,
        // and a sharp shares its natural's button. The default throws for any value outside the
        // enum, such as an out-of-range cast integer.
        switch (pianoNote)
        {
            case PianoNote.DO:
                pianoPrompt.SetButton(PianoPrompt.Button.Cross, sharp);
                break;
            case PianoNote.DOs:
                pianoPrompt.SetButton(PianoPrompt.Button.Cross, sharp);
                break;
            case PianoNote.RE:
                pianoPrompt.SetButton(PianoPrompt.Button.Circle, sharp);
                break;
            case PianoNote.REs:
                pianoPrompt.SetButton(PianoPrompt.Button.Circle, sharp);
                break;
            case PianoNote.MI:
                pianoPrompt.SetButton(PianoPrompt.Button.Square, sharp);
                break;
            case PianoNote.FA:
                pianoPrompt.SetButton(PianoPrompt.Button.Triangle, sharp);
                break;
            case PianoNote.FAs:
                pianoPrompt.SetButton(PianoPrompt.Button.Triangle, sharp);
                break;
            case PianoNote.SOL:
                pianoPrompt.SetButton(PianoPrompt.Button.R1, sharp);
                break;
            case PianoNote.SOLs:
                pianoPrompt.SetButton(PianoPrompt.Button.R1, sharp);
                break;
            case PianoNote.LA:
                pianoPrompt.SetButton(PianoPrompt.Button.R2, sharp);
                break;
            case PianoNote.LAs:
                pianoPrompt.SetButton(PianoPrompt.Button.R2, sharp);
                break;
            case PianoNote.SI:
                pianoPrompt.SetButton(PianoPrompt.Button.L1, sharp);
                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(pianoNote), pianoNote, null);
        }

        #endregion
    }

    #endregion

    #region Play Piano Sheet

    [Button]
    public void Play()
    {
        StartCoroutine(PlayCoroutine());
    }

    /// <summary>
    /// Runs only from On. Lays out one prompt per sheet note at 0.1 s intervals, then waits for
    /// presses and moves to the next note only on a correct key. A wrong key fails the prompt,
    /// waits 1 s, resets every prompt and restarts from the first note. After the last correct note
    /// it hands off to PlayPianoTheme.
    /// </summary>
    private IEnumerator PlayCoroutine()
    {
        if (_currentState != PianoState.On)
        {
            yield break;
        }

        _currentState = PianoState.TurningPlay;

        acceptButton.SetActive(false);
        backButton.SetActive(false);
        stopButton.SetActive(true);
        musicSheetsList.Disable();
        bottomPanel.DOAnchorPosY(0, 0.5f).SetEase(Ease.OutQuint);

        selectMusicSheetFeedbacks?.PlayFeedbacks();
        _animator.SetInteger(AnimatorStatus, 2);

        yield return new WaitForSeconds(0.5f);

        // Column i is indexed directly, so a sheet with more notes than notesCols throws
        // IndexOutOfRangeException. There is no scrolling here, unlike PlacePrompt.
        for (int i = 0; i < musicSheetsList.CurrentItemSelected.MusicSheet.notes.Length; i++)
        {
            PianoNote pianoNote = musicSheetsList.CurrentItemSelected.MusicSheet.notes[i];

            Vector2 pianoPromptPosition =
                new Vector2(notesCols[i].position.x, notesRows[(int)pianoNote].position.y);

            PianoPrompt pianoPrompt = Instantiate(pianoPromptPrefab, pianoPromptPosition, Quaternion.identity);
            pianoPrompt.transform.SetParent(bottomPanel);

            #region Prompt Switch

            // Unlike PlacePrompt, the sharp mark comes from the note itself, since a sheet stores
            // DOs, REs and the other sharps explicitly.
            switch (pianoNote)
            {
                case PianoNote.DO:
                    pianoPrompt.SetButton(PianoPrompt.Button.Cross, false);
                    break;
                case PianoNote.DOs:
                    pianoPrompt.SetButton(PianoPrompt.Button.Cross, true);
                    break;
                case PianoNote.RE:
                    pianoPrompt.SetButton(PianoPrompt.Button.Circle, false);
                    break;
                case PianoNote.REs:
                    pianoPrompt.SetButton(PianoPrompt.Button.Circle, true);
                    break;
                case PianoNote.MI:
                    pianoPrompt.SetButton(PianoPrompt.Button.Square, false);
                    break;
                case PianoNote.FA:
                    pianoPrompt.SetButton(PianoPrompt.Button.Triangle, false);
                    break;
                case PianoNote.FAs:
                    pianoPrompt.SetButton(PianoPrompt.Button.Triangle, true);
                    break;
                case PianoNote.SOL:
                    pianoPrompt.SetButton(PianoPrompt.Button.R1, false);
                    break;
                case PianoNote.SOLs:
                    pianoPrompt.SetButton(PianoPrompt.Button.R1, true);
                    break;
                case PianoNote.LA:
                    pianoPrompt.SetButton(PianoPrompt.Button.R2, false);
                    break;
                case PianoNote.LAs:
                    pianoPrompt.SetButton(PianoPrompt.Button.R2, true);
                    break;
                case PianoNote.SI:
                    pianoPrompt.SetButton(PianoPrompt.Button.L1, false);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(pianoNote), pianoNote, null);
            }

            #endregion

            _pianoPrompts.Add(pianoPrompt);

            yield return new WaitForSeconds(0.1f);
        }

        // The state becomes Play only after every prompt is shown, so Update's octave keys stay
        // inactive during the layout.
        _currentState = PianoState.Play;

        for (int i = 0; i < musicSheetsList.CurrentItemSelected.MusicSheet.notes.Length; i++)
        {
            PianoNote pianoNote = musicSheetsList.CurrentItemSelected.MusicSheet.notes[i];
            PianoPrompt prompt = _pianoPrompts[i];
            // goNext stays false unless the press matches note i.
            bool goNext = false;

            // Any button resumes the loop. A press that hits none of the note branches, such as an
            // octave key, leaves goNext false, and the same note is awaited again with no penalty.
            yield return new WaitUntil(() => _player.GetAnyButtonDown());

            // The sheet's octave replaces whatever the octave keys set, before the press is
            // judged. The value is in displayed numbering, so 4 gives order 0.
            if (musicSheetsList.CurrentItemSelected.MusicSheet.octaves.Length ==
                musicSheetsList.CurrentItemSelected.MusicSheet.notes.Length)
            {
                _currentOctave = musicSheetsList.CurrentItemSelected.MusicSheet.octaves[i] - 4;
                scaleText.text = (_currentOctave + 4).ToString();
            }

            // Back destroys this sheet's prompts and clears _pianoPrompts. A later PlayCoroutine
            // needs the list empty so that its indexes line up.
            if (_player.GetButtonDown(RewiredConsts.Action.PianoBack))
            {
                foreach (PianoPrompt prompt2 in _pianoPrompts)
                {
                    Destroy(prompt2.gameObject, 0.5f);
                }

                _pianoPrompts.Clear();
                backToListFeedbacks?.PlayFeedbacks();

                _animator.SetInteger(AnimatorStatus, 1);

                BackToOn();
                yield break;
            }

            // An else-if chain, so when several letters are pressed together only the first in
            // DO-to-SI order is judged. A press counts as sharp when the sharp action is pressed
            // or held, or when the letter's underscore action is pressed.
            if (_player.GetButtonDown(RewiredConsts.Action.PianoDO) ||
                _player.GetButtonDown(RewiredConsts.Action.PianoDO_))
            {
                if (_player.GetButtonDown(RewiredConsts.Action.PianoSostenido) ||
                    _player.GetButton(RewiredConsts.Action.PianoSostenido) ||
                    _player.GetButtonDown(RewiredConsts.Action.PianoDO_))
                {
                    if (pianoNote == PianoNote.DOs)
                    {
                        goNext = true;
                        prompt.Success();
                        PlayNote(pianoNote, _currentOctave);
                    }
                    else
                    {
                        // On a mistake the sheet restarts: i is set to 0 here, and the shared i--
                        // below makes it -1, so the for increment lands back on note 0. For
                        // example, with the sheet DO, RE, MI, pressing MI after DO fails RE, and
                        // the next press is judged against DO.
                        prompt.Fail();
                        failPlayFeedbacks?.PlayFeedbacks();
                        // Presses made during this 1 s pause are not acted on, since input is read
                        // only by the next WaitUntil.
                        yield return new WaitForSeconds(1f);
                        foreach (PianoPrompt pianoPrompt in _pianoPrompts)
                        {
                            pianoPrompt.Reset();
                        }

                        i = 0;
                    }
                }
                else
                {
                    if (pianoNote == PianoNote.DO)
                    {
                        goNext = true;
                        prompt.Success();
                        PlayNote(pianoNote, _currentOctave);
                    }
                    else
                    {
                        prompt.Fail();
                        failPlayFeedbacks?.PlayFeedbacks();
                        yield return new WaitForSeconds(1f);
                        foreach (PianoPrompt pianoPrompt in _pianoPrompts)
                        {
                            pianoPrompt.Reset();
                        }

                        i = 0;
                    }
                }
            }
            else if (_player.GetButtonDown(RewiredConsts.Action.PianoRE) ||
                     _player.GetButtonDown(RewiredConsts.Action.PianoRE_))
            {
                if (_player.GetButtonDown(RewiredConsts.Action.PianoSostenido) ||
                    _player.GetButton(RewiredConsts.Action.PianoSostenido) ||
                    _player.GetButtonDown(RewiredConsts.Action.PianoRE_))
                {
                    if (pianoNote == PianoNote.REs)
                    {
                        goNext = true;
                        prompt.Success();
                        PlayNote(pianoNote, _currentOctave);
                    }
                    else
                    {
                        prompt.Fail();
                        failPlayFeedbacks?.PlayFeedbacks();
                        yield return new WaitForSeconds(1f);
                        foreach (PianoPrompt pianoPrompt in _pianoPrompts)
                        {
                            pianoPrompt.Reset();
                        }

                        i = 0;
                    }
                }
                else
                {
                    if (pianoNote == PianoNote.RE)
                    {
                        goNext = true;
                        prompt.Success();
                        PlayNote(pianoNote, _currentOctave);
                    }
                    else
                    {
                        prompt.Fail();
                        failPlayFeedbacks?.PlayFeedbacks();
                        yield return new WaitForSeconds(1f);
                        foreach (PianoPrompt pianoPrompt in _pianoPrompts)
                        {
                            pianoPrompt.Reset();
                        }

                        i = 0;
                    }
                }
            }
            else if (_player.GetButtonDown(RewiredConsts.Action.PianoMI) ||
                     _player.GetButtonDown(RewiredConsts.Action.PianoMI_))
            {
                if (_player.GetButtonDown(RewiredConsts.Action.PianoSostenido) ||
                    _player.GetButton(RewiredConsts.Action.PianoSostenido) ||
                    _player.GetButtonDown(RewiredConsts.Action.PianoMI_))
                {
                    // MI with sharp is expected to match a FA in the sheet. This mirrors
                    // improvise, where the same press plays the FA clip.
                    if (pianoNote == PianoNote.FA)
                    {
                        goNext = true;
                        prompt.Success();
                        PlayNote(pianoNote, _currentOctave);
                    }
                    else
                    {
                        prompt.Fail();
                        failPlayFeedbacks?.PlayFeedbacks();
                        yield return new WaitForSeconds(1f);
                        foreach (PianoPrompt pianoPrompt in _pianoPrompts)
                        {
                            pianoPrompt.Reset();
                        }

                        i = 0;
                    }
                }
                else
                {
                    if (pianoNote == PianoNote.MI)
                    {
                        goNext = true;
                        prompt.Success();
                        PlayNote(pianoNote, _currentOctave);
                    }
                    else
                    {
                        prompt.Fail();
                        failPlayFeedbacks?.PlayFeedbacks();
                        yield return new WaitForSeconds(1f);
                        foreach (PianoPrompt pianoPrompt in _pianoPrompts)
                        {
                            pianoPrompt.Reset();
                        }

                        i = 0;
                    }
                }
            }
            else if (_player.GetButtonDown(RewiredConsts.Action.PianoFA) ||
                     _player.GetButtonDown(RewiredConsts.Action.PianoFA_))
            {
                if (_player.GetButtonDown(RewiredConsts.Action.PianoSostenido) ||
                    _player.GetButton(RewiredConsts.Action.PianoSostenido) ||
                    _player.GetButtonDown(RewiredConsts.Action.PianoFA_))
                {
                    if (pianoNote == PianoNote.FAs)
                    {
                        goNext = true;
                        prompt.Success();
                        PlayNote(pianoNote, _currentOctave);
                    }
                    else
                    {
                        prompt.Fail();
                        failPlayFeedbacks?.PlayFeedbacks();
                        yield return new WaitForSeconds(1f);
                        foreach (PianoPrompt pianoPrompt in _pianoPrompts)
                        {
                            pianoPrompt.Reset();
                        }

                        i = 0;
                    }
                }
                else
                {
                    if (pianoNote == PianoNote.FA)
                    {
                        goNext = true;
                        prompt.Success();
                        PlayNote(pianoNote, _currentOctave);
                    }
                    else
                    {
                        prompt.Fail();
                        failPlayFeedbacks?.PlayFeedbacks();
                        yield return new WaitForSeconds(1f);
                        foreach (PianoPrompt pianoPrompt in _pianoPrompts)
                        {
                            pianoPrompt.Reset();
                        }

                        i = 0;
                    }
                }
            }
            else if (_player.GetButtonDown(RewiredConsts.Action.PianoSOL) ||
                     _player.GetButtonDown(RewiredConsts.Action.PianoSOL_))
            {
                if (_player.GetButtonDown(RewiredConsts.Action.PianoSostenido) ||
                    _player.GetButton(RewiredConsts.Action.PianoSostenido) ||
                    _player.GetButtonDown(RewiredConsts.Action.PianoSOL_))
                {
                    if (pianoNote == PianoNote.SOLs)
                    {
                        goNext = true;
                        prompt.Success();
                        PlayNote(pianoNote, _currentOctave);
                    }
                    else
                    {
                        prompt.Fail();
                        failPlayFeedbacks?.PlayFeedbacks();
                        yield return new WaitForSeconds(1f);
                        foreach (PianoPrompt pianoPrompt in _pianoPrompts)
                        {
                            pianoPrompt.Reset();
                        }

                        i = 0;
                    }
                }
                else
                {
                    if (pianoNote == PianoNote.SOL)
                    {
                        goNext = true;
                        prompt.Success();
                        PlayNote(pianoNote, _currentOctave);
                    }
                    else
                    {
                        prompt.Fail();
                        failPlayFeedbacks?.PlayFeedbacks();
                        yield return new WaitForSeconds(1f);
                        foreach (PianoPrompt pianoPrompt in _pianoPrompts)
                        {
                            pianoPrompt.Reset();
                        }

                        i = 0;
                    }
                }
            }
            else if (_player.GetButtonDown(RewiredConsts.Action.PianoLA) ||
                     _player.GetButtonDown(RewiredConsts.Action.PianoLA_))
            {
                if (_player.GetButtonDown(RewiredConsts.Action.PianoSostenido) ||
                    _player.GetButton(RewiredConsts.Action.PianoSostenido) ||
                    _player.GetButtonDown(RewiredConsts.Action.PianoLA_))
                {
                    if (pianoNote == PianoNote.LAs)
                    {
                        prompt.Success();
                        PlayNote(pianoNote, _currentOctave);
                        goNext = true;
                    }
                    else
                    {
                        prompt.Fail();
                        failPlayFeedbacks?.PlayFeedbacks();
                        yield return new WaitForSeconds(1f);
                        foreach (PianoPrompt pianoPrompt in _pianoPrompts)
                        {
                            pianoPrompt.Reset();
                        }

                        i = 0;
                    }
                }
                else
                {
                    if (pianoNote == PianoNote.LA)
                    {
                        goNext = true;
                        prompt.Success();
                        PlayNote(pianoNote, _currentOctave);
                    }
                    else
                    {
                        prompt.Fail();
                        failPlayFeedbacks?.PlayFeedbacks();
                        yield return new WaitForSeconds(1f);
                        foreach (PianoPrompt pianoPrompt in _pianoPrompts)
                        {
                            pianoPrompt.Reset();
                        }

                        i = 0;
                    }
                }
            }
            else if (_player.GetButtonDown(RewiredConsts.Action.PianoSI) ||
                     _player.GetButtonDown(RewiredConsts.Action.PianoSI_))
            {
                if (_player.GetButtonDown(RewiredConsts.Action.PianoSostenido) ||
                    _player.GetButton(RewiredConsts.Action.PianoSostenido) ||
                    _player.GetButtonDown(RewiredConsts.Action.PianoSI_))
                {
                    // SI with sharp expects a DO in the sheet and plays it one octave up. A plain
                    // DO press on the same note is also accepted by the DO branch, but it plays at
                    // the current octave.
                    if (pianoNote == PianoNote.DO)
                    {
                        goNext = true;
                        prompt.Success();
                        PlayNote(pianoNote, _currentOctave + 1);
                    }
                    else
                    {
                        prompt.Fail();
                        failPlayFeedbacks?.PlayFeedbacks();
                        yield return new WaitForSeconds(1f);
                        foreach (PianoPrompt pianoPrompt in _pianoPrompts)
                        {
                            pianoPrompt.Reset();
                        }

                        i = 0;
                    }
                }
                else
                {
                    if (pianoNote == PianoNote.SI)
                    {
                        goNext = true;
                        prompt.Success();
                        PlayNote(pianoNote, _currentOctave);
                    }
                    else
                    {
                        prompt.Fail();
                        failPlayFeedbacks?.PlayFeedbacks();
                        yield return new WaitForSeconds(1f);
                        foreach (PianoPrompt pianoPrompt in _pianoPrompts)
                        {
                            pianoPrompt.Reset();
                        }

                        i = 0;
                    }
                }
            }

            yield return null;

            // Without a match, i-- cancels the loop's i++. After a success i advances, after a
            // miss or unrelated press it stays the same, and after a failure it returns to 0.
            if (!goNext)
            {
                i--;
            }
        }

        // The theme runs as a separate coroutine. The state stays Play until BackToOn runs at the
        // end of PlayPianoTheme, so the list stays disabled meanwhile.
        StartCoroutine(PlayPianoTheme(musicSheetsList.CurrentItemSelected));
    }

    #endregion

    /// <summary>
    /// Looks up the Octave whose order equals octave, and falls back to octave - 1 when none
    /// exists. It returns false without doing anything if neither is found, and true once the clip
    /// starts. The fallback covers the SI-sharp case, which asks for _currentOctave + 1 at the top
    /// octave. The callers in this class ignore the returned value.
    /// </summary>
    public bool PlayNote(PianoNote pianoNote, int octave)
    {
        Octave actualOctave = octaves.FirstOrDefault(o => o.order == octave);

        if (actualOctave == null)
        {
            octave--;
            actualOctave = octaves.FirstOrDefault(o => o.order == octave);
        }

        if (actualOctave != null)
        {
            // Each note stops only the source it reuses, so up to audioSources.Length notes can
            // ring at once, and each new note cuts off the oldest.
            _currentAudioSource = ++_currentAudioSource % audioSources.Length;
            AudioSource actualAudioSource = audioSources[_currentAudioSource];
            actualAudioSource.Stop();
            // Throws IndexOutOfRangeException if this octave's notes array has no clip at
            // (int)pianoNote.
            actualAudioSource.clip = actualOctave.notes[(int)pianoNote];
            actualAudioSource.Play();

            // All seven triggers are reset first, so a trigger left unconsumed by an earlier note
            // cannot fire alongside the new one.
            _animator.ResetTrigger(AnimatorNote1);
            _animator.ResetTrigger(AnimatorNote2);
            _animator.ResetTrigger(AnimatorNote3);
            _animator.ResetTrigger(AnimatorNote4);
            _animator.ResetTrigger(AnimatorNote5);
            _animator.ResetTrigger(AnimatorNote6);
            _animator.ResetTrigger(AnimatorNote7);

            // Sharps share their natural's trigger. Note3 and Note7 come only from MI and SI, and
            // a FA played for MI sharp fires Note4.
            if (pianoNote == PianoNote.DO || pianoNote == PianoNote.DOs)
            {
                _animator.SetTrigger(AnimatorNote1);
            }
            else if (pianoNote == PianoNote.RE || pianoNote == PianoNote.REs)
            {
                _animator.SetTrigger(AnimatorNote2);
            }
            else if (pianoNote == PianoNote.MI)
            {
                _animator.SetTrigger(AnimatorNote3);
            }
            else if (pianoNote == PianoNote.FA || pianoNote == PianoNote.FAs)
            {
                _animator.SetTrigger(AnimatorNote4);
            }
            else if (pianoNote == PianoNote.SOL || pianoNote == PianoNote.SOLs)
            {
                _animator.SetTrigger(AnimatorNote5);
            }
            else if (pianoNote == PianoNote.LA || pianoNote == PianoNote.LAs)
            {
                _animator.SetTrigger(AnimatorNote6);
            }
            else if (pianoNote == PianoNote.SI)
            {
                _animator.SetTrigger(AnimatorNote7);
            }

            playNoteFeedbacks?.PlayFeedbacks();

            // Only the first note sounded after each TurnOn reports the achievement.
            if (_firstNotePlayed)
            {
                AchievementController.Achievements.achieve(AchievementConstants.Game.PlayThePiano, true);
                _firstNotePlayed = false;
            }

            return true;
        }

        return false;
    }

    [Button]
    public void BackToOn()
    {
        StartCoroutine(BackToOnCoroutine());
    }

    /// <summary>
    /// Accepts Improvise or Play; it is used both after the back action and at the end of
    /// PlayPianoTheme. It resets the octave to order 0 and lowers the bottom panel. After 0.5 s it
    /// restores the list buttons and re-enables the list without changing the selection.
    /// </summary>
    private IEnumerator BackToOnCoroutine()
    {
        if (_currentState != PianoState.Improvise && _currentState != PianoState.Play)
        {
            yield break;
        }

        // TurningOn is reused as the transitional state, so Update ignores submit and back until
        // On is set.
        _currentState = PianoState.TurningOn;

        _currentOctave = 0;
        scaleText.text = (_currentOctave + 4).ToString();

        bottomPanel.DOAnchorPosY(-450, 0.5f).SetEase(Ease.OutQuint);

        yield return new WaitForSeconds(0.5f);

        acceptButton.SetActive(true);
        backButton.SetActive(true);
        stopButton.SetActive(false);
        musicSheetsList.Enable();

        _currentState = PianoState.On;
    }

    /// <summary>
    /// Returns true as soon as an active child item that is not the improvise entry has a stored
    /// key whose loaded bool is false. Items with no stored key are skipped, and the result is
    /// false when no item qualifies. GetComponentsInChildren with no arguments skips inactive
    /// children.
    /// </summary>
    public bool CheckIfScoreToPlay()
    {
        foreach (MusicSheetsListItem item in GetComponentsInChildren<MusicSheetsListItem>())
        {
            if (!item.ImproviseItem)
            {
                // KeyExists is checked first, so Load is called only for keys that are present.
                if (ESAsync.KeyExists(item.Id))
                {
                    if (!ESAsync.Load<bool>(item.Id, true))
                    {
                        return true;
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Runs after a sheet is completed. It plays the success feedback, clears the sheet prompts,
    /// hides all three panels, calls Success on the selected item, then fires a random key trigger
    /// every timeBetweenKingPlayingPiano seconds. This continues until the item's ClipDuration has
    /// elapsed or back is pressed, and it ends through StopPianoTheme and BackToOn. With a 6 s clip
    /// and a 1.5 s interval, about three triggers fire before the clip time ends the loop.
    /// </summary>
    private IEnumerator PlayPianoTheme(MusicSheetsListItem musicSheetsPlayed)
    {
        // A second call while the loop runs exits at once and leaves _pianoPrompts untouched.
        if (_kingLoopPlay)
        {
            yield break;
        }

        _kingLoopPlay = true;
        successPlayFeedbacks?.PlayFeedbacks();

        foreach (PianoPrompt prompt in _pianoPrompts)
        {
            Destroy(prompt.gameObject, 0.2f);
        }

        _pianoPrompts.Clear();

        yield return new WaitForSeconds(timeBeforeKingPlayingPiano);

        bottomPanel.DOAnchorPosY(-450, 0.5f).SetEase(Ease.OutQuint);
        leftPanel.DOAnchorPosX(-800, 0.5f).SetEase(Ease.OutQuint);
        rightPanel.DOAnchorPosX(800, 0.5f).SetEase(Ease.OutQuint);

        musicSheetsList.CurrentItemSelected.Success();

        // Elapsed song time is measured from this point, after the timeBeforeKingPlayingPiano
        // wait.
        float startPlayTime = Time.time;
        float musicClipLenght = musicSheetsPlayed.ClipDuration;

        int randomGhostPack = new[]
        {
            AudienceAnimatorGhostPack1, AudienceAnimatorGhostPack2, AudienceAnimatorGhostPack3,
            AudienceAnimatorGhostPack4
        }.RandomElement();
        audienceAnimator.SetBool(randomGhostPack, true);

        _animator.SetInteger(AnimatorStatus, 2);

        while (_kingLoopPlay)
        {
            float startNewLoopTime = Time.time;

            // Wakes on back, at the end of each interval, or when the clip length is reached,
            // whichever comes first. startNewLoopTime restarts the interval on each pass.
            yield return new WaitUntil(() => _player.GetButtonDown(RewiredConsts.Action.PianoBack) ||
                                             Time.time - startNewLoopTime >= timeBetweenKingPlayingPiano ||
                                             Time.time - startPlayTime >= musicClipLenght);

            // Checks which condition woke the wait. The loop continues only when the interval
            // alone ran out.
            if (_player.GetButtonDown(RewiredConsts.Action.PianoBack) ||
                Time.time - startPlayTime >= musicClipLenght)
            {
                break;
            }

            int randomTrigger = new[]
            {
                AnimatorNote1, AnimatorNote2, AnimatorNote3, AnimatorNote4, AnimatorNote5, AnimatorNote6, AnimatorNote7
            }.RandomElement();
            _animator.SetTrigger(randomTrigger);
        }

        // StopPianoTheme clears _kingLoopPlay, so a sheet completed later can start the theme
        // again.
        StopPianoTheme(musicSheetsPlayed);
        backToListFeedbacks?.PlayFeedbacks();

        BackToOn();
    }

    /// <summary>
    /// Clearing _kingLoopPlay ends PlayPianoTheme's loop only when its while condition is next
    /// tested, after the current wait wakes. A null item is allowed, and then only the StopSong
    /// call is skipped.
    /// </summary>
    public void StopPianoTheme(MusicSheetsListItem musicSheetsPlayed)
    {
        musicSheetsPlayed?.StopSong();
        _kingLoopPlay = false;

        _animator.SetInteger(AnimatorStatus, 1);

        // All four packs are cleared, whichever one PlayPianoTheme picked.
        audienceAnimator.SetBool(AudienceAnimatorGhostPack1, false);
        audienceAnimator.SetBool(AudienceAnimatorGhostPack2, false);
        audienceAnimator.SetBool(AudienceAnimatorGhostPack3, false);
        audienceAnimator.SetBool(AudienceAnimatorGhostPack4, false);

        // The side panels start sliding back only after a 1.5 s delay. BackToOn re-enables the
        // list after 0.5 s, about a second before the panels begin to return.
        leftPanel.DOAnchorPosX(0, 0.5f).SetEase(Ease.OutQuint).SetDelay(1.5f);
        rightPanel.DOAnchorPosX(0, 0.5f).SetEase(Ease.OutQuint).SetDelay(1.5f);
    }

    #endregion
}
