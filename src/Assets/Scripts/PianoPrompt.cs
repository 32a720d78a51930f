using System;
using MoreMountains.CorgiEngine;
using NaughtyAttributes;
using Rewired;
using UnityEngine;
using DG.Tweening;
using TMPro;



public class PianoPrompt : MonoBehaviour
{
    public enum Platform
    {
        Pc = 0,
        Xbox = 1,
        PlayStation = 2,
        Nintendo = 3
    }

    public enum Button
    {
        Cross = 0,
        Circle = 1,
        Square = 2,
        Triangle = 3,
        R1 = 4,
        R2 = 5,
        L1 = 6
    }

    [SerializeField] public Platform platform;
    [SerializeField] public Button button;
    [SerializeField] private bool sharpTone = false;
    [SerializeField] private bool autoDetectPlatform;
    [SerializeField] private Transform content;
    [SerializeField] private TMP_Text sharpText;

    private GameObject _currentButtonActive;
    private bool _success;
    private bool _fail;

    [Button("Set")]
    private void Awake()
    {
        if (_currentButtonActive != null)
        {
            _currentButtonActive.SetActive(false);
            _currentButtonActive.transform.GetChild(0).gameObject.SetActive(false);
            _currentButtonActive.transform.GetChild(1).gameObject.SetActive(false);
        }

        var buttonToDisplay = (int) button;
        if (platform == Platform.Pc)
        {
            if (sharpTone) buttonToDisplay += 7;
            sharpText.gameObject.SetActive(false);
        }
        else
        {
            sharpText.gameObject.SetActive(sharpTone);
        }

        _currentButtonActive = content.GetChild((int) platform).GetChild(buttonToDisplay).gameObject;
        _currentButtonActive.SetActive(true);

        if (_success) _currentButtonActive.transform.GetChild(0).gameObject.SetActive(true);
        if (_fail) _currentButtonActive.transform.GetChild(1).gameObject.SetActive(true);
    }

    public void SetPlatform(Platform newPlatform)
    {
        if (newPlatform == platform)
            return;

        if (_currentButtonActive != null)
        {
            _currentButtonActive.SetActive(false);
            _currentButtonActive.transform.GetChild(0).gameObject.SetActive(false);
            _currentButtonActive.transform.GetChild(1).gameObject.SetActive(false);
        }

        var buttonToDisplay = (int) button;
        if (newPlatform == Platform.Pc)
        {
            if (sharpTone) buttonToDisplay += 7;
            sharpText.gameObject.SetActive(false);
        }
        else
        {
            sharpText.gameObject.SetActive(sharpTone);
        }

        _currentButtonActive = content.GetChild((int) newPlatform).GetChild(buttonToDisplay).gameObject;
        _currentButtonActive.SetActive(true);

        if (_success) Success();
        if (_fail) Fail();

        platform = newPlatform;
    }
    
    public void SetButton(Platform newPlatform, Button newButton, bool sharp)
    {
        if (newPlatform == platform && newButton == button && sharp == sharpTone)
            return;

        if (_currentButtonActive != null)
        {
            _currentButtonActive.SetActive(false);
            _currentButtonActive.transform.GetChild(0).gameObject.SetActive(false);
            _currentButtonActive.transform.GetChild(1).gameObject.SetActive(false);
        }

        var buttonToDisplay = (int) newButton;
        if (newPlatform == Platform.Pc)
        {
            if (sharp) buttonToDisplay += 7;
            sharpText.gameObject.SetActive(false);
        }
        else
        {
            sharpText.gameObject.SetActive(sharp);
        }

        _currentButtonActive = content.GetChild((int) newPlatform).GetChild(buttonToDisplay).gameObject;
        _currentButtonActive.SetActive(true);

        if (_success) Success();
        if (_fail) Fail();
        

        platform = newPlatform;
        button = newButton;
        sharpTone = sharp;
    }
    
    public void SetButton(Button newButton, bool sharp)
    {
        if (newButton == button && sharp == sharpTone)
            return;

        if (_currentButtonActive != null)
        {
            _currentButtonActive.SetActive(false);
            _currentButtonActive.transform.GetChild(0).gameObject.SetActive(false);
            _currentButtonActive.transform.GetChild(1).gameObject.SetActive(false);
        }

        var buttonToDisplay = (int) newButton;
        if (platform == Platform.Pc)
        {
            if (sharp) buttonToDisplay += 7;
            sharpText.gameObject.SetActive(false);
        }
        else
        {
            sharpText.gameObject.SetActive(sharp);
        }

        _currentButtonActive = content.GetChild((int) platform).GetChild(buttonToDisplay).gameObject;
        _currentButtonActive.SetActive(true);

        if (_success) Success();
        if (_fail) Fail();


        button = newButton;
        sharpTone = sharp;
    }
    

    [Button]
    public void Success()
    {
        _success = true;
        var succesButton = _currentButtonActive.transform.GetChild(0);
        succesButton.gameObject.SetActive(true);
        succesButton.DOPunchScale(new Vector3(0.3f, 0.3f), 0.2f);
    }

    [Button]
    public void Fail()
    {
        _fail = true;
        var failButton = _currentButtonActive.transform.GetChild(1);
        failButton.gameObject.SetActive(true);
        failButton.DOPunchScale(new Vector3(0.3f, 0.3f), 0.2f);
    }

    [Button]
    public void Reset()
    {
        _success = false;
        _fail = false;
        _currentButtonActive.transform.GetChild(0).gameObject.SetActive(false);
        _currentButtonActive.transform.GetChild(1).gameObject.SetActive(false);
    }
    
    void Update()
    {
        if (!autoDetectPlatform)
            return;
        
        if (GameManager.Instance.forceKeyboard)
        {
            if (platform != Platform.Pc)
                SetPlatform(Platform.Pc);

            return;
        }

        if (GameManager.Instance.forcePlaystation)
        {
            if (platform != Platform.PlayStation)
                SetPlatform(Platform.PlayStation);

            return;
        }

        if (GameManager.Instance.forceXbox)
        {
            if(platform != Platform.Xbox)
                SetPlatform(Platform.Xbox);
            
            return;
        }

        if (GameManager.Instance.forceSwitch)
        {
            if(platform != Platform.Nintendo)
                SetPlatform(Platform.Nintendo);

            return;
        }

        ControllerType type = ReInput.controllers.GetLastActiveControllerType();

        // Teclado & Raton
        if (type.Equals(ControllerType.Mouse) || type.Equals(ControllerType.Keyboard))
        {
            // Keyboard&Mouse
            SetPlatform(Platform.Pc);
            return;
        }

        // Mando
        if (type.Equals(ControllerType.Joystick))
        {
            if (ReInput.controllers.GetLastActiveController().name == "Sony DualShock 4" ||
                ReInput.controllers.GetLastActiveController().name == "Sony DualSense" ||
                ReInput.controllers.GetLastActiveController().name == "Unknown Controller")
            {
                SetPlatform(Platform.PlayStation);
            }
            else
            {
                SetPlatform(Platform.Xbox);
            }
        }
    }
}
