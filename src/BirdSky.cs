/*
 * Moves one pooled bird. Activate places it at a random height with a random distance offset,
 * faces it along dir and starts its animation. Update(t) then places it at the start point plus
 * forward times t times (FlyDist + offset), so t 1 puts it that far away.
 */
using UnityEngine;

public class BirdSky {
	private const float _dist = 2f;
	private const float _sideDist = 1f;
	private const float _minFlyY = -1f;
	private const float _maxFlyY = 1f;

	private const float _distDelta_Min = -10f;
	private const float _distDelta_Max = 10f;

	public const float FlyDist = 100f;

	private GameObject _gameObject;
	private Transform _transform;
	private Animator _animator;

	private bool _isActive;

	private Vector3 _initialPos;
	private float _distDelta;

	public BirdSky(GameObject go){
		_gameObject = go;
		_transform = go.transform;

		_animator = _gameObject.GetComponent<Animator>();
	}

	public void Activate(Vector3 pos, Vector3 dir){
        pos.y = Random.Range(_minFlyY, _maxFlyY);

        _distDelta = Random.Range(_distDelta_Min, _distDelta_Max);

		_initialPos = pos;

		_transform.localPosition = pos;
        _transform.forward = dir;
		_isActive = true;
		_gameObject.SetActive(true);

        // The offset range is 20 wide, so it maps to 0..1: offset -10 gives speed 1.25, 0 gives
        // 1.125, and 10 gives 1.
        _animator.speed = Mathf.Lerp(1.25f, 1f, (_distDelta-_distDelta_Min)/20f);
        // A random normalized start time keeps birds from flapping in step.
        _animator.Play("Base Layer.Idle", -1, Random.Range(0f, 1f));
	}
	public void Deactivate(){
		_isActive = false;
		_gameObject.SetActive(false);
	}
	public void Update(float t){
		if(_isActive){
			Move(t);
		}
	}
	private void Move(float t){
		_transform.localPosition = _initialPos+_transform.forward*t*(FlyDist+_distDelta);
	}
}
