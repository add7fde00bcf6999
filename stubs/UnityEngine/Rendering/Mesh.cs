// Engine stand-in: Mesh and MeshFilter. A mesh keeps the arrays set on it (copied in and out, as the
// engine does) and works out its bounds; MeshFilter.mesh gives the filter its own copy of the shared
// mesh on first access.
namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        Vector3[] _vertices = new Vector3[0];
        Vector3[] _normals = new Vector3[0];
        Vector2[] _uv = new Vector2[0];
        Color[] _colors = new Color[0];
        Color32[] _colors32 = new Color32[0];
        bool _colorsAre32;
        int[] _triangles = new int[0];
        Bounds _bounds;

        public Mesh() { }

        public Vector3[] vertices
        {
            get { return (Vector3[])_vertices.Clone(); }
            set { _vertices = value == null ? new Vector3[0] : (Vector3[])value.Clone(); }
        }

        public Vector3[] normals
        {
            get { return (Vector3[])_normals.Clone(); }
            set { _normals = value == null ? new Vector3[0] : (Vector3[])value.Clone(); }
        }

        public Vector2[] uv
        {
            get { return (Vector2[])_uv.Clone(); }
            set { _uv = value == null ? new Vector2[0] : (Vector2[])value.Clone(); }
        }

        /// <summary>
        /// Indices are stored unchecked and the bounds are left as they were, whereas Unity rejects
        /// indices past the vertex count and recalculates the bounds when triangles are assigned.
        /// </summary>
        public int[] triangles
        {
            get { return (int[])_triangles.Clone(); }
            set { _triangles = value == null ? new int[0] : (int[])value.Clone(); }
        }

        /// <summary>Colours are one channel in the engine: both properties read the data last written by either.</summary>
        public Color[] colors
        {
            get
            {
                if (!_colorsAre32) return (Color[])_colors.Clone();
                Color[] result = new Color[_colors32.Length];
                for (int i = 0; i < result.Length; i++) result[i] = _colors32[i];
                return result;
            }
            set
            {
                _colors = value == null ? new Color[0] : (Color[])value.Clone();
                _colorsAre32 = false;
            }
        }

        public Color32[] colors32
        {
            get
            {
                if (_colorsAre32) return (Color32[])_colors32.Clone();
                Color32[] result = new Color32[_colors.Length];
                for (int i = 0; i < result.Length; i++) result[i] = _colors[i];
                return result;
            }
            set
            {
                _colors32 = value == null ? new Color32[0] : (Color32[])value.Clone();
                _colorsAre32 = true;
            }
        }

        public Bounds bounds { get { return _bounds; } }

        public void Clear()
        {
            _vertices = new Vector3[0];
            _normals = new Vector3[0];
            _uv = new Vector2[0];
            _colors = new Color[0];
            _colors32 = new Color32[0];
            _triangles = new int[0];
        }

        public void RecalculateBounds()
        {
            if (_vertices.Length == 0)
            {
                _bounds = new Bounds();
                return;
            }
            Vector3 min = _vertices[0], max = _vertices[0];
            foreach (Vector3 v in _vertices)
            {
                min = new Vector3(System.Math.Min(min.x, v.x), System.Math.Min(min.y, v.y), System.Math.Min(min.z, v.z));
                max = new Vector3(System.Math.Max(max.x, v.x), System.Math.Max(max.y, v.y), System.Math.Max(max.z, v.z));
            }
            _bounds = new Bounds((min + max) * 0.5f, max - min);
        }
    }

    public class MeshFilter : Component
    {
        [SerializeField] Mesh _sharedMesh;
        [System.NonSerialized] Mesh _ownMesh;

        public MeshFilter() { }

        public Mesh sharedMesh
        {
            get { return _sharedMesh; }
            set { _sharedMesh = value; }
        }

        public Mesh mesh
        {
            get
            {
                if (_ownMesh == null || !ReferenceEquals(_ownMesh, _sharedMesh))
                {
                    _ownMesh = _sharedMesh == null ? new Mesh() : Instantiate(_sharedMesh);
                    _sharedMesh = _ownMesh;
                }
                return _ownMesh;
            }
            set
            {
                _sharedMesh = value;
                _ownMesh = value;
            }
        }
    }
}
