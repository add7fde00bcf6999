/*
 * Plays short, overlapping lines from two characters for 3.5 s each time StartTalk is called.
 * Lines come from one dialog group, which is shuffled into two independent queues, one per
 * character. SetState_Talking copies one line from each queue and gives each character a random
 * start delay of up to 0.3 s. OnTalking then starts each line once its delay passes and ends it 3
 * s later. IDLE does nothing by itself and only waits for the next StartTalk.
 */
using UnityEngine;
using System.Collections.Generic;

[CreateAssetMenu(fileName = "SnowskatersTalk", menuName = "AmbientTalks/Snowskaters Talk", order = 51)]
public class SnowskatersTalk : AmbientTalk
{
	private const string _linesURL = "Ambient/snowskaters";
	/// <summary>
	/// The whole exchange lasts 3.5 s. Each character speaks for 3 s after a start delay of 0–0.3
	/// s. For example, a 0.2 s delay means that character speaks from 0.2 s to 3.2 s.
	/// </summary>
	private const float _talkStateTime = 3.5f;
	private const float _talkingTime = 3f;
	private const float _minStartTalkTime = 0f;
	private const float _maxStartTalkTime = 0.3f;

	/// <summary>
	/// Index i pairs with _curLines[i], which only ever holds two lines, so at most two entries are
	/// supported.
	/// </summary>
	[SerializeField] private int[] _charIds;

	private List<DialogLine> _lines;
	private List<int> _firstCharLinesIds;
	private List<int> _secondCharLinesIds;

	/// <summary>
	/// The remaining shuffled line indices for each character. Both queues cover the same lines, so
	/// the two characters may draw the same one.
	/// </summary>
	private List<int> _curFirstCharLinesIds;
	private List<int> _curSecondCharLinesIds;

	private State _curState;
	private float _stateT;
	private float _curStateTime;
	private float[] _curStartTalkTimes;
	private bool[] _isTalking;
	private float[] _talkTs;
	private int _curLineId;
	private List<DialogLine> _curLines;

	public override void Init(int talkId)
	{
		base.Init(talkId);

		LoadDialogLines();

		_firstCharLinesIds = new List<int>(_lines.Count);
		_secondCharLinesIds = new List<int>(_lines.Count);

		_curFirstCharLinesIds = new List<int>(_lines.Count);
		_curSecondCharLinesIds = new List<int>(_lines.Count);
		_curLines = new List<DialogLine>(3);

		_curStartTalkTimes = new float[_charIds.Length];
		_isTalking = new bool[_charIds.Length];
		_talkTs = new float[_charIds.Length];

		ShuffleLines();

		SetState_Idle();
	}

	public override void OnDestroy()
	{
		base.OnDestroy();

		for (int i = 0; i < _charIds.Length; i++)
			_endTalkCallback(_charIds[i], true);
	}

	public override void Update()
	{
		base.Update();

		CheckState();
	}

	private void CheckState()
	{
		switch (_curState)
		{
			case State.IDLE:
				break;
			case State.TALKING:
				OnTalking();
				break;
			case State.PAUSED:
				break;
		}
	}

	private void OnTalking()
	{
		_stateT += Time.deltaTime / _curStateTime;
		if (_stateT >= 1f)
		{
			SetState_Idle();
		}
		else
		{
			for (int i = 0; i < _charIds.Length; i++)
			{
				if (_isTalking[i])
				{
					// _talkTs is reused. It first counts the start delay, then, after being reset
					// to 0, it counts the 3 s of talking.
					_talkTs[i] += Time.deltaTime / _talkingTime;
					if (_talkTs[i] >= 1f)
						_endTalkCallback(_charIds[i], false);
				}
				else
				{
					// A delay of exactly 0 makes this +Infinity whenever deltaTime is positive, so
					// that character starts on the first frame.
					_talkTs[i] += Time.deltaTime / _curStartTalkTimes[i];
					if (_talkTs[i] >= 1f)
					{
						_talkTs[i] = 0f;
						_isTalking[i] = true;
						// The line is a copy made in SetState_Talking, so setting char_id here
						// leaves the loaded _lines untouched.
						_curLines[i].char_id = _charIds[i];
						_startTalkCallback(_curLines[i], MinDistance, MaxDistance, true);
					}
				}
			}
		}
	}

