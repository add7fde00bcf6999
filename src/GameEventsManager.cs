/*
 * Keeps one in-memory bool flag per game event in a static table keyed by event id, restores those
 * flags from DataManager.PlaySession and writes changes back to it. Scripts subscribe with
 * AddGameEventListener, and the On… and SetEventHappened methods store a flag and notify
 * subscribers, some of them also saving it. Per character, it loads dialog given items and quest
 * events, merging the authored data with saved progress. Init must run before anything else and
 * builds all the shared static dictionaries; Deinit clears them.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections.Generic;

public static class GameEventsManager
{
	/// <summary>
	/// A concrete non-generic subclass of UnityEvent&lt;bool&gt;, which Unity needs in order to
	/// serialize the event.
	/// </summary>
	[System.Serializable]
	public class GameEvent : UnityEvent<bool> { }

	/// <summary>
	/// Pairs one event's current bool state with the UnityEvent that carries that state to
	/// listeners.
	/// </summary>
	public class EventData
	{
		public EventData(GameEventTypes type)
		{
			_event = new GameEvent();
		}

		/// <summary>
		/// Setting State does not notify listeners; Init relies on this to restore saved flags
		/// without firing anything.
		/// </summary>
		public bool State
		{
			get { return _state; }
			set { _state = value; }
		}

		/// <summary>
		/// After this, FireEvent does nothing because it checks for a null event.
		/// </summary>
		public void Deinit()
		{
			_event = null;
		}

		public void AddListener(UnityAction<bool> onGameEvent)
		{
			_event.AddListener(onGameEvent);
		}

		public void RemoveListener(UnityAction<bool> onGameEvent)
		{
			_event.RemoveListener(onGameEvent);
		}

		/// <summary>
		/// Re-sends the last stored state unchanged, so repeated calls give listeners the same
		/// value each time.
		/// </summary>
		public void FireEvent()
		{
			if (_event != null)
			{
				_event.Invoke(_state);
			}
		}

		/// <summary>
		/// Stores the state first, so a later State read or argument-less FireEvent returns this
		/// value.
		/// </summary>
		public void FireEvent(bool state)
		{
			_state = state;
			if (_event != null)
			{
				_event.Invoke(_state);
			}
		}

		private GameEventTypes	_type;
		private GameEvent		_event;
		private bool			_state;
	}

	/// <summary>
	/// Authored per-character record; IsGiven is overwritten from the save in
	/// LoadCharacterDialogGivenItems.
	/// </summary>
	[System.Serializable]
	public class DialogGivenItem
	{
		public GameEventTypes	GameEventType;
		public GameObject		GivenItemPrefab;
		public bool				IsGiven;
	}

	/// <summary>
	/// Must run after DataManager.PlaySession exists and before any listener, fire or
	/// character-load call; calling it again replaces every table and drops the existing listeners.
	/// </summary>
	public static void Init()
	{
		// Every lookup elsewhere casts a GameEventTypes value to int, so each key here must equal
		// that member's int value; a type with no entry throws KeyNotFoundException, and a
		// duplicate key throws ArgumentException here.
		_eventData = new Dictionary<int, EventData>
		{
			{ 99, new EventData(GameEventTypes.EMPTY_INVENTORY) },
			{ 100, new EventData(GameEventTypes.PRODUCT_DROP) },
			{ 101, new EventData(GameEventTypes.MANY_PRODUCTS) },
			{ 102, new EventData(GameEventTypes.NO_PRODUCTS) },

			{ 105, new EventData(GameEventTypes.TRIGGER_OUTRO) },
			{ 106, new EventData(GameEventTypes.USED_TRIGGER_CHECKOUT) },

			{ 108, new EventData(GameEventTypes.PAINTING_START) },
			{ 109, new EventData(GameEventTypes.PAINTING_HALFWAY) },
			{ 110, new EventData(GameEventTypes.PAINTING_RESET) },

			{ 111, new EventData(GameEventTypes.HIT_BY_ITEM) },
			{ 112, new EventData(GameEventTypes.HIT_BY_ITEM_SCULPTURE) },

			{ 150, new EventData(GameEventTypes.INPROGRESS_QUEST_MURALS) },
			{ 151, new EventData(GameEventTypes.INPROGRESS_QUEST_PAINTING) },
			{ 152, new EventData(GameEventTypes.INPROGRESS_QUEST_SNOWBALL) },
			{ 153, new EventData(GameEventTypes.INPROGRESS_QUEST_LABYRINTH) },
			{ 154, new EventData(GameEventTypes.INPROGRESS_QUEST_PHONE) },

			{ 160, new EventData(GameEventTypes.QUEST_COMPLETED_BALL) },
			{ 161, new EventData(GameEventTypes.QUEST_COMPLETED_BLOOM) },
			{ 162, new EventData(GameEventTypes.QUEST_COMPLETED_PAINTING) },
			{ 163, new EventData(GameEventTypes.QUEST_COMPLETED_SNOWBALL) },
			{ 164, new EventData(GameEventTypes.QUEST_COMPLETED_LABYRINTH) },

			{ 165, new EventData(GameEventTypes.QUEST_SNOWBALL_HIT_ART) },
			{ 166, new EventData(GameEventTypes.QUEST_SNOWBALL_HIT_ARTIST) },

			{ 167, new EventData(GameEventTypes.QUEST_BLOOM_GROW_FLOWER) },

			{ 170, new EventData(GameEventTypes.PARK_KIDS_GONE) },

			{ 171, new EventData(GameEventTypes.QUEST_COMPLETED_PHONE) },

			{ 172, new EventData(GameEventTypes.TRIGGER_SNOWSKATING_WARNING) },
			{ 173, new EventData(GameEventTypes.SCULPTURE_1) },
			{ 174, new EventData(GameEventTypes.SCULPTURE_2) },
			{ 175, new EventData(GameEventTypes.SCULPTURE_3) },
			{ 191, new EventData(GameEventTypes.SNOWSKATE_TOUCHED) },

			{ 176, new EventData(GameEventTypes.QUEST_BLOOM_GROW_FLOWER_1) },
			{ 177, new EventData(GameEventTypes.QUEST_BLOOM_GROW_FLOWER_2) },
			{ 178, new EventData(GameEventTypes.QUEST_BLOOM_GROW_FLOWER_3) },
			{ 179, new EventData(GameEventTypes.QUEST_BLOOM_GROW_FLOWER_4) },
			{ 180, new EventData(GameEventTypes.QUEST_BLOOM_GROW_FLOWER_5) },
			{ 181, new EventData(GameEventTypes.QUEST_BLOOM_GROW_FLOWER_6) },

			{ 182, new EventData(GameEventTypes.QUEST_SNOWBALL_HIT_1) },
			{ 183, new EventData(GameEventTypes.QUEST_SNOWBALL_HIT_2) },
			{ 184, new EventData(GameEventTypes.QUEST_SNOWBALL_HIT_3) },
			{ 185, new EventData(GameEventTypes.QUEST_SNOWBALL_HIT_4) },

			{ 186, new EventData(GameEventTypes.SCULPTURE_BROKEN_1) },
			{ 187, new EventData(GameEventTypes.SCULPTURE_BROKEN_2) },
			{ 188, new EventData(GameEventTypes.SCULPTURE_BROKEN_3) },
			{ 189, new EventData(GameEventTypes.ELEVATOR_BUTTON_CLEANED) },
			{ 190, new EventData(GameEventTypes.QUEST_COMPLETED_APPLE) },

			{ 400, new EventData(GameEventTypes.INVENTORY_BANANA) },
			{ 401, new EventData(GameEventTypes.INVENTORY_PHONE) },

			{ 500, new EventData(GameEventTypes.INHAND_BANANA) },
			{ 502, new EventData(GameEventTypes.INHAND_TOMATO) },
			{ 505, new EventData(GameEventTypes.INHAND_CARROT) },
			{ 503, new EventData(GameEventTypes.INHAND_OATS) },
			{ 504, new EventData(GameEventTypes.INHAND_BREAD_RYE) },
			{ 506, new EventData(GameEventTypes.INHAND_JUICE_ORANGE) },
			{ 507, new EventData(GameEventTypes.INHAND_ICECREAM_SORBET) },
			{ 501, new EventData(GameEventTypes.INHAND_PETFOOD_DOG) },
			{ 508, new EventData(GameEventTypes.INHAND_RASPBERRY) },
			{ 509, new EventData(GameEventTypes.INHAND_SUDOKU) },
			{ 510, new EventData(GameEventTypes.INHAND_CAULIFLOWER) },
			{ 511, new EventData(GameEventTypes.INHAND_KWASS) },
			{ 512, new EventData(GameEventTypes.INHAND_NAIL_POLISH) },
			{ 513, new EventData(GameEventTypes.INHAND_BIRTHDAY_CAKE) },
			{ 514, new EventData(GameEventTypes.INHAND_CALENDAR) },

			{ 599, new EventData(GameEventTypes.INHAND_PRODUCT) },

			{ 601, new EventData(GameEventTypes.INHAND_MURAL_2) },
			{ 600, new EventData(GameEventTypes.INHAND_MURAL_1) },
			{ 602, new EventData(GameEventTypes.INHAND_MURAL_3) },
			{ 603, new EventData(GameEventTypes.INHAND_MURAL_4) },

			{ 604, new EventData(GameEventTypes.INHAND_PHONE) },
			{ 605, new EventData(GameEventTypes.INHAND_MUSIC_CD) },

			{ 606, new EventData(GameEventTypes.INHAND_BALL) },
			{ 607, new EventData(GameEventTypes.INHAND_FAKE_BALL_1) },
			{ 608, new EventData(GameEventTypes.INHAND_FAKE_BALL_2) },
			{ 609, new EventData(GameEventTypes.INHAND_FAKE_BALL_3) },

			{ 610, new EventData(GameEventTypes.INHAND_SUSHKI) },
			{ 611, new EventData(GameEventTypes.INHAND_APPLE_GREEN) },
			{ 612, new EventData(GameEventTypes.INHAND_APPLE_GREEN_LEFTOVER) },
			{ 613, new EventData(GameEventTypes.INHAND_APPLE_RED) },
		};

		// Loops over a snapshot of the registered ids.
		int[] keys = new int[_eventData.Count];
		_eventData.Keys.CopyTo(keys, 0);

		for (int i=0; i<keys.Length; ++i)
		{
			// An id missing from the save is registered there with no state copied; an existing
			// one has its saved HasHappened loaded into State without firing listeners.
			if (!DataManager.PlaySession.GameEventsIds.ContainsKey(keys[i]))
			{
				DataManager.AddGameEvent(keys[i]);
			}
			else
			{
				// GameEventsIds maps an event id to its index in the GameEvents list.
				_eventData[keys[i]].State = DataManager.PlaySession.GameEvents[DataManager.PlaySession.GameEventsIds[keys[i]]].HasHappened;
			}
		}

		keys = null;

		// Recreated empty on each Init, so characters must be loaded again afterwards.
		DialogGivenItems = new Dictionary<int, Dictionary<int, DialogGivenItem>>(50);
		QuestGameEvents = new Dictionary<int, QuestGameEvent[]>(50);
		CurrentQuestIds = new Dictionary<int, int>(50);
	}

	/// <summary>
	/// Afterwards every method that reads these tables throws NullReferenceException except
	/// RemoveGameEventListener, which checks _eventData first.
	/// </summary>
	public static void Deinit()
	{
		_eventData = null;
		DialogGivenItems = null;
		QuestGameEvents = null;
		CurrentQuestIds = null;
	}

	/// <summary>
	/// Can run only once per character id; a second call, or two items with the same GameEventType,
	/// makes Dictionary.Add throw ArgumentException. The character must already have an entry in
	/// CharacterDataIds.
	/// </summary>
	public static void LoadCharacterDialogGivenItems(int chId, DialogGivenItem[] items)
	{
		DialogGivenItems.Add(chId, new Dictionary<int, DialogGivenItem>(10));

		for (int i=0; i<items.Length; ++i)
		{
			// Inner keys are the items' GameEventType values cast to int, the same ids used for
			// _eventData.
			DialogGivenItems[chId].Add((int)items[i].GameEventType, items[i]);
		}

		int[] keys = new int[DialogGivenItems[chId].Count];
		DialogGivenItems[chId].Keys.CopyTo(keys, 0);

		for (int i = 0; i < keys.Length; ++i)
		{
			// An item the save does not know yet is added there as not given; a known item takes
			// its saved IsGiven flag.
			if (!DataManager.PlaySession.CharacterData[DataManager.PlaySession.CharacterDataIds[chId]].DialogGivenItemsIds.ContainsKey(keys[i]))
			{
				DataManager.AddDialogGivenItem(chId, keys[i], false);
			}
			else
			{
				DialogGivenItems[chId][keys[i]].IsGiven = DataManager.PlaySession.CharacterData[DataManager.PlaySession.CharacterDataIds[chId]].DialogGivenItems[DataManager.PlaySession.CharacterData[DataManager.PlaySession.CharacterDataIds[chId]].DialogGivenItemsIds[keys[i]]].IsGiven;
			}
		}

		keys = null;
	}

	/// <summary>
	/// Can run only once per chId, since both Add calls throw on a duplicate key; quest index i
	/// matches eventObjects[i] and the index DataManager uses.
	/// </summary>
	public static void LoadCharacterQuestGameEvents(int chId, QuestGameEventObject[] eventObjects)
	{
		QuestGameEvent[] events = new QuestGameEvent[eventObjects.Length];
		for (int i = 0; i < events.Length; ++i)
		{
			events[i] = new QuestGameEvent(eventObjects[i]);
			// Each quest is initialised and activated first, and the saved flags applied below
			// then overwrite IsActivated and IsCompleted.
			events[i].Init(null, null, true);
			events[i].Activate();
		}
		QuestGameEvents.Add(chId, events);
		CurrentQuestIds.Add(chId, 0);

		// With no saved character entry or no saved quest list, the save gets a fresh quest list
		// for events.Length quests and the in-memory flags stay as set above.
		if (!DataManager.PlaySession.CharacterDataIds.ContainsKey(chId) || DataManager.PlaySession.CharacterData[DataManager.PlaySession.CharacterDataIds[chId]].QuestGameEvents == null)
		{
			DataManager.AddQuestGameEvent(chId, events.Length);
		}
		else
		{
			for (int i = 0; i < QuestGameEvents[chId].Length; ++i)
			{
				// An authored IsQuestActivated flag wins over the save; otherwise activation and
				// completion both come from DataManager.
				if (eventObjects[i].IsQuestActivated)
				{
					QuestGameEvents[chId][i].IsActivated = true;
				}
				else
				{
					QuestGameEvents[chId][i].IsActivated = DataManager.CheckIfQuestGameEventActivated(chId, i);
				}
				QuestGameEvents[chId][i].IsCompleted = DataManager.CheckIfQuestGameEventCompleted(chId, i);
			}
		}

		// A saved CurrentQuestId of 0 or less leaves the default 0 set above; this read needs the
		// character's save entry to exist at this point.
		if (DataManager.PlaySession.CharacterData[DataManager.PlaySession.CharacterDataIds[chId]].CurrentQuestId > 0)
		{
			CurrentQuestIds[chId] = DataManager.PlaySession.CharacterData[DataManager.PlaySession.CharacterDataIds[chId]].CurrentQuestId;
		}
	}

	/// <summary>
	/// True only after both LoadCharacterQuestGameEvents and LoadCharacterDialogGivenItems have run
	/// for this id.
	/// </summary>
	public static bool CheckCharacterLoaded(int charId)
	{
		return (QuestGameEvents.ContainsKey(charId) && DialogGivenItems.ContainsKey(charId));
	}

	/// <summary>
	/// Throws if Init has not run or the type has no entry in _eventData.
	/// </summary>
	public static void AddGameEventListener(GameEventTypes gEvent, UnityAction<bool> onGameEvent)
	{
		_eventData[(int)gEvent].AddListener(onGameEvent);
	}

	public static void RemoveGameEventListener(GameEventTypes gEvent, UnityAction<bool> onGameEvent)
	{
		if (_eventData == null) { return; }

		_eventData[(int)gEvent].RemoveListener(onGameEvent);
	}

	/// <summary>
	/// Trigger events are fired without saving their state, so after a reload they come back as
	/// Init restored them.
	/// </summary>
	public static void OnTriggerEntered_Outro(bool state)
	{
		_eventData[(int)GameEventTypes.TRIGGER_OUTRO].FireEvent(state);
	}
	public static void OnTriggerEntered_SnowskatingWarning(bool state)
	{
		_eventData[(int)GameEventTypes.TRIGGER_SNOWSKATING_WARNING].FireEvent(state);
	}
	/// <summary>
	/// Fires with whatever state is already stored, since this overload does not change it.
	/// </summary>
	public static void OnUsed_TriggerCheckout()
	{
		_eventData[(int)GameEventTypes.USED_TRIGGER_CHECKOUT].FireEvent();
	}
	public static void OnProductDrop()
	{
		_eventData[(int)GameEventTypes.PRODUCT_DROP].FireEvent();
	}
	/// <summary>
	/// Inventory events both notify listeners and write the new state to the save.
	/// </summary>
	public static void OnInventory_Empty(bool state)
	{
		_eventData[(int)GameEventTypes.EMPTY_INVENTORY].FireEvent(state);
		DataManager.SetGameEventState((int)GameEventTypes.EMPTY_INVENTORY, state);
	}
	/// <summary>
	/// Only item ids in _inventoryItemIds raise an event, for example item 2005 fires
	/// INVENTORY_PHONE; any other id does nothing.
	/// </summary>
	public static void OnInventory_ItemAdded(int itemId, bool state)
	{
		if (_inventoryItemIds.ContainsKey(itemId))
		{
			_eventData[(int)_inventoryItemIds[itemId]].FireEvent(state);
			DataManager.SetGameEventState((int)_inventoryItemIds[itemId], state);
		}
	}
	public static void OnInventory_ManyProducts(bool state)
	{
		_eventData[(int)GameEventTypes.MANY_PRODUCTS].FireEvent(state);
		DataManager.SetGameEventState((int)GameEventTypes.MANY_PRODUCTS, state);
	}
	public static void OnInventory_NoProducts(bool state)
	{
		_eventData[(int)GameEventTypes.NO_PRODUCTS].FireEvent(state);
		DataManager.SetGameEventState((int)GameEventTypes.NO_PRODUCTS, state);
	}
	/// <summary>
	/// In-hand events update State but are never saved.
	/// </summary>
	public static void OnItemInHandSelected(int itemId, bool state)
	{
		// INHAND_PRODUCT fires true only for a selection (state true) of an id below
		// ProductsManager.ProductIdsBorder; a deselect or an id at or above the border fires it
		// with false.
		if (itemId < ProductsManager.ProductIdsBorder && state)
		{
			_eventData[(int)GameEventTypes.INHAND_PRODUCT].FireEvent(state);
		}
		else
		{
			_eventData[(int)GameEventTypes.INHAND_PRODUCT].FireEvent(false);
		}

		// Then the item's own event fires with the same state, for example deselecting item 0
		// fires INHAND_PRODUCT false and then INHAND_BANANA false.
		if (_inHandItemIds.ContainsKey(itemId))
		{
			_eventData[(int)_inHandItemIds[itemId]].FireEvent(state);
		}
	}

	/// <summary>
	/// Always notifies listeners; with saveState false the new State holds in memory until the next
	/// Init reloads it from the save.
	/// </summary>
	public static void SetEventHappened(GameEventTypes type, bool state, bool saveState = true)
	{
		_eventData[(int)type].FireEvent(state);

		if (saveState)
		{
			DataManager.SetGameEventState((int)type, state);
		}
	}

	/// <summary>
	/// Returns the in-memory State, which Init loaded from the save and each FireEvent(bool) call
	/// has changed since.
	/// </summary>
	public static bool CheckIfEventHappened(GameEventTypes eventType)
	{
		return _eventData[(int)eventType].State;
	}

	/// <summary>
	/// Keys are item ids, not event ids; each maps an item to the in-hand event fired when it is
	/// selected or deselected.
	/// </summary>
	private static Dictionary<int, GameEventTypes> _inHandItemIds = new Dictionary<int, GameEventTypes>()
	{
		{ 0, GameEventTypes.INHAND_BANANA },
		{ 1, GameEventTypes.INHAND_TOMATO },
		{ 2, GameEventTypes.INHAND_CARROT },
		{ 200, GameEventTypes.INHAND_OATS },
		{ 501, GameEventTypes.INHAND_BREAD_RYE },
		{ 801, GameEventTypes.INHAND_JUICE_ORANGE },
		{ 602, GameEventTypes.INHAND_ICECREAM_SORBET },
		{ 1200, GameEventTypes.INHAND_PETFOOD_DOG },
		{ 16, GameEventTypes.INHAND_RASPBERRY },
		{ 1302, GameEventTypes.INHAND_SUDOKU },
		{ 407, GameEventTypes.INHAND_CAULIFLOWER },
		{ 806, GameEventTypes.INHAND_KWASS },
		{ 1008, GameEventTypes.INHAND_NAIL_POLISH },
		{ 613, GameEventTypes.INHAND_BIRTHDAY_CAKE },
		{ 1303, GameEventTypes.INHAND_CALENDAR },

		{ 2001, GameEventTypes.INHAND_MURAL_1 },
		{ 2002, GameEventTypes.INHAND_MURAL_2 },
		{ 2003, GameEventTypes.INHAND_MURAL_3 },
		{ 2004, GameEventTypes.INHAND_MURAL_4 },

		{ 2005, GameEventTypes.INHAND_PHONE },
		{ 2006, GameEventTypes.INHAND_MUSIC_CD },

		{ 2007, GameEventTypes.INHAND_BALL },
		{ 2008, GameEventTypes.INHAND_FAKE_BALL_1 },
		{ 2009, GameEventTypes.INHAND_FAKE_BALL_2 },
		{ 2010, GameEventTypes.INHAND_FAKE_BALL_3 },

		{ 2011, GameEventTypes.INHAND_SUSHKI },
		{ 2014, GameEventTypes.INHAND_APPLE_GREEN },
		{ 2016, GameEventTypes.INHAND_APPLE_GREEN_LEFTOVER },
		{ 2012, GameEventTypes.INHAND_APPLE_RED }
	};

	/// <summary>
	/// Item ids that raise an inventory event in OnInventory_ItemAdded.
	/// </summary>
	private static Dictionary<int, GameEventTypes> _inventoryItemIds = new Dictionary<int, GameEventTypes>()
	{
		{ 0, GameEventTypes.INVENTORY_BANANA },
		{ 2005, GameEventTypes.INVENTORY_PHONE }
	};

	/// <summary>
	/// Null before Init and after Deinit.
	/// </summary>
	private static Dictionary<int, EventData>	_eventData;

	/// <summary>
	/// Character id to a table of that character's given items keyed by event id.
	/// </summary>
	public static Dictionary<int, Dictionary<int, DialogGivenItem>> DialogGivenItems;
	/// <summary>
	/// Character id to that character's quests in authored order.
	/// </summary>
	public static Dictionary<int, QuestGameEvent[]> QuestGameEvents;

	/// <summary>
	/// Character id to current quest index, 0 unless the save holds a positive value.
	/// </summary>
	public static Dictionary<int, int> CurrentQuestIds;

	/// <summary>
	/// Only sets the flag to true and never clears it, so any other type, including INHAND_PRODUCT,
	/// leaves it unchanged.
	/// </summary>
	public static void SetResults(GameEventTypes eventType)
	{
		// This list names exactly the event types mapped in _inHandItemIds.
		if (eventType == GameEventTypes.INHAND_BANANA || eventType == GameEventTypes.INHAND_TOMATO || eventType == GameEventTypes.INHAND_CARROT ||
			eventType == GameEventTypes.INHAND_BREAD_RYE || eventType == GameEventTypes.INHAND_ICECREAM_SORBET || eventType == GameEventTypes.INHAND_JUICE_ORANGE ||
			eventType == GameEventTypes.INHAND_OATS || eventType == GameEventTypes.INHAND_PETFOOD_DOG ||
			eventType == GameEventTypes.INHAND_MURAL_1 || eventType == GameEventTypes.INHAND_MURAL_2 || eventType == GameEventTypes.INHAND_MURAL_3 || eventType == GameEventTypes.INHAND_MURAL_4 ||
			eventType == GameEventTypes.INHAND_PHONE || eventType == GameEventTypes.INHAND_MUSIC_CD ||
			eventType == GameEventTypes.INHAND_BALL || eventType == GameEventTypes.INHAND_FAKE_BALL_1 || eventType == GameEventTypes.INHAND_FAKE_BALL_2 || eventType == GameEventTypes.INHAND_FAKE_BALL_3 ||
			eventType == GameEventTypes.INHAND_SUSHKI || eventType == GameEventTypes.INHAND_APPLE_GREEN || eventType == GameEventTypes.INHAND_APPLE_GREEN_LEFTOVER ||
			eventType == GameEventTypes.INHAND_APPLE_RED || eventType == GameEventTypes.INHAND_RASPBERRY || eventType == GameEventTypes.INHAND_SUDOKU || eventType == GameEventTypes.INHAND_CAULIFLOWER ||
			eventType == GameEventTypes.INHAND_KWASS || eventType == GameEventTypes.INHAND_NAIL_POLISH || eventType == GameEventTypes.INHAND_BIRTHDAY_CAKE || eventType == GameEventTypes.INHAND_CALENDAR)
		{
			// Items that need to be destroyed
			InventoryManager.IsDestroyingInHandItem = true;
		}
	}
}
