/*
 * Loops an Image on the same object through serialized sprite frames, each held for its own
 * duration in seconds, wrapping to the first after the last.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class FrameAnimationImage : MonoBehaviour {

	[Serializable]
	public class AnimationFrame
	{
		public Sprite Sprite;
		public float Time;
	}

	[SerializeField]
	private AnimationFrame[] _frames;

	private Image _image;
	private Canvas _canvas;
	private float _t;
	private int _curFrameId;

	private void Awake()
	{
		_image = GetComponent<Image>();

	}

	private void Update()
	{
		OnFrameAnimation();
	}

	private void OnFrameAnimation()
	{
		// _t is the fraction of the current frame elapsed. Subtracting 1 keeps the overflow, so
		// 0.9 rising to 1.2 starts the next frame at 0.2. At most one frame advances per Update.
		_t += Time.deltaTime / _frames[_curFrameId].Time;
		if (_t >= 1f)
		{
			_t--;
			_curFrameId = (_curFrameId + 1) % _frames.Length;
			_image.sprite = _frames[_curFrameId].Sprite;
		}
	}
}
