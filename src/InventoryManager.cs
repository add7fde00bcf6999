using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Singleton that owns the seven inventory slots, the chosen (in-hand) slot and the save entries
/// per slot. Ids below 2000 are products, 2000 and above are other items.
/// </summary>
public class InventoryManager : MonoBehaviour
{
    public const int HeldMask = 2;
    public const int DefMask = 9;

    private const float _defThrowVelocity = 5f;
    private const int _manyProductsCount = 3;

    public static int CurManyProductsProductId = -1;
    public static List<int> BoughtProductsIds;
    public static List<int> BoughtProductsUniqueIds;
    public static List<int> BoughtProductsUniqueEatableIds;
    public static Dictionary<int, int> BoughtProductsIdsCounts;
    public static int BoughtProductsPrice;
    /// <summary>
    /// Maps a saved item id to the id actually loaded, so a saved 2015 comes back as 2012. Used
    /// only when loading from save.
    /// </summary>
    private static Dictionary<int, int> _leftoverIds = new Dictionary<int, int>() { { 2015, 2012 }, { 2016, 2014 }, { 2017, 2013 }, { 2018, 2000 } }; 

    public static InventoryManager instance;

    /// <summary>
    /// Current items in inventory.
    /// </summary>
    public static InventoryItem[] CurrentItems { get { return instance._curItems;  } }

    /// <summary>
    /// Is destroying in-hand item.
    /// </summary>
    public static bool IsDestroyingInHandItem = false;

    /// <summary>
    /// Item event: when slot chosen.
    /// </summary>
    private System.Action<InventoryItem> OnSlotChosen;
    /// <summary>
    /// Item event: when item in hand destroyed.
    /// </summary>
    private System.Action OnInHandItemDestroyed;
    /// <summary>
    /// Inventory panel.
    /// </summary>
    private InventoryPanel _inventoryPanel;

    /// <summary>
    /// Current items in inventory.
    /// </summary>
    private InventoryItem[] _curItems;
    /// <summary>
    /// Current chosen inventory slot (item in hand).
    /// </summary>
    private int _curChosenSlot;

    /// <summary>
    /// Is manager active
    /// </summary>
    private bool _isActive;
    /// <summary>
    /// Is controls locked.
    /// </summary>
    private bool _isControlsLocked;

    /// <summary>
    /// Is checking for previous item.
    /// </summary>
    private bool _isCheckingForPreviousItem;

    #region __MONOBEHAVIOUR__

    // Update is called once per frame
    private void Update()
    {
        if (_isActive && _isCheckingForPreviousItem)
            CheckForPreviousItem();
        if (_isActive && !_isControlsLocked)
            CheckControls();
    }

    #endregion

    public void Init(InventoryPanel inventoryPanel, System.Action<InventoryItem> onSlotChosen, System.Action onInHandItemDestroyed)
    {
        instance = this;
        _inventoryPanel = inventoryPanel;
        OnSlotChosen = onSlotChosen;
        OnInHandItemDestroyed = onInHandItemDestroyed;
        // Fixed at seven slots. Scrolling wraps by InputManager.KeyCodes_Inventory.Length, so that
        // array must not be longer than seven or a slot index goes out of range.
        _curItems = new InventoryItem[7]; // inventory cell count
        _curChosenSlot = 0;
        if (DataManager.PlaySession.IsActive)
        {
            LoadInventoryItems();
        }
        else
        {
            GameEventsManager.OnInventory_Empty(true);
            GameEventsManager.OnInventory_NoProducts(true);
        }

        _isActive = true;
    }

