/*
 * Keeps the game's table of quests, each a list of stages, together with the player's current
 * stage in each, and ties stage changes to saving, rewards and achievements. The table is built
 * once in the constructor; LoadStageAndLocalization then restores each quest's stage index from
 * saved data and applies localized titles and stage descriptions, and ReloadLocalization repeats
 * only the text part. After loading, SetQuestStage is the method here that moves a quest to
 * another stage. It stores the new index, marks the quest as updated in the save, pays the reward
 * of the stage just entered, and a frame later checks whether the tracked quests count as
 * finished. GetQuestStage and IsNextStageLast are read-only lookups by QuestId over the same list.
 */
using MoreMountains.Tools;
using Scripts.Controller.AchievementControllers;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using MoreMountains.CorgiEngine;

/// <summary>
/// Derives from PersistentSingleton in MoreMountains.Tools, so the instance is reached through
/// QuestManager.Instance and kept across scene loads; being a MonoBehaviour is what lets
/// SetQuestStage call StartCoroutine.
/// </summary>
public class QuestManager : PersistentSingleton<QuestManager>
{
    public enum QuestNewUpdatedDone {
        New,
        Updated,
        Done
    }

    /// <summary>
    /// The text form of each member builds the save and localization keys, e.g. "Quest.Quest7", so
    /// renaming a member orphans its saved stage and its translations, while reordering members
    /// leaves those keys unchanged.
    /// </summary>
    public enum QuestId
    {
        Quest1,
        Quest2,
        Quest3,
        Quest4,
        Quest5,
        Quest6,
        Quest7,
        Quest8,
        Quest9,
        Quest10,
        Quest11,
        Quest12,
        Quest13,
        Quest14,
        Quest15,
        Quest16,
        Quest17,
        Quest18,
        Quest19,
        Quest20,
        Quest21,
        Quest22,
        Quest23,
        Quest24,
        Quest25,
        Quest26,
        Quest27,
        Quest28,
        Quest29,
        Quest30,
        Quest31,
        Quest32,
        Quest33,
        Quest34,
        Quest35,
        Quest36,
        Quest37,
        Quest38,
        Quest39,
        Quest40
    }

    /// <summary>
    /// Holds one Quest per QuestId, built in the constructor; readonly fixes only the list
    /// reference, so quests and stages are still changed in place by loading, localization and
    /// SetQuestStage. Lookups use FirstOrDefault on Id, so a duplicate Id would leave the later
    /// entry unreachable.
    /// </summary>
    public readonly List<Quest> QuestList;
    
    /// <summary>
    /// Must run before stage indices are relied on. For each quest it restores the saved stage
    /// index and then applies localized text with the same steps that ReloadLocalization performs.
    /// </summary>
    public void LoadStageAndLocalization() {
        
        foreach (var quest in QuestList)
        {
            // Reads the key that SetQuestStage writes, e.g. "Quest.Quest7" for QuestId.Quest7;
            // with no saved value the default 0 puts the quest at its first stage. The loaded
            // value is used as stored, with no check against Stages.Count.
            quest.CurrentStageIndex = ESAsync.Load<int>($"Quest.{quest.Id}", 0);
            
            // Title keys take the form Quest.Quest1.title; an empty result from the lookup keeps
            // the current Title, so a missing translation leaves the built-in text in place.
            string title = Fungus.Localization.GetLocalizedString($"Quest.{quest.Id.ToString()}.title");
            if (!string.IsNullOrEmpty(title))
            {
                quest.Title = title;
            }
            
            // Stages are walked by position because the position is part of the key; the loop runs
            // once per stage in the constructor's list.
            for (int i = 0; i < quest.Stages.Count; i++)
            {
                QuestStage stage = quest.Stages[i];
                // Descriptions are keyed by zero-based stage position, e.g.
                // Quest.Quest9.stage_2.description for the third and last stage of Quest9, so
                // inserting or reordering stages in the constructor shifts which text each stage
                // receives.
                string description = Fungus.Localization.GetLocalizedString($"Quest.{quest.Id.ToString()}.stage_{i}.description");
                if (!string.IsNullOrEmpty(description))
                {
                    stage.Description = description;
                }
            }
        }
    }

