/*
 * Builds the fixed table of achievements as static arrays, one nested static class per category,
 * and exposes selected entries' id strings as named static fields. Each named field is filled by
 * reading a fixed position of its class's array during type initialization. The order of entries
 * in an array is therefore part of its contract with those fields. Static field initializers run
 * in textual order, which is why every array is declared above the fields that index it. Each
 * nested class initializes on its own, at latest when one of its static fields is first read.
 */
using MoreMountains.CorgiEngine;

namespace Scripts.Controller.AchievementControllers
{
    /// <summary>
    /// Class with the definition of all the achievements
    /// </summary>
    public static class AchievementConstants
    {
        /// <summary>
        /// Class with all the achievements of the Game category
        /// </summary>
        public static class Game
        {
            /// <summary>
            /// Passed as the first argument of every entry below, so all Game entries share this
            /// category, including the ones whose id starts with another prefix such as LORE or
            /// SECRET.
            /// </summary>
            private const string Category = "Game";
            /// <summary>
            /// Entries keep the order written, from GAME.finishtutorial at index 0 to GAME.shrine
            /// at index 17, and the fields below read indices 0 through 17. Inserting an entry
            /// anywhere but the end shifts every later field onto a different id. The array
            /// reference is readonly but its slots are not. The fields copy each id once during
            /// initialization, so replacing a slot later leaves them unchanged.
            /// </summary>
            public static readonly Achievement[] GameAchievements =
            {
                new Achievement(Category, "GAME.finishtutorial", "You are prepared!", 1, 1),
                new Achievement(Category, "GAME.die1000times", "Immortality is insufferable", 2, 2),
                new Achievement(Category, "GAME.heal1000times", "Doctor in tha house", 3, 3),
                new Achievement(Category, "SECRET.complete", "Lord of the Crystals", -1,54),
                new Achievement(Category, "LORE.points", "Tourist info point", 36,67),
                new Achievement(Category, "GAME.chests", "My preciousss!", -1,66),
                new Achievement(Category, "GAME.allskillpoints", "Well gifted", 34, 73),
                new Achievement(Category, "GAME.chronicler", "Verbiage", -1,68),
                new Achievement(Category, "GAME.allweapons", "Guns, lots of guns", 31,69),
                new Achievement(Category, "GAME.allabilities", "Do a barrel roll", 32,70),
                new Achievement(Category, "GAME.allgems", "Infinite gems", 33,71),
                new Achievement(Category, "GAME.level20", "Your are an adult now", -1,72),
                new Achievement(Category, "GAME.fastrun", "Let's do it quickly", -1,74, Difficulty.Normal, UniqueCondition.NeverKillBossOnEasyModeRequired),
                new Achievement(Category, "GAME.asnur", "Kwik-e-mart", -1,75),
                new Achievement(Category, "GAME.allhearts", "Take another little piece of my heart", 35,76),
                new Achievement(Category, "GAME.recoversoul", "My soul is in good hands", -1,77),
                new Achievement(Category, "GAME.piano", "Play it again, Sam", -1,78),
                new Achievement(Category, "GAME.shrine", "It's a long way to the top", -1,65)
            };
            
