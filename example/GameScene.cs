// The engine's part for the GameScene: the objects it holds for GameHandler (the handler with its player,
// GUI and managers), built with SceneBuilder, with blank placeholders for art. Areas are scenes of their
// own, loaded by GameHandler by name: the start area's scene is given with the GameScene. The start's
// GameScene plays as a new game does: the intro, then the store.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

public static class GameScene
{
    /// <summary>The scene name of the start area.</summary>
    public const string StartAreaScene = "StartArea";

    const int _cashierId = 5, _grandmaId = 4, _tarasId = 30;

    /// <summary>The start's GameScene: the intro on, and the store as its start area.</summary>
    public static GameObject[] Load()
    {
        return new[] { Build(Store, true).gameObject };
    }

    /// <summary>Builds the scene and activates it; its first frames then run Start. GameHandler loads one
    /// start area, the scene StartAreaScene, whose root "AreaManager" <paramref name="startArea"/> makes
    /// (none when null). <paramref name="beforeActivate"/> adds to the scene before it starts;
    /// <paramref name="isIntroEnabled"/> plays the intro before the start area.</summary>
    public static GameHandler Build(Func<SceneBuilder, AreaManager> startArea, bool isIntroEnabled,
        Action<SceneBuilder, GameHandler> beforeActivate = null)
    {
        SceneBuilder b = new SceneBuilder("GameScene");
        b.Siblings[typeof(AudioManager)] = new[] { typeof(RhythmHandler), typeof(AudioListener) };
        b.Siblings[typeof(Player)] = new[] { typeof(CharacterController), typeof(Rigidbody) };
        b.Siblings[typeof(PlayerCamera)] = new[] { typeof(Camera) };
        b.Siblings[typeof(PlayerRightHand)] = new[] { typeof(SphereCollider) };
        b.Siblings[typeof(ProductHighlight)] = new[] { typeof(MeshFilter), typeof(MeshRenderer) };
        b.Siblings[typeof(PauseMenuItem)] = new[] { typeof(Rigidbody) };
        b.Prefabs["AudioManager._sfx3D_Prefab"] = new[] { typeof(AudioSource) };
        b.Prefabs["Player._footprintPrefab"] = Type.EmptyTypes;
        b.Prefabs["VoidBackground._birdSkyPrefab"] = new[] { typeof(Animator) };
        b.Prefabs["EnvironmentManager._windPrefab"] = new[] { typeof(TrailRenderer) };
        b.Prefabs["ParticlePrefab.Prefab"] = new[] { typeof(ParticleSystem), typeof(Particles) };
        b.Prefabs["KeyMappingPanel._kmKeyBindingField_Prefab"] = new[] { typeof(KeyBindingField) };
        b.Prefabs["KeyMappingPanel._gpKeyBindingField_Prefab"] = new[] { typeof(KeyBindingField) };
        b.Prefabs["PhonebookPanel._phonebookField_Prefab"] = new[] { typeof(PhonebookField) };
        b.Prefabs["CreditsSettingsPanel._creditsField_Prefab"] = new[] { typeof(CreditsField) };
        b.ArrayLengths["Player._footprints_Particles"] = 1;
        b.ArrayLengths["Player._poses"] = 3;
        b.ArrayLengths["GameHandler._postcards"] = 2;
        b.ArrayLengths["ParticleManager._particlePrefabs"] = 1;
        b.ArrayLengths["ParticleManager._counterSprites"] = 6;
        b.ArrayLengths["InventoryPanel._inventorySlots"] = 7;
        b.ArrayLengths["PricePanel._bars_Ts"] = 80;
        b.ArrayLengths["TelephonePanel._buttons"] = 12;
        b.ArrayLengths["TelephonePanel._showElements"] = 2;
        b.ArrayLengths["PauseMenuPanel._items"] = 7;
        b.ArrayLengths["CollectionPanel._buttonRows"] = 1;
        b.ArrayLengths["CollectionPanel._camPoints"] = 2;
        b.ArrayLengths["CollectionRow.Buttons"] = 1;
        b.ArrayLengths["KeyBindingField._keyBindingOptions"] = 2;
        SceneBuilder.AudioTracks(b.Add<AudioManager>("AudioManager"));
        b.Add<ScreenshotManager>("ScreenshotManager");
        b.Add<SpeedrunManager>("SpeedrunManager");
        GameHandler handler = b.Add<GameHandler>("GameHandler");
        handler.IsIntroEnabled = isIntroEnabled;
        // The cashier ends the game: talking to her after the outro trigger starts the checkout.
        SceneBuilder.Set(handler, "_outroCharacterId", _cashierId);

        // One player and one product outline in the scene, referred to by all.
        Object.DestroyImmediate(SceneBuilder.Get<Player>(handler.EnvironmentManager, "_player").gameObject);
        SceneBuilder.Set(handler.EnvironmentManager, "_player", handler.Player);
        Object.DestroyImmediate(SceneBuilder.Get<ProductHighlight>(handler.Player, "_productHighlight").gameObject);
        SceneBuilder.Set(handler.Player, "_productHighlight", SceneBuilder.Get<ProductHighlight>(handler, "_productHighlight"));
        // The player walks on poses 1 and 2, sees what is in front of it and leaves footprints: a mesh under a root.
        SceneBuilder.Set(handler.Player, "_movePoseIds", new[] { 1, 2 });
        SceneBuilder.Set(handler.Player, "_visionMask", (LayerMask)1);
        Child<MeshRenderer>(SceneBuilder.Get<GameObject>(handler.Player, "_footprintPrefab").transform);
        SceneBuilder.Get<ParticleManager.ParticlePrefab[]>(handler.ParticleManager, "_particlePrefabs")[0].Type = ParticleManager.ParticleType.MUNCH;

        GUIHandler_PauseMenu gui = handler.GUIHandler;
        // Dial pad: 1 2 3 / 4 5 6 / 7 8 9 / cancel 0 call.
        NumberButton[] keys = SceneBuilder.Get<NumberButton[]>(gui.TelephonePanel, "_buttons");
        int[] ids = { 1, 2, 3, 4, 5, 6, 7, 8, 9, 200, 0, 100 };
        for (int i = 0; i < keys.Length; i++) keys[i].Id = ids[i];
        Postcard[] postcards = SceneBuilder.Get<Postcard[]>(handler, "_postcards");
        for (int i = 0; i < postcards.Length; i++)
        {
            postcards[i].Id = i + 3;
            postcards[i].Name = "Postcard " + (i + 3);
        }
        // Artwork for every product id the catalogues may use.
        Sprite art = Sprite.Create(null, new Rect(0, 0, 64, 64), new Vector2(0.5f, 0.5f));
        ProductsPool.ProductMedia[] media = new ProductsPool.ProductMedia[3000];
        for (int i = 0; i < media.Length; i++) media[i] = new ProductsPool.ProductMedia { Id = i, GUIImage_Front = art, GUIImage_Back = art };
        SceneBuilder.Get<ProductsPool>(handler, "_productsPool").ProductsMedia = media;
        // One text bubble for the lines said.
        DialogPanel dialogPanel = gui.DialogPanel;
        SceneBuilder.Set(dialogPanel, "_bubbles", new[] { Bubble(b, dialogPanel.transform) });

        b.Buttons<PauseMenuButton>(gui.PauseMenuPanel, "_buttons", "OnContinueClicked", "OnSettingsClicked", "OnCollectionClicked", "OnMenuClicked");
        b.Buttons<PauseMenuButton>(gui.SettingsMenuPanel, "_buttons", "OnGameClicked", "OnVideoClicked", "OnAudioClicked", "OnControlsClicked", "OnCreditsClicked");
        b.Buttons<PauseMenuButton>(gui.CollectionMenuPanel, "_buttons", "OnPocketsClicked", "OnPhonebookClicked");
        b.Buttons<PauseMenuButton>(gui.ControlsSettingsPanel, "_buttons", "OnMouseClicked", "OnKeyboardClicked", "OnGamepadClicked", "OnKeyMappingClicked");
        // The quit prompt's buttons are settings buttons, each selected through its own persistent event.
        b.Buttons<SettingsButton>(gui.QuitHintPanel, "_confirmResetPopup_Buttons", "OnConfirmQuit_Clicked", "OnCancelQuit_Clicked");
        foreach (SettingsButton button in SceneBuilder.Get<SettingsButton[]>(gui.QuitHintPanel, "_confirmResetPopup_Buttons"))
            SceneBuilder.OnSelect(button, (UnityAction)Delegate.CreateDelegate(typeof(UnityAction), gui.QuitHintPanel, button.name));
        // Quitting flies the camera from the pause menu to the return-to-menu panel.
        SceneBuilder.Set(gui, "_cameraTransitions", new[] { new CameraTransition { PathType = CameraPaths.MAINMENU_TO_STARTGAME,
            Direction = DirectionType.RIGHT, FromPanel = gui.PauseMenuPanel, ToPanel = gui.ReturnToMenuPanel } });

        IntroScenery(handler.IntroManager);

        beforeActivate?.Invoke(b, handler);
        if (startArea != null)
        {
            SceneBuilder.Set(handler, "_areasToLoadAtStart", new[] { StartAreaScene });
            SceneManager.sceneContents[StartAreaScene] = () =>
            {
                SceneBuilder areaScene = new SceneBuilder(StartAreaScene);
                startArea(areaScene);
                areaScene.Activate();
                return System.Linq.Enumerable.ToArray(areaScene.Roots);
            };
        }
        b.Activate();
        return handler;
    }

