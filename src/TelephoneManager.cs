using System;
using System.Text;
using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// Static hub for the phone: maps four-digit numbers to scripted dialogs, rotates through each
/// dialog type's entries and hands unknown numbers to the modem when it is working.
/// </summary>
public static class TelephoneManager
{	
	// Constants ///////////////////////////
	// Path to the file with the talk data
	private const string _dialogsURL = "Dialogs/telephone";
	
	// The angle of the dialog bubble above the telephone
	private const float _dialogBubbleAngle = 180.0f;
	
	// The name that is always passed to the dialog system
	private const string _dialogName = "Telephone";
	// Unknown phonebook field name
	private const string _unknownPhonebookField = "???";

	// The add prefix before the modem numbers array's json
	private const string _modemNumbersJSON_Prefix = "{\"numbers\":";
	// The add postfix after the modem numbers array's json
	private const string _modemNumbersJSON_Postfix = "}";
	// The phone numbers received from the modem
	public static string[] ModemNumbers;
	////////////////////////////////////////

	// The numbers database
	public class NumberInfo
	{
		// Dialog ID
		public DialogTypes Id;
		// Caller name
		public string Name;
		// Caller number
		public string Number;
		// Flag if this number has remembered in the phonebook
		public bool IsPhonebookNumber;

		public NumberInfo(DialogTypes id, string name, string number, bool isPhonebookNumber)
		{
			Id = id;
			Name = name;
			Number = number;
			IsPhonebookNumber = isPhonebookNumber;
		}
	}
	// Array of existing calls
	private static NumberInfo[] _numbersInfos = new NumberInfo[] {
		new NumberInfo(DialogTypes.TELEPHONE_1312, "ACAB", "1312", false),
		new NumberInfo(DialogTypes.TELEPHONE_4242, "Ringtones", "4242", true),
		new NumberInfo(DialogTypes.TELEPHONE_1111, "Test", "1111", false),
		new NumberInfo(DialogTypes.TELEPHONE_1234, "Maintenance", "1234", false),
		new NumberInfo(DialogTypes.TELEPHONE_4626, "Grandma Mila", "4626", true),
		new NumberInfo(DialogTypes.TELEPHONE_3636, "Contact", "3636", true),
		new NumberInfo(DialogTypes.TELEPHONE_2707, "Wow! Quizz", "2707", true),
		new NumberInfo(DialogTypes.TELEPHONE_1992, "Dumas", "1992", true),
		new NumberInfo(DialogTypes.TELEPHONE_6420, "MFHS", "6420", true),
		new NumberInfo(DialogTypes.TELEPHONE_8825, "Gleb", "8825", true),
		new NumberInfo(DialogTypes.TELEPHONE_2188, "Capt.", "2188", true),
		new NumberInfo(DialogTypes.TELEPHONE_2287, "Cat Hotline", "2287", true),
		new NumberInfo(DialogTypes.TELEPHONE_0601, "Lydie", "0601", true),
		new NumberInfo(DialogTypes.TELEPHONE_0347, "Arlo", "0347", true),
		new NumberInfo(DialogTypes.TELEPHONE_6511, "VCS Hotline", "6511", true),
		new NumberInfo(DialogTypes.TELEPHONE_0705, "TeleTV Network", "0705", true),
		new NumberInfo(DialogTypes.TELEPHONE_1031, "AUTUMN", "1031", true),
		new NumberInfo(DialogTypes.TELEPHONE_8540, "Teiko & Toby", "8540", true),
		new NumberInfo(DialogTypes.TELEPHONE_4321, "Androids Anonymous", "4321", true),
		new NumberInfo(DialogTypes.TELEPHONE_6666, "Poetry Rangers", "6666", true),
		new NumberInfo(DialogTypes.TELEPHONE_3855, "Cheesy Line", "3855", true),
		new NumberInfo(DialogTypes.TELEPHONE_RANDOM, "...", string.Empty, false)
	};
	/// <summary>
	/// Number string to index in _numbersInfos; the last entry has an empty number, so an empty
	/// string also resolves to it.
	/// </summary>
	private static Dictionary<string, int> _numbersIds;							// The phone number <--> dialog ID table
	/// <summary>
	/// Dialog type to the indices of its dialogs in _dialogs, in file order; a type with no dialogs
	/// has no key and calling it throws.
	/// </summary>
	private static Dictionary<int, List<int>> _dialogsIds;						// The dialog IDs <--> dialogs table
	/// <summary>
	/// Dialog type to the next index into its list in _dialogsIds; starts at 0 and advances after
	/// each call.
	/// </summary>
	private static Dictionary<int, int> _curDialogsIds;							// The dialog IDs <--> current dialog table
	private static List<Dialog> _dialogs;										// A database of dialogs
	
