// The start: does the engine's part on the engine stand-in. It holds the three scenes the game loads by
// name (MainMenu, GameScene, Credits), each built when the game asks for it, loads the MainMenu, runs the
// frame loop, and turns each line read from standard input into key presses: one or more KeyCode names
// (DownArrow, Return, Escape, Tab, W, LeftShift...; None for no key) held together for a frame, or for the
// number of seconds that ends the line. It ends at the end of input. It prints the Debug.Log lines, any
// exception, and the texts of the active panels. The save folder is the setting UNITY_PERSISTENT_DATA_PATH.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Program
{
    const float _frame = 1f / 60f;

    public static void Main()
    {
        RegisterScenes();
        SceneManager.LoadScene("MainMenu");
        // The logo sequence takes about 6.5 seconds.
        EngineLoop.Run(8f, _frame);
        PrintActivePanels();
        string line;
        while ((line = Console.ReadLine()) != null && !Application.isQuitRequested)
        {
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) continue;
            float seconds;
            bool isHeld = float.TryParse(words[words.Length - 1], NumberStyles.Float, CultureInfo.InvariantCulture, out seconds);
            List<KeyCode> keys = new List<KeyCode>();
            foreach (string word in isHeld ? words[..^1] : words)
            {
                KeyCode key;
                if (!Enum.TryParse(word, true, out key)) Console.WriteLine("Unknown key: " + word);
                else if (key != KeyCode.None) keys.Add(key);
            }
            Console.WriteLine("> " + line.Trim());
            foreach (KeyCode key in keys)
                if (isHeld) Input.PressKey(key);
                else Input.TapKey(key);
            if (isHeld)
            {
                EngineLoop.Run(seconds, _frame);
                foreach (KeyCode key in keys) Input.ReleaseKey(key);
            }
            EngineLoop.Run(1f, _frame);
            PrintActivePanels();
        }
        Console.WriteLine("Scenes requested: " + string.Join(", ", SceneManager.requestedScenes));
        EngineLoop.Reset();
    }

    /// <summary>The scenes the game loads by name, each built when it is loaded, as its scene file would be.</summary>
    public static void RegisterScenes()
    {
        SceneManager.sceneContents["MainMenu"] = () => new[] { MainMenuScene.Build().gameObject };
        SceneManager.sceneContents["GameScene"] = GameScene.Load;
        SceneManager.sceneContents["Credits"] = () => new[] { CreditsScene.Build().gameObject };
    }

    /// <summary>The texts on the panels that are shown: their Text components, text fields, and the lines
    /// their dialog panels and bubbles draw as meshes (held as _text).</summary>
    public static void PrintActivePanels()
    {
        foreach (Panel panel in UnityEngine.Object.FindObjectsOfType<Panel>())
        {
            if (panel.Canvas == null || !panel.IsActive) continue;
            IEnumerable<string> texts = panel.GetComponentsInChildren<Text>().Select(t => t.text)
                .Concat(panel.GetComponentsInChildren<InputField>().Select(f => f.text))
                .Concat(panel.GetComponentsInChildren<MonoBehaviour>().Where(c => c.GetType().Assembly == typeof(Panel).Assembly).Select(c => c.GetType()
                    .GetField("_text", BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(c) as string));
            Console.WriteLine("[" + panel.GetType().Name + "] " + string.Join(" | ", texts.Where(t => !string.IsNullOrEmpty(t))));
        }
    }
}
