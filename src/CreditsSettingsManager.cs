/*
 * Loads credit lines from a JSON text resource and hands them to a settings panel. Init must run
 * before SetUI, because SetUI reads the parsed data to add one panel field per line. SetUI also
 * connects the panel's back callback to a camera transition toward the settings menu.
 */
using UnityEngine;

public static class CreditsSettingsManager
{

    private const string _creditsURL = "Credits/credits";

    private static CreditsSettingsPanel _creditsSettingsPanel;
    private static GUIHandler _guiHandler;

    private static Credits _credits;

    private static bool _isInitialized;

    public static bool IsInitialized
    {
        get { return _isInitialized; }
    }

    public static void Init()
    {

        LoadCreditsData();

        _isInitialized = true;

    }

    private static void LoadCreditsData()
    {

        // Resources.Load returns null when no TextAsset exists at this path, so reading text would
        // then throw.
        string data = Resources.Load<TextAsset>(_creditsURL).text;
        _credits = JsonUtility.FromJson<Credits>(data);

    }
    #region CALLBACKS

    private static void OnCredits_Settings()
    {
        _guiHandler.TransitionFromPanelToPanel(CameraPaths.CREDITSSETTINGS_TO_SETTINGSMENU, 0.5f);
    }

    #endregion

    public static void SetUI(CreditsSettingsPanel creditsSettingsPanel, GUIHandler guiHandler)
    {

        _creditsSettingsPanel = creditsSettingsPanel;
        _guiHandler = guiHandler;

        _creditsSettingsPanel.SetCallbacks(OnCredits_Settings);

        // Fields are added in the JSON array's order, and an empty array adds none.
        for (int i = 0; i < _credits.credits.Length; i++)
        {
            _creditsSettingsPanel.AddCreditsField(_credits.credits[i]);
        }

    }

    #region CLASSES

    [System.Serializable]
    public class Credits
    {
        public CreditsLine[] credits;
    }

    [System.Serializable]
    public class CreditsLine
    {

        public int id;

        public string text_left;
        public string text_center;
        public string text_right;

        public float spaceheight_pre;
        public float spaceheight_post;

    }

    #endregion

}
