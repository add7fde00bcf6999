/*
 * Slides a title banner in from the left, sizes it to fit its text and keeps at most one further
 * title waiting while a slide runs. ShowTitle sets the label, measures it with the TextGenerator
 * built in Init and starts the slide. Update advances the slide over 4 s, and when it ends OnShow
 * starts any waiting title from the beginning.
 */
using UnityEngine;
using UnityEngine.UI;

public class LocationTitlePanel : Panel
{
    [SerializeField]
    Text _titleText;
    [SerializeField]
    RectTransform _titleContainer_T;
    [SerializeField]
    AnimationCurve _showCurve;

    const float _titleBorder_Left = 150f, _titleBorder_Right = 50f;
    /// <summary>
    /// Container x at the start of the slide, far to the left, and at its end.
    /// </summary>
    const float _initialPos_X = -1000f, _endPos_X = -50f;
    const float _showTime = 4f;

    TextGenerator           _textGen;
    TextGenerationSettings  _textGenSettings;
    bool                    _isShowing, _isHiding;
    float                   _showT;
    Vector2                 _pos;
    string                  _nextTitleText;

    public override void Init()
    {
        base.Init();
        _textGen = new TextGenerator(50);
        _textGenSettings = new TextGenerationSettings();
        _textGenSettings.textAnchor = TextAnchor.UpperLeft;
        _textGenSettings.color = _titleText.color;
        _textGenSettings.pivot = _titleText.rectTransform.pivot;
        _textGenSettings.richText = true;
        _textGenSettings.font = _titleText.font;
        _textGenSettings.fontSize = _titleText.fontSize;
        _textGenSettings.verticalOverflow = VerticalWrapMode.Overflow;
        _textGenSettings.horizontalOverflow = HorizontalWrapMode.Wrap;
        // Measuring uses the container size, wrapping and the label's font and font size, so the
        // width computed in ShowTitle matches what the label shows.
        _textGenSettings.generationExtents = _titleContainer_T.sizeDelta;
        _textGenSettings.lineSpacing = _titleText.lineSpacing;
        _textGenSettings.generateOutOfBounds = true;
        _textGenSettings.resizeTextForBestFit = false;
        _textGenSettings.scaleFactor = 1f;

        _pos = new Vector2(_initialPos_X, _titleContainer_T.anchoredPosition.y);
        _titleContainer_T.anchoredPosition = _pos;
    }

    void Update()
    {
        if (IsActive && !_isLocked)
        {
            if (_isShowing)
            {
                OnShow();
            }
        }
    }

    void OnShow()
    {
        _showT += Time.deltaTime / _showTime;
        if (_showT >= 1f)
        {
            _showT = 1f;
            _isShowing = false;
            if (!string.IsNullOrEmpty(_nextTitleText))
            {
                string text = _nextTitleText;
                _nextTitleText = string.Empty;
                ShowTitle(text);
            }
        }

        // LerpUnclamped lets curve values past 1 overshoot beyond -50; a curve value of 0.5 puts
        // the container at -525. If a waiting title was just started above, _showT is back at 0
        // and this snaps the banner to its start position.
        _pos.x = Mathf.LerpUnclamped(_initialPos_X, _endPos_X, _showCurve.Evaluate(_showT));
        _titleContainer_T.anchoredPosition = _pos;
    }

    public void ShowTitle(string text)
    {
        if (!IsActive) Show();
        // A request for the shown text is ignored when nothing is waiting. When a different title
        // is waiting, asking for the shown one again only drops the waiting one, and asking for
        // the waiting one again changes nothing.
        if (string.IsNullOrEmpty(_nextTitleText) && text.Equals(_titleText.text)) return;

        if (!string.IsNullOrEmpty(_nextTitleText))
        {
            if (text.Equals(_titleText.text))
            {
                _nextTitleText = string.Empty;
                return;
            }
            else
            {
                if (text.Equals(_nextTitleText)) return;
            }
        }

        // During a slide the newest request replaces any waiting title instead of interrupting the
        // slide.
        if (_isShowing)
        {
            _nextTitleText = text;
            return;
        }

        if (_showT >= 1f)
            _showT = 0f;

        _titleText.text = text;
        // Width adds 150 of left padding and 50 of right padding: text measuring 300 gives a
        // 500-wide container.
        float width = _textGen.GetPreferredWidth(text, _textGenSettings) + _titleBorder_Left + _titleBorder_Right;
        _titleContainer_T.sizeDelta = new Vector2(width, _titleContainer_T.sizeDelta.y);

        _isShowing = true;
    }
}
