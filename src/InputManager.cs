using UnityEngine;

/// <summary>
/// Static owner of the controls: the actions with their default keys and gamepad buttons, the
/// user's rebinds on top of them, and the axes for moving, looking and menu navigation. Key codes
/// are kept as ints (KeyCode values), gamepad buttons as ids 0-19 (KeyCode.JoystickButton0 + id).
/// </summary>
public static class InputManager
{
    #region Var Declarations..
    /// <summary>
    /// The int values are saved with the user's bindings, so new actions go at the end.
    /// </summary>
    public enum Action
    {
        ACTION,
        ITEM_THROW,
        ITEM_SHOW,
        ITEM_NEXT,
        ITEM_PREV,
        RUN,
        TOGGLE_RUN,
        CROUCH,
        TOGGLE_CROUCH,
        MENU,
        SPEEDRUN_TIMER_STOP_START,
        SPEEDRUN_TIMER_RESET,
        SPEEDRUN_TIMER_HIDE_SHOW,
        MENU_UP,
        MENU_DOWN,
        MENU_LEFT,
        MENU_RIGHT,
        ACCEPT,
        ACCEPT_NO_LETTERS,
        CANCEL,
        CANCEL_KEYBINDING,
        KEYBOARD,
        CAPS,
        BACKSPACE
    }

    /// <summary>
    /// MOVE_HORIZONTAL is strafing (right +), MOVE_VERTICAL is walking (forward +).
    /// </summary>
    public enum Axis { MOVE_HORIZONTAL, MOVE_VERTICAL }

    /// <summary>
    /// Gamepad buttons by id; the names are shown to the player.
    /// </summary>
    public enum Button
    {
        A, B, X, Y, LB, RB, BACK, START, LS, RS,
        BUTTON_10, BUTTON_11, BUTTON_12, BUTTON_13, BUTTON_14, BUTTON_15, BUTTON_16, BUTTON_17, BUTTON_18, BUTTON_19
    }

    /// <summary>
    /// Two keyboard/mouse keys and one gamepad button for an action; -1 means none.
    /// </summary>
    public class ActionKey
    {
        public Action Action;
        public int KeyCode_1;
        public int KeyCode_2;
        public int Gamepad_ButtonId;
        public bool IsEditable;
        public bool IsGamepadSupported;

        public ActionKey(Action action, int keyCode_1, int keyCode_2, int gamepad_ButtonId, bool isEditable, bool isGamepadSupported)
        {
            Action = action;
            KeyCode_1 = keyCode_1;
            KeyCode_2 = keyCode_2;
            Gamepad_ButtonId = gamepad_ButtonId;
            IsEditable = isEditable;
            IsGamepadSupported = isGamepadSupported;
        }
    }

    // Axis names of the project's input settings; all are -1..1 with right and up positive.
    const string _mouseAxis_X = "Mouse X";
    const string _mouseAxis_Y = "Mouse Y";
    const string _keyboardAxis_X = "Horizontal";
    const string _keyboardAxis_Y = "Vertical";
    const string _gpMoveAxis_X = "Gamepad Move X";
    const string _gpMoveAxis_Y = "Gamepad Move Y";
    const string _gpLookAxis_X = "Gamepad Look X";
    const string _gpLookAxis_Y = "Gamepad Look Y";
    const string _gpDPadAxis_X = "Gamepad DPad X";
    const string _gpDPadAxis_Y = "Gamepad DPad Y";

    /// <summary>
    /// A stick or d-pad past this counts as a menu step.
    /// </summary>
    const float _menuAxisThreshold = 0.5f;

    // Look speeds at sensitivity 100: degrees per mouse unit, degrees per second for a full
    // stick or a held look key.
    const float _mouseLookSpeed = 2f;
    const float _gamepadLookSpeed = 180f;
    const float _keyboardLookSpeed = 120f;

    // Keyboard look keys (the arrows and WASD drive the Horizontal and Vertical axes).
    const KeyCode _lookKey_Up = KeyCode.I;
    const KeyCode _lookKey_Down = KeyCode.K;
    const KeyCode _lookKey_Left = KeyCode.J;
    const KeyCode _lookKey_Right = KeyCode.L;

    const int _none = -1;

    static readonly KeyCode[] _keyCodes_Inventory = {
        KeyCode.Alpha1, KeyCode.Alpha2, KeyCode.Alpha3, KeyCode.Alpha4, KeyCode.Alpha5, KeyCode.Alpha6, KeyCode.Alpha7
    };

    static bool _isInitialized = false;

    static ActionKey[] _actionKeys;

