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
        b.ArrayLengths["MainMenuPanel._buttons_Start"] = 4;
        b.ArrayLengths["MainMenuPanel._buttons_Cont"] = 5;

        b.Add<AudioManager>("AudioManager");
        GUIHandler_MainMenu gui = b.Add<GUIHandler_MainMenu>("GUI");
        MainMenuHandler handler = b.Add<MainMenuHandler>("MainMenuHandler");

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
