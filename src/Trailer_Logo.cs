/*
 * Plays a timed logo sequence on a panel: after an initial pause it shows the logo, then the
 * title, the out text and the humble text one by one, hides the logo and finally hides the panel.
 * OnUpdate fills _t over _actionTime and, when it reaches 1, runs the handler for the current
 * state. Each handler does its display step, then sets how long to wait and which state comes
 * next, so every duration belongs to the step that follows it. Esc quits the application.
 */
using UnityEngine;

public class Trailer_Logo : MonoBehaviour
{
    // LOGO STATES
    private enum Action
    {
        /// <summary>
        /// States run in declared order; END is last and is never left.
        /// </summary>
        START_PAUSE = 0,
        SHOW_LOGO,
        SHOW_TITLE,
        SHOW_OUT_TEXT,
        SHOW_HUMBLE_TEXT,
        HIDE_LOGO,
        END
    }

    [SerializeField]
    private float _pauseTime = 3f;
    [SerializeField]
    private float _showLogoTime = 0.8f;
    [SerializeField]
    private float _showTitleTime = 1f;
    [SerializeField]
    private float _showOutTextTime = 1f;
    [SerializeField]
    private float _showHumbleTextTime = 0.5f;
    [SerializeField]
    private float _hideLogo = 1f;

    // COMPONENTS
    [SerializeField]
    private Panel ForegroundPanel;
    [SerializeField]
    private TrailerLogoPanel TrailerLogoPanel;

    // FIELDS
    private float _t;
    private float _actionTime;
    private Action _curLogoState;


    // UNITY RUNTIME FUNCTIONS ---

    private void Awake()
    {
        // Hide mouse
        Cursor.visible = false;
    }

    private void Start()
    {
        Initialize();
    }

    private void Update()
    {
        CheckControls();
        OnUpdate();
    }


    // CUSTOM FUNCTIONS ---

    private void Initialize()
    {
        ForegroundPanel.Init();
        TrailerLogoPanel.Init();

        ForegroundPanel.Hide();
        TrailerLogoPanel.Hide();
    }

    private void OnUpdate()
    {
        // Logo actions time
        _t += Time.deltaTime / _actionTime;

        // Because _actionTime starts at zero, the first frame's division makes _t infinite, so
        // START_PAUSE runs at once and only then sets a real duration.
        if (_t >= 1)
        {
            _t = 0;
            OnLogoState();
        }
    }

    private void OnLogoState()
    {
        switch (_curLogoState)
        {
            case Action.START_PAUSE:
                OnStartPause();
                break;

            case Action.SHOW_LOGO:
                OnShowLogo();
                break;

            case Action.SHOW_TITLE:
                OnShowTitle();
                break;

            case Action.SHOW_OUT_TEXT:
                OnShowOutText();
                break;

            case Action.SHOW_HUMBLE_TEXT:
                OnShowHumbleText();
                break;

            case Action.HIDE_LOGO:
                OnHideLogo();
                break;

            case Action.END:
                OnEnd();
                break;
        }
    }

    private void OnStartPause()
    {
        _t = 0;
        // The pause length is the wait before SHOW_LOGO, not before START_PAUSE itself.
        _actionTime = _pauseTime;
        _curLogoState = Action.SHOW_LOGO;
    }

    private void OnShowLogo()
    {
        TrailerLogoPanel.Show();
        // Text parts are hidden first so they can appear one at a time in the later states.
        TrailerLogoPanel.ShowTitleText(false);
        TrailerLogoPanel.ShowHumbleText(false);
        TrailerLogoPanel.ShowOutText(false);
        TrailerLogoPanel.ShowLogo(true);

        _t = 0;
        _actionTime = _showLogoTime;
        _curLogoState = Action.SHOW_TITLE;
    }

    private void OnShowTitle()
    {
        TrailerLogoPanel.ShowTitleText(true);

        _t = 0;
        _actionTime = _showTitleTime;
        _curLogoState = Action.SHOW_OUT_TEXT;
    }

    private void OnShowOutText()
    {
        TrailerLogoPanel.ShowOutText(true);

        _t = 0;
        _actionTime = _showOutTextTime;
        _curLogoState = Action.SHOW_HUMBLE_TEXT;
    }

    private void OnShowHumbleText()
    {
        TrailerLogoPanel.ShowHumbleText(true);

        _t = 0;
        _actionTime = _showHumbleTextTime;
        _curLogoState = Action.HIDE_LOGO;
    }

    private void OnHideLogo()
    {
        TrailerLogoPanel.ShowLogo(false);

        _t = 0;
        _actionTime = _showLogoTime;
        _curLogoState = Action.END;
    }

    private void OnEnd()
    {
        // END keeps its state and duration, so Hide is called again each time the timer fills.
        TrailerLogoPanel.Hide();
    }

    private void CheckControls()
    {
        // Esc
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            Application.Quit();
        }
    }
}
