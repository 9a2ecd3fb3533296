using System.Collections.Generic;
using GallebexRpg.Shop;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using static SceneWiring;

public class ShopTests
{
    readonly ShopUI shopUI;
    readonly Shopkeeper shop;
    readonly PlayerInventory inventory;
    readonly CurrencyManager wallet;
    readonly InventoryUI inventoryUI;
    readonly GameObject panel;
    readonly RectTransform grid;
    readonly TextMeshProUGUI title, description;
    readonly Image avatar;
    readonly ItemSO seeds, hoe, berry, stone;
    readonly List<string> events = new List<string>();

    public ShopTests()
    {
        EngineHost.NewScene();
        GlobalEventBus.Clear();

        var canvas = new GameObject("Canvas", typeof(RectTransform), typeof(Canvas), typeof(GraphicRaycaster));
        var canvasRect = (RectTransform)canvas.transform;
        canvasRect.sizeDelta = new Vector2(1920, 1080);
        canvasRect.anchoredPosition = new Vector2(960, 540);
        new GameObject("EventSystem", typeof(EventSystem));

        panel = new GameObject("ShopPanel", typeof(RectTransform));
        panel.transform.SetParent(canvas.transform);
        ((RectTransform)panel.transform).sizeDelta = new Vector2(1200, 800);
        grid = (RectTransform)new GameObject("Grid", typeof(RectTransform)).transform;
        grid.SetParent(panel.transform);
        title = Child<TextMeshProUGUI>(panel, "Title");
        description = Child<TextMeshProUGUI>(panel, "Description");
        avatar = Child<Image>(panel, "Avatar");

        var tile = EngineHost.CreatePrefab("ShopTile", typeof(RectTransform), typeof(Button), typeof(ShopItemUI));
        ((RectTransform)tile.transform).sizeDelta = new Vector2(100, 100);
        var tileUI = tile.GetComponent<ShopItemUI>();
        Set(tileUI, "nameText", Child<TextMeshProUGUI>(tile, "Name"));
        Set(tileUI, "priceText", Child<TextMeshProUGUI>(tile, "Price"));
        Set(tileUI, "stockText", Child<TextMeshProUGUI>(tile, "Stock"));
        Set(tileUI, "iconImage", Child<Image>(tile, "Icon"));
        Set(tileUI, "buyButton", tile.GetComponent<Button>());

        var player = new GameObject("Player");
        inventory = player.AddComponent<PlayerInventory>();
        // Three slots and 100 gold are set directly on private fields; the sums below start from
        // these.
        Set(inventory, "slotCount", 3);
        wallet = player.AddComponent<CurrencyManager>();
        Set(wallet, "gold", 100);
        inventoryUI = new GameObject("InventoryPanel", typeof(RectTransform)).AddComponent<InventoryUI>();

        // Arguments are buy price, sell price, max stack; hoe stacks to 1, so each hoe takes a
        // slot.
        seeds = Item("Seeds", 10, 4, 10);
        hoe = Item("Hoe", 25, 12, 1);
        berry = Item("Berry", 6, 3, 20);
        stone = Item("Stone", 2, 2, 20);

        shop = new GameObject("Trader").AddComponent<Shopkeeper>();
        shop.mode = ShopMode.Both;
        shop.shopName = "Mira's Stall";
        shop.shopDescription = "Seeds and tools";
        shop.ShopkeeperAvatar = new Sprite();
        shop.items.Add(new Shopkeeper.ShopItemEntry { item = seeds, stock = 2 });
        shop.items.Add(new Shopkeeper.ShopItemEntry { item = hoe, infiniteStock = true });
        // Overrides: the shop sells berries for 8 and pays 5 for them.
        shop.items.Add(new Shopkeeper.ShopItemEntry { item = berry, stock = 5, sellPriceOverride = 8, buyPriceOverride = 5 });

        shopUI = canvas.AddComponent<ShopUI>();
        shopUI.panelRoot = panel;
        shopUI.gridParent = grid;
        shopUI.shopItemPrefab = tile;
        shopUI.shopTitle = title;
        shopUI.shopDescription = description;
        shopUI.ShopkeeperAvatarImage = avatar;
        shopUI.playerInventory = inventory;
        shopUI.playerCurrency = wallet;

        // foreach gives each lambda its own name, so each handler records the event it subscribed
        // to.
        foreach (var name in new[] { "Shop_Opened", "Shop_ItemSoldToPlayer", "Shop_ItemBoughtFromPlayer", "Shop_Closed" })
            GlobalEventBus.Subscribe(name, _ => events.Add(name));
        shop.OnShopOpened += _ => events.Add("opened");
        shop.OnShopClosed += _ => events.Add("closed");

        EngineHost.LoadScene();
    }

