/*
 * Animates one leaf as a plain object that is not a component. The owner builds it from a
 * GameObject, calls InitStatic once with the shared easing curve, places it with Set, and then
 * calls Update every frame. The leaf alternates between resting for 3 to 10 seconds and a
 * 10-second flight along a cubic Bezier curve. Each flight ends within the chosen radius of its
 * centre, and the leaf tumbles as it goes. In the last 15 percent of a flight its tilt is levelled
 * out.
 */
using UnityEngine;

public class Leaf
{
    #region Variables

    /// <summary>
    /// The declared order is L, S, M. Set maps each value to its radius by name.
    /// </summary>
    public enum RadiusType
    {
        L,
        S,
        M
    }

    public const float Radius_L = 5f;
    public const float Radius_S = 1.5f;
    public const float Radius_M = 2.5f;

    private const float _minPauseTime = 3f;
    private const float _maxPauseTime = 10f;
    private const float _flyTime = 10f;
    private const float _turnAngle = 45f;
    private const string _texOffsetName = "_TexOffset";

    private static AnimationCurve _moveCurve;

    private Transform _transform;

    // Move
    private Vector3 _center;
    private Vector3[] _curvePoints;
    private float _t;
    private float _curTime;
    private float _curRadius;
    private Vector3 _pos;

    private bool _isActive;

    // Falling
    private bool _isFalling;
    private Quaternion _fallingAngles;
    private Quaternion _tempRotation;

    #endregion

    public Leaf(GameObject go)
    {
        _transform = go.transform;

        // Uses the renderer on the first child. A per-leaf property block lets leaves share one
        // material but show different texture offsets.
        Renderer rend = _transform.GetChild(0).GetComponent<Renderer>();

        MaterialPropertyBlock block = new MaterialPropertyBlock();
        rend.GetPropertyBlock(block);
        // The int overload of Random.Range excludes 4, so each axis gets 0, 0.25, 0.5 or 0.75.
        // That gives 16 possible offsets.
        block.SetVector(_texOffsetName, new Vector4(0.25f * Random.Range(0, 4), 0.25f * Random.Range(0, 4), 0f, 0f));
        rend.SetPropertyBlock(block);

        _curvePoints = new Vector3[4];
        _pos = Vector3.zero;

        rend = null;
        block = null;
    }

    #region StaticFunctions

    public static void InitStatic(AnimationCurve moveCurve)
    {
        _moveCurve = moveCurve;
    }

    #endregion

    #region PrivateFunctions

    private void OnPause()
    {
        // During a pause, _curTime holds the rest length.
        _t += Time.deltaTime / _curTime;

        if (_t >= 1f)
        {
            _curvePoints[0] = _transform.localPosition;
            // The end point is a random horizontal direction at up to _curRadius from the centre,
            // so flights stay around where Set placed the leaf.
            _curvePoints[3] = _center + Random.Range(0f, _curRadius) * (Quaternion.Euler(Vector3.up * Random.Range(0f, 360f)) * Vector3.right);

            // Rotating right by 0 to 180 degrees about z gives a direction with y of zero or more,
            // then a random yaw is applied. So each control point sits level with or above its
            // end, and the path arcs upward.
            _curvePoints[1] = _curvePoints[0] +
                Quaternion.Euler(Vector3.up * Random.Range(0f, 360f)) *
                Quaternion.Euler(Vector3.forward * Random.Range(0f, 180f)) *
                Vector3.right * Random.Range(0f, _curRadius);

            _curvePoints[2] = _curvePoints[3] +
                Quaternion.Euler(Vector3.up * Random.Range(0f, 360f)) *
                Quaternion.Euler(Vector3.forward * Random.Range(0f, 180f)) *
                Vector3.right * Random.Range(0f, _curRadius);

            _t = 0f;
            _curTime = _flyTime;
            _isActive = true;
            _isFalling = false;
        }
    }

