/*
 * Represents one gem in the perk menu grid. On enable it binds to its perk in KingPerks.Perks,
 * loads the localized name and description, and reads from ESAsync whether the gem is broken,
 * whether it is available, and whether the player has already seen it in each state. Interact,
 * called by GemsMenuUI when this gem is selected and pressed, either refunds an acquired perk or
 * acquires it if a free slot and the colour limit allow, and plays accept or deny feedbacks.
 * SetSelected clears the one-time highlight and saves the viewed flag. UpdateAnimator maps the
 * acquired, available and broken state to animator triggers; the snap-to-state triggers are used
 * only from OnEnable.
 */
using static KingPerks;
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using MoreMountains.Tools;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class GemMenuItem : MonoBehaviour
{
    public PerkId PerkId => this.perk;
    public Perk GemPerk { get; private set; }

    public RectTransform RTransform { get; private set; }
    public string Name { get; private set; }
    public string Description { get; private set; }
    /// <summary>
    /// Available takes precedence, so a gem that is both available and broken shows the available
    /// sprite. A gem that is neither returns null.
    /// </summary>
    public Sprite GemIcon => !_available ? (!_broken ? null : gemBrokenImage.sprite) : gemAvailableImage.sprite;

    // --- DEBUG
    [NaughtyAttributes.ShowNativeProperty]
    public bool Broken => this._broken;
    [NaughtyAttributes.ShowNativeProperty]
    public bool Available => this._available;
    [NaughtyAttributes.ShowNativeProperty]
    public bool Acquired => GemPerk?.Acquired ?? false;
    // --- DEBUG

    [SerializeField]
    private PerkId perk = default;
    [SerializeField]
    private string brokenVariableKey = default;
    /// <summary>
    /// Read only by GemsMenuUI, which displays it as the price when the selected gem is broken.
    /// </summary>
    public int cost;

    [Header("References")]
    [SerializeField]
    private Image gemAvailableImage = default;
    [SerializeField]
    private Image gemBrokenImage = default;

    [Header("Feedbacks")]
    [SerializeField]
    private MMFeedbacks perkAcquireFeedbacks = default;
    [SerializeField]
    private MMFeedbacks perkAcquireDeniedFeedbacks = default;
    [SerializeField]
    private MMFeedbacks perkRefundFeedbacks = default;

    /// <summary>
    /// Start* triggers snap to a state without a transition, Equip/Unequip animate a change, and
    /// Highlight is a bool shown while a state is still unseen.
    /// </summary>
    private static readonly int AnimatorStartBroken = Animator.StringToHash("StartGemBroken");
    private static readonly int AnimatorStartUnequipped = Animator.StringToHash("StartGemUnequipped");
    private static readonly int AnimatorStartEquipped = Animator.StringToHash("StartGemEquipped");
    private static readonly int AnimatorUnequip = Animator.StringToHash("GemUnequip");
    private static readonly int AnimatorEquip = Animator.StringToHash("GemEquip");
    private static readonly int AnimatorHighlight = Animator.StringToHash("Highlight");

    private Animator _animator;

    private bool _broken;
    /// <summary>
    /// The _new* flags mean the gem is in that state but has not yet been selected in it; they
    /// drive the Highlight bool.
    /// </summary>
    private bool _newBroken;
    private bool _available;
    private bool _newAvailable;

    private bool _selected;

    private void OnEnable()
    {
        // Rebinds unless GemPerk already holds one of the three gem colours, so a null perk, or a
        // perk of any other type, is replaced on every enable.
        if(this.GemPerk == null ||
            !(this.GemPerk.PerkType == PerkType.ItemWhite ||
            this.GemPerk.PerkType == PerkType.ItemPurple ||
            this.GemPerk.PerkType == PerkType.ItemRed))
        {
            this.GemPerk = KingPerks.Perks[this.perk];
        }

        if(this._animator == null) this._animator = GetComponent<Animator>();

        this.Name = Fungus.Localization.GetLocalizedString($"Perks.{this.perk}.Name");
        this.Description = Fungus.Localization.GetLocalizedString($"Perks.{this.perk}");

        // Re-read on every enable, so state saved since the menu was last open is picked up.
        this._broken = ESAsync.KeyExists(this.brokenVariableKey);
        // A state counts as new only until SetSelected saves its Viewed key.
        this._newBroken = this._broken && !ESAsync.KeyExists($"Perks.{this.perk}.BrokenViewed");

        this._available = ESAsync.KeyExists($"Perks.{this.perk}");
        this._newAvailable = this._available && !ESAsync.KeyExists($"Perks.{this.perk}.AvailableViewed");

        // start=true picks the snap triggers, so the gem opens already in its state instead of
        // playing an equip transition.
        UpdateAnimator(true);        
    }

    private void Start()
    {
        // Set in Start, so it stays null until this object's Start has run.
        this.RTransform = (RectTransform)this.transform;
    }

    public bool Interact()
    {        
        // Denied outright unless the gem is available and GameManager.Instance.inThrone is set.
        if(!this.Available ||
            (!GameManager.Instance.inThrone))
        {
            this.perkAcquireDeniedFeedbacks?.PlayFeedbacks();
            return false;
        }

        // An acquired gem toggles off. The refund always succeeds here, and the caller then
        // empties the slot that held it.
        if(this.Acquired)
        {
            KingPerks.RefundPerk(this.perk);

            this.perkRefundFeedbacks?.PlayFeedbacks();
            UpdateAnimator();

            return true;
        }
        else
        {
            // Each count scans every perk: slots bought, gems of this colour acquired, and gems of
            // any colour acquired.
            int numSlotsAcquired = KingPerks.Perks.Count(p => p.Value.PerkType == PerkType.ItemSlot && p.Value.Acquired);
            int numItemTypeAcquired = KingPerks.Perks.Count(p => p.Value.PerkType == this.GemPerk.PerkType && p.Value.Acquired);
            int numItemAcquired = KingPerks.Perks.Count(p => (p.Value.PerkType == PerkType.ItemWhite || p.Value.PerkType == PerkType.ItemPurple || p.Value.PerkType == PerkType.ItemRed) && p.Value.Acquired);

            // A slot is free only when more slots than gems are acquired; with 3 slots and 3 gems
            // this fails.
            if(numSlotsAcquired > numItemAcquired)
            {
                // Colour caps are 3 white, 2 purple and 1 red. For example, with one red acquired
                // numItemTypeAcquired is 1, so a second red is denied.
                if((this.GemPerk.PerkType == PerkType.ItemWhite && numItemTypeAcquired < 3) ||
                    (this.GemPerk.PerkType == PerkType.ItemPurple && numItemTypeAcquired < 2) ||
                    (this.GemPerk.PerkType == PerkType.ItemRed && numItemTypeAcquired < 1))
                {
                    KingPerks.AcquirePerk(this.perk);

                    this.perkAcquireFeedbacks?.PlayFeedbacks();
                    UpdateAnimator();

                    return true;
                }
            }
        }

        // Reached when no slot is free or the colour cap is already full.
        this.perkAcquireDeniedFeedbacks?.PlayFeedbacks();
        return false;
    }

    public void SetSelected(bool selected)
    {
        this._selected = selected;

        if (this._selected)
        {            
            // Only one flag is cleared per selection. If both are new, the first selection clears
            // broken and a later one clears available.
            if (this._newBroken)
            {
                this._newBroken = false;
                this._animator.SetBool(AnimatorHighlight, false);
                ESAsync.Save($"Perks.{this.perk}.BrokenViewed", true);
                Debug.Log($"save broken {this.perk}");
            }
            else if (this._newAvailable)
            {
                this._newAvailable = false;
                this._animator.SetBool(AnimatorHighlight, false);
                ESAsync.Save($"Perks.{this.perk}.AvailableViewed", true);
                Debug.Log($"save available {this.perk}");
            }
        }
    }

    /// <summary>
    /// Acquired wins over available, and available wins over broken. The non-start path has no
    /// broken case, and a gem in none of these states sets nothing.
    /// </summary>
    public void UpdateAnimator(bool start = false)
    {
        if (start)
        {
            if (this.Acquired)
            {
                this._animator.SetTrigger(AnimatorStartEquipped);
            }
            else if (this._available)
            {
                this._animator.SetTrigger(AnimatorStartUnequipped);
                // Keeps the highlight on only while the available state is still unseen.
                this._animator.SetBool(AnimatorHighlight, this._newAvailable);
            }
            else if (this._broken)
            {
                this._animator.SetTrigger(AnimatorStartBroken);
                this._animator.SetBool(AnimatorHighlight, this._newBroken);
            }
        }
        else
        {
            if (this.Acquired)
            {
                this._animator.SetTrigger(AnimatorEquip);
            }
            else if (this._available)
            {
                this._animator.SetTrigger(AnimatorUnequip);
                this._animator.SetBool(AnimatorHighlight, this._newAvailable);
            }
        }
    }
}
