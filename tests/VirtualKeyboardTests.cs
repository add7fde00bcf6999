using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Xunit;

public class VirtualKeyboardTests : GameTest
{
    /// <summary>The name panel reached from the main menu's Start, its field preset to "Boop", and the
    /// on-screen keyboard opened with KEYBOARD.</summary>
    static MainMenuHandler OpenKeyboard()
    {
        MainMenuHandler handler = MainMenuScene.Build();
        // The scene's persistent listeners of the keyboard's own keys.
        KeyboardPanel keyboard = handler.GUIHandler.KeyboardPanel;
        Get<UnityEvent>(Get<SettingsButton>(keyboard, "_button_Backspace"), "_selectCallback_Serialized").AddPersistentListener(keyboard.OnBackspace_Pressed);
        Get<UnityEvent>(Get<SettingsButton>(keyboard, "_button_Accept"), "_selectCallback_Serialized").AddPersistentListener(keyboard.OnAccept_Pressed);
        Run(8f);
        Tap(KeyCode.Return);
        Tap(KeyCode.Tab);
        Assert.True(keyboard.IsActive);
        Assert.True(handler.GUIHandler.SetNamePanel.IsLocked);
        return handler;
    }

    static string Field(MainMenuHandler handler) { return handler.GUIHandler.SetNamePanel.InputField.text; }

    [Fact]
    public void KeyboardTypesLettersInBothCasesDeletesAndCloses()
    {
        MainMenuHandler handler = OpenKeyboard();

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
}