    [Fact]
    public void ShowBuySellAndClose_TradeThroughTheShopWindow()
    {
        Assert.False(panel.activeSelf);
        shopUI.ShowShop(shop);

        Assert.True(panel.activeSelf);
        Assert.Equal("Mira's Stall", title.text);
        Assert.Equal("Seeds and tools", description.text);
        Assert.Same(shop.ShopkeeperAvatar, avatar.sprite);
        // The shopkeeper's own event must come before the bus event.
        Assert.Equal(new[] { "opened", "Shop_Opened" }, events);
        var tiles = Tiles();
        Assert.Equal(3, tiles.Count);
        Assert.Equal(new[] { "Seeds", "10", "2" }, TileTexts(tiles[0]));
        Assert.Equal(new[] { "Hoe", "25", "∞" }, TileTexts(tiles[1]));
        Assert.Equal(new[] { "Berry", "8", "5" }, TileTexts(tiles[2]));
        // Tile children are Name, Price, Stock, Icon in creation order; TileTexts relies on this.
        Assert.Same(seeds.icon, tiles[0].transform.GetChild(3).GetComponent<Image>().sprite);

        ClickTile(0);
        // 100 − 10 for seeds = 90; the hoe next costs 25, leaving 65.
        Assert.Equal(90, wallet.Gold);
        Assert.Same(seeds, inventory.GetSlot(0).item);
        Assert.Equal(1, inventory.GetSlot(0).count);
        Assert.Equal(1, shop.items[0].stock);
        Assert.Contains("Shop_ItemSoldToPlayer", events);
        Assert.Equal("1", TileTexts(Tiles()[0])[2]);

        ClickTile(1);
        Assert.Equal(65, wallet.Gold);
        Assert.Same(hoe, inventory.GetSlot(1).item);
        Assert.Equal(1, shop.items[1].stock);
        Assert.Equal("∞", TileTexts(Tiles()[1])[2]);

        inventoryUI.SelectSlot(0);
        shopUI.OnSellSelectedSlot();
        EngineHost.Step();
        // Seeds sell for 4: 65 + 4 = 69, and the entry's stock goes back from 1 to 2.
        Assert.Equal(69, wallet.Gold);
        Assert.True(inventory.GetSlot(0).IsEmpty);
        Assert.Equal(2, shop.items[0].stock);
        Assert.Contains("Shop_ItemBoughtFromPlayer", events);
        Assert.Equal("2", TileTexts(Tiles()[0])[2]);

        events.Clear();
        shopUI.CloseShop();
        EngineHost.Step();
        Assert.False(panel.activeSelf);
        Assert.Equal(0, grid.childCount);
        Assert.Equal(new[] { "closed", "Shop_Closed" }, events);
    }

    [Fact]
    public void Buying_IsRefused_WithoutGoldStockRoomOrSellingMode()
    {
        shopUI.ShowShop(shop);

        // 9 gold is one short of the seeds' price of 10.
        Set(wallet, "gold", 9);
        ClickTile(0);
        AssertNothingBought(9, 2);

        Set(wallet, "gold", 100);
        shop.items[0].stock = 0;
        ClickTile(0);
        AssertNothingBought(100, 0);

        shop.items[0].stock = 2;
        // Three hoes fill all three slots, since a hoe stacks to 1.
        Assert.Equal(0, inventory.AddItem(hoe, 3));
        ClickTile(0);
        AssertNothingBought(100, 2);
        Assert.Equal(-1, inventory.FindSlotWithItem(seeds));

        shop.mode = ShopMode.BuyFromPlayer;
        // Slot 0 is freed, so only the mode can refuse this purchase.
        inventory.RemoveFromSlot(0, 1);
        ClickTile(0);
        AssertNothingBought(100, 2);
        Assert.True(inventory.GetSlot(0).IsEmpty);
    }

