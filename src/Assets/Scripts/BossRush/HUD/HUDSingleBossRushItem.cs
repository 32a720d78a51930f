/*
 * Drives one single boss entry in the circular menu. Load sets up one difficulty entry per diff
 * config. A difficulty unlocks only if the boss was met, none of its skill conditions fail and its
 * quest conditions hold. Mythic stays locked unless every non-Mythic difficulty listed before it
 * unlocked, and the entry is unlocked if any difficulty is. While the entry is selected and
 * unlocked, player 0's stick moves between difficulties with a repeat delay. Submit starts the
 * rush at the chosen difficulty, or plays error feedback if that difficulty is locked.
 */
using System.Collections.Generic;
using System.Linq;
using _0___Telvitor.Scripts.BossRush.HUD;
using Fungus;
using MoreMountains.Feedbacks;
using NaughtyAttributes;
using Rewired;
using UnityEngine;
using UnityEngine.UI;

public class HUDSingleBossRushItem : HUDBossRushItem<SingleBossConfig>
{
    #region Attributes

    [SerializeField] [BoxGroup("General")] private CustomMeshImageBossRush imageMesh;
    [SerializeField] [BoxGroup("General")] private TMPro.TextMeshProUGUI[] nameText;
    [SerializeField] [BoxGroup("General")] private TMPro.TextMeshProUGUI reflectionText;

    /// <summary>
    /// Entries match item.diffConfigs by index, so this list needs at least as many entries as
    /// there are configs.
    /// </summary>
    [SerializeField] [BoxGroup("Diff")] private List<HUDBossRushDifficulty> bossRushDifficulties = new();
    [SerializeField] [BoxGroup("Diff")] private GameObject diffParent;

    [SerializeField] [BoxGroup("Attempts")] private GameObject attemptsParent;
    [SerializeField] [BoxGroup("Attempts")] private TMPro.TextMeshProUGUI attemptText;

    [SerializeField] [BoxGroup("Record")] private GameObject recordParent;
    [SerializeField] [BoxGroup("Record")] private TMPro.TextMeshProUGUI recordText;

    [SerializeField] private Sprite lockedSprite;
    [SerializeField] private List<Image> images;

    [BoxGroup("Feedbacks")] [SerializeField] private MMFeedbacks submitFeedbacks;
    [BoxGroup("Feedbacks")] [SerializeField] private MMFeedbacks errorFeedbacks;
    [BoxGroup("Feedbacks")] [SerializeField] private MMFeedbacks scrollFeedbacks;
    
    /// <summary>
    /// Load sets this to true, then it latches to false at the first difficulty that is not done.
    /// </summary>
    private bool _bossCompleted;
    public bool Unlocked { get; private set; }
    private int _index;

    private float _nextInput;
    private Player _player;

    #endregion

    #region Engine Methods

    private void Start()
    {
        _player = ReInput.players.GetPlayer(0);
    }

    private void Update()
    {
        // Unselected or locked entries skip navigation; pressing action 16, the submit action, on
        // a selected locked entry gives error feedback.
        if (!Selected || !Unlocked)
        {
            if (Selected && _player.GetButtonDown(16))
            {
                errorFeedbacks.Play(true);
            }

            return;
        }

        CheckMovement();
        CheckSubmit();
    }

    #endregion

    #region Player Input

    private void CheckSubmit()
    {
        if (!_player.GetButtonDown(16))
        {
            return;
        }

        // Unlike the group entry, submitting on a locked difficulty plays error feedback instead
        // of doing nothing.
        if (bossRushDifficulties[_index].Unlocked)
        {
            submitFeedbacks.Play(true);

            ParentCircularSelector.Deactivate();

            // Turning off player 0's controller maps stops further menu input while the rush
            // loads.
            ReInput.players.GetPlayer(0).controllers.maps.SetAllMapsEnabled(false);

            BossRushManager.Instance.InitBossRush(Item, bossRushDifficulties[_index].Difficulty);
        }
        else
        {
            errorFeedbacks.Play(true);
        }
    }

