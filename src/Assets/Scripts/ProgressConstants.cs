/*
 * Groups the enums whose values ProgressController depends on; each enum is plain, so a member's
 * value is its position from 0.
 */
namespace Scripts.Controller.ProgressControllers
{
    /// <summary>
    /// The things ProgressController counts. Values are bit indexes or counts there: the order is not to be changed.
    /// </summary>
    public static class ProgressConstants
    {
        /// <summary>
        /// Bronze is 0, Iron 1 and Gold 2; a member inserted before Gold would move Gold's value
        /// and so what it stands for.
        /// </summary>
        public enum ChestType
        {
            Bronze,
            Iron,
            Gold
        }

        /// <summary>
        /// Nine members, 0 to 8: VoiceOfTheAbyss is bit 0 (mask 1) and SoulOfSusanoo bit 8 (mask
        /// 256).
        /// </summary>
        public enum Gems
        {
            VoiceOfTheAbyss,
            ShoutOfTheAbyss,
            BloodDebt,
            ThirstForBlood,
            WildOnslaught,
            InfinityFlare,
            HeartRendingYang,
            SoulOfAmaterasu,
            SoulOfSusanoo
        }

        public enum BeastGems
        {
        }

        public enum LorePoints
        {
        }

        public enum BeastLorePoint
        {
        }

        public enum AsnurBuyableItems
        {
            /// <summary>
            /// The only member, so its value is 0.
            /// </summary>
            Prestidigitation
        }

        public enum BeastAsnurBuyableItems
        {
        }

        public enum ChroniclerRandoms
        {
        }

        public enum KingWeapons
        {
        }

        public enum KingAbilities
        {
        }
    }
}
