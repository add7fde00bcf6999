/*
 * Animates a character riding a snowskate back and forth along a NavPath. Each frame OnUpdate runs
 * one of two actions. TRICK moves the rider along the path at a speed shaped by start, slow and
 * end curves, launches one jump per run at a random point, and spins and lifts the board and rider
 * during the jump. On landing the cheer callback fires. At the path's end, CheckTurn decides
 * whether the rider or the board must first rotate 180 degrees (TURN) before SetTrick randomizes
 * the next run in the reverse direction. Init must run before OnUpdate.
 */
using System.Collections.Generic;
using UnityEngine;

public class Snowskating : MonoBehaviour
{
	/// <summary>
	/// This private enum hides System.Action inside this class, which is why the callback field is
	/// declared as System.Action.
	/// </summary>
	private enum Action
	{
		TRICK,
		TURN
	}

	/// <summary>
	/// Fields: the minimum jump height for the trick, a scale from the rider's jump curve to the
	/// board's height, the lowest fraction of the jump distance by which the board rotation
	/// completes, and the board's Euler spin.
	/// </summary>
	private class SnowskatingTrick
	{
		// JUMP
		public float JumpHeight_Min;

		// BOARD
		public float BoardHeightPercent;

		// SNOWSKATER
		public float TrickEndTimePercent_Min;

		// ROTATION
		public Vector3 Rotation;

		public SnowskatingTrick(float jumpHeight_Min, float boardHeightPercent, float trickEndTimePercent_Min, float angleX, float angleY, float angleZ)
		{
			JumpHeight_Min = jumpHeight_Min;
			BoardHeightPercent = boardHeightPercent;
			TrickEndTimePercent_Min = trickEndTimePercent_Min;
			Rotation = new Vector3(angleX, angleY, angleZ);
		}
	}

	#region Fields ------------------------------------------------------
	#region Serialized
	/// <summary>
	/// When set, the component initializes itself without a cheer callback and drives its own
	/// updates. Otherwise the owner calls Init and OnUpdate.
	/// </summary>
	[SerializeField]
	private bool IS_TEST;

	#region Cave
	[Header("Cave")]
	[SerializeField]
	private Character _snowskater;
	[SerializeField]
	private NavPath _path;
	[SerializeField]
	private Transform _board_T;
	[SerializeField]
	private SnowskateTrail _trail;
	[SerializeField]
	private ParticleSystem _sparkles;

	[Space(10)]
	[SerializeField]
	private AudioSource _audio_Ride;
	[SerializeField]
	private AudioSource _audio_Jump;
	[SerializeField]
	private AudioSource _audio_Land;

	#region Curves
	[Space(10)]
	[SerializeField]
	private AnimationCurve _turnCurve;
	[SerializeField]
	private AnimationCurve _startMoveCurve;
	[SerializeField]
	private AnimationCurve _endMoveCurve;
	[SerializeField]
	private AnimationCurve _jumpCurve;
	[SerializeField]
	private AnimationCurve _boardPopCurve;
	[SerializeField]
	private AnimationCurve _boardTurnCurve;
	[SerializeField]
	private AnimationCurve _snowskaterTurnCurve;
	[SerializeField]
	private AnimationCurve _slowCurve;
	#endregion
	#endregion
	#endregion

	#region Const
	#region Snowskating times
	private const float _snowskatingTime_Min = 2.5f;
	private const float _snowskatingTime_Max = 5f;
	#endregion

	#region Jump
	// Jump time
	private const float _jumpTime_Min = .6f;
	private const float _jumpTime_Max = .7f;
	// Jump height
	private const float _jumpHeight_Max = .6f;
	#endregion

	#region Board
	private const float _boardTurnStartTimePercent_Min = 0f;
	private const float _boardTurnStartTimePercent_Max = .1f;
	// Pop angle
	private const float _boardPopAngle_Min = -5f;
	/// <summary>
	/// Random.Range returns a value between these bounds, so the pop angle lies between -20 and -5
	/// before the nollie sign is applied.
	/// </summary>
	private const float _boardPopAngle_Max = -20f;
	#endregion

