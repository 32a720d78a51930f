// The host's loop: it loads the first scene, turns input lines into Rewired actions pressed for one frame, runs the
// stand-in engine's frames and prints what the menu shows whenever it changes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Rewired;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

namespace Example
{
    public sealed class MenuHost
    {
        // Game seconds that pass after each input line, and after the last one.
        public const float LinePause = 2f;
        public const float EndRun = 6f;

        readonly TextWriter output;
        readonly Dictionary<string, string> shown = new Dictionary<string, string>();

        public MenuHost(TextWriter output)
        {
            this.output = output ?? TextWriter.Null;
        }

        public MainMenuScene Scene { get; private set; }

        // Loads MainMenuV2 and runs until the menu takes input (it turns the player's controller maps on), 10 s at most.
        public void Start()
        {
            Scene = MainMenuScene.Load();
            Show();
            var player = ReInput.players.GetPlayer(0);
            Run(() => player.controllers.maps.GetAllMaps().Any(m => m.enabled), 10f);
        }

        // One input line: an action name ("UISubmit") is pressed for one frame; a name with + or - ("UIHorizontal+")
        // moves that axis to 1 or -1 for one frame; "wait 3" lets 3 more seconds pass; # starts a comment.
        public void Input(string line)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#")) return;
            output.WriteLine($"{Stamp()} > {line}");
            if (line.StartsWith("wait ", StringComparison.Ordinal))
            {
                Run(float.Parse(line.Substring(5), CultureInfo.InvariantCulture));
                return;
            }
            char sign = line[line.Length - 1];
            if (sign == '+' || sign == '-')
            {
                string axis = line.Substring(0, line.Length - 1);
                RewiredInput.SetAxis(axis, sign == '+' ? 1f : -1f);
                RewiredInput.SetAxis(axis, 0f);
            }
            else RewiredInput.Press(line);
            Run(LinePause);
        }

        // The last seconds; then, while the game is still saving (its writes run on worker threads while the frames run
        // faster than real time), more frames until the save is done, 30 s of real time at most.
        public void Finish()
        {
            Run(EndRun);
            var clock = System.Diagnostics.Stopwatch.StartNew();
            Run(() => !ESAsync.Saving || clock.Elapsed.TotalSeconds > 30, float.MaxValue);
        }

        public void Run(float seconds)
        {
            float end = Time.unscaledTime + seconds;
            Run(() => Time.unscaledTime >= end - 1e-4f, seconds + 1f);
        }

        void Run(Func<bool> until, float maxSeconds)
        {
            float end = Time.unscaledTime + maxSeconds;
            while (!until() && Time.unscaledTime < end && !EngineLoop.QuitRequested)
            {
                EngineLoop.Step();
                Show();
            }
        }

        static string Stamp() => $"[{Time.unscaledTime,6:0.00}s]";

        // Prints each shown value that changed since the last frame.
        void Show()
        {
            foreach (var (key, value) in Snapshot())
            {
                if (shown.TryGetValue(key, out var old) && old == value) continue;
                shown[key] = value;
                output.WriteLine($"{Stamp()} {key}: {value}");
            }
            if (EngineLoop.QuitRequested) output.WriteLine($"{Stamp()} the game quits");
        }

        IEnumerable<(string, string)> Snapshot()
        {
            yield return ("scene", SceneManager.GetActiveScene().name);
            var s = Scene;
            if (s.GameManager != null) yield return ("language", s.GameManager.gameLanguage);
            if (s.Menu == null) yield break;
            for (int i = 0; i < s.Canvases.Length; i++) yield return (s.CanvasNames[i], "status " + s.Canvases[i].GetInteger("status"));
            yield return ("start animation", "status " + s.StartAnimator.GetInteger("status"));
            yield return ("control mapper", s.ControlMapper.isOpen ? "open" : "closed");
            var selected = EventSystem.current != null ? EventSystem.current.currentSelectedGameObject : null;
            var slider = selected != null ? selected.GetComponent<UnityEngine.UI.Slider>() : null;
            yield return ("focus", selected == null ? "none" : slider != null ? $"{selected.name} {slider.value}" : selected.name);
            for (int i = 0; i < MainMenuScene.Files; i++)
            {
                var anim = s.FileAnimators[i];
                string text = $"status {anim.GetInteger("status")}{(anim.GetBool("delete") ? ", deleting" : "")}, \"{s.FileNames[i].text}\"";
                if (s.FilePercents[i].gameObject.activeSelf) text += $" {s.FilePercents[i].text}";
                text += $", hearts {s.FileHearts[i].Count(h => h.activeSelf)}";
                yield return ($"file {i + 1}", text);
            }
            yield return ("file legend", s.FileLegend.activeSelf ? "shown" : "hidden");
            string dialog = s.DifficultyTooltip.activeSelf ? "choose a difficulty" : s.StartTooltip.activeSelf ? "start this file?"
                : s.DeleteTooltip.activeSelf ? "delete this file?" : "none";
            yield return ("file dialog", dialog);
        }
    }
}
