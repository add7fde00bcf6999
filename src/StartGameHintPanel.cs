/*
 * A hint panel that both accept and cancel close: each calls OnSelect on the OK button, and only
 * the sound differs. OnOkClicked runs the close callback from SetCallbacks, which must be set
 * first.
 */
using System;
using UnityEngine;

public class StartGameHintPanel : Panel {

    [SerializeField]
    private SettingsButton _okButton;

    private Action _ok_Callback;

    private void Update() {
        if (IsActive && (!_isLocked)) {
            CheckControls();
        }
    }

    private void CheckControls() {
        Vector3 dir = InputManager.GetAxisDirection();

        bool isChanged = false;

        if (InputManager.CheckButtonDown(InputManager.Action.ACCEPT)) {
            // Accept and cancel take the same path, so the hint cannot be dismissed without
            // confirming.
            _okButton.OnSelect();
            AudioManager.instance.PlaySFX(SFX.MENU_ACCEPT);
        } else if (InputManager.CheckButtonDown(InputManager.Action.CANCEL)) {
            _okButton.OnSelect();
            AudioManager.instance.PlaySFX(SFX.MENU_CANCEL);
        }
    }

    public void SetCallbacks(Action onClose) {
        _ok_Callback = onClose;
    }

    public void OnOkClicked() {
        _ok_Callback();
    }
}