	#region Snowskater
	// Trick
	private const float _trickEndTimePercent_Max = 1f;
	// Snowskater turn
	private const float _snowskaterTurnCenterTime_Min = .25f;
	private const float _snowSkaterTurnCenterTime_Max = .4f;
	// Turn time
	private const float _turnTime = 2;
	#endregion

	#region Movement
	// Move
	private const float _speed_Min = 2;
	private const float _speed_Max = 4;
	// Jump start
	private const float _jumpStartPercent_Min = .25f;
	private const float _jumpStartPercent_Max = .5f;
	// Jumping distance
	private const float _jumpDistance_Min = 1f;
	private const float _jumpDistance_Max = 1.5f;
	// Auxiliars
	// Slow time
	private const float _slowTime = .3f;
	// Start move time
	private const float _startMoveTime = .3f;
	#endregion
	#endregion

	#region Other
	#region Curves
	private AnimationCurve _boardJumpCurve;
	#endregion

	#region Actions
	private System.Action _cheerCallback;
	private Action _curAction;
	#endregion

	#region Bool
	private bool _isNollie;
	private bool _isBack;

	private bool _isJumping;
	private bool _hasJumped;

	private bool _isSettingSkating;
	private bool _isTurningBoard;
	private bool _isTurning;

	private bool _isSlowing;
	private bool _isUnSlowing;
	private bool _hasUnSlowed;

	private bool _isStartingMove;
	private bool _isEndingMove;
	#endregion

	#region Tricks
	/// <summary>
	/// Rows: one trick with no spin, six turns about y (±180, ±360, ±540), four turns about z
	/// (±360, ±720) and four that combine y and z. Bigger spins need higher minimum jumps and later
	/// end fractions.
	/// </summary>
	private static SnowskatingTrick[] _tricks = new SnowskatingTrick[]
	{
		// JUMP					BOARD	TRICK
		// MIN_H	PERCENT	MIN_T	ANGLES
		new SnowskatingTrick(.1f, .75f, .50f, 0f, 0f, 0f),

		new SnowskatingTrick(.15f, .75f, .60f, 0f, 180f, 0f),
		new SnowskatingTrick(.20f, .65f, .70f, 0f, 360f, 0f),
		new SnowskatingTrick(.20f, .65f, .90f, 0f, 540f, 0f),
		new SnowskatingTrick(.15f, .75f, .60f, 0f, -180f, 0f),
		new SnowskatingTrick(.20f, .65f, .70f, 0f, -360f, 0f),
		new SnowskatingTrick(.20f, .65f, .90f, 0f, -540f, 0f),

		new SnowskatingTrick(.4f, .75f, .60f, 0f, 0f, 360f),
		new SnowskatingTrick(.55f, .85f, .90f, 0f, 0f, 720f),
		new SnowskatingTrick(.4f, .75f, .60f, 0f, 0f, -360f),
		new SnowskatingTrick(.55f, .85f, .90f, 0f, 0f, -720f),

		new SnowskatingTrick(.5f, .8f, .7f, 0f, 360f, 360f),
		new SnowskatingTrick(.5f, .8f, .7f, 0f, -360f, 360f),
		new SnowskatingTrick(.5f, .8f, .7f, 0f, 360f, -360f),
		new SnowskatingTrick(.5f, .8f, .7f, 0f, -360f, -360f)
	};
	private static float[] _snowskaterTurnAngles = new float[]
	{
			0,
			180,
			-180
	};
	/// <summary>
	/// Weights for _snowskaterTurnAngles, summing to 1. They give the no-turn angle twice the
	/// weight of each 180-degree turn.
	/// </summary>
	private static float[] _snowskaterTurnAnglesProbs = new float[]
	{
			.5f,
			.25f,
			.25f
	};
	/// <summary>
	/// Sideways offsets of the rider on the board, applied along local forward and selected by id
	/// 0, 1 or 2.
	/// </summary>
	private static float[] _snowskaterInitialPositions = new float[]
	{
			0,
			-.2f,
			.2f
	};
	#endregion

	#region Keyframes
	private Keyframe[] _jumpFrames;
	/// <summary>
	/// Each _Def array keeps the authored keys from Init. Every trick rebuilds the working keys
	/// from it, so random edits do not build up across tricks.
	/// </summary>
	private Keyframe[] _jumpFrames_Def;

