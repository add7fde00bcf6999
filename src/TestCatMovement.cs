/*
 * Moves an object forward one small step per Space press and keeps it on surfaces found by
 * raycasts against _moveRayMask. OnMove first casts ahead from the collider centre. A hit moves
 * the object onto that surface and tilts it to match. Otherwise it casts down just ahead and
 * sticks to the nearest ground hit. If that also misses, CheckPlaneUnder pivots the object over
 * its rear edge and searches again. Every cast shares the _moveRay, _moveHits and _rayDist fields,
 * so each cast overwrites the setup of the one before.
 */
using UnityEngine;

public class TestCatMovement : MonoBehaviour
{
    private const float _moveSpeed = 1f; // метров в секунду

    /// <summary>
    /// Extra length added to the downward ray beyond half the collider height, so ground slightly
    /// below the collider's bottom still registers.
    /// </summary>
    private const float _moveRayPlusDist = 0.01f;

    [SerializeField]
    private Transform _transform;
    [SerializeField]
    private BoxCollider _collider;

    [SerializeField]
    private LayerMask _moveRayMask;

    private Vector3 _curMovePosition;
    private Ray _moveRay;
    private RaycastHit[] _moveHits;
    private float _rayDist;

    private float _rotation_Y;

    private bool _isMoving;

