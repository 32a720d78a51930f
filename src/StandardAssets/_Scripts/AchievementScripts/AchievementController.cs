/*
 * Registers every achievement definition by id, mirrors its unlocked state from global save data,
 * and grants achievements after checking each one's difficulty and restriction conditions. A grant
 * is recorded locally and saved, and it is pushed to Steam through a retrying coroutine when Steam
 * is running; Temple of Kings dungeon grants also trigger a check for the full-temple achievement.
 * The controller also keeps per-fight state for challenge achievements: a damage-control id that
 * any hit clears, and a set of counters and flags that are reset around an activated battle and
 * judged by endActivatedAchievementBattle. AchievementRestrictiveConstants and Achievement supply
 * the save keys and the per-achievement checks that achieve relies on.
 */
using System.Collections.Generic;
using MoreMountains.CorgiEngine;
using MoreMountains.Tools;
using Steamworks;
using UnityEngine;

namespace Scripts.Controller.AchievementControllers
{
    public class AchievementController : MonoBehaviour
    {
        /// <summary>
        /// Keyed by achievement id and filled in OnEnable from the AchievementConstants lists.
        /// </summary>
        private Dictionary<string, Achievement> _achievements = new Dictionary<string, Achievement>();

        //Damage Control
        private string damageControl = "";
        /// <summary>
        /// The per-battle flags and counters below are set by the callback methods during a fight
        /// and cleared by resetActivatedAchievementActivation; the public ones can also be written
        /// directly by other code.
        /// </summary>
        private bool fooledByBeholder;
        private bool AIgotHealed;
        public int eggsSplattered;
        private int swordPuzzlesPlayed;
        /// <summary>
        /// Name of the activated battle in progress; endActivatedAchievementBattle switches on it,
        /// and an empty value matches no case.
        /// </summary>
        private string achievementActivation = "";
        private bool KingCloneGotHealed;
        public bool arrowShot;
        public bool firstTry = true;
        public bool flashedByQueen;

        //Requirements
        private const int EggsSplatteredForAchievement = 15;
        private const int TotalHeartPiecesForAchievement = 18; //Right now there are 18 to get
        private const int AbilityPointsForAchievement = 42; //Right now there are 42 to get
        private const int ChestsOpenedForAchievement = 75; //Right now there are 75 to get
        private const int BeastAbilityPointsForAchievement = 6; //Right now there are 6 to get
		
		/// <summary>
		/// A public static reference to the Achievement (only one can exist at a time)
		/// </summary>
		public static AchievementController Achievements;

		/// <summary>
		/// Sets the static reference and fills the dictionary; Dictionary.Add throws if two lists
		/// share an id, so ids must be unique across every category. Saved state is loaded now only
		/// when a slot is ready.
		/// </summary>
		private void OnEnable()
		{
            Achievements = this;

            foreach (var achievement in AchievementConstants.Game.GameAchievements)
                _achievements.Add(achievement.id, achievement);
            
            foreach (var achievement in AchievementConstants.Lore.LoreAchievements)
                _achievements.Add(achievement.id, achievement);
            
            foreach (var achievement in AchievementConstants.Challenges.ChallengeAchievements)
                _achievements.Add(achievement.id, achievement);
            
            foreach (var achievement in AchievementConstants.Additional.AdditionalAchievements)
                _achievements.Add(achievement.id, achievement);

            foreach (var achievement in AchievementConstants.Beast.BeastAchievementLore)
                _achievements.Add(achievement.id, achievement);

            foreach (var achievement in AchievementConstants.Beast.BeastAchievementsGame)
                _achievements.Add(achievement.id, achievement);
            
            foreach (var achievement in AchievementConstants.Beast.BeastAchievementsTrials)
                _achievements.Add(achievement.id, achievement);
            
            foreach (var achievement in AchievementConstants.Virtuoso.VirtuosoAchievementsGame)
                _achievements.Add(achievement.id, achievement);

            if (ESAsync.Initialized && ESAsync.CurrentSlot > -1)
                LoadVariables();
		}

        /// <summary>
        /// Reads each acquired flag with the global load variant, unlike the slot loads elsewhere;
        /// a failing load is swallowed and leaves that flag as it was.
        /// </summary>
        public void LoadVariables()
        {
            //Check each Achievement for acquired
            foreach (var achievement in _achievements)
                try
                {
                    _achievements[achievement.Key].acquired = ESAsync.LoadGlobal(achievement.Key, false);
                }
                catch (System.Exception)
                {
                }
        }

