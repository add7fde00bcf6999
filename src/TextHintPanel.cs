/*
 * A hint banner that slides in horizontally. ShowHint sets the text, sizes the title container to
 * the measured text width plus borders, and slides it from x 1000 to x 50. HideHint slides it
 * back. Both directions share _showT, so reversing partway continues from the current point. Init
 * must run first: it builds generation settings that match _hintText and parks the container at x
 * 1000.
 */
using UnityEngine;
using UnityEngine.UI;

public class TextHintPanel : Panel {

    private const float _titleBorder_Left = 150f;
    private const float _titleBorder_Right = 50f;
    private const float _initialPos_X = 1000f;
    private const float _endPos_X = 50f;
    private const float _showTime = 0.5f;

    [SerializeField]
    private Text _hintText;
    [SerializeField]
    private RectTransform _titleContainer_T;
    [SerializeField]
    private AnimationCurve _showCurve;

    private TextGenerator _textGen;
    private TextGenerationSettings _textGenSettings;

    private bool _isShowing;
    private bool _isHiding;
    private float _showT;
    private Vector2 _pos;

    public override void Init() {
        base.Init();

        _textGen = new TextGenerator(50);
        _textGenSettings = new TextGenerationSettings();
        _textGenSettings.textAnchor = TextAnchor.UpperLeft;
        _textGenSettings.color = _hintText.color;
        _textGenSettings.pivot = _hintText.rectTransform.pivot;
        _textGenSettings.richText = true;
        _textGenSettings.font = _hintText.font;
        _textGenSettings.fontSize = _hintText.fontSize;
        _textGenSettings.verticalOverflow = VerticalWrapMode.Overflow;
        _textGenSettings.horizontalOverflow = HorizontalWrapMode.Wrap;
        // The settings copy font, size and line spacing from _hintText so the measured width
        // matches what is drawn.
        _textGenSettings.generationExtents = _titleContainer_T.sizeDelta;
        _textGenSettings.lineSpacing = _hintText.lineSpacing;
        _textGenSettings.generateOutOfBounds = true;
        _textGenSettings.resizeTextForBestFit = false;
        _textGenSettings.scaleFactor = 1f;

        _pos = new Vector2(_initialPos_X, _titleContainer_T.anchoredPosition.y);
        _titleContainer_T.anchoredPosition = _pos;
    }

    private void Update() {
        // The slide pauses while the panel is locked.
        if (IsActive && (!_isLocked)) {
            if (_isShowing) {
                OnShow();
            } else if (_isHiding) {
                OnHide();
            }
        }
    }

    private void OnShow() {
        _showT += Time.deltaTime / _showTime;

        if (_showT >= 1f) {
            _showT = 1f;
            _isShowing = false;
        }

        // LerpUnclamped lets curve values outside 0 to 1 overshoot past either end. Example: a
        // curve value of 0.5 gives x 525.
        _pos.x = Mathf.LerpUnclamped(_initialPos_X, _endPos_X, _showCurve.Evaluate(_showT));
        _titleContainer_T.anchoredPosition = _pos;
    }

    private void OnHide() {
        _showT -= Time.deltaTime / _showTime;

        if (_showT <= 0f) {
            _showT = 0f;
            _isHiding = false;
        }

        _pos.x = Mathf.LerpUnclamped(_initialPos_X, _endPos_X, _showCurve.Evaluate(_showT));
        _titleContainer_T.anchoredPosition = _pos;
    }

    public void ShowHint(string text) {
        // Show only runs when inactive, so calling ShowHint on a visible banner resumes the slide
        // from the current _showT rather than from 0.
        if (!IsActive) {
            Show();
        }

        _isHiding = false;
        _isShowing = true;

        _hintText.text = text;
        // Example: text 300 wide gives a container 500 wide, with 150 on the left and 50 on the
        // right.
        float width = _textGen.GetPreferredWidth(text, _textGenSettings) + _titleBorder_Left + _titleBorder_Right;
        _titleContainer_T.sizeDelta = new Vector2(width, _titleContainer_T.sizeDelta.y);
    }

    public void HideHint() {
        // Only the slide reverses; the panel stays active with the banner parked at x 1000.
        _isHiding = true;
        _isShowing = false;
    }
}
