/*
 * Slides letterbox bars in from above and below on Show and out on Hide. Hide only starts the
 * slide-out; base.Hide is called once progress reaches 0, so the panel stays active while the bars
 * leave.
 */
using UnityEngine;

public class CutscenePanel : Panel
{
    [SerializeField]
    private RectTransform _topLine;
    [SerializeField]
    private RectTransform _bottomLine;
    [SerializeField]
    private AnimationCurve _showCurve;

    private bool _isShowing;
    private bool _isHiding;
    private float _showT;
    private const float _showTime = 0.5f;

    public override void Show()
    {
        base.Show();

        _isShowing = true;
        _isHiding = false;
    }

    public override void Hide()
    {
        _isShowing = false;
        _isHiding = true;
    }

    private void Update()
    {
        if (IsActive && !_isLocked)
        {
            // Show and Hide each clear the other's flag, so at most one direction runs at a time.
            if (_isShowing)
            {
                OnShow();
            }

            if (_isHiding)
            {
                OnHide();
            }
        }
    }

    private void OnShow()
    {
        _showT += Time.deltaTime / _showTime;
        if (_showT >= 1f)
        {
            _showT = 1f;
            _isShowing = false;
        }
        // At progress 0 each bar is offset by its own height; at a curve value of 1 both sit at
        // zero.
        _topLine.anchoredPosition = Vector2.Lerp(Vector2.up * _topLine.sizeDelta.y, Vector2.zero, _showCurve.Evaluate(_showT));
        _bottomLine.anchoredPosition = Vector2.Lerp(Vector2.down * _bottomLine.sizeDelta.y, Vector2.zero, _showCurve.Evaluate(_showT));
    }

    private void OnHide()
    {
        _showT -= Time.deltaTime / _showTime;
        if (_showT <= 0f)
        {
            _showT = 0f;
            _isHiding = false;
            // The base hide is deferred until here so the slide-out can run while the panel is
            // still active.
            base.Hide();
        }
        _topLine.anchoredPosition = Vector2.Lerp(Vector2.up * _topLine.sizeDelta.y, Vector2.zero, _showCurve.Evaluate(_showT));
        _bottomLine.anchoredPosition = Vector2.Lerp(Vector2.down * _bottomLine.sizeDelta.y, Vector2.zero, _showCurve.Evaluate(_showT));
    }

}