            /// <summary>
            /// Reads GameAchievements, so this field and every one below needs the array
            /// initializer above to have run first; placed above it, the array would still be null
            /// and the type initializer would throw.
            /// </summary>
            public static readonly string FinishTutorial = GameAchievements[0].id;
            /// <summary>
            /// Index 1 resolves to GAME.die1000times.
            /// </summary>
            public static readonly string Die1000Times = GameAchievements[1].id;
            /// <summary>
            /// Index 2 resolves to GAME.heal1000times.
            /// </summary>
            public static readonly string Heal1000Times = GameAchievements[2].id;
            /// <summary>
            /// Index 3 resolves to SECRET.complete, so code that matches on id text sees
            /// SECRET.complete, not a name built from this field.
            /// </summary>
            public static readonly string CompleteStainedGlass = GameAchievements[3].id;
            /// <summary>
            /// Index 4 resolves to LORE.points, even though the entry is built with the Game
            /// category.
            /// </summary>
            public static readonly string ReadAllLorePoints = GameAchievements[4].id;
            /// <summary>
            /// Index 5 resolves to GAME.chests.
            /// </summary>
            public static readonly string Get75Chests = GameAchievements[5].id;
            /// <summary>
            /// Index 6 resolves to GAME.allskillpoints; Beast has a field of the same name that
            /// resolves to GAME.beastAllSkillPoints.
            /// </summary>
            public static readonly string AllSkillPoints = GameAchievements[6].id;
            /// <summary>
            /// Index 7 resolves to GAME.chronicler.
            /// </summary>
            public static readonly string ListenToChronicler = GameAchievements[7].id;
            public static readonly string GetAllWeapons = GameAchievements[8].id;
            public static readonly string GetAllAbilities = GameAchievements[9].id;
            public static readonly string GetAllGems = GameAchievements[10].id;
            /// <summary>
            /// Index 11 resolves to GAME.level20.
            /// </summary>
            public static readonly string LevelUpTo20 = GameAchievements[11].id;
            /// <summary>
            /// Index 12 is GAME.fastrun, the only Game entry built with a Difficulty and a
            /// UniqueCondition argument in addition to the two integers.
            /// </summary>
            public static readonly string DoAFastRunBaby = GameAchievements[12].id;
            /// <summary>
            /// Index 13 resolves to GAME.asnur; Beast has a field of the same name that resolves to
            /// GAME.beastAsnur, so the enclosing class decides which id a reference means.
            /// </summary>
            public static readonly string AsnurOutOfStock = GameAchievements[13].id;
            public static readonly string GetAllHeartPieces = GameAchievements[14].id;
            public static readonly string RecoverSoulFromGuardian = GameAchievements[15].id;
            public static readonly string PlayThePiano = GameAchievements[16].id;
            /// <summary>
            /// Index 17 is the last entry, so an achievement appended to the array needs its own
            /// field reading index 18 to be reachable by name.
            /// </summary>
            public static readonly string OpenShrine = GameAchievements[17].id;
        }
        /// <summary>
        /// Class with all the achievements of the Lore category
        /// </summary>
        public static class Lore
        {
            /// <summary>
            /// Shared by every Lore entry as its category argument.
            /// </summary>
            private const string Category = "Lore";
            /// <summary>
            /// Entries are not sorted by their integer arguments: LORE.heroesrest and
            /// LORE.ascensioncave sit at indices 13 and 14, after LORE.endofhistory, and the fields
            /// read them at those positions. LORE.finishallquests at index 1 is the only Lore entry
            /// that passes a Difficulty and a UniqueCondition.
            /// </summary>
            public static readonly Achievement[] LoreAchievements =
            {
                new Achievement(Category, "LORE.finishcollection", "Gotta obtain them all", 4, 4),
                new Achievement(Category, "LORE.finishallquests", "Erudite", 5, 5, Difficulty.Normal, UniqueCondition.NeverFinishQuestOnEasyModeRequired),
                new Achievement(Category, "LORE.escapefromwotf", "I dont like this place", 6, 6),
                new Achievement(Category, "LORE.climblighttower", "Vertiginous", 9, 9),
                new Achievement(Category, "LORE.finishcradle", "A loose wire", 11, 10),
                new Achievement(Category, "LORE.finishforge", "Extinct the fires", 12, 11),
                new Achievement(Category, "LORE.escapefromwotfagain", "I was here before", 13, 12),
                new Achievement(Category, "LORE.visitoracle", "Know thyself", 15, 13),
                new Achievement(Category, "LORE.finishuf", "Just pull the plug out", 16, 14),
                new Achievement(Category, "LORE.finishabyss", "Doppleganger", 17, 15),
                new Achievement(Category, "LORE.escapefromchaos", "Run, you fools!", 18, 16),
                new Achievement(Category, "LORE.gettothepalace", "Stairway to heaven", 19, 17),
                new Achievement(Category, "LORE.endofhistory", "Hail to the King!", 20, 18),
                new Achievement(Category, "LORE.heroesrest", "Rest in peace", 7,7),
                new Achievement(Category, "LORE.ascensioncave", "Alone in the dark", 10,8)
            };
            
