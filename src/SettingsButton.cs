/*
 * Adapts a pause-menu button to the ISettings interface: it sets its position and label, and on
 * select runs either its inspector-assigned event or a code-assigned action. Choosing it only
 * toggles its state, and the next and previous handlers do nothing and return 0.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using UnityEngine.Events;

public class SettingsButton : PauseMenuButton, ISettings
{
	[Header("SettingsButton")]
	[SerializeField] private int _typeId;
	[SerializeField] private Text _optionText;

	[Space(10)]
	[SerializeField] private UnityEvent _selectCallback_Serialized;
	//When a serialized callback is set, use it instead of the direct one
	private Action _selectCallback;


	public void SetPosition(Vector2 pos)
	{
		_transform.anchoredPosition = pos;
	}

	public void SetCallbacks(Action onSelect)
	{
		_selectCallback = onSelect;
	}
	
	public void SetOptionText(string text)
	{
		_optionText.text = text;
	}
	
	public int GetTypeId()
	{
		return _typeId;
	}
	
	public void OnChosen(bool state, int optionId = 0)
	{
		SetState(state);
	}
	
	public int OnChosen_Next()
	{
		return 0;
	}
	
	public int OnChosen_Previous()
	{
		return 0;
	}

	/// <summary>
	/// The serialized event wins only when at least one persistent listener has a live target;
	/// otherwise the action from SetCallbacks runs. Listeners added at runtime are not counted
	/// here.
	/// </summary>
	public void OnSelect()
	{
		bool shouldInvoke = false;
		for(int i = 0; i < _selectCallback_Serialized.GetPersistentEventCount(); i++)
		{
			if(_selectCallback_Serialized.GetPersistentTarget(i) != null)
			{
				shouldInvoke = true;
				break;
			}
		}

		if(shouldInvoke)
		{
			_selectCallback_Serialized.Invoke();
		}
		else if(_selectCallback != null)
		{
			_selectCallback();
		}
	}
	
	public void DestroyNow()
	{
		Destroy(_gameObject);
	}

	public void OnDeselect()
	{
	}

	public void SetBgBarSize(float value)
	{
	}
}
