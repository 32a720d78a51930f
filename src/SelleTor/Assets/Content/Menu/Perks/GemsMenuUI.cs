/*
 * Drives the gem menu: a 7-column by 6-row grid of GemMenuItem entries navigated with player 0's
 * Rewired input, a tweened pointer, a details panel and the GemMenuSlot equip slots. Each Update
 * first polls movement, which moves the cursor with wrap-around and a hold-to-repeat delay. It
 * then polls the interact button: this asks the selected item to acquire or refund its perk and,
 * on success, fills the first empty slot or empties the slot holding that perk. UpdateCounters
 * shows equipped gems per colour against their caps, and UpdateUI picks one of four panel layouts
 * from the gem's state. The first refresh after enable waits for the end of the frame.
 */
using DG.Tweening;
using static KingPerks;
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using MoreMountains.Tools;
using Rewired;
using System.Collections;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class GemsMenuUI : MonoBehaviour
{
    [Header("References")]
    [SerializeField]
    private GemMenuItem[] gems = default;
    /// <summary>
    /// Searched in array order, so a newly acquired gem goes into the first slot not in use.
    /// </summary>
    [SerializeField]
    private GemMenuSlot[] gemSlots = default;
    [SerializeField]
    private RectTransform pointer = default;
    [SerializeField]
    private Image gemImage = default;
    [SerializeField]
    private Image gemUnknownBlueImage = default;
    [SerializeField]
    private Image gemUnknownPurpleImage = default;
    [SerializeField]
    private Image gemUnknownRedImage = default;
    [SerializeField]
    private TMP_Text gemNameText = default;
    [SerializeField]
    private TMP_Text gemDescriptionText = default;
    [SerializeField]
    private TMP_Text kingDarkMaterialsText = default;
    [SerializeField]
    private TMP_Text gemDarkMaterialCostText = default;
    [SerializeField]
    private TMP_Text gemBrokenText = default;
    [SerializeField]
    private TMP_Text gemEquippedText = default;
    [SerializeField]
    private TMP_Text whiteCounter = default;
    [SerializeField]
    private TMP_Text purpleCounter = default;
    [SerializeField]
    private TMP_Text redCounter = default;
    [SerializeField]
    private GameObject equipButton = default;
    [SerializeField]
    private GameObject unequipButton = default;
    [SerializeField]
    private GameObject unknownIcon = default;
    [SerializeField]
    private GameObject warningThrone = default;

    [Header("Feedbacks")]
    [SerializeField]
    private MMFeedbacks scrollGemsFeedbacks = default;
    [SerializeField]
    private MMFeedbacks equipGemFeedbacks = default;
    [SerializeField]
    private MMFeedbacks unequipGemFeedbacks = default;
    [SerializeField]
    private MMFeedbacks cantEquipGemFeedbacks = default;

    private Player _player;

    /// <summary>
    /// Created on the first move with auto-kill off, then reused for every later move.
    /// </summary>
    private Tweener _pointerTweener;

    /// <summary>
    /// Row and column wrap independently; the index is derived from them and clamped to the array.
    /// </summary>
    private int _currentGemRow;
    private int _currentGemColumn;
    private int _currentGemIndex;

    /// <summary>
    /// -1 means no direction is held, so the next push moves at once. Otherwise, moves wait until
    /// this unscaled time.
    /// </summary>
    private float _nextScrollTime = -1f;

    private string _equippedText;
    private string _unequippedText;
    private string _unknownText;

    private void OnEnable()
    {
        StartCoroutine(OnEnableCoroutine());

        this._equippedText = Fungus.Localization.GetLocalizedString("Perks.ItemEquipped");
        this._unequippedText = Fungus.Localization.GetLocalizedString("Perks.ItemUnequipped");
        this._unknownText = Fungus.Localization.GetLocalizedString("Perks.UnKnow");
    }

    /// <summary>
    /// Resets the cursor to the first gem on every open. The wait lets the items' own enable logic
    /// run before the pointer is placed and the panel is drawn.
    /// </summary>
    private IEnumerator OnEnableCoroutine()
    {
        this._currentGemRow = 0;
        this._currentGemColumn = 0;
        this._currentGemIndex = 0;

        yield return new WaitForEndOfFrame();

        this.pointer.position = this.gems[this._currentGemIndex].RTransform.position;
        this.gems[this._currentGemIndex].SetSelected(true);

        this.warningThrone.SetActive(!GameManager.Instance.inThrone);

        UpdateCounters();
        UpdateUI();
    }

    private void Start()
    {
        this._player = ReInput.players.GetPlayer(0);

        // In this scene every filled slot is emptied when the menu starts. This deletes the slot
        // save keys but does not refund the perks.
        if (SceneManager.GetActiveScene().name == "BossRushPreFightRoom")
        {
            foreach (var gemSlot in this.gemSlots)
            {
                if (gemSlot.InUse)
                {
                    gemSlot.SetInUse(false);
                }
            }

            UpdateCounters();
            UpdateUI();
        }
    }

    private void Update()
    {
        HandleSelection();
        HandleInteraction();
    }

    private void HandleSelection()
    {
        Vector2 direction = this._player.GetAxis2D(14, 15);

        // Keyboard and mouse use a smaller dead zone (0.15) than controllers (0.5).
        var threshold = 0.5f;
        ControllerType controllerType = ReInput.controllers.GetLastActiveControllerType();
        if (controllerType.Equals(ControllerType.Keyboard) || controllerType.Equals(ControllerType.Mouse))
        {
            threshold = 0.15f;
        }

        // Letting go resets the repeat timer, so the next push moves immediately.
        if (direction.magnitude < threshold)
        {
            this._nextScrollTime = -1f;
            return;
        }

        bool move = false;

        if (direction.x < -threshold)
        {
            if (Time.unscaledTime > this._nextScrollTime)
            {
                // C# % keeps the sign, so (0 - 1) % 7 is -1; the next line adds 7 so column 0
                // wraps left to 6.
                this._currentGemColumn = (this._currentGemColumn - 1) % 7;
                this._currentGemColumn = this._currentGemColumn < 0 ? this._currentGemColumn + 7 : this._currentGemColumn;

                move = true;
            }
        }
        else if (direction.x > threshold)
        {
            if(Time.unscaledTime > this._nextScrollTime)
            {
                this._currentGemColumn = (this._currentGemColumn + 1) % 7;

                move = true;
            }
        }

        // Vertical input is checked separately from horizontal, so a diagonal push changes both
        // row and column in one step.
        if (direction.y < -threshold)
        {
            if (Time.unscaledTime > this._nextScrollTime)
            {
                // Negative y moves down a row; row 5 + 1 wraps to 0.
                this._currentGemRow = (this._currentGemRow + 1) % 6;

                move = true;
            }
        }
        else if (direction.y > threshold)
        {
            if (Time.unscaledTime > this._nextScrollTime)
            {
                this._currentGemRow = (this._currentGemRow - 1) % 6;
                this._currentGemRow = this._currentGemRow < 0 ? this._currentGemRow + 6 : this._currentGemRow;

                move = true;
            }
        }

        if (move)
        {
            this.scrollGemsFeedbacks?.StopFeedbacks();
            this.scrollGemsFeedbacks?.PlayFeedbacks();

            this.gems[this._currentGemIndex].SetSelected(false);

            var previousIndex = this._currentGemIndex;
            // Clamped because the grid may hold fewer than 42 gems. For example, with 40 gems, row
            // 5 column 6 gives 41, which lands on index 39.
            this._currentGemIndex = Mathf.Clamp(this._currentGemRow * 7 + this._currentGemColumn, 0, gems.Length - 1);
            this.gems[this._currentGemIndex].SetSelected(true);

            // The first step of a hold waits 0.25 s before repeating, because _nextScrollTime is
            // still -1 then; later repeats wait 0.1 s.
            this._nextScrollTime = Time.unscaledTime + (this._nextScrollTime < 0f ? 0.25f : 0.1f);

            if (this._pointerTweener == null)
            {
                this._pointerTweener = this.pointer.DOMove(
                    this.gems[this._currentGemIndex].RTransform.position, 0.2f)
                    .SetUpdate(true)
                    .SetEase(Ease.OutExpo)
                    .SetAutoKill(false);
            }
            else
            {
                // Reuses the one tween, restarting it from the previous gem's position to the new
                // gem's position.
                this._pointerTweener
                    .SetTarget(this.pointer)
                    .ChangeValues(this.gems[previousIndex].RTransform.position, this.gems[this._currentGemIndex].RTransform.position)
                    .Play();
            }

            UpdateUI();
        }
    }

    private void HandleInteraction()
    {
        // GetButtonDown fires once per press, so holding the button does not toggle repeatedly.
        if (this._player.GetButtonDown(16))
        {
            if (this.gems[this._currentGemIndex].Interact())
            {
                // Interact toggles acquisition, so reading Acquired afterwards tells whether the
                // press equipped or unequipped the gem.
                if (this.gems[this._currentGemIndex].Acquired)
                {
                    foreach (var gemSlot in this.gemSlots)
                    {
                        if (!gemSlot.InUse)
                        {
                            this.equipGemFeedbacks?.PlayFeedbacks();
                            gemSlot.SetInUse(true, this.gems[this._currentGemIndex].PerkId);
                            break;
                        }
                    }
                }
                else
                {
                    foreach (var gemSlot in this.gemSlots)
                    {
                        // Only the first slot holding this perk id is emptied.
                        if (gemSlot.InUse && gemSlot.PerkId == this.gems[this._currentGemIndex].PerkId)
                        {
                            this.unequipGemFeedbacks?.PlayFeedbacks();
                            gemSlot.SetInUse(false);
                            break;
                        }
                    }
                }

                UpdateCounters();
                UpdateUI();
            }
            else this.cantEquipGemFeedbacks?.PlayFeedbacks();
        }
    }

    /// <summary>
    /// Acquired is checked before Available and Broken, so an equipped gem always gets the equipped
    /// layout. Only the broken layout writes the dark-material total and the gem cost.
    /// </summary>
    private void UpdateUI()
    {
        var currentGem = this.gems[this._currentGemIndex];

        if (currentGem.Acquired)      
        {
            this.gemNameText.text = currentGem.Name;
            this.gemDescriptionText.text = currentGem.Description;

            this.gemImage.sprite = currentGem.GemIcon;
            this.gemEquippedText.text = this._equippedText;
            this.gemEquippedText.gameObject.SetActive(true);

            this.gemBrokenText.gameObject.SetActive(false);
            this.gemImage.gameObject.SetActive(true);
            this.gemUnknownBlueImage.gameObject.SetActive(false);
            this.gemUnknownPurpleImage.gameObject.SetActive(false);
            this.gemUnknownRedImage.gameObject.SetActive(false);
            this.equipButton.SetActive(false);
            this.unequipButton.SetActive(true);
            this.unknownIcon.SetActive(false);
        }
        else if(currentGem.Available)      
        {
            this.gemNameText.text = currentGem.Name;
            this.gemDescriptionText.text = currentGem.Description;

            this.gemImage.sprite = currentGem.GemIcon;
            this.gemEquippedText.text = this._unequippedText;
            this.gemEquippedText.gameObject.SetActive(true);

            this.gemBrokenText.gameObject.SetActive(false);
            this.gemImage.gameObject.SetActive(true);
            this.gemUnknownBlueImage.gameObject.SetActive(false);
            this.gemUnknownPurpleImage.gameObject.SetActive(false);
            this.gemUnknownRedImage.gameObject.SetActive(false);
            this.equipButton.SetActive(true);
            this.unequipButton.SetActive(false);
            this.unknownIcon.SetActive(false);
        }
        else if (currentGem.Broken)
        {
            this.gemNameText.text = currentGem.Name;
            this.gemDescriptionText.text = currentGem.Description;
            this.kingDarkMaterialsText.text = GameManager.Instance.darkMaterials.ToString();
            this.gemDarkMaterialCostText.text = currentGem.cost.ToString();

            this.gemImage.sprite = currentGem.GemIcon;
            this.gemEquippedText.gameObject.SetActive(false);

            this.gemBrokenText.gameObject.SetActive(true);
            this.gemImage.gameObject.SetActive(true);
            this.gemUnknownBlueImage.gameObject.SetActive(false);
            this.gemUnknownPurpleImage.gameObject.SetActive(false);
            this.gemUnknownRedImage.gameObject.SetActive(false);
            this.equipButton.SetActive(false);
            this.unequipButton.SetActive(false);
            this.unknownIcon.SetActive(false);
        }
        else
        {
            // An undiscovered gem hides its name and description and shows only the unknown image
            // for its perk type.
            this.gemNameText.text = this._unknownText;
            this.gemDescriptionText.text = string.Empty;

            this.unknownIcon.SetActive(true);
            this.gemEquippedText.gameObject.SetActive(false);

            this.gemBrokenText.gameObject.SetActive(false);
            this.gemImage.gameObject.SetActive(false);
            this.equipButton.SetActive(false);
            this.unequipButton.SetActive(false);

            switch(currentGem.GemPerk.PerkType)
            {
                case PerkType.ItemWhite:
                    this.gemUnknownBlueImage.gameObject.SetActive(true);
                    this.gemUnknownPurpleImage.gameObject.SetActive(false);
                    this.gemUnknownRedImage.gameObject.SetActive(false);
                    break;
                case PerkType.ItemPurple:
                    this.gemUnknownBlueImage.gameObject.SetActive(false);
                    this.gemUnknownPurpleImage.gameObject.SetActive(true);
                    this.gemUnknownRedImage.gameObject.SetActive(false);
                    break;
                case PerkType.ItemRed:
                    this.gemUnknownBlueImage.gameObject.SetActive(false);
                    this.gemUnknownPurpleImage.gameObject.SetActive(false);
                    this.gemUnknownRedImage.gameObject.SetActive(true);
                    break;
            }
        }
    }

    /// <summary>
    /// Each denominator is the colour cap limited by the slots owned; with 2 slots, white shows n /
    /// 2, purple n / 2 and red n / 1.
    /// </summary>
    private void UpdateCounters()
    {
        var numSlotsAcquired = KingPerks.Perks.Count(p => p.Value.PerkType == PerkType.ItemSlot && p.Value.Acquired);
        var numWhiteAcquired = KingPerks.Perks.Count(p => p.Value.PerkType == PerkType.ItemWhite && p.Value.Acquired);
        var numPurpleAcquired = KingPerks.Perks.Count(p => p.Value.PerkType == PerkType.ItemPurple && p.Value.Acquired);
        var numRedAcquired = KingPerks.Perks.Count(p => p.Value.PerkType == PerkType.ItemRed && p.Value.Acquired);

        this.whiteCounter.text = $"{numWhiteAcquired} / {Mathf.Min(3, numSlotsAcquired)}";
        this.purpleCounter.text = $"{numPurpleAcquired} / {Mathf.Min(2, numSlotsAcquired)}";
        this.redCounter.text = $"{numRedAcquired} / {Mathf.Min(1, numSlotsAcquired)}";
    }

    /// <summary>
    /// Returns null when no grid item has this id; GemMenuSlot reads GemIcon from the result.
    /// </summary>
    public GemMenuItem GetGemItem(PerkId perkId)
    {
        return this.gems.FirstOrDefault(gem => gem.PerkId == perkId);
    }
}
