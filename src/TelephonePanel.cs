using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A phone keypad of NumberButtons in a 3-column by 4-row grid, moved by a cursor and pressed with
/// the action button. On Show, each element in _showElements flips from 90 degrees about x to flat,
/// one after another. CheckControls moves at once on a new press or reversal and repeats every 0.25
/// seconds while held. Pressing reports a digit or triggers call or cancel by button id. Reset must
/// run before navigation, because it sets the cursor and highlight; SetCallbacks must run before
/// any press.
/// </summary>
public class TelephonePanel : Panel {

    /// <summary>
    /// Button ids below 10 are digits; these two ids mark the call and cancel buttons.
    /// </summary>
    private const int _callButtonId = 100;
    private const int _cancelButtonId = 200;
    private const int _columnCount = 3;
    private const int _rowCount = 4;
    private const float _controlPauseTime = 0.25f;
    private const float _transitionCoef = 0.2f;
    private const float _cursorDistance = 0f;

    private const float _showTime = 0.5f;
    private const float _showDelayPercent = 0.1f;

    [SerializeField]
    private Text _numberText;
    [SerializeField]
    private NumberButton[] _buttons;

    [SerializeField]
    private RectTransform _cursor_T;

    [SerializeField]
    private AnimationCurve _showCurve;
    [SerializeField]
    private RectTransform[] _showElements;

    /// <summary>
    /// Flip progress for each element; it starts negative so later elements wait before turning.
    /// </summary>
    private float[] _showTs;

    private int _curCursorGrid_X;
    private int _curCursorGrid_Y;
    private int _curCursorButtonId;

    private Vector3 _lastDir;
    private float _controlT;

    private Action<int> _numberPressed_Callback;
    private Action _call_Callback;
    private Action _cancel_Callback;

    private bool _isShowing;

    private void Update() {
        // While locked, neither the flip animation nor input advances.
        if (IsActive && (!IsLocked)) {
            if (_isShowing) {
                OnShow();
            }
            CheckControls();
        }
    }

    public override void Init() {
        base.Init();

        for (int a = 0; a < _buttons.Length; a++) {
            _buttons[a].Init();
        }

        _showTs = new float[_showElements.Length];
    }

    public override void Show() {
        base.Show();

        for (int a = 0; a < _showElements.Length; a++) {
            // Example: element 3 starts at -0.3; progress grows by 2 per second, so it waits 0.15
            // seconds before turning.
            _showTs[a] = -_showDelayPercent * a;
            _showElements[a].localEulerAngles = 90f * Vector3.right;
        }

        _isShowing = true;
    }

    public override void Hide() {
        base.Hide();

        // Clears the highlight so it does not persist when the panel is shown again.
        _buttons[_curCursorButtonId].SetChosen(false);
    }

    private void OnShow() {
        for (int a = 0; a < _showTs.Length; a++) {
            _showTs[a] += Time.deltaTime / _showTime;

            if (_showTs[a] >= 1f) {
                _showTs[a] = 1f;
            }

            _showElements[a].localEulerAngles = Mathf.Lerp(90f, 0f, _showCurve.Evaluate(_showTs[a])) * Vector3.right;
        }

        // The last element starts latest and all advance at the same rate, so when it is done the
        // rest are too; at least one element is needed.
        if (_showTs[_showTs.Length - 1] >= 1f) {
            _isShowing = false;
        }
    }