        /// <summary>
        /// Silently ignores unknown ids and ids whose conditions fail. It does not skip ids that
        /// are already acquired, so a repeat grant saves again and calls into Steam again, though
        /// SteamAchieve starts nothing if Steam already reports the achievement. A Steam exception
        /// is only logged, so the local state stays set.
        /// </summary>
        public void achieve(string id, bool save = true)
        {
            if (!_achievements.ContainsKey(id))
                return;

            if (!_achievements[id].CheckAchivementConditionsAccept())
                return;

            _achievements[id].acquired = true;
            ESAsync.SaveGlobal(id, true);
            
            try
            {
                if (SteamManager.Initialized)
                    SteamAchieve(id);
            }
            catch (System.Exception e)
            {
                Debug.Log(e.Message);
            }

            // Dungeon ids hand saving to checkFullTKAchievement, which may grant the full-temple
            // achievement and then saves when save is true; other ids save directly when save is
            // true.
            if (id.StartsWith("TK.dungeon"))
                checkFullTKAchievement(id, save);
            else if (save)
                ESAsync.SaveGame(false);
        }

        public bool isAchievementAcquired(string id)
        {
            return _achievements.ContainsKey(id) && _achievements[id].acquired;
        }

        /// <summary>
        /// Requires all ten ids, TK.dungeon1 through TK.dungeon10, to be acquired. The early return
        /// for non-TK ids and for the full-temple id keeps a call for that id from running the scan
        /// again. The nested achieve uses the default save=true, so a grant there saves even if
        /// this call passed false.
        /// </summary>
        public void checkFullTKAchievement(string id, bool save = true)
        {
            if (!id.StartsWith("TK") || id.Equals(AchievementConstants.Challenges.FinishTempleOfKings))
                return; 

            var achieved = true;
            for (var i = 1; i <= 10; i++)
                if (!isAchievementAcquired("TK.dungeon" + i))
                    achieved = false;

            if (achieved)
                achieve(AchievementConstants.Challenges.FinishTempleOfKings);

            if (!save) return;
            ESAsync.ForceSaving = true;
            ESAsync.SaveGame(false);
        }

        /// <summary>
        /// Only one damage-control fight is tracked at a time; starting another one replaces the
        /// id.
        /// </summary>
        public void damageControlStartBattle(string id)
        {
            damageControl = id;
        }

        /// <summary>
        /// Grants the id only if no hit has cleared it since the matching start. E.g. start("X"),
        /// no damage, end("X") grants X, while a damageControlGotDamage in between leaves end with
        /// an empty id. The id is cleared either way.
        /// </summary>
        public void damageControlEndBattle(string id)
        {
            if (damageControl.Equals(id))
                achieve(id);
            damageControl = "";
        }

        public void damageControlGotDamage()
        {
            damageControl = "";
        }

        /// <summary>
        /// Resets all per-battle counters and flags before the fight, so values from earlier play
        /// do not carry into this one.
        /// </summary>
        public void startActivatedAchievementBattle(string activation)
        {
            achievementActivation = activation;
            resetActivatedAchievementActivation();
        }

        /// <summary>
        /// Only the case matching the current activation is judged, and the other flags are
        /// ignored. Counters and the activation are cleared afterwards, so a second end call grants
        /// nothing.
        /// </summary>
        public void endActivatedAchievementBattle()
        {
            switch (achievementActivation)
            {
                case "WormorokEggs":
                    if ((eggsSplattered >= EggsSplatteredForAchievement))
                        achieve(AchievementConstants.Challenges.DefeatWormorokAfterCatching25Eggs);
                    break;
                case "AINoHeal":
                    if ((!AIgotHealed))
                        achieve(AchievementConstants.Challenges.DefeatAIWithoutAllowingItToHeal);
                    break;
                case "BeholderNoFool":
                    if ((!fooledByBeholder))
                        achieve(AchievementConstants.Challenges.DefeatBeholderWithoutFoolingYou);
                    break;
                case "SwordNoFail":
                    // The sword challenge needs exactly five puzzle rounds; any other count,
                    // higher or lower, fails it.
                    if ((swordPuzzlesPlayed == 5))
                        achieve(AchievementConstants.Challenges.DefeatSwordWithoutFailingAtPuzzle);
                    break;
                case "DevourerWestNoArrow":
                    if ((!arrowShot))
                        achieve(AchievementConstants.Challenges.DefeatDevourerWestWithoutArrows);
                    break;
                case "KingCloneNoHeal":
                    if ((!KingCloneGotHealed))
                        achieve(AchievementConstants.Challenges.DefeatKingCloneWithoutAllowingHimToHeal);
                    break;
                case "ChaosFirstTry":
                    // firstTry starts true after a reset and only fails this check if other code
                    // sets it to false.
                    if ((firstTry))
                        achieve(AchievementConstants.Challenges.FleeChaosAtFirstTry);
                    break;
                case "QueenNoFlash":
                    if ((!flashedByQueen))
                        achieve(AchievementConstants.Challenges.DefeatQueenWithoutFailAtFullLight);
                    break;
            }

            resetActivatedAchievementActivation();
            achievementActivation = "";
        }