    static float _mouseSensitivity = 1f;
    static bool _mouseIsInverted_Y = false;
    static bool _mouseIsInverted_X = false;
    static bool _gpMoveIsInverted_Y = false;
    static bool _gpMoveIsInverted_X = false;
    static float _gpLookSensitivity = 1f;
    static bool _gpLookIsInverted_Y = false;
    static bool _gpLookIsInverted_X = false;
    static float _keyboardLookSensitivity = 1f;
    static bool _keyboardToggle_Run = false;
    static bool _keyboardToggle_Crouch = false;

    /// <summary>
    /// Stick and d-pad menu direction of this frame and the last, read in UpdateInputData.
    /// </summary>
    static Vector3 _padDir;
    static Vector3 _lastPadDir;

    public static bool IsInitialized { get { return _isInitialized; } }
    /// <summary>
    /// One entry per action, in the order of Action (the key mapping rows' order).
    /// </summary>
    public static ActionKey[] ActionKeys { get { return _actionKeys; } }
    /// <summary>
    /// Keys choosing the inventory slots 1-7.
    /// </summary>
    public static KeyCode[] KeyCodes_Inventory { get { return _keyCodes_Inventory; } }
    public static bool KeyboardToggle_Run { get { return _keyboardToggle_Run; } }
    public static bool KeyboardToggle_Crouch { get { return _keyboardToggle_Crouch; } }
    #endregion

    #region Init..
    public static void Init()
    {
        _actionKeys = GetDefaultActionKeys();
        _isInitialized = true;
    }

    /// <summary>
    /// The default bindings. Menu actions are fixed; only the game actions can be rebound.
    /// </summary>
    static ActionKey[] GetDefaultActionKeys()
    {
        return new ActionKey[] {
            new ActionKey(Action.ACTION, (int)KeyCode.E, (int)KeyCode.Mouse0, (int)Button.A, true, true),
            new ActionKey(Action.ITEM_THROW, (int)KeyCode.Mouse1, (int)KeyCode.G, (int)Button.X, true, true),
            new ActionKey(Action.ITEM_SHOW, (int)KeyCode.F, (int)KeyCode.Mouse2, (int)Button.Y, true, true),
            new ActionKey(Action.ITEM_NEXT, (int)KeyCode.X, _none, (int)Button.RB, true, true),
            new ActionKey(Action.ITEM_PREV, (int)KeyCode.Z, _none, (int)Button.LB, true, true),
            // RUN and CROUCH are held keys; a gamepad toggles them with TOGGLE_RUN and TOGGLE_CROUCH.
            new ActionKey(Action.RUN, (int)KeyCode.LeftShift, (int)KeyCode.RightShift, _none, true, false),
            new ActionKey(Action.TOGGLE_RUN, _none, _none, (int)Button.LS, true, true),
            new ActionKey(Action.CROUCH, (int)KeyCode.LeftControl, (int)KeyCode.C, _none, true, false),
            new ActionKey(Action.TOGGLE_CROUCH, _none, _none, (int)Button.RS, true, true),
            new ActionKey(Action.MENU, (int)KeyCode.Escape, _none, (int)Button.START, false, true),
            new ActionKey(Action.SPEEDRUN_TIMER_STOP_START, (int)KeyCode.F1, _none, _none, true, false),
            new ActionKey(Action.SPEEDRUN_TIMER_RESET, (int)KeyCode.F2, _none, _none, true, false),
            new ActionKey(Action.SPEEDRUN_TIMER_HIDE_SHOW, (int)KeyCode.F3, _none, _none, true, false),
            // The stick and the d-pad are read as axes in GetAxisDirection.
            new ActionKey(Action.MENU_UP, (int)KeyCode.UpArrow, (int)KeyCode.W, _none, false, true),
            new ActionKey(Action.MENU_DOWN, (int)KeyCode.DownArrow, (int)KeyCode.S, _none, false, true),
            new ActionKey(Action.MENU_LEFT, (int)KeyCode.LeftArrow, (int)KeyCode.A, _none, false, true),
            new ActionKey(Action.MENU_RIGHT, (int)KeyCode.RightArrow, (int)KeyCode.D, _none, false, true),
            new ActionKey(Action.ACCEPT, (int)KeyCode.Return, (int)KeyCode.Space, (int)Button.A, false, true),
            // Read while a text field has focus, so no letter, space or backspace.
            new ActionKey(Action.ACCEPT_NO_LETTERS, (int)KeyCode.Return, (int)KeyCode.KeypadEnter, (int)Button.A, false, true),
            new ActionKey(Action.CANCEL, (int)KeyCode.Escape, _none, (int)Button.B, false, true),
            new ActionKey(Action.CANCEL_KEYBINDING, (int)KeyCode.Escape, _none, (int)Button.BACK, false, true),
            new ActionKey(Action.KEYBOARD, (int)KeyCode.Tab, _none, (int)Button.BACK, false, true),
            new ActionKey(Action.CAPS, (int)KeyCode.CapsLock, (int)KeyCode.LeftShift, (int)Button.LB, false, true),
            new ActionKey(Action.BACKSPACE, (int)KeyCode.Backspace, (int)KeyCode.Delete, (int)Button.X, false, true)
        };
    }
    #endregion

