/*
 * Backs the settings menu. After the save system reports it is ready, this loads five toggles and
 * the language index from global save data and fills the language dropdown from languageList. Each
 * UI change is written back and copied into the game manager or the aiming code. Pressing the
 * language control enters a mode with dropdown navigation turned off. A vertical input or a new
 * selection ends that mode and restores explicit navigation. The language index and the pressed
 * flag are static, so every instance shares them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MoreMountains.Tools;
using MoreMountains.CorgiEngine;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Rewired;

public class GameSettingsController : MonoBehaviour
{
    [SerializeField] private TMP_Dropdown languageDropdown;
    [SerializeField] private Toggle subtitlesToggle;
    [SerializeField] private Toggle vibrationToggle;
    [SerializeField] private Toggle damageNumbersToggle;
    [SerializeField] private Toggle smoothControlsToggle;
    [SerializeField] private Toggle bowCrosshairToggle;
    
    /// <summary>
    /// The order must match the dropdown options, because the dropdown's value is used as an index
    /// into this list.
    /// </summary>
    public List<string> languageList = new List<string>
    {
        "English",
        "Spanish",
        "German",
        "French",
        "Portuguese",
        "Russian",
        "Japanese",
        "Chinese",
        "TraditionalChinese",
        "Italian"
    };
    private MainMenuController _mainMenuController;
    private static bool _pressedLanguage;
    private static int _currentLanguageIndex = 0;
    public static int CurrentLanguageIndex
    {
        get => _currentLanguageIndex;
        set => _currentLanguageIndex = value;
    }

    public static bool PressedLanguageStatic
    {
        get => _pressedLanguage;
        set => _pressedLanguage = value;
    }

    private int playerID = 0;
    private Player player;
    
    IEnumerator Start()
    {
        // Nothing is read until ESAsync is initialized; each toggle is given true as its default
        // when loaded.
        yield return new WaitUntil(() => ESAsync.Initialized);    
        player = ReInput.players.GetPlayer(playerID);
        _mainMenuController = GetComponent<MainMenuController>();
        // Language setup runs as a separate coroutine because it may wait for the saved key.
        StartCoroutine(StartLanguageIndex());
        subtitlesToggle.isOn = ESAsync.LoadGlobal("HaveSubtitles", true);
        vibrationToggle.isOn = ESAsync.LoadGlobal("HaveVibration", true);
        damageNumbersToggle.isOn = ESAsync.LoadGlobal("HaveDamageNumbers", true);
        smoothControlsToggle.isOn = ESAsync.LoadGlobal("HaveSmoothControls", true);
        bowCrosshairToggle.isOn = ESAsync.LoadGlobal("HaveBowCrosshair", true);
    }

    private void Update() {
        // Input is ignored until Start has fetched the Rewired player.
        if ( _pressedLanguage && player != null )
        {
            if (player.GetButtonDown(RewiredConsts.Action.MainMenuVertical) || player.GetButtonDown(RewiredConsts.Action.UIVertical))
            {
                CancelPressedLanguage();
            }
        }
    }

    public void OnChangeValueLanguageDropdown()
    {
        _currentLanguageIndex = languageDropdown.value;
        // The selected index is applied through the main menu controller, then saved, and then the
        // pressed mode ends.
        _mainMenuController.SelectLanguage(languageList[_currentLanguageIndex]);
        ESAsync.SaveGlobal("LanguageIndex", _currentLanguageIndex);
        CancelPressedLanguage();
    }

    public void PressedLanguage() {
        // Pressing again while the mode is already active does nothing.
        if (_pressedLanguage)return;
        StartCoroutine(PressedLanguageCoroutine());
        _pressedLanguage = true;
        var nav = languageDropdown.navigation;
        nav.mode = Navigation.Mode.None;
        languageDropdown.navigation = nav;
    }

    private IEnumerator PressedLanguageCoroutine()
    {
        // The flag is set again one frame later, so a cancel earlier in that frame does not end
        // the mode.
        yield return null;
        _pressedLanguage = true;
    }

    public void CancelPressedLanguage() {
        var nav = languageDropdown.navigation;
        nav.mode = Navigation.Mode.Explicit;
        languageDropdown.navigation = nav;
        _pressedLanguage =  false;
    }
    
    private IEnumerator StartLanguageIndex()
    {
        // This waits until a saved LanguageIndex exists; until then the options are not filled at
        // all.
        yield return new WaitUntil(() => ESAsync.KeyExistsGlobal("LanguageIndex"));
        _currentLanguageIndex = ESAsync.LoadGlobal<int>("LanguageIndex", 0);
        // Options are appended to any entries the dropdown already holds.
        foreach (string language in languageList)
        {
            var newOption = new TMP_Dropdown.OptionData();
            newOption.text = language;
            languageDropdown.options.Add(newOption);
        }
        
        // The saved index is applied only once the dropdown component is enabled, and
        // RefreshShownValue updates its caption.
        yield return new WaitUntil(() => languageDropdown.enabled);
        languageDropdown.value = _currentLanguageIndex;
        languageDropdown.RefreshShownValue();
    }

    public void OnChangeValueSubtitles()
    {
        // Each toggle handler saves its value globally first and then updates the live setting.
        ESAsync.SaveGlobal("HaveSubtitles", subtitlesToggle.isOn);
        PersistentSingleton<GameManager>.Instance.haveSubtitles = subtitlesToggle.isOn;
    }

    public void OnChangeValueVibration()
    {
        ESAsync.SaveGlobal("HaveVibration", vibrationToggle.isOn);
        PersistentSingleton<GameManager>.Instance.haveVibration = vibrationToggle.isOn;
    }
    
    public void OnChangeValueDamageNumbers()
    {
        ESAsync.SaveGlobal("HaveDamageNumbers", damageNumbersToggle.isOn);
        PersistentSingleton<GameManager>.Instance.haveDamageNumbers = damageNumbersToggle.isOn;
    }

    public void OnChangeValueSmoothControls()
    {
        ESAsync.SaveGlobal("HaveSmoothControls", smoothControlsToggle.isOn);
        PersistentSingleton<GameManager>.Instance.smoothControl = smoothControlsToggle.isOn;
    }

    public void OnChangeValueBowCrosshair()
    {
        ESAsync.SaveGlobal("HaveBowCrosshair", bowCrosshairToggle.isOn);
        MMFollowTarget.AimingAid = bowCrosshairToggle.isOn;

        // The minion's laser light follows this setting only when a minion exists.
        if (KingVariables._minion != null)
        {
            KingVariables._minion.laserLightGeneral.SetActive(bowCrosshairToggle.isOn);
        }
    }
}
