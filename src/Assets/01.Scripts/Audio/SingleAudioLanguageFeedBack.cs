/*
 * Plays a dialog clip chosen by the game language stored on the GameManager singleton, and keeps
 * the ids of stoppable clips so they can be faded out later. The language string is compared
 * against fixed names. Spanish and any unlisted value get the Spanish clip, while Traditional
 * Chinese and Italian reuse the English clip. An empty slot for the chosen language falls back to
 * the English clip. If that is also empty, nothing plays.
 */
using System.Collections.Generic;
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using MoreMountains.Tools;
using UnityEngine;

[FeedbackPath("AudioManager/Audio By Language")]
public class SingleAudioLanguageFeedBack : MMFeedback
{
    [Header("Clip Settings")]
    [SerializeField] private AudioClip spanishClip;
    [SerializeField] private AudioClip englishClip;
    [SerializeField] private AudioClip frenchClip;
    [SerializeField] private AudioClip germanClip;
    [SerializeField] private AudioClip russianClip;
    [SerializeField] private AudioClip chineseClip;
    [SerializeField] private AudioClip japaneseClip;
    [SerializeField] private AudioClip portugueseClip;
    [SerializeField] private bool loop;
    [SerializeField] private bool stoppable = true;
    [SerializeField] private bool mutable = true;
    [SerializeField] private bool Scalable = true;
    [SerializeField, Range(0.0f,1.0f)] private float volume = 0.8f;
    [SerializeField] private float fadeIn;
    [SerializeField] private float fadeOut;
    private readonly List<int> _audioIds = new();
    
    private AudioClip currentClip;
    public AudioClip SpanishClip { get => spanishClip; set => spanishClip = value; }
    public AudioClip EnglishClip { get => englishClip; set => englishClip = value; }

    protected override void CustomPlayFeedback(Vector3 position, float attenuation = 1)
    {
        // The clip is resolved before the `Active` check, so `currentClip` is refreshed even when
        // the feedback is inactive.
        getClipByAssignLanguage();
            
        if (!Active ||  currentClip == null) return;

        int id = AudioManager.Instance.PlayClip(AudioManager.AudioType.Dialog, currentClip, loop,stoppable, true, mutable, Scalable,volume, 1, fadeIn, -1, -1, true);
        
        if (stoppable) _audioIds.Add(id);
    }

    private const string Spanish = "Spanish";
    private const string English = "English";
    private const string French = "French";
    private const string German = "German";
    private const string Russian = "Russian";
    private const string Chinese = "Chinese";
    private const string Japanese = "Japanese";
    private const string Portuguese = "Portuguese";
    private const string TraditionalChinese = "TraditionalChinese";
    private const string Italian = "Italian";


    protected override void CustomStopFeedback(Vector3 position, float attenuation = 1)
    {
        if (!stoppable) return;

        foreach (var id in _audioIds)
        {
            AudioManager.Instance.StopClipAndDestroy(AudioManager.AudioType.Sfx, id, fadeOut);
        }

        _audioIds.Clear();
    }

    public AudioClip getClipByAssignLanguage()
    {
        // The match is an exact, case-sensitive string comparison against the constants above.
        // There is no Spanish case, because the default branch covers Spanish together with any
        // unknown value.
        var language = PersistentSingleton<GameManager>.Instance.gameLanguage;
        
        switch(language)
        {
            case English:
                currentClip = EnglishClip;
                break;
            case French:
                currentClip = frenchClip;
                break;
            case German:
                currentClip = germanClip;
                break;
            case Russian:
                currentClip = russianClip;
                break;
            case Chinese:
                currentClip = chineseClip;
                break;
            case Japanese:
                currentClip = japaneseClip;
                break;
            case Portuguese:
                currentClip = portugueseClip;
                break;
            case TraditionalChinese:
                currentClip = EnglishClip;
                break;
            case Italian:
                currentClip = EnglishClip;
                break;
            default:
                currentClip = spanishClip;
                break;
        }
        
        // Unity's bool conversion treats a missing or destroyed clip as false. For example, French
        // with no French clip assigned plays the English clip instead.
        if (!currentClip)
            currentClip = EnglishClip;
        
        return currentClip;
        
    }
}
