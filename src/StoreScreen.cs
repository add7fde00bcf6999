/*
 * Drives a store display screen through a small state machine plus a constant glitch effect, both
 * advanced by each external OnUpdate call. The title state steps through the title strings once
 * per second. The welcome state then slides the welcome panel left over five seconds and loops
 * back to the titles. SetCheckout stops that loop and fills the checkout rows; each
 * ShowNextCheckout call then reveals one row and adds its price to a running total. The glitch
 * effect moves a camera, spins dandelions and cycles a sprite in every state.
 */
using UnityEngine;
using UnityEngine.UI;

public class StoreScreen : MonoBehaviour
{
    #region VARIABLES

    // Variables - Constant
    private enum Actions
    {
        SHOW_TITLE,
        SHOW_WELCOME,
        SHOW_CHECKOUT
    }
    /// <summary>
    /// Timing constants are seconds per cycle: each tick adds deltaTime divided by the constant to
    /// a progress value that runs from 0 to 1.
    /// </summary>
    private const float _showTitle_Time = 1f;
    private const float _showWelcome_Time = 5f;
    /// <summary>
    /// Anchored x offset the welcome panel travels during one welcome cycle.
    /// </summary>
    private const float _welcome_Distance = -800f;
    private const float _glitch_TK_AnimationTime = .5f;
    private const float _glitch_TK_TeleportTime = 3f;
    private const float _glitch_Screens_MinTime = 0.5f;
    private const float _glitch_Screens_MaxTime = 1.5f;

    // Variables - Constant (const are always static)
    private static float[] _glitch_Screens_Xs = new float[] { 0f, 100f, 120f};
    /// <summary>
    /// Degrees per second for each dandelion, matched by index, so there must be no more dandelions
    /// than entries here.
    /// </summary>
    private static float[] _glitch_DandelionTurn_Speeds = new float[] { 90f, 135f, -180f };
    private static float[] _glitch_TK_Xs = new float[] { -2f, 0f, 2f };
    /// <summary>
    /// The last two entries are the same, so the full title stays up for two seconds before the
    /// welcome slide starts.
    /// </summary>
    private static string[] _titleTexts = new string[] { "Zaldatia", "Zaldatia\nCommunity", "Zaldatia\nCommunity\nStore", "Zaldatia\nCommunity\nStore" };


    // Variables - SerializeField
    [Space(10)]
    [SerializeField] private Text     _title_Text   = default;
    [SerializeField] private RectTransform _welcome_T    = default;

    [Header("Glitch")]
    [SerializeField] private Transform      _glitchCamera_Transform       = default;
    [SerializeField] private Transform[]    _dandelions_Transforms        = default;
    [SerializeField] private Sprite[]       _tk_Sprites                   = default;
    [SerializeField] private SpriteRenderer _tk_Renderer                  = default;
    [SerializeField] private Transform      _tk_Transform                 = default;
    [Header("Checkout")]
    [SerializeField] private Text[]         _checkout_Names               = default;
    [SerializeField] private Text[]         _checkout_Prices              = default;
    [SerializeField] private Image[]        _checkout_PriceIcons          = default;
    [SerializeField] private Text           _checkout_TotalPrice          = default;
    [SerializeField] private Text           _checkout_TotalText           = default;
    [SerializeField] private Image          _checkout_TotalPriceIcon      = default;

    // Variables - Private
    // > Welcome
    private Actions         _curAction;
    private int             _curTitleId;
    /// <summary>
    /// The title and welcome states share this progress value, and it is reset to 0 at every switch
    /// between them.
    /// </summary>
    private float           _t;
    private Vector2         _welcome_InitialPos, _welcome_Pos;
    // > Checkout
    private int[]           _checkoutProductsIds;
    private int             _curCheckoutId;
    private int             _curCheckoutTotalPrice;
    // > Glitch
    private float           _glitch_Camera_T;
    private Vector3         _glitch_Camera_Pos;
    private float           _glitch_Camera_CurTime;
    private float           _glitch_Dandelions_Sign = 1f;
    private float           _glitch_TK_T;
    private int             _glitch_TK_CurSpriteId;
    private int             _glitch_TK_CurXId;

    #endregion

    #region INITIALIZATION
    private void Awake()
    {

    }
    private void Start()
    {
        Init();
    }
    /// <summary>
    /// Captures the welcome panel's anchored position and the camera's local position, so later
    /// moves only change x relative to them. Also picks the first glitch interval.
    /// </summary>
    private void Init()
    {
        _title_Text.text = _titleTexts[_curTitleId];
        _welcome_InitialPos = _welcome_T.anchoredPosition;
        _welcome_Pos = _welcome_InitialPos;

        _glitch_Camera_Pos = _glitchCamera_Transform.localPosition;
        _glitch_Camera_CurTime = UnityEngine.Random.Range(_glitch_Screens_MinTime, _glitch_Screens_MaxTime);

        _curAction = Actions.SHOW_TITLE;
    }
    #endregion

