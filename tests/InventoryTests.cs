using System;
using UnityEngine;
using Xunit;

public class InventoryTests : GameTest
{
    /// <summary>The player and the inventory as GameHandler starts them (its Start needs the whole
    /// game scene): the inventory with its panel, the player with GameHandler's own item callbacks.</summary>
    static Player BuildPlayerWithInventory(out InventoryManager inventory, Action<SceneBuilder> addToScene)
    {
        DataManager.Init();
        InputManager.Init();
        VideoSettingsManager.Init();
        ControlsSettingsManager.Init();
        GameEventsManager.Init();
        LightingManager.Init();
        ObjectManager.Init(new GameObject("Products").transform, new GameObject("Items").transform, new GameObject("Characters").transform);
        SceneBuilder b = new SceneBuilder("GameScene");
        b.Siblings[typeof(AudioManager)] = new[] { typeof(RhythmHandler), typeof(AudioListener) };
        b.Prefabs["AudioManager._sfx3D_Prefab"] = new[] { typeof(AudioSource) };
        b.Siblings[typeof(Player)] = new[] { typeof(CharacterController), typeof(Rigidbody) };
        b.Siblings[typeof(PlayerCamera)] = new[] { typeof(Camera) };
        b.Siblings[typeof(PlayerRightHand)] = new[] { typeof(SphereCollider) };
        b.Siblings[typeof(ProductHighlight)] = new[] { typeof(MeshFilter), typeof(MeshRenderer) };
        b.ArrayLengths["Player._footprints_Particles"] = 1;
        b.ArrayLengths["Player._poses"] = 3;
        b.ArrayLengths["Player._movePoseIds"] = 2;
        b.ArrayLengths["InventoryPanel._inventorySlots"] = 7;
        b.ArrayLengths["ParticleManager._particlePrefabs"] = 1;
        b.Prefabs["ParticlePrefab.Prefab"] = new[] { typeof(ParticleSystem), typeof(Particles) };
        SceneBuilder.AudioTracks(b.Add<AudioManager>("AudioManager"));
        ParticleManager particles = b.Add<ParticleManager>("ParticleManager");
        SceneBuilder.Get<ParticleManager.ParticlePrefab[]>(particles, "_particlePrefabs")[0].Type = ParticleManager.ParticleType.MUNCH;
        GameHandler handler = b.Add<GameHandler>("GameHandler");
        // The handler itself does not start here; what it refers to stands in the scene on its own.
        foreach (Component part in new Component[] { handler.Player, handler.InventoryManager, handler.GUIHandler.InventoryPanel })
            part.transform.SetParent(b.Root, false);
        handler.gameObject.SetActive(false);
        Player player = handler.Player;
        inventory = handler.InventoryManager;
        GameObject footprint = new GameObject("Footprint");
        footprint.SetActive(false);
        GameObject mark = new GameObject("Mark");
        mark.AddComponent<MeshRenderer>();
        mark.transform.SetParent(footprint.transform, false);
        SceneBuilder.Set(player, "_footprintPrefab", footprint);
        SceneBuilder.Set(player, "_visionMask", (LayerMask)1);
        addToScene(b);
        b.Activate();

        Get<ProductHighlight>(player, "_productHighlight").Init(b.Root);
        particles.Init();
        handler.GUIHandler.InventoryPanel.Init();
        player.OnShowHintUse = (text, pos) => { };
        player.OnHideHintUse = () => { };
        player.OnItemTaken = Callback<Action<InventoryItem, Vector3>>(handler, "OnItemTaken");
        player.OnItemThrown = Callback<Action<Vector3>>(handler, "OnItemThrown");
        player.OnItemShown = Callback<Action<bool>>(handler, "OnItemShown");
        player.Init();
        inventory.Init(handler.GUIHandler.InventoryPanel, Callback<Action<InventoryItem>>(handler, "OnSlotChosen"), player.OnGiveHeldItem);
        player.UnlockCamera();
        player.UnlockMovement();
        return player;
    }

    static T Callback<T>(GameHandler handler, string method) where T : Delegate
    {
        return (T)Delegate.CreateDelegate(typeof(T), handler, method);
    }