            /// <summary>
            /// Index 0 resolves to LORE.finishcollection; Beast's FinishCollection resolves to a
            /// different id, LORE.beastFinishCollection.
            /// </summary>
            public static readonly string FinishCollection = LoreAchievements[0].id;
            /// <summary>
            /// Index 1 resolves to LORE.finishallquests, the entry carrying the extra difficulty
            /// and condition arguments.
            /// </summary>
            public static readonly string FinishAllQuests = LoreAchievements[1].id;
            /// <summary>
            /// Index 2 resolves to LORE.escapefromwotf.
            /// </summary>
            public static readonly string EscapeFromWasteland = LoreAchievements[2].id;
            public static readonly string ClimbLightTower = LoreAchievements[3].id;
            public static readonly string FinishCradle = LoreAchievements[4].id;
            public static readonly string FinishForge = LoreAchievements[5].id;
            /// <summary>
            /// Index 6 resolves to LORE.escapefromwotfagain.
            /// </summary>
            public static readonly string EscapeFromWastelandAgain = LoreAchievements[6].id;
            public static readonly string VisitOracle = LoreAchievements[7].id;
            /// <summary>
            /// Index 8 resolves to LORE.finishuf.
            /// </summary>
            public static readonly string FinishUndergroundFortress = LoreAchievements[8].id;
            public static readonly string FinishTheAbyss = LoreAchievements[9].id;
            public static readonly string EscapeFromChaos = LoreAchievements[10].id;
            public static readonly string GetToThePalace = LoreAchievements[11].id;
            /// <summary>
            /// Index 12 resolves to LORE.endofhistory.
            /// </summary>
            public static readonly string FinishFinalBoss = LoreAchievements[12].id;
            /// <summary>
            /// Indices 13 and 14 are the two entries placed after LORE.endofhistory, so indices 0
            /// to 12 keep the same ids as the entries before them.
            /// </summary>
            public static readonly string FinishHeroesRest = LoreAchievements[13].id;
            public static readonly string AscensionCave = LoreAchievements[14].id;
        }
        /// <summary>
        /// Class with all the achievements of the Additional Content category
        /// </summary>
        public static class Additional
        {
            /// <summary>
            /// The category text is AdditionalContent, not the class name Additional.
            /// </summary>
            private const string Category = "AdditionalContent";
            /// <summary>
            /// Every entry here passes Difficulty.Normal explicitly and no UniqueCondition.
            /// </summary>
            public static readonly Achievement[] AdditionalAchievements =
            {
                new Achievement(Category, "IS.beholder", "Eye of the beholder", 14,55,Difficulty.Normal),
                new Achievement(Category, "HR.slime", "Sticky fingers", 8,56,Difficulty.Normal),
                new Achievement(Category, "AC.arena", "Arena grand master",-1,53,Difficulty.Normal),
                new Achievement(Category, "EW.wiseman.find10times", "Gotcha!", -1, 19, Difficulty.Normal)
            };
            
