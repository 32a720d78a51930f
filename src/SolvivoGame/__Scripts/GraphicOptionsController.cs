/*
 * Builds the graphics settings menu, applies each setting to the engine, and stores it through
 * ESAsync global save keys. Start waits until ESAsync reports it is initialized, then fills the
 * resolution and FPS dropdowns, reads each stored value and sets the matching control. Each
 * OnChangeValue handler applies one control's value and saves it under the same key Start reads.
 * The two static flags mark a dropdown as opened. While a flag is set, Update watches for input
 * that closes the dropdown.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MoreMountains.CorgiEngine;
using MoreMountains.Tools;
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;
using Fungus;

public class GraphicOptionsController : MonoBehaviour
{
    [SerializeField]
    private TMP_Dropdown _dropdownResolutions;

    [SerializeField]
    private TMP_Dropdown _dropdownFPS;

    public Toggle _fullScreenToggle;

    public Toggle _motionBlurToggle;

    public Toggle _antialiasingToggle;

    public Toggle _VSyncToggle;

    public Slider _renderScaleSlider;

    public TextMeshProUGUI _renderScaleNumber;

    public Slider _brightnessSlider;

    public TextMeshProUGUI _brightnessNumber;

    public bool isForcedRenderScale;

    private Resolution[] _resolutions;

    private List<Resolution> _validResolutions;

    private int currentResolutionIndex;

    private int currentFPSLimitIndex;

    private int count;

    private int playerID;

    private Rewired.Player player;

    /// <summary>
    /// Static, so the flag is shared by every instance and readable through
    /// PressedResolutionsStatic.
    /// </summary>
    private static bool _pressedResolutions;

    private static bool _pressedFPSLimit;

    /// <summary>
    /// The stored FPS index points into this list, so changing its order or length changes what
    /// saved indices mean.
    /// </summary>
    public static readonly List<int> FPSList = new List<int>
    {
        30,
        60,
        120,
        144,
        165,
        240,
        360,
    };

    public static bool PressedResolutionsStatic
    {
        get
        {
            return _pressedResolutions;
        }
        set
        {
            _pressedResolutions = value;
        }
    }

    public static bool PressedFPSLimitStatic
    {
        get
        {
            return _pressedFPSLimit;
        }
        set
        {
            _pressedFPSLimit = value;
        }
    }

    private IEnumerator Start()
    {
        yield return new WaitUntil(() => ESAsync.Initialized);
        player = ReInput.players.GetPlayer(playerID);
        // Setting isOn can raise the toggle's change event before _validResolutions exists, which
        // is why OnChangeValueFullScreen checks for null.
        _fullScreenToggle.isOn = ESAsync.LoadGlobal("fullScreenMode", true);
        Screen.SetResolution(Screen.currentResolution.width, Screen.currentResolution.height, (_fullScreenToggle.isOn ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed));
        _validResolutions = new List<Resolution>();
        // Rebuilding each entry from width and height alone drops the refresh rate. Distinct then
        // merges modes that differ only in refresh rate.
        _resolutions = Screen.resolutions.Select((Resolution resolution) => new Resolution
        {
            width = resolution.width,
            height = resolution.height,
        })
            .Distinct()
            .ToArray();
        // Walks from the end of the list and keeps at most seven entries, because count runs from
        // 0 to 6. The count field is never reset, so this fill relies on Start running once.
        for (int i = _resolutions.Length - 1; count <= 6 && i >= 0; i--)
        {
            // Keeps only 16:9 sizes, using integer division. For example, 1920/16*9 = 1080 matches
            // and is kept, while 1366/16*9 = 765 does not equal 768 and is dropped.
            if (_resolutions[i].width / 16 * 9 == _resolutions[i].height)
            {
                TMP_Dropdown.OptionData option = new TMP_Dropdown.OptionData();
                option.text = _resolutions[i].width + "x" + _resolutions[i].height;
                _validResolutions.Add(_resolutions[i]);
                _dropdownResolutions.options.Add(option);
                count++;
            }
        }
        // Adds a fallback so the index below always points at an entry. It is added to the list
        // only, not to the dropdown.
        if (_validResolutions.Count <= 0)
        {
            _validResolutions.Add(new Resolution
            {
                width = 1920,
                height = 1080,
            });
        }
        // The saved index is clamped to the list. A stored 9 with four entries becomes 3.
        currentResolutionIndex = Mathf.Clamp(ESAsync.LoadGlobal("ResolutionIndex", 0), 0, _validResolutions.Count - 1);
        _dropdownResolutions.value = currentResolutionIndex;
        Screen.SetResolution(_validResolutions[currentResolutionIndex].width, _validResolutions[currentResolutionIndex].height, (_fullScreenToggle.isOn ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed));
        _dropdownResolutions.RefreshShownValue();
        foreach (int fPS2 in FPSList)
        {
            TMP_Dropdown.OptionData option2 = new TMP_Dropdown.OptionData();
            option2.text = fPS2 + " FPS";
            _dropdownFPS.options.Add(option2);
        }
        // The second argument, FPSList.Count - 1, is the default handed to LoadGlobal and selects
        // the last entry, 360.
        currentFPSLimitIndex = ESAsync.LoadGlobal("FPSIndex", FPSList.Count - 1);
        _dropdownFPS.value = currentFPSLimitIndex;
        Application.targetFrameRate = FPSList[currentFPSLimitIndex];
        _dropdownFPS.RefreshShownValue();
        QualitySettings.vSyncCount = ESAsync.LoadGlobal("VSyncCount", 0);
        _VSyncToggle.isOn = QualitySettings.vSyncCount >= 1;
        _motionBlurToggle.isOn = ESAsync.LoadGlobal("HaveMotionBlur", true);
        _antialiasingToggle.isOn = ESAsync.LoadGlobal("HaveAntialiasing", false);
        _brightnessSlider.value = ESAsync.LoadGlobal("brightness", 5f);
        _brightnessNumber.text = _brightnessSlider.value.ToString();
        // The slider works in tenths. 9 stands for a scale of 0.9 and also picks the localization
        // key RenderScale.9.
        _renderScaleSlider.value = ESAsync.LoadGlobal("renderScale", 9f);
        _renderScaleNumber.text = Localization.GetLocalizedString($"RenderScale.{_renderScaleSlider.value}");
    }

    private void Update()
    {
        // Buttons 17 and 16 close an opened dropdown. The flag itself is only set one frame after
        // opening.
        if (_pressedResolutions && (player.GetButtonDown(17) || player.GetButtonDown(16)))
        {
            CancelPressedResolutions();
        }
        if (_pressedFPSLimit && (player.GetButtonDown(17) || player.GetButtonDown(16)))
        {
            CancelPressedFPSLimit();
        }
    }

    /// <summary>
    /// Turns off the dropdown's UI navigation while it is open, so directional input does not move
    /// focus away. CancelPressedResolutions turns Vertical navigation back on.
    /// </summary>
    public void PressedResolutions()
    {
        if (!_pressedResolutions)
        {
            StartCoroutine(PressedResolutionsCoroutine());
            Navigation navigation = _dropdownResolutions.navigation;
            navigation.mode = Navigation.Mode.None;
            _dropdownResolutions.navigation = navigation;
        }
    }

    private IEnumerator PressedResolutionsCoroutine()
    {
        // Waiting one frame means a GetButtonDown from the same press that opened the dropdown is
        // not seen by Update as a cancel.
        yield return null;
        _pressedResolutions = true;
    }

    public void CancelPressedResolutions()
    {
        Navigation navigation = _dropdownResolutions.navigation;
        navigation.mode = Navigation.Mode.Vertical;
        _dropdownResolutions.navigation = navigation;
        _pressedResolutions = false;
    }

    public void PressedFPSLimit()
    {
        if (!_pressedFPSLimit)
        {
            StartCoroutine(PressedFpsLimitCoroutine());
            Navigation navigation = _dropdownFPS.navigation;
            navigation.mode = Navigation.Mode.None;
            _dropdownFPS.navigation = navigation;
        }
    }

    private IEnumerator PressedFpsLimitCoroutine()
    {
        yield return null;
        _pressedFPSLimit = true;
    }

    public void CancelPressedFPSLimit()
    {
        Navigation navigation = _dropdownFPS.navigation;
        navigation.mode = Navigation.Mode.Vertical;
        _dropdownFPS.navigation = navigation;
        _pressedFPSLimit = false;
    }

    public void OnChangeValueResolutionDropdown()
    {
        currentResolutionIndex = _dropdownResolutions.value;
        // Keeps the current fullscreen choice. Only the size changes here.
        Screen.SetResolution(_validResolutions[currentResolutionIndex].width, _validResolutions[currentResolutionIndex].height, (_fullScreenToggle.isOn ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed));
        ESAsync.SaveGlobal("ResolutionIndex", currentResolutionIndex);
        CancelPressedResolutions();
    }

    public void OnChangeValueFPSLimitDropdown()
    {
        currentFPSLimitIndex = _dropdownFPS.value;
        Application.targetFrameRate = FPSList[currentFPSLimitIndex];
        ESAsync.SaveGlobal("FPSIndex", currentFPSLimitIndex);
        CancelPressedFPSLimit();
    }

    public void OnChangeValueFullScreen()
    {
        // Also skips the save, so a change raised during Start before the list exists is neither
        // applied nor stored.
        if (_validResolutions != null)
        {
            Screen.SetResolution(_validResolutions[currentResolutionIndex].width, _validResolutions[currentResolutionIndex].height, (_fullScreenToggle.isOn ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed));
            ESAsync.SaveGlobal("fullScreenMode", _fullScreenToggle.isOn);
        }
    }

    public void OnChangeValueMotionBlur()
    {
        // This only stores the choice. Nothing in this class applies motion blur.
        ESAsync.SaveGlobal("HaveMotionBlur", _motionBlurToggle.isOn);
    }

    public void OnChangeValueAntialiasing()
    {
        ESAsync.SaveGlobal("HaveAntialiasing", _antialiasingToggle.isOn);
        if (Camera.main != null)
        {
            // Reads back the value just saved. When on, it uses SMAA at low quality; when off, it
            // disables antialiasing on the main camera.
            if (ESAsync.LoadGlobal("HaveAntialiasing", false))
            {
                Camera.main.GetComponent<UniversalAdditionalCameraData>().antialiasing = AntialiasingMode.SubpixelMorphologicalAntiAliasing;
                Camera.main.GetComponent<UniversalAdditionalCameraData>().antialiasingQuality = AntialiasingQuality.Low;
            }
            else
            {
                Camera.main.GetComponent<UniversalAdditionalCameraData>().antialiasing = AntialiasingMode.None;
            }
        }
    }

    public void OnChangeValueVSync()
    {
        // The toggle maps to one vertical blank per frame or none, and Start turns any stored
        // count of 1 or more back into a checked toggle.
        if (_VSyncToggle.isOn)
        {
            QualitySettings.vSyncCount = 1;
        }
        else
        {
            QualitySettings.vSyncCount = 0;
        }
        ESAsync.SaveGlobal("VSyncCount", QualitySettings.vSyncCount);
    }

    public void OnChangeValueBrightness()
    {
        ESAsync.SaveGlobal("brightness", _brightnessSlider.value);
        CheckBrightness.ChangeBrightness(_brightnessSlider.value);
        if (_brightnessNumber != null)
        {
            _brightnessNumber.text = _brightnessSlider.value.ToString();
        }
    }

    public void OnChangeValueRenderScale()
    {
        // Returns without saving when the slider is hidden or the scale is forced, so a value set
        // in those states is never stored or applied.
        if (!_renderScaleSlider.gameObject.activeInHierarchy || isForcedRenderScale)
        {
            return;
        }
        ESAsync.SaveGlobal("renderScale", _renderScaleSlider.value);
        // Divides by 10 to convert the slider's tenths into a scale factor, for example 7 becomes
        // 0.7.
        PipelinesManager.ChangeRenderScale(_renderScaleSlider.value / 10f);
        if (_renderScaleNumber != null)
        {
            _renderScaleNumber.text = Localization.GetLocalizedString($"RenderScale.{_renderScaleSlider.value}");
        }
    }
}
