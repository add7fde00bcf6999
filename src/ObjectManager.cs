/*
 * A static hub for scene objects that holds per-area managers, the containers that parent
 * products, items and characters, and lists of callbacks for area load and unload, pause and
 * unpause, and generic updates. Callers register handlers through the Add*Listener methods and
 * later trigger broadcasts with LoadAreaObjects, UnloadAreaObjects, OnPauseGame, OnUnpauseGame and
 * UpdateObjects, each of which calls every stored handler of its kind in registration order. Init
 * must run first. Deinit nulls all lists, after which the Remove methods return early. It also
 * builds Resources prefab paths and searches the item and product containers by inventory id.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections.Generic;
using System.Text;

public static class ObjectManager
{
    /// <summary>
    /// Serializable, so a UnityEvent carrying an int can be set up in the Unity inspector.
    /// </summary>
    [System.Serializable]
    public class ActivateEvent : UnityEvent<int>
    {

    }


    public delegate void ObjectsActivateHandler(int id);
    public delegate void ObjectsDeactivateHandler(int id);
    public delegate void GamePausedHandler();
    public delegate void GameUnpausedHandler();
    public delegate void ObjectsUpdatedHandler();


    public const string ResourcedPrefabsPath = "Prefabs/";
    /// <summary>
    /// Indexed by the typeId passed to GetPrefabPath: 0 for characters, 1 for items, 2 for
    /// products.
    /// </summary>
    public static string[] ResourcedPrefabTypePaths = new string[3] { "Characters/", "Items/", "Products/" };


    public static int GiveQuestItemId = -1;
    public static int GiveDialogItemId = -1;
    public static int GiveEventDialogItemId = -1;

    public static Transform ProductContainer;
    public static Transform CharacterContainer;
    public static Transform ItemContainer;

    private static Dictionary<int, AreaManager> _curAreaManagers;
    /// <summary>
    /// Mirrors the keys of _curAreaManagers in insertion order, so GetAreaId checks areas in a
    /// fixed sequence.
    /// </summary>
    private static List<int> _curAreaIds;

    private static List<ObjectsUpdatedHandler> _objectsUpdatedList;
    private static List<ObjectsActivateHandler> _objectsActivateList;
    private static List<ObjectsDeactivateHandler> _objectsDeactivateList;
    private static List<GamePausedHandler> _gamePausedList;
    private static List<GameUnpausedHandler> _gameUnpausedList;

    private static event ObjectsUpdatedHandler OnObjectsUpdated;
    private static event ObjectsActivateHandler OnObjectsActivate;
    private static event ObjectsDeactivateHandler OnObjectsDeactivate;
    private static event GamePausedHandler OnGamePaused;
    private static event GameUnpausedHandler OnGameUnpaused;

    private static System.Action<InventoryItem> OnPlayerObtainItem;

    private static StringBuilder _pathBuilder;

    private static bool _isDeinitialized;

	// OPTIMIZATION
    private static Transform _tInvItem_T;
    /// <summary>
    /// Scratch fields shared by the container searches; after a search they hold the last child
    /// inspected.
    /// </summary>
    private static InventoryItem _tInvItem;
	// OPTIMIZATION


    public static void Init(Transform productContainer, Transform itemContainer, Transform characterContainer)
    {
        _objectsUpdatedList = new List<ObjectsUpdatedHandler>(500);
        _objectsActivateList = new List<ObjectsActivateHandler>(500);
        _objectsDeactivateList = new List<ObjectsDeactivateHandler>(500);
        _gamePausedList = new List<GamePausedHandler>(500);
        _gameUnpausedList = new List<GameUnpausedHandler>(500);

        ProductContainer = productContainer;
        ItemContainer = itemContainer;
        CharacterContainer = characterContainer;

        _curAreaManagers = new Dictionary<int, AreaManager>(10);
        _curAreaIds = new List<int>(10);

        _pathBuilder = new StringBuilder(100);

        _isDeinitialized = false;
    }

    public static void Deinit()
    {
        OnObjectsActivate = null;
        OnObjectsDeactivate = null;
        OnGamePaused = null;
        OnGameUnpaused = null;
        OnObjectsUpdated = null;

        OnPlayerObtainItem = null;

        _objectsUpdatedList = null;
        _objectsActivateList = null;
        _objectsDeactivateList = null;
        _gamePausedList = null;
        _gameUnpausedList = null;

        _curAreaManagers = null;
        _curAreaIds = null;

        _pathBuilder = null;

        _isDeinitialized = true;
    }


    public static void AddObjectListener(ObjectsActivateHandler onActivate, ObjectsDeactivateHandler onDeactivate)
    {
        _objectsActivateList.Add(onActivate);
        _objectsDeactivateList.Add(onDeactivate);
    }

    /// <summary>
    /// Only listeners added through this overload receive pause and unpause calls.
    /// </summary>
    public static void AddObjectListener(ObjectsActivateHandler onActivate, ObjectsDeactivateHandler onDeactivate, GamePausedHandler onGamePaused, GameUnpausedHandler onGameUnpaused)
    {
        AddObjectListener(onActivate, onDeactivate);

        _gamePausedList.Add(onGamePaused);
        _gameUnpausedList.Add(onGameUnpaused);
    }

    public static void RemoveObjectListener(ObjectsActivateHandler onActivate, ObjectsDeactivateHandler onDeactivate)
    {
        if (_isDeinitialized) return;

        _objectsActivateList.Remove(onActivate);
        _objectsDeactivateList.Remove(onDeactivate);
    }

    public static void RemoveObjectListener(ObjectsActivateHandler onActivate, ObjectsDeactivateHandler onDeactivate, GamePausedHandler onGamePaused, GameUnpausedHandler onGameUnpaused)
    {
        // Checked here as well because the early return inside the two-argument overload would not
        // stop the pause-list removals below.
        if (_isDeinitialized) return;

        RemoveObjectListener(onActivate, onDeactivate);

        _gamePausedList.Remove(onGamePaused);
        _gameUnpausedList.Remove(onGameUnpaused);
    }

    public static void AddObjectUpdateListener(ObjectsUpdatedHandler onObjectUpdated)
    {
        _objectsUpdatedList.Add(onObjectUpdated);
    }

    public static void RemoveObjectUpdateListener(ObjectsUpdatedHandler onObjectUpdated)
    {
        if (_isDeinitialized) return;

        _objectsUpdatedList.Remove(onObjectUpdated);
    }

    public static void AddPlayerListener(System.Action<InventoryItem> onObtainItem)
    {
        // Uses assignment rather than +=, so only the most recent listener is kept.
        OnPlayerObtainItem = onObtainItem;
    }

    public static void OnPauseGame()
    {
        for (int i = 0; i < _gamePausedList.Count; i++)
        {
            _gamePausedList[i]();
        }
    }

    public static void OnUnpauseGame()
    {
        for (int i = 0; i < _gameUnpausedList.Count; i++)
        {
            _gameUnpausedList[i]();
        }
    }

    public static void UpdateObjects()
    {
        for (int i = 0; i < _objectsUpdatedList.Count; i++)
        {
            _objectsUpdatedList[i]();
        }
    }

    public static void AddAreaManager(AreaManager areaManager)
    {
        // A duplicate AreaId makes Dictionary.Add throw before the id list is touched, which keeps
        // both collections in step.
        _curAreaManagers.Add(areaManager.AreaId, areaManager);
        _curAreaIds.Add(areaManager.AreaId);
    }

    public static void RemoveAreaManager(AreaManager areaManager)
    {
        if (_isDeinitialized) return;

        _curAreaManagers.Remove(areaManager.AreaId);
        _curAreaIds.Remove(areaManager.AreaId);
    }

    /// <summary>
    /// Sends the area id to every handler registered with either AddObjectListener overload.
    /// </summary>
    public static void LoadAreaObjects(int areaId)
    {
        for (int i = 0; i < _objectsActivateList.Count; i++)
        {
            _objectsActivateList[i](areaId);
        }
    }

    public static void UnloadAreaObjects(int areaId)
    {
        for (int i = 0; i < _objectsDeactivateList.Count; i++)
        {
            _objectsDeactivateList[i](areaId);
        }
    }

    public static int GetAreaId(Vector3 position)
    {
        for (int i = 0; i < _curAreaIds.Count; i++)
        {
            // Returns the first area, in registration order, whose bounds contain the position; -1
            // means no area does.
            if (_curAreaManagers[_curAreaIds[i]].CheckInsideBounds(position)) return (_curAreaManagers[_curAreaIds[i]].AreaId);
        }

        return (-1);
    }

    public static string GetPrefabPath(int typeId, string name)
    {
        // The builder is shared, so it is cleared before each use. For example, GetPrefabPath(1,
        // "Key") yields "Prefabs/Items/Key". A typeId outside 0..2 throws
        // IndexOutOfRangeException.
        _pathBuilder.Remove(0, _pathBuilder.Length);
        _pathBuilder.Append(ResourcedPrefabsPath);
        _pathBuilder.Append(ResourcedPrefabTypePaths[typeId]);
        _pathBuilder.Append(name);

        return _pathBuilder.ToString();
    }

    public static void GivePlayerItem(InventoryItem item)
    {
        // Does nothing when no player listener is set.
        if (OnPlayerObtainItem != null) OnPlayerObtainItem(item);
    }

    public static bool CheckIfProductExists(int id)
    {
		// OPTIMIZATION
        for (int count = ProductContainer.childCount, i = 0; i < count; i++)
        {
            // Only direct children of ProductContainer are searched, one at a time, until an
            // InventoryItem with the id is found.
            _tInvItem_T = ProductContainer.GetChild(i);
            _tInvItem = _tInvItem_T.GetComponent<InventoryItem>();
            if (_tInvItem.Id == id) return true;
        }
		// OPTIMIZATION

        return false;
    }

    public static bool CheckIfItemExists(int id)
    {
        // OPTIMIZATION
        for (int count = ItemContainer.childCount, i = 0; i < count; i++)
        {
            _tInvItem_T = ItemContainer.GetChild(i);
            _tInvItem = _tInvItem_T.GetComponent<InventoryItem>();
            // Children without an InventoryItem component are skipped.
            if (_tInvItem != null && _tInvItem.Id == id) return true;
        }
        // OPTIMIZATION

        return false;
    }

    public static Transform GetItem(int id)
    {
        // OPTIMIZATION
        for (int count = ItemContainer.childCount, i = 0; i < count; i++)
        {
            _tInvItem_T = ItemContainer.GetChild(i);
            _tInvItem = _tInvItem_T.GetComponent<InventoryItem>();
            // Returns the child's Transform rather than the component, or null when no child
            // carries the id.
            if (_tInvItem != null && _tInvItem.Id == id) return _tInvItem_T;
        }
        // OPTIMIZATION

        return null;
    }
}
