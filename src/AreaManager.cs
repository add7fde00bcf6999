/*
 * Controls one area: Init reads the visited and first-loaded flags from DataManager, wires
 * callbacks into the area's characters and ambient talks, and registers the area, its lighting and
 * its music with their managers. It then either loads objects through ObjectManager or initializes
 * the scene's own objects, depending on the first-loaded flag. OnUnload reverses those
 * registrations. Each frame, Update runs OnLoad while _isLoading is set. It runs OnUpdate only
 * after a subclass sets _isInitialized and while the game is not paused. Characters are found by
 * Id through _characterIds_Dict, so talk pausing can reach every character a talk names.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AreaManager : MonoBehaviour {
	public enum Areas {
		STORE = 2,
		ELEVATOR_ENTRANCE = 3,
		RESTROOM = 4,
		STAIRS_MIDDLE = 5,
		VENTS_1 = 6,
		VENTS_2 = 7,
		STAIRS_TOP = 8,
		STAIRS_BOTTOM = 9,
		CAVE_WARES = 10,
		CAVE_STORAGE = 11,
		CAVE = 12,
		CAVE_VOID=13,
		GARDEN_WARES = 14,
		GARDEN = 15,
		GARDEN_ROOF=16,
		PARK_1 = 17,

		TOWER=18,
		ROOF=19,
		STORE_OUTSIDE=20,
		SOLAR=21,
		PARK_2=22,

		VENTS_3=23,
		
	}
	protected const int _objectLoadingCap = 10;
	protected const int _characterCountCap = 10;
	/// <summary>
	/// Static so all areas share one set of gizmo toggles; AreaMusic reads the music flag too;
	/// OnValidate copies them from the inspector fields.
	/// </summary>
	public static bool Gizmos_IsShowing_AreaLighting = false;
	public static bool Gizmos_IsShowing_AreaBorders = false;
	public static bool Gizmos_IsShowing_AreaMusic = false;

	[Header("Gizmos Custom Layers")]
	[SerializeField] protected bool _gizmos_IsShowing_AreaLighting = false;
	[SerializeField] protected bool _gizmos_IsShowing_AreaBorders = false;
	[SerializeField] protected bool _gizmos_IsShowing_AreaMusic = false;

	[Header("Area Data")]
	public int AreaId;
	public string AreaName;
	public string AreaTitle;

	public string[] LinkedAreasNames;
	public int[] LinkedAreasIds;

	[SerializeField] protected AmbientTalk[] _ambientTalks = new AmbientTalk[0];

	[Space(10)]
	public AABB_Box[] AreaAABBs;
	public Transform PlayerSpawnPoint;

	public AreaLighting AreaLighting;
	public AreaMusic AreaMusic;

	public Character[] Characters;
	protected List<int> _characterIds;
	protected Dictionary<int, int> _characterIds_Dict;

	[Space(10)]
	public Transform ItemsContainer;									// backup transform, containing all items before ObjectManager init
	protected GameHandler _gameHandler;

	protected bool _isLoading;
	protected bool _isInitialized;
	protected bool _isVisited;
	protected bool _isFirstLoaded;
	protected bool _isPaused;
	protected bool _hasPlayerInside;

	protected string _objectPath;
	protected GameObject _objectPrefab;
	protected GameObject _tGO;

	public bool IsLoading{
		get { return _isLoading; }
	}

	/// <summary>
	/// Whichever instance was validated last decides the toggles for every area, since the statics
	/// are overwritten here.
	/// </summary>
	protected virtual void OnValidate(){
		Gizmos_IsShowing_AreaBorders = _gizmos_IsShowing_AreaBorders;
		Gizmos_IsShowing_AreaLighting = _gizmos_IsShowing_AreaLighting;
		Gizmos_IsShowing_AreaMusic = _gizmos_IsShowing_AreaMusic;
	}
	protected virtual void OnDrawGizmos(){
		if(Gizmos_IsShowing_AreaBorders){
			Gizmos.color = Color.red;
			for(int i=0; i<AreaAABBs.Length; i++){
				// The centre is min plus half the size on each axis, and the size is max minus
				// min; e.g. min (0,0,0) and max (4,2,6) draw a box centred at (2,1,3) with size
				// (4,2,6).
				Gizmos.DrawWireCube(new Vector3(AreaAABBs[i].MinPoint.x+(AreaAABBs[i].MaxPoint.x-AreaAABBs[i].MinPoint.x)*0.5f, AreaAABBs[i].MinPoint.y+(AreaAABBs[i].MaxPoint.y-AreaAABBs[i].MinPoint.y)*0.5f, AreaAABBs[i].MinPoint.z+(AreaAABBs[i].MaxPoint.z-AreaAABBs[i].MinPoint.z)*0.5f), 
									new Vector3(AreaAABBs[i].MaxPoint.x-AreaAABBs[i].MinPoint.x, AreaAABBs[i].MaxPoint.y-AreaAABBs[i].MinPoint.y, AreaAABBs[i].MaxPoint.z-AreaAABBs[i].MinPoint.z));
			}
		}
	}
	protected virtual void OnDestroy(){
	}

	protected void Update(){
		if(_isLoading) OnLoad();
		// This class never sets _isInitialized; a subclass such as TestArea sets it after base
		// Init, otherwise OnUpdate is never reached.
		if(_isInitialized && !_isPaused) OnUpdate();
	}

	public virtual void Init(GameHandler gameHandler, Action<int> onStartDialog, Action<DialogLine, float, float, bool> onStartTalk, Action<int, bool> onEndTalk, Action<int, GameEventTypes, bool> onStartReact, Action<int, bool> onEndReact){
		// Both flags are read before anything else because the choice of load path at the end
		// depends on _isFirstLoaded.
		_isVisited = DataManager.CheckIfAreaVisited(AreaId);
		_isFirstLoaded = DataManager.CheckIfAreaFirstLoaded(AreaId);

		_gameHandler = gameHandler;
		// Characters are loaded first, so the Id lookup exists before ambient talks start and can
		// call PauseAmbientTalk.
		LoadCharacters(onStartDialog, onStartReact, onEndReact);
		
		ObjectManager.AddAreaManager(this);
		if(AreaLighting){
			AreaLighting.Init(AreaAABBs);
			LightingManager.AddAreaLighting(AreaLighting);
		}
		if(AreaMusic){
			AreaMusic.Init();
			MusicManager.AddAreaMusic(AreaMusic);
		}
		LoadAmbientTalks(onStartTalk, onEndTalk);

		// When flagged first-loaded, objects come from ObjectManager and the backup ItemsContainer
		// is destroyed. Otherwise the scene objects are initialized in place and the area is
		// flagged, so a later Init takes the first branch.
		if(_isFirstLoaded){
			LoadArea_FirstLoaded();
		} else{
			LoadArea_NotFirstLoaded();
		}
	}
	public virtual void OnPreDestroy(){
	}
	/// <summary>
	/// Ambient talks are destroyed before the manager registrations that Init made are removed.
	/// </summary>
	public virtual void OnUnload(){
		for(int i=0; i<_ambientTalks.Length; i++){
			_ambientTalks[i].OnDestroy();
		}

		ObjectManager.UnloadAreaObjects(AreaId);
		ObjectManager.RemoveAreaManager(this);
		if(AreaLighting){
			LightingManager.RemoveAreaLighting(AreaLighting);
		}
		if(AreaMusic){
			MusicManager.RemoveAreaMusic(AreaMusic);
		}
	}

	protected virtual void LoadCharacters(Action<int> onStartDialog, Action<int, GameEventTypes, bool> onStartReact, Action<int, bool> onEndReact){
		// _characterIds holds indices 0..n-1 into Characters, and the dictionary maps each
		// Character.Id to its index; a duplicate Id makes Dictionary.Add throw.
		_characterIds = new List<int>(Characters.Length);
		_characterIds_Dict = new Dictionary<int, int>(Characters.Length);
		for(int i=0; i<Characters.Length; i++){
			_characterIds.Add(i);
			_characterIds_Dict.Add(Characters[i].Id, i);
		}
		
		// Every character gets its callbacks before any character's Init runs, so an Init can
		// already invoke them.
		for(int i=0; i<_characterIds.Count; i++){
			Characters[_characterIds[i]].StartDialogCallback = onStartDialog;
			Characters[_characterIds[i]].StartReactCallback = onStartReact;
			Characters[_characterIds[i]].EndReactCallback = onEndReact;
			Characters[_characterIds[i]].PauseAmbientTalk_Callback = PauseAmbientTalk;
			Characters[_characterIds[i]].UnpauseAmbientTalk_Callback = UnpauseAmbientTalk;
			Characters[_characterIds[i]].EndJumpingCallback = OnEndJumping;
		}
		for(int i=0; i<_characterIds.Count; i++){
			Characters[_characterIds[i]].Init();
		}
	}
	protected virtual void LoadAmbientTalks(Action<DialogLine, float, float, bool> onStartTalk, Action<int, bool> onEndTalk){
		for(int i=0; i<_ambientTalks.Length; i++){
			_ambientTalks[i].SetCallbacks(onStartTalk, onEndTalk);
		}
		// Each talk is given its array index, after all callbacks are set.
		for(int i=0; i<_ambientTalks.Length; i++){
			_ambientTalks[i].Init(i);
		}
	}

	protected virtual void LoadArea_FirstLoaded(){
		LoadObjects();
		if(ItemsContainer != null) Destroy(ItemsContainer.gameObject);
	}
	protected virtual void LoadArea_NotFirstLoaded(){
		InitializeObjects();
		_isFirstLoaded = true;
		DataManager.AddFirstLoadedArea(AreaId);
	}
	protected virtual void InitializeObjects(){
	}
	protected virtual void LoadObjects(){
		ObjectManager.LoadAreaObjects(AreaId);
	}
	protected virtual void OnLoad(){
	}
	protected virtual void OnUpdate(){
		if(_hasPlayerInside){
			for(int i=0; i<_ambientTalks.Length; i++){
				if(_ambientTalks[i].IsActive){
					_ambientTalks[i].Update();
				}
			}
		}
	}

	/// <summary>
	/// A character that finishes jumping resumes the talk that was paused for it.
	/// </summary>
	protected void OnEndJumping(int charId){
		UnpauseAmbientTalk(charId);
	}

	/// <summary>
	/// Only the first call's type and prefabName choose the cached prefab; later calls reuse
	/// _objectPrefab whatever arguments they pass.
	/// </summary>
	protected GameObject LoadObject(int type, string prefabName, Transform joint){
		if(_objectPrefab == null){
			_objectPath = ObjectManager.GetPrefabPath(type, prefabName);
			_objectPrefab = Resources.Load<GameObject>(_objectPath);
		}
		_tGO = Instantiate(_objectPrefab, joint);
		// Renaming drops the "(Clone)" suffix that Instantiate adds.
		_tGO.name = _objectPrefab.name;
		return _tGO;
	}

	public virtual void OnGamePaused(){
		// The flag stops OnUpdate in Update; characters are told separately because they run their
		// own updates.
		_isPaused = true;
		for(int i=0; i<_characterIds.Count; i++){
			Characters[_characterIds[i]].OnPause(true);
		}
	}
	public virtual void OnGameUnpaused(){
		_isPaused = false;
		for(int i=0; i<_characterIds.Count; i++){
			Characters[_characterIds[i]].OnPause(false);
		}
	}

	/// <summary>
	/// The area is the union of its boxes; an empty AreaAABBs array means no point is inside.
	/// </summary>
	public bool CheckInsideBounds(Vector3 pos){
		for(int i=0; i<AreaAABBs.Length; i++){
			if(AreaAABBs[i].IsInside(pos)){
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Acts on the first active talk that includes charId, then stops. Every participant still in a
	/// talk is taken out of it and its bubble hidden. A talk naming an Id not in this area makes
	/// the dictionary indexer throw.
	/// </summary>
	public void PauseAmbientTalk(int charId){
		for(int i=0; i<_ambientTalks.Length; i++){
			if(_ambientTalks[i].ContainsCharacter(charId) && _ambientTalks[i].IsActive){
				_ambientTalks[i].PauseTalk();
				int[] charIds = _ambientTalks[i].GetCharacterIds();
				for(int j=0; j<charIds.Length; j++){
					if(Characters[_characterIds_Dict[charIds[j]]].IsInAmbientTalk){
						Characters[_characterIds_Dict[charIds[j]]].SetInAmbientTalk(false);
						_gameHandler.GUIHandler.DialogPanel.HideTextBubble(Characters[_characterIds_Dict[charIds[j]]].Id, true);
					}
				}
				break;
			}
		}
	}
	/// <summary>
	/// Like PauseAmbientTalk, this resumes only the first active talk containing the character.
	/// </summary>
	public void UnpauseAmbientTalk(int charId){
		for(int i=0; i<_ambientTalks.Length; i++){
			if(_ambientTalks[i].ContainsCharacter(charId) && _ambientTalks[i].IsActive){
				_ambientTalks[i].UnpauseTalk();
				break;
			}
		}
	}
	/// <summary>
	/// Same participant clean-up as PauseAmbientTalk, but applied to every active talk.
	/// </summary>
	public void PauseAmbientTalks(){
		for(int i=0; i<_ambientTalks.Length; i++){
			if(_ambientTalks[i].IsActive){
				_ambientTalks[i].PauseTalk();
				
				int[] charIds = _ambientTalks[i].GetCharacterIds();
				for(int j=0; j<charIds.Length; j++){
					if(Characters[_characterIds_Dict[charIds[j]]].IsInAmbientTalk){
						Characters[_characterIds_Dict[charIds[j]]].SetInAmbientTalk(false);
						_gameHandler.GUIHandler.DialogPanel.HideTextBubble(Characters[_characterIds_Dict[charIds[j]]].Id, true);
					}
				}
			}
		}
	}
	public void UnpauseAmbientTalks(){
		for(int i=0; i<_ambientTalks.Length; i++){
			if(_ambientTalks[i].IsActive){
				_ambientTalks[i].UnpauseTalk();
			}
		}
	}

	/// <summary>
	/// Returns null for an Id that does not belong to this area.
	/// </summary>
	public Character GetCharacter(int id){
		if(_characterIds_Dict.ContainsKey(id)){
			return Characters[_characterIds_Dict[id]];
		}
		return null;
	}

	public virtual void OnPlayerEnter(){
		_hasPlayerInside = true;
		// _isVisited keeps the visit from being added to DataManager more than once per load.
		if(!_isVisited){
			_isVisited = true;
			DataManager.AddVisitedArea(AreaId);
		}
	}
	public virtual void OnPlayerLeave(){
		_hasPlayerInside = false;
		// Leaving ends active talks rather than pausing them, and the base OnUpdate stops
		// advancing talks once _hasPlayerInside is false.
		for(int i=0; i<_ambientTalks.Length; i++){
			if(_ambientTalks[i].IsActive){
				_ambientTalks[i].EndTalk();
			}
		}

		DataManager.LastVisitedAreaId = AreaId;
	}

	public virtual void OnPlayerLeaveThroughElevator(){
	}

	public virtual void RemoveAllListeners(){
		for(int i=0; i<Characters.Length; i++){
			Characters[i].RemoveAllListeners();
		}
	}
}