    /// <summary>An apple on a shelf: a tagged body with a box and two eat stages, each a mesh.</summary>
    static EatableItem Apple(SceneBuilder b, Vector3 pos, int id = 2014, int leftoverId = 2016)
    {
        b.ArrayLengths["EatableItem._eatStateObjects"] = 2;
        b.ArrayLengths["EatableItem._outlineRenderers"] = 2;
        EatableItem apple = b.Add<EatableItem>("Apple");
        apple.Id = id;
        SceneBuilder.Set(apple, "_leftoverId", leftoverId);
        apple.transform.position = pos;
        apple.gameObject.tag = "Item";
        apple.gameObject.AddComponent<Rigidbody>();
        apple.gameObject.AddComponent<BoxCollider>().size = new Vector3(0.3f, 0.3f, 0.3f);
        foreach (GameObject stage in Get<GameObject[]>(apple, "_eatStateObjects"))
        {
            stage.AddComponent<MeshRenderer>();
            stage.AddComponent<MeshFilter>().mesh = new Mesh { vertices = new Vector3[3] };
        }
        return apple;
    }

    [Fact]
    public void ActionTakesAnAppleIntoTheChosenSlotSavedAndBitingTurnsItIntoItsLeftover()
    {
        EatableItem apple = null;
        Player player = BuildPlayerWithInventory(out InventoryManager inventory, b => apple = Apple(b, new Vector3(0, 0, 1)));
        Run(Frame);

        Tap(KeyCode.E);

        Assert.Same(apple, InventoryManager.CurrentItems[0]);
        Assert.Equal(2014, inventory.GetInHandItemId());
        Assert.Equal(2014, DataManager.PlaySession.InventoryItemsIds[0]);
        Assert.False(GameEventsManager.CheckIfEventHappened(GameEventTypes.EMPTY_INVENTORY));

        Tap(KeyCode.E);

        Assert.Equal(2016, apple.Id);
        Assert.Equal(2016, DataManager.PlaySession.InventoryItemsIds[0]);
    }

    [Fact]
    public void ASecondItemGoesToTheNextFreeSlotAndTheKeysSwitchShowAndThrow()
    {
        EatableItem apple = null, pear = null;
        BuildPlayerWithInventory(out InventoryManager inventory, b =>
        {
            apple = Apple(b, new Vector3(0, 0, 1));
            pear = Apple(b, new Vector3(0, 0, 1.3f), 2013, 2017);
        });
        Run(Frame);

        Tap(KeyCode.E);
        Tap(KeyCode.E);

        Assert.Same(pear, InventoryManager.CurrentItems[1]);
        Assert.Equal(new[] { 2014, 2013, -1, -1, -1, -1, -1 }, DataManager.PlaySession.InventoryItemsIds);
        Assert.Equal(2013, inventory.GetInHandItemId());
        Assert.False(apple.gameObject.activeSelf);

        Tap(KeyCode.Alpha1);
        Assert.Equal(2014, inventory.GetInHandItemId());
        Tap(KeyCode.X);
        Assert.Equal(2013, inventory.GetInHandItemId());
        Tap(KeyCode.Z);
        Tap(KeyCode.Z);
        Assert.Equal(-1, inventory.GetInHandItemId());
        Tap(KeyCode.X);
        Assert.Equal(2014, inventory.GetInHandItemId());

        Tap(KeyCode.F);
        Assert.Equal(-1, inventory.GetInHandItemId());
        Tap(KeyCode.F);
        Assert.Equal(2014, inventory.GetInHandItemId());

        Input.PressKey(KeyCode.G);
        Run(0.3f);
        Input.ReleaseKey(KeyCode.G);
        Run(Frame * 2);

        Assert.Null(InventoryManager.CurrentItems[0]);
        Assert.Equal(-1, DataManager.PlaySession.InventoryItemsIds[0]);
        Assert.False(apple.GetComponent<Rigidbody>().isKinematic);
        Assert.Equal(2013, inventory.GetInHandItemId());
    }
}
