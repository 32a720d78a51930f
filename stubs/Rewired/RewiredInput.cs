// The Rewired stand-in's own driver (not a Rewired API): the host and the tests press the game's actions through it,
// pick the controller in use, move the mouse and read the vibration. Actions go by name (the constant's name in
// RewiredConsts.Action or its descriptive name) or by id; both reach the same action.
using System;
using UnityEngine;

namespace Rewired
{
    public static class RewiredInput
    {
        static ActionState State(ActionInfo action, int playerId)
        {
            var player = ReInput.players.GetPlayer(playerId) ?? throw new ArgumentException($"No Rewired player with id {playerId}.");
            if (!player.m_States.TryGetValue(action.id, out var state)) player.m_States[action.id] = state = new ActionState(action);
            return state;
        }

        // The button is down during the next frame (GetButtonDown and GetButton), and up the frame after (GetButtonUp).
        // Presses made before a frame runs follow one another, a frame apart.
        public static void Press(string action, int playerId = 0) => Press(State(ActionTable.Get(action), playerId));
        public static void Press(int actionId, int playerId = 0) => Press(State(ActionTable.Get(actionId), playerId));

        static void Press(ActionState state)
        {
            if (state.Projected > 0f) return;
            state.Queue(1f);
            state.Queue(0f);
        }

        // The button goes down from the next frame on, until Release.
        public static void Hold(string action, int playerId = 0) => Set(State(ActionTable.Get(action), playerId), 1f);
        public static void Hold(int actionId, int playerId = 0) => Set(State(ActionTable.Get(actionId), playerId), 1f);

        public static void Release(string action, int playerId = 0) => Set(State(ActionTable.Get(action), playerId), 0f);
        public static void Release(int actionId, int playerId = 0) => Set(State(ActionTable.Get(actionId), playerId), 0f);

        // An axis value (-1 to 1) from the next frame on; negative values are the action's negative button.
        public static void SetAxis(string action, float value, int playerId = 0) => Set(State(ActionTable.Get(action), playerId), Mathf.Clamp(value, -1f, 1f));
        public static void SetAxis(int actionId, float value, int playerId = 0) => Set(State(ActionTable.Get(actionId), playerId), Mathf.Clamp(value, -1f, 1f));

        static void Set(ActionState state, float value)
        {
            if (state.Projected != value) state.Queue(value);
        }

        // Lets go of every action of every player at once (no up events) and stops the vibration.
        public static void ResetAll()
        {
            foreach (var player in ReInput.AllPlayers())
            {
                foreach (var state in player.m_States.Values) state.Clear();
                player.m_Motors.Clear();
            }
        }

        // The pointer moves by this delta during the next frame (Mouse.screenPositionDelta).
        public static void MoveMouse(Vector2 delta)
        {
            var mouse = ReInput.m_Mouse;
            int frame = Time.frameCount + 1;
            mouse.m_Delta = mouse.m_DeltaFrame == frame ? mouse.m_Delta + delta : delta;
            mouse.m_DeltaFrame = frame;
        }

        // The controller the player uses from now on (the keyboard at start); a joystick gets the given name.
        public static void SetLastActiveController(ControllerType type, string joystickName = "XInput Gamepad 1")
        {
            switch (type)
            {
                case ControllerType.Keyboard: ReInput.m_LastActive = ReInput.m_Keyboard; break;
                case ControllerType.Mouse: ReInput.m_LastActive = ReInput.m_Mouse; break;
                default:
                    if (ReInput.m_Joystick == null) ReInput.m_Joystick = new Joystick(joystickName);
                    else ReInput.m_Joystick.name = joystickName;
                    ReInput.m_LastActive = ReInput.m_Joystick;
                    break;
            }
        }

        // The level (0 to 1) that the game set on a vibration motor, 0 once its duration has run out.
        public static float GetVibration(int motorIndex, int playerId = 0) =>
            (ReInput.players.GetPlayer(playerId) ?? throw new ArgumentException($"No Rewired player with id {playerId}.")).Vibration(motorIndex);
    }
}
