// Test support: each test starts the game afresh, as a new launch would: its own save folder, a reset
// engine stand-in, and the game's static managers uninitialised.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class GameTest : IDisposable
{
    protected const float Frame = 1f / 60f;
    protected readonly string SaveDir;

    protected GameTest()
    {
        SaveDir = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(SaveDir);
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", SaveDir);
        Environment.SetEnvironmentVariable("UNITY_URL_MAP", null);
        Relaunch();
    }

    /// <summary>The game's static fields as a new launch has them, read before any test runs the game.</summary>
    static readonly List<(FieldInfo Field, object Value)> _launchStatics = ReadStatics();

    static List<(FieldInfo, object)> ReadStatics()
    {
        var statics = new List<(FieldInfo, object)>();
        foreach (Type t in typeof(DataManager).Assembly.GetTypes())
        {
            if (t.ContainsGenericParameters) continue;
            foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                if (!f.IsLiteral && !f.IsInitOnly) statics.Add((f, f.GetValue(null)));
        }
        return statics;
    }

    /// <summary>Ends the running game and clears what a new launch would not have: every object, and
    /// the game's static fields back at their launch values. The save folder stays.</summary>
    protected static void Relaunch()
    {
        EngineLoop.Reset();
        foreach (var (field, value) in _launchStatics) field.SetValue(null, value);
        Program.RegisterScenes();
    }

    public void Dispose()
    {
        EngineLoop.Reset();
        try { Directory.Delete(SaveDir, true); } catch (IOException) { }
    }

    internal static void Run(float seconds) { EngineLoop.Run(seconds, Frame); }

    /// <summary>Presses a key for a frame, then lets the game run on.</summary>
    internal static void Tap(KeyCode key, float seconds = 1f)
    {
        Input.TapKey(key);
        Run(seconds);
    }

    /// <summary>A saved game of the given player, holding postcard 1, then a new launch.</summary>
    internal static void SaveSession(string name)
    {
        DataManager.Init();
        DataManager.SetPlayerName(name);
        DataManager.AddReceivedPostcard(1);
        DataManager.CheckSavePlaySessionData();
        Relaunch();
    }

    /// <summary>The MainMenu scene, run past the logo sequence to the main menu.</summary>
    internal static MainMenuHandler MainMenu()
    {
        MainMenuHandler handler = MainMenuScene.Build();
        Run(8f);
        return handler;
    }

    /// <summary>The GameScene, run for its first frames.
    /// With <paramref name="fillStartArea"/>, GameHandler loads one start area: a scene whose root
    /// "AreaManager" holds a plain area around the start (the player stands at its origin, facing +z) and
    /// what fillStartArea puts in it. Without, no area scene is loaded and the player stands in a plain area
    /// of the scene itself.
    /// <paramref name="beforeActivate"/> adds to the scene before it starts; <paramref name="isIntroEnabled"/> plays
    /// the intro before the start area.</summary>
    internal static GameHandler Game(Action<SceneBuilder, AreaManager> fillStartArea = null,
        Action<SceneBuilder, GameHandler> beforeActivate = null, bool isIntroEnabled = false)
    {
        AreaManager plainArea = null;
        GameHandler handler = GameScene.Build(fillStartArea == null ? null : b =>
        {
            AreaManager area = b.Add<AreaManager>("AreaManager");
            area.AreaId = (int)AreaManager.Areas.PARK_1;
            area.AreaName = GameScene.StartAreaScene;
            area.AreaAABBs = new[] { new AABB_Box { MinPoint = new Vector3(-50, -50, -50), MaxPoint = new Vector3(50, 50, 50) } };
            fillStartArea(b, area);
            return area;
        }, isIntroEnabled, (b, h) =>
        {
            beforeActivate?.Invoke(b, h);
            if (fillStartArea == null) plainArea = b.Add<AreaManager>("AreaManager");
        });
        Run(0.1f);
        if (plainArea != null) SceneBuilder.Set(handler, "_curArea", plainArea);
        return handler;
    }

    protected string SavedFile(string name) { return File.ReadAllText(Path.Combine(SaveDir, name)); }

    protected static T Get<T>(object target, string field) { return SceneBuilder.Get<T>(target, field); }
}
