using System.Collections.Generic;
using UnityEngine;
using GallebexRpg.Shop;

/// <summary>
/// Торговец. Может продавать игроку и/или покупать у игрока.
/// </summary>

[DisallowMultipleComponent]
public class Shopkeeper : MonoBehaviour
{
    [Header("Shop config")]
    public ShopMode mode;

    [Tooltip("Список товаров, которые продаёт/покупает торговец")]
    public List<ShopItemEntry> items = new List<ShopItemEntry>();

    /// <summary>
    /// Not read by the shown code; only name, description and avatar reach the shop window.
    /// </summary>
    public string shopId;
    public string shopName;
    public string shopDescription;
    public Sprite ShopkeeperAvatar;

    private List<float> priceMultiply = new();

    [Tooltip("Если true — торговец отображает UI при взаимодействии; подписчики могут слушать OnShopOpened")]
    public bool openUiOnInteract = true;

    public event System.Action<Shopkeeper> OnShopOpened;
    public event System.Action<Shopkeeper> OnShopClosed;
    public event System.Action<Shopkeeper, ShopItemEntry, int> OnItemSoldToPlayer; // shopkeeper, entry, quantitySold
    public event System.Action<Shopkeeper, ItemSO, int> OnItemBoughtFromPlayer; // shopkeeper, item, quantityBought

    [System.Serializable]
    public class ShopItemEntry
    {
        public ItemSO item;
        [Tooltip("Количество в продаже (если infiniteStock == true — игнорируется)")]
        public int stock = 1;
        [Tooltip("Если true — товар всегда в наличии (не уменьшается при продаже)")]
        public bool infiniteStock = false;

        [Header("Price overrides (optional)")]
        [Tooltip("Цена, по которой торговец продаёт этот предмет игроку (если 0 — используется item.buyPrice)")]
        public int sellPriceOverride = 0;
        [Tooltip("Цена, по которой торговец покупает этот предмет у игрока (если 0 — используется item.sellPrice)")]
        public int buyPriceOverride = 0;

        // Возвращает фактическую цену продажи торговцем (не считая игрока)
        public int GetSellPrice() => sellPriceOverride > 0 ? sellPriceOverride : (item != null ? item.buyPrice : 0);

        // Возвращает фактическую цену покупки торговцем у игрока
        public int GetBuyPrice() => buyPriceOverride > 0 ? buyPriceOverride : (item != null ? item.sellPrice : 0);
    }

    // Продать игроку: entryIndex — индекс в items
    public bool TrySellToPlayer(int entryIndex, PlayerInventory playerInventory, CurrencyManager playerCurrency, int buyQuantity = 1)
    {
        if (entryIndex < 0 || entryIndex >= items.Count) return false;
        if (playerInventory == null || playerCurrency == null) return false;
        // Both covers selling too, so the mode check accepts either value.
        if (mode != ShopMode.SellToPlayer && mode != ShopMode.Both) return false;

        var entry = items[entryIndex];
        if (entry == null || entry.item == null) return false;
        if (!entry.infiniteStock && entry.stock <= 0) return false; // нет в наличии

        // A zero or missing price rejects the sale, so an unpriced item is never handed out for
        // free.
        int pricePerItem = Mathf.Max(0, entry.GetSellPrice());
        if (pricePerItem <= 0) { Debug.LogWarning($"[Shopkeeper] Item {entry.item.displayName} has non-positive sell price."); return false; }

        // количество, которое можно продать (учитывая stock)
        int available = entry.infiniteStock ? buyQuantity : Mathf.Min(entry.stock, buyQuantity);
        // Zero or negative buyQuantity ends here, before any gold is spent.
        if (available <= 0) return false;

        // Example: price 15, available 4 gives totalCost 60; the product is not checked for int
        // overflow.
        int totalCost = pricePerItem * available;
        // Gold is taken before the items are added, so every later failure path must hand gold
        // back.
        if (!playerCurrency.TrySpend(totalCost)) return false; // не хватает золота

        // пробуем добавить в инвентарь игрока
        int notAdded = playerInventory.AddItem(entry.item, available);
        // AddItem returns how many did not fit, so the difference is what the player actually
        // received.
        int actuallyGiven = available - notAdded;
        if (actuallyGiven <= 0)
        {
            // компенсируем потраченное золото
            playerCurrency.AddGold(totalCost);
            return false;
        }

        // если только часть добавлена — возвращаем за непроданные
        if (notAdded > 0)
        {
            // Partial fit: only the items that did not fit are refunded, e.g. 4 bought at 15, 1
            // rejected, refund 15, net cost 45.
            int refund = notAdded * pricePerItem;
            playerCurrency.AddGold(refund);
            actuallyGiven = available - notAdded;
        }

        if (!entry.infiniteStock)
        {
            // Stock drops only by what was delivered, not by what was requested.
            entry.stock -= actuallyGiven;
            if (entry.stock < 0) entry.stock = 0;
        }

        // Listeners get the delivered count, which can be lower than buyQuantity.
        OnItemSoldToPlayer?.Invoke(this, entry, actuallyGiven);

        // общий глобальный ивент: Sender = this, Args = объект с полями
        GlobalEventBus.Invoke("Shop_ItemSoldToPlayer", new
        {
            shopkeeper = this,
            item = entry.item,
            quantity = actuallyGiven,
            pricePerItem = pricePerItem
        });

        return true;
    }

