// Stand-in for the Corgi Engine's CharacterRun: the run speed that this game sets and reads back. The game's input map has
// no run button, so running is never started from input.
namespace MoreMountains.CorgiEngine
{
    public class CharacterRun : CharacterAbility
    {
        public float RunSpeed = 16f;
    }
}
