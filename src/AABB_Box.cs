/*
 * Holds an axis-aligned box as serialized min and max corners and derives its center and size from
 * them. It can draw the box as a blue wire gizmo and test points against it.
 */
using UnityEngine;

[System.Serializable]
public class AABB_Box
{
    public Vector3 MinPoint;
    public Vector3 MaxPoint;

    private static Color _gizmosColor = Color.blue;

    private Vector3 _center;
    private Vector3 _size;

    
    /// <summary>
    /// Scratch values that IsInside overwrites on every call; nothing in them carries over between
    /// calls.
    /// </summary>
    private float _posF;
    private float _minPointF;
    private float _maxPointF;

    /// <summary>
    /// Runs before serialized MinPoint and MaxPoint are set; Center and Size are recomputed from
    /// the current points whenever they are read.
    /// </summary>
    public AABB_Box()
    {
        _center = Vector3.zero;
        _center.x = (MinPoint.x + MaxPoint.x) * 0.5f;
        _center.y = (MinPoint.y + MaxPoint.y) * 0.5f;
        _center.z = (MinPoint.z + MaxPoint.z) * 0.5f;

        _size = Vector3.zero;
        _size.x = (MaxPoint.x - MinPoint.x);
        _size.y = (MaxPoint.y - MinPoint.y);
        _size.z = (MaxPoint.z - MinPoint.z);
    }

    public Vector3 Center
    {
        get
        {
            // For example, MinPoint (0,0,0) and MaxPoint (2,4,6) give a center of (1,2,3) here and
            // a size of (2,4,6) in Size.
            _center = (MinPoint + MaxPoint) * 0.5f;
            return _center;
        }
    }

    public Vector3 Size
    {
        get
        {
            _size = MaxPoint - MinPoint;
            return _size;
        }
    }

    public void OnDrawGizmos()
    {
        Gizmos.color = _gizmosColor;
        Gizmos.DrawWireCube(Center, Size);
    }

    /// <summary>
    /// Checks x, then y, then z, and stops at the first axis that fails. Each axis is half-open:
    /// the min face counts as inside and the max face does not. With min (0,0,0) and max (1,1,1),
    /// the point (0,0,0) is inside and (1,0.5,0.5) is outside. If min is above max on any axis, no
    /// point is inside.
    /// </summary>
    public bool IsInside(Vector3 pos)
    {
        _posF = pos.x;
        _minPointF = MinPoint.x;
        _maxPointF = MaxPoint.x;
        if (_posF < _maxPointF && _posF >= _minPointF)
        {
            _posF = pos.y;
            _minPointF = MinPoint.y;
            _maxPointF = MaxPoint.y;
            if (_posF < _maxPointF && _posF >= _minPointF)
            {
                _posF = pos.z;
                _minPointF = MinPoint.z;
                _maxPointF = MaxPoint.z;
                if (_posF < _maxPointF && _posF >= _minPointF)
                {
                    return true;
                }
            }
        }
        return false;
    }
}
