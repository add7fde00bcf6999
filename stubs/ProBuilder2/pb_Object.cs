// Part of the engine stand-in: the mesh-building plugin's editable mesh object. It holds vertices, colours
// and quad faces, and copies them into its MeshFilter's mesh.
using System.Collections.Generic;
using UnityEngine;

namespace ProBuilder2.Common
{
    public class pb_Object : MonoBehaviour
    {
        private Vector3[] _vertices;
        private Color[] _colors;
        private pb_Face[] _faces;
        private pb_IntArray[] _sharedIndices;

        public Vector3[] vertices { get { return _vertices; } }
        public Color[] colors { get { return _colors; } }
        public pb_Face[] faces { get { return _faces; } }

        /// <summary>One entry per distinct position, listing every vertex index at it.</summary>
        public pb_IntArray[] sharedIndices { get { return _sharedIndices; } }

        /// <summary>A new object holding the given geometry, white, with its mesh built.</summary>
        internal static pb_Object Create(string name, Vector3[] vertices, pb_Face[] faces)
        {
            GameObject go = new GameObject(name);
            go.AddComponent<MeshFilter>().sharedMesh = new Mesh();
            go.AddComponent<MeshRenderer>();
            pb_Object pb = go.AddComponent<pb_Object>();
            pb._vertices = vertices;
            pb._faces = faces;
            pb._colors = new Color[vertices.Length];
            for (int i = 0; i < vertices.Length; i++)
            {
                pb._colors[i] = Color.white;
            }

            var groups = new Dictionary<(float, float, float), List<int>>();
            var order = new List<List<int>>();
            for (int i = 0; i < vertices.Length; i++)
            {
                var key = (vertices[i].x, vertices[i].y, vertices[i].z);
                if (!groups.TryGetValue(key, out List<int> group))
                {
                    group = new List<int>();
                    groups.Add(key, group);
                    order.Add(group);
                }
                group.Add(i);
            }
            pb._sharedIndices = new pb_IntArray[order.Count];
            for (int i = 0; i < order.Count; i++)
            {
                pb._sharedIndices[i] = new pb_IntArray(order[i].ToArray());
            }

            pb.ToMesh();
            pb.Refresh();
            return pb;
        }

        public void SetColors(Color[] colors)
        {
            _colors = colors;
        }

        public void SetFaceColor(pb_Face face, Color color)
        {
            foreach (int i in face.distinctIndices)
            {
                _colors[i] = color;
            }
        }

        public void SetFaceMaterial(pb_Face[] faces, Material material)
        {
            foreach (pb_Face face in faces)
            {
                face.Material = material;
            }
        }

        /// <summary>Copies the positions, triangles and material into the mesh.</summary>
        public void ToMesh()
        {
            var triangles = new List<int>();
            foreach (pb_Face face in _faces)
            {
                triangles.AddRange(face.Indices);
            }
            Mesh mesh = GetComponent<MeshFilter>().sharedMesh;
            mesh.Clear();
            mesh.vertices = _vertices;
            mesh.triangles = triangles.ToArray();
            // The first face's material goes on the whole renderer and the mesh gets a single
            // submesh, unlike the plugin, which gives each material its own submesh.
            if (_faces.Length > 0 && _faces[0].Material != null)
            {
                GetComponent<MeshRenderer>().sharedMaterial = _faces[0].Material;
            }
        }

        /// <summary>Copies the colours and face normals into the mesh and updates its bounds.</summary>
        public void Refresh()
        {
            // Each face gets one flat normal from its first triangle, and no UVs or tangents are
            // made, unlike the plugin, whose Refresh also builds those.
            var normals = new Vector3[_vertices.Length];
            foreach (pb_Face face in _faces)
            {
                Vector3 a = _vertices[face.Indices[0]];
                Vector3 n = Vector3.Cross(_vertices[face.Indices[1]] - a, _vertices[face.Indices[2]] - a).normalized;
                foreach (int i in face.distinctIndices)
                {
                    normals[i] = n;
                }
            }
            Mesh mesh = GetComponent<MeshFilter>().sharedMesh;
            mesh.normals = normals;
            mesh.colors = _colors;
            mesh.RecalculateBounds();
        }

        public void RefreshColors()
        {
            GetComponent<MeshFilter>().sharedMesh.colors = _colors;
        }
    }

    public class pb_Face
    {
        internal pb_Face(int[] distinctIndices, int[] indices)
        {
            this.distinctIndices = distinctIndices;
            Indices = indices;
        }

        /// <summary>The face's vertex indices, each once.</summary>
        public int[] distinctIndices { get; }

        /// <summary>The face's triangles, three vertex indices each.</summary>
        internal int[] Indices { get; }

        internal Material Material { get; set; }
    }

    public class pb_IntArray
    {
        internal pb_IntArray(int[] array)
        {
            this.array = array;
        }

        public int[] array { get; }
    }

    public enum Axis
    {
        /// <summary>
        /// Only Up is defined here; the plugin's axis enum also names the other directions.
        /// </summary>
        Up
    }

    public static class pb_Constant
    {
        private static Material _defaultMaterial;

        public static Material DefaultMaterial
        {
            get
            {
                if (_defaultMaterial == null)
                {
                    _defaultMaterial = new Material(new Shader("Default"));
                }
                return _defaultMaterial;
            }
        }
    }
}
