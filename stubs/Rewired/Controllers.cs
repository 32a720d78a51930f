// Stand-in for Rewired's controllers (keyboard, mouse, joystick) and controller maps: a map ties an action category to a
// controller type for a player; input reaches the game only through an enabled map of an enabled controller.
using System.Collections.Generic;
using UnityEngine;

namespace Rewired
{
    public enum ControllerType
    {
        Keyboard = 0,
        Mouse = 1,
        Joystick = 2
    }

    public class Controller
    {
        internal Controller(ControllerType type, int id, string name)
        {
            this.type = type;
            this.id = id;
            this.name = name;
        }

        public ControllerType type { get; }
        public int id { get; }
        public string name { get; internal set; }
        public bool enabled { get; set; } = true;
    }

    public sealed class Keyboard : Controller
    {
        internal Keyboard() : base(ControllerType.Keyboard, 0, "Keyboard") { }
    }

    public sealed class Mouse : Controller
    {
        internal Vector2 m_Delta;
        internal int m_DeltaFrame = -1;

        internal Mouse() : base(ControllerType.Mouse, 0, "Mouse") { }

        // The pointer's move during this frame (the driver's MoveMouse).
        public Vector2 screenPositionDelta => m_DeltaFrame == Time.frameCount ? m_Delta : Vector2.zero;
    }

    public sealed class Joystick : Controller
    {
        internal Joystick(string name) : base(ControllerType.Joystick, 0, name) { }
    }

    public class ControllerMap
    {
        internal ControllerMap(ControllerType controllerType, int controllerId, string categoryName, string layoutName)
        {
            this.controllerType = controllerType;
            this.controllerId = controllerId;
            this.categoryName = categoryName;
            this.layoutName = layoutName;
        }

        internal readonly ControllerType controllerType;
        internal readonly int controllerId;
        internal readonly string categoryName;
        internal readonly string layoutName;

        public bool enabled { get; set; } = true;
    }
}