    /// <summary>
    /// Once a frame: samples the stick and d-pad for the menu direction.
    /// </summary>
    public static void UpdateInputData()
    {
        _lastPadDir = _padDir;
        _padDir.x = Step(-(Input.GetAxis(_gpMoveAxis_Y) + Input.GetAxis(_gpDPadAxis_Y)));
        _padDir.y = Step(Input.GetAxis(_gpMoveAxis_X) + Input.GetAxis(_gpDPadAxis_X));
    }

    #region Buttons..
    public static bool CheckButton(Action action)
    {
        ActionKey actionKey = _actionKeys[(int)action];
        return IsKey(actionKey.KeyCode_1) || IsKey(actionKey.KeyCode_2) || IsKey(GamepadKey(actionKey.Gamepad_ButtonId));
    }

    public static bool CheckButtonDown(Action action)
    {
        ActionKey actionKey = _actionKeys[(int)action];
        return IsKeyDown(actionKey.KeyCode_1) || IsKeyDown(actionKey.KeyCode_2) || IsKeyDown(GamepadKey(actionKey.Gamepad_ButtonId));
    }

    public static bool CheckButtonUp(Action action)
    {
        ActionKey actionKey = _actionKeys[(int)action];
        return IsKeyUp(actionKey.KeyCode_1) || IsKeyUp(actionKey.KeyCode_2) || IsKeyUp(GamepadKey(actionKey.Gamepad_ButtonId));
    }

    static bool IsKey(int key)
    {
        return key >= 0 && Input.GetKey((KeyCode)key);
    }

    static bool IsKeyDown(int key)
    {
        return key >= 0 && Input.GetKeyDown((KeyCode)key);
    }

    static bool IsKeyUp(int key)
    {
        return key >= 0 && Input.GetKeyUp((KeyCode)key);
    }

    static int GamepadKey(int buttonId)
    {
        return buttonId >= 0 ? (int)KeyCode.JoystickButton0 + buttonId : _none;
    }

    /// <summary>
    /// Translates a polled key code to a gamepad button id, or -1 for a key that is no gamepad
    /// button.
    /// </summary>
    public static int GetGamepadButtonId(int keyCode)
    {
        int id = keyCode - (int)KeyCode.JoystickButton0;
        return id >= 0 && id <= (int)Button.BUTTON_19 ? id : _none;
    }
    #endregion

    #region Axes..
    /// <summary>
    /// Movement in -1..1 from the keyboard axes and the gamepad's move stick.
    /// </summary>
    public static float GetAxis(Axis axis)
    {
        float value;
        if (axis == Axis.MOVE_HORIZONTAL)
            value = Input.GetAxis(_keyboardAxis_X) + Input.GetAxis(_gpMoveAxis_X) * (_gpMoveIsInverted_X ? -1f : 1f);
        else
            value = Input.GetAxis(_keyboardAxis_Y) + Input.GetAxis(_gpMoveAxis_Y) * (_gpMoveIsInverted_Y ? -1f : 1f);

        return System.Math.Clamp(value, -1f, 1f);
    }

    /// <summary>
    /// Menu direction from MENU_UP/DOWN/LEFT/RIGHT, the stick and the d-pad: x is vertical (down +),
    /// y is horizontal (right +), each -1, 0 or 1. With useDown only the frame a key goes down or
    /// the stick leaves the centre counts.
    /// </summary>
    public static Vector3 GetAxisDirection(bool useDown = false)
    {
        Vector3 dir = Vector3.zero;
        dir.x = Pressed(Action.MENU_DOWN, useDown) - Pressed(Action.MENU_UP, useDown);
        dir.y = Pressed(Action.MENU_RIGHT, useDown) - Pressed(Action.MENU_LEFT, useDown);

        if (!useDown || _lastPadDir.x == 0f)
            dir.x += _padDir.x;
        if (!useDown || _lastPadDir.y == 0f)
            dir.y += _padDir.y;

        dir.x = System.Math.Clamp(dir.x, -1f, 1f);
        dir.y = System.Math.Clamp(dir.y, -1f, 1f);
        return dir;
    }

