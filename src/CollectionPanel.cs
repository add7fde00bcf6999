/*
 * A grid menu of collection buttons that the player moves through with the axes. Init builds an id
 * lookup over every serialized button, SetButtons locks or unlocks buttons by id, and Reset
 * selects the first button and aims the camera at the first point. While the panel is active and
 * unlocked, each frame reads axis input with auto-repeat, moves a row/column cursor that wraps at
 * both ends, repositions the cursor graphic and chooses a camera target by row. The foreground
 * camera then eases toward that target. Accept passes the selected button's character id to a
 * callback, and cancel calls the menu callback.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CollectionPanel : Panel
{
    [Serializable]
    private class CollectionRow
    {
        public CollectionButton[] Buttons;
    }

    [SerializeField]
    private CollectionRow[] _buttonRows;
    private const int _rowCount = 4;

    [SerializeField]
    private RectTransform _cursorT;

    [SerializeField]
    private RectTransform[] _camPoints;

    private System.Action _menuCallback;
    private System.Action<int> _postcardChosenCallback;

    /// <summary>
    /// Keyed by each button's CharacterId; Dictionary.Add throws on a repeated key, so ids must be
    /// unique across all rows.
    /// </summary>
    private Dictionary<int, CollectionButton> _buttons_ByIds;

    /// <summary>
    /// X is the column inside a row, and Y is the index into _buttonRows.
    /// </summary>
    private int _curCursorGrid_X;
    private int _curCursorGrid_Y;

    private int _prevCursorGrid_X;
    private int _prevCursorGrid_Y;

    private Vector3 _lastDir;

    private const float _controlPauseTime = 0.25f;
    /// <summary>
    /// Counts down from 1 toward 0 over _controlPauseTime seconds; each time it crosses 0 a held
    /// direction repeats one step.
    /// </summary>
    private float _controlT;

    private Vector3 _transPoint;
    private const float _transitionCoef = 0.2f;

    public override void Init()
    {
        base.Init();

        // Buttons are counted first so the dictionary is created with its final capacity.
        int buttonCount = 0;
        for (int i = 0; i < _buttonRows.Length; i++)
        {
            buttonCount += _buttonRows[i].Buttons.Length;
        }
        _buttons_ByIds = new Dictionary<int, CollectionButton>(buttonCount);
        for (int i = 0; i < _buttonRows.Length; i++)
        {
            for (int j = 0; j < _buttonRows[i].Buttons.Length; j++)
            {
                _buttonRows[i].Buttons[j].Init();
                _buttons_ByIds.Add(_buttonRows[i].Buttons[j].CharacterId, _buttonRows[i].Buttons[j]);
            }
        }
    }

    public override void Show()
    {
        base.Show();
    }

    private void Update()
    {
        if (IsActive && !IsLocked)
        {
            CheckControls();
            OnCameraTransition();
        }
    }

    private void CheckControls()
    {
        // fetch inputs
        Vector3 dir = InputManager.GetAxisDirection(true);
        bool hasToAct = false;

        // check timer
        _controlT -= Time.deltaTime / _controlPauseTime;
        if (_controlT <= 0f)
        {
            _controlT += 1;
            hasToAct = true;
        }

        // check navigation
        if (_lastDir.x == 0f
            && dir.x != 0f)
        {
            hasToAct = true;
            _controlT = 1f;
        }
        else
        if (_lastDir.x != 0f)
        {
            if ((_lastDir.x > 0f && dir.x < 0f) || (_lastDir.x < 0f && dir.x > 0f))
            {
                hasToAct = true;
                _controlT = 1f;
            }
        }

        if (_lastDir.y == 0f
            && dir.y != 0f)
        {
            hasToAct = true;
            _controlT = 1f;
        }
        else
        if (_lastDir.y != 0f)
        {
            if ((_lastDir.y > 0f && dir.y < 0f) || (_lastDir.y < 0f && dir.y > 0f))
            {
                hasToAct = true;
                _controlT = 1f;
            }
        }

        if (hasToAct)
        {
            _prevCursorGrid_X = _curCursorGrid_X;
            _prevCursorGrid_Y = _curCursorGrid_Y;
            // The horizontal axis changes the row (Y) and the vertical axis changes the column
            // (X). For example, with 5 rows, moving right from row 4 wraps to row 0.
            if (dir.x > 0f)
            {
                _curCursorGrid_Y = (_curCursorGrid_Y + 1) % _buttonRows.Length;
                AudioManager.instance.PlaySFX(SFX.MENU_DOWN);
            }
            else
            if (dir.x < 0f)
            {
                _curCursorGrid_Y--;
                if (_curCursorGrid_Y < 0)
                {
                    _curCursorGrid_Y = (_buttonRows.Length - 1);
                }
                AudioManager.instance.PlaySFX(SFX.MENU_UP);
            }
            // The column is clamped when the new row is shorter: at column 3, moving into a row of
            // 2 buttons gives column 1.
            int newRowLength = _buttonRows[_curCursorGrid_Y].Buttons.Length;
            if (_curCursorGrid_X > newRowLength - 1)
            {
                _curCursorGrid_X = newRowLength - 1;
            }
            if (dir.y > 0f)
            {
                _curCursorGrid_X = (_curCursorGrid_X + 1) % newRowLength;
                AudioManager.instance.PlaySFX(SFX.MENU_UP);
            }
            else
            if (dir.y < 0f)
            {
                _curCursorGrid_X--;
                if (_curCursorGrid_X < 0)
                {
                    _curCursorGrid_X = (newRowLength - 1);
                }
                AudioManager.instance.PlaySFX(SFX.MENU_DOWN);
            }
            // The previous button is cleared before the new one is chosen. The cursor sits one
            // button height below the chosen button's position.
            _buttonRows[_prevCursorGrid_Y].Buttons[_prevCursorGrid_X].SetChosen(false);
            _cursorT.anchoredPosition = _buttonRows[_curCursorGrid_Y].Buttons[_curCursorGrid_X].GetPosition() - Vector2.up * _buttonRows[_curCursorGrid_Y].Buttons[_curCursorGrid_X].Height;
            _buttonRows[_curCursorGrid_Y].Buttons[_curCursorGrid_X].SetChosen(true);

            // Rows 0–1 use camera point 0, rows 2–3 use point 1, and rows 4 and up use point 2.
            // With 5 or more rows, _camPoints needs at least three entries.
            if (_curCursorGrid_Y >= 4)
            {
                _transPoint = _camPoints[2].position;
            }
            else
            if (_curCursorGrid_Y >= 2)
            {
                _transPoint = _camPoints[1].position;
            }
            else
            {
                _transPoint = _camPoints[0].position;
            }
        }

        // The stored direction lets the next frame tell a new press or reversal apart from a held
        // direction.
        _lastDir = dir;

        // check actions
        if (InputManager.CheckButtonDown(InputManager.Action.ACCEPT))
        {
            // Both callbacks are called without a null check, so SetCallbacks must run before
            // accept or cancel can be pressed.
            _postcardChosenCallback(_buttonRows[_curCursorGrid_Y].Buttons[_curCursorGrid_X].CharacterId);
            AudioManager.instance.PlaySFX(SFX.MENU_ACCEPT);
        }
        else
        if (InputManager.CheckButtonDown(InputManager.Action.CANCEL))
        {
            _menuCallback();
            AudioManager.instance.PlaySFX(SFX.MENU_CANCEL);
        }
    }

    private void OnCameraTransition()
    {
        // Each frame covers 20% of the remaining distance. A target 100 units away is 80 units
        // away after one frame and 64 after two, so the speed depends on frame rate.
        GUIHandler.CameraFgTransform.position = Vector3.Lerp(GUIHandler.CameraFgTransform.position, _transPoint, _transitionCoef);
    }

    public void Reset()
    {
        for (int i = 0; i < _buttonRows.Length; i++)
        {
            for (int j = 0; j < _buttonRows[i].Buttons.Length; j++)
            {
                _buttonRows[i].Buttons[j].Reset();
            }
        }

        // The previous cursor fields are left as they are and are reassigned before their next use
        // in CheckControls.
        _curCursorGrid_X = 0;
        _curCursorGrid_Y = 0;

        _cursorT.anchoredPosition = _buttonRows[_curCursorGrid_Y].Buttons[_curCursorGrid_X].GetPosition() - Vector2.up * _buttonRows[_curCursorGrid_Y].Buttons[_curCursorGrid_X].Height;
        _buttonRows[_curCursorGrid_Y].Buttons[_curCursorGrid_X].SetChosen(true);

        _transPoint = _camPoints[0].position;
    }

    public void SetButtons(List<int> unlockedPostcardsIds)
    {
        for (int i = 0; i < _buttonRows.Length; i++)
        {
            for (int j = 0; j < _buttonRows[i].Buttons.Length; j++)
            {
                // Every button is locked first, then only the listed ids are unlocked. An id
                // missing from _buttons_ByIds throws KeyNotFoundException.
                _buttonRows[i].Buttons[j].SetUnlocked(false);
            }
        }
        for (int i = 0; i < unlockedPostcardsIds.Count; i++)
        {
            _buttons_ByIds[unlockedPostcardsIds[i]].SetUnlocked(true);
        }
    }

    public void SetCallbacks(Action onMenu, Action<int> onPostcardChosen)
    {
        _menuCallback = onMenu;
        _postcardChosenCallback = onPostcardChosen;
    }
}
