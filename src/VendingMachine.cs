/*
 * A hittable machine that wobbles when struck and ejects a new item on strong hits. OnHit ignores
 * impacts while a wobble is still playing. Otherwise it takes the hit speed as the force and a
 * tilt direction that is mostly upward, leaning one sixth of the way away from the contact normal.
 * A speed of at least 5 spawns an item with particles, and a speed above 0.1 starts a wobble whose
 * length and tilt grow with the force.
 */
using UnityEngine;


public class VendingMachine : MonoBehaviour, IHittable
{
    private const float _minStaggerTime = 0.5f;
    private const float _maxStaggerTime = 1.5f;
    private const float _staggerY = 0.075f;
    private const float _staggerAngle = 15f;
    private const float _maxImpactForce = 10f;
    private const float _minImpactForce = 0.1f;
    private const float _hitForce = 5f;
    private const float _spawnItemForce = 10f;

    [SerializeField]
    private Transform _spawnJoint = default;
    [SerializeField]
    private GameObject _itemPrefab = default;

    [SerializeField]
    private AnimationCurve _staggerCurve_Rot = default;
    [SerializeField]
    private AnimationCurve _staggerCurve_Y = default;

    [SerializeField]
    private Transform _modelT = default;

    [SerializeField]
    private Transform _electricityJoint = default;
    [SerializeField]
    private Transform _smokeJoint = default;

    [SerializeField]
    private AudioSource _audio_Break = default;

    private bool _isStaggering = false;
    private float _staggerT;
    private float _staggerTime;
    private Vector3 _impactDir;
    private float _impactForce;

    private void Awake()
    {
        Init();
    }

    private void Init()
    {

    }

    private void Update()
    {
        if (_isStaggering)
        {
            OnStagger();
        }
    }

    private void OnStagger()
    {
        _staggerT += Time.deltaTime / _staggerTime;
        if (_staggerT >= 1f)
        {
            _staggerT = 1f;
            _isStaggering = false;
        }
        _modelT.localPosition = _staggerY * _staggerCurve_Y.Evaluate(_staggerT) * Vector3.up;
        // The tilt factor is -(curve - 0.5) * 2 * force / 10. A curve value of 0.5 keeps the model
        // upright. With a curve value of 0 and a force of 5, the factor is 0.5, halfway toward
        // _impactDir, and forces above 10 overshoot because the lerp is unclamped.
        _modelT.up = Vector3.LerpUnclamped(Vector3.up, _impactDir, -(_staggerCurve_Rot.Evaluate(_staggerT) - 0.5f) * 2f * (_impactForce / _maxImpactForce));
    }

    private void Stagger()
    {
        _audio_Break.Play();
        _staggerT = 0f;
        // A force of 5 gives 1.0 second. Mathf.Lerp clamps its input, so any force of 10 or more
        // gives 1.5 seconds.
        _staggerTime = Mathf.Lerp(_minStaggerTime, _maxStaggerTime, _impactForce / _maxImpactForce);
        _isStaggering = true;
    }

    private void SpawnItem()
    {
        ParticleManager.instance.PlayParticles(ParticleManager.ParticleType.VEND_ELECTRICITY, _electricityJoint.position, _electricityJoint.forward);
        ParticleManager.instance.PlayParticles(ParticleManager.ParticleType.VEND_SMOKE, _smokeJoint.position, _smokeJoint.forward);
        InventoryItem item = Instantiate(_itemPrefab).GetComponent<InventoryItem>();
        item.SetPosition(_spawnJoint.position);
        item.Init();
        // The item is launched along the spawn joint's forward direction with a force of 10, after
        // its position is set and it is initialized.
        item.OnThrow(_spawnJoint.forward * _spawnItemForce);
    }

    public void OnHit(Rigidbody rbody, Vector3 velocity, Vector3 contactPoint, Vector3 contactNormal)
    {
        if (!_isStaggering)
        {
            _impactForce = velocity.magnitude;
            // For a horizontal normal of (1,0,0), the flattened opposite is (-1,0,0), and the lerp
            // gives (-1/6, 5/6, 0), which is not unit length.
            _impactDir = Vector3.Lerp(Vector3.up, -Vector3.ProjectOnPlane(contactNormal, Vector3.up).normalized, 1f / 6f);

            // Any hit that spawns an item also starts a wobble below, because 5 is greater than
            // 0.1.
            if (_impactForce >= _hitForce)
            {
                SpawnItem();
            }

            if (_impactForce > _minImpactForce)
            {
                Stagger();
            }
        }
    }

    public void OnHit(Rigidbody rbody)
    {

    }
}
