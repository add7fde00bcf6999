using UnityEngine;

/// <summary>
/// Interface for all objects with lift or elevator functionality.
/// </summary>
public interface ILiftable
{
	/// <summary>
	/// Helper function to command the MonoBehaviour into motion.
	/// </summary>
	void OnLifted(float speed, Vector3 dir);

}
