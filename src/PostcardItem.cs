/*
 * Usable postcard that, when used, passes its PostcardId to the registered callback and then
 * destroys its game object.
 */
using System;
using UnityEngine;

public class PostcardItem : UsableObject {
	private Action<int> _useCallback;

	public int PostcardId = 100;

	public void Destroy() {
		Destroy(_gameObject);
	}

	public void SetUseCallback(Action<int> callback) {
		_useCallback = callback;
	}

	public override void Use(Transform joint) {
		base.Use(joint);
		_useCallback(PostcardId);
		Destroy(_gameObject);
	}
}
