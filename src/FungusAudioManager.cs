/*
 * Inspector-configured volume changes around dialogue for three channels: music, ambient and SFX.
 * FadeIn passes each enabled channel's reduction and duration to AudioManager.Instance. FadeOut
 * passes 0 or an override value with its own duration. The dialog variants also set
 * AudioManager.IsDialog. When a FungusFeedbacks sits on the same object, they start or stop its
 * voice feedback. IsDialog stays true from a start call until one of the FadeOut dialog calls
 * clears it.
 */
using System;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.Timeline;

public class FungusAudioManager : MonoBehaviour
{
    
    
    [SerializeField, InspectorName("Fade in Music"),BoxGroup("FadeIn")] private bool setFadeInMusic = true;
    /// <summary>
    /// Sliders span 0 to 80; for SFX, exactly 80 also pauses SFX in FadeIn and resumes them in
    /// FadeOut.
    /// </summary>
    [SerializeField, Range(0, 80), ShowIf("setFadeInMusic"),BoxGroup("FadeIn")] private float reduceVolumeMusic = 10f;
    [SerializeField, Range(0, 10f), ShowIf("setFadeInMusic"),BoxGroup("FadeIn")] private float fadeInDurationMusic = 3f;
    
    [SerializeField, InspectorName("Fade in Ambient"),BoxGroup("FadeIn")] private bool setFadeInAmbient = true;
    [SerializeField, Range(0, 80), ShowIf("setFadeInAmbient"),BoxGroup("FadeIn")] private float reduceVolumeAmbient = 10f;
    [SerializeField, Range(0, 10f), ShowIf("setFadeInAmbient"),BoxGroup("FadeIn")] private float fadeInDurationAmbient = 3f;
    
    [SerializeField, InspectorName("Fade in SFX"),BoxGroup("FadeIn")] private bool setFadeInSFX;
    [SerializeField, Range(0, 80), ShowIf("setFadeInSFX"),BoxGroup("FadeIn")] private float reduceVolumeSFX = 10f;
    [SerializeField, Range(0, 10f), ShowIf("setFadeInSFX"),BoxGroup("FadeIn")] private float fadeInDurationSFX = 3f;

    
    /// <summary>
    /// Gates the music channel in FadeOut.
    /// </summary>
    [SerializeField, InspectorName("Fade out SFX"), BoxGroup("FadeOut")] private bool setFadeOutVolumeMusic = true;
    [SerializeField, Range(0, 20), ShowIf("setFadeOutVolumeMusic"),BoxGroup("FadeOut")] private float fadeOutDurationMusic = 3f;
    [SerializeField, InspectorName("Override Music"), ShowIf("setFadeOutVolumeMusic"), BoxGroup("FadeOut")] private bool overrideVolumeMusic = false;
    /// <summary>
    /// Only used when overrideVolumeMusic is on; otherwise FadeOut passes 0.
    /// </summary>
    [SerializeField, Range(-80, 20), ShowIf("overrideVolumeMusic"), BoxGroup("FadeOut")] private float newMaxDbVolumeMusic = 0f;
    
    [SerializeField, InspectorName("Fade out Ambient"), BoxGroup("FadeOut")] private bool setFadeOutVolumeAmbient = true;
    [SerializeField, Range(0, 20), ShowIf("setFadeOutVolumeAmbient"),BoxGroup("FadeOut")] private float fadeOutDurationAmbient = 3f;
    [SerializeField, InspectorName("Override Ambient"), ShowIf("setFadeOutVolumeAmbient"), BoxGroup("FadeOut")] private bool overrideVolumeAmbient = false;
    [SerializeField, Range(-80, 20), ShowIf("overrideVolumeAmbient"), BoxGroup("FadeOut")] private float newMaxDbVolumeAmbient = 0f;
    
