/*
 * A name-entry panel that wraps an InputField and turns accept, cancel and keyboard actions into
 * callbacks from its owner. SetCallbacks must run before the panel is active and unlocked, because
 * CheckControls calls the callbacks without null checks. Focus on the input field follows panel
 * state: Unlock activates it, and Hide and Lock deactivate it. Show highlights the OK button and
 * moves the pointer level with it.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class SetNamePanel : Panel {

    private const float _controlPauseTime = 0.25f;

    [SerializeField]
    private InputField _nameField;
    [SerializeField]
    private Text _nameFieldPlaceholder;
    [SerializeField]
    private PauseMenuButton _okButton;

    [Space(10)]
    [SerializeField]
    private RectTransform _pointerT;

    private Action<string> _setNameCallback;
    private Action _backCallback;
    private Action _keyboardCallback;

    private Vector3 _lastDir;
    private float _controlT;

    private Vector2 _pointerPos;

    private EventSystem _eventSystem;

    public InputField InputField {
        get {
            return _nameField;
        }
    }

    public override void Init() {
        base.Init();

        _eventSystem = EventSystem.current;

        // Keeps the layout's x; Show only replaces y.
        _pointerPos = _pointerT.anchoredPosition;
    }

    public override void Show() {
        base.Show();

        _controlT = 0f;

        // Show resets _controlT; no other code shown reads it.
        _okButton.SetState(true);
        _pointerPos.y = _okButton.GetPosition().y;
        _pointerT.anchoredPosition = _pointerPos;
    }

    public override void Unlock() {
        base.Unlock();

        _nameField.ActivateInputField();
    }

    public override void Hide() {
        base.Hide();

        _nameField.DeactivateInputField();
    }

    public override void Lock() {
        base.Lock();

        _nameField.DeactivateInputField();
    }

    private void Update() {
        // Input is ignored while locked, so a locked panel neither submits nor runs callbacks.
        if (IsActive && (!_isLocked)) {
            CheckControls();
        }
    }

    private void CheckControls() {
        if (InputManager.CheckButtonDown(InputManager.Action.ACCEPT_NO_LETTERS)) {
            // An empty name is not submitted; the field is refocused so typing can continue.
            if (_nameField.text.Length > 0) {
                _setNameCallback(_nameField.text);

                AudioManager.instance.PlaySFX(SFX.MENU_ACCEPT);
            } else {
                _nameField.ActivateInputField();
            }
        } else if (InputManager.CheckButtonDown(InputManager.Action.CANCEL)) {
            _backCallback();

            AudioManager.instance.PlaySFX(SFX.MENU_CANCEL);
        } else if (InputManager.CheckButtonDown(InputManager.Action.KEYBOARD)) {
            _keyboardCallback();
        }
    }

    public void SetCallbacks(Action<string> onSetName, Action onBack, Action onKeyboard) {
        _setNameCallback = onSetName;
        _backCallback = onBack;
        _keyboardCallback = onKeyboard;
    }

    public void SetPresetName(string name) {
        // Placeholder and text get the same value, so if the player clears the field the preset
        // still shows as a hint.
        _nameFieldPlaceholder.text = name;
        _nameField.text = name;
    }
}
