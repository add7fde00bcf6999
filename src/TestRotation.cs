/*
 * Turns the object about its own current up axis, through its own position, by _rotationSpeed
 * degrees per second of frame time.
 */
using UnityEngine;

public class TestRotation : MonoBehaviour
{
    private Transform _transform;

    [SerializeField]
    private float _rotationSpeed = 60f; // градусов в секунду

    private void Start()
    {
        _transform = transform;
    }

    private void Update()
    {
        _transform.RotateAround(_transform.position, _transform.up, _rotationSpeed * Time.deltaTime);
    }
}
