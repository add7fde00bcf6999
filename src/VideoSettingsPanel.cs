/*
 * Runs the video settings page as six rows handled each frame while active and unlocked.
 * Horizontal input moves the highlight and pointer between rows in States order, wrapping from
 * RESET to RESOLUTION and back. Vertical input changes the highlighted row's setting through a
 * callback, Accept acts only on the reset row, and Cancel returns to the settings menu. Both axes
 * share one auto-repeat timer. The owner pushes the current values back in through the
 * SetResolutionText, SetWindowModeState, SetWalkAnimation, SetAimType and SetFOV setters.
 */
using System;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class VideoSettingsPanel : Panel
{
    /// <summary>
    /// Seconds between auto-repeat steps. Each frame takes deltaTime divided by this value off
    /// _controlT.
    /// </summary>
    const float _controlPauseTime = 0.25f;

    [SerializeField]
    Text _resolutionText;
    [SerializeField]
    Text _windowedModeText;
    [SerializeField]
    Text _walkAnimationText;
    [SerializeField]
    Text _aimTypeText;
    [SerializeField]
    Text _fovText;

    [Space(10)]
    [SerializeField]
    SettingsField _resolutionField;
    [SerializeField]
    SettingsField _windowModeField;
    [SerializeField]
    SettingsField _walkAnimationField;
    [SerializeField]
    SettingsField _aimTypeField;
    [SerializeField]
    SettingsField _fovField;
    [SerializeField]
    PauseMenuButton _resetButton;

    [Space(10)]
    [SerializeField]
    RectTransform _pointerT;

    /// <summary>
    /// These are set only through SetCallbacks and invoked without null checks, so SetCallbacks
    /// must run before the panel takes input.
    /// </summary>
    Action _settingsMenuCallback;
    Action _nextResolutionCallback;
    Action _prevResolutionCallback;
    Action _windowedModeCallback;
    Action _walkAnimationCallback;
    Action _nextAimTypeCallback;
    Action _prevAimTypeCallback;
    Action _nextFOVCallback;
    Action _prevFOVCallback;
    Action _resetCallback;

    /// <summary>
    /// Reused by SetResolutionText for the size label. It is created in Init, so SetResolutionText
    /// needs Init to have run.
    /// </summary>
    StringBuilder _builder;

    /// <summary>
    /// Holds a States value as an int. The ++ and -- steps in CheckControls rely on the declared
    /// order, RESOLUTION = 0 through RESET = 5.
    /// </summary>
    int _curStateId;

    Vector3 _lastDir;
    float _controlT;

    Vector2 _pointerPos;

    /// <summary>
    /// Rows in navigation order. Reordering members changes where every horizontal step leads, and
    /// RESET must stay last for the wrap cases.
    /// </summary>
    enum States
    {
        RESOLUTION,
        WINDOWED_MODE,
        WALK_ANIMATION,
        AIM_TYPE,
        FOV,
        RESET
    }
    
    public override void Init()
    {
        base.Init();

        // Capacity 10 already fits a label like "1920x1080" (9 characters); longer text makes the
        // builder grow.
        _builder = new StringBuilder(10);

        _pointerPos = _pointerT.anchoredPosition;
    }
    
    public override void Show()
    {
        base.Show();
        
        // Every opening starts on the first row, with a zero timer so a direction already held
        // acts on the first frame.
        _curStateId = (int)States.RESOLUTION;
        _controlT = 0f;

        // Exactly one row is highlighted, matching _curStateId: resolution on and all others off.
        _resolutionField.SetState(true);
        _windowModeField.SetState(false);
        _walkAnimationField.SetState(false);
        _aimTypeField.SetState(false);
        _fovField.SetState(false);
        _resetButton.SetState(false);

        _pointerPos.y = _resolutionField.GetPosition().y;
        _pointerT.anchoredPosition = _pointerPos;
    }

    void Update()
    {
        if (IsActive && !_isLocked)
            CheckControls();
    }

    void CheckControls()
    {
        var dir = InputManager.GetAxisDirection();

        bool actionTaken = false;
        // At 60 frames per second about 0.067 goes each frame, so a held direction repeats roughly
        // every 15 frames.
        _controlT -= Time.deltaTime / _controlPauseTime;
        if (_controlT <= 0)
        {
            _controlT += 1f;
            actionTaken = true;
        }

        // A fresh horizontal press or a reversal acts at once and restarts the delay.
        if (_lastDir.x == 0f && dir.x != 0f)
        {
            actionTaken = true;
            _controlT = 1f;
        }
        else if (_lastDir.x != 0f)
        {
            if ((_lastDir.x > 0f && dir.x < 0f) ||
                (_lastDir.x < 0f && dir.x > 0f))
            {
                actionTaken = true;
                _controlT = 1f;
            }
        }

        // The y axis feeds the same timer, so a fresh vertical press also acts at once and
        // restarts the delay for both axes.
        if (_lastDir.y == 0f && dir.y != 0f)
        {
            actionTaken = true;
            _controlT = 1f;
        }
        else if (_lastDir.y != 0f)
        {
            if ((_lastDir.y > 0f && dir.y < 0f) ||
                (_lastDir.y < 0f && dir.y > 0f))
            {
                actionTaken = true;
                _controlT = 1f;
            }
        }

        // In each row horizontal input is tested before vertical, so a diagonal changes rows and
        // leaves the setting alone.
        switch ((States)_curStateId)
        {
            case States.RESOLUTION:
                {
                    if (actionTaken)
                    {
                        if (dir.x > 0f)
                        {
                            _resolutionField.SetState(false);

                            _curStateId++;

                            _windowModeField.SetState(true);

                            _pointerPos.y = _windowModeField.GetPosition().y;
                            _pointerT.anchoredPosition = _pointerPos;

                            AudioManager.instance.PlaySFX(SFX.MENU_DOWN);
                        }
                        else if (dir.x < 0f)
                        {
                            _resolutionField.SetState(false);

                            // Stepping back from the first row wraps to RESET, the last.
                            _curStateId = (int)States.RESET;

                            _resetButton.SetState(true);

                            _pointerPos.y = _resetButton.GetPosition().y;
                            _pointerT.anchoredPosition = _pointerPos;

                            AudioManager.instance.PlaySFX(SFX.MENU_UP);
                        }
                        else if (dir.y > 0f)
                        {
                            // Positive y asks for the next value and negative y for the previous
                            // one. The sounds reuse the menu up and down cues.
                            _nextResolutionCallback();

                            AudioManager.instance.PlaySFX(SFX.MENU_UP);
                        }
                        else if (dir.y < 0f)
                        {
                            _prevResolutionCallback();

                            AudioManager.instance.PlaySFX(SFX.MENU_DOWN);
                        }
                    }
                }
                break;
            case States.WINDOWED_MODE:
                {
                    if (actionTaken)
                    {
                        if (dir.x > 0f)
                        {
                            _windowModeField.SetState(false);

                            _curStateId++;

                            _walkAnimationField.SetState(true);

                            _pointerPos.y = _walkAnimationField.GetPosition().y;
                            _pointerT.anchoredPosition = _pointerPos;

                            AudioManager.instance.PlaySFX(SFX.MENU_DOWN);
                        }
                        else if (dir.x < 0f)
                        {
                            _windowModeField.SetState(false);

                            _curStateId--;

                            _resolutionField.SetState(true);

                            _pointerPos.y = _resolutionField.GetPosition().y;
                            _pointerT.anchoredPosition = _pointerPos;

                            AudioManager.instance.PlaySFX(SFX.MENU_UP);
                        }
                        else if (dir.y > 0f)
                        {
                            // Both vertical directions invoke the same callback here, so direction
                            // only chooses the sound.
                            _windowedModeCallback();

                            AudioManager.instance.PlaySFX(SFX.MENU_UP);
                        }
                        else if (dir.y < 0f)
                        {
                            _windowedModeCallback();

                            AudioManager.instance.PlaySFX(SFX.MENU_DOWN);
                        }
                    }
                }
                break;
            case States.WALK_ANIMATION:
                {
                    if (actionTaken)
                    {
                        if (dir.x > 0f)
                        {
                            _walkAnimationField.SetState(false);

                            _curStateId++;

                            _aimTypeField.SetState(true);

                            _pointerPos.y = _aimTypeField.GetPosition().y;
                            _pointerT.anchoredPosition = _pointerPos;

                            AudioManager.instance.PlaySFX(SFX.MENU_DOWN);
                        }
                        else if (dir.x < 0f)
                        {
                            _walkAnimationField.SetState(false);

                            _curStateId--;

                            _windowModeField.SetState(true);

                            _pointerPos.y = _windowModeField.GetPosition().y;
                            _pointerT.anchoredPosition = _pointerPos;

                            AudioManager.instance.PlaySFX(SFX.MENU_UP);
                        }
                        else if (dir.y > 0f)
                        {
                            // As with windowed mode, up and down both invoke one callback.
                            _walkAnimationCallback();

                            AudioManager.instance.PlaySFX(SFX.MENU_UP);
                        }
                        else if (dir.y < 0f)
                        {
                            _walkAnimationCallback();

                            AudioManager.instance.PlaySFX(SFX.MENU_DOWN);
                        }
                    }
                }
                break;
            case States.AIM_TYPE:
                {
                    if (actionTaken)
                    {
                        if (dir.x > 0f)
                        {
                            _aimTypeField.SetState(false);

                            _curStateId++;

                            _fovField.SetState(true);

                            _pointerPos.y = _fovField.GetPosition().y;
                            _pointerT.anchoredPosition = _pointerPos;

                            AudioManager.instance.PlaySFX(SFX.MENU_DOWN);
                        }
                        else if (dir.x < 0f)
                        {
                            _aimTypeField.SetState(false);

                            _curStateId--;

                            _walkAnimationField.SetState(true);

                            _pointerPos.y = _walkAnimationField.GetPosition().y;
                            _pointerT.anchoredPosition = _pointerPos;

                            AudioManager.instance.PlaySFX(SFX.MENU_UP);
                        }
                        else if (dir.y > 0f)
                        {
                            // Aim type has separate next and previous callbacks, like resolution
                            // and FOV.
                            _nextAimTypeCallback();

                            AudioManager.instance.PlaySFX(SFX.MENU_UP);
                        }
                        else if (dir.y < 0f)
                        {
                            _prevAimTypeCallback();

                            AudioManager.instance.PlaySFX(SFX.MENU_DOWN);
                        }
                    }
                }
                break;
            case States.FOV:
                {
                    if (actionTaken)
                    {
                        if (dir.x > 0f)
                        {
                            _fovField.SetState(false);

                            _curStateId++;

                            _resetButton.SetState(true);

                            _pointerPos.y = _resetButton.GetPosition().y;
                            _pointerT.anchoredPosition = _pointerPos;

                            AudioManager.instance.PlaySFX(SFX.MENU_DOWN);
                        }
                        else if (dir.x < 0f)
                        {
                            _fovField.SetState(false);

                            _curStateId--;

                            _aimTypeField.SetState(true);

                            _pointerPos.y = _aimTypeField.GetPosition().y;
                            _pointerT.anchoredPosition = _pointerPos;

                            AudioManager.instance.PlaySFX(SFX.MENU_UP);
                        }
                        else if (dir.y > 0f)
                        {
                            // Next and previous FOV steps go out through callbacks; the new value
                            // comes back through SetFOV.
                            _nextFOVCallback();

                            AudioManager.instance.PlaySFX(SFX.MENU_UP);
                        }
                        else if (dir.y < 0f)
                        {
                            _prevFOVCallback();

                            AudioManager.instance.PlaySFX(SFX.MENU_DOWN);
                        }
                    }
                }
                break;
            case States.RESET:
                {
                    // RESET has no vertical action and responds only to horizontal moves and to
                    // Accept below.
                    if (actionTaken)
                    {
                        if (dir.x > 0f)
                        {
                            _resetButton.SetState(false);

                            // Stepping forward from the last row wraps to RESOLUTION.
                            _curStateId = (int)States.RESOLUTION;

                            _resolutionField.SetState(true);

                            _pointerPos.y = _resolutionField.GetPosition().y;
                            _pointerT.anchoredPosition = _pointerPos;

                            AudioManager.instance.PlaySFX(SFX.MENU_DOWN);
                        }
                        else if (dir.x < 0f)
                        {
                            _resetButton.SetState(false);

                            _curStateId--;

                            _fovField.SetState(true);

                            _pointerPos.y = _fovField.GetPosition().y;
                            _pointerT.anchoredPosition = _pointerPos;

                            AudioManager.instance.PlaySFX(SFX.MENU_UP);
                        }
                    }
                }
                break;
        }

        // Stored after the row handling so the next frame can detect fresh presses and reversals.
        _lastDir = dir;

        // Accept acts only on the RESET row; on other rows it does nothing and plays no sound.
        // When both go down in the same frame, Accept blocks Cancel.
        if (InputManager.CheckButtonDown(InputManager.Action.ACCEPT))
        {
            switch ((States)_curStateId)
            {
                case States.RESET:
                    {
                        _resetCallback();

                        AudioManager.instance.PlaySFX(SFX.MENU_ACCEPT);
                    }
                    break;
            }
        }
        else if (InputManager.CheckButtonDown(InputManager.Action.CANCEL))
        {
            _settingsMenuCallback();

            AudioManager.instance.PlaySFX(SFX.MENU_CANCEL);
        }
    }

    /// <summary>
    /// The parameter order differs from the field order. Previous resolution comes before next, and
    /// onReset sits fifth, between onWindowedMode and onWalkAnimation, so callers must pass
    /// arguments in exactly this order.
    /// </summary>
    public void SetCallbacks(
        Action onSettingsMenu,
        Action onPrevRes,
        Action onNextRes,
        Action onWindowedMode,
        Action onReset,
        Action onWalkAnimation,
        Action onNextAimType,
        Action onPrevAimType,
        Action onNextFOV,
        Action onPrevFOV)
    {
        _settingsMenuCallback = onSettingsMenu;
        _prevResolutionCallback = onPrevRes;
        _nextResolutionCallback = onNextRes;
        _windowedModeCallback = onWindowedMode;
        _resetCallback = onReset;
        _walkAnimationCallback = onWalkAnimation;
        _nextAimTypeCallback = onNextAimType;
        _prevAimTypeCallback = onPrevAimType;
        _nextFOVCallback = onNextFOV;
        _prevFOVCallback = onPrevFOV;
    }

    /// <summary>
    /// Clears and refills the shared builder instead of allocating a new one, so width 1920 and
    /// height 1080 yield "1920x1080".
    /// </summary>
    public void SetResolutionText(int width, int height)
    {
        _builder.Remove(0, _builder.Length);
        _builder.Append(width);
        _builder.Append("x");
        _builder.Append(height);
        _resolutionText.text = _builder.ToString();
    }

    /// <summary>
    /// This and the next two setters show the caller's text unchanged; formatting is left to the
    /// caller.
    /// </summary>
    public void SetWindowModeState(string text)
    {
        _windowedModeText.text = text;
    }

    public void SetWalkAnimation(string text)
    {
        _walkAnimationText.text = text;
    }

    public void SetAimType(string text)
    {
        _aimTypeText.text = text;
    }

    /// <summary>
    /// value is shown as plain integer text, and percent goes unchanged to the FOV field's
    /// background bar.
    /// </summary>
    public void SetFOV(int value, float percent)
    {
        _fovText.text = value.ToString();
        _fovField.SetBgBarSize(percent);
    }
}
