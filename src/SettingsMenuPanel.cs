/*
 * Runs the settings menu's stacked buttons from axis and button input, handled each frame while
 * the panel is active and unlocked. Horizontal input moves the highlight and pointer through
 * _buttons, wrapping at both ends and auto-repeating while held. Accept clicks the highlighted
 * button and Cancel goes back through the pause-menu callback. The public click handlers forward
 * to the five option callbacks stored by SetCallbacks.
 */
using System;
using UnityEngine;

public class SettingsMenuPanel : Panel
{
    /// <summary>
    /// Seconds between auto-repeat steps; _controlT runs from 1 down to 0 over this span.
    /// </summary>
    const float _controlPauseTime = 0.25f;

    [SerializeField]
    PauseMenuButton[] _buttons;

    [Space(10)]
    [SerializeField]
    RectTransform _pointerT;

    Action _pauseMenuCallback;
    Action _gameCallback;
    Action _videoCallback;
    Action _audioCallback;
    Action _controlsCallback;
    Action _creditsCallback;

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

        // A zero timer turns the first frame into a step, so a direction held while opening acts
        // at once.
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
        // About 0.067 is subtracted per frame at 60 frames per second, so a held direction repeats
        // roughly every 15 frames. When no direction is held, the step fires but dir.x is zero and
        // nothing moves.
        _controlT -= Time.deltaTime / _controlPauseTime;
        if (_controlT <= 0)
        {
            _controlT += 1f;
            actionTaken = true;
        }
        // A new press or a reversal skips the wait and restarts the full delay.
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

                // With five buttons, id 4 steps to (4 + 1) % 5 = 0.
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

        // Accept is tested before Cancel, so only Accept acts if both go down in the same frame.
        if (InputManager.CheckButtonDown(InputManager.Action.ACCEPT))
        {
            _buttons[_curButtonId].OnClicked();

            AudioManager.instance.PlaySFX(SFX.MENU_ACCEPT);
        }
        else if (InputManager.CheckButtonDown(InputManager.Action.CANCEL))
        {
            _pauseMenuCallback();

            AudioManager.instance.PlaySFX(SFX.MENU_CANCEL);
        }
    }

    /// <summary>
    /// The pause-menu callback comes first; the remaining five follow the order of the click
    /// handlers below.
    /// </summary>
    public void SetCallbacks(
        Action onPauseMenu,
        Action onGame,
        Action onVideo,
        Action onAudio,
        Action onControls,
        Action onCredits)
    {
        _pauseMenuCallback = onPauseMenu;
        _gameCallback = onGame;
        _videoCallback = onVideo;
        _audioCallback = onAudio;
        _controlsCallback = onControls;
        _creditsCallback = onCredits;
    }

    /// <summary>
    /// Each handler calls its delegate without a null check, so SetCallbacks must run first or a
    /// NullReferenceException is thrown.
    /// </summary>
    public void OnGameClicked()
    {
        _gameCallback();
    }

    public void OnVideoClicked()
    {
        _videoCallback();
    }

    public void OnAudioClicked()
    {
        _audioCallback();
    }

    public void OnControlsClicked()
    {
        _controlsCallback();
    }

    public void OnCreditsClicked()
    {
        _creditsCallback();
    }
}