    /// <summary>
    /// Look rotation for this call in degrees: x turns right, y looks up. Mouse movement, the
    /// gamepad's look stick and the keyboard look keys, each with its sensitivity and inversion.
    /// </summary>
    public static Vector2 GetLookDelta()
    {
        float mouseScale = _mouseLookSpeed * _mouseSensitivity;
        float gpScale = _gamepadLookSpeed * _gpLookSensitivity * Time.deltaTime;
        float keyScale = _keyboardLookSpeed * _keyboardLookSensitivity * Time.deltaTime;

        float x = Input.GetAxis(_mouseAxis_X) * mouseScale * (_mouseIsInverted_X ? -1f : 1f)
            + Input.GetAxis(_gpLookAxis_X) * gpScale * (_gpLookIsInverted_X ? -1f : 1f)
            + ((Input.GetKey(_lookKey_Right) ? 1f : 0f) - (Input.GetKey(_lookKey_Left) ? 1f : 0f)) * keyScale;
        float y = Input.GetAxis(_mouseAxis_Y) * mouseScale * (_mouseIsInverted_Y ? -1f : 1f)
            + Input.GetAxis(_gpLookAxis_Y) * gpScale * (_gpLookIsInverted_Y ? -1f : 1f)
            + ((Input.GetKey(_lookKey_Up) ? 1f : 0f) - (Input.GetKey(_lookKey_Down) ? 1f : 0f)) * keyScale;

        return new Vector2(x, y);
    }

    static float Pressed(Action action, bool useDown)
    {
        return (useDown ? CheckButtonDown(action) : CheckButton(action)) ? 1f : 0f;
    }

    static float Step(float value)
    {
        if (value >= _menuAxisThreshold) return 1f;
        if (value <= -_menuAxisThreshold) return -1f;
        return 0f;
    }
    #endregion

    #region Key Mapping..
    public static ActionKey GetActionKey(Action action)
    {
        return _actionKeys[(int)action];
    }

    /// <summary>
    /// Sets all of an action's keys at once, as saved.
    /// </summary>
    public static void SetKeyMapping(Action action, int key_1, int key_2, int key_Gamepad)
    {
        ActionKey actionKey = _actionKeys[(int)action];
        actionKey.KeyCode_1 = key_1;
        actionKey.KeyCode_2 = key_2;
        actionKey.Gamepad_ButtonId = key_Gamepad;
    }

    /// <summary>
    /// Rebinds one option (0 and 1 keyboard/mouse, 2 gamepad). The key is first taken from any
    /// other option of an editable action holding it, and each such option is reported through
    /// onRemove after it is cleared.
    /// </summary>
    public static void SetKeyMapping(Action action, int key, int optionId, System.Action<Action, int> onRemove)
    {
        for (int a = 0; a < _actionKeys.Length; a++)
        {
            ActionKey other = _actionKeys[a];
            if (!other.IsEditable)
                continue;

            if (optionId < 2)
            {
                if (other.KeyCode_1 == key && !(other.Action == action && optionId == 0))
                {
                    other.KeyCode_1 = _none;
                    onRemove(other.Action, 0);
                }
                if (other.KeyCode_2 == key && !(other.Action == action && optionId == 1))
                {
                    other.KeyCode_2 = _none;
                    onRemove(other.Action, 1);
                }
            }
            else if (other.Gamepad_ButtonId == key && other.Action != action)
            {
                other.Gamepad_ButtonId = _none;
                onRemove(other.Action, 2);
            }
        }

        ActionKey actionKey = _actionKeys[(int)action];
        if (optionId == 0)
            actionKey.KeyCode_1 = key;
        else if (optionId == 1)
            actionKey.KeyCode_2 = key;
        else
            actionKey.Gamepad_ButtonId = key;
    }

    /// <summary>
    /// Back to the default bindings. The entries are kept, so ActionKeys read earlier stay valid.
    /// </summary>
    public static void ResetKeyMapping()
    {
        ActionKey[] defaults = GetDefaultActionKeys();
        for (int a = 0; a < _actionKeys.Length; a++)
        {
            SetKeyMapping(defaults[a].Action, defaults[a].KeyCode_1, defaults[a].KeyCode_2, defaults[a].Gamepad_ButtonId);
        }
    }
    #endregion

    #region Settings..
    public static void SetMouseSensitivity(int value) { _mouseSensitivity = value / 100f; }
    public static void SetMouseInvertY(bool state) { _mouseIsInverted_Y = state; }
    public static void SetMouseInvertX(bool state) { _mouseIsInverted_X = state; }
    public static void SetGamepadMoveInvertY(bool state) { _gpMoveIsInverted_Y = state; }
    public static void SetGamepadMoveInvertX(bool state) { _gpMoveIsInverted_X = state; }
    public static void SetGamepadLookSensitivity(int value) { _gpLookSensitivity = value / 100f; }
    public static void SetGamepadLookInvertY(bool state) { _gpLookIsInverted_Y = state; }
    public static void SetGamepadLookInvertX(bool state) { _gpLookIsInverted_X = state; }
    public static void SetKeyboardLookSensitivity(int value) { _keyboardLookSensitivity = value / 100f; }
    public static void SetKeyboardToggle_Run(bool state) { _keyboardToggle_Run = state; }
    public static void SetKeyboardToggle_Crouch(bool state) { _keyboardToggle_Crouch = state; }
    #endregion
}
