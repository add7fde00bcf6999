/*
 * Keeps one character's dialogs and, for each dialog type, a queue of indices into that dialog
 * list, handing dialogs out by popping from or picking within these queues. InitIds must run
 * before any getter, because it creates both dictionaries: it restores the queues from the play
 * session's saved ids when there are any, builds them from the dialog list order otherwise, and
 * then shuffles two types. Random picks for shuffled types go through a second per-type list that
 * holds a permutation of queue positions, not dialog indices. UpdatePlaysessionDialogs hands the
 * current queues back to DataManager.
 */
using System.Collections.Generic;

public class CharacterDialogs
{
    /// <summary>
    /// Pairs a dialog type with a position inside that type's queue, used by GetDialog when
    /// gathering random candidates.
    /// </summary>
    private class DialogId_Pair
    {
        public int DialogTypeId;
        public int QueuePosition;

        public DialogId_Pair(int dialogTypeId, int queuePosition)
        {
            DialogTypeId = dialogTypeId;
            QueuePosition = queuePosition;
        }
    }

    private int _charId;
    private List<Dialog> _dialogs;
    /// <summary>
    /// Maps a dialog type to a queue of indices into _dialogs; the getters consume from the front.
    /// </summary>
    private Dictionary<int, List<int>> _dialogsIds;
    /// <summary>
    /// Maps a dialog type to a shuffled list of positions in the matching _dialogsIds queue,
    /// refilled by RandomizeDialog once used up.
    /// </summary>
    private Dictionary<int, List<int>> _randomIds;

    private Dialog _tempDialog;

    public CharacterDialogs(int charId, List<Dialog> dialogs)
    {
        _charId = charId;
        _dialogs = dialogs;

        // Stamps the owning character id onto every dialog, whatever the loaded data held.
        for (int i = 0; i < _dialogs.Count; i++)
        {
            _dialogs[i].char_id = charId;
        }
    }

    /// <summary>
    /// Inits dialog_id lists with all dialog ids for corresponding dialog_types
    /// </summary>
    public void InitIds()
    {
        _dialogsIds = new Dictionary<int, List<int>>(50);
        _randomIds = new Dictionary<int, List<int>>(50);
        // A non-empty saved list means the session already holds queue state, so it is restored
        // rather than rebuilt.
        if (DataManager.PlaySession.CharacterData[DataManager.PlaySession.CharacterDataIds[_charId]].CurrentDialogIds.Count > 0)
        {
            int dialogTypeId;
            List<int> dialogIds;
            for (int i = 0; i < DataManager.PlaySession.CharacterData[DataManager.PlaySession.CharacterDataIds[_charId]].CurrentDialogIds.Count; i++)
            {
                dialogTypeId = DataManager.PlaySession.CharacterData[DataManager.PlaySession.CharacterDataIds[_charId]].CurrentDialogIds[i].DialogTypeId;
                dialogIds = DataManager.PlaySession.CharacterData[DataManager.PlaySession.CharacterDataIds[_charId]].CurrentDialogIds[i].CurrentDialogIds;
                // Several saved entries with the same type are merged into one queue, in saved
                // order.
                if (!_dialogsIds.ContainsKey(dialogTypeId))
                {
                    _dialogsIds.Add(dialogTypeId, new List<int>(dialogIds.Count));
                }

                for (int j = 0; j < dialogIds.Count; j++)
                {
                    _dialogsIds[dialogTypeId].Add(dialogIds[j]);
                }
            }
        }
        else
        {
            // Fresh start: each dialog's position in _dialogs is queued under its type and also
            // recorded in DataManager. Example: types [1, 2, 1] give queue 1 = [0, 2] and queue 2
            // = [1].
            for (int i = 0; i < _dialogs.Count; i++)
            {
                if (!_dialogsIds.ContainsKey(_dialogs[i].type_id))
                {
                    _dialogsIds.Add(_dialogs[i].type_id, new List<int>(10));
                }
                _dialogsIds[_dialogs[i].type_id].Add(i);
                DataManager.AddCharacterDialogId(_charId, _dialogs[i].type_id, i);
            }
        }

        // These two types are shuffled so GetDialog_Random can draw them; a type absent from
        // _dialogsIds is skipped by RandomizeDialog.
        RandomizeDialog((int)DialogTypes.HIT_BY_ITEM);
        RandomizeDialog((int)DialogTypes.TRIGGER_SNOWSKATING_WARNING);
    }

