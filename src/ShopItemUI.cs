using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// One tile of the shop grid: name, price, stock and icon of an entry; its button buys one.
/// </summary>
public class ShopItemUI : MonoBehaviour
{
    [Header("References")]
    [SerializeField] private TMP_Text nameText;
    [SerializeField] private TMP_Text priceText;
    [Tooltip("Shows the stock, or ∞ for infinite stock")]
    [SerializeField] private TMP_Text stockText;
    [SerializeField] private Image iconImage;
    [SerializeField] private Button buyButton;

    /// <summary>
    /// Fills the tile from entry; a null entry or item leaves it empty. The button calls
    /// shopUI.OnBuyPressed(index) either way.
    /// </summary>
    public void Setup(Shopkeeper.ShopItemEntry entry, int index, ShopUI shopUI)
    {
        bool hasItem = entry != null && entry.item != null;

        if (nameText != null) nameText.text = hasItem ? entry.item.displayName : "";
        if (priceText != null) priceText.text = hasItem ? entry.GetSellPrice().ToString() : "";
        if (stockText != null) stockText.text = !hasItem ? "" : (entry.infiniteStock ? "∞" : entry.stock.ToString());
        if (iconImage != null)
        {
            iconImage.sprite = hasItem ? entry.item.icon : null;
            iconImage.enabled = iconImage.sprite != null;
        }

        if (buyButton != null) buyButton.onClick.AddListener(() => shopUI.OnBuyPressed(index));
    }
}
