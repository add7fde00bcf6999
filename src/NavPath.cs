using UnityEngine;

/// <summary>
/// Path of cubic Bezier segments. Control points are local to the transform: knots sit at every
/// third index, each with a mode for its two handles. On a looping path the last knot is the first.
/// </summary>
public class NavPath : MonoBehaviour
{
    [SerializeField] private Vector3[] _points;
    [SerializeField] private BezierControlPointMode[] _modes;
    [SerializeField] private bool _loop;

    public bool Loop => _loop;

    /// <summary>
    /// World point at t, where 0..1 spans all segments evenly by segment, not by length.
    /// </summary>
    public Vector3 GetPoint(float t)
    {
        int i = GetSegmentStart(ref t);
        return transform.TransformPoint(CoolMaths.GetBezierPoint(_points[i], _points[i + 1], _points[i + 2], _points[i + 3], t));
    }

    /// <summary>
    /// Normalized world direction of travel at t.
    /// </summary>
    public Vector3 GetForwardDirection(float t)
    {
        int i = GetSegmentStart(ref t);
        Vector3 derivative = CoolMaths.GetBezierFirstDerivative(_points[i], _points[i + 1], _points[i + 2], _points[i + 3], t);
        return (transform.TransformPoint(derivative) - transform.position).normalized;
    }

    /// <summary>
    /// Facing normal at t: the travel direction turned 90° about up, so the travel direction is
    /// the facing's right.
    /// </summary>
    public Vector3 GetDirection(float t)
    {
        return Vector3.Cross(GetForwardDirection(t), Vector3.up).normalized;
    }

    /// <summary>
    /// Length of the polyline through samples + 1 evenly spaced points.
    /// </summary>
    public float GetLength(int samples)
    {
        float length = 0f;
        Vector3 prevPoint = GetPoint(0f);
        Vector3 point;

        for (int i = 1; i <= samples; i++)
        {
            point = GetPoint((float)i / (float)samples);
            length += Vector3.Distance(prevPoint, point);
            prevPoint = point;
        }

        return length;
    }

    public void SetControlPoint(int index, Vector3 point, bool isWorld)
    {
        if (isWorld)
        {
            point = transform.InverseTransformPoint(point);
        }

        _points[index] = point;

        if (_loop)
        {
            if (index == 0)
            {
                _points[_points.Length - 1] = point;
            }
            else if (index == _points.Length - 1)
            {
                _points[0] = point;
            }
        }

        EnforceMode(index);
    }

    private int GetSegmentStart(ref float t)
    {
        int i;

        if (t >= 1f)
        {
            t = 1f;
            i = _points.Length - 4;
        }
        else
        {
            t = Mathf.Clamp01(t) * ((_points.Length - 1) / 3);
            i = (int)t;
            t -= i;
            i *= 3;
        }

        return i;
    }

    /// <summary>
    /// Keeps the handle opposite the changed one in line with it (Aligned, own length kept) or
    /// mirrored through the knot (Mirrored). A changed knot keeps its first handle fixed. The ends
    /// of an open path have one handle and are left alone.
    /// </summary>
    private void EnforceMode(int index)
    {
        int modeIndex = (index + 1) / 3;
        BezierControlPointMode mode = _modes[modeIndex];

        if (mode == BezierControlPointMode.Free || (!_loop && (modeIndex == 0 || modeIndex == _modes.Length - 1)))
        {
            return;
        }

        int knotIndex = modeIndex * 3;
        int fixedIndex, enforcedIndex;

        if (index <= knotIndex)
        {
            fixedIndex = knotIndex - 1;
            enforcedIndex = knotIndex + 1;
        }
        else
        {
            fixedIndex = knotIndex + 1;
            enforcedIndex = knotIndex - 1;
        }

        // On a loop the handles around the shared first/last knot are the second and the
        // second-to-last points.
        if (fixedIndex < 0)
        {
            fixedIndex = _points.Length - 2;
        }
        else if (fixedIndex >= _points.Length)
        {
            fixedIndex = 1;
        }
        if (enforcedIndex < 0)
        {
            enforcedIndex = _points.Length - 2;
        }
        else if (enforcedIndex >= _points.Length)
        {
            enforcedIndex = 1;
        }

        Vector3 knot = _points[knotIndex];
        Vector3 tangent = knot - _points[fixedIndex];

        if (mode == BezierControlPointMode.Aligned)
        {
            tangent = tangent.normalized * Vector3.Distance(knot, _points[enforcedIndex]);
        }

        _points[enforcedIndex] = knot + tangent;
    }
}
