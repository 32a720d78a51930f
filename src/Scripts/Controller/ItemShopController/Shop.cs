/*
 * Runs an item shop menu for Rewired player 0. OpenShop builds one ShopItemList row for each
 * ShopItem whose save-key rule passes, shows the panel, selects the first row and starts two
 * coroutines that move the selection with axis 15. While the shop is open, Update eases the list
 * so the selected row stays in the viewport, scrolls the description, and reads button 16 to buy
 * and button 17 to close. CloseShop stops the coroutines and destroys the rows, so each OpenShop
 * rebuilds them from items. FlowchartBeingUsed pauses input and selection, and
 * GameManager.Instance.Shopping mirrors the open state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Fungus;
using MoreMountains.Feedbacks;
using MoreMountains.CorgiEngine;
using FluffyUnderware.DevTools.Extensions;
using MoreMountains.Tools;
using NaughtyAttributes;
using Rewired;
using Scripts.Controller.ProgressControllers;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using static ProgressController;
using WaitUntil = UnityEngine.WaitUntil;

public class Shop : MonoBehaviour
{
    [Header("Shop Settings")] 
    [SerializeField] private string shopId;
    public bool blackSmithShop;
    /// <summary>
    /// The configured catalogue. OnValidate regenerates each entry's keys, and OpenShop filters the
    /// entries into rows.
    /// </summary>
    [SerializeField] private ShopItem[] items;
    [SerializeField] private ShopItemList itemListPrefab;
    [SerializeField] private GameObject shop;
    public Flowchart shopFlowchart;
    
    [Header("List References")] 
    [SerializeField] private RectTransform listViewport;
    [SerializeField] private RectTransform listContent;
    [SerializeField] private RectTransform listScrollUpImage;
    [SerializeField] private RectTransform listScrollDownImage;
    [SerializeField] private GameObject currencyGameObject;
    [SerializeField] private GameObject GemRepairedHUD;

    [Header("Scroll Settings")] 
    [SerializeField] private float scrollSpeed = 1000f;
    [SerializeField] private float descriptionScrollSpeed = 500f;

    [Header("Description References")] 
    [SerializeField] private RectTransform descriptionViewport;
    [SerializeField] private TMP_Text descriptionText;
    [SerializeField] private RectTransform descriptionScrollUpImage;
    [SerializeField] private RectTransform descriptionScrollDownImage;

    [Header("Feedbacks")]
    [SerializeField] private MMFeedbacks listScrollFeedbacks;
    [SerializeField] private MMFeedbacks purchasedFeedbacks;
    [SerializeField] private MMFeedbacks commonBuyFeedbacks;
    [SerializeField] private MMFeedbacks openDescriptionFeedbacks;
    [SerializeField] private MMFeedbacks closeDescriptionFeedbacks;
    [SerializeField] private MMFeedbacks listDescriptionScrollFeedbacks;
    [SerializeField] private MMFeedbacks closeShopFeedbacks;

    /// <summary>
    /// Rows in items order, so positions match _currentIndex; CloseShop empties it.
    /// </summary>
    private readonly List<ShopItemList> _allItems = new();

    /// <summary>
    /// Last valid row index, set to Count - 1 when the shop opens; -1 means there are no rows.
    /// </summary>
    private int _maxIndex = -1;
    /// <summary>
    /// -1 means no selection yet, which also makes SetSelected skip the scroll feedback.
    /// </summary>
    private int _currentIndex = -1;
    private bool _isOpen = false;
    private bool _closingShop = false;
    /// <summary>
    /// When false, DescriptionScroll moves the description text with axis 15 instead of the list
    /// selection moving.
    /// </summary>
    private bool _scrollInList = true;
    /// <summary>
    /// While true, buy and close input, selection steps and the list arrows are suppressed.
    /// </summary>
    private bool flowchartBeingUsed = false;

    private Player _player;
    private ShopItemList _currentSelected;

    /// <summary>
    /// SmoothDamp velocity carried between frames by AutoMoveScroll.
    /// </summary>
    private Vector2 _listScrollVelocity = Vector2.zero;

    /// <summary>
    /// World Y of the description's top edge after a reset; DescriptionScroll scrolls back down to
    /// it.
    /// </summary>
    private float _initialDescriptionY;
    /// <summary>
    /// Highest Y the description may reach so that its bottom lines up with the viewport bottom.
    /// </summary>
    private float _maxDescriptionY;

    private Coroutine _scrollDownCoroutine, _scrollUpCoroutine;

    public MMFeedbacks PurchasedFeedbacks => purchasedFeedbacks;

    public string ShopId => shopId;

    #region MonoBehaviour Methods

    private void Start()
    {
        // Must be set here, before Update and the coroutines read _player.
        _player = ReInput.players.GetPlayer(0);

        ChekDlcItems();
    }

    private void Update()
    {
        if (!_isOpen)
        {
            return;
        }

        AutoMoveScroll();
        DescriptionScroll();
        HandleInput();
    }

    #endregion

    #region Controller Input Handling

    private void HandleInput()
    {
        // Both buttons are ignored while _closingShop or flowchartBeingUsed is set.
        if (_player.GetButtonDown(16) && !_closingShop && !flowchartBeingUsed)
        {
            // No row is selected when every item was filtered out.
            if (_currentSelected != null)
            {
                _currentSelected.Buy();
            }
        }

        if (_player.GetButtonDown(17) && !_closingShop && !flowchartBeingUsed)
        {
            CloseShop();
        }
    }

    #endregion

    /// <summary>
    /// Called from outside once a purchase is accepted; needs a selected row, because
    /// _currentSelected is used directly.
    /// </summary>
    public void BuyConfirmed()
    {
        _currentSelected.BuyConfirmed();
        commonBuyFeedbacks?.PlayFeedbacks();
    }

    #region CorgiShopMethods

    [Button()]
    public void OpenShop()
    {
        // Prevents building a second set of rows.
        if (_isOpen)
        {
            return;
        }

        // With an empty catalogue the panel never opens and _isOpen stays false.
        if (items.Length == 0)
        {
            return;
        }

        foreach (ShopItem item in items)
        {
            // An item shows if it has neither flag, if CanShow is set and the save key exists, or
            // if NoShow is set and the key is missing. With both flags set, one of the last two
            // clauses always holds, so the item always shows.
            if (!item.CanShowIfVariableExists && !item.NoShowIfVariableExists || (item.CanShowIfVariableExists && ESAsync.KeyExists(item.EasySaveVariable) || item.NoShowIfVariableExists && !ESAsync.KeyExists(item.EasySaveVariable)))
            {
                ShopItemList shopItemList =
                    Instantiate(itemListPrefab, Vector3.zero, Quaternion.identity, listContent);
                shopItemList.Initialize(this, item);

                _allItems.Add(shopItemList);
            }
        }

        shop.SetActive(true);
        if (blackSmithShop)
            GemRepairedHUD.SetActive(true);
        
        // If every item was filtered out, this is -1 and SelectFirst selects nothing, yet the shop
        // still opens.
        _maxIndex = _allItems.Count - 1;
        SelectFirst();

        // Both coroutines loop until CloseShop stops them or the component is disabled.
        _scrollDownCoroutine = StartCoroutine(ScrollDownCoroutine());
        _scrollUpCoroutine = StartCoroutine(ScrollUpCoroutine());

        _isOpen = true;
        GameManager.Instance.Shopping = true;
    }

    [Button()]
    public void CloseShop()
    {
        if (!_isOpen)
        {
            return;
        }

        shop.SetActive(false);
        if (blackSmithShop)
            GemRepairedHUD.SetActive(false);

        // Stopping them before the rows are destroyed keeps them from selecting destroyed rows.
        if (_scrollDownCoroutine != null)
        {
            StopCoroutine(_scrollDownCoroutine);
        }

        if (_scrollUpCoroutine != null)
        {
            StopCoroutine(_scrollUpCoroutine);
        }

        // Puts the list back at its anchored origin for the next opening.
        listContent.anchoredPosition = Vector2.zero;

        _currentIndex = -1;

        listDescriptionScrollFeedbacks?.StopFeedbacks();

        foreach (ShopItemList item in _allItems)
        {
            Destroy(item.gameObject);
        }

        _allItems.Clear();
        
        closeShopFeedbacks?.PlayFeedbacks();

        _isOpen = false;
        GameManager.Instance.Shopping = false;
    }

    #endregion

    #region Item List Methods

    /// <summary>
    /// Steps one row down when the axis first passes the threshold. While the axis is held it waits
    /// about 0.3 s of unscaled time, then repeats every 0.1 s of real time, so a one-second hold
    /// steps at roughly 0, 0.3, 0.4, 0.5 s and so on. Releasing the axis, or a flowchart starting,
    /// returns it to waiting. Unscaled timing keeps it working when timeScale is 0.
    /// </summary>
    private IEnumerator ScrollDownCoroutine()
    {
        do
        {
            yield return new WaitUntil(() => _player != null && ScrollDownConditions());

            // Input that arrives while a flowchart is active is dropped, and the outer loop waits
            // again.
            if (!flowchartBeingUsed)
            {
                SetSelected(_currentIndex + 1);

                for (float t = 0f; t <= 1f; t += Time.unscaledDeltaTime / 0.3f)
                {
                    yield return null;

                    if (!ScrollDownConditions() || flowchartBeingUsed)
                    {
                        break;
                    }
                }

                while (ScrollDownConditions())
                {
                    if (flowchartBeingUsed)
                    {
                        break;
                    }

                    SetSelected(_currentIndex + 1);
                    yield return new WaitForSecondsRealtime(0.1f);
                }
            }
        } while (isActiveAndEnabled);

        yield break;
    }

    /// <summary>
    /// Down means axis 15 below -0.5, or below -0.1 if the last active controller was a mouse or
    /// keyboard. An axis value of -0.3 therefore counts on a keyboard but not on a gamepad.
    /// </summary>
    private bool ScrollDownConditions()
    {
        float conditionValue = -0.5f;
        ControllerType controllerType = ReInput.controllers.GetLastActiveControllerType();
        if (controllerType.Equals(ControllerType.Mouse) || controllerType.Equals(ControllerType.Keyboard))
        {
            conditionValue = -0.1f;
        }

        return _player.GetAxis(15) < conditionValue;
    }

    /// <summary>
    /// Mirror of ScrollDownCoroutine that steps one row up. Both coroutines share _currentIndex,
    /// and SetSelected ignores any step past row 0.
    /// </summary>
    private IEnumerator ScrollUpCoroutine()
    {
        do
        {
            yield return new WaitUntil(() => _player != null && ScrollUpConditions());

            if (!flowchartBeingUsed)
            {
                SetSelected(_currentIndex - 1);

                for (float t = 0f; t <= 1f; t += Time.unscaledDeltaTime / 0.3f)
                {
                    yield return null;

                    if (!ScrollUpConditions() || flowchartBeingUsed)
                    {
                        break;
                    }
                }

                while (ScrollUpConditions())
                {
                    if (flowchartBeingUsed)
                    {
                        break;
                    }

                    SetSelected(_currentIndex - 1);
                    yield return new WaitForSecondsRealtime(0.1f);
                }
            }
        } while (isActiveAndEnabled);

        yield break;
    }

    /// <summary>
    /// Mirror of ScrollDownConditions, with thresholds of 0.5 and 0.1.
    /// </summary>
    private bool ScrollUpConditions()
    {
        float conditionValue = 0.5f;
        ControllerType controllerType = ReInput.controllers.GetLastActiveControllerType();
        if (controllerType.Equals(ControllerType.Mouse) || controllerType.Equals(ControllerType.Keyboard))
        {
            conditionValue = 0.1f;
        }

        return _player.GetAxis(15) > conditionValue;
    }

    /// <summary>
    /// Button 16 switches axis 15 to the description and stops the list coroutines; button 17
    /// restarts them and returns to the list. These are the same buttons HandleInput uses to buy
    /// and close. The early return lets only one branch run per call.
    /// </summary>
    private void SwitchScroll()
    {
        if (_scrollInList && _player.GetButtonDown(16))
        {
            _scrollInList = false;

            if (_scrollDownCoroutine != null)
            {
                StopCoroutine(_scrollDownCoroutine);
            }

            if (_scrollUpCoroutine != null)
            {
                StopCoroutine(_scrollUpCoroutine);
            }

            openDescriptionFeedbacks?.PlayFeedbacks();

            return;
        }

        if (!_scrollInList && _player.GetButtonDown(17))
        {
            _scrollInList = true;

            _scrollDownCoroutine = StartCoroutine(ScrollDownCoroutine());
            _scrollUpCoroutine = StartCoroutine(ScrollUpCoroutine());

            closeDescriptionFeedbacks?.PlayFeedbacks();
            listDescriptionScrollFeedbacks?.StopFeedbacks();
        }
    }

    /// <summary>
    /// Measures how far the selected row sticks out of the viewport and eases listContent by that
    /// amount with SmoothDamp: 0.1 s smooth time, speed capped at scrollSpeed, unscaled time. It
    /// then shows the arrows when content extends more than 0.1 past the viewport. Example:
    /// viewport bottom 0 and row bottom -2 give offset 2, so the content moves up 2.
    /// </summary>
    private void AutoMoveScroll()
    {
        if (!_currentSelected)
        {
            return;
        }

        float offset = 0f;
        Vector3[] viewportPoints = new Vector3[4];
        listViewport.GetWorldCorners(viewportPoints);
        Vector3[] itemPoints = new Vector3[4];
        _currentSelected.RTransform.GetWorldCorners(itemPoints);
        // Corner 0 is bottom-left and corner 1 is top-left. A row taller than the viewport takes
        // the first branch and aligns only its bottom.
        if (viewportPoints[0].y > itemPoints[0].y)
        {
            offset = viewportPoints[0].y - itemPoints[0].y;
        }
        else if (viewportPoints[1].y < itemPoints[1].y)
        {
            offset = viewportPoints[1].y - itemPoints[1].y;
        }

        // Once the row is inside, the offset is 0 and the target equals the current position, so
        // the motion settles.
        Vector2 destination = listContent.position + Vector3.up * offset;
        listContent.position = Vector2.SmoothDamp(listContent.position, destination, ref _listScrollVelocity, 0.1f,
            scrollSpeed, Time.unscaledDeltaTime);

        Vector3[] contentPoints = new Vector3[4];
        listContent.GetWorldCorners(contentPoints);

        if (!flowchartBeingUsed)
        {
            listScrollUpImage.gameObject.SetActive(viewportPoints[1].y < contentPoints[1].y - 0.1f);
            listScrollDownImage.gameObject.SetActive(viewportPoints[0].y > contentPoints[0].y + 0.1f);
        }
        else
        {
            listScrollUpImage.gameObject.SetActive(false);
            listScrollDownImage.gameObject.SetActive(false);
        }
    }

    #endregion

    #region Description Methods

    /// <summary>
    /// Returns the text to its anchored origin and records the Y limits used by DescriptionScroll.
    /// </summary>
    private void ResetDescriptionScroll()
    {
        descriptionText.transform.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
        // Forces layout so the corners below reflect the new text's size in this frame.
        Canvas.ForceUpdateCanvases();

        Vector3[] viewportPoints = new Vector3[4];
        descriptionViewport.GetWorldCorners(viewportPoints);
        Vector3[] descriptionPoints = new Vector3[4];
        descriptionText.transform.GetComponent<RectTransform>().GetWorldCorners(descriptionPoints);

        // Example: top at 5, text bottom at -3, viewport bottom at 0 gives max(5, 5 + 3) = 8. If
        // the text bottom were at 1, the result is max(5, 4) = 5, so there is no room to scroll.
        _maxDescriptionY = Mathf.Max(descriptionPoints[1].y, descriptionPoints[1].y + (viewportPoints[0].y - descriptionPoints[0].y));
        _initialDescriptionY = descriptionPoints[1].y;
    }

    /// <summary>
    /// In description mode, axis values below -0.3 move the text up toward _maxDescriptionY and
    /// values above 0.3 move it back toward _initialDescriptionY. Speed scales with axis strength,
    /// and MoveTowards never overshoots the limit. Example: speed 500, axis -0.6, frame 0.02 s
    /// moves 6 units. The arrows update in both modes.
    /// </summary>
    private void DescriptionScroll()
    {
        if (!_scrollInList)
        {
            float axisInput = _player.GetAxis(15);
            if (axisInput < -0.3f)
            {
                Vector2 velocity = descriptionText.transform.position;
                velocity.y = _maxDescriptionY;

                descriptionText.transform.position = Vector2.MoveTowards(
                    descriptionText.transform.position, velocity,
                    descriptionScrollSpeed * -axisInput * Time.unscaledDeltaTime);

                // The check stops a held axis from restarting the loop feedback every frame.
                if (listDescriptionScrollFeedbacks && !listDescriptionScrollFeedbacks.IsPlaying)
                {
                    listDescriptionScrollFeedbacks?.PlayFeedbacks();
                }
            }
            else if (axisInput > 0.3f)
            {
                Vector2 velocity = descriptionText.transform.position;
                velocity.y = _initialDescriptionY;

                descriptionText.transform.position = Vector2.MoveTowards(
                    descriptionText.transform.position, velocity,
                    descriptionScrollSpeed * axisInput * Time.unscaledDeltaTime);

                if (listDescriptionScrollFeedbacks && !listDescriptionScrollFeedbacks.IsPlaying)
                {
                    listDescriptionScrollFeedbacks?.PlayFeedbacks();
                }
            }
            else
            {
                listDescriptionScrollFeedbacks?.StopFeedbacks();
            }
        }

        descriptionScrollUpImage.gameObject.SetActive(descriptionText.transform.position.y > _initialDescriptionY);
        descriptionScrollDownImage.gameObject.SetActive(descriptionText.transform.position.y < _maxDescriptionY);
    }

    #endregion

    /// <summary>
    /// Forcing -1 lets index 0 pass SetSelected's unchanged-index check and also skips the scroll
    /// feedback.
    /// </summary>
    private void SelectFirst()
    {
        _currentIndex = -1;
        SetSelected(0);
    }
    
    /// <summary>
    /// Sets Animator layer 2 to full weight on every row and hides the currency display.
    /// AppearItemList reverses both and turns both list arrows on, and AutoMoveScroll corrects the
    /// arrows on the next open frame.
    /// </summary>
    public void HideItemList()
    {
        foreach (ShopItemList item in _allItems)
        {
            item.GetComponent<Animator>().SetLayerWeight(2, 1);
        }

        currencyGameObject.SetActive(false);
    }

    public void AppearItemList()
    {
        foreach (ShopItemList item in _allItems)
        {
            item.GetComponent<Animator>().SetLayerWeight(2, 0);
        }

        currencyGameObject.SetActive(true);
        listScrollUpImage.gameObject.SetActive(true);
        listScrollDownImage.gameObject.SetActive(true);
    }

    /// <summary>
    /// Ignores unchanged or out-of-range indices, so stepping past either end does nothing.
    /// Example: with _maxIndex 4, index 5 returns without any change.
    /// </summary>
    private void SetSelected(int index)
    {
        if (index == _currentIndex || index < 0 || index > _maxIndex)
        {
            return;
        }

        if (_currentIndex != -1)
        {
            listScrollFeedbacks?.PlayFeedbacks();
        }

        if (_currentSelected)
        {
            _currentSelected.SetSelected(false);
        }

        _currentIndex = index;

        _currentSelected = _allItems[_currentIndex];

        if (_currentSelected)
        {
            _currentSelected.SetSelected(true);
            if (descriptionText)
            {
                descriptionText.text = Localization.GetLocalizedString(_currentSelected.ShopItem.LocalizationDescriptionKey);
            }
        }
        else if (descriptionText)
        {
            descriptionText.text = string.Empty;
        }

        // Runs after the text changes so the limits fit the new description's length.
        ResetDescriptionScroll();
    }

    public void FlowchartBeingUsed(bool value)
    {
        flowchartBeingUsed = value;
    }

    /// <summary>
    /// Editor callback that refreshes every item's keys whenever inspector values change.
    /// </summary>
    private void OnValidate()
    {
        for (int i = 0; i < items.Length; i++)
        {
            items[i].GenerateKeys(this);
        }
    }

    /// <summary>
    /// One-time save migration. The first run sets the guard flag. Then, if DashReloadArrow is true
    /// and the red gem item isn't marked bought, it marks the item bought and reports the purchase
    /// to Progress. Later runs stop at the first check.
    /// </summary>
    private void ChekDlcItems()
    {
        if (ESAsync.Load("DLC.AsnurAdderItemCheck", false))
        {
            return;
        }
        
        // The flag is saved before the check, so the migration runs at most once even when the
        // condition fails.
        ESAsync.Save("DLC.AsnurAdderItemCheck", true);
        
        bool redGemPrestidigitacion = ESAsync.Load("Shop.Asnur.RedGemPrestidigitacion.20", false);
        bool dashReloadArrow = ESAsync.Load("DashReloadArrow", false);
        if (!redGemPrestidigitacion & dashReloadArrow)
        {
            ESAsync.Save("Shop.Asnur.RedGemPrestidigitacion.20", true);
            Progress.ItemBoughtToAsnur(ProgressConstants.AsnurBuyableItems.Prestidigitation);
        }
    }
    
    #region ShopItem

    /// <summary>
    /// Inspector data for one catalogue entry; GenerateKeys derives its keys rather than anyone
    /// typing them.
    /// </summary>
    [Serializable]
    public class ShopItem
    {
        [SerializeField] private string id;
        [SerializeField] private Sprite icon;
        [SerializeField] private int cost;
        [SerializeField] private bool infiniteBuys;
        [SerializeField] private bool potion;
        [SerializeField] private bool darkPortal;
        [SerializeField] private bool isMarker;
        [SerializeField] private bool canShowIfESVariableExists;
        [SerializeField] private bool noShowIfESVariableExists;
        /// <summary>
        /// Save key that OpenShop tests for both the show flag and the hide flag.
        /// </summary>
        [SerializeField, ShowIf("canShowIfVariableExists")] private string easySaveVariable;

        [SerializeField] private MMFeedbacks buyFeedbacks;
        [SerializeField] private MMFeedbacks askBuyFeedbacks;
        [SerializeField] private MMFeedbacks cantBuyFeedbacks;

        /// <summary>
        /// Read-only in the inspector; only GenerateKeys writes these keys.
        /// </summary>
        [Header("Keys")] [SerializeField, ReadOnly]
        private string easySaveKey;

        [SerializeField, ReadOnly] private string localizationNameKey;
        [SerializeField, ReadOnly] private string localizationDescriptionKey;

        public string Id => id;
        public Sprite Icon => icon;
        public int Cost => cost;
        public bool Potion => potion;
        public bool DarkPortal => darkPortal;
        public bool IsMarker => isMarker;
        public bool CanShowIfVariableExists => canShowIfESVariableExists;
        public bool InfiniteBuys => infiniteBuys;
        public bool NoShowIfVariableExists => noShowIfESVariableExists;
        public string EasySaveVariable => easySaveVariable;
        public MMFeedbacks BuyFeedbacks => buyFeedbacks;
        public MMFeedbacks AskBuyFeedbacks => askBuyFeedbacks;
        public MMFeedbacks CantBuyFeedbacks => cantBuyFeedbacks;
        public string EasySaveKey => easySaveKey;
        public string LocalizationNameKey => localizationNameKey;
        public string LocalizationDescriptionKey => localizationDescriptionKey;

        /// <summary>
        /// Example: shopId Forge, id Sword, third entry gives Shop.Forge.Sword.2,
        /// ShopItem.Sword.Name and ShopItem.Sword.Description. The save key includes the entry's
        /// position, so reordering items changes it, while the localization keys stay the same.
        /// </summary>
        public void GenerateKeys(Shop shop)
        {
            easySaveKey = $"Shop.{shop.shopId}.{id}.{shop.items.IndexOf(this)}";
            localizationNameKey = $"ShopItem.{id}.Name";
            localizationDescriptionKey = $"ShopItem.{id}.Description";
        }
    }

    #endregion
}