    /// <summary>
    /// Load inventory items from save.
    /// </summary>
    private void LoadInventoryItems()
    {
        GameObject curItem;
        GameObject itemObj;
        InventoryItem item;
        int id;
        string name;
        string path;
        bool isEmpty = true;
        // Each saved slot is chosen before its item is given, so the item goes into slot i. A
        // negative id means an empty slot and is skipped.
        for (int i = 0; i < DataManager.PlaySession.InventoryItemsIds.Length; i++)
        {
            id = DataManager.PlaySession.InventoryItemsIds[i];
            OnNewSlotChosen(i);
            if (id < 0)
                continue;
            // Ids below 2000 load from prefab group 2 and the rest from group 1. Both paths give
            // the item through ObjectManager.GivePlayerItem.
            if (id < ProductsManager.ProductIdsBorder)
            {
                isEmpty = false;
                // a product
                name = ProductsManager.GetProductPrefabName(id);
                path = ObjectManager.GetPrefabPath(2, name);
                curItem = Resources.Load<GameObject>(path);
                itemObj = Instantiate(curItem, null);
                itemObj.name = name;
                item = itemObj.GetComponent<InventoryItem>();
                item.Init();
                ObjectManager.GivePlayerItem(item);
            }
            else
            {
                isEmpty = false;
                // not a product
                if (_leftoverIds.ContainsKey(id))
                    id = _leftoverIds[id];
                name = ProductsManager.GetItemPrefabName(id);
                path = ObjectManager.GetPrefabPath(1, name);
                curItem = Resources.Load<GameObject>(path);
                itemObj = Instantiate(curItem, null);
                itemObj.name = name;
                item = itemObj.GetComponent<InventoryItem>();
                item.Init();
                ObjectManager.GivePlayerItem(item);
            }
        }

        // A save with every slot negative raises the same empty events as a fresh start without a
        // play session.
        if (isEmpty)
        {
            GameEventsManager.OnInventory_Empty(true);
            GameEventsManager.OnInventory_NoProducts(true);
        }

        // Loading leaves the last slot chosen, so slot 0 is reselected at the end.
        OnNewSlotChosen(0);
        itemObj = null;
        curItem = null;
        item = null;
        name = null;
        path = null;
    }

    /// <summary>
    /// Check for previous item (starts after item THROW).
    /// </summary>
    private void CheckForPreviousItem()
    {
        // Runs once per request, the frame after a throw. It picks the nearest filled slot at or
        // before the current one, then wraps to search from the end. If all slots are empty the
        // selection stays unchanged.
        _isCheckingForPreviousItem = false;
        int idToChoose = -1;
        for (int i = _curChosenSlot; i >= 0; i--)
        {
            if (_curItems[i] != null)
            {
                idToChoose = i;
                break;
            }
        }

        // couldn't find an item in backwards order
        // search in front
        if (idToChoose == -1)
        {
            for (int i = _curItems.Length - 1; i > _curChosenSlot; i--)
            {
                if (_curItems[i] != null)
                {
                    idToChoose = i;
                    break;
                }
            }
        }

        if (idToChoose >= 0)
        {
            OnNewSlotChosen(idToChoose);
            return;
        }
    }

    /// <summary>
    /// Check player controls.
    /// </summary>
    private void CheckControls()
    {
        // Keys, wheel and number keys are all read in one frame, and a later source overrides an
        // earlier one. A number key beats the wheel, and the wheel beats the next/prev buttons.
        int idToChoose = -1;
        // if SCROLL UP/RIGHT
        if (InputManager.CheckButtonDown(InputManager.Action.ITEM_NEXT))
        {
            // Wraps forward, so with seven keys slot 6 goes to slot 0.
            idToChoose = (_curChosenSlot + 1) % InputManager.KeyCodes_Inventory.Length;
        }
        // if SCROLL DOWN/LEFT
        else if (InputManager.CheckButtonDown(InputManager.Action.ITEM_PREV))
        {
            idToChoose = _curChosenSlot - 1;
            if (idToChoose < 0)
                idToChoose = InputManager.KeyCodes_Inventory.Length - 1;
        }
        // if mouse WHEEL DOWN
        if (Input.mouseScrollDelta.y < 0)
        {
            idToChoose = (_curChosenSlot + 1) % InputManager.KeyCodes_Inventory.Length;
        }
        // if mouse WHEEL UP
        else if (Input.mouseScrollDelta.y > 0)
        {
            idToChoose = _curChosenSlot - 1;
            if (idToChoose < 0)
                idToChoose = InputManager.KeyCodes_Inventory.Length - 1;
        }
        // if number is pressed
        for (int i = 0; i < InputManager.KeyCodes_Inventory.Length; i++)
        {
            if (Input.GetKeyDown(InputManager.KeyCodes_Inventory[i]))
                idToChoose = i;
        }

        if (idToChoose >= 0)
        {
            OnNewSlotChosen(idToChoose);
        }
    }

