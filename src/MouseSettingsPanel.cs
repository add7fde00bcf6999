/*
 * Runs a four-entry mouse settings menu: sensitivity, invert Y, invert X and reset. On each
 * active, unlocked frame, CheckControls reads the axis and applies hold-to-repeat timing.
 * Horizontal input moves the highlight and pointer along a wrapping cycle, and vertical input
 * becomes calls to the handlers given to SetCallbacks. The owner reports results back through
 * SetMouseSensitivityText and the invert text setters. Init must come first because it creates the
 * label builder and records the pointer's resting position.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Text;

public class MouseSettingsPanel : Panel
{
    /// <summary>
    /// Hold-to-repeat interval in seconds used by the timer in CheckControls.
    /// </summary>
    private const float _controlPauseTime = 0.25f;

    [SerializeField]
    private Text _mouseSensitivityText = null;
    [SerializeField]
    private Text _invertYText = null;
    [SerializeField]
    private Text _invertXText = null;
    [Space(10)]
    [SerializeField]
    private SettingsField _mouseSensitivityField = null;
    [SerializeField]
    private SettingsField _invertYField = null;
    [SerializeField]
    private SettingsField _invertXField = null;
    [SerializeField]
    private PauseMenuButton _resetButton = null;
    [Space(10)]
    [SerializeField]
    private RectTransform _pointerT = null;

    private Action _backCallback;
    private Action _nextMouseSensitivityCallback;
    private Action _prevMouseSensitivityCallback;
    private Action _invertYCallback;
    private Action _invertXCallback;
    private Action _resetCallback;

    private StringBuilder _builder;

    /// <summary>
    /// Highlighted entry as an int. Several moves use ++ and -- on it, so it relies on the States
    /// values running 0 to 3 in menu order.
    /// </summary>
    private int _curStateId;
    private Vector3 _lastDir;
    /// <summary>
    /// Repeat timer in units of _controlPauseTime; a move is allowed when it reaches zero.
    /// </summary>
    private float _controlT;

    private Vector2 _pointerPos;

    #region DEFAULT
    public override void Init()
    {
        base.Init();

        _builder = new StringBuilder(10);

        _pointerPos = _pointerT.anchoredPosition;
    }

    public override void Show()
    {
        base.Show();

        // Show resets the highlight to the sensitivity entry and clears the others.
        _curStateId = (int)States.MOUSE_SENSITIVITY;
        _controlT = 0.0f;

        _mouseSensitivityField.SetState(true);
        _invertYField.SetState(false);
        _invertXField.SetState(false);
        _resetButton.SetState(false);

        SetPointerPosition(_mouseSensitivityField.GetPosition().y);
    }
    #endregion
    #region CONTROLS
    private void Update()
    {
        if (IsActive && !_isLocked)
            CheckControls();
    }
    private void CheckControls()
    {
        Vector3 dir = InputManager.GetAxisDirection();
        bool canDir = false;

        // At 30 fps (deltaTime 0.0333) each frame removes about 0.1333, so a held direction acts
        // roughly every 7 or 8 frames. Adding 1 keeps the remainder, which causes the alternation.
        _controlT -= Time.deltaTime / _controlPauseTime;
        if (_controlT <= 0)
        {
            _controlT += 1.0f;
            canDir = true;
        }

        // A fresh press or reversal on either axis acts at once and restarts the timer at 1.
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

        switch ((States)_curStateId)
        {
            case States.MOUSE_SENSITIVITY:

                if(canDir)
                {
                    //Change Option
                    if (dir.x > 0)
                    {
                        _mouseSensitivityField.SetState(false);
                        // Steps forward by incrementing, which lands on INVERT_MOUSE_Y because the
                        // enum values are consecutive.
                        _curStateId++;
                        _invertYField.SetState(true);
                        SetPointerPosition(_invertYField.GetPosition().y);
                        AudioManager.instance.PlaySFX(SFX.MENU_DOWN);
                    }
                    else if(dir.x < 0)
                    {
                        _mouseSensitivityField.SetState(false);
                        // Left from the first entry wraps to reset.
                        _curStateId = (int)States.RESET;
                        _resetButton.SetState(true);
                        SetPointerPosition(_resetButton.GetPosition().y);
                        AudioManager.instance.PlaySFX(SFX.MENU_UP);
                    }

                    //Update Text
                    else if(dir.y > 0)
                    {
                        // Up and down call separate next and previous handlers here, while on the
                        // invert entries both directions call the same toggle.
                        _nextMouseSensitivityCallback();
                        AudioManager.instance.PlaySFX(SFX.MENU_UP);
                    }
                    else if(dir.y < 0)
                    {
                        _prevMouseSensitivityCallback();
                        AudioManager.instance.PlaySFX(SFX.MENU_DOWN);
                    }
                }
                
                break;
            case States.INVERT_MOUSE_Y:

                if (canDir)
                {
                    //Change Option
                    if (dir.x > 0)
                    {
                        _invertYField.SetState(false);
                        _curStateId++;
                        _invertXField.SetState(true);
                        SetPointerPosition(_invertXField.GetPosition().y);
                        AudioManager.instance.PlaySFX(SFX.MENU_DOWN);
                    }
                    else if (dir.x < 0)
                    {
                        _invertYField.SetState(false);
                        _curStateId--;
                        _mouseSensitivityField.SetState(true);
                        SetPointerPosition(_mouseSensitivityField.GetPosition().y);
                        AudioManager.instance.PlaySFX(SFX.MENU_UP);
                    }

                    //Update Text
                    else if (dir.y > 0)
                    {
                        _invertYCallback();
                        AudioManager.instance.PlaySFX(SFX.MENU_UP);
                    }
                    else if (dir.y < 0)
                    {
                        _invertYCallback();
                        AudioManager.instance.PlaySFX(SFX.MENU_DOWN);
                    }
                }
                
                break;
            case States.INVERT_MOUSE_X:

                if (canDir)
                {
                    //Change Option
                    if (dir.x > 0)
                    {
                        _invertXField.SetState(false);
                        _curStateId++;
                        _resetButton.SetState(true);
                        SetPointerPosition(_resetButton.GetPosition().y);
                        AudioManager.instance.PlaySFX(SFX.MENU_DOWN);
                    }
                    else if (dir.x < 0)
                    {
                        _invertXField.SetState(false);
                        _curStateId--;
                        _invertYField.SetState(true);
                        SetPointerPosition(_invertYField.GetPosition().y);
                        AudioManager.instance.PlaySFX(SFX.MENU_UP);
                    }

                    //Update Text
                    else if (dir.y > 0)
                    {
                        _invertXCallback();
                        AudioManager.instance.PlaySFX(SFX.MENU_UP);
                    }
                    else if (dir.y < 0)
                    {
                        _invertXCallback();
                        AudioManager.instance.PlaySFX(SFX.MENU_DOWN);
                    }
                }
                
                break;
            // Reset reacts only to horizontal moves; vertical input is ignored here.
            case States.RESET:

                if (canDir)
                {
                    //Change Option
                    if (dir.x > 0)
                    {
                        _resetButton.SetState(false);
                        // Right from reset wraps back to the first entry.
                        _curStateId = (int)States.MOUSE_SENSITIVITY;
                        _mouseSensitivityField.SetState(true);
                        SetPointerPosition(_mouseSensitivityField.GetPosition().y);
                        AudioManager.instance.PlaySFX(SFX.MENU_DOWN);
                    }
                    else if (dir.x < 0)
                    {
                        _resetButton.SetState(false);
                        _curStateId--;
                        _invertXField.SetState(true);
                        SetPointerPosition(_invertXField.GetPosition().y);
                        AudioManager.instance.PlaySFX(SFX.MENU_UP);
                    }
                }

                break;
        }

        _lastDir = dir;

        // Accept only triggers the reset handler; the setting entries react to vertical input
        // instead.
        if(InputManager.CheckButtonDown(InputManager.Action.ACCEPT))
        {
            switch((States)_curStateId)
            {
                case States.RESET:

                    _resetCallback();
                    AudioManager.instance.PlaySFX(SFX.MENU_ACCEPT);

                    break;
            }
        }
        else if(InputManager.CheckButtonDown(InputManager.Action.CANCEL))
        {
            _backCallback();
            AudioManager.instance.PlaySFX(SFX.MENU_CANCEL);
        }
    }
    
    private void SetPointerPosition(float posY)
    {
        _pointerPos.y = posY;
        _pointerT.anchoredPosition = _pointerPos;
    }
    #endregion
    #region INTERFACES_IMPLEMENTATION
    /// <summary>
    /// Parameter order puts previous before next sensitivity, unlike the field order above, so
    /// callers must match it.
    /// </summary>
    public void SetCallbacks(Action onBack, Action onPrevMouseSens, Action onNextMouseSens, Action onInvertY, Action onInvertX, Action onReset)
    {
        _backCallback = onBack;
        _prevMouseSensitivityCallback = onPrevMouseSens;
        _nextMouseSensitivityCallback = onNextMouseSens;
        _invertYCallback = onInvertY;
        _invertXCallback = onInvertX;
        _resetCallback = onReset;
    }
    /// <summary>
    /// Example: percent 50 shows "50%", and the value sets the background bar size.
    /// </summary>
    public void SetMouseSensitivityText(int percent, float value)
    {
        _builder.Remove(0, _builder.Length);
        _builder.Append(percent);
        _builder.Append("%");
        _mouseSensitivityText.text = _builder.ToString();
        _mouseSensitivityField.SetBgBarSize(value);
    }
    public void SetInvertYText(string text)
    {
        _invertYText.text = text;
    }
    public void SetInvertXText(string text)
    {
        _invertXText.text = text;
    }
    #endregion

    /// <summary>
    /// Values must stay 0 to 3 in menu order, because CheckControls moves between neighbours with
    /// ++ and --.
    /// </summary>
    private enum States
    {
        MOUSE_SENSITIVITY = 0,
        INVERT_MOUSE_Y = 1,
        INVERT_MOUSE_X = 2,
        RESET = 3,
    }
}