        /// <summary>
        /// The defaults mean no challenge has been broken yet: every flag is false except firstTry,
        /// which is true, and both counters are zero.
        /// </summary>
        private void resetActivatedAchievementActivation()
        {
            fooledByBeholder = false;
            swordPuzzlesPlayed = 0;
            AIgotHealed = false;
            eggsSplattered = 0;
            arrowShot = false;
            KingCloneGotHealed = false;
            firstTry = true;
            flashedByQueen = false;
        }

        public void gotFlashedByQueen()
        {
            this.flashedByQueen = true;
        }

        public void gotFooledByBeholder()
        {
            fooledByBeholder = true;
        }

        public void puzzlePlayed()
        {
            swordPuzzlesPlayed++;
        }

        public void allowedAIHealItself()
        {
            AIgotHealed = true;
        }

        public void splatteredEgg()
        {
            eggsSplattered++;
        }

        public void KingCloneHeal()
        {
            KingCloneGotHealed = true;
        }

        public void CheckHeartPiecesAchievement(int current)
        {
            if (current >= TotalHeartPiecesForAchievement)
                achieve(AchievementConstants.Game.GetAllHeartPieces);
        }

        /// <summary>
        /// points includes the beast skill points, which are subtracted first; e.g. 48 points with
        /// 6 beast points saved in the slot gives 42 and grants both achievements.
        /// </summary>
        public void CheckAbilityPoints(int points)
        {
            var beastAbilityPoints = ESAsync.Load("Progress.BeastSkillPoints", 0);
            if (beastAbilityPoints >= BeastAbilityPointsForAchievement)
                achieve(AchievementConstants.Beast.AllSkillPoints);

            if (points - beastAbilityPoints >= AbilityPointsForAchievement)
                achieve(AchievementConstants.Game.AllSkillPoints);
        }

        public void CheckOpenedChests(int totalChestsOpened)
        {
            if (totalChestsOpened >= ChestsOpenedForAchievement)
                achieve(AchievementConstants.Game.Get75Chests);
        }

        public void CheckBronzeAllMedals(int bronzeMedals)
        {
        }

        public void CheckPlatinumSingleMedal(int platinumMedal)
        {
        }

        public void CheckPlatinumAllMedals(int platinumMedals)
        {
        }
        
        /// <summary>
        /// Receives the out value of each GetAchievement call; C# requires the out argument to be
        /// assigned, so every call overwrites its initial true.
        /// </summary>
        private bool _achieved = true;
 
        /// <summary>
        /// Ignores GetAchievement's success result and reports only the out flag.
        /// </summary>
        public bool SteamHasAchievement(string achievement) {
            SteamUserStats.GetAchievement(achievement, out _achieved);
            return _achieved;
        }
        
        /// <summary>
        /// Starts the retry coroutine on the GameManager rather than on this component, so it keeps
        /// running if this controller is disabled; nothing starts when Steam already reports the
        /// achievement.
        /// </summary>
        public void SteamAchieve(string achievementId)
        {
            if(!SteamHasAchievement(achievementId))
            {
                PersistentSingleton<GameManager>.Instance.StartCoroutine(SetAchiCoroutine(achievementId));
            }
        }
        
        /// <summary>
        /// Every pass sets the achievement if Steam lacks it and then calls StoreStats, or only
        /// calls StoreStats if Steam already has it, repeating until StoreStats returns true. If
        /// SetAchievement fails, callback stays false and the pass is retried. The 15-second wait
        /// comes before the loop test, so even a first-pass success ends 15 seconds later.
        /// </summary>
        private System.Collections.IEnumerator SetAchiCoroutine(string achievementId)
         {
            bool callback = false;
            do {
                
                if(!SteamHasAchievement(achievementId) && SteamUserStats.SetAchievement(achievementId)) {
                    callback = SteamUserStats.StoreStats();
                } else if(SteamHasAchievement(achievementId)) {
                    callback = SteamUserStats.StoreStats();
                }
                yield return new WaitForSeconds(15);
                
            } while(!callback);
        }
    }

