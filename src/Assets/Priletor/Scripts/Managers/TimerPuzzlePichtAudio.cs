/*
 * Plays a looping SFX clip through AudioManager as a puzzle timer, then removes it after lifeTime
 * seconds. While the timer runs, further PlayTimer calls add elapsed time to _adderTime. When the
 * DelayDestroy wait ends and time has been added, MutatePitch changes the pitch and schedules one
 * more DelayDestroy for the added time. That continues until a wait ends with nothing added.
 * StopTimer cancels every pending coroutine and stops the source.
 */
using System.Collections;
using NaughtyAttributes;
using UnityEngine;

public class TimerPuzzlePichtAudio : MonoBehaviour
{
    #region Field

    [Header("Clip Values")] [SerializeField]
    private AudioClip clip;

    [SerializeField] [Range(0.0f, 1f)] private float volume;
    [SerializeField] [Range(-1, 100)] private float fadeIn;

    [Header("Timer Values")] [SerializeField] [Range(-1, 100)]
    private float lifeTime;

    [SerializeField] [Range(-1, 100)] private float pitchValue = 1f;
    [SerializeField] [Range(-1, 100)] private float fadePitch = -1f;

    /// <summary>
    /// The id returned by AudioManager.PlayClip. Every later lookup, pitch change or stop uses this
    /// id.
    /// </summary>
    private int _sourceId;
    private bool _isPlaying;
    /// <summary>
    /// Seconds added to the timer while it runs. MutatePitch and DelayDestroy both check and reset
    /// it.
    /// </summary>
    private float _adderTime;
    private float _time;

    #endregion

    #region Public Method

    public void PlayTimer()
    {
        // A call while the timer is playing extends it instead of starting a second sound.
        if (_isPlaying)
        {
            AddTime();
            return;
        }

        _time = Time.time;

        _sourceId = AudioManager.Instance.PlayClip(AudioManager.AudioType.Sfx, clip, true, false, true, false,
            false, volume, pitchValue, fadeIn, -1f, fadePitch);

        StartCoroutine(DelayDestroy(_sourceId, lifeTime));

        _isPlaying = true;
    }

    /// <summary>
    /// -1 and null act as "keep the current value". Whatever values are passed stay on the
    /// component for later PlayTimer calls. If the timer is already playing, these calls only add
    /// time.
    /// </summary>
    public void PlayCustomTimer(AudioClip clip = null, float volume = -1f, float fadeIn = -1f, float lifeTime = -1f,
        float pitchValue = -1f, float fadePitch = -1f)
    {
        this.clip = clip != null ? clip : this.clip;
        this.volume = volume != -1f ? volume : this.volume;
        this.fadeIn = fadeIn != -1f ? fadeIn : this.fadeIn;
        this.lifeTime = lifeTime != -1f ? lifeTime : this.lifeTime;
        this.pitchValue = pitchValue != -1f ? pitchValue : this.pitchValue;
        this.fadePitch = fadePitch != -1f ? fadePitch : this.fadePitch;

        PlayTimer();
    }

    public void StopTimer()
    {
        AudioSource clip = AudioManager.Instance.GetClip(_sourceId);

        // Cancels any pending DelayDestroy first, so nothing scheduled can stop or change the
        // pitch after this.
        StopAllCoroutines();

        if (clip)
        {
            AudioManager.Instance.StopClipAndDestroy(AudioManager.AudioType.Sfx, _sourceId, 0.2f);
        }

        _isPlaying = false;
    }

    /// <summary>
    /// Restarts the sound without stopping coroutines. Each earlier DelayDestroy keeps running
    /// against the id it was given.
    /// </summary>
    public void StopAndPlayTimer()
    {
        if (AudioManager.Instance.GetClip(_sourceId))
        {
            AudioManager.Instance.StopClipAndDestroy(AudioManager.AudioType.Sfx, _sourceId, 0.2f);
        }
        
        _time = Time.time;
        
        _sourceId = AudioManager.Instance.PlayClip(AudioManager.AudioType.Sfx, clip, true, false, true, false,
            false, volume, pitchValue, fadeIn,-1f,fadePitch);
    
        StartCoroutine(DelayDestroy(_sourceId, lifeTime));
    
        _isPlaying = true;
    }
    #endregion

    #region Private Method

    private void AddTime()
    {
        // Time is only counted while the source still exists in AudioManager.
        if (!AudioManager.Instance.GetClip(_sourceId)) return;
        
        float time = Time.time - _time;

        // Gaps of 1 s or less are not counted and do not move the mark. With _time at 10, a call
        // at 10.5 adds nothing, and a call at 12 adds 2 and moves the mark to 12.
        if (time > 1f)
        {
            _adderTime += time;
            _time = Time.time;
        }
    }

    private void MutatePitch()
    {   
        // Mathf.Lerp clamps t to 0 to 1. For example, with lifeTime 10, _adderTime 4 and fadePitch
        // 12, t is 0.5 and the pitch lands halfway between 1 and pitchValue. With the default
        // fadePitch of -1, t is negative, so it clamps to 0 and gives 1.
        float percent = Mathf.Lerp(1f, pitchValue, (lifeTime-_adderTime)/fadePitch);
        
        AudioManager.Instance.ChangePitchClip(_sourceId, percent, -1);
        
        AudioManager.Instance.ChangePitchClip(_sourceId, pitchValue, lifeTime - _adderTime);
        
        // The extra time becomes the next wait, and the reset that follows means that wait ends
        // the sound unless more time is added in the meantime.
        StartCoroutine(DelayDestroy(_sourceId, _adderTime));

        _adderTime = 0;
    }
    #endregion

    #region Corroutines
    private IEnumerator DelayDestroy(int sourceId, float destoyTime)
    {
        yield return new WaitForSeconds(destoyTime);

        AudioSource clip = AudioManager.Instance.GetClip(sourceId);

        // The sound is stopped only when no time was added during the wait. Otherwise the timer is
        // extended by MutatePitch.
        if (clip && _adderTime == 0f)
        {
            AudioManager.Instance.StopClipAndDestroy(AudioManager.AudioType.Sfx, sourceId, 0.2f);
            _isPlaying = false;
        }
        else if (clip)
        {
            MutatePitch();
        }
    }
    #endregion
}
