/*
 * Parameterless public hooks that drive a scripted intro: camera shakes and zooms through
 * ProCamera2D, global time-scale changes, king animation states, wind ambience, freezing and
 * releasing the player, and boss spawning. Most hooks act on static references in KingVariables,
 * so those must be set before any hook fires. Changes such as Time.timeScale and the character's
 * condition persist until a matching hook reverses them.
 */
using Com.LuisPedroFonseca.ProCamera2D;
using MoreMountains.CorgiEngine;
using PixelCrushers;
using TMPro;
using UnityEngine;

public class IntroUtils : MonoBehaviour
{
    Animator anim;
    /// <summary>
    /// Written to Time.timeScale by the SlowMotion hooks; a value of 0.25 runs the whole game at a
    /// quarter of normal speed until SlowMotionRecover applies _timeScaleRecover.
    /// </summary>
    public float _timeScale;
    public float _timeScale2;
    public float _timeScale3;
    public float _timeScaleRecover;
    public Animator _kingAnimator;
    public GameObject instantiateBossPosition;
    public GameObject boss;
    public GameObject ObjectToDeactivate;
    public AudioSource[] sfxWind;
    public GameObject _txtButton;



    void Start()
    {
        anim = GetComponent<Animator>();
    }


    /// <summary>
    /// Starts a named constant shake preset that keeps running until StopConstantShaking.
    /// </summary>
    public void ConstantShake()
    {
        ProCamera2DShake.Instance.ConstantShake("EarthquakeSoft");
    }
    public void ConstantShakeSoft()
    {
        ProCamera2DShake.Instance.ConstantShake("EarthquakeHard");

    }
    public void GreatShake()
    {
        var strength = new Vector2(20f, 20f);
        // The one-shot shake hooks differ only in the numbers passed, with the same strength on
        // both axes.
        ProCamera2DShake.Instance.Shake(.6f, strength, 30, .1f, -1);
    }
    public void BossSlimeShake()
    {
        var strength = new Vector2(8f, 8f);
        ProCamera2DShake.Instance.Shake(.4f, strength, 30, .1f, -1);
    }
    public void LastImpactShake()
    {
        var strength = new Vector2(20f, 20f);
        ProCamera2DShake.Instance.Shake(.5f, strength, 30, .1f, -1);
    }    
    public void ImpactStairsShake()
    {
        var strength = new Vector2(400f, 400f);
        ProCamera2DShake.Instance.Shake(.2f, strength, 30, .1f, -1);
    }
    public void EnterinCameraShake()
    {
        var strength = new Vector2(60f, 60f);
        ProCamera2DShake.Instance.Shake(.5f, strength, 30, .1f, -1);
    }
    
    public void SlashingShake()
    {
        var strength = new Vector2(200f, 200f);
        ProCamera2DShake.Instance.Shake(.4f, strength, 60, .1f, -1);
    } 
    public void SlashingShake2()
    {
        var strength = new Vector2(100f, 100f);
        ProCamera2DShake.Instance.Shake(.4f, strength, 40, .1f, -1);
    }

    public void StopConstantShaking()
    {
        ProCamera2DShake.Instance.StopConstantShaking(.3f);
    }

    public void StopShaking()
    {
        ProCamera2DShake.Instance.StopShaking();
    }

    public void SlowMotion()
    {
        // Time.timeScale is global, so this slows physics, animations and scaled timers
        // everywhere, not just the intro.
        Time.timeScale = _timeScale;
    }
    public void SlowMotion2()
    {
        Time.timeScale = _timeScale2;
    }
    public void SlowMotion3()
    {
        Time.timeScale = _timeScale3;
    }
    public void SlowMotionRecover()
    {
        Time.timeScale = _timeScaleRecover;
    }

    public void KingFirstSlash()
    {
         // The five King hooks set status 1 to 5 in the order slash, fall, slash, fall, slash.
         _kingAnimator.SetInteger("status",1);
    }
    public void KingSecondFalling()
    {
         _kingAnimator.SetInteger("status",2);
    }
    public void KingSecondSlash()
    {
         _kingAnimator.SetInteger("status",3);
    }
    public void KingThirdFalling()
    {
         _kingAnimator.SetInteger("status",4);
    }
    public void KingThirdSlash()
    {
         _kingAnimator.SetInteger("status",5);
    }

    public void StartWind()
    {
        // Fades only the first wind source toward the sound manager's ambient volume; the
        // coroutine runs on this component, so disabling it stops the fade, and an empty sfxWind
        // array throws.
        StartCoroutine(SoundManager.Instance.FadeAmbients(sfxWind[0], 8, SoundManager.Instance.AmbientVolume));
    }
    
    public void CrownKing()
    {
        KingVariables._kingAnimator.SetBool("Onlycrown", true);
    }
    
    public void SleepingTrue()
    {
        KingVariables._kingAnimator.SetBool("Sleeping",true);
    }
    
    public void OnlyCrownFalse()
    {
        KingVariables._kingAnimator.SetBool("Onlycrown", false);
    }
    
    public void UnFreezePlayer()
    {
        var player =  KingVariables._theKing.GetComponent<Character>();
        var skillsController = KingVariables._skillController;
        
        // Returns the king's character to Normal, undoing DisableAllControllers.
        player.ConditionState.ChangeState(CharacterStates.CharacterConditions.Normal);
    }
    
    public void DisableAllControllers()
    {
        var player =  KingVariables._theKing.GetComponent<Character>();
        // ControlledMovement plus a zero controller force stops the king in place until
        // UnFreezePlayer changes the condition back.
        player.ConditionState.ChangeState(CharacterStates.CharacterConditions.ControlledMovement);
        player._controller.SetForce(Vector2.zero);

    }

    public void ZoomIn()
    {
        // ZoomIn (-10) and ZoomOut (+10) cancel each other's amount, with ZoomOut given 2 instead
        // of 4 as its second argument.
        ProCamera2D.Instance.Zoom(-10, 4, EaseType.EaseInOut);
    }
    public void ZoomOut()
    {
        ProCamera2D.Instance.Zoom(10, 2, EaseType.EaseInOut);
    }
    
    public void KingFinishHim()
    {
        // The music-stop coroutine is hosted on this component, so deactivating this object cuts
        // it short.
        StartCoroutine(SoundManager.Instance.StopBackgroundMusic());
        _txtButton.SetActive(true);
        KingVariables._kingAnimator.SetBool("Pointing", true);
    }
    public void InstatiateBoss()
    {
        // Spawns at the marker's world position with no rotation and no parent.
        Instantiate(boss, instantiateBossPosition.transform.position, Quaternion.identity);
    }
    
    public void DeactivateObject()
    {
        ObjectToDeactivate.SetActive(false);
    }
}
