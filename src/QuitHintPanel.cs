/*
 * Runs a quit confirmation popup with a set of SettingsButton choices, a pointer, and the same
 * held-direction repeat used by the other menu panels. Show clears every button and selects the
 * second one, so at least two buttons must be assigned. Horizontal input moves between buttons and
 * vertical input steps the chosen button's option. Accept triggers the chosen button's OnSelect,
 * and Cancel closes the popup through the close callback. OnConfirmQuit_Clicked and
 * OnCancelQuit_Clicked run the callbacks passed to SetCallbacks.
 */
using UnityEngine;

public class QuitHintPanel : Panel {

#region CONSTS
    const float _controlPauseTime = .25f;
    const float _defKeyBindingFieldPos_Y = -50f;
    const float _keyBindingFieldHeight = 100f;

    const float _transitionCoef = 0.2f;
#endregion

#region INSPECTOR

    [SerializeField] private SettingsButton[] _confirmResetPopup_Buttons;

    [SerializeField] private RectTransform _pointer_T;
#endregion
	
    private System.Action _quit_Callback;
    private System.Action _close_Callback;

    int _curControlSchemeId;
    int _lastFieldId;
    int _curFieldId;
    /// <summary>
    /// Option index returned by the last vertical step. It is passed to OnChosen whenever another
    /// button becomes chosen, so the option carries across buttons.
    /// </summary>
    int _curKeyOptionId;

    Vector3 _lastDir;
	float _controlT;
	
	Vector2 _pointerPos;
    
    private void Update()
    {
        if ( IsActive && !_isLocked ) {
            CheckControls();
        }
    }

    private void CheckControls ()
    {
        Vector3 dir = InputManager.GetAxisDirection( useDown: true );
        bool pressed = false;

        // The timer falls by 1 every 0.25 s. Reaching zero counts as a move, as does a fresh press
        // or a reversal on either axis.
        _controlT -= Time.deltaTime / _controlPauseTime;

        if ( _controlT <= 0f ) { _controlT++; pressed = true; }

        if ( _lastDir.x == 0f && dir.x != 0f ) {
            pressed = true; _controlT = 1f;
        } else if ( _lastDir.x != 0f ) {
            if ( ( _lastDir.x > 0f && dir.x < 0f ) || ( _lastDir.x < 0f && dir.x > 0f ) ) { pressed = true; _controlT = 1f; }
        }

        if ( _lastDir.y == 0f && dir.y != 0f ) {
            pressed = true; _controlT = 1f;
        } else if ( _lastDir.y != 0f ) {
            if ( ( _lastDir.y > 0f && dir.y < 0f ) || ( _lastDir.y < 0f && dir.y > 0f ) ) { pressed = true; _controlT = 1f; }
        }

        if ( pressed ) {

            // x has priority over y when both are held. x moves the choice with wrap-around; y
            // steps the chosen button's option and keeps the index it returns.
            if ( dir.x > 0f ) {
                _confirmResetPopup_Buttons[ _curFieldId ].OnChosen( false, 0 );
                _curFieldId = ( _curFieldId + 1 ) % _confirmResetPopup_Buttons.Length;
                _confirmResetPopup_Buttons[ _curFieldId ].OnChosen( true, _curKeyOptionId );
                SetPointerPosition ( _confirmResetPopup_Buttons[ _curFieldId ].GetPosition().y );
                AudioManager.instance.PlaySFX( SFX.MENU_DOWN );
            } else if ( dir.x < 0f ) {
                _confirmResetPopup_Buttons[ _curFieldId ].OnChosen( false, 0 );
                _curFieldId--;
                if ( _curFieldId < 0 ) _curFieldId = _confirmResetPopup_Buttons.Length - 1;
                _confirmResetPopup_Buttons[ _curFieldId ].OnChosen( true, _curKeyOptionId );
                SetPointerPosition ( _confirmResetPopup_Buttons[ _curFieldId ].GetPosition().y );
                AudioManager.instance.PlaySFX( SFX.MENU_UP );
            } else if ( dir.y > 0f ) {
                _curKeyOptionId = _confirmResetPopup_Buttons[ _curFieldId ].OnChosen_Next();
                AudioManager.instance.PlaySFX( SFX.MENU_UP );
            } else if ( dir.y < 0f ) {
                _curKeyOptionId = _confirmResetPopup_Buttons[ _curFieldId ].OnChosen_Previous();
                AudioManager.instance.PlaySFX( SFX.MENU_DOWN );
            }
        }

        _lastDir = dir;
        _lastFieldId = _curFieldId;

		// Accept takes priority over Cancel when both are pressed in the same frame.
		if ( InputManager.CheckButtonDown( InputManager.Action.ACCEPT ) ) {
            _confirmResetPopup_Buttons[ _curFieldId ].OnSelect();
			AudioManager.instance.PlaySFX( SFX.MENU_ACCEPT );
        }
		else if ( InputManager.CheckButtonDown( InputManager.Action.CANCEL ) ) {
			OnCancelQuit_Clicked();
			AudioManager.instance.PlaySFX( SFX.MENU_CANCEL );
		}
    }
	
	private void SetPointerPosition ( float posY ) {
		_pointerPos.y = posY;
		_pointer_T.anchoredPosition = _pointerPos;
	}
    
    public override void Init()
    {
        base.Init();

		_pointerPos = _pointer_T.anchoredPosition;
    }
    
    public override void Show ()
    {
        base.Show();

        for ( int c = 0; c < _confirmResetPopup_Buttons.Length; c++ )
            _confirmResetPopup_Buttons[ c ].OnChosen( false, 0 );

        // Both start at 1, so the second button begins chosen, although Show passes option 0 when
        // choosing it.
        _curFieldId = 1;
        _curKeyOptionId = 1;
        _controlT = 0f;

        _confirmResetPopup_Buttons[ 1 ].OnChosen( true, 0 );
		SetPointerPosition( _confirmResetPopup_Buttons[ _curFieldId ].GetPosition().y);
    }

    public void SetCallbacks( System.Action onClose, System.Action onQuit )
    {
        _close_Callback = onClose;
        _quit_Callback = onQuit;
    }
    
    public void OnConfirmQuit_Clicked ()
    {
        _quit_Callback();
    }

    public void OnCancelQuit_Clicked ()
    {
        _close_Callback();
    }
}