    [SerializeField, InspectorName("Fade out SFX"), BoxGroup("FadeOut")] private bool setFadeOutVolumeSFX = false;
    [SerializeField, Range(0, 20), ShowIf("setFadeOutVolumeSFX"), BoxGroup("FadeOut")] private float fadeOutDurationSFX = 3f;
    [SerializeField, InspectorName("Override SFX"), ShowIf("setFadeOutVolumeSFX"),BoxGroup("FadeOut")] private bool overrideVolumeSFX = false;
    [SerializeField, Range(-80, 20), ShowIf("overrideVolumeSFX"), BoxGroup("FadeOut")] private float newMaxDbVolumeSFX = 0f;
    
    public void FadeIn()
    {
        if (setFadeInMusic)
        {
            AudioManager.Instance.SetMusicVolume(1f, true, fadeInDurationMusic, reduceVolumeMusic, true);
        }

        if (setFadeInAmbient)
        {
            AudioManager.Instance.SetAmbientVolume(1f, true, fadeInDurationAmbient, reduceVolumeAmbient, true);
        }

        if (setFadeInSFX)
        {
            AudioManager.Instance.SetSfxVolume(1f, true, fadeInDurationSFX, reduceVolumeSFX, true);
            // Exact comparison: only a slider value of exactly 80 pauses SFX, e.g. 80 with
            // duration 3 calls SetSfxVolume and then PauseSfx(3).
            if (reduceVolumeSFX == 80)
            {
                AudioManager.Instance.PauseSfx(fadeInDurationSFX);
            }
        }
    }

    /// <summary>
    /// IsDialog is set and the voice at index source starts only when a FungusFeedbacks is found;
    /// the fade happens either way.
    /// </summary>
    public void FadeInAndStartDialogFeedback(int source)
    {
        FadeIn();
        if (TryGetComponent(out FungusFeedbacks feedbacks))
        {
            AudioManager.Instance.IsDialog = true;
            feedbacks.setIndexAudioVoiceListAndStartFeedback(source);
        }

    }
    public void FadeInInterDialog()
    {
        FadeIn();
        AudioManager.Instance.IsDialog = true;

    }
    
    public void FadeOut()
    {
        // Channels without an override get 0 as their target value.
        float newMaxDbVolumeMusicParam = overrideVolumeMusic? newMaxDbVolumeMusic : 0;
        float newMaxDbVolumeAmbientParam = overrideVolumeAmbient? newMaxDbVolumeAmbient : 0;
        float newMaxDbVolumeSFXParam = overrideVolumeSFX? newMaxDbVolumeSFX : 0;
        if(setFadeOutVolumeMusic)
        {
            AudioManager.Instance.SetMusicVolume(1f, true, fadeOutDurationMusic, newMaxDbVolumeMusicParam, true);
        }

        if (setFadeOutVolumeAmbient)
        {
            AudioManager.Instance.SetAmbientVolume(1f, true, fadeOutDurationAmbient, newMaxDbVolumeAmbientParam, true);
        }
        
        if (setFadeOutVolumeSFX)
        {
            AudioManager.Instance.SetSfxVolume(1f, true, fadeOutDurationSFX, newMaxDbVolumeSFXParam, true);
            // Keyed on the fade-in reduction so it pairs with PauseSfx in FadeIn; it runs only
            // when SFX fade-out is enabled too.
            if(reduceVolumeSFX == 80)
            {
                AudioManager.Instance.PlaySfx(fadeOutDurationSFX);
            }
        }

    }
    /// <summary>
    /// The current voice is stopped before the index is set to -1, because stopping uses the
    /// current index; -1 then keeps OnStart silent until a new index is chosen.
    /// </summary>
    public void FadeOutAndFinishDialogFeedback()
    {
        AudioManager.Instance.IsDialog = false;
        if (TryGetComponent(out FungusFeedbacks feedbacks))
        {
            feedbacks.stopLastAudioVoiceFeedBacks();
            feedbacks.setIndexAudioVoiceList(-1);
        }
        FadeOut();
    }
    /// <summary>
    /// Unlike the variant above, it leaves voice feedbacks untouched.
    /// </summary>
    public void FadeOutInterDialog()
    {
        AudioManager.Instance.IsDialog = false;
        FadeOut();
    }
}