    private void CheckMovement()
    {
        if (_nextInput - Time.unscaledTime >= 0f)
        {
            return;
        }

        var axis = _player.GetAxis(1);

        if (axis > .4f)
        {
            if (_index == 0)
            {
                return;
            }

            bossRushDifficulties[_index].Deselect();
            _index--;

            SelectDiff();

            // Example: a step taken at unscaled time 10.0 blocks the next step until 10.2.
            _nextInput = Time.unscaledTime + (_nextInput < 0f ? .25f : .2f);
            scrollFeedbacks.Play(true);
        }
        else if (axis < -.4f)
        {
            // The upper bound comes from the config count, not the entry list, so any spare
            // entries are never reached.
            if (_index == Item.diffConfigs.Count - 1)
            {
                return;
            }

            bossRushDifficulties[_index].Deselect();
            _index++;

            SelectDiff();

            _nextInput = Time.unscaledTime + (_nextInput < 0f ? .25f : .2f);
            scrollFeedbacks.Play(true);
        }
    }

    #endregion

    #region Public Methods

    public void SelectDiff()
    {
        bossRushDifficulties[_index].Select();

        if (!Unlocked)
        {
            return;
        }

        BossDifficulty bossDifficulty = bossRushDifficulties[_index].Difficulty;

        // Easy and Normal show no attempts or record; only the harder difficulties show them.
        if (bossDifficulty == BossDifficulty.Easy || bossDifficulty == BossDifficulty.Normal)
        {
            attemptsParent.SetActive(false);
            recordParent.SetActive(false);
            return;
        }

        attemptsParent.SetActive(true);
        recordParent.SetActive(true);

        attemptText.text = string.Format(Localization.GetLocalizedString("BossRush.Attempts"),
            BossRushESAsync.Single.GetAttempts(Item.id, bossRushDifficulties[_index].Difficulty));

        // A completed difficulty shows the victory text instead of its best record.
        if (BossRushESAsync.Single.GetCompleted(Item.id, bossRushDifficulties[_index].Difficulty))
        {
            recordText.text = Localization.GetLocalizedString("BossRushResume.Victory.Down");
        }
        else
        {
            recordText.text = string.Format(Localization.GetLocalizedString("BossRush.Record.Single"),
                BossRushESAsync.Single.GetRecord(Item.id, bossRushDifficulties[_index].Difficulty));
        }
    }

    /// <summary>
    /// Colors the parent selector by lock and completion state, then restarts at the first
    /// difficulty each time the entry gains focus.
    /// </summary>
    public override void Select()
    {
        base.Select();

        if (!Unlocked)
        {
            ParentCircularSelector.ChangeColor(ParentCircularSelector.DisabledColor);
            return;
        }

        ParentCircularSelector.ChangeColor(_bossCompleted
            ? ParentCircularSelector.CompletedColor
            : ParentCircularSelector.NormalColor);

        _index = 0;
        SelectDiff();
    }

    /// <summary>
    /// Clears the highlight on every difficulty so none stays highlighted after focus moves away.
    /// </summary>
    public override void Deselect()
    {
        base.Deselect();

        foreach (var bossRushDifficulty in bossRushDifficulties)
        {
            bossRushDifficulty.Deselect();
        }
    }

    /// <summary>
    /// Applies the RGB of a tint while keeping each alpha; the reflection gets it divided by 1.5,
    /// so 0.9 becomes 0.6.
    /// </summary>
    private void ChangeColor(Color color)
    {
        foreach (var image in images)
        {
            image.color = new Color(color.r, color.g, color.b, image.color.a);
        }

        imageMesh.color = new Color(color.r, color.g, color.b, imageMesh.color.a);
        reflectionText.color = new Color(color.r / 1.5f, color.g / 1.5f, color.b / 1.5f,
            reflectionText.color.a);

        foreach (var diffImage in bossRushDifficulties)
        {
            diffImage.SetUnselectedColor(color);
        }
    }

