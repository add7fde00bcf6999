/*
 * Places a waiting figure at a spot and, while it is active, alternates between still periods of 5
 * to 10 seconds and turns of 10 to 180 degrees either way about its up axis. A shared curve, set
 * once through InitStatic, shapes each turn. The owner calls Activate to place the figure and
 * Update every frame.
 */
using System;
using UnityEngine;


public class PasserbyBusstop
{
    private const float _turnSpeed = 90f;
    private const float _pauseTime_Min = 5f;
    private const float _pauseTime_Max = 10f;
    private static AnimationCurve _turnCurve;


    private Transform _transform;
    private GameObject _gameObject;

    private bool _isActive;

    private bool _isTurning;

    private float _t;

    private float _turnAngle;

    private float _time;

    private Vector3 _initialForward;


    public PasserbyBusstop(Transform transform)
    {
        _transform = transform;
        _gameObject = transform.gameObject;

        this.Deactivate();
    }

    public static void InitStatic(AnimationCurve curve)
    {
        _turnCurve = curve;
    }

    private void OnTurn()
    {
        _t += Time.deltaTime / _time;

        if (_t >= 1f)
        {
            // Subtracting instead of zeroing keeps the overshoot, so timing does not drift. Each
            // completed period flips between turning and pausing.
            _t -= 1f;

            _isTurning = !_isTurning;

            if (!_isTurning)
            {
                _time = UnityEngine.Random.Range(_pauseTime_Min, _pauseTime_Max);
            }
            else
            {
                _initialForward = _transform.forward;
                _turnAngle = UnityEngine.Random.Range(0, 2) == 1 ? UnityEngine.Random.Range(10f, 180f) : UnityEngine.Random.Range(-180f, -10f);
                // Turn time follows a fixed 90 degrees per second: a -135 degree turn lasts 1.5
                // seconds.
                _time = Mathf.Abs(_turnAngle / _turnSpeed);
            }
        }

        // Rotating from the forward saved at the start of the turn, rather than the current one,
        // keeps the turn from compounding each frame.
        if (_isTurning)
            _transform.forward = Quaternion.AngleAxis(_turnAngle * _turnCurve.Evaluate(_t), _transform.up) * _initialForward;
    }

    public void Update()
    {
        if (_isActive)
            this.OnTurn();
    }

    public void Activate(Vector3 pos)
    {
        _transform.position = pos;
        _transform.forward = Quaternion.AngleAxis(UnityEngine.Random.Range(0f, 360f), _transform.up) * _transform.forward;

        _t = 0f;
        _initialForward = _transform.forward;
        _turnAngle = UnityEngine.Random.Range(0, 2) == 1 ? UnityEngine.Random.Range(10f, 180f) : UnityEngine.Random.Range(-180f, -10f);
        // _isTurning is left unchanged here, so its value decides whether this first period is a
        // turn or a still spell.
        _time = Mathf.Abs(_turnAngle / _turnSpeed);

        _gameObject.SetActive(true);
        _isActive = true;
    }

    public void Deactivate()
    {
        _gameObject.SetActive(false);
        _isActive = false;
    }
}
