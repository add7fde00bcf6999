/*
 * Alternates a transform's X scale between a rest width of 1 and a narrower pulse. Pauses last 0.5
 * to 1 s. Animations last 2 to 5 s, moving toward a random width in [0.8, 1] along the curve. Each
 * phase starts at width 1, and the owner must call Update every frame.
 */
using UnityEngine;

public class WindowLight
{
    private enum Action
    {
        PAUSE,
        ANIMATE,
    }

    private const float _width_Min = 0.8f;

    private const float _animTime_Min = 2;
    private const float _animTime_Max = 5;
    private const float _pauseTime_Min = 0.5f;
    private const float _pauseTime_Max = 1f;

    private Transform _transform;
    /// <summary>
    /// Only X ever changes, so every write sets the transform's scale to (x, 1, 1) and replaces any
    /// other scale.
    /// </summary>
    private Vector3 _scale = Vector3.one;
    private AnimationCurve _widthCurve;

    private float _t;
    private float _curTime;
    private float _curWidth;
    private Action _curAction;

    public WindowLight(Transform t, AnimationCurve curve)
    {
        _transform = t;
        _widthCurve = curve;

        SetAction(Action.PAUSE);
    }

    private void OnAnimate()
    {
        _t += Time.deltaTime / _curTime;

        if (_t >= 1)
            SetAction(_curAction == Action.ANIMATE ? Action.PAUSE : Action.ANIMATE);

        if (_curAction == Action.ANIMATE)
        {
            // A curve value of 0 gives width 1 and a value of 1 gives _curWidth; width 0.9 at 0.5
            // gives 0.95.
            _scale.x = Mathf.Lerp(1, _curWidth, _widthCurve.Evaluate(_t));
            _transform.localScale = _scale;
        }
    }

    private void SetAction(Action a)
    {
        _curAction = a;
        _t = 0;
        _scale.x = 1;
        _transform.localScale = _scale;

        if (_curAction == Action.PAUSE)
        {
            _curTime = Random.Range(_pauseTime_Min, _pauseTime_Max);
        }
        else
        {
            _curTime = Random.Range(_animTime_Min, _animTime_Max);
            _curWidth = Random.Range(_width_Min, 1);
        }

    }

    public void Update()
    {
        OnAnimate();
    }
}
