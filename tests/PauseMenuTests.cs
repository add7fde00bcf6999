using UnityEngine;
using Xunit;

public class PauseMenuTests : GameTest
{
    [Fact]
    public void PauseMenuShowsTheControlsAndQuittingReturnsToTheMainMenu()
    {
        // A saved session with a postcard; one start area (a plain area scene) and the intro off.
        SaveSession("Ada");
        GameHandler handler = Game((b, area) => { });
        Run(6f);
        InputManager.SetKeyMapping(InputManager.Action.ITEM_SHOW, (int)KeyCode.Q, -1, -1);

        Tap(KeyCode.Escape);

        Assert.True(handler.GUIHandler.PauseMenuPanel.IsActive);
        Assert.Equal("ACTION – E – Mouse0 – A\nITEM_THROW – Mouse1 – G – X\nITEM_SHOW – Q\nITEM_NEXT – X – RB\nITEM_PREV – Z – LB\n"
            + "RUN – LeftShift – RightShift – LS\nCROUCH – LeftControl – C – RS", Get<string>(handler, "_hintControlsText"));

        // Escape is both MENU and CANCEL: it closes the menu it opened, and opens it again.
        Tap(KeyCode.Escape);
        Assert.False(handler.GUIHandler.PauseMenuPanel.IsActive);
        Tap(KeyCode.Escape);
        Assert.True(handler.GUIHandler.PauseMenuPanel.IsActive);
        for (int i = 0; i < 3; i++) Tap(KeyCode.DownArrow, 0.3f);
        Tap(KeyCode.Return);
        Assert.True(handler.GUIHandler.QuitHintPanel.IsActive);
        Tap(KeyCode.UpArrow, Frame * 2);
        Tap(KeyCode.Return, 1f);
        Assert.False(handler.GUIHandler.QuitHintPanel.IsActive);
        Assert.DoesNotContain("MainMenu", UnityEngine.SceneManagement.SceneManager.requestedScenes);

        Run(2.5f);

        // The MainMenu scene is loaded in the game's place, and past its logos offers to continue.
        Assert.Contains("MainMenu", UnityEngine.SceneManagement.SceneManager.requestedScenes);
        Assert.False(handler);
        Run(8f);
        MainMenuHandler menu = Object.FindObjectsOfType<MainMenuHandler>()[0];
        Assert.Equal("Continue", Get<UnityEngine.UI.Text>(Get<PauseMenuButton[]>(menu.GUIHandler.MainMenuPanel, "_buttons")[0], "_text").text);
    }
}
