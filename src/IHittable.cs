using UnityEngine;

/// <summary>
/// Interface for all hittable objects.
/// </summary>
public interface IHittable
{
    /// <summary>
    /// Helper function to let the MonoBehaviour know they got hit by something. Contains additional information.
    /// </summary>
	void OnHit(Rigidbody rbody, Vector3 velocity, Vector3 contactPoint, Vector3 contactNormal);


	/// <summary>
	/// Helper function to let the MonoBehaviour know they got hit by something.
	/// </summary>
	void OnHit(Rigidbody rbody);
}
