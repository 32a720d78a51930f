/*
 * Shows one equip slot in the gem menu. On enable it counts acquired ItemSlot perks to decide
 * whether this slot index is unlocked. It then restores the equipped gem from the
 * Perks.UISlot{index} save key and takes the icon from the GemsMenuUI item with that perk id.
 * SetInUse, called by GemsMenuUI after a gem is acquired or refunded, saves or deletes that key,
 * plays the equip or unequip feedback for the gem's colour, and refreshes the animator. The
 * animator's integer color parameter encodes locked, empty or the gem colour.
 */
using static KingPerks;
using MoreMountains.Feedbacks;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class GemMenuSlot : MonoBehaviour
{
    public bool Available => this._available;
    public bool InUse => this._inUse;
    public PerkId PerkId => this._perkId;
    public Perk Perk => this._perk;

    [SerializeField]
    private int slotIndex = default;
    [SerializeField]
    private GemsMenuUI gemsMenuUI = default;

    [SerializeField]
    private Image gemImage = default;

    [Header("Feedbacks")]
    [SerializeField]
    private MMFeedbacks equipWhiteFeedbacks = default;
    [SerializeField]
    private MMFeedbacks equipPurpleFeedbacks = default;
    [SerializeField]
    private MMFeedbacks equipRedFeedbacks = default;
    [SerializeField]
    private MMFeedbacks unequipWhiteFeedbacks = default;
    [SerializeField]
    private MMFeedbacks unequipPurpleFeedbacks = default;
    [SerializeField]
    private MMFeedbacks unequipRedFeedbacks = default;

    private static readonly int AnimatorColor = Animator.StringToHash("color");
    private static readonly int AnimatorInit = Animator.StringToHash("init");

    private Animator _animator;

    private bool _available;
    private bool _inUse;
    private PerkId _perkId;
    private Perk _perk;

    private GemMenuItem _currentItem;

    private void OnEnable()
    {
        if (this._animator == null) this._animator = GetComponent<Animator>();

        // Fields are written only on the unlocked path; nothing here clears them when the count is
        // too low.
        if (KingPerks.Perks.Count(p => p.Value.PerkType == PerkType.ItemSlot && p.Value.Acquired) > this.slotIndex)
        {
            this._available = true;

            if (ESAsync.KeyExists($"Perks.UISlot{this.slotIndex}"))
            {
                this._inUse = true;
                this._perkId = ESAsync.Load($"Perks.UISlot{this.slotIndex}", PerkId.None);
                this._perk = KingPerks.Perks[this._perkId];
                // The icon comes from the grid item, so it reflects that item's broken or
                // available state.
                this._currentItem = this.gemsMenuUI.GetGemItem(this._perkId);
                this.gemImage.overrideSprite = this._currentItem.GemIcon;
            }
        }

        UpdateAnimator(true);        
    }

    /// <summary>
    /// Changes only the animator state; the saved slot key and _inUse are left as they are.
    /// </summary>
    public void SetAvailable(bool available)
    {
        this._available = available;
        UpdateAnimator();
    }

    public void SetInUse(bool inUse, PerkId perkId = PerkId.None)
    {
        this._inUse = inUse;
        this._perkId = perkId;
        this._currentItem = gemsMenuUI.GetGemItem(perkId);

        if (this._inUse)
        {
            this._perk = KingPerks.Perks[this._perkId];
            // Saving the perk id here is what lets OnEnable restore this slot the next time the
            // menu opens.
            ESAsync.Save($"Perks.UISlot{this.slotIndex}", this._perkId);

            switch (this._perk.PerkType)
            {
                case PerkType.ItemWhite:
                    this.equipWhiteFeedbacks?.PlayFeedbacks();
                    break;
                case PerkType.ItemPurple:
                    this.equipPurpleFeedbacks?.PlayFeedbacks();
                    break;
                case PerkType.ItemRed:
                    this.equipRedFeedbacks?.PlayFeedbacks();
                    break;
            }

            this.gemImage.overrideSprite = this._currentItem.GemIcon;
        }
        else
        {
            ESAsync.DeleteKey($"Perks.UISlot{this.slotIndex}");

            // Picks the unequip feedback from the perk still held since equipping, so _perk is
            // cleared only after this.
            switch (this._perk.PerkType)
            {
                case PerkType.ItemWhite:
                    this.unequipWhiteFeedbacks?.PlayFeedbacks();
                    break;
                case PerkType.ItemPurple:
                    this.unequipPurpleFeedbacks?.PlayFeedbacks();
                    break;
                case PerkType.ItemRed:
                    this.unequipRedFeedbacks?.PlayFeedbacks();
                    break;
            }

            this._perk = null;
        }

        UpdateAnimator();
    }

    /// <summary>
    /// color is -1 for a locked slot, 0 for an unlocked empty slot, and 1, 2 or 3 for white, purple
    /// or red. init fires only on the start path and only for unlocked slots.
    /// </summary>
    private void UpdateAnimator(bool start = false)
    {
        if (this._available)
        {
            if (this._inUse && this._perk != null)
            {
                switch (this._perk.PerkType)
                {
                    case PerkType.ItemWhite:
                        this._animator.SetInteger(AnimatorColor, 1);
                        break;
                    case PerkType.ItemPurple:
                        this._animator.SetInteger(AnimatorColor, 2);
                        break;
                    case PerkType.ItemRed:
                        this._animator.SetInteger(AnimatorColor, 3);
                        break;
                }
            }
            else this._animator.SetInteger(AnimatorColor, 0);

            if (start) this._animator.SetTrigger(AnimatorInit);
        }
        else
        {
            this._animator.SetInteger(AnimatorColor, -1);
        }
    }
}
