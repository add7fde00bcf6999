/*
 * Runs an intro cutscene. It scrolls a randomly filled, endlessly recycled 2D background, some of
 * whose elements tilt now and then, and rocks two character transforms. Cars cross the screen with
 * panned sound. A timed sequence fades in, raises the background, runs a dialog, then lowers it
 * and fades out. Init must run once to cache renderers, build the slot queues and lay out the
 * rows; Activate then switches on Update, which each frame handles skipping, cars, rocking,
 * scrolling and the intro steps in that order. The intro steps share one normalised timer, _introT
 * over _introTime: each step handler sets the next step and its duration, and the dialog step
 * locks the timer until the dialog's end callback frees it.
 */
using System.Collections.Generic;

using UnityEngine;

public class IntroManager : MonoBehaviour {
    [Header("Kid")]
    [SerializeField] private Transform _kid_T;
    /// <summary>
    /// Peak tilt in degrees of the kid's rocking; OnMove maps the curve's 0..1 output to -1..1
    /// before scaling, so 5 swings the kid between -5 and +5 degrees.
    /// </summary>
    [SerializeField] private float _moveAngle_Kid = 5.0f;
    /// <summary>
    /// Seconds per full rocking cycle; OnMove advances the phase by deltaTime divided by this, so
    /// it must be positive.
    /// </summary>
    [SerializeField] private float _moveTime_Kid = 2.0f;
    /// <summary>
    /// Starting phase copied into _kidMoveT by Init; with the defaults the kid runs 0.3 of a cycle
    /// apart from the grandma, so the two do not rock in step.
    /// </summary>
    [SerializeField] private float _moveOffset_Kid = -0.3f;

    [Header("Grandma")]
    [SerializeField] private Transform _grandma_T;
    [SerializeField] private float _moveAngle_Grandma = 5.0f;
    [SerializeField] private float _moveTime_Grandma = 2.0f;
    /// <summary>
    /// Grandma's starting phase, zero unless set in the inspector.
    /// </summary>
    [SerializeField] private float _moveOffset_Grandma;

    /// <summary>
    /// Shared rocking curve for both characters, sampled at a phase in 0..1, where an output of 0.5
    /// gives zero tilt.
    /// </summary>
    [Space(10.0f)]
    [SerializeField] private AnimationCurve _moveCurve;

    /// <summary>
    /// The colour below is handed to the foreground panel for every show, fade-in and fade-out
    /// step.
    /// </summary>
    [Header("Background")]
    [SerializeField] private Color _fgColor;

    /// <summary>
    /// Units per second that every row, road and grass transform moves to the right.
    /// </summary>
    [Space(10.0f)]
    [SerializeField] private float _bgSpeed;
    /// <summary>
    /// The city tiles use this speed instead of _bgSpeed, so they can scroll at their own rate.
    /// </summary>
    [SerializeField] private float _bgCitySpeed;

    [SerializeField] private Transform _background_T;

    /// <summary>
    /// Eases the background's rise from 0 to _bg_ShowDistance during SHOW_SCENE, and its fall when
    /// evaluated backwards during HIDE_SCENE.
    /// </summary>
    [SerializeField] private AnimationCurve _bg_ShowCurve;

    /// <summary>
    /// Pool of possible elements for row 1; layout and recycling pick entries from it at random, so
    /// it must not be empty.
    /// </summary>
    [SerializeField] private BackgroundElement[] _bgElements_R1;
    [SerializeField] private BackgroundElement[] _bgElements_R2;
    [SerializeField] private BackgroundElement[] _bgElements_R3;

    /// <summary>
    /// Scene slots that display pool entries; their count fixes how many elements a row shows, and
    /// each row needs at least one because OnUpdateBackground reads the front slot.
    /// </summary>
    [SerializeField] private Transform[] _bgElements_R1_Ts;
    [SerializeField] private Transform[] _bgElements_R2_Ts;
    [SerializeField] private Transform[] _bgElements_R3_Ts;
    /// <summary>
    /// Road and grass tiles sit _bgRoadDistance apart and city tiles _bgCityDistance apart; each
    /// tile is moved from the front of its row to the back.
    /// </summary>
    [SerializeField] private Transform[] _bgRoad_Ts;
    [SerializeField] private Transform[] _bgGrass_Ts;
    [SerializeField] private Transform[] _bgCity_Ts;

    [SerializeField] private AnimationCurve _shakeCurve;

    private IntroDialogPanel _introDialogPanel;
    private ForegroundPanel _foregroundPanel;
    private LoadingPanel _loadingPanel;

    /// <summary>
    /// Pool indices currently shown, kept in the same front-to-back order as _bgElements_R1_Ts_Ids,
    /// so the last entry is the element of the rearmost slot and sets the spacing for the next
    /// recycled one.
    /// </summary>
    private List<int> _bgElements_R1_Ids;
    /// <summary>
    /// Queue of slot indices in scroll order: entry 0 is the furthest right and next to be
    /// recycled, the last entry is the furthest left.
    /// </summary>
    private List<int> _bgElements_R1_Ts_Ids;
    private List<int> _bgElements_R2_Ids;
    private List<int> _bgElements_R2_Ts_Ids;
    private List<int> _bgElements_R3_Ids;
    private List<int> _bgElements_R3_Ts_Ids;
    private List<int> _bgRoad_Ts_Ids;
    private List<int> _bgGrass_Ts_Ids;
    private List<int> _bgCity_Ts_Ids;

    private SpriteRenderer[] _bgElements_R1_Rs;
    private SpriteRenderer[] _bgElements_R2_Rs;
    private SpriteRenderer[] _bgElements_R3_Rs;

    /// <summary>
    /// Shake controllers keyed by slot index, present only for slots showing an element flagged
    /// IsShaking; row 2 has none.
    /// </summary>
    private Dictionary<int, ShakeElement> _shakes_R1;
    private Dictionary<int, ShakeElement> _shakes_R3;

    /// <summary>
    /// OnUpdateBackground walks these key lists by index and looks each one up, so a key must be
    /// added to or removed from a list and its dictionary together.
    /// </summary>
    private List<int> _shakes_R1_Ids;
    private List<int> _shakes_R3_Ids;

    /// <summary>
    /// Phases in 0..1 of the two rocking cycles; they wrap by subtracting 1, so any overshoot
    /// carries into the next cycle.
    /// </summary>
    private float _kidMoveT;
    private float _grandmaMoveT;