            /// <summary>
            /// Index 0 resolves to IS.beholder.
            /// </summary>
            public static readonly string DefeatBeholder = AdditionalAchievements[0].id;
            /// <summary>
            /// Index 1 resolves to HR.slime.
            /// </summary>
            public static readonly string DefeatSlime = AdditionalAchievements[1].id;
            /// <summary>
            /// Index 2 resolves to AC.arena.
            /// </summary>
            public static readonly string GoblinArena = AdditionalAchievements[2].id;
            /// <summary>
            /// Index 3 resolves to EW.wiseman.find10times, the last of the four entries.
            /// </summary>
            public static readonly string FindWiseman10Times = AdditionalAchievements[3].id;
        }
        /// <summary>
        /// Class with all the achievements of the Challenge category
        /// </summary>
        public static class Challenges
        {
            /// <summary>
            /// Shared by every Challenges entry as its category argument.
            /// </summary>
            private const string Category = "Challenges";
            /// <summary>
            /// Holds 42 entries, each passing Difficulty.Normal. The fields below read indices 0
            /// through 41, each once and in array order. EW.wiseman.nodamage at index 21 is the
            /// only entry here with -1 for both integer arguments.
            /// </summary>
            public static readonly Achievement[] ChallengeAchievements =
            {
                new Achievement(Category, "TK.finish", "Temple of the kings",-1,21,Difficulty.Normal),
                new Achievement(Category, "TK.dungeon1", "This is just the beginning",21,22,Difficulty.Normal),
                new Achievement(Category, "TK.dungeon2", "Easy and fast",22,23,Difficulty.Normal),
                new Achievement(Category, "TK.dungeon3", "My skill is overwhelming",23,24,Difficulty.Normal),
                new Achievement(Category, "TK.dungeon4", "It seems it gets more complicated",24,25,Difficulty.Normal),
                new Achievement(Category, "TK.dungeon5", "I've already been through worse situations",25,26,Difficulty.Normal),
                new Achievement(Category, "TK.dungeon6", "Oh wait, maybe it is not so easy",26,27,Difficulty.Normal),
                new Achievement(Category, "TK.dungeon7", "I am starting to suffer",27,28,Difficulty.Normal),
                new Achievement(Category, "TK.dungeon8", "I can't hold even my own soul",28,29,Difficulty.Normal),
                new Achievement(Category, "TK.dungeon9", "Too much stress",29,30,Difficulty.Normal),
                new Achievement(Category, "TK.dungeon10", "It costs me my marriage",30,31,Difficulty.Normal),
                new Achievement(Category, "WF.devourer.nodamage", "Devourer devoured",-1,32,Difficulty.Normal),
                new Achievement(Category, "HR.slime.nodamage", "Slippery floor",-1,34,Difficulty.Normal),
                new Achievement(Category, "HR.garibaldi.nodamage", "Say my name",-1,35,Difficulty.Normal),
                new Achievement(Category, "LT.sword.nodamage", "Blunt blade",-1,36,Difficulty.Normal),
                new Achievement(Category, "MA.emperor.nodamage", "You might be a emperor, but I am the king",-1,37,Difficulty.Normal),
                new Achievement(Category, "TF.phoenix.nodamage", "Fire inmune",-1,38,Difficulty.Normal),
                new Achievement(Category, "AC.wormorok.nodamage", "It was a mere maggot",-1,39,Difficulty.Normal),
                new Achievement(Category, "CL.robot.nodamage", "Better dedicate yourself to bending girders",-1,40,Difficulty.Normal),
                new Achievement(Category, "IS.beholder.nodamage", "I keep an eye on you",-1,41,Difficulty.Normal),
                new Achievement(Category, "UF.AI.nodamage", "Null Pointer Exception",-1,42,Difficulty.Normal),
                new Achievement(Category, "EW.wiseman.nodamage", "You were not so wise",-1,-1,Difficulty.Normal),
                new Achievement(Category, "AB.kingclone.nodamage", "I know you too much",-1,43,Difficulty.Normal),
                new Achievement(Category, "CO.chaos.nodamage", "In less than 12 parsecs",-1,44,Difficulty.Normal),
                new Achievement(Category, "RS.general.nodamage", "I am the real ninja",-1,45,Difficulty.Normal),
                new Achievement(Category, "AP.queen.nodamage", "The show must go on",-1,46,Difficulty.Normal),
                new Achievement(Category, "AC.wormorok.25eggs", "There is omelette for dinner",-1,47,Difficulty.Normal),
                new Achievement(Category, "TF.phoenix.noteleport", "Stay still!",-1,48,Difficulty.Normal),
                new Achievement(Category, "CL.robot.nodoublejump", "The sky is far away",-1,49,Difficulty.Normal),
                new Achievement(Category, "MA.finish", "Exhume",-1,20,Difficulty.Normal),
                new Achievement(Category, "UF.AI.nohealing", "Tinker",-1,50,Difficulty.Normal),
                new Achievement(Category, "IS.beholder.nofool", "Perspicacious", -1, 51, Difficulty.Normal),
                new Achievement(Category, "LT.sword.nopuzzlefail", "Ace of spades", -1, 52, Difficulty.Normal),
                new Achievement(Category, "WF.devourer.west.nodamage", "Just a black puddle left", -1, 33, Difficulty.Normal),
                new Achievement(Category, "UF.AI.advanced", "Out of batteries", -1, 57, Difficulty.Normal),
                new Achievement(Category, "CL.robot.advanced", "Unbreakable", -1, 58, Difficulty.Normal),
                new Achievement(Category, "HR.garibaldi.noarrow", "My sword is enough", -1, 59, Difficulty.Normal),
                new Achievement(Category, "WF.devourer.30min", "Roadrunner", -1, 60, Difficulty.Normal),
                new Achievement(Category, "WF.devourer.west.noarrow", "My sword drips goo", -1, 61, Difficulty.Normal),
                new Achievement(Category, "AB.kingclone.noheal", "Force of will", -1, 62, Difficulty.Normal),
                new Achievement(Category, "CO.chaos.1sttry", "Never used my reset button", -1, 63, Difficulty.Normal),
                new Achievement(Category, "AP.queen.fulllight", "Hole in one", -1, 64, Difficulty.Normal)
            };
            
