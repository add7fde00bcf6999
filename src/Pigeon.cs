/*
 * Animates an idle pigeon and lets it be used. Init gives each body renderer a random texture
 * offset and picks a first action. After that, Update runs the current action's handler each frame
 * while the inherited _isActive is set. Each handler advances the shared _actionT from 0 to 1 over
 * _curActionTime, then resets it and calls SetNewActionState to draw the next action at random.
 * Use fires the callback passed to Init(System.Action).
 */
using UnityEngine;

public class Pigeon : UsableObject
{
    private enum Action
    {
        COO,
        TURN,
        PAUSE
    }

    private const float _coo_Time_Min = 0.3f;
    private const float _coo_Time_Max = 0.7f;
    private const float _coo_Delta_Min = 0.05f;
    private const float _coo_Delta_Max = 0.15f;
    private const float _turn_Time_Min = 0.3f;
    private const float _turn_Time_Max = 0.7f;
    private const float _turn_Angle_Min = 10;
    private const float _turn_Angle_Max = 180;
    private const float _pause_Time_Min = 0.5f;
    private const float _pause_Time_Max = 1.0f;

    private const string _texOffset_Name = "_TexOffset";

    [Header("Pigeon")]
    [SerializeField] private Transform _tween_Transform;
    [SerializeField] private Renderer[] _bodyRenderers;

    [SerializeField] private AnimationCurve _coo_Curve;
    [SerializeField] private AnimationCurve _turn_Curve;

    [SerializeField] private bool _isTurning = true;

    private System.Action _onUse_Callback;
    private Action _curAction;
    private float _actionT;
    private float _curActionTime;
    /// <summary>
    /// Keeps this frame's increment of _actionT so OnTurn can evaluate the curve at the previous
    /// frame's progress.
    /// </summary>
    private float _stepT;
    private float _curCooDelta;
    private float _curTurnAngle;


    private static Action[] _actions = new Action[]
    {
        Action.COO,
        Action.TURN,
        Action.PAUSE,
    };

    /// <summary>
    /// Used instead of _actions when _isTurning is false, so the pigeon only coos and pauses.
    /// </summary>
    private static Action[] _noTurnActions = new Action[]
    {
        Action.COO,
        Action.PAUSE,
    };

    private MaterialPropertyBlock _matBlock;

    public override void Init()
    {
        base.Init();

        _matBlock = new MaterialPropertyBlock();

        // A shared MaterialPropertyBlock gives each renderer its own horizontal offset in [0,1]
        // without creating material instances.
        for(int i = 0; i < _bodyRenderers.Length; i++)
        {
            _bodyRenderers[i].GetPropertyBlock(_matBlock);

            _matBlock.SetVector(_texOffset_Name, new Vector4(Random.Range(0,1f), 0));

            _bodyRenderers[i].SetPropertyBlock(_matBlock);
        }

        SetNewActionState();
    }

    public void Init(System.Action onUse)
    {
        Init();

        _onUse_Callback = onUse;
    }

    void Update()
    {
        if (_isActive)
            CheckActionState();
    }

    void CheckActionState()
    {
        switch (_curAction)
        {
            case Action.COO:
                OnCoo();
                break;
            case Action.TURN:
                OnTurn();
                break;
            case Action.PAUSE:
                OnPause();
                break;
        }
    }

    void SetNewActionState()
    {
        if (_isTurning)
        {
            // Integer Random.Range excludes its max, so each entry is equally likely.
            _curAction = _actions[Random.Range(0, _actions.Length)];
        }
        else
        {
            _curAction = _noTurnActions[Random.Range(0, _noTurnActions.Length)];
        }

        if (_curAction == Action.COO)
        {
            _curActionTime = Random.Range(_coo_Time_Min, _coo_Time_Max);
            _curCooDelta = Random.Range(_coo_Delta_Min, _coo_Delta_Max);
        }
        else if (_curAction == Action.PAUSE)
        {
            _curActionTime = Random.Range(_pause_Time_Min, _pause_Time_Max);
        }
        else if (_curAction == Action.TURN)
        {
            _curActionTime = Random.Range(_turn_Time_Min, _turn_Time_Max);
            // Random.Range(0, 2) returns 0 or 1, which picks the sign; 1 with magnitude 90 gives
            // -90 degrees.
            _curTurnAngle = (Random.Range(0, 2) == 1 ? -1 : 1) * Random.Range(_turn_Angle_Min, _turn_Angle_Max);
        }
    }

    void OnCoo()
    {
        // With _curActionTime 0.5 and a 0.02 s frame, _actionT grows by 0.04 per frame and
        // finishes in about 25 frames.
        _actionT += Time.deltaTime / _curActionTime;

        if (_actionT >= 1)
        {
            _actionT = 0;
            _tween_Transform.localScale = Vector3.one;
            SetNewActionState();
        }

        // Scale is 1 plus the curve value times _curCooDelta, so a curve value of 1 with delta 0.1
        // gives 1.1.
        _tween_Transform.localScale = (_coo_Curve.Evaluate(_actionT) * _curCooDelta + 1) * Vector3.one;
    }

    void OnTurn()
    {
        _stepT = Time.deltaTime / _curActionTime;
        _actionT += _stepT;

        if (_actionT >= 1)
        {
            // Only the change in lerped angle since last frame is applied, so the steps add up
            // along the curve; on the final frame this adds the rest up to curve(1) rather than
            // going past t = 1.
            _tween_Transform.Rotate((Mathf.Lerp(0, _curTurnAngle, _turn_Curve.Evaluate(1)) - Mathf.Lerp(0, _curTurnAngle, _turn_Curve.Evaluate(_actionT - _stepT))) * Vector3.up);

            _actionT = 0;
            SetNewActionState();
        }

        _tween_Transform.Rotate((Mathf.Lerp(0, _curTurnAngle, _turn_Curve.Evaluate(_actionT)) - Mathf.Lerp(0, _curTurnAngle, _turn_Curve.Evaluate(_actionT - _stepT))) * Vector3.up);

    }

    void OnPause()
    {
        _actionT += Time.deltaTime / _curActionTime;

        if (_actionT >= 1)
        {
            _actionT = 0;
            SetNewActionState();
        }
    }


    public override void Use(Transform joint)
    {
        // This method sets both flags, so later calls return here unless something clears
        // _isUseBlocked.
        if (_isUseBlocked) return;

        base.Use(joint);

        _isHintBlocked = true;
        _isUseBlocked = true;

        OnHinted(false);
        _onUse_Callback();
    }
}
