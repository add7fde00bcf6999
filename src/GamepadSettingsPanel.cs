/*
 * Drives the gamepad settings menu, whose rows are serialized components implementing ISettings.
 * Init casts them into _fields and maps each row's type id to its index, so SetOptionText can
 * update a row by type while SetCurrentOptionText updates the chosen row. While active and
 * unlocked, Update runs CheckControls: horizontal input moves the pointer between rows, vertical
 * input calls the row's next or previous handler, Accept calls its OnSelect and Cancel invokes the
 * back callback. The On...Changed and OnReset methods forward to callbacks stored by SetCallbacks,
 * which must run before any of them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GamepadSettingsPanel : Panel
{
    #region FIELDS

    #region Constant

    /// <summary>
    /// Seconds between repeats while a direction is held.
    /// </summary>
    private const float _controlPauseTime = 0.25f;
    private const float _transitionCoef = 0.2f;

    #endregion      // Constant ----------

    #region Serialized

    [SerializeField]
    private MonoBehaviour[] _settingsFields;
    [Space(10f)]
    [SerializeField]
    private RectTransform _pointerT;

    #endregion      // Serialized --------

    #region Callbacks

    private Action _backCallback;
    private Action<bool> _setLookSensitivityCallback;
    private Action _lookInvertYCallback;
    private Action _lookInvertXCallback;
    private Action _moveInvertYCallback;
    private Action _moveInvertXCallback;
    private Action _resetCallback;

    #endregion      // Callbacks ----------

    private ISettings[] _fields;
    /// <summary>
    /// Maps a field type to its index in _fields; filled once by Init.
    /// </summary>
    private Dictionary<ControlsSettingsManager.GamepadFieldTypes, int> _fieldsIds;
    private int _curFieldId, _lastFieldId;
    private Vector3 _lastDir;
    private float _controlT;
    private Vector2 _pointerPos;

    private Vector3 _transPoint;

    #endregion      // FIELDS ------------

    #region PUBLIC METHODS

    public override void Init()
    {
        base.Init();

        _fields = new ISettings[_settingsFields.Length];
        _fieldsIds = new Dictionary<ControlsSettingsManager.GamepadFieldTypes, int>(_settingsFields.Length);
        for (int i = 0; i < _fields.Length; ++i)
        {
            _fields[i] = (ISettings)_settingsFields[i];
            // A component lacking ISettings makes the cast throw InvalidCastException, and two
            // rows with the same type id make Add throw ArgumentException; storing i keeps type
            // lookups on the same row navigation uses.
            _fieldsIds.Add((ControlsSettingsManager.GamepadFieldTypes)_fields[i].GetTypeId(), i);
        }

        // Keeps the pointer's starting x, since SetPointerPosition changes only y.
        _pointerPos = _pointerT.anchoredPosition;
    }

    public override void Show()
    {
        base.Show();

        // Set Initial Control Field
        _fields[_curFieldId].OnChosen(false, 0);
        // The row left chosen from the last visit is deselected just above; selection restarts at
        // row 0, which needs at least one row.
        _curFieldId = 0;

        // Zero makes the first CheckControls frame act on a direction already held.
        _controlT = 0f;

        _fields[_curFieldId].OnChosen(true, 0);
        SetPointerPosition(_fields[_curFieldId].GetPosition().y);
    }

    public void OnBackClicked()
    {
        // Each of these handlers forwards to a callback stored by SetCallbacks.
        _backCallback();
    }
    public void OnLookSensitivityChanged(bool isNext)
    {
        _setLookSensitivityCallback(isNext);
    }
    public void OnLookInvertYChanged(bool isNext)
    {
        _lookInvertYCallback();
    }
    public void OnLookInvertXChanged(bool isNext)
    {
        _lookInvertXCallback();
    }
    public void OnMoveInvertYChanged(bool isNext)
    {
        _moveInvertYCallback();
    }
    public void OnMoveInvertXChanged(bool isNext)
    {
        _moveInvertXCallback();
    }
    public void OnReset()
    {
        _resetCallback();
    }

    public void SetCallbacks(Action onBack, Action<bool> onSetLookSensitivity, Action onLookInvertY,
        Action onLookInvertX, Action onMoveInvertY, Action onMoveInvertX, Action onReset)
    {
        _backCallback = onBack;
        _setLookSensitivityCallback = onSetLookSensitivity;
        _lookInvertYCallback = onLookInvertY;
        _lookInvertXCallback = onLookInvertX;
        _moveInvertYCallback = onMoveInvertY;
        _moveInvertXCallback = onMoveInvertX;
        _resetCallback = onReset;
    }

    /// <summary>
    /// Acts on whichever row is chosen now, so it fits a change made through that row.
    /// </summary>
    public void SetCurrentOptionText(string text)
    {
        _fields[_curFieldId].SetOptionText(text);
    }
    /// <summary>
    /// Also sizes the row's background bar from value, alongside the text.
    /// </summary>
    public void SetCurrentOptionText(string text, float value)
    {
        _fields[_curFieldId].SetOptionText(text);
        _fields[_curFieldId].SetBgBarSize(value);
    }
    public void SetOptionText(ControlsSettingsManager.GamepadFieldTypes type, string text)
    {
        // Finds the row by type through _fieldsIds; a type with no row throws
        // KeyNotFoundException.
        _fields[_fieldsIds[type]].SetOptionText(text);
    }
    public void SetOptionText(ControlsSettingsManager.GamepadFieldTypes type, string text, float value)
    {
        _fields[_fieldsIds[type]].SetOptionText(text);
        _fields[_fieldsIds[type]].SetBgBarSize(value);
    }

    #endregion      // PUBLIC METHODS ------------

    #region PRIVATE METHODS

    private void Update()
    {
        if (!IsActive || _isLocked) return;
        CheckControls();
    }

    private void CheckControls()
    {
        Vector3 dir = InputManager.GetAxisDirection(true);

        bool check = false;

        // At 60 fps each frame subtracts about 0.067, so a held direction repeats every 15 frames
        // (0.25 s); adding 1 keeps the leftover fraction so repeats don't drift.
        _controlT -= Time.deltaTime / _controlPauseTime;
        if (_controlT <= 0f)
        {
            _controlT++;
            check = true;
        }

        // A fresh press or a reversal on either axis fires immediately and restarts the delay.
        if (_lastDir.x == 0f && dir.x != 0f)
        {
            check = true;
            _controlT = 1f;
        }
        else if (_lastDir.x != 0f)
        {
            if (_lastDir.x > 0f && dir.x < 0f ||
               _lastDir.x < 0f && dir.x > 0f)
            {
                check = true;
                _controlT = 1f;
            }
        }

        if (_lastDir.y == 0f && dir.y != 0f)
        {
            check = true;
            _controlT = 1f;
        }
        else if (_lastDir.y != 0f)
        {
            if (_lastDir.y > 0f && dir.y < 0f ||
               _lastDir.y < 0f && dir.y > 0f)
            {
                check = true;
                _controlT = 1f;
            }
        }

        if (check)
        {
            // Horizontal is tested first; right wraps, e.g. with 6 rows index 5 becomes (5 + 1) %
            // 6 = 0.
            if (dir.x > 0f)
            {
                _fields[_curFieldId].OnChosen(false, 0);
                _curFieldId = (_curFieldId + 1) % _fields.Length;
                _fields[_curFieldId].OnChosen(true, 0);
                SetPointerPosition(_fields[_curFieldId].GetPosition().y);
                AudioManager.instance.PlaySFX(SFX.MENU_DOWN);
            }
            else if (dir.x < 0f)
            {
                _fields[_curFieldId].OnChosen(false, 0);
                _curFieldId--;
                // Left from row 0 wraps to the last row.
                if (_curFieldId < 0) _curFieldId = _fields.Length - 1;
                _fields[_curFieldId].OnChosen(true, 0);
                SetPointerPosition(_fields[_curFieldId].GetPosition().y);
                AudioManager.instance.PlaySFX(SFX.MENU_UP);
            }
            else if (dir.y > 0f)
            {
                // The row decides what next and previous do for its own setting.
                _fields[_curFieldId].OnChosen_Next();
                AudioManager.instance.PlaySFX(SFX.MENU_UP);
            }
            else if (dir.y < 0f)
            {
                _fields[_curFieldId].OnChosen_Previous();
                AudioManager.instance.PlaySFX(SFX.MENU_DOWN);
            }
        }

        // Kept for next frame's press and reversal tests.
        _lastDir = dir;
        _lastFieldId = _curFieldId;

        // Else-if: when Accept and Cancel arrive in the same frame, only Accept is handled.
        if (InputManager.CheckButtonDown(InputManager.Action.ACCEPT))
        {
            _fields[_curFieldId].OnSelect();
            AudioManager.instance.PlaySFX(SFX.MENU_ACCEPT);
        }
        else if (InputManager.CheckButtonDown(InputManager.Action.CANCEL))
        {
            _backCallback();
            AudioManager.instance.PlaySFX(SFX.MENU_CANCEL);
        }
    }

    private void SetPointerPosition(float posY)
    {
        // Only y changes; x keeps the value read in Init.
        _pointerPos.y = posY;
        _pointerT.anchoredPosition = _pointerPos;
    }

    #endregion      // PRIVATE METHODS ------------
}
