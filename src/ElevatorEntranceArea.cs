/*
 * Area with no active characters: LoadCharacters deactivates all of them and leaves the Id list
 * and map empty. As in CaveWaresArea, Init casts the first ambient talk to StoreWorkersTalk and
 * increments the shared encounter counter. On both load paths, the elevators are opened once both
 * the cave and the garden have been visited. Entering the area shows the elevators and mutes the
 * stairs music when the player arrives from the middle of the stairs.
 */
using System.Collections.Generic;
using UnityEngine;

public class ElevatorEntranceArea : AreaManager
{
    #region Variables
    private bool _hasStoreWorkers;
    private StoreWorkersTalk _storeWorkersTalk;
    #endregion



    #region Constructor
    public override void Init(
        GameHandler gameHandler,
        System.Action<int> onStartDialog,
        System.Action<DialogLine, float, float, bool> onStartTalk,
        System.Action<int, bool> onEndTalk,
        System.Action<int, GameEventTypes, bool> onStartReact,
        System.Action<int, bool> onEndReact)
    {
        base.Init(gameHandler, onStartDialog, onStartTalk, onEndTalk, onStartReact, onEndReact);

        _storeWorkersTalk = (StoreWorkersTalk)_ambientTalks[0];
        StoreWorkersTalk.EncounterCount++;

        _isInitialized = true;
    }

    protected override void LoadCharacters(System.Action<int> onStartDialog,        
        System.Action<int, GameEventTypes, bool> onStartReact, 
        System.Action<int, bool> onEndReact)
    {
        for (int i = 0; i < Characters.Length; i++)
        {
            Characters[i].gameObject.SetActive(false);
        }

        // Created empty, so no character is registered and none gets dialog or react callbacks.
        _characterIds = new List<int>(Characters.Length);
        _characterIds_Dict = new Dictionary<int, int>(Characters.Length);

        _hasStoreWorkers = false;
    }

    protected override void LoadArea_FirstLoaded()
    {
        base.LoadArea_FirstLoaded();

        // Both visits are required; the same check runs on later loads as well.
        if (DataManager.CheckIfAreaVisited((int)AreaManager.Areas.CAVE) && DataManager.CheckIfAreaVisited((int)AreaManager.Areas.GARDEN))
        {
            _gameHandler.OpenElevators();
        }
    }

    protected override void LoadArea_NotFirstLoaded()
    {
        base.LoadArea_NotFirstLoaded();

        if (DataManager.CheckIfAreaVisited((int)AreaManager.Areas.CAVE) && DataManager.CheckIfAreaVisited((int)AreaManager.Areas.GARDEN))
        {
            _gameHandler.OpenElevators();
        }
    }
    #endregion



    #region Public Methods
    public override void OnPlayerEnter()
    {
        base.OnPlayerEnter();

        _gameHandler.ShowElevators();

        if (DataManager.LastVisitedAreaId == (int)AreaManager.Areas.STAIRS_MIDDLE)
        {
            AudioManager.instance.MuteMusic(MUSIC.A_STAIRS_AREA, 3f);
        }
    }
    #endregion
}
