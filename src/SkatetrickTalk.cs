/*
 * Runs a looping ambient conversation among three characters about an invented skate trick. Update
 * drives a small state machine: IDLE waits a random 3–6 s, then SetState_Talking builds a
 * conversation from four shuffled dialog groups plus a generated trick name. TALKING plays one
 * line every 4 s through _startTalkCallback and stops earlier speakers through _endTalkCallback,
 * then returns to IDLE. The main speaker rotates over the first three entries of _charIds with
 * each conversation. PAUSED freezes the machine until UnpauseTalk or EndTalk restarts the idle
 * wait.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text;

[CreateAssetMenu(fileName = "SkatetrickTalk", menuName = "AmbientTalks/Skatetrick Talk", order = 51)]
public class SkatetrickTalk : AmbientTalk
{
	private const float _minIdleTime = 3f;
	private const float _maxIdleTime = 6f;
	private const float _talkingTime = 4f;

	/// <summary>
	/// Read with Resources.Load, so the JSON TextAsset must sit at this path under a Resources
	/// folder. It must hold at least four dialog groups, and each group needs at least one line.
	/// </summary>
	private const string _dialogsURL = "Ambient/skatetrick";

	private const string _nolliePart = "NOLLIE";
	/// <summary>
	/// Optional and fixed word pools that AssembleTrickLine strings together into one trick name.
	/// </summary>
	private static string[] _sideParts = new string[] { "FRONTSIDE", "BACKSIDE" };
	private static string[] _angleParts = new string[] { "180", "360", "540", "720" };
	private static string[] _flipParts = new string[] { "DOUBLE", "TRIPLE", "VARIAL" };
	private const string _latePart = "LATE";

	/// <summary>
	/// Each entry is appended directly to one from _nameParts_2 with no space between them, so
	/// "KICK" + "FLIP" gives "KICKFLIP" and "GLAM" + "-BRISÉ" gives "GLAM-BRISÉ".
	/// </summary>
	private static string[] _nameParts_1 = new string[] {
		"GRIP",
		"BABY",
		"UNDER",
		"GLAM",
		"FANG",
		"KICK",
		"HEEL",
		"HELL",
		"BACK",
		"FRONT",
		"SIDE",
		"SLIDE",
		"NICE",
		"SPIN",
		"FLIP",
		"COUNTER",
		"DROP",
		"CRÉME",
		"ROUND",
		"SQUARE",
		"TRIANGLE",
		"STEP",
		"SIT",
		"SWEET",
		"SPLIT",
		"DAB",
		"LIT",
		"FLOSS",
		"CROSS",
		"BEAT",
		"SPIN",
		"NOISE",
		"NOSE",
		"WEAK",
		"SNOT",
		"NOODLE"
	};

	private static string[] _nameParts_2 = new string[] {
		"FLIP",
		"-BRISÉ",
		"-ENTRECHAT",
		"-FOUETTÉ",
		"-SISSONNE",
		"-ASSEMBLÉ",
		"SPIN",
		"TURN",
		"DROP",
		"ROLL",
		"LIFT",
		"SPLIT",
		"DASH",
		"TWIST",
		"DAB",
		"FLOSS",
		"GRAB"
	};

	/// <summary>
	/// Indexed only through _mainCharId and _supportCharIds, which range over 0..2, so it needs at
	/// least three entries.
	/// </summary>
	[SerializeField] private int[] _charIds;

	private DialogData _dialogs;

	/// <summary>
	/// The one reusable line object for the generated trick. Its text and char_id are overwritten
	/// for every conversation.
	/// </summary>
	private DialogLine _line_4;
	/// <summary>
	/// One queue per dialog group holding the line indices not yet used in this pass. Picks remove
	/// from it, and ShuffleLines refills it once it is empty.
	/// </summary>
	private List<int>[] _dialogLines_CurIds;

	private State _curState;
	private float _stateT;
	private float _curStateTime;
	private int _curLineId;
	private List<DialogLine> _curLines;
	private DialogLine[] _additionalLines;
	/// <summary>
	/// The characters started for the current line. They are ended just before the next line
	/// begins.
	/// </summary>
	private List<int> _curCharIds;

	private StringBuilder _builder;
	private List<int> _shuffleIds;

	/// <summary>
	/// Starts at 0 and is incremented before its first use, so the rotation runs 1, 2, 0, 1…
	/// </summary>
	private int _mainCharId;
	private int[] _supportCharIds;
	private bool _hasSecondLine;

	public override void Init(int talkId)
	{
		base.Init(talkId);

		LoadDialogs();

		_builder = new StringBuilder(140);
		_shuffleIds = new List<int>(50);
		_curLines = new List<DialogLine>(5);
		_additionalLines = new DialogLine[2];
		_curCharIds = new List<int>(2);

		_supportCharIds = new int[2];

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
				OnIdle();
				break;
			case State.TALKING:
				OnTalking();
				break;
			case State.PAUSED:
				break;
		}
	}

	private void OnIdle()
	{
		// _stateT is progress normalised to the state duration. For example, with _curStateTime =
		// 4 and 60 fps it gains about 0.0042 per frame and reaches 1 after 4 s.
		_stateT += Time.deltaTime / _curStateTime;

		if (_stateT >= 1f)
			SetState_Talking();
	}

	private void OnTalking()
	{
		_stateT += Time.deltaTime / _curStateTime;

		if (_stateT >= 1f)
		{
			if (_curLineId < _curLines.Count)
			{
				_stateT = 0f;

				if (_curLineId > 0 && _curLines[_curLineId].char_id == _curLines[_curLineId - 1].char_id)
					_curCharIds.Remove(_curLines[_curLineId].char_id);

				// This applies the same rule to the overlapping speaker. The else branch covers
				// the last line, which is 3 or 4 depending on _hasSecondLine.
				if (_hasSecondLine && _curLineId == 1 && _additionalLines[0] != null)
				{
					if (_additionalLines[0].char_id == _curLines[_curLineId - 1].char_id)
						_curCharIds.Remove(_additionalLines[0].char_id);
				}
				else if (_curLineId == _curLines.Count - 1 && _additionalLines[1] != null)
				{
					if (_additionalLines[1].char_id == _curLines[_curLineId - 1].char_id)
						_curCharIds.Remove(_additionalLines[1].char_id);
				}

				for (int i = 0; i < _curCharIds.Count; i++)
					_endTalkCallback(_curCharIds[i], false);

				_curCharIds.Clear();

				_startTalkCallback(_curLines[_curLineId], MinDistance, MaxDistance, true);
				_curCharIds.Add(_curLines[_curLineId].char_id);

				if (_hasSecondLine && _curLineId == 1 && _additionalLines[0] != null)
				{
					_startTalkCallback(_additionalLines[0], MinDistance, MaxDistance, true);
					_curCharIds.Add(_additionalLines[0].char_id);
				}
				else if (_curLineId == _curLines.Count - 1 && _additionalLines[1] != null)
				{
					_startTalkCallback(_additionalLines[1], MinDistance, MaxDistance, true);
					_curCharIds.Add(_additionalLines[1].char_id);
				}

				_curLineId++;
			}
			else
			{
				// All lines have been played, so the remaining speakers are ended before the idle
				// wait.
				for (int i = 0; i < _curCharIds.Count; i++)
					_endTalkCallback(_curCharIds[i], false);

				SetState_Idle();
			}
		}
	}

	private void SetState_Idle()
	{
		_stateT = 0f;
		_curStateTime = Random.Range(_minIdleTime, _maxIdleTime);
		_curState = State.IDLE;
	}

	private void SetState_Talking()
	{
		_curLineId = 0;
		_curLines.Clear();

		// The two support slots are always the other two of the three indices. For example, main 2
		// gives supports 0 and 1.
		_mainCharId = (_mainCharId + 1) % 3;
		_supportCharIds[0] = (_mainCharId + 1) % 3;
		_supportCharIds[1] = (_mainCharId + 2) % 3;

		// Empty pools are refilled first, so each pick below has at least one index.
		for (int i = 0; i < _dialogLines_CurIds.Length; i++)
		{
			if (_dialogLines_CurIds[i].Count == 0)
				ShuffleLines(i);
		}

		int curId = Random.Range(0, _dialogLines_CurIds[0].Count);
		_curLines.Add(_dialogs.dialogs[0].lines[_dialogLines_CurIds[0][curId]]);
		_dialogLines_CurIds[0].RemoveAt(curId);

		// This writes char_id onto the shared DialogLine held in _dialogs, so the line keeps its
		// speaker only until the next time it is picked.
		_curLines[_curLines.Count - 1].char_id = _charIds[(_mainCharId)];

		int supId = 0;
		_hasSecondLine = false;
		// A coin flip decides whether a support character replies after the opening line. A second
		// flip can add an overlapping reply from the other support character.
		if (Random.Range(0, 2) == 1)
		{
			curId = Random.Range(0, _dialogLines_CurIds[1].Count);
			_curLines.Add(_dialogs.dialogs[1].lines[_dialogLines_CurIds[1][curId]]);
			_dialogLines_CurIds[1].RemoveAt(curId);

			supId = Random.Range(0, _supportCharIds.Length);
			_curLines[_curLines.Count - 1].char_id = _charIds[(_supportCharIds[supId])];
			_hasSecondLine = true;

			if (Random.Range(0, 2) == 1)
			{
				if (_dialogLines_CurIds[1].Count == 0)
					ShuffleLines(1);

				curId = Random.Range(0, _dialogLines_CurIds[1].Count);
				_additionalLines[0] = _dialogs.dialogs[1].lines[_dialogLines_CurIds[1][curId]];
				_dialogLines_CurIds[1].RemoveAt(curId);

				supId = (supId + 1) % _supportCharIds.Length;
				_additionalLines[0].char_id = _charIds[(_supportCharIds[supId])];
			}
			else
				_additionalLines[0] = null;
		}
		else
			_additionalLines[0] = null;

		// Lines are in this order: group 0 (main), optional group 1 (support), group 2 (main), the
		// trick (main), then group 3 (support). That gives 4 or 5 lines.
		curId = Random.Range(0, _dialogLines_CurIds[2].Count);
		_curLines.Add(_dialogs.dialogs[2].lines[_dialogLines_CurIds[2][curId]]);
		_dialogLines_CurIds[2].RemoveAt(curId);

		_curLines[_curLines.Count - 1].char_id = _charIds[(_mainCharId)];

		AssembleTrickLine();

		curId = Random.Range(0, _dialogLines_CurIds[3].Count);
		_curLines.Add(_dialogs.dialogs[3].lines[_dialogLines_CurIds[3][curId]]);
		_dialogLines_CurIds[3].RemoveAt(curId);

		supId = Random.Range(0, _supportCharIds.Length);
		_curLines[_curLines.Count - 1].char_id = _charIds[(_supportCharIds[supId])];

		if (Random.Range(0, 2) == 1)
		{
			if (_dialogLines_CurIds[3].Count == 0)
				ShuffleLines(3);

			curId = Random.Range(0, _dialogLines_CurIds[3].Count);
			_additionalLines[1] = _dialogs.dialogs[3].lines[_dialogLines_CurIds[3][curId]];
			_dialogLines_CurIds[3].RemoveAt(curId);

			supId = (supId + 1) % _supportCharIds.Length;
			_additionalLines[1].char_id = _charIds[(_supportCharIds[supId])];
		}
		else
			_additionalLines[1] = null;

		_stateT = 1f;
		_curStateTime = _talkingTime;

		_curState = State.TALKING;
	}

	private void LoadDialogs()
	{
		_dialogLines_CurIds = new List<int>[4];
		TextAsset text = Resources.Load<TextAsset>(_dialogsURL);
		_dialogs = JsonUtility.FromJson<DialogData>(text.text);

		_line_4 = new DialogLine(0, 0, string.Empty, -2, 0, -1);

		for (int i = 0; i < _dialogLines_CurIds.Length; i++)
		{
			for (int j = 0; j < _dialogs.dialogs[i].lines.Count; j++)
			{
				DialogManager.FormatLine(ref _dialogs.dialogs[i].lines, j);
			}

			// The queues start empty, so the first SetState_Talking shuffles every group.
			_dialogLines_CurIds[i] = new List<int>(_dialogs.dialogs[i].lines.Count);
		}

		text = null;
	}

	private void ShuffleLines(int id)
	{
		_dialogLines_CurIds[id].Clear();
		_shuffleIds.Clear();

		for (int i = 0; i < _dialogs.dialogs[id].lines.Count; i++)
			_shuffleIds.Add(i);

		int curId = 0;
		// Each pass moves a random remaining index into the queue. This produces a random order of
		// 0..n−1 in which each line is used once per pass.
		while (_shuffleIds.Count > 0)
		{
			curId = Random.Range(0, _shuffleIds.Count);
			_dialogLines_CurIds[id].Add(_shuffleIds[curId]);
			_shuffleIds.Remove(_shuffleIds[curId]);
		}
	}

	private void AssembleTrickLine()
	{
		// This clears the reused builder before the new name is written.
		_builder.Remove(0, _builder.Length);

		// Each optional part is a coin flip, so a result can look like "NOLLIE BACKSIDE 360
		// KICKFLIP LATE HEELSPIN" or simply "SNOTROLL ".
		if (Random.Range(0, 2) == 1)
		{
			_builder.Append(_nolliePart);
			_builder.Append(' ');
		}

		if (Random.Range(0, 2) == 1)
		{
			_builder.Append(_sideParts[Random.Range(0, _sideParts.Length)]);
			_builder.Append(' ');
			_builder.Append(_angleParts[Random.Range(0, _angleParts.Length)]);
			_builder.Append(' ');
		}

		if (Random.Range(0, 2) == 1)
		{
			_builder.Append(_flipParts[Random.Range(0, _flipParts.Length)]);
			_builder.Append(' ');
		}

		_builder.Append(_nameParts_1[Random.Range(0, _nameParts_1.Length)]);
		_builder.Append(_nameParts_2[Random.Range(0, _nameParts_2.Length)]);
		_builder.Append(' ');

		if (Random.Range(0, 2) == 1)
		{
			_builder.Append(_latePart);
			_builder.Append(' ');
			_builder.Append(_nameParts_1[Random.Range(0, _nameParts_1.Length)]);
			_builder.Append(_nameParts_2[Random.Range(0, _nameParts_2.Length)]);
		}

		// The trick line always goes to the main character and always follows the group 2 line.
		_line_4.text = _builder.ToString();
		_line_4.char_id = _charIds[(_mainCharId)];
		_curLines.Add(_line_4);
	}

	public override void EndTalk()
	{
		for (int i = 0; i < _charIds.Length; i++)
			_endTalkCallback(_charIds[i], true);

		// Only the idle countdown restarts here. The next conversation is built fresh.
		SetState_Idle();
	}

	public override void PauseTalk()
	{
		_curState = State.PAUSED;
	}

	public override void UnpauseTalk()
	{
		// A paused conversation is not resumed. The next one begins after a new random idle wait.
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
		// This returns the serialized array instance itself, so any change the caller makes
		// affects this talk.
		return _charIds;
	}

	private enum State
	{
		IDLE,
		TALKING,
		PAUSED
	}
}
