/*
 * Cave area that switches off its store-worker characters and leaves them out of character setup,
 * so they get no callbacks and no Id mapping. It also skips initialising the store-workers ambient
 * talk while _hasStoreWorkers is false. Init runs the base setup, then casts the first ambient
 * talk to StoreWorkersTalk and increments that type's static encounter counter. Entering the area
 * shows the elevators, hides the void and mutes the stairs music when the player arrives from the
 * bottom of the stairs.
 */
using System.Collections.Generic;
using UnityEngine;

public class CaveWaresArea : AreaManager
{
    #region Variables
    [Header("Cave Wares Area")]
    [SerializeField] int[] _storeWorkersIds;
    /// <summary>
    /// Index into _ambientTalks of the talk that LoadAmbientTalks skips while _hasStoreWorkers is
    /// false.
    /// </summary>
    [SerializeField] int _storeWorkersTalkId;

    private bool _hasStoreWorkers;
    private StoreWorkersTalk _storeWorkersTalk;
    #endregion



    #region Init
    public override void Init(
        GameHandler gameHandler,
        System.Action<int> onStartDialog,
        System.Action<DialogLine, float, float, bool> onStartTalk,
        System.Action<int, bool> onEndTalk,
        System.Action<int, GameEventTypes, bool> onStartReact,
        System.Action<int, bool> onEndReact)
    {
        base.Init(gameHandler, onStartDialog, onStartTalk, onEndTalk, onStartReact, onEndReact);

        // Requires the first ambient talk to be a StoreWorkersTalk; otherwise the cast throws
        // InvalidCastException.
        _storeWorkersTalk = (StoreWorkersTalk)_ambientTalks[0];
        // Static counter, shared with every other area that increments it, ElevatorEntranceArea
        // included.
        StoreWorkersTalk.EncounterCount++;

        _isInitialized = true;
    }
    protected override void LoadCharacters(System.Action<int> onStartDialog,
        System.Action<int, GameEventTypes, bool> onStartReact, 
        System.Action<int, bool> onEndReact)
    {
        // Starts with every index 0..Length-1 and then removes the store workers; with 5
        // characters and _storeWorkersIds {1,3}, the list ends as {0,2,4}.
        _characterIds = new List<int>(Characters.Length);
        _characterIds_Dict = new Dictionary<int, int>(Characters.Length);
        for (int i = 0; i < Characters.Length; i++)
        {
            _characterIds.Add(i);
        }

        // disable store workers
        for (int i = 0; i < _storeWorkersIds.Length; i++)
        {
            Characters[_storeWorkersIds[i]].gameObject.SetActive(false);
            // Removal is by value, so a duplicate entry does nothing the second time; an index
            // beyond Characters throws before this line.
            _characterIds.Remove(_storeWorkersIds[i]);
        }

        for (int i = 0; i < _characterIds.Count; i++)
        {
            // Maps each remaining character's Id to its index in Characters; Dictionary.Add throws
            // if two characters share an Id.
            _characterIds_Dict.Add(Characters[_characterIds[i]].Id, _characterIds[i]);

            Characters[_characterIds[i]].StartDialogCallback = onStartDialog;
            Characters[_characterIds[i]].StartReactCallback = onStartReact;
            Characters[_characterIds[i]].EndReactCallback = onEndReact;

            Characters[_characterIds[i]].PauseAmbientTalk_Callback = PauseAmbientTalk;
            Characters[_characterIds[i]].UnpauseAmbientTalk_Callback = UnpauseAmbientTalk;

            Characters[_characterIds[i]].EndJumpingCallback = OnEndJumping;

            Characters[_characterIds[i]].Init();
        }

        // Read by LoadAmbientTalks to decide whether the store-workers talk gets initialised.
        _hasStoreWorkers = false;
    }
    protected override void LoadAmbientTalks(System.Action<DialogLine, float, float, bool> onStartTalk, System.Action<int, bool> onEndTalk)
    {
        // Callbacks are set on every talk, including the skipped one; only Init is skipped, and it
        // receives the talk's array index.
        for (int i = 0; i < _ambientTalks.Length; i++)
        {
            _ambientTalks[i].SetCallbacks(onStartTalk, onEndTalk);
        }

        for (int i = 0; i < _ambientTalks.Length; i++)
        {
            if (i == _storeWorkersTalkId)
            {
                if (!_hasStoreWorkers)
                    continue;
            }

            _ambientTalks[i].Init(i);
        }
    }
    #endregion



    #region Public Methods
    public override void OnPlayerEnter()
    {
        base.OnPlayerEnter();

        _gameHandler.ShowElevators();

        _gameHandler.ShowVoid(false);

        // The music is muted only when the player arrives from STAIRS_BOTTOM.
        if (DataManager.LastVisitedAreaId == (int)AreaManager.Areas.STAIRS_BOTTOM)
        {
            AudioManager.instance.MuteMusic(MUSIC.A_STAIRS_AREA, 3f);
        }
    }
    #endregion
}
