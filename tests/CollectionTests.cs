using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class CollectionTests : GameTest
{
    static readonly string[] _postcardNames = { "Pigeon", "Grandma", "Snow" };

    /// <summary>The MainMenu scene as MainMenuScene.Build makes it (the objects the collection path
    /// touches), with a row of three postcard buttons and three postcards of ids 1-3, reaching the
    /// main menu.</summary>
    static MainMenuHandler MainMenu()
    {
        SceneBuilder b = new SceneBuilder("MainMenu");
        b.Siblings[typeof(AudioManager)] = new[] { typeof(RhythmHandler), typeof(AudioListener) };
        b.ArrayLengths["MainMenuHandler._shelves"] = 9;
        b.ArrayLengths["MainMenuHandler._productsSprites"] = 10;
        b.ArrayLengths["KeyBindingField._keyBindingOptions"] = 2;
        b.ArrayLengths["LogoPanel._logos"] = 2;
        b.Prefabs["KeyMappingPanel._kmKeyBindingField_Prefab"] = new[] { typeof(KeyBindingField) };
        b.Prefabs["KeyMappingPanel._gpKeyBindingField_Prefab"] = new[] { typeof(KeyBindingField) };
        b.Prefabs["PhonebookPanel._phonebookField_Prefab"] = new[] { typeof(PhonebookField) };
        b.Prefabs["CreditsSettingsPanel._creditsField_Prefab"] = new[] { typeof(CreditsField) };
        b.Prefabs["KeyboardPanel._keyLetter_Prefab"] = new[] { typeof(SettingsButton) };
        b.ArrayLengths["CollectionPanel._buttonRows"] = 1;
        b.ArrayLengths["CollectionRow.Buttons"] = 3;
        b.ArrayLengths["CollectionPanel._camPoints"] = 3;
        b.ArrayLengths["MainMenuHandler._postcards"] = 3;

        SceneBuilder.AudioTracks(b.Add<AudioManager>("AudioManager"));
        GUIHandler_MainMenu gui = b.Add<GUIHandler_MainMenu>("GUI");
        MainMenuHandler handler = b.Add<MainMenuHandler>("MainMenuHandler");
        b.Buttons<PauseMenuButton>(gui.MainMenuPanel, "_buttons_Start", "OnStartClicked", "OnSettingsClicked", "OnCollectionClicked", "OnQuitClicked");
        b.Buttons<PauseMenuButton>(gui.MainMenuPanel, "_buttons_Cont", "OnContinueClicked", "OnStartClicked", "OnSettingsClicked", "OnCollectionClicked", "OnQuitClicked");
        b.Buttons<PauseMenuButton>(gui.CollectionMenuPanel, "_buttons", "OnPocketsClicked", "OnPhonebookClicked");
        SceneBuilder.Set(gui, "_cameraTransitions", new[] {
            new CameraTransition { PathType = CameraPaths.PAUSEMENU_TO_COLLECTIONMENU, FromPanel = gui.MainMenuPanel, ToPanel = gui.CollectionMenuPanel },
            new CameraTransition { PathType = CameraPaths.COLLECTIONMENU_TO_COLLECTION, FromPanel = gui.CollectionMenuPanel, ToPanel = gui.CollectionPanel },
            new CameraTransition { PathType = CameraPaths.COLLECTIONMENU_TO_PHONEBOOK, FromPanel = gui.CollectionMenuPanel, ToPanel = gui.PhonebookPanel },
        });
        Postcard[] postcards = Get<Postcard[]>(handler, "_postcards");
        CollectionButton[] buttons = gui.CollectionPanel.GetComponentsInChildren<CollectionButton>(true);
        for (int i = 0; i < 3; i++)
        {
            postcards[i].Id = i + 1;
            postcards[i].Name = _postcardNames[i];
            postcards[i].Prefab.name = _postcardNames[i];
            buttons[i].CharacterId = i + 1;
        }
        b.Activate();
        Run(8f);
        return handler;
    }

    /// <summary>Main menu: Collection (second from the end, with or without Continue), then the
    /// collection menu's first or second entry.</summary>
    static void OpenCollectionMenuEntry(int entry)
    {
        Tap(KeyCode.UpArrow);
        Tap(KeyCode.UpArrow);
        Tap(KeyCode.Return);
        for (int i = 0; i < entry; i++) Tap(KeyCode.DownArrow);
        Tap(KeyCode.Return);
    }

    [Fact]
    public void CollectionOffersOnlyReceivedPostcardsAndShowsTheChosenOne()
    {
        DataManager.Init();
        DataManager.AddReceivedPostcard(1);
        DataManager.AddReceivedPostcard(3);
        DataManager.CheckSavePlaySessionData();
        Relaunch();
        MainMenuHandler handler = MainMenu();
        GetPostcardPanel postcardPanel = handler.GUIHandler.GetPostcardPanel;

        var log = new List<string>();
        Debug.logged += log.Add;
        OpenCollectionMenuEntry(0);
        Debug.logged -= log.Add;
        Assert.Fail(string.Join("\n", log));
        Assert.True(handler.GUIHandler.CollectionPanel.IsActive);
        CollectionButton[] buttons = handler.GUIHandler.CollectionPanel.GetComponentsInChildren<CollectionButton>(true);
        Assert.Equal(new[] { true, false, true }, System.Array.ConvertAll(buttons, x => x.IsUnlocked));

        Tap(KeyCode.RightArrow);
        Tap(KeyCode.Return);        // postcard 2: not received
        Assert.False(postcardPanel.IsActive);
        Tap(KeyCode.RightArrow);
        Tap(KeyCode.Return);        // postcard 3

        Assert.True(postcardPanel.IsActive);
        Assert.False(handler.GUIHandler.CollectionPanel.IsActive);
        Assert.Equal("Snow", Get<Text>(postcardPanel, "_labelText").text);
        Assert.Equal("Snow(Clone)", Get<Transform>(postcardPanel, "_postcardT").GetChild(0).name);
    }
}
