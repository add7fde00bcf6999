/*
 * Runs the closing scene: a scripted chain of grandma dialogs chosen from what the player bought
 * and collected, an optional postcard reward, timed credits cards, and finally a load of the
 * MainMenu scene. Each frame, Update animates the environment (ground rotation, cloud scroll, sky
 * fade, path walk, turn) and then ticks one of two state machines. The first is the cutscene,
 * indexed by _curFinalCutsceneId and mostly advanced from dialog-end callbacks. The second is the
 * credits, driven by the _creditsT/_creditsTime timer. Opening the pause menu freezes both and
 * hands control to GUIHandler panel callbacks until Continue or Main Menu. Matching the first
 * entry of the static receipt table sets _isSuperEnding, which adds a stop, a turn, a walk and a
 * postcard before the credits.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class CreditsManager : MonoBehaviour
{
    #region Credits
    /// <summary>
    /// Links one grandma dialog to a set of product ids. It matches only when every listed id
    /// appears in InventoryManager.BoughtProductsIds.
    /// </summary>
    private class Receipt
    {
        public DialogTypes DialogType;
        /// <summary>
        /// Matched with List.Contains per entry, so a repeated id only needs to be bought once. For
        /// example, {101, 101, 101, 105} matches when 101 and 105 are each in the list.
        /// </summary>
        public int[] ProductIds;

        public Receipt(DialogTypes dialogType, int[] productIds)
        {
            DialogType = dialogType;
            ProductIds = productIds;
        }
    }
    #endregion // Credits

    #region Constants
    /// <summary>
    /// Base duration in seconds. A path walk takes exactly this long, and each credits card holds
    /// its text for this value minus 2, which is 3 s.
    /// </summary>
    private const float _creditTime                 = 5f;

    /// <summary>
    /// Degrees per second that the ground turns around its local x axis while the characters are
    /// moving.
    /// </summary>
    private const float _groundRotateSpeed          = 5f;
    /// <summary>
    /// Texture-offset units per second added to the clouds material while the characters walk.
    /// _cloudsDefSpeed is used while they stand still.
    /// </summary>
    private const float _cloudsMoveSpeed            = 0.015f;
    private const float _cloudsDefSpeed             = 0.003f;

    private const float _superEndWalkTime           = 5f;
    private const float _superEndTurnTime           = 0.5f;

    /// <summary>
    /// Seconds for the sky, cloud and air colours to fully blend from day to night once
    /// START_DIALOG_GRANDMA_QUANTITY starts the change.
    /// </summary>
    private const float _changeSkyTime              = 60f;

    /// <summary>
    /// Seconds OnReturnToMenu waits after the Main Menu button before the scene switch.
    /// </summary>
    private const float _returnToMenuTime           = 3f;

    /// <summary>
    /// Postcard id given special weight in the collection verdict, and also a key of
    /// _collectionIds.
    /// </summary>
    private const int _neighbourPostcardId          = 19;
    /// <summary>
    /// Total bought price above which the MUCHMONEY dialog plays. At exactly 2000 it is skipped.
    /// </summary>
    private const int _boughtProductsNormalLimit    = 2000;
    #endregion // Constants

    #region Variables
    /// <summary>
    /// One string per credits card. Its length sets how many screenshots StartCredits slices and
    /// how many cards OnSetCredits shows.
    /// </summary>
    private static string[] _credits;

    /// <summary>
    /// Maps a received postcard id to the grandma line about it. Every id in
    /// DataManager.ReceivedPostcardsIds must be a key, or InitCollectionDialog throws
    /// KeyNotFoundException.
    /// </summary>
    private static Dictionary<int, DialogTypes> _collectionIds;

    /// <summary>
    /// Order matters: index 0 is the receipt that triggers the super ending when it is the first
    /// one matched. The later entries only give ordinary receipt dialogs.
    /// </summary>
    private static Receipt[] _receipts;

    /// <summary>
    /// Character id used for every DialogManager call here, and for the dialog set loaded in Awake.
    /// </summary>
    private int _grandmaId = 4;

    public GUIHandler_Credits GUIHandler;

    [Header("Environment")]
    [SerializeField]
    private CreditsCharacter _child;
    [SerializeField]
    private CreditsCharacter _grandma;

    [SerializeField]
    private Transform _groundT;
    [SerializeField]
    private AnimationCurve _moveTiltCurve;

    [SerializeField]
    private Transform _charsJoint;
    [SerializeField]
    private NavPath _charsSuperEndPath;
    [SerializeField]
    private NavPath _charsOrdinaryPath;
    [SerializeField]
    private AnimationCurve _charsPathCurve;
    [SerializeField]
    private AnimationCurve _charsTurnCurve;

    [SerializeField]
    private AnimationCurve _skyCurve;
    [SerializeField]
    private Color _airColor;
    [SerializeField]
    private Color _nightCloudsColor;
    [SerializeField]
    private Color _skyBgColor;
    [SerializeField]
    private Material _airMat;
    [SerializeField]
    private Material _cloudsMat;
    [SerializeField]
    private Material _skyBgMat;

    [Header("Postcard")]
    [SerializeField]
    private Postcard[] _postcards;
    [SerializeField]
    private Postcard _recipePostcard;
    #endregion // Variables

    #region Private Variables
    /// <summary>
    /// Postcard Id to index into _postcards, built in Awake. Duplicate Ids make Dictionary.Add
    /// throw there.
    /// </summary>
    private Dictionary<int, int> _postcardsIds;
    private List<DialogTypes> _curCollectionDialogIds;

    private bool _isSkippingControlsFrame;
    private bool _isGamePaused;
    /// <summary>
    /// Next index into _curCollectionDialogIds to play. It is reset by InitCollectionDialog.
    /// </summary>
    private int _curCollectionDialogId;
    /// <summary>
    /// Cursor into _receipts for OnReceiptDialogStart. Values _receipts.Length and _receipts.Length
    /// + 1 mark the two fallback checks (one product bought many times, then three eatables).
    /// Anything above that means all checks are done.
    /// </summary>
    private int _curReceiptId;
    /// <summary>
    /// Counts matched receipts. It is reset at START_DIALOG_GRANDMA_RECEIPT and not read anywhere
    /// else in this class.
    /// </summary>
    private int _curReceiptsCount;

    private bool _isDialog;
    /// <summary>
    /// Single callback slot run when the current dialog finishes. Starting a new dialog overwrites
    /// it, which lets callbacks chain dialogs one after another.
    /// </summary>
    private System.Action _endDialogCallback;

    private bool _isFinalCutscene;
    /// <summary>
    /// Holds a FinalCutscene value as an int. ContinueFinalCutscene just increments it, so the
    /// enum's declaration order is the script order.
    /// </summary>
    private int _curFinalCutsceneId;
    private bool _isCredits;
    private int _curCreditsId;

    /// <summary>
    /// One array of 8 sprites per credits card, cut from that card's screenshot in StartCredits.
    /// </summary>
    private Sprite[][] _creditsImages;

    private CreditsState _curCreditsState;

    /// <summary>
    /// Progress toward the next credits step, in units of _creditsTime. Setting it to 1 makes the
    /// pending step fire on the very next frame.
    /// </summary>
    private float _creditsT;
    /// <summary>
    /// Seconds until the next credits step, set by each step for the one after it.
    /// </summary>
    private float _creditsTime;
    /// <summary>
    /// Shared accumulator for DelayAction. Only one delay may run at a time, because every waiting
    /// state adds to this same value.
    /// </summary>
    private float _waitT;
    private float _skyT;
    private float _turnT;
    private float _walkT;
    private float _returnT;

    private bool _isChangingSky;
    private bool _isTurning;
    private bool _isWalkingPath;
    private bool _areCharsMoving;
    private bool _hasFood;
    /// <summary>
    /// Set only when the first matched receipt is index 0. It selects the stop/turn/walk/postcard
    /// branches and the super outro.
    /// </summary>
    private bool _isSuperEnding;
    private bool _isReturningToMenu;
    private bool _isAppFocused;

    private NavPath _curCharsPath;
    #endregion // Private Variables

    #region Unity Functions
    /// <summary>
    /// Unloads product data when this object is destroyed, including when EndCredits loads the next
    /// scene.
    /// </summary>
    private void OnDestroy()
    {
        ProductsManager.Unload();
    }

    /// <summary>
    /// Only regaining focus is recorded. The cursor relock happens in the next Update through
    /// CheckAppFocused.
    /// </summary>
    private void OnApplicationFocus(bool state)
    {
        if (state)
            _isAppFocused = true;
    }

    /// <summary>
    /// Resets the three shared materials to daytime colours, because OnChangeSky writes straight to
    /// them and material changes can outlive the scene.
    /// </summary>
    private void Awake()
    {
        _airMat.color       = Color.white;
        _skyBgMat.color     = _skyBgColor;
        _cloudsMat.color    = Color.white;

        // Sets up only the shared managers that are not yet initialized; any that already are keep
        // their state. The grandma dialogs are loaded only together with a fresh DialogManager
        // init.
        if (!DialogManager.IsInitialized)
        {
            DialogManager.Init();
            DialogManager.LoadDialogs(_grandmaId, "grandma");
        }

        if (!DataManager.IsInitialized)
            DataManager.Init();

        // With no purchase list, four entries of product 0 are used. That makes the one-id receipt
        // at _receipts[1] match and puts the QUANTITY step into the four-or-more branch.
        if (InventoryManager.BoughtProductsIds == null)
        {
            List<int> pIds = new List<int>();

            pIds.Add(0);
            pIds.Add(0);
            pIds.Add(0);
            pIds.Add(0);

            InventoryManager.BoughtProductsIds = pIds;
        }

        // Capacity matches the array, and the map lets the collection panel turn a postcard Id
        // back into its prefab and name.
        _postcardsIds = new Dictionary<int, int>(_postcards.Length);
        for (int i = 0; i < _postcards.Length; i++)
            _postcardsIds.Add(_postcards[i].Id, i);
    }

    private void Start()
    {
        Initialize();
    }
    #endregion // Unity Functions

    #region Init
    /// <summary>
    /// Runs once from Start, after every Awake, so GUIHandler and the managers it wires are ready.
    /// It then hands control to the cutscene state machine.
    /// </summary>
    private void Initialize()
    {
        // Frees assets left over from the previous scene before the credits screenshots are
        // created.
        Resources.UnloadUnusedAssets();
        LockCursor(true);

        GUIHandler.Init();
        // Each panel gets its button handlers here. The settings sub-panels are wired through
        // their managers below, while the phonebook panel gets its UI from TelephoneManager.
        GUIHandler.CreditsDialogPanel.SetCallbacks(
            OnNextDialogLine);
        GUIHandler.GetPostcardPanel.SetCallbacks(
            OnGetPostcardPanel_Close,
            OnGetPostcardPanel_CloseInCollection);
        GUIHandler.PauseMenuPanel.SetCallbacks(
            OnPauseMenu_Continue,
            OnPauseMenu_Settings,
            OnPauseMenu_CollectionMenu,
            OnPauseMenu_MainMenu);
        GUIHandler.CollectionMenuPanel.SetCallbacks(
            OnCollectionMenu_PauseMenu,
            OnCollectionMenu_Collection,
            OnCollectionMenu_Phonebook);
        GUIHandler.CollectionPanel.SetCallbacks(
            OnCollection_CollectionMenu,
            OnCollection_PostcardChosen);
        GUIHandler.SettingsMenuPanel.SetCallbacks(
            OnSettingsMenu_PauseMenu,
            OnSettingsMenu_GameMenu,
            OnSettingsMenu_VideoMenu,
            OnSettingsMenu_AudioMenu,
            OnSettingsMenu_ControlsMenu,
            OnSettingsMenu_CreditsMenu);

        GUIHandler.MenuHintPanel.SetHint(
            "{^}/{L}/{+} – rotate | {<}/{B} – close",
            new InputManager.Action[] {
                InputManager.Action.CANCEL,
                InputManager.Action.MENU_DOWN,
                InputManager.Action.MENU_LEFT,
                InputManager.Action.MENU_RIGHT,
                InputManager.Action.MENU_UP },
            75f);

        VideoSettingsManager.SetUI(GUIHandler.VideoSettingsPanel, GUIHandler);
        VideoSettingsManager.SetDependencies(null);

        AudioSettingsManager.SetUI(GUIHandler.AudioSettingsPanel, GUIHandler);

        ControlsSettingsManager.SetUI(
            GUIHandler.ControlsSettingsPanel,
            GUIHandler.MouseSettingsPanel,
            GUIHandler.KeyboardSettingsPanel,
            GUIHandler.GamepadSettingsPanel,
            GUIHandler.KeyMappingPanel,
            GUIHandler);

        CreditsSettingsManager.SetUI(GUIHandler.CreditsSettingsPanel, GUIHandler);

        TelephoneManager.SetUI(GUIHandler, GUIHandler.PhonebookPanel);

        AudioManager.instance.SetAudioListener(true);

        // The cutscene starts on its first state, LOAD_WAIT, which waits 2 s before the fade-in.
        StartFinalCutscene();
    }
    #endregion // Init

    #region Update
    /// <summary>
    /// Order per frame: restore the cursor lock, handle a pending menu return, read input, check
    /// for the pause button, then, unless paused, advance the environment and whichever state
    /// machine is active.
    /// </summary>
    private void Update()
    {
        CheckAppFocused();

        // While returning to the menu, input and both state machines are skipped. That stops the
        // pause menu from reopening during the 3 s fade.
        if (_isReturningToMenu)
        {
            OnReturnToMenu();
            return;
        }

        // Input must be refreshed before CheckControls reads MENU for this frame.
        InputManager.UpdateInputData();

        CheckControls();

        if (!_isGamePaused)
        {
            UpdateEnvironment();

            // The cutscene flag takes priority. EndFinalCutscene clears it and sets _isCredits in
            // the same call, so exactly one machine runs per frame.
            if (_isFinalCutscene)
                OnFinalCutscene();
            else if (_isCredits)
                OnCredits();
        }
    }

    private void CheckAppFocused()
    {
        if (_isAppFocused)
        {
            _isAppFocused = false;
            LockCursor(true);
        }
    }

    /// <summary>
    /// MENU only opens the menu. Closing it is done by the pause menu panel's Continue callback,
    /// not here.
    /// </summary>
    private void CheckControls()
    {
        if (!_isGamePaused && InputManager.CheckButtonDown(InputManager.Action.MENU))
            OpenPauseMenu();
    }

    private void LockCursor(bool state)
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
    /// Each effect runs while its flag is set and clears its own flag when it reaches t = 1.
    /// Several can run in the same frame.
    /// </summary>
    private void UpdateEnvironment()
    {
        // The clouds always scroll; walking only switches them to the faster speed and adds ground
        // rotation.
        if (_areCharsMoving)
        {
            OnGroundRotate();
            OnCloudsMove(_cloudsMoveSpeed);
        }
        else
            OnCloudsMove(_cloudsDefSpeed);

        if (_isWalkingPath)
            OnWalkPath();

        if (_isTurning)
            OnTurn();

        if (_isChangingSky)
            OnChangeSky();
    }

    private void OnGroundRotate()
    {
        _groundT.localRotation *= 
            Quaternion.Euler(_groundRotateSpeed * Time.deltaTime * Vector3.right);
    }

    /// <summary>
    /// Scrolls the clouds texture vertically; at 0.015 per second the offset grows by 0.15 in 10 s.
    /// </summary>
    private void OnCloudsMove(float speed)
    {
        _cloudsMat.mainTextureOffset += speed * Time.deltaTime * Vector2.up;
    }

    /// <summary>
    /// Moves the characters' joint along _curCharsPath over _creditTime seconds. The linear time is
    /// reshaped by _charsPathCurve before sampling the path.
    /// </summary>
    private void OnWalkPath()
    {
        _walkT += Time.deltaTime / _creditTime;

        // Clamped to 1 so the final frame places the joint exactly at the curve's end value and
        // then stops updating.
        if (_walkT >= 1)
        {
            _walkT = 1;
            _isWalkingPath = false;
        }

        _charsJoint.position =
            _curCharsPath.GetPoint(_charsPathCurve.Evaluate(_walkT));
    }

    /// <summary>
    /// Turns the characters half a circle about y over 0.5 s, eased by _charsTurnCurve. With a
    /// curve ending at 1 the final angle is 180°.
    /// </summary>
    private void OnTurn()
    {
        _turnT += Time.deltaTime / _superEndTurnTime;

        if (_turnT >= 1)
        {
            _turnT = 1;
            _isTurning = false;
        }

        // The angle is absolute, not added to the current rotation, so the result does not depend
        // on frame timing.
        _charsJoint.localRotation =
            Quaternion.Euler(180 * _charsTurnCurve.Evaluate(_turnT) * Vector3.up) *
            Quaternion.identity;
    }

    /// <summary>
    /// Blends from day to night over 60 s; the single curve value drives all three materials
    /// together.
    /// </summary>
    private void OnChangeSky()
    {
        _skyT += Time.deltaTime / _changeSkyTime;

        if (_skyT >= 1)
        {
            _skyT = 1;
            _isChangingSky = false;
        }

        // The sky background fades toward fully transparent, while clouds and air move toward
        // their serialized night colours.
        _skyBgMat.color =
            Color.Lerp(_skyBgColor, Color.clear, _skyCurve.Evaluate(_skyT));
        _cloudsMat.color =
            Color.Lerp(Color.white, _nightCloudsColor, _skyCurve.Evaluate(_skyT));
        _airMat.color =
            Color.Lerp(Color.white, _airColor, _skyCurve.Evaluate(_skyT));
    }
    #endregion // Update

    #region Dialog Functions
    /// <summary>
    /// Called with isStart by StartDialog to show a dialog's first line, and without it by the
    /// dialog panel when the player advances. It fetches the next line from DialogManager, or ends
    /// the dialog when there are no lines left.
    /// </summary>
    private void OnNextDialogLine(bool isStart = false)
    {
        // A player advance proceeds only when SkipDialogLine returns true; otherwise this call
        // does nothing.
        if (isStart || GUIHandler.CreditsDialogPanel.SkipDialogLine(DialogManager.CurrentCharId))
        {
            int _charId, _portraitId, _posId, _nameId;
            string _message;
            List<int> _personTagIds = new List<int>(10);
            bool _isAnnoying;
            SFX _sound;
            string _triggerTag, _chainTag;

            // Defaults are set first because every value is passed by ref to GetDialogLine.
            _charId = -1;
            _portraitId = -1;
            _posId = -1;
            _nameId = -1;
            _message = string.Empty;
            _isAnnoying = false;
            _sound = SFX.NONE;
            _triggerTag = string.Empty;
            _chainTag = string.Empty;

            // True while a line was produced. False means the dialog has run out, which routes to
            // EndDialog and its callback.
            if (DialogManager.GetDialogLine(
                ref _charId,
                ref _portraitId,
                ref _posId,
                ref _nameId,
                ref _message,
                ref _personTagIds,
                ref _isAnnoying,
                ref _sound,
                ref _triggerTag,
                ref _chainTag))
            {
                // Play next line SFX
                if (_sound != SFX.NONE)
                    AudioManager.instance.PlaySFX(_sound);
                else
                {
                    // Random.Range with ints excludes the upper bound, so one of the three cases
                    // 0–2 is chosen with equal chance.
                    switch (Random.Range(0, 3))
                    {
                        case 0:
                            AudioManager.instance.PlaySFX(SFX.DIALOG_NEXT_1);
                            break;

                        case 1:
                            AudioManager.instance.PlaySFX(SFX.DIALOG_NEXT_2);
                            break;

                        case 2:
                            AudioManager.instance.PlaySFX(SFX.DIALOG_NEXT_3);
                            break;
                    }
                }

                // Show Line
                GUIHandler.CreditsDialogPanel.ShowDialogLine(
                    _message,
                    _personTagIds,
                    _isAnnoying,
                    (DialogManager.CheckDialogEnd()) ? DialogPanel.DialogLineState.LAST : DialogPanel.DialogLineState.NOT_LAST);
            }
            else
                EndDialog();
        }
    }

    /// <summary>
    /// Hides the text, then runs the stored callback. If the callback started a new dialog,
    /// _isDialog is true again and the slot now holds the new callback, so it is kept instead of
    /// cleared.
    /// </summary>
    private void EndDialog()
    {
        _isDialog = false;
        GUIHandler.CreditsDialogPanel.HideText(DialogManager.CurrentCharId);

        if (_endDialogCallback != null)
        {
            _endDialogCallback();
            if (!_isDialog)
                _endDialogCallback = null;
        }
    }

    /// <summary>
    /// Stores the callback before the first line is shown, so a dialog that yields no lines at all
    /// still reaches it through EndDialog.
    /// </summary>
    private void StartDialog(int charId, DialogTypes dType, System.Action callback = null)
    {
        _endDialogCallback = callback;

        DialogManager.SetDialog(charId, false, (int)dType);
        _isDialog = true;

        OnNextDialogLine(true);
    }

    /// <summary>
    /// Variant for a Dialog object whose line texts were already filled in by the caller.
    /// </summary>
    private void StartDialog(int charId, Dialog dialog, System.Action callback = null)
    {
        _endDialogCallback = callback;

        DialogManager.SetDialog(charId, dialog);
        _isDialog = true;

        OnNextDialogLine(true);
    }
    #endregion // Dialog Functions

    #region Cutscene Functions
    /// <summary>
    /// Order of the credits steps. Each step handler names the next state directly, so reordering
    /// this enum does not change the flow.
    /// </summary>
    private enum CreditsState
    {
        SET_CREDITS,
        SHOW_IMAGE,
        SHOW_TEXT,
        HIDE_IMAGE,
        HIDE_TEXT,
        WALK_CHARS_OUT,
        FADE_OUT,
        SHOW_END_IMAGE,
        HIDE_END_IMAGE,
        END_CREDITS
    }

    /// <summary>
    /// Script of the closing cutscene, stepped by incrementing _curFinalCutsceneId. Each START
    /// state begins a dialog and moves on to its PAUSE state at once. The dialog's end callback
    /// then moves past the PAUSE, and a few START states jump ahead instead when their dialog does
    /// not apply.
    /// </summary>
    private enum FinalCutscene
    {
        LOAD_WAIT,
        FADE_IN,
        FADE_IN_WAIT,
        START_DIALOG_GRANDMA_INTRO,
        PAUSE_DIALOG_GRANDMA_INTRO,
        START_DIALOG_GRANDMA_COLLECTION,
        PAUSE_DIALOG_GRANDMA_COLLECTION,
        START_DIALOG_GRANDMA_PRODUCTS_INTRO,
        PAUSE_DIALOG_GRANDMA_PRODUCTS_INTRO,
        START_DIALOG_GRANDMA_MUCHMONEY,
        PAUSE_DIALOG_GRANDMA_MUCHMONEY,
        START_DIALOG_GRANDMA_QUANTITY,
        PAUSE_DIALOG_GRANDMA_QUANTITY,
        START_DIALOG_GRANDMA_ISFOOD,
        PAUSE_DIALOG_GRANDMA_ISFOOD,
        START_DIALOG_GRANDMA_MANYOFONE,
        PAUSE_DIALOG_GRANDMA_MANYOFONE,
        START_DIALOG_GRANDMA_RECEIPT,
        PAUSE_DIALOG_GRANDMA_RECEIPT,
        START_DIALOG_GRANDMA_OUTRO,
        PAUSE_DIALOG_GRANDMA_OUTRO,
        END_DIALOG_GRANDMA,
        TURN_CHARS_WAIT,
        WALK_CHARS,
        WALK_CHARS_WAIT,
        GIVE_POSTCARD,
        GIVE_POSTCARD_WAIT,
        GIVE_POSTCARD_WAITWAIT,
        END_CUTSCENE
    }

    /// <summary>
    /// Stops both state machines and the environment via _isGamePaused, and hides both characters.
    /// Audio pausing can be skipped by the caller.
    /// </summary>
    private void PauseGame(bool isPausingAudio = true)
    {
        if (isPausingAudio)
        {
            AudioManager.instance.PauseSFX();
            AudioManager.instance.PauseMusic();
        }

        _isGamePaused = true;

        GUIHandler.OnPause(true);

        _child.SetActive(false);
        _grandma.SetActive(false);
    }

    /// <summary>
    /// Always resumes audio, even when PauseGame was called with isPausingAudio false.
    /// </summary>
    private void UnpauseGame()
    {
        AudioManager.instance.UnpauseSFX();
        AudioManager.instance.UnpauseMusic();

        _isGamePaused = false;

        GUIHandler.OnPause(false);

        _child.SetActive(true);
        _grandma.SetActive(true);
    }
    #endregion // Cutscene Functions

    #region Menu Functions
    /// <summary>
    /// Blurs and pauses the scene, then fills the pause menu's item slots from the current
    /// inventory. Empty slots are skipped, and the hint panel is locked while the menu is open.
    /// </summary>
    private void OpenPauseMenu()
    {
        GUIHandler.ActivateBlur(true);
        PauseGame();

        // The same reset-and-fill runs on every way back to the pause menu, so the item slots
        // always reflect the inventory.
        GUIHandler.PauseMenuPanel.ResetItemPositions();
        for (int i = 0; i < InventoryManager.CurrentItems.Length; i++)
        {
            if (InventoryManager.CurrentItems[i] != null)
                GUIHandler.PauseMenuPanel.SetItem(i, InventoryManager.CurrentItems[i].GetSprite());
        }

        GUIHandler.PauseMenuPanel.Show();
        GUIHandler.MenuHintPanel.Lock();
    }

    /// <summary>
    /// Closing the reward postcard unmutes the music muted in OnPostcardReceived. It also moves the
    /// cutscene from GIVE_POSTCARD_WAIT to GIVE_POSTCARD_WAITWAIT.
    /// </summary>
    private void OnGetPostcardPanel_Close()
    {
        AudioManager.instance.UnmuteAllMusic();

        GUIHandler.GetPostcardPanel.Hide();

        ContinueFinalCutscene();

        GUIHandler.MenuHintPanel.Hide();
    }

    /// <summary>
    /// Closing a postcard opened from the collection only goes back to the collection list. The
    /// cutscene is not advanced.
    /// </summary>
    private void OnGetPostcardPanel_CloseInCollection()
    {
        GUIHandler.CollectionPanel.Show();
        GUIHandler.GetPostcardPanel.Hide();

        GUIHandler.MenuHintPanel.Hide();
    }

    /// <summary>
    /// Undoes OpenPauseMenu in reverse: blur off, game resumed, panel hidden. The hint panel is
    /// unlocked at the end of the frame.
    /// </summary>
    private void OnPauseMenu_Continue()
    {
        _isSkippingControlsFrame = true;

        GUIHandler.ActivateBlur(false);
        UnpauseGame();

        GUIHandler.PauseMenuPanel.Hide();

        GUIHandler.MenuHintPanel.Unlock_EndFrame();
    }

    private void OnPauseMenu_Settings()
    {
        GUIHandler.TransitionFromPanelToPanel(CameraPaths.PAUSEMENU_TO_SETTINGSMENU, 0.5f);
    }

    private void OnPauseMenu_CollectionMenu()
    {
        GUIHandler.TransitionFromPanelToPanel(CameraPaths.PAUSEMENU_TO_COLLECTIONMENU, 0.5f);
    }

    /// <summary>
    /// Starts a 6 s camera move and a 2 s fade to black. Update then counts _returnToMenuTime
    /// before the scene loads.
    /// </summary>
    private void OnPauseMenu_MainMenu()
    {
        GUIHandler.TransitionFromPanelToPanel(CameraPaths.MAINMENU_TO_STARTGAME, 6f);
        GUIHandler.ForegroundPanel.FadeOut(Color.black, 2f);

        _isReturningToMenu = true;
    }

    /// <summary>
    /// Rebuilds the collection buttons from the saved received-postcard list each time it opens.
    /// </summary>
    private void OnCollectionMenu_Collection()
    {
        GUIHandler.CollectionPanel.Reset();
        GUIHandler.CollectionPanel.SetButtons(DataManager.Progress.ReceivedPostcardsIds);

        GUIHandler.TransitionFromPanelToPanel(CameraPaths.COLLECTIONMENU_TO_COLLECTION, 0.5f);
    }

    private void OnCollectionMenu_Phonebook()
    {
        TelephoneManager.LoadPhonebook();

        GUIHandler.TransitionFromPanelToPanel(CameraPaths.COLLECTIONMENU_TO_PHONEBOOK, 0.5f);
    }

    private void OnCollectionMenu_PauseMenu()
    {
        GUIHandler.PauseMenuPanel.ResetItemPositions();
        for (int i = 0; i < InventoryManager.CurrentItems.Length; i++)
        {
            if (InventoryManager.CurrentItems[i] != null)
                GUIHandler.PauseMenuPanel.SetItem(i, InventoryManager.CurrentItems[i].GetSprite());
        }

        GUIHandler.TransitionFromPanelToPanel(CameraPaths.COLLECTIONMENU_TO_PAUSEMENU, 0.5f);
    }

    private void OnCollection_CollectionMenu()
    {
        GUIHandler.TransitionFromPanelToPanel(CameraPaths.COLLECTION_TO_COLLECTIONMENU, 0.5f);
    }

    /// <summary>
    /// Ids not yet received are ignored. A received id must also be a postcard Id in _postcards, or
    /// the _postcardsIds lookup throws.
    /// </summary>
    private void OnCollection_PostcardChosen(int id)
    {
        if (DataManager.CheckIfPostcardReceived(id))
        {
            GUIHandler.CollectionPanel.Hide();

            GUIHandler.GetPostcardPanel.SetDestination(GetPostcardPanel.Destinations.COLLECTION);
            // The COLLECTION destination makes closing go to OnGetPostcardPanel_CloseInCollection
            // rather than advancing the cutscene.
            GUIHandler.GetPostcardPanel.SetPostcard(
                _postcards[_postcardsIds[id]].Prefab,
                _postcards[_postcardsIds[id]].Name,
                _postcards[_postcardsIds[id]].PivotOffset,
                false,
                _postcards[_postcardsIds[id]].WithLight);
            GUIHandler.GetPostcardPanel.Show();

            GUIHandler.MenuHintPanel.SetHint(
                "{^}/{L}/{+} – rotate | {<}/{B} – close",
                new InputManager.Action[] {
                InputManager.Action.CANCEL,
                InputManager.Action.MENU_DOWN,
                InputManager.Action.MENU_LEFT,
                InputManager.Action.MENU_RIGHT,
                InputManager.Action.MENU_UP},
                75f);
            GUIHandler.MenuHintPanel.Unlock();
            GUIHandler.MenuHintPanel.Show();
        }
    }

    private void OnPhonebook_CollectionMenu()
    {
        GUIHandler.TransitionFromPanelToPanel(CameraPaths.PHONEBOOK_TO_COLLECTIONMENU, 0.5f);
    }

    private void OnSettingsMenu_PauseMenu()
    {
        GUIHandler.PauseMenuPanel.ResetItemPositions();
        for (int i = 0; i < InventoryManager.CurrentItems.Length; i++)
        {
            if (InventoryManager.CurrentItems[i] != null)
                GUIHandler.PauseMenuPanel.SetItem(i, InventoryManager.CurrentItems[i].GetSprite());
        }

        GUIHandler.TransitionFromPanelToPanel(CameraPaths.SETTINGSMENU_TO_PAUSEMENU, 0.5f);
    }

    private void OnSettingsMenu_GameMenu()
    {
        GUIHandler.TransitionFromPanelToPanel(CameraPaths.SETTINGSMENU_TO_GAMESETTINGS, 0.5f);
        GameSettingsManager.Activate();
    }
    
    private void OnSettingsMenu_VideoMenu()
    {
        GUIHandler.TransitionFromPanelToPanel(CameraPaths.SETTINGSMENU_TO_VIDEOSETTINGS, 0.5f);
        VideoSettingsManager.Activate();
    }

    private void OnSettingsMenu_AudioMenu()
    {
        GUIHandler.TransitionFromPanelToPanel(CameraPaths.SETTINGSMENU_TO_AUDIOSETTINGS, 0.5f);
        AudioSettingsManager.Activate();
    }

    private void OnSettingsMenu_ControlsMenu()
    {
        GUIHandler.TransitionFromPanelToPanel(CameraPaths.SETTINGSMENU_TO_CONTROLSSETTINGS, 0.5f);
    }

    private void OnSettingsMenu_CreditsMenu()
    {
        GUIHandler.TransitionFromPanelToPanel(CameraPaths.SETTINGSMENU_TO_CREDITSSETTINGS, 0.5f);
    }

    private void OnAudioSettings_SettingsMenu()
    {
        GUIHandler.TransitionFromPanelToPanel(CameraPaths.AUDIOSETTINGS_TO_SETTINGSMENU, 0.5f);
    }

    private void OnControlsSettings_SettingsMenu()
    {
        GUIHandler.TransitionFromPanelToPanel(CameraPaths.CONTROLSSETTINGS_TO_SETTINGSMENU, 0.5f);
    }

    private void OnCreditsSettings_SettingsMenu()
    {
        GUIHandler.TransitionFromPanelToPanel(CameraPaths.CREDITSSETTINGS_TO_SETTINGSMENU, 0.5f);
    }

    /// <summary>
    /// Gives the super-ending reward: records the recipe postcard as received, shows it in the
    /// reward panel with music muted, and clears DialogManager's pending-postcard state.
    /// </summary>
    private void OnPostcardReceived()
    {
        // The postcard is saved as received before it is shown, so it already appears if the
        // player opens the collection from the pause menu.
        DataManager.AddReceivedPostcard(_recipePostcard.Id);

        GUIHandler.GetPostcardPanel.SetDestination(GetPostcardPanel.Destinations.GET_POSTCARD);
        GUIHandler.GetPostcardPanel.SetPostcard(
            _recipePostcard.Prefab,
            _recipePostcard.Name,
            _recipePostcard.PivotOffset,
            true,
            _recipePostcard.WithLight);
        GUIHandler.GetPostcardPanel.Show();

        AudioManager.instance.MuteAllMusic();
        AudioManager.instance.PlaySFX(SFX.POSTCARD_GET);

        // -1 marks that there is no postcard left to give.
        DialogManager.PostcardToGiveId = -1;
        DialogManager.IsGivingPostcard = false;

        GUIHandler.MenuHintPanel.SetHint(
            "{^}/{L}/{+} – rotate | {>} / {A} – close",
            new InputManager.Action[] {
                InputManager.Action.ACCEPT,
                InputManager.Action.MENU_DOWN,
                InputManager.Action.MENU_LEFT,
                InputManager.Action.MENU_RIGHT,
                InputManager.Action.MENU_UP},
            75f);
        GUIHandler.MenuHintPanel.Unlock();
        GUIHandler.MenuHintPanel.Show();
    }

    /// <summary>
    /// Counts _returnToMenuTime seconds (3 s) while Update skips everything else, then hands off to
    /// ReturnToMainMenu once.
    /// </summary>
    private void OnReturnToMenu()
    {
        _returnT += Time.deltaTime / _returnToMenuTime;

        if (_returnT >= 1)
        {
            _returnT = 1;
            _isReturningToMenu = false;

            ReturnToMainMenu();
        }
    }

    /// <summary>
    /// Reuses the credits teardown, which pauses the speedrun timer, releases screenshots, stops
    /// the scene music and loads MainMenu.
    /// </summary>
    private void ReturnToMainMenu()
    {
        EndCredits();
    }
    #endregion // Menu Functions

    #region Cutscene
    /// <summary>
    /// Both characters start walking at speed 1 and the ground begins to turn, since
    /// _areCharsMoving drives UpdateEnvironment.
    /// </summary>
    private void StartFinalCutscene()
    {
        GUIHandler.BackgroundPanel.Show();

        _areCharsMoving = true;
        _child.StartMoving(1);
        _grandma.StartMoving(1);

        _isFinalCutscene = true;
    }

    /// <summary>
    /// Hands over from the cutscene to the credits. The state flags change together so Update never
    /// runs both machines in one frame.
    /// </summary>
    private void EndFinalCutscene()
    {
        GUIHandler.CreditsDialogPanel.Hide();

        _isFinalCutscene = false;
        StartCredits();
    }

    /// <summary>
    /// Only increments. Each START state calls this once itself, and one more call from a
    /// dialog-end callback moves past its PAUSE state.
    /// </summary>
    private void ContinueFinalCutscene()
    {
        _curFinalCutsceneId++;
    }

    /// <summary>
    /// Runs the receipt step as a chain of dialogs. Each dialog's end callback re-enters this
    /// method until it finally calls ContinueFinalCutscene. The first call picks the first fully
    /// matched receipt, and later calls play the remaining matches behind a RECEIPT_PRE line. After
    /// those come two fallbacks: one eatable product bought 3+ times, then 3+ distinct eatables.
    /// </summary>
    private void OnReceiptDialogStart()
    {
        // After the super-ending receipt dialog no other receipt or fallback plays.
        if (_isSuperEnding)
        {
            ContinueFinalCutscene();
            return;
        }

        // Checked before searching, so it means this is the first call of the chain, not that the
        // match is receipt 0.
        bool _isInitReceipt = (_curReceiptId == 0);

        bool _receiptFound = false;
        // Moves _curReceiptId forward to the next receipt whose ids are all bought. If none match,
        // it stops at _receipts.Length, which selects the first fallback below.
        while (!_receiptFound && _curReceiptId < _receipts.Length)
        {
            int curP_Count = 0;
            for (int p = 0; p < _receipts[_curReceiptId].ProductIds.Length; p++)
            {
                if (InventoryManager.BoughtProductsIds.Contains(_receipts[_curReceiptId].ProductIds[p]))
                    curP_Count++;
            }

            // Full match only: for the 7-id receipt at index 0, all 7 ids must be in the bought
            // list.
            if (curP_Count == _receipts[_curReceiptId].ProductIds.Length)
                _receiptFound = true;

            if (!_receiptFound)
                _curReceiptId++;
        }

        if (_receiptFound)
        {
            _curReceiptsCount++;

            // First receipt
            if (_isInitReceipt)
            {
                // A first match at index 0 starts the super ending. _curReceiptId stays 0, and the
                // next call returns early through the _isSuperEnding check.
                if (_curReceiptId == 0)
                {
                    _isSuperEnding = true;
                    StartDialog(_grandmaId, _receipts[_curReceiptId].DialogType, OnReceiptDialogStart);
                }
                else
                {
                    // Incremented after StartDialog because the callback only runs when the dialog
                    // ends, and the next search must start after this receipt.
                    StartDialog(_grandmaId, _receipts[_curReceiptId].DialogType, OnReceiptDialogStart);
                    _curReceiptId++;
                }
            }
            // Receipt
            else
            {
                // Later matches first play a RECEIPT_PRE line. OnReceiptDialogContinue then plays
                // the receipt itself and moves past it.
                StartDialog(_grandmaId, DialogTypes.FINAL_GRANDMA_RECEIPT_PRE, OnReceiptDialogContinue);
            }
        }
        else
        {
            // Just one product
            if (_curReceiptId == _receipts.Length)
            {
                // Marks the first fallback as tried, so the next call skips it whether or not a
                // product qualifies.
                _curReceiptId++;

                int productIndex = -1;
                // Picks the first list entry whose product was bought at least 3 times and is
                // eatable. Counts are looked up by product id.
                for (int p = 0; p < InventoryManager.BoughtProductsIds.Count; p++)
                {
                    if (InventoryManager.BoughtProductsIdsCounts[InventoryManager.BoughtProductsIds[p]] >= 3 &&
                        ProductsManager.CheckEatable(InventoryManager.BoughtProductsIds[p]))
                    {
                        // productIndex is an index into BoughtProductsIds, not a product id; the name
                        // lookups below index back through the list.
                        productIndex = p;
                        break;
                    }
                }

                // On no match, _curReceiptId is now _receipts.Length + 1, so the eatables fallback
                // below is tried in this same call.
                if (productIndex >= 0)
                {
                    _receiptFound = true;

                    // Fills the product name placeholders in each line of a randomly picked
                    // MANYRECIPE dialog, in plural and singular forms, before it is played.
                    Dialog dialog = DialogManager.GetDialog_Random(_grandmaId, (int)DialogTypes.FINAL_GRANDMA_MANYRECIPE);
                    string line;
                    for (int l = 0; l < dialog.lines.Count; l++)
                    {
                        line = dialog.lines[l].text;
                        DialogManager.FormatLine(ref line, "product", ProductsManager.GetProductName(InventoryManager.BoughtProductsIds[productIndex]));
                        DialogManager.FormatLine(ref line, "product_sgl", ProductsManager.GetProductName_Singular(InventoryManager.BoughtProductsIds[productIndex]));
                        dialog.lines[l].text = line;
                    }
                    
                    StartDialog(_grandmaId, dialog, OnReceiptDialogStart);
                    return;
                }
            }
            // Just eatables
            if (_curReceiptId == _receipts.Length + 1)
            {
                // Marks the second fallback as tried. Afterwards neither fallback condition can
                // match again.
                _curReceiptId++;

                // Needs at least three distinct eatable products, because indices 0, 1 and 2 are
                // read below.
                if (InventoryManager.BoughtProductsUniqueEatableIds.Count >= 3)
                {
                    _receiptFound = true;

                    Dialog dialog = DialogManager.GetDialog_Random(_grandmaId, (int)DialogTypes.FINAL_GRANDMA_RANDOMRECIPE);
                    string line;
                    for (int l = 0; l < dialog.lines.Count; l++)
                    {
                        line = dialog.lines[l].text;
                        DialogManager.FormatLine(ref line, "product", ProductsManager.GetProductName(InventoryManager.BoughtProductsUniqueEatableIds[0]));
                        DialogManager.FormatLine(ref line, "product_2", ProductsManager.GetProductName(InventoryManager.BoughtProductsUniqueEatableIds[1]));
                        DialogManager.FormatLine(ref line, "product_3", ProductsManager.GetProductName(InventoryManager.BoughtProductsUniqueEatableIds[2]));
                        dialog.lines[l].text = line;
                    }

                    StartDialog(_grandmaId, dialog, OnReceiptDialogStart);
                    return;
                }
            }
            
            // Reached when nothing applies. On the chain's first call this increment and the one
            // in START_DIALOG_GRANDMA_RECEIPT together step past PAUSE_DIALOG_GRANDMA_RECEIPT.
            if (!_receiptFound)
                ContinueFinalCutscene();
        }
    }

    /// <summary>
    /// End callback of a RECEIPT_PRE line: plays the receipt found by the last search, then moves
    /// the cursor past it before the chain resumes.
    /// </summary>
    private void OnReceiptDialogContinue()
    {
        StartDialog(_grandmaId, _receipts[_curReceiptId].DialogType, OnReceiptDialogStart);
        _curReceiptId++;
    }

    /// <summary>
    /// Builds the list of postcard dialogs in the order the postcards appear in
    /// DataManager.ReceivedPostcardsIds.
    /// </summary>
    private void InitCollectionDialog()
    {
        _curCollectionDialogIds = new List<DialogTypes>();

        print("RECEIVED POSTCARDS COUNT: " + DataManager.ReceivedPostcardsIds.Count);
        for (int i = 0; i < DataManager.ReceivedPostcardsIds.Count; i++)
        {
            _curCollectionDialogIds.Add(_collectionIds[DataManager.ReceivedPostcardsIds[i]]);
        }

        _curCollectionDialogId = 0;
    }
    /// <summary>
    /// Chains itself as the end callback to play one dialog per received postcard. Then it plays
    /// one verdict line, or none, and advances the cutscene.
    /// </summary>
    private void OnCollectionDialogStart()
    {
        if (_curCollectionDialogId < _curCollectionDialogIds.Count)
        {
            StartDialog(_grandmaId, _curCollectionDialogIds[_curCollectionDialogId], OnCollectionDialogStart);
            _curCollectionDialogId++;
        }
        else
        {
            // NONE plays for zero or one postcard, or for exactly two when one is the neighbour
            // postcard (id 19). Otherwise WARNING plays only if more than one area was visited. If
            // neither applies, the cutscene moves on at once, and with the caller's own increment
            // this steps past the PAUSE state.
            if (_curCollectionDialogIds.Count <= 1 ||
                (_curCollectionDialogIds.Count == 2 && DataManager.CheckIfPostcardReceived_Current(_neighbourPostcardId)))
                StartDialog(_grandmaId, DialogTypes.FINAL_GRANDMA_COLLECTION_NONE, ContinueFinalCutscene);
            else if (DataManager.GetVisitedAreasCount() > 1)
                StartDialog(_grandmaId, DialogTypes.FINAL_GRANDMA_COLLECTION_WARNING, ContinueFinalCutscene);
            else
                ContinueFinalCutscene();
        }
    }

    /// <summary>
    /// Called every unpaused frame while the cutscene is active. PAUSE and WAIT states do nothing
    /// and wait for a callback, while wait states call DelayAction on each frame until it fires.
    /// </summary>
    private void OnFinalCutscene()
    {
        switch ((FinalCutscene)_curFinalCutsceneId)
        {
            // DelayAction has to be called every frame to add up time; after 2 s it advances to
            // FADE_IN.
            case FinalCutscene.LOAD_WAIT:
                DelayAction(2, ContinueFinalCutscene);
                break;

            case FinalCutscene.FADE_IN:
                GUIHandler.BackgroundPanel.FadeIn(3);

                AudioManager.instance.ActivateMusic(MUSIC.FINAL_SCENE);
                AudioManager.instance.PlayMusic(MUSIC.FINAL_SCENE, 0);

                ContinueFinalCutscene();
                break;

            case FinalCutscene.FADE_IN_WAIT:
                DelayAction(4, ContinueFinalCutscene);
                break;

            // The dialog panel and portrait are shown once here and stay up until
            // END_DIALOG_GRANDMA hides the portrait.
            case FinalCutscene.START_DIALOG_GRANDMA_INTRO:
                GUIHandler.CreditsDialogPanel.Show();
                GUIHandler.CreditsDialogPanel.ShowPortrait();

                StartDialog(_grandmaId, DialogTypes.FINAL_GRANDMA_INTRO, ContinueFinalCutscene);
                // Moves to the PAUSE state right away; the intro's end callback then moves on to
                // the collection step.
                ContinueFinalCutscene();
                break;

            case FinalCutscene.PAUSE_DIALOG_GRANDMA_INTRO:
                // Dialog is in progress
                break;

            case FinalCutscene.START_DIALOG_GRANDMA_COLLECTION:
                InitCollectionDialog();
                // OnCollectionDialogStart chains itself as the end callback and walks the postcard
                // list. Only its last step (a NONE or WARNING dialog, or neither) advances the state.
                OnCollectionDialogStart();
                ContinueFinalCutscene();
                break;

            case FinalCutscene.PAUSE_DIALOG_GRANDMA_COLLECTION:
                // Dialog is in progress
                break;

            case FinalCutscene.START_DIALOG_GRANDMA_PRODUCTS_INTRO:
                StartDialog(_grandmaId, DialogTypes.FINAL_GRANDMA_PRODUCTS_INTRO, ContinueFinalCutscene);
                ContinueFinalCutscene();
                break;

            case FinalCutscene.PAUSE_DIALOG_GRANDMA_PRODUCTS_INTRO:
                // Dialog is in progress
                break;

            // Jumping straight to QUANTITY skips the MUCHMONEY PAUSE state. Without the jump, the
            // PAUSE state would wait for a callback that never comes.
            case FinalCutscene.START_DIALOG_GRANDMA_MUCHMONEY:
                if (InventoryManager.BoughtProductsPrice > _boughtProductsNormalLimit)
                {
                    StartDialog(_grandmaId, DialogTypes.FINAL_GRANDMA_MUCHMONEY, ContinueFinalCutscene);
                    ContinueFinalCutscene();
                }
                else
                    _curFinalCutsceneId = (int)FinalCutscene.START_DIALOG_GRANDMA_QUANTITY;
                break;

            case FinalCutscene.PAUSE_DIALOG_GRANDMA_MUCHMONEY:
                // Dialog is in progress
                break;

            case FinalCutscene.START_DIALOG_GRANDMA_QUANTITY:
                // The 60 s day-to-night fade starts here and runs alongside the remaining dialogs.
                _isChangingSky = true;

                // Uses the list length, so duplicate entries count: 1 entry gives ONEPRODUCT, 2–3
                // give FEWPRODUCTS, and 4 or more give MANYPRODUCTS.
                if (InventoryManager.BoughtProductsIds.Count == 1)
                    StartDialog(_grandmaId, DialogTypes.FINAL_GRANDMA_ONEPRODUCT, ContinueFinalCutscene);
                else if (InventoryManager.BoughtProductsIds.Count < 4)
                    StartDialog(_grandmaId, DialogTypes.FINAL_GRANDMA_FEWPRODUCTS, ContinueFinalCutscene);
                else
                    StartDialog(_grandmaId, DialogTypes.FINAL_GRANDMA_MANYPRODUCTS, ContinueFinalCutscene);
                ContinueFinalCutscene();
                break;

            case FinalCutscene.PAUSE_DIALOG_GRANDMA_QUANTITY:
                // Dialog is in progress
                break;

            // Ids below ProductsManager.EatableProductIdsBorder count as food. The resulting
            // _hasFood also picks the GOOD or BAD outro later.
            case FinalCutscene.START_DIALOG_GRANDMA_ISFOOD:
                int foodCount = 0;
                for (int i = 0; i < InventoryManager.BoughtProductsIds.Count; i++)
                {
                    // is Food
                    if (InventoryManager.BoughtProductsIds[i] < ProductsManager.EatableProductIdsBorder)
                        foodCount++;
                }
                if (foodCount == 0)
                    _hasFood = false;
                else
                    _hasFood = true;

                // Zero food gives NOFOOD, all entries food gives ALLFOOD, and anything in between
                // gives MIXEDFOOD.
                if (!_hasFood)
                    StartDialog(_grandmaId, DialogTypes.FINAL_GRANDMA_NOFOOD, ContinueFinalCutscene);
                else if (foodCount == InventoryManager.BoughtProductsIds.Count)
                    StartDialog(_grandmaId, DialogTypes.FINAL_GRANDMA_ALLFOOD, ContinueFinalCutscene);
                else
                    StartDialog(_grandmaId, DialogTypes.FINAL_GRANDMA_MIXEDFOOD, ContinueFinalCutscene);
                ContinueFinalCutscene();
                break;

            case FinalCutscene.PAUSE_DIALOG_GRANDMA_ISFOOD:
                break;

            // Looks for the first bought product with a count of at least 4. If none, it jumps to
            // RECEIPT and skips the PAUSE state.
            case FinalCutscene.START_DIALOG_GRANDMA_MANYOFONE:
                int productIndex = -1;
                for (int p = 0; p < InventoryManager.BoughtProductsIds.Count; p++)
                {
                    if (InventoryManager.BoughtProductsIdsCounts[InventoryManager.BoughtProductsIds[p]] >= 4)
                    {
                        productIndex = p;
                        break;
                    }
                }

                if (productIndex >= 0)
                {
                    Dialog dialog = DialogManager.GetDialog_Random(_grandmaId, (int)DialogTypes.FINAL_GRANDMA_MANYOFONE);
                    string line;
                    for (int l = 0; l < dialog.lines.Count; l++)
                    {
                        line = dialog.lines[l].text;
                        DialogManager.FormatLine(ref line, "product", ProductsManager.GetProductName(InventoryManager.BoughtProductsIds[productIndex]));
                        dialog.lines[l].text = line;
                    }

                    StartDialog(_grandmaId, dialog, ContinueFinalCutscene);
                    ContinueFinalCutscene();
                }
                else
                    _curFinalCutsceneId = (int)FinalCutscene.START_DIALOG_GRANDMA_RECEIPT;
                break;

            case FinalCutscene.PAUSE_DIALOG_GRANDMA_MANYOFONE:
                break;

            // Resets the receipt cursor and counter so the chain in OnReceiptDialogStart starts
            // from the first receipt.
            case FinalCutscene.START_DIALOG_GRANDMA_RECEIPT:
                _curReceiptId = 0;
                _curReceiptsCount = 0;

                DialogManager.RandomizeDialog(_grandmaId, (int)DialogTypes.FINAL_GRANDMA_RECEIPT_PRE);
                OnReceiptDialogStart();
                ContinueFinalCutscene();
                break;

            case FinalCutscene.PAUSE_DIALOG_GRANDMA_RECEIPT:
                // Dialog is in progress
                break;

            // In the super ending the characters stop walking before the outro, and the ground and
            // fast clouds stop with them. The other outros keep them walking.
            case FinalCutscene.START_DIALOG_GRANDMA_OUTRO:
                if (_isSuperEnding)
                {
                    _child.StopMoving();
                    _grandma.StopMoving();
                    _areCharsMoving = false;

                    StartDialog(_grandmaId, DialogTypes.FINAL_GRANDMA_OUTRO_SUPER, ContinueFinalCutscene);
                }
                else
                {
                    if (_hasFood)
                        StartDialog(_grandmaId, DialogTypes.FINAL_GRANDMA_OUTRO_GOOD, ContinueFinalCutscene);
                    else
                        StartDialog(_grandmaId, DialogTypes.FINAL_GRANDMA_OUTRO_BAD, ContinueFinalCutscene);
                }
                ContinueFinalCutscene();
                break;

            case FinalCutscene.PAUSE_DIALOG_GRANDMA_OUTRO:
                // Dialog is in progress
                break;

            // Super ending: starts the 0.5 s turn. Other endings: pauses a running speedrun timer
            // here, because they skip the postcard step where the super ending pauses it.
            case FinalCutscene.END_DIALOG_GRANDMA:
                GUIHandler.CreditsDialogPanel.HidePortrait();
                AudioManager.instance.PlaySFX(SFX.DIALOG_END);

                if (_isSuperEnding)
                    _isTurning = true;
                else if (SpeedrunManager.instance != null && SpeedrunManager.instance.IsActivated && !SpeedrunManager.instance.IsPaused)
                    SpeedrunManager.instance.PauseTimer();

                ContinueFinalCutscene();
                break;

            // The super wait equals _superEndTurnTime, so the walk starts once the turn has
            // finished.
            case FinalCutscene.TURN_CHARS_WAIT:
                if (_isSuperEnding)
                    DelayAction(_superEndTurnTime, ContinueFinalCutscene);
                else
                    ContinueFinalCutscene();
                break;

            // The super walk restarts the walk cycles at 0.7 speed and moves the joint along the
            // super path over _creditTime (5 s). Other endings only move on.
            case FinalCutscene.WALK_CHARS:
                if (_isSuperEnding)
                {
                    _child.StartMoving(0.7f);
                    _grandma.StartMoving(0.7f);

                    _curCharsPath = _charsSuperEndPath;
                    _isWalkingPath = true;
                }

                ContinueFinalCutscene();
                break;

            // The 7 s super wait covers the 5 s walk plus 2 s; other endings just pause for 3 s.
            case FinalCutscene.WALK_CHARS_WAIT:
                if (_isSuperEnding)
                    DelayAction(7, ContinueFinalCutscene);
                else
                    DelayAction(3, ContinueFinalCutscene);
                break;

            // Other endings jump straight to END_CUTSCENE and skip the postcard and its waits.
            case FinalCutscene.GIVE_POSTCARD:
                if (_isSuperEnding)
                {
                    OnPostcardReceived();
                    ContinueFinalCutscene();

                    if (SpeedrunManager.instance != null && SpeedrunManager.instance.IsActivated && !SpeedrunManager.instance.IsPaused)
                        SpeedrunManager.instance.PauseTimer();
                }
                else
                    _curFinalCutsceneId = (int)FinalCutscene.END_CUTSCENE;
                break;

            // Left only by OnGetPostcardPanel_Close when the player closes the reward panel.
            case FinalCutscene.GIVE_POSTCARD_WAIT:
                // Wait until postcard is given
                break;

            // A 2 s pause after the panel closes, before the credits start.
            case FinalCutscene.GIVE_POSTCARD_WAITWAIT:
                DelayAction(2, ContinueFinalCutscene);
                break;

            case FinalCutscene.END_CUTSCENE:
                EndFinalCutscene();
                break;
        }
    }

    /// <summary>
    /// Slices one screenshot per credits card into 8 sprites, then starts the credits machine at
    /// SET_CREDITS with _creditsT at 1, so the first card is set on the next unpaused frame.
    /// </summary>
    private void StartCredits()
    {
        GUIHandler.CreditsPanel.Show();

        #region Set Images
        // One image set per credits string, so ScreenshotManager must supply at least
        // _credits.Length screenshots.
        _creditsImages = new Sprite[_credits.Length][];

        ScreenshotManager.instance.PrepareScreenshotsForCredits();

        {
            Texture2D screenshot;
            int id;

            int screenshotHeight = ScreenshotManager.instance.GetScreenshotHeight();
            int screenshotWidth = ScreenshotManager.instance.GetScreenshotWidth();

            for (int i = 0; i < _creditsImages.Length; i++)
            {
                screenshot = ScreenshotManager.instance.GetScreenshot(i);

                id = 0;
                // Tiles form a 4-column by 2-row grid of screenshotWidth by screenshotHeight
                // pixels. Sprite rects are measured from the texture's bottom-left, so entries 0–3
                // are the bottom row, left to right, and 4–7 the top row.
                _creditsImages[i] = new Sprite[8];
                for (int j = 0; j < 2; j++)
                {
                    for (int k = 0; k < 4; k++)
                    {
                        // For k = 2, j = 1 with 320×180 tiles, the rect starts at (640, 180); the
                        // pivot is the tile centre.
                        _creditsImages[i][id] = Sprite.Create(
                            screenshot,
                            new Rect(
                                screenshotWidth * k,
                                screenshotHeight * j,
                                screenshotWidth,
                                screenshotHeight),
                            Vector2.one * 0.5f);

                        id++;
                    }
                }
            }
        }
        #endregion // Set Images

        // Starting at 1 makes the first OnCredits call fire SET_CREDITS without waiting.
        _creditsT = 1;
        _curCreditsId = 0;
        _curCreditsState = CreditsState.SET_CREDITS;

        _isCredits = true;
    }

    /// <summary>
    /// Final teardown: hides the end panel, pauses a running speedrun timer, releases the
    /// screenshots, stops the scene music and loads MainMenu. It is reached from END_CREDITS or
    /// from the pause menu's Main Menu path.
    /// </summary>
    private void EndCredits()
    {
        GUIHandler.FinalPanel.Hide();

        if (SpeedrunManager.instance != null && SpeedrunManager.instance.IsActivated && !SpeedrunManager.instance.IsPaused)
            SpeedrunManager.instance.PauseTimer();

        ScreenshotManager.instance.Destroy();
        AudioManager.instance.DeactivateMusic(MUSIC.FINAL_SCENE);

        // The flag is cleared after LoadScene is requested; the scene actually switches later, so
        // this object still exists for the rest of the frame.
        SceneManager.LoadScene("MainMenu");

        _isCredits = false;
    }

    private void ContinueCredits()
    {
        _curCreditsId++;
    }

    /// <summary>
    /// Adds frame time scaled by _creditsTime. When a step is due, the timer is zeroed first, so
    /// the handler can set it to 1 to chain the next step on the next frame.
    /// </summary>
    private void OnCredits()
    {
        _creditsT += Time.deltaTime / _creditsTime;

        if (_creditsT >= 1)
        {
            _creditsT = 0;
            OnCreditsState();
        }
    }

    /// <summary>
    /// Runs the handler for the current step. Each handler sets the next state and the delay before
    /// it.
    /// </summary>
    private void OnCreditsState()
    {
        switch (_curCreditsState)
        {
            case CreditsState.SET_CREDITS:
                OnSetCredits();
                break;

            case CreditsState.SHOW_IMAGE:
                OnShowImage();
                break;

            case CreditsState.SHOW_TEXT:
                OnShowText();
                break;

            case CreditsState.HIDE_IMAGE:
                OnHideImage();
                break;

            case CreditsState.HIDE_TEXT:
                OnHideText();
                break;

            case CreditsState.WALK_CHARS_OUT:
                OnWalkCharsOut();
                break;

            case CreditsState.FADE_OUT:
                OnFadeOut();
                break;

            case CreditsState.SHOW_END_IMAGE:
                OnShowEndImage();
                break;

            case CreditsState.HIDE_END_IMAGE:
                OnHideEndImage();
                break;

            case CreditsState.END_CREDITS:
                EndCredits();
                break;
        }
    }

    /// <summary>
    /// Loads the next card's text and images and runs SHOW_IMAGE on the next frame. After the last
    /// card it moves to WALK_CHARS_OUT after 1 s.
    /// </summary>
    private void OnSetCredits()
    {
        if (_curCreditsId >= _credits.Length)
        {
            _curCreditsState = CreditsState.WALK_CHARS_OUT;
            _creditsT = 0;
            _creditsTime = 1;

            return;
        }

        // _curCreditsId is increased only after both lookups, so card i uses _credits[i] and
        // _creditsImages[i].
        GUIHandler.CreditsPanel.SetText(_credits[_curCreditsId]);
        GUIHandler.CreditsPanel.SetImage(_creditsImages[_curCreditsId]);

        _curCreditsState = CreditsState.SHOW_IMAGE;
        _creditsT = 1;
        _creditsTime = 1;

        _curCreditsId++;
    }

    /// <summary>
    /// Each card's cycle: image shown now, text after 1.5 s, image hidden 3 s later, text hidden 1
    /// s after that, next card 1.5 s later, about 7 s per card.
    /// </summary>
    private void OnShowImage()
    {
        GUIHandler.CreditsPanel.ShowImage(1);

        _curCreditsState = CreditsState.SHOW_TEXT;
        _creditsT = 0;
        _creditsTime = 1.5f;
    }

    private void OnShowText()
    {
        GUIHandler.CreditsPanel.ShowText(1);

        _curCreditsState = CreditsState.HIDE_IMAGE;
        _creditsT = 0;
        // With _creditTime at 5 this is 3 s of image and text on screen together.
        _creditsTime = _creditTime - 2;
    }

    private void OnHideImage()
    {
        GUIHandler.CreditsPanel.HideImage(1);

        _curCreditsState = CreditsState.HIDE_TEXT;
        _creditsT = 0;
        _creditsTime = 1;
    }

    private void OnHideText()
    {
        GUIHandler.CreditsPanel.HideText(1);

        _curCreditsState = CreditsState.SET_CREDITS;
        _creditsT = 0;
        _creditsTime = 1.5f;
    }

    /// <summary>
    /// Other endings walk the ordinary path now (5 s) and fade after 4 s. The super ending has
    /// already walked, so it fades on the next frame.
    /// </summary>
    private void OnWalkCharsOut()
    {
        if (!_isSuperEnding)
        {
            _curCharsPath = _charsOrdinaryPath;
            _isWalkingPath = true;

            _curCreditsState = CreditsState.FADE_OUT;
            _creditsT = 0;
            _creditsTime = 4;
        }
        else
        {
            _curCreditsState = CreditsState.FADE_OUT;
            _creditsT = 1;
            _creditsTime = 1;
        }
    }

    /// <summary>
    /// Hides the credits and fades the background over 3 s. The end image appears 4 s later, after
    /// the fade has finished.
    /// </summary>
    private void OnFadeOut()
    {
        GUIHandler.CreditsPanel.Hide();
        GUIHandler.BackgroundPanel.FadeOut(3);

        _curCreditsState = CreditsState.SHOW_END_IMAGE;
        _creditsT = 0;
        _creditsTime = 4;
    }

    /// <summary>
    /// Shows the final panel's text with a 2 s transition and keeps it for 10 s.
    /// </summary>
    private void OnShowEndImage()
    {
        GUIHandler.FinalPanel.Show();
        GUIHandler.FinalPanel.ShowText(2);

        _curCreditsState = CreditsState.HIDE_END_IMAGE;
        _creditsT = 0;
        _creditsTime = 10;
    }

    /// <summary>
    /// Fades the text and music over 2 s each, then ends the credits 4 s later.
    /// </summary>
    private void OnHideEndImage()
    {
        GUIHandler.FinalPanel.HideText(2);
        AudioManager.instance.StopMusic(MUSIC.FINAL_SCENE, 2);

        _curCreditsState = CreditsState.END_CREDITS;
        _creditsT = 0;
        _creditsTime = 4;
    }
    #endregion // Cutscene

    #region Utilities
    /// <summary>
    /// Frame-based timer: each call adds deltaTime / time, so it fires after about time seconds of
    /// continuous calls. It then resets the shared _waitT for the next wait.
    /// </summary>
    private void DelayAction(float time, System.Action onContinue)
    {
        _waitT += Time.deltaTime / time;

        if (_waitT >= 1)
        {
            _waitT = 0;
            onContinue();
        }
    }
    #endregion // Utilities

    #region Static Constructor
    /// <summary>
    /// Fills the static tables once per app domain, before first use of the class, so every scene
    /// load shares the same arrays.
    /// </summary>
    static CreditsManager()
    {
        // Each entry is one card; "\n" breaks lines inside the card's text.
        _credits = new string[]
        {
            "co-open\nby milavia",

            "Graphics, Game Design, Writing, Editing:\n\npixelmoth",
            "Programming, Game Design, SFX, Co-Writing:\n\nBrindle",
            "Music:\n\nTomas Venner",

            "Phone Conversations:\n\nquillfern, Maren, blue_lanterns, Ora Lindqvist, tenpaperboats, Pascal Ormand, jt_waves, Tomas Venner, Leopold, Morning Fog, Anton Berezin, pixelmoth, Brindle",
            "Trailer Footage:\n\nLeopold, Pascal Ormand",

            "Test Playing:\n\nquillfern, Maren, blue_lanterns, Ora Lindqvist, tenpaperboats, Pascal Ormand, felix marchant",
            "Test Playing:\n\njt_waves, Tomas Venner, Leopold, Morning Fog, Étienne Morvan - Kerbrat, nilo, Anton Berezin",

            "Special Thanks:\n\nA MAZE. / Berlin Festival,\nHumble Bundle,\nKO_OP, Wholesome Games"
        };

        // Keys are postcard ids and must cover every postcard the player can receive, as
        // InitCollectionDialog requires.
        _collectionIds = new Dictionary<int, DialogTypes>()
        {
            {  4, DialogTypes.FINAL_GRANDMA_COLLECTION_GRANDMA      },
            {  5, DialogTypes.FINAL_GRANDMA_COLLECTION_CASHIER      },
            {  6, DialogTypes.FINAL_GRANDMA_COLLECTION_MURALIST     },
            {  8, DialogTypes.FINAL_GRANDMA_COLLECTION_EX           },
            {  9, DialogTypes.FINAL_GRANDMA_COLLECTION_PARKKIDS     },
            { 11, DialogTypes.FINAL_GRANDMA_COLLECTION_CROW         },
            { 12, DialogTypes.FINAL_GRANDMA_COLLECTION_PAINTER      },
            { 13, DialogTypes.FINAL_GRANDMA_COLLECTION_SNOWSKATER   },
            { 16, DialogTypes.FINAL_GRANDMA_COLLECTION_SCULPTOR     },
            { 17, DialogTypes.FINAL_GRANDMA_COLLECTION_LABYRINTHERS },
            {_neighbourPostcardId, DialogTypes.FINAL_GRANDMA_COLLECTION_NEIGHBOUR },
            { 20, DialogTypes.FINAL_GRANDMA_COLLECTION_VENTCREATURE },
            { 98, DialogTypes.FINAL_GRANDMA_COLLECTION_MAZE         },
            { 99, DialogTypes.FINAL_GRANDMA_COLLECTION_GFS          },
            {100, DialogTypes.FINAL_GRANDMA_COLLECTION_GEM          }
        };

        // Matched in order by OnReceiptDialogStart. Index 0 gives the super ending when matched
        // first, and the other two give ordinary receipt dialogs.
        _receipts = new Receipt[]
        {
            new Receipt(
                DialogTypes.FINAL_GRANDMA_VINEGRET,
                new int[]
                {
                #region 2.3.21.305.311.312.705
                2,
                3,
                21,
                305,
                311,
                312,
                705
                #endregion
                }),
                
            new Receipt(
                DialogTypes.FINAL_GRANDMA_BANANASALAD,
                new int[]
                {
                0
                }),
                
            new Receipt(
                DialogTypes.FINAL_GRANDMA_4CHEESESPIZZA,
                new int[]
                {
                101,
                101,
                101,
                105
                })
        };
    }
    #endregion // Static Constructor
}
