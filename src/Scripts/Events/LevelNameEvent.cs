using MoreMountains.Tools;
using UnityEngine;

namespace MoreMountains.CorgiEngine
{
    /// <summary>
    /// An event used to indicate that a new level has been reached
    /// </summary>
    public struct LevelNameEvent
    {
        public string LevelName;
        /// <summary>
        /// Single shared instance reused by every Trigger call, with LevelName overwritten before
        /// each dispatch.
        /// </summary>
        static LevelNameEvent e;

        public LevelNameEvent(string levelName)
        {
            LevelName = levelName;
        }

        public static void Trigger(string levelName)
        {
            e.LevelName = levelName;
            MMEventManager.TriggerEvent(e);
        }
    }
}
