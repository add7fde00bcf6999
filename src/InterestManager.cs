/*
 * Loads interest-object dialogs from a JSON resource, groups their indices by type id, and cycles
 * through each type's dialogs every time a description starts. Init has to run before
 * StartDescription. Deinit clears and nulls every table, so Init is needed again after it.
 * StartDescription locks player movement, and EndDescription, passed as the dialog's end callback,
 * unlocks it.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

/// <summary>
///     Manages all the interest objects in the game
/// </summary>
public static class InterestManager
{
    //Constants
    private const string _dialogsURL = "Dialogs/interest_objects";
    private const float _dialogBubbleAngle = 90f;
    private const string _dialogName = "???";

    /// <summary>
    /// Maps each type id to the indices of its dialogs in _dialogs, in file order.
    /// </summary>
    private static Dictionary<int,List<int>> _dialogsIds;
    /// <summary>
    /// Per type, the position in that type's index list of the dialog to show next.
    /// </summary>
    private static Dictionary<int, int> _curDialogsIds;
    private static List<Dialog> _dialogs;
    private static Color _dialogNameColor = Color.black;
    private static GameHandler _gameHandler;

    public static void Init(GameHandler gameHandler)
    {
        _gameHandler = gameHandler;
        LoadDialogs();
    }

    public static void Deinit()
    {
        _dialogsIds.Clear();
        _dialogs.Clear();
        _curDialogsIds.Clear();
        _dialogsIds = null;
        _dialogs = null;
        _curDialogsIds = null;
    }


    private static void LoadDialogs()
    {
        TextAsset json = Resources.Load<TextAsset>(_dialogsURL);
        string jsonString = json.text;
        _dialogs = JsonUtility.FromJson<DialogData>(jsonString).dialogs;

        //Define avaliable dialogs by type
        _dialogsIds = new Dictionary<int, List<int>>(_dialogs.Count);
        _curDialogsIds = new Dictionary<int, int>(_dialogs.Count);
        for (int i = 0; i < _dialogs.Count; i++)
        {
            // The first dialog of a new type creates both its index list and its cursor at 0.
            if(!_dialogsIds.ContainsKey(_dialogs[i].type_id))
            {
                _dialogsIds.Add(_dialogs[i].type_id, new List<int>(10));
                _curDialogsIds.Add(_dialogs[i].type_id, 0);
            }
            _dialogsIds[_dialogs[i].type_id].Add(i);
        }

        for (int i = 0; i < _dialogs.Count; i++)
        {
            for (int j = 0; j < _dialogs[i].lines.Count;j++)
            {
                // Each line is formatted in place once at load, not each time it is shown.
                DialogManager.FormatLine(ref _dialogs[i].lines, j);
            }
        }

        json = null;
        jsonString = null;
    }
    public static void StartDescription(int typeId,string name,Vector3 talkPoint)
    {
        _gameHandler.Player.LockMovement();
        _gameHandler.StartDialog(talkPoint, _dialogBubbleAngle, name, _dialogNameColor,
                                    _dialogs[_dialogsIds[typeId][_curDialogsIds[typeId]]],EndDescription, null, true);
        // Advances the cursor with wraparound: with 3 dialogs of a type, cursor 2 becomes (2+1)%3
        // = 0.
        _curDialogsIds[typeId] = (_curDialogsIds[typeId] +1) % _dialogsIds[typeId].Count;
    }

    private static void EndDescription()
    {
        // Undoes the LockMovement from StartDescription once the dialog ends.
        _gameHandler.Player.IsSkippingControlsFrame = true;
        _gameHandler.Player.UnlockMovement();
    }

}
