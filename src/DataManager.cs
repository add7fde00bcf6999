/*
 * Holds the game's saved state in five objects (lifetime progress, the current play session, and
 * video, audio and controls settings) and keeps each as a JSON file in
 * Application.persistentDataPath. Init must run first: it creates defaults, builds the paths and
 * loads any file present over the matching default. Setters change the live object and then save
 * it. Progress and settings files are rewritten at once, while play-session changes only raise a
 * flag that CheckSavePlaySessionData turns into one write. Entries looked up by id are kept as a
 * serialized list plus an id-to-index Dictionary, which InitDictionaries rebuilds after each load
 * because JsonUtility does not write Dictionary fields.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;


public static class DataManager
{
    
    public const string DefaultPlayerName = "Boop";


    /// <summary>
    /// Set true only after Init has loaded every file, and false again by Deinit.
    /// </summary>
    public static bool IsInitialized;


    /// <summary>
    /// These are the live instances every setter changes; the public properties return these same
    /// references, so edits made through them reach disk with the next save of that kind.
    /// </summary>
    private static ProgressData _progressData;
    private static PlaySessionData _playSessionData;
    private static AudioSettingsData _audioSettingsData;
    private static VideoSettingsData _videoSettingsData;
    private static ControlsSettingsData _controlsSettingsData;


    /// <summary>
    /// Full file paths, filled by Init from Application.persistentDataPath and the filename
    /// constants; every Save and Load needs Init to have run first.
    /// </summary>
    private static string _progressDataPath;
    private static string _playSessionDataPath;
    private static string _videoSettingsDataPath;
    private static string _audioSettingsDataPath;
    private static string _controlsSettingsDataPath;


    private const string _progressFilename = "progress";
    private const string _playSessionFilename = "playsession";
    private const string _videoSettingsFilename = "video";
    private const string _audioSettingsFilename = "audio";
    private const string _controlsSettingsFilename = "controls";
    /// <summary>
    /// Only an initial capacity: for the character list and map, and for each character's
    /// dialog-group list and map. The collections still grow past it.
    /// </summary>
    private const int _maxCharactersCount = 50;


    // temp lists
    private static List<int>
        _firstLoadedAreasIds;


    // temp values
    private static int _lastVisitedAreaId;


    // processing values
    private static string _json;


    
    /// <summary>
    /// A Load call replaces the object behind a property, so a reference taken before loading keeps
    /// pointing at the old instance.
    /// </summary>
    public static ProgressData          Progress        => _progressData;
    public static PlaySessionData       PlaySession     => _playSessionData;
    public static AudioSettingsData     AudioSettings   => _audioSettingsData;
    public static VideoSettingsData     VideoSettings   => _videoSettingsData;
    public static ControlsSettingsData  ControlsSettings=> _controlsSettingsData;

    /// <summary>
    /// Session postcards only, not the lifetime list in Progress; the live list is returned, so an
    /// Add through it raises no save flag.
    /// </summary>
    public static List<int> ReceivedPostcardsIds => PlaySession.CurReceivedPostcardsIds;
    // overworld start location
    public static int LastVisitedAreaId { get { return _lastVisitedAreaId; } set { _lastVisitedAreaId = value; } }



    /// <summary>
    /// The order matters. Defaults come first so a missing file leaves that kind at its constructor
    /// values, the paths must exist before LoadData reads them, and IsInitialized is set last.
    /// </summary>
    public static void Init()
    {

        _progressData       = new ProgressData();
        _playSessionData    = new PlaySessionData();
        _audioSettingsData  = new AudioSettingsData();
        _videoSettingsData  = new VideoSettingsData();
        _controlsSettingsData = new ControlsSettingsData();


        _progressDataPath       = Application.persistentDataPath + "/" + _progressFilename;
        _playSessionDataPath    = Application.persistentDataPath + "/" + _playSessionFilename;
        _videoSettingsDataPath  = Application.persistentDataPath + "/" + _videoSettingsFilename;
        _audioSettingsDataPath  = Application.persistentDataPath + "/" + _audioSettingsFilename;
        _controlsSettingsDataPath = Application.persistentDataPath + "/" + _controlsSettingsFilename;

        
        // Area ids first loaded during this run; this list is never written to any file.
        _firstLoadedAreasIds    = new List<int>(30);

        

        LoadData();


        IsInitialized = true;
    }


    /// <summary>
    /// Replaces every data object with fresh defaults and clears run-only area state, without
    /// reading or deleting files. The paths are kept, so a setter called after Deinit writes
    /// default data plus its own change to disk.
    /// </summary>
    public static void Deinit()
    {
        _progressData       = new ProgressData();
        _playSessionData    = new PlaySessionData();
        _audioSettingsData  = new AudioSettingsData();
        _videoSettingsData  = new VideoSettingsData();
        _controlsSettingsData  = new ControlsSettingsData();

        _firstLoadedAreasIds= new List<int>(30);



        _lastVisitedAreaId  = 0;



        IsInitialized = false;
    }
    


    /// <summary>
    /// Each loader keeps its default object when its file is absent, so a first launch runs on the
    /// constructors' values.
    /// </summary>
    private static void LoadData()
    {
        LoadProgressData();
        LoadPlaySessionData();
        LoadVideoSettingsData();
        LoadAudioSettingsData();
        LoadControlsSettingsData();
    }



    // progress data
    #region
    public static void SetPlayerName(string name)
    {
        // Stored with its original casing.
        _progressData.PlayerName = name;

        // The name must be non-empty, since index 0 is read. ToUpper follows the current culture,
        // so "boop" gives a stored letter of 'B'.
        name = name.ToUpper();
        _progressData.FirstLetterPlayerName = name[0];

        SaveProgressData();
    }
    #endregion



    // play session data
    #region

    public static void SetCharacterData(int charId, string curName, string curPronouns)
    {
        // A new character is appended and mapped to Count - 1, so the first registered id maps to
        // index 0 and the third to 2. An existing entry is updated in place.
        if (!_playSessionData.CharacterDataIds.ContainsKey(charId))
        {
            _playSessionData.CharacterData.Add(new CharacterData());
            _playSessionData.CharacterDataIds.Add(charId, _playSessionData.CharacterData.Count - 1);
        }

        // Id is written on every call so the list entry carries the key that InitDictionaries uses
        // to rebuild the map after loading.
        _playSessionData.CharacterData[_playSessionData.CharacterDataIds[charId]].Id = charId;
        _playSessionData.CharacterData[_playSessionData.CharacterDataIds[charId]].CurrentName = curName;
        _playSessionData.CharacterData[_playSessionData.CharacterDataIds[charId]].CurrentPronouns = curPronouns;

        SavePlaySessionData();
    }
    
    /// <summary>
    /// Takes the same create-if-missing path as SetCharacterData but leaves the pronouns untouched.
    /// </summary>
    public static void SetCharacterName(int charId, string curName)
    {
        if (!_playSessionData.CharacterDataIds.ContainsKey(charId))
        {
            _playSessionData.CharacterData.Add(new CharacterData());
            _playSessionData.CharacterDataIds.Add(charId, _playSessionData.CharacterData.Count - 1);
        }
        
        _playSessionData.CharacterData[_playSessionData.CharacterDataIds[charId]].Id = charId;
        _playSessionData.CharacterData[_playSessionData.CharacterDataIds[charId]].CurrentName = curName;

        SavePlaySessionData();
    }
    
    /// <summary>
    /// Takes the same create-if-missing path but leaves the current name untouched.
    /// </summary>
    public static void SetCharacterPronouns(int charId, string curPronouns)
    {
        if (!_playSessionData.CharacterDataIds.ContainsKey(charId))
        {
            _playSessionData.CharacterData.Add(new CharacterData());
            _playSessionData.CharacterDataIds.Add(charId, _playSessionData.CharacterData.Count - 1);
        }
        
        _playSessionData.CharacterData[_playSessionData.CharacterDataIds[charId]].Id = charId;
        _playSessionData.CharacterData[_playSessionData.CharacterDataIds[charId]].CurrentPronouns = curPronouns;

        SavePlaySessionData();
    }

    /// <summary>
    /// The character must already be registered, since CharacterDataIds[charId] throws
    /// KeyNotFoundException otherwise. The group for a dialog type is created on first use with the
    /// same append-and-map scheme. The id is then appended without a duplicate check, so adding 5
    /// twice stores [5, 5].
    /// </summary>
    public static void AddCharacterDialogId(int charId, int dialogTypeId, int id)
    {
        if (!_playSessionData.CharacterData[_playSessionData.CharacterDataIds[charId]].CurrentDialogIdsIds.ContainsKey(dialogTypeId))
        {
            _playSessionData.CharacterData[_playSessionData.CharacterDataIds[charId]].CurrentDialogIds.Add(new CharacterData.CharacterDialogIds(dialogTypeId));
            _playSessionData.CharacterData[_playSessionData.CharacterDataIds[charId]].CurrentDialogIdsIds.Add(dialogTypeId, _playSessionData.CharacterData[_playSessionData.CharacterDataIds[charId]].CurrentDialogIds.Count - 1);
        }

        _playSessionData.CharacterData[_playSessionData.CharacterDataIds[charId]].CurrentDialogIds[_playSessionData.CharacterData[_playSessionData.CharacterDataIds[charId]].CurrentDialogIdsIds[dialogTypeId]].CurrentDialogIds.Add(id);

        SavePlaySessionData();
    }

    /// <summary>
    /// An unknown dialog type returns without raising the save flag. List.Remove drops only the
    /// first match, so [5, 5] becomes [5].
    /// </summary>
    public static void RemoveCharacterDialogId(int charId, int dialogTypeId, int id)
    {
        if (!_playSessionData.CharacterData[_playSessionData.CharacterDataIds[charId]].CurrentDialogIdsIds.ContainsKey(dialogTypeId))
        {
            return;
        }

        _playSessionData.CharacterData[_playSessionData.CharacterDataIds[charId]].CurrentDialogIds[_playSessionData.CharacterData[_playSessionData.CharacterDataIds[charId]].CurrentDialogIdsIds[dialogTypeId]].CurrentDialogIds.Remove(id);

        SavePlaySessionData();
    }

    /// <summary>
    /// Clears the group and copies ids one by one, so the stored list is never the caller's list
    /// object. An unknown dialog type returns with no change and no save, and an empty ids list
    /// leaves the group empty.
    /// </summary>
    public static void UpdateCharacterDialogIds(int charId, int dialogTypeId, List<int> ids)
    {
        if (!_playSessionData.CharacterData[_playSessionData.CharacterDataIds[charId]].CurrentDialogIdsIds.ContainsKey(dialogTypeId))
        {
            return;
        }

        _playSessionData.CharacterData[_playSessionData.CharacterDataIds[charId]].CurrentDialogIds[_playSessionData.CharacterData[_playSessionData.CharacterDataIds[charId]].CurrentDialogIdsIds[dialogTypeId]].CurrentDialogIds.Clear();

        for (int i = 0; i < ids.Count; i++)
        {
            _playSessionData.CharacterData[_playSessionData.CharacterDataIds[charId]].CurrentDialogIds[_playSessionData.CharacterData[_playSessionData.CharacterDataIds[charId]].CurrentDialogIdsIds[dialogTypeId]].CurrentDialogIds.Add(ids[i]);
        }

        SavePlaySessionData();
    }

    /// <summary>
    /// Registers an event as not yet happened. Each id may be added once, because Dictionary.Add
    /// throws on a repeat. No save is flagged here, so the entry reaches disk with the next flagged
    /// play-session write.
    /// </summary>
    public static void AddGameEvent(int id)
    {
        _playSessionData.GameEvents.Add(new PlaySessionData.GameEventData(id, false));
        _playSessionData.GameEventsIds.Add(id, _playSessionData.GameEvents.Count - 1);
    }
    
    /// <summary>
    /// The id must have been registered through AddGameEvent or restored by loading; otherwise the
    /// map lookup throws.
    /// </summary>
    public static void SetGameEventState(int id, bool state)
    {
        _playSessionData.GameEvents[_playSessionData.GameEventsIds[id]].HasHappened = state;

        SavePlaySessionData();
    }

    /// <summary>
    /// Adds an entry only when eventId is new for this character, and an existing entry keeps its
    /// IsGiven value. Like AddGameEvent, it flags no save.
    /// </summary>
    public static void AddDialogGivenItem(int chId, int eventId, bool isGiven)
    {
        if (!_playSessionData.CharacterData[_playSessionData.CharacterDataIds[chId]].DialogGivenItemsIds.ContainsKey(eventId))
        {
            _playSessionData.CharacterData[_playSessionData.CharacterDataIds[chId]].DialogGivenItems.Add(new CharacterData.DialogGivenItemsData(eventId, isGiven));
            _playSessionData.CharacterData[_playSessionData.CharacterDataIds[chId]].DialogGivenItemsIds.Add(eventId, _playSessionData.CharacterData[_playSessionData.CharacterDataIds[chId]].DialogGivenItems.Count - 1);
        }
    }
    
    public static void SetDialogGivenItem(int chId, int eventId, bool isGiven)
    {
        // Both the character and its event entry must already exist. This is the path that changes
        // IsGiven on an existing entry and flags a save.
        _playSessionData.CharacterData[_playSessionData.CharacterDataIds[chId]].DialogGivenItems[_playSessionData.CharacterData[_playSessionData.CharacterDataIds[chId]].DialogGivenItemsIds[eventId]].IsGiven = isGiven;
    
        SavePlaySessionData();
    }

    /// <summary>
    /// The array is sized only the first time; later calls with a different count leave it
    /// unchanged. Each element starts neither activated nor completed.
    /// </summary>
    public static void AddQuestGameEvent(int charId, int count)
    {
        if (!_playSessionData.CharacterDataIds.ContainsKey(charId))
        {
            _playSessionData.CharacterData.Add(new CharacterData());
            _playSessionData.CharacterDataIds.Add(charId, _playSessionData.CharacterData.Count - 1);
        }

        _playSessionData.CharacterData[_playSessionData.CharacterDataIds[charId]].Id = charId;

        // A null array means this character was never sized. A count of 0 still creates an empty
        // array, after which this branch never runs again for the character.
        if (_playSessionData.CharacterData[_playSessionData.CharacterDataIds[charId]].QuestGameEvents == null)
        {
            _playSessionData.CharacterData[_playSessionData.CharacterDataIds[charId]].QuestGameEvents = new CharacterData.QuestGameEventData[count];
            for (int i = 0; i < count; i++)
                _playSessionData.CharacterData[_playSessionData.CharacterDataIds[charId]].QuestGameEvents[i] = new CharacterData.QuestGameEventData(false, false);
        }
    }

    public static void SetQuestGameEvent(int chId, int eventId, bool isActivated, bool isCompleted)
    {
        // eventId indexes the array sized by AddQuestGameEvent, so it must lie in 0 to count-1.
        // Both flags are overwritten together, so (true, false) marks a quest active but not
        // completed.
        _playSessionData.CharacterData[_playSessionData.CharacterDataIds[chId]].QuestGameEvents[eventId].IsQuestActivated   = isActivated;
        _playSessionData.CharacterData[_playSessionData.CharacterDataIds[chId]].QuestGameEvents[eventId].IsQuestCompleted   = isCompleted;

        SavePlaySessionData();
    }

    public static void SetCurrentQuestId(int charId, int curQuestId)
    {
        // Unlike SetQuestGameEvent, this creates the character when it is missing.
        if (!_playSessionData.CharacterDataIds.ContainsKey(charId))
        {
            _playSessionData.CharacterData.Add(new CharacterData());
            _playSessionData.CharacterDataIds.Add(charId, _playSessionData.CharacterData.Count - 1);
        }

        _playSessionData.CharacterData[_playSessionData.CharacterDataIds[charId]].Id = charId;

        _playSessionData.CharacterData[_playSessionData.CharacterDataIds[charId]].CurrentQuestId = curQuestId;
    
        SavePlaySessionData();
    }

    public static void SetInventoryItem(int slotId, int itemId)
    {
        // slotId indexes the fixed seven-slot array, so valid values are 0 to 6; every slot starts
        // at -1.
        _playSessionData.InventoryItemsIds[slotId] = itemId;

        SavePlaySessionData();
    }

    public static void AddVisitedArea(int id)
    {
        // A repeat id is ignored and flags no save, so GetVisitedAreasCount counts distinct ids.
        if (!_playSessionData.VisitedAreasIds.Contains(id))
        {
            _playSessionData.VisitedAreasIds.Add(id);

            SavePlaySessionData();
        }
    }

    public static void AddFirstLoadedArea(int id)
    {
        // Memory only: Deinit clears this list and no file holds it, so each run starts with none.
        if (!_firstLoadedAreasIds.Contains(id))
        {
            _firstLoadedAreasIds.Add(id);
        }
    }

    public static void AddReceivedPostcard(int id)
    {   
        // The first postcard of a session sets IsActive. That change is saved together with the
        // session write that follows when the id is new to the session.
        if (!_playSessionData.IsActive)
        {
            _playSessionData.IsActive = true;
            Debug.Log("PLAY SESSION IS ACTIVE");
        }
        
        if (!_playSessionData.CurReceivedPostcardsIds.Contains(id))
        {
            _playSessionData.CurReceivedPostcardsIds.Add(id);

            SavePlaySessionData();
        }


        // The id is tracked twice: in the session list, written on the deferred path, and in the
        // lifetime list in ProgressData, written at once. A postcard received in an earlier
        // session is therefore added to the session list only.
        if (!_progressData.ReceivedPostcardsIds.Contains(id))
        {
            _progressData.ReceivedPostcardsIds.Add(id);

            SaveProgressData();
        }
    }
    
    public static void AddFoundPhonebookNumber(int id)
    {
        // Reuses the check method, so a number already found causes no change and no write.
        if (!CheckIfPhonebookNumberFound(id))
        {
            _progressData.FoundPhonebookNumbers.Add(id);
            SaveProgressData();
        }
    }
    #endregion



    // general settings
    #region
    public static void SetScreenResolution(int id)
    {
        // Stores the id only; applying a resolution is left to callers. VideoSettingsData starts
        // this at -1.
        _videoSettingsData.ScreenResolutionId = id;

        SaveVideoSettingsData();
    }
    #endregion



    // video settings
    #region
    public static void SetScreenWindowedMode(bool state)
    {
        // Every video setter rewrites the whole video file immediately, unlike play-session
        // changes.
        _videoSettingsData.WindowedMode = state;

        SaveVideoSettingsData();
    }
    
    public static void SetWalkAnimation(bool state)
    {
        _videoSettingsData.HasWalkAnimation = state;

        SaveVideoSettingsData();
    }

    public static void SetAimType(int type)
    {
        _videoSettingsData.AimTypeId = type;

        SaveVideoSettingsData();
    }

    public static void SetFOV(int value)
    {
        _videoSettingsData.FOVValue = value;

        SaveVideoSettingsData();
    }
    #endregion


    // audio settings
    #region
    public static void SetVolume(AudioSettingsManager.VolumeTypes type, int volume)
    {
        // A type outside the three cases changes nothing but still rewrites the audio file.
        // Volumes are stored as given, with no range enforced here.
        switch (type)
        {
            case AudioSettingsManager.VolumeTypes.MASTER:
                _audioSettingsData.MasterVolume = volume;
                break;

            case AudioSettingsManager.VolumeTypes.MUSIC:
                _audioSettingsData.MusicVolume = volume;
                break;

            case AudioSettingsManager.VolumeTypes.SFX:
                _audioSettingsData.SFXVolume = volume;
                break;
        }

        SaveAudioSettingsData();
    }
    #endregion


    // controls settings
    #region
    public static void SetControlsSettingsParameter(ref int param, int value)
    {
        // param must be a field of the ControlsSettings object, for example ref
        // DataManager.ControlsSettings.Gamepad_Look_Sensitivity. A ref to any other variable is
        // changed, but the save writes only the stored object, so that value does not persist.
        param = value;

        SaveControlsSettingsData();
    }
    
    public static void SetControlsSettingsParameter(ref bool param, bool value)
    {
        param = value;

        SaveControlsSettingsData();
    }

    public static void SetMouseSensitivity(int percent)
    {
        // Stored as given; 100 is the starting value from ControlsSettingsData.
        _controlsSettingsData.Mouse_Sensitivity = percent;

        SaveControlsSettingsData();
    }
    
    public static void SetMouseInvertY(bool state)
    {
        _controlsSettingsData.Mouse_IsInverted_Y = state;

        SaveControlsSettingsData();
    }

    public static void SetMouseInvertX(bool state)
    {
        _controlsSettingsData.Mouse_IsInverted_X = state;

        SaveControlsSettingsData();
    }

    public static void SetKeyboardToggle_Run(bool state)
    {
        _controlsSettingsData.Keyboard_IsToggle_Run = state;

        SaveControlsSettingsData();
    }

    public static void SetKeyboardToggle_Crouch(bool state)
    {
        _controlsSettingsData.Keyboard_IsToggle_Crouch = state;

        SaveControlsSettingsData();
    }


    public static void SetKeyMapping(InputManager.Action action, int key_1, int key_2, int key_Gamepad)
    {
        // The enum is cast to its int value, which becomes ActionKeyData.Action. Enum values must
        // therefore stay stable for saved mappings to match their actions after a load.
        _controlsSettingsData.SetKeyMapping((int)action, key_1, key_2, key_Gamepad);

        SaveControlsSettingsData();
    }
    
    public static void ResetKeyMapping()
    {
        // Empties every stored mapping and writes the empty list to the controls file.
        _controlsSettingsData.ResetKeyMapping();

        SaveControlsSettingsData();
    }
    #endregion



    // check methods
    #region
    public static bool CheckIfQuestGameEventActivated(int chId, int id)
    {
        // An unknown character, or an id at or beyond the array length, returns false instead of
        // throwing.
        if(_playSessionData.CharacterDataIds.ContainsKey(chId) && id < _playSessionData.CharacterData[_playSessionData.CharacterDataIds[chId]].QuestGameEvents.Length)
            return _playSessionData.CharacterData[_playSessionData.CharacterDataIds[chId]].QuestGameEvents[id].IsQuestActivated;

        return false;
    }

    public static bool CheckIfQuestGameEventCompleted(int chId, int id)
    {
        if (_playSessionData.CharacterDataIds.ContainsKey(chId) && id < _playSessionData.CharacterData[_playSessionData.CharacterDataIds[chId]].QuestGameEvents.Length)
            return _playSessionData.CharacterData[_playSessionData.CharacterDataIds[chId]].QuestGameEvents[id].IsQuestCompleted;

        return false;
    }

    public static bool CheckIfAreaVisited(int id)
    {
        return _playSessionData.VisitedAreasIds.Contains(id);
    }

    public static int GetVisitedAreasCount()
    {
        return _playSessionData.VisitedAreasIds.Count;
    }

    public static bool CheckIfAreaFirstLoaded(int id)
    {
        // Answers for the current run only, because the first-loaded list is never saved.
        return _firstLoadedAreasIds.Contains(id);
    }

    public static bool CheckIfPostcardReceived_Current(int id)
    {
        // Looks at the current session list, which DeletePlaySessionData clears.
        return _playSessionData.CurReceivedPostcardsIds.Contains(id);
    }

    public static bool CheckIfPostcardReceived(int id)
    {
        // Looks at the lifetime list from ProgressData, which survives a play-session reset.
        return _progressData.ReceivedPostcardsIds.Contains(id);
    }
    
    public static bool CheckIfPhonebookNumberFound(int id)
    {
        return _progressData.FoundPhonebookNumbers.Contains(id);
    }
    #endregion






    public static void SaveProgressData()
    {
        // Writes synchronously on the calling thread. The shared _json buffer is set back to null
        // so the text is not kept between calls.
        _json = JsonUtility.ToJson(_progressData);
        File.WriteAllText(_progressDataPath, _json);
        _json = null;
    }

    public static void LoadProgressData()
    {
        if (File.Exists(_progressDataPath))
        {
            _json = File.ReadAllText(_progressDataPath);
            // Replaces the object wholesale, so any reference taken earlier from Progress stays on
            // the old instance.
            _progressData = JsonUtility.FromJson<ProgressData>(_json);
            _json = null;
        }
    }



    /// <summary>
    /// Dirty flag for the play session: setters raise it through SavePlaySessionData, and
    /// CheckSavePlaySessionData clears it when it writes.
    /// </summary>
    private static bool _isSavingPlaySessionData;

    private static void SavePlaySessionData()
    {
        // Only marks the data dirty. The file is written when CheckSavePlaySessionData next runs,
        // so five setter calls before that produce a single write.
        _isSavingPlaySessionData = true;
    }

    public static void CheckSavePlaySessionData()
    {
        if (_isSavingPlaySessionData)
        {
            _isSavingPlaySessionData = false;

            // The true argument pretty-prints this file; the other files are written compact.
            _json = JsonUtility.ToJson(_playSessionData, true);
            File.WriteAllText(_playSessionDataPath, _json);
            _json = null;
        }
    }

    public static void LoadPlaySessionData()
    {
        if (File.Exists(_playSessionDataPath))
        {
            _json = File.ReadAllText(_playSessionDataPath);
            _playSessionData = JsonUtility.FromJson<PlaySessionData>(_json);
            // JsonUtility leaves Dictionary fields out of the file, so the id maps are rebuilt
            // from the lists here. Lookups by id depend on this step.
            _playSessionData.InitDictionaries();
            _json = null;
        }
    }



    public static void SaveVideoSettingsData()
    {
        _json = JsonUtility.ToJson(_videoSettingsData);
        File.WriteAllText(_videoSettingsDataPath, _json);
        _json = null;
    }

    public static void LoadVideoSettingsData()
    {
        if (File.Exists(_videoSettingsDataPath))
        {
            _json = File.ReadAllText(_videoSettingsDataPath);
            _videoSettingsData = JsonUtility.FromJson<VideoSettingsData>(_json);
            _json = null;
        }
    }



    public static void SaveAudioSettingsData()
    {
        _json = JsonUtility.ToJson(_audioSettingsData);
        File.WriteAllText(_audioSettingsDataPath, _json);
        _json = null;
    }

    public static void LoadAudioSettingsData()
    {
        if (File.Exists(_audioSettingsDataPath))
        {
            _json = File.ReadAllText(_audioSettingsDataPath);
            _audioSettingsData = JsonUtility.FromJson<AudioSettingsData>(_json);
            _json = null;
        }
    }



    public static void SaveControlsSettingsData()
    {
        _json = JsonUtility.ToJson(_controlsSettingsData);
        File.WriteAllText(_controlsSettingsDataPath, _json);
        _json = null;
    }
    
    public static void LoadControlsSettingsData()
    {
        if (File.Exists(_controlsSettingsDataPath))
        {
            _json = File.ReadAllText(_controlsSettingsDataPath);
            _controlsSettingsData = JsonUtility.FromJson<ControlsSettingsData>(_json);
            // Rebuilds the action-to-index map from the loaded mapping list.
            _controlsSettingsData.InitDictionaries();
            _json = null;
        }
    }










    /// <summary>
    /// Resets the in-memory progress and deletes its file, leaving settings and play session
    /// untouched.
    /// </summary>
    public static void DeleteProgressData()
    {
        // progress data
        _progressData = new ProgressData();
        if (File.Exists(_progressDataPath))
        {
            File.Delete(_progressDataPath);
        }
    }

    /// <summary>
    /// Resets the session in memory and deletes its file, so received postcards remain only in the
    /// lifetime progress list.
    /// </summary>
    public static void DeletePlaySessionData()
    {
        // play session data
        _playSessionData = new PlaySessionData();
        if (File.Exists(_playSessionDataPath))
        {
            File.Delete(_playSessionDataPath);
        }
    }

    /// <summary>
    /// Removes all five files but leaves the in-memory objects as they are. A later save of any
    /// kind therefore writes its current values back to disk.
    /// </summary>
    public static void DeleteAllData()
    {
        // progress data
        if (File.Exists(Application.persistentDataPath + "/" + _progressFilename))
        {
            File.Delete(Application.persistentDataPath + "/" + _progressFilename);
        }

        // play session data
        if (File.Exists(Application.persistentDataPath + "/" + _playSessionFilename))
        {
            File.Delete(Application.persistentDataPath + "/" + _playSessionFilename);
        }

        // video settings data
        if (File.Exists(Application.persistentDataPath + "/" + _videoSettingsFilename))
        {
            File.Delete(Application.persistentDataPath + "/" + _videoSettingsFilename);
        }

        // audio settings data
        if (File.Exists(Application.persistentDataPath + "/" + _audioSettingsFilename))
        {
            File.Delete(Application.persistentDataPath + "/" + _audioSettingsFilename);
        }

        // controls settings data
        if (File.Exists(Application.persistentDataPath + "/" + _controlsSettingsFilename))
        {
            File.Delete(Application.persistentDataPath + "/" + _controlsSettingsFilename);
        }
    }



    #region Data structs

    /// <summary>
    /// Lifetime data: the player name and the postcards and phonebook numbers that persist across
    /// play sessions.
    /// </summary>
    [System.Serializable]
    public class ProgressData
    {
        public string PlayerName;
        public char FirstLetterPlayerName;

        public List<int> ReceivedPostcardsIds;
        public List<int> FoundPhonebookNumbers;

        public ProgressData()
        {
            ReceivedPostcardsIds    = new List<int>();
            FoundPhonebookNumbers   = new List<int>();
        }
    }

    /// <summary>
    /// State of one play session. Each List plus Dictionary pair holds the entries and an
    /// id-to-position map, and only the list survives serialization.
    /// </summary>
    [System.Serializable]
    public class PlaySessionData
    {
        /// <summary>
        /// An initial capacity for the event list and map, not a limit.
        /// </summary>
        private const int _gameEvents_MaxCount = 200;

        public List<CharacterData>  CharacterData;
        public Dictionary<int, int> CharacterDataIds;

        public List<GameEventData>  GameEvents;
        public Dictionary<int, int> GameEventsIds;

        public int[]                InventoryItemsIds;
        public List<int>            CurReceivedPostcardsIds;
        public List<int>            VisitedAreasIds;

        /// <summary>
        /// Set by AddReceivedPostcard on the first postcard; false in fresh data.
        /// </summary>
        public bool                 IsActive;


        public PlaySessionData()
        {
            IsActive = false;

            CharacterData          = new List<CharacterData>(_maxCharactersCount);
            CharacterDataIds       = new Dictionary<int, int>(_maxCharactersCount);

            GameEvents             = new List<GameEventData>(_gameEvents_MaxCount);
            GameEventsIds          = new Dictionary<int, int>(_gameEvents_MaxCount);

            VisitedAreasIds        = new List<int>(30);

            CurReceivedPostcardsIds= new List<int>();
            
            // Seven inventory slots, each starting at -1.
            InventoryItemsIds      = new int[7];

            for (int i = 0; i < InventoryItemsIds.Length; i++)
            {
                InventoryItemsIds[i] = -1;
            }
        }


        public void InitDictionaries()
        {
            // Ids in the list must be unique, since Dictionary.Add throws on a repeat. Each
            // character's own maps are rebuilt in the same pass.
            CharacterDataIds = new Dictionary<int, int>(CharacterData.Count);
            for (int i = 0; i < CharacterData.Count; i++)
            {
                CharacterDataIds.Add(CharacterData[i].Id, i);
                CharacterData[i].InitDictionaries();
            }

            GameEventsIds = new Dictionary<int, int>(GameEvents.Count);
            for (int i = 0; i < GameEvents.Count; i++)
            {
                GameEventsIds.Add(GameEvents[i].EventTypeId, i);
            }
        }


        [System.Serializable]
        public class GameEventData
        {
            public int EventTypeId;
            public bool HasHappened;

            public GameEventData(int eventTypeId, bool hasHappened)
            {
                EventTypeId = eventTypeId;
                HasHappened = hasHappened;
            }
        }
    }

    /// <summary>
    /// Per-character state. The same list-plus-map scheme indexes dialog groups by DialogTypeId and
    /// given-item entries by EventId.
    /// </summary>
    [System.Serializable]
    public class CharacterData
    {
        public int Id;
        public string CurrentName;
        public string CurrentPronouns;

        public List<CharacterDialogIds> CurrentDialogIds;
        public Dictionary<int, int> CurrentDialogIdsIds;

        public List<DialogGivenItemsData>   DialogGivenItems;
        public Dictionary<int, int>         DialogGivenItemsIds;

        /// <summary>
        /// Stays null until AddQuestGameEvent sizes it; the check methods index it directly.
        /// </summary>
        public QuestGameEventData[] QuestGameEvents;
        public int  CurrentQuestId;


        public CharacterData()
        {
            CurrentDialogIds        = new List<CharacterDialogIds>(_maxCharactersCount);
            CurrentDialogIdsIds     = new Dictionary<int, int>(_maxCharactersCount);

            DialogGivenItems        = new List<DialogGivenItemsData>(10);
            DialogGivenItemsIds     = new Dictionary<int, int>(10);
        }


        public void InitDictionaries()
        {
            // Rebuilds both maps from the ids stored in the list entries, so positions match the
            // loaded order.
            CurrentDialogIdsIds = new Dictionary<int, int>(CurrentDialogIds.Count);
            for (int i = 0; i < CurrentDialogIds.Count; i++)
            {
                CurrentDialogIdsIds.Add(CurrentDialogIds[i].DialogTypeId, i);
            }

            DialogGivenItemsIds = new Dictionary<int, int>(DialogGivenItems.Count);
            for (int i = 0; i < DialogGivenItems.Count; i++)
            {
                DialogGivenItemsIds.Add(DialogGivenItems[i].EventId, i);
            }
        }


        [System.Serializable]
        public class QuestGameEventData
        {
            public bool IsQuestActivated;
            public bool IsQuestCompleted;

            public QuestGameEventData(bool isQuestActivated, bool isQuestCompleted)
            {
                IsQuestActivated    = isQuestActivated;
                IsQuestCompleted    = isQuestCompleted;
            }
        }

        /// <summary>
        /// Dialog ids for one dialog type, kept in insertion order with repeats allowed.
        /// </summary>
        [System.Serializable]
        public class CharacterDialogIds
        {
            public int          DialogTypeId;
            public List<int>    CurrentDialogIds;


            public CharacterDialogIds(int dialogTypeId)
            {
                DialogTypeId = dialogTypeId;
                CurrentDialogIds = new List<int>(10);
            }
        }

        [System.Serializable]
        public class DialogGivenItemsData
        {
            public int  EventId;
            public bool IsGiven;


            public DialogGivenItemsData(int eventId, bool isGiven)
            {
                EventId = eventId;
                IsGiven = isGiven;
            }
        }
    }


    [System.Serializable]
    public class VideoSettingsData
    {
        public int ScreenResolutionId = -1;

        public bool WindowedMode;
        public bool HasWalkAnimation = true;

        public int AimTypeId;

        public int FOVValue = 60;
    }


    [System.Serializable]
    public class AudioSettingsData
    {
        public int MasterVolume = 100;
        public int MusicVolume = 70;
        public int SFXVolume = 100;
    }


    [System.Serializable]
    public class ControlsSettingsData
    {
        public int Mouse_Sensitivity = 100;
        public bool Mouse_IsInverted_Y;
        public bool Mouse_IsInverted_X;

        public int Gamepad_Look_Sensitivity = 100;
        public bool Gamepad_Move_IsInverted_Y;
        public bool Gamepad_Move_IsInverted_X;
        public bool Gamepad_Look_IsInverted_Y;
        public bool Gamepad_Look_IsInverted_X;

        public int Keyboard_Look_Sensitivity = 100;
        public bool Keyboard_IsToggle_Run;
        public bool Keyboard_IsToggle_Crouch;

        /// <summary>
        /// The serialized mappings; an action with no entry has no stored keys.
        /// </summary>
        public List<ActionKeyData> ActionKeyData;

        /// <summary>
        /// Private and not serialized; rebuilt by InitDictionaries after loading.
        /// </summary>
        private Dictionary<int, int> _actionKeyDataIds;


        public ControlsSettingsData()
        {
            ActionKeyData   = new List<ActionKeyData>();
            _actionKeyDataIds   = new Dictionary<int, int>();
        }

        public void SetKeyMapping(int actionId, int key_1, int key_2, int key_Gamepad)
        {
            // Acts as an upsert: an existing action has its three keys overwritten, and a new
            // action is appended and mapped to its index.
            if (_actionKeyDataIds.ContainsKey(actionId))
            {
                ActionKeyData[_actionKeyDataIds[actionId]].KeyOption_1 = key_1;
                ActionKeyData[_actionKeyDataIds[actionId]].KeyOption_2 = key_2;
                ActionKeyData[_actionKeyDataIds[actionId]].KeyOption_Gamepad = key_Gamepad;
            }
            else
            {
                ActionKeyData.Add(new ActionKeyData(actionId, key_1, key_2, key_Gamepad));
                _actionKeyDataIds.Add(actionId, ActionKeyData.Count - 1);
            }
        }

        /// <summary>
        /// Rebuilds the action-to-index map after loading; an action saved twice maps to its last
        /// entry, the one that is replayed last.
        /// </summary>
        public void InitDictionaries()
        {
            for (int i = 0; i < ActionKeyData.Count; i++)
            {
                _actionKeyDataIds[ActionKeyData[i].Action] = i;
            }
        }

        public void ResetKeyMapping()
        {
            // Clearing both collections together keeps list positions and map values in step.
            ActionKeyData.Clear();
            _actionKeyDataIds.Clear();
        }
    }

    /// <summary>
    /// One action's bindings, two keyboard options and one gamepad option, stored as ints keyed by
    /// the action's int value.
    /// </summary>
    [System.Serializable]
    public class ActionKeyData
    {
        public int Action;
        public int KeyOption_1;
        public int KeyOption_2;
        public int KeyOption_Gamepad;


        public ActionKeyData(int actionId, int keyOption_1, int keyOption_2, int keyOption_Gamepad)
        {
            Action = actionId;

            KeyOption_1 = keyOption_1;
            KeyOption_2 = keyOption_2;
            KeyOption_Gamepad = keyOption_Gamepad;
        }
    }


    #endregion
}
