/*
 * Runs the store area: loads shelf products a few at a time while the area loads, colours price
 * tags by discount state, and plays three step-driven cutscenes (full intro, short intro and
 * checkout outro) from OnUpdate. Each cutscene keeps an integer step index cast to its enum, and
 * each frame performs the current step: action steps act and then increment the index, *_WAIT
 * steps advance through DelayAction's shared timer, and dialog pause steps do nothing until the
 * dialog's end callback increments the index. The outro begins when the checkout trigger event
 * fires. It scans inventory slots one dialog at a time, bags the scanned items, plays the grandma
 * exchange and hands the collected items to the credits. The game-event listeners added in Init
 * are removed in OnUnload.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

public class StoreArea : AreaManager
{
    /// <summary>
    /// Step order is the execution order because steps advance by incrementing an int, so inserting
    /// or reordering a value shifts every later step. DIALOG_WAIT and DIALOG_2_WAIT have no body;
    /// they end only when the dialog's end callback increments the index.
    /// </summary>
    private enum IntroCutscene
    {
        DOOR_SOUND,
        DOOR_SOUND_WAIT,
        FADE_IN,
        FADE_IN_WAIT,
        LOOK_AT_GRANDMA,
        LOOK_AT_GRANDMA_WAIT,
        START_DIALOG,
        DIALOG_WAIT,
        GIVE_POSTCARD,
        START_DIALOG_2,
        DIALOG_2_WAIT,
        END_DIALOG,
        END_DIALOG_WAIT,
        LOOK_AT_STORE,
        LOOK_AT_STORE_WAIT,
        STORE_BELL,
        STORE_BELL_WAIT,
        END_INTRO
    }

    /// <summary>
    /// PAUSE_* steps idle until a dialog end callback advances them. START_DIALOG_CASHIER_ADDPRICE
    /// can jump straight to START_DIALOG_CASHIER_BYE, skipping its own pause step.
    /// </summary>
    private enum OutroCutscene
    {
        LOOK_AT_CASHIER,
        LOOK_AT_CASHIER_WAIT,
        START_DIALOG_CASHIER_GREETINGS,
        PAUSE_DIALOG_CASHIER_GREETINGS,
        START_DIALOG_CASHIER_PRODUCT,
        PAUSE_DIALOG_CASHIER_PRODUCT,
        START_DIALOG_CASHIER_BAG,
        PAUSE_DIALOG_CASHIER_BAG,
        SHOW_BAG,
        SHOW_BAG_WAIT,
        PULL_PRODUCTS,
        PULL_PRODUCTS_WAIT,
        HIDE_BAG,
        HIDE_BAG_WAIT,
        START_DIALOG_CASHIER_PRICE,
        PAUSE_DIALOG_CASHIER_PRICE,
        START_DIALOG_CASHIER_ADDPRICE,
        PAUSE_DIALOG_CASHIER_ADDPRICE,
        START_DIALOG_CASHIER_BYE,
        PAUSE_DIALOG_CASHIER_BYE,
        GRANDMA_ENTER,
        GRANDMA_ENTER_WAIT,
        LOOK_AT_GRANDMA,
        LOOK_AT_GRANDMA_WAIT,
        GO_TO_GRANDMA,
        GO_TO_GRANDMA_WAIT,
        START_DIALOG_GRANDMA,
        PAUSE_DIALOG_GRANDMA,
        LOOK_AT_TARAS,
        LOOK_AT_TARAS_WAIT,
        START_DIALOG_CASHIER_GRANDMA_BYE,
        PAUSE_DIALOG_CASHIER_GRANDMA_BYE,
        LOOK_FROM_TARAS,
        LOOK_FROM_TARAS_WAIT,
        TURN_GRANDMA,
        TURN_GRANDMA_WAIT,
        GRANDMA_GO_TO_EXIT,
        GRANDMA_GO_TO_EXIT_WAIT,
        GO_TO_EXIT,
        GO_TO_EXIT_WAIT,
        END_OUTRO,
        END_OUTRO_WAIT
    }

    /// <summary>
    /// A reduced intro that places the player at the end of the intro path and fades in, with no
    /// bell, walk or dialog.
    /// </summary>
    private enum ShortIntroCutscene
    {
        FADE_IN,
        FADE_IN_WAIT,
        END_INTRO
    }

    // const
    private const int _grandmaPostcardId = 4;

    /// <summary>
    /// Placeholder name that DialogManager.FormatLine replaces with the scanned product's singular
    /// name in the cashier's line.
    /// </summary>
    private const string _outroProductTag = "product";

    // inspector
    [Space(10)]
    [Header("Store Area")]
    [Space(10)]
    [SerializeField] private ProductPlace[] _productPlaces;
    /// <summary>
    /// For each place, PriceTags is indexed in parallel with ProductIds.PriceTagsProductsIds.
    /// </summary>
    [SerializeField] private PriceTagPlace[] _priceTagPlaces;
    [SerializeField] private GameObject _priceTag_Prefab;
    /// <summary>
    /// Destroyed on every LoadObjects call.
    /// </summary>
    [SerializeField] private GameObject[] _cats;
    /// <summary>
    /// Destroyed only on the first load of the area.
    /// </summary>
    [SerializeField] private GameObject _flowerPot;
    [SerializeField] private StoreScreen _storeScreen;

    [Header("Wind")]
    [SerializeField] private Transform _windPoint;

    [Header("Intro")]
    [SerializeField] private int _introCharacterId;
    /// <summary>
    /// Index 0 is walked during the full intro, and its end point and forward direction at 1.0 are
    /// where the short intro places the player.
    /// </summary>
    [SerializeField] private NavPath[] _introNavPaths;
    /// <summary>
    /// Paired by index with _introNavPaths.
    /// </summary>
    [SerializeField] private AnimationCurve[] _introNavPathCurves;

    [Header("Outro")]
    [SerializeField] private int _cashierId;
    [SerializeField] private int _grandmaId;
    [SerializeField] private int _tarasId;
    /// <summary>
    /// Index 0 has its first two control points rewritten at runtime in GO_TO_GRANDMA; index 1 is
    /// the exit walk.
    /// </summary>
    [SerializeField] private NavPath[] _playerOutroNavPaths;
    [SerializeField] private AnimationCurve[] _playerOutroCurves;
    /// <summary>
    /// Index 0 is grandma's entrance and index 1 her exit; the end point of index 1 is also where
    /// she looks before leaving.
    /// </summary>
    [SerializeField] private NavPath[] _grandmaOutroNavPaths;
    [SerializeField] private AnimationCurve[] _grandmaOutroCurves;
    [SerializeField] private GameObject _bag;
    /// <summary>
    /// Scanned items are dropped here, and the product anchor is moved here before bagging.
    /// </summary>
    [SerializeField] private Transform _productDropPoint;
    [SerializeField] private AnimationCurve _outroPullProductCurve;
    /// <summary>
    /// Parent that the bagged items are attached to so they can be moved together.
    /// </summary>
    [SerializeField] private Anchor _outroProductAnchor;
    [SerializeField] private Transform _playerOutroLookPoint;
    /// <summary>
    /// Shown by ActivateCheckoutTrigger and hidden once used or when the outro trigger event
    /// arrives with false.
    /// </summary>
    [SerializeField] private UsableObject _checkoutTrigger;
    [SerializeField] private Transform _outroTarasPoint;

    [Header("Other")]
    [SerializeField] private Material _discountPriceTag_Material;
    [SerializeField] private Material _defPriceTag_Material;

    /// <summary>
    /// True from InitializeObjects until OnLoadProducts has visited every joint.
    /// </summary>
    bool _isLoadingObjects = false;
    string _productPrefabName;
    /// <summary>
    /// Resume cursor for OnLoadProducts across calls: _li is the product place, _lj the joint group
    /// in it and _lk the joint in that group.
    /// </summary>
    int _li;
    int _lj;
    int _lk;

    /// <summary>
    /// Step index, cast to IntroCutscene on each update.
    /// </summary>
    private int _curIntroCutsceneId;
    private bool _isIntroCutscene;

    private int _curOutroCutsceneId;
    private bool _isOutroCutscene;
    /// <summary>
    /// Inventory slot currently being scanned at checkout. It only moves forward and reaches 7 when
    /// scanning is done.
    /// </summary>
    private int _curOutroProductId;

    private int _curShortIntroCutsceneId;
    private bool _isShortIntroCutscene;

    /// <summary>
    /// Seven-slot copy of the inventory filled during scanning. Non-product entries are set back to
    /// null after their dialog, so bagging skips them and the array handed to the credits holds
    /// null there.
    /// </summary>
    private InventoryItem[] _inventoryItems;

    // delay action
    private float _waitT;

    // product
    private int _curObjectId = -1;

    /// <summary>
    /// Registers the checkout listeners and builds the price tags, then marks the area initialized.
    /// </summary>
    public override void Init(GameHandler gameHandler, Action<int> onStartDialog, Action<DialogLine, float, float, bool> onStartTalk, Action<int, bool> onEndTalk, Action<int, GameEventTypes, bool> onStartReact, Action<int, bool> onEndReact)
    {
        base.Init(gameHandler, onStartDialog, onStartTalk, onEndTalk, onStartReact, onEndReact);

        // Only a false state is acted on; see DeactivateCheckoutTrigger.
        GameEventsManager.AddGameEventListener(GameEventTypes.TRIGGER_OUTRO, DeactivateCheckoutTrigger);
        GameEventsManager.AddGameEventListener(GameEventTypes.USED_TRIGGER_CHECKOUT, OnUsed_CheckoutTrigger);

        InitializePriceTags();

        _isInitialized = true;
    }

    /// <summary>
    /// Removes exactly the two handlers Init added, so they stop firing into this area after it
    /// unloads.
    /// </summary>
    public override void OnUnload()
    {
        base.OnUnload();

        GameEventsManager.RemoveGameEventListener(GameEventTypes.TRIGGER_OUTRO, DeactivateCheckoutTrigger);
        GameEventsManager.RemoveGameEventListener(GameEventTypes.USED_TRIGGER_CHECKOUT, OnUsed_CheckoutTrigger);
    }

    /// <summary>
    /// Runs at most one cutscene per frame, with the intro taking priority, then the short intro,
    /// then the outro. Because all three share _waitT, this keeps two delays from advancing it in
    /// the same frame. The store screen updates every frame whatever the cutscene state.
    /// </summary>
    protected override void OnUpdate()
    {
        base.OnUpdate();

        if (_isIntroCutscene)
        {
            OnIntroCutscene();
        }
        else if (_isShortIntroCutscene)
        {
            OnShortIntroCutscene();
        }
        else if (_isOutroCutscene)
        {
            OnOutroCutscene();
        }

        _storeScreen.OnUpdate();
    }

    protected override void LoadArea_NotFirstLoaded()
    {
        base.LoadArea_NotFirstLoaded();
    }

    protected override void LoadArea_FirstLoaded()
    {
        base.LoadArea_FirstLoaded();

        // Grandma stays hidden until the outro's GRANDMA_ENTER step activates her.
        Characters[_characterIds_Dict[_grandmaId]].Deactivate();
        Destroy(_flowerPot);
    }

    public override void OnPlayerEnter()
    {
        base.OnPlayerEnter();

        AudioManager.instance.PlayMusic(MUSIC.STORE_AREA, 0.0f);

        _gameHandler.ShowClouds(true);

        _gameHandler.EnvironmentManager.ActivateWind(_windPoint.position);

        // Shown here only on return visits; EndIntroCutscene also shows the title when an intro
        // finishes.
        if (_isVisited)
        {
            _gameHandler.GUIHandler.LocationTitlePanel.ShowTitle(AreaTitle);
        }

        // Arriving from VENTS_1 mutes that area's music over 3 seconds.
        if (DataManager.LastVisitedAreaId == (int)AreaManager.Areas.VENTS_1)
        {
            AudioManager.instance.MuteMusic(MUSIC.A_VENTS_AREA, 3.0f);
        }
    }

    public override void OnPlayerLeave()
    {
        base.OnPlayerLeave();

        _gameHandler.ShowClouds(false);

        _gameHandler.EnvironmentManager.DeactivateWind();
    }

    /// <summary>
    /// Arms the incremental product loader: cursors start at zero and _isLoading stays set until
    /// OnLoadProducts finishes the last place.
    /// </summary>
    protected override void InitializeObjects()
    {
        base.InitializeObjects();

        _isLoading = true;

        _isLoadingObjects = true;
        _li = 0;
        _lj = 0;
        _lk = 0;
    }

    /// <summary>
    /// Runs on every load, so the cats are removed whether or not this is the first visit.
    /// </summary>
    protected override void LoadObjects()
    {
        base.LoadObjects();

        for (int i = 0; i < _cats.Length; i++)
        {
            Destroy(_cats[i]);
        }
    }

    /// <summary>
    /// While products remain, each OnLoad call continues OnLoadProducts from its saved cursor.
    /// </summary>
    protected override void OnLoad()
    {
        base.OnLoad();

        if (_isLoadingObjects)
        {
            OnLoadProducts();
        }
    }

    public override void OnGamePaused()
    {
        base.OnGamePaused();
    }

    public override void OnGameUnpaused()
    {
        base.OnGameUnpaused();
    }

    /// <summary>
    /// Processes at most 10 joints per call and counts empty joints (id below 0) toward that
    /// budget. The loops omit their initializers so they resume from _li/_lj/_lk. Example with one
    /// place holding groups of 6 and 8 joints: the first call handles all 6 of group 0 plus 4 of
    /// group 1, then returns with _lj=1 and _lk=4. The next call handles the remaining 4 and moves
    /// on.
    /// </summary>
    private void OnLoadProducts()
    {
        int count = 0;
        for (; _li < _productPlaces.Length; _li++)
        {
            for (; _lj < _productPlaces[_li].Joints.Length; _lj++)
            {
                while (_lk < _productPlaces[_li].Joints[_lj].Joints.Length)
                {
                    if (_productPlaces[_li].ProductIds.ProductIds[_lj].ProductIds[_lk] >= 0)
                    {
                        // The prefab name is looked up only when the id differs from the previous
                        // loaded joint's, so consecutive joints holding the same product reuse it.
                        // _objectPrefab is cleared at the same moment.
                        if (_curObjectId != _productPlaces[_li].ProductIds.ProductIds[_lj].ProductIds[_lk])
                        {
                            _curObjectId = _productPlaces[_li].ProductIds.ProductIds[_lj].ProductIds[_lk];
                            _objectPrefab = null;
                            _productPrefabName = ProductsManager.GetProductPrefabName(_productPlaces[_li].ProductIds.ProductIds[_lj].ProductIds[_lk]);
                        }
                        // The first argument is passed through unchanged; its meaning belongs to
                        // LoadObject.
                        LoadObject(2, _productPrefabName, _productPlaces[_li].Joints[_lj].Joints[_lk].Joint);
                    }
                    _lk++;
                    count++;

                    // _lk is already incremented, so the saved cursor points at the next joint. If
                    // the budget runs out exactly on a group's last joint, the next call finds the
                    // while condition false, resets _lk and carries on.
                    if (count == 10)
                    {
                        return;
                    }
                }
                _lk = 0;
            }
            _lj = 0;
        }

        // Reached only after every place is exhausted, which ends both the product loading and the
        // area loading flag.
        _isLoadingObjects = false;
        _isLoading = false;
    }

    /// <summary>
    /// Each place is given the tag prefab before its tags are touched. Each tag then gets its
    /// product id and a material: null for an id below 0, the discount material when
    /// ProductsManager reports a discount, and the default material otherwise.
    /// </summary>
    private void InitializePriceTags()
    {
        int productId = -1;

        for (int i = 0; i < _priceTagPlaces.Length; i++)
        {
            _priceTagPlaces[i].Init(_priceTag_Prefab);

            Material material;

            for (int j = 0; j < _priceTagPlaces[i].PriceTags.Length; j++)
            {
                productId = _priceTagPlaces[i].ProductIds.PriceTagsProductsIds[j];

                if (productId < 0)
                {
                    material = null;
                }
                else
                {
                    if (ProductsManager.IsProductDiscounted(productId))
                    {
                        // product discount
                        material = _discountPriceTag_Material;
                    }
                    else
                    {
                        // product default
                        material = _defPriceTag_Material;
                    }
                }

                _priceTagPlaces[i].PriceTags[j].Init(productId, material);
            }
        }
    }

    #region Cutscene

    private void ContinueShortIntroCutscene()
    {
        _curShortIntroCutsceneId++;
    }

    /// <summary>
    /// Hides the intro character and places the player at the end of intro path 0, facing along it.
    /// It then fades in over 3 seconds, waits 2 seconds and ends the intro.
    /// </summary>
    private void OnShortIntroCutscene()
    {
        switch ((ShortIntroCutscene)_curShortIntroCutsceneId)
        {
            case ShortIntroCutscene.FADE_IN:
                Characters[_characterIds_Dict[_introCharacterId]].Deactivate();
                _gameHandler.Player.SetPosition(_introNavPaths[0].GetPoint(1.0f));
                _gameHandler.Player.SetDirection(_introNavPaths[0].GetForwardDirection(1.0f));

                _gameHandler.GUIHandler.ForegroundPanel.FadeIn(Color.black, 3.0f);

                ContinueShortIntroCutscene();
                break;
            case ShortIntroCutscene.FADE_IN_WAIT:
                // Called every frame of this step; it advances once 2 seconds of frame time have
                // accumulated.
                DelayAction(2.0f, ContinueShortIntroCutscene);
                break;
            case ShortIntroCutscene.END_INTRO:
                EndIntroCutscene();
                break;
        }
    }

    /// <summary>
    /// Shared end for both intros. It unlocks the player and inventory and replays OnPlayerEnter
    /// for the music, clouds and wind. It then swaps the cutscene panel for the aim panel and
    /// clears both intro flags so OnUpdate stops calling either.
    /// </summary>
    private void EndIntroCutscene()
    {
        _gameHandler.Player.UnlockCamera();
        _gameHandler.Player.UnlockMovement();

        _gameHandler.InventoryManager.LockControls(false);
        _gameHandler.InventoryManager.LockGUI(false);

        OnPlayerEnter();

        Characters[_characterIds_Dict[_introCharacterId]].Deactivate();

        _gameHandler.GUIHandler.CutscenePanel.Hide();
        _gameHandler.GUIHandler.AimPanel.Show();
        _gameHandler.GUIHandler.LocationTitlePanel.ShowTitle(AreaTitle);

        if (SpeedrunManager.instance != null)
        {
            // PauseTimer is called only when the speedrun timer is activated, paused and still at
            // zero.
            if (SpeedrunManager.instance.IsActivated && SpeedrunManager.instance.IsPaused && SpeedrunManager.instance.Time == 0)
            {
                SpeedrunManager.instance.PauseTimer();
            }
        }

        _isIntroCutscene = false;
        _isShortIntroCutscene = false;
    }

    private void ContinueIntroCutscene()
    {
        _curIntroCutsceneId++;
    }

    /// <summary>
    /// The fixed waits total 3 + 2 + 2 + 0.5 + 2 + 4 = 13.5 seconds, plus however long the two
    /// dialogs run.
    /// </summary>
    private void OnIntroCutscene()
    {
        switch ((IntroCutscene)_curIntroCutsceneId)
        {
            case IntroCutscene.DOOR_SOUND:
                AudioManager.instance.PlaySFX(SFX.STORE_BELL, 0.0f, 0.0f);

                ContinueIntroCutscene();
                break;
            case IntroCutscene.DOOR_SOUND_WAIT:
                DelayAction(3.0f, ContinueIntroCutscene);
                break;
            case IntroCutscene.FADE_IN:
                // Deactivated during the fade and activated again at LOOK_AT_GRANDMA.
                Characters[_characterIds_Dict[_introCharacterId]].Deactivate();

                _gameHandler.GUIHandler.ForegroundPanel.FadeIn(Color.black, 3.0f);
                _gameHandler.Player.WalkPath(_introNavPaths[0], 2.0f, _introNavPathCurves[0]);

                ContinueIntroCutscene();
                break;
            case IntroCutscene.FADE_IN_WAIT:
                DelayAction(2.0f, ContinueIntroCutscene);
                break;
            case IntroCutscene.LOOK_AT_GRANDMA:
                Characters[_characterIds_Dict[_introCharacterId]].Activate();

                // Aims 0.1 units below the character's talk position over 2 seconds.
                _gameHandler.Player.LockCameraOnPoint
                (
                    Characters[_characterIds_Dict[_introCharacterId]].GetTalkPosition() - Vector3.up * 0.1f, 2.0f, false
                );

                ContinueIntroCutscene();
                break;
            case IntroCutscene.LOOK_AT_GRANDMA_WAIT:
                DelayAction(2.0f, ContinueIntroCutscene);
                break;
            case IntroCutscene.START_DIALOG:
                // ContinueIntroCutscene is both the end callback and called immediately. The
                // immediate call moves to DIALOG_WAIT, and the callback later moves to
                // GIVE_POSTCARD.
                _gameHandler.StartDialog(_introCharacterId, DialogTypes.INTRO_2, ContinueIntroCutscene, false, false);

                ContinueIntroCutscene();
                break;
            case IntroCutscene.DIALOG_WAIT:
                break;
            case IntroCutscene.GIVE_POSTCARD:
                _gameHandler.OnPostcardReceived(_grandmaPostcardId);

                ContinueIntroCutscene();
                break;
            case IntroCutscene.START_DIALOG_2:
                // The same dialog type as START_DIALOG, differing only in the last flag. The same
                // double-advance pattern leads through DIALOG_2_WAIT to END_DIALOG.
                _gameHandler.StartDialog(_introCharacterId, DialogTypes.INTRO_2, ContinueIntroCutscene, false, true);

                ContinueIntroCutscene();
                break;
            case IntroCutscene.DIALOG_2_WAIT:
                break;
            case IntroCutscene.END_DIALOG:
                _gameHandler.Player.LockCamera();
                _gameHandler.Player.LockMovement();

                ContinueIntroCutscene();
                break;
            case IntroCutscene.END_DIALOG_WAIT:
                DelayAction(0.5f, ContinueIntroCutscene);
                break;
            case IntroCutscene.LOOK_AT_STORE:
                _gameHandler.Player.LockCameraOnPoint(Vector3.zero, 4.0f, true);

                ContinueIntroCutscene();
                break;
            case IntroCutscene.LOOK_AT_STORE_WAIT:
                DelayAction(2.0f, ContinueIntroCutscene);

                break;
            case IntroCutscene.STORE_BELL:
                AudioManager.instance.PlaySFX(SFX.STORE_BELL, 0.0f, 0.0f);

                ContinueIntroCutscene();
                break;
            case IntroCutscene.STORE_BELL_WAIT:
                DelayAction(4.0f, ContinueIntroCutscene);
                break;
            case IntroCutscene.END_INTRO:
                EndIntroCutscene();
                break;
        }
    }

    /// <summary>
    /// Passes the collected items to the credits and stops outro updates.
    /// </summary>
    private void EndOutroCutscene()
    {
        _gameHandler.LoadCredits(_inventoryItems);
        _isOutroCutscene = false;
    }

    private void ContinueOutroCutscene()
    {
        _curOutroCutsceneId++;
    }

    /// <summary>
    /// Scans the current slot. Ids below ProductIdsBorder count as products: they beep, are
    /// recorded as purchased, advance the store screen and get a random cashier line with the
    /// product name inserted. Any other item gets the non-product dialog instead. Either way the
    /// item is dropped at the drop point, and the dialog's end continues through
    /// OnDialogEnd_CashierProduct.
    /// </summary>
    private void OnCashierProduct()
    {
        _inventoryItems[_curOutroProductId] = InventoryManager.CurrentItems[_curOutroProductId];

        if (_inventoryItems[_curOutroProductId].Id < ProductsManager.ProductIdsBorder)
        {
            AudioManager.instance.PlaySFX(SFX.SCANNER_BEEP, UnityEngine.Random.Range(0.97f, 1.03f), 0.0f);

            ProductsManager.AddPurchasedProduct(_inventoryItems[_curOutroProductId].Id);
            Dialog randomDialog = DialogManager.GetDialog_Random(_cashierId, (int)DialogTypes.OUTRO_CASHIER_PRODUCT);
            string text = randomDialog.lines[0].text;
            // FormatLine takes the string by ref, so the formatted text is written back into the
            // line on the next line.
            DialogManager.FormatLine(ref text, _outroProductTag, ProductsManager.GetProductName_Singular(InventoryManager.CurrentItems[_curOutroProductId].Id));
            randomDialog.lines[0].text = text;

            _storeScreen.ShowNextCheckout();

            _gameHandler.StartDialog(_cashierId, randomDialog, OnDialogEnd_CashierProduct, true);
        }
        else
        {
            _gameHandler.StartDialog(_cashierId, DialogTypes.OUTRO_CASHIER_NONPRODUCT, OnDialogEnd_CashierProduct, true, true);
        }

        InventoryManager.instance.DropItem(_curOutroProductId, _productDropPoint.position);
    }

    /// <summary>
    /// For a non-product item, it puts the item back into the inventory, hides it and clears its
    /// entry. It then skips to the next occupied slot. Example with items only in slots 0 and 3:
    /// after slot 0, slots 1 and 2 are skipped and slot 3 is scanned. After slot 3, the index
    /// reaches 7 and the outro advances to START_DIALOG_CASHIER_BAG.
    /// </summary>
    private void OnDialogEnd_CashierProduct()
    {
        _gameHandler.Player.LockCamera();
        _gameHandler.Player.LockMovement();

        if (_inventoryItems[_curOutroProductId].Id >= ProductsManager.ProductIdsBorder)
        {
            InventoryManager.instance.SetItem(_inventoryItems[_curOutroProductId], Vector3.zero, true);
            _inventoryItems[_curOutroProductId].Hide(0.5f);
            _inventoryItems[_curOutroProductId] = null;
        }

        _curOutroProductId++;

        // The bound is checked first, so CurrentItems[7] is never read.
        while (_curOutroProductId < 7 && InventoryManager.CurrentItems[_curOutroProductId] == null)
        {
            _curOutroProductId++;
        }

        if (_curOutroProductId < 7)
        {
            OnCashierProduct();
        }
        else
        {
            ContinueOutroCutscene();
        }
    }

    /// <summary>
    /// Each frame performs one step of the checkout sequence, from the cashier dialogs and bagging
    /// to the grandma exchange, the exit walk and the credits.
    /// </summary>
    private void OnOutroCutscene()
    {
        switch ((OutroCutscene)_curOutroCutsceneId)
        {
            case OutroCutscene.LOOK_AT_CASHIER:
                _gameHandler.Player.LockCameraOnPoint(Characters[_characterIds_Dict[_cashierId]].GetTalkPosition() - Vector3.up * 0.2f, 1.0f, true);

                ContinueOutroCutscene();
                break;
            case OutroCutscene.LOOK_AT_CASHIER_WAIT:
                DelayAction(1.0f, ContinueOutroCutscene);
                break;
            case OutroCutscene.START_DIALOG_CASHIER_GREETINGS:
                _gameHandler.StartDialog(_cashierId, DialogTypes.OUTRO_CASHIER_GREETINGS, ContinueOutroCutscene, true, true);

                ContinueOutroCutscene();
                break;
            case OutroCutscene.PAUSE_DIALOG_CASHIER_GREETINGS:
                break;
            case OutroCutscene.START_DIALOG_CASHIER_PRODUCT:
                // Both dialog pools are randomized once before scanning starts.
                DialogManager.RandomizeDialog(_cashierId, (int)DialogTypes.OUTRO_CASHIER_PRODUCT);
                DialogManager.RandomizeDialog(_cashierId, (int)DialogTypes.OUTRO_CASHIER_NONPRODUCT);

                _gameHandler.Player.LockCamera();
                _gameHandler.Player.LockMovement();
                _gameHandler.Player.LockCameraOnPoint(_bag.transform.position, 1.0f, true);

                _curOutroProductId = 0;

                // Finds the first occupied slot. The loop has no upper bound, so it assumes at
                // least one item is in the inventory.
                while (InventoryManager.CurrentItems[_curOutroProductId] == null)
                {
                    _curOutroProductId++;
                }

                // Sized to the 7 slots used throughout the outro. The loop runs to
                // CurrentItems.Length, so it relies on that length not exceeding 7.
                int[] productIds = new int[7];

                for (int i = 0; i < InventoryManager.CurrentItems.Length; i++)
                {
                    if (InventoryManager.CurrentItems[i] != null)
                    {
                        productIds[i] = InventoryManager.CurrentItems[i].Id;
                    }
                    else
                    {
                        productIds[i] = 10000;
                    }
                }

                _storeScreen.SetCheckout(productIds);

                // Starts the first scan, then the step moves to PAUSE_DIALOG_CASHIER_PRODUCT. It
                // stays there until OnDialogEnd_CashierProduct advances it after the last slot.
                OnCashierProduct();

                ContinueOutroCutscene();
                break;
            case OutroCutscene.PAUSE_DIALOG_CASHIER_PRODUCT:
                break;
            case OutroCutscene.START_DIALOG_CASHIER_BAG:
                _gameHandler.Player.LockCamera();
                _gameHandler.Player.LockMovement();
                _gameHandler.StartDialog(_cashierId, DialogTypes.OUTRO_CASHIER_BAG, ContinueOutroCutscene, true, true);

                ContinueOutroCutscene();
                break;
            case OutroCutscene.PAUSE_DIALOG_CASHIER_BAG:
                break;
            case OutroCutscene.SHOW_BAG:
                Debug.Log("SHOW BAG");

                _gameHandler.Player.LockCamera();
                _gameHandler.Player.LockMovement();

                _gameHandler.Player.LockCameraOnPoint(_bag.transform.position, 1.0f, true);

                _bag.SetActive(true);
                _bag.GetComponent<Animation>().Play("Bag@Show");

                ContinueOutroCutscene();
                break;
            case OutroCutscene.SHOW_BAG_WAIT:
                DelayAction(1.0f, ContinueOutroCutscene);
                break;
            case OutroCutscene.PULL_PRODUCTS:
                // Items are made kinematic before being parented to the anchor, which then moves
                // them to the drop point over 1 second along the pull curve.
                for (int i = 0; i < _inventoryItems.Length; i++)
                {
                    if (_inventoryItems[i] != null)
                    {
                        _inventoryItems[i].SetKinematic(true);
                    }
                }

                _outroProductAnchor.SetChildren(_inventoryItems);
                _outroProductAnchor.MoveToPoint(_productDropPoint.position, 1.0f, _outroPullProductCurve);

                ContinueOutroCutscene();
                break;
            case OutroCutscene.PULL_PRODUCTS_WAIT:
                DelayAction(1.0f, ContinueOutroCutscene);
                break;
            case OutroCutscene.HIDE_BAG:
                for (int i = 0; i < _inventoryItems.Length; i++)
                {
                    if (_inventoryItems[i] != null)
                    {
                        // Each remaining item is pulled to 0.5 units below the bag and hidden over
                        // 0.5 seconds while the bag's hide animation plays.
                        _inventoryItems[i].PullItemToPoint(_bag.transform.position - Vector3.up * 0.5f, 0.5f, _outroPullProductCurve);
                        _inventoryItems[i].Hide(0.5f);
                    }
                }

                _gameHandler.Player.LockCameraOnPoint(Characters[_characterIds_Dict[_cashierId]].GetTalkPosition() - Vector3.up * 0.2f, 2.0f, true);

                _bag.GetComponent<Animation>().Play("Bag@Hide");

                ContinueOutroCutscene();
                break;
            case OutroCutscene.HIDE_BAG_WAIT:
                DelayAction(3.0f, ContinueOutroCutscene);
                break;
            case OutroCutscene.START_DIALOG_CASHIER_PRICE:
                _gameHandler.StartDialog(_cashierId, DialogTypes.OUTRO_CASHIER_PRICE, ContinueOutroCutscene, true, true);

                ContinueOutroCutscene();
                break;
            case OutroCutscene.PAUSE_DIALOG_CASHIER_PRICE:
                break;
            case OutroCutscene.START_DIALOG_CASHIER_ADDPRICE:
                _gameHandler.Player.LockCamera();

                // The add-price dialog plays only if at least one product was eaten by a cat.
                if (ProductsManager.GetCatEatenProductsCount() > 0)
                {
                    _gameHandler.StartDialog(_cashierId, DialogTypes.OUTRO_CASHIER_ADDPRICE, ContinueOutroCutscene, true, true);

                    ContinueOutroCutscene();
                }
                else
                {
                    // Jumping directly to BYE skips both this dialog and its pause step; BYE runs
                    // on the next frame.
                    _curOutroCutsceneId = (int)OutroCutscene.START_DIALOG_CASHIER_BYE;
                }
                break;
            case OutroCutscene.PAUSE_DIALOG_CASHIER_ADDPRICE:
                break;
            case OutroCutscene.START_DIALOG_CASHIER_BYE:
                _gameHandler.StartDialog(_cashierId, DialogTypes.OUTRO_CASHIER_BYE, ContinueOutroCutscene, true, true);

                ContinueOutroCutscene();
                break;
            case OutroCutscene.PAUSE_DIALOG_CASHIER_BYE:
                break;
            case OutroCutscene.GRANDMA_ENTER:
                _gameHandler.Player.LockCamera();
                _gameHandler.Player.LockMovement();
                InventoryManager.instance.LockControls(true);

                AudioManager.instance.PlaySFX(SFX.STORE_BELL, 0.0f, 0.0f);

                // Grandma was deactivated on first load. Here she appears and walks her entrance
                // path over 5 seconds while the cashier's eyes turn toward her head.
                Characters[_characterIds_Dict[_grandmaId]].Activate();
                Characters[_characterIds_Dict[_grandmaId]].WalkPath(_grandmaOutroNavPaths[0], 5.0f, _grandmaOutroCurves[0]);

                Characters[_characterIds_Dict[_cashierId]].LockEyesOnPoint(0, Characters[_characterIds_Dict[_grandmaId]].GetHeadPosition(), 1.0f);

                ContinueOutroCutscene();
                break;
            case OutroCutscene.GRANDMA_ENTER_WAIT:
                DelayAction(2.0f, ContinueOutroCutscene);
                break;
            case OutroCutscene.LOOK_AT_GRANDMA:
                _gameHandler.Player.LockCameraOnPoint(Characters[_characterIds_Dict[_grandmaId]].GetTalkPosition() - Vector3.up * 0.1f, 2.0f, true);

                ContinueOutroCutscene();
                break;
            case OutroCutscene.LOOK_AT_GRANDMA_WAIT:
                DelayAction(3.5f, ContinueOutroCutscene);
                break;
            case OutroCutscene.GO_TO_GRANDMA:
                // Rewrites path 0 so it starts at the player, with the second point halfway to
                // grandma. Example: player at (0,0,0) and grandma at (4,0,2) give point 1 at
                // (2,0,1).
                _playerOutroNavPaths[0].SetControlPoint(0, _gameHandler.Player.GetPosition(), true);
                _playerOutroNavPaths[0].SetControlPoint(1, _gameHandler.Player.GetPosition() + (Characters[_characterIds_Dict[_grandmaId]].GetPosition() - _gameHandler.Player.GetPosition()) * 0.5f, true);
                _gameHandler.Player.WalkPath(_playerOutroNavPaths[0], 3.0f, _playerOutroCurves[0]);

                InventoryManager.instance.LockControls(true);

                ContinueOutroCutscene();
                break;
            case OutroCutscene.GO_TO_GRANDMA_WAIT:
                // Re-aims with zero duration on every frame of this 4-second wait, so the camera
                // keeps tracking grandma while the player walks.
                _gameHandler.Player.LockCameraOnPoint(Characters[_characterIds_Dict[_grandmaId]].GetTalkPosition() - Vector3.up * 0.1f, 0.0f, true);

                DelayAction(4.0f, ContinueOutroCutscene);
                break;
            case OutroCutscene.START_DIALOG_GRANDMA:
                _gameHandler.StartDialog(_grandmaId, DialogTypes.OUTRO_GRANDMA_GREETINGS, ContinueOutroCutscene, true, false);

                ContinueOutroCutscene();
                break;
            case OutroCutscene.PAUSE_DIALOG_GRANDMA:
                break;
            case OutroCutscene.LOOK_AT_TARAS:
                _gameHandler.Player.LockCamera();
                _gameHandler.Player.LockMovement();

                InventoryManager.instance.LockControls(true);

                // Taras is placed at his outro point, watched by the cashier and paused only when
                // his postcard has been received.
                if (DataManager.CheckIfPostcardReceived_Current(_tarasId))
                {
                    AudioManager.instance.PlaySFX(SFX.SCANNER_BEEP, 0.0f, 0.0f);

                    Characters[_characterIds_Dict[_tarasId]].SetPosition(_outroTarasPoint.position);
                    Characters[_characterIds_Dict[_tarasId]].SetForward(_outroTarasPoint.forward);
                    Characters[_characterIds_Dict[_cashierId]].LockEyesOnPoint(0, Characters[_characterIds_Dict[_tarasId]].GetTalkPosition(), 0.0f);
                    Characters[_characterIds_Dict[_tarasId]].OnPause(true);
                }

                _gameHandler.Player.LockCameraOnPoint(Characters[_characterIds_Dict[_cashierId]].GetTalkPosition(), 1.5f, false);

                ContinueOutroCutscene();
                break;
            case OutroCutscene.LOOK_AT_TARAS_WAIT:
                DelayAction(1.6f, ContinueOutroCutscene);
                break;
            case OutroCutscene.START_DIALOG_CASHIER_GRANDMA_BYE:
                _gameHandler.StartDialog(_cashierId, DialogTypes.OUTRO_CASHIER_GRANDMABYE, ContinueOutroCutscene, true, false);

                ContinueOutroCutscene();
                break;
            case OutroCutscene.PAUSE_DIALOG_CASHIER_GRANDMA_BYE:
                break;
            case OutroCutscene.LOOK_FROM_TARAS:
                _gameHandler.Player.LockCameraOnPoint(Characters[_characterIds_Dict[_grandmaId]].GetTalkPosition() - Vector3.up * 0.1f, 1.5f, false);

                InventoryManager.instance.LockControls(true);

                ContinueOutroCutscene();
                break;
            case OutroCutscene.LOOK_FROM_TARAS_WAIT:
                DelayAction(1.6f, ContinueOutroCutscene);
                break;
            case OutroCutscene.TURN_GRANDMA:
                _gameHandler.Player.LockCamera();
                _gameHandler.Player.LockMovement();

                InventoryManager.instance.LockControls(true);
                // Grandma first turns her eyes to the end of her exit path and walks it at the
                // next step.
                Characters[_characterIds_Dict[_grandmaId]].LockEyesOnPoint(0, _grandmaOutroNavPaths[1].GetPoint(1.0f), 2.0f);

                ContinueOutroCutscene();
                break;
            case OutroCutscene.TURN_GRANDMA_WAIT:
                DelayAction(2.0f, ContinueOutroCutscene);
                break;
            case OutroCutscene.GRANDMA_GO_TO_EXIT:
                Characters[_characterIds_Dict[_grandmaId]].WalkPath(_grandmaOutroNavPaths[1], 5.0f, _grandmaOutroCurves[1]);

                ContinueOutroCutscene();
                break;
            case OutroCutscene.GRANDMA_GO_TO_EXIT_WAIT:
                DelayAction(1.0f, ContinueOutroCutscene);
                break;
            case OutroCutscene.GO_TO_EXIT:
                _gameHandler.Player.LockCameraOnPoint(_playerOutroLookPoint.position, 0.5f, true);
                _gameHandler.Player.WalkPath(_playerOutroNavPaths[1], 5.0f, _playerOutroCurves[1]);

                // Fades to black over 3 seconds while the player walks out. END_OUTRO then stops
                // both walks, and the credits load 2 seconds later.
                _gameHandler.GUIHandler.ForegroundPanel.FadeOut(Color.black, 3.0f);

                InventoryManager.instance.LockControls(true);

                ContinueOutroCutscene();
                break;
            case OutroCutscene.GO_TO_EXIT_WAIT:
                DelayAction(3.0f, ContinueOutroCutscene);
                break;
            case OutroCutscene.END_OUTRO:
                AudioManager.instance.PlaySFX(SFX.STORE_BELL, 0.0f, 0.0f);
                _gameHandler.Player.StopWalkPath();
                Characters[_characterIds_Dict[_grandmaId]].StopWalkPath();

                ContinueOutroCutscene();
                break;
            case OutroCutscene.END_OUTRO_WAIT:
                DelayAction(2.0f, EndOutroCutscene);
                break;
        }
    }

    /// <summary>
    /// _waitT holds the fraction of the delay elapsed, adding deltaTime / time each call. Example:
    /// time 2.0 at 60 fps adds about 0.0083 per frame and reaches 1 after roughly 120 frames. The
    /// timer is reset before onContinue runs, so the next wait starts from zero and any overshoot
    /// is dropped.
    /// </summary>
    private void DelayAction(float time, Action onContinue)
    {
        _waitT += Time.deltaTime / time;

        if (_waitT >= 1.0f)
        {
            _waitT = 0.0f;
            onContinue();
        }
    }

    #endregion

    /// <summary>
    /// The state argument is ignored: any use of the trigger hides it and starts the outro.
    /// </summary>
    private void OnUsed_CheckoutTrigger(bool state)
    {
        _checkoutTrigger.SetActive(false);

        StartOutroCutscene();
    }

    /// <summary>
    /// Only a false state acts, hiding the trigger and releasing the inventory and throw locks set
    /// by ActivateCheckoutTrigger.
    /// </summary>
    private void DeactivateCheckoutTrigger(bool state)
    {
        if (!state)
        {
            _checkoutTrigger.SetActive(false);

            InventoryManager.instance.LockControls(false);
            _gameHandler.Player.LockThrow(false);
        }
    }

    /// <summary>
    /// While the checkout trigger is shown, inventory controls and throwing stay locked.
    /// </summary>
    public void ActivateCheckoutTrigger()
    {
        _checkoutTrigger.SetActive(true);

        InventoryManager.instance.LockControls(true);
        _gameHandler.Player.LockThrow(true);
    }

    /// <summary>
    /// Locks the player, shows the cutscene panel and rewinds the step, so OnUpdate plays the first
    /// step on the next frame.
    /// </summary>
    public void StartShortIntroCutscene()
    {
        _gameHandler.Player.LockCamera();
        _gameHandler.Player.LockMovement();

        _gameHandler.GUIHandler.CutscenePanel.Show();

        _curShortIntroCutsceneId = 0;
        _isShortIntroCutscene = true;
    }

    public void StartIntroCutscene()
    {
        _gameHandler.Player.LockCamera();
        _gameHandler.Player.LockMovement();

        _gameHandler.GUIHandler.CutscenePanel.Show();

        _curIntroCutsceneId = 0;
        _isIntroCutscene = true;
    }

    /// <summary>
    /// Wakes the cashier, allocates a fresh 7-slot item array for scanning and fades the store
    /// music out over 4 seconds before the first step runs.
    /// </summary>
    public void StartOutroCutscene()
    {
        _gameHandler.Player.LockCamera();
        _gameHandler.Player.LockMovement();

        _gameHandler.Player.HideRightHand();

        Characters[_characterIds_Dict[_cashierId]].IsSleeping = false;

        _inventoryItems = new InventoryItem[7];

        _gameHandler.GUIHandler.CutscenePanel.Show();

        AudioManager.instance.StopMusic(MUSIC.STORE_AREA, 4.0f);

        _curOutroCutsceneId = 0;
        _isOutroCutscene = true;
    }
}
