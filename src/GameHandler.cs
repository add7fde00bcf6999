/*
 * Runs a game session as one long-lived scene object that keeps itself and the player, GUI and
 * object containers alive across scene loads. Awake sets up collections and static managers, Start
 * connects GUI and player callbacks and begins loading the start areas, and Update then drives
 * input, objects, lighting, music, the pause menu, area checks, fog and one-shot garbage
 * collection each frame. The world is split into additive scenes, each with a root AreaManager.
 * The current area and its linked areas stay loaded; the rest are unloaded when the player walks
 * out of the current area's bounds or rides an elevator. Dialogs advance one line at a time
 * through DialogManager, and EndDialog hands control back and chains follow-ups such as items,
 * quests and postcards. Shared state is _loadedAreas, _curArea and _isLoadingAreas, which keeps
 * bounds checks from running while a load coroutine is busy.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

using UnityEngine;
using UnityEngine.SceneManagement;
using Random = UnityEngine.Random;

/// <summary>
/// Awake dereferences Player, GUIHandler, the background, highlight and the three containers at
/// once, so every one of these inspector references must be set in the scene or startup throws.
/// </summary>
public class GameHandler : MonoBehaviour {
    #region Variables
    /// <summary>
    /// Set in StaticInitialize during Awake, so it is usable from any Start or later callback on
    /// other objects.
    /// </summary>
    public static GameHandler instance;

    // ================================================== Areas
    private const string _areaManagerName = "AreaManager";
    /// <summary>
    /// Area managers in the order their scenes finished loading. Index 0 after the first batch
    /// becomes the start area, and GetCharacter, pause and unpause all walk this list.
    /// </summary>
    private List<AreaManager> _loadedAreas;
    /// <summary>
    /// Stays null until _onLoadStartArea assigns it, and that null keeps Update from calling
    /// CheckCurrentArea before any area exists.
    /// </summary>
    private AreaManager _curArea;
    /// <summary>
    /// Maps AreaId to the list index at the moment the area was added. In this class only its keys
    /// are read, through CheckIfAreaLoaded. Dictionary.Add throws if two loaded scenes share an
    /// AreaId.
    /// </summary>
    private Dictionary<int, int> _loadedAreasIds;

    /// <summary>
    /// Filled in Awake with Dictionary.Add, so two postcards with the same Id make Awake throw.
    /// </summary>
    private Dictionary<int, int> _postcardsIds; // Key = Id of Postcard; value = Array's index of _postcards.

    // ================================================== Members
    public Player Player;
    /// <summary>
    /// Its panels get this class's callbacks in Initialize, and it is destroyed together with this
    /// object when leaving for the menu or credits.
    /// </summary>
    public GUIHandler_PauseMenu GUIHandler;
    public InventoryManager InventoryManager;
    public ParticleManager ParticleManager;
    public EmotionManager EmotionManager;
    public EnvironmentManager EnvironmentManager;
    public IntroManager IntroManager;
    public ModemManager ModemManager;

    /// <summary>
    /// When true, LoadStartArea activates the intro, _onLoadStartArea waits for it to end, and
    /// OnStartAreaLoaded starts a store cutscene instead of unlocking the player.
    /// </summary>
    public bool IsIntroEnabled;

    // ================================================== Serialized
    [SpaceAttribute(10)]
    [SerializeField] private Transform _productContainer;
    /// <summary>
    /// The product, character and item containers are kept across scene loads in Awake and handed
    /// to ObjectManager.Init, so spawned objects live outside the area scenes that get unloaded.
    /// </summary>
    [SerializeField] private Transform _characterContainer;
    [SerializeField] private Transform _itemContainer;
    /// <summary>
    /// Passed to ProductsManager.Load in StaticInitialize. OnDestroy unloads ProductsManager again
    /// unless credits are being loaded.
    /// </summary>
    [SerializeField] private ProductsPool _productsPool;

    [SpaceAttribute(10)]
    [SerializeField] private VoidBackground _voidBackground;

    /// <summary>
    /// Initialized with this transform in Awake and given to ProductItem.InitStatic so every
    /// product item shares one highlight.
    /// </summary>
    [SerializeField] private ProductHighlight _productHighlight;
    [SerializeField] private CustomGlowRenderer _glowRenderer;

    /// <summary>
    /// The scene names under this header are loaded first, in array order. The first one that loads
    /// becomes the current area, and its linked areas are loaded next.
    /// </summary>
    [SpaceAttribute(10)]
    [SerializeField] private string[] _areasToLoadAtStart;

    /// <summary>
    /// Layers checked by the raycast in UpdateAmbientTalkBox. A hit between the camera and a
    /// talking character marks that character's bubble as not visible.
    /// </summary>
    [SpaceAttribute(10)]
    [SerializeField] private LayerMask _playerViewLayer;

    // Elevator
    [Header("Elevator")]
    [SerializeField] private Elevator[] _elevators;
    /// <summary>
    /// The move sound starts once the doors have closed and stops when the target area has loaded.
    /// The stop sound plays at that same moment.
    /// </summary>
    [SerializeField] private AudioSource _elevators_Audio_Move;
    [SerializeField] private AudioSource _elevators_Audio_Stop;

    // Static Curves
    [Header("Static Curves")]
    [SerializeField] private AnimationCurve _characterTurnCurve;
    /// <summary>
    /// Copied into static fields of Character in StaticInitialize, so all characters share these
    /// curves.
    /// </summary>
    [SerializeField] private AnimationCurve _characterMoveCurve_Tilt;
    /// <summary>
    /// Handed to InventoryItem.InitStatic.
    /// </summary>
    [SerializeField] private AnimationCurve _itemHideCurve;
    /// <summary>
    /// Maps _fogT in 0..1 to the blend factor between zero fog and _fogDensity.
    /// </summary>
    [SerializeField] private AnimationCurve _fogCurve;

    /// <summary>
    /// Looked up by postcard Id through _postcardsIds when a postcard is shown on receipt or from
    /// the collection.
    /// </summary>
    [SpaceAttribute(10)]
    [SerializeField] private Postcard[] _postcards;

    /// <summary>
    /// When the player starts a dialog with _outroCharacterId after the TRIGGER_OUTRO event,
    /// OnStartDialog replaces the normal dialog with one of three outro dialogs.
    /// </summary>
    [Header("Outro")]
    [SerializeField] private int _outroCharacterId;
    [SerializeField] private int _outroAreaId;

    // ================================================== Flags
    private bool _isLoadingAreas;
    /// <summary>
    /// Set in OnStartAreaLoaded. Until then the MENU action is ignored, so the pause menu cannot
    /// open during loading or the intro.
    /// </summary>
    private bool _isGameLoaded;
    /// <summary>
    /// True from the start of any dialog until EndDialog. Postcard closing checks it so it does not
    /// unlock the player in the middle of a dialog.
    /// </summary>
    private bool _isDialog;
    /// <summary>
    /// Stops CheckControls from opening the pause menu again while it is already open.
    /// </summary>
    private bool _isGamePaused;
    /// <summary>
    /// Makes CheckControls skip exactly one frame after a menu closes, so input read on the closing
    /// frame does not reopen the pause menu.
    /// </summary>
    private bool _isSkippingControlsFrame;

    /// <summary>
    /// While set, Update does nothing but advance OnReturnToMenu, so gameplay systems are frozen
    /// during the exit fade.
    /// </summary>
    private bool _isReturningToMenu;
    /// <summary>
    /// ShowFog always sets one of these and clears the other, and Update checks showing before
    /// hiding.
    /// </summary>
    private bool _isShowingFog, _isHidingFog;

    // ================================================== Timers
    private const float _returnToMenuTime = 3f;

    /// <summary>
    /// Four seconds. OnStartAreaLoaded fades the foreground in over this minus one, which is 3
    /// seconds.
    /// </summary>
    private const float _loadStartAreaWaitTime = 4;
    /// <summary>
    /// Built once in Awake so the WaitForSeconds object is not allocated again.
    /// </summary>
    private WaitForSeconds _loadStartAreaWait;

    /// <summary>
    /// _fogT moves by deltaTime / 0.5 per frame, so a full fade takes half a second. At 60 fps each
    /// frame adds about 0.033.
    /// </summary>
    private const float _showFogTime = .5f;
    /// <summary>
    /// Shared by showing and hiding, so reversing the fog partway through continues from the
    /// current value instead of jumping.
    /// </summary>
    private float _fogT;

    /// <summary>
    /// Climbs from 0 toward 1 over _returnToMenuTime seconds in OnReturnToMenu.
    /// </summary>
    private float _returnT;

    // ================================================== Other
    private Dictionary<int, Vector3> _lastTalkPointPositions; // Key - Character Id, Value - Last Point Position
    /// <summary>
    /// A single reused Ray whose origin and direction are overwritten before each visibility
    /// raycast.
    /// </summary>
    private Ray _playerViewRay; // Assigned when player does check ray to the character
    /// <summary>
    /// The density reached when _fogT is 1 and the curve evaluates to 1.
    /// </summary>
    private const float _fogDensity = .04f;

    // ------------------ Dialog
    private Action _newDialogLineCallback;
    /// <summary>
    /// Called by EndDialog. It is kept if the callback itself started another dialog, so a chained
    /// dialog's own callback is not lost.
    /// </summary>
    private Action _endDialogCallback;

    /// <summary>
    /// Fallback position and bubble angle for dialogs with no loaded character: UpdateDialogBox
    /// uses _dialogPos and OnNextDialogLine uses _dialogBubbleAngle.
    /// </summary>
    private Vector3 _dialogPos;
    private float _dialogBubbleAngle;

    /// <summary>
    /// Speaker name and color shown when a dialog line's character is not loaded. A line that names
    /// a speaker overwrites _dialogName.
    /// </summary>
    private string _dialogName;
    private Color _dialogNameColor;

    // ------------------ Credits loading
    private bool _isLoadingCredits;

    // ------------------ Area loading
    private List<string> _areasToLoadNames;
    /// <summary>
    /// Filled by the area-diff code in CheckCurrentArea and _onCheckNewArea. Each entry gets
    /// OnUnload and is then unloaded by _onUnloadAreas.
    /// </summary>
    private List<AreaManager> _areasToUnload;
    private string[] _areasToLoadNames_Array;
    private AreaManager[] _areasToUnload_Array;

    // ------------------ Loading areas vars
    private Scene _load_Scene;
    /// <summary>
    /// Scratch state shared by _onLoadAreas and _onLoadElevatorArea for the current load operation
    /// and its scene's root objects.
    /// </summary>
    private AsyncOperation _load_AsyncOp;
    /// <summary>
    /// Reused for Scene.GetRootGameObjects, which fills a supplied list instead of allocating a new
    /// array for each scene.
    /// </summary>
    private List<GameObject> _load_SceneRootGOs;
    /// <summary>
    /// Holds the last root object whose name matches _areaManagerName in the scene just loaded.
    /// </summary>
    private AreaManager _load_Area;

    // ------------------ Unloading areas vars
    private AsyncOperation _unload_AsyncOp;

    // ------------------ Check current area vars
    private Vector3 _playerPos;
    /// <summary>
    /// The area the player is moving into, found either by the bounds scan or from the scene an
    /// elevator just loaded.
    /// </summary>
    private AreaManager _newArea;

    // ------------------ Elevator vars
    private bool _isElevatoring;

    /// <summary>
    /// _onElevatorLoading waits this long three times, so a ride takes at least 4.5 seconds plus
    /// the scene load.
    /// </summary>
    private const float _elevator_CloseTime = 1.5f;
    private WaitForSeconds _elevatorCloseWait;

    /// <summary>
    /// Makes OpenElevators act only the first time it is called.
    /// </summary>
    private bool _areElevatorsOpened;

    /// <summary>
    /// _elevatorId is the elevator the player stands in. _elevatorButtonId is the pressed button,
    /// which also serves as the index of the target elevator in _elevators.
    /// </summary>
    private int _elevatorId;
    private int _elevatorButtonId;
    /// <summary>
    /// Scene name of the target elevator's area, read by _onLoadElevatorArea.
    /// </summary>
    private string _elevatorAreaName;

    // ------------------ Hint Controls
    private string _hintControlsText;
    /// <summary>
    /// Rebuilt only while the speedrun timer is activated, and shown in the pause menu only in that
    /// case.
    /// </summary>
    private string _hintControlsSpeedrunTimerText;
    /// <summary>
    /// Each action here gets one line in the pause hint, listing its bound keys and gamepad button.
    /// </summary>
    private static InputManager.Action[] _hintControls_Actions = {
        InputManager.Action.ACTION,
        InputManager.Action.ITEM_THROW,
        InputManager.Action.ITEM_SHOW,
        InputManager.Action.ITEM_NEXT,
        InputManager.Action.ITEM_PREV
    };
    private static InputManager.Action[] _hintControls_SpeedrunTimer = {
        InputManager.Action.SPEEDRUN_TIMER_STOP_START,
        InputManager.Action.SPEEDRUN_TIMER_RESET,
        InputManager.Action.SPEEDRUN_TIMER_HIDE_SHOW
    };
    /// <summary>
    /// Placed between an action name and each of its bindings.
    /// </summary>
    private const string _hintControls_Separator = " – ";

    // ------------------ StringBuilder
    private StringBuilder _builder;

    // ------------------ Memory
    private const int _grandmasExId = 8;
    /// <summary>
    /// An item id that EndDialog removes from both the world and the inventory when the follow-up
    /// postcard id equals _grandmasExId.
    /// </summary>
    private const int _greenAppleId = 2014;
    /// <summary>
    /// Set after each completed area load. Update then runs GC.Collect once and clears the flag.
    /// </summary>
    private bool _isGarbageCollecting;

    // ------------------ Focus
    private bool _isAppFocused;
    #endregion // Variables

    /// <summary>
    /// Deinitializes the static managers set up in StaticInitialize. ProductsManager stays loaded
    /// when LoadCredits has set _isLoadingCredits.
    /// </summary>
    private void OnDestroy() {
        UnloadStaticManagers();

        if (!_isLoadingCredits) {
            ProductsManager.Unload();
        }

        GardenArea.CleanStaticData();
    }

    /// <summary>
    /// Only gaining focus is recorded. The cursor is re-locked on the next Update through
    /// CheckAppFocused rather than inside this callback.
    /// </summary>
    private void OnApplicationFocus(bool state) {
        if (state) {
            _isAppFocused = true;
        }
    }

    /// <summary>
    /// Marks these root objects as persistent. ReturnToMainMenu and LoadCredits therefore destroy
    /// them explicitly, because a single-mode scene load would leave them alive.
    /// </summary>
    private void Awake() {
        DontDestroyOnLoad(gameObject);
        DontDestroyOnLoad(Player.gameObject);
        DontDestroyOnLoad(GUIHandler.gameObject);
        DontDestroyOnLoad(_voidBackground.gameObject);
        DontDestroyOnLoad(_productHighlight.gameObject);
        DontDestroyOnLoad(_productContainer.gameObject);
        DontDestroyOnLoad(_characterContainer.gameObject);
        DontDestroyOnLoad(_itemContainer.gameObject);

        _loadStartAreaWait = new WaitForSeconds(_loadStartAreaWaitTime);
        _elevatorCloseWait = new WaitForSeconds(_elevator_CloseTime);

        _loadedAreas = new List<AreaManager>(10);
        _loadedAreasIds = new Dictionary<int, int>(10);

        _lastTalkPointPositions = new Dictionary<int, Vector3>(5);

        _areasToLoadNames = new List<string>(10);
        _areasToUnload = new List<AreaManager>(10);

        _load_SceneRootGOs = new List<GameObject>(50);

        // Maps each postcard Id to its array index. For example, if _postcards[3].Id is 12, then
        // _postcardsIds[12] is 3.
        _postcardsIds = new Dictionary<int, int>(_postcards.Length);
        for (int a = 0; a < _postcards.Length; a++)
			_postcardsIds.Add(_postcards[a].Id, a);

        _playerViewRay = new Ray();
        _productHighlight.Init(transform);

        _builder = new StringBuilder(500);

        // Runs last, after the collections it relies on exist and the product highlight has been
        // initialized.
        StaticInitialize();
    }

    /// <summary>
    /// Runs after Awake of the objects present in the scene, so the GUI and manager objects
    /// referenced in Initialize have already set themselves up.
    /// </summary>
    private void Start() {
        Initialize();
    }

    /// <summary>
    /// The early return on _isReturningToMenu skips input and all simulation. The area check is
    /// skipped while areas load or before a current area exists.
    /// </summary>
    private void Update() {
        CheckAppFocused();

        if (_isReturningToMenu) {
            OnReturnToMenu();
            return;
        }

        InputManager.UpdateInputData();
        ObjectManager.UpdateObjects();
        LightingManager.UpdateLighting();
        MusicManager.UpdatePlayerPosition(Player.GetPosition());

        CheckControls();

        if (!_isLoadingAreas && _curArea != null) {
            CheckCurrentArea();
        }

        if (_isShowingFog) {
            OnShowFog();
        } else if (_isHidingFog) {
            OnHideFog();
        }

        if (_isGarbageCollecting) {
            CollectGarbage();
        }
    }

    /// <summary>
    /// Runs the cursor re-lock requested by OnApplicationFocus once, then clears the request.
    /// </summary>
    private void CheckAppFocused() {
        if (_isAppFocused) {
            _isAppFocused = false;
            LockCursor(true);
        }
    }

    /// <summary>
    /// Runs after every Update so DataManager sees this frame's changes before deciding whether to
    /// save.
    /// </summary>
    private void LateUpdate() {
        DataManager.CheckSavePlaySessionData();
    }

    /// <summary>
    /// Managers behind IsInitialized guards are set up only once and are not torn down in
    /// UnloadStaticManagers. The unguarded ones below are re-initialized each time this object
    /// awakes and are deinitialized in OnDestroy.
    /// </summary>
    private void StaticInitialize() {
        instance = this;

        if (!DataManager.IsInitialized) {
            DataManager.Init();
        }

        if (!InputManager.IsInitialized) {
            InputManager.Init();
        }

        if (!TextManager.IsInitialized) {
            TextManager.Init();
        }

        if (!GameSettingsManager.IsInitialized) {
            GameSettingsManager.Init();
        }

        if (!VideoSettingsManager.IsInitialized) {
            VideoSettingsManager.Init();
        }

        if (!AudioSettingsManager.IsInitialized) {
            AudioSettingsManager.Init();
        }

        if (!ControlsSettingsManager.IsInitialized) {
            ControlsSettingsManager.Init();
        }

        if (!CreditsSettingsManager.IsInitialized) {
            CreditsSettingsManager.Init();
        }

        // Each of these has a matching Deinit in UnloadStaticManagers except DialogManager and
        // ProductsManager, which OnDestroy handles separately.
        DialogManager.Init();
        ProductsManager.Load(_productsPool);
        GameEventsManager.Init();
        ObjectManager.Init(_productContainer, _itemContainer, _characterContainer);
        LightingManager.Init();
        MusicManager.Init();
        TelephoneManager.Init(this, ModemManager);

        InterestManager.Init(this);

        // Statics
        Character.TurnCurve = _characterTurnCurve;
        Character.MoveCurve_Tilt = _characterMoveCurve_Tilt;
        InventoryItem.InitStatic(_itemHideCurve);
        ProductItem.InitStatic(_productHighlight);

        // Clears static state left over from a previous session before the areas load again.
        StoreWorkersTalk.Reset();
        SnowSculpture.Reset();
        CaveArea.Reset();
    }

    /// <summary>
    /// Connects GUI panels and player events to handlers in this class. It leaves the player,
    /// camera and inventory locked until OnStartAreaLoaded or the intro cutscene releases them, and
    /// finishes by starting the asynchronous start-area load.
    /// </summary>
    private void Initialize() {
        LockCursor(true);

        _voidBackground.Init();
        ShowVoid(false);

        ScreenshotManager.instance.Init();

        GUIHandler.Init();
        // The dialog panel reports line start and end and asks for bubble repositioning through
        // these callbacks, which lead to OnDialogLineStart, OnDialogLineEnd and
        // OnUpdateAmbientTalkBox.
        GUIHandler.DialogPanel.EndLineCallback = OnDialogLineEnd;
        GUIHandler.DialogPanel.StartLineCallback = OnDialogLineStart;
        GUIHandler.DialogPanel.UpdateBubbleCallback = OnUpdateAmbientTalkBox;
        GUIHandler.PricePanel.SetCallbacks(OnHidePrice);
        GUIHandler.GetPostcardPanel.SetCallbacks(OnGetPostcardPanel_Close, OnGetPostcardPanel_CloseInCollection);
        GUIHandler.PauseMenuPanel.SetCallbacks(OnPauseMenu_Continue, OnPauseMenu_Settings, OnPauseMenu_CollectionMenu, OnPauseMenu_MainMenu);
        GUIHandler.CollectionMenuPanel.SetCallbacks(OnCollectionMenu_PauseMenu, OnCollectionMenu_Collection, OnCollectionMenu_Phonebook);
        GUIHandler.CollectionPanel.SetCallbacks(OnCollection_CollectionMenu, OnCollection_PostcardChosen);
        GUIHandler.SettingsMenuPanel.SetCallbacks(OnSettingsMenu_PauseMenu, OnSettingsMenu_GameMenu, OnSettingsMenu_VideoMenu, OnSettingsMenu_AudioMenu, OnSettingsMenu_ControlsMenu, OnSettingsMenu_CreditsMenu);
        GUIHandler.QuitHintPanel.SetCallbacks(OnQuitHint_Close, OnQuitHint_Quit);
        GUIHandler.LoadingPanel.Show(false);
        GUIHandler.PauseMenuHint.ShowSpeedrunTimerHint(SpeedrunManager.instance.IsActivated);

        GUIHandler.MenuHintPanel.SetHint("{^}/{L}/{+} – rotate | {<}/{B} – close",
            new InputManager.Action[] { InputManager.Action.CANCEL, InputManager.Action.MENU_DOWN, InputManager.Action.MENU_LEFT, InputManager.Action.MENU_RIGHT, InputManager.Action.MENU_UP }, panelHeight: 75);

        GameSettingsManager   .SetUI(GUIHandler.GameSettingsPanel, GUIHandler.ResetSaveDataPanel, GUIHandler);
        VideoSettingsManager  .SetUI(GUIHandler.VideoSettingsPanel, GUIHandler);
        VideoSettingsManager  .SetDependencies(Player.GlowRenderer);
        AudioSettingsManager  .SetUI(GUIHandler.AudioSettingsPanel, GUIHandler);
        ControlsSettingsManager.SetUI(GUIHandler.ControlsSettingsPanel, GUIHandler.MouseSettingsPanel, GUIHandler.KeyboardSettingsPanel, GUIHandler.GamepadSettingsPanel, GUIHandler.KeyMappingPanel, GUIHandler);
        CreditsSettingsManager.SetUI(GUIHandler.CreditsSettingsPanel, GUIHandler);

        TelephoneManager.SetUI(GUIHandler.TelephonePanel);
        TelephoneManager.SetUI(GUIHandler, GUIHandler.PhonebookPanel);

        // Player input becomes actions here: hints, dialog skipping, item pickup, throwing,
        // showing items and price inspection.
        Player.OnShowHintUse = ShowHintUse;
        Player.OnHideHintUse = HideHintUse;
        Player.OnSkipDialog = OnNextDialogLine;
        Player.OnItemTaken = OnItemTaken;
        Player.OnItemThrown = OnItemThrown;
        Player.OnItemShown = OnItemShown;
        Player.OnShowPrice = OnShowPrice;

        // Camera and movement stay locked while the start area loads. OnStartAreaLoaded unlocks
        // them when the intro is disabled.
        Player.Init();
        Player.LockCamera();
        Player.LockMovement();

        // Inventory gets a slot-change callback into the player and a give-item callback from the
        // player.
        InventoryManager.Init(GUIHandler.InventoryPanel, OnSlotChosen, Player.OnGiveHeldItem);
        InventoryManager.LockControls(true);

        ParticleManager.Init();
        EmotionManager.Init();
        EnvironmentManager.Init();

        IntroManager.Init(GUIHandler.IntroDialogPanel, GUIHandler.ForegroundPanel, GUIHandler.LoadingPanel);

        // Every elevator reports button presses and button cleaning back here. The indices it
        // passes are indices into _elevators.
        for (int a = 0; a < _elevators.Length; a++) {
            _elevators[a].Init(Player, OnElevatorButtonPressed, OnElevatorButtonCleaned);
        }

        // STORE_AREA, A_INTRO and PHONE_TONE_WAIT are activated but not started in this method.
        // The other six area tracks are started, and three of those are muted straight away.
        AudioManager.instance.ActivateMusic(MUSIC.STORE_AREA);
        AudioManager.instance.ActivateMusic(MUSIC.CAVE_AREA);
        AudioManager.instance.ActivateMusic(MUSIC.PARK_AREA);
        AudioManager.instance.ActivateMusic(MUSIC.A_GARDEN_AREA);
        AudioManager.instance.ActivateMusic(MUSIC.A_STAIRS_AREA);
        AudioManager.instance.ActivateMusic(MUSIC.A_VENTS_AREA);
        AudioManager.instance.ActivateMusic(MUSIC.A_INTRO);
        AudioManager.instance.ActivateMusic(MUSIC.PHONE_TONE_WAIT);
        AudioManager.instance.ActivateMusic(MUSIC.ROOF_AREA);

        AudioManager.instance.PlayMusic(MUSIC.CAVE_AREA, 0);
        AudioManager.instance.PlayMusic(MUSIC.PARK_AREA, 0);
        AudioManager.instance.PlayMusic(MUSIC.A_GARDEN_AREA, 0);
        AudioManager.instance.PlayMusic(MUSIC.A_STAIRS_AREA, 0);
        AudioManager.instance.PlayMusic(MUSIC.A_VENTS_AREA, 0);
        AudioManager.instance.PlayMusic(MUSIC.ROOF_AREA, 0);

        AudioManager.instance.MuteMusic(MUSIC.A_STAIRS_AREA, 0);
        AudioManager.instance.MuteMusic(MUSIC.A_VENTS_AREA, 0);
        AudioManager.instance.MuteMusic(MUSIC.ROOF_AREA, 0);

        // Must come last, because loading uses the callbacks and the player state configured
        // above.
        LoadStartArea();
    }

    /// <summary>
    /// One forced full collection, requested through _isGarbageCollecting after the start area and
    /// after each area swap.
    /// </summary>
    private void CollectGarbage() {
        System.GC.Collect();
        _isGarbageCollecting = false;
    }

    #region Effects
    /// <summary>
    /// With a linear curve, _fogT 0.5 gives density Lerp(0, 0.04, 0.5) = 0.02. The clamp makes the
    /// last frame write the full 0.04 before the flag is cleared.
    /// </summary>
    private void OnShowFog() {
        _fogT += Time.deltaTime / _showFogTime;
        if (_fogT > 1) {
            _fogT = 1;
            _isShowingFog = false;
        }

        RenderSettings.fogDensity = Mathf.Lerp(0, _fogDensity, _fogCurve.Evaluate(_fogT));
    }

    /// <summary>
    /// The mirror of OnShowFog. Once _fogT reaches 0, density is written as Lerp(0, 0.04, curve(0))
    /// and hiding stops.
    /// </summary>
    private void OnHideFog() {
        _fogT -= Time.deltaTime / _showFogTime;
        if (_fogT < 0) {
            _fogT = 0;
            _isHidingFog = false;
        }

        RenderSettings.fogDensity = Mathf.Lerp(0, _fogDensity, _fogCurve.Evaluate(_fogT));
    }
    #endregion // Effects
    
    /// <summary>
    /// Adds deltaTime / 3 each frame, so at 60 fps the menu load happens after about 180 frames.
    /// That leaves the fade and camera transition started in OnQuitHint_Quit time to play.
    /// </summary>
    private void OnReturnToMenu() {
        _returnT += Time.deltaTime / _returnToMenuTime;
        if (_returnT >= 1) {
            _returnT = 1;
            _isReturningToMenu = false;

            ReturnToMainMenu();
        }
    }

    #region Controls
    /// <summary>
    /// MENU opens the pause menu only once the game is loaded and not already paused, and never on
    /// a frame flagged for skipping.
    /// </summary>
    private void CheckControls() {
        if (_isSkippingControlsFrame) {
            _isSkippingControlsFrame = false;
            return;
        }

        if (_isGameLoaded && !_isGamePaused && InputManager.CheckButtonDown(InputManager.Action.MENU)) {
            OpenPauseMenu();
        }
    }
    #endregion // Controls

    #region GameState
    /// <summary>
    /// Only the audio part can be skipped. Every loaded area is told about the pause, not just the
    /// current one.
    /// </summary>
    private void PauseGame(bool isPausingAudio = true) {
        if (isPausingAudio) {
            AudioManager.instance.PauseSFX();
            AudioManager.instance.PauseMusic();
        }

        _isGamePaused = true;

        GUIHandler.OnPause(true);
        Player.OnPause(true);

        ObjectManager.OnPauseGame();
        InventoryManager.OnPauseGame(true);
        ScreenshotManager.instance.OnPauseGame(true);

        for (int a = 0; a < _loadedAreas.Count; a++) {
            _loadedAreas[a].OnGamePaused();
        }
    }

    /// <summary>
    /// Always unpauses audio, even if PauseGame was called without pausing it.
    /// </summary>
    private void UnpauseGame() {
        AudioManager.instance.UnpauseSFX();
        AudioManager.instance.UnpauseMusic();

        _isGamePaused = false;

        GUIHandler.OnPause(false);
        Player.OnPause(false);

        ObjectManager.OnUnpauseGame();
        InventoryManager.OnPauseGame(false);
        ScreenshotManager.instance.OnPauseGame(false);

        for (int a = 0; a < _loadedAreas.Count; a++) {
            _loadedAreas[a].OnGameUnpaused();
        }
    }

    /// <summary>
    /// Locked means the cursor is hidden and held in the window. Unlocked means it is free and
    /// visible.
    /// </summary>
    private void LockCursor(bool state) {
        if (state) {
            Cursor.lockState = CursorLockMode.Locked;
            Cursor.visible = false;
        } else {
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
        }
    }

    /// <summary>
    /// Called from OnDestroy. It pairs with the unguarded Init calls in StaticInitialize.
    /// </summary>
    private void UnloadStaticManagers() {
        GameEventsManager.Deinit();
        ObjectManager.Deinit();
        LightingManager.Deinit();
        MusicManager.Deinit();
        TelephoneManager.Deinit();
        InterestManager.Deinit();
    }
    #endregion // GameState

    /// <summary>
    /// SceneManager.LoadScene in single mode replaces the loaded scenes. The objects made
    /// persistent in Awake, and the AudioManager, are destroyed here by hand because they would
    /// otherwise carry over into the menu.
    /// </summary>
    private void ReturnToMainMenu() {
        _curArea.OnPreDestroy();
        SceneManager.LoadScene("MainMenu");

        ScreenshotManager.instance.Destroy();

        AudioManager.instance.DeactivateMusic(MUSIC.A_GARDEN_AREA);
        AudioManager.instance.DeactivateMusic(MUSIC.A_STAIRS_AREA);
        AudioManager.instance.DeactivateMusic(MUSIC.A_VENTS_AREA);
        AudioManager.instance.DeactivateMusic(MUSIC.CAVE_AREA);
        AudioManager.instance.DeactivateMusic(MUSIC.PARK_AREA);
        AudioManager.instance.DeactivateMusic(MUSIC.STORE_AREA);
        AudioManager.instance.DeactivateMusic(MUSIC.PHONE_TONE_WAIT);
        AudioManager.instance.DeactivateMusic(MUSIC.ROOF_AREA);

        Destroy(Player.gameObject);
        Destroy(_voidBackground.gameObject);
        Destroy(GUIHandler.gameObject);
        Destroy(_productContainer.gameObject);
        Destroy(_itemContainer.gameObject);
        Destroy(_characterContainer.gameObject);
        Destroy(AudioManager.instance.gameObject);
        Destroy(gameObject);
    }

    #region AreasLoading
    /// <summary>
    /// Runs only when the player has left the current area's bounds. If no loaded area contains the
    /// player, for example in a gap between bounds, nothing changes. If several overlap, the last
    /// match in the list wins. The new area then determines which scenes to load (linked but not
    /// loaded) and which to unload (loaded but neither the new area nor linked to it).
    /// </summary>
    private void CheckCurrentArea() {
        _playerPos = Player.GetPosition();

        if (!_curArea.CheckInsideBounds(_playerPos)) {
            _newArea = null;

            // Example: A links B and B links A and C. In A with A and B loaded, stepping into B
            // loads C and unloads nothing. Then stepping into C, which links only B, loads nothing
            // and unloads A.
            for (int old_a = 0; old_a < _loadedAreas.Count; old_a++) {
                if (_loadedAreas[old_a].CheckInsideBounds(_playerPos)) {
                    _newArea = _loadedAreas[old_a];
                }
            }

            if (_newArea != null) {
                _curArea.OnPlayerLeave();
                _curArea = _newArea;
                _curArea.OnPlayerEnter();

                _areasToLoadNames.Clear();
                _areasToUnload.Clear();
                bool isLoaded;

                // Linked ids and linked names are read with the same index, so both arrays must
                // line up entry for entry.
                for (int l_a = 0; l_a < _newArea.LinkedAreasIds.Length; l_a++) {
                    isLoaded = false;
                    for (int old_a = 0; old_a < _loadedAreas.Count; old_a++) {
                        if (_loadedAreas[old_a].AreaId == _newArea.LinkedAreasIds[l_a]) {
                            isLoaded = true;
                        }
                    }

                    if (isLoaded)
                        continue;

                    _areasToLoadNames.Add(_newArea.LinkedAreasNames[l_a]);
                }

                // The new area is never scheduled for unloading, even though it is not listed
                // among its own links.
                for (int old_a = 0; old_a < _loadedAreas.Count; old_a++) {
                    if (_newArea.AreaId == _loadedAreas[old_a].AreaId)
                        continue;

                    isLoaded = false;
                    for (int la_a = 0; la_a < _newArea.LinkedAreasIds.Length; la_a++) {
                        if (_loadedAreas[old_a].AreaId == _newArea.LinkedAreasIds[la_a]) {
                            isLoaded = true;
                        }
                    }

                    if (isLoaded)
                        continue;

                    _areasToUnload.Add(_loadedAreas[old_a]);
                }

                UnloadAndLoadAreas();
            }
        }
    }

    /// <summary>
    /// OnUnload runs on the outgoing areas right away, in the same frame as the area switch. The
    /// scene unloads and loads then continue in a coroutine, and _isLoadingAreas blocks further
    /// bounds checks until that coroutine finishes.
    /// </summary>
    private void UnloadAndLoadAreas() {
        _isLoadingAreas = true;
        for (int a = 0; a < _areasToUnload.Count; a++) {
            _areasToUnload[a].OnUnload();
        }
        StartCoroutine(_onUnloadAndLoadAreas());
    }

    /// <summary>
    /// Coroutine form of UnloadAndLoadAreas. The elevator sequence yields on it so its doors open
    /// only after the swap is complete.
    /// </summary>
    private IEnumerator _unloadAndLoadAreas() {
        _isLoadingAreas = true;
        for (int a = 0; a < _areasToUnload.Count; a++) {
            _areasToUnload[a].OnUnload();
        }
        yield return _onUnloadAndLoadAreas();
    }

    /// <summary>
    /// Copies the configured start scenes into the shared load list that _onLoadAreas reads.
    /// </summary>
    private void LoadStartArea() {
        if (IsIntroEnabled) {
            IntroManager.Activate();
        }

        _areasToLoadNames.Clear();
        for (int a = 0; a < _areasToLoadAtStart.Length; a++) {
            _areasToLoadNames.Add(_areasToLoadAtStart[a]);
        }

        StartCoroutine(_onLoadStartArea());
    }

    /// <summary>
    /// Returns the first match across loaded areas, or null if the character's area is not loaded.
    /// Several callers dereference the result directly, so they rely on the character being loaded.
    /// </summary>
    private Character GetCharacter(int charId) {
        Character character = null;
        for (int a = 0; a < _loadedAreas.Count; a++) {
            character = _loadedAreas[a].GetCharacter(charId);
            if (character != null) {
                break;
            }
        }

        return character;
    }

    // ============================== Methods called on a specific event ==============================
    private void OnStartAreaLoaded() {
        // With the intro enabled, the current area is cast to StoreArea, so the first start area
        // must be one. A full cutscene plays when no play session is active and a short one
        // otherwise. Without the intro, control is handed back here and the foreground fades in
        // over 3 seconds.
        _isGameLoaded = true;
        Player.SetPosition(_curArea.PlayerSpawnPoint.position);
        ScreenshotManager.instance.Activate();
        _isGarbageCollecting = true;

        if (IsIntroEnabled) {
            if (!DataManager.PlaySession.IsActive) {
                ((StoreArea)_curArea).StartIntroCutscene();
            } else {
                ((StoreArea)_curArea).StartShortIntroCutscene();
            }
        } else {
            InventoryManager.LockControls(false);
            Player.UnlockCamera();
            Player.UnlockMovement();

            GUIHandler.ForegroundPanel.FadeIn(_loadStartAreaWaitTime - 1);
            GUIHandler.AimPanel.Show();
            _curArea.OnPlayerEnter();
        }
    }

    // ------------------ Coroutines ------------------
    // On start 
    private IEnumerator _onLoadStartArea() {
        // Loading runs in two passes. The configured start scenes load first, and then the scenes
        // linked from the first one that loaded.
        yield return _onLoadAreas();

        // Index 0 is the first start scene that loaded, which fixes which area the player spawns
        // in.
        _curArea = _loadedAreas[0];

        _areasToLoadNames.Clear();
        for (int a = 0; a < _curArea.LinkedAreasNames.Length; a++) {
            _areasToLoadNames.Add(_curArea.LinkedAreasNames[a]);
        }

        yield return _onLoadAreas();

        // Waits until the start area reports it has finished its own setup, then waits for the
        // intro if one is running, before handing over control.
        while (_curArea.IsLoading) {
            yield return null;
        }

        if (IsIntroEnabled) {
            while (IntroManager.IsActive) {
                yield return null;
            }
        }

        OnStartAreaLoaded();

        // The intro manager is destroyed whether or not the intro was enabled.
        IntroManager.Destroy();

        // Waits for unused assets from the loading passes to be released before the coroutine
        // ends.
        AsyncOperation asyncop = Resources.UnloadUnusedAssets();
        yield return asyncop;
        asyncop = null;
    }

    // On area changed new
    private IEnumerator _onUnloadAndLoadAreas() {
        // Unloading runs before loading, so outgoing scenes and their assets are released before
        // new ones come in. _isLoadingAreas is cleared only after both finish.
        yield return _onUnloadAreas();
        yield return _onLoadAreas();

        _isLoadingAreas = false;
        _isGarbageCollecting = true;
    }

    /// <summary>
    /// Loads each listed scene additively, one at a time. Yielding on the AsyncOperation waits
    /// until it completes. The scene's root objects are then searched for the AreaManager, which is
    /// initialized with this class's dialog and talk callbacks and registered in both area
    /// collections.
    /// </summary>
    private IEnumerator _onLoadAreas() {
        for (int a = 0; a < _areasToLoadNames.Count; a++) {
            _load_AsyncOp = SceneManager.LoadSceneAsync(_areasToLoadNames[a], LoadSceneMode.Additive);
            yield return _load_AsyncOp;

            if (_load_AsyncOp.isDone) {
                _load_SceneRootGOs.Clear();
                _load_Scene = SceneManager.GetSceneByName(_areasToLoadNames[a]);
                _load_Scene.GetRootGameObjects(_load_SceneRootGOs);

                for (int b = 0; b < _load_SceneRootGOs.Count; b++) {
                    if (Utils.CompareStrings(_areaManagerName, _load_SceneRootGOs[b].name)) {
                        _load_Area = _load_SceneRootGOs[b].GetComponent<AreaManager>();
                    }
                }

                // INIT
                _load_Area.Init(this, OnStartDialog, OnStartAmbientTalk, OnEndAmbientTalk, OnStartReactionTalk, OnEndReactionTalk);

                _loadedAreas.Add(_load_Area);
                // The stored index is the position just added, for example 2 when this is the
                // third loaded area.
                _loadedAreasIds.Add(_load_Area.AreaId, _loadedAreas.Count - 1);
            }
        }

        yield break;
    }

    /// <summary>
    /// Listeners are removed before each unload. The scene is unloaded by the area's AreaName, so
    /// that name must match the scene name. After each scene, Resources.UnloadUnusedAssets is
    /// awaited to free what it used.
    /// </summary>
    private IEnumerator _onUnloadAreas() {
        for (int a = 0; a < _areasToUnload.Count; a++) {
            _areasToUnload[a].RemoveAllListeners();
            _unload_AsyncOp = SceneManager.UnloadSceneAsync(_areasToUnload[a].AreaName);
            yield return _unload_AsyncOp;

            if (_unload_AsyncOp.isDone) {
                _loadedAreas.Remove(_areasToUnload[a]);
                _loadedAreasIds.Remove(_areasToUnload[a].AreaId);
            }

            _unload_AsyncOp = Resources.UnloadUnusedAssets();
            yield return _unload_AsyncOp;
        }

        _unload_AsyncOp = null;
        yield break;
    }
    #endregion // AreasLoading

    #region Elevator
    /// <summary>
    /// eid is the elevator the player is in and bid is the pressed button, which is also the target
    /// elevator's index. All elevators are shown so the target exists, doors on both close, and
    /// buttons on both are blocked until the ride ends.
    /// </summary>
    private void OnElevatorButtonPressed(int eid, int bid) {
        _isElevatoring = true;
        ShowElevators();
        _elevatorId = eid;
        _elevatorButtonId = bid;

        _elevators[eid].CloseDoors(true);
        _elevators[bid].CloseDoors(false);

        _elevators[eid].PressButton(bid);
        _elevators[eid].BlockButtons(true);
        _elevators[bid].ResetButtons();
        _elevators[bid].BlockButtons(true);

        _elevatorAreaName = _elevators[bid].AreaName;
        StartCoroutine(_onElevatorLoading());
    }

    /// <summary>
    /// Cleaning a button on one elevator cleans the same button id on every elevator, so the panels
    /// stay in step.
    /// </summary>
    private void OnElevatorButtonCleaned(int bid) {
        for (int a = 0; a < _elevators.Length; a++) {
            _elevators[a].CleanButton(bid, true);
        }
    }

    /// <summary>
    /// Sequence: wait for the doors, start the move sound, move the player and loose items from the
    /// source car to the same relative spot in the target car, load the target area, play the stop
    /// sound, wait, open the target doors and close the source side, then wait again before
    /// unblocking the buttons.
    /// </summary>
    private IEnumerator _onElevatorLoading() {
        yield return _elevatorCloseWait;
        _elevators_Audio_Move.Play();

        // Converts the player's position into the source elevator's local frame, then into the
        // target's world frame, so where the player stood inside the car is kept.
        Vector3 ppos = _elevators[_elevatorId].GetElevatorPosition_Local(Player.GetPosition());
        ppos = _elevators[_elevatorButtonId].GetElevatorPosition_World(ppos);
        _elevators[_elevatorButtonId].SetPlayerInside(true);
        Player.SetPosition(ppos);
        _elevators[_elevatorId].TeleportItems(_elevators[_elevatorButtonId]);

        yield return _onLoadElevatorArea();

        _elevators_Audio_Stop.Play();
        _elevators_Audio_Move.Stop();
        yield return _elevatorCloseWait;

        _elevators[_elevatorId].ResetButtons();
        _elevators[_elevatorId].OpenDoors(false);
        _elevators[_elevatorButtonId].OpenDoors(true);

        yield return _elevatorCloseWait;
        _elevators[_elevatorButtonId].BlockButtons(false);
        _isElevatoring = false;
    }

    /// <summary>
    /// Loads the elevator's target scene the same way _onLoadAreas does, and also refreshes
    /// lighting areas. The new area becomes the current one without a bounds check, because the
    /// player has just been placed inside its elevator.
    /// </summary>
    private IEnumerator _onLoadElevatorArea() {
        _load_AsyncOp = SceneManager.LoadSceneAsync(_elevatorAreaName, LoadSceneMode.Additive);
        yield return _load_AsyncOp;

        if (_load_AsyncOp.isDone) {
            _load_SceneRootGOs.Clear();
            _load_Scene = SceneManager.GetSceneByName(_elevatorAreaName);
            _load_Scene.GetRootGameObjects(_load_SceneRootGOs);

            for (int a = 0; a < _load_SceneRootGOs.Count; a++) {
                if (Utils.CompareStrings(_areaManagerName, _load_SceneRootGOs[a].name)) {
                    _load_Area = _load_SceneRootGOs[a].GetComponent<AreaManager>();
                }
            }

            _load_Area.Init(this, OnStartDialog, OnStartAmbientTalk, OnEndAmbientTalk, OnStartReactionTalk, OnEndReactionTalk);
            LightingManager.UpdateLightingAreas();

            _loadedAreas.Add(_load_Area);
            _loadedAreasIds.Add(_load_Area.AreaId, _loadedAreas.Count - 1);

            _newArea = _load_Area;
            yield return _onCheckNewArea();
        }
    }

    /// <summary>
    /// Runs the same load and unload diff as CheckCurrentArea, but inside the elevator coroutine,
    /// which waits for it to finish. The extra OnPlayerLeaveThroughElevator call is made only while
    /// an elevator ride is in progress.
    /// </summary>
    private IEnumerator _onCheckNewArea() {
        _curArea.OnPlayerLeave();
        if (_isElevatoring) { 
            _curArea.OnPlayerLeaveThroughElevator();
        }
        _curArea = _newArea;
        _curArea.OnPlayerEnter();
        _areasToLoadNames.Clear();
        _areasToUnload.Clear();

        bool isLoaded;
        for (int l_a = 0; l_a < _newArea.LinkedAreasIds.Length; l_a++) {
            isLoaded = false;
            for (int old_a = 0; old_a < _loadedAreas.Count; old_a++) {
                if (_loadedAreas[old_a].AreaId == _newArea.LinkedAreasIds[l_a]) {
                    isLoaded = true;
                }
            }

            if (isLoaded)
                continue;

            _areasToLoadNames.Add(_newArea.LinkedAreasNames[l_a]);
        }

        for (int old_a = 0; old_a < _loadedAreas.Count; old_a++) {
            if (_newArea.AreaId == _loadedAreas[old_a].AreaId)
                continue;

            isLoaded = false;
            for (int la_a = 0; la_a < _newArea.LinkedAreasIds.Length; la_a++) {
                if (_loadedAreas[old_a].AreaId == _newArea.LinkedAreasIds[la_a]) {
                    isLoaded = true;
                }
            }

            if (isLoaded)
                continue;

            _areasToUnload.Add(_loadedAreas[old_a]);
        }

        yield return _unloadAndLoadAreas();
    }

    /// <summary>
    /// True only for areas that have finished loading and have not been removed by _onUnloadAreas.
    /// </summary>
    public bool CheckIfAreaLoaded(int id) {
        return _loadedAreasIds.ContainsKey(id);
    }

    /// <summary>
    /// Opens every elevator's doors once. Later calls return immediately because of
    /// _areElevatorsOpened.
    /// </summary>
    public void OpenElevators() {
        if (_areElevatorsOpened)
            return;

        for (int a = 0; a < _elevators.Length; a++) {
            _elevators[a].OpenDoors(false);
        }
        _areElevatorsOpened = true;
    }

    /// <summary>
    /// Hides every elevator except the one at curId. ShowElevators reverses this before each ride.
    /// </summary>
    public void HideElevators(int curId) {
        for (int a = 0; a < _elevators.Length; a++) {
            if (a == curId)
                continue;

            _elevators[a].Hide();
        }
    }

    public void ShowElevators() {
        for (int a = 0; a < _elevators.Length; a++) {
            _elevators[a].Show();
        }
    }

    public void HideElevator(int id) {
        _elevators[id].Hide();
    }

    public void ShowElevator(int id) {
        _elevators[id].Show();
    }
    #endregion // Elevator

    #region Dialog
    /// <summary>
    /// Called by the dialog panel to reposition bubbles. Ambient bubbles scale with distance and
    /// are occlusion-tested. Dialog bubbles do neither.
    /// </summary>
    private void OnUpdateAmbientTalkBox(int charId, bool isAmbientTalk, float minDistance, float maxDistance) {
        if (isAmbientTalk) {
            UpdateAmbientTalkBox(charId, minDistance, maxDistance, true);
        } else {
            UpdateDialogBox(charId, true);
        }
    }

    /// <summary>
    /// Projects the speaker's talk position into viewport space. When the speaker is near or behind
    /// the side of the view, where the projection is unreliable, the bubble is pinned off-screen at
    /// mid height instead. Unloaded speakers use _dialogPos. The bubble scale is always 0 here.
    /// </summary>
    private void UpdateDialogBox(int charId, bool setInstantly) {
        Vector3 charPos;

        Character character;
        character = GetCharacter(charId);
        float dialogBubbleScale = 0;
        Vector2 p;

        if (character == null) {
            charPos = _dialogPos;
        } else {
            charPos = character.GetTalkPosition();
        }

        Vector3 playerHorzDir = Vector3.ProjectOnPlane(charPos - Player.CameraT.position, Vector3.up).normalized;
        Vector3 playerVertDir = Vector3.ProjectOnPlane(charPos - Player.CameraT.position, Vector3.right).normalized;
        Vector3 playerHorzCamDir = Vector3.ProjectOnPlane(Player.CameraT.forward, Vector3.up).normalized;
        Vector3 playerVertCamDir = Vector3.ProjectOnPlane(Player.CameraT.forward, Vector3.right).normalized;

        float pHorzAngle = CoolMaths.AngleOffAroundAxis(playerHorzCamDir, playerHorzDir, Vector3.up);
        float pVertAngle = CoolMaths.AngleOffAroundAxis(playerVertCamDir, playerVertDir, Vector3.right);

        p = Player.Camera.WorldToViewportPoint(charPos);

        float additionalOffset = 7f;
        // Uses a 7 degree margin, so the pin starts at 83 degrees. For example, 100 gives x = -3
        // and -85 gives x = 3, both with y = 0.5. The inner checks at ±180 flip the side.
        if (pHorzAngle >= 90 - additionalOffset) {
            if (pHorzAngle >= 180) {
                p.x = 3;
            } else {
                p.x = -3;
            }
            p.y = .5f;
        } else if (pHorzAngle <= -90 + additionalOffset) {
            if (pHorzAngle <= -180) {
                p.x = -3;
            } else {
                p.x = 3;
            }
            p.y = .5f;
        }

        GUIHandler.DialogPanel.SetDialogPoint(charId, p, dialogBubbleScale, setInstantly, true);
    }

    /// <summary>
    /// Does nothing if the character is not loaded. With maxDistance above 0 the scale is linear
    /// between the two distances, for example min 4, max 7 and distance 5.5 give (5.5 - 4) / 3 =
    /// 0.5. With maxDistance 0 or less the scale stays 0.
    /// </summary>
    private void UpdateAmbientTalkBox(int charId, float minDistance, float maxDistance, bool setInstantly) {
        Character character;
        character = GetCharacter(charId);
        float dialogBubbleScale = 0;
        Vector2 p;

        if (character == null) {
            return;
        }

        if (maxDistance > 0) {
            dialogBubbleScale = Vector3.Distance(Player.GetPosition(), character.GetPosition());
            if (dialogBubbleScale <= minDistance) {
                dialogBubbleScale = 0;
            } else if (dialogBubbleScale >= maxDistance) {
                dialogBubbleScale = 1;
            } else {
                dialogBubbleScale = (dialogBubbleScale - minDistance) / (maxDistance - minDistance);
            }
        }

        Vector3 playerHorzDir = Vector3.ProjectOnPlane(character.GetTalkPosition() - Player.CameraT.position, Vector3.up).normalized;
        Vector3 playerVertDir = Vector3.ProjectOnPlane(character.GetTalkPosition() - Player.CameraT.position, Vector3.right).normalized;
        Vector3 playerHorzCamDir = Vector3.ProjectOnPlane(Player.CameraT.forward, Vector3.up).normalized;
        Vector3 playerVertCamDir = Vector3.ProjectOnPlane(Player.CameraT.forward, Vector3.right).normalized;

        float pHorzAngle = CoolMaths.AngleOffAroundAxis(playerHorzCamDir, playerHorzDir, Vector3.up);
        float pVertAngle = CoolMaths.AngleOffAroundAxis(playerVertCamDir, playerVertDir, Vector3.right);

        p = Player.Camera.WorldToViewportPoint(character.GetTalkPosition());

        // Unlike dialog bubbles there is no margin here: the pin applies from exactly ±90 degrees
        // and sits further out, at x = ∓5.
        if (pHorzAngle >= 90) {
            p.x = -5;
            p.y = .5f;
        } else if (pHorzAngle <= -90) {
            p.x = 5;
            p.y = .5f;
        }

        _playerViewRay.origin = Player.CameraT.position;
        _playerViewRay.direction = (character.GetTalkPosition() - Player.CameraT.position).normalized;

        bool isVisible;
        // The ray stops at the talk position, so only geometry between the camera and the speaker
        // on _playerViewLayer hides the bubble.
        isVisible = !Physics.Raycast(_playerViewRay, Vector3.Distance(character.GetTalkPosition(), Player.CameraT.position), _playerViewLayer);

        GUIHandler.DialogPanel.SetDialogPoint(charId, p, dialogBubbleScale, setInstantly, isVisible);
    }

    /// <summary>
    /// The form the areas call. Pronouns are shown on the first line.
    /// </summary>
    private void OnStartDialog(int charId) {
        OnStartDialog(charId, false);
    }

    /// <summary>
    /// Ambient talk in the current area is paused first. The outro character under TRIGGER_OUTRO
    /// gets an empty-inventory, no-products or cashier-warning dialog instead. Otherwise the
    /// character sets up its own dialog, which must be loaded, and the first line is shown at once.
    /// </summary>
    private void OnStartDialog(int charId, bool hidePronouns) {
        _curArea.PauseAmbientTalks();

        if (charId == _outroCharacterId && GameEventsManager.CheckIfEventHappened(GameEventTypes.TRIGGER_OUTRO)) {
			if (GameEventsManager.CheckIfEventHappened(GameEventTypes.EMPTY_INVENTORY)) {
                StartDialog(charId, DialogTypes.EMPTY_INVENTORY, null, true);
            } else if (GameEventsManager.CheckIfEventHappened(GameEventTypes.NO_PRODUCTS)) {
                StartDialog(charId, DialogTypes.NO_PRODUCTS, null, true);
            } else {
                StartDialog(charId, DialogTypes.OUTRO_CASHIER_WARNING, OnDialogEnd_OutroCashierWarning, true);
            }
            return;
        }

        _endDialogCallback = null;
        _newDialogLineCallback = null;

        Player.SetTalking(true);
        InventoryManager.LockControls(true);

        GetCharacter(charId).SetDialog();

        _isDialog = true;
        OnNextDialogLine(true, hidePronouns);
    }

    /// <summary>
    /// Runs when the cashier warning ends and assumes the current area is the store.
    /// </summary>
    private void OnDialogEnd_OutroCashierWarning() {
        ((StoreArea)_curArea).ActivateCheckoutTrigger();
    }

    /// <summary>
    /// look_at_id below -1 starts talking with no target. -1 looks at the player and 0 or more
    /// looks at that character. Characters in uninterrupted ambient talk keep their animation, but
    /// the bubble is still shown. A bubble angle of 90 rotates (1,0) to (0,1), pointing up.
    /// </summary>
    private void OnStartAmbientTalk(DialogLine line, float minDistance, float maxDistance, bool isTalkingState = true) {
        Character character;
        character = GetCharacter(line.char_id);

        if (!character.IsAmbientTalkingUninterrupted) {
            if (!isTalkingState) {
                character.StartTalk_NoTalking(line.look_at_id, line.pose_id, line.emo_id);
                character.SetInAmbientTalk(true);
            } else {
                if (line.look_at_id < -1) {
                    character.StartTalk(line.look_at_id, line.pose_id, line.emo_id);
                } else {
                    character.StartTalk(line.look_at_id, line.pose_id, line.emo_id, line.look_at_id >= 0 ? GetCharacter(line.look_at_id).GetPosition() : Player.GetPosition());
                }
                character.SetInAmbientTalk(true);
            }
        }

        Vector2 dialogDirection;
        dialogDirection = Quaternion.AngleAxis(character.DialogBubbleAngle, Vector3.forward) * Vector3.right;

        GUIHandler.DialogPanel.ShowDialogLine(line.char_id, true, dialogDirection, minDistance, maxDistance, character.CurrentName, null, character.NameColor, line.text, line.PauseIds, line.IsWhisper, DialogPanel.DialogLineState.UNDEFINED);
        UpdateAmbientTalkBox(line.char_id, minDistance, maxDistance, true);

        character = null;
    }

    /// <summary>
    /// The bubble is hidden even when the character is no longer loaded.
    /// </summary>
    private void OnEndAmbientTalk(int charId, bool immediately) {
        Character character;
        character = GetCharacter(charId);

        if (character != null && !character.IsAmbientTalkingUninterrupted) {
            character.SetInAmbientTalk(false);
            character.EndTalk();
        }
        GUIHandler.DialogPanel.HideTextBubble(charId, immediately);

        character = null;
    }

    /// <summary>
    /// With isDialog set, the event type is cast straight to a dialog type, so the two enums must
    /// share numeric values. Otherwise a random reaction dialog is picked and only its first line
    /// is shown as an ambient bubble with fixed distances 4 and 7. The first line's speaker may
    /// differ from the reacting character, and both pause their ambient talk.
    /// </summary>
    private void OnStartReactionTalk(int charId, GameEventTypes gameEventType, bool isDialog) {
        if (isDialog) {
            StartDialog(charId, (DialogTypes)gameEventType, null, true);
            return;
        }

        Character charReacting;
        charReacting = GetCharacter(charId);
        if (charReacting == null)
            return;

        Dialog reactDialog;
        reactDialog = DialogManager.GetDialog_Random(charId, (int)gameEventType);

        if (reactDialog == null)
            return;

        Character charAnswering;
        charAnswering = GetCharacter(reactDialog.lines[0].char_id);

        _curArea.PauseAmbientTalk(charId);
        if (charId != reactDialog.lines[0].char_id) {
            _curArea.PauseAmbientTalk(reactDialog.lines[0].char_id);
        }

        if (charReacting != null) {
            if (reactDialog == null) {
                charReacting.StartReact(-2, 0, -1, Vector3.zero);
            } else {
                charAnswering.StartReact(reactDialog.lines[0].look_at_id, reactDialog.lines[0].pose_id, reactDialog.lines[0].emo_id, reactDialog.lines[0].look_at_id >= 0 ? GetCharacter(reactDialog.lines[0].look_at_id).GetPosition() : Player.GetPosition());
            }
        }

        if (reactDialog != null) {
            charReacting = GetCharacter(reactDialog.lines[0].char_id);
            Vector2 dialogDirection;
            dialogDirection = Quaternion.AngleAxis(charReacting.DialogBubbleAngle, Vector3.forward) * Vector3.right;

            GUIHandler.DialogPanel.ShowDialogLine(reactDialog.lines[0].char_id, true, dialogDirection, 4, 7, charReacting.CurrentName, null, charReacting.NameColor, reactDialog.lines[0].text, reactDialog.lines[0].PauseIds, reactDialog.lines[0].IsWhisper, DialogPanel.DialogLineState.UNDEFINED);
            UpdateAmbientTalkBox(reactDialog.lines[0].char_id, 4, 7, true);
        }

        charReacting = null;
    }

    /// <summary>
    /// Ends the reaction and resumes ambient talk only for charId. The character must still be
    /// loaded.
    /// </summary>
    private void OnEndReactionTalk(int charId, bool immediately) {
        GetCharacter(charId).EndReact();

        _curArea.UnpauseAmbientTalk(charId);
        GUIHandler.DialogPanel.HideTextBubble(charId, immediately);
    }

    /// <summary>
    /// Forwards panel line-start events to the speaker if it is loaded. Lines from unloaded
    /// speakers are ignored.
    /// </summary>
    private void OnDialogLineStart(int charId) {
        Character character;
        character = GetCharacter(charId);

        if (character != null) {
            character.OnDialogLineStart();
        }
    }

    /// <summary>
    /// Mirrors OnDialogLineStart for the end of a line.
    /// </summary>
    private void OnDialogLineEnd(int charId) {
        Character character;
        character = GetCharacter(charId);

        if (character != null) {
            GetCharacter(charId).OnDialogLineEnd();
        }
    }

    /// <summary>
    /// On start, or when the panel accepts a skip for the current speaker, the previous speaker
    /// stops talking and the next line is fetched. A loaded speaker animates and may change name or
    /// pronouns. An unloaded one falls back to the stored name, angle and color. If no line remains
    /// the dialog ends.
    /// </summary>
    private void OnNextDialogLine(bool isStart = false, bool isNotShowingPronouns = false) {
        if (isStart || GUIHandler.DialogPanel.SkipDialogLine(DialogManager.CurrentCharId)) {
            Character character = null;
            Character nextCharacter = null;

            for (int a = 0; a < _loadedAreas.Count; a++) {
                character = _loadedAreas[a].GetCharacter(DialogManager.CurrentCharId);
                if (character != null) {
                    break;
                }
            }

            if (character != null) {
                character.EndTalk();
            }

            // ----------------------------------------

            int prevCharId = DialogManager.CurrentCharId;

            int charId = -1;
            int lookAtId = -1;
            int poseId = -1;
            int emoId = -1;
            string text = string.Empty;
            List<int> inlineDialogPausesIds = new List<int>(10);
            bool isWhisper = false;
            SFX lineSFX = SFX.NONE;
            string charName = string.Empty;
            string charPronouns = string.Empty;
            bool charIsPronounsShowing = false;
            // Returns false once the dialog has no more lines, which sends control to EndDialog.
            if (DialogManager.GetDialogLine(ref charId, ref lookAtId, ref poseId, ref emoId, ref text, ref inlineDialogPausesIds, ref isWhisper, ref lineSFX, ref charName, ref charPronouns)) {
                character = GetCharacter(charId);

                if (character != null) {
                    if (lookAtId < -1) {
                        character.StartTalk(lookAtId, poseId, emoId);
                    } else {
                        character.StartTalk(lookAtId, poseId, emoId, (lookAtId >= 0 ? GetCharacter(lookAtId).GetPosition() : Player.GetPosition()));
                    }

                    if (!string.IsNullOrEmpty(charName)) {
                        character.SetName(charName);
                    }

                    if (!string.IsNullOrEmpty(charPronouns)) {
                        character.SetPronouns(charPronouns);
                        charIsPronounsShowing = true;
                    }
                } else {
                    if (!string.IsNullOrEmpty(charName)) {
                        _dialogName = charName;
                    }
                }

                _curArea.PauseAmbientTalk(charId);

                Player.LockMovement();

                Vector2 dialogDirection;
                dialogDirection = Quaternion.AngleAxis(character != null ? character.DialogBubbleAngle : _dialogBubbleAngle, Vector3.forward) * Vector3.right;

                if (lineSFX != SFX.NONE) {
                    AudioManager.instance.PlaySFX(lineSFX);
                } else {
                    // Random.Range with integer bounds excludes the maximum, so this picks one of
                    // the three cases 0, 1 or 2.
                    switch (Random.Range(0, 3)) {
                        case 0: AudioManager.instance.PlaySFX(SFX.DIALOG_NEXT_1); break;
                        case 1: AudioManager.instance.PlaySFX(SFX.DIALOG_NEXT_2); break;
                        case 2: AudioManager.instance.PlaySFX(SFX.DIALOG_NEXT_3); break;
                    }
                }

                // Pronouns appear only for loaded speakers, only when not suppressed, and only on
                // the first line or a line that set new pronouns. The LAST state marks the closing
                // line.
                GUIHandler.DialogPanel.ShowDialogLine(charId, false, dialogDirection, 0, 0, character != null ? character.CurrentName : _dialogName, character != null && !isNotShowingPronouns && (isStart || charIsPronounsShowing) ? character.CurrentPronouns : null, character != null ? character.NameColor : _dialogNameColor, text, inlineDialogPausesIds, isWhisper, (DialogManager.CheckDialogEnd() ? (DialogPanel.DialogLineState.LAST) : DialogPanel.DialogLineState.UNDEFINED));

                // When the speaker changes, the old bubble is hidden and the new one is placed at
                // once instead of moving across.
                if (prevCharId != charId) {
                    GUIHandler.DialogPanel.HideTextBubble(prevCharId);
                    UpdateDialogBox(charId, true);
                }

                if (_newDialogLineCallback != null) {
                    _newDialogLineCallback();
                }
            } else {
                EndDialog();
            }
        }
    }

    /// <summary>
    /// Ends the dialog on its owner, which can differ from the last speaker, and returns ambient
    /// talk, camera and inventory to the player. It then runs the end callback and gives at most
    /// one pending item, in priority dialog, event, quest. Last it chains one follow-up: a postcard
    /// panel, a quest-giver dialog or a postcard-holder dialog.
    /// </summary>
    private void EndDialog() {
        Character character = null;
        for (int a = 0; a < _loadedAreas.Count; a++) {
            character = _loadedAreas[a].GetCharacter(DialogManager.CurrentDialogCharId);
            if (character != null) {
                break;
            }
        }

        if (character != null) {
            character.EndDialog();
        }

        character = null;

        _curArea.UnpauseAmbientTalks();

        _isDialog = false;
        GUIHandler.DialogPanel.HideTextBubble(DialogManager.CurrentCharId);
        Player.SetTalking(false);
        Player.UnlockCamera();
        InventoryManager.LockControls(false);

        if (_endDialogCallback != null) {
            _endDialogCallback();

            // A callback that starts another dialog sets _isDialog again, and the callback stored
            // for that new dialog is kept.
            if (!_isDialog) {
                _endDialogCallback = null;
            }
        }

        if (global::InventoryManager.IsDestroyingInHandItem) {
            InventoryManager.DestroyInHandItem();
        }

        if (ObjectManager.GiveDialogItemId >= 0) {
            GetCharacter(ObjectManager.GiveDialogItemId).GiveDialogItem();
            ObjectManager.GiveDialogItemId = -1;
        } else if (ObjectManager.GiveEventDialogItemId >= 0) {
            GetCharacter(ObjectManager.GiveEventDialogItemId).GiveEventDialogItem();
            ObjectManager.GiveEventDialogItemId = -1;
        } else if (ObjectManager.GiveQuestItemId >= 0) {
            GetCharacter(ObjectManager.GiveQuestItemId).GiveQuestItem();
            ObjectManager.GiveQuestItemId = -1;
        }

        if (DialogManager.IsGivingPostcard) {
            OnPostcardReceived(DialogManager.PostcardToGiveId);
        } else if (DialogManager.QuestToGiveId >= 0) {
            OnStartDialog(DialogManager.QuestToGiveId, true);
        } else if (DialogManager.PostcardToGiveId >= 0) {
            if (DialogManager.PostcardToGiveId == _grandmasExId) {
                // DestroyImmediate is used rather than Destroy, which Unity defers to the end of
                // the frame. The loop re-checks existence after each removal until none remain.
                while (ObjectManager.CheckIfItemExists(_greenAppleId)) {
                    Transform gApple = ObjectManager.GetItem(_greenAppleId);
                    DestroyImmediate(gApple.gameObject);
                }

                global::InventoryManager.instance.DestroyInventoryItem(_greenAppleId);
            }

            OnStartDialog(DialogManager.PostcardToGiveId, true);
        }
    }

    /// <summary>
    /// The second argument tells DialogManager whether this character's postcard has not been
    /// received yet in the current progress.
    /// </summary>
    public void StartDialog(int charId, DialogTypes dType, Action endDialogCallback = null, bool isOverriden = true, bool isNotShowingPronouns = false) {
        _endDialogCallback = endDialogCallback;
        _newDialogLineCallback = null;

        Player.SetTalking(true);
        InventoryManager.LockControls(true);

		DialogManager.SetDialog(charId, !DataManager.CheckIfPostcardReceived_Current(charId), (int)dType, isOverriden);

		_isDialog = true;
        OnNextDialogLine(true, isNotShowingPronouns);
    }

    /// <summary>
    /// When DialogManager finds no dialog of this type it returns a negative id, and nothing
    /// starts. The previous callbacks are left untouched.
    /// </summary>
    public void StartDialog(int charId, DialogTypes dType, bool isNotShowingPronouns = false) {
        int dialogTypeId;
        dialogTypeId = DialogManager.SetDialog(charId, (int)dType);

        if (dialogTypeId < 0)
            return;

        _endDialogCallback = null;
        _newDialogLineCallback = null;

        Player.SetTalking(true);
        InventoryManager.LockControls(true);

        _isDialog = true;
        OnNextDialogLine(true, isNotShowingPronouns);
    }

    /// <summary>
    /// Plays a given Dialog object for a character, skipping DialogManager's own dialog selection.
    /// </summary>
    public void StartDialog(int charId, Dialog dialog, Action endDialogCallback = null, bool isNotShowingPronouns = false) {
        _endDialogCallback = endDialogCallback;
        _newDialogLineCallback = null;

        Player.SetTalking(true);
        InventoryManager.LockControls(true);

        DialogManager.SetDialog(charId, dialog);

        _isDialog = true;
        OnNextDialogLine(true, isNotShowingPronouns);
    }

    /// <summary>
    /// For dialogs with no speaking character. Position, angle, name and color are stored for the
    /// fallbacks in UpdateDialogBox and OnNextDialogLine, and the dialog is registered under id -1.
    /// </summary>
    public void StartDialog(Vector3 dPos, float dAngle, string dName, Color dNameColor, Dialog dialog, Action endDialogCallback = null, Action newDialogLineCallback = null, bool isNotShowingPronouns = false) {
        _dialogPos = dPos;
        _dialogBubbleAngle = dAngle;
        _dialogName = dName;
        _dialogNameColor = dNameColor;

        _endDialogCallback = endDialogCallback;
        _newDialogLineCallback = newDialogLineCallback;

        Player.SetTalking(true);
        InventoryManager.LockControls(true);

        DialogManager.SetDialog(-1, dialog);

        _isDialog = true;
        OnNextDialogLine(true, isNotShowingPronouns);
    }
    #endregion // Dialog

    #region HintShow
    /// <summary>
    /// Player callbacks that show or hide the use hint text. The position argument is not used
    /// here.
    /// </summary>
    private void ShowHintUse(string hintText, Vector3 pos) {
        GUIHandler.HintPanel.ShowHint(hintText);
    }

    private void HideHintUse() {
        GUIHandler.HintPanel.HideHint();
    }
    #endregion // HintShow

    #region UI
    /// <summary>
    /// Pauses, blurs and shows the pause menu. The hint text is rebuilt on every open so it
    /// reflects current bindings, and inventory sprites are copied by slot index with empty slots
    /// skipped.
    /// </summary>
    private void OpenPauseMenu() {
        GUIHandler.ActivateBlur(true);
        PauseGame();
        
        SetHintControlsText();
        GUIHandler.PauseMenuHint.SetHintText(_hintControlsText);
        if (SpeedrunManager.instance.IsActivated) {
            GUIHandler.PauseMenuHint.SetHintSpeedrunTimerText(_hintControlsSpeedrunTimerText);
        }

        GUIHandler.PauseMenuPanel.ResetItemPositions();
        for (int a = 0; a < global::InventoryManager.CurrentItems.Length; a++) {
            if (global::InventoryManager.CurrentItems[a] != null) {
                GUIHandler.PauseMenuPanel.SetItem(a, global::InventoryManager.CurrentItems[a].GetSprite());
            }
        }
        GUIHandler.PauseMenuPanel.Show();

        GUIHandler.PauseMenuHint.Show();
        GUIHandler.MenuHintPanel.Lock();
    }

    /// <summary>
    /// Builds one line per action, "NAME – key1 – key2 – button", leaving out any binding stored as
    /// a negative id. For example, an action with only its first key bound gives "ACTION – E". RUN
    /// and CROUCH take their keyboard keys from themselves but their gamepad button from the toggle
    /// actions, and the final line has no trailing newline.
    /// </summary>
    private void SetHintControlsText() {
            InputManager.ActionKey actionKey;

        if (SpeedrunManager.instance.IsActivated) {
            // The speedrun lines are built and copied out first, because the same builder is
            // cleared and reused for the main hint text.
            _builder.Remove(0, _builder.Length);

            for (int a = 0; a < _hintControls_SpeedrunTimer.Length; a++) {
                actionKey = InputManager.GetActionKey(_hintControls_SpeedrunTimer[a]);

                _builder.Append(_hintControls_SpeedrunTimer[a].ToString());

                if (actionKey.KeyCode_1 >= 0) {
                    _builder.Append(_hintControls_Separator);
                    _builder.Append(((KeyCode)actionKey.KeyCode_1).ToString());
                }
                if (actionKey.KeyCode_2 >= 0) {
                    _builder.Append(_hintControls_Separator);
                    _builder.Append(((KeyCode)actionKey.KeyCode_2).ToString());
                }
                if (actionKey.Gamepad_ButtonId >= 0) {
                    _builder.Append(_hintControls_Separator);
                    _builder.Append(((InputManager.Button)actionKey.Gamepad_ButtonId).ToString());
                }

                _builder.Append('\n');
            }

            _hintControlsSpeedrunTimerText = _builder.ToString();
        }

        _builder.Remove(0, _builder.Length);
        for (int a = 0; a < _hintControls_Actions.Length; a++) {
            actionKey = InputManager.GetActionKey(_hintControls_Actions[a]);

            _builder.Append(_hintControls_Actions[a].ToString());

            if (actionKey.KeyCode_1 >= 0) {
                _builder.Append(_hintControls_Separator);
                _builder.Append(((KeyCode)actionKey.KeyCode_1).ToString());
            }
            if (actionKey.KeyCode_2 >= 0) {
                _builder.Append(_hintControls_Separator);
                _builder.Append(((KeyCode)actionKey.KeyCode_2).ToString());
            }
            if (actionKey.Gamepad_ButtonId >= 0) {
                _builder.Append(_hintControls_Separator);
                _builder.Append(((InputManager.Button)actionKey.Gamepad_ButtonId).ToString());
            }

            _builder.Append('\n');
        }
        actionKey = InputManager.GetActionKey(InputManager.Action.RUN);
        _builder.Append(InputManager.Action.RUN.ToString());
        if (actionKey.KeyCode_1 >= 0) {
            _builder.Append(_hintControls_Separator);
            _builder.Append(((KeyCode)actionKey.KeyCode_1).ToString());
        }
        if (actionKey.KeyCode_2 >= 0) {
            _builder.Append(_hintControls_Separator);
            _builder.Append(((KeyCode)actionKey.KeyCode_2).ToString());
        }
        actionKey = InputManager.GetActionKey(InputManager.Action.TOGGLE_RUN);
        if (actionKey.Gamepad_ButtonId >= 0) {
            _builder.Append(_hintControls_Separator);
            _builder.Append(((InputManager.Button)actionKey.Gamepad_ButtonId).ToString());
        }
        _builder.Append('\n');

        actionKey = InputManager.GetActionKey(InputManager.Action.CROUCH);
        _builder.Append(InputManager.Action.CROUCH.ToString());
        if (actionKey.KeyCode_1 >= 0) {
            _builder.Append(_hintControls_Separator);
            _builder.Append(((KeyCode)actionKey.KeyCode_1).ToString());
        }
        if (actionKey.KeyCode_2 >= 0) {
            _builder.Append(_hintControls_Separator);
            _builder.Append(((KeyCode)actionKey.KeyCode_2).ToString());
        }
        actionKey = InputManager.GetActionKey(InputManager.Action.TOGGLE_CROUCH);
        if (actionKey.Gamepad_ButtonId >= 0) {
            _builder.Append(_hintControls_Separator);
            _builder.Append(((InputManager.Button)actionKey.Gamepad_ButtonId).ToString());
        }

        _hintControlsText = _builder.ToString();
    }

    /// <summary>
    /// Locks the player as in a dialog and fills the price panel. The previous price is always set
    /// but shown only when the product is discounted.
    /// </summary>
    private void OnShowPrice(int id) {
        Player.LockMovement();
        Player.LockCamera();

        Player.SetTalking(true);
        InventoryManager.LockControls(true);

        GUIHandler.PricePanel.SetImageFront(ProductsManager.GetProductGUIImageFront(id));
        GUIHandler.PricePanel.SetImageBack(ProductsManager.GetProductGUIImageBack(id), ProductsManager.GetProductGUIImageBackFlip(id));
        GUIHandler.PricePanel.SetName(ProductsManager.GetProductName_Singular(id));
        GUIHandler.PricePanel.SetDescription(ProductsManager.GetProductDescription(id));
        GUIHandler.PricePanel.SetPrice(ProductsManager.GetProductPrice(id).ToString());
        GUIHandler.PricePanel.SetBarcode(ProductsManager.GetProductBarcode(id));

        bool isDiscounted = ProductsManager.IsProductDiscounted(id);
        GUIHandler.PricePanel.SetDiscount(isDiscounted);
        GUIHandler.PricePanel.SetPreviousPrice(ProductsManager.GetProductPreviousPrice(id).ToString());
        GUIHandler.PricePanel.ShowPreviousPrice(isDiscounted);

        GUIHandler.PricePanel.Show();
    }

    /// <summary>
    /// Reverses OnShowPrice. The player skips one controls frame so the closing input is not used
    /// as gameplay input.
    /// </summary>
    private void OnHidePrice() {
        GUIHandler.PricePanel.Hide();

        Player.IsSkippingControlsFrame = true;
        Player.UnlockMovement();
        Player.UnlockCamera();

        Player.SetTalking(false);
        InventoryManager.LockControls(false);
    }

    /// <summary>
    /// Movement and camera stay locked if a dialog is still running. Music muted in
    /// OnPostcardReceived comes back, and both this class and the player skip one controls frame.
    /// </summary>
    private void OnGetPostcardPanel_Close() {
        if (!_isDialog) {
            Player.UnlockMovement();
            Player.UnlockCamera();
        }
        AudioManager.instance.UnmuteAllMusic();

        _isSkippingControlsFrame = true;
        Player.IsSkippingControlsFrame = true;

        GUIHandler.GetPostcardPanel.Hide();
        GUIHandler.MenuHintPanel.Hide();

        GUIHandler.DialogPanel.LockOverride(false);
    }
    /// <summary>
    /// Closing a postcard opened from the collection returns to the collection panel and leaves the
    /// player locked.
    /// </summary>
    private void OnGetPostcardPanel_CloseInCollection() {
        GUIHandler.CollectionPanel.Show();
        GUIHandler.GetPostcardPanel.Hide();
        GUIHandler.MenuHintPanel.Hide();
    }

    /// <summary>
    /// Undoes OpenPauseMenu. Both this class and the player skip a controls frame so the confirming
    /// press does not leak into gameplay.
    /// </summary>
    private void OnPauseMenu_Continue() {
        _isSkippingControlsFrame = true;
        Player.IsSkippingControlsFrame = true;

        GUIHandler.ActivateBlur(false);
        UnpauseGame();

        GUIHandler.PauseMenuPanel.Hide();
        GUIHandler.PauseMenuHint.Hide();
        GUIHandler.MenuHintPanel.Unlock_EndFrame();
    }

    private void OnPauseMenu_Settings() {
        GUIHandler.TransitionFromPanelToPanel(CameraPaths.PAUSEMENU_TO_SETTINGSMENU, .5f);
        GUIHandler.PauseMenuHint.Hide();
    }

    private void OnPauseMenu_CollectionMenu() {
        GUIHandler.TransitionFromPanelToPanel(CameraPaths.PAUSEMENU_TO_COLLECTIONMENU, .5f);
        GUIHandler.PauseMenuHint.Hide();
    }

    /// <summary>
    /// The pause panel is locked while the quit confirmation is open, and OnQuitHint_Close unlocks
    /// it.
    /// </summary>
    private void OnPauseMenu_MainMenu() {
        GUIHandler.PauseMenuPanel.Lock();
        GUIHandler.QuitHintPanel.Show();
    }

    /// <summary>
    /// Starts a 6 second camera path and a 2 second fade to black. A running speedrun timer is
    /// paused. Update then waits 3 seconds in OnReturnToMenu before loading the main menu.
    /// </summary>
    private void OnQuitHint_Quit() {
        GUIHandler.QuitHintPanel.Hide();

        GUIHandler.PauseMenuHint.Hide();
        GUIHandler.TransitionFromPanelToPanel(CameraPaths.MAINMENU_TO_STARTGAME, 6);
        GUIHandler.ForegroundPanel.FadeOut(Color.black, 2);
        if (SpeedrunManager.instance != null) {
            if (SpeedrunManager.instance.IsActivated && !SpeedrunManager.instance.IsPaused) {
                SpeedrunManager.instance.PauseTimer();
            }
        }
        _isReturningToMenu = true;
    }

    private void OnQuitHint_Close() {
        GUIHandler.QuitHintPanel.Hide();
        GUIHandler.PauseMenuPanel.Unlock_EndFrame();
    }

    /// <summary>
    /// Rebuilds the collection buttons from the received postcard ids before transitioning.
    /// </summary>
    private void OnCollectionMenu_Collection() {
        GUIHandler.CollectionPanel.Reset();
        GUIHandler.CollectionPanel.SetButtons(DataManager.Progress.ReceivedPostcardsIds);
        GUIHandler.TransitionFromPanelToPanel(CameraPaths.COLLECTIONMENU_TO_COLLECTION, .5f);
    }

    /// <summary>
    /// The phonebook is loaded before the camera moves to it.
    /// </summary>
    private void OnCollectionMenu_Phonebook() {
        TelephoneManager.LoadPhonebook();
        GUIHandler.TransitionFromPanelToPanel(CameraPaths.COLLECTIONMENU_TO_PHONEBOOK, .5f);
    }

    /// <summary>
    /// Refills the pause menu's inventory sprites before returning, the same way OpenPauseMenu
    /// does.
    /// </summary>
    private void OnCollectionMenu_PauseMenu() {
        GUIHandler.PauseMenuHint.Show();
        GUIHandler.PauseMenuPanel.ResetItemPositions();
        for (int a = 0; a < global::InventoryManager.CurrentItems.Length; a++) {
            if (global::InventoryManager.CurrentItems[a] != null) {
                GUIHandler.PauseMenuPanel.SetItem(a, global::InventoryManager.CurrentItems[a].GetSprite());
            }
        }
        GUIHandler.TransitionFromPanelToPanel(CameraPaths.COLLECTIONMENU_TO_PAUSEMENU, .5f);
    }

    private void OnCollection_CollectionMenu() {
        GUIHandler.TransitionFromPanelToPanel(CameraPaths.COLLECTION_TO_COLLECTIONMENU, .5f);
    }

    /// <summary>
    /// Only received postcards open. The id must be present in _postcards, or the dictionary lookup
    /// throws. It opens with the COLLECTION destination, so closing leads back to the collection.
    /// </summary>
    private void OnCollection_PostcardChosen(int id) {
        if (DataManager.CheckIfPostcardReceived(id)) {
            GUIHandler.CollectionPanel.Hide();
            GUIHandler.GetPostcardPanel.SetDestination(GetPostcardPanel.Destinations.COLLECTION);
            GUIHandler.GetPostcardPanel.SetPostcard(_postcards[_postcardsIds[id]].Prefab, _postcards[_postcardsIds[id]].Name, _postcards[_postcardsIds[id]].PivotOffset, false, _postcards[_postcardsIds[id]].WithLight);
            GUIHandler.GetPostcardPanel.Show();
            GUIHandler.MenuHintPanel.SetHint("{^}/{L}/{+} – rotate | {<}/{B} – close",
                new InputManager.Action[] { InputManager.Action.CANCEL, InputManager.Action.MENU_DOWN, InputManager.Action.MENU_LEFT, InputManager.Action.MENU_RIGHT, InputManager.Action.MENU_UP }, panelHeight: 75);
            GUIHandler.MenuHintPanel.Unlock();
            GUIHandler.MenuHintPanel.Show();
        }
    }

    /// <summary>
    /// Camera transition from the phonebook back to the collection menu over 0.5 seconds.
    /// </summary>
    private void OnPhonebook_CollectionMenu() {
        GUIHandler.TransitionFromPanelToPanel(CameraPaths.PHONEBOOK_TO_COLLECTIONMENU, .5f);
    }

    /// <summary>
    /// Rebuilds the pause hint text, because bindings may have changed in the settings screens, and
    /// refills inventory sprites before returning to the pause menu.
    /// </summary>
    private void OnSettingsMenu_PauseMenu() {
        SetHintControlsText();
        GUIHandler.PauseMenuHint.SetHintText(_hintControlsText);
        GUIHandler.PauseMenuHint.Show();
        GUIHandler.PauseMenuPanel.ResetItemPositions();
        for (int a = 0; a < global::InventoryManager.CurrentItems.Length; a++) {
            if (global::InventoryManager.CurrentItems[a] != null) {
                GUIHandler.PauseMenuPanel.SetItem(a, global::InventoryManager.CurrentItems[a].GetSprite());
            }
        }
        GUIHandler.TransitionFromPanelToPanel(CameraPaths.SETTINGSMENU_TO_PAUSEMENU, .5f);
    }

    /// <summary>
    /// Game, video and audio settings activate their managers as the transition starts. Controls
    /// and credits only transition.
    /// </summary>
    private void OnSettingsMenu_GameMenu() {
        GUIHandler.TransitionFromPanelToPanel(CameraPaths.SETTINGSMENU_TO_GAMESETTINGS, .5f);
        GameSettingsManager.Activate();
    }

    private void OnSettingsMenu_VideoMenu() {
        GUIHandler.TransitionFromPanelToPanel(CameraPaths.SETTINGSMENU_TO_VIDEOSETTINGS, .5f);
        VideoSettingsManager.Activate();
    }

    private void OnSettingsMenu_AudioMenu() {
        GUIHandler.TransitionFromPanelToPanel(CameraPaths.SETTINGSMENU_TO_AUDIOSETTINGS, .5f);
        AudioSettingsManager.Activate();
    }

    private void OnSettingsMenu_ControlsMenu() {
        GUIHandler.TransitionFromPanelToPanel(CameraPaths.SETTINGSMENU_TO_CONTROLSSETTINGS, .5f);
    }

    private void OnSettingsMenu_CreditsMenu() {
        GUIHandler.TransitionFromPanelToPanel(CameraPaths.SETTINGSMENU_TO_CREDITSSETTINGS, .5f);
    }

    /// <summary>
    /// These return transitions to the settings menu each take 0.5 seconds.
    /// </summary>
    private void OnAudioSettings_SettingsMenu() {
        GUIHandler.TransitionFromPanelToPanel(CameraPaths.AUDIOSETTINGS_TO_SETTINGSMENU, .5f);
    }

    private void OnControlsSettings_SettingsMenu() {
        GUIHandler.TransitionFromPanelToPanel(CameraPaths.CONTROLSSETTINGS_TO_SETTINGSMENU, .5f);
    }

    private void OnCreditsSettings_SettingsMenu() {
        GUIHandler.TransitionFromPanelToPanel(CameraPaths.CREDITSSETTINGS_TO_SETTINGSMENU, .5f);
    }
    #endregion // UI

    #region Events
    /// <summary>
    /// Inventory events from the player go to InventoryManager, and slot changes go back to the
    /// player.
    /// </summary>
    private void OnItemTaken(InventoryItem item, Vector3 velocity) {
        InventoryManager.SetItem(item, velocity, true);
    }

    private void OnItemShown(bool state) {
        InventoryManager.ShowItem(state);
    }

    private void OnItemThrown(Vector3 velocity) {
        InventoryManager.ThrowItem(velocity);
    }

    private void OnSlotChosen(InventoryItem item) {
        Player.SwitchItem(item);
    }
    #endregion // Events

    /// <summary>
    /// Tallies the bought items and stores the results in static InventoryManager fields before
    /// switching to the credits scene. For example, item ids [5, null, 5, 7] give ids [5, 5, 7],
    /// unique [5, 7] and counts {5: 2, 7: 1}. Setting _isLoadingCredits first keeps ProductsManager
    /// loaded when OnDestroy runs.
    /// </summary>
    public void LoadCredits(InventoryItem[] items) {
        _isLoadingCredits = true;
        List<int> boughtProductIds = new List<int>(items.Length);
        List<int> boughtProductUniqueIds = new List<int>(items.Length);
        List<int> boughtProductUniqueEatableIds = new List<int>(items.Length);
        Dictionary<int, int> boughtProductIdsCounts = new Dictionary<int, int>(items.Length);

        for (int a = 0; a < items.Length; a++) {
            if (items[a] != null) {
                boughtProductIds.Add(items[a].Id);
            }
        }

        // The first time an id is seen it gets a count of 0 and is added to the unique and, if
        // eatable, eatable lists. Every occurrence then adds one.
        for (int a = 0; a < boughtProductIds.Count; a++) {
            if (!boughtProductIdsCounts.ContainsKey(boughtProductIds[a])) {
                boughtProductIdsCounts.Add(boughtProductIds[a], 0);

                boughtProductUniqueIds.Add(boughtProductIds[a]);
                
                if (ProductsManager.CheckEatable(boughtProductIds[a])) {
                    boughtProductUniqueEatableIds.Add(boughtProductIds[a]);
                }
            }
            boughtProductIdsCounts[boughtProductIds[a]]++;
        }

        global::InventoryManager.BoughtProductsIds = boughtProductIds;
        global::InventoryManager.BoughtProductsUniqueIds = boughtProductUniqueIds;
        global::InventoryManager.BoughtProductsUniqueEatableIds = boughtProductUniqueEatableIds;
        global::InventoryManager.BoughtProductsIdsCounts = boughtProductIdsCounts;
        global::InventoryManager.BoughtProductsPrice = ProductsManager.GetPurchasedProductsPrice();

        ScreenshotManager.instance.Deactivate();

        // Unlike ReturnToMainMenu, the AudioManager object is not destroyed here.
        SceneManager.LoadScene("Credits");

        AudioManager.instance.DeactivateMusic(MUSIC.A_GARDEN_AREA);
        AudioManager.instance.DeactivateMusic(MUSIC.A_STAIRS_AREA);
        AudioManager.instance.DeactivateMusic(MUSIC.CAVE_AREA);
        AudioManager.instance.DeactivateMusic(MUSIC.PARK_AREA);
        AudioManager.instance.DeactivateMusic(MUSIC.STORE_AREA);

        Destroy(Player.gameObject);
        Destroy(_voidBackground.gameObject);
        Destroy(GUIHandler.gameObject);
        Destroy(_productContainer.gameObject);
        Destroy(_itemContainer.gameObject);
        Destroy(_characterContainer.gameObject);
        Destroy(gameObject);
    }

    /// <summary>
    /// Saves the postcard and shows it with the GET_POSTCARD destination. Music is muted, the
    /// dialog panel is locked and the player is frozen until OnGetPostcardPanel_Close. The
    /// DialogManager postcard state is cleared so EndDialog does not hand out the same postcard
    /// again.
    /// </summary>
    public void OnPostcardReceived(int id) {
        DataManager.AddReceivedPostcard(id);
        GUIHandler.GetPostcardPanel.SetDestination(GetPostcardPanel.Destinations.GET_POSTCARD);
        GUIHandler.GetPostcardPanel.SetPostcard(_postcards[_postcardsIds[id]].Prefab, _postcards[_postcardsIds[id]].Name, _postcards[_postcardsIds[id]].PivotOffset, true, _postcards[_postcardsIds[id]].WithLight);
        GUIHandler.GetPostcardPanel.Show();
        GUIHandler.MenuHintPanel.SetHint("{^}/{L}/{+} – rotate | {>} / {A} – close",
            new InputManager.Action[] { InputManager.Action.ACCEPT, InputManager.Action.MENU_DOWN, InputManager.Action.MENU_LEFT, InputManager.Action.MENU_RIGHT, InputManager.Action.MENU_UP }, panelHeight: 75);
        GUIHandler.MenuHintPanel.Unlock();
        GUIHandler.MenuHintPanel.Show();
        AudioManager.instance.MuteAllMusic();
        AudioManager.instance.PlaySFX(SFX.POSTCARD_GET);

        GUIHandler.DialogPanel.LockOverride(true);
        DialogManager.PostcardToGiveId = -1;
        DialogManager.IsGivingPostcard = false;
        Player.LockMovement();
        Player.LockCamera();
    }

    #region Effects
    /// <summary>
    /// These forward to the void background, which owns the sky and void visuals.
    /// </summary>
    public void ShowVoid(bool state) {
        _voidBackground.ShowVoid(state);
    }

    public void ShowClouds(bool state) {
        _voidBackground.ShowClouds(state);
    }

    public void ShowSkyboxRoof(bool state) {
        _voidBackground.ShowSkyboxRoof(state);
    }

    /// <summary>
    /// Sets the direction of the fog fade. Update then moves _fogT from its current value, so
    /// calling this mid-fade reverses smoothly.
    /// </summary>
    public void ShowFog(bool state) {
        if (state) {
            _isShowingFog = true;
            _isHidingFog = false;
        } else {
            _isShowingFog = false;
            _isHidingFog = true;
        }
    }
    #endregion // Effects
}
