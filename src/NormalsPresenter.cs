using UnityEngine;

/// <summary>
/// Runs in edit mode too, so the rays show in the Scene view without entering Play.
/// </summary>
[ExecuteInEditMode]
public class NormalsPresenter : MonoBehaviour
{
    [SerializeField] private MeshFilter _meshFilter;
    [SerializeField] private Transform _transform;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        DrawNormals();
    }

    private void DrawNormals()
    {
        // Each access to normals or vertices returns a fresh array copy, so this loop copies both
        // arrays for every vertex on every frame.
        for (int i = 0; i < _meshFilter.sharedMesh.normals.Length; i++)
        {
            Debug.DrawRay(_transform.TransformPoint(_meshFilter.sharedMesh.vertices[i]), _transform.TransformDirection(_meshFilter.sharedMesh.normals[i]), Color.cyan);
        }
    }
}
