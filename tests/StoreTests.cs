using System;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;
using Xunit;

/// <summary>The GameScene's objects for the jobs that run from GameHandler: the handler with its
/// player, GUI and managers, built as the scene holds them (areas are separate scenes, not built).</summary>
public static class StoreGameScene
{
    public static GameHandler Build(System.Action<SceneBuilder, GameHandler> beforeActivate = null)
    {
        SceneBuilder b = new SceneBuilder("GameScene");
        b.Siblings[typeof(AudioManager)] = new[] { typeof(RhythmHandler), typeof(AudioListener) };
        b.Siblings[typeof(ProductHighlight)] = new[] { typeof(MeshFilter), typeof(MeshRenderer) };
        b.Siblings[typeof(PlayerRightHand)] = new[] { typeof(BoxCollider) };
        b.Siblings[typeof(PlayerCamera)] = new[] { typeof(Camera) };
        b.Prefabs["AudioManager._sfx3D_Prefab"] = new[] { typeof(AudioSource) };
        b.Prefabs["VoidBackground._birdSkyPrefab"] = new[] { typeof(Animator) };
        b.Prefabs["EnvironmentManager._windPrefab"] = new[] { typeof(TrailRenderer) };
        b.Prefabs["KeyMappingPanel._kmKeyBindingField_Prefab"] = new[] { typeof(KeyBindingField) };
        b.Prefabs["KeyMappingPanel._gpKeyBindingField_Prefab"] = new[] { typeof(KeyBindingField) };
        b.Prefabs["PhonebookPanel._phonebookField_Prefab"] = new[] { typeof(PhonebookField) };
        b.Prefabs["CreditsSettingsPanel._creditsField_Prefab"] = new[] { typeof(CreditsField) };
        b.ArrayLengths["KeyBindingField._keyBindingOptions"] = 2;
        b.ArrayLengths["InventoryPanel._inventorySlots"] = 7;
        b.ArrayLengths["PricePanel._bars_Ts"] = 80;
        b.ArrayLengths["TelephonePanel._buttons"] = 12;
        b.ArrayLengths["Player._footprints_Particles"] = 1;
        b.ArrayLengths["GameHandler._postcards"] = 2;
        SceneBuilder.AudioTracks(b.Add<AudioManager>("AudioManager"));
        b.Add<ScreenshotManager>();
        b.Add<SpeedrunManager>();
        GameHandler h = b.Add<GameHandler>("GameHandler");

        // One player and one product outline in the scene, referred to by all.
        Player extra = Get<Player>(h.EnvironmentManager, "_player");
        SceneBuilder.Set(h.EnvironmentManager, "_player", h.Player);
        Object.DestroyImmediate(extra.gameObject);
        ProductHighlight extraHighlight = Get<ProductHighlight>(h.Player, "_productHighlight");
        SceneBuilder.Set(h.Player, "_productHighlight", Get<ProductHighlight>(h, "_productHighlight"));
        Object.DestroyImmediate(extraHighlight.gameObject);
        // A footprint is a mesh under its root; an intro car is a sprite with leaves under it.
        Child<MeshRenderer>(Get<GameObject>(h.Player, "_footprintPrefab").transform);
        SpriteRenderer car = Child<SpriteRenderer>(h.IntroManager.transform);
        Child<ParticleSystem>(car.transform);
        SceneBuilder.Set(h.IntroManager, "_cars_Ts", new[] { car.transform });
        // Dial pad: 1 2 3 / 4 5 6 / 7 8 9 / cancel 0 call.
        NumberButton[] keys = Get<NumberButton[]>(h.GUIHandler.TelephonePanel, "_buttons");
        int[] ids = { 1, 2, 3, 4, 5, 6, 7, 8, 9, 200, 0, 100 };
        for (int i = 0; i < keys.Length; i++) keys[i].Id = ids[i];
        Postcard[] postcards = Get<Postcard[]>(h, "_postcards");
        for (int i = 0; i < postcards.Length; i++)
        {
            postcards[i].Id = i + 3;
            postcards[i].Name = "Postcard " + (i + 3);
        }

        // Artwork for every product id the catalogues may use.
        Sprite art = Sprite.Create(null, new Rect(0, 0, 64, 64), new Vector2(0.5f, 0.5f));
        ProductsPool.ProductMedia[] media = new ProductsPool.ProductMedia[3000];
        for (int i = 0; i < media.Length; i++) media[i] = new ProductsPool.ProductMedia { Id = i, GUIImage_Front = art, GUIImage_Back = art };
        Get<ProductsPool>(h, "_productsPool").ProductsMedia = media;

        beforeActivate?.Invoke(b, h);
        AreaManager area = b.Add<AreaManager>("AreaManager");
        b.Activate();
        Run(0.1f);
        // The area the player stands in, as loading its scene would leave it (no ambient talks).
        FieldInfo talks = typeof(AreaManager).GetField("_ambientTalks", BindingFlags.Instance | BindingFlags.NonPublic);
        talks.SetValue(area, Array.CreateInstance(talks.FieldType.GetElementType(), 0));
        SceneBuilder.Set(h, "_curArea", area);
        return h;
    }

    static T Child<T>(Transform parent) where T : Component
    {
        GameObject go = new GameObject(typeof(T).Name);
        go.transform.SetParent(parent, false);
        return go.AddComponent<T>();
    }

    public static void Run(float seconds) { EngineLoop.Run(seconds, 1f / 60f); }

    public static T Get<T>(object target, string field) { return SceneBuilder.Get<T>(target, field); }

    /// <summary>Calls one of the handler's event methods, as the delegate it hands out would.</summary>
    public static void Call(object target, string method, params object[] args)
    {
        Type type = target as Type ?? target.GetType();
        type.GetMethod(method, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).Invoke(target is Type ? null : target, args);
    }
}

public class StoreTests : GameTest
{
    static string Text(Panel panel, string field) { return Get<UnityEngine.UI.Text>(panel, field).text; }

    [Fact]
    public void PriceTagOnAShelfShowsItsProductsNameAndPrice()
    {
        GameHandler h = StoreGameScene.Build();
        int id = 101;

        h.Player.OnShowPrice(id);
        Run(1f);

        PricePanel panel = h.GUIHandler.PricePanel;
        Assert.True(panel.IsActive);
        Assert.Equal(ProductsManager.GetProductName_Singular(id), Text(panel, "_name"));
        Assert.Equal(ProductsManager.GetProductPrice(id).ToString(), Text(panel, "_price"));
        Assert.Equal(ProductsManager.GetProductPreviousPrice(id).ToString(), Text(panel, "_prevPrice"));
        Assert.Equal(ProductsManager.IsProductDiscounted(id), Get<GameObject>(panel, "_prevPrice_GO").activeSelf);
    }
}
