/*
 * Runs a two-entry game settings menu: a reset-save-data button and a speedrun mode field, held in
 * _menuFields in that order. Init builds the list and must precede Show, which deselects every
 * entry and picks the first. While active and unlocked, Update calls CheckControls each frame:
 * horizontal input moves between entries, vertical input changes the chosen entry's option, Accept
 * triggers the entry and Cancel returns through the settings menu callback. The reset and mode
 * actions are callbacks stored by SetCallbacks and invoked through OnDeleteSaveData_Clicked and
 * OnSpeedrunMode_Chosen.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GameSettingsPanel : Panel
{
    #region FIELDS

    #region Constant

    /// <summary>
    /// Seconds between repeated steps while a direction is held.
    /// </summary>
    private const float _controlPauseTime = 0.25f;
    private const float _defKeyBindingFieldPos_Y = -50f;
    private const float _keyBindingFieldHeight = 100f;
    private const float _transitionCoef = 0.2f;

    #endregion      // Constant ----------

    #region Serialized

    [SerializeField]
    private SettingsButton _resetSaveData_Button;
    [SerializeField]
    private SettingsField _speedrunMode_Field;
    [Space(10f)]
    [SerializeField]
    private Text _speedrunMode_Text;

    #region Controller

    [Space(10f)]
    [SerializeField]
    private RectTransform _pointer_T;

    #endregion      // Controller ----------

    #endregion      // Serialized --------

    private Action _settingsMenu_Callback;
    private Action _resetSaveData_Callback;
    private Action _speedrunMode_Callback;

    private int _curStateId, _curControlSchemeId;
    private int _lastFieldId, _curFieldId;
    /// <summary>
    /// Option index last returned by a field's OnChosen_Next or OnChosen_Previous; it is passed to
    /// OnChosen when moving onto another entry, and Show resets it to 0.
    /// </summary>
    private int _curKeyOptionId;
    private Vector3 _lastDir;
    private float _controlT;
    private Vector2 _pointerPos;

    private List<ISettings> _menuFields;

    #endregion      // FIELDS ------------

    #region MONOBEHAVIOUR METHODS

    #region Loop

    private void Update()
    {
        if (!IsActive || _isLocked) return;
        CheckControls();
    }

    #endregion      // Loop ------------

    #endregion      // MONOBEHAVIOUR METHODS ------------

    #region PUBLIC METHODS

    public override void Init()
    {
        base.Init();

        _menuFields = new List<ISettings>();
        // Insertion order sets navigation order; index 0 is the reset button.
        _menuFields.Add(_resetSaveData_Button);
        _menuFields.Add(_speedrunMode_Field);

        // Keeps the pointer's starting x, since SetPointerPosition changes only y.
        _pointerPos = _pointer_T.anchoredPosition;
    }

    public override void Show()
    {
        base.Show();

        // Set Initial Control Field
        for(int i = 0; i < _menuFields.Count; ++i)
            _menuFields[i].OnChosen(false, 0);

        // Every entry was deselected above, not just the current one, so no highlight from an
        // earlier visit survives.
        _curFieldId = 0;
        _curKeyOptionId = 0;

        // Zero makes the first CheckControls frame a repeat step, so a direction already held acts
        // at once.
        _controlT = 0f;

        _menuFields[0].OnChosen(true, 0);
        SetPointerPosition(_menuFields[0].GetPosition().y);
    }

    public void SetCallbacks(Action onSettingsMenu, Action onResetSaveData, Action onSpeedrunMode)
    {
        _settingsMenu_Callback = onSettingsMenu;
        _resetSaveData_Callback = onResetSaveData;
        _speedrunMode_Callback = onSpeedrunMode;
    }

    /// <summary>
    /// Replaces the speedrun mode label with the caller's wording.
    /// </summary>
    public void SetSpeedRunModeState(string text)
    {
        _speedrunMode_Text.text = text;
    }

    public void OnDeleteSaveData_Clicked()
    {
        // Forwards to the handler given as onResetSaveData; SetCallbacks must have run first.
        _resetSaveData_Callback();
    }
    public void OnSpeedrunMode_Chosen()
    {
        _speedrunMode_Callback();
    }

    #endregion      // PUBLIC METHODS --------

    #region PRIVATE METHODS

    private void CheckControls()
    {
        Vector3 dir = InputManager.GetAxisDirection(true);

        bool check = false;

        // At 60 fps each frame subtracts about 0.067, so a held direction repeats every 0.25 s;
        // adding 1 keeps the leftover fraction.
        _controlT -= Time.deltaTime / _controlPauseTime;
        if (_controlT <= 0f)
        {
            _controlT += 1f;
            check = true;
        }

        // A new press or a sign reversal on either axis fires at once and restarts the delay.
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
            // Horizontal wins over vertical; with two entries, right turns 0 into 1 and 1 back
            // into (1 + 1) % 2 = 0.
            if (dir.x > 0f)
            {
                _menuFields[_curFieldId].OnChosen(false, 0);
                _curFieldId = (_curFieldId + 1) % _menuFields.Count;
                // The new entry opens at the option index from the last vertical change, not at
                // its own earlier one.
                _menuFields[_curFieldId].OnChosen(true, _curKeyOptionId);
                SetPointerPosition(_menuFields[_curFieldId].GetPosition().y);
                AudioManager.instance.PlaySFX(SFX.MENU_DOWN);
            }
            else if (dir.x < 0f)
            {
                _menuFields[_curFieldId].OnChosen(false, 0);
                _curFieldId--;
                if (_curFieldId < 0) _curFieldId = _menuFields.Count - 1;
                _menuFields[_curFieldId].OnChosen(true, _curKeyOptionId);
                SetPointerPosition(_menuFields[_curFieldId].GetPosition().y);
                AudioManager.instance.PlaySFX(SFX.MENU_UP);
            }
            else if (dir.y > 0f)
            {
                // The returned index is kept so the next entry chosen opens at it.
                _curKeyOptionId = _menuFields[_curFieldId].OnChosen_Next();
                AudioManager.instance.PlaySFX(SFX.MENU_UP);
            }
            else if (dir.y < 0f)
            {
                _curKeyOptionId = _menuFields[_curFieldId].OnChosen_Previous();
                AudioManager.instance.PlaySFX(SFX.MENU_DOWN);
            }
        }

        _lastDir = dir;
        _lastFieldId = _curFieldId;

        // Else-if: on a frame with both Accept and Cancel, only Accept is handled.
        if (InputManager.CheckButtonDown(InputManager.Action.ACCEPT))
        {
            _menuFields[_curFieldId].OnSelect();
            AudioManager.instance.PlaySFX(SFX.MENU_ACCEPT);
        }
        else if (InputManager.CheckButtonDown(InputManager.Action.CANCEL))
        {
            // Cancel leaves for the settings menu through the callback set by SetCallbacks.
            _settingsMenu_Callback();
            AudioManager.instance.PlaySFX(SFX.MENU_CANCEL);
        }
    }

    private void SetPointerPosition(float posY)
    {
        _pointerPos.y = posY;
        _pointer_T.anchoredPosition = _pointerPos;
    }

    #endregion      // PRIVATE METHODS ------------
}
