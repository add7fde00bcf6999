/*
 * Throwable cup that sweeps a box from its previous to its current rigidbody position on each
 * collision check. On the first solid hit it notifies any IHittable, plays water particles and a
 * break sound, and destroys itself. Its mesh object moves to the held layer when taken and back to
 * the default layer when thrown.
 */
using UnityEngine;

public class PaperCup : InventoryItem_Mesh {
    private const float _breakVelocity = 1f;

	[SerializeField]
	private GameObject _meshGO;
	[SerializeField]
	private BoxCollider _meshCollider;
    [SerializeField]
    private LayerMask _throwMask;

	private Transform _meshT;
	private Vector3 _halfExtents;

    public override void Init() {
		base.Init();
		_meshT = _meshGO.transform;
		// Half extents are 0.4 of the scaled collider size, so the cast box is 80% of the
		// collider: size 0.1 at scale 1 gives 0.04, a box 0.08 wide.
		_halfExtents = new Vector3(_meshCollider.size.x * 0.4f * _meshT.localScale.x, _meshCollider.size.y * 0.4f * _meshT.localScale.y, _meshCollider.size.z * 0.4f * _meshT.localScale.z);
		_colHitInfo = new RaycastHit[4];
	}

    protected override void OnTakeItem(Transform joint) {
		base.OnTakeItem(joint);
		_meshGO.layer = InventoryManager.HeldMask;
	}

    protected override void CheckCollision() {
        _rPos = _rigidbody.position;
        _colStep = _rPos - _prevPos;
		_colDir = _colStep.normalized;
        _colDist = _colStep.magnitude;

		// _prevPos advances only when nothing is hit, so after a hit made up only of triggers the
		// next cast starts from the same older point.
		_colHitCount = Physics.BoxCastNonAlloc(_prevPos, _halfExtents, _colDir, _colHitInfo, _transform.rotation, _colDist, _throwMask);
		if (_colHitCount > 0) {
            if (_colHitCount > _colHitInfo.Length) {
                _colHitCount = _colHitInfo.Length;
            }
            OnCollision();
        } else {
            _prevPos = _rPos;
        }
	}

	protected override void OnCollision() {
        bool hadNormColHit = false;
        // Only the first non-trigger hit in the buffer counts; trigger hits are passed over.
        for (int i = 0; i < _colHitCount; i++) {
            if (!_colHitInfo[i].collider.isTrigger) {
                _colRigidbody = _colHitInfo[i].collider.attachedRigidbody;
                if (_colRigidbody) {
                    _colHittableObj = _colRigidbody.GetComponent<IHittable>();
                    if (_colHittableObj != null) {
						_colHittableObj.OnHit(_rigidbody, _rigidbody.velocity, _rigidbody.position, _colHitInfo[i].normal);
                    }
                }
                hadNormColHit = true;
                _pos = _colHitInfo[i].point;
				break;
            }
        }

        if (hadNormColHit) {
			ParticleManager.instance.PlayParticles(ParticleManager.ParticleType.WATER, _pos, -_rigidbody.velocity.normalized);
			AudioManager.instance.PlaySFX(SFX.WATERCUP_BREAK, _pos, Random.Range(0.9f, 1.1f), 0f);
			Destroy(gameObject);
        }
	}

    /// <summary>
    /// Unlike the parent override, base.OnHinted is not called; only the highlight shader value is
    /// toggled.
    /// </summary>
    public override void OnHinted(bool state) {
		if (_renderer == null)
			return;
		_renderer.GetPropertyBlock(_mainBlock);
		_mainBlock.SetFloat(_highlightSwitchName, state ? 1f : 0f);
		_renderer.SetPropertyBlock(_mainBlock);
	}

	public override void OnThrow(Vector3 force) {
		base.OnThrow(force);
		_meshGO.layer = InventoryManager.DefMask;
	}

	public override Sprite GetSprite() {
		return _icon;
	}
}
