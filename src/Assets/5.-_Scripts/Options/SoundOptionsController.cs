/*
 * Binds six volume sliders (master, ambient, SFX, dialogues, music, GUI) to stored settings and to
 * the AudioManager. Start waits for ESAsync to initialize, loads each stored value with 10 as the
 * default, and mirrors it into the slider's number label. Each OnChangeValue handler saves its
 * slider under a fixed key and updates the label. Outside the loading window it also plays that
 * slider's feedbacks and passes the value divided by 10 to the AudioManager. _firtsUppload marks
 * that window, keeping handlers quiet while Start fills the sliders.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SoundOptionsController : MonoBehaviour
{
    public Slider _masterSlider;
    public TextMeshProUGUI _masterNumber;

    public Slider _ambientSlider;
    public TextMeshProUGUI _ambientNumber;

    public Slider _sfxSlider;
    public TextMeshProUGUI _sfxNumber;

    public Slider _dialoguesSlider;
    public TextMeshProUGUI _dialoguesNumber;
    
    public Slider _musicSlider;
    public TextMeshProUGUI _musicNumber;

    public Slider _guiSlider;
    public TextMeshProUGUI _guiNumber;

    [Header("Feedbacks")]
    public MoreMountains.Feedbacks.MMFeedbacks onChangeFeedbacks;
    public MoreMountains.Feedbacks.MMFeedbacks onChangeMusicFeedbacks;
    public MoreMountains.Feedbacks.MMFeedbacks onChangeAmbientFeedbacks;
    public MoreMountains.Feedbacks.MMFeedbacks onChangeSfxFeedbacks;
    public MoreMountains.Feedbacks.MMFeedbacks onChangeGuiFeedbacks;
    public MoreMountains.Feedbacks.MMFeedbacks onChangeDialogFeedbacks;
    int playerID = 0;
    Rewired.Player player;

    bool _firtsUppload = false;

    IEnumerator Start()
    {
        // Raised before the wait, so any handler that fires while the sliders are filled from
        // storage skips sound and feedbacks.
        _firtsUppload=true;
        // Reads must come after ESAsync reports initialized; the coroutine checks again each frame
        // until then.
        yield return new WaitUntil(() => ESAsync.Initialized);

        player = Rewired.ReInput.players.GetPlayer(playerID);


        // Missing keys fall back to 10, which the handlers turn into 1.0 when they pass it to the
        // AudioManager.
        _masterSlider.value = ESAsync.LoadGlobal("masterVolume", 10f);
        _masterNumber.text = _masterSlider.value.ToString();

        _ambientSlider.value = ESAsync.LoadGlobal("ambientVolume", 10f);
        _ambientNumber.text = _ambientSlider.value.ToString();

        _sfxSlider.value = ESAsync.LoadGlobal("sfxVolume", 10f);
        _sfxNumber.text = _sfxSlider.value.ToString();

        _dialoguesSlider.value = ESAsync.LoadGlobal("dialoguesVolume", 10f);
        _dialoguesNumber.text = _dialoguesSlider.value.ToString();

        _musicSlider.value = ESAsync.LoadGlobal("musicVolume", 10f);
        _musicNumber.text = _musicSlider.value.ToString();

        _guiSlider.value = ESAsync.LoadGlobal("guiVolume", 10f);
        _guiNumber.text = _guiSlider.value.ToString();

        _firtsUppload=false;
    }
    public void OnChangeValueMasterVolume()
    {
        // The isPlaying check stops slider edits made in the editor outside play mode from saving
        // values.
        if (!_masterSlider || !Application.isPlaying) return;

        // Saving sits before the _firtsUppload check, so a handler fired during Start's loading
        // writes the just-loaded value back under its own key.
        ESAsync.SaveGlobal("masterVolume", _masterSlider.value);

        if (!_firtsUppload)
        {
            onChangeFeedbacks?.PlayFeedbacks();
            // Slider values are divided by 10, so a slider at 7 sets a volume of 0.7.
            AudioManager.Instance.SetMasterVolume(_masterSlider.value/10);
        }
       // The label update sits outside the _firtsUppload branch, so labels follow the slider even
       // during loading.
       if (_masterNumber != null)
        {
            _masterNumber.text = _masterSlider.value.ToString();
        }
    }
    public void OnChangeValueAmbientVolume()
    {
        if (!_ambientSlider || !Application.isPlaying) return;

        ESAsync.SaveGlobal("ambientVolume", _ambientSlider.value);

        if (!_firtsUppload)
        {
            onChangeAmbientFeedbacks?.PlayFeedbacks(); 
            AudioManager.Instance.SetAmbientVolume(_ambientSlider.value / 10);
        }
        if (_ambientNumber != null)
        {
            _ambientNumber.text = _ambientSlider.value.ToString();
        }
    }
    public void OnChangeValueSFXVolume()
    {
        if (!_sfxSlider || !Application.isPlaying) return;

        ESAsync.SaveGlobal("sfxVolume", _sfxSlider.value);

        if (!_firtsUppload)
        {
            onChangeSfxFeedbacks?.PlayFeedbacks();
            AudioManager.Instance.SetSfxVolume(_sfxSlider.value / 10);
        }
       if (_sfxNumber != null)
        {
            _sfxNumber.text = _sfxSlider.value.ToString();
        }
    }

    public void OnChangeValueDialoguesVolume()
    {
        if (!_dialoguesSlider || !Application.isPlaying) return;

        ESAsync.SaveGlobal("dialoguesVolume", _dialoguesSlider.value);

        if (!_firtsUppload)
        {
            onChangeDialogFeedbacks?.PlayFeedbacks();
            // Dialogue volume goes through SetMasterDialogVolume, while each other slider calls
            // its own matching setter.
            AudioManager.Instance.SetMasterDialogVolume(_dialoguesSlider.value / 10);
        }
        if (_dialoguesNumber != null)
        {
            _dialoguesNumber.text = _dialoguesSlider.value.ToString();
        }
    }

    public void OnChangeValueMusicVolume()
    {
        if (!_musicSlider || !Application.isPlaying) return;

        ESAsync.SaveGlobal("musicVolume", _musicSlider.value);

        if (!_firtsUppload)
        {
            onChangeMusicFeedbacks?.PlayFeedbacks();
            AudioManager.Instance.SetMusicVolume(_musicSlider.value / 10);
        }
        if (_musicNumber != null)
        {
            _musicNumber.text = _musicSlider.value.ToString();
        }
    }

    public void OnChangeValueGUIVolume()
    {
        if (!_guiSlider || !Application.isPlaying) return;

        ESAsync.SaveGlobal("guiVolume", _guiSlider.value);

        if (!_firtsUppload)
        {
            onChangeGuiFeedbacks?.PlayFeedbacks();
            AudioManager.Instance.SetGuiVolume(_guiSlider.value / 10);
        }
        if (_guiNumber != null)
        {
            _guiNumber.text = _guiSlider.value.ToString();
        }
    }
}
