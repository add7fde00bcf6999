/*
 * A UI button that tracks a pressed flag from pointer events or SetState and animates toward it
 * each frame. While the flag is set, a 0–1 blend value rises over 0.2 seconds, and it falls back
 * when the flag clears. The blend drives scale and the background and text colours. Pressing swaps
 * in the pressed sprite and text offset, and releasing restores the sprite, text position and
 * scale captured by Init during Awake. Releasing the pointer over the button fires OnClick, while
 * OnClicked sends the id to a registered callback instead. Highlight mode pauses the blend and
 * applies the pressed text offset and scale directly.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public class CustomButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler
{
	/// <summary>
	/// Seconds for the blend _t to cross the full 0–1 range: at 60 fps each frame adds about 0.0167
	/// / 0.2 ≈ 0.083, so roughly 12 frames.
	/// </summary>
	private const float _stateTime = 0.2f;

	[SerializeField]
	protected Image _background;
	[SerializeField]
	protected Text _text;
	[SerializeField]
	protected Image _highlightImage;
	[SerializeField]
	protected Sprite _pressedSprite;
	public UnityEvent OnClick;
	[SerializeField]
	protected Color _bgPressedColor = Color.white;
	[SerializeField]
	protected Color _textPressedColor = Color.black;
	[SerializeField]
	protected Vector2 _buttonPressedScale = Vector2.one;
	[SerializeField]
	protected Vector2 _pressedTextPosition = Vector2.zero;
	/// <summary>
	/// Passed to the click callback by OnClicked; SetId can change it at runtime.
	/// </summary>
	[SerializeField]
	protected int _id;

	/// <summary>
	/// These captured values are what a release or highlight-off restores; they stay default until
	/// Init runs.
	/// </summary>
	protected Sprite _initialSprite;
	protected RectTransform _textT;
	protected Vector2 _initialTextPosition;
	protected Vector2 _initialScale;
	protected Action<int> _clickCallback;
	protected Action _enterCallback;
	protected Action _exitCallback;
	protected bool _isPressed;
	protected bool _isHighlightActivated;
	/// <summary>
	/// Press blend, 0 when released and 1 when fully pressed, stepped only by CheckState.
	/// </summary>
	protected float _t;
	protected GameObject _gameObject;
	protected RectTransform _transform;
	protected Graphic _graphic;
	protected bool _isToUpdate;
	/// <summary>
	/// Colours captured at Init that serve as the 0 end of each colour lerp.
	/// </summary>
	protected Color _bgColor;
	protected Color _textColor;

	public bool IsInteractable = true;

	private void Awake()
	{
		Init();
	}

	private void Update()
	{
		// While highlighted the blend is frozen, so ActivateHighlight's directly set scale is not
		// overwritten every frame.
		if (!_isHighlightActivated)
		{
			CheckState();
		}
	}

	/// <summary>
	/// _textT is assigned only when _text exists, which is why every text-position write checks
	/// _text first. A RectTransform on this object is required because its scale is read without a
	/// null check.
	/// </summary>
	protected virtual void Init()
	{
		if (_background != null)
		{
			_initialSprite = _background.sprite;
			_bgColor = _background.color;
		}

		if (_text != null)
		{
			_textT = _text.GetComponent<RectTransform>();
			_initialTextPosition = _textT.anchoredPosition;
			_textColor = _text.color;
		}

		_gameObject = gameObject;
		_graphic = GetComponent<Graphic>();
		_transform = GetComponent<RectTransform>();

		_initialScale = _transform.localScale;
	}

	/// <summary>
	/// t is the blend before this frame's step, so colours are reassigned only when _t moved; scale
	/// is written every call. Only the x of _buttonPressedScale is used as a uniform factor:
	/// initial scale 1, x = 0.9 and _t = 0.5 give 0.95.
	/// </summary>
	protected virtual void UpdateState(float t)
	{
		_transform.localScale = Vector2.Lerp(_initialScale, _initialScale * _buttonPressedScale.x, _t);

		if (_background != null && t != _t)
		{
			_background.color = Color.Lerp(_bgColor, _bgPressedColor, _t);
		}
		if (_text != null && t != _t)
		{
			_text.color = Color.Lerp(_textColor, _textPressedColor, _t);
		}
	}

	private void CheckState()
	{
		// The old value is kept so UpdateState can tell whether the blend changed this frame.
		float t = _t;
		if (_isPressed)
		{
			_t += Time.deltaTime / _stateTime;
			if (_t > 1f)
			{
				_t = 1f;
			}
		}
		else
		{
			_t -= Time.deltaTime / _stateTime;
			if (_t < 0f)
			{
				_t = 0f;
			}
		}

		UpdateState(t);
	}

	/// <summary>
	/// Sets the pressed look without firing a click. On select, the sprite and text offset change
	/// only when a pressed sprite is assigned, while deselect always restores both.
	/// </summary>
	public virtual void SetState(bool isChosen)
	{
		if (isChosen)
		{
			_isPressed = true;

			if (_pressedSprite != null)
			{
				if (_background != null)
				{
					_background.sprite = _pressedSprite;
				}

				if (_text != null)
				{
					_textT.anchoredPosition = _pressedTextPosition;
				}
			}
		}
		else
		{
			_isPressed = false;

			if (_background != null)
			{
				_background.sprite = _initialSprite;
			}

			if (_text != null)
			{
				_textT.anchoredPosition = _initialTextPosition;
			}
		}
	}

	public void SetId(int id)
	{
		_id = id;
	}

	public int GetId()
	{
		return _id;
	}

	/// <summary>
	/// When set, this callback takes precedence over the OnClick event in OnClicked.
	/// </summary>
	public void SetClickCallback(Action<int> clickCallback)
	{
		_clickCallback = clickCallback;
	}

	public void SetEnterCallback(Action enterCallback)
	{
		_enterCallback = enterCallback;
	}

	public void SetExitCallback(Action exitCallback)
	{
		_exitCallback = exitCallback;
	}

	public void SetText(string text)
	{
		if (_text)
		{
			_text.text = text;
		}
	}

	public void SetActive(bool state)
	{
		_gameObject.SetActive(state);
	}

	/// <summary>
	/// Scale is set to _buttonPressedScale itself rather than multiplied by the initial scale. The
	/// text offset applies even without a pressed sprite. When highlight turns off, Update resumes
	/// stepping from the current _t.
	/// </summary>
	public void ActivateHighlight(bool state)
	{
		_isHighlightActivated = state;

		if (_highlightImage != null)
		{
			_highlightImage.enabled = state;
		}

		if (_text != null)
		{
			if (state)
			{
				_textT.anchoredPosition = _pressedTextPosition;
			}
			else
			{
				_textT.anchoredPosition = _initialTextPosition;
			}
		}

		if (state)
		{
			_transform.localScale = _buttonPressedScale;
		}
		else
		{
			_transform.localScale = _initialScale;
		}
	}

	/// <summary>
	/// Routes to the id callback if one is registered and falls back to the serialized event only
	/// otherwise.
	/// </summary>
	public void OnClicked()
	{
		if (_clickCallback != null)
		{
			_clickCallback(_id);
		}
		else
		{
			OnClick.Invoke();
		}
	}

	public void OnPointerDown(PointerEventData pointerEventData)
	{
		// A press only arms the button; the click is decided on release.
		if (IsInteractable)
		{
			_isPressed = true;

			if (_pressedSprite != null)
			{
				if (_background != null)
				{
					_background.sprite = _pressedSprite;
				}

				if (_text != null)
				{
					_textT.anchoredPosition = _pressedTextPosition;
				}
			}
		}
	}

	public void OnPointerUp(PointerEventData pointerEventData)
	{
		// The flag check means a release counts only if a press is still armed, so an exit in
		// between cancels it. SetState(true) also arms it, so a later release would fire OnClick.
		if (IsInteractable && _isPressed)
		{
			_isPressed = false;

			if (_background != null)
			{
				_background.sprite = _initialSprite;
			}

			if (_text != null)
			{
				_textT.anchoredPosition = _initialTextPosition;
			}

			// Fires the serialized event directly, not the id callback.
			OnClick.Invoke();
		}
	}

	public void OnPointerEnter(PointerEventData eventData)
	{
		if (_enterCallback != null)
		{
			_enterCallback();
		}
	}

	public void OnPointerExit(PointerEventData pointerEventData)
	{
		// The exit callback runs even when the button is not interactable.
		if (_exitCallback != null)
		{
			_exitCallback();
		}

		// Leaving the button cancels an armed press, so a release afterwards does not click.
		if (IsInteractable && _isPressed)
		{
			_isPressed = false;

			if (_background != null)
			{
				_background.sprite = _initialSprite;
			}

			if (_text != null)
			{
				_textT.anchoredPosition = _initialTextPosition;
			}
		}
	}
}
