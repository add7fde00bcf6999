/*
 * Drives the pause menu: a stack of buttons navigated with the horizontal axis, a pointer that
 * follows the chosen button, and item sprites that drift inside a border around the panel. Init
 * hides the items and builds sixteen border slots. Callers then use ResetItemPositions and SetItem
 * to place sprites on random free slots. Each frame, Update handles input while unlocked and,
 * whenever the panel is visible, pushes escaped items back toward the centre. Accept runs the
 * chosen button's click and Cancel calls the continue callback, so SetCallbacks must be called
 * before input arrives.
 */
using UnityEngine;
using UnityEngine.UI;

public class PauseMenuPanel : Panel {

#region CONSTS
    /// <summary>
    /// Seconds between repeated moves while a direction is held. _controlT falls from 1 to 0 over
    /// this time.
    /// </summary>
    const float _controlPauseTime = .25f;

    const float _minItemForce = 200f;
    const float _maxItemForce = 300f;

    /// <summary>
    /// The border rectangle is the panel size times this. It is used both for the spawn slots and
    /// for the bounce-back check.
    /// </summary>
    const float _itemBorderScale = 1.2f;
#endregion

#region INSPECTOR
    [SerializeField] private Transform _itemsContainer;
    [SerializeField] private PauseMenuItem[] _items;

    [SerializeField] private PauseMenuButton[] _buttons;

    [Space(10)]
    [SerializeField] private RectTransform _pointerT;
#endregion

    /// <summary>
    /// Sixteen slot positions, four per side, filled by InitPositions. _itemsPosIds holds the
    /// indices of the slots not yet taken.
    /// </summary>
    private Vector2[] _itemsPositions;

    private System.Collections.Generic.List<int> _itemsPosIds;

    private System.Action _continueCallback;
    private System.Action _settingsCallback;
    private System.Action _collectionCallback;
    private System.Action _menuCallback;

    int _curButtonId;
    Vector3 _lastDir;
    float _controlT;

    Vector2 _pointerPos;

    public override void Init()
    {
        base.Init();

        // The items live under a separate container, so the panel's scale is copied to it. This
        // puts their local positions in the same units as _transform.sizeDelta.
        _itemsContainer.localScale = _transform.localScale;

        for ( int c = 0; c < _items.Length; c++ ) {
            _items[ c ].Init();
            _items[ c ].SetActive( false );
        }

        InitPositions();

        // Keeps the pointer's x. Later only y is changed, to follow the chosen button.
        _pointerPos = _pointerT.anchoredPosition;
    }

    public override void Show ()
    {
        base.Show();

        for ( int c = 0; c < _buttons.Length; c++ )
            _buttons[ c ].SetState ( false );

        // Zero makes the first CheckControls frame count as a repeat tick.
        _controlT = 0f;

        _curButtonId = 0;
        _buttons[ _curButtonId ].SetState ( true );
        _pointerPos.y = _buttons[ _curButtonId ].GetPosition().y;
        _pointerT.anchoredPosition = _pointerPos;
    }

    public override void Hide ()
    {
        base.Hide();

        for ( int c = 0; c < _items.Length; c++ ) {
            if ( _items[ c ].IsActive ) _items[ c ].SetActive( false );
        }
    }

    private void Update()
    {
        // Items keep bouncing while the panel is locked; only input waits for the unlock.
        if ( IsActive ) {
            if ( !IsLocked ) CheckControls();
            UpdateItems();
        }
    }

    private void InitPositions()
    {
        // Trace for sizeDelta (800, 400): size is (960, 480). The top edge gets x = -480, -280,
        // -80, 120 at y = 240 (step 800/4). The right edge gets x = 480 with y = 240, 140, 40, -60
        // (step 400/4). The bottom edge runs right to left and the left edge bottom to top, both
        // stepping by height/4.
        int res = 4;

        float offset = 0;

        Vector2 size = _transform.sizeDelta * _itemBorderScale;

        _itemsPositions = new Vector2[ res * 4 ];
        _itemsPosIds = new System.Collections.Generic.List<int>( _itemsPositions.Length );

        for ( int c = 0; c < res; c++ ) {
            offset = c * ( _transform.sizeDelta.x / res );

            _itemsPositions[ c ] = new Vector3( -size.x * .5f + offset, size.y * .5f );
        }

        for ( int c = 0; c < res; c++ ) {
            offset = c * ( _transform.sizeDelta.y / res );

            _itemsPositions[ c + res ] = new Vector3( size.x * .5f, size.y * .5f - offset );
        }

        for ( int c = 0; c < res; c++ ) {
            offset = c * ( _transform.sizeDelta.y / res );

            _itemsPositions[ c + res * 2 ] = new Vector3( size.x * .5f - offset, -size.y * .5f  );
        }

        for ( int c = 0; c < res; c++ ) {
            offset = c * ( _transform.sizeDelta.y / res );

            _itemsPositions[ c + res * 3 ] = new Vector3( -size.x * .5f, -size.y * .5f + offset  );
        }
    }

