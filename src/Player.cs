/*
 * Runs a first-person player character in Unity. Update handles look, aim hints and item handling:
 * grabbing, showing, charging, throwing and eating. FixedUpdate runs a movement state machine
 * keyed on _curMovement, covering walking with run and crouch, climbing, and entering, shuffling
 * along and leaving a seat path. Init must run first: it caches components, allocates the reusable
 * raycast buffers, builds the footprint pool, hooks the video-settings callbacks, and only at its
 * end sets _isActive, which both update loops check. The look, aim, movement and throw lock flags
 * let outside callers suspend parts of the loop. Results go out through public delegate fields.
 */
using System.Collections;
using UnityEngine;

public class Player : MonoBehaviour, ILiftable
{
    public CustomGlowRenderer GlowRenderer => _glowRenderer;

    #region PROPS

    public PlayerCamera PCamera => _pCamera;
    public Camera Camera => _pCamera.Camera;
    public Transform CameraT => _pCamera.Transform;
    public Transform HeadT => _headT;
    public Transform MouthT => _mouthT;
    public GameObject GameObject => _gameObject;

    /// <summary>
    /// True while the right hand is showing an item. ShowHeldItem can clear it while _curHeldItem
    /// still refers to the item, so it does not always match having an item.
    /// </summary>
    public bool IsHoldingItem => _isHoldingItem;

    #endregion

    #region EVENTS

    /// <summary>
    /// Outgoing notifications. Each is invoked directly with no null check, so a listener must be
    /// attached before the path that raises it runs. OnShowHintUse receives the aimed IHintable's
    /// text and world position, and it is raised again every frame the target stays hintable.
    /// </summary>
    public System.Action<string, Vector3> OnShowHintUse;
    public System.Action OnHideHintUse;
    /// <summary>
    /// Raised as (false, false) from CheckControls when ACTION is pressed while _isTalking is set.
    /// </summary>
    public System.Action<bool, bool> OnSkipDialog;
    /// <summary>
    /// The second argument is _throwForce times the camera forward, so it carries the force of the
    /// last throw, or zero before any throw.
    /// </summary>
    public System.Action<InventoryItem, Vector3> OnItemTaken;
    public System.Action<Vector3> OnItemThrown;
    public System.Action<bool> OnItemShown;
    /// <summary>
    /// Receives a product id, taken from a PriceTag or, through a ProductScanner, from
    /// InventoryManager's in-hand item.
    /// </summary>
    public System.Action<int> OnShowPrice;



    #endregion

    #region FIELDS

    public enum Action
    {
        USE,
        TALK,
        SIT
    }

    /// <summary>
    /// States of the FixedUpdate movement switch. Sitting runs ENTERING_SITTING, then SITTING, then
    /// EXITING_SITTING, then back to WALKING through ExitSit. CLIMBING is entered from WALKING when
    /// something on the climbing layer lies within _climbDist ahead while pushing forward.
    /// </summary>
    public enum Movement
    {
        WALKING,
        CLIMBING,
        ENTERING_SITTING,
        SITTING,
        EXITING_SITTING
    }

    /// <summary>
    /// Set from outside to make the next CheckControls call return without reading any input.
    /// CheckControls clears it on that call, so it skips exactly one frame.
    /// </summary>
    public bool IsSkippingControlsFrame;

    #region SERIALIZED

    #region PLAYER STUFF

    [SerializeField] private PlayerCamera _pCamera;
    /// <summary>
    /// Optional. LateUpdate copies the head rotation onto it only when it is assigned.
    /// </summary>
    [SerializeField] private Transform _bgCameraT;
    /// <summary>
    /// _headT carries the camera and is what PlayerLook, camera locks and sitting rotate. _lookAtT
    /// is only read by GetLookAtPosition.
    /// </summary>
    [SerializeField] private Transform _headT, _mouthT, _lookAtT;
    [SerializeField] private PlayerLook _mouseLook;

    [Header("Hands")]
    [SerializeField] private Transform _leftHandT;
    [SerializeField] private Transform _rightHandT, _rightArmT;
    /// <summary>
    /// Items are parented here through InventoryItem.Use, and CheckIfHeld tests an object's parent
    /// against it.
    /// </summary>
    [SerializeField] private Transform _heldItemJoint;
    [SerializeField] private PlayerRightHand _rightHand;
    /// <summary>
    /// Offset from the joint's starting local position to its charged position. Init stores both
    /// ends, for example an initial (0, 0, 0) gives a charged (0, 0.3, -0.1).
    /// </summary>
    private static Vector3 _chargeHeldPosDelta = new Vector3(0f, 0.3f, -0.1f);

    [Header("Curves")]
    [SerializeField] private AnimationCurve _chargeCurve;
    /// <summary>
    /// Each curve is evaluated on a 0..1 timer. For example, _chargeForceCurve maps _chargeT to the
    /// blend between the minimum and maximum throw force, and _lookCurve eases camera locks.
    /// </summary>
    [SerializeField] private AnimationCurve _lookCurve, _handCurve, _sitCurve, _enterSitCurve, _returnCameraDirCurve, _eatCurve, _chargeForceCurve;

    [Header("Layers")]
    [SerializeField] private LayerMask _visionMask;
    [SerializeField] private LayerMask _visionMask_Murals;
    /// <summary>
    /// _climbingLayer is used by the forward climb rays, _crouchCheckLayer by the overhead crouch
    /// tests, and _moveLayer by the ground box cast in CheckMovement.
    /// </summary>
    [SerializeField] private LayerMask _climbingLayer, _crouchCheckLayer, _moveLayer;

    [Header("Misc.")]
    [SerializeField] private ProductHighlight _productHighlight;
    [SerializeField] private Animator _animator;
    [SerializeField] private ParticleSystem _munchParticles;
    [SerializeField] private CustomGlowRenderer _glowRenderer;

    [Header("Body")]
    [SerializeField] private GameObject[] _poses;
    [SerializeField] private int _idlePoseId, _sitPoseId;
    [SerializeField] private int[] _movePoseIds;
    /// <summary>
    /// Swayed around the up axis by _moveSitCurve while the player shuffles along a seat.
    /// </summary>
    [Space(5f)][SerializeField] private Transform _bodyJoint_T;
    [SerializeField] private AnimationCurve _moveSitCurve;
    /// <summary>
    /// Receives the vertical walk bob. It is reset to zero when the bob is off, when climbing
    /// starts and when sitting starts.
    /// </summary>
    [Space(5f)][SerializeField] private Transform _controllerJoint_T;
    [SerializeField] private AnimationCurve _walkAnimCurve;
    /// <summary>
    /// Yawed back and forth by _bodyWalkAnimCurve while walking, with the sign flipping on each
    /// pose change.
    /// </summary>
    [Space(5f)][SerializeField] private Transform _body_T;
    [SerializeField] private AnimationCurve _bodyWalkAnimCurve;

    [Header("Footprints")]
    [SerializeField] private GameObject _footprintPrefab;
    [SerializeField] private AnimationCurve _footprintShowCurve;
    /// <summary>
    /// _footprints_T marks the point between the feet. Snow prints land _footprintDistance_X to
    /// either side of it depending on _bodyWalkAnimSign.
    /// </summary>
    [SerializeField] private Transform _footprintContainer, _footprints_T;
    /// <summary>
    /// Index 0 plays when _bodyWalkAnimSign is -1 and index 1 otherwise, so it needs at least two
    /// entries. Init reads the base colour from index 0.
    /// </summary>
    [SerializeField] private ParticleSystem[] _footprints_Particles;

    #endregion

    #endregion

    #region NON-SERIALIZED
    #region PLAYER STUFF

    private const string _walkSpeedParameterName = "WalkCoef";
    /// <summary>
    /// Global shader property names. They are republished every time the camera moves, so character
    /// materials can read the camera direction and position.
    /// </summary>
    private const string _charMatCamDirTag = "_CameraDir";
    private const string _charMatCamPosTag = "_CameraPos";

    private GameObject _gameObject;
    private Transform _transform;
    private Rigidbody _rigidbody;
    private CharacterController _controller;
    private InventoryItem _curHeldItem;
    /// <summary>
    /// The _isToggle flags remember that a toggle press turned the state on, so it persists without
    /// holding the key. Holding the key in hold mode clears them.
    /// </summary>
    private bool _isRunning, _isToggleRunning, _isCrouching, _isToggleCrouching;
    private float _curLockLookTime;
    /// <summary>
    /// _isActive gates both update loops. The look lock stops mouse look, the movement lock skips
    /// CheckMovement, and the aim lock stops CheckAim and the ACTION-based use in CheckControls.
    /// </summary>
    private bool _isActive, _isLookLocked, _isMovementLocked, _isAimLocked;

    //Input
    private bool _useKeyPressed, _jumpFlag, _isJumping, _wasGrounded;

    private Vector3 _initialHeldPos;
    private Vector3 _chargeHeldPos;

    private Vector2 _movementInput;
    /// <summary>
    /// _movementDir holds the input-driven move plus its slope or ground-push y. Gravity builds up
    /// separately in _gravityVelocity, and their sum, _movementDir_Final, is what gets moved each
    /// physics step.
    /// </summary>
    private Vector3 _movementDir;
    private Vector3 _movementDir_Final;
    /// <summary>
    /// Reset to a single step of gravity (g times dt) on each grounded step and accumulated while
    /// airborne, so a fall starts slowly.
    /// </summary>
    private Vector3 _gravityVelocity = Vector3.zero;
    private const float _gravityMultiplier = 1f;
    private const float _fallMultiplier = 0.001f;
    private const float _climbSpeed = 2f;
    /// <summary>
    /// Downward push of 10 times dt per physics step, about 0.2 at a 0.02 step. It keeps the
    /// controller on slopes so isGrounded stays true.
    /// </summary>
    private const float _groundForce = 10f;
    /// <summary>
    /// Speeds are multiplied by the squared input magnitude. Full input gives 2.5 walking and 5.5
    /// running, and a half-tilted stick walking gives 0.25 times 2.5 = 0.625.
    /// </summary>
    private const float _runSpeed = 5.5f, _walkSpeed = 2.5f, _jumpSpeed = 5f, _slopeSpeed = 10f;

    //Collision
    private CollisionFlags _colFlags;
    /// <summary>
    /// Seconds for _chargeT to go from 0 to 1. It is clamped at 1, so holding longer adds no force.
    /// </summary>
    private const float _chargeTime = 0.5f;
    private const float _visionDist = 1.5f;
    private const float _visionDist_Murals = 100f;
    private const float _stepHeight = 0.05f;

    private Coroutine _kickFOV, _charge;
    /// <summary>
    /// Shared buffer of 5 hits for the aim and climb rays. RaycastNonAlloc does not sort its
    /// results, so CheckAim searches for the closest hit itself.
    /// </summary>
    private RaycastHit[] _useHits;
    /// <summary>
    /// The collider currently aimed at. It is compared with each new closest hit to detect a change
    /// of target, and CheckUsing acts on it.
    /// </summary>
    private Collider _hitCollider, _tempCollider;

    //Camera Lock
    private bool _isCameraLocking;
    private float _camLockT;
    private const float _lookTime = 0.5f;

    /// <summary>
    /// Data for an animated camera lock: the start and target rotations for the quaternion mode,
    /// the yaw and pitch angles with their axes for the angle mode, and the start direction both
    /// modes rotate.
    /// </summary>
    private Quaternion _lookStartRot, _lockLookRot;
    private Vector3 _lockLookDir, _lookStartDir;
    private Vector3 _lockLook_Right, _lockLook_Up;
    private float _lockLookAngle_X, _lockLookAngle_Y;
    private bool _isLockWithQuaternionLerp;

    //Hint
    private bool _isHintShown;
    private IHintable _hint;
    private Rigidbody _hintRigidbody;

    //Progress
    private bool _isWalking, _wasWalking;
    private bool _isClimbing, _isStep;
    private bool _isTalking, _isHoldingItem, _isEatingItem, _hasBitten, _isChargingItem;
    private const float _minThrowForce = 0.5f, _maxThrowForce = 15f;

