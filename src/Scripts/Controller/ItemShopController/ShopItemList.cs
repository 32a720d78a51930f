/*
 * Initialize fills the row from the item and sets the animator. Buy only plays feedbacks: the
 * refusal ones, or the ones that ask to confirm. BuyConfirmed checks again, takes the cost from
 * GameManager's coins, saves the purchase and plays the item's and the shop's feedbacks. It then
 * refreshes the animator's Purchased flag. Whether an item is bought is read from the save each
 * time and never kept on the row.
 */
using Fungus;
using MoreMountains.CorgiEngine;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A row of the shop's list: shows a Shop.ShopItem, asks to buy it and buys it once confirmed.
/// A bought item is kept under its EasySave key, unless it can be bought without end.
/// </summary>
public class ShopItemList : ListItemUI
{
    [SerializeField] private TMP_Text nameText;
    [SerializeField] private TMP_Text costText;
    [SerializeField] private Image iconImage;

    private static readonly int AnimatorPurchased = Animator.StringToHash("Purchased");

    private Shop _shop;
    private Shop.ShopItem _shopItem;

    public Shop.ShopItem ShopItem => _shopItem;

    /// <summary>
    /// A missing key counts as not bought, and an InfiniteBuys item is never bought, whatever is
    /// saved under its key.
    /// </summary>
    public bool Purchased => !_shopItem.InfiniteBuys && ESAsync.Load(_shopItem.EasySaveKey, false);

    public void Initialize(Shop shop, Shop.ShopItem shopItem)
    {
        _shop = shop;
        _shopItem = shopItem;

        nameText.text = Localization.GetLocalizedString(shopItem.LocalizationNameKey);
        costText.text = shopItem.Cost.ToString();
        iconImage.sprite = shopItem.Icon;

        UpdateAnimator();
    }

    protected override void UpdateAnimator()
    {
        base.UpdateAnimator();

        // _shopItem is null until Initialize runs, so before that only the base animator update
        // happens.
        if (_shopItem != null)
        {
            _animator.SetBool(AnimatorPurchased, Purchased);
        }
    }

    #region Buy

    /// <summary>
    /// With 50 coins, an item costing 50 can be bought and one costing 51 cannot.
    /// </summary>
    private bool CanBuy => !Purchased && GameManager.Instance.currentCoins >= _shopItem.Cost;

    public void Buy()
    {
        if (!CanBuy)
        {
            _shopItem.CantBuyFeedbacks?.PlayFeedbacks();
            return;
        }

        _shopItem.AskBuyFeedbacks?.PlayFeedbacks();
    }

    public void BuyConfirmed()
    {
        // The check is made again because the coins or the saved state can change between Buy and
        // the confirmation.
        if (!CanBuy)
        {
            return;
        }

        GameManager.Instance.currentCoins -= _shopItem.Cost;

        if (!_shopItem.InfiniteBuys)
        {
            // Saving the key is what makes Purchased, and so CanBuy, turn the row away from later
            // buys.
            ESAsync.Save(_shopItem.EasySaveKey, true);
        }

        _shopItem.BuyFeedbacks?.PlayFeedbacks();
        _shop.PurchasedFeedbacks?.PlayFeedbacks();

        // Without this refresh the row would keep showing the item as not bought.
        UpdateAnimator();
    }

    #endregion
}
