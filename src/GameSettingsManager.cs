/*
 * Static controller that wires the game settings panel and the reset-save-data panel to game
 * actions through callbacks. SetUI has to run before Activate or any callback, because it stores
 * the panel and GUI references those methods use and registers the callbacks on both panels. The
 * speedrun flag lives in static state, so it survives reopening the panel. Each toggle pushes the
 * flag to SpeedrunManager and shows it as YES or NO text. Init only marks the manager as
 * initialized.
 */
using UnityEngine;

public static class GameSettingsManager
{
    //Managers
    private static GameSettingsPanel _gameSettingsPanel;
    private static ResetSaveDataPanel _resetSaveDataPanel;
    private static GUIHandler _guiHandler;
    //Default stats
    private static bool _isInitialized = false;
    private static bool _isSpeedrunModeActive = false;
    public static bool IsInitialized { get { return _isInitialized; } }

    private const string _speedrunModeText = "YES";
    private const string _notSpeedrunModeText = "NO";

    #region Callbacks
    private static void OnSettingsMenu()
    {
        _guiHandler.TransitionFromPanelToPanel(CameraPaths.GAMESETTINGS_TO_SETTINGSMENU, 0.5f);
    }
    private static void OnResetSaveData()
    {
        // The settings panel stays locked while the reset panel is open and is unlocked again only
        // in OnCloseConfirmResetDataPanel.
        _gameSettingsPanel.Lock(true);
        _resetSaveDataPanel.Show();
    }
    private static void OnCloseConfirmResetDataPanel()
    {
        _resetSaveDataPanel.ShowSuccessResetPopup(false);
        _resetSaveDataPanel.Hide();
        _gameSettingsPanel.Unlock_EndFrame();
    }
    private static void OnConfirmReset()
    {
        // Both progress and play-session data are deleted before the success popup is shown.
        DataManager.DeleteProgressData();
        DataManager.DeletePlaySessionData();
        _resetSaveDataPanel.ShowSuccessResetPopup(true);
    }
    private static void OnSpeedrunMode()
    {
        // The flag starts false, so the first press turns speedrun mode on.
        _isSpeedrunModeActive = !_isSpeedrunModeActive;
        SpeedrunManager.instance.ActivateSpeedrun(_isSpeedrunModeActive);
        _gameSettingsPanel.SetSpeedRunModeState(_isSpeedrunModeActive ? _speedrunModeText : _notSpeedrunModeText);
    }
    #endregion
    #region Common Methods
    public static void Init()
    {
        _isInitialized = true;
    }

    public static void Activate()
    {
        // Refreshes the label from the stored flag so the reopened panel matches the current mode.
        _gameSettingsPanel.SetSpeedRunModeState(_isSpeedrunModeActive ? _speedrunModeText : _notSpeedrunModeText);
    }
    public static void SetUI(GameSettingsPanel panel,ResetSaveDataPanel resetPanel, GUIHandler guiHandler)
    {
        _gameSettingsPanel = panel;
        _resetSaveDataPanel = resetPanel;
        _guiHandler = guiHandler;
        _gameSettingsPanel.SetCallbacks(OnSettingsMenu,OnResetSaveData, OnSpeedrunMode);
        _resetSaveDataPanel.SetCallbacks(OnCloseConfirmResetDataPanel, OnConfirmReset);
    }
    #endregion
}