    /// <summary>
    /// Is inventory empty.
    /// </summary>
    /// <returns></returns>
    private bool IsInventoryEmpty()
    {
        bool isEmpty = true;

        for (int i = 0; i < _curItems.Length; i++)
        {
            // if found at least 1
            if (_curItems[i] != null)
            {
                isEmpty = false;
                break;
            }
        }

        return isEmpty;
    }

    /// <summary>
    /// Has inventory no products.
    /// </summary>
    /// <returns></returns>
    private bool HasInventoryNoProducts()
    {
        bool hasNoProducts = true;

        for (int i = 0; i < _curItems.Length; i++)
        {
            // if found a product
            if (_curItems[i] != null && _curItems[i].Id < ProductsManager.ProductIdsBorder)
            {
                hasNoProducts = false;
                break;
            }
        }

        return hasNoProducts;
    }

    /// <summary>
    /// Check many products in inventory.
    /// </summary>
    private void CheckManyProducts()
    {
        // Counts how many slots hold each product id, keeping ids in first-seen order so ties go
        // to the earliest slot.
        List<int> ids = new List<int>(_curItems.Length);
        Dictionary<int, int> counts = new Dictionary<int, int>(_curItems.Length);

        for (int i = 0; i < _curItems.Length; i++)
        {
            // if not empty and is product
            if (_curItems[i] != null && _curItems[i].Id < ProductsManager.ProductIdsBorder)
            {
                if (!counts.ContainsKey(_curItems[i].Id))
                {
                    ids.Add(_curItems[i].Id);
                    counts.Add(_curItems[i].Id, 1);
                }
                else
                {
                    counts[_curItems[i].Id]++;
                }
            }
        }

        int mostCount = 0;
        CurManyProductsProductId = -1;
        for (int i = 0; i < ids.Count; i++)
        {
            // A product counts as "many" only at 3 or more copies. The id with the highest count
            // wins, and it stays -1 when none qualifies.
            if (counts[ids[i]] >= _manyProductsCount && mostCount < counts[ids[i]])
            {
                mostCount = counts[ids[i]];
                CurManyProductsProductId = ids[i];
            }
        }

        if (CurManyProductsProductId >= 0)
        {
            GameEventsManager.OnInventory_ManyProducts(true);
        }
        else
        {
            GameEventsManager.OnInventory_ManyProducts(false);
        }
    }

    /// <summary>
    /// Check inventory events.
    /// </summary>
    private void CheckInventoryEvents()
    {
        // check if empty
        if (IsInventoryEmpty())
        {
            GameEventsManager.OnInventory_Empty(true);
        }
        else
        {
            GameEventsManager.OnInventory_Empty(false);
        }

        if (HasInventoryNoProducts())
        {
            GameEventsManager.OnInventory_NoProducts(true);
        }
        else
        {
            GameEventsManager.OnInventory_NoProducts(false);
        }

        // check if any of items is more than 3 (product)
        // find out which product
        CheckManyProducts();
    }

    /// <summary>
    /// When new slot chosen.
    /// </summary>
    /// <param name="newChosenSlotId"></param>
    private void OnNewSlotChosen(int newChosenSlotId)
    {
        // old item
        if (_curItems[_curChosenSlot] != null)
        {
            _curItems[_curChosenSlot].SetActive(false);
            GameEventsManager.OnItemInHandSelected(_curItems[_curChosenSlot].Id, false);
        }

        _curChosenSlot = newChosenSlotId;
        // new item
        if (_curItems[_curChosenSlot] != null)
        {
            _curItems[_curChosenSlot].SetActive(true);
            GameEventsManager.OnItemInHandSelected(_curItems[_curChosenSlot].Id, true);
        }

        _inventoryPanel.SetChosenSlot(newChosenSlotId);
        // The callback always fires, with null when the new slot is empty.
        OnSlotChosen(_curItems[newChosenSlotId]);
    }

