/*
 * Runs the guardian's intro cutscene when the King walks into this trigger. OnTriggerEnter2D
 * freezes the King, moves the camera to cameraSpeakingPos, zooms in and starts startGuardianAnim.
 * That coroutine plays the appear sound, fades in the guardian loop and then activates _flowChart.
 * StopSpeak undoes the camera and sound changes and releases the King. _character is set on entry
 * and read by UnFreezeChar, so both need the King to have entered first.
 */
using System.Collections;
using System.Collections.Generic;
using Com.LuisPedroFonseca.ProCamera2D;
using MoreMountains.CorgiEngine;
using MoreMountains.Tools;
using UnityEngine;

public class GuardianIntroController : MonoBehaviour
{
    private Character _character;
    private bool entered;
    public bool freezeCharacter;
    public Animator GuardianAnim;
    public GameObject Keys;
    public Animator TextsAnim;
    public int progression;
    private bool canInteract;
    private int playerID = 0;
    private Rewired.Player player;
    private bool canProgress = true;
    public GameObject cameraSpeakingPos;
    public GameObject[] textList;
    public AudioSource keeperAppearSound;
    public AudioSource keeperLoop;
    [SerializeField]
    private GameObject _flowChart;


    // Start is called before the first frame update
    void Start()
    {
        player = Rewired.ReInput.players.GetPlayer(playerID);
    }

    // Update is called once per frame
    void Update()
    {
        // Writes the current time into the skill controller's _idleTime every frame while this
        // component is active.
        KingVariables._skillController._idleTime = Time.time;
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        // The King is matched by GameObject name. entered makes the intro fire only once, and
        // freezeCharacter must be set for it to fire at all.
        if (other.gameObject.name == "The King" && entered == false && freezeCharacter == true)
        {
            entered = true;
            _character = other.gameObject.GetComponent<Character>();

            // Checks the current state of animator layer 0, so only a King in the Dashing state
            // has his dash stopped before being frozen.
            if (_character.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Dashing"))
            {
                _character.GetComponent<CharacterDash>().StopDash();
            }

            _character.ConditionState.ChangeState(CharacterStates.CharacterConditions.ControlledMovement);
            _character._controller.SetForce(Vector2.zero);

            // The camera follows only the speaking position until StopSpeak restores the King's
            // own camera target.
            ProCamera2D.Instance.RemoveAllCameraTargets();
            ProCamera2D.Instance.AddCameraTarget(cameraSpeakingPos.transform);

            StartCoroutine(startGuardianAnim());

            // StopSpeak zooms by +10 with the same duration, which reverses this -10 zoom.
            ProCamera2D.Instance.Zoom(-10, 2, EaseType.EaseInOut);
        }
    }

    IEnumerator startGuardianAnim()
    {
        GuardianAnim.SetInteger("status", 1);


        // The appear sound is skipped when SFX are off and otherwise plays at the current SFX
        // volume.
        if (SoundManager.Instance.Settings.SfxOn)
        {
            keeperAppearSound.volume = SoundManager.Instance.SfxVolume;
            keeperAppearSound.Play();
        }

        // Timeline from entry: guardian status 1 and the appear sound at 0s, the loop fade-in at
        // 2s, then guardian status 2 and the flowchart at 6s.
        yield return new WaitForSeconds(2.0f);

        GoSoundFadeIn();

        yield return new WaitForSeconds(4.0f);
        GuardianAnim.SetInteger("status", 2);
        _flowChart.SetActive(true);
    }

    /// <summary>
    /// Needs _character, which is only assigned when the King enters the trigger.
    /// </summary>
    public void UnFreezeChar()
    {
        _character.ConditionState.ChangeState(CharacterStates.CharacterConditions.Normal);
    }

    /// <summary>
    /// Shows the keys and sets their animator status to 1 one second later. KeyTakeIt then moves
    /// that status to 2.
    /// </summary>
    IEnumerator KeyAppear()
    {
        Keys.SetActive(true);

        yield return new WaitForSeconds(1);

        Keys.GetComponent<Animator>().SetInteger("status", 1);
    }

    void KeyTakeIt()
    {
        Keys.GetComponent<Animator>().SetInteger("status", 2);
    }

    /// <summary>
    /// The King is released 2 seconds later, the same time the zoom-out takes, after the camera
    /// target has been switched back to him.
    /// </summary>
    IEnumerator StopSpeak()
    {
        StartCoroutine(GoSoundFadeOut());
        ProCamera2D.Instance.Zoom(10, 2, EaseType.EaseInOut);

        yield return new WaitForSeconds(2.0f);

        ProCamera2D.Instance.RemoveAllCameraTargets();
        ProCamera2D.Instance.AddCameraTarget(KingVariables._Character.CameraTarget.transform);
        
        UnFreezeChar();
    }

    private void GoSoundFadeIn()
    {
        if (keeperLoop != null && SoundManager.Instance.Settings.SfxOn)
        {
            // Starts at zero volume so that FadeSFX raises it to the SFX volume instead of it
            // starting loud.
            keeperLoop.volume = 0;   

            keeperLoop.Play();
            StartCoroutine(SoundManager.Instance.FadeSFX(keeperLoop, 1.0f, SoundManager.Instance.SfxVolume));
        }
    }

    /// <summary>
    /// Stops the loop 2 seconds after starting the fade to 0, and does nothing when there is no
    /// loop or SFX are off.
    /// </summary>
    private IEnumerator GoSoundFadeOut()
    {
        if (keeperLoop != null && SoundManager.Instance.Settings.SfxOn)
        {
            StartCoroutine(SoundManager.Instance.FadeSFX(keeperLoop, 1.0f, 0));
            yield return new WaitForSeconds(2.0f);
            keeperLoop.Stop();
        }
    }

}
