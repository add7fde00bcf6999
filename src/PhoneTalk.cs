/*
 * One character's phone chatter. Init loads dialog lines from a JSON resource and builds a
 * shuffled queue of line indices. Update runs a state machine: the idle state waits 3 to 5
 * seconds, then the talking state takes 1 to 3 queued lines and sends one every 5 seconds through
 * the start callback. It then reports the end and goes back to idle. Pausing freezes the state,
 * and unpausing restarts the idle wait.
 */
using System.Collections.Generic;
using UnityEngine;


[CreateAssetMenu(fileName = "PhoneTalk", menuName = "AmbientTalks/Phone Talk", order = 51)]
public class PhoneTalk : AmbientTalk
{
    private const string _linesURL = "Ambient/phone";

    private const float _minIdleTime = 3.0f;

    private const float _maxIdleTime = 5.0f;

    private const float _talkingTime = 5.0f;

    [SerializeField] private int _charId;

    private DialogData _dialogs;

    private List<int> _curLinesIds;


    private enum State
    {
        IDLE,
        TALKING,
        PAUSED
    };

    private State _curState;

    private float _stateT;

    private float _curStateTime;

    private int _curLineId;

    private List<DialogLine> _curLines;

    private int _curCharId;

    private string _tag;

    private string _word;

    private bool _isProductPlural;


    public override void Init(int talkId)
    {
        base.Init(talkId);
        // This must run before ShuffleLines, which reads the loaded dialogs. The same goes for
        // creating _tempIds.
        LoadDialogLines();
        _curLines = new List<DialogLine>(3);

        // Create shuffle queue of dialog lines ids
        _curLinesIds = new List<int>(50);
        _tempIds = new List<int>(50);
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
        // _stateT is progress from 0 to 1 through the current state. Adding deltaTime divided by
        // the duration makes it reach 1 after _curStateTime seconds. For example, a 4-second idle
        // at 0.02-second frames takes 200 frames.
        _stateT += Time.deltaTime / _curStateTime;
        if (_stateT >= 1.0f)
        {
            SetState_Talking();
        }
    }


    private void OnTalking()
    {
        _stateT += Time.deltaTime / _curStateTime;
        if (_stateT >= 1.0f)
        {

            // Each time progress reaches 1, one line is sent and the timer resets. With two lines,
            // the first goes out when talking begins, the second 5 seconds later, and the end is
            // reported 5 seconds after that.
            if (_curLineId < _curLines.Count)
            {
                _stateT = 0.0f;
                _startTalkCallback(_curLines[_curLineId], MinDistance, MaxDistance, false);
                // Records the last speaker so the end callback can report them.
                _curCharId = _curLines[_curLineId].char_id;
                ++_curLineId;

            }
            else
            {
                _endTalkCallback(_curCharId, false);
                SetState_Idle();
            }
        }
    }


    private void SetState_Idle()
    {
        _stateT = 0.0f;
        _curStateTime = Random.Range(_minIdleTime, _maxIdleTime);
        _curState = State.IDLE;
    }


    private void SetState_Talking()
    {
        _curLineId = 0;

        _curLines.Clear();

        // Idle finished, start talking
        var lines_cnt = Random.Range(1, 4);
        for (int l = 0; l < lines_cnt; ++l)
        {
            // Take random line from dialog
            if (_curLinesIds.Count == 0)
                ShuffleLines();

            // Take line
            var randomDialogId = _curLinesIds[Random.Range(0, _curLinesIds.Count)];
            // Lines are only ever taken from the first dialog in the file.
            _curLines.Add(_dialogs.dialogs[0].lines[randomDialogId]);

            // Remove current id
            _curLinesIds.Remove(randomDialogId);

            // Replace tag
            DialogManager.FormatLine(ref _curLines, l);
        }

        // Set talk state
        _stateT = 1.0f;
        _curStateTime = _talkingTime;
        _curState = State.TALKING;
    }


    private void LoadDialogLines()
    {
        var jsonFile = Resources.Load<TextAsset>(_linesURL);
        _dialogs = JsonUtility.FromJson<DialogData>(jsonFile.text);
        jsonFile = null;
    }


    private List<int> _tempIds;

    private void ShuffleLines()
    {
        _curLinesIds.Clear();
        _tempIds.Clear();

        for (int i = 0; i < _dialogs.dialogs[0].lines.Count; ++i)
        {
            _tempIds.Add(i);
        }

        // Repeatedly moves a random remaining id into the queue, which gives a random order of 0
        // to n-1. For n = 3 this might produce 2, 0, 1.
        int r = 0;
        while (_tempIds.Count > 0)
        {
            r = _tempIds[Random.Range(0, _tempIds.Count)];
            _curLinesIds.Add(r);
            _tempIds.Remove(r);
        }

    }


    public override void EndTalk()
    {
        _endTalkCallback(_charId, true);
        SetState_Idle();
    }


    public override void PauseTalk()
    {
        // CheckState does nothing while PAUSED, so the timer and the current line index stay where
        // they are.
        _curState = State.PAUSED;
    }


    public override void UnpauseTalk()
    {
        // This does not resume the lines that were left. It starts a new idle wait, and the next
        // talk picks fresh lines.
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