    /// <summary>
    /// Save keys for the Easy-mode restrictions. Achievement reads each one with a default of true,
    /// so a restriction counts as kept until some code saves false, as MobsCollectionController
    /// does for the collection key.
    /// </summary>
    public static class AchievementRestrictiveConstants
    {
        public static readonly string NeverKillBossOnEasyMode = "UniqueCondition.NeverKillBossOnEasyMode";
        public static readonly string NeverPickItemGlassOnEasyMode = "UniqueCondition.NeverPickItemGlassOnEasyMode";
        public static readonly string NeverPickSkillPointOnEasyMode = "UniqueCondition.NeverPickSkillPointOnEasyMode";
        public static readonly string NeverPickGemOnEasyMode = "UniqueCondition.NeverPickGemOnEasyMode";
        public static readonly string NeverPickHealthOnEasyMode = "UniqueCondition.NeverPickHealthOnEasyMode";
        public static readonly string NeverFinishQuestOnEasyMode = "UniqueCondition.NeverFinishQuestOnEasyMode";
        public static readonly string NeverFinishCollectionOnEasyMode = "UniqueCondition.NeverFinishCollectionOnEasyMode";
    }

    /// <summary>
    /// One achievement definition plus its runtime acquired flag; the platform ids are only stored,
    /// and nothing here reads them.
    /// </summary>
    public class Achievement
    {
        public string category;
        public string id;

        public string title;
        public readonly Difficulty DifficultyAccept;
        public readonly UniqueCondition UniqueConditionAccept;
        public int ps5Id;
        public bool acquired;
        public int xboxId;

        public Achievement(string category, string id, string title, int ps5Id, int xboxId, 
            Difficulty difficultyAccept = Difficulty.Normal,
            UniqueCondition uniqueConditionAccept = UniqueCondition.None)
        {
            this.category = category;
            this.id = id;
            this.title = title;
            this.ps5Id = ps5Id;
            this.xboxId = xboxId;
            this.acquired = false;
            DifficultyAccept = difficultyAccept;
            UniqueConditionAccept = uniqueConditionAccept;
        }

        public bool CheckAchivementConditionsAccept()
        {
            return CheckAchivementDifficultyAccept() && CheckAchivementUniqueConditionAccept();
        }
        
        /// <summary>
        /// Compares the enums' underlying values, so acceptance depends on the declared order of
        /// Difficulty: the current difficulty must be at or above DifficultyAccept, which defaults
        /// to Normal.
        /// </summary>
        private bool CheckAchivementDifficultyAccept()
        {
            return (int) PersistentSingleton<GameManager>.Instance._difficulty >=
                   (int) DifficultyAccept;
        }
        
        /// <summary>
        /// Restriction keys that were never saved load as true and pass; a UniqueCondition value
        /// with no case returns false and blocks the grant.
        /// </summary>
        private bool CheckAchivementUniqueConditionAccept()
        {
            switch (UniqueConditionAccept)
            {
                case UniqueCondition.None:
                    return true;
                case UniqueCondition.NeverKillBossOnEasyModeRequired:
                    return ESAsync.Load(AchievementRestrictiveConstants.NeverKillBossOnEasyMode, true);
                case UniqueCondition.NeverPickItemGlassOnEasyModeRequired:
                    return ESAsync.Load(AchievementRestrictiveConstants.NeverPickItemGlassOnEasyMode, true);
                case UniqueCondition.NeverPickSkillPointOnEasyModeRequired:
                    return ESAsync.Load(AchievementRestrictiveConstants.NeverPickSkillPointOnEasyMode, true);
                case UniqueCondition.NeverPickGemOnEasyModeRequired:
                    return ESAsync.Load(AchievementRestrictiveConstants.NeverPickGemOnEasyMode, true);
                case UniqueCondition.NeverPickHealthOnEasyModeRequired:
                    return ESAsync.Load(AchievementRestrictiveConstants.NeverPickHealthOnEasyMode, true);
                case UniqueCondition.NeverFinishQuestOnEasyModeRequired:
                    return ESAsync.Load(AchievementRestrictiveConstants.NeverFinishQuestOnEasyMode, true);
                case UniqueCondition.NeverFinishCollectionOnEasyModeRequired:
                    return ESAsync.Load(AchievementRestrictiveConstants.NeverFinishCollectionOnEasyMode, true);
                default:
                    return false;
            }
        }
    }
}
