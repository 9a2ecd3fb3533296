/*
 * Drives the shop panel. ShowShop stores the shopkeeper, notifies it and the listeners, fills the
 * header fields, and builds one grid row per entry in the shop's items list. The buy and sell
 * handlers pass the trade to the active shopkeeper along with the injected inventory and currency,
 * then rebuild the grid after a success so stock counts refresh. CloseShop notifies, drops the
 * active shop and destroys the rows. The buy and sell handlers return early while no shop is open.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Events;
using GallebexRpg.Shop;

/// <summary>
/// UI-контроллер магазина.
/// </summary>

public class ShopUI : MonoBehaviour
{
    [Header("References")]
    public GameObject panelRoot;                 // корневая панель магазина
    public RectTransform gridParent;             // Content с GridLayoutGroup
    public GameObject shopItemPrefab;            // prefab с Sellingitem
    public TextMeshProUGUI shopTitle;            // название магазина
    public TextMeshProUGUI shopDescription;      // описание магазина
    public Image ShopkeeperAvatarImage;          // аватар торговца
    public Button SellButton;                    // кнопка продажи выбранного предмета игроку

    [Header("Player references (injected)")]
    public PlayerInventory playerInventory;
    public CurrencyManager playerCurrency;

    [Header("Events")]
    public UnityEvent OnShowShop;
    public UnityEvent OnHideShop;

    /// <summary>
    /// Set by ShowShop and reset to null by CloseShop.
    /// </summary>
    private Shopkeeper activeShop;
    /// <summary>
    /// Holds the row instances this controller spawned, so ClearList can destroy exactly those.
    /// </summary>
    private List<GameObject> spawnedItems = new List<GameObject>();

    private void Awake()
    {
        // The panel stays hidden until ShowShop activates it.
        if (panelRoot != null) panelRoot.SetActive(false);
    }

    public void ShowShop(Shopkeeper shop)
    {
        if (shop == null) return;
        activeShop = shop;
        panelRoot.SetActive(true);
        shop.OpenShop();
        OnShowShop.Invoke();

        if (shopTitle != null) shopTitle.text = shop.shopName;
        if (shopDescription != null) shopDescription.text = shop.shopDescription;
        if (ShopkeeperAvatarImage != null) ShopkeeperAvatarImage.sprite = shop.ShopkeeperAvatar;

        //сброс на 0
        gridParent.anchoredPosition = Vector2.zero;

        // Runs after activeShop is assigned, because RebuildList exits early while it is null.
        RebuildList();
    }
    public void SetDescription(string desc)
    {
        if (shopDescription == null) return;

        shopDescription.text = desc;
    }

    public void CloseShop()
    {
        if (activeShop != null) activeShop.CloseShop();
        OnHideShop.Invoke();
        // Cleared after the notifications so CloseShop can still reach the shopkeeper that was
        // open.
        activeShop = null;
        panelRoot.SetActive(false);
        ClearList();
    }

    private void ClearList()
    {
        foreach (var go in spawnedItems) Destroy(go);
        spawnedItems.Clear();
    }

    private void RebuildList()
    {
        ClearList();
        // A shop with an empty items list leaves an empty grid.
        if (activeShop == null || gridParent == null || shopItemPrefab == null) return;

        for (int i = 0; i < activeShop.items.Count; i++)
        {
            var entry = activeShop.items[i];
            GameObject go = Instantiate(shopItemPrefab, gridParent);
            var ui = go.GetComponent<ShopItemUI>();
            if (ui != null)
            {
                // Index i is the entry's position in activeShop.items, the same entryIndex that
                // OnBuyPressed forwards to TrySellToPlayer.
                ui.Setup(entry, i, this); // передаём UI-контроллер
            }
            spawnedItems.Add(go);
        }
    }

    // Ловушка покупки — item slot index: 0..items.count-1
    public void OnBuyPressed(int entryIndex, int quantity = 1)
    {
        if (activeShop == null || playerInventory == null || playerCurrency == null) return;

        // Partial purchases count as success. Example: quantity 3 at price 10 with room for 2
        // spends 30, refunds 10 and lowers stock by 2.
        bool success = activeShop.TrySellToPlayer(entryIndex, playerInventory, playerCurrency, quantity);
        if (success)
        {
            RebuildList();
        }
        else
        {
            Debug.Log("[ShopUI] Buy failed (not enough money or inventory full or out of stock)");
        }
    }

    // продаём торговцу предмет из выделенного слота
    public void OnSellSelectedSlot()
    {
        if (activeShop == null || playerInventory == null || playerCurrency == null) return;

        if (playerInventory.SlotCount > 0)
        {
            playerInventory.FindSlotWithItem(null); // null → любой непустой
        }

        InventoryUI invUI = FindAnyObjectByType<InventoryUI>();
        if (invUI == null) { Debug.Log("[ShopUI] Sell failed (invUI == null)"); return; }

        // A negative index means no slot is selected.
        int selected = invUI.SelectedSlotIndex;
        if (selected < 0) { Debug.Log("[ShopUI] Sell failed (selected < 0) selected = " + selected.ToString()); return; }

        // Sells a single item from the slot, since isBuyAll keeps its false default, and pays the
        // shop's per-item buy price.
        bool success = activeShop.TryBuyFromPlayer(selected, playerInventory, playerCurrency);
        if (success)
        {
            RebuildList();
        }
        else
        {
            Debug.Log("[ShopUI] Sell failed (shop doesn't buy this or other error)");
        }
    }

    public ShopMode ModeOfActiveShop()
    {
        // Reports Both when no shop is open.
        if (activeShop == null) return ShopMode.Both;
        return activeShop.mode;
    }
}
