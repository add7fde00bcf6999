 /*
  * Plays scripted multi-line dialogs between a fixed set of characters, one dialog per StartTalk
  * call. StartTalk waits a random 2 to 5 seconds, then takes the next dialog from a static counter
  * shared by every instance, so each dialog plays once, in order, until Reset sets the counter
  * back. Lines go to the start callback five seconds apart; the previous speaker is ended when the
  * speaker changes, and the last speaker is ended after the final line. PauseTalk stores the
  * current state and UnpauseTalk restores it.
  */
 using UnityEngine;
 using System.Collections.Generic;

/// <summary>
/// Checkstand Workers Talk
/// </summary>
[CreateAssetMenu(fileName = "StoreWorkersTalk", menuName = "AmbientTalks/Store Workers Talk", order = 51)]
 public class StoreWorkersTalk : AmbientTalk
 {
    // Dialogs URL
    private const string _dialogsURL = "Ambient/store_workers";

    // States
    private enum State
    {
        IDLE = 0,
        STARTING = 1,
        TALKING = 2,
        PAUSED = 3
    }

    // AudioSources ids
    [SerializeField]
    private int[] _charIds = null;

    // Dialogs
    private List<Dialog> _dialogs = null;
    
    // Current State
    private State _curState = State.IDLE;
    private State _lastState = State.IDLE;

    // State Fields
    private float _stateT = 0f;
    private float _curStateTime = 0f;
    private float _curStartPauseTime = 0f;
    private bool _isTalking = false;

    // Talking
    private float _talkTs = 0f;

    // Current Data
    private int _curDialogId = 0;
    private int _curLineId = 0;
    /// <summary>
    /// Static, so consecutive talks across all instances walk through the dialog list without
    /// repeating; Reset returns it and EncounterCount to 0.
    /// </summary>
    private static int _dialogId = 0;
    private int _curCharId = 0;
    private bool _hasTalked = false;
    const float _talkingTime = 5f;
    const float _startPauseTime_Min = 2f;
    const float _startPauseTime_Max = 5f;
    private static int _encounterCount = 0;
    public static int EncounterCount { get { return _encounterCount; } set { _encounterCount = value; } }
    public static int DialogId { get { return _dialogId; } }
    public bool HasTalked { get { return _hasTalked; }  }

    // Override base funcs ===
    // =============================
    // =============================
    public static void Reset()
    {
        _dialogId = 0;
        EncounterCount = 0;
    }
    // =============================
    // =============================
    public override void Init(int talkId)
    {
        base.Init(talkId);
        _lastState = State.IDLE;
        _curDialogId = 0;
        _curLineId = 0;
       
        _curCharId = 0;
        _hasTalked = false;
        LoadDialogs();

        SetState_Idle();
    }
    // =============================
    // =============================
    public override void OnDestroy()
    {
        base.OnDestroy();
        for (int i = 0; i < _charIds.Length; i++)
        {
            _endTalkCallback(_charIds[i], true);
        }
    }
    // =============================
    // =============================
    public override void Update()
    {
        base.Update();
        CheckState();
    }

    // Private funcs ======
    // =============================
    // =============================
    private void CheckState()
    {
        switch (_curState)
        {
            case State.IDLE:
                break;
            case State.STARTING:
                OnStarting();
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
    private void OnStarting()
    {
        // Example: with a _curStateTime of 4, a 60 fps frame adds about 0.004, so talking starts
        // after roughly 240 frames.
        _stateT += Time.deltaTime / _curStateTime;

        if(_stateT >= 1f)
        {
            SetState_Talking();
            return;
        }
    }
    // =============================
    // =============================
    private void OnTalking()
    {
        _stateT += Time.deltaTime / _curStateTime;

        if(_stateT >= 1f)
        {
            // _curLineId is the next line to play; once it reaches the line count, the dialog is
            // finished on this tick.
            if (_curLineId < _dialogs[_curDialogId].lines.Count)
            {
                _stateT = 0f;

                // Ends the previous speaker only when the speaker changes, so one character saying
                // two lines in a row is not ended between them.
                if (_curLineId > 0 && _dialogs[_curDialogId].lines[_curLineId].char_id != _dialogs[_curDialogId].lines[_curLineId - 1].char_id)
                {
                    _endTalkCallback(_dialogs[_curDialogId].lines[_curLineId - 1].char_id, false);
                }

                _startTalkCallback(_dialogs[_curDialogId].lines[_curLineId], this.MinDistance, this.MaxDistance, true);
                _curCharId = _dialogs[_curDialogId].lines[_curLineId].char_id;
                _curLineId++;
                return;
            }

            // After the last line's five seconds, only the last speaker is ended, with false,
            // whereas EndTalk ends every character with true.
            _endTalkCallback(_curCharId, false);
            SetState_Idle();
            return;
        }
    }
    // =============================
    // =============================
    private void SetState_Idle()
    {
        _curState = State.IDLE;
    }
    // =============================
    // =============================
    private void SetState_Starting()
    {
        _stateT = 0f;
        _curStateTime = Random.Range(_startPauseTime_Min, _startPauseTime_Max);
        _curState = State.STARTING;
    }
    // =============================
    // =============================
    private void SetState_Talking()
    {
        // When the shared counter has already passed every dialog, the talk falls back to idle and
        // _hasTalked keeps its previous value.
        if (_dialogId >= _dialogs.Count)
        {
            _curState = State.IDLE;
            return;
        }
        _hasTalked = true;
        _curDialogId = _dialogId;
        _curLineId = 0;
        _dialogId++;
        // Starting at 1 makes the first line play on the very next Update; each later line then
        // waits _talkingTime seconds.
        _stateT = 1f;
        _curStateTime = _talkingTime;
        _curState = State.TALKING;
    }
    // =============================
    // =============================
    private void LoadDialogs()
    {
        TextAsset file = Resources.Load<TextAsset>(_dialogsURL);

        // The JSON must hold a DialogData object. Its dialogs list is kept, and each line is
        // passed by index to DialogManager.FormatLine once here, at load.
        _dialogs = JsonUtility.FromJson<DialogData>(file.text).dialogs;

        for (int i = 0; i < _dialogs.Count; i++)
        {
            for (int i2 = 0; i2 < _dialogs[i].lines.Count; i2++)
            {
                DialogManager.FormatLine(ref _dialogs[i].lines, i2);
            }
        }

        file = null;
    }
    // =============================
    // =============================

    // Actions ===
    // =============================
    // =============================
    public override void StartTalk()
    {
        // Ignored while paused, so a paused talk is not restarted. In any other state, even while
        // talking, it restarts the starting delay from 0.
        if (_curState != State.PAUSED)
        {
            SetState_Starting();
        }
    }
    // =============================
    // =============================
    public override void EndTalk()
    {
        for (int i = 0; i < _charIds.Length; i++)
        {
            _endTalkCallback(_charIds[i], true);
        }
        SetState_Idle();
    }
    // =============================
    // =============================
    public override void PauseTalk()
    {
        // Remembers the state so UnpauseTalk can resume it; _stateT is left untouched, so the
        // timer continues where it stopped.
        _lastState = _curState;
        _curState = State.PAUSED;
    }
    // =============================
    // =============================
    public override void UnpauseTalk()
    {
        // Only acts on a paused talk, so calling it at other times does not overwrite the current
        // state with an older one.
        if (_curState != State.PAUSED)
        {
            return;
        }
        _curState = _lastState;
    }
    // =============================
    // =============================
    public override bool ContainsCharacter(int charId)
    {
        for (int i = 0; i < _charIds.Length; i++)
        {
            if(charId == _charIds[i])
            {
                return true;
            }
        }

        return false;
    }
    // =============================
    // =============================
    public override int[] GetCharacterIds()
    {
        return _charIds;
    }
}
