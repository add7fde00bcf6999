/*
 * Holds the pause handler's panels, initializes them all in Init and hides every one except
 * HintPanel, and keeps the pause and dialog panels at a fixed height when the canvas is resized. A
 * screen blur is faded in or out by ActivateBlur. ActivateBlur sets the target direction and
 * starts the fade, which OnUpdate advances on each call through UpdateBlur. UpdateBlur moves the
 * _t timer, which this class reads but does not declare, and shapes it with _blurCurve. OnPause
 * passes one lock flag to the panels that must freeze during a pause.
 */
using UnityEngine;

///<summary>
///GUIHandler menu pauzy
///</summary>
public class GUIHandler_PauseMenu : GUIHandler
{
    /// <summary>
    /// Blur size reached when the curve evaluates to 1; a curve value of 0.5 gives a blur size of
    /// 1.15.
    /// </summary>
    private const float _maxBlurSize = 2.3f;
    private const int _blurDownsample = 1;
    /// <summary>
    /// Seconds for a full fade; at a deltaTime of 0.02 each frame moves _t by 0.04, so a fade takes
    /// 25 frames.
    /// </summary>
    private const float _blurTime = 0.5f;

    //Panels
    [Header("Panels")]
    public Panel AimPanel;
    public DialogPanel DialogPanel;
    public TextHintPanel HintPanel;
    public InventoryPanel InventoryPanel;
    public PricePanel PricePanel;
    public TelephonePanel TelephonePanel;
    public GetPostcardPanel GetPostcardPanel;
    public CutscenePanel CutscenePanel;
    public LocationTitlePanel LocationTitlePanel;
    public ForegroundPanel ForegroundPanel;
    public IntroDialogPanel IntroDialogPanel;
    public LoadingPanel LoadingPanel;
    public PauseMenuPanel PauseMenuPanel;
    public PauseMenuHint PauseMenuHint;
    public MenuHintPanel MenuHintPanel;
    public CollectionMenuPanel CollectionMenuPanel;
    public CollectionPanel CollectionPanel;
    public PhonebookPanel PhonebookPanel;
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
    public Panel ReturnToMenuPanel;
    public QuitHintPanel QuitHintPanel;

    //Blur
    [Header("Blur")]
    [SerializeField] private UnityStandardAssets.ImageEffects.BlurOptimized _blur;
    [SerializeField] private AnimationCurve _blurCurve;
    /// <summary>
    /// True while a fade is running; cleared once _t crosses 1 when fading in or 0 when fading out.
    /// </summary>
    private bool _isUpdatingBlur;
    /// <summary>
    /// Target direction of the fade: true grows the blur, false shrinks it.
    /// </summary>
    private bool _hasBlur;

    /// <summary>
    /// Every panel is initialized in one pass and hidden in a second; HintPanel is initialized but
    /// not hidden here.
    /// </summary>
    public override void Init()
    {
        base.Init();

        AimPanel.Init();
        HintPanel.Init();
        DialogPanel.Init();
        InventoryPanel.Init();
        PricePanel.Init();
        TelephonePanel.Init();
        GetPostcardPanel.Init();
        CutscenePanel.Init();
        LocationTitlePanel.Init();
        ForegroundPanel.Init();
        IntroDialogPanel.Init();
        LoadingPanel.Init();
        PauseMenuPanel.Init();
        PauseMenuHint.Init();
        MenuHintPanel.Init();
        CollectionMenuPanel.Init();
        CollectionPanel.Init();
        PhonebookPanel.Init();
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
        ReturnToMenuPanel.Init();
        QuitHintPanel.Init();

        AimPanel.Hide();
        DialogPanel.Hide();
        InventoryPanel.Hide();
        PricePanel.Hide();
        TelephonePanel.Hide();
        GetPostcardPanel.Hide();
        CutscenePanel.Hide();
        LocationTitlePanel.Hide();
        ForegroundPanel.Hide();
        IntroDialogPanel.Hide();
        LoadingPanel.Hide();
        PauseMenuPanel.Hide();
        PauseMenuHint.Hide();
        MenuHintPanel.Hide();
        CollectionMenuPanel.Hide();
        CollectionPanel.Hide();
        PhonebookPanel.Hide();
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
        ReturnToMenuPanel.Hide();
        QuitHintPanel.Hide();

        // The blur component stays off until ActivateBlur(true) enables it.
        _blur.enabled = false;
    }

    public override void UpdateCanvasSizes(float width, float height)
    {
        base.UpdateCanvasSizes(width, height);

        // Rescales the width to keep the screen aspect at the pause panel's current height, e.g. a
        // 1920x1080 canvas with a panel height of 720 gives a width of 1280.
        width = width / height * PauseMenuPanel.Transform.sizeDelta.y;

        // Zamrażam wysokość canvasu
        PauseMenuPanel.SetScreenSize(width, PauseMenuPanel.Transform.sizeDelta.y);
        // The dialog panel gets the width computed from the pause panel's height but keeps its own
        // height.
        DialogPanel.SetScreenSize(width, DialogPanel.Transform.sizeDelta.y);
    }

    protected override void OnUpdate()
    {
        base.OnUpdate();

        // Once a fade settles, UpdateBlur is skipped until ActivateBlur starts another.
        if (_isUpdatingBlur) UpdateBlur();
    }

    //Update blura menu głównego
    private void UpdateBlur()
    {
        if (_hasBlur)
        {
            //Zwiększam czas
            _t += Time.deltaTime / _blurTime;
            // _t is not clamped, so the last step may evaluate the curve just past 1, or just
            // below 0 when fading out.
            if (_t >= 1) _isUpdatingBlur = false;
        }
        else
        {
            //Zmniejszam czas
            _t -= Time.deltaTime / _blurTime;
            if (_t <= 0)
            {
                _isUpdatingBlur = false;
                // The component is disabled only when the fade-out ends, so the shrinking blur
                // stays visible until then.
                _blur.enabled = false;
            }
        }

        //Ustawiam blur
        _blur.blurSize = _maxBlurSize * _blurCurve.Evaluate(_t);
    }


    /// <summary>
    /// Aktywuje lub dezaktywuje blur
    /// </summary>
    /// <param name="state"></param>
    public void ActivateBlur(bool state)
    {
        //Rozpoczęcie blura
        if (state && !_isUpdatingBlur && !_hasBlur) _blur.enabled = true;

        // The component is enabled only when starting from fully off. Reversing mid-fade just
        // flips the direction and continues from the current _t, e.g. ActivateBlur(false) at _t
        // 0.6 fades down over 0.3 seconds.
        _isUpdatingBlur = true;
        _hasBlur = state;
    }

    ///<summary>
    ///Mrozi lub odmraża wszystkie obiekty w momencie pauzy 
    ///</summary>
    public void OnPause(bool state)
    {
        // Only these eight panels receive the lock; the menu, settings and collection panels are
        // not locked here.
        DialogPanel.Lock(state);
        InventoryPanel.Lock(state);
        CutscenePanel.Lock(state);
        LocationTitlePanel.Lock(state);
        ForegroundPanel.Lock(state);
        PricePanel.Lock(state);
        TelephonePanel.Lock(state);
        GetPostcardPanel.Lock(state);
    }
}
