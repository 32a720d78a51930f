/*
 * Shows one mob collection card. Setting MobId, or enabling the card once an id is set, reads kill
 * count, unlocked flag and type from MobsCollectionController.MobsCollection, then sets the icon,
 * tint and kill target by type and fills the name and zone texts. The animator gets "selected"
 * from Selected and "completed" from Unlocked.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Scripts.Controller.MobsCollectionControllers;
using Fungus;
using NaughtyAttributes;

public class MobCardItem : MonoBehaviour
{
    /// <summary>
    /// Parameter hashes are computed once and shared by every card.
    /// </summary>
    private static readonly int AnimatorSelected = Animator.StringToHash("selected");
    private static readonly int AnimatorCompleted = Animator.StringToHash("completed");

    [Header("References")]
    [SerializeField]
    private Image mobIcon;

    [SerializeField]
    private TMP_Text mobName;

    [SerializeField]
    private TMP_Text mobBrarolioName;

    [SerializeField]
    private TMP_Text mobLocationName;

    [SerializeField]
    private TMP_Text mobKills;

    [Header("Icons")]
    [SerializeField]
    private Sprite standardIcon;

    [SerializeField]
    private Color standardColor;

    [SerializeField]
    private Sprite rareIcon;

    [SerializeField]
    private Color rareColor;

    [SerializeField]
    private Sprite bossIcon;

    [SerializeField]
    private Color bossColor;

    private string _mobId;

    private Animator _animator;

    [ShowNativeProperty]
    public string MobId
    {
        get
        {
            return _mobId;
        }
        set
        {
            // Assigning an id refreshes text and animator at once; Selected keeps its value.
            _mobId = value;
            UpdateCard();
            UpdateAnimator();
        }
    }

    [ShowNativeProperty]
    public MobType Type { get; private set; }

    [ShowNativeProperty]
    public bool Visible { get; private set; }

    [ShowNativeProperty]
    public bool Unlocked { get; private set; }

    public bool Selected { get; private set; }

    public RectTransform RTransform { get; private set; }

    public Sprite mobSprite { get; set; }

    private void Awake()
    {
        RTransform = (RectTransform)transform;
        _animator = GetComponent<Animator>();
    }

    private void OnEnable()
    {
        // Refreshes on enable so the card shows kills gained while hidden; skipped before any id
        // is set.
        if (!(_mobId == null))
        {
            UpdateCard();
            UpdateAnimator();
        }
    }

    private void UpdateCard()
    {
        int enemyKills = MobsCollectionController.MobsCollection.GetEnemyKills(_mobId);
        // At least one kill reveals the real name and zone.
        Visible = enemyKills > 0;
        // Unlocked comes from IsEnemyVisible, not from the kill count, and drives the "completed"
        // animator bool.
        Unlocked = MobsCollectionController.MobsCollection.IsEnemyVisible(_mobId);
        Type = MobsCollectionController.MobsCollection.GetEnemyType(_mobId);
        // Kill targets are 1 for bosses, 10 for rares and 30 for standard mobs, e.g. a rare with 4
        // kills shows "4 / 10". If the type's icon is unassigned, icon, tint and kill text keep
        // whatever they showed before.
        switch (Type)
        {
            case MobType.Boss:
                if (bossIcon != null)
                {
                    mobIcon.overrideSprite = bossIcon;
                    mobIcon.color = bossColor;
                    mobKills.text = string.Format("{0} / {1}", enemyKills, 1);
                }
                break;
            case MobType.Rare:
                if (rareIcon != null)
                {
                    mobIcon.overrideSprite = rareIcon;
                    mobIcon.color = rareColor;
                    mobKills.text = string.Format("{0} / {1}", enemyKills, 10);
                }
                break;
            case MobType.Standard:
                if (standardIcon != null)
                {
                    mobIcon.overrideSprite = standardIcon;
                    mobIcon.color = standardColor;
                    mobKills.text = string.Format("{0} / {1}", enemyKills, 30);
                }
                break;
        }

        if (!Visible)
        {
            mobName.text = Localization.GetLocalizedString("MobUI.UnknownName");
            // This line always uses the English string, known or unknown.
            mobBrarolioName.text = Localization.GetEnglishString("MobUI.UnknownName");
            mobLocationName.text = Localization.GetLocalizedString("MobUI.UnknownZone");
        }
        else
        {
            mobName.text = Localization.GetLocalizedString(_mobId + ".Name");
            mobBrarolioName.text = Localization.GetEnglishString(_mobId + ".Name");
            // The zone text key is "ZONE." followed by the mob's zone.
            mobLocationName.text = Localization.GetLocalizedString("ZONE." + MobsCollectionController.MobsCollection.GetEnemyZone(_mobId));
        }
    }

    public void SetSelected(bool selected)
    {
        Selected = selected;
        UpdateAnimator();
    }

    private void UpdateAnimator()
    {
        // The bool conversion is false when no Animator exists, so cards without one skip this.
        if ((bool)_animator)
        {
            _animator.SetBool(AnimatorSelected, Selected);
            _animator.SetBool(AnimatorCompleted, Unlocked);
        }
    }
}
