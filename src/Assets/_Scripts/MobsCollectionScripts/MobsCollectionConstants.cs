/*
 * Each zone class exposes one enemies property whose getter builds a new Mob array on every read,
 * so a caller changing the counters in one result leaves every other read as it was. Zones with no
 * named enemies give an empty array, not null, so a loop over them just does nothing. The id and
 * the zone id are separate constructor arguments and need not share a prefix.
 */
namespace Scripts.Controller.MobsCollectionControllers
{
    /// <summary>
    /// The bestiary's enemies by zone: id "Zone.Name" (the key of its kill count), zone id (as ZonesEnums, for
    /// "ZONE." texts) and type. Only the enemies that the code names are known; each call gives fresh counters.
    /// </summary>
    public static class MobsCollectionConstants
    {
        public static class WastelandEnemies
        {
            /// <summary>
            /// A new zero-length array on each read.
            /// </summary>
            public static Mob[] enemies => new Mob[0];
        }

        public static class HeroesRestEnemies
        {
            public static Mob[] enemies => new[] { new Mob("HR.SlimeQueen", "HR", MobType.Boss) };
        }

        public static class TempleOfKingsEnemies
        {
            public static Mob[] enemies => new Mob[0];
        }

        public static class LightTowerEnemies
        {
            public static Mob[] enemies => new Mob[0];
        }

        public static class MausoleumEnemies
        {
            public static Mob[] enemies => new Mob[0];
        }

        public static class ForgeEnemies
        {
            public static Mob[] enemies => new[] { new Mob("TF.Phoenix", "TF", MobType.Boss) };
        }

        public static class AscensionCaveEnemies
        {
            public static Mob[] enemies => new Mob[0];
        }

        public static class CradleOfLightEnemies
        {
            /// <summary>
            /// One boss, with kill-count key "CL.Robot" and zone id "CL".
            /// </summary>
            public static Mob[] enemies => new[] { new Mob("CL.Robot", "CL", MobType.Boss) };
        }

        public static class InfiniteSeaEnemies
        {
            public static Mob[] enemies => new Mob[0];
        }

        public static class UnderseaFortressEnemies
        {
            public static Mob[] enemies => new Mob[0];
        }

        public static class EndOfWorldEnemies
        {
            public static Mob[] enemies => new Mob[0];
        }

        public static class TheAbyssEnemies
        {
            public static Mob[] enemies => new Mob[0];
        }

        public static class CosmosEnemies
        {
            public static Mob[] enemies => new Mob[0];
        }

        public static class RoyalStairsEnemies
        {
            public static Mob[] enemies => new Mob[0];
        }

        public static class BrarolioPalaceEnemies
        {
            public static Mob[] enemies => new Mob[0];
        }

        // DLC: counted apart from the base collection
        public static class PitOfTheDamnedEnemies
        {
            /// <summary>
            /// Here the id prefix is "PotD" while the zone id is "PD", so the kill-count key and
            /// the zone text must each come from its own field, not be derived from the other.
            /// </summary>
            public static Mob[] enemies => new[]
            {
                new Mob("PotD.Garibaldi2", "PD", MobType.Boss),
                new Mob("PotD.Garibaldi3", "PD", MobType.Boss)
            };
        }
    }
}
