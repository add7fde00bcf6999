/*
 * Shows intro dialogue one line at a time, with a rocking portrait and a delayed skip hint.
 * ShowDialogLine clears the text field, starts typing and enters TEXTING. In that state Update
 * advances the text and a short no-skip timer. When the field reports the full text shown,
 * OnTextShown switches to IDLE and enables the next or close icon for the line state. Pressing
 * Action calls the skip callback with false; SkipDialogLine then either completes the current line
 * or reports that it may advance.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class IntroDialogPanel : Panel
{
	private enum DIALOG_PANEL_STATE
	{
		TEXTING,
		IDLE
	}


	/// <summary>
	/// No-skip delay: a line cannot be cut short until 0.25 s after it starts, unless speedrun mode
	/// is on.
	/// </summary>
	const float _nonSkipTime = 0.25f;			// magic numbers
	const float _portraitTime = 1f;
	const float _portraitTurnAngle = 5f;
	const float _skipIntroShowTime = 2f;

	[SerializeField]
	private RichText _textField;
	[SerializeField]
	private Image _portraitImage;
	
	private System.Action<bool> _skipDialogCallback;
	private System.Action _endLineCallback;

	[SerializeField]
	private Image _nextIcon;
	[SerializeField]
	private Image _closeIcon;

	[SerializeField]
	private AnimationCurve _portraitTurnCurve;

	[SpaceAttribute(10)]
	[SerializeField]
	private Image _skip_Bg;
	[SerializeField]
	private RichText _skip_Text;
	private string _skipText = "hold {B}/{<} to skip intro";

	//_____________________________________________________________________

	private DIALOG_PANEL_STATE _curPanelState = DIALOG_PANEL_STATE.IDLE;
	private bool _isFullText;
	private DialogPanel.DialogLineState _lineState;
	private float _skipT;
	private float _portraitT;
	private float _skipIntroT;
	private bool _isPortraitUpdating;
	private bool _isShowingSkipIntro;
	private string _text;
	private RectTransform _portraitImage_T;

	// PUBLIC METHODS
	//_____________________________________________________________________

	public override void Init()
	{
		base.Init();

		_textField.Init(OnTextShown);
		_portraitImage_T = _portraitImage.GetComponent<RectTransform>();

		// The skip text field gets no completion callback.
		_skip_Text.Init(null);
	}


	// INTERNAL METHODS
	//_____________________________________________________________________

	// Update is called once per frame
	void Update()
	{
		if (IsActive && !_isLocked)
		{
			CheckControls();
			CheckPanelState();
			if (_isPortraitUpdating)
			{
				UpdatePortrait();
			}
			if (_isShowingSkipIntro)
			{
				OnShowSkipIntro();
			}
		}
	}

	private void CheckControls()
	{
		if (InputManager.CheckButtonDown(InputManager.Action.ACTION))
		{
			_skipDialogCallback(false);
		}
	}
	private void CheckPanelState()
	{
		switch (_curPanelState) 
		{
			case DIALOG_PANEL_STATE.TEXTING:	OnText();					break;
			default:						 								break;
		}
	}

	private void UpdatePortrait()
	{
		// While texting the portrait rocks in a loop by wrapping t; once idle it stops at the end
		// of the current cycle.
		_portraitT += Time.deltaTime / _portraitTime;
		if (_portraitT >= 1f)
		{
			if (_curPanelState == DIALOG_PANEL_STATE.TEXTING)
			{
				_portraitT -= 1f;
			}
			else
			{
				_portraitT = 0f;
				_isPortraitUpdating = false;
			}
		}
		// The curve value is centred and scaled to ±5°: a value of 0 gives -5°, 0.5 gives 0° and 1
		// gives +5°.
		_portraitImage_T.localEulerAngles = Vector3.forward * _portraitTurnAngle * (_portraitTurnCurve.Evaluate(_portraitT) - 0.5f) * 2f;
	}

	private void OnShowSkipIntro()
	{
		// The skip hint appears only after 2 s of ShowSkipText(true) and stays until
		// ShowSkipText(false).
		_skipIntroT += Time.deltaTime / _skipIntroShowTime;
		if (_skipIntroT >= 1f)
		{
			_skip_Bg.enabled = true;
			_skip_Text.ShowTextImmediately(_skipText);
			_isShowingSkipIntro = false;
		}
	}

	private void OnText()
	{
		// _skipT reaches 1 after 0.25 s of typing; OnTextShown also sets it to 1 when typing ends
		// first.
		_skipT += Time.deltaTime / _nonSkipTime;
		_textField.UpdateText();
	}
	private void OnTextShown()
	{
		_skipT = 1f;
		_isFullText = true;
		if (_lineState == DialogPanel.DialogLineState.NOT_LAST)
		{
			_nextIcon.enabled = true;
		}
		else if (_lineState == DialogPanel.DialogLineState.LAST)
		{
			_closeIcon.enabled = true;
		}
		_curPanelState = DIALOG_PANEL_STATE.IDLE;
		if (_endLineCallback != null)
		{
			_endLineCallback();
		}
	}


	public void SetCallbacks(Action<bool> onSkipDialog)
	{
		_skipDialogCallback = onSkipDialog;
	}
	public void SetPortrait(Sprite sprite)
	{
		_portraitImage.sprite = sprite;
	}
	public void ShowPortrait()
	{
		_portraitImage.enabled = true;
	}
	public void HidePortrait()
	{
		_portraitImage.enabled = false;
	}
	public void ShowDialogLine(string text, List<int> pauseIds, bool isWhisper, DialogPanel.DialogLineState state)
	{
		if (!IsActive)
		{
			Show();
		}

		_lineState = state;

		_nextIcon.enabled = false;
		_closeIcon.enabled = false;
		_isPortraitUpdating = true;

		_skipT = 0f;
		_isFullText = false;
		_text = text;
		_textField.Clear();
		
		_textField.ShowText(text, pauseIds, isWhisper);
		_curPanelState = DIALOG_PANEL_STATE.TEXTING;
	}
	/// <summary>
	/// Clears the text and both icons only; the panel state and portrait are left as they are.
	/// </summary>
	public void HideText(int charId, bool immediately = false)
	{
		_textField.Clear();
		
		_nextIcon.enabled = false;
		_closeIcon.enabled = false;
	}

	public void ShowSkipText(bool state)
	{
		if (state)
		{
			_isShowingSkipIntro = true;
		}
		else
		{
			_isShowingSkipIntro = false;
			_skip_Bg.enabled = false;
			_skip_Text.Clear();
		}
	}

	/// <summary>
	/// Without speedrun, a call 0.1 s into a line returns false and changes nothing; a call at 0.3
	/// s shows the full text, switches to IDLE, enables the right icon and returns false; the next
	/// call returns true. With speedrun active the no-skip delay is ignored.
	/// </summary>
	public bool SkipDialogLine(int charId)
	{
		if ((SpeedrunManager.instance != null && SpeedrunManager.instance.IsActivated) || _skipT >= 1f)
		{
			if (!_isFullText)
			{
				_isFullText = true;
				_textField.ShowTextImmediately(_text);
				_curPanelState = DIALOG_PANEL_STATE.IDLE;
				if (_endLineCallback != null)
				{
					_endLineCallback();
				}
				if (_lineState == DialogPanel.DialogLineState.NOT_LAST)
				{
					_nextIcon.enabled = true;
				}
				else if (_lineState == DialogPanel.DialogLineState.LAST)
				{
					_closeIcon.enabled = true;
				}
				return false;
			}
		}
		// Reached once the text is complete or a skip was not yet allowed; only the second case
		// returns false.
		if (!_isFullText)
		{
			if (SpeedrunManager.instance == null || !SpeedrunManager.instance.IsActivated)
			{
				if (_skipT < 1f)
				{
					return false;
				}
			}
		}
			
		return true;
	}
}
