/*
 * Describes a box by a serialized center and size, offset by an optional Transform's position, and
 * tests points against it. Init derives the half size and local min and max corners. Init must run
 * before HalfSize, MinPoint, MaxPoint or IsInside return meaningful values. Center, MinPoint and
 * MaxPoint add the Transform's current position on every read. IsInside instead uses the position
 * stored by the last Init.
 */
using UnityEngine;

[System.Serializable]
public class CenterSize_Box
{
    public Transform Transform;
    
    [Space(10f)]
    [SerializeField] private Vector3 _center;
    [SerializeField] private Vector3 _size;

    private static Color _gizmosColor = Color.blue;

    private Vector3 _halfSize;
    private Vector3 _minPoint;
    private Vector3 _maxPoint;

    private float _posF;
    private float _minPointF;
    private float _maxPointF;

    private Vector3 _position;

    public Vector3 Center
    {
        get
        {
            return Transform == null ? _center : Transform.position + _center;
        }
    }

    public Vector3 HalfSize
    {
        get
        {
            return _halfSize;
        }
    }

    public Vector3 MinPoint
    {
        get
        {
            return Transform == null ? _minPoint : Transform.position + _minPoint;
        }
    }

    public Vector3 MaxPoint
    {
        get
        {
            return Transform == null ? _maxPoint : Transform.position + _maxPoint;
        }
    }

    public void OnDrawGizmos()
    {
        Gizmos.color = _gizmosColor;
        // Draws with the serialized _size directly, so the gizmo appears even before Init has run.
        Gizmos.DrawWireCube(Center, _size);
    }

    /// <summary>
    /// For example, center (0,1,0) and size (2,2,2) give half size (1,1,1), min (-1,0,-1) and max
    /// (1,2,1). With the Transform at (5,0,0), MinPoint then reads (4,0,-1). Only the Transform's
    /// position is applied, not its rotation or scale.
    /// </summary>
    public void Init()
    {
        _halfSize = Vector3.zero;
        _halfSize.x = _size.x * 0.5f;
        _halfSize.y = _size.y * 0.5f;
        _halfSize.z = _size.z * 0.5f;

        _minPoint = Vector3.zero;
        _minPoint.x = _center.x - HalfSize.x;
        _minPoint.y = _center.y - HalfSize.y;
        _minPoint.z = _center.z - HalfSize.z;

        _maxPoint = Vector3.zero;
        _maxPoint.x = _center.x + HalfSize.x;
        _maxPoint.y = _center.y + HalfSize.y;
        _maxPoint.z = _center.z + HalfSize.z;

        if (Transform != null)
        {
            _position = Transform.position;
        }
    }

    /// <summary>
    /// Per axis, the min face is inside and the max face is not. Call Init again after the
    /// Transform moves if this test should follow it.
    /// </summary>
    public bool IsInside(Vector3 pos)
    {
        _posF = pos.x;
        _minPointF = Transform == null ? _minPoint.x : _position.x + _minPoint.x;
        _maxPointF = Transform == null ? _maxPoint.x : _position.x + _maxPoint.x;
        if (_posF < _maxPointF && _posF >= _minPointF)
        {
            _posF = pos.y;
            _minPointF = Transform == null ? _minPoint.y : _position.y + _minPoint.y;
            _maxPointF = Transform == null ? _maxPoint.y : _position.y + _maxPoint.y;
            if (_posF < _maxPointF && _posF >= _minPointF)
            {
                _posF = pos.z;
                _minPointF = Transform == null ? _minPoint.z : _position.z + _minPoint.z;
                _maxPointF = Transform == null ? _maxPoint.z : _position.z + _maxPoint.z;
                if (_posF < _maxPointF && _posF >= _minPointF)
                {
                    return true;
                }
            }
        }
        return false;
    }
}