	private Keyframe[] _skaterTurnFrames;
	private Keyframe[] _skaterTurnFrames_Def;

	private Keyframe[] _boardTurnFrames;
	private Keyframe[] _boardTurnFrames_Def;
	#endregion

	#region Percentages and times
	/// <summary>
	/// Normalized progress values from 0 to 1: along the path, through the jump, through the board
	/// trick, through the turn, and through the slow, start and end-move blends.
	/// </summary>
	private float _ssT;
	private float _jumpT;
	private float _trickT;
	private float _turnT;
	private float _slowT;
	private float _startMoveT;
	private float _endMoveT;
	#endregion

	#region Speed
	private float _moveSign = 1;
	#endregion

	#region Snowskater
	private float _curTurnAngle;

	private float _curSsTime;
	private float _curJumpTime;
	private float _curTrickTime;
	private float _curJumpStartTimePercent;
	private float _curJumpHeight;
	private float _curBoardPopAngle;
	private float _curSnowskaterTurnAngle;
	private int _curSnowskaterInitPosId;
	private int _curSnowskaterDeinitPosId;
	private Vector3 _curSnowskaterInitPos;
	private Vector3 _curSnowskaterDeinitPos;
	private Quaternion _curInitRot;
	private Vector3 _curSnowskaterInitRot;
	private int _curTrickId;
	private float _curSpeed;
	private float _curJumpDist;
	private float _curTrickDist;
	private float _startSpeed;
	private float _curJumpStartPercent;
	private float _curEndMoveDist;

	private Vector3 _snowskaterInitPos;
	private Vector3 _snowskaterPos;
	private Vector3 _snowskaterDir;
	private Vector3 _snowskaterRot;
	private float _jumpY;


	private float _boardY;
	private Vector3 _boardPos;
	private Vector3 _initBoardRot;
	private Vector3 _boardRot;
	#endregion

	#region Other
	private float _distance;
	#endregion
	#endregion
	#endregion

	#region Methods -----------------------------------------------------
	#region Unity's
	private void Start()
	{
		if (IS_TEST)
			Init(null);
	}

	private void Update()
	{
		if(IS_TEST)
			OnUpdate();
	}
	#endregion

