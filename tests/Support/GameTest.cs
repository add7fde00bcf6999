// Test support: each test starts the game afresh, as a new launch would: its own save folder, a reset
// engine stand-in, and the game's static managers uninitialised.
using System;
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

    /// <summary>Ends the running game and clears what a new launch would not have: every object, and
    /// the static managers' state. The save folder stays.</summary>
    protected static void Relaunch()
    {
        EngineLoop.Reset();
        foreach (Type t in typeof(DataManager).Assembly.GetTypes())
        {
            foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
            {
                if (f.FieldType == typeof(bool) && !f.IsLiteral && !f.IsInitOnly
                    && (f.Name == "IsInitialized" || f.Name == "_isInitialized" || f.Name == "_isGameLaunched"))
                    f.SetValue(null, false);
            }
        }
    }

    public void Dispose()
    {
        EngineLoop.Reset();
        try { Directory.Delete(SaveDir, true); } catch (IOException) { }
    }

    protected static void Run(float seconds) { EngineLoop.Run(seconds, Frame); }

    /// <summary>Presses a key for a frame, then lets the game run on.</summary>
    protected static void Tap(KeyCode key, float seconds = 1f)
    {
        Input.TapKey(key);
        Run(seconds);
    }

    protected string SavedFile(string name) { return File.ReadAllText(Path.Combine(SaveDir, name)); }

    protected static T Get<T>(object target, string field) { return SceneBuilder.Get<T>(target, field); }
}