    /// <summary>
    /// Set item.
    /// </summary>
    /// <param name="item"></param>
    /// <param name="velocity"></param>
    public void SetItem(InventoryItem item, Vector3 velocity, bool withSound = true)
    {
        // Only catches a second pickup of the item already in hand. The same item in another slot
        // is not detected.
        if (_curItems[_curChosenSlot] != null && _curItems[_curChosenSlot] == item)
        {
            Debug.Log("This item is already in the inventory.");
            return;
        }

        if (withSound)
            AudioManager.instance.PlaySFX(SFX.ITEM_PICKUP, Random.Range(0.5f, 1.5f), 0f);

        // If the chosen slot is empty, the item goes straight into it. Otherwise the other slots
        // are searched forward with wrap-around for a free one. For example, from slot 5 the order
        // is 6, 0, 1, and so on.
        int newItemSlotId = _curChosenSlot;
        // if has item in hand - find next slot
        if (_curItems[_curChosenSlot] != null)
        {
            newItemSlotId = _curChosenSlot;
            for (int i = 0; i < _curItems.Length; i++)
            {
                newItemSlotId = (newItemSlotId + 1) % _curItems.Length;
                // if found empty slot
                if (_curItems[newItemSlotId] == null)
                {
                    _curItems[newItemSlotId] = item;
                    _inventoryPanel.SetItem(newItemSlotId, _curItems[newItemSlotId].GetSprite());
                    OnNewSlotChosen(newItemSlotId);
                    // Saves under _curChosenSlot, which OnNewSlotChosen has just set to
                    // newItemSlotId.
                    DataManager.SetInventoryItem(_curChosenSlot, item.Id);
                    // events
                    GameEventsManager.OnInventory_ItemAdded(item.Id, true);
                    GameEventsManager.OnItemInHandSelected(item.Id, true);
                    CheckInventoryEvents();
                    return;
                }
            }
            // throw current, set to cur slot
            ThrowItem(velocity);
        }

        _curItems[_curChosenSlot] = item;
        // events
        GameEventsManager.OnInventory_ItemAdded(item.Id, true);
        GameEventsManager.OnItemInHandSelected(item.Id, true);
        _inventoryPanel.SetItem(_curChosenSlot, _curItems[_curChosenSlot].GetSprite());
        _inventoryPanel.SetChosenSlot(_curChosenSlot);
        DataManager.SetInventoryItem(_curChosenSlot, item.Id);

        CheckInventoryEvents();
    }

    /// <summary>
    /// Update item.
    /// </summary>
    /// <param name="oldId"></param>
    /// <param name="newId"></param>
    public void UpdateItem(int oldId, int newId)
    {
        // Assumes the item in the chosen slot already changed its own Id. Only events, sprite and
        // save are refreshed here.
        GameEventsManager.OnItemInHandSelected(oldId, false);
        GameEventsManager.OnItemInHandSelected(newId, true);

        GameEventsManager.OnInventory_ItemAdded(oldId, false);
        GameEventsManager.OnInventory_ItemAdded(newId, true);

        UpdateCurrentItemSprite();
        ShowItem(true);
        DataManager.SetInventoryItem(_curChosenSlot, newId);
    }

    /// <summary>
    /// Update current item sprite.
    /// </summary>
    private void UpdateCurrentItemSprite()
    {
        _inventoryPanel.SetItem(_curChosenSlot, _curItems[_curChosenSlot].GetSprite());
    }

    /// <summary>
    /// Show/hide item.
    /// </summary>
    /// <param name="state"></param>
    public void ShowItem(bool state)
    {
        if (_curItems[_curChosenSlot] != null)
        {
            _curItems[_curChosenSlot].SetActive(state);
            if (state)
            {
                GameEventsManager.OnItemInHandSelected(_curItems[_curChosenSlot].Id, true);
            }
            else
            {
                GameEventsManager.OnItemInHandSelected(_curItems[_curChosenSlot].Id, false);
            }
        }
        _inventoryPanel.SetChosenSlot(_curChosenSlot);
    }

    /// <summary>
    /// Throw item in players hand.
    /// </summary>
    /// <param name="velocity"></param>
    public void ThrowItem(Vector3 velocity)
    {
        // The item must be active before OnThrow so a hidden in-hand item is visible when thrown.
        // The slot must not be empty.
        _curItems[_curChosenSlot].SetActive(true);
        _curItems[_curChosenSlot].OnThrow(velocity);
        // drop event
        if (_curItems[_curChosenSlot].Id < ProductsManager.ProductIdsBorder)
            GameEventsManager.OnProductDrop();

        RemoveItem(_curChosenSlot, true);

        // check if 1 more or less item
        _isCheckingForPreviousItem = true;
    }

