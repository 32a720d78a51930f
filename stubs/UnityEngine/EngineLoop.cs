// The stand-in engine's own driving calls (not a Unity API): step frames, run for some seconds, reset everything.
// The example and the tests drive the game through this class, as Unity's player loop would.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineLoop
    {
        // Other stand-ins hook their per-frame work and their static state in here.
        internal static readonly List<Action> AfterUpdate = new List<Action>();
        internal static readonly List<Action> AfterLateUpdate = new List<Action>();
        internal static readonly List<Action> ResetHooks = new List<Action>();
        static float fixedAccumulator;

        // Unscaled seconds that one frame lasts.
        public static float FrameTime { get; set; } = 0.02f;

        // Set when the game calls Application.Quit.
        public static bool QuitRequested { get; internal set; }

        // Errors and exceptions that the game logged since the last reset.
        public static List<string> Errors { get; } = new List<string>();

        public static void Step() => Frame();

        public static void Step(int frames)
        {
            for (int i = 0; i < frames; i++) Frame();
        }

        public static void Run(float seconds)
        {
            int frames = Math.Max(1, (int)Math.Ceiling(seconds / FrameTime - 1e-4));
            Step(frames);
        }

        // Steps frames until the condition holds or the seconds run out; says whether it held.
        public static bool RunUntil(Func<bool> condition, float maxSeconds = 10f)
        {
            float end = Time.unscaledTime + maxSeconds;
            while (!condition())
            {
                if (Time.unscaledTime >= end) return false;
                Frame();
            }
            return true;
        }

        // Destroys every object, prefab and kept one alike, and brings time, scenes and the other stand-ins back to their start.
        public static void Reset()
        {
            foreach (var go in Engine.GameObjects.Where(g => g.transform.m_Parent == null).ToList())
                Object.DestroyImmediate(go);
            Engine.Reset();
            Coroutines.Reset();
            Invokes.Reset();
            Time.Reset();
            Physics2D.Reset();
            SceneManager.Reset();
            PlayerPrefs.Reset();
            Errors.Clear();
            QuitRequested = false;
            fixedAccumulator = 0f;
            FrameTime = 0.02f;
            Application.targetFrameRate = -1;
            Random.InitState(0);
            foreach (var hook in ResetHooks.ToArray()) hook();
        }

        // A prefab: a GameObject kept as an asset, never active in a scene; Instantiate gives active copies of it.
        // Give it its children (parented first) and components, then instantiate it.
        public static GameObject Prefab(string name)
        {
            var go = new GameObject(name);
            go.m_IsPrefab = true;
            go.m_SceneHandle = 0;
            return go;
        }

        static List<MonoBehaviour> Behaviours() => Engine.Components.OfType<MonoBehaviour>().ToList();

        static void Frame()
        {
            Engine.InFrame = true;
            try
            {
                Time.Advance(FrameTime);
                SceneManager.Progress();

                foreach (var mb in Behaviours())
                    if (!mb.m_Started && mb.isActiveAndEnabled) { mb.m_Started = true; Messages.Call(mb, "Start"); }

                if (Time.timeScale > 0f)
                {
                    fixedAccumulator += Time.deltaTime;
                    while (fixedAccumulator >= Time.fixedDeltaTime - 1e-6f)
                    {
                        fixedAccumulator -= Time.fixedDeltaTime;
                        Time.FixedAdvance(Time.fixedDeltaTime);
                        Time.inFixedStep = true;
                        foreach (var mb in Behaviours())
                            if (mb.m_Started && mb.isActiveAndEnabled) Messages.Call(mb, "FixedUpdate");
                        Physics2D.Step(Time.fixedDeltaTime);
                        Time.inFixedStep = false;
                        Coroutines.Resume(1);
                    }
                }

                foreach (var mb in Behaviours())
                    if (mb.m_Started && mb.isActiveAndEnabled) Messages.Call(mb, "Update");
                Invokes.Run();
                Coroutines.Resume(0);
                foreach (var hook in AfterUpdate.ToArray()) hook();

                foreach (var mb in Behaviours())
                    if (mb.m_Started && mb.isActiveAndEnabled) Messages.Call(mb, "LateUpdate");
                foreach (var hook in AfterLateUpdate.ToArray()) hook();
                Coroutines.Resume(2);

                Engine.ProcessPendingDestroys();
            }
            finally
            {
                Time.inFixedStep = false;
                Engine.InFrame = false;
            }
            SceneManager.ProcessPendingLoads();
        }
    }
}