    /// <summary>
    /// Updates the current dialog_ids in DataManager.PlaySession
    /// </summary>
    public void UpdatePlaysessionDialogs()
    {
        // Copies the keys to an array, then passes each type's remaining queue (indices into
        // _dialogs, in current order) to DataManager.UpdateCharacterDialogIds.
        int[] keys = new int[_dialogsIds.Keys.Count];
        _dialogsIds.Keys.CopyTo(keys, 0);
        for (int i = 0; i < keys.Length; i++)
        {
            DataManager.UpdateCharacterDialogIds(_charId, keys[i],_dialogsIds[keys[i]]);
        }
    }

    public void RandomizeDialog(int dialogTypeId)
    {
        if(!_dialogsIds.ContainsKey(dialogTypeId))
        {
            return;
        }

        // Builds positions 0..n-1 of the type's queue, then draws them out uniformly without
        // replacement, giving a permutation; UnityEngine.Random.Range with int bounds excludes the
        // upper bound. Example: a queue of 3 can yield [2, 0, 1].
        List<int> randomIds = new List<int>(_dialogsIds[dialogTypeId].Count);
        for (int i = 0; i < _dialogsIds[dialogTypeId].Count; i++)
        {
            randomIds.Add(i);
        }

        // An existing list is cleared and refilled, so a repeated call reshuffles rather than
        // appending.
        if (!_randomIds.ContainsKey(dialogTypeId))
        {
            _randomIds.Add(dialogTypeId, new List<int>(randomIds.Count));
        }
        else
        {
            _randomIds[dialogTypeId].Clear();
        }

        int index = 0;
        while (randomIds.Count > 0)
        {
            index = UnityEngine.Random.Range(0, randomIds.Count);
            _randomIds[dialogTypeId].Add(randomIds[index]);
            randomIds.RemoveAt(index);
        }
    }

    /// <summary>
    /// Picks up random dialog (for scripts initiated dialogs)
    /// </summary>
    public Dialog GetDialog_Random(int dialogTypeId)
    {
        Dialog dialog = null;

        // Shuffled types use the permutation's front value as a position in the _dialogsIds queue,
        // which is not shortened, so its dialogs come back after each full pass. Example: queue
        // [7, 9, 12] with permutation [2, 0, 1] returns _dialogs[12] and leaves [0, 1].
        if (_randomIds.ContainsKey(dialogTypeId))
        {
            if(_randomIds[dialogTypeId].Count == 0)
            {
                RandomizeDialog(dialogTypeId);
            }
            // Still empty after reshuffling means the type's queue itself is empty, so null is
            // returned.
            if (_randomIds[dialogTypeId].Count == 0)
            {
                return dialog;
            }
            int i = _randomIds[dialogTypeId][0];
            dialog = _dialogs[_dialogsIds[dialogTypeId][i]];
            // Removes by value; each position appears once and this one was read from the front,
            // so the front element is dropped.
            _randomIds[dialogTypeId].Remove(i);
        }
        else
        {
            // Unshuffled types take the queue front but keep the last entry, so the final dialog
            // repeats on later calls.
            dialog = _dialogs[_dialogsIds[dialogTypeId][0]];
            if (_dialogsIds[dialogTypeId].Count > 1)
            {
                _dialogsIds[dialogTypeId].RemoveAt(0);
            }
        }

        return dialog;
    }

