/*
 * Fills a set of UI images while player 0 holds one input action, and opens the configured URL
 * once the hold lasts holdTime seconds; releasing early tweens the fill back down. Update drives
 * the _pressing flag, and the two tween methods check that flag first, so callers must set it
 * before calling them. Only one fill tween runs at a time because each new one kills the previous
 * one.
 */
using DG.Tweening;
using Rewired;
using UnityEngine;
using UnityEngine.UI;

public class HoldKeyMainMenuBanner : MonoBehaviour
{
    public Image[] buttonLeftHideImages;
    readonly  float holdTime=0.75f;
    public float unHoldTime;

    [SerializeField] private string url;
        
    private Tween _buttonFillTween;
    private bool _pressing;
    private Player _player;

    void Start()
    {
        _player=ReInput.players.GetPlayer(0);
    }

    void Update()
    {
        if (_player.GetButtonDown(103))
        {
            _pressing = true;
            PressHoldButton();
        }
        if (_pressing)
        {
            if (_player.GetButtonTimedPress(103,holdTime))
            {
                _pressing = false;
                Application.OpenURL(url);
            }
            if (_player.GetButtonUp(103))
            {
                _pressing = false;
                UnPressHoldButton();
            }
        }
    }

    void OnDisable()
    {
        _pressing = false;
        UnPressHoldButton();
    }

    public void PressHoldButton()
    {
        if(!_pressing){return;}
        _buttonFillTween?.Kill();
        // Starts from the first image's current fill, so a partly drained bar resumes rather than
        // restarting; buttonLeftHideImages must have at least one element.
        _buttonFillTween=DOVirtual.Float(buttonLeftHideImages[0].fillAmount,1,holdTime, (float value) =>
        {
            foreach (var image in buttonLeftHideImages)
            {
                image.fillAmount=value;
            }    
        });
    }

    public void UnPressHoldButton()
    {
        if(_pressing){return;}
        _buttonFillTween?.Kill();
        _buttonFillTween=DOVirtual.Float(buttonLeftHideImages[0].fillAmount,0.01f,unHoldTime, (float value) =>
        {
            foreach (var image in buttonLeftHideImages)
            {
                image.fillAmount=value;
            }    
        });
    }
}
