// Stand-in for Rewired's Player: the game reads its actions' buttons and axes by action id or name, turns its controller
// maps on and off, and sets the gamepad's vibration. The values come from the stand-in's driver (RewiredInput).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Rewired
{
    // One action's value for one player, frame by frame. Changes are queued for the frames they take effect in, so a
    // press made between two frames is seen during exactly the next frame, in every phase of it.
    internal sealed class ActionState
    {
        internal readonly ActionInfo action;
        internal float cur, prev;
        internal float since;   // unscaled time at which the current press began
        int synced = int.MinValue;
        readonly List<(int frame, float value)> pending = new List<(int, float)>();

        internal ActionState(ActionInfo action) { this.action = action; }

        internal void Sync()
        {
            int frame = Time.frameCount;
            if (synced == frame) return;
            float value = cur;
            int i = 0;
            for (; i < pending.Count && pending[i].frame <= frame; i++)
            {
                if (pending[i].frame == frame) prev = value;
                if (!(value > 0f) && pending[i].value > 0f) since = Time.unscaledTime;
                value = pending[i].value;
            }
            if (i == 0 || pending[i - 1].frame < frame) prev = value;
            pending.RemoveRange(0, i);
            cur = value;
            synced = frame;
        }

        // The value this action will have once the queued changes are in.
        internal float Projected
        {
            get
            {
                Sync();
                return pending.Count > 0 ? pending[pending.Count - 1].value : cur;
            }
        }

        // Queues a value for the frame after the last queued change (the next frame when none is queued): every change
        // lasts at least one frame.
        internal void Queue(float value)
        {
            Sync();
            int frame = (pending.Count > 0 ? pending[pending.Count - 1].frame : Time.frameCount) + 1;
            pending.Add((frame, value));
        }

        internal void Clear()
        {
            cur = prev = 0f;
            pending.Clear();
        }
    }

    public class Player
    {
        internal readonly Dictionary<int, ActionState> m_States = new Dictionary<int, ActionState>();
        internal readonly List<(Action<InputActionEventData> callback, UpdateLoopType loop, InputActionEventType type)> m_Delegates =
            new List<(Action<InputActionEventData>, UpdateLoopType, InputActionEventType)>();
        internal readonly Dictionary<int, (float level, float until)> m_Motors = new Dictionary<int, (float, float)>();

        internal Player(int id, string name)
        {
            this.id = id;
            this.name = name;
            controllers = new ControllerHelper();
        }

        public int id { get; }
        public string name { get; }
        public bool isPlaying { get; set; } = true;
        public ControllerHelper controllers { get; }

        internal void Reset()
        {
            m_States.Clear();
            m_Delegates.Clear();
            m_Motors.Clear();
            isPlaying = true;
            controllers.maps.Reset();
        }

        internal ActionState State(ActionInfo action)
        {
            if (!m_States.TryGetValue(action.id, out var state)) m_States[action.id] = state = new ActionState(action);
            state.Sync();
            return state;
        }

        // Input reaches an action through an enabled map of its category for the controller in use.
        bool Open(ActionInfo action)
        {
            if (!isPlaying) return false;
            var controller = ReInput.m_LastActive;
            if (!controller.enabled) return false;
            return controllers.maps.Find(controller.type, action.categoryName).enabled;
        }

        float Cur(ActionInfo action)
        {
            var state = State(action);
            return Open(action) ? state.cur : 0f;
        }

        float Prev(ActionInfo action)
        {
            var state = State(action);
            return Open(action) ? state.prev : 0f;
        }

        bool Down(ActionInfo a) => Cur(a) > 0f && !(Prev(a) > 0f);
        bool Up(ActionInfo a) => !(Cur(a) > 0f) && Prev(a) > 0f;
        bool NegativeDown(ActionInfo a) => Cur(a) < 0f && !(Prev(a) < 0f);
        bool NegativeUp(ActionInfo a) => !(Cur(a) < 0f) && Prev(a) < 0f;

        double TimePressed(ActionInfo a) => Cur(a) > 0f ? Time.unscaledTime - State(a).since : 0.0;

        static ActionInfo A(int actionId) => ActionTable.Get(actionId);
        static ActionInfo A(string actionName) => ActionTable.Get(actionName);

        public bool GetButton(int actionId) => Cur(A(actionId)) > 0f;
        public bool GetButton(string actionName) => Cur(A(actionName)) > 0f;
        public bool GetButtonDown(int actionId) => Down(A(actionId));
        public bool GetButtonDown(string actionName) => Down(A(actionName));
        public bool GetButtonUp(int actionId) => Up(A(actionId));
        public bool GetButtonUp(string actionName) => Up(A(actionName));

        // Seconds the button has been held (0 when it is not).
        public double GetButtonTimePressed(int actionId) => TimePressed(A(actionId));

        // The button is held and has been for at least the given seconds.
        public bool GetButtonTimedPress(int actionId, float time) => Cur(A(actionId)) > 0f && TimePressed(A(actionId)) >= time;

        public float GetAxis(int actionId) => Cur(A(actionId));
        public float GetAxis(string actionName) => Cur(A(actionName));
        public float GetAxisRaw(int actionId) => Cur(A(actionId));
        public float GetAxisRaw(string actionName) => Cur(A(actionName));
        public Vector2 GetAxis2D(int xAxisActionId, int yAxisActionId) => new Vector2(GetAxis(xAxisActionId), GetAxis(yAxisActionId));
        public Vector2 GetAxis2D(string xAxisActionName, string yAxisActionName) => new Vector2(GetAxis(xAxisActionName), GetAxis(yAxisActionName));
        public Vector2 GetAxis2DRaw(int xAxisActionId, int yAxisActionId) => GetAxis2D(xAxisActionId, yAxisActionId);

        bool Any(Func<ActionInfo, bool> test) => m_States.Values.ToList().Any(s => test(s.action));

        public bool GetAnyButtonDown() => Any(Down);
        public bool GetAnyButtonUp() => Any(Up);
        public bool GetAnyNegativeButtonDown() => Any(NegativeDown);
        public bool GetAnyNegativeButtonUp() => Any(NegativeUp);

        public void AddInputEventDelegate(Action<InputActionEventData> callback, UpdateLoopType updateLoop, InputActionEventType eventType) =>
            m_Delegates.Add((callback, updateLoop, eventType));

        // Calls the delegates whose event happened this frame (a press made for a frame, seen from the Update loop).
        internal void FireEvents(UpdateLoopType loop)
        {
            m_Delegates.RemoveAll(d => d.callback.Target is UnityEngine.Object o && o == null);
            foreach (var (callback, dloop, type) in m_Delegates.ToArray())
            {
                if (dloop != loop) continue;
                foreach (var state in m_States.Values.ToList())
                {
                    var a = state.action;
                    bool happened = type switch
                    {
                        InputActionEventType.ButtonJustPressed => Down(a),
                        InputActionEventType.ButtonDoublePressSingleStart => Down(a),
                        InputActionEventType.NegativeButtonJustPressed => NegativeDown(a),
                        InputActionEventType.NegativeButtonDoublePressSingleStart => NegativeDown(a),
                        _ => false
                    };
                    if (happened) callback(new InputActionEventData(id, a.id, a.name, type));
                }
            }
        }

        // Motor levels, held until changed or until their duration (unscaled seconds) runs out.
        public void SetVibration(int motorIndex, float motorLevel) =>
            m_Motors[motorIndex] = (Mathf.Clamp01(motorLevel), float.PositiveInfinity);

        public void SetVibration(int motorIndex, float motorLevel, float duration) =>
            m_Motors[motorIndex] = (Mathf.Clamp01(motorLevel), Time.unscaledTime + duration);

        internal float Vibration(int motorIndex) =>
            m_Motors.TryGetValue(motorIndex, out var m) && Time.unscaledTime < m.until ? m.level : 0f;

        public sealed class ControllerHelper
        {
            internal ControllerHelper() { maps = new MapHelper(); }

            public MapHelper maps { get; }
            public Keyboard Keyboard => ReInput.m_Keyboard;
            public Mouse Mouse => ReInput.m_Mouse;
            public bool hasMouse => true;

            public sealed class MapHelper
            {
                static readonly ControllerType[] types = { ControllerType.Keyboard, ControllerType.Mouse, ControllerType.Joystick };
                readonly List<ControllerMap> all = new List<ControllerMap>();

                internal MapHelper() { Reset(); }

                internal void Reset()
                {
                    all.Clear();
                    AddMissing();
                }

                // A map for each controller type and action category, in the layout "Default", enabled when added.
                void AddMissing()
                {
                    foreach (var category in ActionTable.Categories.ToList())
                        foreach (var type in types)
                            if (Lookup(type, category) == null) all.Add(new ControllerMap(type, 0, category, "Default", ActionTable.ActionsOf(category)));
                }

                ControllerMap Lookup(ControllerType type, string category) =>
                    all.FirstOrDefault(m => m.controllerType == type && m.categoryName == category);

                internal ControllerMap Find(ControllerType type, string category)
                {
                    var map = Lookup(type, category);
                    if (map != null) return map;
                    AddMissing();
                    return Lookup(type, category);
                }

                public void SetAllMapsEnabled(bool state)
                {
                    foreach (var map in all) map.enabled = state;
                }

                public IEnumerable<ControllerMap> GetAllMaps() => all.ToList();

                public ControllerMap GetMap(ControllerType controllerType, int controllerId, string categoryName, string layoutName) =>
                    all.FirstOrDefault(m => m.controllerType == controllerType && m.controllerId == controllerId &&
                                            m.categoryName == categoryName && m.layoutName == layoutName);
            }
        }
    }
}