    /// <summary>
    /// Returns the zero-based index of the quest's current stage, or -1 when no quest has the given
    /// Id; because the list holds an entry for every QuestId member, -1 only arises for a value
    /// outside those members.
    /// </summary>
    public int GetQuestStage(QuestId questId)
    {
        // Linear search over the list on each call; with one entry per QuestId member this is at
        // most 40 comparisons.
        var quest = QuestList.FirstOrDefault(q => q.Id == questId);

        if (quest == null)
        {
            return -1;
        }

        return quest.CurrentStageIndex;
    }
    
    /// <summary>
    /// Returns true when the current index is already the final stage index. Example: Quest9 has 3
    /// stages, so at index 2 the check is 3 == 2 + 1 and returns true, while at index 1 it is 3 ==
    /// 2 and returns false.
    /// </summary>
    public bool IsNextStageLast(QuestId questId)
    {
        var quest = QuestList.FirstOrDefault(q => q.Id == questId);
        return quest?.Stages.Count == quest?.CurrentStageIndex + 1;
    }
    
    /// <summary>
    /// The stage argument is a zero-based index into the quest's Stages and is stored as given,
    /// with no range check; an unknown Id returns before anything is saved, paid or checked.
    /// </summary>
    public void SetQuestStage(QuestId questId, int stage)
    {
        var quest = QuestList.FirstOrDefault(q => q.Id == questId);
        
        if (quest == null)
        {
            return;
        }
        
        // Clears the NeverFinishQuestOnEasyMode save flag only when the call actually moves the
        // quest onto its final stage while difficulty is Easy. Example: Quest8 has 6 stages, so
        // moving from index 4 to 5 on Easy clears it, but a second call with 5 does not, since the
        // index no longer changes. Both difficulty values are compared as int.
        if (quest.CurrentStageIndex != stage && quest.Stages.Count - 1 == stage && (int)GameManager.Instance._difficulty == (int)Difficulty.Easy)
        {
            ESAsync.Save(AchievementRestrictiveConstants.NeverFinishQuestOnEasyMode, false);
        }
        
        // The index is updated before CheckRewards, which reads the reward from
        // quest.CurrentStage.
        quest.CurrentStageIndex = stage;
        // Same key that LoadStageAndLocalization reads, so this value is the one restored on the
        // next load.
        ESAsync.Save($"Quest.{quest.Id}", quest.CurrentStageIndex);
        
        // Writes a separate per-quest flag, e.g. Quest.Quest8.Updated; this class only ever sets
        // it to true and does not read or clear it.
        ESAsync.Save($"Quest.{quest.Id}.Updated", true);
        
        // Runs on every call, including one that repeats the current stage; the equality check
        // above applies only to the Easy-mode flag.
        CheckRewards(quest);
        // Started as a coroutine that first waits a frame, so the achievement check runs after
        // this method and its caller have returned.
        StartCoroutine(CheckQuestAchievement());
    }

