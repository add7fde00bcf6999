/*
 * Drives the main menu scene. Awake sets up the static managers and a postcard lookup. Start wires
 * the menu panels' callbacks to handlers here, fills a 3×3 background grid of shelves and picks a
 * colour palette. On the first load in a process, Update runs only a timed logo sequence. After
 * that it drifts the camera along random straight segments and recycles shelves that fall behind,
 * so the grid stays around the camera. Menu callbacks move between panels through camera-path
 * transitions, and starting a game arms a three-second timer that ends in loading the game scene.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class MainMenuHandler : MonoBehaviour
{
    /// <summary>
    /// Seconds between StartGame and the scene load; OnStartGame divides deltaTime by it, so
    /// _startT reaches 1 after this long.
    /// </summary>
    private const float _startGameTime = 3;
    /// <summary>
    /// Both bounds are 10, so Random.Range in SetShelf returns 10 for each shelf; that count is
    /// then capped at the number of product sprites.
    /// </summary>
    private const int _minSpritesForShelf = 10;
    private const int _maxSpritesForShelf = 10;
    /// <summary>
    /// Size of one grid cell. Shelves sit this far apart, and UpdateBackground shifts the grid once
    /// the camera strays more than half a cell from its centre.
    /// </summary>
    private const float _shelfWidth = 2.1f;
    private const float _shelfHeight = 2.1f;
    /// <summary>
    /// Range in world units for the length of each random camera segment.
    /// </summary>
    private const float _minCameraMoveDistance = 1;
    private const float _maxCameraMoveDistance = 5;
    /// <summary>
    /// World units per second. OnCameraMove divides progress by the segment length, so a 3-unit
    /// segment takes 30 seconds.
    /// </summary>
    private const float _camMoveSpeed = 0.1f;
    /// <summary>
    /// Static, so it survives scene reloads. StartMenu sets it on the first load, and later loads
    /// of this scene skip the logo sequence and go straight to EndStartingMenu.
    /// </summary>
    private static bool _isGameLaunched;
    /// <summary>
    /// Steps of the startup logo sequence. CheckStartMenuState advances them in order each time the
    /// current step's timer runs out.
    /// </summary>
    private enum MainMenuState
    {
        START_WAIT,
        SHOW_HUMBLE_LOGO,
        SHOW_MILAVIA_LOGO,
        END_LOGOS
    }

    public GUIHandler_MainMenu GUIHandler;

    [SerializeField] private Postcard[] _postcards;

    [Header("Background")]
    [SerializeField] Sprite[] _productsSprites;
    [SerializeField] BackgroundShelf[] _shelves;
    [SerializeField] AnimationCurve _cameraMoveCurve;
    [SerializeField] Transform _cameraT;
    [SerializeField] Material _shelves_Mat;
    [SerializeField] Material _products_Mat;
    [SerializeField] Camera _camera;
    /// <summary>
    /// Each row is one palette of three colours for SetBackgroundPalette: camera background, shelf
    /// material and product material, in that order.
    /// </summary>
    static Color32[][] _bgPalettes = new Color32[][]{
        new Color32[]{ new Color32( 6, 90, 122, 255), new Color32( 33, 48, 96, 255), new Color32(20, 60, 114, 255) },
        new Color32[]{ new Color32( 119, 120, 189, 255), new Color32( 122, 72, 129, 255), new Color32(152, 90, 170, 255) },
        new Color32[]{ new Color32( 119, 137, 159, 255), new Color32( 54, 75, 84, 255), new Color32(75, 103, 119, 255) },
        new Color32[]{ new Color32( 170, 183, 190, 255), new Color32( 107, 130, 143, 255), new Color32(131, 151, 162, 255) },
        new Color32[]{ new Color32( 225, 155, 94, 255), new Color32( 181, 86, 53, 255), new Color32(193, 105, 64, 255) },
        new Color32[]{ new Color32( 255, 190, 178, 255), new Color32( 231, 130, 135, 255), new Color32(247, 140, 142, 255) },
        new Color32[]{ new Color32( 180, 198, 146, 255), new Color32( 78, 152, 118, 255), new Color32(103, 169, 127, 255) },
        new Color32[]{ new Color32( 164, 211, 243, 255), new Color32( 112, 161, 210, 255), new Color32(124, 181, 227, 255) },
        new Color32[]{ new Color32( 198, 176, 230, 255), new Color32( 130, 112, 190, 255), new Color32(167, 136, 229, 255) }
    };
    
    [Header("Foreground")]
    [SerializeField] Color _fg_Color;
    /// <summary>
    /// Filled in Awake. Dictionary.Add throws if two postcards share an Id, and looking up an id
    /// that no entry in _postcards has throws KeyNotFoundException.
    /// </summary>
    private Dictionary<int, int> _postcardsIds; // <id, index in array>
    private bool _isStartingMenu;
    MainMenuState _curStartMenuState;

    private bool _isStartingGame;
    private float _startT;

    /// <summary>
    /// World-space centre of the 3×3 shelf grid; it moves in whole-cell steps as the camera drifts.
    /// </summary>
    private Vector3 _curShelvesCenter = Vector3.zero;

    /// <summary>
    /// Ends of the current camera segment. A new segment starts where the previous one ended, so
    /// the path has no jumps.
    /// </summary>
    Vector3 _camStartPoint;
    Vector3 _camEndPoint;
    float _moveT;
    float _curCamMoveDistance;
    /// <summary>
    /// Progress (0..1) and duration in seconds of the current logo step. The duration starts at
    /// zero, so deltaTime divided by it overshoots 1 and the first step fires on the first frame.
    /// </summary>
    float _startMenuT;
    float _startMenuTime;

    /// <summary>
    /// Scratch lists reused by SetShelf across calls; Clear empties them but keeps their capacity.
    /// </summary>
    List<Sprite> _sprites;
    List<int> _spriteIds;

    /// <summary>
    /// Set by OnApplicationFocus when focus returns. CheckAppFocused reads it in the next Update
    /// and relocks the cursor.
    /// </summary>
    bool _isAppFocused;

    /// <summary>
    /// Set when the main menu Start button began the flow; StartGame then deletes the old
    /// play-session data before loading.
    /// </summary>
    bool _isStartingNewGame;

    WaitForSeconds _appFocusWait = new WaitForSeconds(0.1f);

    void OnApplicationFocus(bool state)
    {
        if (state)
        {
            _isAppFocused = true;
        }
    }

    void Awake()
    {
        Debug.developerConsoleVisible = true;

        _postcardsIds = new Dictionary<int, int>(_postcards.Length);

        for (int i = 0; i < _postcards.Length; i++)
            _postcardsIds.Add(_postcards[i].Id, i);

        _sprites = new List<Sprite>(_maxSpritesForShelf);
        _spriteIds = new List<int>(_productsSprites.Length);

        // Runs in Awake so the static managers exist before Start calls Initialize, which reads
        // DataManager and hands panels to the settings managers.
        InitStatic();
    }

    void Start()
    {
        Initialize();
    }

    #region background
    /// <summary>
    /// Restarts the camera path at the origin, refills every shelf with products and lays the
    /// shelves out row by row around _curShelvesCenter. Needs at least nine shelves, since the grid
    /// loop indexes _shelves[0] through _shelves[8].
    /// </summary>
    void InitShelves()
    {
        _camStartPoint = Vector2.zero;
        _camEndPoint = Vector2.zero;
        SetCameraMovePoint();

        for (int i = 0; i < _shelves.Length; i++)
        {
            _shelves[i].Init();
            SetShelf(_shelves[i]);
        }

        int i1 = 0;
        Vector3 temp = Vector3.zero;
        for (int i = 0; i < 3; i++)
        {
            for (int j = 0; j < 3; j++)
            {
                // Column j and row i map to offsets of -1, 0 or +1 cells. With a zero centre and
                // width 2.1, j=0 gives x=-2.1 and j=2 gives x=2.1.
                temp.x = _curShelvesCenter.x - _shelfWidth + _shelfWidth * j;
                temp.y = _curShelvesCenter.y - _shelfHeight + _shelfHeight * i;
                _shelves[i1].Grid_X = j;
                _shelves[i1].Grid_Y = i;
                _shelves[i1].SetPosition(temp);
                i1++;
            }
        }
    }
    /// <summary>
    /// Picks one palette row at random (the integer upper bound is exclusive) and writes its
    /// colours onto the camera and the two referenced materials.
    /// </summary>
    void SetBackgroundPalette()
    {
        int i = Random.Range(0, _bgPalettes.Length);
        _camera.backgroundColor = _bgPalettes[i][0];
        _shelves_Mat.color = _bgPalettes[i][1];
        _products_Mat.color = _bgPalettes[i][2];
    }
    void OnCameraMove()
    {
        // Progress grows by speed divided by segment length, so each segment takes length/0.1
        // seconds. The curve only reshapes the easing within that time, not the duration.
        _moveT += Time.deltaTime * _camMoveSpeed / _curCamMoveDistance;
        if (_moveT >= 1)
        {
            // On finishing, the camera snaps to the exact end point and the next segment starts
            // there, so overshoot from the last frame does not carry over.
            _cameraT.position = _camEndPoint;
            SetCameraMovePoint();
        }
        else
        {
            _cameraT.position = Vector3.Lerp(_camStartPoint, _camEndPoint, _cameraMoveCurve.Evaluate(_moveT));
        }
    }
    void SetCameraMovePoint()
    {
        // Chains segments: the new start is the old end. The new end lies 1 to 5 units away in a
        // random direction in the XY plane, found by rotating the right vector about Z.
        _camStartPoint = _camEndPoint;
        _curCamMoveDistance = Random.Range(_minCameraMoveDistance, _maxCameraMoveDistance);
        _camEndPoint = _camStartPoint + _curCamMoveDistance *
                       (Quaternion.Euler(0, 0, Random.Range(0f, 360)) * Vector3.right);
        _moveT = 0;
    }
    /// <summary>
    /// Refills a shelf with distinct product sprites. It draws from a list of all indices and
    /// removes each pick, so no sprite repeats on one shelf. With 6 sprites the count is capped to
    /// 6 and all of them are used, in random order.
    /// </summary>
    void SetShelf(BackgroundShelf shelf)
    {
        _sprites.Clear();
        _spriteIds.Clear();
        for (int i = 0; i < _productsSprites.Length; i++)
            _spriteIds.Add(i);
        int spritesCount = Random.Range(_minSpritesForShelf, _maxSpritesForShelf);
        if (spritesCount > _productsSprites.Length)
            spritesCount = _productsSprites.Length;
        for (int i = spritesCount; i > 0; i--)
        {
            int i1 = Random.Range(0, _spriteIds.Count);
            _sprites.Add(_productsSprites[_spriteIds[i1]]);
            _spriteIds.RemoveAt(i1);
        }
        shelf.SetProducts(_sprites);
    }
    /// <summary>
    /// Moves the camera, then keeps the grid centred on it. Going half a cell past the centre on
    /// one axis shifts the centre a full cell that way and renumbers the shelves; the row or column
    /// left behind wraps to the leading edge with new products. Each axis shifts at most one cell
    /// per frame, and X and Y are checked separately, so a diagonal crossing shifts both at once.
    /// </summary>
    void UpdateBackground()
    {
        OnCameraMove();

        var c = _cameraT.position;
        // right
        if (c.x > _curShelvesCenter.x + _shelfWidth / 2)
        {
            // Example: centre x 0 and camera past 1.05 make the centre 2.1. Shelves in column 0
            // (at x -2.1) drop to -1, become column 2 and move to x 4.2, the new leading column.
            _curShelvesCenter.x += _shelfWidth;
            for (int i = 0; i < _shelves.Length; i++)
            {
                _shelves[i].Grid_X--;
                if (_shelves[i].Grid_X < 0)
                {
                    _shelves[i].Grid_X = 2;
                    // The shelf keeps its row, so only its column position changes.
                    _shelves[i].SetPosition(new Vector3(_curShelvesCenter.x + _shelfWidth, _curShelvesCenter.y - _shelfHeight + _shelfHeight * _shelves[i].Grid_Y));
                    SetShelf(_shelves[i]);
                }
            }
        }
        // left
        else if (c.x < _curShelvesCenter.x - _shelfWidth / 2)
        {
            _curShelvesCenter.x -= _shelfWidth;
            for (int i = 0; i < _shelves.Length; i++)
            {
                _shelves[i].Grid_X++;
                if (_shelves[i].Grid_X > 2)
                {
                    _shelves[i].Grid_X = 0;
                    _shelves[i].SetPosition(new Vector3(_curShelvesCenter.x - _shelfWidth, _curShelvesCenter.y - _shelfHeight + _shelfHeight * _shelves[i].Grid_Y));
                    SetShelf(_shelves[i]);
                }
            }
        }
        // up
        if (c.y > _curShelvesCenter.y + _shelfHeight / 2)
        {
            _curShelvesCenter.y += _shelfHeight;
            for (int i = 0; i < _shelves.Length; i++)
            {
                _shelves[i].Grid_Y--;
                if (_shelves[i].Grid_Y < 0)
                {
                    _shelves[i].Grid_Y = 2;
                    _shelves[i].SetPosition(new Vector3(_curShelvesCenter.x - _shelfWidth + _shelfWidth * _shelves[i].Grid_X, _curShelvesCenter.y + _shelfHeight));
                    SetShelf(_shelves[i]);
                }
            }
        }
        // down
        else if (c.y < _curShelvesCenter.y - _shelfHeight / 2)
        {
            _curShelvesCenter.y -= _shelfHeight;
            for (int i = 0; i < _shelves.Length; i++)
            {
                _shelves[i].Grid_Y++;
                if (_shelves[i].Grid_Y > 2)
                {
                    _shelves[i].Grid_Y = 0;
                    _shelves[i].SetPosition(new Vector3(_curShelvesCenter.x - _shelfWidth + _shelfWidth * _shelves[i].Grid_X, _curShelvesCenter.y - _shelfHeight));
                    SetShelf(_shelves[i]);
                }
            }
        }
    }
    #endregion

    #region controls
    /// <summary>
    /// While the logo sequence runs, only its timer advances. Background, input and the game-start
    /// timer wait until EndStartingMenu clears _isStartingMenu.
    /// </summary>
    void Update()
    {
        CheckAppFocused();

        if (_isStartingMenu)
        {
            OnStartMenu();
            // dont update background while starting
            return;
        }

        UpdateBackground();

        InputManager.UpdateInputData();
        CheckControls();

        // Set by StartGame; counts toward the scene load.
        if (_isStartingGame)
        {
            OnStartGame();
        }
    }

    void CheckAppFocused()
    {
        if (_isAppFocused)
        {
            _isAppFocused = false;
            LockCursor(true);
        }
    }

    #endregion
    /// <summary>
    /// When DataManager is already initialized, as when this scene is reloaded, the game-side
    /// managers are torn down first. Then each manager that is not initialized gets initialized.
    /// Managers that were not torn down and are still initialized keep their state.
    /// </summary>
    void InitStatic()
    {
        if (DataManager.IsInitialized)
            UnloadStaticManagers();

        if (!DataManager.IsInitialized)
            DataManager.Init();
        if (!InputManager.IsInitialized)
            InputManager.Init();
        if (!TextManager.IsInitialized)
            TextManager.Init();

        if (!GameSettingsManager.IsInitialized)
            GameSettingsManager.Init();
        if (!VideoSettingsManager.IsInitialized)
            VideoSettingsManager.Init();
        if (!AudioSettingsManager.IsInitialized)
            AudioSettingsManager.Init();
        if (!ControlsSettingsManager.IsInitialized)
            ControlsSettingsManager.Init();
        if (!CreditsSettingsManager.IsInitialized)
            CreditsSettingsManager.Init();

        if (!VirtualKeyboardManager.IsInitialized)
            VirtualKeyboardManager.Init();
    }
    /// <summary>
    /// Wires the panels' callbacks to the handlers below and hands UI panels to the static settings
    /// managers. It then sets up the background and the music, and either plays the logo sequence
    /// or shows the menu straight away.
    /// </summary>
    void Initialize()
    {
        LockCursor(true);
        Resources.UnloadUnusedAssets();

        GUIHandler.Init();

        GUIHandler.GetPostcardPanel.SetCallbacks(null, OnGetPostcardPanel_CloseInCollection);

        GUIHandler.MainMenuPanel.SetCallbacks(OnMainMenu_Continue, OnMainMenu_Start, OnMainMenu_Settings, OnMainMenu_Collection, OnMainMenu_Quit);

        GUIHandler.CollectionMenuPanel.SetCallbacks(OnCollectionMenu_MainMenu, OnCollectionMenu_Collection, OnCollectionMenu_Phonebook);

        GUIHandler.CollectionPanel.SetCallbacks(OnCollection_CollectionMenu, OnCollection_PostcardChosen);

        GUIHandler.SettingsMenuPanel.SetCallbacks(OnSettingsMenu_PauseMenu, OnSettingsMenu_GameMenu, OnSettingsMenu_VideoMenu,
            OnSettingsMenu_AudioMenu, OnSettingsMenu_ControlsMenu, OnSettingsMenu_CreditsMenu);

        GUIHandler.SetNamePanel.SetCallbacks(OnSetName, OnSetName_MainMenu, OnSetName_OpenKeyboard);
        GUIHandler.ConfirmNamePanel.SetCallbacks(OnConfirmName_MainMenu, OnConfirmName_StartGame, OnConfirmName_SetName);

        GUIHandler.StartGameHintPanel.SetCallbacks(OnStartGameHint_Close);

        GameSettingsManager.SetUI(GUIHandler.GameSettingsPanel, GUIHandler.ResetSaveDataPanel, GUIHandler);

        VideoSettingsManager.SetUI(GUIHandler.VideoSettingsPanel, GUIHandler);
        AudioSettingsManager.SetUI(GUIHandler.AudioSettingsPanel, GUIHandler);

        ControlsSettingsManager.SetUI(GUIHandler.ControlsSettingsPanel, GUIHandler.MouseSettingsPanel, GUIHandler.KeyboardSettingsPanel, GUIHandler.GamepadSettingsPanel,
                                      GUIHandler.KeyMappingPanel, GUIHandler.MenuHintPanel, GUIHandler);
        CreditsSettingsManager.SetUI(GUIHandler.CreditsSettingsPanel, GUIHandler);

        VirtualKeyboardManager.SetUI(GUIHandler.KeyboardPanel, GUIHandler);

        TelephoneManager.SetUI(GUIHandler, GUIHandler.PhonebookPanel);

        GUIHandler.ForegroundPanel.Show();

        // default hint
        GUIHandler.MenuHintPanel.SetHint("{^}/{L}/{+} – menu navigation | {>} / {A} – accept | {<} / {B} – cancel", new InputManager.Action[]{
            InputManager.Action.ACCEPT, InputManager.Action.CANCEL,
            InputManager.Action.MENU_DOWN, InputManager.Action.MENU_LEFT, InputManager.Action.MENU_RIGHT, InputManager.Action.MENU_UP }, 75);

        // Passes whether a play session is active, the same flag OnConfirmName_StartGame uses to
        // skip the start hint.
        GUIHandler.MainMenuPanel.SetButtons(DataManager.PlaySession.IsActive);
        GUIHandler.MainMenuPanel.SetVersion($"v.{Application.version}");

        InitShelves();
        SetBackgroundPalette();

        AudioManager.instance.SetAudioListener(true);
        AudioManager.instance.ActivateMusic(MUSIC.MAIN_MENU);
        AudioManager.instance.PlayMusic(MUSIC.MAIN_MENU, 0);

        if (!_isGameLaunched)
            StartMenu();
        else
            EndStartingMenu();
    }

    /// <summary>
    /// Shows the logo panel and switches Update into logo-only mode.
    /// </summary>
    private void StartMenu()
    {
        GUIHandler.LogoPanel.Show();
        _isGameLaunched = true;
        _isStartingMenu = true;
    }

    /// <summary>
    /// Advances the current step's timer. When it fills, the timer resets and CheckStartMenuState
    /// runs the step, which sets the next step's duration.
    /// </summary>
    void OnStartMenu()
    {
        _startMenuT += Time.deltaTime / _startMenuTime;
        if (_startMenuT >= 1)
        {
            _startMenuT = 0;
            CheckStartMenuState();
        }
    }

    /// <summary>
    /// Timeline: START_WAIT runs on the first frame and sets a 1.5 s wait. Then the first logo
    /// shows for 2.5 s, then the second for 2.5 s, and END_LOGOS opens the menu, about 6.5 s in
    /// all.
    /// </summary>
    void CheckStartMenuState()
    {
        switch (_curStartMenuState)
        {
            case MainMenuState.START_WAIT:
                OnStartWait();
                break;
            case MainMenuState.SHOW_HUMBLE_LOGO:
                OnShowLogo_Humble();
                break;
            case MainMenuState.SHOW_MILAVIA_LOGO:
                OnShowLogo_Milavia();
                break;
            case MainMenuState.END_LOGOS:
                EndStartingMenu();
                break;
        }
    }

    private void OnStartWait()
    {
        _startMenuT = 0;
        _startMenuTime = 1.5f;
        _curStartMenuState = MainMenuState.SHOW_HUMBLE_LOGO;
    }
    private void OnShowLogo_Humble()
    {
        GUIHandler.LogoPanel.ShowLogo(0);
        _startMenuT = 0;
        _startMenuTime = 2.5f;
        _curStartMenuState = MainMenuState.SHOW_MILAVIA_LOGO;
    }

    private void OnShowLogo_Milavia()
    {
        GUIHandler.LogoPanel.ShowLogo(1);
        _startMenuT = 0;
        _startMenuTime = 2.5f;
        _curStartMenuState = MainMenuState.END_LOGOS;
    }

    /// <summary>
    /// Also the direct entry when the logos were already played. Fades the foreground from black
    /// with a duration argument of 3, shows the main menu and its hint bar, and returns Update to
    /// normal work.
    /// </summary>
    private void EndStartingMenu()
    {
        GUIHandler.ForegroundPanel.FadeIn(Color.black, 3);
        GUIHandler.MainMenuPanel.Show();
        GUIHandler.MenuHintPanel.Show();
        _isStartingMenu = false;
    }

    /// <summary>
    /// Reached only through Update, after the logo phase. Once _startT fills over three seconds, it
    /// stops the menu music and loads GameScene.
    /// </summary>
    void OnStartGame()
    {
        _startT += Time.deltaTime / _startGameTime;
        if (_startT >= 1)
        {
            _startT = 1;
            _isStartingGame = false;

            AudioManager.instance.DeactivateMusic(MUSIC.MAIN_MENU);
            SceneManager.LoadScene("GameScene");
        }
    }

    /// <summary>
    /// Tears down game-side static state. Only InitStatic calls it, when DataManager is already
    /// initialized.
    /// </summary>
    void UnloadStaticManagers()
    {
        DataManager.Deinit();
        GameEventsManager.Deinit();
        ObjectManager.Deinit();
        LightingManager.Deinit();
        ProductsManager.Unload();
    }

    /// <summary>
    /// Releasing the left mouse button relocks the cursor, so clicking back into the window hides
    /// it again.
    /// </summary>
    void CheckControls()
    {
        if (Input.GetMouseButtonUp(0))
            LockCursor(true);
    }

    /// <summary>
    /// True locks and hides the cursor; false frees and shows it.
    /// </summary>
    void LockCursor(bool state)
    {
        if (state)
        {
            Cursor.lockState = CursorLockMode.Locked;
            Cursor.visible = false;
        }
        else
        {
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
        }
    }

    /// <summary>
    /// Shared end point of the start paths: Continue, setting a name, confirming a name and closing
    /// the start hint. Runs the transition, fade, music stop and loading panel, and wipes session
    /// data only for a new game. Then it arms the timer that OnStartGame turns into the scene load.
    /// </summary>
    void StartGame()
    {
        GUIHandler.TransitionFromPanelToPanel(CameraPaths.SETNAME_TO_STARTGAME, 6);
        GUIHandler.ForegroundPanel.FadeOut(_fg_Color, 2);

        AudioManager.instance.StopMusic(MUSIC.MAIN_MENU, 1.5f);
        GUIHandler.LoadingPanel.Show(true);

        if (_isStartingNewGame)
        {
            DataManager.DeletePlaySessionData();
            _isStartingNewGame = false;
        }

        _isStartingGame = true;
    }

    /// <summary>
    /// Goes back from viewing one postcard to the collection grid and restores the default
    /// navigation hint that OnCollection_PostcardChosen replaced.
    /// </summary>
    void OnGetPostcardPanel_CloseInCollection()
    {
        GUIHandler.CollectionPanel.Show();
        GUIHandler.GetPostcardPanel.Hide();
        GUIHandler.MenuHintPanel.SetHint("{^}/{L}/{+} – menu navigation | {>} / {A} – accept | {<} / {B} – cancel", new InputManager.Action[]{
            InputManager.Action.ACCEPT, InputManager.Action.CANCEL,
            InputManager.Action.MENU_DOWN, InputManager.Action.MENU_LEFT, InputManager.Action.MENU_RIGHT, InputManager.Action.MENU_UP }, 75);
    }

    /// <summary>
    /// Clearing _isStartingNewGame makes StartGame keep the current play session.
    /// </summary>
    void OnMainMenu_Continue()
    {
        _isStartingNewGame = false;
        print("continue");
        GUIHandler.MainMenuPanel.Lock();
        StartGame();
    }

    /// <summary>
    /// Marks a new game, then asks for a name when none is stored, or confirms the stored one.
    /// </summary>
    void OnMainMenu_Start()
    {
        _isStartingNewGame = true;

        if (string.IsNullOrEmpty(DataManager.Progress.PlayerName))
            OnMainMenu_SetName();
        else
            OnMainMenu_ConfirmName();
    }

    void OnMainMenu_SetName()
    {
        GUIHandler.MenuHintPanel.SetHint("{(}/ TAB – virtual keyboard | {^}/{L}/{+} – menu navigation | {>}/{A} – accept | {<}/{B} – cancel", new InputManager.Action[]{
            InputManager.Action.KEYBOARD, InputManager.Action.ACCEPT, InputManager.Action.CANCEL,
            InputManager.Action.MENU_DOWN, InputManager.Action.MENU_LEFT, InputManager.Action.MENU_RIGHT, InputManager.Action.MENU_UP }, 75);
        // Preset text offered when no name is stored yet.
        GUIHandler.SetNamePanel.SetPresetName("Boop");
        GUIHandler.TransitionFromPanelToPanel(CameraPaths.MAINMENU_TO_SETNAME, 0.5f);
    }

    void OnMainMenu_ConfirmName()
    {
        GUIHandler.ConfirmNamePanel.SetName(DataManager.Progress.PlayerName);
        GUIHandler.TransitionFromPanelToPanel(CameraPaths.MAINMENU_TO_CONFIRMNAME, 0.5f);
    }

    void OnSetName_MainMenu()
    {
        GUIHandler.MenuHintPanel.SetHint("{^}/{L}/{+} – menu navigation | {>} / {A} – accept | {<} / {B} – cancel", new InputManager.Action[]{
            InputManager.Action.ACCEPT, InputManager.Action.CANCEL,
            InputManager.Action.MENU_DOWN, InputManager.Action.MENU_LEFT, InputManager.Action.MENU_RIGHT, InputManager.Action.MENU_UP }, 75);
        GUIHandler.TransitionFromPanelToPanel(CameraPaths.SETNAME_TO_MAINMENU, 0.5f);
    }

    /// <summary>
    /// Locks the name panel while the virtual keyboard edits its input field.
    /// OnSetName_CloseKeyboard restores the hint and unlocks the panel when the keyboard closes.
    /// </summary>
    private void OnSetName_OpenKeyboard()
    {
        GUIHandler.MenuHintPanel.SetHint("{(}/ TAB – close keyboard | {^}/{L}/{+} – navigation | {>} / {A} – accept | {<} / {B} – cancel | {L} – caps | {X} – delete", new InputManager.Action[]{
            InputManager.Action.KEYBOARD, InputManager.Action.ACCEPT, InputManager.Action.CANCEL }, 90);
        GUIHandler.SetNamePanel.Lock();
        VirtualKeyboardManager.Activate(GUIHandler.SetNamePanel.InputField, OnSetName_CloseKeyboard);
    }

    private void OnSetName_CloseKeyboard()
    {
        GUIHandler.MenuHintPanel.SetHint("{(}/ TAB – virtual keyboard | {^}/{L}/{+} – menu navigation | {>}/{A} – accept | {<}/{B} – cancel", new InputManager.Action[]{
            InputManager.Action.KEYBOARD, InputManager.Action.ACCEPT, InputManager.Action.CANCEL,
            InputManager.Action.MENU_DOWN, InputManager.Action.MENU_LEFT, InputManager.Action.MENU_RIGHT, InputManager.Action.MENU_UP }, 75);
        GUIHandler.SetNamePanel.Unlock_EndFrame();
    }

    /// <summary>
    /// Saves the entered name before deciding how to start.
    /// </summary>
    void OnSetName(string name)
    {
        DataManager.SetPlayerName(name);
        OnSetName_StartGame();
    }

    /// <summary>
    /// Once postcard id 4 has been received, the game starts at once. Otherwise the start hint
    /// panel is shown first, and its close callback calls StartGame.
    /// </summary>
    private void OnSetName_StartGame()
    {
        if (DataManager.CheckIfPostcardReceived(4))
        {
            StartGame();
        }
        else
        {
            GUIHandler.SetNamePanel.Lock();
            GUIHandler.StartGameHintPanel.Show();
            GUIHandler.StartGameHintPanel.Lock();
            GUIHandler.StartGameHintPanel.Unlock_EndFrame();
        }
    }

    private void OnStartGameHint_Close()
    {
        GUIHandler.MenuHintPanel.Hide();
        GUIHandler.StartGameHintPanel.Hide();
        StartGame();
    }

    void OnConfirmName_MainMenu()
    {
        GUIHandler.TransitionFromPanelToPanel(CameraPaths.CONFIRMNAME_TO_MAINMENU, 0.5f);
    }
    void OnConfirmName_SetName()
    {
        GUIHandler.MenuHintPanel.SetHint("{(}/ TAB – virtual keyboard | {^}/{L}/{+} – menu navigation | {>}/{A} – accept | {<}/{B} – cancel", new InputManager.Action[]{
            InputManager.Action.KEYBOARD, InputManager.Action.ACCEPT, InputManager.Action.CANCEL,
            InputManager.Action.MENU_DOWN, InputManager.Action.MENU_LEFT, InputManager.Action.MENU_RIGHT, InputManager.Action.MENU_UP }, 75);
        GUIHandler.SetNamePanel.SetPresetName(DataManager.Progress.PlayerName);
        GUIHandler.TransitionFromPanelToPanel(CameraPaths.CONFIRMNAME_TO_SETNAME, 0.5f);
    }
    /// <summary>
    /// Same shape as OnSetName_StartGame but keyed on an active play session: with one it starts at
    /// once, without one it shows the start hint first. _isStartingNewGame is still set from
    /// OnMainMenu_Start here, so StartGame wipes the session data either way.
    /// </summary>
    void OnConfirmName_StartGame()
    {
        if(DataManager.PlaySession.IsActive)
        {
            StartGame();
        }
        else
        {
            GUIHandler.ConfirmNamePanel.Lock();
            GUIHandler.StartGameHintPanel.Show();
            GUIHandler.StartGameHintPanel.Lock();
            GUIHandler.StartGameHintPanel.Unlock_EndFrame();
        }
    }

    /// <summary>
    /// The main menu uses the PAUSEMENU camera paths, as do OnMainMenu_Collection and the return
    /// from settings.
    /// </summary>
    void OnMainMenu_Settings()
    {
        GUIHandler.TransitionFromPanelToPanel(CameraPaths.PAUSEMENU_TO_SETTINGSMENU, 0.5f);
    }

    /// <summary>
    /// Resets the collection panel and marks the received postcard ids before the transition.
    /// </summary>
    void OnMainMenu_Collection()
    {
        GUIHandler.CollectionPanel.Reset();
        GUIHandler.CollectionPanel.SetButtons(DataManager.Progress.ReceivedPostcardsIds);
        GUIHandler.TransitionFromPanelToPanel(CameraPaths.PAUSEMENU_TO_COLLECTIONMENU, 0.5f);
    }

    void OnMainMenu_Quit()
    {
        Application.Quit();
    }

    void OnCollectionMenu_MainMenu()
    {
        GUIHandler.TransitionFromPanelToPanel(CameraPaths.COLLECTIONMENU_TO_PAUSEMENU, 0.5f);
    }

    void OnCollectionMenu_Collection()
    {
        GUIHandler.TransitionFromPanelToPanel(CameraPaths.COLLECTIONMENU_TO_COLLECTION, 0.5f);
    }
    void OnCollectionMenu_Phonebook()
    {
        TelephoneManager.LoadPhonebook();
        GUIHandler.TransitionFromPanelToPanel(CameraPaths.COLLECTIONMENU_TO_PHONEBOOK, 0.5f);
    }

    /// <summary>
    /// Ignores ids not yet received. For a received id, it maps the id through _postcardsIds to its
    /// entry in _postcards and shows that postcard in the viewer, with COLLECTION as the return
    /// destination.
    /// </summary>
    void OnCollection_PostcardChosen(int id)
    {
        if (DataManager.CheckIfPostcardReceived(id))
        {
            GUIHandler.CollectionPanel.Hide();
            GUIHandler.GetPostcardPanel.SetDestination(GetPostcardPanel.Destinations.COLLECTION);
            GUIHandler.GetPostcardPanel.SetPostcard(_postcards[_postcardsIds[id]].Prefab, _postcards[_postcardsIds[id]].Name,
                _postcards[_postcardsIds[id]].PivotOffset, false, _postcards[_postcardsIds[id]].WithLight);
            GUIHandler.GetPostcardPanel.Show();
            GUIHandler.MenuHintPanel.SetHint("{^}/{L}/{+} – rotate | {<}/{B} – close", new InputManager.Action[]{
            InputManager.Action.CANCEL,
            InputManager.Action.MENU_DOWN, InputManager.Action.MENU_LEFT, InputManager.Action.MENU_RIGHT, InputManager.Action.MENU_UP}, 75);
        }
    }

    void OnCollection_CollectionMenu()
    {
        GUIHandler.TransitionFromPanelToPanel(CameraPaths.COLLECTION_TO_COLLECTIONMENU, 0.5f);
    }

    void OnPhonebook_CollectionMenu()
    {
        GUIHandler.TransitionFromPanelToPanel(CameraPaths.PHONEBOOK_TO_COLLECTIONMENU, 0.5f);
    }

    /// <summary>
    /// Without an active play session, the main menu buttons are set up again with false before
    /// returning.
    /// </summary>
    void OnSettingsMenu_PauseMenu()
    {
        if (!DataManager.PlaySession.IsActive) GUIHandler.MainMenuPanel.SetButtons(false);
        GUIHandler.TransitionFromPanelToPanel(CameraPaths.SETTINGSMENU_TO_PAUSEMENU, 0.5f);
    }

    /// <summary>
    /// Game, video and audio settings call their manager's Activate after the transition starts;
    /// controls and credits only transition.
    /// </summary>
    void OnSettingsMenu_GameMenu()
    {
        GUIHandler.TransitionFromPanelToPanel(CameraPaths.SETTINGSMENU_TO_GAMESETTINGS, 0.5f);
        GameSettingsManager.Activate();
    }

    void OnSettingsMenu_VideoMenu()
    {
        GUIHandler.TransitionFromPanelToPanel(CameraPaths.SETTINGSMENU_TO_VIDEOSETTINGS, 0.5f);
        VideoSettingsManager.Activate();
    }

    void OnSettingsMenu_AudioMenu()
    {
        GUIHandler.TransitionFromPanelToPanel(CameraPaths.SETTINGSMENU_TO_AUDIOSETTINGS, 0.5f);
        AudioSettingsManager.Activate();
    }

    void OnSettingsMenu_ControlsMenu()
    {
        GUIHandler.TransitionFromPanelToPanel(CameraPaths.SETTINGSMENU_TO_CONTROLSSETTINGS, 0.5f);
    }

    void OnSettingsMenu_CreditsMenu()
    {
        GUIHandler.TransitionFromPanelToPanel(CameraPaths.SETTINGSMENU_TO_CREDITSSETTINGS, 0.5f);
    }

    void OnAudioSettings_SettingsMenu()
    {
        GUIHandler.TransitionFromPanelToPanel(CameraPaths.AUDIOSETTINGS_TO_SETTINGSMENU, 0.5f);
    }

    void OnControlsSettings_SettingsMenu()
    {
        GUIHandler.TransitionFromPanelToPanel(CameraPaths.CONTROLSSETTINGS_TO_SETTINGSMENU, 0.5f);
    }

    void OnCreditsSettings_SettingsMenu()
    {
        GUIHandler.TransitionFromPanelToPanel(CameraPaths.CREDITSSETTINGS_TO_SETTINGSMENU, 0.5f);
    }
}
