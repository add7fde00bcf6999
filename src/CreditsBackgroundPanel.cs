/*
 * Slides a panel downward by up to 580 units along an animation curve. FadeIn drives progress
 * toward 1 and FadeOut toward 0, each over the given number of seconds. Update advances the slide
 * only while the panel is active and unlocked.
 */
using UnityEngine;

public class CreditsBackgroundPanel : Panel
{
    [SerializeField]
    private RectTransform _panelT;
    [SerializeField]
    private AnimationCurve _fadeCurve;
    private float _fadeT;
    private float _fadeTime;
    private bool _isFadingIn;
    private bool _isFadingOut;
    private const float _fadeDeltaY = 580f;

    private void Update()
    {
        if (IsActive && !_isLocked)
        {
            if (_isFadingIn)
            {
                OnFadeIn();
            }
            else
            if (_isFadingOut)
            {
                OnFadeOut();
            }
        }
    }

    private void OnFadeIn()
    {
        // Progress continues from the current _fadeT, so reversing halfway resumes from there. A
        // fadeTime of 0 makes the step infinite, and the slide completes in one frame.
        _fadeT += Time.deltaTime / _fadeTime;
        if (_fadeT >= 1f)
        {
            _fadeT = 1f;
            _isFadingIn = false;
        }

        // The curve value scales the 580-unit drop: a curve value of 0.5 places the panel 290
        // units down.
        _panelT.anchoredPosition = _fadeCurve.Evaluate(_fadeT) * _fadeDeltaY * Vector2.down;
    }

    private void OnFadeOut()
    {
        _fadeT -= Time.deltaTime / _fadeTime;
        if (_fadeT <= 0f)
        {
            _fadeT = 0f;
            _isFadingOut = false;
        }

        _panelT.anchoredPosition = _fadeCurve.Evaluate(_fadeT) * _fadeDeltaY * Vector2.down;
    }

    public void FadeIn(float fadeTime)
    {
        _fadeTime = fadeTime;
        _isFadingIn = true;
        _isFadingOut = false;
    }

    public void FadeOut(float fadeTime)
    {
        _fadeTime = fadeTime;
        _isFadingIn = false;
        _isFadingOut = true;
    }
}