    private bool _isActive;
    /// <summary>
    /// Progress of the current intro step; it reaches 1 after _introTime seconds, and OnIntro then
    /// runs the handler for _nextIntroState.
    /// </summary>
    private float _introT;
    private float _introTime;
    /// <summary>
    /// _curIntroState decides how OnIntro moves the background, while _nextIntroState picks the
    /// handler that runs when the timer expires.
    /// </summary>
    private IntroState _curIntroState;
    private IntroState _nextIntroState;
    /// <summary>
    /// While set, OnIntro stops advancing the timer; OnEndIntroDialog or a completed skip clears
    /// it.
    /// </summary>
    private bool _isIntroLocked;

    /// <summary>
    /// Row elements are laid out leftwards from x = 10 and recycled once the front one reaches x =
    /// 20.
    /// </summary>
    private const float _bgStartPoint_X = 10.0f, _bgEndPoint_X = 20.0f;
    private const float _bgCityStartPoint_X = 10.0f, _bgCityEndPoint_X = 20.0f;
    /// <summary>
    /// Range of the random gap in units added between neighbouring row elements, on top of their
    /// MinDistance values.
    /// </summary>
    private const float _bgAddDistance_Min = 0.0f, _bgAddDistance_Max = 3.0f;
    private const float _bgRoadDistance = 15.0f;
    private const float _bgCityDistance = 20.48f;
    /// <summary>
    /// Height in units that the background rises during SHOW_SCENE.
    /// </summary>
    private const float _bg_ShowDistance = 15.0f;

    /// <summary>
    /// Character id passed to the dialog system and to the postcard check that decides whether
    /// skipping is allowed.
    /// </summary>
    private const int _grandmaId = 4;

    /// <summary>
    /// Captured in Activate; SHOW_SCENE and HIDE_SCENE offset from it instead of adding to the
    /// current position, so no movement accumulates.
    /// </summary>
    private Vector3 _bg_InitialPos;
    private bool _isDialog;
    /// <summary>
    /// Run by EndDialog when the current dialog finishes.
    /// </summary>
    private System.Action _endDialogCallback;

    [Header("Cars")]
    [SerializeField] private Transform[] _cars_Ts;
    private SpriteRenderer[] _cars_Rs;
    private ParticleSystem[] _cars_Leaves;
    /// <summary>
    /// Shared by both car phases: while moving it is the fraction of the path covered, while paused
    /// the fraction of the wait elapsed. Both setters reset it to 0.
    /// </summary>
    private float _carT;
    private float _curCarSpeed;
    private float _curCarPauseTime;
    [SerializeField] private float _car_Speed_Min = 2.0f;
    [SerializeField] private float _car_Speed_Max = 4.0f;
    /// <summary>
    /// Path length, set in Init to twice _car_StartMove_X, because a car drives from
    /// -_car_StartMove_X to +_car_StartMove_X or the other way.
    /// </summary>
    private float _carDistance;
    [SerializeField] private float _car_StartMove_X = 30.0f;
    [SerializeField] private float _car_PauseTime_Min = 5.0f;
    [SerializeField] private float _car_PauseTime_Max = 15.0f;
    private int _carId;
    private Vector3 _car_StartPos;
    private Vector3 _car_EndPos;
    private CarAction _carAction;

    [SerializeField] private AnimationCurve _car_Sound_VolumeCurve;
    [SerializeField] private AudioSource[] _car_Sounds;
    /// <summary>
    /// Stereo pan at the start and end of the current drive: -1 to 1 when driving left to right,
    /// the reverse otherwise, interpolated by _carT.
    /// </summary>
    private float _car_Sound_Pan_Start;
    private float _car_Sound_Pan_End;

    /// <summary>
    /// Set by Deactivate or the FADE_OUT step. It only stops a new car from starting; a car already
    /// moving finishes its drive.
    /// </summary>
    private bool _isDeactivated;

    /// <summary>
    /// Whether skipping is allowed in this playthrough, decided in OnStartDialog and cleared once a
    /// skip completes, so a skip cannot fire twice.
    /// </summary>
    private bool _isSkippable;
    /// <summary>
    /// Fraction of _skipTime the cancel button has been held without release.
    /// </summary>
    private float _skipT;
    private const float _skipTime = 1.0f;

    /// <summary>
    /// Tilts one background slot in a loop: a random pause of 2–5 seconds, then a shake of 5–10
    /// seconds with a random peak of 3–7 degrees and a random direction. The curve is shared by all
    /// instances through a static field set by InitStatic, which must run before any Update.
    /// </summary>
    private class ShakeElement {
        private enum Action {
            SHAKE,
            PAUSE
        }

        private const float _shakeAngle_Min = 3.0f, _shakeAngle_Max = 7.0f;
        private const float _shakeTime_Min = 5.0f, _shakeTime_Max = 10.0f;
        private const float _pauseTime_Min = 2.0f, _pauseTime_Max = 5.0f;

        private static AnimationCurve _shakeCurve;
        private Transform _transform;

        private float _t;

        private Action _curAction;
        private float _curTime;

        private float _curAngle;
        private float _curAngleSign;

        /// <summary>
        /// Starts in PAUSE with the rotation cleared, so a newly assigned slot is upright and waits
        /// before its first shake.
        /// </summary>
        public ShakeElement(Transform t) {
            _transform = t;
            _transform.localEulerAngles = Vector3.zero;

            _t = 0.0f;

            _curAction = Action.PAUSE;
            _curTime = Random.Range(_pauseTime_Min, _pauseTime_Max);
        }

        /// <summary>
        /// Init calls this before ArrangeBackground creates any instance.
        /// </summary>
        public static void InitStatic(AnimationCurve shakeCurve) {
            _shakeCurve = shakeCurve;
        }

        /// <summary>
        /// When the pause completes, this switches to SHAKE and draws the duration, direction and
        /// peak. The integer Random.Range(0, 2) returns 0 or 1, so both directions have even odds.
        /// </summary>
        private void OnPause() {
            _t += Time.deltaTime / _curTime;
            if (_t >= 1.0f) {
                _t = 0.0f;

                _curAction = Action.SHAKE;
                _curTime = Random.Range(_shakeTime_Min, _shakeTime_Max);

                _curAngleSign = Random.Range(0, 2) == 1 ? 1.0f : -1.0f;
                _curAngle = Random.Range(_shakeAngle_Min, _shakeAngle_Max);
            }
        }