	private static GameHandler _gameHandler;									// The link to the game handler
	private static ModemManager _modemManager;									// Modem manager
	private static Telephone _curTelephone;										// The link to the telephone that starts the dialog
	
	private static TelephonePanel _telephonePanel;								// The overlap panel for telephone
	
	private static GUIHandler _guiHandler;										// The link to the GUI handler
	private static PhonebookPanel _phonebookPanel;								// The link to the phonebook panel
	
	// The nice colors
	private static Color _dialogNameColor = Color.grey;
	
	// Digits that are available to be dialed
	private static char[] _digits = new char[]
	{ '0', '1', '2', '3', '4', '5', '6', '7', '8', '9' };

	// Digits SFXs
	private static SFX[] _digitsSFXs = new SFX[]
	{
		SFX.PHONE_BUTTON_0, SFX.PHONE_BUTTON_1, SFX.PHONE_BUTTON_2, SFX.PHONE_BUTTON_3, SFX.PHONE_BUTTON_4,
		SFX.PHONE_BUTTON_5, SFX.PHONE_BUTTON_6, SFX.PHONE_BUTTON_7, SFX.PHONE_BUTTON_8, SFX.PHONE_BUTTON_9
	};

	private static StringBuilder _builder = new StringBuilder(100);				// A string builder
	private static int _curNumberId;											// The current number's symbol ID
	private static char[] _curNumber = new char[4];								// The current number state
	
	private static ModemTalk _modemTalk;										// Current talk data from the modem
	private static Dialog _modemDialog;											// Dialog that was created out of the talk data from the modem
	private static List<DialogLine> _modemDialogLines;							// Dialog lines for the modem dialog creation
	private static ModemPhoneNumbers _modemPhoneNumbers;						// Loaded numbers from modem
	[Serializable]
	public class ModemTalk
	{
		public string phone;
		public string name;
		public string[] text;
	}
	[Serializable]
	public class ModemPhoneNumbers
	{
		public string[] numbers;
	}
	
	// Get if we're working in the modem mode
	public static bool IsModemWorking
	{
		get
		{
			return _modemManager == null ? false : _modemManager.IsWorking;
		}
	}
	
	/// <summary>
	/// LoadNumbers must run before LoadDialogs, which sizes its tables from _numbersIds.Count;
	/// modemManager must not be null here.
	/// </summary>
	public static void Init(GameHandler gameHandler, ModemManager modemManager)
	{
		_gameHandler = gameHandler;
		_modemManager = modemManager;
		
		// Modem callbacks are registered before the number request so the reply has a handler to
		// land in.
		if (_modemManager.IsWorking)
		{
			_modemManager.Init(OnModemCallError, OnModemCallSuccess, OnModemGetNumbers);
			_modemManager.GetPhoneNumbers();
		}
		
		LoadNumbers();
		LoadDialogs();
	}
	
	/// <summary>
	/// Leaves _numbersIds in place; Init must run again before any call after this.
	/// </summary>
	public static void Deinit()
	{
		_dialogsIds.Clear();
		_dialogs.Clear();
		_curDialogsIds.Clear();
		_dialogsIds = null;
		_dialogs = null;
		_curDialogsIds = null;
	}
	
	public static void SetUI(TelephonePanel telephonePanel)
	{
		_telephonePanel = telephonePanel;
		_telephonePanel.SetCallbacks(OnNumberPressed, OnCallNumber, OnCancelCall);
	}
	
	/// <summary>
	/// Adds one blank field per phonebook number, so field N matches the Nth phonebook entry
	/// counted by LoadPhonebook.
	/// </summary>
	public static void SetUI(GUIHandler guiHandler, PhonebookPanel phonebookPanel)
	{
		_guiHandler = guiHandler;
		_phonebookPanel = phonebookPanel;
		_phonebookPanel.SetCallbacks(OnPhonebook_CollectionMenu);
		
		// Add all the phonebook fields
		for (int i = 0; i < _numbersInfos.Length; i++)
		{
			if (!_numbersInfos[i].IsPhonebookNumber)
				continue;
			_phonebookPanel.AddPhonebookField(string.Empty, string.Empty);
		}
	}
	
	// Load numbers massive and make a dictionary on them for the fast and safe access
	private static void LoadNumbers()
	{
		_numbersIds = new Dictionary<string, int>();
		for (int i = 0; i < _numbersInfos.Length; i++)
		{
			// Add throws on a duplicate number, so every number in the table must be unique.
			_numbersIds.Add(_numbersInfos[i].Number, i);
		}
	}

