using UnityEngine;
using Xunit;

public class PauseMenuTests : GameTest
{
    /// <summary>The gamepad's START button: MENU. (On the keyboard MENU and CANCEL share Escape, so
    /// whether the menu stays open depends on which script the engine updates first.)</summary>
    const KeyCode _start = KeyCode.JoystickButton7;

    /// <summary>The GameScene's objects as the scene holds them for GameHandler, with one start area
    /// (a plain area scene) and the intro off.</summary>
    static GameHandler BuildGameScene()
    {
        SceneBuilder b = new SceneBuilder("GameScene");
        b.Siblings[typeof(AudioManager)] = new[] { typeof(RhythmHandler), typeof(AudioListener) };
        b.Prefabs["AudioManager._sfx3D_Prefab"] = new[] { typeof(AudioSource) };
        b.Siblings[typeof(ProductHighlight)] = new[] { typeof(MeshFilter), typeof(MeshRenderer) };
        b.Prefabs["VoidBackground._birdSkyPrefab"] = new[] { typeof(Animator) };
        b.Siblings[typeof(Player)] = new[] { typeof(CharacterController), typeof(Rigidbody) };
        b.Siblings[typeof(PlayerCamera)] = new[] { typeof(Camera) };
        b.Siblings[typeof(PlayerRightHand)] = new[] { typeof(SphereCollider) };
        b.ArrayLengths["Player._footprints_Particles"] = 1;
        b.ArrayLengths["Player._poses"] = 3;
        b.ArrayLengths["Player._movePoseIds"] = 2;
        b.ArrayLengths["InventoryPanel._inventorySlots"] = 7;
        b.ArrayLengths["PricePanel._bars_Ts"] = 40;
        b.ArrayLengths["TelephonePanel._buttons"] = 12;
        b.ArrayLengths["TelephonePanel._showElements"] = 2;
        b.ArrayLengths["CollectionPanel._buttonRows"] = 1;
        b.ArrayLengths["CollectionPanel._camPoints"] = 2;
        b.ArrayLengths["CollectionRow.Buttons"] = 1;
        b.ArrayLengths["PauseMenuPanel._items"] = 7;
        b.ArrayLengths["KeyBindingField._keyBindingOptions"] = 2;
        b.Prefabs["KeyMappingPanel._kmKeyBindingField_Prefab"] = new[] { typeof(KeyBindingField) };
        b.Prefabs["KeyMappingPanel._gpKeyBindingField_Prefab"] = new[] { typeof(KeyBindingField) };
        b.Prefabs["PhonebookPanel._phonebookField_Prefab"] = new[] { typeof(PhonebookField) };
        b.Prefabs["CreditsSettingsPanel._creditsField_Prefab"] = new[] { typeof(CreditsField) };
        b.Prefabs["EnvironmentManager._windPrefab"] = new[] { typeof(TrailRenderer) };
        b.Add<SpeedrunManager>("SpeedrunManager");
        b.Add<ScreenshotManager>("ScreenshotManager");
        SceneBuilder.AudioTracks(b.Add<AudioManager>("AudioManager"));
        GameHandler handler = b.Add<GameHandler>("GameHandler");
        GUIHandler_PauseMenu gui = handler.GUIHandler;
        b.Buttons<PauseMenuButton>(gui.PauseMenuPanel, "_buttons", "OnContinueClicked", "OnSettingsClicked", "OnCollectionClicked", "OnMenuClicked");
        b.Buttons<SettingsButton>(gui.QuitHintPanel, "_confirmResetPopup_Buttons", "OnConfirmQuit_Clicked", "OnCancelQuit_Clicked");
        // A settings button is selected through its own persistent event.
        foreach (SettingsButton button in SceneBuilder.Get<SettingsButton[]>(gui.QuitHintPanel, "_confirmResetPopup_Buttons"))
            SceneBuilder.Get<UnityEngine.Events.UnityEvent>(button, "_selectCallback_Serialized").AddPersistentListener(
                (UnityEngine.Events.UnityAction)System.Delegate.CreateDelegate(typeof(UnityEngine.Events.UnityAction), gui.QuitHintPanel, button.name));
        b.Buttons<PauseMenuButton>(gui.SettingsMenuPanel, "_buttons", "OnGameClicked", "OnVideoClicked", "OnAudioClicked", "OnControlsClicked", "OnCreditsClicked");
        b.Buttons<PauseMenuButton>(gui.CollectionMenuPanel, "_buttons", "OnPocketsClicked", "OnPhonebookClicked");
        b.Buttons<PauseMenuButton>(gui.ControlsSettingsPanel, "_buttons", "OnMouseClicked", "OnKeyboardClicked", "OnGamepadClicked", "OnKeyMappingClicked");
        // Quitting flies the camera from the pause menu to the return-to-menu panel.
        SceneBuilder.Set(gui, "_cameraTransitions", new[] { new CameraTransition { PathType = CameraPaths.MAINMENU_TO_STARTGAME,
            Direction = DirectionType.RIGHT, FromPanel = gui.PauseMenuPanel, ToPanel = gui.ReturnToMenuPanel } });
        // One player in the scene, whose wind follows it.
        Object.DestroyImmediate(SceneBuilder.Get<Player>(handler.EnvironmentManager, "_player").gameObject);
        SceneBuilder.Set(handler.EnvironmentManager, "_player", handler.Player);
        // One highlight in the scene, shared by the handler and the player.
        Object.DestroyImmediate(SceneBuilder.Get<ProductHighlight>(handler.Player, "_productHighlight").gameObject);
        SceneBuilder.Set(handler.Player, "_productHighlight", SceneBuilder.Get<ProductHighlight>(handler, "_productHighlight"));
        // A footprint prefab: a mark under a root.
        GameObject footprint = new GameObject("Footprint");
        footprint.SetActive(false);
        GameObject mark = new GameObject("Mark");
        mark.AddComponent<MeshRenderer>();
        mark.transform.SetParent(footprint.transform, false);
        SceneBuilder.Set(handler.Player, "_footprintPrefab", footprint);
        // A car of the intro's background: a sprite with its leaves below.
        GameObject car = new GameObject("Car");
        car.AddComponent<SpriteRenderer>();
        GameObject leaves = new GameObject("Leaves");
        leaves.AddComponent<ParticleSystem>();
        leaves.transform.SetParent(car.transform, false);
        car.transform.SetParent(handler.IntroManager.transform, false);
        SceneBuilder.Set(handler.IntroManager, "_cars_Ts", new[] { car.transform });
        // The one start area, a scene whose root "AreaManager" holds a plain area around the start.
        SceneBuilder.Set(handler, "_areasToLoadAtStart", new[] { "SolarArea" });
        UnityEngine.SceneManagement.SceneManager.sceneContents["SolarArea"] = () =>
        {
            GameObject root = new GameObject("AreaManager");
            SolarArea area = root.AddComponent<SolarArea>();
            area.AreaName = "SolarArea";
            area.AreaAABBs = new[] { new AABB_Box { MinPoint = new Vector3(-50, -50, -50), MaxPoint = new Vector3(50, 50, 50) } };
            area.PlayerSpawnPoint = root.transform;
            return new[] { root };
        };
        b.Activate();
        return handler;
    }

