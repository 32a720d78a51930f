// Stand-in for the Corgi Engine's SoundManager as this game had changed it: its music clips, one background music source
// that plays, changes and fades the music, ambient sources, sound effect fades, and the volumes and on/off settings.
// Nothing is heard: the AudioSources hold the clip, volume and playing state.
using System;
using System.Collections;
using System.Collections.Generic;
using MoreMountains.Tools;
using UnityEngine;

namespace MoreMountains.CorgiEngine
{
    [Serializable]
    public class SoundSettings
    {
        public bool MusicOn = true;
        public bool SfxOn = true;
    }

    public class SoundManager : PersistentSingleton<SoundManager>
    {
        public SoundSettings Settings = new SoundSettings();
        [SerializeField] float musicVolume = 0.3f;
        public float SfxVolume = 1f;
        public float AmbientVolume = 1f;
        public float DialogVolume = 1f;

        // This game's music.
        public AudioClip theFallingKing;
        public AudioClip HeroesRest;
        public AudioClip WastelandOfTheFallen;
        public AudioClip WastelandWalls;
        public AudioClip TempleOfTheKings;
        public AudioClip FateOfTheKings;
        public AudioClip FightForYourLife;
        public AudioClip Forge;
        public AudioClip Garibaldi;
        public AudioClip LightTowerAmbien;
        public AudioClip LightTowerBossFight;
        public AudioClip AscensionCaveAmbient;
        public AudioClip CradleOfLightAmbient;

        public AudioSource _backgroundMusic;
        public List<AudioSource> Ambients = new List<AudioSource>();

        public float MusicVolume
        {
            get => musicVolume;
            set
            {
                musicVolume = value;
                if (_backgroundMusic != null && _backgroundMusic.isPlaying) _backgroundMusic.volume = value;
            }
        }

        protected override void Awake()
        {
            base.Awake();
            if (_backgroundMusic == null) _backgroundMusic = gameObject.AddComponent<AudioSource>();
        }

        public virtual IEnumerator PlayBackgroundMusic(AudioClip clip, float startFadeDuration = 0f, bool immediate = true, bool loop = true,
            bool bypassCurrentMusicStart = false)
        {
            if (_backgroundMusic == null) _backgroundMusic = gameObject.AddComponent<AudioSource>();
            // The same music already playing goes on, unless asked to start over.
            if (clip != null && _backgroundMusic.clip == clip && _backgroundMusic.isPlaying && !bypassCurrentMusicStart) yield break;
            if (!immediate && _backgroundMusic.isPlaying && startFadeDuration > 0f)
                yield return FadeMusic(_backgroundMusic, startFadeDuration, 0f);
            _backgroundMusic.Stop();
            _backgroundMusic.clip = clip;
            _backgroundMusic.loop = loop;
            if (clip == null || !Settings.MusicOn) yield break;
            _backgroundMusic.volume = startFadeDuration > 0f ? 0f : MusicVolume;
            _backgroundMusic.Play();
            if (startFadeDuration > 0f) yield return FadeMusic(_backgroundMusic, startFadeDuration, MusicVolume);
        }

        public virtual IEnumerator StopBackgroundMusic(bool immediate = false)
        {
            if (_backgroundMusic == null) yield break;
            if (!immediate && _backgroundMusic.isPlaying) yield return FadeMusic(_backgroundMusic, 1f, 0f);
            _backgroundMusic.Stop();
        }

        public virtual IEnumerator FadeMusic(AudioSource source, float duration, float targetVolume) => Fade(source, duration, targetVolume);

        public virtual IEnumerator FadeSFX(AudioSource source, float duration, float targetVolume) => Fade(source, duration, targetVolume);

        public virtual IEnumerator FadeAmbients(AudioSource source, float duration, float targetVolume) => Fade(source, duration, targetVolume);

        // Plays the ambient sources at the ambient volume, fading them in when asked.
        public virtual IEnumerator PlayAmbients(bool fade, bool loop)
        {
            foreach (var source in Ambients)
            {
                if (source == null) continue;
                source.loop = loop;
                source.volume = fade ? 0f : AmbientVolume;
                if (!source.isPlaying) source.Play();
            }
            if (!fade) yield break;
            foreach (var source in Ambients)
                if (source != null) yield return Fade(source, 1f, AmbientVolume);
        }

        public virtual IEnumerator StopAmbients(bool fade)
        {
            foreach (var source in Ambients)
            {
                if (source == null) continue;
                if (fade && source.isPlaying) yield return Fade(source, 1f, 0f);
                source.Stop();
            }
        }

        // Moves the source's volume to the target over the duration, in real time.
        protected virtual IEnumerator Fade(AudioSource source, float duration, float targetVolume)
        {
            if (source == null) yield break;
            float start = source.volume, elapsed = 0f;
            while (elapsed < duration && source != null)
            {
                elapsed += Time.unscaledDeltaTime;
                source.volume = Mathf.Lerp(start, targetVolume, Mathf.Clamp01(elapsed / duration));
                yield return null;
            }
            if (source != null) source.volume = targetVolume;
        }
    }
}
