using UnityEngine;

/// <summary>
/// The player's view camera; its field of view follows the video setting.
/// </summary>
public class PlayerCamera : MonoBehaviour
{
    private Camera _camera;
    private Transform _transform;

    /// <summary>
    /// Looked up once on first access and cached afterwards.
    /// </summary>
    public Camera Camera
    {
        get
        {
            if (_camera == null)
            {
                _camera = GetComponent<Camera>();
            }

            return _camera;
        }
    }

    public Transform Transform
    {
        get
        {
            if (_transform == null)
            {
                _transform = transform;
            }

            return _transform;
        }
    }

    public void SetFOV(float fov)
    {
        Camera.fieldOfView = fov;
    }
}
