/*
 * Exercises the on-screen keyboard opened from the name panel: typing, caps lock, backspace,
 * closing with Tab or Accept, cancelling back to the opening text, moving between the wide last
 * row and the letter columns, and stepping with a held gamepad stick. Each test starts from
 * OpenKeyboard and reads the name field.
 */
using UnityEngine;
using Xunit;

public class VirtualKeyboardTests : GameTest
{
    /// <summary>The name panel reached from the main menu's Start, its field preset to "Boop", and the
    /// on-screen keyboard opened with KEYBOARD.</summary>
    static MainMenuHandler OpenKeyboard()
    {
        MainMenuHandler handler = MainMenu();
        Tap(KeyCode.Return);
        // Tab opens the keyboard, and the name panel stays locked while it is up.
        Tap(KeyCode.Tab);
        Assert.True(handler.GUIHandler.KeyboardPanel.IsActive);
        Assert.True(handler.GUIHandler.SetNamePanel.IsLocked);
        return handler;
    }

    static string Field(MainMenuHandler handler) { return handler.GUIHandler.SetNamePanel.InputField.text; }

    [Fact]
    public void KeyboardTypesLettersInBothCasesDeletesAndCloses()
    {
        MainMenuHandler handler = OpenKeyboard();

        // From "Boop" these taps must give "BooqA": one character removed, a lowercase letter
        // typed, then after caps lock an uppercase one.
        Tap(KeyCode.Backspace);
        Tap(KeyCode.Return);
        Tap(KeyCode.CapsLock);
        Tap(KeyCode.DownArrow);
        Tap(KeyCode.Return);
        Assert.Equal("BooqA", Field(handler));
        Tap(KeyCode.Tab);

        Assert.False(handler.GUIHandler.KeyboardPanel.IsActive);
        Assert.False(handler.GUIHandler.SetNamePanel.IsLocked);
        Assert.Equal("BooqA", Field(handler));
    }

    [Fact]
    public void CancelPutsBackTheTextTheKeyboardOpenedWith()
    {
        MainMenuHandler handler = OpenKeyboard();

        Tap(KeyCode.Return);
        // Escape discards the letter Return typed and restores "Boop".
        Tap(KeyCode.Escape);

        Assert.False(handler.GUIHandler.KeyboardPanel.IsActive);
        Assert.Equal("Boop", Field(handler));
    }

    [Fact]
    public void LastRowKeysSpanTheLetterColumnsAbove()
    {
        MainMenuHandler handler = OpenKeyboard();

        for (int i = 0; i < 4; i++) Tap(KeyCode.RightArrow);
        Tap(KeyCode.UpArrow);       // from column 4 onto Backspace
        Tap(KeyCode.Return);
        Tap(KeyCode.UpArrow);       // back to column 4: "b"
        Tap(KeyCode.Return);
        // Return on Backspace removed the final "p", and the "b" from column 4 took its place.
        Assert.Equal("Boob", Field(handler));
        Tap(KeyCode.DownArrow);     // Backspace again
        Tap(KeyCode.RightArrow);    // Accept
        Tap(KeyCode.DownArrow);     // under Accept, column 8: "o"
        Tap(KeyCode.Return);
        Tap(KeyCode.UpArrow);       // Accept
        Tap(KeyCode.Return);

        Assert.False(handler.GUIHandler.KeyboardPanel.IsActive);
        Assert.Equal("Boobo", Field(handler));
    }

    [Fact]
    public void HeldStickMovesOneKeyPerPush()
    {
        MainMenuHandler handler = OpenKeyboard();

        // Each push holds the stick at full for a whole second, then releases it for two frames,
        // yet moves only one key.
        for (int push = 0; push < 2; push++)
        {
            Input.SetAxis("Gamepad Move X", 1f);
            Run(1f);
            Input.SetAxis("Gamepad Move X", 0f);
            Run(Frame * 2);
        }
        Tap(KeyCode.JoystickButton0);   // A: accept

        Assert.Equal("Boope", Field(handler));
    }
}
