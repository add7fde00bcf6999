using System;
using UnityEngine;

/// <summary>
/// First-person look from InputManager's look input: yaw turns the body, pitch tilts the head,
/// clamped so the view never goes over the top. Keeps its own copy of both local rotations, so
/// Player re-syncs it with UpdateRotationValues whenever it turns them itself.
/// </summary>
[Serializable]
public class PlayerLook
{
    /// <summary>
    /// Furthest the head tilts up or down, in degrees.
    /// </summary>
    [SerializeField] private float _maxPitch = 88f;

    private Quaternion _bodyRot;
    private Quaternion _headRot;

    public void Init(Transform body, Transform head)
    {
        _bodyRot = body.localRotation;
        _headRot = head.localRotation;
    }

    /// <summary>
    /// Walking look: yaw on the body, pitch on the head.
    /// </summary>
    public void LookRotation(Transform body, Transform head)
    {
        Vector2 delta = InputManager.GetLookDelta();

        _bodyRot *= Quaternion.Euler(0f, delta.x, 0f);
        _headRot = Pitch(_headRot, delta.y);

        body.localRotation = _bodyRot;
        head.localRotation = _headRot;
    }

    /// <summary>
    /// Head-only look (sitting, climbing): yaw and pitch both on the head.
    /// </summary>
    public void CameraLookRotation(Transform head)
    {
        Vector2 delta = InputManager.GetLookDelta();

        _headRot = Quaternion.Euler(0f, delta.x, 0f) * _headRot;
        _headRot = Pitch(_headRot, delta.y);

        head.localRotation = _headRot;
    }

    public void UpdateRotationValues(Quaternion head, Quaternion body)
    {
        _headRot = head;
        _bodyRot = body;
    }

    /// <summary>
    /// Tilts the rotation up by lookUp degrees about its own right axis, keeping its pitch within
    /// ±_maxPitch.
    /// </summary>
    private Quaternion Pitch(Quaternion rot, float lookUp)
    {
        // Pitch measured from the horizontal, down positive as for a rotation about x.
        Vector3 forward = rot * Vector3.forward;
        float pitch = (float)Math.Asin(Math.Clamp(-forward.y, -1f, 1f)) * Mathf.Rad2Deg;
        float newPitch = Math.Clamp(pitch - lookUp, -_maxPitch, _maxPitch);

        return rot * Quaternion.Euler(newPitch - pitch, 0f, 0f);
    }
}
