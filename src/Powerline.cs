/*
 * Sways a transform about its local z axis, or its x axis when isZ is false, switching between
 * pauses of 1 to 4 seconds and turns. Each turn picks an angle of 15 to 45 degrees with a random
 * sign and a duration that grows with the angle. A shared curve, set through InitStatic, shapes
 * the motion, and the owner calls Update every frame.
 */
using System;
using UnityEngine;


public class Powerline
{
    private enum Action
    {
        TURN,
        PAUSE
    }


    private const float _turnAngle_Min = 15f;
    private const float _turnAngle_Max = 45f;
    private const float _turnTime_Min = 4f;
    private const float _turnTime_Max = 6f;

    private const float _pauseTime_Min = 1f;
    private const float _pauseTime_Max = 4f;

    private static AnimationCurve _turnCurve;




    private Transform _transform;

    private Action _curAction;


    private float _t;

    private float _curTurnAngle;
    private float _curTurnTime;
    private float _curPauseTime;

    private Vector3 _euler = Vector3.zero;

    private bool _isZ;






    public Powerline(Transform t, bool isZ = true)
    {
        _transform = t;
        _isZ = isZ;

        _curPauseTime = UnityEngine.Random.Range(_pauseTime_Min, _pauseTime_Max);

        _curAction = Action.PAUSE;
    }

    public static void InitStatic(AnimationCurve curve)
    {
        _turnCurve = curve;
    }

    private void OnPause()
    {
        _t += Time.deltaTime / _curPauseTime;

        if (_t >= 1f)
        {
            _t = 0f;

            _curTurnAngle = UnityEngine.Random.Range(_turnAngle_Min, _turnAngle_Max) * (CoolMaths.FlipCoin() ? 1f : -1f);
            // Time scales linearly with the size of the angle: 15 degrees gives 4 seconds, 30
            // gives 5 and 45 gives 6.
            _curTurnTime = Mathf.Lerp(_turnTime_Min, _turnTime_Max, (Mathf.Abs(_curTurnAngle) - _turnAngle_Min) / (_turnAngle_Max - _turnAngle_Min));

            _curAction = Action.TURN;
        }
    }

    private void OnTurn()
    {
        _t += Time.deltaTime / _curTurnTime;

        if (_t >= 1f)
        {
            _t = 0f;

            _curPauseTime = UnityEngine.Random.Range(_pauseTime_Min, _pauseTime_Max);

            _curAction = Action.PAUSE;
        }

        if (_isZ)
        {
            // A curve value of 0.5 means no rotation, and 0 and 1 give the full angle in opposite
            // directions. The unclamped lerp lets curve values outside 0..1 overshoot the angle.
            _euler.z = Mathf.LerpUnclamped(0f, _curTurnAngle, (_turnCurve.Evaluate(_t) - 0.5f) * 2f);
        }
        else
        {
            _euler.x = Mathf.LerpUnclamped(0f, _curTurnAngle, (_turnCurve.Evaluate(_t) - 0.5f) * 2f);
        }

        // The whole local rotation is replaced, so the other axes are held at zero, and the last
        // angle stays in place through the following pause.
        _transform.localEulerAngles = _euler;
    }

    public void Update()
    {
        switch (_curAction)
        {
            case Action.PAUSE:
                this.OnPause();
                break;
            case Action.TURN:
                this.OnTurn();
                break;
        }
    }
}
