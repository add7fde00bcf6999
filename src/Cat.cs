/*
 * Drives a cat character on top of the Character base class. Init builds the food event and
 * scratch buffers. OnUpdate checks that event and the meow timer before handing over to the base
 * update. The overridden action methods pick random idle follow-ups and walk the cat along
 * arbitrary surfaces with raycasts, tilting its up axis onto each surface normal. A food event
 * near the player starts a jump and unblocks Use, which feeds and grows the cat; a paper cup hit
 * shrinks it back.
 */
using System.Collections.Generic;
using UnityEngine;

public class Cat : Character
{
	#region Constants
	/// <summary>
	/// Extra reach of the downward floor probe beyond the collider's half height, so the probe ends
	/// this far below the cat's base level.
	/// </summary>
	private const float _moveRayPlusDist = 0.05f;
	/// <summary>
	/// Growth factor per feeding, divided out again on a paper cup hit; two feedings give 1.1 * 1.1
	/// = 1.21 times the scale.
	/// </summary>
	private const float _feedScale = 1.1f;
	/// <summary>
	/// Range in seconds for a moving phase, drawn anew in SetAction_Moving.
	/// </summary>
	protected const float _minMoveTime = 2f;
	protected const float _maxMoveTime = 10f;
	/// <summary>
	/// Range in seconds between meows; a new interval is drawn after each meow.
	/// </summary>
	protected const float _meowTime_Min = 5f;
	protected const float _meowTime_Max = 15f;
	#endregion

	#region Variables
	#region headers
	[Header("Cat")]
	#endregion
	#region spatial
	[SerializeField]
	private LayerMask					_moveRayMask = default(LayerMask);
	/// <summary>
	/// Reused probe ray. CheckPlaneUnder continues from its current origin, direction and _rayDist,
	/// so these must still hold the downward probe when it is called.
	/// </summary>
	Ray									_moveRay;
	float								_rayDist;

	[SerializeField]
	private LayerMask					_stopRayMask = default(LayerMask);

	#region cache
	/// <summary>
	/// One-slot buffer so RaycastNonAlloc allocates nothing per frame; only element 0 is ever read.
	/// </summary>
	RaycastHit[]						_moveHits;
	Vector3								_curMovePosition;
	float								_curMoveDirection_Local = 0f;
	BoxCollider							_boxCollider;
	/// <summary>
	/// Scratch list of candidate actions, rebuilt each time an idle phase ends.
	/// </summary>
	List<Action>						_actions;
	#endregion
	#endregion

	#region meow
	[SerializeField]
	private float						_meowPitch;
	[SerializeField]
	private AudioSource					_meow_Audio = default(AudioSource);

	/// <summary>
	/// Progress from 0 to 1 toward the next meow, advanced by deltaTime / _meowTime.
	/// </summary>
	float								_meowT = 0f;
	float								_meowTime = 0f;
	#endregion

	#region event
	[SerializeField]
	private Transform					_growJoint_Transform = default(Transform);

	[Space(10f)]
	[SerializeField]
	private GameEventObject				_foodGameEventObject = default(GameEventObject);
	GameEvent							_foodGameEvent = null;
	#endregion
	#endregion

	#region Methods
	#region unity handlers
	void Start () {
		Init();
	}
	#endregion

	#region cache prefill
	/// <summary>
	/// Order matters: the food event exists before base.Init runs, and the hit buffer and action
	/// list are allocated before any update can use them.
	/// </summary>
	public override void Init() {
		// event
		_foodGameEvent = new GameEvent(_foodGameEventObject);

		base.Init();

		_moveHits = new RaycastHit[1];

		// meow
		_meowTime = Random.Range(_meowTime_Min, _meowTime_Max);

		_actions = new List<Action>(5);
	}
	#endregion

	#region events management
	/// <summary>
	/// Does nothing until Init has created the food event.
	/// </summary>
	protected override void ActivateGameEvents() {
		if(null != _foodGameEvent) {
			_foodGameEvent.Init(null, null, true);
			_foodGameEvent.Activate();
		}
	}

	protected override void DeactivateGameEvents() {
		if(null != _foodGameEvent) {
			_foodGameEvent.Deactivate();
		}
	}
	#endregion

