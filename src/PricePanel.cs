/*
 * Shows a product card. It has a turnable product image with front and back sprites, a name panel
 * that widens to fit its text, a description, a price with an optional discount colour and
 * previous price, and a barcode built from bar widths. Callers fill in the content through the
 * setters and then call Show. Show resets the elements to the start of an intro animation, which
 * OnShow plays over _showTime seconds along per-element curves. While unlocked, the axes turn the
 * image each frame, and the Action button closes the card through the callback set by
 * SetCallbacks.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class PricePanel : Panel {

#region CONSTS
    /// <summary>
    /// Minimum width of the name panel. The measured text width plus both borders is used only when
    /// it is larger.
    /// </summary>
    const float _nameWidth_Def = 700f;
    const float _nameBorder_Left = 30f;
    const float _nameBorder_Right = 50f;

    /// <summary>
    /// Degrees per second the product image turns at full axis input.
    /// </summary>
    const float _imageTurnSpeed = 120f;
#endregion

    System.Action _closeCallback;

#region INSPECTOR
    [SerializeField] private Image _bgImage;

    [SerializeField] private RectTransform _productImage_T;
    [SerializeField] private SpriteRenderer _productImage_Front;
    [SerializeField] private SpriteRenderer _productImage_Back;

    [SerializeField] private Text _name;
    [SerializeField] private RectTransform _name_Panel_T;

    [SerializeField] private Text _description;
    [SerializeField] private RectTransform _description_Panel_T;

    [SerializeField] private Text _price;
    [SerializeField] private RectTransform _price_Panel_T;

	[SerializeField] private Text _prevPrice;
	[SerializeField] private GameObject _prevPrice_GO;

	[SerializeField] private Image _price_Bg;
	[SerializeField] private Color _defPriceColor;
	[SerializeField] private Color _discountPriceColor;

    [SerializeField] private RectTransform[] _bars_Ts;

    [Header("Show Animation")]
    [SerializeField] private float _showTime;
    [SerializeField] private float _showAngle;
    [SerializeField] private AnimationCurve _bg_Curve;
    [SerializeField] private AnimationCurve _name_Curve;
    [SerializeField] private AnimationCurve _description_Curve;
    [SerializeField] private AnimationCurve _price_Curve;
    [SerializeField] private AnimationCurve _productImage_Curve;
#endregion

    /// <summary>
    /// Measures the name's width using settings copied from the _name label in Init.
    /// </summary>
    private TextGenerator _textGen;
    private TextGenerationSettings _textGenSettings;

    private Transform _productImage_Back_T;
    private Transform _productImage_Front_T;

    /// <summary>
    /// Bar size template. Its height is taken from the first bar in Init, and x is overwritten for
    /// each bar in SetBarcode.
    /// </summary>
    Vector2 _defBarSize;

    Vector3 _pos;

    bool _isShowing;
    float _showT;
    /// <summary>
    /// Background colour as set up in the scene; the fade-in ends on it.
    /// </summary>
    Color _bgColor;

    private void Update()
    {
        if ( IsActive && !_isLocked ) {

            CheckControls();

            if ( _isShowing ) OnShow();
        }
    }
    
    public override void Init()
    {
        base.Init();

        _productImage_Back_T = _productImage_Back.GetComponent<Transform>();
        _productImage_Front_T = _productImage_Front.GetComponent<Transform>();

        _textGen = new TextGenerator( 50 );
        _textGenSettings = new TextGenerationSettings();
        _textGenSettings.textAnchor = TextAnchor.UpperLeft;
        _textGenSettings.color = _name.color;
        _textGenSettings.pivot = _name.rectTransform.pivot;
        _textGenSettings.richText = true;
        _textGenSettings.font = _name.font;
        _textGenSettings.fontSize = _name.fontSize;
        _textGenSettings.fontStyle = _name.fontStyle;
        _textGenSettings.verticalOverflow = VerticalWrapMode.Overflow;
        _textGenSettings.horizontalOverflow = HorizontalWrapMode.Wrap;
        _textGenSettings.generationExtents = _name_Panel_T.sizeDelta;
        _textGenSettings.lineSpacing = _name.lineSpacing;
        _textGenSettings.generateOutOfBounds = true;
        _textGenSettings.resizeTextForBestFit = false;
        _textGenSettings.scaleFactor = 1f;

        _defBarSize = _bars_Ts[ 0 ].sizeDelta;

        _bgColor = _bgImage.color;
    }

    public override void Show ()
    {
        base.Show();

        // Start pose of the intro: a clear background, a zero-sized unrotated image, and each text
        // panel tipped about x by its curve's value at 0.
        _bgImage.color = Color.clear;
        _productImage_T.localEulerAngles = Vector3.zero;
        _productImage_T.localScale = Vector3.zero;
        _name_Panel_T.localRotation = Quaternion.Euler (_showAngle * _name_Curve.Evaluate ( 0f ) * Vector3.right );
        _description_Panel_T.localRotation = Quaternion.Euler (_showAngle * _description_Curve.Evaluate ( 0f ) * Vector3.right );
        _price_Panel_T.localRotation = Quaternion.Euler (_showAngle * _price_Curve.Evaluate ( 0f ) * Vector3.right );

        _productImage_Front.enabled = true;
        _productImage_Back.enabled = true;

        _showT = 0f;

        _isShowing = true;
    }

    public override void Hide ()
    {
        base.Hide();

        _productImage_Front.enabled = false;
        _productImage_Back.enabled = false;
    }

    private void OnShow ()
    {
        // With _showTime 0.5 at 60 fps, t reaches 1 after 30 frames. It is then clamped and the
        // animation stops after drawing that final pose.
        _showT +=  Time.deltaTime / _showTime;

        if ( _showT >= 1f ) { _showT = 1f; _isShowing = false; }

        _bgImage.color = Color.Lerp ( Color.clear , _bgColor, _bg_Curve.Evaluate ( _showT ) );
        _name_Panel_T.localRotation = Quaternion.Euler (_showAngle * _name_Curve.Evaluate ( _showT ) * Vector3.right );
        _description_Panel_T.localRotation = Quaternion.Euler ( _showAngle * _description_Curve.Evaluate ( _showT ) * Vector3.right );
        _price_Panel_T.localRotation = Quaternion.Euler (_showAngle * _price_Curve.Evaluate ( _showT ) * Vector3.right );
        // The scale is uniform and follows the curve, growing from the zero scale set in Show.
        _productImage_T.localScale = _productImage_Curve.Evaluate ( _showT ) * Vector3.one;
    }

    private void CheckControls ()
    {
        // Reads the axis every frame, not only on new presses, so the image keeps turning while
        // input is held. Each axis component becomes degrees about the matching axis. Multiplying
        // on the right applies the turn in local space.
        _productImage_T.localRotation *= Quaternion.Euler( InputManager.GetAxisDirection( false ) * _imageTurnSpeed * Time.deltaTime );

        // The card closes on the Action button, not on Cancel.
        if ( InputManager.CheckButtonDown ( InputManager.Action.ACTION ) ) {
            _closeCallback();
            AudioManager.instance.PlaySFX( SFX.MENU_CANCEL );
        }
    }
    
    public void SetCallbacks ( System.Action onClose )
    {
        _closeCallback = onClose;
    }

    public void SetImageFront( Sprite sprite )
    {
        _pos = _productImage_Front_T.localPosition;
        // Drops the sprite by half its scaled height. A centre-pivoted sprite then hangs with its
        // top edge at its parent's origin. For a 4-unit-tall sprite at y scale 0.5, y becomes -1.
        _pos.y = -sprite.bounds.size.y * 0.5f * _productImage_Front_T.localScale.y;
        _productImage_Front_T.localPosition = _pos;
        _productImage_Front.sprite = sprite;
    }

    public void SetImageBack( Sprite sprite, bool isFlipX )
    {
        _pos = _productImage_Back_T.localPosition;
        _pos.y = -sprite.bounds.size.y * 0.5f * _productImage_Back_T.localScale.y;
        _productImage_Back_T.localPosition = _pos;
        _productImage_Back.sprite = sprite;
        _productImage_Back.flipX = isFlipX;
    }
    
    public void SetName( string name )
    {
        _name.text = name;

        // Example: a measured width of 500 gives 580, which is raised to the 700 minimum; a width
        // of 800 gives 880.
        float w = _textGen.GetPreferredWidth ( name, _textGenSettings ) + _nameBorder_Left + _nameBorder_Right;

        if ( w < _nameWidth_Def ) w = _nameWidth_Def;

        _name_Panel_T.sizeDelta = new Vector2 ( w, _name_Panel_T.sizeDelta.y );
    }

    public void SetDescription ( string desc )
    {
        _description.text = desc;
    }
    
    public void SetPrice( string price )
    {
        _price.text = price;
    }

    public void SetDiscount( bool state )
    {
        if ( state ) { _price_Bg.color = _discountPriceColor; }
        else { _price_Bg.color = _defPriceColor; }
    }

    public void SetPreviousPrice ( string price )
    {
        _prevPrice.text = price;
    }

    public void ShowPreviousPrice ( bool state )
    {
        _prevPrice_GO.SetActive(state);
    }

    public void SetBarcode ( List<int> barsWidths )
    {
        // Entries alternate bar, gap, bar, gap, starting with a bar. Only even entries place a
        // bar, but every entry advances x. Widths 3, 2, 5, 1 give a 3-wide bar at x 0 and a 5-wide
        // bar at x 5.
        int lastChild = 0;
        Vector2 pos = Vector2.zero;

        // Every bar is shrunk to zero first, so bars left over from a longer earlier code
        // disappear.
        for ( int c = 0; c < _bars_Ts.Length; c++ ) {
            _bars_Ts[ c ].sizeDelta = Vector2.zero;
        }

        // The number of bars placed, half the entries rounded up, must not exceed _bars_Ts.Length.
        for ( int c = 0; c < barsWidths.Count; c++ ) {
            if ( c % 2 == 0 ) {
                _defBarSize.x = barsWidths[ c ];
                _bars_Ts[ lastChild ].sizeDelta = _defBarSize;
                _bars_Ts[ lastChild ].anchoredPosition = pos;
                lastChild++;
            }
            
            pos.x += barsWidths[ c ];
        }
    }
}
