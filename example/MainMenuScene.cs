// The engine's part for the MainMenu scene: the objects it holds for MainMenuHandler (the handler, the
// audio manager, the GUI with its panels, the speedrun timer), built with SceneBuilder, with blank
// placeholders for art.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class MainMenuScene
{
    /// <summary>
    /// Maps each half of a CameraPaths name to the GUI field holding that panel. PAUSEMENU and
    /// MAINMENU both map to MainMenuPanel. The transition loop below throws KeyNotFoundException
    /// for any half missing here.
    /// </summary>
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
        // Every Siblings, Prefabs and ArrayLengths entry must be set before the Add calls, because
        // Fill reads these tables while it wires each added object.
        SceneBuilder b = new SceneBuilder("MainMenu");
        b.Siblings[typeof(AudioManager)] = new[] { typeof(RhythmHandler), typeof(AudioListener) };
        b.Prefabs["AudioManager._sfx3D_Prefab"] = new[] { typeof(AudioSource) };
        // Keys are "DeclaringType.field". A length applies only when the field's array is null or
        // empty.
        b.ArrayLengths["MainMenuHandler._shelves"] = 9;
        b.ArrayLengths["MainMenuHandler._productsSprites"] = 10;
        b.ArrayLengths["KeyBindingField._keyBindingOptions"] = 2;
        b.ArrayLengths["LogoPanel._logos"] = 2;
        b.Prefabs["KeyMappingPanel._kmKeyBindingField_Prefab"] = new[] { typeof(KeyBindingField) };
        b.Prefabs["KeyMappingPanel._gpKeyBindingField_Prefab"] = new[] { typeof(KeyBindingField) };
        b.Prefabs["PhonebookPanel._phonebookField_Prefab"] = new[] { typeof(PhonebookField) };
        b.Prefabs["CreditsSettingsPanel._creditsField_Prefab"] = new[] { typeof(CreditsField) };
        // The keyboard's letter prefab becomes a placeholder holding one SettingsButton, kept
        // under the builder's inactive prefabs object.
        b.Prefabs["KeyboardPanel._keyLetter_Prefab"] = new[] { typeof(SettingsButton) };
        b.ArrayLengths["CollectionPanel._buttonRows"] = 1;
        // One row of three collection buttons, one for each postcard. The postcard loop below
        // indexes these buttons by postcard position.
        b.ArrayLengths["CollectionRow.Buttons"] = 3;
        b.ArrayLengths["CollectionPanel._camPoints"] = 1;
        // Must equal the number of postcardNames, since the loop below indexes that array by the
        // postcard count.
        b.ArrayLengths["MainMenuHandler._postcards"] = 3;
        // An empty placeholder object; the loop below gives it the postcard's name.
        b.Prefabs["Postcard.Prefab"] = Type.EmptyTypes;
        // Exactly two buttons, read below as confirm[0] (confirm) and confirm[1] (cancel).
        b.ArrayLengths["ResetSaveDataPanel._confirmResetPopup_Buttons"] = 2;

        // Gives the audio manager one track with a blank clip for each distinct MUSIC and SFX
        // value.
        SceneBuilder.AudioTracks(b.Add<AudioManager>("AudioManager"));
        // The postcard view stands ahead of the other panels, so the collection beneath it reads a press
        // before it: closing the view shows the collection at once, which must not take that press too.
        b.Add<GetPostcardPanel>("GetPostcardPanel");
        // The GUI is added before the handler and is shared. Any GUI or panel field the handler
        // holds is therefore filled from the shared table instead of building a second copy.
        GUIHandler_MainMenu gui = b.Add<GUIHandler_MainMenu>("GUI");
        MainMenuHandler handler = b.Add<MainMenuHandler>("MainMenuHandler");

        // Each button is labelled from its method name: "OnStartClicked" (14 chars) gives
        // Substring(2, 5), which is "Start". The main menu holds two rows, one without and one
        // with Continue.
        b.Buttons<PauseMenuButton>(gui.MainMenuPanel, "_buttons_Start", "OnStartClicked", "OnSettingsClicked", "OnCollectionClicked", "OnQuitClicked");
        b.Buttons<PauseMenuButton>(gui.MainMenuPanel, "_buttons_Cont", "OnContinueClicked", "OnStartClicked", "OnSettingsClicked", "OnCollectionClicked", "OnQuitClicked");
        b.Buttons<PauseMenuButton>(gui.SettingsMenuPanel, "_buttons", "OnGameClicked", "OnVideoClicked", "OnAudioClicked", "OnControlsClicked", "OnCreditsClicked");
        b.Buttons<PauseMenuButton>(gui.CollectionMenuPanel, "_buttons", "OnPocketsClicked", "OnPhonebookClicked");
        b.Buttons<PauseMenuButton>(gui.ConfirmNamePanel, "_buttons", "OnConfirmClicked", "OnRenameClicked");
        b.Buttons<PauseMenuButton>(gui.ControlsSettingsPanel, "_buttons", "OnMouseClicked", "OnKeyboardClicked", "OnGamepadClicked", "OnKeyMappingClicked");

        // The settings buttons and fields whose persistent listeners call their panel.
        StartGameHintPanel hint = gui.StartGameHintPanel;
        // Adds a persistent listener to the button's serialized select event, so the call survives
        // as a scene-set listener would.
        SceneBuilder.OnSelect(SceneBuilder.Get<SettingsButton>(hint, "_okButton"), hint.OnOkClicked);
        KeyboardPanel keyboard = gui.KeyboardPanel;
        SceneBuilder.OnSelect(SceneBuilder.Get<SettingsButton>(keyboard, "_button_Backspace"), keyboard.OnBackspace_Pressed);
        SceneBuilder.OnSelect(SceneBuilder.Get<SettingsButton>(keyboard, "_button_Accept"), keyboard.OnAccept_Pressed);
        GameSettingsPanel game = gui.GameSettingsPanel;
        SceneBuilder.OnSelect(SceneBuilder.Get<SettingsButton>(game, "_resetSaveData_Button"), game.OnDeleteSaveData_Clicked);
        // The chosen event passes a direction flag, which this panel method does not take, so the
        // lambda drops it.
        SceneBuilder.OnChosen(SceneBuilder.Get<SettingsField>(game, "_speedrunMode_Field"), next => game.OnSpeedrunMode_Chosen());
        ResetSaveDataPanel reset = gui.ResetSaveDataPanel;
        SettingsButton[] confirm = SceneBuilder.Get<SettingsButton[]>(reset, "_confirmResetPopup_Buttons");
        SceneBuilder.OnSelect(confirm[0], reset.OnConfirmReset_Clicked);
        SceneBuilder.OnSelect(confirm[1], reset.OnCancelReset_Clicked);
        SceneBuilder.OnSelect(SceneBuilder.Get<SettingsButton>(reset, "_successResetPopup_Button"), reset.OnSuccessReset_Clicked);
        GamepadSettingsPanel pad = gui.GamepadSettingsPanel;
        // Each row is named after its enum value and gets that value's integer as _typeId.
        // OnChosen and OnSelect return the row, so it can go straight into the array in this
        // order.
        SceneBuilder.Set(pad, "_settingsFields", new MonoBehaviour[]
        {
            SceneBuilder.OnChosen(b.Setting<SettingsField>(pad, ControlsSettingsManager.GamepadFieldTypes.LOOK_SENSITIVITY), pad.OnLookSensitivityChanged),
            SceneBuilder.OnChosen(b.Setting<SettingsField>(pad, ControlsSettingsManager.GamepadFieldTypes.LOOK_INVERT_Y), pad.OnLookInvertYChanged),
            SceneBuilder.OnChosen(b.Setting<SettingsField>(pad, ControlsSettingsManager.GamepadFieldTypes.LOOK_INVERT_X), pad.OnLookInvertXChanged),
            SceneBuilder.OnChosen(b.Setting<SettingsField>(pad, ControlsSettingsManager.GamepadFieldTypes.MOVE_INVERT_Y), pad.OnMoveInvertYChanged),
            SceneBuilder.OnChosen(b.Setting<SettingsField>(pad, ControlsSettingsManager.GamepadFieldTypes.MOVE_INVERT_X), pad.OnMoveInvertXChanged),
            SceneBuilder.OnSelect(b.Setting<SettingsButton>(pad, ControlsSettingsManager.GamepadFieldTypes.RESET), pad.OnReset),
        });

        // Three postcards, and a row of their buttons in the collection.
        string[] postcardNames = { "Pigeon", "Grandma", "Snow" };
        // Three postcards, created when the handler was added, because of the length set above.
        Postcard[] postcards = SceneBuilder.Get<Postcard[]>(handler, "_postcards");
        CollectionButton[] postcardButtons = gui.CollectionPanel.GetComponentsInChildren<CollectionButton>(true);
        for (int i = 0; i < postcards.Length; i++)
        {
            // Ids run 1 to 3 (Pigeon 1, Grandma 2, Snow 3). Each collection button's CharacterId
            // gets the same number.
            postcards[i].Id = i + 1;
            postcards[i].Name = postcardNames[i];
            postcards[i].Prefab.name = postcardNames[i];
            postcardButtons[i].CharacterId = i + 1;
        }

        // The camera moves between panels named by each path: SOURCE_TO_TARGET.
        var transitions = new List<CameraTransition>();
        // For example, MAINMENU_TO_STARTGAME splits into MAINMENU and STARTGAME. That yields a
        // transition from MainMenuPanel to StartGamePanel.
        foreach (CameraPaths path in Enum.GetValues(typeof(CameraPaths)))
        {
            // A name without "_TO_" gives a one-element array, and ends[1] then throws.
            string[] ends = path.ToString().Split(new[] { "_TO_" }, StringSplitOptions.None);
            transitions.Add(new CameraTransition
            {
                PathType = path,
                Direction = DirectionType.RIGHT,
                FromPanel = SceneBuilder.Get<Panel>(gui, _panelsByPathName[ends[0]]),
                ToPanel = SceneBuilder.Get<Panel>(gui, _panelsByPathName[ends[1]]),
            });
        }
        // Replaces whatever transition array wiring left on the GUI.
        SceneBuilder.Set(gui, "_cameraTransitions", transitions.ToArray());

        // The speedrun timer is kept across scenes: it stands at the top of the scene, outside the menu.
        b.Add<SpeedrunManager>();
        // Roots are activated in the order added: AudioManager, GetPostcardPanel, GUI,
        // MainMenuHandler, then SpeedrunManager. All references are set by then.
        b.Activate();
        return handler;
    }
}
