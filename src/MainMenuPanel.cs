/*
 * Runs a main menu made of a vertical list of buttons chosen by SetButtons, a pointer that follows
 * the selected button, and logos that spin and appear or vanish in turn. SetButtons must run
 * before Show, which indexes the chosen set. Show then selects the first button and restarts the
 * logo cycle with random, staggered starts. Each frame Update moves the selection with auto-repeat
 * when unlocked and always animates the logos, while the public click handlers forward to the
 * actions stored by SetCallbacks.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MainMenuPanel : Panel
{
    [SerializeField]
    PauseMenuButton[] _buttons_Start;
    [SerializeField]
    PauseMenuButton[] _buttons_Cont;
    [Space(10f)]
    [SerializeField]
    Text _versionText;
    [Space(10f)]
    [SerializeField]
    RectTransform _pointerT;
    [Space(10f)]
    [SerializeField]
    RectTransform[] _logo_Transforms;
    [SerializeField]
    Image[] _logo_Images;
    [SerializeField]
    AnimationCurve _logo_TurnCurve;

    System.Action   _continueCallback, _startCallback, _settingsCallback, _collectionCallback, _quitCallback;

    const float _controlPauseTime = 0.25f;
    const float _minItemForce = 5f, _maxItemForce = 10f;
    const float _itemBorderScale = 1.2f;
    /// <summary>
    /// Each logo alternates a 3 s pause with a 1 s turn through a full 360°.
    /// </summary>
    const float _logo_TurnAngle = 360f, _logo_TurnTime = 1f, _logo_PauseTime = 3f;

    /// <summary>
    /// Per-logo phase from 0 to 1 within the current pause or turn, whether the logo is pausing,
    /// and whether it is currently visible.
    /// </summary>
    float[]         _logo_Ts;
    bool[]          _logo_isPaused, _logo_isShown;
    int             _curButtonId;
    Vector3         _lastDir;
    float           _controlT;
    Vector2         _pointerPos;
    List<int>       _logoIds;
    PauseMenuButton[] _buttons;

    public override void Init()
    {
        base.Init();
        _pointerPos = _pointerT.anchoredPosition;
        _logo_Ts = new float[_logo_Transforms.Length];
        _logo_isPaused = new bool[_logo_Transforms.Length];
        _logo_isShown = new bool[_logo_Transforms.Length];
        _logoIds = new List<int>(_logo_Transforms.Length);
    }

    public override void Show()
    {
        base.Show();
        
        for (int i = 0; i < _buttons.Length; i++)
        {
            _buttons[i].SetState(false);
        }
        _controlT = 0f;
        _curButtonId = 0;
        _buttons[_curButtonId].SetState(true);
        _pointerPos.y = _buttons[_curButtonId].GetPosition().y;
        _pointerT.anchoredPosition = _pointerPos;

        for (int i = 0; i < _logo_Transforms.Length; i++)
        {
            _logo_Images[i].enabled = true;
            _logo_Images[i].color = Color.clear;
            _logo_Transforms[i].localEulerAngles = Vector3.zero;
            _logoIds.Add(i);
            _logo_isPaused[i] = true;
            _logo_isShown[i] = false;
        }
        
        int index;
        int j = 0;
        // Picks logos in random order and gives the j-th pick a phase of -0.03·j. Paused phases
        // advance at one third per second, so four logos begin their first pause 0, 0.09, 0.18 and
        // 0.27 s apart in shuffled order. The loop also empties _logoIds for the next Show.
        while (_logoIds.Count > 0)
        {
            index = _logoIds[Random.Range(0, _logoIds.Count)];
            _logo_Ts[index] = -j * 0.03f;
            _logoIds.Remove(index);
            j++;
        }
    }

    public override void Hide()
    {
        base.Hide();
    }

    void Update()
    {
        if (IsActive)
        {
            if (!IsLocked)
                CheckControls();
            // Logos keep animating while the panel is locked; only input handling waits.
            OnAnimateLogo();
        }
    }

    void CheckControls()
    {
        Vector3 dir = InputManager.GetAxisDirection(true);
        bool step = false;
        _controlT -= Time.deltaTime / _controlPauseTime;
        // A fresh press or a reversal on x steps at once and restarts the timer; holding the
        // direction steps every 0.25 s as the timer runs out. Only the x axis is read.
        if (_controlT <= 0f) { _controlT++; step = true; }

        if (_lastDir.x == 0f && dir.x != 0f) { step = true; _controlT = 1f; }
        else if (_lastDir.x != 0f) { if (((_lastDir.x > 0f && dir.x < 0f) || (_lastDir.x < 0f && dir.x > 0f))) { step = true; _controlT = 1f; } }

        if (step)
        {
            // Positive x selects the next button, wrapping to index 0, and plays the menu-down
            // sound; negative x selects the previous one.
            if (dir.x > 0f)
            {
                _buttons[_curButtonId].SetState(false);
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
                if (_curButtonId < 0) _curButtonId = _buttons.Length - 1;
                _buttons[_curButtonId].SetState(true);
                _pointerPos.y = _buttons[_curButtonId].GetPosition().y;
                _pointerT.anchoredPosition = _pointerPos;
                AudioManager.instance.PlaySFX(SFX.MENU_UP);
            }
        }
        _lastDir = dir;

        if (InputManager.CheckButtonDown(InputManager.Action.ACCEPT))
        {
            _buttons[_curButtonId].OnClicked();
            AudioManager.instance.PlaySFX(SFX.MENU_ACCEPT);
        }
    }

    void OnAnimateLogo()
    {
        for (int i = 0; i < _logo_Ts.Length; i++)
        {
            // During a turn a visible logo goes clear once its phase reaches 0.675, and a hidden
            // one turns white at 0.375. Each turn therefore either hides or reveals the logo.
            _logo_Ts[i] += Time.deltaTime / (_logo_isPaused[i] ? _logo_PauseTime : _logo_TurnTime);
            if (!_logo_isPaused[i] && _logo_isShown[i] && _logo_Ts[i] >= 0.675f) _logo_Images[i].color = Color.clear;
            else if (!_logo_isPaused[i] && !_logo_isShown[i] && _logo_Ts[i] >= 0.375f) _logo_Images[i].color = Color.white;
            // The mode flips at the end of each phase, but only the end of a turn flips
            // visibility. A logo therefore shows through one pause and stays hidden through the
            // next.
            if (_logo_Ts[i] >= 1f)
            {
                if (!_logo_isPaused[i]) _logo_isShown[i] = !_logo_isShown[i];
                _logo_isPaused[i] = !_logo_isPaused[i];
                _logo_Ts[i] = 0f;
                _logo_Transforms[i].localEulerAngles = Vector3.zero;
            }

            // The turn angle is the curve value times 360 about the negative y axis. Paused logos
            // stay at the zero rotation set above.
            if (!_logo_isPaused[i])
                _logo_Transforms[i].localEulerAngles = _logo_TurnCurve.Evaluate(_logo_Ts[i]) * _logo_TurnAngle * Vector3.down;
        }
    }

    public void SetCallbacks(System.Action onContinue, System.Action onStart, System.Action onSettings, System.Action onCollection, System.Action onQuit)
    {
        _continueCallback = onContinue;
        _startCallback = onStart;
        _settingsCallback = onSettings;
        _collectionCallback = onCollection;
        _quitCallback = onQuit;
    }

    public void SetVersion(string version)
    {
        _versionText.text = version;
    }

    public void SetButtons(bool isContinue)
    {
        // Activates one button set and deactivates the other. The chosen set becomes the list that
        // is navigated, so switching needs another call before Show.
        if (isContinue)
        {
            for (int i = 0; i < _buttons_Cont.Length; i++)
            {
                _buttons_Cont[i].SetActive(true);
            }
            for (int i = 0; i < _buttons_Start.Length; i++)
            {
                _buttons_Start[i].SetActive(false);
            }
            _buttons = _buttons_Cont;
        }
        else
        {
            for (int i = 0; i < _buttons_Cont.Length; i++)
            {
                _buttons_Cont[i].SetActive(false);
            }
            for (int i = 0; i < _buttons_Start.Length; i++)
            {
                _buttons_Start[i].SetActive(true);
            }
            _buttons = _buttons_Start;
        }
    }

    public void OnContinueClicked()
    {
        _continueCallback();
    }

    public void OnStartClicked()
    {
        _startCallback();
    }

    public void OnSettingsClicked()
    {
        _settingsCallback();
    }

    public void OnCollectionClicked()
    {
        _collectionCallback();
    }

    public void OnQuitClicked()
    {
        _quitCallback();
    }
}