	private void SetState_Idle()
	{
		_curState = State.IDLE;
	}

	private void SetState_Talking()
	{
		_curLineId = 0;
		_curLines.Clear();

		// Both queues are reshuffled together as soon as either one runs out.
		if (_curFirstCharLinesIds.Count == 0 || _curSecondCharLinesIds.Count == 0)
			ShuffleLines();

		int curId = _curFirstCharLinesIds[Random.Range(0, _curFirstCharLinesIds.Count)];
		// A copy is added so that char_id can be changed per conversation without affecting the
		// loaded _lines.
		_curLines.Add(new DialogLine(_lines[curId]));

		_curFirstCharLinesIds.Remove(curId);

		curId = _curSecondCharLinesIds[Random.Range(0, _curSecondCharLinesIds.Count)];
		_curLines.Add(new DialogLine(_lines[curId]));

		_curSecondCharLinesIds.Remove(curId);

		_stateT = 0f;
		_curStateTime = _talkStateTime;

		_curState = State.TALKING;

		for (int i = 0; i < _charIds.Length; i++)
		{
			_isTalking[i] = false;
			_talkTs[i] = 0f;
			// Random.Range with floats includes the minimum, so the delay can be 0.
			_curStartTalkTimes[i] = Random.Range(_minStartTalkTime, _maxStartTalkTime);
		}
	}

	private void LoadDialogLines()
	{
		TextAsset text = Resources.Load<TextAsset>(_linesURL);
		DialogData data = JsonUtility.FromJson<DialogData>(text.text);
		_lines = data.dialogs[0].lines;

		for (int i = 0; i < _lines.Count; i++)
		{
			DialogManager.FormatLine(ref _lines, i);
		}

		text = null;
		data = null;
	}

	private void ShuffleLines()
	{
		// Both current queues are emptied, then rebuilt from the full index list in a random
		// order.
		if (_curFirstCharLinesIds.Count > 0)
			_curFirstCharLinesIds.Clear();

		if (_curSecondCharLinesIds.Count > 0)
			_curSecondCharLinesIds.Clear();

		for (int i = 0; i < _lines.Count; i++)
			_firstCharLinesIds.Add(i);

		for (int i = 0; i < _lines.Count; i++)
			_secondCharLinesIds.Add(i);

		int curId = 0;
		// Each line index is drawn at random and removed by value. The values are unique, so each
		// index is used exactly once.
		while (_firstCharLinesIds.Count > 0)
		{
			curId = _firstCharLinesIds[Random.Range(0, _firstCharLinesIds.Count)];
			_curFirstCharLinesIds.Add(curId);
			_firstCharLinesIds.Remove(curId);
		}

		while (_secondCharLinesIds.Count > 0)
		{
			curId = _secondCharLinesIds[Random.Range(0, _secondCharLinesIds.Count)];
			_curSecondCharLinesIds.Add(curId);
			_secondCharLinesIds.Remove(curId);
		}
	}

	public override void StartTalk()
	{
		// A StartTalk that arrives while paused is ignored until UnpauseTalk returns the state to
		// IDLE.
		if (_curState != State.PAUSED)
			SetState_Talking();
	}

	public override void EndTalk()
	{
		Debug.Log("SNOWSKATERS END TALK");
		for (int i = 0; i < _charIds.Length; i++)
			_endTalkCallback(_charIds[i], true);

		SetState_Idle();
	}

	public override void PauseTalk()
	{
		_curState = State.PAUSED;
	}

	public override void UnpauseTalk()
	{
		// This only returns to IDLE. Nothing plays until the next StartTalk.
		SetState_Idle();
	}

	public override bool ContainsCharacter(int charId)
	{
		for (int i = 0; i < _charIds.Length; i++)
		{
			if (charId == _charIds[i])
				return true;
		}

		return false;
	}

	public override int[] GetCharacterIds()
	{
		return _charIds;
	}

	private enum State
	{
		IDLE,
		TALKING,
		PAUSED
	}
}
