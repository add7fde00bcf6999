using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class IntroTests : GameTest
{
    static string IntroText(GameHandler h) { return Get<string>(h.GUIHandler.IntroDialogPanel, "_text"); }

    static string State(IntroManager intro, string field) { return Get<object>(intro, field).ToString(); }

    /// <summary>The intro's scenery as the scene holds it: one element in each background row, road,
    /// grass and city strip, and a car sound.</summary>
    static void Scenery(IntroManager intro)
    {
        System.Type element = typeof(IntroManager).GetNestedType("BackgroundElement", System.Reflection.BindingFlags.NonPublic);
        foreach (string row in new[] { "R1", "R2", "R3" })
        {
            System.Array elements = System.Array.CreateInstance(element, 1);
            elements.SetValue(System.Activator.CreateInstance(element, true), 0);
            SceneBuilder.Set(intro, "_bgElements_" + row, elements);
            SceneBuilder.Set(intro, "_bgElements_" + row + "_Ts", new[] { Part(intro, row).transform });
        }
        foreach (string strip in new[] { "_bgRoad_Ts", "_bgGrass_Ts", "_bgCity_Ts" })
            SceneBuilder.Set(intro, strip, new[] { Part(intro, strip).transform });
        SceneBuilder.Set(intro, "_car_Sounds", new[] { intro.gameObject.AddComponent<AudioSource>() });
    }

    static SpriteRenderer Part(IntroManager intro, string name)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(intro.transform, false);
        return go.AddComponent<SpriteRenderer>();
    }

    [Fact]
    public void IntroOfANewGameShowsGrandmasLinesAndRunsToItsEnd()
    {
        DataManager.Init();
        DataManager.SetPlayerName("Boop");
        GameHandler h = DialogTests.BuildWithArea((b, area) => DialogTests.Grandma(b, area), handler =>
        {
            handler.IsIntroEnabled = true;
            Scenery(handler.IntroManager);
        });
        IntroManager intro = h.IntroManager;
        Assert.True(intro.IsActive);

        Run(13f);
        Assert.Equal("START_DIALOG", State(intro, "_curIntroState"));
        List<string> shown = new List<string> { IntroText(h) };
        for (int i = 0; i < 2; i++)
        {
            Tap(KeyCode.E, 2f);
            shown.Add(IntroText(h));
        }
        Tap(KeyCode.E, 2f);
        Assert.False(Get<bool>(intro, "_isDialog"));
        Run(12f);

        Assert.Equal(new[] { "Hello, Boop.", "Please go to the store.", "See you later." }, shown);
        Assert.Equal("END_INTRO", State(intro, "_nextIntroState"));
        Assert.False(intro.IsActive);
    }
}
