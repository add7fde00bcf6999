/*
 * Runs a one-character ambient exchange that repeats on a timer. Init loads two line sets from the
 * first two dialogs of one Resources JSON file and shuffles their index pools. After a random idle
 * wait of 5 to 8 seconds, SetState_Talking takes one line from each set, formats each through
 * DialogManager.FormatLine and starts the first. OnTalking moves to the second line after 5
 * seconds and then returns to idle. The pools are drawn without replacement, and both are refilled
 * once either is spent.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "StorageTalk", menuName = "AmbientTalks/Storage Talk", order = 51)]
public class StorageTalk : AmbientTalk
{
    private enum State { IDLE, TALKING, PAUSED };

    private static int[] _pronounIds = { 5, 6 };

    private const string _pluralTag = "pl";
    private const string _firstProductTag = "p1";
    private const string _secondProductTag = "p2";
    private const string _thirdProductTag = "p3";

    private const string _linesURL = "Ambient/storage";
    private const float _minIdleTime = 5f;
    private const float _maxIdleTime = 8f;
    private const float _talkingTime = 5f;

    /// <summary>
    /// The only participant; OnDestroy and EndTalk end its talk, and ContainsCharacter and
    /// GetCharacterIds report it.
    /// </summary>
    [SerializeField]
    private int _charId;

    /// <summary>
    /// Lines of dialogs[0] and dialogs[1] of the loaded data; a line from the first set is always
    /// spoken before one from the second.
    /// </summary>
    private List<DialogLine> _firstLines;
    private List<DialogLine> _secondLines;
    /// <summary>
    /// Scratch lists used by ShuffleLines, empty between calls; the _cur lists hold the indices not
    /// yet used.
    /// </summary>
    private List<int> _firstLinesIds;
    private List<int> _secondLinesIds;
    private List<int> _curFirstLinesIds;
    private List<int> _curSecondLinesIds;

    private State _curState;
    private float _stateT;
    private float _curStateTime;

    private int _curLineId;
    private List<DialogLine> _curLines;

    private int _curCharId;

    private string _tag;
    private string _word;

    private bool _isProductPlural;

    /// <summary>
    /// The pools are shuffled here and later refilled by SetState_Talking when spent.
    /// </summary>
    public override void Init(int talkId)
    {
        base.Init(talkId);
        LoadDialogLines();
        _firstLinesIds = new List<int>(_firstLines.Count);
        _secondLinesIds = new List<int>(_secondLines.Count);
        _curFirstLinesIds = new List<int>(_firstLines.Count);
        _curSecondLinesIds = new List<int>(_secondLines.Count);
        _curLines = new List<DialogLine>(3);
        ShuffleLines();
        SetState_Idle();
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        _endTalkCallback(_charId, true);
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
        _stateT += Time.deltaTime / _curStateTime;
        if (_stateT >= 1f)
        {
            SetState_Talking();
        }
    }

    /// <summary>
    /// Moves to the next line every 5 s; after the last line, it ends the current speaker's talk
    /// and starts a new wait.
    /// </summary>
    private void OnTalking()
    {
        _stateT += Time.deltaTime / _curStateTime;

        if (_stateT >= 1f)
        {
            _curLineId++;
            if (_curLineId < _curLines.Count)
            {
                _stateT = 0f;
                _startTalkCallback(_curLines[_curLineId], MinDistance, MaxDistance, true);
                _curCharId = _curLines[_curLineId].char_id;
            }
            else
            {
                _endTalkCallback(_curCharId, false);
                SetState_Idle();
                return;
            }
        }
    }

    private void SetState_Idle()
    {
        _stateT = 0f;
        _curStateTime = UnityEngine.Random.Range(_minIdleTime, _maxIdleTime);
        _curState = State.IDLE;
    }

    private void SetState_Talking()
    {
        _curLineId = 0;
        _curLines.Clear();

        // Both pools are refilled together when either runs out.
        if (_curFirstLinesIds.Count == 0 || _curSecondLinesIds.Count == 0)
        {
            ShuffleLines();
        }

        int lineId = _curFirstLinesIds[UnityEngine.Random.Range(0, _curFirstLinesIds.Count)];
        _curLines.Add(_firstLines[lineId]);
        _curFirstLinesIds.Remove(lineId);

        DialogManager.FormatLine(ref _curLines, 0);

        lineId = _curSecondLinesIds[UnityEngine.Random.Range(0, _curSecondLinesIds.Count)];

        _curLines.Add(_secondLines[lineId]);
        _curSecondLinesIds.Remove(lineId);

        DialogManager.FormatLine(ref _curLines, 1);

        _stateT = 0f;
        _curStateTime = _talkingTime;
        _curState = State.TALKING;
        // The speaker is read from the formatted line rather than from _charId.
        _curCharId = _curLines[_curLineId].char_id;
        _startTalkCallback(_curLines[_curLineId], MinDistance, MaxDistance, true);
    }

    private void LoadDialogLines()
    {
        TextAsset textAsset = Resources.Load<TextAsset>(_linesURL);
        DialogData dd = JsonUtility.FromJson<DialogData>(textAsset.text);

        // Only the first two dialogs are read; they supply the two line sets.
        _firstLines = dd.dialogs[0].lines;
        _secondLines = dd.dialogs[1].lines;

        textAsset = null;
        dd = null;
    }

    /// <summary>
    /// Fills each scratch list with every index of its set, then moves random entries one by one
    /// into the matching pool, giving a random order.
    /// </summary>
    private void ShuffleLines()
    {
        if (_curFirstLinesIds.Count > 0)
        {
            _curFirstLinesIds.Clear();
        }
        if(_curSecondLinesIds.Count > 0)
        {
            _curSecondLinesIds.Clear();
        }

        for (int i = 0; i < _firstLines.Count; i++)
        {
            _firstLinesIds.Add(i);
        }

        for (int i = 0; i < _secondLines.Count; i++)
        {
            _secondLinesIds.Add(i);
        }

        int randId = 0;

        while (_firstLinesIds.Count > 0)
        {
            randId = _firstLinesIds[UnityEngine.Random.Range(0, _firstLinesIds.Count)];
            _curFirstLinesIds.Add(randId);
            _firstLinesIds.Remove(randId);
        }

        while (_secondLinesIds.Count > 0)
        {
            randId = _secondLinesIds[UnityEngine.Random.Range(0, _secondLinesIds.Count)];
            _curSecondLinesIds.Add(randId);
            _secondLinesIds.Remove(randId);
        }

    }

    /// <summary>
    /// Stops the character at once and restarts the idle wait, so the next talk is built fresh.
    /// </summary>
    public override void EndTalk()
    {
        _endTalkCallback(_charId, true);
        SetState_Idle();
    }

    public override void PauseTalk()
    {
        _curState = State.PAUSED;
    }

    /// <summary>
    /// Resumes with a new idle wait rather than the interrupted line.
    /// </summary>
    public override void UnpauseTalk()
    {
        SetState_Idle();
    }

    public override bool ContainsCharacter(int charId)
    {
        return charId == _charId;
    }

    public override int[] GetCharacterIds()
    {
        return new int[] { _charId };
    }
}
