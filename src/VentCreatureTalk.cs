/*
 * Makes one character say a single random line from the first dialog in its JSON file every 10 to
 * 15 seconds. Line indices are shuffled into a list and removed as they are used, so no line
 * repeats until all have been said and the list is rebuilt. Each talk formats its line through
 * DialogManager.FormatLine and plays it for four seconds, then ends the character and returns to a
 * new idle wait. Pausing freezes the cycle, and unpausing starts a fresh idle wait.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Vent Creature talk
/// </summary>
[CreateAssetMenu(fileName = "VentCreatureTalk", menuName = "AmbientTalks/Vent Creature Talk", order = 51)]
public class VentCreatureTalk : AmbientTalk
{
    // URLs
    private const string _linesURL   = "Ambient/ventcreature";

    // States
    private enum State
    {
        IDLE = 0,
        TALKING = 1,
        PAUSED = 2
    }

    [SerializeField]
    private int _charId = 0;

    // Dialog Lines
    private DialogData _dialogs = null;

    // Current Indices
    private List<int> _curLinesIds = null;

    private State _curState = State.IDLE;

    private float _stateT = 0f;
    private float _curStateTime = 0f;

    // Current Data
    private int _curLineId = 0;
    private List<DialogLine> _curLines = null;
    private int _curCharId = 0;

    private string _tag = null;
    private string _word = null;

    private bool _isProductPlural = false;

    private const float _minIdleTime = 10f;
    private const float _maxIdleTime = 15f;

    private const float _talkingTime = 4f;

    /// <summary>
    /// Scratch pool for ShuffleLines, filled with every index and then drained at random into
    /// _curLinesIds.
    /// </summary>
    private List<int> _tempIds = null;

    // Override base funcs ===
    // =============================
    // =============================
    public override void Init(int talkId)
    {
        base.Init(talkId);
        LoadDialogLines();

        _curLines = new List<DialogLine>(1);

        // 50 is only the initial capacity; the lists grow if the dialog has more lines.
        _curLinesIds = new List<int>(50);
        _tempIds = new List<int>(50);

        ShuffleLines();

        SetState_Idle();
    }
    // =============================
    // =============================
    public override void OnDestroy()
    {
        base.OnDestroy();
        _endTalkCallback(_charId, true);
    }
    // =============================
    // =============================
    public override void Update()
    {
        base.Update();
        CheckState();
    }
    // =============================
    // =============================

    // Private funcs ======
    // =============================
    // =============================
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
            default:
                break;
        }
    }
    // =============================
    // =============================
    private void OnIdle()
    {
        _stateT += Time.deltaTime / _curStateTime;
        if (_stateT >= 1f)
        {
            SetState_Talking();
        }
    }
    // =============================
    // =============================
    private void OnTalking()
    {
        _stateT += Time.deltaTime / _curStateTime;

        if (_stateT >= 1f)
        {

            if (_curLineId < _curLines.Count)
            {
                _stateT = 0f;
                _startTalkCallback(_curLines[_curLineId], this.MinDistance, this.MaxDistance, false);
                _curCharId = _curLines[_curLineId].char_id;
                _curLineId++;
                return;
            }

            _endTalkCallback(_curCharId, false);
            SetState_Idle();
            return;
        }
    }
    // =============================
    // =============================
    private void SetState_Idle()
    {
        _stateT = 0f;
        _curStateTime = Random.Range(_minIdleTime, _maxIdleTime);
        _curState = State.IDLE;
    }
    // =============================
    // =============================
    private void SetState_Talking()
    {
        _curLineId = 0;
        _curLines.Clear();

        // count is fixed at 1, so exactly one line is picked for each talk.
        for (int i = 0, count = 1; i < count; i++)
        {
            // Rebuilds the shuffled list once all lines have been used; the first dialog must hold
            // at least one line for the pick below.
            if (_curLinesIds.Count == 0)
            {
                ShuffleLines();
            }

            int id = _curLinesIds[Random.Range(0, _curLinesIds.Count)];
            // Only the first dialog of the loaded file is used.
            _curLines.Add(_dialogs.dialogs[0].lines[id]);
            _curLinesIds.Remove(id);

            DialogManager.FormatLine(ref _curLines, i);
        }

        // Progress at 1 makes OnTalking start the line on the next Update instead of after a full
        // _talkingTime.
        _stateT = 1f;
        _curStateTime = _talkingTime;
        _curState = State.TALKING;
    }
    // =============================
    // =============================

    // Formatting ===
    // =============================
    // =============================
    private void LoadDialogLines()
    {
        TextAsset file = Resources.Load<TextAsset>(_linesURL);
        _dialogs = JsonUtility.FromJson<DialogData>(file.text);

        file = null;
    }
    // =============================
    // =============================
    private void ShuffleLines()
    {
        _curLinesIds.Clear();
        _tempIds.Clear();

        // Example: three lines fill the pool with 0, 1 and 2; three draws move them into
        // _curLinesIds in random order, such as 2, 0, 1, leaving the pool empty.
        for (int i = 0; i < _dialogs.dialogs[0].lines.Count; i++)
        {
            _tempIds.Add(i);
        }

        int id = 0;
        while (_tempIds.Count > 0)
        {
            id = _tempIds[Random.Range(0, _tempIds.Count)];
            _curLinesIds.Add(id);
            _tempIds.Remove(id);
        }
    }
    // =============================
    // =============================

    // Actions ===
    // =============================
    // =============================
    public override void EndTalk()
    {
        _endTalkCallback(_charId, true);
        SetState_Idle();
    }
    // =============================
    // =============================
    public override void PauseTalk()
    {
        // The progress value is kept but not used again, since UnpauseTalk starts over with a new
        // idle wait.
        _curState = State.PAUSED;
    }
    // =============================
    // =============================
    public override void UnpauseTalk()
    {
        // A line cut short by pausing is not resumed; after unpausing, the next line comes after a
        // new 10 to 15 second wait.
        SetState_Idle();
    }
    // =============================
    // =============================
    public override bool ContainsCharacter(int charId)
    {
        return charId == _charId;
    }
    // =============================
    // =============================
    public override int[] GetCharacterIds()
    {
        return new int[] { _charId };
    }
}