	#region public
	/// <summary>
	/// Measures the path, faces the rider along the path's start, and snapshots the authored
	/// keyframes. It then calls SetTrick(true), so the first run goes forward without toggling
	/// _isBack.
	/// </summary>
	public void Init(System.Action onCheer)
	{
		_cheerCallback = onCheer;
		_distance = _path.GetLength(10);

		_boardJumpCurve = new AnimationCurve();

		// Snowskater
		_snowskaterDir = _path.GetForwardDirection(0);
		_snowskater.SetForward(_snowskaterDir);
		_snowskater.SetBodyJointPosition(Vector3.zero);

		// Keyframes
		// Jump
		_jumpFrames_Def = _jumpCurve.keys;
		_jumpFrames = new Keyframe[_jumpFrames_Def.Length];
		for (int i = 0; i < _jumpFrames.Length; i++)
		{
			_jumpFrames[i] = new Keyframe();
		}

		_skaterTurnFrames_Def = _snowskaterTurnCurve.keys;
		_skaterTurnFrames = new Keyframe[_skaterTurnFrames_Def.Length];
		for (int i = 0; i < _skaterTurnFrames.Length; i++)
		{
			_skaterTurnFrames[i] = new Keyframe();
		}

		_boardTurnFrames_Def = _boardTurnCurve.keys;
		_boardTurnFrames = new Keyframe[_boardTurnFrames_Def.Length];
		for (int i = 0; i < _boardTurnFrames.Length; i++)
		{
			_boardTurnFrames[i] = new Keyframe();
		}

		// Trick
		SetTrick(true);
	}
	#region Trick Curve Manager ---
	private void SetTrick(bool isInitializing = false)
	{
		// Each later trick reverses direction. When _isBack is true, the path is walked from 1
		// down to 0.
		if (!isInitializing)
			_isBack = !_isBack;

		_ssT = 0;
		_jumpT = 0;
		_trickT = 0;
		_slowT = 0;
		_startMoveT = 0;
		_endMoveT = 0;
		_jumpY = 0;

		_curTrickId = UnityEngine.Random.Range(0, _tricks.Length);
		// Called before the end position is re-rolled below, so it reads the position this run
		// starts from.
		SetNollie();

		_startSpeed = UnityEngine.Random.Range(_speed_Min, _speed_Max);

		_curJumpDist = UnityEngine.Random.Range(_jumpDistance_Min, _jumpDistance_Max);
		float trickDistP = UnityEngine.Random.Range(_tricks[_curTrickId].TrickEndTimePercent_Min, _trickEndTimePercent_Max);
		// The board trick ends within the jump. For example, a jump distance of 1.2 with
		// trickDistP at 0.75 finishes the rotation after 0.9 units, so _trickT reaches 1 before
		// _jumpT does.
		_curTrickDist = _curJumpDist * trickDistP;

		_curJumpStartPercent = UnityEngine.Random.Range(_jumpStartPercent_Min, _jumpStartPercent_Max);

		// Jump
		_curJumpHeight = UnityEngine.Random.Range(_tricks[_curTrickId].JumpHeight_Min, _jumpHeight_Max);

		// Board
		_curBoardPopAngle = (_isNollie ? -1 : 1) * UnityEngine.Random.Range(_boardPopAngle_Min, _boardPopAngle_Max);

		// Snowskater
		_curSnowskaterTurnAngle = _snowskaterTurnAngles[CoolMaths.GetRandomIndex(_snowskaterTurnAnglesProbs)];

		// Other
		_curEndMoveDist = _distance - _distance * _curJumpStartPercent - _curJumpDist;

		#region Trick set
		// The previous end position becomes this start. Removing it from {0, 1, 2} guarantees a
		// different end; for example, a start of 1 gives an end of 0 or 2.
		_curSnowskaterInitPosId = _curSnowskaterDeinitPosId;
		_curSnowskaterInitPos = _curSnowskaterDeinitPos;
		List<int> list = new List<int>() { 0, 1, 2 };
		list.Remove(_curSnowskaterInitPosId);
		_curSnowskaterDeinitPosId = list[UnityEngine.Random.Range(0, list.Count)];
		_curSnowskaterDeinitPos = _snowskaterInitialPositions[_curSnowskaterDeinitPosId] * Vector3.forward;

		_snowskaterInitPos = _curSnowskaterInitPos;
		// Folds the finished rotations into the base angles, so the new trick's offsets start at
		// zero.
		_curSnowskaterInitRot += _snowskaterRot;
		_snowskaterRot = Vector3.zero;
		_initBoardRot += _boardRot;
		_boardRot = Vector3.zero;
		#endregion

		#region Keyframes ---
		#region Jump
		// Calculate jump clipped frames
		for (int i = 0; i < _jumpFrames.Length; i++)
		{
			_jumpFrames[i].inTangent = _jumpFrames_Def[i].inTangent;
			_jumpFrames[i].outTangent = _jumpFrames_Def[i].outTangent;
			_jumpFrames[i].tangentMode = _jumpFrames_Def[i].tangentMode;
			_jumpFrames[i].time = _jumpFrames_Def[i].time;
			_jumpFrames[i].value = _jumpFrames_Def[i].value;
		}

		// Jump
		for (int i = 0; i < _jumpFrames.Length; i++)
		{
			// Scaling the values and tangents together keeps the curve's shape while lowering it
			// to the trick's board height fraction.
			_jumpFrames[i].value = _jumpFrames[i].value * _tricks[_curTrickId].BoardHeightPercent;
			_jumpFrames[i].inTangent = _jumpFrames[i].inTangent * _tricks[_curTrickId].BoardHeightPercent;
			_jumpFrames[i].outTangent = _jumpFrames[i].outTangent * _tricks[_curTrickId].BoardHeightPercent;
		}

		if (_curTrickTime != 1)
		{
			// Moves key 2 to the trick's end fraction, taking the unscaled jump value there.
			// _jumpCurve must have at least three keys.
			_jumpFrames[2].time = trickDistP;
			_jumpFrames[2].value = _jumpCurve.Evaluate(trickDistP);
		}
		_boardJumpCurve.keys = _jumpFrames;
		#endregion

		#region Snowskater turn
		for (int i = 0; i < _skaterTurnFrames.Length; i++)
		{
			_skaterTurnFrames[i].inTangent = _skaterTurnFrames_Def[i].inTangent;
			_skaterTurnFrames[i].outTangent = _skaterTurnFrames_Def[i].outTangent;
			_skaterTurnFrames[i].tangentMode = _skaterTurnFrames_Def[i].tangentMode;
			_skaterTurnFrames[i].time = _skaterTurnFrames_Def[i].time;
			_skaterTurnFrames[i].value = _skaterTurnFrames_Def[i].value;
		}

		// Moves the middle key of the rider's turn to a random time between 0.25 and 0.4, and
		// writes the result into the serialized curve.
		_skaterTurnFrames[1].time = UnityEngine.Random.Range(_snowskaterTurnCenterTime_Min, _snowSkaterTurnCenterTime_Max);
		_snowskaterTurnCurve.keys = _skaterTurnFrames;
		#endregion

		#region Board turn
		// Initial keyframe's time is different -> Fill the variables correctly
		for (int i = 0; i < _boardTurnFrames.Length; i++)
		{
			_boardTurnFrames[i].inTangent = _boardTurnFrames_Def[i].inTangent;
			_boardTurnFrames[i].outTangent = _boardTurnFrames_Def[i].outTangent;
			_boardTurnFrames[i].tangentMode = _boardTurnFrames_Def[i].tangentMode;
			_boardTurnFrames[i].time = _boardTurnFrames_Def[i].time;
			_boardTurnFrames[i].value = _boardTurnFrames_Def[i].value;
		}

		// Delays the board spin's first key by a random 0 to 0.1 of trick progress.
		_boardTurnFrames[0].time = UnityEngine.Random.Range(_boardTurnStartTimePercent_Min, _boardTurnStartTimePercent_Max);
		_boardTurnCurve.keys = _boardTurnFrames;
		#endregion
		#endregion

		// Update speed
		_isSlowing = false;
		_isUnSlowing = false;
		_hasUnSlowed = false;

		_isJumping = false;
		_hasJumped = false;
		_isSettingSkating = false;
		_isEndingMove = false;
		_isStartingMove = true;

		// Runs on every SetTrick, including the first, so the trail's z velocity flips with each
		// change of direction.
		_trail.RevertVelocity();

		_curAction = Action.TRICK;
	}

