/*
 * Builds a phonebook list at run time and lets the player move through it. AddPhonebookField
 * instantiates one row per entry, placed below the previous one, and adds it to _fields.
 * SetPhonebookField rewrites a row's texts. Show selects the first row, so at least one row must
 * exist before Show. While unlocked, Update reads both axes, moves the pointer and eases the
 * shared foreground camera toward the chosen row. Cancel goes to the back callback.
 */
using UnityEngine;
using System.Collections.Generic;

public class PhonebookPanel : Panel {

#region CONSTS
    const float _controlPauseTime = .25f;
    const float _defKeyBindingFieldPos_Y = -50f;
    const float _keyBindingFieldHeight = 100f;

    const float _transitionCoef = 0.2f;
#endregion

#region INSPECTOR
    [SerializeField] private Transform _phonebookContainer_T;
    [SerializeField] private GameObject _phonebookField_Prefab;

    [Space(10)]
    [SerializeField] private RectTransform _pointerT;
#endregion
    
    /// <summary>
    /// Scratch reference to the row being created or edited.
    /// </summary>
    PhonebookField _tPhonebookField;
    
    /// <summary>
    /// Camera target in panel space. Only y is ever set; x and z stay 0.
    /// </summary>
    Vector3 _transPoint;

    int _lastFieldId;
    int _curFieldId;
	
    float _curPhonebookFieldPos_Y;

    Vector3 _lastDir;
	float _controlT;
	
	Vector2 _pointerPos;

    List<ISettings> _fields;
	
    System.Action _back_Callback;

    public override void Init()
    {
        base.Init();

        _fields = new List<ISettings>();

		_pointerPos = _pointerT.anchoredPosition;
    }
    
    public override void Show ()
    {
        base.Show();
		
        // Clears the highlight on the row chosen the last time the panel was open, before jumping
        // back to row 0.
        _fields[ _curFieldId ].OnChosen( false, 0 );

        _curFieldId = 0;
        _controlT = 0f;

        _fields[ _curFieldId ].OnChosen( true, 0 );
		SetPointerPosition( _fields[ _curFieldId ].GetPosition().y);
    }

    private void Update()
    {
        // The camera easing is skipped while locked, as well as the controls.
        if ( IsActive && !_isLocked ) {
            CheckControls();
			OnCameraTransition();
        }
    }

    private void CheckControls ()
    {
        Vector3 dir = InputManager.GetAxisDirection( useDown: true );
        bool pressed = false;

        _controlT -= Time.deltaTime / _controlPauseTime;

        if ( _controlT <= 0f ) { _controlT++; pressed = true; }

        if ( _lastDir.x == 0f && dir.x != 0f ) {
            pressed = true; _controlT = 1f;
        } else if ( _lastDir.x != 0f ) {
            if ( ( _lastDir.x > 0f && dir.x < 0f ) || ( _lastDir.x < 0f && dir.x > 0f ) ) { pressed = true; _controlT = 1f; }
        }

        // Vertical input shares the repeat timer with horizontal input, so holding either axis
        // repeats every 0.25 s.
        if ( _lastDir.y == 0f && dir.y != 0f ) {
            pressed = true; _controlT = 1f;
        } else if ( _lastDir.y != 0f ) {
            if ( ( _lastDir.y > 0f && dir.y < 0f ) || ( _lastDir.y < 0f && dir.y > 0f ) ) { pressed = true; _controlT = 1f; }
        }

        if ( pressed ) {

            // Horizontal input wins. x moves between rows with wrap-around; y only asks the
            // current row to step its own value forward or back.
            if ( dir.x > 0f ) {
                _fields[ _curFieldId ].OnChosen ( false, 0 );
                _curFieldId = ( _curFieldId + 1 ) % _fields.Count;
                _fields[ _curFieldId ].OnChosen ( true, 0 );
                SetPointerPosition ( _fields[ _curFieldId ].GetPosition().y );
                AudioManager.instance.PlaySFX( SFX.MENU_DOWN );
            } else if ( dir.x < 0f ) {
                _fields[ _curFieldId ].OnChosen ( false, 0 );
                _curFieldId--;
                if ( _curFieldId < 0 ) _curFieldId = _fields.Count - 1;
                _fields[ _curFieldId ].OnChosen ( true, 0 );
                SetPointerPosition ( _fields[ _curFieldId ].GetPosition().y );
                AudioManager.instance.PlaySFX( SFX.MENU_UP );
            }else if ( dir.y > 0f ) {
				_fields[ _curFieldId ].OnChosen_Next();
                AudioManager.instance.PlaySFX( SFX.MENU_UP );
            } else if ( dir.y < 0f ) {
				_fields[ _curFieldId ].OnChosen_Previous();
                AudioManager.instance.PlaySFX( SFX.MENU_DOWN );
            }
        }

		// For rows 0 to 3 the camera target stays at y 0. From row 4 on, the target follows the
		// chosen row's y. It is recomputed only when the row changes.
		if ( _curFieldId != _lastFieldId ) {
			if ( _curFieldId < 4 ) _transPoint.y = 0f;
			else _transPoint.y = _fields[ _curFieldId ].GetPosition().y;
		}

        _lastDir = dir;
        _lastFieldId = _curFieldId;

		if ( InputManager.CheckButtonDown( InputManager.Action.CANCEL ) ) {
			_back_Callback();
			AudioManager.instance.PlaySFX( SFX.MENU_CANCEL );
		}
    }
	
	private void OnCameraTransition () {
		// Moves 20% of the remaining distance each frame toward the target, converted to world
		// space by the panel's transform. After 5 frames, 0.8^5 (about 33%) of the gap remains.
		GUIHandler.CameraFgTransform.position = Vector3.Lerp ( GUIHandler.CameraFgTransform.position, _transform.TransformPoint ( _transPoint ), _transitionCoef );
	}
	
	private void SetPointerPosition ( float posY ) {
		_pointerPos.y = posY;
		_pointerT.anchoredPosition = _pointerPos;
	}

    public void SetCallbacks( System.Action onBack )
    {
        _back_Callback = onBack;
    }
	
    /// <summary>
    /// The running y starts at 0 and drops by 100 per row, so rows sit at 0, -100, -200 and so on.
    /// The left text gets the number and the right text gets the name.
    /// </summary>
    public void AddPhonebookField ( string name, string number ) {
        _tPhonebookField = Instantiate( _phonebookField_Prefab, _phonebookContainer_T ).GetComponent<PhonebookField> ();

        _tPhonebookField.SetPosition ( new Vector2( 0, _curPhonebookFieldPos_Y ) );
        _curPhonebookFieldPos_Y -= _keyBindingFieldHeight;

        _tPhonebookField.SetTextLeft ( number );
        _tPhonebookField.SetTextRight ( name );

        _fields.Add ( _tPhonebookField );
    }

    public void SetPhonebookField ( int id, string name, string number ) {
        // id is the row's index in insertion order. The cast holds because AddPhonebookField adds
        // only PhonebookField rows.
        _tPhonebookField = (PhonebookField)_fields[ id ];
        _tPhonebookField.SetTextLeft ( number );
        _tPhonebookField.SetTextRight ( name );
    }
}
