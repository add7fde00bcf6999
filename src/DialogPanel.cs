/*
 * Assigns a fixed pool of text bubbles to speaking characters and keeps the bubbles from
 * overlapping. ShowDialogLine gives a character without a bubble the first free bubble index and
 * records it in a map, while a character that already has one keeps it. When a bubble reports that
 * it is hidden, its index goes back to the free list. While the panel is active and unlocked,
 * Update lets each bubble check its state and visibility; LateUpdate reports each active bubble
 * through UpdateBubbleCallback and then pushes overlapping neighbours apart. Init must run first,
 * and the public callbacks must be set before bubbles start lines, because they are invoked
 * directly.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DialogPanel : Panel
{
	public enum DialogLineState
	{
		NOT_LAST,
		LAST,
		UNDEFINED
	}

	public System.Action<int> EndLineCallback;
	public System.Action<int> StartLineCallback;
	public System.Action<int, bool, float, float>UpdateBubbleCallback;

	[SerializeField]
	private AnimationCurve _showCurve;

	// Text bubbles
	[SerializeField]
	private TextBubble[] _bubbles;
	/// <summary>
	/// Indices into _bubbles that no character holds; taken from the front and returned at the end.
	/// </summary>
	private List<int> _freeBubbleIds;
	/// <summary>
	/// Maps a character id to the index of its bubble in _bubbles, so each character has at most
	/// one bubble.
	/// </summary>
	private Dictionary<int, int> _curBubbleIds;
	/// <summary>
	/// The same character ids as the keys of _curBubbleIds, kept as a list so AdjustBubbles can
	/// sort them by screen x.
	/// </summary>
	private List<int> _curBubbleIdsKeys;
	/// <summary>
	/// Scratch values reused every frame by AdjustBubbles and BubblesSortComparison.
	/// </summary>
	private TextBubble _bubI;
	private TextBubble _bubII;
	private Vector3 _posI;
	private Vector3 _posII;
	private float _rI;
	private float _rII;
	private float _dist;
	private Vector3 _ndir;
	private float _angle;
	/// <summary>
	/// Built once in Init, so the per-frame sort reuses the same delegate.
	/// </summary>
	private System.Comparison<int> _bubbleSortComparison;

	//_____________________________________________________________________

	// PUBLIC METHODS
	//_____________________________________________________________________


	public override void Init()
	{
		base.Init();

		// The panel size and show curve go to TextBubble statically and are shared by every
		// bubble.
		TextBubble.InitStatic(_transform.sizeDelta, _showCurve);
		
		_freeBubbleIds = new List<int>(_bubbles.Length);
		for (int i=0; i<_bubbles.Length; i++)
		{
			_freeBubbleIds.Add(i);
		}
		_curBubbleIds = new Dictionary<int, int>(_bubbles.Length);
		_curBubbleIdsKeys = new List<int>(_bubbles.Length);
		_bubbleSortComparison = new System.Comparison<int>(BubblesSortComparison);
		for (int i=0; i<_bubbles.Length; i++)
		{
			// Each bubble reports line start, line end and being hidden back to this panel; being
			// hidden frees its slot.
			_bubbles[i].Init(OnDialogLineStart, OnDialogLineEnd, OnTextBubbleHidden);
		}
	}

	public override void SetScreenSize(float width, float height)
	{
		StartCoroutine(_onSetScreenSize());	// waiting for real canvas resize
	}
	private IEnumerator _onSetScreenSize()
	{
		// The short wait lets the canvas finish resizing before sizeDelta is read.
		yield return new WaitForSeconds(0.1f);

		TextBubble.UpdatePanelSize(_transform.sizeDelta);
	}


	// INTERNAL METHODS
	//_____________________________________________________________________

	// Update is called once per frame
	void Update()
	{
		if (IsActive && !_isLocked)
		{
			for (int i=0; i<_bubbles.Length; i++)
			{
				_bubbles[i].CheckPanelState();
				_bubbles[i].CheckVisible();
			}
		}
	}
	void LateUpdate()
	{
		if (IsActive && !_isLocked)
		{
			for (int i=0; i<_bubbles.Length; i++)
			{
				if (_bubbles[i].IsActive)
				{
					UpdateBubbleCallback(_bubbles[i].CharId, _bubbles[i].IsAmbientTalk, _bubbles[i].MinDistance, _bubbles[i].MaxDistance);
				}
			}
		
			AdjustBubbles();
		}
	}

	/// <summary>
	/// Orders character ids by bubble x; it never returns 0, so a pair with equal x is treated as
	/// "greater".
	/// </summary>
	private int BubblesSortComparison(int x, int y)
	{
		_posI = _bubbles[_curBubbleIds[x]].GetBubblePosition();
		_posII = _bubbles[_curBubbleIds[y]].GetBubblePosition();
		return _posI.x < _posII.x ? -1 : 1;
	}
	private void AdjustBubbles()
	{
		// With two or more bubbles, they are sorted left to right and each adjacent pair is
		// treated as circles; if they overlap by more than 0.001, the right one moves to x = left
		// x + rI + rII, with y unchanged. Example: left at x=100, r=50 and right at x=120, r=40
		// give a distance of 20, below 90, so the right bubble moves to x=190. Pairs run in order,
		// so a bubble that has been moved is then checked against its own right neighbour.
		if (_curBubbleIds.Count > 1)
		{
			_curBubbleIdsKeys.Sort(_bubbleSortComparison);
			for (int i=0; i<_curBubbleIdsKeys.Count-1; i++)
			{
				_bubI = _bubbles[_curBubbleIds[_curBubbleIdsKeys[i]]];
				_rI = _bubI.GetBubbleRadius();
				_posI = _bubI.GetBubblePosition();

				_bubII = _bubbles[_curBubbleIds[_curBubbleIdsKeys[i+1]]];
				_rII = _bubII.GetBubbleRadius();
				_posII = _bubII.GetBubblePosition();

				_dist = Vector3.Distance(_posI, _posII);
				if ((_dist - (_rI+_rII)) < -0.001f)
				{
					_posII.x = _posI.x + _rI + _rII;
					_bubII.SetBubblePosition(_posII);
				}
			}
		}
	}

	private void OnDialogLineStart(int charId)
	{
		StartLineCallback(charId);
	}
	private void OnDialogLineEnd(int charId)
	{
		EndLineCallback(charId);
	}
	private void OnUpdateBubblePosition(int charId, bool isAmbient, float minDistance, float maxDistance)
	{
		UpdateBubbleCallback(charId, isAmbient, minDistance, maxDistance);
	}
	private void OnTextBubbleHidden(int charId)
	{
		// The bubble index goes to the end of the free list, and the character leaves both the map
		// and the sortable key list; a charId with no bubble makes the dictionary lookup throw.
		_freeBubbleIds.Add(_curBubbleIds[charId]);
		_curBubbleIds.Remove(charId);
		_curBubbleIdsKeys.Remove(charId);
	}

	/// <summary>
	/// charId must already own a bubble from ShowDialogLine, otherwise the lookup throws.
	/// </summary>
	public void SetDialogPoint(int charId, Vector2 pos, float dist, bool setInstantly, bool isVisible)
	{
		_bubbles[_curBubbleIds[charId]].SetVisible(isVisible);
		_bubbles[_curBubbleIds[charId]].SetDialogPoint(pos, dist);
		if (setInstantly)
		{
			_bubbles[_curBubbleIds[charId]].AdjustDialogPanel(true);
		}
	}

	public void ShowDialogLine(int charId, bool isAmbientTalk, Vector2 bDirection, float minDistance, float maxDistance, string name, string pronouns, Color nameColor, string text, List<int> pauseIds, bool isWhisper, DialogLineState state)
	{
		if (!IsActive)
		{
			Show();
		}

		// A new speaker takes the first free bubble, or the line is dropped with a log message
		// when none are left. A speaker who already has a bubble keeps it, and the bDirection
		// argument is replaced by that bubble's current direction.
		if (!_curBubbleIds.ContainsKey(charId))
		{
			if (_freeBubbleIds.Count == 0)
			{
				print("NO BUBBLES LEFT!");
				return;
			}
			else
			{
				int bId = _freeBubbleIds[0];
				_freeBubbleIds.RemoveAt(0);

				_curBubbleIds.Add(charId, bId);
				_curBubbleIdsKeys.Add(charId);
				_bubbles[_curBubbleIds[charId]].Show();
			}
		}
		else
		{
			bDirection = _bubbles[_curBubbleIds[charId]].GetBubbleDirection();
		}
		_bubbles[_curBubbleIds[charId]].ShowDialogLine(charId, isAmbientTalk, bDirection, minDistance, maxDistance, name, pronouns, nameColor, text, pauseIds, isWhisper, state);
	}
	/// <summary>
	/// Does nothing for a character without a bubble; the slot is freed only later, when the bubble
	/// calls OnTextBubbleHidden.
	/// </summary>
	public void HideTextBubble(int charId, bool immediately=false)
	{
		if (_curBubbleIds.ContainsKey(charId))
		{
			_bubbles[_curBubbleIds[charId]].HideTextBubble(immediately);
		}
	}
	/// <summary>
	/// Throws if charId has no bubble; otherwise returns whatever that bubble reports.
	/// </summary>
	public bool SkipDialogLine(int charId)
	{
		return _bubbles[_curBubbleIds[charId]].SkipDialogLine();
	}
}
