/*
 * Drives one group boss rush entry in the circular menu. Load fills the entry from a group config.
 * It chooses between per-boss section images and one combined image, and unlocks the group from
 * which bosses the player has met. It then sets the heal and no-heal difficulty entries from saved
 * completion and tints everything. While the entry is selected and unlocked, Update reads player
 * 0's stick to move between difficulties with a repeat delay, and the submit action starts the
 * rush with the chosen heal setting. A locked entry only plays error feedback on submit.
 */
using System.Collections.Generic;
using System.Linq;
using _0___Telvitor.Scripts.BossRush.HUD;
using DG.Tweening;
using Fungus;
using MoreMountains.Feedbacks;
using NaughtyAttributes;
using Rewired;
using UnityEngine;
using UnityEngine.UI;

public class HUDGroupBossRushItem : HUDBossRushItem<GroupBossConfig>
{
    #region Atributes

    [SerializeField] [BoxGroup("General")] private GameObject multiImageParent;
    /// <summary>
    /// Per-boss sections; their count is the largest group that can be shown with one image per
    /// boss.
    /// </summary>
    [SerializeField] [BoxGroup("General")] private List<HUDGroupBossSection> imageMeshList;
    [SerializeField] [BoxGroup("General")] private GameObject singleImageParent;
    [SerializeField] [BoxGroup("General")] private HUDGroupBossSection singleImageMesh;
    [SerializeField] [BoxGroup("General")] private TMPro.TextMeshProUGUI[] nameText;
    [SerializeField] [BoxGroup("General")] private CustomMeshImageBossRush titleImageMesh;

    [SerializeField] [BoxGroup("Diff")] private List<HUDBossRushGroupDifficulty> bossRushDifficulties = new();
    [SerializeField] [BoxGroup("Diff")] private GameObject diffParent;

    [SerializeField] [BoxGroup("Attempts")] private GameObject attemptsParent;
    [SerializeField] [BoxGroup("Attempts")] private TMPro.TextMeshProUGUI attemptText;

    [SerializeField] [BoxGroup("Record")] private GameObject recordParent;
    [SerializeField] [BoxGroup("Record")] private TMPro.TextMeshProUGUI recordText;

    [SerializeField] private Sprite lockedSprite;

    [BoxGroup("Feedbacks")] [SerializeField] private MMFeedbacks submitFeedbacks;
    [BoxGroup("Feedbacks")] [SerializeField] private MMFeedbacks errorFeedbacks;
    [BoxGroup("Feedbacks")] [SerializeField] private MMFeedbacks scrollFeedbacks;

    [SerializeField] [BoxGroup("General")] private TMPro.TextMeshProUGUI reflectionText;
    [SerializeField] private List<Image> images;

    /// <summary>
    /// True only when both the heal and the no-heal runs are saved as completed; it picks the
    /// completed color.
    /// </summary>
    private bool _bossCompleted;

    /// <summary>
    /// Index into bossRushDifficulties; CheckMovement's bounds checks keep it between 0 and Count -
    /// 1.
    /// </summary>
    private int _index;
    private bool _multiImage;
    public bool Unlocked { get; private set; }

    /// <summary>
    /// Unscaled time before which stick input is ignored, so scrolling keeps working while the game
    /// is paused or slowed.
    /// </summary>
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
        // Unselected or locked entries skip navigation; pressing action 16, the submit action
        // CheckSubmit reads, on a selected locked entry gives error feedback.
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

    #region Public Methods