            /// <summary>
            /// Index 0 is TK.finish, and indices 1 to 10 hold TK.dungeon1 to TK.dungeon10, so
            /// dungeon n sits at index n; for example, index 7 is TK.dungeon7.
            /// </summary>
            public static readonly string FinishTempleOfKings = ChallengeAchievements[0].id;
            public static readonly string FinishTempleOfKingsDungeon1 = ChallengeAchievements[1].id;
            public static readonly string FinishTempleOfKingsDungeon2 = ChallengeAchievements[2].id;
            public static readonly string FinishTempleOfKingsDungeon3 = ChallengeAchievements[3].id;
            public static readonly string FinishTempleOfKingsDungeon4 = ChallengeAchievements[4].id;
            public static readonly string FinishTempleOfKingsDungeon5 = ChallengeAchievements[5].id;
            public static readonly string FinishTempleOfKingsDungeon6 = ChallengeAchievements[6].id;
            public static readonly string FinishTempleOfKingsDungeon7 = ChallengeAchievements[7].id;
            public static readonly string FinishTempleOfKingsDungeon8 = ChallengeAchievements[8].id;
            public static readonly string FinishTempleOfKingsDungeon9 = ChallengeAchievements[9].id;
            public static readonly string FinishTempleOfKingsDungeon10 = ChallengeAchievements[10].id;
            /// <summary>
            /// Index 11 resolves to WF.devourer.nodamage; the west variant
            /// WF.devourer.west.nodamage is much later, at index 33.
            /// </summary>
            public static readonly string DefeatDevourerWithoutDamage = ChallengeAchievements[11].id;
            public static readonly string DefeatSlimeWithoutDamage = ChallengeAchievements[12].id;
            public static readonly string DefeatGaribaldiWithoutDamage = ChallengeAchievements[13].id;
            public static readonly string DefeatSwordWithoutDamage = ChallengeAchievements[14].id;
            public static readonly string DefeatEmperorWithoutDamage = ChallengeAchievements[15].id;
            public static readonly string DefeatPhoenixWithoutDamage = ChallengeAchievements[16].id;
            public static readonly string DefeatWormorokWithoutDamage = ChallengeAchievements[17].id;
            public static readonly string DefeatRobotWithoutDamage = ChallengeAchievements[18].id;
            public static readonly string DefeatBeholderWithoutDamage = ChallengeAchievements[19].id;
            public static readonly string DefeatAIWithoutDamage = ChallengeAchievements[20].id;
            /// <summary>
            /// Index 21 resolves to EW.wiseman.nodamage, the entry with both integers set to -1.
            /// </summary>
            public static readonly string DefeatWisemanWithoutDamage = ChallengeAchievements[21].id;
            public static readonly string DefeatKingCloneWithoutDamage = ChallengeAchievements[22].id;
            public static readonly string DefeatChaosWithoutDamage = ChallengeAchievements[23].id;
            public static readonly string DefeatGeneralWithoutDamage = ChallengeAchievements[24].id;
            public static readonly string DefeatQueenWithoutDamage = ChallengeAchievements[25].id;
            /// <summary>
            /// Index 26 resolves to AC.wormorok.25eggs, the first of the entries after the
            /// no-damage run of indices 11 to 25.
            /// </summary>
            public static readonly string DefeatWormorokAfterCatching25Eggs = ChallengeAchievements[26].id;
            public static readonly string DefeatPhoenixWithoutTeleportArrow = ChallengeAchievements[27].id;
            public static readonly string DefeatRobotWithoutDoubleJump = ChallengeAchievements[28].id;
            /// <summary>
            /// Index 29 resolves to MA.finish, which sits among the boss entries rather than next
            /// to TK.finish.
            /// </summary>
            public static readonly string FinishMausoleum = ChallengeAchievements[29].id;
            public static readonly string DefeatAIWithoutAllowingItToHeal = ChallengeAchievements[30].id;
            public static readonly string DefeatBeholderWithoutFoolingYou = ChallengeAchievements[31].id;
            public static readonly string DefeatSwordWithoutFailingAtPuzzle = ChallengeAchievements[32].id;
            /// <summary>
            /// Index 33 resolves to WF.devourer.west.nodamage.
            /// </summary>
            public static readonly string DefeatDevourerWestWithoutDamage = ChallengeAchievements[33].id;
            /// <summary>
            /// Index 34 resolves to UF.AI.advanced.
            /// </summary>
            public static readonly string DefeadAdvancedAI = ChallengeAchievements[34].id;
            public static readonly string DefeatAdvancedRobot = ChallengeAchievements[35].id;
            public static readonly string DefeatGaribaldiWithoutArrows = ChallengeAchievements[36].id;
            /// <summary>
            /// Index 37 resolves to WF.devourer.30min.
            /// </summary>
            public static readonly string DefeatDevourerInLessThan30Min = ChallengeAchievements[37].id;
            public static readonly string DefeatDevourerWestWithoutArrows = ChallengeAchievements[38].id;
            public static readonly string DefeatKingCloneWithoutAllowingHimToHeal = ChallengeAchievements[39].id;
            public static readonly string FleeChaosAtFirstTry = ChallengeAchievements[40].id;
            /// <summary>
            /// Index 41, AP.queen.fulllight, is the last entry, so appending a challenge means
            /// adding a field that reads index 42.
            /// </summary>
            public static readonly string DefeatQueenWithoutFailAtFullLight = ChallengeAchievements[41].id;
        }
        