	private void SetNollie()
	{
		// For positions 0 and 1 nollie equals _isBack, and for position 2 it is the opposite. Any
		// other id leaves the previous value.
		if (_curSnowskaterDeinitPosId == 0)
		{
			if (_isBack)
			{
				_isNollie = true;
			}
			else
			{
				_isNollie = false;
			}
		}
		else if (_curSnowskaterDeinitPosId == 1)
		{
			if (_isBack)
			{
				_isNollie = true;
			}
			else
			{
				_isNollie = false;
			}
		}
		else if (_curSnowskaterDeinitPosId == 2)
		{
			if (_isBack)
			{
				_isNollie = false;
			}
			else
			{
				_isNollie = true;
			}
		}
	}
	#endregion

	#region Turn Manager ---
	private void CheckTurn()
	{
		#region Angles set
		// Commits the last rotations before reading the angles. _isBack still describes the run
		// that just ended.
		_curSnowskaterInitRot += _snowskaterRot;
		_snowskaterRot = Vector3.zero;
		_initBoardRot += _boardRot;
		_boardRot = Vector3.zero;
		#endregion

		#region Turn enabled
		// The rider turns if the yaw does not suit the next run. Truncating to int and taking %
		// 360 tests for facing forward. For example, after a forward run at yaw 0 the rider turns,
		// but at yaw 180 after a 180-degree trick it does not.
		if (_isBack && (int)_curSnowskaterInitRot.y % 360 != 0 || !_isBack && (int)_curSnowskaterInitRot.y % 360 == 0)
		{
			_isTurning = true;
		}
		else
		{
			_isTurning = false;
		}

		// The same test is applied to the board's local yaw, which Unity reports in the range 0 to
		// 360.
		if (_isBack && (int)_board_T.localEulerAngles.y % 360 != 0 || !_isBack && (int)_board_T.localEulerAngles.y % 360 == 0)
		{
			_isTurningBoard = true;
		}
		else
		{
			_isTurningBoard = false;
		}
		#endregion

		if (_isTurning || _isTurningBoard)
		{
			SetTurn();
		}
		else
		{
			SetTrick();
		}
	}

