/*
 * Shows one set of button-prompt sprites (keyboard, PlayStation, Xbox or Switch), chosen every
 * frame by Update. The four GameManager force flags are checked first, in that order, and the
 * first one that is true wins. Otherwise the choice comes from Rewired's last active controller.
 * The four Set methods share one loaded flag per set. Each one passes false to the other three, so
 * the sets call each other.
 */
using Rewired;
using UnityEngine;
using MoreMountains.CorgiEngine;
using MoreMountains.Tools;


public class LegendScript : MonoBehaviour
{
    public GameObject[] xboxSpriteList;
    public GameObject[] playstationSpriteList;
    public GameObject[] keyboardSpriteList;
    public GameObject[] switchSpriteList;
    private bool _keyboardLoaded;
    private bool _playstationLoaded;
    private bool _xboxLoaded;
    private bool _switchLoaded;

    /// <summary>
    /// The flags start true so that the SetX(false) calls below get past their early return and
    /// actually deactivate every sprite. Fields default to false, so without this nothing would be
    /// hidden.
    /// </summary>
    private void Awake()
    {
        _keyboardLoaded = true;
        _playstationLoaded = true;
        _xboxLoaded = true;
        _switchLoaded = true;

        SetKeyboard(false);
        SetPlaystation(false);
        SetXbox(false);
        SetSwitch(false);
    }

    private void Update()
    {
        if (GameManager.Instance.forceKeyboard)
        {
            SetKeyboard();
            return;
        }

        if (GameManager.Instance.forcePlaystation)
        {
            SetPlaystation();
            return;
        }

        if (GameManager.Instance.forceXbox)
        {
            SetXbox();
            return;
        }

        if (GameManager.Instance.forceSwitch)
        {
            SetSwitch();
            return;
        }

        // A joystick whose name contains "Sony" maps to PlayStation, one containing "Nintendo"
        // maps to Switch, and any other joystick maps to Xbox. A null controller or a non-joystick
        // (keyboard or mouse) falls through to keyboard.
        Controller controller = ReInput.controllers.GetLastActiveController();
        if (controller != null && controller.type == ControllerType.Joystick)
        {
            if(controller.name.Contains("Sony"))
            {
                SetPlaystation();
                return;
            }

            if (controller.name.Contains("Nintendo"))
            {
                SetSwitch();
                return;
            }
        
            SetXbox();

            return;
        }

        SetKeyboard();
       
    }
    

    private void SetKeyboard(bool active = true)
    {
        // Returning when the requested state already matches the flag skips redundant SetActive
        // calls every frame. It is also what stops the mutual SetX(false) calls below from
        // recursing without end.
        if (active == _keyboardLoaded)
            return;

        foreach (GameObject sprite in keyboardSpriteList)
        {
            if (sprite)
                sprite.SetActive(active);
        }

        _keyboardLoaded = active;
        SetPlaystation(false);
        SetXbox(false);
        SetSwitch(false);
    }

    private void SetPlaystation(bool active = true)
    {
        if (active == _playstationLoaded)
            return;

        foreach (GameObject sprite in playstationSpriteList)
        {
            if (sprite)
                sprite.SetActive(active);
        }

        _playstationLoaded = active;
        SetKeyboard(false);
        SetXbox(false);
        SetSwitch(false);
    }

    private void SetXbox(bool active = true)
    {
        if (active == _xboxLoaded)
            return;

        foreach (GameObject sprite in xboxSpriteList)
        {
            if (sprite)
                sprite.SetActive(active);
        }

        _xboxLoaded = active;
        SetKeyboard(false);
        SetPlaystation(false);
        SetSwitch(false);
    }

    private void SetSwitch(bool active = true)
    {
        if (active == _switchLoaded)
            return;

        foreach (GameObject sprite in switchSpriteList)
        {
            if (sprite)
                sprite.SetActive(active);
        }

        _switchLoaded = active;
        SetKeyboard(false);
        SetPlaystation(false);
        SetXbox(false);
    }


}