    /** 
     * Quest rewad always works when giving the reward
     * instead of when you finish the quest.
     */
    private void CheckRewards(Quest quest)
    {
        // Stages built without a QuestReward give nothing and return here; the ?. also returns
        // when CurrentStage itself is null.
        var reward = quest.CurrentStage?.Reward;
        if (reward == null)
        {
            return;
        }
        // Gold goes straight into the player's coin total; the coin spawn below is only the
        // visible effect and runs only when Gold is positive.
        GameManager.Instance.currentCoins += reward.Gold;
        
        if (reward.Gold > 0)
        {
            KingVariables._darkMatterSpawner.SpawnCoins(0, 1, true);
        }
        
        // Dark matter is spawned only when all three hold: the character has its soul, the reward
        // carries a positive DarkMatter amount and the player level is below 20. Otherwise that
        // part is dropped, while the gold above has already been added.
        if (KingVariables._characterSoul.HasSoul && reward.DarkMatter > 0 && GameManager.Instance.currentPlayerLevel < 20)
        {
            KingVariables._darkMatterSpawner.SpawnDarkMatter(reward.DarkMatter, 2, false);
        }
    }
    /// <summary>
    /// Decides two achievements from each quest's Completed flag: one for the base quests and one
    /// for Quest37 and Quest38. Nothing in this class writes Completed, so the outcome follows
    /// whatever sets that flag.
    /// </summary>
    private IEnumerator CheckQuestAchievement()
    {
        // Waits one frame before reading the quests, which is why SetQuestStage starts this with
        // StartCoroutine rather than calling it directly.
        yield return null;
        bool completed = true;
        bool beastCompleted = true;
        QuestList.ForEach(quest =>
        {
            // A finished quest clears neither flag; return only ends this lambda call, so ForEach
            // moves on to the next quest.
            if (quest.Completed) return;
            switch (quest.Id)
            {
                // beast
                case QuestId.Quest37:
                // An unfinished Quest37 or Quest38 clears only the second flag and leaves the base
                // flag alone.
                case QuestId.Quest38:
                    beastCompleted = false;
                    return;
                // Quest5, Quest39 and Quest40 count toward neither achievement, so their state
                // never blocks one.
                case QuestId.Quest5:
                case QuestId.Quest39:
                case QuestId.Quest40:
                    return;
            }
            // base game
            completed = false;
        });
        // Each flag starts true and can only be cleared, so an achievement is granted when no
        // quest in its group is unfinished. achieve is called on every check that passes, so each
        // later stage change calls it again.
        if (completed)
        {
            AchievementController.Achievements.achieve(AchievementConstants.Lore.FinishAllQuests, true);
        }
        if (beastCompleted)
        {
            AchievementController.Achievements.achieve(AchievementConstants.Beast.FinishAllQuests, true);
        }
    }

    /// <summary>
    /// Reapplies localized titles and stage descriptions with the same keys and empty-result
    /// fallback as LoadStageAndLocalization, but leaves stage indices untouched, so text can be
    /// refreshed without touching stage progress.
    /// </summary>
    public void ReloadLocalization()
    {
        foreach (var quest in QuestList)
        {
            string title = Fungus.Localization.GetLocalizedString($"Quest.{quest.Id.ToString()}.title");
            if (!string.IsNullOrEmpty(title))
            {
                quest.Title = title;
            }

            for (int i = 0; i < quest.Stages.Count; i++)
            {
                QuestStage stage = quest.Stages[i];
                string description = Fungus.Localization.GetLocalizedString($"Quest.{quest.Id.ToString()}.stage_{i}.description");
                if (!string.IsNullOrEmpty(description))
                {
                    stage.Description = description;
                }
            }
        }
    }