    //Climbing
    private const float _climbDist = 0.35f;
    private bool _isReturningCameraDirection;
    private float _returnCamT;
    private const float _returnCameraDirectionTime = 0.2f;
    /// <summary>
    /// Head yaw and roll captured at the end of a climb, stored in -180..180 so easing them to 0
    /// takes the short way.
    /// </summary>
    private float _initialReturnCamY, _initialReturnCamZ;
    private Vector3 _tempDir;

    #region SITTING
    private Vector3 _initialCamPos;
    #endregion

    #region EATING
    private const float _eatTime = 0.25f;
    /// <summary>
    /// Hand pose at the peak of a bite. OnEatingHeldItem blends toward it from the grab pose using
    /// _eatCurve.
    /// </summary>
    private const float _handEatAngle_Y = -60f, _handEatPos_X = 0.215f, _handEatPos_Z = -0.05f;
    private const int _minMunchParticlesCount = 25;
    private const int _maxMunchParticlesCount = 50;
    private WaitForSeconds _eatWait;

    #endregion

    #endregion

    #region PROGRESS STUFF

    #region SITTING
    private Action _playerHintAction;
    private Movement _curMovement;
    private Sitter _curSitter;
    private Vector3 _curSitPoint;
    private Vector3 _curSitDir;
    private Vector3 _initialSitPos;
    private Vector3 _initialSitDir;
    /// <summary>
    /// Parameter along the sitter path, from 0 to 1. It wraps on looped paths and is clamped on
    /// open ones.
    /// </summary>
    private float _curSitPosPercent;
    /// <summary>
    /// Progress of entering or leaving a seat. Both phases reuse it, and each starts it at 0.
    /// </summary>
    private float _sitT;
    /// <summary>
    /// Sit samples the path at i / 10 for i = 0..9 to find the nearest seat point, so the 1.0 end
    /// is never sampled.
    /// </summary>
    private const int _sitPointsCount = 10;
    private const float _enterSitTime = 0.7f;
    /// <summary>
    /// World units per second. It is divided by PathLength to get a parameter step.
    /// </summary>
    private const float _sitMoveSpeed = 0.5f;
    /// <summary>
    /// Height of the hop added by _enterSitCurve while entering or leaving a seat.
    /// </summary>
    private const float _enterSitY = 0.5f;
    #endregion

    #region CROUCHING

    private bool _isRunActivated, _isCrouchActivated;
    /// <summary>
    /// Uniform scale left by the last crouch update: 1 when standing, 0.1 when fully crouched.
    /// Sitting shrinks from it and returns to it.
    /// </summary>
    private float _lastCrouchScale = 1f;

    //Crouching
    private bool _isCrouchKeyPressed;
    private Ray _crouchRay;
    /// <summary>
    /// _crouchHits holds a single hit, so the overhead ray only reports one.
    /// </summary>
    private RaycastHit[] _crouchHits, _heldHandHits;
    private Collider[] _testColliders;
    /// <summary>
    /// Toggle presses are latched from input in Update and consumed in FixedUpdate by
    /// CheckCrouching and GetMovementInput, so a press between physics steps is kept.
    /// </summary>
    private bool _isPressed_ToggleRun, _isPressed_ToggleCrouch;
    private int _pressCount_ToggleRun, _pressCount_ToggleCrouch;
    private bool _isThrowLocked;

    /// <summary>
    /// Fractions of full size: crouching scales the whole player to 0.1, sitting to 0.5.
    /// </summary>
    private const float _crouchScale = 0.1f, _sitScale = 0.5f;
    /// <summary>
    /// The near clip plane is scaled between these as the player shrinks, so nearby geometry isn't
    /// clipped when small.
    /// </summary>
    private const float _crouchNearClippingPlane = 0.005f, _defNearClippingPlane = 0.01f;
    #endregion

    #region WALKING
    private bool _isPathWalking;
    private NavPath _walkPath;
    private float _walkTime;
    private AnimationCurve _walkCurve;
    private float _walkT;

    #endregion
    #endregion

    #region ANIM STUFF
    /// <summary>
    /// _crouchCoef is the fraction of the gap to the target scale closed on each physics step.
    /// Going from 1 toward 0.1 gives 0.73, then about 0.541, and so on.
    /// </summary>
    private const float _crouchCoef = 0.3f, _crouchTime = 0.3f, _crouchSpeedCoef = 0.5f;
    private const float _handIdleAngle = 180f, _handMoveAngle_Min = 160f, _handMoveAngle_Max = 200f;
    private const float _handClimbAngle_Min = 75f, _handClimbAngle_Max = 105f;
    private const float _handGrabAngle_X = 90f, _handGrabAngle_Y = -10f, _handGrabAngle_Z = 0f;
    private const float _handGrabPos_X = 0.15f, _handGrabPos_Y = 0.63f, _handGrabPos_Z = -0.025f;
    private const float _handThrowAngle_X = 45f, _handThrowAngle_Z = -30f, _handClimbAngle = 90f;
    private const float _rightArmGrabAngle = -145f, _rightArmDefAngle = -100f;
    /// <summary>
    /// Hand-swing period in seconds at walk and at run. CheckMovement blends between them by speed.
    /// </summary>
    private const float _handAnimTime = 1f, _handRunAnimTime = 0.5f;
    private const float _bodyMoveAnimTime = 0.5f, _bodyRunAnimTime = 0.25f;
    private const float _heldHandColliderRadius = 0.55f;
    private const float _moveSitAngle = 15f, _moveSitTime = 0.5f;
    /// <summary>
    /// Bob amplitude as a fraction of player scale. Running scales it by 0.5.
    /// </summary>
    private const float _walkAnimHeight = 0.02f, _walkAnimHeight_SpeedCoef = 0.5f, _walkAnimTime = 0.5f;
    private const float _stepSoundTime = 0.3f;
    private const float _bodyWalkAnimAngle = 2f, _bodyRunAnimAngle = 5f;
    private const float _bodyWalkAnimTime = 1f;
    private float _crouchT, _moveSitT;
    private float _walkAnimT;

    //Animation stuff
    private float _chargeT, _throwForce;
    /// <summary>
    /// _handT and _bodyT are 0..1 phases that wrap. The _cur times and angle are the speed-blended
    /// periods and sway.
    /// </summary>
    private float _handT, _curHandAnimTime;
    private float _bodyT, _curBodyAnimTime, _curBodyAnimAngle;
    private int _curBodyPoseId, _curBodyMovePoseId;
    #endregion

    //Footprints
    private bool _hasWalkAnimation;
    /// <summary>
    /// Flips between +1 and -1 on each body pose change or path step. It picks the footprint side,
    /// the particle system and the sign of the step sound's stereo pan.
    /// </summary>
    private float _bodyWalkAnimSign = 1f;
    /// <summary>
    /// Size of the footprint pool. Prints are reused round-robin through _curFootprintId, so the
    /// 17th print takes over the first.
    /// </summary>
    private const int _footprintsCount = 16;
    private const float _footprintDistance_X = 0.06f;
    private Footprint[] _footprints;
    private int _curFootprintId;

    #region Lift
    /// <summary>
    /// OnLifted's push is added only while gravity velocity is below 3 m/s, which caps lifting
    /// speed.
    /// </summary>
    private const float _liftSpeedCap = 3f;
    private bool _isLifted;
    private Vector3 _liftDir;
    private float _curLiftSpeed;
    #endregion

    #region Eat

    private float _eatT;

    #endregion

    /// <summary>
    /// Accumulates in units of _stepSoundTime. At 1 a step sound is due.
    /// </summary>
    private float _stepSoundT;


    /// <summary>
    /// MainModule is a struct view onto the particle system. It is stored in a variable before
    /// startColor is set, which is how the setting reaches the system.
    /// </summary>
    private ParticleSystem.MainModule _footprintsParticles_Main;
    private Color _footprintsParticles_Color;

    /// <summary>
    /// Pooled snow print. Show places it 0.1 below the surface along its up; Update raises it to
    /// the surface along ShowCurve over 5 seconds, then hides it.
    /// </summary>
    public class Footprint
    {
        #region FIELDS

        /// <summary>
        /// Tint blend from white at 0 toward black at 1. CheckMovement uses the same value to tint
        /// the snow particles.
        /// </summary>
        public static float LightCoef;
        public static AnimationCurve ShowCurve;
        private const float _showTime = 5f;
        private const float _showStartPos_Y = -0.1f;
        private const string _colorName = "_Color";

        #endregion

        #region NON-SERIALIZED

        private GameObject _gameObject;
        private Transform _transform;
        private Renderer _renderer;
        private float _t;
        private bool _isActive;
        private Vector3 _startPos, _endPos;

        #endregion
        #region CONSTRUCTORS

        /// <summary>
        /// Expects the renderer on the prefab instance's first child.
        /// </summary>
        public Footprint(GameObject go)
        {
            _gameObject = go;
            _transform = go.transform;
            _renderer = _transform.GetChild(0).GetComponent<Renderer>();
        }

        #endregion
        #region METHODS

        /// <summary>
        /// Advances by 1/5 per second. On reaching 1 it hides the print but still sets the final
        /// position, so it ends exactly on the surface.
        /// </summary>
        private void OnShow()
        {
            _t += Time.deltaTime / _showTime;
            if (_t >= 1f)
            {
                _t = 1f;
                Hide();
            }
            _transform.position = Vector3.Lerp(_startPos, _endPos, ShowCurve.Evaluate(_t));
        }

        private void Hide()
        {
            _isActive = false;
            _gameObject.SetActive(false);
        }

        /// <summary>
        /// Sets up first, so the below-surface offset follows the new normal. Calling .material
        /// gives each renderer its own material instance, so prints don't share a colour.
        /// </summary>
        public void Show(Vector3 pos, Vector3 up)
        {
            _transform.up = up;
            _startPos = pos + _transform.up * _showStartPos_Y;
            _endPos = pos;
            _renderer.material.SetColor(_colorName, Color.Lerp(Color.white, Color.black, LightCoef));
            _transform.position = _startPos;
            _gameObject.SetActive(true);
            _t = 0f;
            _isActive = true;
        }

        /// <summary>
        /// Not a Unity callback. Player.UpdateFootprints calls it for every pooled print each
        /// frame.
        /// </summary>
        public void Update()
        {
            if (_isActive)
                OnShow();
        }

        #endregion
    }
    #endregion

    #endregion

    #region LIFECYCLE

    /// <summary>
    /// Clears the static settings callbacks so VideoSettingsManager stops calling into this
    /// destroyed player.
    /// </summary>
    private void OnDestroy()
    {
        VideoSettingsManager.OnWalkAnimationChanged_Callback = null;
        VideoSettingsManager.OnFOVChanged_Callback = null;
    }

    /// <summary>
    /// Scripted camera work runs first (return from climb, path walk, lock-on), then mouse look if
    /// allowed. Aim is checked before controls, so CheckUsing acts on the target found this frame.
    /// </summary>
    private void Update()
    {
        if (_isActive)
        {
            if (_isReturningCameraDirection)
                OnReturnCameraDirection();

            if (_isPathWalking)
                OnWalkPath();

            if (_isCameraLocking)
                OnCameraLockOnPoint();

            // Mouse look runs in both Update and FixedUpdate. It turns only the head while sitting
            // or climbing, and the body and head through RotateView while walking.
            if (!_isLookLocked)
            {
                if (_curMovement == Movement.SITTING || _curMovement == Movement.CLIMBING)
                    _mouseLook.CameraLookRotation(_headT);
                else if (_curMovement == Movement.WALKING)
                    RotateView();
            }

            if (!_isAimLocked)
                CheckAim();

            CheckControls();

            UpdateFootprints();
        }
    }

