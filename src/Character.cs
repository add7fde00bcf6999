using System.Collections.Generic;
using UnityEngine;
using System;

/// <summary>
/// Implements the hint, use and hit interfaces, so it can be highlighted, talked to and struck by
/// thrown objects.
/// </summary>
public class Character : MonoBehaviour, IHintable, IUsable, IHittable
{
    /// <summary>
    /// States dispatched by CheckState. IDLE, MOVING, TURNING and SLEEPING are picked at random by
    /// the idle and sleep logic. TALKING and REACTING are entered through StartTalk and StartReact,
    /// JUMPING through CheckPostcardEvent, PATHWALKING through WalkPath and TIME_TURNING through
    /// LockEyesOnPoint.
    /// </summary>
    public enum Action
    {
        IDLE,
        MOVING,
        TURNING,
        SLEEPING,
        TALKING,
        REACTING,
        JUMPING,
        PATHWALKING,
        TIME_TURNING,
    }

    protected const float _attentionBoxHalfExtents = 0.5f;

    /// <summary>
    /// Used as a fraction, not a speed. CheckAttention lerps the forward vector 30% of the way to
    /// the target each frame, and jumping turns by 30% of the remaining signed angle each frame, so
    /// the turn slows as it closes in.
    /// </summary>
    protected const float _bodyTurnSpeed = 0.3f;

    /// <summary>
    /// A hop rises _jumpHeight times the _jumpCurve value and lasts _jumpTime seconds, so a curve
    /// peaking at 1 lifts the body joint 0.1 units twice a second.
    /// </summary>
    protected const float _jumpHeight = 0.1f;
    protected const float _jumpTime = 0.5f;

    /// <summary>
    /// _lookTime and _lookAngle are not read anywhere in this class.
    /// </summary>
    protected const float _lookTime = 0.5f;
    protected const float _lookAngle = 80.0f;

    /// <summary>
    /// At the end of each pupil pause, with 10% chance the pupils get a new random offset of up to
    /// ±_sideEyeRadius on each axis, reached over _sideEyeTime seconds; otherwise they return to
    /// centre.
    /// </summary>
    protected const float _sideEyeProb = 0.1f;
    protected const float _sideEyeRadius = 0.02f;
    protected const float _sideEyeTime = 0.4f;

    /// <summary>
    /// Bounds for the random pause between pupil moves, re-rolled after each move.
    /// </summary>
    protected const float _minSideEyePauseTime = 1f;
    protected const float _maxSideEyePauseTime = 3f;

    /// <summary>
    /// Value written to the blink shader properties while the eyes are shut; 0 means open.
    /// </summary>
    protected const float _blinkEyesOffset = 0.5f;

    /// <summary>
    /// Bounds for the random time an idle character keeps a default pose before UpdateIdlePose
    /// picks another.
    /// </summary>
    protected const float _minDefPoseTime = 3f;
    protected const float _maxDefPoseTime = 10f;

    /// <summary>
    /// Shader property names written into the per-renderer property blocks by UpdateEyes and
    /// OnHinted.
    /// </summary>
    protected const string _eyesOffsetName = "_EyesOffset";
    protected const string _pupilEyesOffsetName = "_PupilEyesOffset";
    protected const string _pupilsOffsetName = "_PupilsOffset";
    protected const string _highlightSwitchName = "_HighlightSwitch";

    /// <summary>
    /// A pose change shrinks the body joint by up to 2%, following _changePoseCurve over 0.4 s: a
    /// curve value of 1 gives scale 1 - 1 * 0.02 = 0.98.
    /// </summary>
    protected const float _changePoseTime = 0.4f;
    protected const float _changePoseDelta = 0.02f;

    protected const int _stencilDefLayerId = 2;
    protected const int _stencilHintLayerId = 100;

    /// <summary>
    /// Sleep duration is rolled between these bounds each time SLEEPING starts.
    /// </summary>
    protected const float _sleepTime_Min = 5.0f;
    protected const float _sleepTime_Max = 10.0f;

    /// <summary>
    /// Degrees per second for random turns. OnAction_Turning adds 30 * dt / angle to progress, so a
    /// 90° turn takes 3 s and a 10° turn about 0.33 s.
    /// </summary>
    protected const float _turnSpeed = 30f;
    /// <summary>
    /// Seconds used to face a dialog partner in TALKING and REACTING, and to turn back to the
    /// default look point after a talk.
    /// </summary>
    protected const float _dialogTurnTime = 0.3f;

    /// <summary>
    /// World-unit distance range for one random move; it is converted to a path fraction by
    /// dividing by the nav path length.
    /// </summary>
    protected const float _minMoveDistance = 3f;
    protected const float _maxMoveDistance = 15f;

    /// <summary>
    /// Sample count passed to NavPath.GetLength when converting move distances into path fractions.
    /// </summary>
    protected const int _navPathLengthPointsCount = 100;

    /// <summary>
    /// A reaction lasts five seconds before EndReactCallback fires.
    /// </summary>
    protected const float _reactingTime = 5.0f;

    public const float ReactDistance_Min = 4.0f;
    public const float ReactDistance_Max = 7.0f;

    /// <summary>
    /// Shared by every character and read without null checks, so both curves must be assigned
    /// before any character turns, talks, reacts or moves.
    /// </summary>
    public static AnimationCurve TurnCurve;
    public static AnimationCurve MoveCurve_Tilt;

    /// <summary>
    /// Each delegate is called with this character's _id. All of them except EndJumpingCallback are
    /// invoked without a null check, so they must be assigned before the matching event can happen.
    /// </summary>
    public Action<int> StartDialogCallback;
    public Action<int> PauseAmbientTalk_Callback;
    public Action<int> UnpauseAmbientTalk_Callback;
    public Action<int, GameEventTypes, bool> StartReactCallback;
    public Action<int, bool> EndReactCallback;
    public Action<int> EndJumpingCallback;

    /// <summary>
    /// Read by CheckHintable and Use, so a blocked character is neither highlighted nor able to
    /// start a dialog.
    /// </summary>
    public bool IsHintBlocked;
    public bool IsUseBlocked;

    /// <summary>
    /// Name and Pronouns only seed DataManager on the first Init for this id; CurrentName and
    /// CurrentPronouns read the stored values afterwards.
    /// </summary>
    public string Name;
    public string Pronouns;
    public int VoiceId;
    public string DialogsFilename;
    public Color NameColor;

    /// <summary>
    /// IS_TRAILER skips the area lookup, dialog and game event loading and the per-frame postcard
    /// check, and puts the character in area 0.
    /// </summary>
    [Space(10)]
    public bool IS_TRAILER;
    /// <summary>
    /// IsTurning enables random turns; TRIGGER_OUTRO clears it temporarily, and _wasTurning keeps
    /// the value seen at Init so it can be restored.
    /// </summary>
    public bool IsTurning;
    /// <summary>
    /// A traversing character is reparented under ObjectManager.CharacterContainer and follows area
    /// activation, pausing and position updates from ObjectManager.
    /// </summary>
    public bool IsTraversing;
    /// <summary>
    /// IsSleeping adds sleep to the idle choices; combined with IsIdling false, EndTalk sends the
    /// character straight back to sleep.
    /// </summary>
    public bool IsSleeping;
    /// <summary>
    /// IsAttentioning is read by EndTalk: when neither it nor the initial IsTurning is set, the
    /// character turns back to _defaultLookPoint after talking.
    /// </summary>
    public bool IsAttentioning;
    public bool IsAmbientTalkingUninterrupted;
    /// <summary>
    /// When set, a jumping character stays in place instead of turning toward the player.
    /// </summary>
    public bool IsQuestCompletedUninterrupted;

    /// <summary>
    /// IsNervous plays the nervous particles whenever idling starts and stops them when the idle
    /// period ends.
    /// </summary>
    [Space(10)]
    public bool IsNervous;

    /// <summary>
    /// Key for this character in DataManager, GameEventsManager and DialogManager tables, and the
    /// argument passed to every callback.
    /// </summary>
    [Space(10)]
    [SerializeField] protected int _id;

    /// <summary>
    /// CheckAttention scans these layers; with _attention_GO set, only that object (or the object
    /// owning the hit rigidbody) is followed.
    /// </summary>
    [Space(10)]
    [SerializeField] protected LayerMask _attentionLayer;
    [SerializeField] protected GameObject _attention_GO;
    [SerializeField] protected Transform _particlesPoint;

    /// <summary>
    /// _lookCurve is not read in this class; _changePoseCurve shapes the shrink in OnChangePose.
    /// </summary>
    [SerializeField] protected AnimationCurve _lookCurve;
    [SerializeField] protected AnimationCurve _changePoseCurve;

    /// <summary>
    /// Indices into _poses. Default poses are used by idle, sleep, jump and dialog end, and must be
    /// non-empty. Moving poses are cycled one per step while walking.
    /// </summary>
    [SerializeField] protected int[] _defaultPoseIds;
    [SerializeField] protected int[] _movingPoseIds;

    /// <summary>
    /// Overwritten by SetPose with the active pose's collider.
    /// </summary>
    [SerializeField] protected Collider _collider;

    /// <summary>
    /// Written into every pose renderer's property block by SetMainBlock during Init.
    /// </summary>
    [SerializeField] protected Color _glassColor;
    [SerializeField] protected Color _backColor;
    [SerializeField] protected Color _glitterColor;

    /// <summary>
    /// Each pose is its own GameObject (with optional shadow); SetPose keeps just the pose at
    /// _curPoseId active.
    /// </summary>
    [SerializeField] protected Pose[] _poses;

    /// <summary>
    /// The body joint is the child animated by emotions, walking tilt, hops and pose changes; the
    /// sign of its x scale is the facing direction along the path.
    /// </summary>
    [Space(10)]
    [SerializeField] protected Transform _bodyJointT;

    /// <summary>
    /// One clip is picked at random whenever a talk starts; an empty array plays nothing.
    /// </summary>
    [Space(10)]
    [SerializeField] protected SFX[] _talkSFX;

    /// <summary>
    /// _isFrontalMoving tilts around the local x axis instead of z while walking. A null
    /// _navigation disables random moves, and _moveTiltTime is the duration of one step cycle.
    /// </summary>
    [Header("Navigation")]
    [SerializeField] protected bool _isFrontalMoving;
    [SerializeField] protected NavPath _navigation;
    [SerializeField] protected float _moveSpeed;
    [SerializeField] protected float _moveTiltTime;
    [SerializeField] protected float _moveTiltAngle;
    [SerializeField] protected Transform[] _spawnPoints;

    /// <summary>
    /// Optional; played at each step and each hop when assigned.
    /// </summary>
    [SerializeField] protected AudioSource _step_Audio;

    /// <summary>
    /// Reactionary events call back into OnReactionaryGameEvent; dialog events are only polled for
    /// HasHappened by SetDialog.
    /// </summary>
    [Header("Game Events")]
    [SerializeField] protected GameEventObject[] _reactionaryGameEventObjects;
    [SerializeField] protected GameEventObject[] _dialogGameEventObjects;
    [SerializeField] protected GameEventsManager.DialogGivenItem[] _dialogGivenItems;

    /// <summary>
    /// With consecutive quests, CurrentQuestIds[_id] walks through them one at a time; otherwise
    /// all quests are activated together and any happened one can be turned in.
    /// </summary>
    [Space(10)]
    [SerializeField] protected bool IsQuestConsecutive;
    [SerializeField] protected QuestGameEventObject[] _questObjects;
    /// <summary>
    /// Event raised when the postcard dialog starts, unless set to NONE.
    /// </summary>
    [SerializeField] protected GameEventTypes _givePostcardEventType;
    [SerializeField] protected bool _givePostcardEventState;

    [Space(10)]
    [SerializeField] protected AnimationCurve _jumpCurve;

    /// <summary>
    /// True between StartTalk and EndTalk/EndDialog; blocks the postcard jump.
    /// </summary>
    private bool _isInDialog;

    protected GameObject _gameObject;
    protected Transform _transform;

    /// <summary>
    /// OverlapSphereNonAlloc fills this buffer, so CheckAttention sees at most 10 colliders per
    /// frame.
    /// </summary>
    protected Collider[] _attentionCols;
    protected RaycastHit[] _attentionHits;

    protected Vector3 _defLookDir;
    protected float _angleDelta;

    protected Vector3 _eyesDir;
    protected Vector3 _nextLookDir;

