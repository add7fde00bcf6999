/*
 * Background shelf that stores its grid coordinates, moves in local space once Init has cached its
 * transform, and fills each product slot with a randomly chosen sprite.
 */
using UnityEngine;

using System;
using System.Collections.Generic;

public class BackgroundShelf : MonoBehaviour {
	public int Grid_X = 0;
	public int Grid_Y = 0;

	[SerializeField]
	private SpriteRenderer[] _productRenderers;

	private Transform _transform;

    public void Init() {
		_transform = transform;
	}

	public void SetPosition(Vector3 pos) {
		_transform.localPosition = pos;
	}

	public void SetProducts(List<Sprite> sprites) {
		int index = 0;
		for (int i = 0; i < _productRenderers.Length; i++) {
			index = UnityEngine.Random.Range(0, sprites.Count);
			_productRenderers[i].sprite = sprites[index];
		}
	}
}
