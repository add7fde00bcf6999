/*
 * Drives a full-screen overlay image between two colours along _fadeCurve. _fadeT of 0 gives
 * _fadeColor and 1 gives _clearColor. FadeOut shows the panel and moves _fadeT from 1 to 0, so the
 * overlay ends on the target colour. FadeIn moves it from 0 to 1 and hides the panel at the end.
 * Update runs even while the panel is inactive or locked.
 */
using UnityEngine;
using UnityEngine.UI;

public class ForegroundPanel : Panel
{
	private const float _defFadeTime = 3f;

	[SerializeField]
	private Image _fg;
	[SerializeField]
	private AnimationCurve _fadeCurve;

	private bool _isFadingIn;
	private bool _isFadingOut;
	private Color _clearColor;
	private Color _fadeColor;
	private float _fadeT;
	private float _fadeTime;


	//_____________________________________________________________________

	// Update is called once per frame
	void Update()
	{
		if (_isFadingIn)
		{
			OnFadeIn();
		}
		else if (_isFadingOut)
		{
			OnFadeOut();
		}
	}

	private void OnFadeIn()
	{
		_fadeT += Time.deltaTime / _fadeTime;

		if (_fadeT >= 1f)
		{
			_fadeT = 1f;
			_isFadingIn = false;
			// The panel hides once fully faded in; the end colour is still applied below.
			Hide();
		}
			
		_fg.color = Color.Lerp(_fadeColor, _clearColor, _fadeCurve.Evaluate(_fadeT));
	}
	private void OnFadeOut()
	{
		_fadeT -= Time.deltaTime / _fadeTime;

		if (_fadeT <= 0f)
		{
			_fadeT = 0f;
			_isFadingOut = false;
		}

		_fg.color = Color.Lerp(_fadeColor, _clearColor, _fadeCurve.Evaluate(_fadeT));
	}


	public void SetColor(Color color)
	{
		_fg.color = color;
	}
	/// <summary>
	/// Starts from the colour with alpha 0 and ends at the colour as given.
	/// </summary>
	public void FadeOut(Color color, float time)
	{
		_fadeTime = time;
		Show();
		_fadeT = 1f;
		_fadeColor = color;
		_clearColor = color;
		_clearColor.a = 0f;

		_isFadingOut = true;
		_isFadingIn = false;
	}
	/// <summary>
	/// Goes from fromColor at t=1 toward toColor at t=0, so the final colour is toColor.
	/// </summary>
	public void FadeOut(Color fromColor, Color toColor, float time)
	{
		_fadeTime = time;
		Show();
		_fadeT = 1f;
		_fadeColor = toColor;
		_clearColor = fromColor;

		_isFadingOut = true;
		_isFadingIn = false;
	}
	public void FadeIn(float time)
	{
		// Reuses the last _fadeColor, so after a FadeOut it clears that same colour; after the
		// two-colour overload that colour is toColor.
		FadeIn(_fadeColor, time);
	}
	public void FadeIn(Color color, float time)
	{
		_fadeTime = time;
		_fadeT = 0f;
		_fadeColor = color;
		// Set at once so the overlay is already the fade colour before the first Update.
		_fg.color = color;
		_clearColor = color;
		_clearColor.a = 0f;

		_isFadingOut = false;
		_isFadingIn = true;
	}
}