    private void FixedUpdate()
    {
        if (_isActive)
        {
            // CheckMovement reads input, applies crouch and run, and moves the
            // CharacterController. It is skipped entirely under a movement lock.
            if (!_isMovementLocked)
                CheckMovement();

            if (!_isLookLocked)
            {
                if (_curMovement == Movement.SITTING || _curMovement == Movement.CLIMBING)
                    _mouseLook.CameraLookRotation(_headT);
                else if (_curMovement == Movement.WALKING)
                    RotateView();
            }

        }
    }

    /// <summary>
    /// Publishes the camera direction and position after all movement for the frame, then keeps the
    /// background camera's rotation matched to the head.
    /// </summary>
    private void LateUpdate()
    {
        Shader.SetGlobalVector(_charMatCamDirTag, _pCamera.Transform.forward);
        Shader.SetGlobalVector(_charMatCamPosTag, _pCamera.Transform.position);

        if (_bgCameraT != null)
            UpdateBgCamera();
    }

    /// <summary>
    /// Must be called once before the player does anything. _isActive stays false until the end, so
    /// both update loops are idle until setup is complete.
    /// </summary>
    public void Init()
    {
        _eatWait = new WaitForSeconds(_eatTime);

        _gameObject = gameObject;
        _transform = transform;
        _controller = GetComponent<CharacterController>();
        _rigidbody = GetComponent<Rigidbody>();

        _mouseLook.Init(_transform, _headT);
        _rightHand.Init();
        // Head position in the player's local space.
        _initialCamPos = _transform.InverseTransformPoint(_headT.position);
        _useHits = new RaycastHit[5];
        _crouchRay = new Ray();
        _crouchHits = new RaycastHit[1];
        _heldHandHits = new RaycastHit[3];
        _initialHeldPos = _heldItemJoint.localPosition;
        _chargeHeldPos = _initialHeldPos + _chargeHeldPosDelta;

        // ObjectManager hands items to the player through OnObtainItem.
        ObjectManager.AddPlayerListener(OnObtainItem);

        _headT.gameObject.SetActive(true);

        InitializeFootprints();
        _testColliders = new Collider[5];

        // Base colour that the snow particles are tinted from at each step.
        _footprintsParticles_Color = _footprints_Particles[0].main.startColor.color;

        // Reads the current settings, then registers for changes. Both callbacks are static slots
        // that OnDestroy clears.
        _hasWalkAnimation = VideoSettingsManager.HasWalkAnimation;
        VideoSettingsManager.OnWalkAnimationChanged_Callback = OnWalkAnimationChanged;
        _pCamera.SetFOV(VideoSettingsManager.CurrentFOV);
        VideoSettingsManager.OnFOVChanged_Callback = OnFOVChanged;
        _isActive = true;
    }

    /// <summary>
    /// Publishes the show curve to the static Footprint field, then instantiates _footprintsCount
    /// prefabs under the container and wraps each one.
    /// </summary>
    private void InitializeFootprints()
    {
        Footprint.ShowCurve = _footprintShowCurve;
        _footprints = new Footprint[_footprintsCount];

        GameObject footprintGo;
        for (int i = 0; i < _footprintsCount; i++)
        {
            footprintGo = Instantiate(_footprintPrefab, _footprintContainer);
            _footprints[i] = new Footprint(footprintGo);
        }
    }

    /// <summary>
    /// SetActive on this GameObject; while it is off, Unity stops calling Update, FixedUpdate and
    /// LateUpdate.
    /// </summary>
    public void Activate()
    {
        gameObject.SetActive(true);
    }

