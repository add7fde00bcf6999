using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class CheckoutTests : GameTest
{
    // Taras stands at the till in the outro only when his postcard was received: not here, so he is not built.
    const int CashierId = 5, GrandmaId = 4, TarasId = 30;

    /// <summary>The store as its area scene holds it, loaded and started as GameHandler loads an area:
    /// the cashier and the grandma, the checkout trigger and zone, the till screen with seven rows, the bag
    /// and the outro paths. It holds the player, who can walk once GameHandler has loaded a start area.</summary>
    static StoreArea BuildStore(GameHandler h)
    {
        SceneBuilder b = new SceneBuilder("StoreArea");
        b.ArrayLengths["Character._poses"] = 3;
        b.ArrayLengths["AreaManager.Characters"] = 2;
        b.ArrayLengths["StoreArea._playerOutroNavPaths"] = 2;
        b.ArrayLengths["StoreArea._grandmaOutroNavPaths"] = 2;
        b.ArrayLengths["StoreArea._playerOutroCurves"] = 2;
        b.ArrayLengths["StoreArea._grandmaOutroCurves"] = 2;
        foreach (string f in new[] { "_checkout_Names", "_checkout_Prices", "_checkout_PriceIcons" })
            b.ArrayLengths["StoreScreen." + f] = 7;
        b.ArrayLengths["StoreScreen._dandelions_Transforms"] = 3;
        b.ArrayLengths["StoreScreen._tk_Sprites"] = 3;
        StoreArea store = b.Add<StoreArea>("AreaManager");
        store.AreaId = 2;
        store.AreaLighting = null;
        store.AreaMusic = null;
        store.AreaAABBs = new[] { new AABB_Box { MinPoint = new Vector3(-10, -10, -10), MaxPoint = new Vector3(10, 10, 10) } };
        SceneBuilder.Set(store, "_productPlaces", new ProductPlace[0]);
        SceneBuilder.Set(store, "_priceTagPlaces", new PriceTagPlace[0]);
        SceneBuilder.Set(store, "_cashierId", CashierId);
        SceneBuilder.Set(store, "_grandmaId", GrandmaId);
        SceneBuilder.Set(store, "_tarasId", TarasId);
        SetCharacter(store.Characters[0], CashierId, "Cashier", "cashier");
        SetCharacter(store.Characters[1], GrandmaId, "Grandma", "grandma");
        Get<GameObject>(store, "_bag").AddComponent<Animation>();
        CheckoutTrigger trigger = b.Add<CheckoutTrigger>("CheckoutTrigger", store.transform);
        trigger.gameObject.SetActive(false);
        SceneBuilder.Set(store, "_checkoutTrigger", trigger);
        // The checkout zone, a step before the player.
        TriggerOutro zone = b.Add<TriggerOutro>("TriggerOutro", store.transform);
        zone.transform.position = new Vector3(0, 0, 1.5f);
        zone.gameObject.AddComponent<BoxCollider>().isTrigger = true;
        foreach (NavPath path in store.GetComponentsInChildren<NavPath>(true))
        {
            SceneBuilder.Set(path, "_points", new[] { new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(2, 0, 0), new Vector3(3, 0, 0) });
            SceneBuilder.Set(path, "_modes", new BezierControlPointMode[2]);
        }
        b.Activate();
        Run(Frame);

        store.Init(h, Handler<int>(h, "OnStartDialog"), Handler<DialogLine, float, float, bool>(h, "OnStartAmbientTalk"),
            Handler<int, bool>(h, "OnEndAmbientTalk"), Handler<int, GameEventTypes, bool>(h, "OnStartReactionTalk"), Handler<int, bool>(h, "OnEndReactionTalk"));
        Get<System.Collections.Generic.List<AreaManager>>(h, "_loadedAreas").Add(store);
        SceneBuilder.Set(h, "_curArea", store);
        SceneBuilder.Set(h, "_outroCharacterId", CashierId);
        return store;
    }

    static void SetCharacter(Character c, int id, string name, string dialogs)
    {
        SceneBuilder.Set(c, "_id", id);
        c.Name = name;
        c.DialogsFilename = dialogs;
        SceneBuilder.Set(c, "_defaultPoseIds", new[] { 0 });
        SceneBuilder.Set(c, "_movingPoseIds", new[] { 1 });
        SceneBuilder.Set(c, "_questObjects", new QuestGameEventObject[0]);
        SceneBuilder.Set(c, "_dialogGivenItems", new GameEventsManager.DialogGivenItem[0]);
        SceneBuilder.Set(c, "_reactionaryGameEventObjects", new GameEventObject[0]);
        SceneBuilder.Set(c, "_dialogGameEventObjects", new GameEventObject[0]);
        foreach (Pose pose in Get<Pose[]>(c, "_poses"))
        {
            pose.GameObject.AddComponent<MeshFilter>();
            pose.GameObject.AddComponent<MeshRenderer>();
        }
    }

    static Action<T> Handler<T>(GameHandler h, string m) { return (Action<T>)Delegate.CreateDelegate(typeof(Action<T>), h, typeof(GameHandler).GetMethod(m, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, null, new[] { typeof(T) }, null)); }
    static Action<T1, T2> Handler<T1, T2>(GameHandler h, string m) { return (Action<T1, T2>)Delegate.CreateDelegate(typeof(Action<T1, T2>), h, m); }
    static Action<T1, T2, T3> Handler<T1, T2, T3>(GameHandler h, string m) { return (Action<T1, T2, T3>)Delegate.CreateDelegate(typeof(Action<T1, T2, T3>), h, m); }
    static Action<T1, T2, T3, T4> Handler<T1, T2, T3, T4>(GameHandler h, string m) { return (Action<T1, T2, T3, T4>)Delegate.CreateDelegate(typeof(Action<T1, T2, T3, T4>), h, m); }

    /// <summary>A product (id below 2000) or an item lying in the store, as the player picks it up.</summary>
    static InventoryItem Take(GameHandler h, int id)
    {
        GameObject go = new GameObject("Thing " + id);
        go.AddComponent<Rigidbody>();
        go.AddComponent<BoxCollider>();
        bool isProduct = id < ProductsManager.ProductIdsBorder;
        InventoryItem item = isProduct ? go.AddComponent<ProductItem>() : go.AddComponent<InventoryItem>();
        GameObject art = new GameObject("Art");
        art.transform.SetParent(go.transform, false);
        Renderer renderer = isProduct ? art.AddComponent<SpriteRenderer>() : art.AddComponent<MeshRenderer>();
        if (isProduct) ((SpriteRenderer)renderer).sprite = Sprite.Create(null, new Rect(0, 0, 64, 64), new Vector2(0.5f, 0.5f));
        SceneBuilder.Set(item, "_renderer", renderer);
        item.Id = id;
        Run(Frame);
        h.Player.OnItemTaken(item, Vector3.zero);
        return item;
    }

    /// <summary>Lets the game run, pressing ACTION now and then as a player reading the lines would.</summary>
    static void PlayThrough(Func<bool> done, float maxSeconds)
    {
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
        PlayThrough(() => CheckoutTrigger(store).gameObject.activeSelf, 5f);
    }

    /// <summary>The player steps on the checkout and reads the cashier's lines to the end of the outro.</summary>
    static void Checkout(StoreArea store)
    {
        CheckoutTrigger(store).Use(null);
        PlayThrough(() => SceneManager.requestedScenes.Contains("Credits"), 120f);
    }

    static UnityEngine.UI.Text Row(StoreScreen screen, int i) { return Get<UnityEngine.UI.Text[]>(screen, "_checkout_Names")[i]; }

    static string Total(StoreScreen screen) { return Get<UnityEngine.UI.Text>(screen, "_checkout_TotalPrice").text; }

    [Fact]
    public void CheckoutScansTheBasketShowsTheReceiptAndOpensTheCredits()
    {
        GameHandler h = GameScene.Build((b, area) => { });
        StoreArea store = BuildStore(h);
        Product discounted = ProductsManager.Products.Find(p => p.id == 101), plain = ProductsManager.Products.Find(p => p.id == 0);
        discounted.IsDiscounted = true;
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
        Assert.False(Row(screen, basket.Length).enabled);
        int total = 2 * discounted.NewPrice + plain.price;
        Assert.Equal(total.ToString(), Total(screen));
        Assert.Equal(total, InventoryManager.BoughtProductsPrice);
        Assert.Equal(basket.OrderBy(i => i), InventoryManager.BoughtProductsIds.OrderBy(i => i));
    }

    [Fact]
    public void AnItemInTheBasketIsHandedBackAndLeftOffTheReceipt()
    {
        GameHandler h = GameScene.Build((b, area) => { });
        StoreArea store = BuildStore(h);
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
        GameHandler h = GameScene.Build((b, area) => { });
        StoreArea store = BuildStore(h);
        foreach (int id in basket) Take(h, id);

        EnterCheckoutZone();
        store.GetCharacter(CashierId).Use();
        Dialog dialog = (Dialog)typeof(DialogManager).GetField("_curDialog", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).GetValue(null);
        PlayThrough(() => false, 3f);

        Assert.Equal((int)said, dialog.type_id);
        Assert.False(CheckoutTrigger(store).gameObject.activeSelf);
        Assert.False(Get<bool>(store, "_isOutroCutscene"));
    }
}
