using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;
using Action = InputManager.Action;

public class KeyMappingTests : GameTest
{
    /// <summary>From the main menu: Settings, Controls, Key mapping; the reset button is chosen.</summary>
    static MainMenuHandler OpenKeyMapping()
    {
        MainMenuHandler handler = MainMenu();
        Tap(KeyCode.DownArrow);
        Tap(KeyCode.Return);
        for (int i = 0; i < 3; i++) Tap(KeyCode.DownArrow);
        Tap(KeyCode.Return);
        Tap(KeyCode.UpArrow);
        Tap(KeyCode.Return);
        Assert.True(handler.GUIHandler.KeyMappingPanel.IsActive);
        return handler;
    }

    /// <summary>Whether the action reads the key as pressed in this frame.</summary>
    static bool Triggers(KeyCode key, Action action)
    {
        Input.TapKey(key);
        bool down = InputManager.CheckButtonDown(action);
        Run(Frame * 2);
        return down;
    }

    [Fact]
    public void ReboundKeyTriggersTheActionIsSavedReplayedAndReset()
    {
        OpenKeyMapping();
        Tap(KeyCode.DownArrow);
        Tap(KeyCode.DownArrow);     // ACTION, first key (E)
        Tap(KeyCode.Return);
        Tap(KeyCode.G);             // G was ITEM_THROW's second key

        Assert.True(Triggers(KeyCode.G, Action.ACTION));
        Assert.False(Triggers(KeyCode.E, Action.ACTION));
        Assert.False(Triggers(KeyCode.G, Action.ITEM_THROW));
        Assert.Contains("\"KeyOption_1\":" + (int)KeyCode.G, SavedFile("controls"));

        Relaunch();
        MainMenuHandler handler = OpenKeyMapping();
        Assert.True(Triggers(KeyCode.G, Action.ACTION));
        Assert.Equal(-1, InputManager.GetActionKey(Action.ITEM_THROW).KeyCode_2);
        Tap(KeyCode.DownArrow);
        Tap(KeyCode.DownArrow);     // ACTION, first key, bound again in this launch
        Tap(KeyCode.Return);
        Tap(KeyCode.R);
        Assert.Single(Regex.Matches(SavedFile("controls"), "\"Action\":" + (int)Action.ACTION + ","));
        Tap(KeyCode.UpArrow);
        Tap(KeyCode.UpArrow);

        Tap(KeyCode.Return);        // reset

        Assert.True(Triggers(KeyCode.E, Action.ACTION));
        Assert.True(Triggers(KeyCode.G, Action.ITEM_THROW));
        Assert.DoesNotContain("KeyOption_1", SavedFile("controls"));
    }

    [Fact]
    public void CancelKeepsTheBindingAndTheGamepadSchemeTakesOnlyPadButtons()
    {
        OpenKeyMapping();
        Tap(KeyCode.DownArrow);
        Tap(KeyCode.DownArrow);     // ACTION, first key
        Tap(KeyCode.Return);
        Tap(KeyCode.Escape);        // capture ends
        Tap(KeyCode.R);
        Assert.Equal((int)KeyCode.E, InputManager.GetActionKey(Action.ACTION).KeyCode_1);

        Tap(KeyCode.UpArrow);
        Tap(KeyCode.RightArrow);    // scheme: gamepad
        Tap(KeyCode.DownArrow);     // ACTION, gamepad button (A)
        Tap(KeyCode.Return);
        Tap(KeyCode.R);             // not a pad button: still capturing
        Tap(KeyCode.JoystickButton2);   // X, ITEM_THROW's button

        Assert.Equal((int)KeyCode.E, InputManager.GetActionKey(Action.ACTION).KeyCode_1);
        Assert.True(Triggers(KeyCode.JoystickButton2, Action.ACTION));
        Assert.Equal(-1, InputManager.GetActionKey(Action.ITEM_THROW).Gamepad_ButtonId);
    }
}
