/*
 * A node in a perk tree UI that decides whether its perk can be bought, buys it on Interact, and
 * shows its state through an Animator "status" integer. Awake resolves the perk from
 * KingPerks.Perks. Each AbilityTreePath touching the node adds itself to paths during its own
 * Awake. A node is available when it is initial or when the node at the other end of any
 * registered path holds an acquired perk. Update then maps the state to a status each frame: 3
 * acquired, 1 available or selected, 0 locked. Interact shows status 2 for one frame after a
 * purchase.
 */
using System.Collections.Generic;
using System.Linq;
using Fungus;
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using MoreMountains.Tools;
using UnityEngine;
using UnityEngine.UI;

public class AbilityTreeNode : MonoBehaviour
{
    /// <summary>
    /// Resolved against KingPerks.Perks in Awake; a value of 0 makes Update leave the animator
    /// untouched.
    /// </summary>
    [SerializeField] private KingPerks.PerkId perk;

    [SerializeField] private bool initial;

    [Header("Feedbacks")] [SerializeField] private MMFeedbacks PerkMoveFeedbacks;
    [SerializeField] private MMFeedbacks PerkAcquireFeedbacks;
    [SerializeField] private MMFeedbacks PerkAcquireDeniedFeedbacks;
    [SerializeField] private MMFeedbacks PerkRefundFeedbacks;
    [SerializeField] private MMFeedbacks PerkRefundDeniedFeedbacks;

    private bool _selected;
    private Animator _animator;
    private static readonly int AnimatorStatus = Animator.StringToHash("status");
    /// <summary>
    /// Set by Interact so the next Update returns early and keeps status 2 on the animator for one
    /// frame before it is replaced by 3.
    /// </summary>
    private bool _acquiredLastFrame;
    private bool CanFB = true;

    /// <summary>
    /// Filled by AbilityTreePath.Awake, so availability checks are only complete after every
    /// connected path has woken.
    /// </summary>
    public readonly List<AbilityTreePath> paths = new();

    public KingPerks.PerkId PerkId => perk;

    public KingPerks.Perk Perk { get; private set; }

    public Selectable Selectable { get; set; }

    public bool Available => initial || CheckCanAcquire();

    public bool Selected
    {
        get => _selected;

        set
        {
            _selected = value;
            // Only selecting plays the move feedback; deselecting is silent.
            if (value) PerkMoveFeedbacks?.PlayFeedbacks();
        }
    }

    public bool Initial => initial;

    private void Awake()
    {
        Selectable = GetComponent<Selectable>();
        _animator = GetComponent<Animator>();
        Perk = KingPerks.Perks[perk];
    }

    /// <summary>
    /// Runs after scene Awakes, so paths are registered when Available is read below; item-slot
    /// perks share one localization key, and an empty lookup keeps the existing description.
    /// </summary>
    private void Start()
    {
        // If perk description from Localization system
        var locString = Perk.PerkType == KingPerks.PerkType.ItemSlot
            ? Localization.GetLocalizedString("Perks.Slot")
            : Localization.GetLocalizedString($"Perks.{perk}");

        if (!string.IsNullOrEmpty(locString)) Perk.Description = locString;


        if (Perk.Acquired)
            _animator.SetInteger(AnimatorStatus, 3);
        else if (Available)
            _animator.SetInteger(AnimatorStatus, 1);
        else
            _animator.SetInteger(AnimatorStatus, 0);
    }

    private void Update()
    {
        if (perk == 0) return;

        if(_acquiredLastFrame)
        {
            _acquiredLastFrame = false;
            return;
        }
        
        // Selected also yields status 1, so a locked node is highlighted while selected.
        if (Perk.Acquired)
            _animator.SetInteger(AnimatorStatus, 3);
        else if (Selected || Available)
            _animator.SetInteger(AnimatorStatus, 1);
        else
            _animator.SetInteger(AnimatorStatus, 0);
    }

    public void Interact()
    {
        if (Perk.Acquired)
        {
            PerkAcquireDeniedFeedbacks?.PlayFeedbacks();
        }

        else if (!Available || GameManager.Instance.currentAbilityPoints < Perk.Cost)
        {
            // Denied when the node is neither initial nor next to an acquired perk, or when points
            // fall short, e.g. 1 point against a cost of 2.
            PerkAcquireDeniedFeedbacks?.PlayFeedbacks();
        }
        else // Acquire
        {
            KingPerks.AcquirePerk(perk);
            // Records this perk id under the "Perks.LastPerkAcquired" key.
            ESAsync.Save("Perks.LastPerkAcquired", perk);

            _acquiredLastFrame = true;
            _animator.SetInteger(AnimatorStatus, 2);
            PerkAcquireFeedbacks?.PlayFeedbacks();
        }
    }

    /// <summary>
    /// For each path, whichever end is not this node is the neighbour whose perk must be acquired.
    /// </summary>
    private bool CheckCanAcquire()
    {
        // NOTE: ToNode and FromNode refer to lines, not checking for if they're the root node
        return paths.Any(path => path.FromNode != this ? path.FromNode.Perk.Acquired : path.ToNode.Perk.Acquired);
    }

    private bool CheckCanRefund()
    {
        return paths.Any(path => path.FromNode != this ? path.FromNode.Perk.Acquired : path.ToNode.Perk.Acquired);
    }
}
