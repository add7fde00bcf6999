/*
 * Pause-menu version of CustomButton. It stretches its width with the shared progress _t, and on
 * SetState it switches sprite, text offset and colors between the pressed and normal looks.
 */
using UnityEngine;

///<summary>
///Button w pause
///</summary>
public class PauseMenuButton : CustomButton
{
    private const float _pressedWidthDelta = 100f;

    private Vector2 _initialSize;

    [Header("PauseMenuButton")]
    [SerializeField] private bool _hasMoveTween = true;

    protected override void Init()
    {
        base.Init();

        _initialSize = _transform.sizeDelta;
    }

    protected override void UpdateState(float t)
    {
        if (_hasMoveTween)
        {
            // Width is the initial width + 100 × _t, so _t of 0.5 adds 50. _initialSize comes from
            // Init, which must run first.
            _transform.sizeDelta = _initialSize + Vector2.right * _pressedWidthDelta * _t;
        }
    }

    public override void SetState(bool isChosen)
    {
        if (isChosen)
        {
            _isPressed = true;
            // The pressed sprite and text offset apply only when a pressed sprite is set, while
            // the colors always change. The unpressed path restores the sprite and offset
            // regardless.
            if (_pressedSprite != null)
            {
                if (_background != null) _background.sprite = _pressedSprite;
                if (_text != null) _textT.anchoredPosition = _pressedTextPosition;
            }
            if (_background != null) _background.color = _bgPressedColor;
            if (_text != null) _text.color = _textPressedColor;
        }
        else
        {
            _isPressed = false;
            if (_background != null) _background.sprite = _initialSprite;
            if (_text != null) _textT.anchoredPosition = _initialTextPosition;
            if (_background != null) _background.color = _bgColor;
            if (_text != null) _text.color = _textColor;
        }
    }

    public Vector2 GetPosition()
    {
        return _transform.anchoredPosition;
    }
}
