/*
 * Base for UI panels that each own a Canvas. Init caches the Canvas and RectTransform. Show and
 * Hide toggle the canvas and the lock flag. Derived panels read IsActive and IsLocked in their
 * Update to decide whether to handle input. Init must run before IsActive, Show or Hide are used,
 * because _canvas is assigned only there.
 */
using UnityEngine;
using System.Collections;

public class Panel : MonoBehaviour {

	protected Canvas _canvas;
	protected RectTransform _transform;

	/// <summary>
	/// While set, Lock(bool) does nothing until LockOverride(false) clears it. Lock(), Unlock(),
	/// Show and Hide still change _isLocked.
	/// </summary>
	protected bool _isLockedOverrided = false;
	protected bool _isLocked = false;

	#region GETTERS
	public bool IsActive { get { return ( _canvas.enabled ); } }
    public bool IsLocked { get { return ( _isLocked ); } }
    public bool IsLockedOverrided { get { return ( _isLockedOverrided ); } }

	public Canvas Canvas { get { return ( _canvas ); } }
	/// <summary>
	/// Fetched on first use, so it works before Init has run.
	/// </summary>
	public RectTransform Transform { get {

		if ( _transform == null ) _transform = GetComponent<RectTransform>();

		return ( _transform );
	} }
	#endregion
	
	public virtual void Init () {
		_canvas = GetComponent<Canvas>();
		if ( _transform == null ) _transform = GetComponent<RectTransform>();

		//Canvas Scaler
		if ( _canvas.renderMode == RenderMode.WorldSpace ) { 
			// Keeps the height and sets the width to height times the screen aspect. For example,
			// height 1080 on a 1920x1080 screen gives width 1920.
			_transform.sizeDelta = new Vector2( 
					_transform.sizeDelta.y * ( (float)Screen.width / (float)Screen.height ),
					_transform.sizeDelta.y ); 
		}
	}

	public virtual void Show () {
		_canvas.enabled = true;
		_isLocked = false;
	}

	public virtual void Hide () {
		_canvas.enabled = false;
		_isLocked = true;
	}

	#region LOCKS
    public virtual void LockOverride ( bool state ) {
		_isLocked = state;
		_isLockedOverrided = state;
    }

    public virtual void Lock ( bool state ) {
        if ( _isLockedOverrided ) return;
        if ( state ) Lock();
        else Unlock();
    }

    public virtual void Lock () {
		_isLocked = true;
    }

    public virtual void Unlock () {
		_isLocked = false;
    }

    /// <summary>
    /// The unlock happens only after the current frame is rendered. Update calls earlier in this
    /// frame still see the panel as locked.
    /// </summary>
    public virtual void Unlock_EndFrame () {
        StartCoroutine( _onUnlock() );
    }

    private IEnumerator _onUnlock () {
        yield return new WaitForEndOfFrame();
        Unlock();
    }
    #endregion

    public virtual void SetScreenSize ( float width, float height ) {
		_transform.sizeDelta = new Vector2( width, height );
    }
}