    /// <summary>
    /// Remove inventory item.
    /// </summary>
    /// <param name="slotId"></param>
    public void RemoveItem(int slotId, bool withSave = false)
    {
        // just set to null
        GameEventsManager.OnItemInHandSelected(_curItems[slotId].Id, false);
        // events
        GameEventsManager.OnInventory_ItemAdded(_curItems[slotId].Id, false);

        _curItems[slotId] = null;
        _inventoryPanel.SetItem(slotId, null);
        _inventoryPanel.SetChosenSlot(slotId);
        if (withSave)
            DataManager.SetInventoryItem(slotId, -1);

        // events
        CheckInventoryEvents();
    }

    /// <summary>
    /// Drop inventory item.
    /// </summary>
    /// <param name="slotId"></param>
    /// <param name="pos"></param>
    public void DropItem(int slotId, Vector3 pos)
    {
        // Dropping makes the given slot the chosen one even if another was in hand. The drop is
        // not saved.
        _curChosenSlot = slotId;
        _curItems[slotId].SetActive(true);
        _curItems[slotId].OnDrop(pos);
        RemoveItem(slotId);
    }

    /// <summary>
    /// Pause.
    /// </summary>
    /// <param name="state"></param>
    public void OnPauseGame(bool state)
    {
        _isActive = !state;
    }
    /// <summary>
    /// Lock controls.
    /// </summary>
    /// <param name="state"></param>
    public void LockControls(bool state)
    {
        _isControlsLocked = state;
    }
    /// <summary>
    /// Lock GUI.
    /// </summary>
    /// <param name="state"></param>
    public void LockGUI(bool state)
    {
        _inventoryPanel.Lock(state);
    }

    /// <summary>
    /// Check if item in inventory.
    /// </summary>
    /// <param name="itemId"></param>
    /// <returns></returns>
    public bool CheckIfItemExists(int itemId)
    {
        for (int i = 0; i < _curItems.Length; i++)
        {
            if (_curItems[i] != null && _curItems[i].Id == itemId)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Get item if exists in inventory.
    /// </summary>
    /// <param name="itemId"></param>
    /// <returns></returns>
    public Transform GetItem(int itemId)
    {
        for (int i = 0; i < _curItems.Length; i++)
        {
            if (_curItems[i] != null && _curItems[i].Id == itemId)
                return _curItems[i].transform;
        }
        return null;
    }

    /// <summary>
    /// Get used in hand item id.
    /// </summary>
    /// <returns></returns>
    public int GetInHandItemId()
    {
        // An item that is present but hidden counts as not in hand.
        if (_curItems[_curChosenSlot] == null)
            return -1;
        if (!_curItems[_curChosenSlot].IsActive)
            return -1;
        return _curItems[_curChosenSlot].Id;
    }

    /// <summary>
    /// Destroy in-hand item.
    /// </summary>
    public void DestroyInHandItem()
    {
        IsDestroyingInHandItem = false;

        // The GameObject is captured before RemoveItem clears the slot reference.
        GameObject go = _curItems[_curChosenSlot].gameObject;
        RemoveItem(_curChosenSlot, true);
        Destroy(go);
        go = null;

        // destroy in hand event
        if (OnInHandItemDestroyed != null)
            OnInHandItemDestroyed();
    }

    /// <summary>
    /// Destroy inventory item.
    /// </summary>
    /// <param name="itemId"></param>
    public void DestroyInventoryItem(int itemId)
    {
        GameObject go;
        // Removes every slot holding that id, not only the first.
        for (int i = 0; i < _curItems.Length; i++)
        {
            if (_curItems[i] != null && _curItems[i].Id == itemId)
            {
                go = _curItems[i].gameObject;
                RemoveItem(i, true);
                Destroy(go);
            }
        }
        go = null;
    }

    /// <summary>
    /// Add Cat eaten product.
    /// </summary>
    public void AddCatEatenProduct()
    {
        ProductsManager.AddCatEatenProduct(_curItems[_curChosenSlot].Id);
    }
}