    /// <summary>The store as its area scene holds it, around the start: the grandma, who speaks the intro, and
    /// the cashier, with their dialogs; the checkout trigger, the till screen with seven rows, the bag, and
    /// the intro and outro paths.</summary>
    public static AreaManager Store(SceneBuilder b)
    {
        b.ArrayLengths["Character._poses"] = 3;
        b.ArrayLengths["AreaManager.Characters"] = 2;
        foreach (string f in new[] { "_introNavPaths", "_introNavPathCurves", "_playerOutroNavPaths", "_grandmaOutroNavPaths", "_playerOutroCurves", "_grandmaOutroCurves" })
            b.ArrayLengths["StoreArea." + f] = 2;
        foreach (string f in new[] { "_checkout_Names", "_checkout_Prices", "_checkout_PriceIcons" })
            b.ArrayLengths["StoreScreen." + f] = 7;
        b.ArrayLengths["StoreScreen._dandelions_Transforms"] = 3;
        b.ArrayLengths["StoreScreen._tk_Sprites"] = 3;
        StoreArea store = b.Add<StoreArea>("AreaManager");
        store.AreaId = (int)AreaManager.Areas.STORE;
        store.AreaName = StartAreaScene;
        store.AreaLighting = null;
        store.AreaMusic = null;
        store.AreaAABBs = new[] { new AABB_Box { MinPoint = new Vector3(-50, -50, -50), MaxPoint = new Vector3(50, 50, 50) } };
        SceneBuilder.Set(store, "_productPlaces", new ProductPlace[0]);
        SceneBuilder.Set(store, "_priceTagPlaces", new PriceTagPlace[0]);
        SceneBuilder.Set(store, "_introCharacterId", _grandmaId);
        SceneBuilder.Set(store, "_cashierId", _cashierId);
        SceneBuilder.Set(store, "_grandmaId", _grandmaId);
        // Taras stands at the till in the outro only when his postcard was received; he is not in the store.
        SceneBuilder.Set(store, "_tarasId", _tarasId);
        Character(store.Characters[0], _cashierId, "Cashier", "cashier");
        Character(store.Characters[1], _grandmaId, "Grandma", "grandma");
        SceneBuilder.Get<GameObject>(store, "_bag").AddComponent<Animation>();
        CheckoutTrigger trigger = b.Add<CheckoutTrigger>("CheckoutTrigger", store.transform);
        trigger.gameObject.SetActive(false);
        SceneBuilder.Set(store, "_checkoutTrigger", trigger);
        foreach (NavPath path in store.GetComponentsInChildren<NavPath>(true))
        {
            SceneBuilder.Set(path, "_points", new[] { new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(2, 0, 0), new Vector3(3, 0, 0) });
            SceneBuilder.Set(path, "_modes", new BezierControlPointMode[2]);
        }
        return store;
    }

