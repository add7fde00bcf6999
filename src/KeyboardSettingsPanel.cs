/*
 * Runs a four-entry keyboard settings menu: toggle run, toggle crouch, look sensitivity and reset.
 * While the panel is active and unlocked, Update reads the axis every frame. Horizontal input
 * moves a highlight and pointer around a wrapping cycle of entries held in _curStateId; vertical
 * input changes the highlighted setting by invoking callbacks given to SetCallbacks. The owner
 * pushes new values back through the text setters. Init must run before Show or
 * SetKeyboardLookSensitivityText, since it creates the builder and stores the pointer's base
 * position.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Text;
using System;

public class KeyboardSettingsPanel : Panel
{
    /// <summary>
    /// Hold-to-repeat interval in seconds. CheckControls divides frame time by it.
    /// </summary>
    private const float _controlPauseTime = 0.25f;

    [SerializeField]
    private Text _toggleRunText = null;
    [SerializeField]
    private Text _toggleCrouchText = null;
    [SerializeField]
    private Text _keyboardLookSensitivityText = null;
    [Space(10)]
    [SerializeField]
    private SettingsField _toggleRunField = null;
    [SerializeField]
    private SettingsField _toggleCrouchField = null;
    [SerializeField]
    private SettingsField _lookSensField = null;
    [SerializeField]
    private SettingsButton _resetButton = null;
    [Space(10)]
    [SerializeField]
    private RectTransform _pointerT = null;

    private Action _backCallback;
    private Action _toggleRunCallback;
    private Action _toggleCrouchCallback;
    private Action _prevLookSensCallback;
    private Action _nextLookSensCallback;
    private Action _resetCallback;

    /// <summary>
    /// Reused for every sensitivity label and cleared before each use.
    /// </summary>
    private StringBuilder _builder;

    /// <summary>
    /// Index of the highlighted entry, a States value stored as an int.
    /// </summary>
    private int _curStateId;
    private Vector3 _lastDir;
    /// <summary>
    /// Repeat timer in units of _controlPauseTime; it falls by 1 per interval while CheckControls
    /// runs.
    /// </summary>
    private float _controlT;

    private Vector2 _pointerPos;

    #region DEFAULT
    public override void Init()
    {
        base.Init();

        _builder = new StringBuilder(10);

        // Only the Y of this stored position is changed later, so the pointer keeps its original
        // X.
        _pointerPos = _pointerT.anchoredPosition;
    }

    public override void Show()
    {
        base.Show();

        // Show always starts on toggle run and clears the other highlights, whatever was chosen
        // when the panel was last left.
        _curStateId = (int)States.TOGGLE_RUN;
        _controlT = 0.0f;

        _toggleRunField.SetState(true);
        _toggleCrouchField.SetState(false);
        _lookSensField.SetState(false);
        _resetButton.SetState(false);

        SetPointerPosition(_toggleRunField.GetPosition().y);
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

        // At 60 fps each frame subtracts about 0.0667, so a held direction acts every 15 frames.
        // Adding 1 keeps the leftover fraction instead of resetting it.
        _controlT -= Time.deltaTime / _controlPauseTime;
        if(_controlT <= 0)
        {
            _controlT += 1.0f;
            canDir = true;
        }

        // A new press or a sign flip on either axis acts immediately and restarts the interval at
        // 1.
        if(_lastDir.x == 0 && dir.x != 0)
        {
            canDir = true;
            _controlT = 1.0f;
        }
        else if(_lastDir.x != 0)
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

        // Right moves forward and left moves backward through the cycle TOGGLE_RUN, TOGGLE_CROUCH,
        // LOOK_SENSIBILITY, RESET, then back to TOGGLE_RUN. Each move clears the old highlight,
        // sets the new one and moves the pointer to its Y.
        switch ((States)_curStateId)
        {
            case States.TOGGLE_RUN:

                if(canDir)
                {
                    //Change Option
                    if (dir.x > 0)
                    {
                        _toggleRunField.SetState(false);
                        _curStateId = (int)States.TOGGLE_CROUCH;
                        _toggleCrouchField.SetState(true);
                        SetPointerPosition(_toggleCrouchField.GetPosition().y);
                        AudioManager.instance.PlaySFX(SFX.MENU_DOWN);
                    }
                    else if(dir.x < 0)
                    {
                        _toggleRunField.SetState(false);
                        _curStateId = (int)States.RESET;
                        _resetButton.SetState(true);
                        SetPointerPosition(_resetButton.GetPosition().y);
                        AudioManager.instance.PlaySFX(SFX.MENU_UP);
                    }

                    //Update Text
                    else if(dir.y > 0)
                    {
                        // Up and down both flip the same toggle; only the sound differs.
                        _toggleRunCallback();
                        AudioManager.instance.PlaySFX(SFX.MENU_UP);
                    }
                    else if(dir.y < 0)
                    {
                        _toggleRunCallback();
                        AudioManager.instance.PlaySFX(SFX.MENU_DOWN);
                    }
                }
                
                break;
            case States.TOGGLE_CROUCH:

                if (canDir)
                {
                    //Change Option
                    if (dir.x > 0)
                    {
                        _toggleCrouchField.SetState(false);
                        _curStateId = (int)States.LOOK_SENSIBILITY;
                        _lookSensField.SetState(true);
                        SetPointerPosition(_lookSensField.GetPosition().y);
                        AudioManager.instance.PlaySFX(SFX.MENU_DOWN);
                    }
                    else if (dir.x < 0)
                    {
                        _toggleCrouchField.SetState(false);
                        _curStateId = (int)States.TOGGLE_RUN;
                        _toggleRunField.SetState(true);
                        SetPointerPosition(_toggleRunField.GetPosition().y);
                        AudioManager.instance.PlaySFX(SFX.MENU_UP);
                    }

                    //Update Text
                    else if (dir.y > 0)
                    {
                        _toggleCrouchCallback();
                        AudioManager.instance.PlaySFX(SFX.MENU_UP);
                    }
                    else if (dir.y < 0)
                    {
                        _toggleCrouchCallback();
                        AudioManager.instance.PlaySFX(SFX.MENU_DOWN);
                    }
                }

                break;
            case States.LOOK_SENSIBILITY:

                if (canDir)
                {
                    //Change Option
                    if (dir.x > 0)
                    {
                        _lookSensField.SetState(false);
                        _curStateId = (int)States.RESET;
                        _resetButton.SetState(true);
                        SetPointerPosition(_resetButton.GetPosition().y);
                        AudioManager.instance.PlaySFX(SFX.MENU_DOWN);
                    }
                    else if (dir.x < 0)
                    {
                        _lookSensField.SetState(false);
                        _curStateId = (int)States.TOGGLE_CROUCH;
                        _toggleCrouchField.SetState(true);
                        SetPointerPosition(_toggleCrouchField.GetPosition().y);
                        AudioManager.instance.PlaySFX(SFX.MENU_UP);
                    }

                    //Update Text
                    else if (dir.y > 0)
                    {
                        // Up raises and down lowers the sensitivity through separate callbacks.
                        _nextLookSensCallback();
                        AudioManager.instance.PlaySFX(SFX.MENU_UP);
                    }
                    else if (dir.y < 0)
                    {
                        _prevLookSensCallback();
                        AudioManager.instance.PlaySFX(SFX.MENU_DOWN);
                    }
                }

                break;
            case States.RESET:

                // The reset entry ignores vertical input and acts only on accept.
                if (canDir)
                {
                    //Change Option
                    if (dir.x > 0)
                    {
                        _resetButton.SetState(false);
                        _curStateId = (int)States.TOGGLE_RUN;
                        _toggleRunField.SetState(true);
                        SetPointerPosition(_toggleRunField.GetPosition().y);
                        AudioManager.instance.PlaySFX(SFX.MENU_DOWN);
                    }
                    else if (dir.x < 0)
                    {
                        _resetButton.SetState(false);
                        _curStateId = (int)States.LOOK_SENSIBILITY;
                        _lookSensField.SetState(true);
                        SetPointerPosition(_lookSensField.GetPosition().y);
                        AudioManager.instance.PlaySFX(SFX.MENU_UP);
                    }
                }

                break;
        }

        // Stored after the switch so the next frame can detect new presses and reversals.
        _lastDir = dir;

        // Accept does nothing on the three setting entries, while cancel works from any entry.
        if(InputManager.CheckButtonDown(InputManager.Action.ACCEPT))
        {
            if((States)_curStateId == States.RESET)
            {
                _resetCallback();
                AudioManager.instance.PlaySFX(SFX.MENU_ACCEPT);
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
    public void SetCallbacks(Action onBack, Action onToggleRun, Action onToggleCrouch, Action onPrevLookSens, Action onNextLookSens, Action onReset)
    {
        _backCallback = onBack;
        _toggleRunCallback = onToggleRun;
        _toggleCrouchCallback = onToggleCrouch;
        _prevLookSensCallback = onPrevLookSens;
        _nextLookSensCallback = onNextLookSens;
        _resetCallback = onReset;
    }

    public void SetToggleRunText(string text)
    {
        _toggleRunText.text = text;
    }
    public void SetToggleCrouchText(string text)
    {
        _toggleCrouchText.text = text;
    }
    public void SetKeyboardLookSensitivityText(int percent, float value)
    {
        // Example: percent 75 gives the label "75%". The value sizes the field's background bar
        // separately from the percent.
        _builder.Remove(0, _builder.Length);
        _builder.Append(percent);
        _builder.Append("%");
        _keyboardLookSensitivityText.text = _builder.ToString();
        _lookSensField.SetBgBarSize(value);
    }
    #endregion

    /// <summary>
    /// The numbers are the values held in _curStateId.
    /// </summary>
    private enum States
    {
        TOGGLE_RUN = 0,
        TOGGLE_CROUCH = 1,
        LOOK_SENSIBILITY = 2,
        RESET = 3,
    }
}
