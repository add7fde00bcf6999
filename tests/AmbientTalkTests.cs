/*
 * These tests run each ambient talk asset type for a minute of simulated frames, after the play
 * session, the dialogs and the products are loaded. They check the lines handed to its started
 * callback: none is empty, none has a bracket tag left in it, each comes from one of the talk's
 * characters, and at least one matches its ambient source file. A second test runs the uncertain
 * customer's talk and checks that the lines it stored still hold their "[p1]" product tags, ready
 * to be formatted again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

public class AmbientTalkTests : GameTest
{
    /// <summary>A talk asset as a scene holds it: its characters set, its callbacks those an area hands on.</summary>
    static T CreateTalk<T>(string charField, object charValue, List<DialogLine> started, List<int> ended) where T : AmbientTalk
    {
        T talk = ScriptableObject.CreateInstance<T>();
        // charField names the private field to fill: "_charId" takes one int and "_charIds" an int
        // array, as the rows of Talks pair them.
        SceneBuilder.Set(talk, charField, charValue);
        talk.MinDistance = 4;
        talk.MaxDistance = 7;
        // Each started line and each ended character id is appended to the caller's lists, so a
        // test can assert on them after the run.
        talk.SetCallbacks((line, min, max, isTalking) => started.Add(line), (charId, immediately) => ended.Add(charId));
        return talk;
    }

    /// <summary>What a talk reads when it starts: the play session, the dialogs and the products.</summary>
    static void LoadTalkData()
    {
        DataManager.Init();
        DialogManager.Init();
        ProductsManager.Load(new GameObject("ProductsPool").AddComponent<ProductsPool>());
    }

    /// <summary>The area's update: one talk Update a frame while the player is inside.</summary>
    static void RunTalk(AmbientTalk talk, float seconds)
    {
        // Update is called only while IsActive is true, so after the talk ends the loop just steps
        // the engine for the rest of the time.
        for (float t = 0; t < seconds; t += Frame)
        {
            EngineLoop.Step(Frame);
            if (talk.IsActive) talk.Update();
        }
    }

    public static IEnumerable<object[]> Talks()
    {
        // Each row holds the talk type, the name of its character field, the value for that field,
        // and a piece of text searched for in the file paths under Resources/Ambient.
        yield return new object[] { typeof(PhoneTalk), "_charId", 21, "phone.json" };
        yield return new object[] { typeof(StoreWorkersTalk), "_charIds", new[] { 14, 15 }, "store_workers.json" };
        yield return new object[] { typeof(StorageTalk), "_charId", 22, "storage.json" };
        yield return new object[] { typeof(SkatetrickTalk), "_charIds", new[] { 30, 31, 32 }, "skatetrick.json" };
        yield return new object[] { typeof(SnowskatersTalk), "_charIds", new[] { 33, 34 }, "snowskaters.json" };
        yield return new object[] { typeof(SongwritersTalk), "_charIds", new[] { 35, 36 }, "Songwriters" };
        yield return new object[] { typeof(UncertainCustomerTalk), "_charId", 37, "Uncertain Customer" };
        yield return new object[] { typeof(VentCreatureTalk), "_charId", 20, "ventcreature.json" };
    }

    [Theory]
    [MemberData(nameof(Talks))]
    public void EachTalkSpeaksFormattedLinesFromItsAmbientFile(Type type, string charField, object charValue, string source)
    {
        LoadTalkData();
        var started = new List<DialogLine>();
        var ended = new List<int>();
        // CreateTalk is generic and the talk type is known only from the row at run time, so the
        // private static method is found by reflection and closed over that type.
        AmbientTalk talk = (AmbientTalk)typeof(AmbientTalkTests).GetMethod(nameof(CreateTalk), System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)
            .MakeGenericMethod(type).Invoke(null, new[] { charField, charValue, started, ended });

        talk.Init(0);
        talk.StartTalk();
        RunTalk(talk, 60f);

        Assert.NotEmpty(started);
        // Every file under Resources/Ambient whose full path contains source adds its whole text;
        // every other file adds an empty string.
        string sourceText = string.Concat(Array.ConvertAll(Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Resources", "Ambient"), "*", SearchOption.AllDirectories), f => f.Contains(source) ? File.ReadAllText(f) : ""));
        foreach (DialogLine line in started)
        {
            Assert.False(string.IsNullOrEmpty(line.text));
            // A "[" left in a spoken line would be a tag that formatting did not replace.
            Assert.DoesNotContain("[", line.text);
            Assert.True(talk.ContainsCharacter(line.char_id), line.char_id + " speaks in " + type.Name);
        }
        // Only the first word of each line is looked for in the source text, so a line whose later
        // words were filled in still matches.
        Assert.Contains(started, l => sourceText.Contains(l.text.Split(' ')[0]));
        Assert.NotEmpty(ended);
    }

    [Fact]
    public void TheUncertainCustomersLoadedLinesKeepTheirProductTagsForTheNextTalk()
    {
        LoadTalkData();
        var started = new List<DialogLine>();
        UncertainCustomerTalk talk = CreateTalk<UncertainCustomerTalk>("_charId", 37, started, new List<int>());

        talk.Init(0);
        talk.StartTalk();
        RunTalk(talk, 60f);

        Assert.NotEmpty(started);
        // _firstLines is read from the private field after the run, so the tags must survive in
        // the stored lines and not only in the lines that were spoken.
        Assert.All(Get<DialogLineArray>(talk, "_firstLines").lines, l => Assert.Contains("[p1]", l.text));
    }
}
