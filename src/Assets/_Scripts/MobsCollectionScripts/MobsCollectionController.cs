/*
 * Tracks how many times each known enemy has been killed, works out which ones count as
 * discovered, and turns that into collection percentages, quest progress, achievements and
 * rewards. OnEnable builds one registry keyed by enemy name from every zone list. Once a save slot
 * is ready, LoadVariables fills in the kill counts and caches the visible count and the
 * percentages. RegisterEnemyKill is the live entry point: it raises a count and, when a mob
 * crosses its visibility threshold, increments the cached count and refreshes the percentages
 * before it runs the achievement, notification and reward checks. The static fields expose the
 * last enabled instance and the cached figures to other code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MoreMountains.CorgiEngine;
using MoreMountains.Tools;
using NaughtyAttributes;
using Scripts.Controller.AchievementControllers;
using Steamworks;
using UnityEngine;

namespace Scripts.Controller.MobsCollectionControllers
{
    public class MobsCollectionController : MonoBehaviour
    {
        //Enemies amount visible requirements
        [Header("Standard Enemies")] public const int NumberToShowStandard = 30;
        /// <summary>
        /// Gold added to the game manager's coin total when a standard enemy becomes visible,
        /// either on the kill that crosses the threshold or in AwardWhenCollectionUnlocked.
        /// </summary>
        public const int StandardGoldReward = 250;
        public const int StandardDarkMatterReward = 000;

        /// <summary>
        /// Rare enemies become visible at 10 kills and pay 500 gold; the boss entries below need a
        /// single kill and pay 2000.
        /// </summary>
        [Header("Rare Enemies")] public const int NumberToShowRare = 10;
        public const int RareGoldReward = 500;
        public const int RareDarkMatterReward = 000;

        [Header("Boss Enemies")] public const int NumberToShowBoss = 1;
        public const int BossGoldReward = 2000;
        public const int BossDarkMatterReward = 000;
        
        /// <summary>
        /// Points at the most recently enabled controller; OnEnable overwrites it, so with several
        /// instances it holds whichever was enabled last.
        /// </summary>
        public static MobsCollectionController MobsCollection;
        
        /// <summary>
        /// Cached quest step read from the save under "Quest.Quest3", where -1 means no value was
        /// saved; checkAchievementForMobKills advances it from 3, 7, 11 and 16 to the next step.
        /// </summary>
        public static int CurrentQuest3State = -1;
        /// <summary>
        /// Ceiling and floor of the discovery percentage, refreshed whenever a mob crosses its
        /// threshold; DLC mobs count in the numerator but not in the denominator, so both can
        /// exceed 100.
        /// </summary>
        public static float CurrentCollectionPercentage;
        public static float CurrentCollectionPercentageFloor;
        /// <summary>
        /// Registry size as a percentage of the base roster, set only in LoadVariables; it is the
        /// value the collection percentage reaches once every entry is visible.
        /// </summary>
        public static float ExtendedCollectionPercentage;

        /// <summary>
        /// All tracked mobs keyed by name; each value is the Mob object taken from a zone list,
        /// held by reference because Mob is a class.
        /// </summary>
        private Dictionary<string, Mob> _killRegistry;

        private string _mobsCollectionFile;

        //DLC amount of enemies
        private int AdderDlCEnemies;

        /// <summary>
        /// Cached number of visible entries; LoadVariables recounts it, and RegisterEnemyKill adds
        /// one per threshold crossing instead of rescanning the registry.
        /// </summary>
        private float enemiesVisible;

        /// <summary>
        /// Rebuilds the registry from scratch on every enable; Dictionary.Add throws if a name
        /// appears twice across the zone lists, so mob names must be unique over all zones.
        /// </summary>
        private void OnEnable()
        {
            MobsCollection = this;
            _killRegistry = new Dictionary<string, Mob>();

            //Enemies to track
            foreach (var enemy in MobsCollectionConstants.WastelandEnemies.enemies) _killRegistry.Add(enemy.Name, enemy);

            foreach (var enemy in MobsCollectionConstants.HeroesRestEnemies.enemies) _killRegistry.Add(enemy.Name, enemy);

            foreach (var enemy in MobsCollectionConstants.TempleOfKingsEnemies.enemies) _killRegistry.Add(enemy.Name, enemy);

            foreach (var enemy in MobsCollectionConstants.LightTowerEnemies.enemies) _killRegistry.Add(enemy.Name, enemy);

            foreach (var enemy in MobsCollectionConstants.MausoleumEnemies.enemies) _killRegistry.Add(enemy.Name, enemy);

            foreach (var enemy in MobsCollectionConstants.ForgeEnemies.enemies) _killRegistry.Add(enemy.Name, enemy);

            foreach (var enemy in MobsCollectionConstants.AscensionCaveEnemies.enemies) _killRegistry.Add(enemy.Name, enemy);

            foreach (var enemy in MobsCollectionConstants.CradleOfLightEnemies.enemies) _killRegistry.Add(enemy.Name, enemy);

            foreach (var enemy in MobsCollectionConstants.InfiniteSeaEnemies.enemies) _killRegistry.Add(enemy.Name, enemy);

            foreach (var enemy in MobsCollectionConstants.UnderseaFortressEnemies.enemies) _killRegistry.Add(enemy.Name, enemy);

            foreach (var enemy in MobsCollectionConstants.EndOfWorldEnemies.enemies) _killRegistry.Add(enemy.Name, enemy);

            foreach (var enemy in MobsCollectionConstants.TheAbyssEnemies.enemies) _killRegistry.Add(enemy.Name, enemy);

            foreach (var enemy in MobsCollectionConstants.CosmosEnemies.enemies) _killRegistry.Add(enemy.Name, enemy);

            foreach (var enemy in MobsCollectionConstants.RoyalStairsEnemies.enemies) _killRegistry.Add(enemy.Name, enemy);

            foreach (var enemy in MobsCollectionConstants.BrarolioPalaceEnemies.enemies) _killRegistry.Add(enemy.Name, enemy);

            foreach (var enemy in MobsCollectionConstants.PitOfTheDamnedEnemies.enemies) _killRegistry.Add(enemy.Name, enemy);

            // Only the last list is treated as DLC: its length is subtracted from the denominator
            // of the percentages, while kills of its mobs still count as visible.
            AdderDlCEnemies = MobsCollectionConstants.PitOfTheDamnedEnemies.enemies.Length;

            // Loading is skipped until storage is initialized and a slot is chosen; in that case
            // LoadVariables has to be called later, or the counts, the quest state and the
            // percentages stay unloaded.
            if (ESAsync.Initialized && ESAsync.CurrentSlot > -1) LoadVariables();
        }

        /// <summary>
        /// Pulls every kill count from the current slot (0 when missing), then the quest step, and
        /// only then recomputes the visible count and the percentages, since those read the freshly
        /// loaded counts.
        /// </summary>
        public void LoadVariables()
        {
            foreach (var tameEnemy in _killRegistry) tameEnemy.Value.KillCount = ESAsync.Load(tameEnemy.Key, 0);

            CurrentQuest3State = ESAsync.Load("Quest.Quest3", -1);
            enemiesVisible = GetEnemyVisible().Length;

            CurrentCollectionPercentage = GetCollectionPercentage();
            CurrentCollectionPercentageFloor = GetCollectionPercentageFloor();
            ExtendedCollectionPercentage = GetExtendedCollectionPercentage();
        }

        /// <summary>
        /// Pays the discovery reward for every entry already past its threshold. It tests with
        /// &gt;= rather than the == used by CheckForRewards, so it also covers mobs that crossed
        /// their threshold while CheckForRewards was returning early. Each call pays one reward for
        /// each entry that is visible at that moment.
        /// </summary>
        public void AwardWhenCollectionUnlocked()
        {
            foreach (var enemy in _killRegistry)
                if (_killRegistry.ContainsKey(enemy.Key))
                    switch (_killRegistry[enemy.Key].Type)
                    {
                        case MobType.Boss:
                            if (_killRegistry[enemy.Key].KillCount >= 1)
                            {
                                PersistentSingleton<GameManager>.Instance.currentCoins += BossGoldReward;
                                // Dark matter is spawned only while the character has a soul and
                                // the player level is below 20.
                                KingVariables._darkMatterSpawner.SpawnCoins(0, 1);
                                if (KingVariables._characterSoul.HasSoul &&
                                    PersistentSingleton<GameManager>.Instance.currentPlayerLevel < 20)
                                    KingVariables._darkMatterSpawner.SpawnDarkMatter(0, 2);
                            }

                            break;
                        case MobType.Rare:
                            if (_killRegistry[enemy.Key].KillCount >= NumberToShowRare)
                            {
                                PersistentSingleton<GameManager>.Instance.currentCoins += RareGoldReward;
                                KingVariables._darkMatterSpawner.SpawnCoins(0, 1);
                                if (KingVariables._characterSoul.HasSoul &&
                                    PersistentSingleton<GameManager>.Instance.currentPlayerLevel < 20)
                                    KingVariables._darkMatterSpawner.SpawnDarkMatter(0, 2);
                            }

                            break;
                        case MobType.Standard:
                            if (_killRegistry[enemy.Key].KillCount >= NumberToShowStandard)
                            {
                                PersistentSingleton<GameManager>.Instance.currentCoins += StandardGoldReward;
                                KingVariables._darkMatterSpawner.SpawnCoins(0, 1);
                                if (KingVariables._characterSoul.HasSoul &&
                                    PersistentSingleton<GameManager>.Instance.currentPlayerLevel < 20)
                                    KingVariables._darkMatterSpawner.SpawnDarkMatter(0, 2);
                            }

                            break;
                    }
        }

        /// <summary>
        /// Names not in the registry are ignored. Bosses are capped at one kill: a repeat boss kill
        /// only reruns the mob-kill achievement checks and returns before saving or rewarding,
        /// while the other types count up without limit.
        /// </summary>
        public void RegisterEnemyKill(string enemy)
        {
            if (_killRegistry.ContainsKey(enemy))
            {
                if (_killRegistry[enemy].Type == MobType.Boss)
                {
                    if (_killRegistry[enemy].KillCount >= 1)
                    {
                        checkAchievementForMobKills(enemy);
                        return;
                    }
                    _killRegistry[enemy].KillCount = 1;
                }
                else
                    _killRegistry[enemy].KillCount++;

                // Each threshold test uses ==, so it fires only on the kill that reaches the
                // threshold; e.g. a rare mob going from 9 to 10 kills raises enemiesVisible once,
                // and its 11th kill changes nothing here.
                if (_killRegistry[enemy].Type == MobType.Boss && _killRegistry[enemy].KillCount == 1)
                {
                    enemiesVisible++;
                    // The percentages are refreshed before the achievement checks below so that
                    // the quest thresholds see the new value.
                    UpdateCollectionPercentages();
                }

                if (_killRegistry[enemy].Type == MobType.Rare && _killRegistry[enemy].KillCount == NumberToShowRare)
                {
                    enemiesVisible++;
                    UpdateCollectionPercentages();
                }

                if (_killRegistry[enemy].Type == MobType.Standard &&
                    _killRegistry[enemy].KillCount == NumberToShowStandard)
                {
                    enemiesVisible++;
                    UpdateCollectionPercentages();
                }

                // The count is saved under the mob's own name, the same key LoadVariables reads.
                ESAsync.Save(enemy, _killRegistry[enemy].KillCount);

                // The difficulty check runs even when the mobs menu is not enabled, unlike the
                // notification and reward checks after it.
                CheckAchievementForDifficulty(_killRegistry[enemy]);
                checkAchievementForMobKills(enemy);
                CheckVisibleForNotification(enemy, _killRegistry[enemy]);
                CheckForRewards(_killRegistry[enemy]);
            }
        }

        /// <summary>
        /// Runs on every registered kill, repeat boss kills included, so the percentage-based goals
        /// are checked again each time. The Lore goal uses the ceiling percentage over the base
        /// roster, while the Beast goal needs every registry entry to be visible, DLC ones
        /// included.
        /// </summary>
        private void checkAchievementForMobKills(string enemy)
        {
            if (enemy.Equals("TF.Phoenix"))
            {
                // The Phoenix challenge is granted only if the crystal arrow is not permitted at
                // the moment of the kill.
                if (!KingVariables._bowController.crystalArrowPermitted)
                    AchievementController.Achievements
                        .achieve(AchievementConstants.Challenges.DefeatPhoenixWithoutTeleportArrow);
            }

            // The Robot challenge is granted only while the character's jump count is exactly 1.
            if (enemy.Equals("CL.Robot"))
                if (KingVariables._characterJump.NumberOfJumps == 1)
                    AchievementController.Achievements
                        .achieve(AchievementConstants.Challenges.DefeatRobotWithoutDoubleJump);

            if (CurrentCollectionPercentage >= 100)
                AchievementController.Achievements
                    .achieve(AchievementConstants.Lore.FinishCollection);

            if (enemiesVisible >= _killRegistry.Count)
                AchievementController.Achievements
                    .achieve(AchievementConstants.Beast.FinishCollection);

            // Quest 3 advances one step per threshold and only from the exact expected state, so
            // each step fires once. E.g. with 90 base mobs, 27 visible gives Ceil(2700/90) = 30
            // and moves the state from 3 to 4; 26 visible gives 29 and does not. The save and the
            // in-memory value are updated together.
            if (CurrentCollectionPercentage >= 30 && CurrentQuest3State == 3) //30% of total enemies discovered
            {
                FindObjectOfType<QuestInfoText>()
                    ?.UpdatedQuestText(QuestManager.QuestId.Quest3.ToString());
                ESAsync.Save("Quest.Quest3", 4);
                CurrentQuest3State = 4;
            }

            if (CurrentCollectionPercentage >= 45 && CurrentQuest3State == 7) //45% of total enemies discovered
            {
                FindObjectOfType<QuestInfoText>()
                    ?.UpdatedQuestText(QuestManager.QuestId.Quest3.ToString());
                ESAsync.Save("Quest.Quest3", 8);
                CurrentQuest3State = 8;
            }

            if (CurrentCollectionPercentage >= 60 && CurrentQuest3State == 11) //60% of total enemies discovered
            {
                FindObjectOfType<QuestInfoText>()
                    ?.UpdatedQuestText(QuestManager.QuestId.Quest3.ToString());
                ESAsync.Save("Quest.Quest3", 12);
                CurrentQuest3State = 12;
            }

            if (CurrentCollectionPercentage >= 100 && CurrentQuest3State == 16) //All enemies discovered
            {
                FindObjectOfType<QuestInfoText>()
                    ?.UpdatedQuestText(QuestManager.QuestId.Quest3.ToString());
                ESAsync.Save("Quest.Quest3", 17);
                CurrentQuest3State = 17;
            }
        }

        /// <summary>
        /// Shows the discovery notice only after the save holds the MobsMenuEnabled key, and only
        /// on the kill that crosses the threshold; if no QuestInfoText is in the scene, the ?.
        /// skips the call.
        /// </summary>
        private void CheckVisibleForNotification(string enemyId, Mob mob)
        {
            if (!ESAsync.KeyExists("MobsMenuEnabled")) return;

            if (mob.Type == MobType.Boss && mob.KillCount == 1 ||
                mob.Type == MobType.Rare && mob.KillCount == NumberToShowRare ||
                mob.Type == MobType.Standard && mob.KillCount == NumberToShowStandard)
                FindObjectOfType<QuestInfoText>()?.NotifyMobVisible(enemyId, mob);
        }

        /// <summary>
        /// On Easy, discovering any mob saves false under the never-finish-collection restriction
        /// key. Achievements that require that condition then fail in
        /// Achievement.CheckAchivementConditionsAccept, and nothing here sets the key back to true.
        /// </summary>
        private void CheckAchievementForDifficulty(Mob mob)
        {
            if (mob.Type == MobType.Boss && mob.KillCount == 1 ||
                mob.Type == MobType.Rare && mob.KillCount == NumberToShowRare ||
                mob.Type == MobType.Standard && mob.KillCount == NumberToShowStandard)
            {
                if (PersistentSingleton<GameManager>.Instance._difficulty == Difficulty.Easy)
                {
                    Debug.Log("Complete enemy collection on EasyMode");
                    ESAsync.Save(AchievementRestrictiveConstants.NeverFinishCollectionOnEasyMode, false);
                }
            }
        }

        /// <summary>
        /// Pays the same gold and spawns as AwardWhenCollectionUnlocked, but only on the exact
        /// crossing kill and only once the MobsMenuEnabled key exists.
        /// </summary>
        private void CheckForRewards(Mob mob)
        {
            if (!ESAsync.KeyExists("MobsMenuEnabled")) return;

            switch (mob.Type)
                {
                    case MobType.Boss:
                        if (mob.KillCount == 1)
                        {
                            PersistentSingleton<GameManager>.Instance.currentCoins += BossGoldReward;
                            KingVariables._darkMatterSpawner.SpawnCoins(0, 1);
                            if (KingVariables._characterSoul.HasSoul &&
                                PersistentSingleton<GameManager>.Instance.currentPlayerLevel < 20)
                                KingVariables._darkMatterSpawner.SpawnDarkMatter(0, 2);
                        }

                        break;
                    case MobType.Rare:
                        if (mob.KillCount == NumberToShowRare)
                        {
                            PersistentSingleton<GameManager>.Instance.currentCoins += RareGoldReward;
                            KingVariables._darkMatterSpawner.SpawnCoins(0, 1);
                            if (KingVariables._characterSoul.HasSoul &&
                                PersistentSingleton<GameManager>.Instance.currentPlayerLevel < 20)
                                KingVariables._darkMatterSpawner.SpawnDarkMatter(0, 2);
                        }

                        break;
                    case MobType.Standard:
                        if (mob.KillCount == NumberToShowStandard)
                        {
                            PersistentSingleton<GameManager>.Instance.currentCoins += StandardGoldReward;
                            KingVariables._darkMatterSpawner.SpawnCoins(0, 1);
                            if (KingVariables._characterSoul.HasSoul &&
                                PersistentSingleton<GameManager>.Instance.currentPlayerLevel < 20)
                                KingVariables._darkMatterSpawner.SpawnDarkMatter(0, 2);
                        }

                        break;
                }
        }

        /// <summary>
        /// Unknown names return 0; a null name makes TryGetValue throw ArgumentNullException, which
        /// is logged and passed on to the caller.
        /// </summary>
        public int GetEnemyKills(string enemy)
        {
            try
            {
                return _killRegistry.TryGetValue(enemy, out var mob) ? mob.KillCount : 0;
            }
            catch (Exception e)
            {
                Debug.LogError(enemy);
                Console.WriteLine(e);
                throw;
            }
        }

        /// <summary>
        /// Unknown names are reported as not visible instead of throwing.
        /// </summary>
        public bool IsEnemyVisible(string enemy)
        {
            return _killRegistry.TryGetValue(enemy, out var mob) && IsEnemyVisible(mob);
        }

        /// <summary>
        /// Visibility thresholds: bosses at 1 kill, rare mobs at 10, standard mobs at 30; any other
        /// MobType is never visible.
        /// </summary>
        public bool IsEnemyVisible(Mob mob)
        {
            switch (mob.Type)
            {
                case MobType.Boss:
                    return mob.KillCount >= 1;
                case MobType.Rare:
                    return mob.KillCount >= NumberToShowRare;
                case MobType.Standard:
                    return mob.KillCount >= NumberToShowStandard;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Scans the whole registry; LoadVariables uses the length of the result to seed
        /// enemiesVisible.
        /// </summary>
        public string[] GetEnemyVisible()
        {
            return _killRegistry.Where(mob => IsEnemyVisible(mob.Value)).Select(mob => mob.Key).ToArray();
        }

        /// <summary>
        /// The order follows dictionary enumeration, which is not guaranteed to match the order of
        /// the zone lists.
        /// </summary>
        public string[] GetAllEnemies()
        {
            return _killRegistry.Select(value => value.Key).ToArray();
        }

        /// <summary>
        /// Ceil(visible × 100 / base count), where the base count leaves out the DLC list; e.g. 50
        /// visible over 90 base mobs gives 55.6, returned as 56. An empty base roster returns 0
        /// instead of dividing by zero, and enemiesVisible is a float, so this is not integer
        /// division.
        /// </summary>
        public float GetCollectionPercentage()
        {
            if (_killRegistry.Count - AdderDlCEnemies == 0) return 0;
            return Mathf.Ceil(enemiesVisible * 100 / (_killRegistry.Count - AdderDlCEnemies));
        }

        /// <summary>
        /// The same ratio rounded down: the 55.6 above becomes 55.
        /// </summary>
        public float GetCollectionPercentageFloor()
        {
            if (_killRegistry.Count - AdderDlCEnemies == 0) return 0;
            return Mathf.Floor(enemiesVisible * 100 / (_killRegistry.Count - AdderDlCEnemies));
        }

        /// <summary>
        /// Full registry size over the base size; e.g. 100 entries with 10 in the DLC list gives
        /// Ceil(10000/90) = 112. The 100f forces float division.
        /// </summary>
        public float GetExtendedCollectionPercentage()
        {
            if (_killRegistry.Count - AdderDlCEnemies == 0) return 0;
            return Mathf.Ceil(_killRegistry.Count * 100f / (_killRegistry.Count - AdderDlCEnemies));
        }

        /// <summary>
        /// Uses the indexer, so an unknown name throws KeyNotFoundException instead of returning a
        /// default.
        /// </summary>
        public MobType GetEnemyType(string enemy)
        {
            return _killRegistry[enemy].Type;
        }

        public string GetEnemyZone(string enemy)
        {
            return _killRegistry[enemy].Zone;
        }

        /// <summary>
        /// Leaves ExtendedCollectionPercentage alone, because the registry size it depends on does
        /// not change after OnEnable.
        /// </summary>
        private void UpdateCollectionPercentages()
        {
            CurrentCollectionPercentage = GetCollectionPercentage();
            CurrentCollectionPercentageFloor = GetCollectionPercentageFloor();
        }
    }
}