    /// <summary>
    /// Picks up the next dialog of the given type in order
    /// </summary>
    public Dialog GetDialog_Consecutive(int dialogTypeId)
    {
        // Pops the front index of the type's queue; a negative, unknown or empty type gives null.
        if (dialogTypeId >= 0)
        {
            if (_dialogsIds.ContainsKey(dialogTypeId))
            { 
                if (_dialogsIds[dialogTypeId].Count > 0)
                {
                    int id = _dialogsIds[dialogTypeId][0];
                    _dialogsIds[dialogTypeId].RemoveAt(0);
                    return _dialogs[id];
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Gets the dialog in given order: priority, requested type, random single (no chain dialogs), idle
    /// </summary>
    public Dialog GetDialog(bool isPreQuest, ref int dialogTypeId)
    {
        int id = 0;

        // The type 0 queue wins over the requested type and rewrites dialogTypeId to 0, so the
        // caller learns which type was served.
        if (_dialogsIds.ContainsKey(0) && _dialogsIds[0].Count > 0)
        {
            dialogTypeId = 0;
            id = _dialogsIds[0][0];
            _dialogsIds[0].RemoveAt(0);
            return _dialogs[id];
        }
        else if (dialogTypeId >= 0 && _dialogsIds.ContainsKey(dialogTypeId) && _dialogsIds[dialogTypeId].Count > 0)
        {
            // The requested type is served next, front first, and dialogTypeId stays as passed.
            id = _dialogsIds[dialogTypeId][0];
            _dialogsIds[dialogTypeId].RemoveAt(0);
            return _dialogs[id];
        }
        else
        {
            // Only type 1 is gathered, so each pair's QueuePosition is a position in the type 1 queue,
            // not a dialog index.
            List<DialogId_Pair> singleDialogs = new List<DialogId_Pair>(50);
            if (_dialogsIds.ContainsKey(1))
            {
                for (int i = 0; i < _dialogsIds[1].Count; i++)
                {
                    singleDialogs.Add(new DialogId_Pair(1, i));
                }
            }

            if (singleDialogs.Count > 0)
            {
                // A random type 1 entry is removed once served. Example: queue [4, 6, 8] and a
                // draw of 1 return _dialogs[6] and leave [4, 8].
                int i = UnityEngine.Random.Range(0, singleDialogs.Count);
                dialogTypeId = singleDialogs[i].DialogTypeId;
                id = _dialogsIds[singleDialogs[i].DialogTypeId][singleDialogs[i].QueuePosition];
                _dialogsIds[singleDialogs[i].DialogTypeId].RemoveAt(singleDialogs[i].QueuePosition);
                return _dialogs[id];
            }
            else if (_dialogsIds.ContainsKey(2) && _dialogsIds[2].Count > 0)
            {
                // Type 2 is picked at random but not removed, so once type 1 runs out these
                // dialogs can repeat indefinitely.
                dialogTypeId = 2;
                id = _dialogsIds[2][UnityEngine.Random.Range(0, _dialogsIds[2].Count)];
                return _dialogs[id];
            }
            else //no dialogs left to go
            {
                // Falls through to null; dialogTypeId keeps its incoming value in this case.
                UnityEngine.Debug.Log("NO DIALOGS LEFT FOR CHARACTER_ID: " + _charId);
            }
        }
        return null;
    }

    public DialogLine GetDialogLine(int dialogTypeId)
    {
        if (_dialogsIds.ContainsKey(dialogTypeId) && _dialogsIds[dialogTypeId].Count > 0)
        {
            // Consumes the whole dialog at the queue front but returns only its first line.
            DialogLine line = _dialogs[_dialogsIds[dialogTypeId][0]].lines[0];
            _dialogsIds[dialogTypeId].RemoveAt(0);
            return line;
        }
        return null;
    }

    public int GetEventDialogCount(int dialogTypeId)
    {
        // Counts dialogs still queued for the type; unknown types count as zero.
        if (!_dialogsIds.ContainsKey(dialogTypeId))
        {
            return 0;
        }
        return _dialogsIds[dialogTypeId].Count;
    }
}