    public void Deactivate()
    {
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Pausing clears _isActive, which freezes Update, FixedUpdate and OnLifted. LateUpdate still
    /// republishes the camera values.
    /// </summary>
    public void OnPause(bool state)
    {
        _isActive = !state;
    }

    #endregion

    #region METHODS

    #region SITTING

    /// <summary>
    /// Advances the lock-on over _curLockLookTime seconds. Quaternion mode blends from identity to
    /// the full from-to rotation. Angle mode scales the stored yaw and pitch, so with yaw 90, pitch
    /// -30 and a curve value of 0.5 the head turns 45 and tips -15 from where it started.
    /// </summary>
    private void OnCameraLockOnPoint()
    {
        _camLockT += Time.deltaTime / _curLockLookTime;
        if (_camLockT > 1f)
        {
            _camLockT = 1f;
            _isCameraLocking = false;
        }

        if (_isLockWithQuaternionLerp)
        {
            _headT.forward = Quaternion.Lerp(_lookStartRot, _lockLookRot, _lookCurve.Evaluate(_camLockT)) * _lookStartDir;
        }
        else
        {
            _headT.forward = Quaternion.AngleAxis(_lockLookAngle_X * _lookCurve.Evaluate(_camLockT), _lockLook_Right) *
            Quaternion.AngleAxis(_lockLookAngle_Y * _lookCurve.Evaluate(_camLockT), _lockLook_Up) * _lookStartDir;
        }
    }

    private void UpdateBgCamera()
    {
        _bgCameraT.rotation = _headT.rotation;
    }

    /// <summary>
    /// Moves the player along _walkPath over _walkTime seconds, with _walkCurve mapping time to the
    /// path parameter. At the end everything is clamped to 1 and walking stops. A step sound plays
    /// every 0.3 s, panned to alternate sides.
    /// </summary>
    private void OnWalkPath()
    {
        // The modulo keeps the bob phase in 0..1 while the path is walked.
        _walkAnimT = (_walkAnimT + (Time.deltaTime / _walkAnimTime)) % 1f;
        _stepSoundT += Time.deltaTime / _stepSoundTime;
        _walkT += Time.deltaTime / _walkTime;
        if (_walkT >= 1f)
        {
            _walkT = 1f;
            _walkAnimT = 1f;
            _stepSoundT = 1f;
            _isPathWalking = false;
        }

        if (_stepSoundT >= 1f)
        {
            _stepSoundT = 0f;
            _bodyWalkAnimSign *= -1f;
            SFX stepSound = SFX.STEP_DEFAULT;

            float volume = Random.Range(0.5f, 1.5f);
            AudioManager.instance.PlaySFX(stepSound, volume, _bodyWalkAnimSign < 0f ? Random.Range(-0.5f, -0.05f) : Random.Range(0.05f, 0.5f));
        }
        // Position and facing are set directly, bypassing the CharacterController's collision.
        _transform.position = _walkPath.GetPoint(_walkCurve.Evaluate(_walkT));
        _transform.forward = _walkPath.GetForwardDirection(_walkCurve.Evaluate(_walkT));

        if (_hasWalkAnimation)
        {
            // Bob height is 0.02 times the player's scale times the curve. The speed and crouch
            // factors here both come to 1.
            _controllerJoint_T.localPosition = _walkAnimHeight *
                Mathf.Lerp(1f, _walkAnimHeight_SpeedCoef, 0f) * 1f *
                 _transform.localScale.y *
                     _walkAnimCurve.Evaluate(_walkAnimT) * Vector3.up;
        }
        else
        {
            _controllerJoint_T.localPosition = Vector3.zero;
        }
    }

    #endregion

    /// <summary>
    /// Reads per-frame actions. While talking, only the dialog skip is handled. Otherwise toggle
    /// presses are latched for FixedUpdate, then use, show, throw and eat are tried in order.
    /// </summary>
    private void CheckControls()
    {
        if (IsSkippingControlsFrame)
        {
            IsSkippingControlsFrame = false;
            return;
        }

        if (_isTalking)
        {
            if (InputManager.CheckButtonDown(InputManager.Action.ACTION))
            {
                OnSkipDialog( false, false );
            }
        }
        else
        {
            if (!_isPressed_ToggleRun)
                _isPressed_ToggleRun = (InputManager.KeyboardToggle_Run && InputManager.CheckButtonDown(InputManager.Action.RUN))
                || InputManager.CheckButtonDown(InputManager.Action.TOGGLE_RUN) ? true : false;

            if (!_isPressed_ToggleCrouch)
                _isPressed_ToggleCrouch = (InputManager.KeyboardToggle_Crouch && InputManager.CheckButtonDown(InputManager.Action.CROUCH))
                || InputManager.CheckButtonDown(InputManager.Action.TOGGLE_CROUCH) ? true : false;

            // A successful use consumes the press, so the same ACTION press can't also start
            // eating.
            bool useCheck = false;
            if (!_isAimLocked && InputManager.CheckButtonDown(InputManager.Action.ACTION))
                useCheck = CheckUsing();

            if (!useCheck)
            {
                if (InputManager.CheckButtonDown(InputManager.Action.ACTION))
                {
                    // Eating starts only with an unthrown, uneaten EatableItem in hand and no bite
                    // already running.
                    if (_isHoldingItem && !_isChargingItem && _curHeldItem is EatableItem && !(_curHeldItem as EatableItem).CheckIfEaten() && !_isEatingItem)
                        EatHeldItem();
                }
                else if (InputManager.CheckButtonDown(InputManager.Action.ITEM_SHOW))
                {
                    ShowHeldItem();
                }
                else if (_isHoldingItem && !_isEatingItem && !_isThrowLocked)
                {
                    // Pressing throw starts charging and releasing throws. ChargeHeldItem runs on
                    // every charging frame, including the press frame.
                    if (!_isChargingItem && InputManager.CheckButtonDown(InputManager.Action.ITEM_THROW))
                        _isChargingItem = true;
                    else if (_isChargingItem && InputManager.CheckButtonUp(InputManager.Action.ITEM_THROW))
                        ThrowHeldItem();

                    if (_isChargingItem)
                        ChargeHeldItem();
                }
                else if (_isHoldingItem && _isEatingItem)
                {
                    OnEatingHeldItem();
                }
            }
        }
    }

    /// <summary>
    /// Latches the Jump button until it is used, and clears _isJumping and the vertical move when
    /// the controller lands.
    /// </summary>
    private void CheckJumping()
    {
        if (!_jumpFlag && !_isJumping)
        {
            _jumpFlag = Input.GetButtonDown("Jump");
        }

        if (_isJumping && _controller.isGrounded)
        {
            _movementDir.y = 0f;

            _isJumping = false;
        }
    }

    /// <summary>
    /// Casts the aim ray and finds the closest hit. It resolves an IHintable (on the hit's
    /// rigidbody if there is one, otherwise on the collider), updates highlighting, and raises show
    /// or hide hint events. When the ray misses and the murals quest is in progress, a longer ray
    /// looks for Mural targets.
    /// </summary>
    private void CheckAim()
    {
        bool zeroOut = false;
        // Results come back unsorted, so the loop below picks the shortest distance.
        int rayCount = Physics.RaycastNonAlloc(_headT.position, _headT.forward, _useHits, _visionDist, _visionMask);
        if (rayCount > 0)
        {
            float minDist = float.MaxValue;
            int closestHitId = 0;
            for (int i = 0; i < rayCount; i++)
            {
                if (_useHits[i].distance < minDist)
                {
                    closestHitId = i;
                    minDist = _useHits[i].distance;
                }
            }

            // An Untagged target counts as nothing. The tag is read from the attached rigidbody
            // when there is one, otherwise from the collider.
            zeroOut = (_useHits[closestHitId].collider.attachedRigidbody == null && _useHits[closestHitId].collider.CompareTag("Untagged"))
            || (_useHits[closestHitId].collider.attachedRigidbody != null && _useHits[closestHitId].collider.attachedRigidbody.CompareTag("Untagged"));

            if (!zeroOut)
            {
                // On a change of target the old hint is unhighlighted before the new one is
                // resolved, so only one object stays highlighted.
                if (_hitCollider == null || (_hitCollider != null && _hitCollider != _useHits[closestHitId].collider))
                {
                    if (_hint != null)
                    {
                        _hint.OnHinted(false);
                    }

                    _hitCollider = _useHits[closestHitId].collider;
                    _hintRigidbody = _hitCollider.attachedRigidbody;
                    if (_hintRigidbody != null)
                    {
                        _hint = _hintRigidbody.GetComponent<IHintable>();
                    }
                    else
                    {
                        _hint = _hitCollider.GetComponent<IHintable>();
                    }

                    // The hit carries no IHintable, so the target is dropped and the method
                    // returns before its end-of-method cleanup.
                    if (_hint == null)
                    {
                        _hitCollider = null;
                        _hintRigidbody = null;

                        return;
                    }

                    if (_hint.CheckHintable())
                        _hint.OnHinted(true);
                    else
                        _hint.OnHinted(false);
                }
                else if (_hint != null && !_hint.CheckHintable())
                {
                    _hint.OnHinted(false);
                }

                if (_hint.CheckHintable())
                {
                    _isHintShown = true;
                    OnShowHintUse(_hint.GetHintText(), _hint.GetHintPosition());
                }
                else if (_isHintShown)
                {
                    _isHintShown = false;
                    OnHideHintUse();
                }
            }
        }

        // Reuses _useHits and rayCount, so the final clear-out sees the murals result. Here
        // zeroOut means the target is not tagged Mural.
        if (rayCount == 0 && GameEventsManager.CheckIfEventHappened(GameEventTypes.INPROGRESS_QUEST_MURALS))
        {
            rayCount = Physics.RaycastNonAlloc(_headT.position, _headT.forward, _useHits, _visionDist_Murals, _visionMask_Murals);
            if (rayCount > 0)
            {
                float minDist = float.MaxValue;
                int closestHitId = 0;
                for (int i = 0; i < rayCount; i++)
                {
                    if (_useHits[i].distance < minDist)
                    {
                        closestHitId = i;
                        minDist = _useHits[i].distance;
                    }
                }

                zeroOut = (_useHits[closestHitId].collider.attachedRigidbody == null && !_useHits[closestHitId].collider.CompareTag("Mural"))
                || (_useHits[closestHitId].collider.attachedRigidbody != null && !_useHits[closestHitId].collider.attachedRigidbody.CompareTag("Mural"));

                if (!zeroOut)
                {
                    if (_hitCollider == null || (_hitCollider != null && _hitCollider != _useHits[closestHitId].collider))
                    {
                        if (_hint != null)
                        {
                            _hint.OnHinted(false);
                        }

                        _hitCollider = _useHits[closestHitId].collider;
                        _hintRigidbody = _hitCollider.attachedRigidbody;
                        if (_hintRigidbody != null)
                        {
                            _hint = _hintRigidbody.GetComponent<IHintable>();
                        }
                        else
                        {
                            _hint = _hitCollider.GetComponent<IHintable>();
                        }

                        if (_hint == null)
                        {
                            _hitCollider = null;
                            _hintRigidbody = null;

                            return;
                        }

                        if (_hint.CheckHintable())
                            _hint.OnHinted(true);
                        else
                            _hint.OnHinted(false);
                    }

                    if (_hint.CheckHintable())
                    {
                        _isHintShown = true;
                        OnShowHintUse(_hint.GetHintText(), _hint.GetHintPosition());
                    }
                    else if (_isHintShown)
                    {
                        _isHintShown = false;
                        OnHideHintUse();
                    }
                }
            }
        }

        // Nothing was hit, or the target was rejected. Any shown hint is hidden and unhighlighted,
        // and the cached target is cleared so the next hit counts as new.
        if (rayCount == 0 || zeroOut)
        {
            if (_isHintShown)
            {
                if (_hint != null)
                {
                    _hint.OnHinted(false);
                }

                _isHintShown = false;
                OnHideHintUse();
            }

            _hitCollider = null;
            _hintRigidbody = null;

            _hint = null;
        }

        _useKeyPressed = false;
    }

    /// <summary>
    /// Acts on the aimed target by tag, in order: Item (on the rigidbody or the collider) is
    /// grabbed, Character or Cat is used, Sitter starts sitting, PriceTag and ProductScanner show a
    /// price, Object or Mural is used. It returns true when the press was consumed.
    /// </summary>
    private bool CheckUsing()
    {
        if (_hitCollider != null)
        {
            if ((_hintRigidbody != null && _hintRigidbody.CompareTag("Item")) || _hitCollider.CompareTag("Item"))
            {
                _isHoldingItem = true;

                _rightHand.ActivateHandCheck();

                _rightHandT.localPosition = _handGrabPos_X * Vector3.right + _handGrabPos_Y * Vector3.up + _handGrabPos_Z * Vector3.forward;
                _rightHandT.localRotation = Quaternion.Euler(_handGrabAngle_X * Vector3.right + _handGrabAngle_Y * Vector3.up);
                _rightArmT.localRotation = Quaternion.Euler(_rightArmGrabAngle * Vector3.up);

                if (_hintRigidbody != null)
                {
                    _curHeldItem = _hintRigidbody.GetComponent<InventoryItem>();
                }
                else
                {
                    _curHeldItem = _hitCollider.GetComponent<InventoryItem>();
                }
                _curHeldItem.Use(_heldItemJoint);
                // The held item's Use has already parented it to the hand joint. Listeners get the
                // item and the current look vector.
                OnItemTaken(_curHeldItem, _throwForce * GetLookDirection());

                OnHideHintUse();
                return true;
            }
            else if ((_hintRigidbody != null && _hintRigidbody.CompareTag("Character")) || (_hintRigidbody != null && _hintRigidbody.CompareTag("Cat")))
            {
                // Cat-tagged rigidbodies are also expected to carry a Character component.
                _hintRigidbody.GetComponent<Character>().Use(null);
                return true;
            }
            else if (_hintRigidbody != null && _hintRigidbody.CompareTag("Sitter"))
            {
                _curSitter = _hintRigidbody.GetComponent<Sitter>();
                Sit();
                OnHideHintUse();
                return true;
            }
            else if (_hitCollider.CompareTag("PriceTag"))
            {
                // The hint is hidden even when the tag is not usable, and the press still counts
                // as consumed.
                PriceTag priceTag = _hitCollider.GetComponent<PriceTag>();
                if (priceTag.CheckUsable())
                    OnShowPrice(priceTag.ProductId);

                OnHideHintUse();
                return true;
            }
            else if (_hintRigidbody != null && _hintRigidbody.CompareTag("ProductScanner"))
            {
                ProductScanner scanner = _hintRigidbody.GetComponent<ProductScanner>();
                if (scanner.CheckUsable())
                {
                    scanner.Use(null);
                    // Scanning reports the id of the item currently in hand, not the scanner's own
                    // product.
                    OnShowPrice(InventoryManager.instance.GetInHandItemId());
                }

                OnHideHintUse();
                return true;
            }
            else if (_hintRigidbody != null)
            {
                // Untagged or other tags fall through and return false, leaving the press to the
                // eat, show and throw handling.
                if (_hintRigidbody.CompareTag("Object") || _hintRigidbody.CompareTag("Mural"))
                {
                    _hintRigidbody.GetComponent<UsableObject>().Use(null);
                    OnHideHintUse();
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// The physics-step movement state machine. Walking handles slopes, crouch, bob, pose cycling,
    /// gravity, lifting and surface step sounds. Climbing, entering, sitting and exiting each drive
    /// the transform or controller in their own way.
    /// </summary>
    private void CheckMovement()
    {
        Vector3 temp;
        bool isStep = false;
        GetMovementInput(out float inputMagnitude);
        float scale;
        switch (_curMovement)
        {
            case Movement.WALKING:
                // Input in the player's local axes, not yet scaled by speed.
                temp = _transform.forward * _movementInput.y + _transform.right * _movementInput.x;
                float radius = _controller.radius * _transform.localScale.y * 0.5f;
                // Box cast down from half the player's height plus the skin width, moved ahead by
                // this step's motion. It reaches half the height plus skin plus 0.1, looking for
                // ground under the next position. The result hit2 supplies the slope normal and
                // the surface tag.
                if (Physics.BoxCast(_transform.position + Vector3.up * (_controller.height * _transform.localScale.y * 0.5f + _controller.skinWidth) + temp * inputMagnitude * Time.fixedDeltaTime,
                     new Vector3(radius, radius * 0.5f, radius),
                      Vector3.down, out RaycastHit hit2, _transform.rotation, (_controller.height * _transform.localScale.y) * 0.5f + _controller.skinWidth + _crouchScale, _moveLayer))
                {
                }

                // Projecting onto the ground plane lets the player walk along slopes. Normalizing
                // leaves the speed entirely to inputMagnitude.
                temp = Vector3.ProjectOnPlane(temp, hit2.normal).normalized;

                CheckCrouching();

                // Crouching slows movement: the factor runs from 1 at scale 1 to 0.5 at scale 0.1.
                // A walk of 2.5 while fully crouched becomes 1.25.
                inputMagnitude = inputMagnitude * Mathf.Lerp(0.5f, 1f, (_lastCrouchScale - _crouchScale) / 0.9f);
                _movementDir.x = temp.x * inputMagnitude;
                _movementDir.z = temp.z * inputMagnitude;

                // The bob phase advances every step, faster when running. The idle branch below
                // settles it.
                _walkAnimT += Time.fixedDeltaTime / (_isRunning ? _bodyRunAnimTime : _walkAnimTime);

                _stepSoundT += Time.fixedDeltaTime / _stepSoundTime;
                // Idle: the hands return to their rest angle, the idle pose is shown, and the next
                // movement restarts the hand swing from phase 0.25.
                if (_movementDir.x == 0f && _movementDir.z == 0f)
                {
                    _handT = 0.25f;
                    _leftHandT.localRotation = Quaternion.Euler(Vector3.right * _handIdleAngle);
                    if (!_isHoldingItem)
                        _rightHandT.localRotation = Quaternion.Euler(Vector3.right * _handIdleAngle);

                    _bodyT = 1f;
                    _curBodyMovePoseId = 0;
                    _poses[_curBodyPoseId].SetActive(false);
                    _curBodyPoseId = _idlePoseId;
                    _poses[_curBodyPoseId].SetActive(true);

                    // An early phase is mirrored (0.3 becomes 0.7) and anything past 1 is clamped.
                    // While standing, the phase runs to 1 and rests there.
                    if (_walkAnimT < 0.5f)
                    {
                        _walkAnimT = 1f - _walkAnimT;
                    }
                    else if (_walkAnimT >= 1f)
                    {
                        _walkAnimT = 1f;
                    }
                }
                else
                {
                    // Blend factor (speed - 2.5) / 3, clamped by Lerp. Walking or slower gives the
                    // walk timings, full running gives the run timings. A crouched run counts as
                    // slower.
                    _curHandAnimTime = Mathf.Lerp(_handAnimTime, _handRunAnimTime, (inputMagnitude - _walkSpeed) / (_runSpeed - _walkSpeed));
                    _curBodyAnimTime = Mathf.Lerp(_bodyMoveAnimTime, _bodyRunAnimTime, (inputMagnitude - _walkSpeed) / (_runSpeed - _walkSpeed));
                    _curBodyAnimAngle = Mathf.Lerp(_bodyWalkAnimAngle, _bodyRunAnimAngle, (inputMagnitude - _walkSpeed) / (_runSpeed - _walkSpeed));
                    _handT += Time.fixedDeltaTime / _curHandAnimTime;
                    if (_handT >= 1f)
                    {
                        _handT -= 1f;
                    }

                    // Each full body cycle swaps to the next move pose and flips the sway and step
                    // side.
                    _bodyT += Time.fixedDeltaTime / _curBodyAnimTime;
                    if (_bodyT >= 1f)
                    {
                        _bodyT -= 1f;

                        _poses[_curBodyPoseId].SetActive(false);

                        _curBodyMovePoseId = (_curBodyMovePoseId + 1) % _movePoseIds.Length;
                        _curBodyPoseId = _movePoseIds[_curBodyMovePoseId];

                        _poses[_curBodyPoseId].SetActive(true);

                        _bodyWalkAnimSign *= -1f;
                    }

                    _body_T.localEulerAngles = (_bodyWalkAnimSign * _curBodyAnimAngle) * _bodyWalkAnimCurve.Evaluate(_bodyT) * Vector3.up;

                    _leftHandT.localRotation = Quaternion.Euler(Mathf.Lerp(_handMoveAngle_Min, _handMoveAngle_Max, _handCurve.Evaluate(_handT)) * Vector3.right);
                    if (!_isHoldingItem)
                        _rightHandT.localRotation = Quaternion.Euler(Mathf.Lerp(_handMoveAngle_Max, _handMoveAngle_Min, _handCurve.Evaluate(_handT)) * Vector3.right);

                    // A step plays on each bob wrap, but only when walking on both this and the
                    // previous step, so the first wrap after starting to move is silent.
                    if (_walkAnimT >= 1f)
                    {
                        _walkAnimT -= 1f;
                        if (_wasWalking && _isWalking)
                            isStep = true;
                    }
                }

                // Pushing forward against something climbable within 0.35 m switches to climbing.
                // The bob and any camera return are stopped.
                if (_movementInput.y > 0f)
                {
                    if (Physics.Raycast(_transform.position, _transform.forward, _climbDist, _climbingLayer))
                    {
                        _controllerJoint_T.localPosition = Vector3.zero;
                        _walkAnimT = 0f;
                        if (_isReturningCameraDirection)
                            _isReturningCameraDirection = false;

                        _curMovement = Movement.CLIMBING;
                    }
                }

                if (_hasWalkAnimation)
                {
                    // Bob height is 0.02 times a speed factor (1 walking, 0.5 running) times the
                    // crouch fraction (0 when fully crouched) times the scale.
                    _controllerJoint_T.localPosition = _walkAnimHeight *
                     Mathf.Lerp(1f, _walkAnimHeight_SpeedCoef, (inputMagnitude - _walkSpeed) / (_runSpeed - _walkSpeed)) *
                     Mathf.Lerp(0f, 1f, (_lastCrouchScale - _crouchScale) / 0.9f) *
                      _transform.localScale.y *
                          _walkAnimCurve.Evaluate(_walkAnimT) * Vector3.up;
                }
                else
                {
                    _controllerJoint_T.localPosition = Vector3.zero;
                }

                //Apply gravity
                if (_controller.isGrounded)
                {
                    // A landing plays a step sound once the step timer has run out.
                    if (!_wasGrounded)
                    {
                        if (_stepSoundT >= 1f)
                        {
                            isStep = true;
                            _stepSoundT = 0f;
                        }
                    }

                    // While grounded and not lifted, gravity is reset to a single step, so walking
                    // off a ledge starts falling from a small velocity.
                    if (!_isLifted)
                        _gravityVelocity = Physics.gravity * _gravityMultiplier * Time.fixedDeltaTime;

                    // Only ground gentler than the controller's slope limit gets a y component. On
                    // steeper ground the y from the last step carries over.
                    float hitAngle = Mathf.Abs(Vector3.Angle(Vector3.up, hit2.normal));
                    if (hitAngle < _controller.slopeLimit)
                    {

                        // A flat surface found above the feet lifts the player by the gap plus
                        // inputMagnitude. Any other slope keeps the 10 times dt push down.
                        float gap = (hit2.point.y - _transform.position.y);
                        if (hitAngle == 0f && gap > 0f)
                        {
                            _movementDir.y = temp.y * inputMagnitude + gap + inputMagnitude;
                        }
                        else
                        {
                            _movementDir.y = temp.y * inputMagnitude - _groundForce * Time.fixedDeltaTime;
                        }
                    }

                    _wasGrounded = true;
                }
                else
                {
                    // Airborne over gentle ground, the downward push continues. Over steep ground
                    // _wasGrounded is cleared, so the next landing counts as one.
                    float hitAngle = Mathf.Abs(Vector3.Angle(Vector3.up, hit2.normal));
                    if (hitAngle < _controller.slopeLimit)
                    {
                        _movementDir.y = temp.y * inputMagnitude - _groundForce * Time.fixedDeltaTime;
                    }
                    else
                    {
                        _wasGrounded = false;
                    }
                    _gravityVelocity += Physics.gravity * _gravityMultiplier * Time.fixedDeltaTime;
                }

                // Lifting only lasts one step: OnLifted has to be called again before each physics
                // step to keep pushing, and the push is added only while gravity speed is under 3
                // m/s.
                if (_isLifted)
                {
                    _isLifted = false;
                    if (_gravityVelocity.sqrMagnitude < _liftSpeedCap * _liftSpeedCap)
                    {
                        _gravityVelocity += _liftDir * _curLiftSpeed * Time.fixedDeltaTime;
                    }
                }

                // Input, slope and gravity are combined here. The sum is scaled by fixedDeltaTime
                // when passed to Move.
                _movementDir_Final = _movementDir + _gravityVelocity;

                // Step sounds need _wasGrounded, so none play in mid-air. The surface tag picks
                // the sound and volume range.
                if (isStep && _wasGrounded)
                {
                    SFX stepSound = SFX.STEP_DEFAULT;
                    float volume = Random.Range(0.5f, 1.5f);

                    bool returnEarly = false;

                    if (hit2.collider != null)
                    {
                        // Snow also places a pooled footprint and tints the dust particles with
                        // the same darkness as the print.
                        if (hit2.collider.CompareTag("Surface_Snow"))
                        {
                            stepSound = Random.Range(0, 2) == 1 ? SFX.STEP_SNOW : SFX.STEP_SNOW_2;
                            volume = Random.Range(0.75f, 1.1f);

                            // Foot position: 0.06 to the right or left of the step marker,
                            // depending on which foot is stepping.
                            Vector3 hitPos = _footprints_T.position + _footprints_T.right * _footprintDistance_X * _bodyWalkAnimSign;

                            Physics.Raycast(hitPos + Vector3.up * _stepHeight, Vector3.down, out RaycastHit hit, 1f);

                            _footprints[_curFootprintId].Show(hit.point, hit.normal);

                            Color shadowColor = Color.Lerp(Color.white, Color.black, Footprint.LightCoef);

                            // Tint passed to ParticleManager as r, g, b, a.
                            float[] shadowColorBuffer = new float[]{ shadowColor.r,
                                                                    shadowColor.g,
                                                                    shadowColor.b,
                                                                    shadowColor.a};

                            ParticleManager.instance.PlayParticles_Up(ParticleManager.ParticleType.FOOTPRINT_SNOW, hit.point, hit.normal, shadowColorBuffer);

                            // Each foot has its own particle system. It is stopped and cleared
                            // before being recoloured and replayed, so each step restarts its
                            // puff.
                            if (_bodyWalkAnimSign == -1f)
                            {
                                _footprints_Particles[0].Stop();
                                _footprints_Particles[0].Clear();
                                _footprintsParticles_Main = _footprints_Particles[0].main;
                                _footprintsParticles_Main.startColor = new ParticleSystem.MinMaxGradient(_footprintsParticles_Color * shadowColor);
                                _footprints_Particles[0].Play();
                            }
                            else
                            {
                                _footprints_Particles[1].Stop();
                                _footprints_Particles[1].Clear();
                                _footprintsParticles_Main = _footprints_Particles[1].main;
                                _footprintsParticles_Main.startColor = new ParticleSystem.MinMaxGradient(_footprintsParticles_Color * shadowColor);
                                _footprints_Particles[1].Play();
                            }

                            // Round-robin over the pool: after id 15 the next print reuses id 0.
                            _curFootprintId = (_curFootprintId + 1) % _footprintsCount;
                        }
                        else if (hit2.collider.CompareTag("Surface_Metal"))
                        {
                            stepSound = SFX.STEP_METAL;
                            volume = Random.Range(0.85f, 1.15f);
                        }
                        else if (hit2.collider.CompareTag("Surface_Vents"))
                        {
                            stepSound = SFX.STEP_VENTS;
                            volume = Random.Range(0.85f, 1.15f);
                        }
                        else if (hit2.collider.CompareTag("Surface_Ground"))
                        {
                            stepSound = SFX.STEP_GROUND;
                            volume = Random.Range(0.6f, 1.15f);
                        }
                        else if (hit2.collider.CompareTag("Surface_None"))
                        {
                            // Surfaces tagged Surface_None play no step sound.
                            returnEarly = true;
                        }
                    }

                    if (!returnEarly)
                    {
                        AudioManager.instance.PlaySFX(stepSound, volume, _bodyWalkAnimSign < 0f ? Random.Range(-0.5f, -0.05f) : Random.Range(0.05f, 0.5f));
                    }
                }

                _controller.Move(_movementDir_Final * Time.fixedDeltaTime);

                // Recorded after the step check, so next step's check compares against this one.
                _wasWalking = _isWalking;
                break;

            case Movement.CLIMBING:
                // Nothing climbable ahead ends the climb. The head's yaw and roll are captured and
                // eased back to 0 by OnReturnCameraDirection.
                if (Physics.RaycastNonAlloc(_transform.position, _transform.forward, _useHits, _climbDist, _climbingLayer) == 0)
                {
                    Debug.Log("IS NOT CLIMBING");
                    _isReturningCameraDirection = true;
                    _returnCamT = 0f;
                    _initialReturnCamY = _headT.localEulerAngles.y;
                    // Euler angles come back in 0..360. For example, 350 becomes -10, so the ease
                    // to 0 covers 10 degrees, not 350.
                    if (_initialReturnCamY >= 180f)
                        _initialReturnCamY -= 360f;

                    _initialReturnCamZ = _headT.localEulerAngles.z;
                    if (_initialReturnCamZ >= 180f)
                        _initialReturnCamZ -= 360f;

                    Debug.Log($"{_initialReturnCamY} {_initialReturnCamZ}");

                    _curMovement = Movement.WALKING;
                }
                else
                {
                    // Climbing motion is built from the wall normal of the first hit. Left and
                    // right move along the wall, up climbs, and down descends until grounded,
                    // where climbing ends.
                    Vector3 hitNormal = _useHits[0].normal;

                    _movementDir = Vector3.zero;

                    if (_movementInput.x > 0f)
                    {
                        // Turning the wall normal 90 degrees about up gives a direction along the
                        // wall. The sign picks the side.
                        _movementDir += Quaternion.Euler(Vector3.up * -90f) * hitNormal;
                    }
                    else if (_movementInput.x < 0f)
                    {
                        _movementDir += Quaternion.Euler(Vector3.up * 90f) * hitNormal;
                    }

                    // Down on the ground returns to walking right away. The break leaves this
                    // state before any move is made.
                    if (_movementInput.y > 0f)
                    {
                        _movementDir += Vector3.up;
                    }
                    else if (_movementInput.y < 0f)
                    {
                        if (_controller.isGrounded)
                        {
                            _isReturningCameraDirection = true;
                            _returnCamT = 0f;
                            _initialReturnCamY = _headT.localEulerAngles.y;
                            if (_initialReturnCamY >= 180f)
                                _initialReturnCamY -= 360f;

                            _initialReturnCamZ = _headT.localEulerAngles.z;
                            if (_initialReturnCamZ >= 180f)
                                _initialReturnCamZ -= 360f;

                            Debug.Log($"{_initialReturnCamY} {_initialReturnCamZ}");
                            _curMovement = Movement.WALKING;
                            break;
                        }
                        else
                        {
                            _movementDir += Vector3.down;
                        }
                    }

                    if (_movementDir.x == 0f && _movementDir.y == 0f)
                    {
                        _handT = 0.25f;
                        _leftHandT.localRotation = Quaternion.Euler(Vector3.right * _handClimbAngle);
                        if (!_isHoldingItem)
                            _rightHandT.localRotation = Quaternion.Euler(Vector3.right * _handClimbAngle);
                    }
                    else
                    {
                        _handT += Time.deltaTime / _handAnimTime;
                        if (_handT >= 1f)
                        {
                            _handT -= 1f;
                        }

                        // The body cycle reuses the period from the last walking step, and each
                        // wrap counts as a step for the climbing sound.
                        _bodyT += Time.deltaTime / _curBodyAnimTime;
                        if (_bodyT >= 1f)
                        {
                            isStep = true;
                            _bodyT -= 1f;

                            _poses[_curBodyPoseId].SetActive(false);

                            _curBodyMovePoseId = (_curBodyMovePoseId + 1) % _movePoseIds.Length;
                            _curBodyPoseId = _movePoseIds[_curBodyMovePoseId];

                            _poses[_curBodyPoseId].SetActive(true);

                            _bodyWalkAnimSign *= -1f;
                        }

                        _leftHandT.localRotation = Quaternion.Euler(Mathf.Lerp(_handClimbAngle_Min, _handClimbAngle_Max, _handCurve.Evaluate(_handT)) * Vector3.right);
                        if (!_isHoldingItem)
                            _rightHandT.localRotation = Quaternion.Euler(Mathf.Lerp(_handClimbAngle_Max, _handClimbAngle_Min, _handCurve.Evaluate(_handT)) * Vector3.right);
                    }

                    // Normalizing keeps diagonal climbing at 2 m/s. Zero input stays zero.
                    _movementDir = _movementDir.normalized * _climbSpeed;
                    if (isStep)
                        AudioManager.instance.PlaySFX(SFX.STEP_METAL, Random.Range(0.5f, 1.5f), _bodyWalkAnimSign < 0f ? Random.Range(-0.5f, -0.05f) : Random.Range(0.05f, 0.5f));

                    _controller.Move(_movementDir * Time.fixedDeltaTime);
                }
                break;

            case Movement.ENTERING_SITTING:
                // Entering a seat takes 0.7 s, after which mouse look is unlocked and SITTING
                // begins.
                _sitT += Time.fixedDeltaTime / _enterSitTime;
                if (_sitT >= 1f)
                {
                    _sitT = 1f;
                    _isLookLocked = false;
                    _curMovement = Movement.SITTING;
                }

                // Slides from the start position to the seat point along _sitCurve, adding a hop
                // of up to 0.5 and lifting by the skin width so the controller stays clear of the
                // seat.
                _transform.position = Vector3.Lerp(_initialSitPos, _curSitPoint, _sitCurve.Evaluate(_sitT)) + _enterSitY * _enterSitCurve.Evaluate(_sitT) * Vector3.up + _controller.skinWidth * Vector3.up;
                _transform.forward = Vector3.Lerp(_initialSitDir, _curSitDir, _sitT);
                _headT.forward = _transform.forward;
                // Keeps PlayerLook's stored rotations matched to the scripted head, so mouse look
                // picks up from here without a snap.
                _mouseLook.UpdateRotationValues(_headT.localRotation, _transform.localRotation);

                Shader.SetGlobalVector(_charMatCamDirTag, _pCamera.Transform.forward);
                Shader.SetGlobalVector(_charMatCamPosTag, _pCamera.Transform.position);

                scale = Mathf.Lerp(_lastCrouchScale, _sitScale, _sitT);
                _transform.localScale = Vector3.one * scale;
                // The near plane follows scale: 0.005 at the 0.5 sit scale, rising to 0.01 at full
                // scale.
                _pCamera.Camera.nearClipPlane = Mathf.Lerp(_crouchNearClippingPlane, _defNearClippingPlane, (scale - _sitScale) / (1f - _sitScale));
                _pCamera.Camera.farClipPlane = 1001f;
                break;

            case Movement.SITTING:
                // Pushing forward stands up. The stand point is the seat point plus the sitter's
                // width along the current facing, and the head blends from its present direction.
                if (_movementInput.y > 0f)
                {
                    _sitT = 0f;
                    _isLookLocked = true;

                    _curMovement = Movement.EXITING_SITTING;
                    _curSitPoint = _curSitter.Path.GetPoint(_curSitPosPercent);
                    _initialSitPos = _curSitPoint + _curSitter.Width * _transform.forward;
                    _initialSitDir = _headT.forward;

                    _moveSitT = 0f;
                    _bodyJoint_T.localEulerAngles = Vector3.zero;

                    _pCamera.Camera.farClipPlane = 1001f;
                }
                else
                {
                    // Sideways input shuffles along the seat path. With a 2 m path and a 0.02 s
                    // step, the parameter moves 0.5 times 0.02 / 2 = 0.005 per step, so about 4 s
                    // end to end.
                    if (_movementInput.x != 0f)
                    {
                        if (_movementInput.x > 0f)
                        {
                            _curSitPosPercent += _sitMoveSpeed * Time.fixedDeltaTime / _curSitter.PathLength;

                        }
                        else
                        {
                            _curSitPosPercent -= _sitMoveSpeed * Time.fixedDeltaTime / _curSitter.PathLength;
                        }

                        // Looped paths wrap the parameter. Open paths clamp it to their ends.
                        if (_curSitPosPercent >= 1f)
                        {
                            if (_curSitter.Path.Loop)
                            {
                                _curSitPosPercent -= 1f;
                            }
                            else
                            {
                                _curSitPosPercent = 1f;
                            }
                        }
                        else if (_curSitPosPercent <= 0f)
                        {
                            if (_curSitter.Path.Loop)
                            {
                                _curSitPosPercent += 1f;
                            }
                            else
                            {
                                _curSitPosPercent = 0f;
                            }
                        }

                        // The sway phase runs backward when shuffling left and wraps both ways
                        // within 0..1.
                        if (_movementInput.x > 0f)
                        {
                            _moveSitT += Time.fixedDeltaTime / _moveSitTime;
                        }
                        else
                        {
                            _moveSitT -= Time.fixedDeltaTime / _moveSitTime;
                        }

                        if (_moveSitT >= 1f)
                        {
                            _moveSitT -= 1f;
                        }
                        else if (_moveSitT <= 0f)
                        {
                            _moveSitT += 1f;
                        }

                        _transform.position = _curSitter.Path.GetPoint(_curSitPosPercent);
                        _transform.forward = _curSitter.Path.GetDirection(_curSitPosPercent);
                        _mouseLook.UpdateRotationValues(_headT.localRotation, _transform.localRotation);

                        Shader.SetGlobalVector(_charMatCamDirTag, _pCamera.Transform.forward);
                        Shader.SetGlobalVector(_charMatCamPosTag, _pCamera.Transform.position);
                    }
                    else
                    {
                        _moveSitT = 0f;
                    }

                    // Body sway of up to 15 degrees, following _moveSitCurve. It is flat when
                    // there is no sideways input, since the phase resets to 0.
                    _bodyJoint_T.localEulerAngles = _moveSitAngle * _moveSitCurve.Evaluate(_moveSitT) * Vector3.up;
                }
                break;

            case Movement.EXITING_SITTING:
                // Leaving mirrors entering over the same 0.7 s. At the end ExitSit restores
                // walking, but this step still finishes its interpolation at t = 1.
                _sitT += Time.fixedDeltaTime / _enterSitTime;
                if (_sitT >= 1f)
                {
                    _sitT = 1f;
                    ExitSit();
                }

                // The head blends back toward the body's facing while the player hops from the
                // seat to the stand point and grows back to the pre-sit crouch scale.
                _headT.forward = Vector3.Lerp(_initialSitDir, _transform.forward, _sitT);
                _transform.position = Vector3.Lerp(_curSitPoint, _initialSitPos, _sitCurve.Evaluate(_sitT)) + _enterSitY * _enterSitCurve.Evaluate(_sitT) * Vector3.up + _controller.skinWidth * Vector3.up;

                scale = Mathf.Lerp(_sitScale, _lastCrouchScale, _sitT);
                _transform.localScale = Vector3.one * scale;
                _pCamera.Camera.nearClipPlane = Mathf.Lerp(_crouchNearClippingPlane, _defNearClippingPlane, (scale - _sitScale) / (1f - _sitScale));
                _pCamera.Camera.farClipPlane = 1001f;

                _mouseLook.UpdateRotationValues(_headT.localRotation, _transform.localRotation);
                Shader.SetGlobalVector(_charMatCamDirTag, _pCamera.Transform.forward);
                Shader.SetGlobalVector(_charMatCamPosTag, _pCamera.Transform.position);
                break;
        }
    }

    /// <summary>
    /// Drives the player's uniform scale for crouching. A direction of -1 means stand and +1 means
    /// crouch, and the target scale is Lerp(1, 0.1, (dir + 1) / 2), so -1 gives 1 and +1 gives 0.1.
    /// An upward ray caps the scale under low ceilings, and at the end the scale eases 30% of the
    /// way toward its target.
    /// </summary>
    private void CheckCrouching()
    {
        float scale = 1f;
        float inputDir = -1f;

        // A toggle press flips crouching. Without a new press, a toggle left on keeps asking to
        // crouch.
        if (_isPressed_ToggleCrouch)
        {
            _isPressed_ToggleCrouch = false;
            _isCrouching = !_isCrouching;
            _isToggleCrouching = _isCrouching;
            if (_isCrouching)
            {
                inputDir = 1f;
            }
            else
            {
                inputDir = -1f;
            }
        }
        else if (_isToggleCrouching)
        {
            inputDir = 1f;
        }

        // In hold mode, holding the key asks to crouch and cancels any toggled state.
        if (!InputManager.KeyboardToggle_Crouch)
        {
            bool canCrouch = InputManager.CheckButton(InputManager.Action.CROUCH);
            if (canCrouch)
            {
                _isCrouching = false;
                _isToggleCrouching = false;
                inputDir = 1f;
            }
        }

        if (!_isCrouchActivated)
        {
            if (inputDir != 0f)
                _isCrouchActivated = true;
        }

        // Starting a crouch or stand. A hit within 1 m above a point 0.09 over the feet caps the
        // height at 0.1 + distance - 0.06; a ceiling 0.5 up gives 0.54. If the target or the
        // current scale is above the cap, the scale snaps to the cap.
        if (!_isCrouching && _isCrouchActivated)
        {
            _isCrouchActivated = false;
            _isCrouching = inputDir > -1f;
            scale = Mathf.Lerp(1f, _crouchScale, (inputDir + 1f) * 0.5f);
            _crouchT = (inputDir + 1f) * 0.5f;

            _crouchRay.direction = Vector3.up;
            _crouchRay.origin = _transform.position + Vector3.up * 0.09f;

            if (Physics.RaycastNonAlloc(_crouchRay, _crouchHits, 1f, _crouchCheckLayer) > 0)
            {
                float hitBonus = _crouchScale;

                float maxHeight = hitBonus + _crouchHits[0].distance - 0.06f;

                if (Mathf.Lerp(1f, _crouchScale, (inputDir + 1f) * 0.5f) > maxHeight || _transform.localScale.y > maxHeight)
                {
                    _transform.localScale = Vector3.one * maxHeight;
                    _pCamera.Camera.nearClipPlane = Mathf.Lerp(_crouchNearClippingPlane, _defNearClippingPlane, (maxHeight - _crouchScale) / (1f - _crouchScale));
                    _pCamera.Camera.farClipPlane = 1001f;
                    _lastCrouchScale = maxHeight;
                    return;
                }
            }
        }
        else if (_isCrouching)
        {
            // Already crouching: the same overhead cap, with a 0.04 margin instead of 0.06.
            scale = Mathf.Lerp(1f, _crouchScale, (inputDir + 1f) * 0.5f);
            _crouchT = (inputDir + 1f) * 0.5f;

            _crouchRay.direction = Vector3.up;
            _crouchRay.origin = _transform.position + Vector3.up * 0.09f;

            if (Physics.RaycastNonAlloc(_crouchRay, _crouchHits, 1f, _crouchCheckLayer) > 0)
            {
                float hitBonus = _crouchScale;

                float maxHeight = hitBonus + _crouchHits[0].distance - 0.04f;

                if (Mathf.Lerp(1f, _crouchScale, (inputDir + 1f) * 0.5f) > maxHeight || _transform.localScale.y > maxHeight)
                {
                    _transform.localScale = Vector3.one * maxHeight;
                    _pCamera.Camera.nearClipPlane = Mathf.Lerp(_crouchNearClippingPlane, _defNearClippingPlane, (maxHeight - _crouchScale) / (1f - _crouchScale));
                    _pCamera.Camera.farClipPlane = 1001f;
                    _lastCrouchScale = maxHeight;
                    return;
                }
            }
        }
        else if (_transform.localScale.y < 1f)
        {
            // Standing back up: _crouchT eases down over 0.3 s, and two upward sphere casts sized
            // to the would-be scale check for headroom. If either reports blocking, this step
            // returns without changing the scale.
            _crouchT -= Time.fixedDeltaTime / _crouchTime;
            if (_crouchT < 0f)
                _crouchT = 0f;

            scale = Mathf.Lerp(1f, _crouchScale, _crouchT);

            _crouchRay.direction = Vector3.up;
            _crouchRay.origin = _transform.position + Vector3.up * (_controller.radius * scale);

            if (Physics.SphereCastNonAlloc(_crouchRay, scale * _controller.radius,
             _crouchHits, scale * (_controller.height - _controller.radius * 2f),
              _crouchCheckLayer) > 1)
            {
                return;
            }
            else
            {
                _crouchRay.direction = Vector3.up;
                _crouchRay.origin = _transform.position + Vector3.up * (_controller.radius * _transform.localScale.y);
                if (Physics.SphereCastNonAlloc(_crouchRay, _controller.radius * _transform.localScale.y,
                _crouchHits, _controller.height * scale, _crouchCheckLayer) > 0)
                {
                    return;
                }
            }
        }

        // Eases the scale 30% of the way to the target. Going from 1 toward 0.1, the first step
        // gives 0.73. The near plane follows the same 0.1..1 range.
        scale = Mathf.Lerp(_lastCrouchScale, scale, _crouchCoef);
        _transform.localScale = Vector3.one * scale;
        _pCamera.Camera.nearClipPlane = Mathf.Lerp(_crouchNearClippingPlane, _defNearClippingPlane, (scale - _crouchScale) / (1f - _crouchScale));
        _pCamera.Camera.farClipPlane = 1001f;
        _lastCrouchScale = scale;
    }

    /// <summary>
    /// Reads the move axes, clamps the vector to length 1, and resolves run toggles and holds. It
    /// returns speed as the squared input length times the walk or run speed, and updates
    /// _isWalking.
    /// </summary>
    private void GetMovementInput(out float speed)
    {
        float horizontalInput = InputManager.GetAxis(InputManager.Axis.MOVE_HORIZONTAL);
        float verticalInput = InputManager.GetAxis(InputManager.Axis.MOVE_VERTICAL);
        _movementInput = Vector2.zero;

        _movementInput.x = horizontalInput;
        _movementInput.y = verticalInput;

        // Only vectors longer than 1 are shortened. Keyboard diagonal (1, 1) becomes about (0.707,
        // 0.707), and partial stick input is left as it is.
        if (_movementInput.sqrMagnitude > 1f) {
            _movementInput.Normalize();
        }

        float runDir = -1f;

        if (_isPressed_ToggleRun)
        {
            _isPressed_ToggleRun = false;
            _isRunning = !_isRunning;
            _isToggleRunning = _isRunning;

            if (_isRunning)
            {
                runDir = 1f;
            }
            else
            {
                runDir = -1f;
            }
        }
        else if (_isToggleRunning)
        {
            runDir = 1f;
        }

        // In hold mode the button state sets running directly each step and clears any toggle.
        if (!InputManager.KeyboardToggle_Run)
        {
            _isRunning = InputManager.CheckButton(InputManager.Action.RUN);
            if (_isRunning)
            {
                _isToggleRunning = false;
                runDir = 1f;
            }
        }

        if (!_isRunActivated)
        {
            if (runDir != 0f)
                _isRunActivated = true;
        }

        if (!_isRunning && _isRunActivated)
        {
            _isRunActivated = false;
            _isRunning = runDir > -1f;
            // A run direction of -1 picks 2.5 and +1 picks 5.5, times the squared input length.
            speed = _movementInput.sqrMagnitude * Mathf.Lerp(_walkSpeed, _runSpeed, (runDir + 1f) * 0.5f);
        }
        else if (_isRunning)
        {
            speed = _movementInput.sqrMagnitude * _runSpeed;
        }
        else
        {
            speed = _movementInput.sqrMagnitude * _walkSpeed;
        }

        if (!_isWalking)
        {
            if (_movementInput.x != 0f || _movementInput.y != 0f)
                _isWalking = true;
        }
        else
        {
            if (_movementInput.x == 0f && _movementInput.y == 0f)
                _isWalking = false;
        }
    }

    /// <summary>
    /// Turns the body and head from mouse input, then republishes the camera values for character
    /// shaders.
    /// </summary>
    private void RotateView()
    {
        _mouseLook.LookRotation(_transform, _headT);

        Shader.SetGlobalVector(_charMatCamDirTag, _pCamera.Transform.forward);
        Shader.SetGlobalVector(_charMatCamPosTag, _pCamera.Transform.position);
    }

    private void UpdateFootprints()
    {
        for (int i = 0; i < _footprints.Length; i++)
        {
            _footprints[i].Update();
        }
    }

    /// <summary>
    /// Eases head yaw and roll from their captured values to 0 over 0.2 s using
    /// _returnCameraDirCurve, leaving pitch untouched. It then syncs PlayerLook so mouse look
    /// continues from the corrected angles.
    /// </summary>
    private void OnReturnCameraDirection()
    {
        _returnCamT += Time.deltaTime / _returnCameraDirectionTime;
        if (_returnCamT >= 1f)
        {
            _returnCamT = 1f;
            _isReturningCameraDirection = false;
        }

        _tempDir = _headT.localEulerAngles;
        _tempDir.y = Mathf.Lerp(_initialReturnCamY, 0f, _returnCameraDirCurve.Evaluate(_returnCamT));
        _tempDir.z = Mathf.Lerp(_initialReturnCamZ, 0f, _returnCameraDirCurve.Evaluate(_returnCamT));
        _headT.localEulerAngles = _tempDir;

        _mouseLook.UpdateRotationValues(_headT.localRotation, _transform.localRotation);
        Shader.SetGlobalVector(_charMatCamDirTag, _pCamera.Transform.forward);
        Shader.SetGlobalVector(_charMatCamPosTag, _pCamera.Transform.position);
    }

    /// <summary>
    /// Toggles whether the held item is shown, without dropping _curHeldItem. With no item it does
    /// nothing. The hand pose and OnItemShown follow the new state.
    /// </summary>
    private void ShowHeldItem()
    {
        if (_curHeldItem == null)
        {
            return;
        }

        _isHoldingItem = !_isHoldingItem;

        if (_isHoldingItem)
        {
            _rightHand.ActivateHandCheck();
        }
        else
        {
            _rightHand.DeactivateHandCheck();
        }

        _rightHandT.localPosition = _handGrabPos_X * Vector3.right + _handGrabPos_Y * Vector3.up + _handGrabPos_Z * Vector3.forward;
        if (_isHoldingItem)
        {
            _rightHandT.localRotation = Quaternion.Euler(_handGrabAngle_X * Vector3.right + _handGrabAngle_Y * Vector3.up);
            _rightArmT.localRotation = Quaternion.Euler(_rightArmGrabAngle * Vector3.up);
        }
        else
        {
            _rightHandT.localRotation = Quaternion.Euler(_handIdleAngle * Vector3.right);
            _rightArmT.localRotation = Quaternion.Euler(_rightArmDefAngle * Vector3.up);
        }

        OnItemShown(_isHoldingItem);
    }

    /// <summary>
    /// Advances the charge over 0.5 s, clamped at 1, and tilts the hand from the grab angles toward
    /// the throw angles along _chargeCurve.
    /// </summary>
    private void ChargeHeldItem()
    {
        _chargeT += Time.deltaTime / _chargeTime;
        if (_chargeT > 1f)
        {
            _chargeT = 1f;
        }

        _rightHandT.localRotation = Quaternion.Euler(Mathf.Lerp(_handGrabAngle_X, _handThrowAngle_X, _chargeCurve.Evaluate(_chargeT)) * Vector3.right +
        Mathf.Lerp(_handGrabAngle_Z, _handThrowAngle_Z, _chargeCurve.Evaluate(_chargeT)) * Vector3.forward +
         _handGrabAngle_Y * Vector3.up);
    }

    /// <summary>
    /// Throws with a force between 0.5 and 15 chosen by _chargeForceCurve at the current charge; a
    /// curve value of 0.5 gives 7.75. The velocity goes out through OnItemThrown, the item
    /// reference is dropped and the hand returns to rest.
    /// </summary>
    private void ThrowHeldItem()
    {
        _isHoldingItem = false;
        _isAimLocked = false;
        _isChargingItem = false;
        _rightHand.DeactivateHandCheck();

        _throwForce = Mathf.Lerp(_minThrowForce, _maxThrowForce, _chargeForceCurve.Evaluate(_chargeT));
        _chargeT = 0f;
        OnItemThrown(_throwForce * GetLookDirection());
        _curHeldItem = null;

        AudioManager.instance.PlaySFX(SFX.ITEM_THROW, Random.Range(0.8f, 1.05f), 0f);

        _rightHandT.localPosition = _handGrabPos_X * Vector3.right + _handGrabPos_Y * Vector3.up + _handGrabPos_Z * Vector3.forward;
        _rightHandT.localRotation = Quaternion.Euler(_handIdleAngle * Vector3.right);
        _rightArmT.localRotation = Quaternion.Euler(_rightArmDefAngle * Vector3.up);
    }

    /// <summary>
    /// Sits on _curSitter. It locks look and aim, stops the bob, makes the rigidbody kinematic, and
    /// picks the nearest of 10 path samples as the seat point. ENTERING_SITTING then animates the
    /// move from the current position.
    /// </summary>
    private void Sit()
    {
        _curSitter.OnSit();
        _isLookLocked = true;
        _isAimLocked = true;

        _curMovement = Movement.ENTERING_SITTING;
        _sitT = 0f;

        _initialSitPos = _transform.position;
        _initialSitDir = _transform.forward;

        _controllerJoint_T.localPosition = Vector3.zero; //reset animation
        _walkAnimT = 0f;

        _rigidbody.isKinematic = true;

        float dist;
        float minDist = float.MaxValue;
        {
            Vector3 pathPos;
            int i = 0;
            for (; i < _sitPointsCount; i++)
            {
                pathPos = _curSitter.Path.GetPoint((float)i / (float)_sitPointsCount);
                dist = Vector3.Distance(_transform.position, pathPos);
                if (dist < minDist)
                {
                    _curSitPosPercent = (float)i / (float)_sitPointsCount;
                    _curSitPoint = pathPos;
                    minDist = dist;
                }
            }
        }

        _poses[_curBodyPoseId].SetActive(false);
        _curBodyPoseId = _sitPoseId;
        _poses[_curBodyPoseId].SetActive(true);

        _curSitDir = _curSitter.Path.GetDirection(_curSitPosPercent);
    }

    /// <summary>
    /// Ends sitting: the sitter is told the player stood, look and aim unlock, the idle pose is
    /// shown and the sitter reference is dropped.
    /// </summary>
    private void ExitSit()
    {
        _curSitter.OnStand();
        _isLookLocked = false;
        _isAimLocked = false;

        _curMovement = Movement.WALKING;

        _poses[_curBodyPoseId].SetActive(false);
        _curBodyPoseId = _idlePoseId;
        _poses[_curBodyPoseId].SetActive(true);

        _curSitter = null;
    }

    /// <summary>
    /// Starts a bite. OnEatingHeldItem runs it each frame from CheckControls while _isEatingItem
    /// stays set.
    /// </summary>
    private void EatHeldItem()
    {
        _isEatingItem = true;
        _hasBitten = false;
        _eatT = 0f;
    }

    /// <summary>
    /// _eatT advances at twice the frame time, so a bite lasts 0.5 s. At 0.5 (0.25 s in) the munch
    /// fires once. The hand swings toward the mouth and back along _eatCurve.
    /// </summary>
    private void OnEatingHeldItem()
    {
        _eatT += Time.deltaTime / 0.5f;

        if (!_hasBitten)
        {
            if (_eatT >= 0.5f)
            {
                _hasBitten = true;
                OnEatHeldItem();
            }
        }

        if (_eatT > 1f)
        {
            _eatT = 1f;
            _isEatingItem = false;
        }

        _rightHandT.localRotation = Quaternion.Euler(Mathf.Lerp(_handGrabAngle_Y, _handEatAngle_Y, _eatCurve.Evaluate(_eatT)) * Vector3.up +
        _handGrabAngle_X * Vector3.right + _handGrabAngle_Z * Vector3.forward);

        _rightHandT.localPosition = Mathf.Lerp(_handGrabPos_X, _handEatPos_X, _eatCurve.Evaluate(_eatT)) * Vector3.right +
         Mathf.Lerp(_handGrabPos_Z, _handEatPos_Z, _eatCurve.Evaluate(_eatT)) * Vector3.forward +
        _handGrabPos_Y * Vector3.up;
    }

    /// <summary>
    /// Plays the munch sound and particles at the mouth, then tells the held item it was eaten if
    /// it has an EatableItem component.
    /// </summary>
    private void OnEatHeldItem()
    {
        AudioManager.instance.PlaySFX(SFX.MUNCH, Random.Range(0.8f, 1.3f), Random.Range(-0.2f, 0.2f));
        ParticleManager.instance.PlayParticles(ParticleManager.ParticleType.MUNCH, _mouthT.position, _mouthT.forward, _mouthT);

        if (_curHeldItem != null && _curHeldItem.GetComponent<EatableItem>() != null)
            (_curHeldItem as EatableItem).OnEat();
    }

    /// <summary>
    /// Called by ObjectManager to put an item in hand. It sets the grab pose and raises OnItemTaken
    /// like a grab from the world, but leaves the hand's local position as it was.
    /// </summary>
    private void OnObtainItem(InventoryItem item)
    {
        _isHoldingItem = true;

        _rightHand.ActivateHandCheck();

        _rightHandT.localRotation = Quaternion.Euler(_handGrabAngle_X * Vector3.right + _handGrabAngle_Y * Vector3.up);
        _rightArmT.localRotation = Quaternion.Euler(_rightArmGrabAngle * Vector3.up);


        _curHeldItem = item;
        _curHeldItem.Use(_heldItemJoint);
        OnItemTaken(_curHeldItem, _throwForce * GetLookDirection());
    }

    /// <summary>
    /// Moves the held-item joint from its initial to its charged position over _chargeTime along
    /// _chargeCurve, snapping exactly to the charged position on the last frame.
    /// </summary>
    private IEnumerator _onChargeHeldItem()
    {
        float t = 0f;
        while (t < 1f)
        {
            yield return null;
            t += Time.deltaTime / _chargeTime;

            if (t >= 1f)
                _heldItemJoint.localPosition = _chargeHeldPos;
            else
                _heldItemJoint.localPosition = _initialHeldPos + (_chargeHeldPos - _initialHeldPos) * _chargeCurve.Evaluate(t);
        }
    }

    private void OnWalkAnimationChanged()
    {
        _hasWalkAnimation = VideoSettingsManager.HasWalkAnimation;
    }

    private void OnFOVChanged()
    {
        _pCamera.SetFOV(VideoSettingsManager.CurrentFOV);
    }

    #region PROGRESS TRIGGERS

    private static Vector3 _visionHalfWidth = new Vector3(0.4f, 0.2f, 0.2f);

    #region INVENTORY

    /// <summary>
    /// Clears the held item and any charge without raising throw events or sounds, and returns the
    /// hand and arm to rest.
    /// </summary>
    public void OnGiveHeldItem()
    {
        _isHoldingItem = false;
        _isAimLocked = false;
        _isChargingItem = false;
        _rightHand.DeactivateHandCheck();
        _chargeT = 0f;

        _curHeldItem = null;

        _rightHandT.localRotation = Quaternion.Euler(_handIdleAngle * Vector3.right);
        _rightHandT.localPosition = _handGrabPos_X * Vector3.right + _handGrabPos_Y * Vector3.up + _handGrabPos_Z * Vector3.forward;
        _rightArmT.localRotation = Quaternion.Euler(_rightArmDefAngle * Vector3.up);
    }

    /// <summary>
    /// Puts the given item in hand, or empties the hand for null, cancelling any charge or bite.
    /// Unlike OnObtainItem it does not call Use on the item and does not raise OnItemTaken.
    /// </summary>
    public void SwitchItem(InventoryItem item)
    {
        _curHeldItem = item;
        _isHoldingItem = _curHeldItem != null;
        _isChargingItem = false;
        _isEatingItem = false;
        _chargeT = 0f;
        _eatT = 0f;

        if (_isHoldingItem)
        {
            _rightHand.ActivateHandCheck();
        }
        else
        {
            _rightHand.DeactivateHandCheck();
        }

        _rightHandT.localPosition = _handGrabPos_X * Vector3.right + _handGrabPos_Y * Vector3.up + _handGrabPos_Z * Vector3.forward;
        if (_isHoldingItem)
        {
            _rightHandT.localRotation = Quaternion.Euler(_handGrabAngle_X * Vector3.right + _handGrabAngle_Y * Vector3.up);
            _rightArmT.localRotation = Quaternion.Euler(_rightArmGrabAngle * Vector3.up);
        }
        else
        {
            _rightHandT.localRotation = Quaternion.Euler(_handIdleAngle * Vector3.right);
            _rightArmT.localRotation = Quaternion.Euler(_rightArmDefAngle * Vector3.up);
        }
    }

    #endregion

    #region CAMERA

    public Vector3 GetLookDirection()
    {
        return _pCamera.Transform.forward;
    }

    /// <summary>
    /// Turns the head toward pos and locks look, aim and movement. The turn is split into yaw about
    /// the player's up, then pitch about its right, measured after the yaw. A time of 0 snaps at
    /// once; otherwise OnCameraLockOnPoint animates it. The lock stays until UnlockCamera.
    /// </summary>
    public void LockCameraOnPoint(Vector3 pos, float time = 0f, bool withQuaternionLerp = true)
    {
        LockCamera();

        _isLockWithQuaternionLerp = withQuaternionLerp;

        _lookStartDir = _headT.forward;
        _lockLookDir = (pos - _headT.position).normalized;
        _lockLookAngle_Y = CoolMaths.AngleOffAroundAxis(_lockLookDir, _lookStartDir, _transform.up, false);

        Vector3 dir2 = Quaternion.AngleAxis(_lockLookAngle_Y, _transform.up) * _lookStartDir;
        _lockLookAngle_X = CoolMaths.AngleOffAroundAxis(_lockLookDir, dir2, _transform.right, false);

        _lockLook_Up = _transform.up;
        _lockLook_Right = _transform.right;

        // Quaternion mode blends from no rotation to the full from-to rotation, then applies it to
        // the start direction.
        _lookStartRot = Quaternion.identity;
        _lockLookRot = Quaternion.FromToRotation(_lookStartDir, _lockLookDir);

        if (time > 0f)
        {
            _curLockLookTime = time;
            _camLockT = 0f;
            _isCameraLocking = true;
        }
        else
        {
            _headT.forward = Quaternion.AngleAxis(_lockLookAngle_X, _lockLook_Right) * Quaternion.AngleAxis(_lockLookAngle_Y, _lockLook_Up) * _lookStartDir;
        }
    }

    /// <summary>
    /// Freezes look, aim and movement and hides any hint. _isWalking is cleared, so the next step
    /// after unlocking is silent.
    /// </summary>
    public void LockCamera()
    {
        _isLookLocked = true;
        _isAimLocked = true;
        _isMovementLocked = true;
        _isWalking = false;

        OnHideHintUse();
    }

    /// <summary>
    /// Like LockCamera but leaves mouse look free.
    /// </summary>
    public void LockMovement()
    {
        _isAimLocked = true;
        _isMovementLocked = true;
        _isWalking = false;

        OnHideHintUse();
    }

    /// <summary>
    /// Releases all locks. The head's world yaw is moved onto the body while the camera's world
    /// rotation is kept, so walking continues in the direction the locked camera faced.
    /// </summary>
    public void UnlockCamera()
    {
        _isLookLocked = false;
        _isMovementLocked = false;
        _isAimLocked = false;

        var cameraRot = _headT.rotation;
        var playerRot = _transform.eulerAngles;
        playerRot.y = _headT.eulerAngles.y;
        _transform.eulerAngles = playerRot;
        _headT.rotation = cameraRot;

        _mouseLook.UpdateRotationValues(_headT.localRotation, _transform.localRotation);
        Shader.SetGlobalVector(_charMatCamDirTag, _pCamera.Transform.forward);
        Shader.SetGlobalVector(_charMatCamPosTag, _pCamera.Transform.position);
    }

    /// <summary>
    /// Releases movement and aim only. A look lock set by LockCamera stays in place.
    /// </summary>
    public void UnlockMovement()
    {
        _isAimLocked = false;
        _isMovementLocked = false;
        _isWalking = false;

        OnHideHintUse();
    }

    #endregion

    public void LockThrow(bool state)
    {
        _isThrowLocked = state;
    }

    /// <summary>
    /// Starts a timed walk along a path, run from Update in OnWalkPath. The curve maps elapsed
    /// fraction to the path parameter.
    /// </summary>
    public void WalkPath(NavPath path, float time, AnimationCurve curve)
    {
        _walkPath = path;
        _walkTime = time;
        _walkCurve = curve;
        _walkT = 0f;
        _isPathWalking = true;
    }

    public void StopWalkPath()
    {
        _isPathWalking = false;
    }

    /// <summary>
    /// Uses whatever CheckAim last targeted, even while the aim lock is on.
    /// </summary>
    public void OnUseKeyPressed()
    {
        CheckUsing();
    }

    public Vector3 GetLookAtPosition()
    {
        return _lookAtT.position;
    }

    public void SetTalking(bool state)
    {
        _isTalking = state;
    }

    /// <summary>
    /// Returns the local position, which equals the world position only when the player has no
    /// parent.
    /// </summary>
    public Vector3 GetPosition()
    {
        return _transform.localPosition;
    }

    public void SetPosition(Vector3 pos)
    {
        _transform.position = pos;
    }

    public void SetDirection(Vector3 dir)
    {
        _transform.forward = dir;
    }

    /// <summary>
    /// Hides the shown item and resets the hand. It does nothing when no item is shown, and the
    /// item reference is kept so ShowHeldItem can bring it back.
    /// </summary>
    public void HideRightHand()
    {
        if (!_isHoldingItem)
            return;

        _isHoldingItem = false;
        _rightHand.DeactivateHandCheck();
        _rightHandT.localPosition = _handGrabPos_X * Vector3.right + _handGrabPos_Y * Vector3.up + _handGrabPos_Z * Vector3.forward;
        _rightHandT.localRotation = Quaternion.Euler(_handIdleAngle * Vector3.right);

        _rightArmT.localRotation = Quaternion.Euler(_rightArmDefAngle * Vector3.up);
        OnItemShown(_isHoldingItem);
    }

    /// <summary>
    /// Called by lifting objects. Speed is divided by the rigidbody's mass, and the push is applied
    /// and cleared on the next walking physics step. It is ignored while paused.
    /// </summary>
    public void OnLifted(float speed, Vector3 dir)
    {
        if (_isActive)
        {
            _isLifted = true;
            _liftDir = dir;
            _curLiftSpeed = speed / _rigidbody.mass;
        }
    }

    #endregion

    #region UTILITIES

    /// <summary>
    /// True only when the object is a direct child of the hand joint. Deeper children do not count.
    /// </summary>
    public bool CheckIfHeld(GameObject go)
    {
        if (go.transform.parent == _heldItemJoint)
            return true;

        return false;
    }

    #endregion

    #endregion
}
