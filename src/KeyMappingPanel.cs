/*
 * Builds and drives a key-rebinding menu for two control schemes, keyboard/mouse and gamepad. The
 * owner calls Init, adds one row per action through AddKeyBindingField, picks the visible set with
 * SetControlScheme and wires handlers with SetCallbacks. Each frame, Update reads the axis and
 * buttons, moves a highlight and pointer through the ordered _fields list, and pans a camera
 * toward the chosen row. Accepting a binding row enters a capture mode in which the next pressed
 * key goes to the owner's callback. The owner ends capture by calling SetReboundKey with the new
 * label.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

public class KeyMappingPanel : Panel
{
    /// <summary>
    /// Seconds between repeated moves while a direction is held. CheckControls divides frame time
    /// by this value, so _controlT drops by 1 per interval.
    /// </summary>
    private const float _controlPauseTime = 0.25f;

    /// <summary>
    /// Y of the first binding row inside each container. Each later row sits one
    /// _keyBindingFieldHeight lower, giving -50, -150, -250 and so on.
    /// </summary>
    private const float _defKeyBindingFieldPos_Y = -50;
    private const float _keyBindingFieldHeight = 100;

    /// <summary>
    /// Fraction of the remaining distance the camera covers each frame in OnCameraTransition, so
    /// the pan speed depends on frame rate.
    /// </summary>
    private const float _transitionCoef = 0.2f;

    [SerializeField]
    private SettingsButton _resetButton = null;
    [SerializeField]
    private SettingsField _controlSchemeField = null;
    [Space(10)]
    [SerializeField]
    private RectTransform _pointerT = null;
    [Space(10)]
    [SerializeField]
    private GameObject _kmContainer_GO = null;
    [SerializeField]
    private GameObject _gpContainer_GO = null;
    [SerializeField]
    private GameObject _kmKeyBindingField_Prefab = null;
    [SerializeField]
    private GameObject _gpKeyBindingField_Prefab = null;

    private RectTransform _kmContainer_T;
    private RectTransform _gpContainer_T;

    private Action _backCallback;
    private Action _resetCallback;
    private Action _changeControlSchemeCallback;
    private Action<InputManager.Action, int, int, Action<InputManager.Action, int>> _changeKeyBindingCallback;

    /// <summary>
    /// Navigation order for the current scheme: the reset button at index 0, the scheme field at
    /// index 1, then that scheme's binding rows. SetControlScheme rebuilds it.
    /// </summary>
    private List<ISettings> _fields;

    private List<KeyBindingField> _keyboardMouseFields;
    /// <summary>
    /// Maps each action to its row index in _keyboardMouseFields. The gamepad map below does the
    /// same for _gamepadFields but holds only actions added with gamepad support.
    /// </summary>
    private Dictionary<InputManager.Action, int> _keyboardMouseFieldsIds;
    private List<KeyBindingField> _gamepadFields;
    private Dictionary<InputManager.Action, int> _gamepadFieldsIds;

    private int _curControlSchemeId;
    private int _lastFieldId;
    private int _curFieldId;
    /// <summary>
    /// Last option index returned by OnChosen_Next or OnChosen_Previous. It is passed to OnChosen
    /// when moving to another row, so the chosen option column carries over between rows.
    /// </summary>
    private int _curKeyOptionId;
    private Vector3 _lastDir;
    /// <summary>
    /// Key-repeat timer in units of _controlPauseTime. A move is allowed when it falls to zero, or
    /// on a fresh press or reversal, which resets it to 1.
    /// </summary>
    private float _controlT;

    private Vector2 _pointerPos;

    /// <summary>
    /// True while waiting for a key to bind. OnSelectKeyBindingOption sets it; cancel or
    /// SetReboundKey clears it.
    /// </summary>
    private bool _isKeyBinding;

    private GameObject _tGO;
    private KeyBindingField _tKeyBindingField;
    private float _curKeyBindingFieldPos_Y_KM;
    private float _curKeyBindingFieldPos_Y_GP;

    /// <summary>
    /// Local point in this panel's space that the foreground camera pans toward. Only its Y is ever
    /// changed.
    /// </summary>
    private Vector3 _transPoint;

    private ControlsSettingsManager.ControlScheme _curScheme;

    #region DEFAULT
    public override void Init()
    {
        base.Init();

        // Init must run before SetControlScheme, which fills this list, and before
        // AddKeyBindingField, which resizes the container transforms cached below.
        _fields = new List<ISettings>();

        _kmContainer_T = _kmContainer_GO.GetComponent<RectTransform>();
        _gpContainer_T = _gpContainer_GO.GetComponent<RectTransform>();

        _resetButton.SetCallbacks(OnReset);
        // Both directions of the scheme field go to the same handler, so either step just asks the
        // owner to switch scheme.
        _controlSchemeField.SetCallbacks(OnChangeControlScheme, OnChangeControlScheme);

        _pointerPos = _pointerT.anchoredPosition;

        // AddKeyBindingField places rows from here downward, keeping one counter per container.
        _curKeyBindingFieldPos_Y_KM = _defKeyBindingFieldPos_Y;
        _curKeyBindingFieldPos_Y_GP = _defKeyBindingFieldPos_Y;
    }

    public override void Show()
    {
        base.Show();

        // Clears every highlight before highlighting the reset button, which SetControlScheme puts
        // at index 0 to match _curFieldId.
        for (int i = 0; i < _fields.Count; i++)
            _fields[i].OnChosen(false, 0);

        _curFieldId = 0;
        _curKeyOptionId = 0;
        _controlT = 0.0f;

        _resetButton.OnChosen(true, 0);
        SetPointerPosition(_resetButton.GetPosition().y);
    }
    #endregion
    #region CONTROLS
    private void Update()
    {
        if (IsActive && !_isLocked)
        {
            CheckControls();
            OnCameraTransition();
        }
    }
    private void CheckControls()
    {
        // In capture mode the method returns early every frame, so navigation, accept and back are
        // ignored until capture ends.
        if(_isKeyBinding)
        {
            if(InputManager.CheckButtonDown(InputManager.Action.CANCEL_KEYBINDING))
            {
                _isKeyBinding = false;
                // Cancelling leaves the stored binding and its text unchanged; it only deselects
                // the row.
                _fields[_curFieldId].OnDeselect();

                return;
            }

            int key = -1;

            if(_curScheme == ControlsSettingsManager.ControlScheme.KEYBOARD_MOUSE)
            {
                // Scans KeyCode values in ascending order from Backspace through Mouse6. If
                // several keys go down in one frame, the lowest enum value wins.
                for (int i = (int)KeyCode.Backspace; i <= (int)KeyCode.Mouse6; i++)
                {
                    if (Input.GetKeyDown((KeyCode)i))
                    {
                        key = i;

                        break;
                    }
                }
            }
            else if(_curScheme == ControlsSettingsManager.ControlScheme.GAMEPAD)
            {
                // Gamepad capture accepts only joystick buttons 0 to 19 of any joystick; axes are
                // not captured here.
                for (int i = (int)KeyCode.JoystickButton0; i <= (int)KeyCode.JoystickButton19; i++)
                {
                    if(Input.GetKeyDown((KeyCode)i))
                    {
                        key = i;

                        break;
                    }
                }
            }

            // Capture stays on after the callback, and only cancel or SetReboundKey turns it off.
            // The row's action and option id identify what to rebind, and
            // OnRemoveKeyBindingOptionText lets the owner blank an option text by action.
            if (key >= 0)
            {
                _tKeyBindingField = (KeyBindingField)_fields[_curFieldId];
                _changeKeyBindingCallback(_tKeyBindingField.GetAction(), key, _tKeyBindingField.GetOptionId(), OnRemoveKeyBindingOptionText);
            }

            return;
        }

        Vector3 dir = InputManager.GetAxisDirection();
        bool canDir = false;

        // At 60 fps each frame subtracts about 0.0667, so a held direction repeats every 15
        // frames, about 0.25 s. Adding 1 keeps the leftover fraction instead of resetting it.
        _controlT -= Time.deltaTime / _controlPauseTime;
        if(_controlT <= 0)
        {
            _controlT += 1.0f;
            canDir = true;
        }

        // A direction that starts or flips sign on an axis acts at once and restarts the timer, so
        // the first repeat comes a full interval after the press.
        if (_lastDir.x == 0 && dir.x != 0)
        {
            canDir = true;
            _controlT = 1.0f;
        }
        else if (_lastDir.x != 0)
        {
            if ((_lastDir.x > 0 && dir.x < 0) || (_lastDir.x < 0 && dir.x > 0))
            {
                canDir = true;
                _controlT = 1.0f;
            }
        }

        if (_lastDir.y == 0 && dir.y != 0)
        {
            canDir = true;
            _controlT = 1.0f;
        }
        else if (_lastDir.y != 0)
        {
            if ((_lastDir.y > 0 && dir.y < 0) || (_lastDir.y < 0 && dir.y > 0))
            {
                canDir = true;
                _controlT = 1.0f;
            }
        }

        if (canDir)
        {
            // The horizontal axis moves between rows and wraps. With seven entries, moving forward
            // from index 6 gives (6 + 1) % 7 = 0, and moving back from 0 gives 6.
            if (dir.x > 0)
            {
                _fields[_curFieldId].OnChosen(false, 0);
                _curFieldId = (_curFieldId + 1) % _fields.Count;
                _fields[_curFieldId].OnChosen(true, _curKeyOptionId);
                SetPointerPosition(_fields[_curFieldId].GetPosition().y);
                AudioManager.instance.PlaySFX(SFX.MENU_DOWN);
            }
            else if (dir.x < 0)
            {
                _fields[_curFieldId].OnChosen(false, 0);
                _curFieldId--;
                if (_curFieldId < 0) _curFieldId = _fields.Count - 1;
                _fields[_curFieldId].OnChosen(true, _curKeyOptionId);
                SetPointerPosition(_fields[_curFieldId].GetPosition().y);
                AudioManager.instance.PlaySFX(SFX.MENU_UP);
            }
            else if (dir.y > 0)
            {
                // The vertical axis steps between options inside the chosen row, and the returned
                // index is remembered in _curKeyOptionId.
                _curKeyOptionId = _fields[_curFieldId].OnChosen_Next();
                AudioManager.instance.PlaySFX(SFX.MENU_UP);
            }
            else if (dir.y < 0)
            {
                _curKeyOptionId = _fields[_curFieldId].OnChosen_Previous();
                AudioManager.instance.PlaySFX(SFX.MENU_DOWN);
            }
        }

        // Entering any of the first four entries parks the camera target at Y 0. Deeper rows set
        // the target to that row's own Y.
        if(_curFieldId != _lastFieldId)
        {
            if(_curFieldId < 4)
                _transPoint.y = 0.0f;
            else
                _transPoint.y = _fields[_curFieldId].GetPosition().y;
        }

        _lastDir = dir;
        _lastFieldId = _curFieldId;


        // Accept is read after navigation, so it applies to the row chosen this frame. Binding
        // rows were given OnSelectKeyBindingOption as their callback, and capture starts through
        // it.
        if (InputManager.CheckButtonDown(InputManager.Action.ACCEPT))
        {
            _fields[_curFieldId].OnSelect();
            AudioManager.instance.PlaySFX(SFX.MENU_ACCEPT);
        }
        else if(InputManager.CheckButtonDown(InputManager.Action.CANCEL))
        {
            _backCallback();
            AudioManager.instance.PlaySFX(SFX.MENU_CANCEL);
        }
    }
    private void OnCameraTransition()
    {
        // A fixed 0.2 moves the camera 20 percent of the remaining gap per frame; for example, 100
        // units away becomes 80, then 64.
        GUIHandler.CameraFgTransform.position = Vector3.Lerp(GUIHandler.CameraFgTransform.position, _transform.TransformPoint(_transPoint), _transitionCoef);
    }

    private void SetPointerPosition(float posY)
    {
        _pointerPos.y = posY;
        _pointerT.anchoredPosition = _pointerPos;
    }
    #endregion
    #region CALLBACKS
    private void OnChangeControlScheme()
    {
        _changeControlSchemeCallback();
    }
    private void OnSelectKeyBindingOption()
    {
        _isKeyBinding = true;
    }
    private void OnRemoveKeyBindingOptionText(InputManager.Action action, int optionId)
    {
        // Option ids 0 and 1 are the two keyboard/mouse slots. Any higher id means the single
        // gamepad slot, which is option 0 of the gamepad row. The action must have a row in the
        // matching map, or the dictionary lookup throws.
        if(optionId < 2)
        {
            _keyboardMouseFields[_keyboardMouseFieldsIds[action]].SetOptionText(optionId, string.Empty);
        }
        else
        {
            _gamepadFields[_gamepadFieldsIds[action]].SetOptionText(0, string.Empty);
        }
    }
    private void OnReset()
    {
        _resetCallback();
    }
    #endregion
    public void SetCallbacks(Action onBack, Action onReset, Action onChangeControlScheme, Action<InputManager.Action, int, int, Action<InputManager.Action, int>> onChangeKeyBinding)
    {
        _backCallback = onBack;
        _resetCallback = onReset;
        _changeControlSchemeCallback = onChangeControlScheme;
        _changeKeyBindingCallback = onChangeKeyBinding;
    }
    /// <summary>
    /// Rebuilds the navigation list for the scheme and shows only that scheme's container.
    /// AddKeyBindingField must have been called first, since it creates the row lists. A scheme
    /// other than the two leaves only the reset and scheme entries.
    /// </summary>
    public void SetControlScheme(ControlsSettingsManager.ControlScheme scheme, string text)
    {
        _curScheme = scheme;

        _controlSchemeField.SetOptionText(text);

        _fields.Clear();
        _fields.Add(_resetButton);
        _fields.Add(_controlSchemeField);

        switch (scheme)
        {
            case ControlsSettingsManager.ControlScheme.KEYBOARD_MOUSE:

                _kmContainer_GO.SetActive(true);
                _gpContainer_GO.SetActive(false);

                for (int i = 0; i < _keyboardMouseFields.Count; i++)
                {
                    _keyboardMouseFields[i].OnChosen(false, 0);

                    _fields.Add(_keyboardMouseFields[i]);
                }

                break;
            case ControlsSettingsManager.ControlScheme.GAMEPAD:

                _kmContainer_GO.SetActive(false);
                _gpContainer_GO.SetActive(true);

                for (int i = 0; i < _gamepadFields.Count; i++)
                {
                    _gamepadFields[i].OnChosen(false, 0);

                    _fields.Add(_gamepadFields[i]);
                }

                break;
        }
    }
    /// <summary>
    /// Ends capture and writes the new label onto the row that started it. That row is found
    /// through _curFieldId, which cannot change while capture is on.
    /// </summary>
    public void SetReboundKey(string text)
    {
        _isKeyBinding = false;

        _fields[_curFieldId].SetOptionText(text);
        _fields[_curFieldId].OnDeselect();
    }

    /// <summary>
    /// Each call appends one row per container, so call it once per action in display order. Adding
    /// the same action twice makes Dictionary.Add throw.
    /// </summary>
    public void AddKeyBindingField(InputManager.Action action, int key_1, int key_2, int key_Gamepad, bool isGamepadSupported)
    {
        if(_keyboardMouseFields == null)
            _keyboardMouseFields = new List<KeyBindingField>();

        if (_gamepadFields == null)
            _gamepadFields = new List<KeyBindingField>();

        if(_keyboardMouseFieldsIds == null)
            _keyboardMouseFieldsIds = new Dictionary<InputManager.Action, int>();

        if (_gamepadFieldsIds == null)
            _gamepadFieldsIds = new Dictionary<InputManager.Action, int>();

        // _tKeyBindingField only holds the row being built.
        _tKeyBindingField = Instantiate(_kmKeyBindingField_Prefab, _kmContainer_GO.transform).GetComponent<KeyBindingField>();
        _tKeyBindingField.Init();
        _tKeyBindingField.SetCallbacks(OnSelectKeyBindingOption);
        _tKeyBindingField.SetAction(action);
        _tKeyBindingField.SetPosition(new Vector2(0, _curKeyBindingFieldPos_Y_KM));
        _tKeyBindingField.SetActionText(action.ToString());

        // Moves the next row's slot 100 down and grows the container by the same amount. After
        // three calls the next row sits at -350 and the container is 300 taller.
        _curKeyBindingFieldPos_Y_KM -= _keyBindingFieldHeight;
        _kmContainer_T.sizeDelta += Vector2.up * _keyBindingFieldHeight;

        // A negative key means unbound and shows an empty option.
        _tKeyBindingField.SetOptionText(0, key_1 >= 0 ? ((KeyCode)key_1).ToString() : string.Empty);
        _tKeyBindingField.SetOptionText(1, key_2 >= 0 ? ((KeyCode)key_2).ToString() : string.Empty);

        _keyboardMouseFields.Add(_tKeyBindingField);
        _keyboardMouseFieldsIds.Add(action, _keyboardMouseFields.Count - 1);

        // Gamepad rows exist only for supported actions, so the gamepad list can be shorter than
        // the keyboard list and its row indices can differ.
        if (isGamepadSupported)
        {
            _tKeyBindingField = Instantiate(_gpKeyBindingField_Prefab, _gpContainer_GO.transform).GetComponent<KeyBindingField>();
            _tKeyBindingField.Init();
            _tKeyBindingField.SetCallbacks(OnSelectKeyBindingOption);
            _tKeyBindingField.SetAction(action);
            _tKeyBindingField.SetPosition(new Vector2(0, _curKeyBindingFieldPos_Y_GP));
            _tKeyBindingField.SetActionText(action.ToString());

            _curKeyBindingFieldPos_Y_GP -= _keyBindingFieldHeight;
            _gpContainer_T.sizeDelta += Vector2.up * _keyBindingFieldHeight;

            // Gamepad codes are named through InputManager.Button, not KeyCode.
            _tKeyBindingField.SetOptionText(0, key_Gamepad >= 0 ? ((InputManager.Button)key_Gamepad).ToString() : string.Empty);

            _gamepadFields.Add(_tKeyBindingField);
            _gamepadFieldsIds.Add(action, _gamepadFields.Count - 1);
        }
    }

    /// <summary>
    /// Refreshes the labels of rows already created by AddKeyBindingField, using the same
    /// formatting. isGamepadSupported must match the value used when the action was added, or the
    /// gamepad lookup throws.
    /// </summary>
    public void SetKeyBindingFieldText(InputManager.Action action, int key_1, int key_2, int key_Gamepad, bool isGamepadSupported)
    {
        _keyboardMouseFields[_keyboardMouseFieldsIds[action]].SetOptionText(0, key_1 >= 0 ? ((KeyCode)key_1).ToString() : string.Empty);
        _keyboardMouseFields[_keyboardMouseFieldsIds[action]].SetOptionText(1, key_2 >= 0 ? ((KeyCode)key_2).ToString() : string.Empty);

        if (isGamepadSupported)
        {
            _gamepadFields[_gamepadFieldsIds[action]].SetOptionText(0, key_Gamepad >= 0 ? ((InputManager.Button)key_Gamepad).ToString() : string.Empty);
        }
    }
}