    /// <summary>
    /// Colors the parent selector: disabled when locked, completed when both runs are done,
    /// otherwise normal.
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
    }

    #endregion

    #region Private Methods

    private void CheckSubmit()
    {
        // Only an unlocked difficulty starts a rush; submitting on a locked difficulty does
        // nothing here.
        if (_player.GetButtonDown(16) && bossRushDifficulties[_index].Unlocked)
        {
            submitFeedbacks.Play(true);

            // Deactivating the selector and turning off every controller map for player 0 stops
            // further menu input before the rush loads.
            ParentCircularSelector.Deactivate();

            ReInput.players.GetPlayer(0).controllers.maps.SetAllMapsEnabled(false);

            // The Heal flag of the chosen entry is the only setting passed with the group.
            BossRushManager.Instance.InitBossRush(Item, bossRushDifficulties[_index].Heal);
        }
    }

    private void CheckMovement()
    {
        if (_nextInput - Time.unscaledTime >= 0f)
        {
            return;
        }

        // A positive axis moves to a lower index and a negative axis to a higher one; the ±0.4
        // deadzone ignores small tilts.
        var axis = _player.GetAxis(1);

        if (axis > .4f)
        {
            // Already on the first difficulty; there is no wrap-around.
            if (_index == 0)
            {
                return;
            }

            bossRushDifficulties[_index].Deselect();
            _index--;

            SelectDiff();

            // Example: a step taken at unscaled time 10.0 blocks the next step until 10.2, so
            // holding the stick moves about five entries per second.
            _nextInput = Time.unscaledTime + (_nextInput < 0f ? .25f : .2f);
            scrollFeedbacks.Play(true);
        }
        else if (axis < -.4f)
        {
            // Already on the last difficulty; there is no wrap-around.
            if (_index == bossRushDifficulties.Count - 1)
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

    /// <summary>
    /// Highlights the current difficulty. If both the entry and that difficulty are unlocked, it
    /// also shows the saved attempts and either the victory text or the best record.
    /// </summary>
    public void SelectDiff()
    {
        bossRushDifficulties[_index].Select();

        if (!Unlocked)
        {
            return;
        }

        if (!bossRushDifficulties[_index].Unlocked)
        {
            attemptsParent.SetActive(false);
            recordParent.SetActive(false);
            return;
        }

        attemptsParent.SetActive(true);
        recordParent.SetActive(true);

        attemptText.text = string.Format(Localization.GetLocalizedString("BossRush.Attempts"),
            BossRushESAsync.Group.GetAttempts(Item.groupName, !bossRushDifficulties[_index].Heal));

        if (BossRushESAsync.Group.GetCompleted(Item.groupName, !bossRushDifficulties[_index].Heal))
        {
            recordText.text = Localization.GetLocalizedString("BossRushResume.Victory.Down");
        }
        else
        {
            // The record is shown against the group's boss count, for example a record of 3 in a
            // group of 5 bosses.
            recordText.text = string.Format(Localization.GetLocalizedString("BossRush.Record.Group"),
                BossRushESAsync.Group.GetRecord(Item.groupName, !bossRushDifficulties[_index].Heal), Item.groupBossConfigs.Count);
        }
    }

    public override void Load(GroupBossConfig item, HUDBossCircularSelector<GroupBossConfig> hudBossCircularSelector)
    {
        base.Load(item, hudBossCircularSelector);
        gameObject.name = item.groupName;

        // Separate images are used only when the group fits in the sections. For example, 4 bosses
        // with 5 sections use multi image, while 6 bosses fall back to the single image.
        _multiImage = item.groupBossConfigs.Count <= imageMeshList.Count;
        singleImageParent.gameObject.SetActive(!_multiImage);
        multiImageParent.gameObject.SetActive(_multiImage);

        if (_multiImage)
        {
            for (int i = 0; i < imageMeshList.Count; i++)
            {
                imageMeshList[i].gameObject.SetActive(i < item.groupBossConfigs.Count);
            }
        }

        foreach (var text in nameText)
        {
            text.text = Localization.GetLocalizedString(item.groupName + ".Name");
        }

        bool unlocked = true;

        if (_multiImage)
        {
            foreach (var meshImage in imageMeshList)
            {
                meshImage.gameObject.SetActive(false);
            }

            for (int i = 0; i < item.groupBossConfigs.Count; i++)
            {
                GroupBossDiffConfig groupBossConfig = item.groupBossConfigs[i];
                // The group unlocks only if every boss check passes, because unlocked is ANDed
                // with each result below.
                bool meetBoss = BossRushManager.HasMeetBoss(groupBossConfig.singleBossConfig.bossName);

                // For the Mechas boss, the met check is replaced by the quest conditions of the
                // diff config matching this group's difficulty. If no config matches, the met
                // check stands.
                if (groupBossConfig.singleBossConfig.id == BossId.Mechas)
                {
                    SingleBossDiffConfig bossConfig =
                        groupBossConfig.singleBossConfig.diffConfigs.FirstOrDefault(conf =>
                            conf.bossDifficulty == groupBossConfig.bossDifficulty);
                    
                    if (bossConfig != null)
                    {
                        meetBoss = BossRushManager.CheckQuestConditions(bossConfig.questConditions);                        
                    }
                }
                
                imageMeshList[i].gameObject.SetActive(true);
                imageMeshList[i]
                    .Init((meetBoss ? groupBossConfig.singleBossConfig.image : lockedSprite), groupBossConfig.bossDifficulty);

                unlocked &= meetBoss;
            }
        }
        else
        {
            // Single image mode unlocks only if every boss was met; the Mechas quest rule is not
            // applied here.
            unlocked = item.groupBossConfigs.All(config => BossRushManager.HasMeetBoss(config.singleBossConfig.bossName));

            // With no group image, the single section is not re-initialised.
            if (Item.image != null)
            {
                singleImageMesh.Init((unlocked ? Item.image : lockedSprite),
                    item.groupBossConfigs.All(config => config.bossDifficulty == BossDifficulty.Mythic)
                        ? BossDifficulty.Mythic
                        : BossDifficulty.Easy);
            }
        }

        Unlocked = unlocked;

        foreach (var text in nameText)
        {
            // Both branches below overwrite this text.
            text.text = item.groupName + ".Name";
        }

        _bossCompleted = false;

        if (!Unlocked)
        {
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
            // false is read as the heal run and true as the no-heal run, the same mapping
            // SelectDiff gets from !Heal.
            bool isHealCompleted = BossRushESAsync.Group.GetCompleted(Item.groupName, false);
            bool isNoHealCompleted = BossRushESAsync.Group.GetCompleted(Item.groupName, true);
            
            // Index 0 must be the heal entry and index 1 the no-heal entry, so the list needs at
            // least two entries. The no-heal entry gets !isHealCompleted as its third argument,
            // which ties it to heal completion.
            bossRushDifficulties[0].SetDiff("BossRush.Group.Heal", true, false, isHealCompleted);
            bossRushDifficulties[1].SetDiff("BossRush.Group.NoHeal", false, !isHealCompleted, isNoHealCompleted);

            _bossCompleted = isHealCompleted & isNoHealCompleted;

            foreach (var text in nameText)
            {
                text.text = Localization.GetLocalizedString("BossRush.Group." + item.groupName);
            }

            ChangeColor(_bossCompleted
                ? ParentCircularSelector.CompletedColor
                : ParentCircularSelector.NormalColor);
        }

        // SelectDiff uses the current _index, which Load does not reset.
        SelectDiff();
        titleImageMesh.Init();
    }

    /// <summary>
    /// Applies the RGB of a tint to the images, sections, title and the unselected color of each
    /// difficulty, keeping each alpha. The reflection gets the RGB divided by 1.5, so 0.9 becomes
    /// 0.6.
    /// </summary>
    private void ChangeColor(Color color)
    {
        foreach (var image in images)
        {
            image.color = new Color(color.r, color.g, color.b, image.color.a);
        }

        foreach (var meshImage in imageMeshList)
        {
            meshImage.SetColor(color);
        }

        singleImageMesh.SetColor(color);

        titleImageMesh.color = new Color(color.r, color.g, color.b, titleImageMesh.color.a);
        reflectionText.color = new Color(color.r / 1.5f, color.g / 1.5f, color.b / 1.5f,
            reflectionText.color.a);

        foreach (var diffImage in bossRushDifficulties)
        {
            diffImage.SetUnselectedColor(color);
        }
    }

    #endregion
}
