/*
 * Fades a full-screen image and an optional text in and out independently. Each has a progress
 * value from 0 to 1 that Update moves by Time.deltaTime / duration; _showCurve maps it to a lerp
 * between transparent and the colour captured in Init. Show methods enable the component and start
 * progress rising, while Hide methods start it falling, and reaching 0 disables the component.
 * Progress is kept between calls, so reversing a fade partway continues from the current point.
 */
using UnityEngine;
using UnityEngine.UI;


public class FinalPanel : Panel
{
	[SerializeField]
	private Image _image;
	[SerializeField]
	private Text _text;

	[SerializeField]
	private AnimationCurve _showCurve;
	
	private bool _isShowingImage;
	private bool _isHidingImage;
	private bool _isShowingText;
	private bool _isHidingText;
	/// <summary>
	/// Colours read in Init serve as the fully visible end of each fade.
	/// </summary>
	private Color _initialTextColor;
	private Color _initialImageColor;
	private float _showImageT;
	private float _showImageTime;
	private float _showTextT;
	private float _showTextTime;
	//_____________________________________________________________________

	// PUBLIC METHODS
	//_____________________________________________________________________


	public override void Init()
	{
		base.Init();

		_initialImageColor = _image.color;
		// Init allows _text to be null, but the text methods and OnShowText and OnHideText use it
		// directly.
		if (_text != null)
		{
			_initialTextColor = _text.color;
		}
	}


	// INTERNAL METHODS
	//_____________________________________________________________________

	// Update is called once per frame
	void Update()
	{
		if (IsActive && !_isLocked)
		{
			// Image and text are checked separately, so both can fade at once with different
			// durations.
			if (_isShowingImage)
			{
				OnShowImage();
			}
			else if (_isHidingImage)
			{
				OnHideImage();
			}

			if (_isShowingText)
			{
				OnShowText();
			}
			else if (_isHidingText)
			{
				OnHideText();
			}
		}
	}

	private void OnShowImage()
	{
		// Example: a 2 s fade at 60 fps adds about 0.0083 a frame and reaches 1 after about 120
		// frames.
		_showImageT += Time.deltaTime / _showImageTime;
		if (_showImageT >= 1f)
		{
			_showImageT = 1f;
			_isShowingImage = false;
		}

		_image.color = Color.Lerp(Color.clear, _initialImageColor, _showCurve.Evaluate(_showImageT));
	}
	private void OnHideImage()
	{
		_showImageT -= Time.deltaTime / _showImageTime;
		if (_showImageT <= 0f)
		{
			_showImageT = 0f;
			_isHidingImage = false;
			// At 0 the image is disabled outright; ShowImage re-enables it.
			_image.enabled = false;
		}

		_image.color = Color.Lerp(Color.clear, _initialImageColor, _showCurve.Evaluate(_showImageT));
	}
	private void OnShowText()
	{
		_showTextT += Time.deltaTime / _showTextTime;
		if (_showTextT >= 1f)
		{
			_showTextT = 1f;
			_isShowingText = false;
		}

		_text.color = Color.Lerp(Color.clear, _initialTextColor, _showCurve.Evaluate(_showTextT));
	}
	private void OnHideText()
	{
		_showTextT -= Time.deltaTime / _showTextTime;
		if (_showTextT <= 0f)
		{
			_showTextT = 0f;
			_isHidingText = false;
			_text.enabled = false;
		}

		_text.color = Color.Lerp(Color.clear, _initialTextColor, _showCurve.Evaluate(_showTextT));
	}

	public void SetImage(Sprite sprite)
	{
		_image.sprite = sprite;
	}
	public void SetText(string text)
	{
		_text.text = text;
	}
	public void ShowImage(float time)
	{
		_showImageTime = time;
		_image.enabled = true;
		// The colour is applied at once from the kept progress, so showing after a half-finished
		// hide starts from there, not from clear.
		_image.color = Color.Lerp(Color.clear, _initialImageColor, _showCurve.Evaluate(_showImageT));
		_isShowingImage = true;
		_isHidingImage = false;
	}
	public void HideImage(float time)
	{
		// The image stays enabled until OnHideImage brings progress to 0.
		_showImageTime = time;
		_isShowingImage = false;
		_isHidingImage = true;
	}
	public void ShowText(float time)
	{
		_showTextTime = time;
		_text.enabled = true;
		_text.color = Color.Lerp(Color.clear, _initialTextColor, _showCurve.Evaluate(_showTextT));
		_isShowingText = true;
		_isHidingText = false;
	}
	public void HideText(float time)
	{
		_showTextTime = time;
		_isShowingText = false;
		_isHidingText = true;
	}
}
