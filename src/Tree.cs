/*
 * Sways a tree by alternating bends of 2 to 6 degrees, each lasting 10 to 20 seconds, with still
 * pauses of 3 to 6 seconds. Each tree keeps one random bend axis, chosen at construction from the
 * plane perpendicular to its up, and starts in either a bend or a pause at random. The shared
 * curve is set through InitStatic, and the owner calls Update every frame.
 */
using UnityEngine;


public class Tree
{
    private const float _bendAngle_Min = 2.0f;
    private const float _bendAngle_Max = 6.0f;

    private const float _bendTime_Min = 10f;
    private const float _bendTime_Max = 20f;

    private const float _pauseTime_Min = 3f;
    private const float _pauseTime_Max = 6f;

    // statics
    private static AnimationCurve _bendCurve;


    private Transform _transform;

    private Vector3 _bendDir;
    private float _bendAngle;

    private float _bendTime;
    private float _pauseTime;

    private bool _isActive;

    private float _t;

    private Vector3 _initialUp;




    public Tree(Transform t)
    {
        _transform = t;

        _initialUp = _transform.up;
        _bendDir = Quaternion.AngleAxis(Random.Range(0f, 360f), _transform.up) * _transform.right;  // set by Plane

        if (Random.Range(0, 2) == 1)
            this.SetBend();
        else
            this.SetPause();
    }

    public static void InitStatic(AnimationCurve bendCurve)
    {
        _bendCurve = bendCurve;
    }

    public void Update()
    {
        if (_isActive)
        {
            OnBend();
        }
        else
        {
            OnPause();
        }
    }

    private void SetBend()
    {
        _t = 0f;

        _bendTime = Random.Range(_bendTime_Min, _bendTime_Max);
        _bendAngle = Random.Range(_bendAngle_Min, _bendAngle_Max);

        _isActive = true;
    }

    private void SetPause()
    {
        _t = 0f;

        // Restoring the starting up at each pause returns the tree upright, whatever value the
        // curve ends on.
        _transform.up = _initialUp;

        _pauseTime = Random.Range(_pauseTime_Min, _pauseTime_Max);

        _isActive = false;
    }

    private void OnBend()
    {
        _t += Time.deltaTime / _bendTime;

        if (_t >= 1f)
        {
            this.SetPause();
            return;
        }

        // The rotation starts from the saved up each frame, so it does not accumulate: with an
        // angle of 4 and a curve value of 0.5, the tree leans 2 degrees.
        _transform.up = Quaternion.AngleAxis(_bendAngle * _bendCurve.Evaluate(_t), _bendDir) * _initialUp;
    }

    private void OnPause()
    {
        _t += Time.deltaTime / _pauseTime;

        if (_t >= 1f)
        {
            this.SetBend();
            return;
        }
    }
}
