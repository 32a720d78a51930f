/*
 * Plain data record for one tracked enemy: its name, zone, kind and kill count, which the
 * parameterized constructor starts at zero.
 */
namespace Scripts.Controller.MobsCollectionControllers
{
    public class Mob
    {
        public string Name;
        public string Zone;
        public MobType Type;
        public int KillCount;

        public Mob()
        {
        }

        public Mob(string name, string zone, MobType type)
        {
            Name = name;
            Zone = zone;
            Type = type;
            KillCount = 0;
        }
    }
}
