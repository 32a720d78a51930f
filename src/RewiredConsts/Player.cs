/*
 * Player id constants, each tagged with a display name; System's id sits far from Player1's zero.
 */
namespace RewiredConsts {
    public static class Player {
        [Rewired.Dev.PlayerIdFieldInfo(friendlyName = "System")]
        public const int System = 9999999;
        [Rewired.Dev.PlayerIdFieldInfo(friendlyName = "Player1")]
        public const int Player1 = 0;
    }
}
