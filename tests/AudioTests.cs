/*
 * Tests for the game's audio components, each built from MediaScene helpers and run through
 * EngineLoop. They check which AudioSource plays which clip, at what volume and on which mixer
 * group, and what each mixer group's exposed parameter reads in dB. They also check that sources
 * are destroyed when they should end. Sources are found by clip through Source(), so every test
 * gives each clip its own AudioClip object.
 */
using System.Collections.Generic;
using System.Linq;
using Fungus;
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using Rewired;
using Tests.Scenes;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests
{
    public class AudioTests : GameTest
    {
        /// <summary>
        /// Searches inactive children too. SingleOrDefault gives null when no source holds the clip
        /// and throws if two do, so each clip must be played by at most one source.
        /// </summary>
        static AudioSource Source(GameObject manager, AudioClip clip) =>
            manager.GetComponentsInChildren<AudioSource>(true).SingleOrDefault(s => s.clip == clip);

        [Fact]
        public void AudioManagerPlaysClipsByTypeOnTheirGroupsAndKeepsTheMusicAcrossScenes()
        {
            // Resetting and reinitialising the save system means the music volume saved next is
            // read fresh by the manager built below.
            ESAsync.ResetInitialized();
            ESAsync.Initialize();
            ESAsync.SaveGlobal("musicVolume", 5f);
            var groups = MediaScene.MixerGroups();
            var theme = new AudioClip("Theme", 60f);
            var wind = new AudioClip("Wind", 30f);
            // Theme is passed with false and wind with true, and the asserts show the first goes
            // to groups[0] and the second to groups[1].
            var first = MediaScene.AudioManager(groups, false, (theme, 0.8f, false), (wind, 0.6f, true));
            first.SetActive(true);
            EngineLoop.Run(2f);

            var music = Source(first, theme);
            Assert.True(music.isPlaying);
            Assert.Equal(0.8f, music.volume, 3);
            Assert.Same(groups[0], music.outputAudioMixerGroup);
            Assert.Same(groups[1], Source(first, wind).outputAudioMixerGroup);
            // The saved musicVolume of 5 shows on the music group as -15 dB.
            Assert.Equal(-15f, MediaScene.Db(groups[0], "musicVolume"), 3);

            var hit = new AudioClip("Hit", 0.5f);
            var id = AudioManager.Instance.PlayClip(AudioManager.AudioType.Sfx, hit, volume: 0.7f);
            EngineLoop.Step(2);
            Assert.True(AudioManager.Instance.GetClip(id).isPlaying);
            // A clip played as Sfx is routed to groups[2], and the returned id finds its source
            // again through GetClip.
            Assert.Same(groups[2], AudioManager.Instance.GetClip(id).outputAudioMixerGroup);
            Assert.Equal(0.7f, AudioManager.Instance.GetClip(id).volume, 3);

            SceneManager.LoadScene("NextLevel");
            EngineLoop.Step();
            var cave = new AudioClip("Cave", 30f);
            // The second scene's manager lists the same theme clip at a new volume, 0.4, to show
            // that the music survives the scene change.
            var second = MediaScene.AudioManager(groups, false, (theme, 0.4f, false), (cave, 0.5f, true));
            second.SetActive(true);
            EngineLoop.Run(3f);

            // A Unity-style null check, true once the first manager has been destroyed by the
            // scene load.
            Assert.True(first == null);
            // The same AudioSource object is kept and only its volume is changed, so the music
            // does not restart.
            Assert.Same(music, Source(second, theme));
            Assert.True(music.isPlaying);
            Assert.Equal(0.4f, music.volume, 3);
            Assert.True(Source(second, cave).isPlaying);
            Assert.Empty(EngineLoop.Errors);
        }

        [Fact]
        public void StandingOnAnAudioOverrideZoneSwapsTheKingsStepsAndTheMixerUntilHeLeavesIt()
        {
            var king = KingScene.Build();
            var steps = new AudioClip("Step", 0.2f);
            var runLeft = MediaScene.KingSounds(king, steps);
            var groups = MediaScene.MixerGroups();
            var theme = new AudioClip("Theme", 60f);
            var manager = MediaScene.AudioManager(groups, true, (theme, 1f, false));
            manager.SetActive(true);
            EngineLoop.Run(2f);
            var cave = new AudioMixerGroup(groups[0].audioMixer, "CaveMusic");
            var splash = new AudioClip("Splash", 0.2f);
            // The zone is placed at x 30, away from the King's start. It overrides the music
            // group, the footstep clips and the sfx volume, setting that volume to 0.
            var zone = MediaScene.AudioOverrideZone(new Vector3(30f, 2.5f, 0f), ("musicMixer", cave), ("footStepClips", new[] { splash }),
                ("overrideSfxVolume", true), ("sfxVolume", 0f));

            // Dropping the King above the zone lets him land on it within the 1 s run.
            king.King.transform.position = new Vector3(30f, 4f, 0f);
            EngineLoop.Run(1f);
            Assert.Same(zone.gameObject, king.Controller.StandingOn);
            Assert.Equal(new[] { splash }, runLeft.Clips);
            Assert.Same(cave, Source(manager, theme).outputAudioMixerGroup);
            // An overridden sfx volume of 0 reads -80 dB on the sfx group.
            Assert.Equal(-80f, MediaScene.Db(groups[2], "sfxVolume"), 3);

            king.King.transform.position = new Vector3(0f, 1f, 0f);
            EngineLoop.Run(1f);
            // Leaving the zone puts the original step clip back; only the footsteps are checked
            // after leaving.
            Assert.Equal(new[] { steps }, runLeft.Clips);
            Assert.Empty(EngineLoop.Errors);
        }

        [Fact]
        public void TheLightTowerStartsItsAmbientMusicThroughTheSoundManager()
        {
            var sound = new GameObject("SoundManager").AddComponent<SoundManager>();
            sound.LightTowerAmbien = new AudioClip("LightTowerAmbient", 120f);
            sound.MusicVolume = 0.6f;
            new GameObject("Music").AddComponent<LightTowerMusicController>();
            EngineLoop.Run(0.1f);
            // Starting LightTowerMusicController alone is enough for SoundManager to play
            // LightTowerAmbien on _backgroundMusic at its MusicVolume.
            Assert.Same(sound.LightTowerAmbien, sound._backgroundMusic.clip);
            Assert.True(sound._backgroundMusic.isPlaying);
            Assert.Equal(0.6f, sound._backgroundMusic.volume, 3);
        }

        [Fact]
        public void ADialogueDucksTheMusicAndEachSayLinePlaysTheNextVoiceOnTheKingsOrTheOthersGroup()
        {
            ESAsync.ResetInitialized();
            ESAsync.Initialize();
            var groups = MediaScene.MixerGroups();
            var king = new AudioMixerGroup(groups[0].audioMixer, "KingDialog");
            var manager = MediaScene.AudioManager(groups, false);
            // The King's voice lines use this group, while lines from the others are expected on
            // groups[4].
            KingScene.Set(manager.GetComponent<AudioManager>(), "dialogKingMixerGroup", king);
            manager.SetActive(true);
            var dialog = MediaScene.SayDialog(out _);
            var voicesGo = new GameObject("Voices");
            var voices = voicesGo.AddComponent<MMFeedbacks>();
            var reyClip = new AudioClip("rey_01", 3f);
            var guardClip = new AudioClip("guardia_01", 20f);
            // Clips are consumed in array order, one per Say line, so the first line plays rey_01
            // and the second plays guardia_01.
            KingScene.Add<ListAudioFungusFeedBack>(voicesGo, ("clips", new[] { reyClip, guardClip }), ("volume", 0.9f), ("fadeOut", 0f));
            KingScene.Add<FungusFeedbacks>(dialog.gameObject, ("onStartFeedbacks", new List<MMFeedbacks> { voices }));
            var ducking = dialog.gameObject.AddComponent<FungusAudioManager>();
            var flowchart = new GameObject("Flowchart").AddComponent<Flowchart>();
            MediaScene.Block(flowchart, "Talk", MediaScene.New<Say>(flowchart.gameObject, ("storyText", "Rey")),
                MediaScene.New<Say>(flowchart.gameObject, ("storyText", "Guardia")));
            EngineLoop.Run(1f);
            // No music volume was saved after the reset, so the music group starts at 0 dB before
            // any ducking.
            Assert.Equal(0f, MediaScene.Db(groups[0], "musicVolume"), 3);

            ducking.FadeInAndStartDialogFeedback(0);
            flowchart.ExecuteBlock("Talk");
            EngineLoop.Run(0.5f);
            var rey = Source(manager, reyClip);
            Assert.True(rey.isPlaying);
            Assert.Same(king, rey.outputAudioMixerGroup);
            Assert.Equal(0.9f, rey.volume, 3);

            // Advancing the writer to the next line must switch the voice from the King's clip to
            // the guard's.
            dialog.GetWriter().OnNextLineEvent();
            EngineLoop.Run(0.5f);
            var guard = Source(manager, guardClip);
            Assert.True(guard.isPlaying);
            Assert.Same(groups[4], guard.outputAudioMixerGroup);
            // The King's source may already be destroyed here, hence the null check before reading
            // isPlaying.
            Assert.False(rey != null && rey.isPlaying);
            EngineLoop.Run(3f);
            // After 3 s more the music has ducked to -10 dB for the dialogue.
            Assert.Equal(-10f, MediaScene.Db(groups[0], "musicVolume"), 3);

            ducking.FadeOutAndFinishDialogFeedback();
            EngineLoop.Run(3.5f);
            // Finishing the dialogue fades the music back to 0 dB within 3.5 s and destroys the
            // guard's voice source.
            Assert.Equal(0f, MediaScene.Db(groups[0], "musicVolume"), 3);
            Assert.True(guard == null);
            Assert.Empty(EngineLoop.Errors);
        }

        [Fact]
        public void PlayingAMusicSheetOnThePianoPlaysItsNotesThenTheSongAndMarksItPlayed()
        {
            KingScene.Build(new Dictionary<string, object> { ["MusicSheet1"] = false });
            var manager = MediaScene.AudioManager(MediaScene.MixerGroups(), false);
            manager.SetActive(true);
            // Twelve distinct clips, all named Note, so that notes[(int)note] picks out exactly
            // one source.
            var notes = System.Array.ConvertAll(new int[12], i => new AudioClip("Note", 2f));
            var song = new AudioClip("Nocturne", 30f);
            var piano = MediaScene.Piano(notes, MediaScene.MusicSheet("MusicSheet1", song,
                PianoController.PianoNote.DO, PianoController.PianoNote.MI, PianoController.PianoNote.SOL));
            EngineLoop.Step();

            piano.TurnOn();
            EngineLoop.Run(3f);
            RewiredInput.Press("UISubmit");
            EngineLoop.Run(1f);
            var sources = piano.GetComponentsInChildren<AudioSource>();
            foreach (var note in new[] { "PianoDO", "PianoMI", "PianoSOL" })
            {
                RewiredInput.Press(note);
                // Three frames per key press give each note time to start before the next one is
                // pressed.
                EngineLoop.Step(3);
            }
            // Only the last note, SOL, is checked as still playing.
            Assert.Contains(sources, s => s.clip == notes[(int)PianoController.PianoNote.SOL] && s.isPlaying);
            EngineLoop.Run(1f);
            Assert.True(Source(manager, song).isPlaying);
            // Playing the sheet's notes in order saves MusicSheet1 as true, which was false at the
            // start.
            Assert.True(ESAsync.Load("MusicSheet1", false));
            Assert.Empty(EngineLoop.Errors);
        }

        [Fact]
        public void ThePuzzleTimerTicksOnTheSfxGroupUntilItsLifeTimeEnds()
        {
            var groups = MediaScene.MixerGroups();
            var manager = MediaScene.AudioManager(groups, false);
            manager.SetActive(true);
            var tick = new AudioClip("Tick", 1f);
            var timer = KingScene.Add<TimerPuzzlePichtAudio>(new GameObject("Timer"), ("clip", tick), ("volume", 0.5f), ("fadeIn", -1f),
                ("lifeTime", 3f), ("pitchValue", 2f), ("fadePitch", 2f));
            EngineLoop.Step();

            timer.PlayTimer();
            // At 2.5 s the 3 s lifeTime has not yet run out, so the tick is still playing at pitch
            // 2 on the sfx group.
            EngineLoop.Run(2.5f);
            var source = Source(manager, tick);
            Assert.True(source.isPlaying);
            Assert.Same(groups[2], source.outputAudioMixerGroup);
            Assert.Equal(2f, source.pitch, 2);
            EngineLoop.Run(1.5f);
            // By 4 s the lifeTime has passed and the tick's source has been destroyed.
            Assert.True(source == null);
            Assert.Empty(EngineLoop.Errors);
        }
    }
}
