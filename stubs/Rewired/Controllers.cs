// Stand-in for Rewired's controllers (keyboard, mouse, joystick) and controller maps: a map ties an action category to a
// controller type for a player; input reaches the game only through an enabled map of an enabled controller. The maps'
// bindings are not known here: a map holds an element map for each action of its category, bound to no key until the
// game replaces it.
using System;
using System.Collections.Generic;
using System.Linq;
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
        /// <summary>
        /// Every joystick gets id 0 in this stub, whereas Rewired gives each joystick its own id.
        /// </summary>
        internal Joystick(string name) : base(ControllerType.Joystick, 0, name) { }
    }

    public enum Pole
    {
        Positive = 0,
        Negative = 1
    }

    [Flags]
    public enum ModifierKeyFlags
    {
        None = 0
    }

    // A binding of one controller element (a key here) to an action.
    public class ActionElementMap
    {
        internal ActionElementMap(int id, int actionId)
        {
            this.id = id;
            this.actionId = actionId;
        }

        public int id { get; }
        public int actionId { get; internal set; }
        public string actionDescriptiveName => ActionTable.Get(actionId).descriptiveName;
        public Pole axisContribution { get; internal set; }
        public KeyCode keyCode { get; internal set; }
    }

    public class ControllerMap
    {
        static int nextElementMapId;
        readonly List<ActionElementMap> elementMaps;

        internal ControllerMap(ControllerType controllerType, int controllerId, string categoryName, string layoutName, IEnumerable<int> actionIds)
        {
            this.controllerType = controllerType;
            this.controllerId = controllerId;
            this.categoryName = categoryName;
            this.layoutName = layoutName;
            elementMaps = actionIds.Select(a => new ActionElementMap(++nextElementMapId, a)).ToList();
        }

        internal readonly ControllerType controllerType;
        internal readonly int controllerId;
        internal readonly string categoryName;
        internal readonly string layoutName;

        public bool enabled { get; set; } = true;
        public IList<ActionElementMap> AllMaps => elementMaps.ToList();

        // Binds the element map with that id to the action, pole and key given; false when the map has no such element map.
        public bool ReplaceElementMap(int elementMapId, int actionId, Pole axisContribution, KeyCode keyCode, ModifierKeyFlags modifierKeyFlags)
        {
            var map = elementMaps.FirstOrDefault(m => m.id == elementMapId);
            if (map == null) return false;
            map.actionId = actionId;
            map.axisContribution = axisContribution;
            map.keyCode = keyCode;
            return true;
        }
    }
}
