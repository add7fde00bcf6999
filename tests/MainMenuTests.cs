/*
 * Checks that the MainMenu scene shows its logo panel first and then the main menu, whose first
 * button reads Start without a saved session and Continue with one.
 */
using UnityEngine;
using Xunit;

public class MainMenuTests : GameTest
{
    static PauseMenuButton[] ShownButtons(MainMenuHandler handler)
    {
        return Get<PauseMenuButton[]>(handler.GUIHandler.MainMenuPanel, "_buttons");
    }

    [Fact]
    public void LogoSequenceEndsOnTheMainMenuWithStartWhenNoSessionIsSaved()
    {
        MainMenuHandler handler = MainMenuScene.Build();
        // At 3 s the logos are still up; 8 s in all, the span MainMenu() runs, reaches the menu.
        Run(3f);
        Assert.True(handler.GUIHandler.LogoPanel.IsActive);
        Assert.False(handler.GUIHandler.MainMenuPanel.IsActive);

        Run(5f);

        Assert.True(handler.GUIHandler.MainMenuPanel.IsActive);
        Assert.Equal("Start", Get<UnityEngine.UI.Text>(ShownButtons(handler)[0], "_text").text);
    }

    [Fact]
    public void MainMenuOffersContinueWhenASessionIsSaved()
    {
        SaveSession("Ada");

        MainMenuHandler handler = MainMenu();

        Assert.Equal("Continue", Get<UnityEngine.UI.Text>(ShownButtons(handler)[0], "_text").text);
    }
}