	#region update pipeline
	/// <summary>
	/// The food and meow checks run first, so the base update sees any jump started this frame.
	/// </summary>
	protected override void OnUpdate() {
		// check event if food has been given to the cat
		CheckFoodEvent();
		OnMeow();

		base.OnUpdate();
	}
	#endregion

	#region seting behaviour states
	/// <summary>
	/// Wakes the cat by stopping sleep particles and opening its eyes, then picks a random duration
	/// and a random yaw between 0 and 360 degrees about its own up axis.
	/// </summary>
	protected override void SetAction_Moving() {
		// stop particles if sleeping
		if(_sleepParticleId >= 0) {
			ParticleManager.instance.StopParticles(ParticleManager.ParticleType.SLEEP, _sleepParticleId);
		}
		// -1 marks that no sleep particles are playing.
		_sleepParticleId = -1;
		OpenEyes();

		_curAction = Action.MOVING;
		_curActionTime = Random.Range(_minMoveTime, _maxMoveTime);

		_curMoveDirection_Local = Random.Range(0f, 360f);

		_transform.localRotation = Quaternion.AngleAxis(_curMoveDirection_Local, _transform.up) * _transform.localRotation;

		_curMovingPoseId = 0;
		SetPose(_movingPoseIds[_curMovingPoseId]);

		_isMoving = true;
	}
	#endregion

	#region OnAction's
	/// <summary>
	/// When idle time reaches 1, the next action is drawn uniformly from MOVING plus TURNING and
	/// SLEEPING where allowed; with both flags set, each has a 1-in-3 chance.
	/// </summary>
	protected override void OnAction_Idle() {
		UpdateIdlePose();

		_actionT += Time.deltaTime / _curActionTime;

		if(_actionT >= 1f) {
			_actionT = 0f;

			_actions.Clear();
			_actions.Add(Action.MOVING);
			if(IsTurning) {
				_actions.Add(Action.TURNING);
			}
			if(IsSleeping) {
				_actions.Add(Action.SLEEPING);
			}

			// The integer Random.Range excludes its maximum, so the index runs 0 to Count-1.
			int actionIndex = Random.Range(0, _actions.Count);

			switch(_actions[actionIndex]) {
				case Action.MOVING:
					SetAction_Moving();
					break;
				case Action.TURNING:
					SetAction_Turning();
					break;
				case Action.SLEEPING:
					SetAction_Sleeping();
					break;
			}
		}
	}

