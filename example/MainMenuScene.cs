// The engine's part for the MainMenu scene: the objects it holds for MainMenuHandler (the handler, the
// audio manager, the GUI with its panels), built with SceneBuilder, with blank placeholders for art.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class MainMenuScene
{
    static readonly Dictionary<string, string> _panelsByPathName = new Dictionary<string, string>
    {
        { "PAUSEMENU", "MainMenuPanel" }, { "MAINMENU", "MainMenuPanel" }, { "COLLECTIONMENU", "CollectionMenuPanel" },
        { "COLLECTION", "CollectionPanel" }, { "PHONEBOOK", "PhonebookPanel" }, { "SETTINGSMENU", "SettingsMenuPanel" },
        { "STARTGAME", "StartGamePanel" }, { "VIDEOSETTINGS", "VideoSettingsPanel" }, { "AUDIOSETTINGS", "AudioSettingsPanel" },
        { "CONTROLSSETTINGS", "ControlsSettingsPanel" }, { "CREDITSSETTINGS", "CreditsSettingsPanel" },
        { "SETNAME", "SetNamePanel" }, { "CONFIRMNAME", "ConfirmNamePanel" }, { "MOUSESETTINGS", "MouseSettingsPanel" },
        { "KEYBOARDSETTINGS", "KeyboardSettingsPanel" }, { "GAMEPADSETTINGS", "GamepadSettingsPanel" },
        { "KEYMAPPING", "KeyMappingPanel" }, { "GAMESETTINGS", "GameSettingsPanel" },
    };

    /// <summary>Builds the scene and activates it; the first frames then run Start.</summary>
    public static MainMenuHandler Build()
    {
        SceneBuilder b = new SceneBuilder("MainMenu");
        b.Siblings[typeof(AudioManager)] = new[] { typeof(RhythmHandler), typeof(AudioListener) };
        b.Prefabs["AudioManager._sfx3D_Prefab"] = new[] { typeof(AudioSource) };
        b.ArrayLengths["MainMenuHandler._shelves"] = 9;
        b.ArrayLengths["MainMenuHandler._productsSprites"] = 10;
        b.ArrayLengths["KeyBindingField._keyBindingOptions"] = 2;
        b.ArrayLengths["LogoPanel._logos"] = 2;
        b.Prefabs["KeyMappingPanel._kmKeyBindingField_Prefab"] = new[] { typeof(KeyBindingField) };
        b.Prefabs["KeyMappingPanel._gpKeyBindingField_Prefab"] = new[] { typeof(KeyBindingField) };
        b.Prefabs["PhonebookPanel._phonebookField_Prefab"] = new[] { typeof(PhonebookField) };
        b.Prefabs["CreditsSettingsPanel._creditsField_Prefab"] = new[] { typeof(CreditsField) };
        b.Prefabs["KeyboardPanel._keyLetter_Prefab"] = new[] { typeof(SettingsButton) };

        SceneBuilder.AudioTracks(b.Add<AudioManager>("AudioManager"));
        GUIHandler_MainMenu gui = b.Add<GUIHandler_MainMenu>("GUI");
        MainMenuHandler handler = b.Add<MainMenuHandler>("MainMenuHandler");

        b.Buttons<PauseMenuButton>(gui.MainMenuPanel, "_buttons_Start", "OnStartClicked", "OnSettingsClicked", "OnCollectionClicked", "OnQuitClicked");
        b.Buttons<PauseMenuButton>(gui.MainMenuPanel, "_buttons_Cont", "OnContinueClicked", "OnStartClicked", "OnSettingsClicked", "OnCollectionClicked", "OnQuitClicked");
        b.Buttons<PauseMenuButton>(gui.SettingsMenuPanel, "_buttons", "OnGameClicked", "OnVideoClicked", "OnAudioClicked", "OnControlsClicked", "OnCreditsClicked");
        b.Buttons<PauseMenuButton>(gui.CollectionMenuPanel, "_buttons", "OnPocketsClicked", "OnPhonebookClicked");
        b.Buttons<PauseMenuButton>(gui.ConfirmNamePanel, "_buttons", "OnConfirmClicked", "OnRenameClicked");
        b.Buttons<PauseMenuButton>(gui.ControlsSettingsPanel, "_buttons", "OnMouseClicked", "OnKeyboardClicked", "OnGamepadClicked", "OnKeyMappingClicked");

        // The camera moves between panels named by each path: SOURCE_TO_TARGET.
        var transitions = new List<CameraTransition>();
        foreach (CameraPaths path in Enum.GetValues(typeof(CameraPaths)))
        {
            string[] ends = path.ToString().Split(new[] { "_TO_" }, StringSplitOptions.None);
            transitions.Add(new CameraTransition
            {
                PathType = path,
                Direction = DirectionType.RIGHT,
                FromPanel = SceneBuilder.Get<Panel>(gui, _panelsByPathName[ends[0]]),
                ToPanel = SceneBuilder.Get<Panel>(gui, _panelsByPathName[ends[1]]),
            });
        }
        SceneBuilder.Set(gui, "_cameraTransitions", transitions.ToArray());

        b.Activate();
        return handler;
    }
}
