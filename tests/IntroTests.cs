/*
 * Plays the intro of a new game in the store scene with a player name set. It checks which of
 * grandma's lines appear and that the intro ends itself. The State helper compares intro states by
 * the text of the enum fields.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class IntroTests : GameTest
{
    static string IntroText(GameHandler h) { return Get<string>(h.GUIHandler.IntroDialogPanel, "_text"); }

    static string State(IntroManager intro, string field) { return Get<object>(intro, field).ToString(); }

    [Fact]
    public void IntroOfANewGameShowsGrandmasLinesAndRunsToItsEnd()
    {
        DataManager.Init();
        DataManager.SetPlayerName("Boop");
        GameHandler h = GameScene.Build(GameScene.Store, true);
        Run(0.1f);
        IntroManager intro = h.IntroManager;
        Assert.True(intro.IsActive);

        // Thirteen seconds bring the intro to its dialog state.
        Run(13f);
        Assert.Equal("START_DIALOG", State(intro, "_curIntroState"));
        List<string> shown = new List<string> { IntroText(h) };
        // Two ACTION taps each advance one line, and the third tap closes the dialog.
        for (int i = 0; i < 2; i++)
        {
            Tap(KeyCode.E, 2f);
            shown.Add(IntroText(h));
        }
        Tap(KeyCode.E, 2f);
        Assert.False(Get<bool>(intro, "_isDialog"));
        // Twelve more seconds let the intro run on to its end state.
        Run(12f);

        Assert.Equal(new[] { "Hello, Boop.", "Please go to the store.", "See you later." }, shown);
        Assert.Equal("END_INTRO", State(intro, "_nextIntroState"));
        Assert.False(intro.IsActive);
    }
}