    protected Vector3 _rotation;

    private Vector2[] _curMouthOffset;
    protected float _curBlinkTime;
    private Vector2[] _curBlinkOffset;

    protected string[] _curText;

    /// <summary>
    /// _mouthCtine, _eyesCtine and _pupilsCtine are not assigned in this class.
    /// </summary>
    protected Coroutine _mouthCtine;
    protected Coroutine _eyesCtine;
    protected Coroutine _pupilsCtine;

    protected bool _isLookLocked;
    protected Vector3 _lockLookDir;
    protected Vector3 _lookStartDir;
    protected float _curLockLookTime;
    protected int _agTextId;
    protected float _carT;

    /// <summary>
    /// One block is reused for every pose renderer; each write first reads the renderer's current
    /// block so properties set elsewhere are kept.
    /// </summary>
    protected MaterialPropertyBlock _mainBlock;
    protected MaterialPropertyBlock _pupilsBlock;

    /// <summary>
    /// Index of the active entry in _poses; blink and pupil timing come from this pose.
    /// </summary>
    protected int _curPoseId;

    /// <summary>
    /// Blinking runs two phases: _blinkT counts the open wait, _blinkBlinkT the time the lids stay
    /// shut.
    /// </summary>
    protected float _blinkT;
    protected float _blinkBlinkT;
    /// <summary>
    /// Pupil moves likewise alternate between _sideEyePauseT (waiting) and _sideEyeT (sliding to a
    /// new offset).
    /// </summary>
    protected float _sideEyeT;
    protected float _sideEyePauseT;
    protected float _defPoseT;
    protected float _changePoseT;
    protected float _curSideEyePauseTime;
    protected float _curDefPoseTime;
    /// <summary>
    /// _pupilOffset is the target, _lastPupilOffset the start of the current slide and
    /// _curPupilOffset the value written to the shader; z and w stay 1 from Init.
    /// </summary>
    protected Vector4 _pupilOffset;
    protected Vector4 _lastPupilOffset;
    protected Vector4 _curPupilOffset;
    protected float _curEyesOffset;

    protected Vector3 _idlePos;
    /// <summary>
    /// Scratch vector reused for body-joint scale so no temporary is allocated each frame.
    /// </summary>
    protected Vector3 _tempPos;
    protected Vector3 _tempScale;
    protected Vector3 _tempAngles;

    protected Transform _initialParent;

    /// <summary>
    /// Update runs OnUpdate only while active and not paused.
    /// </summary>
    protected bool _isActive;
    protected bool _isPaused;

    /// <summary>
    /// _isChangingPose drives OnChangePose; emotions take precedence over it in OnUpdate.
    /// </summary>
    protected bool _isChangingPose;
    protected bool _isInAmbientTalk;
    /// <summary>
    /// Set by this character's OnHit and consumed by OnReactionaryGameEvent, so a global
    /// HIT_BY_ITEM event makes only the character actually hit react.
    /// </summary>
    protected bool _isHitByPlayer;

    /// <summary>
    /// _curActionTime is the duration in seconds of the current idle, sleep, path walk or timed
    /// turn.
    /// </summary>
    protected Action _curAction;
    protected float _curActionTime;

    /// <summary>
    /// Shared by TURNING, TIME_TURNING, TALKING and REACTING: the angle is a signed yaw in degrees,
    /// the direction is ±1, and _initialTurnAngle is the starting Euler y used by talking and
    /// reacting.
    /// </summary>
    protected float _curTurnAngle;
    protected float _curTurnDirection;
    protected float _initialTurnAngle;

    /// <summary>
    /// _curMovePercent is the position along _navigation as a 0–1 fraction. _curMoveDirection is ±1
    /// and also sets the sign of the body joint's x scale.
    /// </summary>
    protected float _curMoveDistance;
    protected float _curMoveDirection = 1f;
    protected float _initialMovePercent;
    protected float _curMovePercent;

    protected Vector3 _initialForward;
    protected Vector3 _initialUp;
    protected Quaternion _initialRotation;
    protected Vector3 _dialogTurnForward;

    /// <summary>
    /// Point two units ahead at Init, set only for non-turning characters; EndTalk turns them back
    /// to it.
    /// </summary>
    protected Vector3 _defaultLookPoint;

    /// <summary>
    /// _reactT times the whole reaction, and _jumpT the current hop within a jump.
    /// </summary>
    protected float _actionT;
    protected float _reactT;
    protected float _jumpT;

    /// <summary>
    /// Particle handles from ParticleManager; -1 means nothing is playing.
    /// </summary>
    protected int _sleepParticleId = -1;
    protected int _attentionParticleId = -1;
    protected int _nervousParticleId = -1;

    /// <summary>
    /// Index into _dialogGameEvents chosen by SetDialog and consumed by GiveEventDialogItem.
    /// </summary>
    protected int _curDialogEventId = -1;

    /// <summary>
    /// _isMoving keeps OnMove stepping; _moveT is progress through one step cycle.
    /// </summary>
    protected bool _isMoving;
    protected float _moveT;

    protected int _curMovingPoseId;

    /// <summary>
    /// _lastPos starts at float.MaxValue so the first OnUpdateObject call always computes the area.
    /// </summary>
    protected int _areaId;
    protected int _lastAreaId;
    protected Vector3 _lastPos;

    protected Rigidbody _rigidbody;

    protected GameEvent[] _reactionaryGameEvents;
    protected GameEvent[] _dialogGameEvents;

    protected bool _isEyesClosed;

    /// <summary>
    /// Copy of IsTurning taken at Init, used to restore it after the outro and to decide how
    /// EndTalk returns to idle.
    /// </summary>
    protected bool _wasTurning;

    /// <summary>
    /// During TALKING a value of -1 or above makes the character turn to its partner; -2 or below
    /// makes it follow CheckAttention instead.
    /// </summary>
    protected int _talking_LookAtId;

    /// <summary>
    /// Cleared while jumping so the pupil and blink timers freeze.
    /// </summary>
    protected bool _isUpdatingEyes = true;

    /// <summary>
    /// Ensures the mid-step sound plays once per step cycle.
    /// </summary>
    protected bool _isStepped;

    /// <summary>
    /// Event type whose item GiveDialogItem will hand out; NONE when nothing is pending.
    /// </summary>
    private GameEventTypes _giveItemDialogGameEventType = GameEventTypes.NONE;

    /// <summary>
    /// Relative weights for the next action after idling; each weight becomes that many entries in
    /// _action_Probs.
    /// </summary>
    [Header("States Probabilities")]
    [SerializeField] protected int _idle_Prob = 5;
    [SerializeField] protected int _move_Prob = 5;
    [SerializeField] protected int _sleep_Prob = 1;
    [SerializeField] protected int _turn_Prob = 5;

    [SerializeField] protected string _hintText = "Talk";

    /// <summary>
    /// Idle duration is rolled between these bounds each time idling starts.
    /// </summary>
    [Space(10)]
    [SerializeField] protected float _minIdleTime = 3f;
    [SerializeField] protected float _maxIdleTime = 10f;

    /// <summary>
    /// Radius for the attention scan, the postcard jump trigger and keeping a jump going.
    /// </summary>
    [SerializeField] protected float _attentionRadius = 2f;

    [Space(10)]
    [SerializeField] protected float _highlightDistance = 0.01f;
    [SerializeField] protected float _highlightWidth = 0.01f;

    /// <summary>
    /// Reused list for the weighted random pick in OnAction_Idle.
    /// </summary>
    protected List<Action> _action_Probs;

    /// <summary>
    /// Read from DataManager, so a name or pronouns changed through SetName or SetPronouns show
    /// here.
    /// </summary>
    public string CurrentName { get { return GetCurrentName(); } }
    public string CurrentPronouns { get { return GetCurrentPronouns(); } }
    public int Id { get { return _id; } }
    public bool IsInAmbientTalk { get { return _isInAmbientTalk; } }

    /// <summary>
    /// _emotionT is elapsed seconds, not a 0–1 fraction; _curEmoTypeId doubles as a ParticleManager
    /// particle type.
    /// </summary>
    protected float _emotionT;
    protected bool _isEmotioning;
    protected EmotionManager.Emotion _curEmotion;
    protected int _curEmoTypeId = -1;
    protected int _curEmoParticlesId = -1;

    public float DialogBubbleAngle = -90f;

    /// <summary>
    /// IsUpdatingStates pauses the state machine while eyes, emotions and steps still update.
    /// IsIdling false makes sleep fall back to more sleep.
    /// </summary>
    [Space(10)]
    public bool IsUpdatingStates = true;
    public bool IsIdling = true;

    #region Monobehaviour Functions
    /// <summary>
    /// Editor gizmos marking each spawn point in the character's name colour.
    /// </summary>
    protected void OnDrawGizmos()
    {
        if (_spawnPoints == null)
        {
            return;
        }

        Gizmos.color = NameColor;

        for (int i = 0; i < _spawnPoints.Length; i++)
        {
            Gizmos.DrawSphere(_spawnPoints[i].position, 0.1f);
        }
    }

    /// <summary>
    /// Poses are destroyed only when _gameObject is set, which happens in Init.
    /// </summary>
    protected void OnDestroy()
    {
        StopParticles();

        if (_gameObject != null)
        {
            for (int i = 0; i < _poses.Length; i++)
            {
                _poses[i].Destroy();
            }
        }
    }

    void Update()
    {
        if (_isActive && !_isPaused)
        {
            OnUpdate();
        }
    }
    #endregion

    #region Initialize Functions
    /// <summary>
    /// Sets up state and registrations and marks the character active; call once before use and
    /// pair with RemoveAllListeners for traversing characters.
    /// </summary>
    public virtual void Init()
    {
        _gameObject = gameObject;
        _transform = transform;

        _rigidbody = GetComponent<Rigidbody>();

        _idlePos = _transform.position;
        _initialParent = _transform.parent;

        // Init Player Data
        if (!DataManager.PlaySession.CharacterDataIds.ContainsKey(_id))
        {
            // Registers name and pronouns only the first time this id is seen, so saved renames
            // survive later Inits.
            DataManager.SetCharacterData(_id, Name, Pronouns);
        }

        _attentionCols = new Collider[10];
        _attentionHits = new RaycastHit[1];

        _mainBlock = new MaterialPropertyBlock();

        _pupilOffset = new Vector4(0, 0, 1, 1);

        // Per-pose arrays sized to each pose mesh's vertex count.
        _lightColors = new Color[_poses.Length][];

        // Capacity is the sum of all weights, the most entries OnAction_Idle can add.
        _action_Probs = new List<Action>(_sleep_Prob + _idle_Prob + _move_Prob + _turn_Prob);

        // If several poses start active, the last one becomes _curPoseId.
        for (int i = 0; i < _poses.Length; i++)
        {
            if (_poses[i].GameObject.activeSelf)
            {
                _curPoseId = i;
            }

            _poses[i].InitialScale = _poses[i].Transform.localScale;
            // MeshFilter.mesh gives this filter its own mesh instance.
            _poses[i].Mesh = _poses[i].MeshFilter.mesh;

            _lightColors[i] = new Color[_poses[i].Mesh.vertices.Length];
        }

        if (_spawnPoints != null && _spawnPoints.Length > 0)
        {
            // Picks one spawn point uniformly; Random.Range with int bounds excludes the upper
            // bound.
            _transform.position = _spawnPoints[UnityEngine.Random.Range(0, _spawnPoints.Length)].position;
        }

        _curDefPoseTime = UnityEngine.Random.Range(_minDefPoseTime, _maxDefPoseTime);

        _defLookDir = _transform.forward;

        _agTextId = 0;

        SetMainBlock();

        _curAction = Action.IDLE;
        // The first idle period is rolled here, so characters do not all change state together.
        _curActionTime = UnityEngine.Random.Range(_minIdleTime, _maxIdleTime);

        if (IS_TRAILER)
        {
            _areaId = 0;
        }
        else
        {
            _areaId = ObjectManager.GetAreaId(_transform.position);
        }

        _lastAreaId = _areaId;
        // Forces the next OnUpdateObject to compute the area.
        _lastPos = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);

        if (IsTraversing)
        {
            _transform.parent = ObjectManager.CharacterContainer;

            ObjectManager.AddObjectUpdateListener(OnUpdateObject);
            ObjectManager.AddObjectListener(OnActivate, OnDeactivate, OnGamePaused, OnGameUnpaused);
        }