	private void SetTurn()
	{
		_turnT = 0;
		// The turn is either +180 or -180 degrees, with equal chance.
		_curTurnAngle = UnityEngine.Random.Range(0, 2) == 1 ? _snowskaterTurnAngles[1] : _snowskaterTurnAngles[2];

		_curAction = Action.TURN;
	}
	#endregion
	#endregion

	#region private
	#region On update ---
	public void OnUpdate()
	{
		// In TRICK, OnTrick runs first and may switch to TURN or reset the run through SetTrick.
		// The movement helpers run after it, and the pose is applied last.
		switch (_curAction)
		{
			case Action.TRICK:
				OnTrick();

				#region Movement
				#region Jump
				if (_isJumping)
				{
					OnJump();
				}
				#endregion

				#region Slow
				if (_isSlowing)
				{
					OnSlow();
				}
				else if (_isUnSlowing)
				{
					OnUnSlow();
				}
				#endregion

				#region Start/End move
				if (_isStartingMove)
				{
					OnStartMove();
				}
				else if (_isEndingMove)
				{
					OnEndMove();
				}
				#endregion
				#endregion

				#region Snowskater
				_snowskater.SetPosition(_snowskaterPos);
				_snowskater.SetBodyJointPosition(_snowskaterInitPos + Vector3.up * _jumpY);
				_snowskater.SetBodyJointRotation(Quaternion.Euler(_curSnowskaterInitRot + _snowskaterRot));
				#endregion
				break;

			case Action.TURN:
				OnTurn();
				break;
		}
	}

	private void OnTrick()
	{
		#region Speed
		_curSpeed = _startSpeed;

		// Speed is the start speed times three factors. For example, 3 × 1 × 0.5 × 1 gives 1.5
		// units/s, and with a path of 10 at dt 0.02, _ssT grows by 0.003.
		_curSpeed *= _startMoveCurve.Evaluate(_startMoveT);
		_curSpeed *= _slowCurve.Evaluate(_slowT);
		_curSpeed *= _endMoveCurve.Evaluate(_endMoveT);
		_ssT += _curSpeed * Time.deltaTime / _distance;
		#endregion

		#region Jump init
		// _hasJumped limits each run to one takeoff. Takeoff also starts the slow-down and swaps
		// the trail, pose, sparkles and audio.
		if (!_hasJumped && _ssT >= _curJumpStartPercent)
		{
			_hasJumped = true;
			_isJumping = true;
			_isSlowing = true;

			_trail.Stop();
			_snowskater.SetPose(2);

			_sparkles.Play();

			_audio_Ride.Stop();
			_audio_Jump.Play();
		}
		#endregion

		#region Trick end
		// Clamps _ssT and hands over to CheckTurn. If that calls SetTrick, the path lookup below
		// already uses the reset progress and the flipped direction.
		if (_ssT >= 1)
		{
			_ssT = 1;
			CheckTurn();
		}
		#endregion

		#region Path
		_snowskaterPos = _path.GetPoint(_isBack ? 1 - _ssT : _ssT);
		_snowskaterDir = _path.GetForwardDirection(_isBack ? 1 - _ssT : _ssT);
		#endregion
	}

	private void OnSlow()
	{
		// Blends into the slow curve over 0.3 s. OnUnSlow reverses the blend at the same rate,
		// starting once the jump is 85% done.
		_slowT += Time.deltaTime / _slowTime;

		if (_slowT >= 1)
		{
			_slowT = 1;
			_isSlowing = false;
		}
	}

	private void OnUnSlow()
	{
		_slowT -= Time.deltaTime / _slowTime;

		if (_slowT <= 0)
		{
			_slowT = 0;
			_isUnSlowing = false;
		}
	}

