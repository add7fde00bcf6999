/*
 * Throwable ball that sphere-casts ahead along its velocity on each collision check. On a solid
 * hit it notifies any IHittable, plays its configured particles and sound at its position, and
 * destroys itself; its mesh sits on the held layer while carried.
 */
using UnityEngine;

public class Snowball : InventoryItem_Mesh {
    private const float _breakVelocity = 1f;

	[SerializeField]
	private GameObject _meshGO;
	[SerializeField]
	private SphereCollider _meshCollider;
	[SerializeField]
	private ParticleManager.ParticleType _particleType;
	[SerializeField]
	private SFX _sfx;

	private Transform _meshT;
	private float _colRadius;

    public override void Init() {
		base.Init();
		_meshT = _meshGO.transform;
		_colRadius = _meshCollider.radius * _meshCollider.transform.localScale.x;
	}

    protected override void OnTakeItem(Transform joint) {
		base.OnTakeItem(joint);
		_meshGO.layer = InventoryManager.HeldMask;
	}

    protected override void CheckCollision() {
        _colDir = _rigidbody.velocity.normalized;
        _colDist = _rigidbody.velocity.magnitude;
		// Disabling its own collider during the cast keeps the ball from hitting itself; it is
		// re-enabled afterwards.
		_meshCollider.enabled = false;
		// Cast length is one frame of travel plus the scaled radius: speed 10, deltaTime 0.02 and
		// radius 0.05 at scale 1 give 0.25.
		if (Physics.SphereCastNonAlloc(_transform.localPosition, _colRadius, _colDir, _colHitInfo, _colDist * Time.deltaTime + _meshCollider.radius * _meshT.localScale.x, _colMask) > 0) {
			OnCollision();
		}
		_meshCollider.enabled = true;
	}

	protected override void OnCollision() {
		// Only the first buffer entry is examined; a trigger there means the ball does not break.
		if (!_colHitInfo[0].collider.isTrigger) {
			_colRigidbody = _colHitInfo[0].collider.attachedRigidbody;
			if (_colRigidbody) {
				_colHittableObj = _colRigidbody.GetComponent<IHittable>();
				if (_colHittableObj != null) {
					_colHittableObj.OnHit(_rigidbody, _rigidbody.velocity, _rigidbody.position, _colHitInfo[0].normal);
				}
			}
			ParticleManager.instance.PlayParticles(_particleType, _rigidbody.position, -_rigidbody.velocity.normalized);
			AudioManager.instance.PlaySFX(_sfx, _rigidbody.position, Random.Range(0.9f, 1.1f), 0f);
			Destroy(gameObject);
        }
	}

	public override void OnThrow(Vector3 force) {
		base.OnThrow(force);
		_meshGO.layer = InventoryManager.DefMask;
	}
}
