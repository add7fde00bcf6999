/*
 * Presents a postcard prefab with an intro animation and lets the player turn it before closing.
 * SetPostcard creates an inactive instance under the postcard transform; Show resets rotation and
 * scale, activates it and starts the intro. During the intro the background fades in over 0.5 s
 * while the card scales and spins along curves over 2 s. After the intro, input rotates the card,
 * and the close button depends on the destination, each calling its own callback. Hide destroys
 * the instance, so SetPostcard must come before every Show, because Show uses the instance
 * directly.
 */
using UnityEngine;
using UnityEngine.UI;

public class GetPostcardPanel : Panel
{
	public enum Destinations
	{
		GET_POSTCARD,
		COLLECTION
	}

	// magic numeros
	const float _bgShowTime = 0.5f;
	const float _showTime = 2f;
	const float _pcardTurnSpeed = 90f;
	const float _pcardScale = 750f;

	[SerializeField]
	private Transform _postcardT;
	[SerializeField]
	private Text _labelText;
	[SerializeField]
	private Image _bg;

	[SerializeField]
	private ParticleSystem _particles;

	[SerializeField]
	private Light _light;
	
	[SpaceAttribute(10)]
	[SerializeField]
	AnimationCurve _pcardScaleCurve;
	[SerializeField]
	AnimationCurve _pcardTurnCurve;
	
	private System.Action _closeCallback;
	private System.Action _closeInCollectionCallback;

	private RectTransform _postcard_RT;
	private Color _initialBgColor;
	private Vector3 _initialPcardRotation;
	private GameObject _postcardGO;


	private bool _isShowing;
	private float _bgT;
	private float _showT;
	private Destinations _curDestination;
	private bool _isShowingWithParticles;
	private Vector2 _initialPivotPos;

	//____________________________________________________________________________________________________________________________

	// PUBLIC METHODS
	//____________________________________________________________________________________________________________________________

	public override void Init()
	{
		base.Init();

		_initialBgColor = _bg.color;
		// Kept so that every Show restarts the spin from the authored angle.
		_initialPcardRotation = _postcardT.localEulerAngles;
		_postcard_RT = _postcardT.GetComponent<RectTransform>();
		// Base position; SetPostcard adds each offset to this value, so offsets do not accumulate.
		_initialPivotPos = _postcard_RT.anchoredPosition;
		_light.enabled = false;
	}
	public override void Show()
	{
		base.Show();

		_postcardT.localEulerAngles = _initialPcardRotation;
		_postcardT.localScale = Vector3.zero;
		_postcardGO.SetActive(true);
		_bg.color = Color.clear;
		_bgT = 0f;
		_showT = 0f;
		_isShowing = true;
	}
	public override void Hide()
	{
		base.Hide();

		_light.enabled = false;
		if (_postcardGO != null)
		{
			Destroy(_postcardGO);
			_postcardGO = null;
		}
	}

	private void Update()
	{
		if (IsActive && !_isLocked)
		{
			if (_isShowing)
			{
				OnShow();
			}
			else
			{
				CheckControls();
			}
		}
	}
	private void OnShow()
	{
		_bgT += Time.deltaTime / _bgShowTime;
		if (_bgT >= 1f)
		{
			_bgT = 1f;
		}

		// Particles start once intro progress reaches a quarter, 0.5 s into the 2 s intro;
		// clearing the flag means they start only once per SetPostcard.
		if (_isShowingWithParticles && _showT >= 0.25f)
		{
			_isShowingWithParticles = false;
			_particles.Play(true);
		}
		
		// _showT is not clamped, so the last intro frame can evaluate the curves slightly past 1.
		_showT += Time.deltaTime / _showTime;
		if (_showT >= 1f)
		{
			_isShowing = false;
		}

		_bg.color = Color.Lerp(Color.clear, _initialBgColor, _bgT);

		// The card's uniform scale is 750 times the curve value.
		_postcardT.localScale = _pcardScale * _pcardScaleCurve.Evaluate(_showT) * Vector3.one;
		// The curve value times 360 is the spin in degrees about Y on top of the initial rotation;
		// for example, 0.5 gives a 180° turn.
		_postcardT.localRotation = Quaternion.Euler(_initialPcardRotation + Vector3.up * _pcardTurnCurve.Evaluate(_showT) * 360f);
	}


	private void CheckControls()
	{
		// Rotation is multiplied onto the current one, so turning accumulates at up to 90° per
		// second per axis.
		_postcardT.localRotation *= Quaternion.Euler(InputManager.GetAxisDirection() * _pcardTurnSpeed * Time.deltaTime);
		
		// Cancel closes it in the collection and Action closes it after receiving a postcard; both
		// play the same sound and leave hiding to the callback.
		if ((_curDestination == Destinations.COLLECTION && InputManager.CheckButtonDown(InputManager.Action.CANCEL)) ||
			(_curDestination == Destinations.GET_POSTCARD && InputManager.CheckButtonDown(InputManager.Action.ACTION)))
		{
			AudioManager.instance.PlaySFX(SFX.MENU_CANCEL);
			if (_curDestination == Destinations.GET_POSTCARD)
			{
				_closeCallback();
			}
			else if (_curDestination == Destinations.COLLECTION)
			{
				_closeInCollectionCallback();
			}
		}
	}

	public void SetCallbacks(System.Action onClose, System.Action onCloseInCollection)
	{
		_closeCallback = onClose;
		_closeInCollectionCallback = onCloseInCollection;
	}
	public void SetPostcard(GameObject prefab, string text, Vector2 pivotOffset, bool withParticles, bool withLight)
	{
		_postcardGO = Instantiate(prefab, _postcardT);
		_postcardGO.SetActive(false);
		_light.enabled = withLight;
		_postcard_RT.anchoredPosition = _initialPivotPos + pivotOffset;
		_labelText.text = text;
		_isShowingWithParticles = withParticles;
	}
	public void SetDestination(Destinations dest)
	{
		_curDestination = dest;
	}
}
