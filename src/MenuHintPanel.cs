/*
 * Shows a hint bar that slides up after the player has gone 3 s without holding any of the hint's
 * actions, and slides back down once one of them is held. SetHint supplies the text, actions and
 * height and snaps the bar down. Update runs the 0.25 s slide even while the panel is locked.
 * While unlocked it polls CheckControls, which is paused during each slide.
 */
using UnityEngine;
using UnityEngine.UI;

public class MenuHintPanel : Panel {
    [SerializeField]
    RectTransform _panel_T;
    [SerializeField]
    RectTransform _hintContainer_T;
    [SerializeField]
    RichText _text;
    [SerializeField]
    AnimationCurve _showCurve;

    const float _showTime = 0.25f;
    const float _showPauseTime = 3f;
    /// <summary>
    /// The hidden bar sits 95 below its shown position; 75 is the default height of the hint
    /// container.
    /// </summary>
    const float _showHeight = 95f, _defPanelHeight = 75f;
    bool _isShowing, _isHiding, _isVisible, _isCheckingControls;
    float _showT, _pauseT;
    InputManager.Action[] _actions;
    bool _isCheckingAxis;

    public override void Init() {
        base.Init();
        _text.Init(null);
    }

    public override void Show() {
        base.Show();
        _pauseT = 0f;
        _showT = 0f;
        _isCheckingControls = true;
        _isHiding = false;
        _isShowing = false;
        _isVisible = false;
        // Show starts the bar hidden with the idle timer at zero, so the hint first appears 3 s
        // later unless a listed action is held.
        _panel_T.anchoredPosition = -_showHeight * Vector3.up;
    }

    public override void Hide() {
        base.Hide();
    }

    void Update() {
        if (IsActive) {
            if (_isShowing)
                OnShow();
            else if (_isHiding)
                OnHide();
            if (!IsLocked) {
                if (_isCheckingControls)
                    CheckControls();
            }
        }
    }

    void OnShow() {
        _showT += Time.deltaTime / _showTime;
        if (_showT >= 1f) {
            _showT = 1f;
            _isShowing = false;
            _isCheckingControls = true;
            _isVisible = true;
        }
        // Offset is -95·(1 − curve): -95 at phase 0 and 0 once the curve reaches 1.
        _panel_T.anchoredPosition = -_showHeight * (1f - _showCurve.Evaluate(_showT)) * Vector3.up;
    }

    void OnHide() {
        _showT -= Time.deltaTime / _showTime;
        if (_showT <= 0f) {
            _showT = 0f;
            _isHiding = false;
            _isCheckingControls = true;
            _isVisible = false;
        }
        _panel_T.anchoredPosition = -_showHeight * (1f - _showCurve.Evaluate(_showT)) * Vector3.up;
    }

    void OnHideImmediately() {
        _showT = 0f;
        _isShowing = false;
        _isHiding = false;
        _isCheckingControls = true;
        _isVisible = false;
        _panel_T.anchoredPosition = -_showHeight * (1f - _showCurve.Evaluate(_showT)) * Vector3.up;
    }

    void CheckControls() {
        if (_isVisible) {
            if (_isCheckingAxis) {
                Vector3 axis = InputManager.GetAxisDirection(true);
                if (axis.x != 0f || axis.y != 0f) {
                    _isCheckingControls = false;
                    _isHiding = true;
                    _isShowing = false;
                }
            }
            for (int i = 0; i < _actions.Length; i++) {
                if (InputManager.CheckButton(_actions[i])) {
                    _isCheckingControls = false;
                    _isHiding = true;
                    _isShowing = false;
                    break;
                }
            }
        }
        else {
            // While the bar is hidden, holding any listed action restarts the 3 s idle timer; axis
            // input alone does not.
            for (int i = 0; i < _actions.Length; i++) {
                if (InputManager.CheckButton(_actions[i])) {
                    _pauseT = 0f;
                }
            }
            _pauseT += Time.deltaTime / _showPauseTime;
            if (_pauseT >= 1f) {
                _pauseT = 0f;
                _isCheckingControls = false;
                _isHiding = false;
                _isShowing = true;
            }
        }
    }

    /// <summary>
    /// _actions must be set before the panel updates while active, since CheckControls reads its
    /// length. The container keeps the bar's width and takes the given height.
    /// </summary>
    public void SetHint(string text, InputManager.Action[] actions, float panelHeight = _defPanelHeight) {
        OnHideImmediately();
        _text.ShowTextImmediately(text);
        _actions = actions;
        _hintContainer_T.sizeDelta = new Vector2(_panel_T.sizeDelta.x, panelHeight);
        _isCheckingAxis = false;
        // Any of the four menu directions turns on axis checking, so moving the axis also hides
        // the visible bar.
        for (int i = 0; i < _actions.Length; i++) {
            if (_actions[i] == InputManager.Action.MENU_LEFT
                || _actions[i] == InputManager.Action.MENU_RIGHT
                || _actions[i] == InputManager.Action.MENU_UP
                || _actions[i] == InputManager.Action.MENU_DOWN) {
                _isCheckingAxis = true;
                break;
            }
        }
    }
}
