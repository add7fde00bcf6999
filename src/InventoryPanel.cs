/*
 * Briefly shows the inventory slots with an arrow over the chosen one. SetChosenSlot shows the
 * panel and enters SHOWING, where progress rises over 0.5 s and drives each slot's UpdateManually
 * and the arrow scale. IDLE holds everything fully visible for 3 s, then HIDING runs the same
 * animation backwards and hides the panel. A new selection in any state restarts SHOWING from the
 * current progress.
 */
using UnityEngine;
using UnityEngine.UI;

public class InventoryPanel : Panel
{
	private enum States
	{
		IDLE,
		SHOWING,
		HIDING
	}

	const float _visibilityTime = 3f;
	const float _showTime = 0.5f;
	/// <summary>
	/// Vertical arrow offsets from the slot: -140 when the slot shows an item icon, -75 when it is
	/// empty.
	/// </summary>
	const float _arrowY = -140f;
	const float _arrowY_Empty = -75f;

	[SerializeField]
	private InventorySlot[] _inventorySlots;
	[SerializeField]
	private RectTransform _arrow;

	[SerializeField]
	private AnimationCurve _showCurve;
	[SerializeField]
	private AnimationCurve _selectCurve;

	//____________________________________________________________________________________________________________________________
	private float _visT;
	private float _showT;
	private int _chosenSlotId;
	private States _curState;

	//____________________________________________________________________________________________________________________________

	// PUBLIC METHODS
	//____________________________________________________________________________________________________________________________

	public override void Init()
	{
		base.Init();

		// Both curves are handed to InventorySlot statically and shared by every slot.
		InventorySlot.InitStatic(_selectCurve, _showCurve);

		for (int i=0; i<_inventorySlots.Length; i++)
		{
			_inventorySlots[i].Init();
			// Slots start at progress 0 and the arrow at scale 0, so nothing shows until the first
			// SetChosenSlot.
			_inventorySlots[i].UpdateManually(0);
		}

		_arrow.anchoredPosition = _inventorySlots[_chosenSlotId].GetPosition() + Vector2.up * _arrowY_Empty;
		_arrow.localScale = Vector3.zero;
	}

	private void Update()
	{
		if (IsActive && !_isLocked)
		{
			UpdateSlots();
		}
	}

	private void UpdateSlots()
	{
		switch (_curState)
		{
			case States.IDLE: 		OnIdle();	break;
			case States.SHOWING: 	OnShow(); 	break;
			case States.HIDING: 	OnHide(); 	break;
		}
	}

	private void OnShow()
	{
		_showT += Time.deltaTime / _showTime;
		if (_showT >= 1)
		{
			_showT = 1;
			// The idle timer resets here, so every completed show is followed by a full 3 s of
			// visibility.
			_visT = 0;
			_curState = States.IDLE;
		}

		for (int i=0; i<_inventorySlots.Length; i++)
		{
			_inventorySlots[i].UpdateManually(_showT);
		}
		_arrow.localScale = Vector3.one * _showCurve.Evaluate(_showT);
	}
	private void OnHide()
	{
		_showT -= Time.deltaTime / _showTime;
		if (_showT <= 0)
		{
			_showT = 0;
			_curState = States.IDLE;
			Hide();
		}

		for (int i=0; i<_inventorySlots.Length; i++)
		{
			_inventorySlots[i].UpdateManually(_showT);
		}
		_arrow.localScale = Vector3.one * _showCurve.Evaluate(_showT);
	}
	private void OnIdle()
	{
		// Example: at 60 fps each frame adds about 0.0056, so HIDING begins after about 180
		// frames.
		_visT += Time.deltaTime / _visibilityTime;
		if (_visT >= 1)
		{
			_visT = 0;
			_curState = States.HIDING;
		}
		for (int i=0; i<_inventorySlots.Length; i++)
		{
			_inventorySlots[i].UpdateManually(1);
		}
	}


	public void SetItem(int slotId, Sprite s)
	{
		_inventorySlots[slotId].SetItem(s);
	}
	public void SetChosenSlot(int id)
	{
		_curState = States.SHOWING;
		Show();
		// The old slot is deselected before the index changes; on the first call that is slot 0,
		// the default.
		_inventorySlots[_chosenSlotId].Deselect();
		_chosenSlotId = id;
		_inventorySlots[_chosenSlotId].Select();
		// The arrow offset is chosen by whether the newly chosen slot holds an item icon.
		_arrow.anchoredPosition = _inventorySlots[_chosenSlotId].GetPosition() + Vector2.up * (_inventorySlots[_chosenSlotId].IsItemIconSet() ? _arrowY : _arrowY_Empty);
	}
}