        /// <summary>
        /// During a shake the local angles are curve(t) × peak × sign, scaled along the transform's
        /// forward vector; for example curve 0.5, peak 6 and sign -1 give a factor of -3. At the
        /// end the rotation returns to zero and a new pause is drawn.
        /// </summary>
        private void OnShake() {
            _t += Time.deltaTime / _curTime;
            if (_t >= 1.0f) {
                _t = 0.0f;

                _curAction = Action.PAUSE;
                _curTime = Random.Range(_pauseTime_Min, _pauseTime_Max);

                _transform.localEulerAngles = Vector3.zero;
            } else {
                _transform.localEulerAngles = _shakeCurve.Evaluate(_t) * _curAngle * _curAngleSign * _transform.forward;
            }
        }

        public void Update() {
            switch (_curAction) {
                case Action.PAUSE:
                    OnPause();
                    break;
                case Action.SHAKE:
                    OnShake();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Clears the tilt, so a recycled slot that now shows a non-shaking element is not left
        /// rotated.
        /// </summary>
        public void Deactivate() {
            _transform.localEulerAngles = Vector3.zero;
        }
    }

    private enum CarAction {
        MOVE,
        PAUSE
    }

    private enum IntroState {
        PAUSE_LOAD,
        FADE_IN,
        SHOW_SCENE,
        START_DIALOG,
        HIDE_SCENE,
        FADE_OUT,
        BLACK_OUT,
        END_INTRO
    }

    /// <summary>
    /// Inspector entry for one pool choice: its sprite, whether slots showing it get a
    /// ShakeElement, and MinDistance, the clearance kept on each side of it when neighbours are
    /// spaced.
    /// </summary>
    [System.Serializable]
    private class BackgroundElement {
        public Sprite Sprite;
        public bool IsShaking;
        public float MinDistance;
    }

    /// <summary>
    /// True from Activate until the END_INTRO step, so a caller can poll it to learn when the intro
    /// is over.
    /// </summary>
    public bool IsActive {
        get {
            return _isActive;
        }
    }

    /// <summary>
    /// CheckSkip runs before OnIntro, so a skip that completes sets HIDE_SCENE before the intro
    /// timer is processed in the same frame.
    /// </summary>
    private void Update() {
        if (_isActive) {
            if (_isSkippable) {
                CheckSkip();
            }
            CheckCarMove();
            OnMove();
            OnUpdateBackground();
            OnIntro();
        }
    }

    /// <summary>
    /// Must be called once before Activate. It caches the sprite renderers and the particle system
    /// on each car's first child, fills every slot queue with 0..n-1 in slot order, starts the car
    /// cycle paused, then lays out the rows. ArrangeBackground uses the renderers, id lists and
    /// shake collections built here, so it has to stay last.
    /// </summary>
    public void Init(IntroDialogPanel introDialogPanel, ForegroundPanel foregroundPanel, LoadingPanel loadingPanel) {
        _introDialogPanel = introDialogPanel;
        _foregroundPanel = foregroundPanel;
        _loadingPanel = loadingPanel;

        // After StartDialog shows the first line, the panel asks for later lines through this
        // callback.
        _introDialogPanel.SetCallbacks(OnNextDialogLine);

        // set initial positions
        _kidMoveT = _moveOffset_Kid;
        _grandmaMoveT = _moveOffset_Grandma;

        // This must be set before any ShakeElement updates, because shakes read the shared curve
        // each frame.
        ShakeElement.InitStatic(_shakeCurve);

        // backgrounds
        _bgElements_R1_Rs = new SpriteRenderer[_bgElements_R1_Ts.Length];
        for (int i = 0; i < _bgElements_R1_Rs.Length; i++) {
            _bgElements_R1_Rs[i] = _bgElements_R1_Ts[i].GetComponent<SpriteRenderer>();
        }

        // Only capacity is reserved here; ArrangeBackground adds one pool index per slot.
        _bgElements_R1_Ids = new List<int>(_bgElements_R1_Ts.Length);
        _bgElements_R1_Ts_Ids = new List<int>(_bgElements_R1_Ts.Length);
        for (int i = 0; i < _bgElements_R1_Ts.Length; i++) {
            _bgElements_R1_Ts_Ids.Add(i);
        }

        _bgElements_R2_Rs = new SpriteRenderer[_bgElements_R2_Ts.Length];
        for (int i = 0; i < _bgElements_R2_Rs.Length; i++) {
            _bgElements_R2_Rs[i] = _bgElements_R2_Ts[i].GetComponent<SpriteRenderer>();
        }

        _bgElements_R2_Ids = new List<int>(_bgElements_R2_Ts.Length);
        _bgElements_R2_Ts_Ids = new List<int>(_bgElements_R2_Ts.Length);
        for (int i = 0; i < _bgElements_R2_Ts.Length; i++) {
            _bgElements_R2_Ts_Ids.Add(i);
        }

        _bgElements_R3_Rs = new SpriteRenderer[_bgElements_R3_Ts.Length];
        for (int i = 0; i < _bgElements_R3_Rs.Length; i++) {
            _bgElements_R3_Rs[i] = _bgElements_R3_Ts[i].GetComponent<SpriteRenderer>();
        }

        _bgElements_R3_Ids = new List<int>(_bgElements_R3_Ts.Length);
        _bgElements_R3_Ts_Ids = new List<int>(_bgElements_R3_Ts.Length);
        for (int i = 0; i < _bgElements_R3_Ts.Length; i++) {
            _bgElements_R3_Ts_Ids.Add(i);
        }

        _bgRoad_Ts_Ids = new List<int>(_bgRoad_Ts.Length);
        for (int i = 0; i < _bgRoad_Ts.Length; i++) {
            _bgRoad_Ts_Ids.Add(i);
        }

        _bgGrass_Ts_Ids = new List<int>(_bgGrass_Ts.Length);
        for (int i = 0; i < _bgGrass_Ts.Length; i++) {
            _bgGrass_Ts_Ids.Add(i);
        }

        _bgCity_Ts_Ids = new List<int>(_bgCity_Ts.Length);
        for (int i = 0; i < _bgCity_Ts.Length; i++) {
            _bgCity_Ts_Ids.Add(i);
        }

        // Capacity covers the case where every slot in the row shakes.
        _shakes_R1 = new Dictionary<int, ShakeElement>(_bgElements_R1_Ts.Length);
        _shakes_R3 = new Dictionary<int, ShakeElement>(_bgElements_R3_Ts.Length);

        _shakes_R1_Ids = new List<int>(_bgElements_R1_Ts.Length);
        _shakes_R3_Ids = new List<int>(_bgElements_R3_Ts.Length);

        // cars
        _carDistance = _car_StartMove_X * 2.0f;

        _cars_Rs = new SpriteRenderer[_cars_Ts.Length];
        _cars_Leaves = new ParticleSystem[_cars_Ts.Length];
        for (int i = 0; i < _cars_Rs.Length; i++) {
            _cars_Rs[i] = _cars_Ts[i].GetComponent<SpriteRenderer>();
            _cars_Rs[i].enabled = false;

            _cars_Leaves[i] = _cars_Ts[i].GetChild(0).GetComponent<ParticleSystem>();
        }

        // Starts with a random wait. _carId is still 0 here, so this only hides car 0 and stops
        // its particles, which needs at least one car.
        SetCarPause();

        // arrange background
        ArrangeBackground();
    }

    /// <summary>
    /// An _introT of 1 makes the first active frame run the PAUSE_LOAD handler at once instead of
    /// after a second.
    /// </summary>
    public void Activate() {
        _introT = 1.0f;
        _introTime = 1.0f;
        _nextIntroState = IntroState.PAUSE_LOAD;

        _bg_InitialPos = _background_T.localPosition;

        _isActive = true;
    }

    /// <summary>
    /// This only stops new cars from setting off; scrolling and the intro steps carry on while
    /// _isActive is true.
    /// </summary>
    public void Deactivate() {
        _isDeactivated = true;
    }

    /// <summary>
    /// Unloads every sprite referenced by the three pools, then destroys the GameObject.
    /// </summary>
    public void Destroy() {
        for (int i = 0; i < _bgElements_R1.Length; i++) {
            Resources.UnloadAsset(_bgElements_R1[i].Sprite);
        }

        for (int i = 0; i < _bgElements_R2.Length; i++) {
            Resources.UnloadAsset(_bgElements_R2[i].Sprite);
        }

        for (int i = 0; i < _bgElements_R3.Length; i++) {
            Resources.UnloadAsset(_bgElements_R3[i].Sprite);
        }

        Destroy(gameObject);
    }

    /// <summary>
    /// Gives each slot a random pool element and spaces the row leftwards from x = 10; road, grass
    /// and city tiles get fixed spacing.
    /// </summary>
    private void ArrangeBackground() {
        // R1 Elements

        Vector2 vector;
        float addDistance = 0.0f;
        int id;

        for (int i = 0; i < _bgElements_R1_Ts.Length; i++) {
            // The integer Random.Range excludes the upper bound, so any pool index can come out.
            id = Random.Range(0, _bgElements_R1.Length);

            // MinDistance is added here before placing and again after, so each element keeps its
            // own clearance on both sides plus a random gap. For example, MinDistance 1 and 2 with
            // gaps 0.5 and 1 place the first at 10 - 1.5 = 8.5; addDistance becomes 2.5, then 5.5,
            // placing the second at 4.5, four units apart (1 + 1 + 2).
            addDistance += _bgElements_R1[id].MinDistance + Random.Range(_bgAddDistance_Min, _bgAddDistance_Max);

            if (_bgElements_R1[id].IsShaking) {
                _shakes_R1.Add(i, new ShakeElement(_bgElements_R1_Ts[i]));
                _shakes_R1_Ids.Add(i);
            }

            // position
            vector = _bgElements_R1_Ts[i].localPosition;
            vector.x = _bgStartPoint_X - addDistance;
            _bgElements_R1_Ts[i].localPosition = vector;

            // sprite
            _bgElements_R1_Rs[i].sprite = _bgElements_R1[id].Sprite;
            // Random mirroring varies the look when the same sprite repeats.
            _bgElements_R1_Rs[i].flipX = Random.Range(0, 2) == 1;

            // item id
            _bgElements_R1_Ids.Add(id);

            addDistance += _bgElements_R1[id].MinDistance;
        }

        // R2 Elements

        addDistance = 0.0f;
        for (int i = 0; i < _bgElements_R2_Ts.Length; i++) {
            id = Random.Range(0, _bgElements_R2.Length);

            addDistance += _bgElements_R2[id].MinDistance + Random.Range(_bgAddDistance_Min, _bgAddDistance_Max);

            // position
            vector = _bgElements_R2_Ts[i].localPosition;
            vector.x = _bgStartPoint_X - addDistance;
            _bgElements_R2_Ts[i].localPosition = vector;

            // sprite
            _bgElements_R2_Rs[i].sprite = _bgElements_R2[id].Sprite;
            _bgElements_R2_Rs[i].flipX = Random.Range(0, 2) == 1;

            // item id
            _bgElements_R2_Ids.Add(id);

            addDistance += _bgElements_R2[id].MinDistance;
        }

        // R3 Elements

        addDistance = 0.0f;
        for (int i = 0; i < _bgElements_R3_Ts.Length; i++) {
            id = Random.Range(0, _bgElements_R3.Length);

            addDistance += _bgElements_R3[id].MinDistance + Random.Range(_bgAddDistance_Min, _bgAddDistance_Max);

            if (_bgElements_R3[id].IsShaking) {
                _shakes_R3.Add(i, new ShakeElement(_bgElements_R3_Ts[i]));
                _shakes_R3_Ids.Add(i);
            }

            // position
            vector = _bgElements_R3_Ts[i].localPosition;
            vector.x = _bgStartPoint_X - addDistance;
            _bgElements_R3_Ts[i].localPosition = vector;

            // sprite
            _bgElements_R3_Rs[i].sprite = _bgElements_R3[id].Sprite;
            _bgElements_R3_Rs[i].flipX = Random.Range(0, 2) == 1;

            // item id
            _bgElements_R3_Ids.Add(id);

            addDistance += _bgElements_R3[id].MinDistance;
        }

        // road
        for (int i = 0; i < _bgRoad_Ts.Length; i++) {
            vector = _bgRoad_Ts[i].localPosition;
            // Tiles land at 10, -5, -20 and so on, 15 units apart.
            vector.x = _bgStartPoint_X - i * _bgRoadDistance;
            _bgRoad_Ts[i].localPosition = vector;
        }

        // grass
        for (int i = 0; i < _bgGrass_Ts.Length; i++) {
            vector = _bgGrass_Ts[i].localPosition;
            vector.x = _bgStartPoint_X - i * _bgRoadDistance;
            _bgGrass_Ts[i].localPosition = vector;
        }

        // city
        for (int i = 0; i < _bgCity_Ts.Length; i++) {
            vector = _bgCity_Ts[i].localPosition;
            // City tiles land at 10, -10.48, -30.96 and so on.
            vector.x = _bgStartPoint_X - i * _bgCityDistance;
            _bgCity_Ts[i].localPosition = vector;
        }
    }

    private void CheckSkip() {
        if (InputManager.CheckButton(InputManager.Action.CANCEL)) {
            // The button must be held _skipTime seconds in a row; releasing resets progress. A
            // full hold unlocks the timer and jumps straight to HIDE_SCENE without running the
            // dialog's end callback.
            _skipT += Time.deltaTime / _skipTime;
            if (_skipT >= 1.0f) {
                _isSkippable = false;
                _isIntroLocked = false;
                OnHideScene();
            }
        } else {
            _skipT = 0.0f;
        }
    }

    /// <summary>
    /// Advances both phases by frame time over cycle length; with _moveTime 2 at 60 fps each frame
    /// adds about 0.0083.
    /// </summary>
    private void OnMove() {
        _kidMoveT += Time.deltaTime / _moveTime_Kid;
        if (_kidMoveT >= 1.0f) {
            _kidMoveT -= 1.0f;
        }

        _grandmaMoveT += Time.deltaTime / _moveTime_Grandma;
        if (_grandmaMoveT >= 1.0f) {
            _grandmaMoveT -= 1.0f;
        }

        // A curve output c becomes a z tilt of (c - 0.5) × 2 × angle; with angle 5, c = 0.75 gives
        // +2.5 degrees.
        _kid_T.localRotation = Quaternion.Euler((_moveCurve.Evaluate(_kidMoveT) - 0.5f) * 2.0f * _moveAngle_Kid * Vector3.forward);
        _grandma_T.localRotation = Quaternion.Euler((_moveCurve.Evaluate(_grandmaMoveT) - 0.5f) * 2.0f * _moveAngle_Grandma * Vector3.forward);
    }

    /// <summary>
    /// The car loop alternates MOVE and PAUSE, each handler switching to the other when _carT
    /// reaches 1.
    /// </summary>
    private void CheckCarMove() {
        switch (_carAction) {
            case CarAction.MOVE:
                OnCarMove();
                break;
            case CarAction.PAUSE:
                OnCarPause();
                break;
            default:
                break;
        }
    }

    private void OnCarMove() {
        // Progress grows by speed divided by path length; speed 3 on the default 60-unit path adds
        // 0.05 per second, a 20-second crossing. On the frame it reaches 1 the car is hidden and a
        // pause begins instead of being placed.
        _carT += _curCarSpeed * Time.deltaTime / _carDistance;
        if (_carT >= 1.0f) {
            SetCarPause();
        } else {
            _cars_Ts[_carId].localPosition = Vector3.Lerp(_car_StartPos, _car_EndPos, _carT);

            for (int i = 0; i < _car_Sounds.Length; i++) {
                _car_Sounds[i].volume = _car_Sound_VolumeCurve.Evaluate(_carT);
                _car_Sounds[i].panStereo = Mathf.Lerp(_car_Sound_Pan_Start, _car_Sound_Pan_End, _carT);
            }
        }
    }

    /// <summary>
    /// After _curCarPauseTime seconds SetCarMove runs. If deactivated it returns without resetting
    /// _carT, so this check repeats every frame while no car moves.
    /// </summary>
    private void OnCarPause() {
        _carT += Time.deltaTime / _curCarPauseTime;
        if (_carT >= 1.0f) {
            SetCarMove();
        }
    }

    /// <summary>
    /// Picks a random car, speed and direction, places it at the start end and points the sound pan
    /// the same way.
    /// </summary>
    private void SetCarMove() {
        if (_isDeactivated) {
            return;
        }

        _carT = 0.0f;

        _carId = Random.Range(0, _cars_Ts.Length);
        _cars_Rs[_carId].enabled = true;
        _cars_Leaves[_carId].Play();

        _curCarSpeed = Random.Range(_car_Speed_Min, _car_Speed_Max);

        bool isLeftToRight = Random.Range(0, 2) == 1;
        _car_StartPos = (isLeftToRight ? -_car_StartMove_X : _car_StartMove_X) * Vector3.right;
        _car_EndPos = (isLeftToRight ? _car_StartMove_X : -_car_StartMove_X) * Vector3.right;

        _car_Sound_Pan_Start = isLeftToRight ? -1.0f : 1.0f;
        _car_Sound_Pan_End = isLeftToRight ? 1.0f : -1.0f;

        // flipX is true for left-to-right drives, so the sprite faces its direction of travel.
        _cars_Rs[_carId].flipX = isLeftToRight;
        _cars_Ts[_carId].localPosition = _car_StartPos;

        for (int i = 0; i < _car_Sounds.Length; i++) {
            _car_Sounds[i].panStereo = _car_Sound_Pan_Start;
        }
        // Only the last audio source gets a random pitch of 1.1–1.3, which varies each car's
        // sound; at least one source is required.
        _car_Sounds[_car_Sounds.Length - 1].pitch = Random.Range(1.1f, 1.3f);

        _carAction = CarAction.MOVE;
    }

    /// <summary>
    /// Hides the car that just drove, stops its particles and draws a wait, 5–15 seconds by
    /// default.
    /// </summary>
    private void SetCarPause() {
        _carT = 0.0f;

        _cars_Rs[_carId].enabled = false;
        _cars_Leaves[_carId].Stop();

        _curCarPauseTime = Random.Range(_car_PauseTime_Min, _car_PauseTime_Max);

        _carAction = CarAction.PAUSE;
    }

    /// <summary>
    /// Moves every row right, updates the shakes, then recycles at most one element per row per
    /// frame: the front slot, once past x = 20, jumps behind the rearmost slot.
    /// </summary>
    private void OnUpdateBackground() {
        // update position
        for (int i = 0; i < _bgElements_R1_Ts.Length; i++) {
            _bgElements_R1_Ts[i].localPosition += _bgSpeed * Time.deltaTime * Vector3.right;
        }
        for (int i = 0; i < _bgElements_R2_Ts.Length; i++) {
            _bgElements_R2_Ts[i].localPosition += _bgSpeed * Time.deltaTime * Vector3.right;
        }
        for (int i = 0; i < _bgElements_R3_Ts.Length; i++) {
            _bgElements_R3_Ts[i].localPosition += _bgSpeed * Time.deltaTime * Vector3.right;
        }

        for (int i = 0; i < _bgRoad_Ts.Length; i++) {
            _bgRoad_Ts[i].localPosition += _bgSpeed * Time.deltaTime * Vector3.right;
        }

        for (int i = 0; i < _bgGrass_Ts.Length; i++) {
            _bgGrass_Ts[i].localPosition += _bgSpeed * Time.deltaTime * Vector3.right;
        }

        for (int i = 0; i < _bgCity_Ts.Length; i++) {
            _bgCity_Ts[i].localPosition += _bgCitySpeed * Time.deltaTime * Vector3.right;
        }

        // update shakes
        for (int i = 0; i < _shakes_R1_Ids.Count; i++) {
            _shakes_R1[_shakes_R1_Ids[i]].Update();
        }
        for (int i = 0; i < _shakes_R3_Ids.Count; i++) {
            _shakes_R3[_shakes_R3_Ids[i]].Update();
        }

        // teleport back and change for another R1 element
        if (_bgElements_R1_Ts[_bgElements_R1_Ts_Ids[0]].localPosition.x >= _bgEndPoint_X) {
            // The new element is drawn first because its MinDistance is needed to place the slot.
            int newR1Id = Random.Range(0, _bgElements_R1.Length);

            // id is the front slot to recycle and lastId the rearmost. At the end both queues
            // rotate by one, so entry 0 again names the front slot and the pool list stays aligned
            // with the slot queue.
            int id = _bgElements_R1_Ts_Ids[0];
            int lastId = _bgElements_R1_Ts_Ids[_bgElements_R1_Ts_Ids.Count - 1];

            Vector2 vector = _bgElements_R1_Ts[id].localPosition;
            // New x = rear x − rear element's MinDistance − random gap − new element's
            // MinDistance, the same rule as ArrangeBackground; a rear at -30 with MinDistance 1,
            // gap 2 and new MinDistance 1.5 gives -34.5.
            vector.x = _bgElements_R1_Ts[lastId].localPosition.x - _bgElements_R1[_bgElements_R1_Ids[_bgElements_R1_Ids.Count - 1]].MinDistance - Random.Range(_bgAddDistance_Min, _bgAddDistance_Max) - _bgElements_R1[newR1Id].MinDistance;
            _bgElements_R1_Ts[id].localPosition = vector;

            _bgElements_R1_Rs[id].sprite = _bgElements_R1[newR1Id].Sprite;
            _bgElements_R1_Rs[id].flipX = Random.Range(0, 2) == 1;

            // deactivate old shake object
            if (_shakes_R1.ContainsKey(id)) {
                // The slot may have been shaking with its old element; the tilt is cleared and the
                // controller dropped before any new one is added, since Add would throw on an
                // existing key.
                _shakes_R1[id].Deactivate();
                _shakes_R1[id] = null;
                _shakes_R1.Remove(id);
                _shakes_R1_Ids.Remove(id);
            }

            // activate new shake object
            if (_bgElements_R1[newR1Id].IsShaking) {
                // A fresh ShakeElement starts upright with a new pause.
                _shakes_R1.Add(id, new ShakeElement(_bgElements_R1_Ts[id]));
                _shakes_R1_Ids.Add(id);
            }

            // update ids
            _bgElements_R1_Ids.RemoveAt(0);
            _bgElements_R1_Ids.Add(newR1Id);

            _bgElements_R1_Ts_Ids.RemoveAt(0);
            _bgElements_R1_Ts_Ids.Add(id);
        }

        // teleport back and change for another R2 element
        if (_bgElements_R2_Ts[_bgElements_R2_Ts_Ids[0]].localPosition.x >= _bgEndPoint_X) {
            int newR2Id = Random.Range(0, _bgElements_R2.Length);

            int id = _bgElements_R2_Ts_Ids[0];
            int lastId = _bgElements_R2_Ts_Ids[_bgElements_R2_Ts_Ids.Count - 1];

            Vector2 vector = _bgElements_R2_Ts[id].localPosition;
            vector.x = _bgElements_R2_Ts[lastId].localPosition.x - _bgElements_R2[_bgElements_R2_Ids[_bgElements_R2_Ids.Count - 1]].MinDistance - Random.Range(_bgAddDistance_Min, _bgAddDistance_Max) - _bgElements_R2[newR2Id].MinDistance;
            _bgElements_R2_Ts[id].localPosition = vector;

            _bgElements_R2_Rs[id].sprite = _bgElements_R2[newR2Id].Sprite;
            _bgElements_R2_Rs[id].flipX = Random.Range(0, 2) == 1;

            // update ids
            _bgElements_R2_Ids.RemoveAt(0);
            _bgElements_R2_Ids.Add(newR2Id);

            _bgElements_R2_Ts_Ids.RemoveAt(0);
            _bgElements_R2_Ts_Ids.Add(id);
        }

        // teleport back and change for another R3 element
        if (_bgElements_R3_Ts[_bgElements_R3_Ts_Ids[0]].localPosition.x >= _bgEndPoint_X) {
            int newR3Id = Random.Range(0, _bgElements_R3.Length);

            int id = _bgElements_R3_Ts_Ids[0];
            int lastId = _bgElements_R3_Ts_Ids[_bgElements_R3_Ts_Ids.Count - 1];

            Vector2 vector = _bgElements_R3_Ts[id].localPosition;
            vector.x = _bgElements_R3_Ts[lastId].localPosition.x - _bgElements_R3[_bgElements_R3_Ids[_bgElements_R3_Ids.Count - 1]].MinDistance - Random.Range(_bgAddDistance_Min, _bgAddDistance_Max) - _bgElements_R3[newR3Id].MinDistance;
            _bgElements_R3_Ts[id].localPosition = vector;

            _bgElements_R3_Rs[id].sprite = _bgElements_R3[newR3Id].Sprite;
            _bgElements_R3_Rs[id].flipX = Random.Range(0, 2) == 1;

            // deactivate old shake object
            if (_shakes_R3.ContainsKey(id)) {
                _shakes_R3[id].Deactivate();
                _shakes_R3[id] = null;
                _shakes_R3.Remove(id);
                _shakes_R3_Ids.Remove(id);
            }

            // activate new shake object
            if (_bgElements_R3[newR3Id].IsShaking) {
                _shakes_R3.Add(id, new ShakeElement(_bgElements_R3_Ts[id]));
                _shakes_R3_Ids.Add(id);
            }

            // update ids
            _bgElements_R3_Ids.RemoveAt(0);
            _bgElements_R3_Ids.Add(newR3Id);

            _bgElements_R3_Ts_Ids.RemoveAt(0);
            _bgElements_R3_Ts_Ids.Add(id);
        }

        // teleport back road
        if (_bgRoad_Ts[_bgRoad_Ts_Ids[0]].localPosition.x >= _bgEndPoint_X) {
            // Road tiles jump exactly one spacing behind the rearmost tile, with no randomness, so
            // the strip stays seamless.
            int id = _bgRoad_Ts_Ids[0];
            int lastId = _bgRoad_Ts_Ids[_bgRoad_Ts_Ids.Count - 1];

            Vector2 vector = _bgRoad_Ts[id].localPosition;
            vector.x = _bgRoad_Ts[lastId].localPosition.x - _bgRoadDistance;
            _bgRoad_Ts[id].localPosition = vector;

            _bgRoad_Ts_Ids.RemoveAt(0);
            _bgRoad_Ts_Ids.Add(id);
        }

        // teleport back grass
        if (_bgGrass_Ts[_bgGrass_Ts_Ids[0]].localPosition.x >= _bgEndPoint_X) {
            int id = _bgGrass_Ts_Ids[0];
            int lastId = _bgGrass_Ts_Ids[_bgGrass_Ts_Ids.Count - 1];

            Vector2 vector = _bgGrass_Ts[id].localPosition;
            vector.x = _bgGrass_Ts[lastId].localPosition.x - _bgRoadDistance;
            _bgGrass_Ts[id].localPosition = vector;

            _bgGrass_Ts_Ids.RemoveAt(0);
            _bgGrass_Ts_Ids.Add(id);
        }

        // teleport back city
        if (_bgCity_Ts[_bgCity_Ts_Ids[0]].localPosition.x >= _bgEndPoint_X) {
            // City tiles use the same x = 20 threshold even though they move at _bgCitySpeed.
            int id = _bgCity_Ts_Ids[0];
            int lastId = _bgCity_Ts_Ids[_bgCity_Ts_Ids.Count - 1];

            Vector2 vector = _bgCity_Ts[id].localPosition;
            vector.x = _bgCity_Ts[lastId].localPosition.x - _bgCityDistance;
            _bgCity_Ts[id].localPosition = vector;

            _bgCity_Ts_Ids.RemoveAt(0);
            _bgCity_Ts_Ids.Add(id);
        }
    }

    /// <summary>
    /// With isStart the first line is fetched at once; otherwise the line advances only when the
    /// panel's SkipDialogLine for the current character returns true. GetDialogLine fills the ref
    /// locals, and a false result means no line is left, so EndDialog runs.
    /// </summary>
    private void OnNextDialogLine(bool isStart = false) {
        if (isStart || _introDialogPanel.SkipDialogLine(DialogManager.CurrentCharId)) {
            // get dialog data
            int charId = -1;
            int lookAtId = -1;
            int poseId = -1;
            int emoId = -1;
            string text = string.Empty;
            List<int> pauseIds = new List<int>(10);
            bool isWhisper = false;
            SFX sfx = SFX.NONE;
            string customName = string.Empty;
            string customPronouns = string.Empty;

            if (DialogManager.GetDialogLine(ref charId, ref lookAtId, ref poseId, ref emoId, ref text, ref pauseIds, ref isWhisper, ref sfx, ref customName, ref customPronouns)) {
                // play sfx
                if (sfx != SFX.NONE) {
                    AudioManager.instance.PlaySFX(sfx, 0.0f, 0.0f);
                } else {
                    // Without a line-specific sound, one of three next-line sounds plays; the
                    // integer Random.Range(0, 3) yields only 0, 1 or 2.
                    switch (Random.Range(0, 3)) {
                        case 0:
                            AudioManager.instance.PlaySFX(SFX.DIALOG_NEXT_1, 0.0f, 0.0f);
                            break;
                        case 1:
                            AudioManager.instance.PlaySFX(SFX.DIALOG_NEXT_2, 0.0f, 0.0f);
                            break;
                        case 2:
                            AudioManager.instance.PlaySFX(SFX.DIALOG_NEXT_3, 0.0f, 0.0f);
                            break;
                        default:
                            break;
                    }
                }

                // show text
                _introDialogPanel.ShowDialogLine(text, pauseIds, isWhisper, DialogManager.CheckDialogEnd() ? DialogPanel.DialogLineState.LAST : DialogPanel.DialogLineState.NOT_LAST);
            } else {
                EndDialog();
            }
        }
    }

    private void EndDialog() {
        _isDialog = false;
        _introDialogPanel.HideText(DialogManager.CurrentCharId, false);
        AudioManager.instance.PlaySFX(SFX.DIALOG_END, 0.0f, 0.0f);

        // callback
        if (_endDialogCallback != null) {
            _endDialogCallback();
            // The callback may start another dialog, which sets _isDialog and replaces
            // _endDialogCallback; clearing only when no new dialog began keeps the new callback.
            if (!_isDialog) {
                _endDialogCallback = null;
            }
        }
    }

    /// <summary>
    /// The callback is stored before the first line is fetched, because OnNextDialogLine(true)
    /// calls EndDialog at once when the dialog has no line, and that must run the callback.
    /// </summary>
    private void StartDialog(int charId, DialogTypes dType, System.Action callback = null) {
        _endDialogCallback = callback;

        DialogManager.SetDialog(charId, false, (int) dType, true);
        _isDialog = true;

        OnNextDialogLine(true);
    }

    /// <summary>
    /// Same order as the overload above, but the dialog is given directly instead of by character
    /// and type.
    /// </summary>
    private void StartDialog(int charId, Dialog dialog, System.Action callback = null) {
        _endDialogCallback = callback;

        DialogManager.SetDialog(charId, dialog);
        _isDialog = true;

        OnNextDialogLine(true);
    }

    /// <summary>
    /// Does nothing while the dialog lock is held; otherwise it advances the step timer and moves
    /// the background during SHOW_SCENE and HIDE_SCENE.
    /// </summary>
    private void OnIntro() {
        if (_isIntroLocked) {
            return;
        }

        // With _introTime 4 at 60 fps each frame adds about 0.0042.
        _introT += Time.deltaTime / _introTime;
        if (_introT >= 1.0f) {
            // Every handler then sets its own _introT; START_DIALOG puts it back to 1, so once
            // unlocked the next frame moves straight to HIDE_SCENE.
            _introT = 0.0f;

            OnIntroState();
        }

        // This runs after any step change, so on the first frame of SHOW_SCENE the lerp starts
        // from _introT 0. HIDE_SCENE evaluates the curve at 1 - _introT, retracing the rise in
        // reverse over its 4 seconds.
        if (_curIntroState == IntroState.SHOW_SCENE) {
            // move the background up
            _background_T.localPosition = _bg_InitialPos + Mathf.Lerp(0.0f, _bg_ShowDistance, _bg_ShowCurve.Evaluate(_introT)) * Vector3.up;
        } else if (_curIntroState == IntroState.HIDE_SCENE) {
            // move the background down
            _background_T.localPosition = _bg_InitialPos + Mathf.Lerp(0.0f, _bg_ShowDistance, _bg_ShowCurve.Evaluate(1.0f - _introT)) * Vector3.up;
        }
    }

    /// <summary>
    /// The sequence is PAUSE_LOAD 3 s, FADE_IN 5 s, SHOW_SCENE 4 s, START_DIALOG until the dialog
    /// ends, HIDE_SCENE 4 s, FADE_OUT 2 s, BLACK_OUT 2.5 s, then END_INTRO. With an active play
    /// session, PAUSE_LOAD goes straight to BLACK_OUT.
    /// </summary>
    private void OnIntroState() {
        switch (_nextIntroState) {
            case IntroState.PAUSE_LOAD:
                OnPauseLoad();
                break;
            case IntroState.FADE_IN:
                OnFadeIn();
                break;
            case IntroState.SHOW_SCENE:
                OnShowScene();
                break;
            case IntroState.START_DIALOG:
                OnStartDialog();
                break;
            case IntroState.HIDE_SCENE:
                OnHideScene();
                break;
            case IntroState.FADE_OUT:
                OnFadeOut();
                break;
            case IntroState.BLACK_OUT:
                OnBlackOut();
                break;
            case IntroState.END_INTRO:
                OnEndIntro();
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Shows the foreground in _fgColor, starts the intro music over 3 seconds and waits 3 seconds.
    /// </summary>
    private void OnPauseLoad() {
        _foregroundPanel.Show();
        _foregroundPanel.SetColor(_fgColor);

        // MUSIC
        AudioManager.instance.PlayMusic(MUSIC.A_INTRO, 3.0f);

        _introT = 0.0f;
        _introTime = 3.0f;
        _curIntroState = IntroState.PAUSE_LOAD;
        // With a play session active, the visible scene and dialog are skipped entirely.
        if (!DataManager.PlaySession.IsActive) {
            _nextIntroState = IntroState.FADE_IN;
        } else {
            _nextIntroState = IntroState.BLACK_OUT;
        }
    }

    /// <summary>
    /// The fade lasts 2 seconds, but the step lasts 5, holding before the scene rises.
    /// </summary>
    private void OnFadeIn() {
        _foregroundPanel.FadeIn(_fgColor, 2.0f);

        _introT = 0.0f;
        _introTime = 5.0f;
        _curIntroState = IntroState.FADE_IN;
        _nextIntroState = IntroState.SHOW_SCENE;
    }

    /// <summary>
    /// Hides the loading panel as the background starts its 4-second rise.
    /// </summary>
    private void OnShowScene() {
        _loadingPanel.Hide(true);

        _introT = 0.0f;
        _introTime = 4.0f;
        _curIntroState = IntroState.SHOW_SCENE;
        _nextIntroState = IntroState.START_DIALOG;
    }

    /// <summary>
    /// Opens the dialog panel and portrait, allows skipping only if the grandma postcard has been
    /// received, then starts the intro dialog and locks the timer until OnEndIntroDialog runs.
    /// </summary>
    private void OnStartDialog() {
        _introDialogPanel.Show();
        _introDialogPanel.ShowPortrait();
        if (DataManager.CheckIfPostcardReceived(_grandmaId)) {
            _introDialogPanel.ShowSkipText(true);
            _isSkippable = true;
        } else {
            _introDialogPanel.ShowSkipText(false);
            _isSkippable = false;
        }

        StartDialog(_grandmaId, DialogTypes.INTRO, OnEndIntroDialog);

        // _introT of 1 with the lock makes HIDE_SCENE follow on the first frame after the lock
        // clears.
        _introT = 1.0f;
        _introTime = 1.0f;
        _isIntroLocked = true;
        _curIntroState = IntroState.START_DIALOG;
        _nextIntroState = IntroState.HIDE_SCENE;

        // PauseTimer is called only when a SpeedrunManager exists, is activated, reports paused
        // and reads 0; the checks run left to right, so a missing instance stops before any member
        // is read.
        if (SpeedrunManager.instance != null && SpeedrunManager.instance.IsActivated && SpeedrunManager.instance.IsPaused && SpeedrunManager.instance.Time == 0) {
            SpeedrunManager.instance.PauseTimer();
        }
    }

    /// <summary>
    /// Also reached directly from CheckSkip. Hides the portrait and the panel and starts the
    /// 4-second lowering.
    /// </summary>
    private void OnHideScene() {
        _introDialogPanel.HidePortrait();
        _introDialogPanel.Hide();

        _introT = 0.0f;
        _introTime = 4.0f;
        _curIntroState = IntroState.HIDE_SCENE;
        _nextIntroState = IntroState.FADE_OUT;
    }

    /// <summary>
    /// Stops new cars from starting; the music fades over 3 seconds although this step lasts 2.
    /// </summary>
    private void OnFadeOut() {
        _isDeactivated = true;

        _foregroundPanel.FadeOut(_fgColor, 2.0f);

        AudioManager.instance.StopMusic(MUSIC.A_INTRO, 3.0f);

        _introT = 0.0f;
        _introTime = 2.0f;
        _curIntroState = IntroState.FADE_OUT;
        _nextIntroState = IntroState.BLACK_OUT;
    }

    /// <summary>
    /// Fades the foreground to black over 2 seconds.
    /// </summary>
    private void OnBlackOut() {
        _foregroundPanel.FadeOut(_fgColor, Color.black, 2.0f);

        // On the play-session path SHOW_SCENE and FADE_OUT never ran, so the music is stopped and
        // the loading panel hidden here.
        if (DataManager.PlaySession.IsActive) {
            AudioManager.instance.StopMusic(MUSIC.A_INTRO, 2.0f);

            _loadingPanel.Hide(true);
        }

        _introT = 0.0f;
        _introTime = 2.5f;
        _curIntroState = IntroState.BLACK_OUT;
        _nextIntroState = IntroState.END_INTRO;
    }

    /// <summary>
    /// Clearing _isActive stops all work in Update, including cars and scrolling, and makes
    /// IsActive report false.
    /// </summary>
    private void OnEndIntro() {
        AudioManager.instance.DeactivateMusic(MUSIC.A_INTRO);

        _isActive = false;
    }

    /// <summary>
    /// Passed as the end callback by OnStartDialog; unlocking lets OnIntro move on to HIDE_SCENE on
    /// the next frame.
    /// </summary>
    private void OnEndIntroDialog() {
        _isIntroLocked = false;
    }
}
