/*
 * Sorts mobs into boss, rare or standard tiers; Boss is zero.
 */
namespace Scripts.Controller.MobsCollectionControllers {
    public enum MobType {
        Boss,
        Rare,
        Standard
    }
}