	private void OnStartMove()
	{
		// Ramps up over 0.3 s, then starts the trail, the riding pose and the ride audio.
		_startMoveT += Time.deltaTime / _startMoveTime;

		if (_startMoveT >= 1)
		{
			_trail.Play();
			_snowskater.SetPose(1);
			_audio_Ride.Play();

			_startMoveT = 1;
			_isStartingMove = false;
		}
	}

	private void OnEndMove()
	{
		// Progress is measured as distance covered over the distance left after landing. When it
		// reaches 1, the trail stops and the pose changes.
		_endMoveT += _curSpeed * Time.deltaTime / _curEndMoveDist;

		if (_endMoveT >= 1)
		{
			_endMoveT = 1;
			_isEndingMove = false;

			_trail.Stop();
			_snowskater.SetPose(0);
		}
	}

	private void OnJump()
	{
		// Progress is measured in distance, not time. For example, speed 2 at dt 0.02 over a jump
		// of 1.2 adds 0.033. The trick distance is never longer, so _trickT fills first.
		_jumpT += _curSpeed * Time.deltaTime / _curJumpDist;
		_trickT += _curSpeed * Time.deltaTime / _curTrickDist;

		#region End jump manager
		if (!_hasUnSlowed && _jumpT >= .85f)
		{
			_hasUnSlowed = true;
			_isUnSlowing = true;
		}

		if (_jumpT >= 1)
		{
			_jumpT = 1;
			_isJumping = false;
			_isEndingMove = true;

			_trail.Play();
			_snowskater.SetPose(1);

			_sparkles.Stop();

			_audio_Land.Play();

			if (_cheerCallback != null)
				_cheerCallback();
		}

		if (_trickT > 1)
			_trickT = 1;
		#endregion

		#region Values
		// Jump
		_jumpY = _curJumpHeight * _jumpCurve.Evaluate(_jumpT);

		// Board
		_boardY = _curJumpHeight * _boardJumpCurve.Evaluate(_jumpT);

		// Snowskater
		_snowskaterInitPos = Vector3.Lerp(_curSnowskaterInitPos, _curSnowskaterDeinitPos, _snowskaterTurnCurve.Evaluate(_jumpT));
		// The rider's sideways shift and yaw follow the same turn curve, so both finish together.
		_snowskaterRot = Mathf.Lerp(0, _curSnowskaterTurnAngle, _snowskaterTurnCurve.Evaluate(_jumpT)) * Vector3.up;

		//Board
		_boardRot = Vector3.Lerp(Vector3.zero, _tricks[_curTrickId].Rotation, _boardTurnCurve.Evaluate(_trickT));
		// The Lerp above sets all three axes. The x tilt is then replaced by the pop angle along
		// the jump.
		_boardRot.x = Mathf.Lerp(0, _curBoardPopAngle, _boardPopCurve.Evaluate(_jumpT));

		// Apply
		_board_T.localRotation = Quaternion.Euler(_initBoardRot + _boardRot);
		_board_T.localPosition = _boardY * Vector3.up;
		#endregion
	}

	private void OnTurn()
	{
		// The turn lasts 2 seconds. Clamping to exactly 1 lets the equality test below end it.
		_turnT += Time.deltaTime / _turnTime;

		if (_turnT >= 1)
		{
			_turnT = 1;
		}

		if (_isTurning)
		{
			_snowskaterRot = Mathf.Lerp(0, _curTurnAngle, _turnCurve.Evaluate(_turnT)) * Vector3.up;
			_snowskater.SetBodyJointRotation(Quaternion.Euler(_curSnowskaterInitRot + _snowskaterRot));
		}

		if (_isTurningBoard)
		{
			// The board turns about its local y by the same angle and curve as the rider.
			_boardRot = Vector3.Lerp(Vector3.zero, _curTurnAngle * Vector3.up, _turnCurve.Evaluate(_turnT));
			_board_T.localRotation = Quaternion.Euler(_initBoardRot + _boardRot);
		}

		// Go to trick --
		if (_turnT == 1)
		{
			_isTurning = false;
			_isTurningBoard = false;

			SetTrick();
		}
	}
	#endregion
	#endregion
	#endregion
}
