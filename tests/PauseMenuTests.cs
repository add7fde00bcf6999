using System.Collections.Generic;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

/// <summary>The GameScene's objects as the scene holds them for GameHandler (no area is loaded).</summary>
internal static class GameSceneForTests
{
    internal static GameHandler Build()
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
        b.Buttons<PauseMenuButton>(gui.SettingsMenuPanel, "_buttons", "OnGameClicked", "OnVideoClicked", "OnAudioClicked", "OnControlsClicked", "OnCreditsClicked");
        b.Buttons<PauseMenuButton>(gui.CollectionMenuPanel, "_buttons", "OnPocketsClicked", "OnPhonebookClicked");
        b.Buttons<PauseMenuButton>(gui.ControlsSettingsPanel, "_buttons", "OnMouseClicked", "OnKeyboardClicked", "OnGamepadClicked", "OnKeyMappingClicked");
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
        b.Activate();
        return handler;
    }
}

public class PauseMenuTests : GameTest
{
    readonly ITestOutputHelper _out;
    public PauseMenuTests(ITestOutputHelper o) { _out = o; }

    [Fact]
    public void Probe()
    {
        var logs = new List<string>();
        System.Action<string> h = s => logs.Add(s);
        Debug.logged += h;
        try
        {
            GameHandler gh = GameSceneForTests.Build();
            Run(1f);
        }
        finally { Debug.logged -= h; }
        foreach (var l in logs) _out.WriteLine(l.Length > 1500 ? l.Substring(0, 1500) : l);
    }
}
