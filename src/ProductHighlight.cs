/*
 * Builds and animates an outline mesh around a sprite polygon. SetMesh supplies a center and
 * outline points, and UpdateMesh rebuilds the mesh from them on set and on every Update while the
 * object is active. Init must run first, since it caches the transform, creates the mesh and
 * leaves the object hidden under its default parent. SetParent attaches it to a renderer's
 * transform with zeroed local position and unit scale.
 */
using UnityEngine;

using System;
using System.Collections.Generic;

public class ProductHighlight : MonoBehaviour {
    private const float _highlightDistance = 0.005f;
    private const float _highlightWidth = 0.005f;
    private const float _highlightAnimationSpeed = 2f;
    private  const float _highlightAnimationDelta = 0.005f;

    private MeshFilter _meshFilter;
	private Mesh _mesh;
	private GameObject _go;
	private Transform _transform;
	private Transform _defParent;
    private Vector3[] _vertices;
    private List<int> _indices;
    private Vector2 _center;
    private Vector2[] _spriteVerts;

	public void Init(Transform defParent) {
		_defParent = defParent;
		_transform = transform;
		_go = gameObject;

		_meshFilter = GetComponent<MeshFilter>();
		_mesh = new Mesh();
		_meshFilter.mesh = _mesh;

		_indices = new List<int>();

		SetParent(null);
		Hide();
	}

	private void UpdateMesh() {
		_mesh.Clear();
		// Sorting happens in place, so the caller's array is reordered around the center by
		// CoolMaths.CheckClockwise.
		Array.Sort(_spriteVerts, (x, y) => CoolMaths.CheckClockwise(x, y, _center));

		// Layout for N points: indices 0 to N-1 are the pushed-out outline points, followed by two
		// vertices per edge, 3N in all; N = 4 gives 12.
		_vertices = new Vector3[_spriteVerts.Length * 3];

		_indices.Clear();
		float t = Time.time;
		int index = 0;
		Vector3 dir;
		for (int i = 0; i < _spriteVerts.Length; i++) {
			dir = (Vector3)(_spriteVerts[i] - _center).normalized;
			// The push distance pulses between 0.005 and 0.010 as the sine swings, with a period
			// of about 3.14 seconds at speed 2.
			_vertices[index] = (Vector3)_spriteVerts[i] + dir * (_highlightDistance + (Mathf.Sin(t * _highlightAnimationSpeed) + 1f) * 0.5f * _highlightAnimationDelta);
            index++;
        }

		for (int i = 0; i < _spriteVerts.Length - 1; i++) {
			// Rotating the edge direction 90 degrees about z gives its perpendicular, and each
			// edge becomes a quad of two triangles.
			dir = Quaternion.AngleAxis(90f, Vector3.forward) * (_vertices[i + 1] - _vertices[i]).normalized;
			_vertices[index] = _vertices[i] + dir * (_highlightDistance + (Mathf.Sin(t * _highlightAnimationSpeed) + 1f) * 0.5f * _highlightAnimationDelta);
			_vertices[index + 1] = _vertices[i + 1] + dir * (_highlightDistance + (Mathf.Sin(t * _highlightAnimationSpeed) + 1f) * 0.5f * _highlightAnimationDelta);

			_indices.Add(i);
			_indices.Add(index);
			_indices.Add(i + 1);

			_indices.Add(index + 1);
			_indices.Add(i + 1);
			_indices.Add(index);

			index += 2;
		}

		dir = Quaternion.AngleAxis(90f, Vector3.forward) * (_vertices[0] - _vertices[_spriteVerts.Length - 1]).normalized;
		_vertices[index] = _vertices[_spriteVerts.Length - 1] + dir * (_highlightDistance + (Mathf.Sin(t * _highlightAnimationSpeed) + 1f) * 0.5f * _highlightAnimationDelta);
		_vertices[index + 1] = _vertices[0] + dir * (_highlightDistance + (Mathf.Sin(t * _highlightAnimationSpeed) + 1f) * 0.5f * _highlightAnimationDelta);
        _indices.Add(_spriteVerts.Length - 1);
		_indices.Add(index);
        _indices.Add(0);
		_indices.Add(index + 1);
        _indices.Add(0);
        _indices.Add(index);
        // Corner triangles fill the wedge between neighbouring edge quads: corner 0 joins the last
        // vertex with vertex N, and the loop below joins corner i with vertices N+2i-1 and N+2i.
        _indices.Add(0);
        _indices.Add(_vertices.Length - 1);
        _indices.Add(_spriteVerts.Length);

        index = _spriteVerts.Length + 1;
        for (int i = 1; i < _spriteVerts.Length; i++) {
            _indices.Add(i);
            _indices.Add(index);
            _indices.Add(index + 1);
            index += 2;
        }

		_mesh.vertices = _vertices;
		_mesh.triangles = _indices.ToArray();
	}

    private void Update() {
		if (_go.activeSelf) {
			UpdateMesh();
		}
    }

    public void Show() {
		_go.SetActive(true);
	}

	public void Hide() {
		_go.SetActive(false);
	}

	public void SetParent(Transform parent) {
		_transform.parent = parent == null ? _defParent : parent;
		_transform.localPosition = Vector3.zero;
		_transform.localScale = Vector3.one;
		if (parent != null) {
			_transform.localRotation = Quaternion.identity;
		}
	}

	public void SetMesh(Vector2 center, Vector2[] verts) {
        _center = center;
        _spriteVerts = verts;
		UpdateMesh();
	}
}
