/*
 * Plays voice or song clips on a random repeating delay for as long as the object lives. Start
 * launches CustomPlayFeedback, an endless loop that waits, chooses between song and voice by
 * chanceSong, plays the next clip in that array through AudioManager and records its id.
 * CustomStopFeedback stops every recorded id. The clip indices are static, so every instance
 * shares them and the rotation continues where the last instance left off.
 */
using System.Collections;
using System.Collections.Generic;
using MoreMountains.Feedbacks;
using NaughtyAttributes;
using UnityEngine;

public class AudioOracleSingleton : MonoBehaviour
{
    #region Field

    /// <summary>
    /// The x and y of this vector are the minimum and maximum delay in seconds. The default waits
    /// between 20 and 30 s before each clip.
    /// </summary>
    [NaughtyAttributes.MinMaxSlider(0,60)] public Vector2 delayRangeBetweenRepeats= new Vector2(20,30);
    
    [Header("Clip Settings")]
    [SerializeField] AudioManager.AudioType type;
    /// <summary>
    /// Chance to pick a song instead of a voice clip, from 0 to 1.
    /// </summary>
    [SerializeField, RangeAttribute(0,1), InspectorName("Chance Song | Voice")] float chanceSong;
    [SerializeField] AudioClip[] audioClips;
    [SerializeField] AudioClip[] songClips;
    [SerializeField, Range(0,1)] private float volumeVoice=0.7f;
    [SerializeField, Range(0,1)] private float volumeSong=0.7f;

    /// <summary>
    /// Static, so the position in each clip cycle is shared across instances.
    /// </summary>
    private static int currentAudioClip = 0;
    private static int currentSongClip = 0;

    #endregion

    #region Unity Methods

    private void Start()
    {
        StartCoroutine(CustomPlayFeedback());
    }
    
    #endregion

    #region Public Methods

    public AudioClip[] Clips
    {
        get
        {
            return audioClips;
        }
        set
        {
            audioClips = value;
        }
    }

    /// <summary>
    /// Ids of clips started by this instance, kept until CustomStopFeedback clears them.
    /// </summary>
    private List<int> _audioIds = new List<int>();

    public IEnumerator CustomPlayFeedback()
    {
        while (true)
        {
            yield return new WaitForSeconds(Random.Range(delayRangeBetweenRepeats.x, delayRangeBetweenRepeats.y));

            AudioClip clip;
            float volume;
            
            if (chanceSong != 0)
            {
                // 0 always picks a voice clip and 1 always picks a song. Otherwise an int from 0
                // to 99 is compared to chanceSong × 100: 0.25 picks a song for the values 0 to 24,
                // which is 25 out of 100.
                if (chanceSong == 1 || Random.Range(0, 100) < chanceSong * 100)
                {
                    clip = songClips[currentSongClip];

                    // Wraps to the start: with 3 songs, index 2 is followed by 0. The chosen array
                    // must not be empty, because it is indexed without a check.
                    currentSongClip = currentSongClip + 1 < songClips.Length ? currentSongClip + 1 : 0;

                    volume = volumeSong;
                }
                else
                {
                    clip = audioClips[currentAudioClip];

                    currentAudioClip = currentAudioClip + 1 < audioClips.Length ? currentAudioClip + 1 : 0;

                    volume = volumeVoice;
                }
                
            }
            else
            {
                clip = audioClips[currentAudioClip];
                    
                currentAudioClip = currentAudioClip + 1 < audioClips.Length ? currentAudioClip + 1 : 0;
                
                volume = volumeVoice;
            }
            
            int index = AudioManager.Instance.PlayClip(type, clip, false, true, true, true, false, volume);
            
            // Ids accumulate for every clip played until CustomStopFeedback runs.
            _audioIds.Add(index);
        }
    }

    /// <summary>
    /// Stops and destroys every clip this instance started, then forgets their ids. The playing
    /// loop keeps running, so new clips are still scheduled after this call.
    /// </summary>
    public void CustomStopFeedback()
    {
        foreach (int i in _audioIds)
        {
            AudioManager.Instance.StopClipAndDestroy(type, i, 0);
        }
        _audioIds.Clear();
    }
    #endregion

}
