// Part of the engine stand-in: the mesh-building plugin's shape generators. Shapes are built from quads with
// four vertices of their own, wound clockwise as seen from the front.
using System.Collections.Generic;
using UnityEngine;

namespace ProBuilder2.Common
{
    public static class pb_ShapeGenerator
    {
        /// <summary>A box of the given size centred on its origin: 24 vertices, 6 faces.</summary>
        public static pb_Object CubeGenerator(Vector3 size)
        {
            Vector3 h = size * 0.5f;
            var vertices = new List<Vector3>();
            var faces = new List<pb_Face>();
            Vector3[] normals = { Vector3.up, Vector3.down, Vector3.forward, -Vector3.forward, Vector3.right, Vector3.left };
            foreach (Vector3 n in normals)
            {
                Vector3 up = n.y != 0f ? Vector3.forward : Vector3.up;
                Vector3 right = Vector3.Cross(up, -n);
                Vector3 c = Scale(n, h);
                Vector3 u = Scale(up, h);
                Vector3 r = Scale(right, h);
                AddQuad(vertices, faces, c - r - u, c - r + u, c + r + u, c + r - u);
            }
            return pb_Object.Create("Cube", vertices.ToArray(), faces.ToArray());
        }

        /// <summary>
        /// A width by height plane centred on its origin, facing the axis, cut into (widthCuts + 1) by
        /// (heightCuts + 1) faces.
        /// </summary>
        public static pb_Object PlaneGenerator(float width, float height, int widthCuts, int heightCuts, Axis axis,
            bool smooth)
        {
            int columns = widthCuts + 1;
            int rows = heightCuts + 1;
            var vertices = new List<Vector3>();
            var faces = new List<pb_Face>();
            for (int i = 0; i < columns; i++)
            {
                float x0 = width * i / columns - width * 0.5f;
                float x1 = width * (i + 1) / columns - width * 0.5f;
                for (int j = 0; j < rows; j++)
                {
                    float z0 = height * j / rows - height * 0.5f;
                    float z1 = height * (j + 1) / rows - height * 0.5f;
                    AddQuad(vertices, faces, new Vector3(x0, 0f, z0), new Vector3(x0, 0f, z1), new Vector3(x1, 0f, z1),
                        new Vector3(x1, 0f, z0));
                }
            }
            return pb_Object.Create("Plane", vertices.ToArray(), faces.ToArray());
        }

        private static Vector3 Scale(Vector3 a, Vector3 b)
        {
            return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
        }

        /// <summary>Adds a quad whose corners are given clockwise as seen from its front.</summary>
        private static void AddQuad(List<Vector3> vertices, List<pb_Face> faces, Vector3 a, Vector3 b, Vector3 c,
            Vector3 d)
        {
            int i = vertices.Count;
            vertices.Add(a);
            vertices.Add(b);
            vertices.Add(c);
            vertices.Add(d);
            faces.Add(new pb_Face(new[] { i, i + 1, i + 2, i + 3 }, new[] { i, i + 1, i + 2, i, i + 2, i + 3 }));
        }
    }
}