	// Load dialogs from the file
	private static void LoadDialogs()
	{
		TextAsset asset = Resources.Load<TextAsset>(_dialogsURL);
		string json = asset.text;
		// Throws if the resource is missing, because asset would be null.
		_dialogs = JsonUtility.FromJson<DialogData>(json).dialogs;

		_dialogsIds = new Dictionary<int, List<int>>(_numbersIds.Count);
		_curDialogsIds = new Dictionary<int, int>(_numbersIds.Count);
		
		// Cache the values
		for (int i = 0; i < _dialogs.Count; i++)
		{
			if (!_dialogsIds.ContainsKey(_dialogs[i].type_id))
			{
				// Capacity 20 is only a presize; the list grows past it.
				_dialogsIds.Add(_dialogs[i].type_id, new List<int>(20));
				_curDialogsIds.Add(_dialogs[i].type_id, 0);
			}
			
			_dialogsIds[_dialogs[i].type_id].Add(i);
		}
		
		for (int i = 0; i < _dialogs.Count; i++)
		{
			for (int j = 0; j < _dialogs[i].lines.Count; j++)
			{
				// Lines are formatted once at load, so dialogs are not reformatted per call.
				DialogManager.FormatLine(ref _dialogs[i].lines, j);
			}
		}

		asset = null;
		json = null;
	}

	// The click on the number button
	private static void OnNumberPressed(int id)
	{
		// The key sound plays even when all four digits are already entered.
		AudioManager.instance.PlaySFX(_digitsSFXs[id], 0.0f, 0.0f);
		
		// Digits past the fourth are ignored; _curNumberId is 0 to 4.
		if (_curNumberId >= 4)
			return;
		
		_curNumber[_curNumberId] = _digits[id];
		_builder.Remove(0, _builder.Length);
		_builder.Append(_curNumber);
		_curNumberId++;
		
		_telephonePanel.SetNumber(_builder.ToString());
	}
	
	// The click on the call button
	private static void OnCallNumber()
	{
		// Calling with fewer than four digits does nothing and leaves the panel open.
		if (_curNumberId >= 4)
		{
			_telephonePanel.Hide();
			
			int id, type;
			// The requested number is not found
			if (!_numbersIds.ContainsKey(_builder.ToString()))
			{
				// Check if we have a modem
				if (_modemManager.IsWorking)
				{
					// Make a call through the modem
					_gameHandler.Player.UnlockCamera();
					_gameHandler.Player.LockMovement();
					AudioManager.instance.StopMusic(MUSIC.PHONE_TONE_WAIT, 0.0f);
					_modemManager.GetPhonetalk(_builder.ToString());
					
					return;
				}
				
				// If we don't have the modem - make the last call
				id = _numbersInfos.Length - 1;
				type = (int)DialogTypes.TELEPHONE_RANDOM;
			}
			else
			{
				// Found the number
				id = _numbersIds[_builder.ToString()];
				type = (int)_numbersInfos[id].Id;
				
				// Add it to the phonebook
				if (_numbersInfos[id].IsPhonebookNumber && !DataManager.CheckIfPhonebookNumberFound(id))
				{
					DataManager.AddFoundPhonebookNumber(id);
				}
			}
			
			_gameHandler.Player.UnlockCamera();
			_gameHandler.Player.LockMovement();
			_gameHandler.StartDialog(_curTelephone.GetTalkPoint(), _dialogBubbleAngle, _numbersInfos[id].Name,
				_dialogNameColor, _dialogs[_dialogsIds[type][_curDialogsIds[type]]], EndCall, OnNewDialogLine);
			
			// Set a new dialog
			if (type == (int)DialogTypes.TELEPHONE_4626 && _curDialogsIds[type] == _dialogsIds[type].Count - 1)
				_curDialogsIds[type] = _dialogsIds[type].Count - 1;
			else
				_curDialogsIds[type] = (_curDialogsIds[type] + 1) % _dialogsIds[type].Count;
			
			AudioManager.instance.StopMusic(MUSIC.PHONE_TONE_WAIT, 0.0f);
		}
	}
	
	// Receive modem numbers
	private static void OnModemGetNumbers(string json)
	{
		// Null or empty data still yields an empty array so listeners never see a null
		// ModemNumbers.
		if (string.IsNullOrEmpty(json))
		{
			ModemNumbers = new string[0];
		}
		else
		{
			// Wraps the bare array so JsonUtility, which cannot parse a top-level array, reads it
			// into ModemPhoneNumbers.numbers.
			_builder.Remove(0, _builder.Length);
			_builder.Append(_modemNumbersJSON_Prefix);
			_builder.Append(json);
			_builder.Append(_modemNumbersJSON_Postfix);
			json = _builder.ToString();
			
			Debug.Log("Complete json: " + json);
			_modemPhoneNumbers = JsonUtility.FromJson<ModemPhoneNumbers>(json);
			ModemNumbers = _modemPhoneNumbers.numbers;
		}
		
		// Listeners are notified on both paths, including the empty one.
		if (ModemNumberTag.ModemNumbersLoaded != null)
			ModemNumberTag.ModemNumbersLoaded();
	}
	