    #region MAIN_METHODS
    private void UpdateState()
    {
        switch (_curAction)
        {
            case Actions.SHOW_TITLE: OnAction_ShowTitle(); break;
            case Actions.SHOW_WELCOME: OnAction_ShowWelcome(); break;
            case Actions.SHOW_CHECKOUT: break;
        }
    }
    private void UpdateGlitch()
    {
        // Subtracting one instead of zeroing keeps the overshoot, so no frame time is lost at each
        // jump. Only x changes; y and z stay as captured in Init.
        _glitch_Camera_T += Time.deltaTime / _glitch_Camera_CurTime;
        if (_glitch_Camera_T >= 1f)
        {
            _glitch_Camera_T--;
            _glitch_Camera_CurTime = UnityEngine.Random.Range(_glitch_Screens_MinTime, _glitch_Screens_MaxTime);
            _glitch_Camera_Pos.x = _glitch_Screens_Xs[UnityEngine.Random.Range(0, _glitch_Screens_Xs.Length)];
            _glitchCamera_Transform.localPosition = _glitch_Camera_Pos;
        }

        for (int i = 0; i < _dandelions_Transforms.Length; i++)
        {
            _dandelions_Transforms[i].Rotate(Vector3.forward, _glitch_Dandelions_Sign * _glitch_DandelionTurn_Speeds[i] * Time.deltaTime);
        }

        _glitch_TK_T += Time.deltaTime / _glitch_TK_AnimationTime;
        if (_glitch_TK_T >= 1f)
        {
            _glitch_TK_T--;
            // Sprite index and x index advance together every 0.5 s but wrap by their own lengths.
            // With four sprites and three x values, for example, the pairs repeat every twelve
            // steps.
            _glitch_TK_CurSpriteId = (_glitch_TK_CurSpriteId + 1) % _tk_Sprites.Length;
			_tk_Renderer.sprite = _tk_Sprites[_glitch_TK_CurSpriteId];

			_glitch_TK_CurXId = (_glitch_TK_CurXId + 1) % _glitch_TK_Xs.Length;
			_tk_Transform.localPosition = _glitch_TK_Xs[_glitch_TK_CurXId] * Vector3.right;
		}
    }
    #endregion

    #region ACTIONS
    /// <summary>
    /// After the last title, the text is hidden and set back to the first entry, so it is ready
    /// when the welcome state hands control back.
    /// </summary>
    private void OnAction_ShowTitle()
    {
        _t += Time.deltaTime / _showTitle_Time;
        if (_t >= 1f)
        {
            _t = 0f;
            _curTitleId++;
            // Titles ended
            if (_curTitleId >= _titleTexts.Length)
            {
                _title_Text.enabled = false;

                _curTitleId = 0;
                _curAction = Actions.SHOW_WELCOME;
                _title_Text.text = _titleTexts[_curTitleId];
            }
            // Continue to show the titles 
            else
            {
                _title_Text.text = _titleTexts[_curTitleId];
            }
        }
    }
    private void OnAction_ShowWelcome()
    {
        _t += Time.deltaTime / _showWelcome_Time;
        if (_t >= 1f)
        {
            _t = 0f;

            // Reset the Welcome objects position
            _welcome_Pos.x = _welcome_InitialPos.x;

            // Show Title
            _title_Text.enabled = true;

            _curAction = Actions.SHOW_TITLE;
        }

        // Runs on every tick, so right after a reset it places the panel back at its start with _t
        // at 0. At _t 0.5 the panel sits 400 units left of its start.
        _welcome_Pos.x = Mathf.Lerp(_welcome_InitialPos.x, _welcome_InitialPos.x + _welcome_Distance, _t);
        _welcome_T.anchoredPosition = _welcome_Pos;
    }
    #endregion

    #region EVENTS
    public void OnUpdate()
    {
        UpdateState();
        UpdateGlitch();
    }
    /// <summary>
    /// Fills rows compactly using only ids below ProductIdsBorder. Ids {3, one above the border, 5}
    /// land in rows 0 and 1, and slot 2 of _checkoutProductsIds keeps its default 0. There must be
    /// no more such ids than rows, and the price and icon arrays must be at least as long as the
    /// names array.
    /// </summary>
    public void SetCheckout(int[] productIds)
    {
        _checkoutProductsIds = new int[productIds.Length];

        _welcome_T.anchoredPosition = _welcome_InitialPos;
        
        _title_Text.enabled = false;

        // UpdateState does nothing in this state, so the title and welcome loop stops while the
        // glitch keeps running.
        _curAction = Actions.SHOW_CHECKOUT;

        //
        // Resetting for new inputs
        //
        for (int i = 0; i < _checkout_Names.Length; i++)
        {
            _checkout_Names[i].enabled = false;
            _checkout_Prices[i].enabled = false;
            _checkout_PriceIcons[i].enabled = false;
        }

        int rowId = 0;
        for (int i = 0; i < productIds.Length; i++)
        {
            //> Donate cannot be in here
            if (productIds[i] < ProductsManager.ProductIdsBorder)
            {
                _checkout_Names[rowId].text = ProductsManager.GetProductName_Singular(productIds[i]);
                _checkout_Prices[rowId].text = ProductsManager.GetProductPrice(productIds[i]).ToString();
                _checkoutProductsIds[rowId] = productIds[i];

                rowId++;
            }
        }

        _checkout_TotalPrice.enabled = true;
        _checkout_TotalText.enabled = true;
        _checkout_TotalPriceIcon.enabled = true;
        _checkout_TotalPrice.text = "0";
        _curCheckoutTotalPrice = 0;

        _curCheckoutId = 0;
    }
    /// <summary>
    /// Each call reveals the row at _curCheckoutId and adds its price to the total: with prices 4
    /// and 6 the total reads 4, then 10. The index advances only when the stored id is below the
    /// border, and the method must not be called more times than there are rows.
    /// </summary>
    public void ShowNextCheckout()
    {
        _checkout_Names[_curCheckoutId].enabled = true;
        _checkout_Prices[_curCheckoutId].enabled = true;
        _checkout_PriceIcons[_curCheckoutId].enabled = true;

        //> Donate cannot be in here
        if (_checkoutProductsIds[_curCheckoutId] < ProductsManager.ProductIdsBorder)
        {
            _curCheckoutTotalPrice += ProductsManager.GetProductPrice(_checkoutProductsIds[_curCheckoutId]);
            _checkout_TotalPrice.text = _curCheckoutTotalPrice.ToString();

            _curCheckoutId++;
        }

    }
    #endregion
}
