// Stand-in for the Corgi Engine's game events (as this game had them): engine event types with this game's Map/UnMap,
// the points event, pause methods and stored points of entry.
using MoreMountains.Tools;

namespace MoreMountains.CorgiEngine
{
    /// <summary>
    /// Corgi Engine's own enum has more event types, such as LevelComplete and GameOver, which this
    /// stub leaves out.
    /// </summary>
    public enum CorgiEngineEventTypes
    {
        LevelStart,
        LevelEnd,
        Pause,
        UnPause,
        Map,
        UnMap,
        PlayerDeath,
        Respawn
    }

    public struct CorgiEngineEvent
    {
        public CorgiEngineEventTypes EventType;
        public Character OriginCharacter;

        public CorgiEngineEvent(CorgiEngineEventTypes eventType, Character originCharacter = null)
        {
            EventType = eventType;
            OriginCharacter = originCharacter;
        }

        public static void Trigger(CorgiEngineEventTypes eventType, Character originCharacter = null) =>
            MMEventManager.TriggerEvent(new CorgiEngineEvent(eventType, originCharacter));
    }

    public enum PointsMethods
    {
        Add,
        Set
    }

    public struct CorgiEnginePointsEvent
    {
        public PointsMethods PointsMethod;
        public int Points;

        public CorgiEnginePointsEvent(PointsMethods pointsMethod, int points)
        {
            PointsMethod = pointsMethod;
            Points = points;
        }

        public static void Trigger(PointsMethods pointsMethod, int points) =>
            MMEventManager.TriggerEvent(new CorgiEnginePointsEvent(pointsMethod, points));
    }

    public enum PauseMethods
    {
        PauseMenu,
        NoPauseMenu
    }

    public class PointsOfEntryStorage
    {
        public string LevelName;
        public int PointOfEntryIndex;
        public Character.FacingDirections FacingDirection;

        public PointsOfEntryStorage(string levelName, int pointOfEntryIndex, Character.FacingDirections facingDirection)
        {
            LevelName = levelName;
            PointOfEntryIndex = pointOfEntryIndex;
            FacingDirection = facingDirection;
        }
    }
}