        /// <summary>
        /// Class with the achievements of the Beast
        /// </summary>
        public static class Beast
        {
            /// <summary>
            /// One category string is shared by all three Beast arrays, so the category alone does
            /// not tell which array an entry came from.
            /// </summary>
            private const string Category = "Beast";
            /// <summary>
            /// GAME.beastAllGems at index 1 is the only entry here that passes a Difficulty and a
            /// UniqueCondition. GAME.beastAsnur at index 2 passes -1 for both integers.
            /// </summary>
            public static readonly Achievement[] BeastAchievementsGame =
            {
                new Achievement(Category, "GAME.beastAllSkillPoints", "Well gifted (DLC)", 38,81),
                new Achievement(Category, "GAME.beastAllGems", "Infinite gems (DLC)", 46,82, Difficulty.Normal, UniqueCondition.NeverPickGemOnEasyModeRequired),
                new Achievement(Category, "GAME.beastAsnur", "Kwik-e-mart (DLC)", -1, -1),
                new Achievement(Category, "GAME.allScorePlayed", "Master of Ceremonies (DLC)", 43,86)
            };
            /// <summary>
            /// These fields sit right after the array they read and before the next array. Each
            /// Beast array must stay above its own fields for them to initialize.
            /// </summary>
            public static readonly string AllSkillPoints = BeastAchievementsGame[0].id;
            /// <summary>
            /// Index 1 resolves to GAME.beastAllGems.
            /// </summary>
            public static readonly string GetAllGems = BeastAchievementsGame[1].id;
            /// <summary>
            /// Same name as Game.AsnurOutOfStock, but resolves to GAME.beastAsnur.
            /// </summary>
            public static readonly string AsnurOutOfStock = BeastAchievementsGame[2].id;
            /// <summary>
            /// Index 3 resolves to GAME.allScorePlayed.
            /// </summary>
            public static readonly string AllScorePlayed = BeastAchievementsGame[3].id;
            /// <summary>
            /// Entries are not ordered by their second integer (80, 79, 84, 85, 83), and the fields
            /// below read by position. LORE.finishGari3 is the only entry here that passes
            /// Difficulty.Normal.
            /// </summary>
            public static readonly Achievement[] BeastAchievementLore =
                                                        {
                                                        new Achievement(Category, "LORE.beastPoints", "Tourist info point (DLC)", 37,80),
                                                        new Achievement(Category, "LORE.beastFinishCollection", "Gotta obtain them all (DLC)", 39, 79),
                                                        new Achievement(Category, "LORE.finishGari2", "I thought I finished you", 41,84),
                                                        new Achievement(Category, "LORE.finishGari3", "Rest in peace forever", 42,85,Difficulty.Normal),
                                                        new Achievement(Category, "LORE.beastFinishAllQuests", "Erudite (DLC)", 40,83)
                                                        };
            /// <summary>
            /// Index 0 resolves to LORE.beastPoints.
            /// </summary>
            public static readonly string ReadAllLorePoints = BeastAchievementLore[0].id;
            public static readonly string FinishCollection = BeastAchievementLore[1].id;
            /// <summary>
            /// Index 2 resolves to LORE.finishGari2 and index 3, on the next field, to
            /// LORE.finishGari3.
            /// </summary>
            public static readonly string FinishGari2 = BeastAchievementLore[2].id;
            public static readonly string FinishGari3 = BeastAchievementLore[3].id;
            /// <summary>
            /// Index 4 resolves to LORE.beastFinishAllQuests, the last entry, even though it is
            /// listed after the two Gari entries.
            /// </summary>
            public static readonly string FinishAllQuests = BeastAchievementLore[4].id;
            