	/// <summary>
	/// Each frame a stop-mask hit turns the cat 180 degrees without moving it. A wall ahead moves
	/// it to the hit point and tilts it onto the wall. Otherwise a downward probe one step ahead
	/// finds the floor, and CheckPlaneUnder takes over when there is none.
	/// </summary>
	protected override void OnAction_Moving() {
		_actionT += Time.deltaTime / _curActionTime;

		if(_actionT >= 1f) {
			_actionT = 0f;
			SetAction_Idle();
			return;
		}

		_boxCollider = _collider as BoxCollider;

		// Step length this frame; speed 2 at 60 fps gives about 0.033.
		float moveSpeed = _moveSpeed * Time.deltaTime;
		_curMovePosition = _transform.position + _transform.forward * moveSpeed;
		// get forward movement directions rays
		_moveRay.origin = _transform.position + _transform.up * _boxCollider.center.y;
		_moveRay.direction = _transform.forward;
		// Forward probe from the collider's centre height, reaching half the box width plus the
		// step; width 0.4 and step 0.03 give 0.23.
		_rayDist = _boxCollider.size.x * 0.5f + moveSpeed;

		// check for stop ray
		if(Physics.RaycastNonAlloc(_moveRay, _moveHits, _rayDist, _stopRayMask) > 0) {
			_transform.localRotation = Quaternion.AngleAxis(180f, _transform.up) * _transform.localRotation;
		}
		else {
			// check for wall as next step
			if(Physics.RaycastNonAlloc(_moveRay, _moveHits, _rayDist, _moveRayMask) > 0) {
				_curMovePosition = _moveHits[0].point;
				// Tilts up onto the hit normal in two steps: the pitch about right, then the roll
				// about forward, each a signed angle to the normal projected on that axis's plane.
				// Positive angles under 0.00001 degrees are zeroed.
				float sloppedRight = Vector3.SignedAngle(_transform.up, Vector3.ProjectOnPlane(_moveHits[0].normal, _transform.right).normalized, _transform.right);
				if(sloppedRight > 0f && sloppedRight < 0.00001f) {
					sloppedRight = 0f;
				}
				_transform.localRotation = Quaternion.AngleAxis(sloppedRight, _transform.right) * _transform.localRotation;
				float sloppedForward = Vector3.SignedAngle(_transform.up, Vector3.ProjectOnPlane(_moveHits[0].normal, _transform.forward).normalized, _transform.forward);
				if(sloppedForward > 0f && sloppedForward < 0.00001f) {
					sloppedForward = 0f;
				}
				_transform.localRotation = Quaternion.AngleAxis(sloppedForward, _transform.forward) * _transform.localRotation;
			}
			else {
				// getting next movement plane
					// get downwards movement direction ray
				_moveRay.origin = _transform.position + _transform.up * _boxCollider.size.y * 0.5f + _transform.forward * moveSpeed;
				_moveRay.direction = -_transform.up;
				_rayDist = _boxCollider.size.y * 0.5f + _moveRayPlusDist;

				// check for next step
				if(Physics.RaycastNonAlloc(_moveRay, _moveHits, _rayDist, _moveRayMask) == 0) {
					// no planes under cat
					int steps = 3;
					CheckPlaneUnder(ref steps);
				}
				else {
					_curMovePosition = _moveHits[0].point;
					float sloppedRight = Vector3.SignedAngle(_transform.up, Vector3.ProjectOnPlane(_moveHits[0].normal, _transform.right).normalized, _transform.right);
					if(sloppedRight > 0f && sloppedRight < 0.00001f) {
						sloppedRight = 0f;
					}
					_transform.localRotation = Quaternion.AngleAxis(sloppedRight, _transform.right) * _transform.localRotation;
					float sloppedForward = Vector3.SignedAngle(_transform.up, Vector3.ProjectOnPlane(_moveHits[0].normal, _transform.forward).normalized, _transform.forward);
					if(sloppedForward > 0f && sloppedForward < 0.00001f) {
						sloppedForward = 0f;
					}
					_transform.localRotation = Quaternion.AngleAxis(sloppedForward, _transform.forward) * _transform.localRotation;
				}
			}

			// Either the surface hit point or, when no surface was found, the plain forward step.
			_transform.position = _curMovePosition;
		}
	}
	#endregion

	#region ending behaviour states
	/// <summary>
	/// After the base ending, the cat is locked again: hints and use are blocked and the hint is
	/// hidden.
	/// </summary>
	protected override void EndAction_Jumping() {
		base.EndAction_Jumping();
		// first use blocked: hints and using are blocked
		IsHintBlocked = true;
		IsUseBlocked = true;
		// hides hint
		OnHinted(false);
	}

	/// <summary>
	/// The timer keeps running while asleep but only plays when awake, so a cat that slept past its
	/// interval meows on its first waking frame.
	/// </summary>
	void OnMeow() {
		_meowT += Time.deltaTime / _meowTime;

		if(_curAction != Action.SLEEPING && _meowT >= 1f) {
			_meowT = 0f;
			_meowTime = Random.Range(_meowTime_Min, _meowTime_Max);

			_meow_Audio.Play();
		}
	}
	#endregion

