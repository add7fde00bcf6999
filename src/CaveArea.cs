/*
 * Sets up the cave area in one of two character setups, picked by the parity of a static counter
 * that each LoadCharacters call reads and then increments. On an even count the snowskating
 * characters and the Snowskating routine are active and the sitting characters are removed. On an
 * odd count the sitting characters are active and the skaters are removed. LoadAmbientTalks then
 * starts the talk that matches the setup. Each frame the area advances the snowskating routine
 * when it is active, and it maps the player's x position inside a box onto the footprint light
 * coefficient. It also handles pears, elevators, music and the cat cave on load, entry and pause.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class CaveArea : AreaManager
{
	#region Fields ------------------------------------------------------
	#region Static
	private const int _gardenAreaId = 15;
	private const int _elevatorId = 0;

	/// <summary>
	/// Shared by all instances. An even value selects the snowskating setup and an odd value the
	/// sitting one, so consecutive LoadCharacters calls alternate between them.
	/// </summary>
	private static int _snowskatingInstanceId;
	#endregion

	#region Cave
	[Header("Cave")]
	[SerializeField]
	private Snowskating _snowskating;
	[SerializeField]
	private Collider _snowskatingWarningTrigger;
	[SerializeField]
	private int _snowskatingAmbientTalkId;
	[Space(10)]
	[SerializeField]
	private int[] _charactersIds_Snowskating;
	[SerializeField]
	private int[] _charactersIds_Sitting;
	[SerializeField]
	private GameObject _snowskate_GO;
	[Space(10)]
	[SerializeField]
	private CatCave _catCave;
	[SerializeField]
	private GameObject[] _pears;

	[Space(10)]
	[SerializeField]
	private AABB_Box _voidCave_Box;
	[SerializeField]
	private AnimationCurve _voidCave_LightCurve;
	#endregion

	#region Other
	private bool _isSnowskating;

	private Vector3 _playerPos;
	#endregion
	#endregion

	#region Methods -----------------------------------------------------
	#region public
	/// <summary>
	/// Setting the counter to 0 makes the next LoadCharacters call take the snowskating setup.
	/// </summary>
	public static void Reset()
	{
		_snowskatingInstanceId = 0;
	}

	protected override void OnDrawGizmos()
	{
		base.OnDrawGizmos();

		Gizmos.color = Color.green;
		// Draws the box from its centre and its full size. For example, a min x of 2 and a max x
		// of 6 give a centre x of 4 and a width of 4.
		Gizmos.DrawWireCube(
			new Vector3(
				_voidCave_Box.MinPoint.x + (_voidCave_Box.MaxPoint.x - _voidCave_Box.MinPoint.x) * .5f,
				_voidCave_Box.MinPoint.y + (_voidCave_Box.MaxPoint.y - _voidCave_Box.MinPoint.y) * .5f,
				_voidCave_Box.MinPoint.z + (_voidCave_Box.MaxPoint.z - _voidCave_Box.MinPoint.z) * .5f
			),
			new Vector3(
				_voidCave_Box.MaxPoint.x - _voidCave_Box.MinPoint.x,
				_voidCave_Box.MaxPoint.y - _voidCave_Box.MinPoint.y,
				_voidCave_Box.MaxPoint.z - _voidCave_Box.MinPoint.z
			)
		);
	}
	#region override
	public override void Init(GameHandler gameHandler, Action<int> onStartDialog, Action<DialogLine, float, float, bool> onStartTalk, Action<int, bool> onEndTalk, Action<int, GameEventTypes, bool> onStartReact, Action<int, bool> onEndReact)
	{
		base.Init(gameHandler, onStartDialog, onStartTalk, onEndTalk, onStartReact, onEndReact);

		_isInitialized = true;
	}

	protected override void LoadCharacters(Action<int> onStartDialog, Action<int, GameEventTypes, bool> onStartReact, Action<int, bool> onEndReact)
	{
		// Starts from every index into Characters, then removes the indices of the hidden group.
		// Only the remaining indices are registered and initialized.
		_characterIds = new List<int>(Characters.Length);
		_characterIds_Dict = new Dictionary<int, int>(Characters.Length);

		for (int i = 0; i < Characters.Length; i++)
		{
			_characterIds.Add(i);
		}

		if (_snowskatingInstanceId % 2 == 0)
		{
			for (int i = 0; i < _charactersIds_Snowskating.Length; i++)
			{
				Characters[_charactersIds_Snowskating[i]].gameObject.SetActive(true);
			}
			for (int i = 0; i < _charactersIds_Sitting.Length; i++)
			{
				Characters[_charactersIds_Sitting[i]].gameObject.SetActive(false);
				// Remove works by value, so the index is dropped whatever its position. The loop
				// below then neither registers nor initializes a hidden character.
				_characterIds.Remove(_charactersIds_Sitting[i]);
			}
		}
		else
		{
			for (int i = 0; i < _charactersIds_Snowskating.Length; i++)
			{
				Characters[_charactersIds_Snowskating[i]].gameObject.SetActive(false);
				_characterIds.Remove(_charactersIds_Snowskating[i]);
			}
			for (int i = 0; i < _charactersIds_Sitting.Length; i++)
			{
				Characters[_charactersIds_Sitting[i]].gameObject.SetActive(true);
			}
		}

		for (int i = 0; i < _characterIds.Count; i++)
		{
			// Maps each active character's Id to its index in Characters. Two active characters
			// with the same Id would make Dictionary.Add throw.
			_characterIds_Dict.Add(Characters[_characterIds[i]].Id, _characterIds[i]);

			Characters[_characterIds[i]].StartDialogCallback = onStartDialog;
			Characters[_characterIds[i]].StartReactCallback = onStartReact;
			Characters[_characterIds[i]].EndReactCallback = onEndReact;
			Characters[_characterIds[i]].PauseAmbientTalk_Callback = PauseAmbientTalk;
			Characters[_characterIds[i]].UnpauseAmbientTalk_Callback = UnpauseAmbientTalk;
			Characters[_characterIds[i]].EndJumpingCallback = OnEndJumping;
			Characters[_characterIds[i]].Init();
		}

		// This is the same parity test as above, so the Snowskating routine is only initialized in
		// the setup where the skaters are visible. While it runs, the separate snowskate object is
		// hidden.
		if (_snowskatingInstanceId % 2 == 0)
		{
			_snowskating.Init(OnSnowskating_Cheer);
			_snowskate_GO.SetActive(false);
			_isSnowskating = true;
		}
		else
		{
			_isSnowskating = false;
		}

		if (_isSnowskating)
		{
			_snowskatingWarningTrigger.enabled = true;
		}
		else
		{
			_snowskatingWarningTrigger.enabled = false;
		}

		// The counter is incremented only after both parity checks, so this whole call sees one
		// consistent value.
		_snowskatingInstanceId++;
	}

	/// <summary>
	/// Reads _isSnowskating as LoadCharacters last set it. Every talk gets the callbacks, but only
	/// one talk is initialized.
	/// </summary>
	protected override void LoadAmbientTalks(Action<DialogLine, float, float, bool> onStartTalk, Action<int, bool> onEndTalk)
	{
		for (int i = 0; i < _ambientTalks.Length; i++)
		{
			_ambientTalks[i].SetCallbacks(onStartTalk, onEndTalk);
		}

		if (_isSnowskating)
		{
			_ambientTalks[_snowskatingAmbientTalkId].Init(_snowskatingAmbientTalkId);
		}
		else
		{
			// The other talk index is computed as (id + 1) % 2. An id of 0 gives 1 and an id of 1
			// gives 0.
			_ambientTalks[(_snowskatingAmbientTalkId + 1) % 2].Init((_snowskatingAmbientTalkId + 1) % 2);
		}
	}

	protected override void LoadArea_NotFirstLoaded()
	{
		base.LoadArea_NotFirstLoaded();

		// When the area is not being loaded for the first time, the pears are shown again.
		for (int i = 0; i < _pears.Length; i++)
		{
			_pears[i].SetActive(true);
		}
	}

	protected override void LoadArea_FirstLoaded()
	{
		base.LoadArea_FirstLoaded();

		// On the first load, the elevators open only if the garden area (id 15) has already been
		// visited.
		if (DataManager.CheckIfAreaVisited(_gardenAreaId))
		{
			_gameHandler.OpenElevators();
		}

		for (int i = 0; i < _pears.Length; i++)
		{
			// On the first load, the pear objects are destroyed outright rather than deactivated.
			UnityEngine.Object.Destroy(_pears[i]);
		}
	}

	public override void OnPlayerEnter()
	{
		base.OnPlayerEnter();

		_gameHandler.GUIHandler.LocationTitlePanel.ShowTitle(AreaTitle);

		_gameHandler.ShowVoid(true);
		_gameHandler.HideElevators(_elevatorId);
		// Music is muted only when the player arrives from the VENTS_3 area.
		if (DataManager.LastVisitedAreaId == (int)AreaManager.Areas.VENTS_3)
		{
			AudioManager.instance.MuteMusic(MUSIC.A_VENTS_AREA, 3f);
		}
	}
	#region On update ---
	protected override void OnUpdate()
	{
		base.OnUpdate();

		if (_isSnowskating)
		{
			_snowskating.OnUpdate();
		}

		CheckVoidCave();
	}

	private void CheckVoidCave()
	{
		// The position is cached in a field every frame, whether or not the player is inside the
		// box.
		_playerPos = _gameHandler.Player.GetPosition();
		if (_voidCave_Box.IsInside(_playerPos))
		{
			// The light coefficient is the curve evaluated at the player's fraction across the box
			// in x. For example, with a min x of 10, a max x of 20 and a player x of 15, the curve
			// is read at 0.5. Outside the box the coefficient is not written, so it keeps its last
			// value.
			Player.Footprint.LightCoef = _voidCave_LightCurve.Evaluate((_playerPos.x - _voidCave_Box.MinPoint.x) / (_voidCave_Box.MaxPoint.x - _voidCave_Box.MinPoint.x));
		}
	}
	#endregion

	#region Cat cave
	public override void OnGamePaused()
	{
		base.OnGamePaused();

		// The cat cave is deactivated while the game is paused and reactivated on unpause.
		_catCave.SetActive(false);
	}

	public override void OnGameUnpaused()
	{
		base.OnGameUnpaused();

		_catCave.SetActive(true);
	}
	#endregion

	#region Other
	/// <summary>
	/// Passed to Snowskating as its cheer callback, which fires on landing. It plays the
	/// snowskating ambient talk.
	/// </summary>
	private void OnSnowskating_Cheer()
	{
		_ambientTalks[_snowskatingAmbientTalkId].StartTalk();
	}
	#endregion
	#endregion
	#endregion
	#endregion
}