    // Купить у игрока: playerSlotIndex — слот в инвентаре игрока
    public bool TryBuyFromPlayer(int playerSlotIndex, PlayerInventory playerInventory, CurrencyManager playerCurrency, bool isBuyAll = false)
    {
        if (playerInventory == null || playerCurrency == null) { Debug.Log("[Shopkeeper] Can't find (playerInventory == null || playerCurrency == null)"); return false; }
        if (mode != ShopMode.BuyFromPlayer && mode != ShopMode.Both) { Debug.Log("[Shopkeeper] Can't find (mode != ShopMode.BuyFromPlayer && mode != ShopMode.Both)"); return false; }

        var slotStack = playerInventory.GetSlot(playerSlotIndex);
        if (slotStack == null || slotStack.IsEmpty || slotStack.item == null) return false;

        var item = slotStack.item;

        // Without isBuyAll only one unit of the stack is sold.
        int quantity = isBuyAll ? slotStack.count : 1;

        // ищем Entry торговца для этого item (если есть)
        ShopItemEntry entry = null;
        // The first entry with the same ItemSO wins; the item can still be bought with no entry at
        // all, at item.sellPrice.
        foreach (var it in items) if (it.item == item) { entry = it; break; }

        // определяем цену за штуку: либо из Entry (если есть override), либо из item.sellPrice
        int pricePerItem = entry != null ? entry.GetBuyPrice() : item.sellPrice;
        // Items worth nothing are refused, leaving the player's slot untouched.
        if (pricePerItem <= 0) return false;

        // Сколько хотим взять
        int wantQty = quantity;

        // Пытаемся удалить с учётом стека: RemoveFromSlot вернёт сколько реально удалено
        int removed = playerInventory.RemoveFromSlot(playerSlotIndex, wantQty);
        // Gold is paid only for what RemoveFromSlot actually removed, e.g. 3 removed at 8 gives
        // 24.
        if (removed <= 0) return false;

        int totalGain = pricePerItem * removed;
        playerCurrency.AddGold(totalGain);

        // если торговец отслеживает stock — увеличим его на проданное количество (если не infiniteStock)
        if (entry != null)
        {
            // Stock grows only for entries the shop lists; unlisted items bought from the player
            // are not added to the shop.
            if (!entry.infiniteStock) entry.stock += removed;
        }

        OnItemBoughtFromPlayer?.Invoke(this, item, removed);

        GlobalEventBus.Invoke("Shop_ItemBoughtFromPlayer", new
        {
            shopkeeper = this,
            item = item,
            quantity = removed,
            pricePerItem = pricePerItem
        });

        return true;
    }



    // Открыть/закрыть (с уведомлением событий)
    public void OpenShop()
    {
        // The local event fires before the global bus event.
        OnShopOpened?.Invoke(this);
        GlobalEventBus.Invoke("Shop_Opened", this);
    }

    public void CloseShop()
    {
        OnShopClosed?.Invoke(this);
        GlobalEventBus.Invoke("Shop_Closed", this);
    }
}