    private void CheckControls() {
        Vector3 dir = InputManager.GetAxisDirection();

        bool isChanged = false;

        // The repeat timer drops by 1 every 0.25 seconds; each time it crosses zero it gains 1 and
        // flags a step, giving four steps per second while held. With no direction held, the step
        // still fires but the index stays the same and the cursor is placed on the same button
        // again.
        _controlT -= Time.deltaTime / _controlPauseTime;

        if (_controlT <= 0f) {
            _controlT += 1f;
            isChanged = true;
        }

        // A fresh press or a reversal on an axis moves at once and restarts the timer at 1, so the
        // first repeat comes a full 0.25 seconds later.
        if (_lastDir.x == 0f && dir.x != 0f) {
            isChanged = true;
            _controlT = 1f;
        } else if (_lastDir.x != 0f) {
            if ((_lastDir.x > 0f && dir.x < 0f) || (_lastDir.x < 0f && dir.x > 0f)) {
                isChanged = true;
                _controlT = 1f;
            }
        }

        if (_lastDir.y == 0f && dir.y != 0f) {
            isChanged = true;
            _controlT = 1f;
        } else if (_lastDir.y != 0f) {
            if ((_lastDir.y > 0f && dir.y < 0f) || (_lastDir.y < 0f && dir.y > 0f)) {
                isChanged = true;
                _controlT = 1f;
            }
        }

        if (isChanged) {
            // Horizontal input changes the row index and vertical input the column index.
            if (dir.x > 0f) {
                // Wraps around: row 3 plus 1 gives 0, and decreasing from 0 below sets row 3.
                _curCursorGrid_Y = (_curCursorGrid_Y + 1) % _rowCount;

                AudioManager.instance.PlaySFX(SFX.MENU_DOWN);
            } else if (dir.x < 0f) {
                _curCursorGrid_Y--;

                if (_curCursorGrid_Y < 0) {
                    _curCursorGrid_Y = _rowCount - 1;
                }

                AudioManager.instance.PlaySFX(SFX.MENU_UP);
            }

            if (dir.y > 0f) {
                _curCursorGrid_X = (_curCursorGrid_X + 1) % _columnCount;

                AudioManager.instance.PlaySFX(SFX.MENU_UP);
            } else if (dir.y < 0f) {
                _curCursorGrid_X--;

                if (_curCursorGrid_X < 0) {
                    _curCursorGrid_X = _columnCount - 1;
                }

                AudioManager.instance.PlaySFX(SFX.MENU_DOWN);
            }

            _buttons[_curCursorButtonId].SetChosen(false);
            // Index is row × 3 + column, so _buttons must hold at least 12 entries in row order.
            // Example: row 2, column 1 gives index 7.
            _curCursorButtonId = _curCursorGrid_Y * _columnCount + _curCursorGrid_X;
            // The cursor sits half a button height below the button's position.
            _cursor_T.anchoredPosition = _buttons[_curCursorButtonId].GetPosition() - Vector2.up * (_buttons[_curCursorButtonId].Height * 0.5f);
            _buttons[_curCursorButtonId].SetChosen(true);
        }

        // Saved after use, so the next frame compares against this frame's input.
        _lastDir = dir;

        if (InputManager.CheckButtonDown(InputManager.Action.ACTION)) {
            // Any id that matches none of the three cases does nothing, but the accept sound still
            // plays.
            if (_buttons[_curCursorButtonId].Id < 10) {
                _numberPressed_Callback(_buttons[_curCursorButtonId].Id);
            } else if (_buttons[_curCursorButtonId].Id == _callButtonId) {
                _call_Callback();
            } else if (_buttons[_curCursorButtonId].Id == _cancelButtonId) {
                _cancel_Callback();
            }

            AudioManager.instance.PlaySFX(SFX.MENU_ACCEPT);
        }
    }

    public void SetCallbacks(Action<int> onNumberPressed, Action onCall, Action onCancel) {
        _numberPressed_Callback = onNumberPressed;
        _call_Callback = onCall;
        _cancel_Callback = onCancel;
    }

    public void SetNumber(string number) {
        _numberText.text = number;
    }

    public void Reset() {
        for (int a = 0; a < _buttons.Length; a++) {
            _buttons[a].Reset();
        }

        // Starts at column 1, row 1, which is index 4.
        _curCursorGrid_X = 1;
        _curCursorGrid_Y = 1;
        _curCursorButtonId = (_curCursorGrid_Y * _columnCount) + _curCursorGrid_X;
        _cursor_T.anchoredPosition = _buttons[_curCursorButtonId].GetPosition() - Vector2.up * (_buttons[_curCursorButtonId].Height * 0.5f);
        _buttons[_curCursorButtonId].SetChosen(true);
    }
}
