/*
 * Moves one pedestrian in a straight line through its parent's space while rocking its first child
 * back and forth, and reports its id once it has covered the set distance. The owner constructs
 * it, sets the distance, calls Activate to start a walk and calls Update every frame. The finish
 * callback is expected to deactivate it. All instances share one tilt curve, which must be set
 * through InitStatic before any instance moves.
 */
using System;
using UnityEngine;


// a Passerby is a pedestrian (NPC) that appears walking on a street
public class Passerby
{
    private const float _speed_Min = 0.5f;
    private const float _speed_Max = 1.0f;

    private const float _tiltAngle_Min = 2.0f;
    private const float _tiltAngle_Max = 5f;
    private const float _tiltTime = 1f;
    private static AnimationCurve _tiltCurve;


    private Action<int> _finishedMove_Callback;

    private Transform _transform;
    private GameObject _gameObject;
    private Transform _bodyJoint_T;

    private int _id;

    private bool _isActive;

    private float _distance;     // distanca do point final

    private float _t;    // local t 0-1 pozice mezi dvema trasovacimi body

    private float _tiltT;   // curTime for tilt with '_tiltCurve'

    private float _time;    // time for curPerson to cross distance

    private float _speed;   // rychlost curPerson
    private float _tiltAngle;

    private Vector3 _dir_Right;
    private Vector3 _jointDir_Right;


    public Passerby(int id, Transform t, Action<int> onFinishedMove)
    {
        _finishedMove_Callback = onFinishedMove;

        _id = id;

        _transform = t;
        _gameObject = t.gameObject;

        _bodyJoint_T = _transform.GetChild(0);

        // Pooled instances start hidden and inactive until Activate is called.
        this.Deactivate();
    }

    public static void InitStatic(AnimationCurve tiltCurve)
    {
        _tiltCurve = tiltCurve;
    }

    private void OnMove()   // Move
    {
        // Progress grows by speed over distance per second, so at speed 0.5 over a distance of 160
        // the walk takes 320 seconds.
        _t += Time.deltaTime * _speed / _distance;

        _tiltT += Time.deltaTime / _tiltTime;

        if (_t >= 1f)
        {
            _t = 1f;
            _finishedMove_Callback(_id);
        }

        if (_tiltT >= 1f)
            _tiltT -= 1f;


        // A curve value of 0.5 gives no tilt, and 0 and 1 give the full tilt angle to either side,
        // one cycle per _tiltTime.
        _bodyJoint_T.localRotation = Quaternion.AngleAxis((_tiltCurve.Evaluate(_tiltT) - 0.5f) * 2f * _tiltAngle, _jointDir_Right);
        _transform.localPosition += _speed * Time.deltaTime * _dir_Right;
    }

    public void SetDistance(float d)
    {
        _distance = d;
    }

    public void Update()    // od Manageru
    {
        if (_isActive)
            this.OnMove();
    }

    public void Activate(Vector3 pos, Vector3 dir, float t = 0f)
    {
        _transform.position = pos;
        _transform.right = dir;
        // Movement is added to localPosition, so the world direction is converted into the
        // parent's space. The joint axis is likewise stored in this transform's space, because it
        // is used for a localRotation.
        _dir_Right = _transform.parent.InverseTransformDirection(dir);

        _bodyJoint_T.localRotation = Quaternion.identity;
        _jointDir_Right = _transform.InverseTransformDirection(_bodyJoint_T.right);

        _t = t;

        _speed = UnityEngine.Random.Range(_speed_Min, _speed_Max);
        _tiltAngle = UnityEngine.Random.Range(_tiltAngle_Min, _tiltAngle_Max);

        _gameObject.SetActive(true);
        _isActive = true;
    }

    public void Deactivate()
    {
        _gameObject.SetActive(false);
        _isActive = false;
    }
}
