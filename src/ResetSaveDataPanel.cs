/*
 * Runs a two-stage reset dialog. In the confirm stage, horizontal input moves a highlight and
 * pointer across _confirmResetPopup_Buttons, wrapping at both ends and auto-repeating while held.
 * Vertical input steps the highlighted button's option, Accept selects that button and Cancel
 * closes the panel. ShowSuccessResetPopup switches to the success stage, where Accept and Cancel
 * both select the popup's single button and axis input is ignored. Resetting and closing go
 * through the owner's callbacks from SetCallbacks, reached via the public OnConfirmReset_Clicked,
 * OnCancelReset_Clicked and OnSuccessReset_Clicked handlers.
 */
using System;
using UnityEngine;

public class ResetSaveDataPanel : Panel
{
    /// <summary>
    /// Picks which input block CheckControls runs. A new panel starts in CONFIRM_RESET_SAVE_DATA,
    /// the first member and the enum's default value.
    /// </summary>
    enum State
    {
        CONFIRM_RESET_SAVE_DATA,
        SUCCESS_RESET_SAVE_DATA
    }
    
    /// <summary>
    /// Seconds between auto-repeat steps. Each frame takes deltaTime divided by this value off
    /// _controlT.
    /// </summary>
    const float _controlPauseTime = 0.25f;

    const float _defKeyBindingFieldPos_Y = -50f;
    const float _keyBindingFieldHeight = 100f;
    const float _transitionCoef = 0.2f;

    [SerializeField]
    SettingsButton[] _confirmResetPopup_Buttons;
    [SerializeField]
    SettingsButton _successResetPopup_Button;
    [SerializeField]
    GameObject _successResetPopup;
    
    [SerializeField]
    RectTransform _pointer_T;

    Action _confirmResetSaveData_Callback;
    Action _close_Callback;

    int _curControlSchemeId;
    int _lastFieldId;
    int _curFieldId;

    /// <summary>
    /// Option index returned by the highlighted button's OnChosen_Next or OnChosen_Previous. It is
    /// passed to the next button highlighted, so the chosen option carries across buttons; Show
    /// resets it to 0.
    /// </summary>
    int _curKeyOptionId;

    Vector3 _lastDir;
    float _controlT;

    Vector2 _pointerPos;

    State _curState;

    void Update()
    {
        if (IsActive && !_isLocked)
            CheckControls();
    }

