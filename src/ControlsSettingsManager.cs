/*
 * Holds the game's control settings for mouse, keyboard, gamepad and key bindings in static
 * fields. Each change is pushed to three places: InputManager for live input, DataManager for the
 * stored settings, and the matching settings panel for display. Init must run first: it loads the
 * stored values, applies them to InputManager and creates the shared StringBuilder that the
 * gamepad handlers need. SetUI then stores the panels and registers the private handlers as their
 * callbacks. After that, all changes arrive through those handlers, which also move the camera
 * between the settings panels through GUIHandler.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public static class ControlsSettingsManager {

    #region Var Declarations..
    /// <summary>
    /// Mouse sensitivity moves in steps of 5 between 50 and 150. The panel's fill fraction is
    /// (value - 50) / 100, so 50 maps to 0, 100 to 0.5 and 150 to 1.
    /// </summary>
    const int _mouseSensitivity_Delta = 5;
    const int _mouseSensitivity_Min = 50;
    const int _mouseSensitivity_Max = 150;
    const int _mouseSensitivity_Default = 100;
    
    /// <summary>
    /// Gamepad look sensitivity is shown as a percentage from 1 to 300, with fill fraction (value -
    /// 1) / 299. For example, the default 100 gives 99 / 299, about 0.33.
    /// </summary>
    const int _gamepadLookSensitivity_Delta = 5;
    const int _gamepadLookSensitivity_Min = 1;
    const int _gamepadLookSensitivity_Max = 300;
    const int _gamepadLookSensitivity_Default = 100;
    
    /// <summary>
    /// Keyboard look sensitivity moves in steps of 5 between 50 and 200, with fill fraction (value
    /// - 50) / 150. For example, 125 gives 0.5.
    /// </summary>
    const int _keyboardLookSensitivity_Delta = 5;
    const int _keyboardLookSensitivity_Min = 50;
    const int _keyboardLookSensitivity_Max = 200;
    const int _keyboardLookSensitivity_Default = 100;

    /// <summary>
    /// Display strings for yes/no options and for the two control-scheme labels on the key mapping
    /// panel.
    /// </summary>
    const string _yesText = "YES";
    const string _noText = "NO";
    const string _keyboardMouseText = "keyboard & mouse";
    const string _gamepadText = "gamepad";

    /// <summary>
    /// Panel references stay null until SetUI runs. Every handler except the hint code uses them
    /// without a null check, so SetUI must come before any panel callback fires.
    /// </summary>
    static ControlsSettingsPanel _controlsSettingsPanel = null;
    static MouseSettingsPanel _mouseSettingsPanel = null;
    static KeyboardSettingsPanel _keyboardSettingsPanel = null;
    static GamepadSettingsPanel _gamepadSettingsPanel = null;
    static KeyMappingPanel _keyMappingPanel = null;
    /// <summary>
    /// Set only through the seven-argument SetUI overload. Both hint updates check it for null, so
    /// the hint panel is optional.
    /// </summary>
    static MenuHintPanel _menuHintPanel = null;
    static GUIHandler _guiHandler;

    /// <summary>
    /// Becomes true only at the very end of Init, after every stored setting has been applied to
    /// InputManager.
    /// </summary>
    static bool _isInitialized = false;

    /// <summary>
    /// Cached copies of the stored settings. Handlers change these first, then write the same value
    /// to InputManager and DataManager, so all three stay equal.
    /// </summary>
    static int _mouse_Sensitivity;
    static bool _mouse_IsInverted_Y = false;
    static bool _mouse_IsInverted_X = false;

    static int _gpMove_Sensitivity;
    static bool _gpMove_IsInverted_Y = false;
    static bool _gpMove_IsInverted_X = false;
    static int _gpLook_Sensitivity;
    static bool _gpLook_IsInverted_Y = false;
    static bool _gpLook_IsInverted_X = false;

    static int _keyboardLook_Sensitivity;

    static bool _keyboard_IsToggle_Run = false;
    static bool _keyboard_IsToggle_Crouch = false;

    /// <summary>
    /// Chooses whether key mapping edits target the keyboard slots or the single gamepad slot. It
    /// is reset to keyboard &amp; mouse each time the key mapping panel opens.
    /// </summary>
    static ControlScheme _keyMapping_CurControlScheme = ControlScheme.KEYBOARD_MOUSE;
    /// <summary>
    /// The panel's remove-binding callback, captured on each OnKeyMapping_ChangeKeyMapping call.
    /// OnRemoveKeyBindingOption forwards to whichever callback was captured last.
    /// </summary>
    static System.Action<InputManager.Action, int> _removeKeyBindingOption_Callback;

    /// <summary>
    /// OnKeyMapping_ChangeControlScheme toggles between these through their integer values 0 and 1
    /// modulo 2, so adding a member would change that cycle.
    /// </summary>
    public enum ControlScheme { KEYBOARD_MOUSE, GAMEPAD }
    public enum GamepadFieldTypes { LOOK_SENSITIVITY, LOOK_INVERT_Y, LOOK_INVERT_X, MOVE_INVERT_Y, MOVE_INVERT_X, RESET }

    /// <summary>
    /// Reused to format the gamepad sensitivity as text such as "100%". It is created only in Init,
    /// so the gamepad handlers fail if Init has not run.
    /// </summary>
    static StringBuilder _builder;

    public static bool IsInitialized { get { return _isInitialized; } }
    #endregion

    #region Init..
    /// <summary>
    /// Copies every stored setting into the cached fields, pushes each one to InputManager, then
    /// replays the stored key bindings. DataManager.ControlsSettings must already be loaded when
    /// this is called.
    /// </summary>
    public static void Init() {
        _mouse_Sensitivity = DataManager.ControlsSettings.Mouse_Sensitivity;
        _mouse_IsInverted_Y = DataManager.ControlsSettings.Mouse_IsInverted_Y;
        _mouse_IsInverted_X = DataManager.ControlsSettings.Mouse_IsInverted_X;
        
        _gpMove_IsInverted_Y = DataManager.ControlsSettings.Gamepad_Move_IsInverted_Y;
        _gpMove_IsInverted_X = DataManager.ControlsSettings.Gamepad_Move_IsInverted_X;
        _gpLook_Sensitivity = DataManager.ControlsSettings.Gamepad_Look_Sensitivity;
        _gpLook_IsInverted_Y = DataManager.ControlsSettings.Gamepad_Look_IsInverted_Y;
        _gpLook_IsInverted_X = DataManager.ControlsSettings.Gamepad_Look_IsInverted_X;

        _keyboardLook_Sensitivity = DataManager.ControlsSettings.Keyboard_Look_Sensitivity;
        _keyboard_IsToggle_Run = DataManager.ControlsSettings.Keyboard_IsToggle_Run;
        _keyboard_IsToggle_Crouch = DataManager.ControlsSettings.Keyboard_IsToggle_Crouch;

        InputManager.SetMouseSensitivity(_mouse_Sensitivity);
        InputManager.SetMouseInvertY(_mouse_IsInverted_Y);
        InputManager.SetMouseInvertX(_mouse_IsInverted_X);

        InputManager.SetGamepadMoveInvertY(_gpMove_IsInverted_Y);
        InputManager.SetGamepadMoveInvertX(_gpMove_IsInverted_X);
        InputManager.SetGamepadLookSensitivity(_gpLook_Sensitivity);
        InputManager.SetGamepadLookInvertY(_gpLook_IsInverted_Y);
        InputManager.SetGamepadLookInvertX(_gpLook_IsInverted_X);

        InputManager.SetKeyboardLookSensitivity(_keyboardLook_Sensitivity);
        InputManager.SetKeyboardToggle_Run(_keyboard_IsToggle_Run);
        InputManager.SetKeyboardToggle_Crouch(_keyboard_IsToggle_Crouch);

        // Each stored entry keeps its action as an integer that is cast back to
        // InputManager.Action. Its two keyboard options and its gamepad button are applied in a
        // single call.
        List<DataManager.ActionKeyData> actionKeyData = DataManager.ControlsSettings.ActionKeyData;
        for (int i = 0; i < actionKeyData.Count; ++i) {
            InputManager.SetKeyMapping((InputManager.Action)actionKeyData[i].Action, actionKeyData[i].KeyOption_1, actionKeyData[i].KeyOption_2, actionKeyData[i].KeyOption_Gamepad);
        }
        _builder = new StringBuilder(100);
        _isInitialized = true;
    }
    #endregion

    #region Callbacks..
    static void OnControls_Settings() {        
        _guiHandler.TransitionFromPanelToPanel(CameraPaths.CONTROLSSETTINGS_TO_SETTINGSMENU, 0.5f);
    }
    /// <summary>
    /// Each forward transition is followed by an Activate call, which rewrites the target panel's
    /// text from the cached fields so it shows current values after earlier changes or resets.
    /// </summary>
    static void OnControls_Mouse() {
        _guiHandler.TransitionFromPanelToPanel(CameraPaths.CONTROLSSETTINGS_TO_MOUSESETTINGS, 0.5f);
        Activate_MouseSettings();
    }
    static void OnControls_Keyboard() {
        _guiHandler.TransitionFromPanelToPanel(CameraPaths.CONTROLSSETTINGS_TO_KEYBOARDSETTINGS, 0.5f);
        Activate_KeyboardSettings();
    }
    static void OnControls_Gamepad() {
        _guiHandler.TransitionFromPanelToPanel(CameraPaths.CONTROLSSETTINGS_TO_GAMEPADSETTINGS, 0.5f);
        Activate_GamepadSettings();
    }

    /// <summary>
    /// Swaps in a hint that adds the cancel-binding instruction and lists only ACCEPT and CANCEL.
    /// OnKeyMapping_Controls puts back the menu-navigation hint when the player leaves.
    /// </summary>
    static void OnControls_KeyMapping() {
        if (_menuHintPanel != null) {
            _menuHintPanel.SetHint("{^}/{L}/{+} – navigation | {>} / {A} – accept | {<} / {B} – cancel | {(}/{<} – cancel key binding", new InputManager.Action[] { InputManager.Action.ACCEPT, InputManager.Action.CANCEL }, 90f);
        }
        _guiHandler.TransitionFromPanelToPanel(CameraPaths.CONTROLSSETTINGS_TO_KEYMAPPING, 0.5f);
        Activate_KeyMapping();
    }

    static void OnMouse_Controls() {
        _guiHandler.TransitionFromPanelToPanel(CameraPaths.MOUSESETTINGS_TO_CONTROLSSETTINGS, 0.5f);
    }
    static void OnKeyboard_Controls() {
        _guiHandler.TransitionFromPanelToPanel(CameraPaths.KEYBOARDSETTINGS_TO_CONTROLSSETTINGS, 0.5f);
    }
    static void OnGamepad_Controls() {
        _guiHandler.TransitionFromPanelToPanel(CameraPaths.GAMEPADSETTINGS_TO_CONTROLSSETTINGS, 0.5f);
    }

    /// <summary>
    /// Restores the general menu hint with the accept, cancel and four menu direction actions
    /// before returning to the controls panel.
    /// </summary>
    static void OnKeyMapping_Controls() {
        if (_menuHintPanel != null) {
            _menuHintPanel.SetHint("{^}/{L}/{+} – menu navigation | {>} / {A} – accept | {<} / {B} – cancel", new InputManager.Action[] { InputManager.Action.ACCEPT, InputManager.Action.CANCEL, InputManager.Action.MENU_DOWN, InputManager.Action.MENU_LEFT, InputManager.Action.MENU_RIGHT, InputManager.Action.MENU_UP  }, 75f);
        }
        _guiHandler.TransitionFromPanelToPanel(CameraPaths.KEYMAPPING_TO_CONTROLSSETTINGS, 0.5f);
    }

    static void Activate_MouseSettings() {
        // With the default 100 the bar gets (100 - 50) / 100 = 0.5. The same formula is repeated
        // in every mouse handler.
        _mouseSettingsPanel.SetMouseSensitivityText(_mouse_Sensitivity, (_mouse_Sensitivity - _mouseSensitivity_Min) / 100f);
        _mouseSettingsPanel.SetInvertYText(_mouse_IsInverted_Y ? _yesText : _noText);
        _mouseSettingsPanel.SetInvertXText(_mouse_IsInverted_X ? _yesText : _noText);
    }
    static void Activate_KeyboardSettings() {
        _keyboardSettingsPanel.SetToggleRunText(_keyboard_IsToggle_Run ? _yesText : _noText);
        _keyboardSettingsPanel.SetToggleCrouchText(_keyboard_IsToggle_Crouch ? _yesText : _noText);

        // The keyboard bar uses a divisor of 150 because the range is 200 - 50. For example, the
        // minimum of 50 gives 0 and the default of 100 gives about 0.33.
        _keyboardSettingsPanel.SetKeyboardLookSensitivityText(_keyboardLook_Sensitivity, (_keyboardLook_Sensitivity - _keyboardLookSensitivity_Min) / 150f);
    }
    static void Activate_GamepadSettings() {
        // Clearing the shared builder first keeps text from an earlier call out of the result. A
        // value of 100 becomes "100%".
        _builder.Remove(0, _builder.Length);
        _builder.Append(_gpLook_Sensitivity);
        _builder.Append('%');
        // The gamepad panel addresses each row by GamepadFieldTypes, so opening the panel sets all
        // five rows explicitly.
        _gamepadSettingsPanel.SetOptionText(GamepadFieldTypes.LOOK_SENSITIVITY, _builder.ToString(), (_gpLook_Sensitivity - 1) / 299f);

        _gamepadSettingsPanel.SetOptionText(GamepadFieldTypes.LOOK_INVERT_Y, _gpLook_IsInverted_Y ? _yesText : _noText);
        _gamepadSettingsPanel.SetOptionText(GamepadFieldTypes.LOOK_INVERT_X, _gpLook_IsInverted_X ? _yesText : _noText);


        _gamepadSettingsPanel.SetOptionText(GamepadFieldTypes.MOVE_INVERT_Y, _gpMove_IsInverted_Y ? _yesText : _noText);
        _gamepadSettingsPanel.SetOptionText(GamepadFieldTypes.MOVE_INVERT_X, _gpMove_IsInverted_X ? _yesText : _noText);
    }

    /// <summary>
    /// Editing always starts on keyboard &amp; mouse, whichever scheme was shown last time.
    /// </summary>
    static void Activate_KeyMapping() {
        _keyMapping_CurControlScheme = ControlScheme.KEYBOARD_MOUSE;
        _keyMappingPanel.SetControlScheme(_keyMapping_CurControlScheme, _keyboardMouseText);
    }

    // Mouse..
    static void OnMouse_PrevMouseSensibility() {
        // Lowers by 5 and clamps at the floor: 55 becomes 50, and 50 would become 45 but is
        // clamped back to 50.
        _mouse_Sensitivity -= _mouseSensitivity_Delta;
        if (_mouse_Sensitivity < _mouseSensitivity_Min) {
            _mouse_Sensitivity = _mouseSensitivity_Min;
        }
        // The value is applied live first, then stored, then shown, the same order every handler
        // in this class follows.
        InputManager.SetMouseSensitivity(_mouse_Sensitivity);
        DataManager.SetMouseSensitivity(_mouse_Sensitivity);
        // Same mapping as in Activate_MouseSettings.
        _mouseSettingsPanel.SetMouseSensitivityText(_mouse_Sensitivity, (_mouse_Sensitivity - _mouseSensitivity_Min) / 100f);
    }

    static void OnMouse_NextMouseSensibility() {
        // Raises by 5 and clamps at the ceiling: 145 becomes 150, and 150 stays at 150.
        _mouse_Sensitivity += _mouseSensitivity_Delta;
        if (_mouse_Sensitivity > _mouseSensitivity_Max) {
            _mouse_Sensitivity = _mouseSensitivity_Max;
        }
        InputManager.SetMouseSensitivity(_mouse_Sensitivity);
        DataManager.SetMouseSensitivity(_mouse_Sensitivity);
        _mouseSettingsPanel.SetMouseSensitivityText(_mouse_Sensitivity, (_mouse_Sensitivity - _mouseSensitivity_Min) / 100f);
    }
    
    static void OnMouse_InvertY() {
        // Each invert handler flips the cached flag and then propagates the new value, so repeated
        // presses alternate YES and NO.
        _mouse_IsInverted_Y = !_mouse_IsInverted_Y;
        InputManager.SetMouseInvertY(_mouse_IsInverted_Y);
        DataManager.SetMouseInvertY(_mouse_IsInverted_Y);
        _mouseSettingsPanel.SetInvertYText(_mouse_IsInverted_Y ? _yesText : _noText);
    }

    static void OnMouse_InvertX() {
        _mouse_IsInverted_X = !_mouse_IsInverted_X;
        InputManager.SetMouseInvertX(_mouse_IsInverted_X);
        DataManager.SetMouseInvertX(_mouse_IsInverted_X);
        _mouseSettingsPanel.SetInvertXText(_mouse_IsInverted_X ? _yesText : _noText);
    }

    /// <summary>
    /// Restores the mouse defaults: sensitivity 100 with both axes not inverted. Each value is
    /// applied and stored on its own, then all three panel texts are refreshed.
    /// </summary>
    static void OnMouse_Reset() {
        _mouse_Sensitivity = _mouseSensitivity_Default;
        _mouse_IsInverted_Y = false;
        _mouse_IsInverted_X = false;
        
        InputManager.SetMouseSensitivity(_mouse_Sensitivity);
        DataManager.SetMouseSensitivity(_mouse_Sensitivity);
        
        InputManager.SetMouseInvertY(_mouse_IsInverted_Y);
        DataManager.SetMouseInvertY(_mouse_IsInverted_Y);

        InputManager.SetMouseInvertX(_mouse_IsInverted_X);
        DataManager.SetMouseInvertX(_mouse_IsInverted_X);

        _mouseSettingsPanel.SetMouseSensitivityText(_mouse_Sensitivity, (_mouse_Sensitivity - _mouseSensitivity_Min) / 100f);    
        _mouseSettingsPanel.SetInvertYText(_mouse_IsInverted_Y ? _yesText : _noText);
        _mouseSettingsPanel.SetInvertXText(_mouse_IsInverted_X ? _yesText : _noText);
    }

    // Gamepad..
    static void OnGamepad_SetLookSensibility(bool isNext) {
        // The panel passes isNext as true for increase and false for decrease. Going up from the
        // minimum of 1 sets the value to 0 before adding 5, so 1 moves to 5 and then 10, 15, and
        // so on, ending clamped at 300.
        if (isNext) {
            // Moving from 1% to 5% will avoid 2%, 3% and 4% (just for handling convenience), and correspondingly for other values...
            if (_gpLook_Sensitivity == _gamepadLookSensitivity_Min) {
                _gpLook_Sensitivity = 0;
            }
            _gpLook_Sensitivity += _gamepadLookSensitivity_Delta;
            if (_gpLook_Sensitivity > _gamepadLookSensitivity_Max) {
                _gpLook_Sensitivity = _gamepadLookSensitivity_Max;
            }
        } else {
            // Going down subtracts 5 and clamps at 1, so 5 falls to 0 and becomes 1, and 1 stays
            // at 1. Together with the jump above, stepping keeps the value at 1 or a multiple of
            // 5.
            _gpLook_Sensitivity -= _gamepadLookSensitivity_Delta;
            if (_gpLook_Sensitivity < _gamepadLookSensitivity_Min) {
                _gpLook_Sensitivity = _gamepadLookSensitivity_Min;
            }
        }
        InputManager.SetGamepadLookSensitivity(_gpLook_Sensitivity);
        // The gamepad and keyboard-look settings are stored by passing a reference to the field in
        // DataManager.ControlsSettings, rather than through a dedicated setter as the mouse values
        // are.
        DataManager.SetControlsSettingsParameter(ref DataManager.ControlsSettings.Gamepad_Look_Sensitivity, _gpLook_Sensitivity);

        _builder.Remove(0, _builder.Length);
        _builder.Append(_gpLook_Sensitivity);
        _builder.Append("%");
        // SetCurrentOptionText takes no field type, unlike SetOptionText. Here it receives the
        // formatted percentage and the (value - 1) / 299 fill fraction.
        _gamepadSettingsPanel.SetCurrentOptionText(_builder.ToString(), (_gpLook_Sensitivity - 1) / 299f);
    }

    static void OnGamepad_Move_InvertY() {
        // Move and look inversion are separate flags per axis. Each handler flips one flag and
        // refreshes only the current option's text.
        _gpMove_IsInverted_Y = !_gpMove_IsInverted_Y;
        InputManager.SetGamepadMoveInvertY(_gpMove_IsInverted_Y);
        DataManager.SetControlsSettingsParameter(ref DataManager.ControlsSettings.Gamepad_Move_IsInverted_Y, _gpMove_IsInverted_Y);
        _gamepadSettingsPanel.SetCurrentOptionText(_gpMove_IsInverted_Y ? _yesText : _noText);
    }

    static void OnGamepad_Move_InvertX() {
        _gpMove_IsInverted_X = !_gpMove_IsInverted_X;
        InputManager.SetGamepadMoveInvertX(_gpMove_IsInverted_X);
        DataManager.SetControlsSettingsParameter(ref DataManager.ControlsSettings.Gamepad_Move_IsInverted_X, _gpMove_IsInverted_X);
        _gamepadSettingsPanel.SetCurrentOptionText(_gpMove_IsInverted_X ? _yesText : _noText);
    }

    static void OnGamepad_Look_InvertY() {
        _gpLook_IsInverted_Y = !_gpLook_IsInverted_Y;
        InputManager.SetGamepadLookInvertY(_gpLook_IsInverted_Y);
        DataManager.SetControlsSettingsParameter(ref DataManager.ControlsSettings.Gamepad_Look_IsInverted_Y, _gpLook_IsInverted_Y);
        _gamepadSettingsPanel.SetCurrentOptionText(_gpLook_IsInverted_Y ? _yesText : _noText);
    }

    static void OnGamepad_Look_InvertX() {
        _gpLook_IsInverted_X = !_gpLook_IsInverted_X;
        InputManager.SetGamepadLookInvertX(_gpLook_IsInverted_X);
        DataManager.SetControlsSettingsParameter(ref DataManager.ControlsSettings.Gamepad_Look_IsInverted_X, _gpLook_IsInverted_X);
        _gamepadSettingsPanel.SetCurrentOptionText(_gpLook_IsInverted_X ? _yesText : _noText);
    }

    static void OnGamepad_Reset() {
        // Restores the gamepad defaults: look sensitivity 100 and all four invert flags false.
        // Each value is applied, stored, and the stored value is logged.
        _gpLook_Sensitivity = _gamepadLookSensitivity_Default;
        _gpLook_IsInverted_Y = false;
        _gpLook_IsInverted_X = false;
        _gpMove_IsInverted_Y = false;
        _gpMove_IsInverted_X = false;
        
        InputManager.SetGamepadLookSensitivity(_gpLook_Sensitivity);
        DataManager.SetControlsSettingsParameter(ref DataManager.ControlsSettings.Gamepad_Look_Sensitivity, _gpLook_Sensitivity);
        Debug.Log(DataManager.ControlsSettings.Gamepad_Look_Sensitivity);

        InputManager.SetGamepadLookInvertY(_gpLook_IsInverted_Y);
        DataManager.SetControlsSettingsParameter(ref DataManager.ControlsSettings.Gamepad_Look_IsInverted_Y, _gpLook_IsInverted_Y);
        Debug.Log(DataManager.ControlsSettings.Gamepad_Look_IsInverted_Y);

        InputManager.SetGamepadLookInvertX(_gpLook_IsInverted_X);
        DataManager.SetControlsSettingsParameter(ref DataManager.ControlsSettings.Gamepad_Look_IsInverted_X, _gpLook_IsInverted_X);
        Debug.Log(DataManager.ControlsSettings.Gamepad_Look_IsInverted_X);


        InputManager.SetGamepadMoveInvertY(_gpMove_IsInverted_Y);
        DataManager.SetControlsSettingsParameter(ref DataManager.ControlsSettings.Gamepad_Move_IsInverted_Y, _gpMove_IsInverted_Y);
        Debug.Log(DataManager.ControlsSettings.Gamepad_Move_IsInverted_Y);

        InputManager.SetGamepadMoveInvertX(_gpMove_IsInverted_X);
        DataManager.SetControlsSettingsParameter(ref DataManager.ControlsSettings.Gamepad_Move_IsInverted_X, _gpMove_IsInverted_X);
        Debug.Log(DataManager.ControlsSettings.Gamepad_Move_IsInverted_X);

        
        // Five rows change at once, so each row is rewritten by its field type instead of through
        // SetCurrentOptionText.
        _builder.Remove(0, _builder.Length);
        _builder.Append(_gpLook_Sensitivity);
        _builder.Append("%");
        _gamepadSettingsPanel.SetOptionText(GamepadFieldTypes.LOOK_SENSITIVITY, _builder.ToString(), (_gpLook_Sensitivity - 1) / 299f);
        _gamepadSettingsPanel.SetOptionText(GamepadFieldTypes.LOOK_INVERT_Y, _gpLook_IsInverted_Y ? _yesText : _noText);
        _gamepadSettingsPanel.SetOptionText(GamepadFieldTypes.LOOK_INVERT_X, _gpLook_IsInverted_X ? _yesText : _noText);
        _gamepadSettingsPanel.SetOptionText(GamepadFieldTypes.MOVE_INVERT_Y, _gpMove_IsInverted_Y ? _yesText : _noText);
        _gamepadSettingsPanel.SetOptionText(GamepadFieldTypes.MOVE_INVERT_X, _gpMove_IsInverted_X ? _yesText : _noText);
    }

    // Keyboard..
    static void OnKeyboard_PrevKeyboardLookSensibility() {
        // Lowers by 5 with a floor of 50: 55 becomes 50, and 50 stays at 50 after the clamp.
        _keyboardLook_Sensitivity -= _keyboardLookSensitivity_Delta;
        if (_keyboardLook_Sensitivity < _keyboardLookSensitivity_Min) {
            _keyboardLook_Sensitivity = _keyboardLookSensitivity_Min;
        }
        InputManager.SetKeyboardLookSensitivity(_keyboardLook_Sensitivity);
        DataManager.SetControlsSettingsParameter(ref DataManager.ControlsSettings.Keyboard_Look_Sensitivity, _keyboardLook_Sensitivity);
        _keyboardSettingsPanel.SetKeyboardLookSensitivityText(_keyboardLook_Sensitivity, (_keyboardLook_Sensitivity - _keyboardLookSensitivity_Min) / 150f);
    }

    static void OnKeyboard_NextKeyboardLookSensibility() {
        // Raises by 5 with a ceiling of 200: 195 becomes 200, and 200 stays at 200.
        _keyboardLook_Sensitivity += _keyboardLookSensitivity_Delta;
        if (_keyboardLook_Sensitivity > _keyboardLookSensitivity_Max) {
            _keyboardLook_Sensitivity = _keyboardLookSensitivity_Max;
        }
        InputManager.SetKeyboardLookSensitivity(_keyboardLook_Sensitivity);
        DataManager.SetControlsSettingsParameter(ref DataManager.ControlsSettings.Keyboard_Look_Sensitivity, _keyboardLook_Sensitivity);
        _keyboardSettingsPanel.SetKeyboardLookSensitivityText(_keyboardLook_Sensitivity, (_keyboardLook_Sensitivity - _keyboardLookSensitivity_Min) / 150f);
    }

    static void OnKeyboard_Toggle_Run() {
        // The run and crouch toggles are stored through DataManager's dedicated setters, unlike
        // keyboard look sensitivity just above.
        _keyboard_IsToggle_Run = !_keyboard_IsToggle_Run;
        InputManager.SetKeyboardToggle_Run(_keyboard_IsToggle_Run);
        DataManager.SetKeyboardToggle_Run(_keyboard_IsToggle_Run);
        _keyboardSettingsPanel.SetToggleRunText(_keyboard_IsToggle_Run ? _yesText : _noText);
    }

    static void OnKeyboard_Toggle_Crouch() {
        _keyboard_IsToggle_Crouch = !_keyboard_IsToggle_Crouch;
        InputManager.SetKeyboardToggle_Crouch(_keyboard_IsToggle_Crouch);
        DataManager.SetKeyboardToggle_Crouch(_keyboard_IsToggle_Crouch);
        _keyboardSettingsPanel.SetToggleCrouchText(_keyboard_IsToggle_Crouch ? _yesText : _noText);
    }

    static void OnKeyboard_Reset() {
        // Restores both toggles to false and look sensitivity to 100. Applies and stores each one,
        // then redraws all three rows.
        _keyboard_IsToggle_Run = false;
        _keyboard_IsToggle_Crouch = false;
        _keyboardLook_Sensitivity = _keyboardLookSensitivity_Default;

        InputManager.SetKeyboardToggle_Run(_keyboard_IsToggle_Run);
        DataManager.SetKeyboardToggle_Run(_keyboard_IsToggle_Run);
        InputManager.SetKeyboardToggle_Crouch(_keyboard_IsToggle_Crouch);
        DataManager.SetKeyboardToggle_Crouch(_keyboard_IsToggle_Crouch);
        InputManager.SetKeyboardLookSensitivity(_keyboardLook_Sensitivity);
        DataManager.SetControlsSettingsParameter(ref DataManager.ControlsSettings.Keyboard_Look_Sensitivity, _keyboardLook_Sensitivity);

        _keyboardSettingsPanel.SetToggleRunText(_keyboard_IsToggle_Run ? _yesText : _noText);
        _keyboardSettingsPanel.SetToggleCrouchText(_keyboard_IsToggle_Crouch ? _yesText : _noText);
        _keyboardSettingsPanel.SetKeyboardLookSensitivityText(_keyboardLook_Sensitivity, (_keyboardLook_Sensitivity - _keyboardLookSensitivity_Min) / 150f);
    }

    // KeyMapping..
    static void OnKeyMapping_Reset() {
        Debug.Log("OnKeyMapping_Reset");
        // Both the live and the stored bindings are reset before the panel is redrawn.
        // ResetKeyMappingText reads InputManager.ActionKeys, so it must run after
        // InputManager.ResetKeyMapping to show the new bindings.
        InputManager.ResetKeyMapping();
        DataManager.ResetKeyMapping();
        ResetKeyMappingText();
    }
    static void OnKeyMapping_ChangeControlScheme() {
        // Flips between the two schemes: 0 + 1 gives 1, and 1 + 1 = 2, which modulo 2 gives 0.
        _keyMapping_CurControlScheme = (ControlScheme)(((int)_keyMapping_CurControlScheme + 1) % 2);
        _keyMappingPanel.SetControlScheme(_keyMapping_CurControlScheme, _keyMapping_CurControlScheme == ControlScheme.KEYBOARD_MOUSE ? _keyboardMouseText : _gamepadText);
    }
    static void OnKeyMapping_ChangeKeyMapping(InputManager.Action action, int key, int optionId, System.Action<InputManager.Action, int> onRemoveKeyBindingOptionText) {
        // In gamepad mode the raw key is translated to a gamepad button id. A result of -1 means
        // no matching button, and the handler returns before anything is changed, stored or shown.
        if (_keyMapping_CurControlScheme == ControlScheme.GAMEPAD) {
            key = InputManager.GetGamepadButtonId(key);
            if (key == -1) {
                return;
            }
        }
        // Captured before SetKeyMapping, which is given OnRemoveKeyBindingOption. That way the
        // forward target is already in place if InputManager calls it during the rebind.
        _removeKeyBindingOption_Callback = onRemoveKeyBindingOptionText;
        // A keyboard rebind goes to the slot the panel chose through optionId. A gamepad rebind
        // always goes to slot 2.
        InputManager.SetKeyMapping(action, key, _keyMapping_CurControlScheme == ControlScheme.KEYBOARD_MOUSE ? optionId : 2, OnRemoveKeyBindingOption);

        // Reads the action's complete key set back from InputManager and stores all three slots.
        // The stored data then matches whatever the rebind changed, not just the one slot that was
        // edited.
        InputManager.ActionKey actionKey = InputManager.GetActionKey(action);
        DataManager.SetKeyMapping(actionKey.Action, actionKey.KeyCode_1, actionKey.KeyCode_2, actionKey.Gamepad_ButtonId);
        
        // The label is the KeyCode enum name for keyboard keys, or the InputManager.Button name of
        // the translated id for gamepad buttons.
        string keyText = (_keyMapping_CurControlScheme == ControlScheme.KEYBOARD_MOUSE) ? ((KeyCode)key).ToString() : ((InputManager.Button)key).ToString();
        _keyMappingPanel.SetReboundKey(keyText);
    }
    static void OnRemoveKeyBindingOption(InputManager.Action action, int keyOptionId) {
        // Stores the action's current keys again after a binding was removed, then passes the
        // action and option id to the callback captured in OnKeyMapping_ChangeKeyMapping.
        InputManager.ActionKey actionKey = InputManager.GetActionKey(action);
        DataManager.SetKeyMapping(actionKey.Action, actionKey.KeyCode_1, actionKey.KeyCode_2, actionKey.Gamepad_ButtonId);

        _removeKeyBindingOption_Callback(action, keyOptionId);
    }
    static void ResetKeyMappingText() {
        Debug.Log("ResetKeyMappingText");
        InputManager.ActionKey[] actionKeys = InputManager.ActionKeys;
        // Uses the same IsEditable filter as the field creation in SetUI, so only actions that
        // have a binding field get updated.
        for (int a = 0; a < actionKeys.Length; ++a) {
            if (actionKeys[a].IsEditable) {
                _keyMappingPanel.SetKeyBindingFieldText(actionKeys[a].Action, actionKeys[a].KeyCode_1, actionKeys[a].KeyCode_2, actionKeys[a].Gamepad_ButtonId, actionKeys[a].IsGamepadSupported);
            }
        }
    }
    #endregion

    /// <summary>
    /// Stores the hint panel, then uses the six-argument overload for everything else. The
    /// six-argument overload by itself leaves _menuHintPanel as it was, so hints are skipped if it
    /// was never set.
    /// </summary>
    public static void SetUI(ControlsSettingsPanel controlsPanel, MouseSettingsPanel mousePanel, KeyboardSettingsPanel keyboardPanel, GamepadSettingsPanel gamepadPanel, KeyMappingPanel keyMappingPanel, MenuHintPanel menuHintPanel, GUIHandler guiHandler) {
        _menuHintPanel = menuHintPanel;
        SetUI(controlsPanel, mousePanel, keyboardPanel, gamepadPanel, keyMappingPanel, guiHandler);
    }
    public static void SetUI(ControlsSettingsPanel controlsPanel, MouseSettingsPanel mousePanel, KeyboardSettingsPanel keyboardPanel, GamepadSettingsPanel gamepadPanel, KeyMappingPanel keyMappingPanel, GUIHandler guiHandler) {
        _controlsSettingsPanel = controlsPanel;
        _mouseSettingsPanel = mousePanel;
        _keyboardSettingsPanel = keyboardPanel;
        _gamepadSettingsPanel = gamepadPanel;
        _keyMappingPanel = keyMappingPanel;
        _guiHandler = guiHandler;

        // Registers the private handlers on each panel. The order of arguments must match each
        // panel's SetCallbacks signature.
        _controlsSettingsPanel.SetCallbacks(OnControls_Settings, OnControls_Mouse, OnControls_Keyboard, OnControls_Gamepad, OnControls_KeyMapping);
        _mouseSettingsPanel.SetCallbacks(OnMouse_Controls, OnMouse_PrevMouseSensibility, OnMouse_NextMouseSensibility, OnMouse_InvertY, OnMouse_InvertX, OnMouse_Reset);
        _keyboardSettingsPanel.SetCallbacks(OnKeyboard_Controls, OnKeyboard_Toggle_Run, OnKeyboard_Toggle_Crouch, OnKeyboard_PrevKeyboardLookSensibility, OnKeyboard_NextKeyboardLookSensibility, OnKeyboard_Reset);
        _gamepadSettingsPanel.SetCallbacks(OnGamepad_Controls, OnGamepad_SetLookSensibility, OnGamepad_Look_InvertY, OnGamepad_Look_InvertX, OnGamepad_Move_InvertY, OnGamepad_Move_InvertX, OnGamepad_Reset);
        _keyMappingPanel.SetCallbacks(OnKeyMapping_Controls, OnKeyMapping_Reset, OnKeyMapping_ChangeControlScheme, OnKeyMapping_ChangeKeyMapping);

        // Creates one binding field per editable action, filled from InputManager's current
        // bindings. For these to show the stored bindings rather than the defaults, Init must have
        // run first.
        InputManager.ActionKey[] actionKeys = InputManager.ActionKeys;
        for (int a = 0; a < actionKeys.Length; ++a) {
            if (actionKeys[a].IsEditable) {
                _keyMappingPanel.AddKeyBindingField(actionKeys[a].Action, actionKeys[a].KeyCode_1, actionKeys[a].KeyCode_2, actionKeys[a].Gamepad_ButtonId, actionKeys[a].IsGamepadSupported);
            }
        }
    }
}
