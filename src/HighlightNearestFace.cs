/*
 * Builds a subdivided ProBuilder plane in Start and places the main camera above it. Each frame it
 * moves this object along a Perlin-noise path over the plane. It then finds the face whose center
 * is nearest to the object, paints that face blue and turns the previously highlighted face back
 * to white.
 */
using UnityEngine;
using ProBuilder2.Common;

public class HighlightNearestFace : MonoBehaviour
{
	pb_Object target;
	pb_Face nearest;

	public float travel = 50f;
	public float speed = .2f;

	void Start()
	{
		target = pb_ShapeGenerator.PlaneGenerator(travel, travel, 25, 25, Axis.Up, false);
		target.SetFaceMaterial(target.faces, pb_Constant.DefaultMaterial);
		// The plane is centered on its origin, so shifting it by half of travel makes it span 0 to
		// travel in x and z. That matches the range of the noise-driven positions.
		target.transform.position = new Vector3(travel * .5f, 0f, travel * .5f);
		target.ToMesh();
		target.Refresh();

		Camera cam = Camera.main;
		cam.transform.position = new Vector3(25f, 40f, 0f);
		cam.transform.localRotation = Quaternion.Euler(new Vector3(65f, 0f, 0f));
	}

	// Every update, figure out which face is closest to this object
	void Update()
	{
		float noise = Time.time * speed;
		// Sampling the noise at an offset of 1 gives z a value that differs from x, so the path
		// wanders instead of running along the diagonal.
		Vector3 p = new Vector3(Mathf.PerlinNoise(noise, noise) * travel, 2f, Mathf.PerlinNoise(noise+1f, noise+1f) * travel);
		transform.position = p;

		if(target == null) {
			Debug.LogWarning("Missing the ProBuilder Mesh target!");
			return;
		}

		// FaceCenter works in the plane's local space, so the object's position is converted into
		// that space before distances are compared.
		Vector3 localPos = target.transform.InverseTransformPoint(transform.position);

		// Reset previous
		if(nearest != null)
			target.SetFaceColor(nearest, Color.white);

		// Find nearest
		int len = target.faces.Length;
		float smallestDist = float.PositiveInfinity;
		// The search starts from the first face and switches only when a face is strictly closer,
		// so on a tie the earlier face wins.
		nearest = target.faces[0];
		for(int i = 0; i < len; i++)
		{
		 	float dist = Vector3.Distance(localPos, FaceCenter(target, target.faces[i]));
		 	
		 	if(dist < smallestDist)
		 	{
		 		smallestDist = dist;
		 		nearest = target.faces[i];
		 	}
		}

		target.SetFaceColor(nearest, Color.blue);
		// Pushes the changed face colors to the mesh.
		target.RefreshColors();
	}

	/**
	 *	Get the local space position of the center of the pb_Face.
	 */
	Vector3 FaceCenter(pb_Object pb, pb_Face face)
	{
		Vector3[] verts = pb.vertices;
		Vector3 center = Vector3.zero;

		foreach(int i in face.distinctIndices)
		{
			center.x += verts[i].x;
			center.y += verts[i].y;
			center.z += verts[i].z;
		}

		// The average covers distinct vertices only. For example, a quad with corners (0,0,0),
		// (2,0,0), (0,0,2) and (2,0,2) has its center at (1,0,1).
		float cnt = (float)face.distinctIndices.Length;
		center.x /= cnt;
		center.y /= cnt;
		center.z /= cnt;

		return center;
	}
}
