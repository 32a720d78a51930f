// Stand-in for the Corgi Engine's GoToLevelEntryPoint (as this game had it): a level exit that stores the point of entry
// for the next level in the game's GameManager and has the LevelManager go there.
using UnityEngine;

namespace MoreMountains.CorgiEngine
{
    public class GoToLevelEntryPoint : ButtonActivated
    {
        public string LevelName;
        public int PointOfEntryIndex;
        public Character.FacingDirections FacingDirection = Character.FacingDirections.Right;

        // This game's doors in the background, which the teleport arrow does not go through.
        public bool IsBackGroundDoor;

        public override void TriggerButtonAction()
        {
            base.TriggerButtonAction();
            GoToNextLevel();
        }

        public virtual void GoToNextLevel()
        {
            GoToNextLevelFromMap(LevelName, PointOfEntryIndex);
        }

        public virtual void GoToNextLevelByName(string levelName)
        {
            GoToNextLevelFromMap(levelName, PointOfEntryIndex);
        }

        public virtual void GoToNextLevelFromMap(string levelName, int pointOfEntryIndex)
        {
            GameLink.Call("StorePointsOfEntry", levelName, pointOfEntryIndex, FacingDirection);
            LevelManager.Instance.GotoLevel(levelName);
        }
    }
}
