/*
 * Debug helper for audio managers. Function keys toggle each volume channel between mute and an
 * inspector value, optionally saving the result. A test loop instantiates the prefabs in
 * audioManagersList one after another every nextADTime seconds of real time. Update checks the
 * flag and restarts the test coroutine whenever none is running.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
using NaughtyAttributes;
using MoreMountains.Feedbacks;
using MoreMountains.CorgiEngine;

public class BrarolioAudioTest : MonoBehaviour
{
    #region Exposed Field
    public bool inputActive;
    public bool instantiateOnStart;

    public List<AudioManager> audioManagersList = new List<AudioManager>();
    public float nextADTime = 4f;
    public bool testMode;
    public int maxIndex;

    int _currentAudioManagerIndex;
    public bool saveUpdate;
    [Range(0, 1)] public float musicVolume;
    [Range(0, 1)] public float ambientVolume;
    [Range(0, 1)] public float sfxVolume;
    [Range(0, 1)] public float dialogVolume;
    #endregion

    #region Variables
    bool _audioManagerTestActive;

    AudioManager _currentAudioManager;

    float _currentMusicVolume;
    float _currentAmbientVolume;
    float _currentSfxVolume;
    float _currentDialogVolume;
    #endregion

    public AudioManager CurrentAudioManager { get { return _currentAudioManager; } }

    #region Functions
    void Awake()
    {
        // The first prefab is created immediately, and the index advances so that the test loop
        // continues with the next one.
        if (instantiateOnStart && audioManagersList.Count > 0)
        {
            _currentAudioManager = Instantiate(audioManagersList[0]);
            SelectNextAudioManagerIndexTest();
        }
    }

    #region Update
    void Update()
    {
        //Key press
        if (inputActive) InputKeys();

        //Test
        if (!_audioManagerTestActive) StartCoroutine(AudioManagerListTest());
    }
    void InputKeys()
    {
        //Volume Mute
        //Music
        if (Input.GetKeyDown(KeyCode.F1))
        {
            // This toggles between zero and the inspector value. The field starts at 0, so the
            // first press applies musicVolume. The stored value is scaled by ten, so 0.7 is saved
            // as 7.
            _currentMusicVolume = _currentMusicVolume == 0 ? musicVolume : 0f;
            AudioManager.Instance.SetMusicVolume(_currentMusicVolume, true);
            if (saveUpdate) ESAsync.SaveGlobal("musicVolume", _currentMusicVolume * 10f);
        }

        //Ambient
        if (Input.GetKeyDown(KeyCode.F2))
        {
            _currentAmbientVolume = _currentAmbientVolume == 0f ? ambientVolume : 0f;
            AudioManager.Instance.SetAmbientVolume(_currentAmbientVolume,true);
            if (saveUpdate) ESAsync.SaveGlobal("ambientVolume", _currentAmbientVolume * 10f);
        }

        //Sfx
        if (Input.GetKeyDown(KeyCode.F3))
        {
            _currentSfxVolume = _currentSfxVolume == 0f ? sfxVolume : 0f;
            AudioManager.Instance.SetSfxVolume(_currentSfxVolume,true);
            if (saveUpdate) ESAsync.SaveGlobal("sfxVolume", _currentSfxVolume * 10f);
        }

        //Dialog
        if (Input.GetKeyDown(KeyCode.F4))
        {
            _currentDialogVolume = _currentDialogVolume == 0f ? dialogVolume : 0f;
            // Dialog uses the master dialog setter, which takes no second argument, unlike the
            // other three channels. Its save key is "dialoguesVolume".
            AudioManager.Instance.SetMasterDialogVolume(_currentDialogVolume);
            if (saveUpdate) ESAsync.SaveGlobal("dialoguesVolume", _currentDialogVolume * 10f);
        }

        //Test
        if (Input.GetKeyDown(KeyCode.F5))
        {
            // Switching test mode on lets the loop, started every frame, begin cycling through the
            // prefabs.
            testMode = !testMode;
        }
    }

    IEnumerator AudioManagerListTest()
    {
        _audioManagerTestActive = true;

        while (testMode && audioManagersList.Count > 0)
        {
            // Real-time waiting keeps the cycle running even when the time scale is zero.
            yield return new WaitForSecondsRealtime(nextADTime);

            // Each step instantiates a new manager. Earlier instances are not destroyed here.
            _currentAudioManager = Instantiate(audioManagersList[_currentAudioManagerIndex]);
            SelectNextAudioManagerIndexTest();
        }

        _audioManagerTestActive = false;
    }

    int SelectNextAudioManagerIndexTest()
    {
        // maxIndex limits the cycle only when it lies between 1 and Count minus 1. With 5 prefabs
        // and maxIndex 3, the cycle runs 0, 1, 2, 0. With maxIndex 0 or 7, it covers all 5.
        int arrayLenght = maxIndex > 0 && maxIndex < audioManagersList.Count ? maxIndex : audioManagersList.Count;
        // The index is incremented first, then wrapped, and the new index is returned.
        return _currentAudioManagerIndex = ++_currentAudioManagerIndex % arrayLenght;
    }
    #endregion
    #endregion
}