        if (!IsTurning)
        {
            _defaultLookPoint = _transform.position + _transform.forward * 2f;
        }

        _wasTurning = IsTurning;

        if (!IS_TRAILER)
        {
            // Load Dialogs
            if (!string.IsNullOrEmpty(DialogsFilename) && !DialogManager.CheckCharacterLoaded(_id))
            {
                // Dialogs and game events load once per id, however many times Init runs.
                LoadDialogs();
            }

            // Load Game Events
            if (!GameEventsManager.CheckCharacterLoaded(_id))
            {
                LoadGameEvents();
            }

            // Runs on every Init, creating fresh GameEvent wrappers even when loading was skipped.
            ActivateGameEvents();
        }

        _isActive = true;
    }

    /// <summary>
    /// Hands the quest objects and dialog-given items to GameEventsManager under this id.
    /// </summary>
    protected virtual void LoadGameEvents()
    {
        GameEventsManager.LoadCharacterQuestGameEvents(_id, _questObjects);
        GameEventsManager.LoadCharacterDialogGivenItems(_id, _dialogGivenItems);
    }

    /// <summary>
    /// Wraps each configured event object in a GameEvent. Reactionary ones get the start/end
    /// callbacks; dialog ones get none and are only polled by SetDialog.
    /// </summary>
    protected virtual void ActivateGameEvents()
    {
        _reactionaryGameEvents = new GameEvent[_reactionaryGameEventObjects.Length];

        for (int i = 0; i < _reactionaryGameEventObjects.Length; i++)
        {
            _reactionaryGameEvents[i] = new GameEvent(_reactionaryGameEventObjects[i]);
        }

        _dialogGameEvents = new GameEvent[_dialogGameEventObjects.Length];

        for (int i = 0; i < _dialogGameEventObjects.Length; i++)
        {
            _dialogGameEvents[i] = new GameEvent(_dialogGameEventObjects[i]);
        }

        for (int i = 0; i < _reactionaryGameEvents.Length; i++)
        {
            _reactionaryGameEvents[i].Init(OnReactionaryGameEvent, OnEndReactionaryGameEvent, false);
            _reactionaryGameEvents[i].Activate();
        }

        for (int i = 0; i < _dialogGameEvents.Length; i++)
        {
            _dialogGameEvents[i].Init(null, null, true);
            _dialogGameEvents[i].Activate();
        }
    }

    /// <summary>
    /// Returns early when ActivateGameEvents has not run, so it is harmless before Init.
    /// </summary>
    protected virtual void DeactivateGameEvents()
    {
        if (_reactionaryGameEvents == null)
        {
            return;
        }

        if (_dialogGameEvents == null)
        {
            return;
        }

        for (int i = 0; i < _reactionaryGameEvents.Length; i++)
        {
            _reactionaryGameEvents[i].Deactivate();
        }

        for (int i = 0; i < _dialogGameEvents.Length; i++)
        {
            _dialogGameEvents[i].Deactivate();
        }
    }
    #endregion

    #region Dialog Functions
    void LoadDialogs()
    {
        DialogManager.LoadDialogs(_id, DialogsFilename);
    }
    #endregion

    #region Game Events Functions
    /// <summary>
    /// Decides whether a raised reactionary event should make this character react. Hit events need
    /// _isHitByPlayer, the bloom event always reacts, and the outro reconfigures attention instead
    /// of reacting. Other events react unless a jump is in progress, in which case only when the
    /// player is within _attentionRadius.
    /// </summary>
    void OnReactionaryGameEvent(GameEventTypes gameEventType, bool isDialog)
    {
        if (gameEventType == GameEventTypes.HIT_BY_ITEM || gameEventType == GameEventTypes.QUEST_SNOWBALL_HIT_ARTIST)
        {
            // The flag is cleared here, so one hit produces one reaction.
            if (_isHitByPlayer)
            {
                _isHitByPlayer = false;

                StartReactCallback(_id, gameEventType, isDialog);
            }

            return;
        }
        else if (gameEventType == GameEventTypes.QUEST_BLOOM_GROW_FLOWER)
        {
            StartReactCallback(_id, gameEventType, isDialog);

            return;
        }
        else if (gameEventType == GameEventTypes.TRIGGER_OUTRO)
        {
            // For the outro the character stops its current action, stops random turning and
            // watches only the player object on the "Player" layer.
            SetAction_Idle();

            if (_wasTurning)
            {
                IsTurning = false;
            }

            _attentionLayer = 1 << LayerMask.NameToLayer("Player");
            _attention_GO = GameHandler.instance.Player.GameObject;

            return;
        }

        if (_curAction != Action.JUMPING)
        {
            StartReactCallback(_id, gameEventType, isDialog);
        }
        else
        {
            Vector3 playerPos = GameHandler.instance.Player.GetPosition();

            if (Vector3.Distance(playerPos, _transform.position) <= _attentionRadius)
            {
                StartReactCallback(_id, gameEventType, isDialog);
            }
        }
    }

    /// <summary>
    /// Only TRIGGER_OUTRO is undone: turning is restored from _wasTurning and attention gets a mask
    /// with no layers and no target.
    /// </summary>
    void OnEndReactionaryGameEvent(GameEventTypes gameEventType)
    {
        if (gameEventType == GameEventTypes.TRIGGER_OUTRO)
        {
            if (_wasTurning)
            {
                IsTurning = true;
            }
            _attentionLayer = LayerMask.GetMask();
            _attention_GO = null;

            return;
        }
    }
    #endregion

    #region Pause Functions
    void OnGamePaused()
    {
        OnPause(true);
    }

    void OnGameUnpaused()
    {
        OnPause(false);
    }

    /// <summary>
    /// Also called by the paused/unpaused listeners registered for traversing characters.
    /// </summary>
    public void OnPause(bool state)
    {
        _isPaused = state;
    }
    #endregion

    #region Object Manager Functions
    /// <summary>
    /// Each listener gets an area id; only the character in that area turns on or off.
    /// </summary>
    protected virtual void OnActivate(int areaId)
    {
        if (_areaId == areaId)
        {
            _isActive = true;

            _gameObject.SetActive(true);
        }
    }

    protected virtual void OnDeactivate(int areaId)
    {
        if (_areaId == areaId)
        {
            _isActive = false;

            _gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Area is recomputed only after the character moves. A negative id from GetAreaId keeps the
    /// previous area, so leaving every known area does not detach it.
    /// </summary>
    protected void OnUpdateObject()
    {
        if (_isActive && _transform.position != _lastPos)
        {
            int temp_areaId = ObjectManager.GetAreaId(_transform.position);

            if (temp_areaId >= 0)
            {
                _areaId = temp_areaId;
            }

            if (_areaId != _lastAreaId)
            {
                print("Object moved to new scene: " + _areaId);
            }

            _lastPos = _transform.position;
        }
    }
    #endregion

    #region Activate/Deactivate Functions
    public void Activate()
    {
        _gameObject.SetActive(true);

        _isActive = true;
    }

    /// <summary>
    /// Stops coroutines before hiding the object.
    /// </summary>
    public void Deactivate()
    {
        StopAllCoroutines();

        _gameObject.SetActive(false);

        _isActive = false;
    }
    #endregion

    #region Main Block Functions
    /// <summary>
    /// Writes the three material colours into each pose renderer, preserving other block properties
    /// by reading first.
    /// </summary>
    protected void SetMainBlock()
    {
        for (int i = 0; i < _poses.Length; i++)
        {
            _poses[i].Renderer.GetPropertyBlock(_mainBlock);

            _mainBlock.SetColor("_ColorGlass", _glassColor);
            _mainBlock.SetColor("_ColorBack", _backColor);
            _mainBlock.SetColor("_ColorGlitter", _glitterColor);

            _poses[i].Renderer.SetPropertyBlock(_mainBlock);
        }
    }
    #endregion

    #region Update Functions
    /// <summary>
    /// Order matters: eyes first, then the quest jump check (which may switch action), then the
    /// state handler. An active emotion suppresses the pose-change scale because both write the
    /// body joint's scale.
    /// </summary>
    protected virtual void OnUpdate()
    {
        if (_isUpdatingEyes)
        {
            UpdateEyes();
        }

        // Indexing QuestGameEvents by _id requires LoadGameEvents to have run, which non-trailer
        // Init guarantees.
        if (!IS_TRAILER && GameEventsManager.QuestGameEvents[_id].Length > 0)
        {
            CheckPostcardEvent();
        }

        if (IsUpdatingStates)
        {
            CheckState();
        }

        if (_isEmotioning)
        {
            OnEmotion();
        }
        else if (_isChangingPose)
        {
            OnChangePose();
        }

        if (_isMoving)
        {
            OnMove();
        }
    }

    /// <summary>
    /// Starts a jump when a quest is ready to turn in and the player comes close, pausing ambient
    /// talk; a running jump ends once no quest is ready anymore.
    /// </summary>
    void CheckPostcardEvent()
    {
        if (_curAction != Action.JUMPING)
        {
            // Every condition must hold: not in a dialog or reaction, quests remaining, no
            // postcard received yet, a quest ready per CheckQuestStatus, and the player within
            // _attentionRadius.
            if (!_isInDialog && _curAction != Action.REACTING &&
                GameEventsManager.QuestGameEvents[_id].Length > 0 &&
                GameEventsManager.CurrentQuestIds[_id] < GameEventsManager.QuestGameEvents[_id].Length &&

                !DataManager.CheckIfPostcardReceived_Current(_id) &&
                CheckQuestStatus() &&
                Vector3.Distance(GameHandler.instance.Player.GetPosition(), _transform.position) < _attentionRadius)
            {
                if (_isInAmbientTalk)
                {
                    PauseAmbientTalk_Callback(_id);
                }

                SetAction_Jumping();
            }
        }
        else
        {
            // Leaving the radius is handled inside OnAction_Jumping; this branch covers the quest
            // being turned in or deactivated.
            if (!CheckQuestStatus())
            {
                UnpauseAmbientTalk_Callback(_id);

                EndAction_Jumping();
            }
        }
    }

    /// <summary>
    /// A quest is ready to turn in when it has happened, is activated and is not completed.
    /// Consecutive quests check only the current index, which callers keep below the array length;
    /// otherwise any quest qualifies.
    /// </summary>
    protected virtual bool CheckQuestStatus()
    {
        if (IsQuestConsecutive)
        {
            return GameEventsManager.QuestGameEvents[_id][GameEventsManager.CurrentQuestIds[_id]].HasHappened &&
                    !GameEventsManager.QuestGameEvents[_id][GameEventsManager.CurrentQuestIds[_id]].IsCompleted &&
                    GameEventsManager.QuestGameEvents[_id][GameEventsManager.CurrentQuestIds[_id]].IsActivated;
        }
        else
        {
            for (int i = 0; i < GameEventsManager.QuestGameEvents[_id].Length; i++)
            {
                if (GameEventsManager.QuestGameEvents[_id][i].HasHappened &&
                    !GameEventsManager.QuestGameEvents[_id][i].IsCompleted &&
                    GameEventsManager.QuestGameEvents[_id][i].IsActivated)
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Returns true for an empty quest list, since no entry fails the check.
    /// </summary>
    protected bool CheckAllCompletedQuests()
    {
        for (int i = 0; i < GameEventsManager.QuestGameEvents[_id].Length; i++)
        {
            if (!GameEventsManager.QuestGameEvents[_id][i].IsCompleted)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Same readiness test as CheckQuestStatus, returning the first ready index or -1.
    /// </summary>
    protected int GetHappenedQuestEventId()
    {
        for (int i = 0; i < GameEventsManager.QuestGameEvents[_id].Length; i++)
        {
            if (GameEventsManager.QuestGameEvents[_id][i].HasHappened &&
                !GameEventsManager.QuestGameEvents[_id][i].IsCompleted &&
                GameEventsManager.QuestGameEvents[_id][i].IsActivated)
            {
                return i;
            }
        }

        return -1;
    }

    /// <summary>
    /// Calls the handler for the current action; idling also runs the attention scan.
    /// </summary>
    void CheckState()
    {
        switch (_curAction)
        {
            case Action.IDLE:
                {
                    OnAction_Idle();

                    CheckAttention();

                    break;
                }
            case Action.MOVING:
                {
                    OnAction_Moving();

                    break;
                }
            case Action.SLEEPING:
                {
                    OnAction_Sleeping();

                    break;
                }
            case Action.TURNING:
                {
                    OnAction_Turning();

                    break;
                }
            case Action.TALKING:
                {
                    // Talking to a partner below -1 tracks nearby attention targets instead of
                    // animating a turn.
                    if (_talking_LookAtId > -2)
                    {
                        OnAction_Talking();
                    }
                    else
                    {
                        CheckAttention();
                    }

                    break;
                }
            case Action.REACTING:
                {
                    OnAction_Reacting();

                    break;
                }
            case Action.JUMPING:
                {
                    OnAction_Jumping();

                    break;
                }
            case Action.PATHWALKING:
                {
                    OnAction_Pathwalking();

                    break;
                }
            case Action.TIME_TURNING:
                {
                    OnAction_TimeTurning();

                    break;
                }
        }
    }
    #endregion

    #region Action Functions
    /// <summary>
    /// Starts a random walk of 3–15 units along _navigation in a random direction from the current
    /// path position. The body joint's x scale is flipped to face the walk direction and OnMove
    /// starts cycling the moving poses.
    /// </summary>
    protected virtual void SetAction_Moving()
    {
        StopEmotion();
        StopParticles();

        OpenEyes();

        _curAction = Action.MOVING;

        _initialMovePercent = _curMovePercent;

        _curMoveDistance = UnityEngine.Random.Range(_minMoveDistance, _maxMoveDistance);
        _curMoveDirection = UnityEngine.Random.Range(0, 2) == 1 ? 1 : -1;

        _tempScale = Vector3.one;
        _tempScale.x *= _curMoveDirection;
        _bodyJointT.localScale = _tempScale;

        _curMovingPoseId = 0;

        SetPose(_movingPoseIds[_curMovingPoseId]);

        _isMoving = true;
    }

    /// <summary>
    /// Returns to idle: clears emotion and particles, restarts nervous particles when set, opens
    /// the eyes and picks a random default pose and duration.
    /// </summary>
    protected virtual void SetAction_Idle()
    {
        StopEmotion();
        StopParticles();

        if (IsNervous)
        {
            _nervousParticleId = ParticleManager.instance.PlayParticles(ParticleManager.ParticleType.DIALOG_NERVOUS, _particlesPoint.position, _particlesPoint.forward);
        }

        OpenEyes();

        _curAction = Action.IDLE;

        _curActionTime = UnityEngine.Random.Range(_minIdleTime, _maxIdleTime);

        int pId = _defaultPoseIds[UnityEngine.Random.Range(0, _defaultPoseIds.Length)];
        // Animates the swap only when the pose actually changes.
        SetPose(pId, _curPoseId != pId);
    }

    /// <summary>
    /// Unlike the other setters, sleeping keeps any running emotion; closing the eyes freezes blink
    /// and pupil updates.
    /// </summary>
    protected virtual void SetAction_Sleeping()
    {
        _curAction = Action.SLEEPING;

        _curActionTime = UnityEngine.Random.Range(_sleepTime_Min, _sleepTime_Max);

        int pId = _defaultPoseIds[UnityEngine.Random.Range(0, _defaultPoseIds.Length)];
        SetPose(pId, _curPoseId != pId);

        _sleepParticleId = ParticleManager.instance.PlayParticles(ParticleManager.ParticleType.SLEEP, _particlesPoint.position, _particlesPoint.forward);

        CloseEyes();
    }

    /// <summary>
    /// Rolls an angle of 10–180° and a direction, and saves the starting rotation so every frame
    /// rotates from it rather than accumulating.
    /// </summary>
    protected virtual void SetAction_Turning()
    {
        StopEmotion();
        StopParticles();

        OpenEyes();

        _curAction = Action.TURNING;

        _curTurnAngle = UnityEngine.Random.Range(10f, 180f);
        _curTurnDirection = UnityEngine.Random.Range(0, 2) == 1 ? 1 : -1;

        _initialForward = _transform.forward;
        _initialUp = _transform.up;
        _initialRotation = _transform.localRotation;
    }

    /// <summary>
    /// Starts hopping to draw attention. Pupils are centred and eye updates locked so the eyes stay
    /// still during the hops.
    /// </summary>
    protected virtual void SetAction_Jumping()
    {
        StopEmotion();
        StopParticles();

        _attentionParticleId = ParticleManager.instance.PlayParticles(ParticleManager.ParticleType.ATTENTION, _particlesPoint.position, _particlesPoint.forward);

        OpenEyes();

        SetDefaultPupilOffset();

        LockUpdatingEyes(true);

        _curAction = Action.JUMPING;

        _actionT = 0f;
        _jumpT = 0f;

        SetPose(_defaultPoseIds[UnityEngine.Random.Range(0, _defaultPoseIds.Length)]);

        // Called directly once so the centred pupils reach the shader even though eye updates are
        // now locked.
        UpdateEyes();
    }
    #endregion

    #region OnAction Functions
    /// <summary>
    /// Counts down the idle period, then makes a weighted random choice of the next action. With a
    /// nav path, IsTurning and IsSleeping set and default weights 5/5/1/5, the list holds 16
    /// entries, so moving and turning each have 5/16 chance and sleeping 1/16.
    /// </summary>
    protected virtual void OnAction_Idle()
    {
        UpdateIdlePose();

        _actionT += Time.deltaTime / _curActionTime;

        if (_actionT >= 1f)
        {
            _actionT = 0f;

            if (IsNervous)
            {
                if (_nervousParticleId >= 0)
                {
                    ParticleManager.instance.StopParticles(ParticleManager.ParticleType.DIALOG_NERVOUS, _nervousParticleId);
                }

                _nervousParticleId = -1;
            }

            _action_Probs.Clear();

            // Moving is offered only with a nav path, turning only with IsTurning, sleeping only
            // with IsSleeping.
            if (_navigation != null)
            {
                for (int i = 0; i < _move_Prob; i++)
                {
                    _action_Probs.Add(Action.MOVING);
                }
            }

            if (IsTurning)
            {
                for (int i = 0; i < _turn_Prob; i++)
                {
                    _action_Probs.Add(Action.TURNING);
                }
            }

            if (IsSleeping)
            {
                for (int i = 0; i < _sleep_Prob; i++)
                {
                    _action_Probs.Add(Action.SLEEPING);
                }
            }

            // Idle entries are always added, so the list is non-empty while _idle_Prob is
            // positive.
            for (int i = 0; i < _idle_Prob; i++)
            {
                _action_Probs.Add(Action.IDLE);
            }

            int rand = UnityEngine.Random.Range(0, _action_Probs.Count);

            switch (_action_Probs[rand])
            {
                case Action.IDLE:
                    SetAction_Idle();
                    break;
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
    /// After sleeping, a character with a nav path walks half the time, otherwise turns or idles;
    /// without a path it turns or idles at even odds when turning is allowed, idles when IsIdling,
    /// and otherwise sleeps again.
    /// </summary>
    protected virtual void OnAction_Sleeping()
    {
        _actionT += Time.deltaTime / _curActionTime;

        if (_actionT >= 1f)
        {
            _actionT = 0f;

            if (_sleepParticleId >= 0)
            {
                ParticleManager.instance.StopParticles(ParticleManager.ParticleType.SLEEP, _sleepParticleId);
            }

            _sleepParticleId = -1;

            if (_navigation != null)
            {
                if (UnityEngine.Random.Range(0, 2) == 1)
                {
                    SetAction_Moving();
                }
                else if (IsTurning)
                {
                    SetAction_Turning();
                }
                else
                {
                    SetAction_Idle();
                }
            }
            else
            {
                if (IsTurning)
                {
                    if (UnityEngine.Random.Range(0, 2) == 1)
                    {
                        SetAction_Turning();
                    }
                    else
                    {
                        SetAction_Idle();
                    }
                }
                else if (IsIdling)
                {
                    SetAction_Idle();
                }
                else
                {
                    SetAction_Sleeping();
                }
            }
        }
    }

    /// <summary>
    /// Progress is distance-based: speed 2 and distance 10 take 5 s. The path fraction is the start
    /// fraction plus direction * distance / path length, scaled by _actionT. Looping paths wrap
    /// past 0 or 1, while open paths reflect at the ends and flip the body joint.
    /// </summary>
    protected virtual void OnAction_Moving()
    {
        _actionT += (_moveSpeed * Time.deltaTime) / _curMoveDistance;

        if (_actionT >= 1f)
        {
            _actionT = 0f;

            // At completion the full offset is applied; e.g. start 0.9, direction +1, 5 units on a
            // 25-unit path gives 1.1, which wraps to 0.1 on a loop or reflects to 0.9 on an open
            // path.
            _curMovePercent = _initialMovePercent + (_curMoveDirection * _curMoveDistance) / _navigation.GetLength(_navPathLengthPointsCount);

            if (_navigation.Loop)
            {
                if (_curMoveDirection > 0f && _curMovePercent >= 1f)
                {
                    _curMovePercent--;
                }
                else if (_curMoveDirection < 0f && _curMovePercent <= 0f)
                {
                    _curMovePercent++;
                }
            }
            else
            {
                if (_curMoveDirection > 0f && _curMovePercent >= 1f)
                {
                    // Faces the body joint back the other way after bouncing off the end of an
                    // open path.
                    _bodyJointT.localScale = new Vector3(-_curMoveDirection, 1f, 1f);

                    _curMovePercent = 1f - (_curMovePercent - 1f);
                }
                else if (_curMoveDirection < 0f && _curMovePercent <= 0f)
                {
                    _bodyJointT.localScale = new Vector3(-_curMoveDirection, 1f, 1f);

                    _curMovePercent = -_curMovePercent;
                }
            }

            // Snaps to the exact end point and path direction, then idles.
            _transform.position = _navigation.GetPoint(_curMovePercent);
            _transform.forward = _navigation.GetDirection(_curMovePercent);

            SetAction_Idle();
        }
        else
        {
            // The fraction is always recomputed from _initialMovePercent, so wrapping and
            // reflection are applied afresh each frame rather than accumulating.
            _curMovePercent = _initialMovePercent + (_curMoveDirection * Mathf.Lerp(0f, _curMoveDistance / _navigation.GetLength(_navPathLengthPointsCount), _actionT));

            if (_navigation.Loop)
            {
                if (_curMoveDirection > 0f && _curMovePercent >= 1f)
                {
                    _curMovePercent--;
                }
                else if (_curMoveDirection < 0f && _curMovePercent <= 0f)
                {
                    _curMovePercent++;
                }
            }
            else
            {
                if (_curMoveDirection > 0f && _curMovePercent >= 1f)
                {
                    _bodyJointT.localScale = new Vector3(-_curMoveDirection, 1f, 1f);

                    _curMovePercent = 1f - (_curMovePercent - 1f);
                }
                else if (_curMoveDirection < 0f && _curMovePercent <= 0f)
                {
                    _bodyJointT.localScale = new Vector3(-_curMoveDirection, 1f, 1f);

                    _curMovePercent = -_curMovePercent;
                }
            }

            _transform.position = _navigation.GetPoint(_curMovePercent);
            _transform.forward = _navigation.GetDirection(_curMovePercent);
        }
    }

    /// <summary>
    /// Rotates about the up vector saved at start, easing with TurnCurve; at the end the exact full
    /// angle is applied before idling.
    /// </summary>
    void OnAction_Turning()
    {
        _actionT += (_turnSpeed * Time.deltaTime) / _curTurnAngle;

        if (_actionT >= 1f)
        {
            _actionT = 0f;

            _transform.localRotation = Quaternion.AngleAxis(_curTurnDirection * _curTurnAngle, _initialUp) * _initialRotation;

            SetAction_Idle();
        }
        else
        {
            _transform.localRotation = Quaternion.AngleAxis(Mathf.Lerp(0f, _curTurnDirection * _curTurnAngle, TurnCurve.Evaluate(_actionT)), _initialUp) * _initialRotation;
        }
    }

    /// <summary>
    /// Eases the yaw from _initialTurnAngle to _initialTurnAngle + _curTurnAngle over
    /// _dialogTurnTime, then holds the final angle, because progress is clamped at 1.
    /// </summary>
    void OnAction_Talking()
    {
        _actionT += Time.deltaTime / _dialogTurnTime;

        if (_actionT >= 1f)
        {
            _actionT = 1f;
        }

        _transform.localEulerAngles = _transform.up * Mathf.Lerp(_initialTurnAngle, _initialTurnAngle + _curTurnAngle, TurnCurve.Evaluate(_actionT));
    }

    /// <summary>
    /// Runs the same partner turn as talking until five seconds pass, then clears the emotion and
    /// reports the end through EndReactCallback.
    /// </summary>
    void OnAction_Reacting()
    {
        _reactT += Time.deltaTime / _reactingTime;

        if (_reactT >= 1f)
        {
            StopEmotion();
            EndReactCallback(_id, false);
        }
        else
        {
            _actionT += Time.deltaTime / _dialogTurnTime;

            if (_actionT >= 1f)
            {
                _actionT = 1f;
            }

            _transform.localEulerAngles = _transform.up * Mathf.Lerp(_initialTurnAngle, _initialTurnAngle + _curTurnAngle, TurnCurve.Evaluate(_actionT));
        }
    }

    /// <summary>
    /// While the player stays within _attentionRadius on the horizontal plane, the character hops
    /// and turns toward the player; once the player leaves, the jump ends.
    /// </summary>
    void OnAction_Jumping()
    {
        Vector3 playerPos = GameHandler.instance.Player.GetPosition();

        // Uses the character's own height so only horizontal distance counts.
        playerPos.y = _transform.position.y;

        if (Vector3.Distance(playerPos, _transform.position) < _attentionRadius)
        {
            if (!IsQuestCompletedUninterrupted)
            {
                // The signed angle to the player is scaled by _bodyTurnSpeed, so each frame covers
                // 30% of the remaining turn.
                Vector3 targetDir = Vector3.ProjectOnPlane((playerPos - _transform.position).normalized, _transform.up).normalized;
                float turnAngle = Vector3.SignedAngle(_transform.forward, targetDir, _transform.up) * _bodyTurnSpeed;
                _transform.localRotation = Quaternion.AngleAxis(turnAngle, _transform.up) * _transform.localRotation;
            }

            _jumpT += Time.deltaTime / _jumpTime;

            if (_jumpT >= 1f)
            {
                // Subtracting 1 keeps the overshoot, so hop timing does not drift with frame rate.
                _jumpT -= 1f;

                if (_step_Audio != null)
                {
                    _step_Audio.Play();
                }
            }
            // Vertical offset is the jump curve at the hop phase times _jumpHeight.
            _bodyJointT.localPosition = Vector3.up * _jumpCurve.Evaluate(_jumpT) *_jumpHeight;
        }
        else
        {
            EndAction_Jumping();
        }
    }

    /// <summary>
    /// Follows the path given to WalkPath; _walkCurve maps normalised time to the path parameter,
    /// allowing easing or pauses along the route.
    /// </summary>
    void OnAction_Pathwalking()
    {
        _actionT += Time.deltaTime / _curActionTime;

        if (_actionT >= 1f)
        {
            _actionT = 0f;

            _transform.position = _walkPath.GetPoint(1f);
            _transform.forward = _walkPath.GetForwardDirection(1f);

            SetAction_Idle();
        }
        else
        {
            _transform.position = _walkPath.GetPoint(_walkCurve.Evaluate(_actionT));
            _transform.forward = _walkPath.GetForwardDirection(_walkCurve.Evaluate(_actionT));
        }
    }

    /// <summary>
    /// Same rotation as OnAction_Turning but timed by _curActionTime instead of a speed; used by
    /// LockEyesOnPoint.
    /// </summary>
    void OnAction_TimeTurning()
    {
        _actionT += Time.deltaTime / _curActionTime;

        if (_actionT >= 1f)
        {
            _actionT = 0f;

            _transform.localRotation = Quaternion.AngleAxis(_curTurnDirection * _curTurnAngle, _initialUp) * _initialRotation;

            SetAction_Idle();
        }
        else
        {
            _transform.localRotation = Quaternion.AngleAxis(Mathf.Lerp(0f, _curTurnDirection *_curTurnAngle, TurnCurve.Evaluate(_actionT)), _initialUp) * _initialRotation;
        }
    }

    /// <summary>
    /// Resets the hop offset, returns to idle and unlocks the eyes. StartTalk with a look position
    /// also calls it, so the callback fires even when no jump was running.
    /// </summary>
    protected virtual void EndAction_Jumping()
    {
        _bodyJointT.localPosition = Vector3.zero;

        SetAction_Idle();

        LockUpdatingEyes(false);

        if (EndJumpingCallback != null)
        {
            EndJumpingCallback(_id);
        }
    }

    /// <summary>
    /// Stops emotion, sleep, attention and nervous particles and resets each handle to -1, so
    /// calling it twice is harmless.
    /// </summary>
    protected virtual void StopParticles()
    {
        if (_curEmoTypeId >= 0 && _curEmoParticlesId >= 0)
        {
            ParticleManager.instance.StopParticles((ParticleManager.ParticleType)_curEmoTypeId, _curEmoParticlesId);

            _curEmoTypeId = -1;
            _curEmoParticlesId = -1;
        }

        if (_sleepParticleId >= 0)
        {
            ParticleManager.instance.StopParticles(ParticleManager.ParticleType.SLEEP, _sleepParticleId);
        }

        _sleepParticleId = -1;

        if (_attentionParticleId >= 0)
        {
            ParticleManager.instance.StopParticles(ParticleManager.ParticleType.ATTENTION, _attentionParticleId);
        }

        _attentionParticleId = -1;

        if (_nervousParticleId >= 0)
        {
            ParticleManager.instance.StopParticles(ParticleManager.ParticleType.DIALOG_NERVOUS, _nervousParticleId);
        }

        _nervousParticleId = -1;
    }
    #endregion

    /// <summary>
    /// Advances one step cycle. A step sound plays at half the cycle and again at its end, and
    /// walking actions cycle to the next moving pose. When the character is no longer moving, the
    /// cycle finishes and stepping stops. The tilt maps the curve value around 0.5 to
    /// ±_moveTiltAngle.
    /// </summary>
    protected virtual void OnMove()
    {
        _moveT += Time.deltaTime / _moveTiltTime;

        if (!_isStepped && _moveT >= 0.5f)
        {
            _isStepped = true;

            if (_step_Audio != null)
            {
                _step_Audio.Play();
            }
        }

        if (_moveT > 1f)
        {
            if (_curAction == Action.MOVING || _curAction == Action.PATHWALKING)
            {
                // Pre-increment then modulo, so with three poses the index goes 0, 1, 2, 0.
                _curMovingPoseId = ++_curMovingPoseId % _movingPoseIds.Length;

                SetPose(_movingPoseIds[_curMovingPoseId], false);

                _moveT -= 1f;
            }
            else
            {
                // Stops only at the end of a cycle, so the tilt finishes smoothly after the walk
                // ends.
                _moveT = 0f;

                _isMoving = false;
            }

            _isStepped = false;

            if (_step_Audio != null)
            {
                _step_Audio.Play();
            }
        }

        // A curve value of 0.5 gives no tilt; 1 gives +_moveTiltAngle and 0 gives -_moveTiltAngle.
        _bodyJointT.localEulerAngles = (_isFrontalMoving ? Vector3.right : Vector3.forward) * (MoveCurve_Tilt.Evaluate(_moveT) - 0.5f) * 2.0f * _moveTiltAngle;
    }

    /// <summary>
    /// Samples the emotion's tracks at the elapsed seconds for joint position, z rotation and x/y
    /// scale. The x scale is multiplied by the move direction to keep facing; the emotion runs
    /// until StopEmotion.
    /// </summary>
    protected virtual void OnEmotion()
    {
        _emotionT += Time.deltaTime;

        _bodyJointT.localPosition = (_curEmotion.PositionX.GetCurrentValue(_emotionT) * Vector3.right) + (_curEmotion.PositionY.GetCurrentValue(_emotionT) * Vector3.up);
        _bodyJointT.localEulerAngles = (_curEmotion.RotationZ.GetCurrentValue(_emotionT) * Vector3.forward);

        _tempScale = (_curEmotion.ScaleX.GetCurrentValue(_emotionT) * Vector3.right) + (_curEmotion.ScaleY.GetCurrentValue(_emotionT) * Vector3.up) + Vector3.forward;
        _tempScale.x *= _curMoveDirection;

        _bodyJointT.localScale = _tempScale;
    }

    /// <summary>
    /// Plays the pose-change squash once, clamping at 1 and clearing the flag; the facing sign is
    /// kept on x.
    /// </summary>
    void OnChangePose()
    {
        _changePoseT += Time.deltaTime / _changePoseTime;

        if (_changePoseT >= 1f)
        {
            _changePoseT = 1f;

            _isChangingPose = false;
        }

        _tempScale = Vector3.one * (1f - _changePoseCurve.Evaluate(_changePoseT) * _changePoseDelta);
        _tempScale.x *= _curMoveDirection;

        _bodyJointT.localScale = _tempScale;
    }

    /// <summary>
    /// Swaps the default pose at random intervals of 3–10 s while idling, keeping the overshoot of
    /// the timer.
    /// </summary>
    protected void UpdateIdlePose()
    {
        _defPoseT += Time.deltaTime / _curDefPoseTime;

        if (_defPoseT >= 1f)
        {
            _defPoseT -= 1f;

            _curDefPoseTime = UnityEngine.Random.Range(_minDefPoseTime, _maxDefPoseTime);

            int pId = _defaultPoseIds[UnityEngine.Random.Range(0, _defaultPoseIds.Length)];
            SetPose(pId, _curPoseId != pId);
        }
    }

    /// <summary>
    /// Timers advance only while the eyes are open, but the offsets are still written so closed
    /// eyes show. Every pose receives the properties it supports, so a hidden pose already matches
    /// when it becomes active.
    /// </summary>
    private void UpdateEyes()
    {
        if (!_isEyesClosed)
        {
            if (_poses[_curPoseId].IsBlinking)
            {
                UpdateBlink();
            }

            if (_poses[_curPoseId].IsPupilsMoving)
            {
                UpdatePupils();
            }
        }

        for (int i = 0; i < _poses.Length; i++)
        {
            if (_poses[_curPoseId].IsBlinking || _poses[_curPoseId].IsPupilsMoving)
            {
                _poses[i].Renderer.GetPropertyBlock(_mainBlock);

                if (_poses[i].IsBlinking)
                {
                    _mainBlock.SetFloat(_eyesOffsetName, _curEyesOffset);
                    _mainBlock.SetFloat(_pupilEyesOffsetName, _curEyesOffset);
                }

                if (_poses[i].IsPupilsMoving)
                {
                    _mainBlock.SetVector(_pupilsOffsetName, _curPupilOffset);
                }

                _poses[i].Renderer.SetPropertyBlock(_mainBlock);
            }
        }
    }

    /// <summary>
    /// Waits _curBlinkTime (rolled from the pose's min/max), shuts the eyes for the pose's
    /// BlinkTime, then reopens and starts a new wait; each phase restarts the other.
    /// </summary>
    void UpdateBlink()
    {
        if (_blinkT < 1f)
        {
            _blinkT += Time.deltaTime / _curBlinkTime;

            if (_blinkT > 1f)
            {
                _blinkT = 1f;
                _blinkBlinkT = 0f;

                _curEyesOffset = _blinkEyesOffset;

                _curBlinkTime = UnityEngine.Random.Range(_poses[_curPoseId].BlinkTime_Min, _poses[_curPoseId].BlinkTime_Max);
            }
        }

        if (_blinkBlinkT < 1f)
        {
            _blinkBlinkT += Time.deltaTime / _poses[_curPoseId].BlinkTime;

            if (_blinkBlinkT > 1f)
            {
                _blinkBlinkT = 1f;
                _blinkT = 0f;

                _curEyesOffset = 0f;
            }
        }
    }

    /// <summary>
    /// Alternates a pause of 1–3 s with a 0.4 s slide to a new pupil target.
    /// </summary>
    void UpdatePupils()
    {
        if (_sideEyePauseT < 1f)
        {
            _sideEyePauseT += Time.deltaTime / _curSideEyePauseTime;

            if (_sideEyePauseT > 1f)
            {
                _sideEyePauseT = 1f;
                _sideEyeT = 0f;

                _lastPupilOffset = _pupilOffset;

                // Random.Range(0, 1) exceeds 0.1 about 90% of the time, which recentres the
                // pupils.
                if (UnityEngine.Random.Range(0f, 1f) > _sideEyeProb)
                {
                    _pupilOffset.x = 0f;
                    _pupilOffset.y = 0f;
                }
                else
                {
                    _pupilOffset.x = UnityEngine.Random.Range(-_sideEyeRadius, _sideEyeRadius);
                    _pupilOffset.y = UnityEngine.Random.Range(-_sideEyeRadius, _sideEyeRadius);
                }
            }
        }

        if (_sideEyeT < 1f)
        {
            _sideEyeT += Time.deltaTime / _sideEyeTime;

            if (_sideEyeT > 1f)
            {
                _sideEyeT = 1f;
                _sideEyePauseT = 0f;

                _curSideEyePauseTime = UnityEngine.Random.Range(_minSideEyePauseTime, _maxSideEyePauseTime);
            }

            // Linear slide from the previous target to the new one.
            _curPupilOffset = Vector4.Lerp(_lastPupilOffset, _pupilOffset, _sideEyeT);
        }
    }

    /// <summary>
    /// The blink offset changes only for poses that blink; other poses just record the state.
    /// </summary>
    protected void OpenEyes()
    {
        _isEyesClosed = false;

        if (_poses[_curPoseId].IsBlinking)
        {
            _curEyesOffset = 0f;
        }
    }

    protected void CloseEyes()
    {
        _isEyesClosed = true;

        if (_poses[_curPoseId].IsBlinking)
        {
            _curEyesOffset = _blinkEyesOffset;
        }
    }

    /// <summary>
    /// Finds a collider on _attentionLayer within _attentionRadius and turns the body toward it on
    /// the horizontal plane. Without _attention_GO the first collider found is used; with it, that
    /// object must be among the hits.
    /// </summary>
    void CheckAttention()
    {
        if (_attentionLayer != Utils.EmptyLayerMask)
        {
            int colsCount = Physics.OverlapSphereNonAlloc(_transform.position, _attentionRadius, _attentionCols, _attentionLayer);

            int index = -1;

            if (_attention_GO != null)
            {
                for (int i = 0; i < colsCount; i++)
                {
                    // A collider with a rigidbody is matched against the rigidbody's object, one
                    // without against its own object.
                    if ((_attentionCols[i].attachedRigidbody == null && _attention_GO.Equals(_attentionCols[i].gameObject)) ||
                        (_attentionCols[i].attachedRigidbody != null && _attention_GO.Equals(_attentionCols[i].attachedRigidbody.gameObject)))
                    {
                        index = i;

                        break;
                    }
                }
            }
            else
            {
                index = 0;
            }

            // Requires at least one hit, and when a target object is set, that it was found.
            if ((colsCount > 0 && _attention_GO == null) || (colsCount > 0 && _attention_GO != null && index >= 0))
            {
                Vector3 pos;

                if (_attentionCols[index].attachedRigidbody == null)
                {
                    pos = _attentionCols[index].transform.position;
                }
                else
                {
                    pos = _attentionCols[index].attachedRigidbody.transform.position;
                }

                _nextLookDir = Vector3.ProjectOnPlane((pos - _transform.position), Vector3.up).normalized;

                // Lerp by _bodyTurnSpeed moves 30% of the way each frame, so the turn eases out.
                _transform.forward = Vector3.Lerp(_transform.forward, _nextLookDir, _bodyTurnSpeed);
            }
        }
    }

    /// <summary>
    /// Hides the old pose and its shadow, shows the new one, and points _collider at it. The squash
    /// animation restarts only when withAnimation is set.
    /// </summary>
    protected void SetPose(int id, bool withAnimation = true)
    {
        _poses[_curPoseId].GameObject.SetActive(false);

        if (_poses[_curPoseId].Shadow != null)
        {
            _poses[_curPoseId].Shadow.SetActive(false);
        }

        _curPoseId = id;

        _poses[_curPoseId].GameObject.SetActive(true);

        if (_poses[_curPoseId].Shadow != null)
        {
            _poses[_curPoseId].Shadow.SetActive(true);
        }

        _collider = _poses[_curPoseId].Collider;

        if (withAnimation)
        {
            _isChangingPose = true;
            _changePoseT = 0f;
        }
    }

    /// <summary>
    /// Centres the pupils at once and starts a fresh pause; _sideEyeT at 1 keeps the slide from
    /// running until the pause ends.
    /// </summary>
    private void SetDefaultPupilOffset()
    {
        _curPupilOffset.x = 0f;
        _curPupilOffset.y = 0f;

        _sideEyePauseT = 0f;
        _sideEyeT = 1f;
        _curSideEyePauseTime = UnityEngine.Random.Range(_minSideEyePauseTime, _maxSideEyePauseTime);
    }

    /// <summary>
    /// CharacterDataIds maps this id to an index into the session's character list.
    /// </summary>
    protected string GetCurrentName()
    {
        return DataManager.PlaySession.CharacterData[DataManager.PlaySession.CharacterDataIds[_id]].CurrentName;
    }

    protected string GetCurrentPronouns()
    {
        return DataManager.PlaySession.CharacterData[DataManager.PlaySession.CharacterDataIds[_id]].CurrentPronouns;
    }

    /// <summary>
    /// Clears the emotion and restores the joint to rest while keeping the facing sign on x.
    /// </summary>
    protected void StopEmotion()
    {
        _isEmotioning = false;

        _bodyJointT.localPosition = Vector3.zero;
        _bodyJointT.localEulerAngles = Vector3.zero;
        _tempScale = Vector3.one;
        _tempScale.x *= _curMoveDirection;
        _bodyJointT.localScale = _tempScale;
    }

    /// <summary>
    /// The emotion track data comes from EmotionManager by id and is played from time 0.
    /// </summary>
    protected void StartEmotion(int emoId)
    {
        _isEmotioning = true;

        _curEmotion = EmotionManager.instance.GetEmotionData(emoId);

        _emotionT = 0f;
    }

    /// <summary>
    /// Passing true stops eye updates.
    /// </summary>
    protected void LockUpdatingEyes(bool state)
    {
        _isUpdatingEyes = !state;
    }

    /// <summary>
    /// Public overload that always animates the swap.
    /// </summary>
    public void SetPose(int id)
    {
        SetPose(id, true);
    }

    /// <summary>
    /// Asks the dialog system to start talking with this character unless it is inactive or use is
    /// blocked.
    /// </summary>
    public virtual void Use(Transform joint = null)
    {
        if (_isActive && !IsUseBlocked)
        {
            StartDialogCallback(_id);
        }
    }

    public Vector3 GetHintPosition()
    {
        return Vector3.zero;
    }

    public bool CheckHintable()
    {
        return !IsHintBlocked;
    }

    /// <summary>
    /// Toggles the highlight on every pose, not only the visible one, so swapping poses keeps the
    /// highlight; talking and reacting use it to mark the speaker.
    /// </summary>
    public void OnHinted(bool state)
    {
        for (int i = 0; i < _poses.Length; i++)
        {
            _poses[i].Renderer.GetPropertyBlock(_mainBlock);

            _mainBlock.SetFloat(_highlightSwitchName, state ? 1f : 0f);

            _poses[i].Renderer.SetPropertyBlock(_mainBlock);
        }
    }

    public void SetInAmbientTalk(bool state)
    {
        _isInAmbientTalk = state;
    }

    /// <summary>
    /// Chooses which dialog starts, in priority order: give the postcard, introduce the next
    /// consecutive quest, turn in a ready quest, offer the first quest, then dialog events,
    /// pre-quest, post-quest, item-giving events, and finally greetings or small talk. Several
    /// branches also update quest flags and the pending postcard, quest or item markers read
    /// elsewhere.
    /// </summary>
    public virtual void SetDialog()
    {
        // The postcard is due when it is already pending for this id, or when the first quest
        // carries a postcard that has not been received and every quest is done (current index
        // past the end for consecutive quests).
        if (DialogManager.PostcardToGiveId == Id ||
            (GameEventsManager.QuestGameEvents[_id].Length > 0 && GameEventsManager.QuestGameEvents[_id][0].QuestObject.QuestHasPostcard && !DataManager.CheckIfPostcardReceived_Current(_id) &&
            ((IsQuestConsecutive && GameEventsManager.CurrentQuestIds[_id] >= GameEventsManager.QuestGameEvents[_id].Length) ||
            (!IsQuestConsecutive && CheckAllCompletedQuests()))))
        {
            Debug.Log("TELL: GIVE_POSTCARD");

            DialogManager.SetDialog(_id, !DataManager.CheckIfPostcardReceived_Current(_id), (int)DialogTypes.GIVE_POSTCARD);

            // With PostcardToGiveId set, later talks keep taking this branch regardless of quest
            // state.
            DialogManager.PostcardToGiveId = _id;
            DialogManager.IsGivingPostcard = true;

            if (_givePostcardEventType != GameEventTypes.NONE)
            {
                GameEventsManager.SetEventHappened(_givePostcardEventType, _givePostcardEventState, true);
            }
        }
        else if (DialogManager.QuestToGiveId == Id ||
            (GameEventsManager.QuestGameEvents[_id].Length > 0 &&
             GameEventsManager.CurrentQuestIds[_id] < GameEventsManager.QuestGameEvents[_id].Length && !DataManager.CheckIfPostcardReceived_Current(_id) &&
             IsQuestConsecutive &&
             GameEventsManager.CurrentQuestIds[_id] > 0 && !GameEventsManager.QuestGameEvents[_id][GameEventsManager.CurrentQuestIds[_id]].IsActivated))
        {
            // Introduces the next consecutive quest after the first, queued by the turn-in branch
            // through QuestToGiveId or detected as not yet activated.
            Debug.Log("TELL: QUEST_NEXT");

            DialogManager.SetDialog(_id, !DataManager.CheckIfPostcardReceived_Current(_id), (int)GameEventsManager.QuestGameEvents[_id][GameEventsManager.CurrentQuestIds[_id]].QuestObject.QuestType);

            GameEventsManager.QuestGameEvents[_id][GameEventsManager.CurrentQuestIds[_id]].IsActivated = true;

            DialogManager.QuestToGiveId = -1;
        }
        else if (GameEventsManager.QuestGameEvents[_id].Length > 0 && GameEventsManager.CurrentQuestIds[_id] < GameEventsManager.QuestGameEvents[_id].Length && !DataManager.CheckIfPostcardReceived_Current(_id) &&
             CheckQuestStatus())
        {
            // Consecutive quests turn in the current index; others the first ready quest.
            int questEventId;

            if (IsQuestConsecutive)
            {
                questEventId = GameEventsManager.CurrentQuestIds[_id];
            }
            else
            {
                questEventId = GetHappenedQuestEventId();
            }

            int rdt = DialogManager.SetDialog(_id, !DataManager.CheckIfPostcardReceived_Current(_id), (int)GameEventsManager.QuestGameEvents[_id][questEventId].QuestObject.QuestCompletedType);

            Debug.Log("TELL: QUEST_COMPLETED, GEID: " + (DialogTypes)rdt);

            // DialogManager returns the dialog type it chose; the quest is completed only when
            // that is the completion dialog.
            if (rdt == (int)GameEventsManager.QuestGameEvents[_id][questEventId].QuestObject.QuestCompletedType)
            {
                GameEventsManager.QuestGameEvents[_id][questEventId].IsCompleted = true;
                GameEventsManager.QuestGameEvents[_id][questEventId].SetResults();

                if (GameEventsManager.QuestGameEvents[_id][questEventId].QuestObject.QuestCompletedGameEvent != GameEventTypes.NONE)
                {
                    GameEventsManager.SetEventHappened(
                        GameEventsManager.QuestGameEvents[_id][questEventId].QuestObject.QuestCompletedGameEvent,
                        GameEventsManager.QuestGameEvents[_id][questEventId].QuestObject.QuestCompletedGameEventState,
                        true);
                }

                // Advancing the index queues the next quest introduction, or the postcard when the
                // last quest is done.
                if (IsQuestConsecutive)
                {
                    GameEventsManager.CurrentQuestIds[_id] += 1;

                    if (GameEventsManager.CurrentQuestIds[_id] < GameEventsManager.QuestGameEvents[_id].Length)
                    {
                        DialogManager.QuestToGiveId = Id;
                    }
                    else if (GameEventsManager.QuestGameEvents[_id][0].QuestObject.QuestHasPostcard)
                    {
                        DialogManager.PostcardToGiveId = Id;
                    }
                }
                else if (CheckAllCompletedQuests() && GameEventsManager.QuestGameEvents[_id][0].QuestObject.QuestHasPostcard)
                {
                    DialogManager.PostcardToGiveId = Id;
                }
            }
        }
        else if (GameEventsManager.QuestGameEvents[_id].Length > 0 && GameEventsManager.CurrentQuestIds[_id] < GameEventsManager.QuestGameEvents[_id].Length && !GameEventsManager.QuestGameEvents[_id][GameEventsManager.CurrentQuestIds[_id]].IsActivated &&
                DialogManager.GetEventDialogCount(_id, 0) == 0)
        {
            // Offers the current quest the first time, when it is not activated and DialogManager
            // reports no dialogs left for event type 0.
            Debug.Log("TELL: QUEST_1");

            int index = GameEventsManager.CurrentQuestIds[_id];

            if (GameEventsManager.QuestGameEvents[_id][index].QuestObject.QuestGameEvent != GameEventTypes.NONE)
            {
                GameEventsManager.SetEventHappened(
                        GameEventsManager.QuestGameEvents[_id][index].QuestObject.QuestGameEvent,
                        GameEventsManager.QuestGameEvents[_id][index].QuestObject.QuestGameEventState,
                        true);
            }

            if (GameEventsManager.QuestGameEvents[_id][index].QuestObject.QuestItemPrefab != null)
            {
                // Marks this character as owing a quest item, handed out later through
                // GiveQuestItem.
                ObjectManager.GiveQuestItemId = _id;
            }

            DialogManager.SetDialog(_id, !DataManager.CheckIfPostcardReceived_Current(_id), (int)GameEventsManager.QuestGameEvents[_id][index].QuestObject.QuestType);

            // Non-consecutive quests are all activated together; consecutive ones only at the
            // current index.
            if (!IsQuestConsecutive)
            {
                for (int i = 0; i < GameEventsManager.QuestGameEvents[_id].Length; i++)
                {
                    GameEventsManager.QuestGameEvents[_id][i].IsActivated = true;
                }
            }
            else
            {
                GameEventsManager.QuestGameEvents[_id][index].IsActivated = true;
            }
        }
        else
        {
            int rdt;

            for (int i = 0; i < _dialogGameEvents.Length; i++)
            {
                Debug.Log("TELL: GAME_EVENTS: " + _dialogGameEvents[i].HasHappened + "; " + (DialogManager.GetEventDialogCount(_id, (int)_dialogGameEvents[i].GameEventObject.GameEventType) > 0));
                // Takes the first happened dialog event with dialogs left, skipping events whose
                // given item is still owed; those are handled by the item loop further down.
                if (_dialogGameEvents[i].HasHappened && DialogManager.GetEventDialogCount(_id, (int)_dialogGameEvents[i].GameEventObject.GameEventType) > 0 &&
                    !(GameEventsManager.DialogGivenItems[_id].ContainsKey((int)_dialogGameEvents[i].GameEventObject.GameEventType) && !GameEventsManager.DialogGivenItems[_id][(int)_dialogGameEvents[i].GameEventObject.GameEventType].IsGiven))
                {
                    Debug.Log("TELL: GAME_EVENTS");

                    // Remembered so GiveEventDialogItem knows which event's item to hand out.
                    _curDialogEventId = i;

                    DialogManager.SetDialog(_id, !DataManager.CheckIfPostcardReceived_Current(_id), (int)_dialogGameEvents[i].GameEventObject.GameEventType, true);

                    if (_dialogGameEvents[i].GameEventObject.GivenItemPrefab != null)
                    {
                        ObjectManager.GiveEventDialogItemId = _id;
                    }

                    if (_dialogGameEvents[i].GameEventObject.TriggerGameEvent != GameEventTypes.NONE)
                    {
                        GameEventsManager.SetEventHappened(_dialogGameEvents[i].GameEventObject.TriggerGameEvent, _dialogGameEvents[i].GameEventObject.TriggerGameEventState, true);
                    }

                    return;
                }
            }

            // Pre-quest chatter for the active consecutive quest; with more than one dialog left
            // the three-argument call is used, otherwise the call with the extra true argument.
            if (GameEventsManager.QuestGameEvents[_id].Length > 0 && IsQuestConsecutive && GameEventsManager.CurrentQuestIds[_id] < GameEventsManager.QuestGameEvents[_id].Length && GameEventsManager.QuestGameEvents[_id][GameEventsManager.CurrentQuestIds[_id]].IsActivated &&
                    DialogManager.GetEventDialogCount(_id, (int)GameEventsManager.QuestGameEvents[_id][GameEventsManager.CurrentQuestIds[_id]].QuestObject.PreQuestType) > 0)
            {
                Debug.Log(GameEventsManager.QuestGameEvents[_id][GameEventsManager.CurrentQuestIds[_id]].IsActivated + " TELL: PRE_QUEST");

                if (DialogManager.GetEventDialogCount(_id, (int)GameEventsManager.QuestGameEvents[_id][GameEventsManager.CurrentQuestIds[_id]].QuestObject.PreQuestType) > 1)
                {
                    DialogManager.SetDialog(_id, !DataManager.CheckIfPostcardReceived_Current(_id), (int)GameEventsManager.QuestGameEvents[_id][GameEventsManager.CurrentQuestIds[_id]].QuestObject.PreQuestType);
                }
                else
                {
                    DialogManager.SetDialog(_id, !DataManager.CheckIfPostcardReceived_Current(_id), (int)GameEventsManager.QuestGameEvents[_id][GameEventsManager.CurrentQuestIds[_id]].QuestObject.PreQuestType, true);
                }
            }
            else if (GameEventsManager.QuestGameEvents[_id].Length > 0 && !IsQuestConsecutive && !CheckAllCompletedQuests() && GameEventsManager.QuestGameEvents[_id][GameEventsManager.CurrentQuestIds[_id]].IsActivated &&
                    DialogManager.GetEventDialogCount(_id, (int)GameEventsManager.QuestGameEvents[_id][GameEventsManager.CurrentQuestIds[_id]].QuestObject.PreQuestType) > 0)
            {
                // Non-consecutive variant of the pre-quest chatter, still keyed by the
                // CurrentQuestIds index.
                Debug.Log(GameEventsManager.QuestGameEvents[_id][GameEventsManager.CurrentQuestIds[_id]].IsActivated + " TELL: PRE_QUEST_NON_CONSECUTIVE");

                if (DialogManager.GetEventDialogCount(_id, (int)GameEventsManager.QuestGameEvents[_id][GameEventsManager.CurrentQuestIds[_id]].QuestObject.PreQuestType) > 1)
                {
                    DialogManager.SetDialog(_id, !DataManager.CheckIfPostcardReceived_Current(_id), (int)GameEventsManager.QuestGameEvents[_id][GameEventsManager.CurrentQuestIds[_id]].QuestObject.PreQuestType);
                }
                else
                {
                    DialogManager.SetDialog(_id, !DataManager.CheckIfPostcardReceived_Current(_id), (int)GameEventsManager.QuestGameEvents[_id][GameEventsManager.CurrentQuestIds[_id]].QuestObject.PreQuestType, true);
                }
            }
            else
            {
                // Post-quest chatter from the first completed quest that still has dialogs.
                for (int i = 0; i < GameEventsManager.QuestGameEvents[_id].Length; i++)
                {
                    if (GameEventsManager.QuestGameEvents[_id][i].IsCompleted && DialogManager.GetEventDialogCount(_id, (int)GameEventsManager.QuestGameEvents[_id][i].QuestObject.PostQuestType) > 0)
                    {
                        Debug.Log("TELL: POST_QUEST");

                        DialogManager.SetDialog(_id, !DataManager.CheckIfPostcardReceived_Current(_id), (int)GameEventsManager.QuestGameEvents[_id][i].QuestObject.PostQuestType);

                        return;
                    }
                }

                // Events whose given item is still owed; the item is queued and the event's
                // results applied only if DialogManager actually picked that event's dialog.
                for (int i = 0; i < _dialogGameEvents.Length; i++)
                {
                    Debug.Log("TELL: GIVE_ITEM_GAME_EVENTS");
                    if (_dialogGameEvents[i].HasHappened && DialogManager.GetEventDialogCount(_id, (int)_dialogGameEvents[i].GameEventObject.GameEventType) > 0 && GameEventsManager.DialogGivenItems[_id].ContainsKey((int)_dialogGameEvents[i].GameEventObject.GameEventType) && !GameEventsManager.DialogGivenItems[_id][(int)_dialogGameEvents[i].GameEventObject.GameEventType].IsGiven)
                    {
                        rdt = DialogManager.SetDialog(_id, !DataManager.CheckIfPostcardReceived_Current(_id), (int)_dialogGameEvents[i].GameEventObject.GameEventType);

                        if (rdt == (int)_dialogGameEvents[i].GameEventObject.GameEventType)
                        {
                            ObjectManager.GiveDialogItemId = _id;

                            _giveItemDialogGameEventType = _dialogGameEvents[i].GameEventObject.GameEventType;

                            _dialogGameEvents[i].SetResults();
                        }

                        return;
                    }
                }

                // Greetings + Small Talk, Random Reaction
                Debug.Log("TELL: GREETINGS/SMALL_TALK/REACTION");

                // Fallback when nothing else applies.
                DialogManager.SetDialog(_id, !DataManager.CheckIfPostcardReceived_Current(_id));
            }
        }
    }

    /// <summary>
    /// Starts a timed reaction. A lookAtId of -1 or above computes the yaw toward lookAtPos; lower
    /// values react without turning. The emotion id also selects the particle type, and the
    /// character is highlighted while reacting.
    /// </summary>
    public virtual void StartReact(int lookAtId, int poseId, int emoId, Vector3 lookAtPos)
    {
        _initialTurnAngle = _transform.localEulerAngles.y;
        _curTurnAngle = 0f;

        if (lookAtId >= -1)
        {
            Vector3 dir = (lookAtPos - _transform.position).normalized;
            _curTurnAngle = Vector3.SignedAngle(_transform.forward, dir, Vector3.up);
        }

        _curAction = Action.REACTING;

        _reactT = 0f;
        _actionT = 0f;

        StopParticles();
        StopEmotion();

        if (emoId >= 0)
        {
            StartEmotion(emoId);

            _curEmoTypeId = emoId;
            _curEmoParticlesId = ParticleManager.instance.PlayParticles((ParticleManager.ParticleType)emoId, _particlesPoint.position, _particlesPoint.forward);
        }

        OpenEyes();

        SetPose(poseId);
        SetDefaultPupilOffset();

        OnHinted(true);
    }

    /// <summary>
    /// Returns to idle with a fresh duration, keeping the current pose; the highlight is removed.
    /// </summary>
    public virtual void EndReact()
    {
        _curAction = Action.IDLE;

        _curActionTime = UnityEngine.Random.Range(_minIdleTime, _maxIdleTime);

        _actionT = 0f;

        OnHinted(false);
    }

    /// <summary>
    /// Changes pose, emotion and highlight for a line without changing the action or turning.
    /// </summary>
    public virtual void StartTalk_NoTalking(int lookAtId, int poseId, int emoId)
    {
        StopParticles();
        StopEmotion();

        OpenEyes();

        SetPose(poseId);
        SetDefaultPupilOffset();

        if (emoId >= 0)
        {
            StartEmotion(emoId);

            _curEmoTypeId = emoId;
            _curEmoParticlesId = ParticleManager.instance.PlayParticles((ParticleManager.ParticleType)emoId, _particlesPoint.position, _particlesPoint.forward);
        }

        OnHinted(true);
    }

    /// <summary>
    /// Enters TALKING with no turn, since _curTurnAngle is 0, so the character keeps its current
    /// yaw.
    /// </summary>
    public virtual void StartTalk(int lookAtId, int poseId, int emoId)
    {
        _talking_LookAtId = lookAtId;

        _isInDialog = true;

        StopEmotion();
        StopParticles();

        OpenEyes();

        _initialTurnAngle = _transform.localEulerAngles.y;
        _curTurnAngle = 0f;

        _curAction = Action.TALKING;

        _actionT = 0f;

        SetPose(poseId);
        SetDefaultPupilOffset();

        if (_talkSFX.Length > 0)
        {
            // Picks a random talk clip with a random 0.9–1.1 factor.
            AudioManager.instance.PlaySFX(_talkSFX[UnityEngine.Random.Range(0, _talkSFX.Length)], UnityEngine.Random.Range(0.9f, 1.1f), 0f);
        }

        if (emoId >= 0)
        {
            StartEmotion(emoId);

            _curEmoTypeId = emoId;
            _curEmoParticlesId = ParticleManager.instance.PlayParticles((ParticleManager.ParticleType)emoId, _particlesPoint.position, _particlesPoint.forward);
        }

        OnHinted(true);
    }

    /// <summary>
    /// Ends any jump (which also idles and fires EndJumpingCallback), then talks while turning
    /// toward lookAtPos over _dialogTurnTime.
    /// </summary>
    public virtual void StartTalk(int lookAtId, int poseId, int emoId, Vector3 lookAtPos)
    {
        _talking_LookAtId = lookAtId;

        _isInDialog = true;

        EndAction_Jumping();

        StopParticles();
        StopEmotion();

        OpenEyes();

        _initialTurnAngle = _transform.localEulerAngles.y;
        Vector3 initialAngle = _transform.localEulerAngles;
        Vector3 dir = (lookAtPos - _transform.position).normalized;
        _curTurnAngle = Vector3.SignedAngle(_transform.forward, dir, Vector3.up);

        _curAction = Action.TALKING;

        _actionT = 0f;

        SetPose(poseId);
        SetDefaultPupilOffset();

        if (_talkSFX.Length > 0)
        {
            AudioManager.instance.PlaySFX(_talkSFX[UnityEngine.Random.Range(0, _talkSFX.Length)], UnityEngine.Random.Range(0.9f, 1.1f), 0f);
        }

        // Temporarily applies the final facing so the emotion particles spawn at the particle
        // point as it will be after the turn; the original angles are restored below so
        // OnAction_Talking can animate the turn.
        _transform.localEulerAngles = _transform.up * Mathf.Lerp(_initialTurnAngle, _initialTurnAngle + _curTurnAngle, 1f);

        if (emoId >= 0)
        {
            StartEmotion(emoId);

            _curEmoTypeId = emoId;
            _curEmoParticlesId = ParticleManager.instance.PlayParticles((ParticleManager.ParticleType)emoId, _particlesPoint.position, _particlesPoint.forward);
        }

        _transform.localEulerAngles = initialAngle;

        OnHinted(true);
    }

    /// <summary>
    /// Clears highlight, emotion and particles in all cases, but only a talking character changes
    /// action: sleepers go back to sleep, characters that were neither turning nor attentioning
    /// turn back to _defaultLookPoint, and the rest idle.
    /// </summary>
    public virtual void EndTalk()
    {
        OnHinted(false);

        StopEmotion();
        StopParticles();

        if (_curAction != Action.TALKING)
        {
            return;
        }

        _isInDialog = false;

        if (!IsIdling && IsSleeping)
        {
            SetAction_Sleeping();
        }
        else
        {
            if (!_wasTurning && !IsAttentioning)
            {
                LockEyesOnPoint(_defaultPoseIds[0], _defaultLookPoint, _dialogTurnTime);
            }
            else
            {
                _curAction = Action.IDLE;

                _curActionTime = UnityEngine.Random.Range(_minIdleTime, _maxIdleTime);

                _actionT = 0f;
            }
        }
    }

    /// <summary>
    /// Persists dialog progress, every quest's activated and completed flags and the current quest
    /// index, then restarts the idle pose timer and shows a new default pose if active.
    /// </summary>
    public void EndDialog()
    {
        _isInDialog = false;

        StopParticles();
        StopEmotion();

        DialogManager.UpdatePlaysessionDialogs(_id);

        for (int i = 0; i < GameEventsManager.QuestGameEvents[_id].Length; i++)
        {
            DataManager.SetQuestGameEvent(_id, i, GameEventsManager.QuestGameEvents[_id][i].IsActivated, GameEventsManager.QuestGameEvents[_id][i].IsCompleted);
        }

        DataManager.SetCurrentQuestId(_id, GameEventsManager.CurrentQuestIds[_id]);

        _defPoseT = 0f;
        _curDefPoseTime = UnityEngine.Random.Range(_minDefPoseTime, _maxDefPoseTime);

        if (_isActive)
        {
            SetPose(_defaultPoseIds[UnityEngine.Random.Range(0, _defaultPoseIds.Length)]);
        }

        AudioManager.instance.PlaySFX(SFX.DIALOG_END);
    }

    /// <summary>
    /// Instantiates the current quest's item prefab and gives it to the player; for consecutive
    /// quests this is the quest just offered.
    /// </summary>
    public void GiveQuestItem()
    {
        InventoryItem item = Instantiate(GameEventsManager.QuestGameEvents[_id][GameEventsManager.CurrentQuestIds[_id]].QuestObject.QuestItemPrefab).GetComponent<InventoryItem>();

        item.Init();

        ObjectManager.GivePlayerItem(item);
    }

    /// <summary>
    /// Gives the item of the dialog event chosen by SetDialog, first destroying an existing item
    /// with the same id when the event asks for it, then clears the stored index.
    /// </summary>
    public void GiveEventDialogItem()
    {
        if (_dialogGameEvents[_curDialogEventId].GameEventObject.WillRemoveAlreadyExistingObject)
        {
            Transform obj = ObjectManager.GetItem(_dialogGameEvents[_curDialogEventId].GameEventObject.GivenItemPrefab.GetComponent<InventoryItem>().Id);

            if (obj != null)
            {
                Destroy(obj.gameObject);
            }

            obj = null;
        }

        InventoryItem item = Instantiate(_dialogGameEvents[_curDialogEventId].GameEventObject.GivenItemPrefab).GetComponent<InventoryItem>();

        item.Init();

        ObjectManager.GivePlayerItem(item);

        _curDialogEventId = -1;
    }

    /// <summary>
    /// Gives the owed dialog item, marks it given in GameEventsManager and DataManager so it is not
    /// offered again, and clears the pending type.
    /// </summary>
    public void GiveDialogItem()
    {
        InventoryItem item = Instantiate(GameEventsManager.DialogGivenItems[_id][(int)_giveItemDialogGameEventType].GivenItemPrefab).GetComponent<InventoryItem>();

        item.Init();

        ObjectManager.GivePlayerItem(item);

        GameEventsManager.DialogGivenItems[_id][(int)_giveItemDialogGameEventType].IsGiven = true;

        DataManager.SetDialogGivenItem(_id, (int)_giveItemDialogGameEventType, GameEventsManager.DialogGivenItems[_id][(int)_giveItemDialogGameEventType].IsGiven);

        _giveItemDialogGameEventType = GameEventTypes.NONE;
    }
    #region Agent Functions
    /// <summary>
    /// Rotates the whole character toward pos around its current up vector: instantly when time is
    /// 0, otherwise as a TIME_TURNING action lasting time seconds.
    /// </summary>
    public void LockEyesOnPoint(int poseId, Vector3 pos, float time = 0f)
    {
        _isLookLocked = true;

        Vector3 dir = (pos - _transform.position).normalized;

        _curTurnDirection = 1;
        _curTurnAngle = Vector3.SignedAngle(_transform.forward, dir, Vector3.up);

        _initialUp = _transform.up;
        _initialRotation = _transform.localRotation;

        if (time > 0f)
        {
            _curAction = Action.TIME_TURNING;

            _actionT = 0f;
            _curActionTime = time;
        }
        else
        {
            _transform.localRotation = Quaternion.AngleAxis(_curTurnDirection * _curTurnAngle, _initialUp) * _initialRotation;
        }
    }

    /// <summary>
    /// Starts a scripted walk along path for time seconds, with curve mapping normalised time to
    /// the path parameter; _isMoving makes OnMove animate the steps.
    /// </summary>
    public void WalkPath(NavPath path, float time, AnimationCurve curve)
    {

        _walkPath = path;

        _walkCurve = curve;

        _curAction = Action.PATHWALKING;

        _curActionTime = time;
        _actionT = 0f;

        _isMoving = true;
    }

    /// <summary>
    /// Ends a scripted walk early; OnMove finishes its current step cycle and stops.
    /// </summary>
    public void StopWalkPath()
    {
        _actionT = 0f;
        SetAction_Idle();
    }

    /// <summary>
    /// Sets where the next random move starts along _navigation; the facing is left unchanged.
    /// </summary>
    public void SetPositionOnPath(float percent)
    {
        _curMovePercent = percent;

        _transform.position = _navigation.GetPoint(_curMovePercent);
    }

    /// <summary>
    /// Caches the transform lazily, so this works before Init.
    /// </summary>
    public void SetPosition(Vector3 pos)
    {
        if (_transform == null)
        {
            _transform = transform;
        }

        _transform.position = pos;
    }

    public void SetForward(Vector3 dir)
    {
        if (_transform == null)
        {
            _transform = transform;
        }

        _transform.forward = dir;
    }

    /// <summary>
    /// Direct body-joint setters; emotion, tilt, hop or pose-change updates overwrite them on their
    /// next frame.
    /// </summary>
    public void SetBodyJointPosition(Vector3 pos)
    {
        _bodyJointT.localPosition = pos;
    }

    public void SetBodyJointRotation(Quaternion rot)
    {
        _bodyJointT.localRotation = rot;
    }

    public void SetRotation(Quaternion rot)
    {
        _transform.localRotation = rot;
    }

    public Quaternion GetRotation()
    {
        return _transform.localRotation;
    }

    public Transform GetTransform()
    {
        return _transform;
    }

    public Transform GetBodyJointTransform()
    {
        return _bodyJointT;
    }

    /// <summary>
    /// Points come from the current pose, so they move when the pose changes.
    /// </summary>
    public Vector3 GetHeadPosition()
    {
        return _poses[_curPoseId].EyesPoint.position;
    }

    public Vector3 GetPosition()
    {
        return _transform.position;
    }

    public Vector3 GetTalkPosition()
    {
        return _poses[_curPoseId].TalkPoint.position;
    }
    #endregion

    #region Audio Functions
    public void OnDialogLineStart()
    {

    }

    public void OnDialogLineEnd()
    {

    }
    #endregion

    #region Hittable Functions
    /// <summary>
    /// The physics details are ignored; only the rigidbody is passed on.
    /// </summary>
    public void OnHit(Rigidbody rbody, Vector3 velocity, Vector3 contactPoint, Vector3 contactNormal)
    {
        OnHit(rbody);
    }

    /// <summary>
    /// Characters without a HIT_BY_ITEM reaction ignore hits. Otherwise the flag is set before
    /// raising the global event, so OnReactionaryGameEvent lets only this character react.
    /// </summary>
    public virtual void OnHit(Rigidbody rbody)
    {
        if (!HasReactionaryGameEvent(GameEventTypes.HIT_BY_ITEM))
        {
            return;
        }

        _isHitByPlayer = true;

        GameEventsManager.SetEventHappened(GameEventTypes.HIT_BY_ITEM, true, true);
    }
    #endregion

    /// <summary>
    /// Reads the configured objects, so it works before ActivateGameEvents has run.
    /// </summary>
    public bool HasReactionaryGameEvent(GameEventTypes type)
    {
        for (int i = 0; i < _reactionaryGameEventObjects.Length; i++)
        {
            if (_reactionaryGameEventObjects[i].GameEventType == type)
            {
                return true;
            }
        }

        return false;
    }

    #region Hintable Functions
    public string GetHintText()
    {
        return _hintText;
    }
    #endregion

    #region Light Functions
    private Color _curLightColor;
    private Color[][] _lightColors;
    Vector3 _lastLightingPos;
    #endregion

    /// <summary>
    /// Undoes Init's registrations; traversing characters should call it before being destroyed so
    /// ObjectManager holds no stale listeners.
    /// </summary>
    public void RemoveAllListeners()
    {
        DeactivateGameEvents();

        if (IsTraversing)
        {
            ObjectManager.RemoveObjectUpdateListener(OnUpdateObject);
            ObjectManager.RemoveObjectListener(OnActivate, OnDeactivate, OnGamePaused, OnGameUnpaused);
        }
    }

    /// <summary>
    /// Writes to DataManager, which CurrentName reads back.
    /// </summary>
    public void SetName(string name)
    {
        DataManager.SetCharacterName(_id, name);
    }

    public void SetPronouns(string pronouns)
    {
        DataManager.SetCharacterPronouns(_id, pronouns);
    }
    #region Navigation
    /// <summary>
    /// Set by WalkPath and read each frame by OnAction_Pathwalking.
    /// </summary>
    private NavPath _walkPath;
    private AnimationCurve _walkCurve;
    #endregion
}
