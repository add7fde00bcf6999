/*
 * Drives the main menu into the GameScene three ways: Start with a typed name, Continue, and
 * starting over a saved session. Each test checks the panels shown, the scene requested, and what
 * DataManager and the save folder hold.
 */
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class NewGameTests : GameTest
{
    [Fact]
    public void NewGameSavesTheTypedNameAndLoadsTheGameScene()
    {
        MainMenuHandler handler = MainMenu();

        Tap(KeyCode.Return);
        Assert.True(handler.GUIHandler.SetNamePanel.IsActive);
        // The engine's input field takes the typed letters; an empty name is not taken.
        for (int i = 0; i < "Boop".Length; i++) Tap(KeyCode.Backspace, Frame);
        // With the preset "Boop" erased, Return on the empty field must not open the start hint.
        Tap(KeyCode.Return);
        Assert.False(handler.GUIHandler.StartGameHintPanel.IsActive);
        // Shift is held around A to make it a capital, so the field reads "Ada".
        Input.PressKey(KeyCode.LeftShift);
        Tap(KeyCode.A, Frame);
        Input.ReleaseKey(KeyCode.LeftShift);
        Tap(KeyCode.D, Frame);
        Tap(KeyCode.A, Frame);
        Tap(KeyCode.Return);
        Assert.True(handler.GUIHandler.StartGameHintPanel.IsActive);
        // Two seconds after the hint's Return no scene is requested yet; 1.1 s more is needed.
        Tap(KeyCode.Return, 2f);
        Assert.DoesNotContain("GameScene", SceneManager.requestedScenes);
        Run(1.1f);

        Assert.Contains("\"PlayerName\":\"Ada\"", SavedFile("progress"));
        // The GameScene is loaded and started: a new game plays the intro.
        Assert.Equal("GameScene", SceneManager.requestedScenes[0]);
        Assert.True(GameHandler.instance.IntroManager.IsActive);
    }

    [Fact]
    public void ContinueLoadsTheGameSceneAndKeepsTheSavedSession()
    {
        SaveSession("Ada");
        MainMenu();

        // 3.1 s covers the same 2 s plus 1.1 s wait before the scene request.
        Tap(KeyCode.Return, 3.1f);

        Assert.Equal("GameScene", SceneManager.requestedScenes[0]);
        Assert.True(File.Exists(Path.Combine(SaveDir, "playsession")));
        Assert.True(DataManager.PlaySession.IsActive);
        Assert.Contains(1, DataManager.PlaySession.CurReceivedPostcardsIds);
    }

    [Fact]
    public void StartOverASavedSessionConfirmsTheStoredNameAndDiscardsTheSession()
    {
        SaveSession("Ada");
        MainMenuHandler handler = MainMenu();

        // Down then Return picks the menu's second entry, which asks to confirm the stored name.
        Tap(KeyCode.DownArrow);
        Tap(KeyCode.Return);
        Assert.True(handler.GUIHandler.ConfirmNamePanel.IsActive);
        Assert.Equal("Ada", Get<UnityEngine.UI.Text>(handler.GUIHandler.ConfirmNamePanel, "_nameText").text);
        Tap(KeyCode.Return, 3.1f);

        // The GameScene starts a new session, without the saved one's postcard.
        Assert.Equal("GameScene", SceneManager.requestedScenes[0]);
        Assert.DoesNotContain(1, DataManager.PlaySession.CurReceivedPostcardsIds);
        Assert.Equal("Ada", DataManager.Progress.PlayerName);
    }
}
