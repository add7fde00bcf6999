/*
 * Runs a stacked list of menu buttons from axis and button input, handled each frame while the
 * panel is active and unlocked. Horizontal input moves the highlight and the pointer through
 * _buttons, wrapping at both ends and auto-repeating while held. Accept clicks the highlighted
 * button and Cancel goes back through the pause-menu callback. Init must run before Show, because
 * the pointer keeps the x captured in Init.
 */
using System;
using UnityEngine;

public class CollectionMenuPanel : Panel
{
    /// <summary>
    /// Seconds between auto-repeat steps. CheckControls divides deltaTime by this value, so
    /// _controlT falls from 1 to 0 over that span.
    /// </summary>
    const float _controlPauseTime = 0.25f;

    [SerializeField]
    PauseMenuButton[] _buttons;

    [Space(10)]
    [SerializeField]
    RectTransform _pointerT;

    Action _pauseMenu_Callback;
    Action _pockets_Callback;
    Action _phonebook_Callback;

    int _curButtonId;

    Vector3 _lastDir;
    float _controlT;

    Vector2 _pointerPos;

    public override void Init()
    {
        base.Init();

        _pointerPos = _pointerT.anchoredPosition;
    }

    public override void Show()
    {
        base.Show();

        for (int i = 0; i < _buttons.Length; i++)
        {
            _buttons[i].SetState(false);
        }

        // A zero timer makes the first frame count as a step, so a direction already held when the
        // panel opens acts at once.
        _controlT = 0f;
        _curButtonId = 0;
        _buttons[_curButtonId].SetState(true);
        _pointerPos.y = _buttons[_curButtonId].GetPosition().y;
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
        // At 60 frames per second each frame subtracts about 0.067, so a held direction repeats
        // roughly every 15 frames. The timer keeps cycling while nothing is held, but then dir.x
        // is zero and nothing moves.
        _controlT -= Time.deltaTime / _controlPauseTime;
        if (_controlT <= 0)
        {
            _controlT += 1f;
            actionTaken = true;
        }

        // A fresh press or a reversal acts immediately and restarts the full repeat delay.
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

        if (actionTaken)
        {
            if (dir.x > 0f)
            {
                _buttons[_curButtonId].SetState(false);

                // With three buttons, id 2 steps to (2 + 1) % 3 = 0.
                _curButtonId = (_curButtonId + 1) % _buttons.Length;
                _buttons[_curButtonId].SetState(true);

                _pointerPos.y = _buttons[_curButtonId].GetPosition().y;
                _pointerT.anchoredPosition = _pointerPos;

                AudioManager.instance.PlaySFX(SFX.MENU_DOWN);
            }
            else if (dir.x < 0f)
            {
                _buttons[_curButtonId].SetState(false);

                _curButtonId--;
                // Stepping back from 0 gives -1, which wraps to the last button.
                if (_curButtonId < 0)
                    _curButtonId = _buttons.Length - 1;
                _buttons[_curButtonId].SetState(true);

                _pointerPos.y = _buttons[_curButtonId].GetPosition().y;
                _pointerT.anchoredPosition = _pointerPos;

                AudioManager.instance.PlaySFX(SFX.MENU_UP);
            }
        }

        _lastDir = dir;

        // Accept is tested first, so if both buttons go down in the same frame only Accept acts.
        if (InputManager.CheckButtonDown(InputManager.Action.ACCEPT))
        {
            _buttons[_curButtonId].OnClicked();

            AudioManager.instance.PlaySFX(SFX.MENU_ACCEPT);
        }
        else if (InputManager.CheckButtonDown(InputManager.Action.CANCEL))
        {
            _pauseMenu_Callback();

            AudioManager.instance.PlaySFX(SFX.MENU_CANCEL);
        }
    }

    public void SetCallbacks(
        Action onPauseMenu,
        Action onPockets,
        Action onPhonebook)
    {
        _pauseMenu_Callback = onPauseMenu;
        _pockets_Callback = onPockets;
        _phonebook_Callback = onPhonebook;
    }

    /// <summary>
    /// These handlers call their delegates without a null check, so SetCallbacks must run first or
    /// a NullReferenceException is thrown.
    /// </summary>
    public void OnPocketsClicked()
    {
        _pockets_Callback();
    }

    public void OnPhonebookClicked()
    {
        _phonebook_Callback();
    }
}