    [Fact]
    public void Buying_MoreThanFits_RefundsTheRest()
    {
        // Hoes take slots 0 and 1; 9 seeds in slot 2 leave room for one more of max stack 10.
        inventory.AddItem(hoe, 2);
        Assert.Equal(0, inventory.AddItem(seeds, 9));
        shopUI.ShowShop(shop);

        // Two seeds cost 20, one fits and 10 comes back: gold ends at 90 and one unit leaves
        // stock.
        shopUI.OnBuyPressed(0, 2);

        Assert.Equal(90, wallet.Gold);
        Assert.Equal(10, inventory.GetSlot(2).count);
        Assert.Equal(1, shop.items[0].stock);
    }

    [Fact]
    public void Selling_IsRefused_WithoutPickedSlotOrInSellToPlayerMode()
    {
        inventory.AddItem(seeds, 3);
        shopUI.ShowShop(shop);

        // No slot has been selected yet.
        shopUI.OnSellSelectedSlot();
        AssertNothingSold();

        shop.mode = ShopMode.SellToPlayer;
        inventoryUI.SelectSlot(0);
        shopUI.OnSellSelectedSlot();
        AssertNothingSold();
    }

    [Fact]
    public void Selling_PaysTheEntryOverrideElseTheItemPrice_AndRestocksLimitedEntries()
    {
        inventory.AddItem(berry, 2);
        inventory.AddItem(hoe, 1);
        inventory.AddItem(stone, 1);
        shopUI.ShowShop(shop);

        Sell(0);
        // Berry pays its buy override 5 (100 → 105) and its limited stock rises 5 → 6.
        Assert.Equal(105, wallet.Gold);
        Assert.Equal(6, shop.items[2].stock);
        Assert.Equal(1, inventory.GetSlot(0).count);

        Sell(1);
        // Hoe has no override and pays its sell price 12 (→ 117).
        Assert.Equal(117, wallet.Gold);
        Assert.True(inventory.GetSlot(1).IsEmpty);
        // The infinite hoe entry is not restocked by a sale.
        Assert.Equal(1, shop.items[1].stock);

        Sell(2);
        // Stone is not stocked by this shop; it still pays its sell price 2 (→ 119).
        Assert.Equal(119, wallet.Gold);
        Assert.True(inventory.GetSlot(2).IsEmpty);
    }

    void Sell(int slot)
    {
        inventoryUI.SelectSlot(slot);
        shopUI.OnSellSelectedSlot();
    }

    void AssertNothingBought(int gold, int stock)
    {
        Assert.Equal(gold, wallet.Gold);
        Assert.DoesNotContain("Shop_ItemSoldToPlayer", events);
        Assert.Equal(stock, shop.items[0].stock);
    }

    void AssertNothingSold()
    {
        Assert.Equal(100, wallet.Gold);
        Assert.Equal(3, inventory.GetSlot(0).count);
        Assert.Equal(2, shop.items[0].stock);
        Assert.DoesNotContain("Shop_ItemBoughtFromPlayer", events);
    }

    // Lays the tiles out in a row (the stand-in has no GridLayoutGroup) and clicks tile i.
    void ClickTile(int i)
    {
        var tiles = Tiles();
        // 200 apart for 100-wide tiles, so each click hits one tile.
        for (int t = 0; t < tiles.Count; t++)
            ((RectTransform)tiles[t].transform).anchoredPosition = new Vector2(-300 + 200 * t, 0);
        EngineHost.Click((Vector2)tiles[i].transform.position);
    }

    List<GameObject> Tiles()
    {
        var list = new List<GameObject>();
        for (int i = 0; i < grid.childCount; i++)
            if (grid.GetChild(i) != null) list.Add(grid.GetChild(i).gameObject);
        return list;
    }

    static string[] TileTexts(GameObject tile) => new[]
    {
        tile.transform.GetChild(0).GetComponent<TMP_Text>().text,
        tile.transform.GetChild(1).GetComponent<TMP_Text>().text,
        tile.transform.GetChild(2).GetComponent<TMP_Text>().text,
    };

    static ItemSO Item(string name, int buy, int sell, int maxStack) => EngineHost.CreateAsset<ItemSO>(i =>
    {
        i.displayName = name;
        i.buyPrice = buy;
        i.sellPrice = sell;
        i.maxStack = maxStack;
        i.icon = new Sprite();
    });

    static T Child<T>(GameObject parent, string name) where T : Component
    {
        var go = new GameObject(name, typeof(RectTransform), typeof(T));
        go.transform.SetParent(parent.transform);
        ((RectTransform)go.transform).sizeDelta = new Vector2(40, 20);
        return go.GetComponent<T>();
    }
}