    [Fact]
    public void PauseMenuShowsTheControlsAndQuittingReturnsToTheMainMenu()
    {
        GameHandler handler = BuildGameScene();
        Run(6f);
        InputManager.SetKeyMapping(InputManager.Action.ITEM_SHOW, (int)KeyCode.Q, -1, -1);

        Tap(_start);

        Assert.True(handler.GUIHandler.PauseMenuPanel.IsActive);
        Assert.Equal("ACTION – E – Mouse0 – A\nITEM_THROW – Mouse1 – G – X\nITEM_SHOW – Q\nITEM_NEXT – X – RB\nITEM_PREV – Z – LB\n"
            + "RUN – LeftShift – RightShift – LS\nCROUCH – LeftControl – C – RS", Get<string>(handler, "_hintControlsText"));

        // The Menu button is clicked: with ACCEPT the prompt that opens reads the same press in the
        // same frame, unless the engine updates it before the pause menu.
        PauseMenuButton menu = Get<PauseMenuButton[]>(handler.GUIHandler.PauseMenuPanel, "_buttons")[3];
        menu.OnPointerDown(new UnityEngine.EventSystems.PointerEventData());
        menu.OnPointerUp(new UnityEngine.EventSystems.PointerEventData());
        Run(Frame);
        Assert.True(handler.GUIHandler.QuitHintPanel.IsActive);
        Tap(KeyCode.UpArrow, Frame * 2);
        Tap(KeyCode.Return, 1f);
        Assert.False(handler.GUIHandler.QuitHintPanel.IsActive);
        Assert.DoesNotContain("MainMenu", UnityEngine.SceneManagement.SceneManager.requestedScenes);

        Run(2.5f);

        Assert.Contains("MainMenu", UnityEngine.SceneManagement.SceneManager.requestedScenes);
        Assert.False(handler);
    }
}
