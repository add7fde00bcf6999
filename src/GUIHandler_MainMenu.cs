/*
 * Main-menu handler that initializes its menu, collection, settings, naming and loading panels
 * after the base camera setup, then hides them all. It also provides a blur fade. ActivateBlur
 * sets the target, and each update steps the shared _t over 0.5 seconds toward full or no blur,
 * mapping it through _blurCurve to the blur size.
 */
using UnityEngine;
using UnityStandardAssets.ImageEffects;

public class GUIHandler_MainMenu : GUIHandler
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
	/// Fade-in-progress flag; _hasBlur is the direction the fade heads.
	/// </summary>
	private bool _isUpdatingBlur;
	private bool _hasBlur;

	[Header("Panels")]
	public LogoPanel LogoPanel;
	public MainMenuPanel MainMenuPanel;
	public CollectionMenuPanel CollectionMenuPanel;
	public CollectionPanel CollectionPanel;
	public PhonebookPanel PhonebookPanel;
	public SetNamePanel SetNamePanel;
	public ConfirmNamePanel ConfirmNamePanel;
	public SettingsMenuPanel SettingsMenuPanel;
	public GameSettingsPanel GameSettingsPanel;
	public ResetSaveDataPanel ResetSaveDataPanel;
	public VideoSettingsPanel VideoSettingsPanel;
	public AudioSettingsPanel AudioSettingsPanel;
	public ControlsSettingsPanel ControlsSettingsPanel;
	public CreditsSettingsPanel CreditsSettingsPanel;
	public MouseSettingsPanel MouseSettingsPanel;
	public KeyboardSettingsPanel KeyboardSettingsPanel;
	public GamepadSettingsPanel GamepadSettingsPanel;
	public KeyMappingPanel KeyMappingPanel;
	public GetPostcardPanel GetPostcardPanel;
	public ForegroundPanel ForegroundPanel;
	public Panel StartGamePanel;
	public MenuHintPanel MenuHintPanel;
	public KeyboardPanel KeyboardPanel;
	public StartGameHintPanel StartGameHintPanel;
	public LoadingPanel LoadingPanel;

	public override void Init()
	{
		// Must run first, since it prepares the camera transitions that panel navigation relies
		// on.
		base.Init();

		LogoPanel.Init();
		MainMenuPanel.Init();
		CollectionMenuPanel.Init();
		CollectionPanel.Init();
		PhonebookPanel.Init();
		SetNamePanel.Init();
		ConfirmNamePanel.Init();
		SettingsMenuPanel.Init();
		GameSettingsPanel.Init();
		ResetSaveDataPanel.Init();
		VideoSettingsPanel.Init();
		AudioSettingsPanel.Init();
		ControlsSettingsPanel.Init();
		CreditsSettingsPanel.Init();
		MouseSettingsPanel.Init();
		KeyboardSettingsPanel.Init();
		GamepadSettingsPanel.Init();
		KeyMappingPanel.Init();
		GetPostcardPanel.Init();
		StartGamePanel.Init();
		ForegroundPanel.Init();
		MenuHintPanel.Init();
		KeyboardPanel.Init();
		StartGameHintPanel.Init();
		LoadingPanel.Init();

		// Every panel is initialized before any is hidden.
		LogoPanel.Hide();
		MainMenuPanel.Hide();
		CollectionMenuPanel.Hide();
		CollectionPanel.Hide();
		PhonebookPanel.Hide();
		SetNamePanel.Hide();
		ConfirmNamePanel.Hide();
		SettingsMenuPanel.Hide();
		GameSettingsPanel.Hide();
		ResetSaveDataPanel.Hide();
		VideoSettingsPanel.Hide();
		AudioSettingsPanel.Hide();
		ControlsSettingsPanel.Hide();
		CreditsSettingsPanel.Hide();
		MouseSettingsPanel.Hide();
		KeyboardSettingsPanel.Hide();
		GamepadSettingsPanel.Hide();
		KeyMappingPanel.Hide();
		GetPostcardPanel.Hide();
		StartGamePanel.Hide();
		MenuHintPanel.Hide();
		KeyboardPanel.Hide();
		StartGameHintPanel.Hide();
		LoadingPanel.Hide();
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
	/// Fade-in ends when _t reaches 1. Fade-out ends at 0 and disables the effect. _t is unclamped,
	/// so a slight overshoot carries into the next fade.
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
	/// Enables the effect only when idle and unblurred, since it is already on otherwise. A
	/// fade-out keeps it on until _t reaches 0.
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
}
