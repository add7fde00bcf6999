/*
 * Builds an on-screen keyboard grid from a string array, moves a highlight over it with the input
 * axis and turns input actions into callbacks. SetKeyboard lays out letter buttons ten per row in
 * rows 0 to 2 and appends the three serialized control buttons as row 3. SetCallbacks and
 * SetKeyboard must both run before Show or any input, because neither the callbacks nor _buttons
 * are null-checked. Show puts the highlight on the first key, and each frame Update calls
 * CheckControls, which steps the highlight with auto-repeat and hands action presses to a callback
 * or to the highlighted button.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class KeyboardPanel : Panel
{
    [SerializeField]
    GameObject
        _keyLetter_Prefab;
    [SerializeField]
    RectTransform
        _buttonContainer_T;
    [SerializeField]
    SettingsButton
        _button_Caps, _button_Backspace, _button_Accept;

    /// <summary>
    /// Key spacing in UI units: each letter sits 100 to the right of the one before it, and each
    /// new row sits 100 lower.
    /// </summary>
    const float         _letterButton_Width = 100f,
                        _letterButton_Height = 100f;
    /// <summary>
    /// Four rows of at most ten keys. Navigation treats row 3 as the control row holding exactly
    /// three buttons, which holds when SetKeyboard gets at most 30 letters.
    /// </summary>
    const int           _keyCount_Row = 4,
                        _letterCount_Column = 10;
    const float         _controlPauseTime = 0.25f;

    /// <summary>
    /// Indexed [row][column]. Rows can differ in length, so column moves clamp or wrap per row.
    /// </summary>
    List<SettingsButton>[]  _buttons;
    System.Action           _capsCallback,
                            _symbolsCallback,
                            _acceptCallback,
                            _cancelCallback,
                            _backspaceCallback,
                            _closeCallback;
    System.Action<int>      _letterCallback;
    int                     _curRowId,
                            _curColumnId;
    Vector3                 _lastDir;
    /// <summary>
    /// Repeat timer that counts from 1 down to 0; a step fires each time it runs out.
    /// </summary>
    float                   _controlT;
    /// <summary>
    /// Saved when the highlight enters the control row, so leaving that row can return to the same
    /// letter column.
    /// </summary>
    int                     _lastRowId,
                            _lastColumnId;
    bool                    _isSkippingFrame;


    public override void Show()
    {
        base.Show();
        for (int i = 0; i < _buttons.Length; i++)
        {
            for (int j = 0; j < _buttons[i].Count; j++)
            {
                _buttons[i][j].SetState(false);
            }
        }
        _controlT = 0f;
        _curRowId = 0;
        _curColumnId = 0;
        _buttons[_curRowId][_curColumnId].SetState(true);
        // Makes the first Update after Show return before reading input, so a button-down reported
        // in that frame is not taken as a key press.
        _isSkippingFrame = true;
    }

    void Update()
    {
        if (IsActive && !_isLocked)
        {
            if (_isSkippingFrame)
            {
                _isSkippingFrame = false;
                return;
            }
            CheckControls();
        }
    }

    void CheckControls()
    {
        Vector3 dir = InputManager.GetAxisDirection(true);
        bool step = false;
        // At 60 frames per second the timer drops by about 0.067 per frame and runs out after 15
        // frames, which is 0.25 s. Adding 1 instead of resetting keeps the leftover, so the repeat
        // rate stays steady.
        _controlT -= Time.deltaTime / _controlPauseTime;
        if (_controlT <= 0f) { _controlT++; step = true; }

        // A direction that starts from rest or flips sign steps at once and restarts the timer, so
        // a tap moves one key and the next repeat comes a full pause later. The y check below
        // works the same way.
        if (_lastDir.x == 0f && dir.x != 0f) { step = true; _controlT = 1f; }
        else if (_lastDir.x != 0f) { if (((_lastDir.x > 0f && dir.x < 0f) || (_lastDir.x < 0f && dir.x > 0f))) { step = true; _controlT = 1f; } }

        if (_lastDir.y == 0f && dir.y != 0f) { step = true; _controlT = 1f; }
        else if (_lastDir.y != 0f) { if (((_lastDir.y > 0f && dir.y < 0f) || (_lastDir.y < 0f && dir.y > 0f))) { step = true; _controlT = 1f; } }

        if (step)
        {
            // x input changes the row and takes precedence over y. Positive x goes to the next
            // row, wrapping 3 to 0.
            if (dir.x > 0f)
            {
                _lastRowId = _curRowId;
                _buttons[_curRowId][_curColumnId].SetState(false);
                _curRowId = (_curRowId + 1) % _buttons.Length;
                // Entering the control row maps the letter column to the control below its span:
                // columns 0–2 go to caps (0), 3–6 to backspace (1) and 7–9 to accept (2). The
                // letter column is saved first.
                if (_curRowId == 3)
                {
                    _lastColumnId = _curColumnId;
                    if (_curColumnId >= 0 && _curColumnId < 3)
                        _curColumnId = 0;
                    else if (_curColumnId >= 3 && _curColumnId < 7)
                        _curColumnId = 1;
                    else if (_curColumnId >= 7 && _curColumnId < _letterCount_Column)
                        _curColumnId = 2;
                }
                else if (_lastRowId == 3)
                {
                    // If the player moved to another control since entering, the highlight goes to
                    // a column under that control (caps 1, backspace 4, accept 8); otherwise the
                    // saved column comes back. Example: entering from column 5 lands on backspace,
                    // and leaving right away returns to column 5. Moving to accept first leads to
                    // column 8 instead.
                    if ((_lastColumnId >= 0 && _lastColumnId < 3 && _curColumnId != 0)
                        || (_lastColumnId >= 3 && _lastColumnId < 7 && _curColumnId != 1)
                        || (_lastColumnId >= 7 && _lastColumnId < _letterCount_Column && _curColumnId != 2))
                    {
                        if (_curColumnId == 0) _curColumnId = 1;
                        else if (_curColumnId == 1) _curColumnId = 4;
                        else if (_curColumnId == 2) _curColumnId = 8;
                    }
                    else
                        _curColumnId = _lastColumnId;
                }
                // Clamps for a short letter row: with 26 letters, row 2 holds six keys, so column
                // 8 becomes 5.
                if (_curColumnId >= _buttons[_curRowId].Count) _curColumnId = _buttons[_curRowId].Count - 1;
                _buttons[_curRowId][_curColumnId].SetState(true);
            }
            else if (dir.x < 0f)
            {
                _lastRowId = _curRowId;
                _buttons[_curRowId][_curColumnId].SetState(false);
                // Mirror of the positive-x branch, stepping to the previous row and wrapping 0 to
                // 3.
                _curRowId--;
                if (_curRowId < 0) _curRowId = _buttons.Length - 1;
                if (_curRowId == 3)
                {
                    _lastColumnId = _curColumnId;
                    if (_curColumnId >= 0 && _curColumnId < 3)
                        _curColumnId = 0;
                    else if (_curColumnId >= 3 && _curColumnId < 7)
                        _curColumnId = 1;
                    else if (_curColumnId >= 7 && _curColumnId < _letterCount_Column)
                        _curColumnId = 2;
                }
                else if (_lastRowId == 3)
                {
                    if ((_lastColumnId >= 0 && _lastColumnId < 3 && _curColumnId != 0)
                        || (_lastColumnId >= 3 && _lastColumnId < 7 && _curColumnId != 1)
                        || (_lastColumnId >= 7 && _lastColumnId < _letterCount_Column && _curColumnId != 2))
                    {
                        if (_curColumnId == 0) _curColumnId = 1;
                        else if (_curColumnId == 1) _curColumnId = 4;
                        else if (_curColumnId == 2) _curColumnId = 8;
                    }
                    else
                        _curColumnId = _lastColumnId;
                }
                if (_curColumnId >= _buttons[_curRowId].Count) _curColumnId = _buttons[_curRowId].Count - 1;
                _buttons[_curRowId][_curColumnId].SetState(true);
            }
            else if (dir.y > 0f)
            {
                _buttons[_curRowId][_curColumnId].SetState(false);
                // y input wraps within the current row's own length, so on the control row it
                // cycles through the three controls.
                _curColumnId = (_curColumnId + 1) % _buttons[_curRowId].Count;
                _buttons[_curRowId][_curColumnId].SetState(true);
            }
            else if (dir.y < 0f)
            {
                _buttons[_curRowId][_curColumnId].SetState(false);
                _curColumnId--;
                if (_curColumnId < 0) _curColumnId = _buttons[_curRowId].Count - 1;
                _buttons[_curRowId][_curColumnId].SetState(true);
            }
        }
        _lastDir = dir;

        // Only one action is handled per frame, checked in this order. Accept goes to the
        // highlighted button; letter keys were given OnLetter_Pressed in SetKeyboard.
        if (InputManager.CheckButtonDown(InputManager.Action.CAPS))
        {
            _capsCallback();
        }
        else if (InputManager.CheckButtonDown(InputManager.Action.BACKSPACE))
        {
            _backspaceCallback();
        }
        else if (InputManager.CheckButtonDown(InputManager.Action.ACCEPT))
        {
            _buttons[_curRowId][_curColumnId].OnSelect();
        }
        else if (InputManager.CheckButtonDown(InputManager.Action.CANCEL))
            _cancelCallback();
        else if (InputManager.CheckButtonDown(InputManager.Action.KEYBOARD))
            _closeCallback();
    }

    void OnLetter_Pressed()
    {
        // Reports the id of the highlighted key, not of whichever button made the call. The id is
        // the key's index in the array passed to SetKeyboard.
        _letterCallback(_buttons[_curRowId][_curColumnId].GetId());
    }

    void DestroyButtons()
    {
        // Stops before the last row, so the serialized control buttons there are kept for the next
        // SetKeyboard.
        for (int i = 0; i < _buttons.Length - 1; i++)
        {
            for (int j = 0; j < _buttons[i].Count; j++)
            {
                _buttons[i][j].DestroyNow();
            }
        }
        _buttons = null;
    }

    public void OnCaps_Pressed()
    {
        _capsCallback();
    }

    public void OnAccept_Pressed()
    {
        _acceptCallback();
    }

    public void OnBackspace_Pressed()
    {
        _backspaceCallback();
    }

    public void SetCallbacks(System.Action onCaps, System.Action onAccept, System.Action onCancel, System.Action<int> onLetter, System.Action onBackspace, System.Action onClose)
    {
        _capsCallback = onCaps;
        _acceptCallback = onAccept;
        _cancelCallback = onCancel;
        _letterCallback = onLetter;
        _backspaceCallback = onBackspace;
        _closeCallback = onClose;
    }

    public void SetKeyboard(string[] letters)
    {
        if (_buttons != null)
            DestroyButtons();
        _buttons = new List<SettingsButton>[_keyCount_Row];
        GameObject go;
        SettingsButton button;
        for (int i = 0; i < _buttons.Length; i++)
        {
            _buttons[i] = new List<SettingsButton>(_letterCount_Column);
        }
        int y = 0;
        int x = 0;
        float xOffset = 0f;
        float yOffset = 0f;
        // Lays letters out left to right, ten per row. Example: letter 12 goes to row 1, column 2,
        // at offset (200, -100).
        for (int i = 0; i < letters.Length; i++)
        {
            go = Instantiate(_keyLetter_Prefab, _buttonContainer_T);
            button = go.GetComponent<SettingsButton>();
            button.SetId(i);
            button.SetText(letters[i]);
            button.SetCallbacks(OnLetter_Pressed);
            button.SetPosition(new Vector2(xOffset, yOffset));
            _buttons[y].Add(button);

            x++;
            xOffset += _letterButton_Width;
            if (x >= _letterCount_Column)
            {
                xOffset = 0f;
                yOffset -= _letterButton_Height;
                x = 0;
                y++;
            }
        }

        // The order here sets the column indices (caps 0, backspace 1, accept 2) that the
        // control-row mapping in CheckControls relies on.
        _buttons[3].Add(_button_Caps);
        _buttons[3].Add(_button_Backspace);
        _buttons[3].Add(_button_Accept);

        go = null;
        button = null;
    }
}
