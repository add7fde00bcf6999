/*
 * Drives one pooled car in a straight line and spins its wheels while it moves. Init stores the
 * car's id and finish callback and hides the object. Activate places the car and picks a speed.
 * The owner calls OnUpdate every frame, and each frame adds progress until the trip is done. When
 * progress reaches 1 the car reports its id through the callback, and Deactivate hides it again.
 * The travel distance is shared by all cars and is set through InitStatic.
 */
using System;
using UnityEngine;

public class Car : MonoBehaviour
{
    #region Variables

    private const float _speed_Min = 10f;
    private const float _speed_Max = 15f;
    private const float _wheelSpin = 90f;
    /// <summary>
    /// Shared by every car. InitStatic must set it before any OnMove runs, because progress is
    /// divided by it.
    /// </summary>
    private static float _moveDistance;

    [SerializeField] private Transform[] _wheels;

    private Action<int> _finishedMoving_Callback;

    private Transform _transform;
    private GameObject _gameObject;

    private int _id;
    private bool _isActive;
    private float _speed;
    private float _t;
    private Vector3 _movePos_Start;
    private Vector3 _movePos_End;

    #endregion

    #region StaticFunctions

    public static void InitStatic(float distance)
    {
        _moveDistance = distance;
    }

    #endregion

    #region PublicFunctions

    public void Init(int id, Action<int> onFinishedMoving)
    {
        _id = id;
        _transform = transform;
        _gameObject = gameObject;
        _finishedMoving_Callback = onFinishedMoving;
        Deactivate();
    }

    public void OnUpdate()
    {
        if (_isActive)
        {
            OnMove();
        }
    }

    #endregion

    #region PrivateFunctions

    private void OnMove()
    {
        // Progress grows by speed over distance each second. For example, speed 12 over distance
        // 60 adds 0.2 per second, so a trip lasts 5 seconds.
        _t += Time.deltaTime * _speed / _moveDistance;

        // The callback fires while the position is still set this frame. Vector3.Lerp clamps _t,
        // so the car stops exactly on the end point.
        if (_t >= 1f)
        {
            _finishedMoving_Callback(_id);
        }

        // Move
        _transform.localPosition = Vector3.Lerp(_movePos_Start, _movePos_End, _t);

        // Wheels
        for (int i = 0; i < _wheels.Length; i++)
        {
            // The spin is 90 degrees times speed per frame around the local left axis. It is not
            // scaled by frame time.
            _wheels[i].Rotate(_wheelSpin * _speed * Vector3.left);
        }
    }

    public void Activate(Vector3 pos, Vector3 dir)
    {
        _t = 0f;

        // Move
        _transform.position = pos;
        _transform.forward = dir;

        _movePos_Start = _transform.localPosition;
        // The lerp runs in local position, from where the car was placed to _moveDistance along
        // dir.
        _movePos_End = _movePos_Start + dir * _moveDistance;

        // A new speed from 10 to 15 is drawn for each trip.
        _speed = UnityEngine.Random.Range(_speed_Min, _speed_Max);

        // Other
        _gameObject.SetActive(true);
        _isActive = true;
    }

    public void Deactivate()
    {
        _gameObject.SetActive(false);
        _isActive = false;
    }

    #endregion
}