	// The call to modem was failed
	private static void OnModemCallError()
	{
		// Dial the last default number
		int id = _numbersInfos.Length - 1;
		int type = (int)DialogTypes.TELEPHONE_RANDOM;
		_gameHandler.StartDialog(_curTelephone.GetTalkPoint(), _dialogBubbleAngle, _numbersInfos[id].Name,
				_dialogNameColor, _dialogs[_dialogsIds[type][_curDialogsIds[type]]], EndCall, OnNewDialogLine);
			
		// Set a new dialog
		if (type == (int)DialogTypes.TELEPHONE_4626 && _curDialogsIds[type] == _dialogsIds[type].Count - 1)
			_curDialogsIds[type] = _dialogsIds[type].Count - 1;
		else
			_curDialogsIds[type] = (_curDialogsIds[type] + 1) % _dialogsIds[type].Count;
	}
	
	// Got the talk data from the modem
	private static void OnModemCallSuccess(string json)
	{
		// Correct it
		json = json.Remove(json.IndexOf('\\') - 2, 1);
		json = json.Remove(json.Length - 2, 1);
		json = json.Replace("\\\"", "\"");
		_modemTalk = JsonUtility.FromJson<ModemTalk>(json);
		
		// Add all the lines
		_modemDialogLines = new List<DialogLine>(_modemTalk.text.Length);
		for (int i = 0; i < _modemTalk.text.Length; i++)
		{
			// The line index doubles as the line ID.
			_modemDialogLines.Add(new DialogLine(i, _modemTalk.text[i]));
		}
		
		// Create a dialog
		_modemDialog = new Dialog(0, _modemDialogLines);
		
		// Start a new simple dialog
		_gameHandler.StartDialog(_curTelephone.GetTalkPoint(), _dialogBubbleAngle, _modemTalk.name,
				_dialogNameColor, _modemDialog, EndCall, OnNewDialogLine);
	}

	// The click on the cancel button
	private static void OnCancelCall()
	{
		// Cancel the call because we're not typed the number
		if (_curNumberId == 0)
		{
			_telephonePanel.Hide();
			AudioManager.instance.StopMusic(MUSIC.PHONE_TONE_WAIT, 0.0f);
			EndCall();
		}
		// Clear the current number data
		else
		{
			_builder.Remove(0, _builder.Length);
			for (int i = 0; i < 4; i++)
			{
				_curNumber[i] = '-';
			}
			_builder.Append(_curNumber);
			_telephonePanel.SetNumber(_builder.ToString());
			_curNumberId = 0;
		}
	}
	
	private static void OnNewDialogLine()
	{
		_curTelephone.PlayNewDialogLineAnimation();
	}
	
	// End the call
	private static void EndCall()
	{
		_curTelephone.Unuse();
		_curTelephone = null;
		// Skips one frame of controls so the input that ended the call is not also read by the
		// player.
		_gameHandler.Player.IsSkippingControlsFrame = true;
		_gameHandler.Player.UnlockMovement();
		_gameHandler.Player.UnlockCamera();
	}

	// Go to the CollectionMenu panel
	private static void OnPhonebook_CollectionMenu()
	{
		_guiHandler.TransitionFromPanelToPanel(CameraPaths.PHONEBOOK_TO_COLLECTIONMENU, 0.5f);
	}
	
	// Load phonebook
	public static void LoadPhonebook()
	{
		int nums = 0;
		for (int i = 0; i < _numbersInfos.Length; i++)
		{
			if (!_numbersInfos[i].IsPhonebookNumber)
				continue;

			if (DataManager.CheckIfPhonebookNumberFound(i))
			{
				_phonebookPanel.SetPhonebookField(nums, _numbersInfos[i].Name, _numbersInfos[i].Number);
			}
			else
			{
				_phonebookPanel.SetPhonebookField(nums, _unknownPhonebookField, _unknownPhonebookField);
			}
			
			nums++;
		}
	}
	
	// Show the telephone UI after the zoom partial transition
	public static void ShowTelephoneUI(Telephone phone)
	{
		_curTelephone = phone;
		_gameHandler.Player.LockMovement();
		_gameHandler.Player.LockCamera();
		
		_builder.Remove(0, _builder.Length);
		for (int i = 0; i < 4; i++)
		{
			_curNumber[i] = '-';
		}
		_builder.Append(_curNumber);
		_curNumberId = 0;
		
		_telephonePanel.Reset();
		_telephonePanel.SetNumber(_builder.ToString());
		_telephonePanel.Show();
		
		AudioManager.instance.PlayMusic(MUSIC.PHONE_TONE_WAIT, 0.0f);
	}
}