    private void OnFly()
    {
        _t += Time.deltaTime / _curTime;

        if (_t >= 1f)
        {
            _t = 0f;
            // Keeps only the y and w parts of the rotation saved when the fall began, leaving the
            // resting leaf with no tilt.
            _fallingAngles.x = 0f;
            _fallingAngles.z = 0f;
            _transform.localRotation = _fallingAngles;

            _curTime = Random.Range(_minPauseTime, _maxPauseTime);
            _isActive = false;
        }
        else
        {
            // Falling
            if (_t > 0.85f)
            {
                // The rotation is saved once, on the first frame past 0.85, and every later frame
                // lerps from that saved value.
                if (!_isFalling)
                {
                    _isFalling = true;
                    _fallingAngles = _transform.localRotation;
                }

                _tempRotation = _fallingAngles;
                // The blend runs from 0 at t 0.85 to 1 at t 1. For example, t 0.925 gives 0.5, so
                // the x and z parts are halfway to zero.
                _tempRotation.x = Mathf.Lerp(_fallingAngles.x, 0f, ((_t - 0.85f) / 0.15f));
                _tempRotation.z = Mathf.Lerp(_fallingAngles.z, 0f, ((_t - 0.85f) / 0.15f));
                _transform.localRotation = _tempRotation;
            }
            // Normal rotation
            else
            {
                // Each frame adds a random turn of up to 45 degrees per second on each axis.
                _transform.localRotation *= Quaternion.Euler(Random.Range(0f, _turnAngle) * Time.deltaTime, Random.Range(0f, _turnAngle) * Time.deltaTime, Random.Range(0f, _turnAngle) * Time.deltaTime);
            }
            
            // The easing curve reshapes _t before the Bezier is evaluated. The result is written
            // into _pos through ref.
            CoolMaths.EvaluateBezierPosition(_moveCurve.Evaluate(_t), _curvePoints[0], _curvePoints[1], _curvePoints[2], _curvePoints[3], ref _pos);

            _transform.localPosition = _pos;
        }
    }

    #endregion

    #region PublicFunctions

    public void Set(Vector3 pos, RadiusType rType, bool isActive = false)
    {
        switch (rType)
        {
            case RadiusType.L:
                _curRadius = Radius_L;
                break;
            case RadiusType.M:
                _curRadius = Radius_M;
                break;
            case RadiusType.S:
                _curRadius = Radius_S;
                break;
        }

        // The y of the random offset is discarded, so the leaf spreads within a horizontal disc of
        // the radius around pos.
        Vector3 tempPos = pos;
        tempPos += Random.insideUnitSphere * _curRadius;
        tempPos.y = pos.y;
        _transform.position = tempPos;

        // The centre is stored in local space because all flight points are local positions.
        _center = _transform.localPosition;
        _isActive = isActive;
        _t = 0f;

        // With isActive true a flight starts at once; otherwise the leaf starts with a random
        // rest.
        if (_isActive)
        {
            _curvePoints[0] = _transform.localPosition;
            _curvePoints[3] = _center + Random.Range(0f, _curRadius) * (Quaternion.Euler(Vector3.up * Random.Range(0f, 360f)) * Vector3.right);

            _curvePoints[1] = _curvePoints[0] +
                Quaternion.Euler(Vector3.up * Random.Range(0f, 360f)) *
                Quaternion.Euler(Vector3.forward * Random.Range(0f, 180f)) *
                Vector3.right * Random.Range(0f, _curRadius);

            _curvePoints[2] = _curvePoints[3] +
                Quaternion.Euler(Vector3.up * Random.Range(0f, 360f)) *
                Quaternion.Euler(Vector3.forward * Random.Range(0f, 180f)) *
                Vector3.right * Random.Range(0f, _curRadius);

            _t = 0f;
            _curTime = _flyTime;
            _isFalling = false;
        }
        else
        {
            _curTime = Random.Range(_minPauseTime, _maxPauseTime);
        }
    }

    public void Update()
    {
        if (_isActive)
        {
            OnFly();
        }
        else
        {
            OnPause();
        }
    }

    #endregion
}