    private void UpdateItems()
    {
        Vector2 size = _transform.sizeDelta * _itemBorderScale;

        for ( int c = 0; c < _items.Length; c++ ) {
            // IsForceApplied marks an item that has already been pushed back once. It stays set
            // until the item is inside the border again, so an escaping item gets one push, not
            // one per frame.
            if ( _items[ c ].IsActive && !_items[ c ].IsForceApplied ) {
                if ( !_items[ c ].CheckInsideBorder( size ) ) {
                    // Points from the item toward the container origin, turned by up to 30 degrees
                    // either way about z.
                    Vector3 rndDir = ( Quaternion.Euler( Vector3.forward * Random.Range( -30f, 30f ) ) * -_items[ c ].Transform.localPosition.normalized );
                    _items[ c ].ApplyForce( Random.Range( _minItemForce, _maxItemForce ) * Time.deltaTime * rndDir );
                    _items[ c ].IsForceApplied = true;
                }
            } else if ( _items[ c ].IsActive && _items[ c ].IsForceApplied ) {
                if ( _items[ c ].CheckInsideBorder( size ) ) _items[ c ].IsForceApplied = false;
            }
        }
    }

    private void CheckControls ()
    {
        Vector3 dir = InputManager.GetAxisDirection( useDown: true );
        bool pressed = false;

        // At 60 fps, holding right moves once on the press frame (timer reset to 1), again after
        // 15 frames when the timer reaches 0, and then every 0.25 s. The ++ keeps the overshoot,
        // so the interval stays even.
        _controlT -= Time.deltaTime / _controlPauseTime;

        if ( _controlT <= 0f ) { _controlT++; pressed = true; }

        // A new press from neutral, or a flip to the opposite side, moves at once and restarts the
        // wait.
        if ( _lastDir.x == 0f && dir.x != 0f ) {
            pressed = true; _controlT = 1f;
        } else if ( _lastDir.x != 0f ) {
            if ( ( _lastDir.x > 0f && dir.x < 0f ) || ( _lastDir.x < 0f && dir.x > 0f ) ) { pressed = true; _controlT = 1f; }
        }

        // Only x is read. Positive x moves to the next button with wrap-around; negative x moves
        // to the previous one, wrapping from 0 to the last.
        if ( pressed && dir.x > 0f ) {
            _buttons[ _curButtonId ].SetState ( false );
            _curButtonId = ( _curButtonId + 1 ) % _buttons.Length;
            _buttons[ _curButtonId ].SetState ( true );
            _pointerPos.y = _buttons[ _curButtonId ].GetPosition().y;
            _pointerT.anchoredPosition = _pointerPos;
            AudioManager.instance.PlaySFX( SFX.MENU_DOWN );
        } else if ( pressed && dir.x < 0f ) {
            _buttons[ _curButtonId ].SetState ( false );
            _curButtonId--;
            if ( _curButtonId < 0 ) _curButtonId = _buttons.Length - 1;
            _buttons[ _curButtonId ].SetState ( true );
            _pointerPos.y = _buttons[ _curButtonId ].GetPosition().y;
            _pointerT.anchoredPosition = _pointerPos;
            AudioManager.instance.PlaySFX( SFX.MENU_UP );
        }

        _lastDir = dir;

        // Accept wins over Cancel when both are pressed in the same frame.
        if ( InputManager.CheckButtonDown( InputManager.Action.ACCEPT ) ) {
            _buttons[ _curButtonId ].OnClicked();
            AudioManager.instance.PlaySFX( SFX.MENU_ACCEPT );
        } else if ( InputManager.CheckButtonDown( InputManager.Action.CANCEL ) ) {
            OnContinueClicked();
            AudioManager.instance.PlaySFX( SFX.MENU_CANCEL );
        }
    }

    public void SetCallbacks ( System.Action onContinue, System.Action onSettings, System.Action onCollection, System.Action onMenu )
    {
        _continueCallback = onContinue;
        _settingsCallback = onSettings;
        _collectionCallback = onCollection;
        _menuCallback = onMenu;
    }

    /// <summary>
    /// Refills the free-slot pool with all sixteen indices. It must run before SetItem, because
    /// InitPositions leaves the pool empty.
    /// </summary>
    public void ResetItemPositions ()
    {
        _itemsPosIds.Clear();

        for ( int c = 0; c < _itemsPositions.Length; c++ )
            _itemsPosIds.Add( c );
    }

    public void SetItem ( int id, Sprite sprite )
    {
        // A null sprite hides the item and takes no slot. Otherwise a random free slot is removed
        // from the pool, so items never share a slot until the next ResetItemPositions.
        if ( sprite != null) {
            int rndId = Random.Range( 0, _itemsPosIds.Count );
            _items[ id ].SetSprite( sprite );
            _items[ id ].SetPosition ( _itemsPositions[ _itemsPosIds[ rndId ] ] );
            _itemsPosIds.RemoveAt( rndId );
            _items[ id ].SetActive( true );
            // The starting push uses the same inward, randomly turned direction as the bounce in
            // UpdateItems.
            Vector3 rndDir = ( Quaternion.Euler( Vector3.forward * Random.Range( -30f, 30f ) ) * -_items[ id ].Transform.localPosition.normalized );
            _items[ id ].ApplyForce( Random.Range( _minItemForce, _maxItemForce ) * Time.deltaTime * rndDir );
        } else {
            _items[ id ].SetActive( false );
        }
    }

    public void OnContinueClicked ()
    {
        _continueCallback();
    }

    public void OnSettingsClicked ()
    {
        _settingsCallback();
    }

    public void OnCollectionClicked ()
    {
        _collectionCallback();
    }

    public void OnMenuClicked ()
    {
        _menuCallback();
    }
}
