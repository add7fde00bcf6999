/*
 * Runs a vertical list of menu buttons from horizontal axis input. Right and left move the
 * highlight and pointer with wrap-around, ACCEPT clicks the highlighted button and CANCEL calls
 * the back callback. A fresh press or a reversal acts at once, and a held direction repeats every
 * 0.25 s. The click handlers forward to callbacks, which must be set through SetCallbacks before
 * they or CANCEL fire.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class ControlsSettingsPanel : Panel
{
	#region Variables

	private const float _controlPauseTime = 0.25f;

	[SerializeField] private PauseMenuButton[] _buttons;

	[SerializeField, Space(10)] private RectTransform _pointerT;

	private System.Action _backCallback;
	private System.Action _mouseCallback;
	private System.Action _keyboardCallback;
	private System.Action _gamepadCallback;

	private System.Action _keyMappingCallback;

	private int _curButtonId;

	private Vector3 _lastDir;
	private float _controlT;

	private Vector2 _pointerPos;

	#endregion // Variables

	#region Init

	public override void Init()
	{
		base.Init();

		_pointerPos = _pointerT.anchoredPosition;
	}

	public override void Show()
	{
		base.Show();

		// Clears every highlight before marking index 0, so the list needs at least one button.
		for (int i = 0; i < _buttons.Length; i++)
		{
			_buttons[i].SetState(false);
		}

		_controlT = 0;

		_curButtonId = 0;
		_buttons[_curButtonId].SetState(true);

		_pointerPos.y = _buttons[_curButtonId].GetPosition().y;
		_pointerT.anchoredPosition = _pointerPos;
	}

	#endregion // Init

	private void Update()
	{
		if (IsActive && !_isLocked)
		{
			CheckControls();
		}
	}

	private void CheckControls()
	{
		Vector3 dir = InputManager.GetAxisDirection(true);

		bool doAction = false;

		// Only the x axis is used here, so vertical input never acts.
		_controlT -= Time.deltaTime / _controlPauseTime;

		if (_controlT <= 0)
		{
			_controlT += 1;

			doAction = true;
		}

		if (_lastDir.x == 0 && dir.x != 0)
		{
			doAction = true;
			_controlT = 1;
		}
		else if (_lastDir.x != 0)
		{
			if (_lastDir.x > 0 && dir.x < 0 || _lastDir.x < 0 && dir.x > 0)
			{
				doAction = true;
				_controlT = 1;
			}
		}

		if (doAction && dir.x > 0)
		{
			_buttons[_curButtonId].SetState(false);

			// With 4 buttons, index 3 wraps to (3 + 1) % 4 = 0.
			_curButtonId = (_curButtonId + 1) % _buttons.Length;

			_buttons[_curButtonId].SetState(true);

			_pointerPos.y = _buttons[_curButtonId].GetPosition().y;
			_pointerT.anchoredPosition = _pointerPos;

			AudioManager.instance.PlaySFX(SFX.MENU_DOWN);
		}
		else if (doAction && dir.x < 0)
		{
			_buttons[_curButtonId].SetState(false);

			// Moving back from index 0 wraps to the last button.
			_curButtonId--;
			if (_curButtonId < 0)
				_curButtonId = _buttons.Length - 1;

			_buttons[_curButtonId].SetState(true);

			_pointerPos.y = _buttons[_curButtonId].GetPosition().y;
			_pointerT.anchoredPosition = _pointerPos;

			AudioManager.instance.PlaySFX(SFX.MENU_UP);
		}

		_lastDir = dir;

		// ACCEPT is tested before CANCEL, so at most one of them acts per frame.
		if (InputManager.CheckButtonDown(InputManager.Action.ACCEPT))
		{
			_buttons[_curButtonId].OnClicked();

			AudioManager.instance.PlaySFX(SFX.MENU_ACCEPT);
		}
		else if (InputManager.CheckButtonDown(InputManager.Action.CANCEL))
		{
			_backCallback.Invoke();

			AudioManager.instance.PlaySFX(SFX.MENU_CANCEL);
		}
	}

	public void SetCallbacks(Action onBack, Action onMouse, Action onKeyboard, Action onGamepad, Action onKeyMapping)
	{
		_backCallback = onBack;
		_mouseCallback = onMouse;
		_keyboardCallback = onKeyboard;
		_gamepadCallback = onGamepad;
		_keyMappingCallback = onKeyMapping;
	}

	public void OnMouseClicked()
	{
		_mouseCallback.Invoke();
	}

	public void OnKeyboardClicked()
	{
		_keyboardCallback.Invoke();
	}

	public void OnGamepadClicked()
	{
		_gamepadCallback.Invoke();
	}

	public void OnKeyMappingClicked()
	{
		_keyMappingCallback.Invoke();
	}
}
