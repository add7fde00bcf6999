/*
 * A settings row with a coloured background, foreground graphics, an option label and a bar whose
 * length shows a value. Choosing swaps its colours. Next and previous input goes to the inspector
 * BoolEvent (true for next, false for previous) when it has any persistent listener, and otherwise
 * to the actions from SetCallbacks.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using UnityEngine.Events;

public class SettingsField : MonoBehaviour, ISettings
{
	[Serializable]
	public class BoolEvent : UnityEvent<bool>
	{
	}

	private const float _bgBar_UV_Width = 4F;
	private const float _bgBar_Width = 300F;

	[SerializeField] private int _typeId;
	[SerializeField] private RectTransform _transform;
	[SerializeField] private Image _bg;
	[SerializeField] private Graphic[] _fgGraphics;
	[SerializeField] private Text _optionText;
	[SerializeField] private RawImage _bgBar_Image;

	[Space(10)]
	[SerializeField] private Color _chosenColor;
	[SerializeField] private Color _unchosenColor;
	[SerializeField] private Color _bgBar_ChosenColor;
	[SerializeField] private Color _bgBar_UnchosenColor;

	[Space(10)]
	[SerializeField] private BoolEvent _onChosen_Serialized;
	//When a serialized callback is set, use it instead of the direct one
	private Action _onChosen_Next;
	private Action _onChosen_Prev;
	
	private RectTransform _bgBar_T;
	private Rect _bgBar_Rect = new Rect(0.0F, 0.0F, 1.0F, 1.0F);
	private Vector2 _bgBar_Size = Vector2.zero;

	/// <summary>
	/// Colours swap between background and foreground: a chosen row gets the chosen colour behind
	/// and the unchosen colour on its graphics, and the reverse when not chosen. A null background
	/// or bar image is skipped.
	/// </summary>
	public void SetState(bool isChosen)
	{
		if(isChosen)
		{
			if(_bg != null)
			{
				_bg.color = _chosenColor;
			}
			
			if(_fgGraphics.Length > 0)
			{
				for(int i = 0; i < _fgGraphics.Length; i++)
				{
					_fgGraphics[i].color = _unchosenColor;
				}
			}

			if(_bgBar_Image != null)
			{
				_bgBar_Image.color = _bgBar_ChosenColor;
			}
		}
		else
		{
			if(_bg != null)
			{
				_bg.color = _unchosenColor;
			}
			
			if(_fgGraphics.Length > 0)
			{
				for(int i = 0; i < _fgGraphics.Length; i++)
				{
					_fgGraphics[i].color = _chosenColor;
				}
			}

			if(_bgBar_Image != null)
			{
				_bgBar_Image.color = _bgBar_UnchosenColor;
			}
		}
	}

	public int GetTypeId()
	{
		return _typeId;
	}

	public Vector2 GetPosition()
	{
		return _transform.anchoredPosition;
	}

	public void SetCallbacks(Action onChosen_Next, Action onChosen_Prev)
	{
		_onChosen_Next = onChosen_Next;
		_onChosen_Prev = onChosen_Prev;
	}

	public void SetOptionText(string text)
	{
		_optionText.text = text;
	}
	
	/// <summary>
	/// Scales bar width and UV width together so texture density stays at four UV units per 300
	/// pixels. For value 0.5 the bar is 150 wide with UV width 2. Requires _bgBar_Image to be set;
	/// its RectTransform is looked up on the first call and cached.
	/// </summary>
	public void SetBgBarSize(float value)
	{
		//Size
		if(_bgBar_T == null)
		{
			_bgBar_T = _bgBar_Image.GetComponent<RectTransform>();
		}

		_bgBar_Size = _bgBar_T.sizeDelta;
		_bgBar_Size.x = _bgBar_Width*value;
		
		_bgBar_T.sizeDelta = _bgBar_Size;
		
		//UV
		_bgBar_Rect.width = value*_bgBar_UV_Width;
		
		_bgBar_Image.uvRect = _bgBar_Rect;
	}

	public void OnChosen(bool state, int optionId = 0)
	{
		SetState(state);
	}
	
	public int OnChosen_Next()
	{
		// Unlike SettingsButton, any persistent listener counts here, even one with no target.
		if(_onChosen_Serialized.GetPersistentEventCount() > 0) _onChosen_Serialized.Invoke(true);
		else if(_onChosen_Next != null) _onChosen_Next();
		
		return 0;
	}
	
	public int OnChosen_Previous()
	{
		if(_onChosen_Serialized.GetPersistentEventCount() > 0) _onChosen_Serialized.Invoke(false);
		else if(_onChosen_Prev != null) _onChosen_Prev();
		
		return 0;
	}

	public void OnSelect()
	{
	}

	public void OnDeselect()
	{
	}
	
	public void DestroyNow()
	{
	}
}
