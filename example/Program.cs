// The start: does the engine's part for the MainMenu scene on the engine stand-in. It builds the scene,
// runs the frame loop, turns each key name read from standard input (a KeyCode name such as DownArrow,
// Return, Escape or Tab; one a line) into a key press for a frame, and ends at the end of input. It prints
// the Debug.Log lines, any exception, and the texts of the active panels. The save folder is the setting
// UNITY_PERSISTENT_DATA_PATH.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public static class Program
{
    const float _frame = 1f / 60f;

    public static void Main()
    {
        MainMenuScene.Build();
        // The logo sequence takes about 6.5 seconds.
        EngineLoop.Run(8f, _frame);
        PrintActivePanels();
        string line;
        while ((line = Console.ReadLine()) != null && !Application.isQuitRequested)
        {
            line = line.Trim();
            if (line.Length == 0) continue;
            KeyCode key;
            if (!Enum.TryParse(line, true, out key))
            {
                Console.WriteLine("Unknown key: " + line);
                continue;
            }
            Console.WriteLine("> " + key);
            Input.TapKey(key);
            EngineLoop.Run(1f, _frame);
            PrintActivePanels();
        }
        Console.WriteLine("Scenes requested: " + string.Join(", ", UnityEngine.SceneManagement.SceneManager.requestedScenes));
        EngineLoop.Reset();
    }

    /// <summary>The texts on the panels that are shown.</summary>
    public static void PrintActivePanels()
    {
        foreach (Panel panel in UnityEngine.Object.FindObjectsOfType<Panel>())
        {
            if (panel.Canvas == null || !panel.IsActive) continue;
            string[] texts = panel.GetComponentsInChildren<Text>().Select(t => t.text).Where(t => !string.IsNullOrEmpty(t)).ToArray();
            Console.WriteLine("[" + panel.GetType().Name + "] " + string.Join(" | ", texts));
        }
    }
}
