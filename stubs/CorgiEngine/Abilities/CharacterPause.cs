// Stand-in for the Corgi Engine's CharacterPause: the player's pause and map buttons (Rewired) raise the Pause and this
// game's Map engine events, which the game's GameManager turns into opening or closing the pause menu and the map. It
// reads the buttons whatever the character's condition, so that the same button closes the menu again.
namespace MoreMountains.CorgiEngine
{
    public class CharacterPause : CharacterAbility
    {
        public const int PauseAction = 12;
        public const int MapAction = 44;

        protected override void HandleInput()
        {
            if (!AbilityPermitted) return;
            if (player.GetButtonDown(PauseAction)) CorgiEngineEvent.Trigger(CorgiEngineEventTypes.Pause, _character);
            else if (player.GetButtonDown(MapAction)) CorgiEngineEvent.Trigger(CorgiEngineEventTypes.Map, _character);
        }
    }
}
