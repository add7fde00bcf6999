/*
 * A usable object that gives the player a new instance of ItemPrefab on each use while it is
 * active and not blocked. When UnlockGameEventObject is set, a GameEvent built from it calls
 * OnUseUnlocked, which blocks use and hints until the reported event type has happened.
 */
using UnityEngine;
using UnityEngine.Events;

public class ItemDispenser : UsableObject
{
    [Header("Item Dispenser")]
    public GameObject ItemPrefab;
    public GameEventObject UnlockGameEventObject;

    private GameEvent _unlockGameEvent;

    private void OnDestroy() 
    {
        DeactivateGameEvent();
    }

    public override void Init()
    {
        base.Init();

        ActivateGameEvent();
    }

    void ActivateGameEvent()
    {
        if(UnlockGameEventObject != null)
        {
            _unlockGameEvent = new GameEvent(UnlockGameEventObject);
            // The second callback passes isDialog as false. OnUseUnlocked ignores that flag, so
            // both callbacks act the same way.
            _unlockGameEvent.Init(OnUseUnlocked, type => OnUseUnlocked(type, false));
            _unlockGameEvent.Activate();
        }
    }

    void DeactivateGameEvent()
    {
        if(UnlockGameEventObject != null)
        {
            // The event only exists when UnlockGameEventObject was set at Init, and this null
            // check matches the one in ActivateGameEvent.
            _unlockGameEvent.Deactivate();
        }
    }

    void OnUseUnlocked(GameEventTypes type, bool isDialog)
    {
        bool goal = GameEventsManager.CheckIfEventHappened(type);

        _isUseBlocked = !goal;
        _isHintBlocked = !goal;
    }

    public override void Use(Transform joint)
    {
        if (_isActive && !_isUseBlocked) 
        {
            base.Use(joint);

            InventoryItem item = Instantiate(ItemPrefab).GetComponent<InventoryItem>();
            // The item is initialized before it is handed to ObjectManager, so the player receives
            // a ready item.
            item.Init();
            ObjectManager.GivePlayerItem(item);
        }        
    }
}
