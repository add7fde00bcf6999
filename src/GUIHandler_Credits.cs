/*
 * Credits-scene handler that initializes all its panels, then hides them all so the scene starts
 * with none visible. It adds a timed blur fade driven from the base update loop, fits the pause
 * menu width to the screen aspect, and passes pause state to the scene panels as a lock.
 * ActivateBlur only sets the target direction. OnUpdate then steps the shared _t toward 1 or 0
 * over 0.5 seconds and scales the blur size through _blurCurve.
 */
using UnityEngine;
using UnityStandardAssets.ImageEffects;

public class GUIHandler_Credits : GUIHandler
{
	private const float _maxBlurSize = 2.3f;
	private const int _blurDownsample = 1;
	private const float _blurTime = 0.5f;

	[Header("Blur")]
	[SerializeField]
	private BlurOptimized _blur;
	[SerializeField]
	private AnimationCurve _blurCurve;
	/// <summary>
	/// True while a fade is running; _hasBlur holds which way it runs.
	/// </summary>
	private bool _isUpdatingBlur;
	private bool _hasBlur;

	[Header("Panels")]
	public CreditsPanel CreditsPanel;
	public CreditsDialogPanel CreditsDialogPanel;
	public GetPostcardPanel GetPostcardPanel;
	public ForegroundPanel ForegroundPanel;
	public CreditsBackgroundPanel BackgroundPanel;
	public FinalPanel FinalPanel;
	public PauseMenuPanel PauseMenuPanel;
	public MenuHintPanel MenuHintPanel;
	public CollectionMenuPanel CollectionMenuPanel;
	public CollectionPanel CollectionPanel;
	public PhonebookPanel PhonebookPanel;
	public SettingsMenuPanel SettingsMenuPanel;
	public VideoSettingsPanel VideoSettingsPanel;
	public AudioSettingsPanel AudioSettingsPanel;
	public ControlsSettingsPanel ControlsSettingsPanel;
	public CreditsSettingsPanel CreditsSettingsPanel;
	public MouseSettingsPanel MouseSettingsPanel;
	public KeyboardSettingsPanel KeyboardSettingsPanel;
	public GamepadSettingsPanel GamepadSettingsPanel;
	public KeyMappingPanel KeyMappingPanel;
	public Panel ReturnToMenuPanel;

	public override void Init()
	{
		// Base Init runs first so the camera transitions are ready before any panel is touched.
		base.Init();

		// Panels init
		CreditsPanel.Init();
		CreditsDialogPanel.Init();
		GetPostcardPanel.Init();
		ForegroundPanel.Init();
		BackgroundPanel.Init();
		FinalPanel.Init();
		PauseMenuPanel.Init();
		MenuHintPanel.Init();
		CollectionMenuPanel.Init();
		CollectionPanel.Init();
		PhonebookPanel.Init();
		SettingsMenuPanel.Init();
		VideoSettingsPanel.Init();
		AudioSettingsPanel.Init();
		ControlsSettingsPanel.Init();
		CreditsSettingsPanel.Init();
		MouseSettingsPanel.Init();
		KeyboardSettingsPanel.Init();
		GamepadSettingsPanel.Init();
		KeyMappingPanel.Init();
		ReturnToMenuPanel.Init();

		// Hide panels (if visible for dev purposes)
		CreditsPanel.Hide();
		CreditsDialogPanel.Hide();
		GetPostcardPanel.Hide();
		ForegroundPanel.Hide();
		BackgroundPanel.Hide();
		FinalPanel.Hide();
		PauseMenuPanel.Hide();
		MenuHintPanel.Hide();
		CollectionMenuPanel.Hide();
		CollectionPanel.Hide();
		PhonebookPanel.Hide();
		SettingsMenuPanel.Hide();
		VideoSettingsPanel.Hide();
		AudioSettingsPanel.Hide();
		ControlsSettingsPanel.Hide();
		CreditsSettingsPanel.Hide();
		MouseSettingsPanel.Hide();
		KeyboardSettingsPanel.Hide();
		GamepadSettingsPanel.Hide();
		KeyMappingPanel.Hide();
		ReturnToMenuPanel.Hide();

		// Disable blur (if enabled for dev purposes)
		_blur.enabled = false;
	}

	public override void UpdateCanvasSizes(float width, float height)
	{
		base.UpdateCanvasSizes(width, height);

		// Keeps the screen aspect at the pause panel's own height: a 1920×1080 screen with a
		// 720-high panel gives width 1280.
		width = width / height * PauseMenuPanel.Transform.sizeDelta.y;

		PauseMenuPanel.SetScreenSize(width, PauseMenuPanel.Transform.sizeDelta.y);
	}

	protected override void OnUpdate()
	{
		base.OnUpdate();

		if (_isUpdatingBlur)
		{
			UpdateBlur();
		}
	}

	/// <summary>
	/// _t is not clamped, so the last step can land slightly past 1 or 0, and the next fade starts
	/// from there. A fade-out disables the effect only once it ends.
	/// </summary>
	private void UpdateBlur()
	{
		if (_hasBlur)
		{
			_t += Time.deltaTime / _blurTime;
			if (_t >= 1f)
			{
				_isUpdatingBlur = false;
			}
		}
		else
		{
			_t -= Time.deltaTime / _blurTime;
			if (_t <= 0f)
			{
				_isUpdatingBlur = false;
				_blur.enabled = false;
			}
		}

		_blur.blurSize = _maxBlurSize * _blurCurve.Evaluate(_t);
	}

	/// <summary>
	/// The effect is enabled only from rest with no blur, because in every other case it is already
	/// on. Turning blur off leaves it enabled until the fade-out completes, and reversing mid-fade
	/// continues from the current _t.
	/// </summary>
	public void ActivateBlur(bool state)
	{
		if (state)
		{
			if (!_isUpdatingBlur && !_hasBlur)
			{
				_blur.enabled = true;
			}
		}

		_isUpdatingBlur = true;
		_hasBlur = state;
	}

	/// <summary>
	/// Locks or unlocks just these six panels; the menu and settings panels are left as they are.
	/// </summary>
	public void OnPause(bool state)
	{
		CreditsPanel.Lock(state);
		CreditsDialogPanel.Lock(state);
		GetPostcardPanel.Lock(state);
		ForegroundPanel.Lock(state);
		BackgroundPanel.Lock(state);
		FinalPanel.Lock(state);
	}
}