            /// <summary>
            /// Indices 0 to 12 hold TRIALS.Platinum0 to TRIALS.Platinum12, so trial n sits at index
            /// n. Indices 13 and 14 hold the two completion entries. The trailing comma after the
            /// last entry is allowed by C# and adds no element, so the array has 15 entries.
            /// </summary>
            public static readonly Achievement[] BeastAchievementsTrials =
                                                    {
                                                    new Achievement(Category, "TRIALS.Platinum0", "Against the clock I", -1, 89),
                                                    new Achievement(Category, "TRIALS.Platinum1", "Against the clock II", -1, 90),
                                                    new Achievement(Category, "TRIALS.Platinum2", "Against the clock III", -1, 91),
                                                    new Achievement(Category, "TRIALS.Platinum3", "Against the clock IV", -1, 92),
                                                    new Achievement(Category, "TRIALS.Platinum4", "Against the clock V", -1, 93),
                                                    new Achievement(Category, "TRIALS.Platinum5", "Against the clock VI", -1, 94),
                                                    new Achievement(Category, "TRIALS.Platinum6", "Against the clock VII", -1, 95),
                                                    new Achievement(Category, "TRIALS.Platinum7", "Against the clock VIII", -1, 96),
                                                    new Achievement(Category, "TRIALS.Platinum8", "Against the clock IX", -1, 97),
                                                    new Achievement(Category, "TRIALS.Platinum9", "Against the clock X", -1, 98),
                                                    new Achievement(Category, "TRIALS.Platinum10", "Against the clock XI", -1, 99),
                                                    new Achievement(Category, "TRIALS.Platinum11", "Against the clock XII", -1, 100),
                                                    new Achievement(Category, "TRIALS.Platinum12", "Against the clock XIII", -1, 101),
                                                    new Achievement(Category, "TRIALS.AllCompleted", "Take your time (Bronze)", 44,87),
                                                    new Achievement(Category, "TRIALS.AllPlatinumCompleted", "Professional speedrunner (Platinum)", 45,88),
                                                    };
            /// <summary>
            /// Copies the ids at indices 0 to 12 into a separate string array, so MaxTrialMedal[n]
            /// is the id of trial n. For example, MaxTrialMedal[4] is TRIALS.Platinum4, whose
            /// display name is "Against the clock V". An index of 13 or more throws
            /// IndexOutOfRangeException rather than reaching the completion entries. Adding a trial
            /// means inserting it before index 13, which shifts both completion fields, and listing
            /// it here.
            /// </summary>
            public static readonly string[] MaxTrialMedal =
            {
                BeastAchievementsTrials[0].id,BeastAchievementsTrials[1].id,BeastAchievementsTrials[2].id,BeastAchievementsTrials[3].id,BeastAchievementsTrials[4].id,BeastAchievementsTrials[5].id,
                BeastAchievementsTrials[6].id,BeastAchievementsTrials[7].id,BeastAchievementsTrials[8].id,BeastAchievementsTrials[9].id,BeastAchievementsTrials[10].id,BeastAchievementsTrials[11].id,
                BeastAchievementsTrials[12].id
            };

            /// <summary>
            /// Index 13 resolves to TRIALS.AllCompleted; this position holds only while exactly 13
            /// per-trial entries precede it.
            /// </summary>
            public static readonly string AllMinTrialsCompleted = BeastAchievementsTrials[13].id;
            /// <summary>
            /// Index 14 resolves to TRIALS.AllPlatinumCompleted, the last trials entry.
            /// </summary>
            public static readonly string AllMaxTrialsCompleted = BeastAchievementsTrials[14].id;
        }

