using UnityEngine;
using Xunit;

public class PauseMenuTests : GameTest
{
    /// <summary>The gamepad's START button: MENU. (On the keyboard MENU and CANCEL share Escape, so
    /// whether the menu stays open depends on which script the engine updates first.)</summary>
    const KeyCode _start = KeyCode.JoystickButton7;

    [Fact]
    public void PauseMenuShowsTheControlsAndQuittingReturnsToTheMainMenu()
    {
        // One start area (a plain area scene) and the intro off.
        GameHandler handler = GameScene.Build((b, area) => { });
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
