/*
 * Spins the object at 90 degrees per second about the up vector captured at Start, rebuilding the
 * rotation each frame from the stored start rotation instead of accumulating it.
 */
using UnityEngine;

public class TestQuaternion : MonoBehaviour
{
    private Vector3 _initialUp;

    private Quaternion _initialRotation;
    private Transform _transform;
    private float _angle;

    private void Start()
    {
        _transform = transform;

        _initialRotation = _transform.localRotation;
        _initialUp = _transform.up;
    }

    private void Update()
    {
        _angle += 90f * Time.deltaTime;

        _transform.localRotation = Quaternion.AngleAxis(_angle, _initialUp) * _initialRotation;
    }
}