    static void Character(Character c, int id, string name, string dialogs)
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
        foreach (Pose pose in SceneBuilder.Get<Pose[]>(c, "_poses"))
        {
            pose.GameObject.AddComponent<MeshFilter>();
            pose.GameObject.AddComponent<MeshRenderer>();
        }
    }

    /// <summary>A text bubble as the dialog panel holds it: icons are images, the tail and body are
    /// rendered meshes, the name labels have a font.</summary>
    static TextBubble Bubble(SceneBuilder b, Transform panel)
    {
        TextBubble bubble = b.Add<TextBubble>("TextBubble", panel);
        SceneBuilder.Get<RectTransform>(bubble, "_nextIconT").gameObject.AddComponent<UnityEngine.UI.Image>();
        SceneBuilder.Get<RectTransform>(bubble, "_closeIconT").gameObject.AddComponent<UnityEngine.UI.Image>();
        SceneBuilder.Get<MeshFilter>(bubble, "_tailMeshFilter").gameObject.AddComponent<MeshRenderer>();
        SceneBuilder.Get<MeshFilter>(bubble, "_bubbleMeshFilter").gameObject.AddComponent<MeshRenderer>();
        SceneBuilder.Get<BubbleNameText>(bubble, "_nameText").Text.font = new Font();
        SceneBuilder.Get<BubbleNameText>(bubble, "_pronounsText").Text.font = new Font();
        return bubble;
    }

    /// <summary>The intro's background: one element in each row, a road, grass and city strip, a car (a
    /// sprite with leaves under it) and its sound.</summary>
    static void IntroScenery(IntroManager intro)
    {
        Type element = typeof(IntroManager).GetNestedType("BackgroundElement", System.Reflection.BindingFlags.NonPublic);
        foreach (string row in new[] { "R1", "R2", "R3" })
        {
            Array elements = Array.CreateInstance(element, 1);
            elements.SetValue(Activator.CreateInstance(element, true), 0);
            SceneBuilder.Set(intro, "_bgElements_" + row, elements);
            SceneBuilder.Set(intro, "_bgElements_" + row + "_Ts", new[] { Child<SpriteRenderer>(intro.transform).transform });
        }
        foreach (string strip in new[] { "_bgRoad_Ts", "_bgGrass_Ts", "_bgCity_Ts" })
            SceneBuilder.Set(intro, strip, new[] { Child<SpriteRenderer>(intro.transform).transform });
        SpriteRenderer car = Child<SpriteRenderer>(intro.transform);
        Child<ParticleSystem>(car.transform);
        SceneBuilder.Set(intro, "_cars_Ts", new[] { car.transform });
        SceneBuilder.Set(intro, "_car_Sounds", new[] { intro.gameObject.AddComponent<AudioSource>() });
    }

    static T Child<T>(Transform parent) where T : Component
    {
        GameObject go = new GameObject(typeof(T).Name);
        go.transform.SetParent(parent, false);
        return go.AddComponent<T>();
    }
}