	/// <summary>
	/// Pivots the cat 90 degrees about its right axis around a point half the box size.x behind its
	/// position, then casts from the tip of the previous ray toward the new position to find the
	/// face it now rests on. With no hit it recurses; steps 3 allows three turns, up to 270 degrees
	/// in total, before giving up.
	/// </summary>
	void CheckPlaneUnder(ref int steps) {
		_transform.RotateAround(_transform.position - _transform.forward * _boxCollider.size.x * 0.5f, _transform.right, 90f);

		// The tip of the previous ray lies just past the edge, so the new ray runs from there back
		// to the rotated position.
		_moveRay.origin = _moveRay.origin + _moveRay.direction * _rayDist;
		_moveRay.direction = (_transform.position - _moveRay.origin).normalized;

		_rayDist = Vector3.Distance(_moveRay.origin, _transform.position);
		// check for next step
		if(Physics.RaycastNonAlloc(_moveRay, _moveHits, _rayDist, _moveRayMask) > 0) {
			_curMovePosition = _moveHits[0].point;
			float sloppedRight = Vector3.SignedAngle(_transform.up, Vector3.ProjectOnPlane(_moveHits[0].normal, _transform.right).normalized, _transform.right);
			if(sloppedRight > 0f && sloppedRight < 0.00001f) {
				sloppedRight = 0f;
			}
			_transform.localRotation = Quaternion.AngleAxis(sloppedRight, _transform.right) * _transform.localRotation;
			float sloppedForward = Vector3.SignedAngle(_transform.up, Vector3.ProjectOnPlane(_moveHits[0].normal, _transform.forward).normalized, _transform.forward);
			if(sloppedForward > 0f && sloppedForward < 0.00001f) {
				sloppedForward = 0f;
			}
			_transform.localRotation = Quaternion.AngleAxis(sloppedForward, _transform.forward) * _transform.localRotation;
		}
		else {
			steps -= 1;
			if(steps > 0) {
				CheckPlaneUnder(ref steps);
			}
		}
	}

	/// <summary>
	/// Outside a jump, food that has happened starts one only within _attentionRadius times the
	/// body's y scale (radius 2 at scale 1.5 gives 3). During a jump, the jump ends once the event
	/// no longer reports having happened.
	/// </summary>
	void CheckFoodEvent() {
		if(_curAction != Action.JUMPING)	{
			// activate behaviour state
			// react on food only if it's close enough
			if(_foodGameEvent.HasHappened) {
				if(Vector3.Distance(GameHandler.instance.Player.GetPosition(), _transform.position) < _attentionRadius * _bodyJointT.localScale.y) {
					// first use unblocked: hints and using are unblocked
					IsUseBlocked = false;
					IsHintBlocked = false;
					SetAction_Jumping();
				}
			}
		}
		else {
			if(!_foodGameEvent.HasHappened) {
				EndAction_Jumping();
			}
		}
	}

	#region usage
	/// <summary>
	/// Counts the eaten product, destroys the held item, grows by _feedScale, then plays hearts
	/// sized to half the scaled collider height and a munch SFX with a random factor between 0.75
	/// and 1.5.
	/// </summary>
	void OnFeed() {
		InventoryManager.instance.AddCatEatenProduct();

		// destroy food it has eaten
		InventoryManager.instance.DestroyInHandItem();

		// grow up
		_growJoint_Transform.localScale *= _feedScale;

		// give it some purr particles
		ParticleManager.instance.PlayParticles(ParticleManager.ParticleType.CAT_HEARTS, _particlesPoint.position, _transform.forward, (_collider as BoxCollider).size.y * 0.5f * _bodyJointT.localScale.y);

		// munch SFX
		AudioManager.instance.PlaySFX(SFX.MUNCH, _transform.position, Random.Range(0.75f, 1.50f), 0f);
	}

	/// <summary>
	/// Divides out one feeding's growth, so feeding then a hit restores the scale, while a hit
	/// without feeding shrinks the cat below it.
	/// </summary>
	void OnPaperCupCollision() {
		// grow back down
		_growJoint_Transform.localScale /= _feedScale;

		SetAction_Idle();

		// give it some irritated particles
		ParticleManager.instance.PlayParticles(ParticleManager.ParticleType.CAT_IRRITATED, _particlesPoint.position, _transform.forward, (_collider as BoxCollider).size.y * 0.5f * _bodyJointT.localScale.y);

		// meow SFX
		_meow_Audio.Play();
	}
	#endregion
	#endregion

	#region contacts
	/// <summary>
	/// Use is unblocked only when CheckFoodEvent starts a jump, and EndAction_Jumping blocks it
	/// again.
	/// </summary>
	public override void Use(Transform joint) {
		if(!IsUseBlocked) {
			OnFeed();
		}
	}

	public override void OnHit(Rigidbody rbody) {
		if(rbody.CompareTag("PaperCup")) {
			OnPaperCupCollision();
		}
	}
	#endregion
}
