/*
 * These tests drive the store checkout from start to end in a built GameScene. Products and items
 * are put in the player's inventory through OnItemTaken. The player then walks into the checkout
 * zone and uses the cashier, and the dialog is read by tapping E. After that, the checkout trigger
 * is used until the Credits scene is requested. The assertions read the store screen's receipt
 * rows and total and InventoryManager's bought products. The tests without products check which
 * dialog the cashier opened and that the checkout stays closed.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class CheckoutTests : GameTest
{
    /// <summary>
    /// This is the character id passed to store.GetCharacter to find the cashier.
    /// </summary>
    const int CashierId = 5;

    /// <summary>The GameScene with the store as its start area, loaded and started, and the checkout zone a
    /// step before the player.</summary>
    static StoreArea Store(out GameHandler h)
    {
        h = GameScene.Build(b =>
        {
            AreaManager store = GameScene.Store(b);
            TriggerOutro zone = b.Add<TriggerOutro>("TriggerOutro", store.transform);
            zone.transform.position = new Vector3(0, 0, 1.5f);
            // The zone needs a trigger collider, or Physics.SendTriggers never reports the player
            // touching it.
            zone.gameObject.AddComponent<BoxCollider>().isTrigger = true;
            return store;
        }, false);
        Run(1f);
        // Run(1f) lets the scene start before the private _curArea is read. The cast works only
        // because Store is given as the start area.
        return (StoreArea)Get<AreaManager>(h, "_curArea");
    }

    /// <summary>A product (id below 2000) or an item lying in the store, as the player picks it up.</summary>
    static InventoryItem Take(GameHandler h, int id)
    {
        GameObject go = new GameObject("Thing " + id);
        go.AddComponent<Rigidbody>();
        go.AddComponent<BoxCollider>();
        // ProductIdsBorder decides the kind of object. Ids below it become a ProductItem drawn by
        // a SpriteRenderer, and others become a plain InventoryItem drawn by a MeshRenderer. In
        // these tests 0 and 101 are products and 2003 is not.
        bool isProduct = id < ProductsManager.ProductIdsBorder;
        InventoryItem item = isProduct ? go.AddComponent<ProductItem>() : go.AddComponent<InventoryItem>();
        GameObject art = new GameObject("Art");
        art.transform.SetParent(go.transform, false);
        Renderer renderer = isProduct ? art.AddComponent<SpriteRenderer>() : art.AddComponent<MeshRenderer>();
        if (isProduct) ((SpriteRenderer)renderer).sprite = Sprite.Create(null, new Rect(0, 0, 64, 64), new Vector2(0.5f, 0.5f));
        SceneBuilder.Set(item, "_renderer", renderer);
        item.Id = id;
        // One frame runs before the pick-up, so the new object has been through the loop once
        // before the player takes it.
        Run(Frame);
        h.Player.OnItemTaken(item, Vector3.zero);
        return item;
    }

    /// <summary>Lets the game run, pressing ACTION now and then as a player reading the lines would.</summary>
    static void PlayThrough(Func<bool> done, float maxSeconds)
    {
        // The loop runs at most maxSeconds / Frame frames and stops early once done returns true.
        // E is tapped on frame 0 and then on every 30th frame.
        for (int frame = 0; frame < maxSeconds / Frame && !done(); frame++)
        {
            if (frame % 30 == 0) Input.TapKey(KeyCode.E);
            EngineLoop.Step(Frame);
        }
    }

    static UsableObject CheckoutTrigger(StoreArea store) { return Get<UsableObject>(store, "_checkoutTrigger"); }

    /// <summary>The player walks into the checkout zone.</summary>
    static void EnterCheckoutZone()
    {
        Input.PressKey(KeyCode.W);
        Run(0.5f);
        Input.ReleaseKey(KeyCode.W);
    }

    /// <summary>In the checkout zone, the player talks to the cashier and reads the lines.</summary>
    static void TalkToCashier(StoreArea store)
    {
        EnterCheckoutZone();
        store.GetCharacter(CashierId).Use();
        // The cashier's dialog counts as over when the checkout trigger's game object turns
        // active. The loop gives it up to 5 seconds.
        PlayThrough(() => CheckoutTrigger(store).gameObject.activeSelf, 5f);
    }

    /// <summary>The player steps on the checkout and reads the cashier's lines to the end of the outro.</summary>
    static void Checkout(StoreArea store)
    {
        CheckoutTrigger(store).Use(null);
        // The run waits up to 120 seconds for the outro to request the Credits scene.
        PlayThrough(() => SceneManager.requestedScenes.Contains("Credits"), 120f);
    }

    /// <summary>
    /// Row i is the i-th text of the screen's private _checkout_Names array.
    /// </summary>
    static UnityEngine.UI.Text Row(StoreScreen screen, int i) { return Get<UnityEngine.UI.Text[]>(screen, "_checkout_Names")[i]; }

    static string Total(StoreScreen screen) { return Get<UnityEngine.UI.Text>(screen, "_checkout_TotalPrice").text; }

    [Fact]
    public void CheckoutScansTheBasketShowsTheReceiptAndOpensTheCredits()
    {
        GameHandler h;
        StoreArea store = Store(out h);
        Product discounted = ProductsManager.Products.Find(p => p.id == 101), plain = ProductsManager.Products.Find(p => p.id == 0);
        discounted.IsDiscounted = true;
        // The discounted price is one below the normal price. For example, with a price of 10 the
        // NewPrice is 9.
        discounted.NewPrice = discounted.price - 1;
        plain.IsDiscounted = false;
        int[] basket = { 101, 0, 101 };
        foreach (int id in basket) Take(h, id);

        TalkToCashier(store);
        Checkout(store);

        Assert.Contains("Credits", SceneManager.requestedScenes);
        StoreScreen screen = Get<StoreScreen>(store, "_storeScreen");
        for (int i = 0; i < basket.Length; i++)
        {
            Assert.True(Row(screen, i).enabled);
            Assert.Equal(ProductsManager.GetProductName_Singular(basket[i]), Row(screen, i).text);
        }
        // The row after the last product must be disabled, so the receipt shows exactly three
        // rows.
        Assert.False(Row(screen, basket.Length).enabled);
        // The basket {101, 0, 101} holds the discounted product twice. With a price of 10 for 101
        // and 4 for 0, the total is 2 * 9 + 4 = 22.
        int total = 2 * discounted.NewPrice + plain.price;
        Assert.Equal(total.ToString(), Total(screen));
        Assert.Equal(total, InventoryManager.BoughtProductsPrice);
        // Both lists are sorted first, so only which ids were bought is checked, not their order.
        Assert.Equal(basket.OrderBy(i => i), InventoryManager.BoughtProductsIds.OrderBy(i => i));
    }

    [Fact]
    public void AnItemInTheBasketIsHandedBackAndLeftOffTheReceipt()
    {
        GameHandler h;
        StoreArea store = Store(out h);
        // 2003 is not a product, so the cashier hands it back. It must stay in CurrentItems and
        // stay off the receipt and the bought ids.
        InventoryItem item = Take(h, 2003);
        Take(h, 101);

        TalkToCashier(store);
        Checkout(store);

        Assert.Contains("Credits", SceneManager.requestedScenes);
        StoreScreen screen = Get<StoreScreen>(store, "_storeScreen");
        Assert.Equal(ProductsManager.GetProductName_Singular(101), Row(screen, 0).text);
        Assert.False(Row(screen, 1).enabled);
        Assert.Equal(ProductsManager.GetProductPrice(101).ToString(), Total(screen));
        Assert.Equal(new[] { 101 }, InventoryManager.BoughtProductsIds);
        Assert.Contains(item, InventoryManager.CurrentItems);
    }

    [Theory]
    [InlineData(new int[0], DialogTypes.EMPTY_INVENTORY)]
    [InlineData(new[] { 2003 }, DialogTypes.NO_PRODUCTS)]
    public void WithoutProductsTheCashierSendsThePlayerBackAndTheCheckoutStaysClosed(int[] basket, DialogTypes said)
    {
        GameHandler h;
        StoreArea store = Store(out h);
        foreach (int id in basket) Take(h, id);

        EnterCheckoutZone();
        store.GetCharacter(CashierId).Use();
        // _curDialog is read right after using the cashier, so it holds the dialog the cashier
        // opened even after that dialog ends.
        Dialog dialog = (Dialog)typeof(DialogManager).GetField("_curDialog", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).GetValue(null);
        // The condition never turns true, so the whole 3 seconds run.
        PlayThrough(() => false, 3f);

        // An empty basket must open EMPTY_INVENTORY, and a basket holding only the item 2003 must
        // open NO_PRODUCTS.
        Assert.Equal((int)said, dialog.type_id);
        Assert.False(CheckoutTrigger(store).gameObject.activeSelf);
        Assert.False(Get<bool>(store, "_isOutroCutscene"));
    }
}
