using UnityEngine;

/// <summary>
/// Interface for all useable objects.
/// </summary>
public interface IUsable
{
	/// <summary>
	/// Helper function to let the MonoBehaviour know it is being used, optionally with a joint.
	/// </summary>
	void Use(Transform joint = null);
}
