/*
 * Drives a three-row audio settings menu from axis input. Horizontal input moves the highlight
 * between the master, music and sound-effect rows, wrapping at both ends. Vertical input asks the
 * owner, through callbacks, to raise or lower the highlighted volume. The owner sends the results
 * back through SetVolumeText, so the panel itself keeps no volume values.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using System.Text;
using UnityEngine.SceneManagement;

public class AudioSettingsPanel : Panel
{
	#region Variables

	/// <summary>
	/// Seconds between repeated actions while a direction is held; CheckControls divides deltaTime
	/// by it so _controlT falls from 1 to 0 over this span.
	/// </summary>
	private const float _controlPauseTime = 0.25f;

	[SerializeField] private Text _masterVolText;
	[SerializeField] private Text _musicVolText;
	[SerializeField] private Text _sfxVolText;

	[SerializeField, Space(10)] private SettingsField _masterVolField;
	[SerializeField] private SettingsField _musicVolField;
	[SerializeField] private SettingsField _sfxVolField;

	[SerializeField, Space(10)] private RectTransform _pointerT;

	/// <summary>
	/// This and the two volume callbacks are invoked without a null check, so SetCallbacks must run
	/// before the panel handles input.
	/// </summary>
	private System.Action _settingsMenuCallback;

	private System.Action<AudioSettingsManager.VolumeTypes> _nextVolCallback;
	private System.Action<AudioSettingsManager.VolumeTypes> _prevVolCallback;

	/// <summary>
	/// Reused for every label in SetVolumeText; it is created in Init, so Init must run before
	/// SetVolumeText.
	/// </summary>
	private StringBuilder _builder;

	/// <summary>
	/// Index into States of the highlighted row; the ++ and -- moves rely on the enum values
	/// running 0, 1, 2 in row order.
	/// </summary>
	private int _curStateId;

	private Vector3 _lastDir;
	private float _controlT;

	/// <summary>
	/// Only y is rewritten on moves, so x keeps the value read in Init.
	/// </summary>
	private Vector2 _pointerPos;

	#endregion // Variables

	#region Init

	public override void Init()
	{
		base.Init();

		_builder = new StringBuilder(10);

		_pointerPos = _pointerT.anchoredPosition;
	}

	public override void Show()
	{
		base.Show();

		// A zero timer makes the first CheckControls after opening act at once, so a direction
		// already held moves immediately.
		_curStateId = 0;
		_controlT = 0;

		// state 2 buttons to false
		_masterVolField.SetState(true);
		_musicVolField.SetState(false);
		_sfxVolField.SetState(false);

		_pointerPos.y = _masterVolField.GetPosition().y;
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

		// At 60 fps deltaTime is about 0.0167, so each frame subtracts about 0.067 and the timer
		// crosses zero about every 15 frames (0.25 s). Adding 1 instead of resetting keeps that
		// rhythm, and with no direction held the flag turns true but no branch acts.
		_controlT -= Time.deltaTime / _controlPauseTime;

		if (_controlT <= 0)
		{
			_controlT += 1;

			doAction = true;
		}

		// A press from rest or a change of sign acts on this frame and restarts the full wait, so
		// taps respond instantly while holds repeat.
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

		if (_lastDir.y == 0 && dir.y != 0)
		{
			doAction = true;
			_controlT = 1;
		}
		else if (_lastDir.y != 0)
		{
			if (_lastDir.y > 0 && dir.y < 0 || _lastDir.y < 0 && dir.y > 0)
			{
				doAction = true;
				_controlT = 1;
			}
		}

		// Horizontal input is tested first in each row, so a diagonal moves the highlight and its
		// vertical part is ignored.
		switch ((States)_curStateId)
		{
			case States.MASTER_VOL:
				if (doAction)
				{
					if (dir.x > 0)
					{
						_masterVolField.SetState(false);
						_curStateId++;
						_musicVolField.SetState(true);

						_pointerPos.y = _musicVolField.GetPosition().y;
						_pointerT.anchoredPosition = _pointerPos;

						AudioManager.instance.PlaySFX(SFX.MENU_DOWN);
					}
					else if (dir.x < 0)
					{
						_masterVolField.SetState(false);
						_curStateId = (int)States.SFX_VOL;
						_sfxVolField.SetState(true);

						_pointerPos.y = _sfxVolField.GetPosition().y;
						_pointerT.anchoredPosition = _pointerPos;

						AudioManager.instance.PlaySFX(SFX.MENU_UP);
					}
					else if (dir.y > 0)
					{
						// The new level comes back through SetVolumeText, not from this call.
						_nextVolCallback.Invoke(AudioSettingsManager.VolumeTypes.MASTER);

						AudioManager.instance.PlaySFX(SFX.MENU_UP);
					}
					else if (dir.y < 0)
					{
						_prevVolCallback.Invoke(AudioSettingsManager.VolumeTypes.MASTER);

						AudioManager.instance.PlaySFX(SFX.MENU_DOWN);
					}
				}

				break;

			case States.MUSIC_VOL:
				if (doAction)
				{
					if (dir.x > 0)
					{
						_musicVolField.SetState(false);
						_curStateId++;
						_sfxVolField.SetState(true);

						_pointerPos.y = _sfxVolField.GetPosition().y;
						_pointerT.anchoredPosition = _pointerPos;

						AudioManager.instance.PlaySFX(SFX.MENU_DOWN);
					}
					else if (dir.x < 0)
					{
						_musicVolField.SetState(false);
						_curStateId--;
						_masterVolField.SetState(true);

						_pointerPos.y = _masterVolField.GetPosition().y;
						_pointerT.anchoredPosition = _pointerPos;

						AudioManager.instance.PlaySFX(SFX.MENU_UP);
					}
					else if (dir.y > 0)
					{
						_nextVolCallback.Invoke(AudioSettingsManager.VolumeTypes.MUSIC);

						AudioManager.instance.PlaySFX(SFX.MENU_UP);
					}
					else if (dir.y < 0)
					{
						_prevVolCallback.Invoke(AudioSettingsManager.VolumeTypes.MUSIC);

						AudioManager.instance.PlaySFX(SFX.MENU_DOWN);
					}
				}

				break;

			case States.SFX_VOL:
				if (doAction)
				{
					if (dir.x > 0)
					{
						_sfxVolField.SetState(false);
						_curStateId = (int)States.MASTER_VOL;
						_masterVolField.SetState(true);

						_pointerPos.y = _masterVolField.GetPosition().y;
						_pointerT.anchoredPosition = _pointerPos;

						AudioManager.instance.PlaySFX(SFX.MENU_DOWN);
					}
					else if (dir.x < 0)
					{
						_sfxVolField.SetState(false);
						_curStateId--;
						_musicVolField.SetState(true);

						_pointerPos.y = _musicVolField.GetPosition().y;
						_pointerT.anchoredPosition = _pointerPos;

						AudioManager.instance.PlaySFX(SFX.MENU_UP);
					}
					else if (dir.y > 0)
					{
						_nextVolCallback.Invoke(AudioSettingsManager.VolumeTypes.SFX);

						AudioManager.instance.PlaySFX(SFX.MENU_UP);
					}
					else if (dir.y < 0)
					{
						_prevVolCallback.Invoke(AudioSettingsManager.VolumeTypes.SFX);

						AudioManager.instance.PlaySFX(SFX.MENU_DOWN);
					}
				}

				break;
		}

		_lastDir = dir;

		// Cancel is checked every frame, apart from the repeat timer.
		if (InputManager.CheckButtonDown(InputManager.Action.CANCEL))
		{
			_settingsMenuCallback.Invoke();

			AudioManager.instance.PlaySFX(SFX.MENU_CANCEL);
		}
	}

	public void SetCallbacks(System.Action onSettingsMenu, System.Action<AudioSettingsManager.VolumeTypes> onPrevVol,
						System.Action<AudioSettingsManager.VolumeTypes> onNextVol)
	{
		_settingsMenuCallback = onSettingsMenu;

		_prevVolCallback = onPrevVol;
		_nextVolCallback = onNextVol;
	}

	/// <summary>
	/// Builds the label from percent, e.g. 75 gives "75%", and passes value unchanged to the row's
	/// bar; any other type is ignored.
	/// </summary>
	public void SetVolumeText(AudioSettingsManager.VolumeTypes type, int percent, float value)
	{
		_builder.Remove(0, _builder.Length);
		_builder.Append(percent);
		_builder.Append("%");

		switch (type)
		{
			case AudioSettingsManager.VolumeTypes.MASTER:
				_masterVolText.text = _builder.ToString();
				_masterVolField.SetBgBarSize(value);
				break;

			case AudioSettingsManager.VolumeTypes.MUSIC:
				_musicVolText.text = _builder.ToString();
				_musicVolField.SetBgBarSize(value);
				break;

			case AudioSettingsManager.VolumeTypes.SFX:
				_sfxVolText.text = _builder.ToString();
				_sfxVolField.SetBgBarSize(value);
				break;

			default:
				break;
		}
	}

	#region State Management

	private enum States
	{
		MASTER_VOL,
		MUSIC_VOL,
		SFX_VOL,
	}

	#endregion // State Management
}