    public override void Load(SingleBossConfig item, HUDBossCircularSelector<SingleBossConfig> hudBossCircularSelector)
    {
        base.Load(item, hudBossCircularSelector);
        gameObject.name = item.bossName;

        // All entries are hidden first, and only those with a matching config are shown again.
        foreach (var bossRushDifficulty in bossRushDifficulties)
        {
            bossRushDifficulty.gameObject.SetActive(false);
        }

        var unlocked = false;
        bool allPrevUnlocked = true;

        // Starts true and can only turn false, so it ends true only if every difficulty counts as
        // done.
        _bossCompleted = true;

        bool hasMeeBoss = BossRushManager.HasMeetBoss(item.bossName);
        
        for (int i = 0; i < item.diffConfigs.Count; i++)
        {
            SingleBossDiffConfig config = item.diffConfigs[i];
            HUDBossRushDifficulty currentDiff = bossRushDifficulties[i];

            // Collects the failing conditions, not the passing ones. The list is handed to the
            // entry, and the difficulty unlocks only when it is empty.
            List<BossConditionConfig> unlockedConditions = config.unlockConditions
                .Where(condition => !BossRushManager.CheckCondition(condition)).ToList();

            bool diffUnlocked = hasMeeBoss && unlockedConditions.Count == 0 &&
                                BossRushManager.CheckQuestConditions(config.questConditions);
            
            // Mythic is forced locked if any earlier non-Mythic difficulty failed. For example,
            // with Easy, Normal, Hard and Mythic configs and Hard locked, Mythic stays locked even
            // when its own checks pass.
            if (config.bossDifficulty == BossDifficulty.Mythic)
            {
                if (!allPrevUnlocked)
                {
                    diffUnlocked = false;
                }

                // Mythic counts as complete only when it is unlocked and saved as completed.
                bool isComplete = diffUnlocked && BossRushESAsync.Single.GetCompleted(item.id, BossDifficulty.Mythic);

                if (_bossCompleted)
                {
                    _bossCompleted = isComplete;
                }

                currentDiff.SetDiff(config.bossDifficulty, !diffUnlocked, isComplete, unlockedConditions);

                currentDiff.gameObject.SetActive(true);
            }
            else
            {
                if (!diffUnlocked)
                {
                    allPrevUnlocked = false;
                }

                // For Mechas, a non-Mythic difficulty needs a saved completion to count as done.
                // For other bosses, being unlocked is enough, and that same flag is passed in the
                // completion position.
                if (item.id == BossId.Mechas)
                {
                    if (_bossCompleted)
                    {
                        _bossCompleted = diffUnlocked && BossRushESAsync.Single.GetCompleted(item.id, config.bossDifficulty);
                    }
                    currentDiff.SetDiff(config.bossDifficulty, !diffUnlocked, diffUnlocked && BossRushESAsync.Single.GetCompleted(item.id, config.bossDifficulty), unlockedConditions);
                }
                else
                {
                    if (_bossCompleted)
                    {
                        _bossCompleted = diffUnlocked;
                    }
                    currentDiff.SetDiff(config.bossDifficulty, !diffUnlocked, diffUnlocked, unlockedConditions);
                }

                currentDiff.gameObject.SetActive(true);
            }
            

            // One unlocked difficulty unlocks the whole entry.
            if (diffUnlocked)
            {
                unlocked = true;
            }
        }

        Unlocked = unlocked;

        if (!Unlocked)
        {
            // A locked entry shows the locked sprite, hides the difficulty, attempts and record
            // areas, and takes the disabled color.
            imageMesh.Init(lockedSprite);
            diffParent.SetActive(false);
            attemptsParent.SetActive(false);
            recordParent.SetActive(false);

            foreach (var text in nameText)
            {
                text.text = Localization.GetLocalizedString("BossRush.Locked");
            }

            ChangeColor(ParentCircularSelector.DisabledColor);
        }
        else
        {
            imageMesh.Init(item.image);

            foreach (var text in nameText)
            {
                text.text = Localization.GetLocalizedString(item.bossName + ".Name");
            }

            ChangeColor(_bossCompleted
                ? ParentCircularSelector.CompletedColor
                : ParentCircularSelector.NormalColor);
        }

        // Resets to the first difficulty so the attempts and record match it after loading.
        _index = 0;
        SelectDiff();
    }

    #endregion
}
