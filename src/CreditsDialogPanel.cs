/*
 * Shows credit dialog lines through a RichText field that reveals text frame by frame.
 * ShowDialogLine enters the TEXTING state, in which Update advances the reveal and a skip timer
 * while the portrait rocks along a curve. The line is finished either by the field's completion
 * callback, registered in Init, or by SkipDialogLine. Either way the state becomes IDLE and the
 * next or close icon appears, depending on the line state. The action button only reports to the
 * skip callback; SkipDialogLine's result says whether the line may be left.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CreditsDialogPanel : Panel
{
    [SerializeField]
    private RichText _textField;

    [SerializeField]
    private Image _portraitImage;

    /// <summary>
    /// The time after a line starts during which a skip is refused; _skipT reaches 1 once it has
    /// passed.
    /// </summary>
    private const float _nonSkipTime = 0.25f;

    private Action<bool> _skipDialogCallback;
    private Action _endLineCallback;

    [SerializeField]
    private Image _nextIcon;

    [SerializeField]
    private Image _closeIcon;

    private bool _isFullText;
  
    private DialogPanel.DialogLineState _lineState;

    private float _skipT;

    private const float _portraitTime = 1f;
    [SerializeField]
    private AnimationCurve _portraitTurnCurve;
    private const float _portraitTurnAngle = 5f;
    private float _portraitT;

    private RectTransform _portraitImage_T;
    private bool _isPortraitUpdating;

    private string _text;

    private DIALOG_PANEL_STATE _curPanelState = DIALOG_PANEL_STATE.IDLE;
    private enum DIALOG_PANEL_STATE
    {
        TEXTING,
        IDLE
    }

    public override void Init()
    {
        base.Init();
        _textField.Init(OnTextShown);
        _portraitImage_T = _portraitImage.GetComponent<RectTransform>();
    }

    private void Update()
    {
        if (IsActive && !_isLocked)
        {
            CheckControls();
            CheckPanelState();

            if (_isPortraitUpdating)
            {
                UpdatePortrait();
            }
        }
    }

    private void CheckControls()
    {
        if (InputManager.CheckButtonDown(InputManager.Action.ACTION))
        {
            // Always passes false; this call completes or advances nothing itself.
            _skipDialogCallback(false);
        }
    }

    private void CheckPanelState()
    {        
        switch(_curPanelState)
        {
            case DIALOG_PANEL_STATE.TEXTING:
                OnText();
                break;
            default:
                break;
        }
    }

    private void UpdatePortrait()
    {
        // While the text is still revealing, the rocking loops; after that, it finishes its
        // current cycle, returns to 0 and stops.
        _portraitT += Time.deltaTime / _portraitTime;
        if (_portraitT >= 1f)
        {
            if (_curPanelState == DIALOG_PANEL_STATE.TEXTING)
            {
                _portraitT -= 1;
            }
            else
            {
                _portraitT = 0f;
                _isPortraitUpdating = false;
            }
        }
        // Maps the curve's 0..1 onto -5..+5 degrees about the z axis: a curve value of 0.5 gives
        // 0°, and 1 gives +5°.
        _portraitImage_T.localEulerAngles = Vector3.forward * _portraitTurnAngle * (_portraitTurnCurve.Evaluate(_portraitT) - .5f) * 2f;
    }

    private void OnText()
    {
        // With 0.25 s, _skipT reaches 1 a quarter second after the line starts.
        _skipT += Time.deltaTime / _nonSkipTime;
        _textField.UpdateText();
    }

    private void OnTextShown()
    {
        // Setting _skipT to 1 means any later skip of this line is accepted.
        _skipT = 1f;
        _isFullText = true;
        if (_lineState == DialogPanel.DialogLineState.NOT_LAST)
        {
            _nextIcon.enabled = true;
        }
        else
        if (_lineState == DialogPanel.DialogLineState.LAST)
        {
            _closeIcon.enabled = true;
        }
        _curPanelState = DIALOG_PANEL_STATE.IDLE;

        // callbacks
        _endLineCallback?.Invoke();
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
            // Opens the panel on first use, so callers need not call Show first.
            Show();
        }

        _lineState = state;
        _nextIcon.enabled = false;
        _closeIcon.enabled = false;
        // The skip timer and the full-text flag are reset so the new line cannot be skipped during
        // its first 0.25 s.
        _isPortraitUpdating = true;
        
        _skipT = 0f;
        _isFullText = false;
        _text = text;
        _textField.Clear();
        _textField.ShowText(_text, pauseIds, isWhisper);

        _curPanelState = DIALOG_PANEL_STATE.TEXTING;
    }

    /// <summary>
    /// Clears the text and hides both icons but leaves the panel state and portrait unchanged.
    /// </summary>
    public void HideText(int charId, bool immediately = false)
    {
        _textField.Clear();
        _nextIcon.enabled = false;
        _closeIcon.enabled = false;
    }

    public bool SkipDialogLine(int charId)
    {
        // && binds tighter than ||, so this reads as "speedrun active, or the skip delay has
        // passed".
        if (SpeedrunManager.instance != null && SpeedrunManager.instance.IsActivated || _skipT >= 1f)
        {
            if (!_isFullText)
            {
                _isFullText = true;
                _textField.ShowTextImmediately(_text);
                _curPanelState = DIALOG_PANEL_STATE.IDLE;
                _endLineCallback?.Invoke();

                if (_lineState == DialogPanel.DialogLineState.NOT_LAST)
                {
                    _nextIcon.enabled = true;
                }
                else
                if (_lineState == DialogPanel.DialogLineState.LAST)
                {
                    _closeIcon.enabled = true;
                }
                // False means this call only completed the text, so the caller should stay on the
                // line.
                return false;
            }
        }

        // With no speedrun, _skipT at 0.5 and text still revealing, this returns false. Once the
        // text is full, it returns true.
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