    void CheckControls()
    {
        var dir = InputManager.GetAxisDirection();
        bool actionTaken = false;
        switch (_curState)
        {
            case State.CONFIRM_RESET_SAVE_DATA:
                {
                    // Counts down one repeat period. At 60 frames per second about 0.067 goes each
                    // frame, giving a step roughly every 15 frames while a direction is held.
                    _controlT -= Time.deltaTime / _controlPauseTime;
                    if (_controlT <= 0)
                    {
                        _controlT += 1f;
                        actionTaken = true;
                    }

                    // A fresh press or a reversal on either axis acts at once and restarts the
                    // delay. Both axes share this one timer.
                    if(_lastDir.x == 0f && dir.x != 0f)
                    {
                        actionTaken = true;
                        _controlT = 1f;
                    }
                    else if(_lastDir.x != 0f)
                    {
                        if((_lastDir.x > 0f && dir.x < 0f) || 
                            (_lastDir.x < 0f && dir.x > 0f))
                        {
                            actionTaken = true;
                            _controlT = 1f;
                        }
                    }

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

                    if (actionTaken)
                    {
                        // Horizontal input is tested before vertical, so a diagonal moves the
                        // highlight and leaves the option alone.
                        if (dir.x > 0f)
                        {
                            _confirmResetPopup_Buttons[_curFieldId].OnChosen(false);

                            // With two buttons, id 1 steps to (1 + 1) % 2 = 0. Stepping back from
                            // 0 below wraps to 1.
                            _curFieldId = (_curFieldId + 1) % _confirmResetPopup_Buttons.Length;

                            _confirmResetPopup_Buttons[_curFieldId].OnChosen(true, _curKeyOptionId);

                            SetPointerPosition(_confirmResetPopup_Buttons[_curFieldId].GetPosition().y);

                            AudioManager.instance.PlaySFX(SFX.MENU_DOWN);
                        }
                        else if (dir.x < 0f)
                        {
                            _confirmResetPopup_Buttons[_curFieldId].OnChosen(false);

                            _curFieldId--;
                            if (_curFieldId < 0)
                                _curFieldId = _confirmResetPopup_Buttons.Length - 1;

                            _confirmResetPopup_Buttons[_curFieldId].OnChosen(true, _curKeyOptionId);

                            SetPointerPosition(_confirmResetPopup_Buttons[_curFieldId].GetPosition().y);

                            AudioManager.instance.PlaySFX(SFX.MENU_UP);
                        }
                        else if (dir.y > 0f)
                        {
                            _curKeyOptionId = _confirmResetPopup_Buttons[_curFieldId].OnChosen_Next();

                            AudioManager.instance.PlaySFX(SFX.MENU_UP);
                        }
                        else if (dir.y < 0f)
                        {
                            _curKeyOptionId = _confirmResetPopup_Buttons[_curFieldId].OnChosen_Previous();

                            AudioManager.instance.PlaySFX(SFX.MENU_DOWN);
                        }
                    }

                    _lastDir = dir;
                    _lastFieldId = _curFieldId;

                    // Accept wins over Cancel when both go down in the same frame.
                    if (InputManager.CheckButtonDown(InputManager.Action.ACCEPT))
                    {
                        _confirmResetPopup_Buttons[_curFieldId].OnSelect();

                        AudioManager.instance.PlaySFX(SFX.MENU_ACCEPT);
                    }
                    else if (InputManager.CheckButtonDown(InputManager.Action.CANCEL))
                    {
                        // Cancel takes the same path as the cancel button, so both close through
                        // _close_Callback.
                        OnCancelReset_Clicked();

                        AudioManager.instance.PlaySFX(SFX.MENU_CANCEL);
                    }
                }
                break;
            case State.SUCCESS_RESET_SAVE_DATA:
                {
                    // No direction handling happens here, so _controlT and _lastDir keep the
                    // values they had when the confirm stage was left.
                    if (InputManager.CheckButtonDown(InputManager.Action.ACCEPT))
                    {
                        _successResetPopup_Button.OnSelect();

                        AudioManager.instance.PlaySFX(SFX.MENU_ACCEPT);
                    }
                    else if (InputManager.CheckButtonDown(InputManager.Action.CANCEL))
                    {
                        _successResetPopup_Button.OnSelect();

                        AudioManager.instance.PlaySFX(SFX.MENU_CANCEL);
                    }
                }
                break;
        }
    }
    /// <summary>
    /// Moves only the pointer's y. The x stays as captured in Init, so Init must run before the
    /// first call.
    /// </summary>
    void SetPointerPosition(float posY)
    {
        _pointerPos.y = posY;
        _pointer_T.anchoredPosition = _pointerPos;
    }

    public override void Init()
    {
        base.Init();

        _pointerPos = _pointer_T.anchoredPosition;
    }

    public override void Show()
    {
        base.Show();

        for (int i = 0; i < _confirmResetPopup_Buttons.Length; i++)
        {
            _confirmResetPopup_Buttons[i].OnChosen(false);
        }

        _curFieldId = 0;
        _curKeyOptionId = 0;
        // A zero timer makes the first frame a step, so a direction held as the panel opens acts
        // at once.
        _controlT = 0f;

        // Highlights the first button with option 0, matching the _curKeyOptionId reset above.
        // This needs at least one button.
        _confirmResetPopup_Buttons[0].OnChosen(true, 0);

        SetPointerPosition(_confirmResetPopup_Buttons[0].GetPosition().y);
    }

    public void SetCallbacks(Action onClose, 
        Action onConfirmReset)
    {
        _close_Callback = onClose;
        _confirmResetSaveData_Callback = onConfirmReset;
    }

    /// <summary>
    /// True enters the success stage and shows its popup; false returns to confirm and hides it.
    /// The input stage and the popup's visibility therefore change together.
    /// </summary>
    public void ShowSuccessResetPopup(bool state)
    {
        if (state)
            _curState = State.SUCCESS_RESET_SAVE_DATA;
        else
            _curState = State.CONFIRM_RESET_SAVE_DATA;

        _successResetPopup.SetActive(state);
    }

    public void OnConfirmReset_Clicked()
    {
        _confirmResetSaveData_Callback();
    }

    public void OnCancelReset_Clicked()
    {
        _close_Callback();
    }

    /// <summary>
    /// Hides the popup before invoking the close callback.
    /// </summary>
    public void OnSuccessReset_Clicked()
    {
        _successResetPopup.SetActive(false);

        _close_Callback();
    }
}