    /// <summary>
    /// Builds the fixed quest table. A stage's position in its list is its stage index: index 0 is
    /// the starting stage chosen when no save exists, and the last position is what SetQuestStage
    /// and IsNextStageLast treat as final. Most quests attach a QuestReward only to the last stage,
    /// so it pays on arrival. Quest18 and Quest39 attach one to every stage after 0, so each step
    /// pays, and Quest28 and Quest40 have no reward at all.
    /// </summary>
    public QuestManager()
    {
       // Adding a quest needs a matching QuestId member, since save and localization keys come
       // from the enum name. Stage text set here stays only until a non-empty localized
       // description replaces it.
       QuestList = new List<Quest>(){ 
            new Quest(QuestId.Quest1, completed: false, "El Amo del Cementerio", new List<QuestStage>{
                new QuestStage(string.Empty),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage("", new QuestReward(1000)),
            }),
            new Quest(QuestId.Quest2, completed: false, "La Cripta Maldita", new List<QuestStage>{
                new QuestStage(string.Empty),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage("", new QuestReward(2000)),
            }),
            new Quest(QuestId.Quest3, completed: false, "El Arte del Coleccionista", new List<QuestStage>{
                new QuestStage(string.Empty),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage("", new QuestReward(50000)),
            }),
            new Quest(QuestId.Quest4, completed: true, "Los Siete Fragmentos", new List<QuestStage>{
                new QuestStage(string.Empty),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage("", new QuestReward(5000)),
            }),
            new Quest(QuestId.Quest5, completed: false, "Un nuevo ciclo", new List<QuestStage>{
                new QuestStage(string.Empty),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage("", new QuestReward(500, 500)),
            }),
            new Quest(QuestId.Quest6, completed: false, "Las Pruebas del Templo", new List<QuestStage> {
                new QuestStage(string.Empty),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage("", new QuestReward(50000)),
            }),
            new Quest(QuestId.Quest7, completed: false, "Escapa del Páramo", new List<QuestStage> {
                new QuestStage(string.Empty),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage("", new QuestReward(500, 1500)),
            }),
            new Quest(QuestId.Quest8, completed: false, "Atraviesa el Cementerio", new List<QuestStage> {
                new QuestStage(string.Empty),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage("", new QuestReward(1000)),
            }),
            new Quest(QuestId.Quest9, completed: false, "Un Arma Sanguinaria", new List<QuestStage> {
                new QuestStage(string.Empty),
                new QuestStage(""),
                new QuestStage("", new QuestReward(1000)),
            }),
            new Quest(QuestId.Quest10, completed: false, "El Culto del Yunque Fundido", new List<QuestStage> {
                new QuestStage(string.Empty),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage("", new QuestReward(2000)),
            }),
            new Quest(QuestId.Quest11, completed: false, "El Oro Goblin", new List<QuestStage> {
                new QuestStage(string.Empty),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage("", new QuestReward(2000)),
            }),
            new Quest(QuestId.Quest12, completed: false, "Liberando al Emperador", new List<QuestStage> {
                new QuestStage(string.Empty),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage("", new QuestReward(50000)),
            }),
            new Quest(QuestId.Quest13, completed: true, "Termina lo que Empezaste", new List<QuestStage> {
                new QuestStage(string.Empty),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage("", new QuestReward(50000)),
            }),
            new Quest(QuestId.Quest14, completed: false, "Ascensor Cristalino", new List<QuestStage> {
                new QuestStage(string.Empty),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage("", new QuestReward(2000)),
            }),
            new Quest(QuestId.Quest15, completed: false, "Yo Máquina", new List<QuestStage> {
                new QuestStage(string.Empty),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage("", new QuestReward(30000)),
            }),
            new Quest(QuestId.Quest16, completed: false, "Los Portones de la Torre Oeste", new List<QuestStage> {
                new QuestStage(string.Empty),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage("", new QuestReward(2500)),
            }),
            new Quest(QuestId.Quest17, completed: false, "El Espejo del Alma", new List<QuestStage> {
                new QuestStage(string.Empty),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage("", new QuestReward(50000)),
            }),
            new Quest(QuestId.Quest18, completed: false, "Concierto de la Noche", new List<QuestStage> {
                new QuestStage(string.Empty),
                new QuestStage("", new QuestReward(500)),
                new QuestStage("", new QuestReward(1000)),
                new QuestStage("", new QuestReward(1500)),
                new QuestStage("", new QuestReward(2000)),
                new QuestStage("", new QuestReward(2500)),
                new QuestStage("", new QuestReward(3000)),
                new QuestStage("", new QuestReward(3500)),
                new QuestStage("", new QuestReward(4000)),
                new QuestStage("", new QuestReward(4500)),
                new QuestStage("", new QuestReward(5000)),
                new QuestStage("", new QuestReward(5000)),
                new QuestStage("", new QuestReward(5000)),
                new QuestStage("", new QuestReward(5000)),
                new QuestStage("", new QuestReward(5000)),
                new QuestStage("", new QuestReward(5000)),
                new QuestStage("", new QuestReward(5000)),
                new QuestStage("", new QuestReward(20000)),
            }),
            new Quest(QuestId.Quest19, completed: false, "Un Comerciante Peculiar", new List<QuestStage> {
                new QuestStage(string.Empty),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage("", new QuestReward(500, 500)),
            }),
            new Quest(QuestId.Quest20, completed: false, "Una Tierra Maldita", new List<QuestStage> {
                new QuestStage(string.Empty),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage("", new QuestReward(2000)),
            }),
            new Quest(QuestId.Quest21, completed: false, "El Tormento de los Reyes", new List<QuestStage> {
                new QuestStage(string.Empty),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage("", new QuestReward(2500)),
            }),
            new Quest(QuestId.Quest22, completed: false, "El Origen de las Maquinas", new List<QuestStage> {
                new QuestStage(string.Empty),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage("", new QuestReward(5000)),
            }),
            new Quest(QuestId.Quest23, completed: false, "Asalto al Nucleo", new List<QuestStage> {
                new QuestStage(string.Empty),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage("", new QuestReward(2500)),
            }),
            new Quest(QuestId.Quest24, completed: false, "El Templo de la Verdad", new List<QuestStage> {
                new QuestStage(string.Empty),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage("", new QuestReward(2000)),
            }),
            new Quest(QuestId.Quest25, completed: false, "El Poder del Caos", new List<QuestStage> {
                new QuestStage(string.Empty),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage("", new QuestReward(3000)),
            }),
            new Quest(QuestId.Quest26, completed: false, "El Acertijo del Oraculo", new List<QuestStage> {
                new QuestStage(string.Empty),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage("", new QuestReward(3000)),
            }),
            new Quest(QuestId.Quest27, completed: false, "Tributo al Dios Caido", new List<QuestStage> {
                new QuestStage(string.Empty),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage("", new QuestReward(3000)),
            }),
            new Quest(QuestId.Quest28, completed: false, "La Caida de la Luz", new List<QuestStage> {
                new QuestStage(string.Empty),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
            }),
            new Quest(QuestId.Quest29, completed: false, "El Filo del Maestro", new List<QuestStage> {
                new QuestStage(string.Empty),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage("", new QuestReward(2000)),
            }),
            new Quest(QuestId.Quest30, completed: false, "Shuriken de Sangre", new List<QuestStage> {
                new QuestStage(string.Empty),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage("", new QuestReward(2000)),
            }),
            new Quest(QuestId.Quest31, completed: false, "El Secreto de un Arma Noble", new List<QuestStage> {
                new QuestStage(string.Empty),
                new QuestStage("ok"),
                new QuestStage(""),
                new QuestStage("", new QuestReward(3000)),
            }),
            new Quest(QuestId.Quest32, completed: false, "Esta Flecha Lleva mi Nombre", new List<QuestStage> {
                new QuestStage(string.Empty),
                new QuestStage(""),
                new QuestStage("", new QuestReward(3000)),
            }),
            new Quest(QuestId.Quest33, completed: false, "Siempre Quise Donar Sangre", new List<QuestStage> {
                new QuestStage(string.Empty),
                new QuestStage(""),
                new QuestStage("", new QuestReward(3000)),
            }),
            new Quest(QuestId.Quest34, completed: false, "El Color Purpura", new List<QuestStage> {
                new QuestStage(string.Empty),
                new QuestStage(""),
                new QuestStage("", new QuestReward(3000)),
            }),
            new Quest(QuestId.Quest35, completed: false, "Odisea Espacial", new List<QuestStage> {
                new QuestStage(string.Empty),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage("", new QuestReward(5000)),
            }),
            new Quest(QuestId.Quest36, completed: false, "Un Ultimo Contratiempo", new List<QuestStage> {
                new QuestStage(string.Empty),
                new QuestStage(""),
                new QuestStage("", new QuestReward(3000)),
            }),
            new Quest(QuestId.Quest37, completed: false, "mision 1 dlc", new List<QuestStage> {
                new QuestStage(string.Empty),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage("", new QuestReward(3000)),
            }),
            new Quest(QuestId.Quest38, completed: false, "mision 2 dlc", new List<QuestStage> {
                new QuestStage(string.Empty),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage("", new QuestReward(3000)),
            }),
            new Quest(QuestId.Quest39, completed: false, "mision trials", new List<QuestStage> {
                new QuestStage(string.Empty),
                new QuestStage("", new QuestReward(500)),
                new QuestStage("", new QuestReward(500)),
                new QuestStage("", new QuestReward(1000)),
                new QuestStage("", new QuestReward(1000)),
                new QuestStage("", new QuestReward(1500)),
                new QuestStage("", new QuestReward(1500)),
                new QuestStage("", new QuestReward(2000)),
                new QuestStage("", new QuestReward(2000)),
                new QuestStage("", new QuestReward(2500)),
                new QuestStage("", new QuestReward(2500)),
                new QuestStage("", new QuestReward(3000)),
                new QuestStage("", new QuestReward(4000)),
                new QuestStage("", new QuestReward(5000)),
            }),
            new Quest(QuestId.Quest40, completed: false, "DLC BOSS RUSH", new List<QuestStage> {
                new QuestStage(string.Empty),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
                new QuestStage(""),
            })
        };
    }
}
