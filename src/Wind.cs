/*
 * Drives one wind-streak TrailRenderer through alternating active and pause phases. Activate
 * places it at a random height with a random orientation. Move, called each frame, fades it in and
 * out while it flies and rolls, then Deactivate hides it and picks a pause length.
 */
using UnityEngine;

public class Wind
{
    private const float _minPauseTime = 5.5f;
    private const float _maxPauseTime = 10f;
    private const float _minActiveTime = 10f;
    private const float _maxActiveTime = 15f;

    private const float _minY = 0;
    private const float _maxY = 3;
    private const float _maxTurnAngle = 45;

    private const float _speed = 4;
    private const float _alpha = 0.1f;

    private Color _startColor;
    private Color _endColor;

    private Transform _transform;
    private TrailRenderer _trail;

    private bool _isActive;

    private float _curTime;
    private float _t;
    private Vector3 _pos;
    private Color _tempCol;

    private float _rotationDirection;

    public Wind(GameObject go)
    {
        _transform = go.transform;
        _trail = go.GetComponent<TrailRenderer>();

        // The trail's authored colours are kept so fades can scale back to their alpha, since
        // Deactivate overwrites the trail colours with transparent copies.
        _startColor = _trail.startColor;
        _endColor = _trail.endColor;

        Deactivate();
    }

    public bool IsActive
    {
        get { return _isActive; }
    }

    public float T
    {
        get { return _t; }
        set { _t = value; }
    }

    public float CurrentTime
    {
        get { return _curTime; }
    }

    public TrailRenderer Trail
    {
        get { return _trail; }
    }

    public void Activate(Vector3 pos)
    {
        pos.y += Random.Range(_minY, _maxY);
        _transform.position = pos;

        _transform.forward = Quaternion.Euler(Random.Range(0f, 360f), Random.Range(0f, 360f), Random.Range(0f, 360f)) * _transform.forward;
        // Integer Random.Range excludes the maximum, so this gives 0 or 1 and the roll direction
        // is +1 or -1 for the whole flight.
        _rotationDirection = Random.Range(0, 2) == 1 ? 1 : -1f;

        _trail.Clear();

        _isActive = true;

        _curTime = Random.Range(_minActiveTime, _maxActiveTime);
        _t = 0;
    }

    public void Deactivate()
    {
        _isActive = false;

        _curTime = Random.Range(_minPauseTime, _maxPauseTime);
        _t = 0;

        _tempCol = _startColor;
        _tempCol.a = 0;
        _trail.startColor = _tempCol;

        _tempCol = _endColor;
        _tempCol.a = 0;
        _trail.endColor = _tempCol;
    }

    public void Move()
    {
        // T runs from 0 to 1 over CurrentTime seconds; with CurrentTime 12, a 0.02 s frame adds
        // about 0.0017.
        _t += Time.deltaTime / _curTime;
        if (_t >= 1)
        {
            Deactivate();
        }
        else
        {
            // The first 15% of the flight fades alpha in linearly, so T 0.075 gives half the
            // authored alpha. The last 15% mirrors it: T 0.925 gives 1 - 0.075/0.15 = 0.5 again.
            if (_t < 0.15f)
            {
                _tempCol = _startColor;
                _tempCol.a = _t / 0.15f * _startColor.a;
                _trail.startColor = _tempCol;

                _tempCol = _endColor;
                _tempCol.a = _t / 0.15f * _endColor.a;
                _trail.endColor = _tempCol;
            }
            else if (_t < 1 && _t > 0.85f)
            {
                _tempCol = _startColor;
                _tempCol.a = (1 - (_t - 0.85f)/0.15f) * _startColor.a;
                _trail.startColor = _tempCol;

                _tempCol = _endColor;
                _tempCol.a = (1 - (_t - 0.85f)/ 0.15f) * _endColor.a;
                _trail.endColor = _tempCol;
            }

            // Rolls about local z by up to 45 degrees per second in the chosen direction, then
            // moves 4 units per second along the turned right axis, so the streak curves.
            _transform.localRotation *= Quaternion.Euler(0, 0, _rotationDirection * Random.Range(0f, _maxTurnAngle) * Time.deltaTime);
            _pos = _transform.localPosition + _speed * Time.deltaTime * _transform.right;

            _transform.localPosition = _pos;
        }
    }
}
