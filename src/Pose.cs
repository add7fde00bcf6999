/*
 * Serializable settings for one character pose: blink and pupil options, the pose's GameObject
 * with talk and eye points and a shadow, and component getters that look up the Transform,
 * Collider, MeshRenderer and MeshFilter on first access and cache them.
 */
using UnityEngine;

[System.Serializable]
public class Pose
{
	#region Variables
	public bool				IsBlinking = false;
	public float			BlinkTime_Min = 3f;
	public float			BlinkTime_Max = 10f;
	public float			BlinkTime = 0.25f;

	public bool				IsPupilsMoving = false;
	[Space(10f)]
	public GameObject		GameObject = default(GameObject);

	[Space(10f)]
	public Transform		TalkPoint = default(Transform);
	public Transform		EyesPoint = default(Transform);

	public GameObject		Shadow = default(GameObject);

	/// <summary>
	/// Not serialized, so it is empty after loading until assigned at runtime.
	/// </summary>
	[System.NonSerialized]
	public Mesh				Mesh = default(Mesh);

	Transform				_transform = default(Transform);
	Collider				_collider = default(Collider);
	MeshRenderer			_renderer = default(MeshRenderer);
	MeshFilter				_meshFilter = default(MeshFilter);

	[Space(10f)]
	public Vector3			InitialScale = default(Vector3);
	#endregion

	#region Properties
	/// <summary>
	/// Each getter repeats its lookup whenever the cached reference compares equal to null under
	/// Unity's overloaded equality, so a destroyed component is fetched again.
	/// </summary>
	public Transform Transform {
		get {
			if(null == _transform) {
				_transform = GameObject.transform;
			}
			return _transform;
		}
	}

	public Collider Collider {
		get {
			if(null == _collider) {
				_collider = GameObject.GetComponent<Collider>();
			}
			return _collider;
		}
	}

	public MeshRenderer Renderer {
		get {
			if(null == _renderer) {
				_renderer = GameObject.GetComponent<MeshRenderer>();
			}
			return _renderer;
		}
	}

	public MeshFilter MeshFilter {
		get {
			if(null == _meshFilter) {
				_meshFilter = GameObject.GetComponent<MeshFilter>();
			}
			return _meshFilter;
		}
	}
	#endregion

	#region Methods
	public void Destroy() {
	}
	#endregion
}
