// Stand-in for Rewired's ReInput: the players (from the game's player constants, and the system player) and the
// controllers; the stand-in is always ready. Its per-frame work and its reset hang on the stand-in engine's frame loop.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Rewired
{
    public static class ReInput
    {
        internal const int SystemPlayerId = 9999999;
        internal static readonly Keyboard m_Keyboard = new Keyboard();
        internal static readonly Mouse m_Mouse = new Mouse();
        internal static Joystick m_Joystick;
        internal static Controller m_LastActive = m_Keyboard;
        internal static readonly List<Player> m_AllPlayers = new List<Player>();

        static ReInput()
        {
            EngineLoop.AfterUpdate.Add(() => { foreach (var p in AllPlayers()) p.FireEvents(UpdateLoopType.Update); });
            EngineLoop.AfterLateUpdate.Add(() => { foreach (var p in AllPlayers()) foreach (var s in p.m_States.Values) s.Sync(); });
            EngineLoop.ResetHooks.Add(Reset);
        }

        public static bool isReady => true;
        public static PlayerHelper players { get; } = new PlayerHelper();
        public static ControllerHelper controllers { get; } = new ControllerHelper();

        // The game's players (PlayerIdFieldInfo constants, or player 0 when there are none) and the system player.
        internal static List<Player> AllPlayers()
        {
            if (m_AllPlayers.Count == 0)
            {
                ActionTable.Scan();
                foreach (var (id, name) in ActionTable.PlayerConstants.OrderBy(p => p.id))
                    m_AllPlayers.Add(new Player(id, name));
                if (m_AllPlayers.Count(p => p.id != SystemPlayerId) == 0) m_AllPlayers.Insert(0, new Player(0, "Player0"));
                if (m_AllPlayers.All(p => p.id != SystemPlayerId)) m_AllPlayers.Add(new Player(SystemPlayerId, "System"));
            }
            return m_AllPlayers;
        }

        // Players keep their objects across resets; their input, delegates, vibration and maps start over.
        static void Reset()
        {
            foreach (var p in m_AllPlayers) p.Reset();
            m_Keyboard.enabled = true;
            m_Mouse.enabled = true;
            m_Mouse.m_DeltaFrame = -1;
            m_Joystick = null;
            m_LastActive = m_Keyboard;
        }

        public sealed class PlayerHelper
        {
            internal PlayerHelper() { }

            // The players without the system player.
            public IList<Player> Players => AllPlayers().Where(p => p.id != SystemPlayerId).ToList();

            public Player GetPlayer(int playerId) => AllPlayers().FirstOrDefault(p => p.id == playerId);
            public Player GetPlayer(string name) => AllPlayers().FirstOrDefault(p => p.name == name);
        }

        public sealed class ControllerHelper
        {
            internal ControllerHelper() { }

            public Controller GetLastActiveController() => m_LastActive;
            public ControllerType GetLastActiveControllerType() => m_LastActive.type;
        }
    }
}