    private void Start()
    {
        // A fixed buffer of three hits, reused by every RaycastNonAlloc call; hits beyond three
        // are dropped.
        _moveHits = new RaycastHit[3];
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Space))
        {
            OnMove();
        }
    }

    private void OnDrawGizmos()
    {
        Gizmos.color = Color.cyan;
        // Cyan shows how far the forward probe reaches without the step distance; red shows the
        // same for the downward probe without its margin.
        Gizmos.DrawLine(_collider.bounds.center,
            _collider.bounds.center + _transform.forward * _collider.size.x * 0.5f);

        Gizmos.color = Color.red;
        Gizmos.DrawLine(_collider.bounds.center,
            _collider.bounds.center - _transform.up * _collider.size.y * 0.5f);
    }

    private void OnMove()
    {
        // One frame's worth of travel at 1 m/s; at 60 fps this is about 0.0167 m per key press.
        float moveDist = _moveSpeed * Time.deltaTime;

        // The fallback target, kept when no cast here or in CheckPlaneUnder finds a surface.
        _curMovePosition = _transform.position + _transform.forward * moveDist;

        _moveRay.origin = _collider.bounds.center;
        _moveRay.direction = _transform.forward;
        // Reaches half the collider's x size plus the step; with size.x = 1 and a 0.0167 step, the
        // ray is 0.5167 long.
        _rayDist = _collider.size.x * 0.5f + moveDist;
        _rotation_Y = _transform.localEulerAngles.y;

        if (Physics.RaycastNonAlloc(_moveRay, _moveHits, _rayDist, _moveRayMask) > 0)
        {
            //- Remember move position.
            _curMovePosition = _moveHits[0].point;

            // Projects the hit normal onto the plane across the right axis and measures the signed
            // angle from the current up to it. Rotating by that angle lines up with the normal in
            // that plane.
            float angleX = Vector3.SignedAngle(_transform.up, Vector3.ProjectOnPlane(_moveHits[0].normal, _transform.right).normalized, _transform.right);
            Debug.Log("ANGLE R:" + angleX);
            // Tiny positive angles below 0.00001 degrees are treated as no rotation.
            if (angleX > 0 && angleX < 0.00001f) angleX = 0;
            _transform.localRotation = Quaternion.AngleAxis(angleX, _transform.right) * _transform.localRotation;

            // Measured after the pitch has been applied, so the roll works from the already
            // updated up and forward axes.
            float angleZ = Vector3.SignedAngle(_transform.up, Vector3.ProjectOnPlane(_moveHits[0].normal, _transform.forward).normalized, _transform.forward);
            Debug.Log("ANGLE F:" + angleZ);
            if (angleZ > 0 && angleZ < 0.00001f) angleZ = 0;
            _transform.localRotation = Quaternion.AngleAxis(angleZ, _transform.forward) * _transform.localRotation;
        }
        else
        {
            for (int i = 0; i < _moveHits.Length; i++)
            {
                // Marks every slot as unused. The downward cast overwrites only as many slots as
                // it hits, so the nearest-hit search below skips leftovers.
                _moveHits[i].distance = -1f;
            }

            // The downward probe starts one step ahead of the collider centre.
            _moveRay.origin = _collider.bounds.center + _transform.forward * moveDist;
            _moveRay.direction = -_transform.up;
            _rayDist = _collider.size.y * 0.5f + _moveRayPlusDist;

            if (Physics.RaycastNonAlloc(_moveRay, _moveHits, _rayDist, _moveRayMask) == 0)
            {
                int steps = 3;
                // No ground ahead: CheckPlaneUnder gets three attempts to find a surface by
                // turning over the edge.
                CheckPlaneUnder(ref steps);

                Debug.Log("ROTATION Y: " + _transform.localEulerAngles.y);
            }
            else
            {
                // Picks the hit with the smallest non-negative distance; if none qualifies, index
                // 0 is used.
                int bestHit = 0;
                float minDist = float.MaxValue;
                for (int i = 0; i < _moveHits.Length; i++)
                {
                    if (_moveHits[i].distance >= 0 && _moveHits[i].distance < minDist)
                    {
                        minDist = _moveHits[i].distance;
                        bestHit = i;
                    }
                }

                _curMovePosition = _moveHits[bestHit].point;

                float angleX = Vector3.SignedAngle(_transform.up, Vector3.ProjectOnPlane(_moveHits[bestHit].normal, _transform.right).normalized, _transform.right);
                Debug.Log("ANGLE R:" + angleX);
                if (angleX > 0 && angleX < 0.00001f) angleX = 0;
                _transform.localRotation = Quaternion.AngleAxis(angleX, _transform.right) * _transform.localRotation;

                float angleZ = Vector3.SignedAngle(_transform.up, Vector3.ProjectOnPlane(_moveHits[bestHit].normal, _transform.forward).normalized, _transform.forward);
                Debug.Log("ANGLE F:" + angleZ);
                if (angleZ > 0 && angleZ < 0.00001f) angleZ = 0;
                _transform.localRotation = Quaternion.AngleAxis(angleZ, _transform.forward) * _transform.localRotation;
            }
        }

        // The object jumps straight to the chosen point; when every search missed, this is the
        // plain forward step.
        _transform.position = _curMovePosition;
    }

    /// <summary>
    /// Each attempt turns the object 90 degrees about its right axis, around a pivot half the
    /// collider's x size behind its position. It then casts from the previous ray's end to the new
    /// position. A hit moves and aligns the object as OnMove does. A miss decrements steps and
    /// retries until steps reaches zero, so the object can end up turned three quarter turns.
    /// </summary>
    private void CheckPlaneUnder(ref int steps)
    {
        _transform.RotateAround(_transform.position - _transform.forward * _collider.size.x * 0.5f, _transform.right, 90f);

        // On the first attempt this is the end of the downward probe. On retries it is the
        // position before the latest turn, because the previous ray ended exactly there.
        _moveRay.origin = _moveRay.origin + _moveRay.direction * _rayDist;
        _moveRay.direction = (_transform.position - _moveRay.origin).normalized;
        // The length matches the gap, so the ray stops at the object's new position.
        _rayDist = Vector3.Distance(_moveRay.origin, _transform.position);

        if (Physics.RaycastNonAlloc(_moveRay, _moveHits, _rayDist, _moveRayMask) > 0)
        {
            _curMovePosition = _moveHits[0].point;

            float angleX = Vector3.SignedAngle(_transform.up, Vector3.ProjectOnPlane(_moveHits[0].normal, _transform.right).normalized, _transform.right);
            Debug.Log("ANGLE R:" + angleX);
            if (angleX > 0 && angleX < 0.00001f) angleX = 0;
            _transform.localRotation = Quaternion.AngleAxis(angleX, _transform.right) * _transform.localRotation;

            float angleZ = Vector3.SignedAngle(_transform.up, Vector3.ProjectOnPlane(_moveHits[0].normal, _transform.forward).normalized, _transform.forward);
            Debug.Log("ANGLE F:" + angleZ);
            if (angleZ > 0 && angleZ < 0.00001f) angleZ = 0;
            _transform.localRotation = Quaternion.AngleAxis(angleZ, _transform.forward) * _transform.localRotation;
        }
        else
        {
            steps--;
            if (steps > 0)
            {
                CheckPlaneUnder(ref steps);
            }
        }
    }
}