        /// <summary>
        /// Groups the Virtuoso category; only two of its entries get named fields, and the others
        /// are reachable only through the array, by index or by matching the id.
        /// </summary>
        public static class Virtuoso
        {
            /// <summary>
            /// Shared by every Virtuoso entry as its category argument.
            /// </summary>
            private const string Category = "Virtuoso";
                                    /// <summary>
                                    /// Holds 41 entries, indices 0 to 40. Most pass -1 for both
                                    /// integers; the exceptions are the Twins entries at 13 and 14,
                                    /// the AllBosses entries at 25, 26, 37 and 38, and the two end
                                    /// entries at 39 and 40. Streak entries run in blocks of five:
                                    /// heroic at 15 to 19, heroic hardcore at 20 to 24, mythic at
                                    /// 27 to 31 and mythic hardcore at 32 to 36.
                                    /// </summary>
                                    public static readonly Achievement[] VirtuosoAchievementsGame =
                                                        {
                                                        new Achievement(Category, "GAME.DevourerMythic", "I Will Watch You", -1, -1),
                                                        new Achievement(Category, "GAME.SlimeMythic", "There's a Slime in My Boot", -1, -1),
                                                        new Achievement(Category, "GAME.GaribaldoMythic", "The Last of His Name", -1, -1),
                                                        new Achievement(Category, "GAME.EmperorMythic", "How to Kill an Empire", -1, -1),
                                                        new Achievement(Category, "GAME.SwordMythic", "Size Doesn't Matter", -1, -1),
                                                        new Achievement(Category, "GAME.WormMythic", "Worm Tamer", -1, -1),
                                                        new Achievement(Category, "GAME.PhoenixMythic", "In Danger of Extinction", -1, -1),
                                                        new Achievement(Category, "GAME.RobotMythic", "Edge Runner", -1, -1),
                                                        new Achievement(Category, "GAME.BeholderMythic", "Get in the Flask!", -1, -1),
                                                        new Achievement(Category, "GAME.AIMythic", "Total Reboot", -1, -1),
                                                        new Achievement(Category, "GAME.KingCloneMythic", "My Worst Enemy", -1, -1),
                                                        new Achievement(Category, "GAME.AuroreMythic", "Loyal to the Last", -1, -1),
                                                        new Achievement(Category, "GAME.QueenMythic", "The Will of Chaos", -1, -1),
                                                        new Achievement(Category, "GAME.TwinsHeroic", "Twins", 47, 102),
                                                        new Achievement(Category, "GAME.TwinsMythic", "Twins Twice", 48, 103),
                                                        new Achievement(Category, "GAME.GroupIHeroic", "Heroic Streak I", -1, -1),
                                                        new Achievement(Category, "GAME.GroupIIHeroic", "Heroic Streak II", -1, -1),
                                                        new Achievement(Category, "GAME.GroupIIIHeroic", "Heroic Streak III", -1, -1),
                                                        new Achievement(Category, "GAME.GroupIVHeroic", "Heroic Streak IV", -1, -1),
                                                        new Achievement(Category, "GAME.GroupVHeroic", "Heroic Streak V", -1, -1),
                                                        new Achievement(Category, "GAME.GroupIHeroicHardcore", "Heroic Streak I (Hardcore)", -1, -1),
                                                        new Achievement(Category, "GAME.GroupIIHeroicHardcore", "Heroic Streak II (Hardcore)", -1, -1),
                                                        new Achievement(Category, "GAME.GroupIIIHeroicHardcore", "Heroic Streak III (Hardcore)", -1, -1),
                                                        new Achievement(Category, "GAME.GroupIVHeroicHardcore", "Heroic Streak IV (Hardcore)", -1, -1),
                                                        new Achievement(Category, "GAME.GroupVHeroicHardcore", "Heroic Streak V (Hardcore)", -1, -1),
                                                        new Achievement(Category, "GAME.AllBossesHeroic", "CEO of Slaughter", 49, 104),
                                                        new Achievement(Category, "GAME.AllBossesHeroicHardcore", "CEO of Slaughter (Hardcore)", 50, 105),
                                                        new Achievement(Category, "GAME.GroupIMythic", "Mythic Streak I", -1, -1),
                                                        new Achievement(Category, "GAME.GroupIIMythic", "Mythic Streak II", -1, -1),
                                                        new Achievement(Category, "GAME.GroupIIIMythic", "Mythic Streak III", -1, -1),
                                                        new Achievement(Category, "GAME.GroupIVMythic", "Mythic Streak IV", -1, -1),
                                                        new Achievement(Category, "GAME.GroupVMythic", "Mythic Streak V", -1, -1),
                                                        new Achievement(Category, "GAME.GroupIMythicHardcore", "Mythic Streak I (Hardcore)", -1, -1),
                                                        new Achievement(Category, "GAME.GroupIIMythicHardcore", "Mythic Streak II (Hardcore)", -1, -1),
                                                        new Achievement(Category, "GAME.GroupIIIMythicHardcore", "Mythic Streak III (Hardcore)", -1, -1),
                                                        new Achievement(Category, "GAME.GroupIVMythicHardcore", "Mythic Streak IV (Hardcore)", -1, -1),
                                                        new Achievement(Category, "GAME.GroupVMythicHardcore", "Mythic Streak V (Hardcore)", -1, -1),
                                                        new Achievement(Category, "GAME.AllBossesMythic", "King of All Kings", 51, 106),
                                                        new Achievement(Category, "GAME.AllBossesMythicHardcore", "King of All Kings (Hardcore)", 52, 107),
                                                        new Achievement(Category, "GAME.VirtuosoEndNormal", "Virtuoso End Normal", 53, 108),
                                                        new Achievement(Category, "GAME.VirtuosoEndMythic", "Virtuoso End Mythic", 54, 109)
                                                        };       
                                
                                    /// <summary>
                                    /// Index 39 resolves to GAME.VirtuosoEndNormal, so inserting
                                    /// any entry above it in the array moves this field onto a
                                    /// different id.
                                    /// </summary>
                                    public static readonly string VirtuosoEndNormal = VirtuosoAchievementsGame[39].id;
                                    /// <summary>
                                    /// Index 40 resolves to GAME.VirtuosoEndMythic, the last entry
                                    /// in the array.
                                    /// </summary>
                                    public static readonly string VirtuosoEndMythic = VirtuosoAchievementsGame[40].id;
                                }
    }
}
