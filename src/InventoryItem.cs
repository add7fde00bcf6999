/*
 * Base behaviour for items the player can hint at, pick up, hold, drop and throw. Awake caches
 * components, Start calls Init unless it already ran, and Init parents the item under a product or
 * item container and subscribes to ObjectManager, whose callbacks toggle it per area and drive
 * OnUpdateObject. OnUpdateObject runs only for items with a rigidbody. It advances pull and hide
 * tweens, sweeps a sphere along a thrown item's path to detect and resolve hits, restores scale
 * after a throw and keeps the area id current. OnTakeItem, OnThrow and OnDrop move the item
 * between the held joint and layer and the world.
 */
using UnityEngine;
using System;

using UnityEngine.Events;

public class InventoryItem : MonoBehaviour, IHintable, IUsable, ILiftable
{
    /// <summary>
    /// Material float that subclasses set to 1 or 0 through a property block to show or hide an
    /// outline.
    /// </summary>
    protected const string _highlightSwitchName = "_HighlightSwitch";

    public Action OnUse;
    public int Id;

    [SerializeField] protected string _hintText = "Take";

    [SerializeField] protected Renderer _renderer;
    [SerializeField] protected Collider[] _colliders;
    [SerializeField] protected bool _isThrowable;

    [SerializeField] protected LayerMask _mask;
    [SerializeField] protected LayerMask _colMask;

    [SerializeField] protected float _extentsRadius;
    [SerializeField] protected Vector3 _extentsCenter;

    [Space(10)]
    [SerializeField] protected Transform _holdJoint;
    [SerializeField] protected Transform _hintJoint;

    [Space(10)]
    [SerializeField] protected UnityEvent _landEvent;

    /// <summary>
    /// Durations in seconds: the lighting blend in subclasses and the scale restore after a throw.
    /// </summary>
    protected const float _lightChangeTime = 0.2f;
    protected const float _throwScaleTime = 0.07f;

    /// <summary>
    /// This is compared with the squared velocity, so the threshold speed is about 7.07 units per
    /// second, the square root of 50.
    /// </summary>
    protected const float _rigidbody_MinCheckSpeed = 50f;

    public bool IsActive
    {
        get { return _isActive; }
    }
    protected bool IsHintBlocked;

    protected GameObject _gameObject;
    protected Rigidbody _rigidbody;
    protected Transform _transform;
    protected Vector3 _parentPosition;
    protected int _areaId, _lastAreaId;
    protected Transform _parent;
    protected Vector3 _initialScale;

    /// <summary>
    /// _isTaken means held on a joint, and _isThrown means released by OnThrow and under collision
    /// checks. _isThrownFlying covers the first flight until a non-trigger hit, and
    /// _isThrownScaling means the scale restore is running.
    /// </summary>
    protected bool _isActive, _isTaken, _isThrown, _isThrownFlying, _isThrownScaling;
    protected bool _isDestroyedForever;

    protected Vector3 _pos, _lastPos;
    protected float _posF, _lastPosF;
    protected Vector3 _velocity;
    protected float _throwSpeed;
    protected Vector3 _prevPos;
    protected RaycastHit[] _colHitInfo;
    protected int _colHitCount;
    protected Vector3 _colStep, _colDir;
    protected float _colDist;
    protected Rigidbody _colRigidbody;
    protected IHittable _colHittableObj;

    private Vector3 _initialPullPos, _pullPos;
    private bool _isPulling;
    private float _pullT, _pullTime;
    private AnimationCurve _pullCurve;

    protected static AnimationCurve _hideCurve;
    private float _hideT, _hideTime;
    private bool _isHiding;

    protected bool _hasRigidbody;
    protected bool _isLightActivated;

    protected float _rSqrSpeed;
    protected Vector3 _rPos;
    private Vector3 _rVel;

    private Vector3 _throwScale;
    private float _throwT;

    protected bool _wasThrownFlying;

    protected ObjectManager.ObjectsUpdatedHandler _objectsUpdatedHandler;
    protected ObjectManager.ObjectsActivateHandler _objectsActivateHandler;
    protected ObjectManager.ObjectsDeactivateHandler _objectsDeactivateHandler;
    protected ObjectManager.GamePausedHandler _gamePausedHandler;
    protected ObjectManager.GameUnpausedHandler _gameUnpausedHandler;

    void OnDrawGizmos()
    {
    }

    void Awake()
    {
        _gameObject = gameObject;

        CheckRigidbody();

        _transform = transform;
        // Collects colliders from the whole hierarchy and replaces any serialized list.
        // CheckCollision disables these during its sweeps.
        _colliders = _transform.GetComponentsInChildren<Collider>();

        // Single-entry buffer, so a sweep keeps only one hit and the collision handlers read index
        // 0.
        _colHitInfo = new RaycastHit[1];
    }

    void Start()
    {
        // Init sets _isActive at its end, so an Init already called from outside is not repeated
        // along with its subscriptions.
        if (!_isActive)
        {
            Init();
        }
    }

    /// <summary>
    /// Sets the curve shared by every OnHide, so it must be set before any timed Hide runs.
    /// </summary>
    public static void InitStatic(AnimationCurve hideCurve)
    {
        _hideCurve = hideCurve;
    }

    public virtual void Init()
    {
        // Stored as world scale, while OnDrop and the post-throw scaling write it back as
        // localScale.
        _initialScale = _transform.lossyScale;

        // Ids below ProductsManager.ProductIdsBorder go under the product container and all others
        // under the item container. OnThrow and OnDrop repeat this choice.
        if (Id < ProductsManager.ProductIdsBorder)
        {
            _transform.parent = ObjectManager.ProductContainer;
        }
        else
        {
            _transform.parent = ObjectManager.ItemContainer;
        }

        _parentPosition = _transform.parent.position;

        _lastPos = _transform.position;
        _areaId = ObjectManager.GetAreaId(_lastPos);
        _lastAreaId = _areaId;

        // The delegates are kept in fields so OnDestroy can remove the same instances.
        _objectsUpdatedHandler = OnUpdateObject;
        _objectsActivateHandler = OnActivate;
        _objectsDeactivateHandler = OnDeactivate;

        ObjectManager.AddObjectUpdateListener(_objectsUpdatedHandler);
        ObjectManager.AddObjectListener(_objectsActivateHandler, _objectsDeactivateHandler);

        _isActive = true;
    }

    /// <summary>
    /// Items in an area are switched on and off together. A held item ignores both calls, so it
    /// stays with the player.
    /// </summary>
    protected virtual void OnActivate(int areaId)
    {
        if (!_isTaken && _areaId == areaId)
        {
            _isActive = true;
            _gameObject.SetActive(true);
        }
    }

    protected virtual void OnDeactivate(int areaId)
    {
        if (!_isTaken && _areaId == areaId)
        {
            _isActive = false;
            _gameObject.SetActive(false);
        }
    }

    protected virtual void OnDestroy()
    {
        _isActive = false;
        ObjectManager.RemoveObjectUpdateListener(_objectsUpdatedHandler);
        ObjectManager.RemoveObjectListener(_objectsActivateHandler, _objectsDeactivateHandler);
    }

    protected void OnUpdateObject()
    {
        // Items without a rigidbody skip all per-update work, including area tracking, until
        // OnTakeItem adds a rigidbody.
        if (_hasRigidbody == false)
        {
            return;
        }

        if (_isActive && !_isTaken)
        {
            if (_isPulling)
            {
                OnPullToPoint();
            }

            if (_isHiding)
            {
                OnHide();
            }
        }

        if (_isActive && !_isTaken && _isThrown)
        {
            CheckCollision();

            if (_isThrownScaling)
            {
                OnThrowScaling();
            }
        }

        if (_isActive && !_isTaken)
        {
            // The area id is recomputed only when the position differs from the last recorded one
            // in x, y or z, compared as exact floats.
            _pos = _transform.position;
            
            // Vector3
            _posF = _pos.x;
            _lastPosF = _lastPos.x;

            if (_posF == _lastPosF)
            {
                _posF = _pos.y;
                _lastPosF = _lastPos.y;

                if (_posF == _lastPosF)
                {
                    _posF = _pos.z;
                    _lastPosF = _lastPos.z;

                    if (_posF == _lastPosF)
                    {
                        return;
                    }
                }
            }

            _areaId = ObjectManager.GetAreaId(_pos);

            _lastPos = _pos;
        }
    }

    protected virtual void OnTakeItem(Transform joint)
    {
        // Items without a rigidbody get one the first time they are taken. OnThrow, OnDrop and
        // SetKinematic rely on it existing.
        if (_rigidbody == null)
        {
            AddRigidbody();
        }

        SetHintBlock(true);

        _gameObject.layer = InventoryManager.HeldMask;

        // Kinematic with zeroed velocities, so physics does not move the item while it is parented
        // to the joint.
        _rigidbody.isKinematic = true;
        _rigidbody.velocity = Vector3.zero;
        _rigidbody.angularVelocity = Vector3.zero;

        // The renderer may sit on a child object, so its layer is set separately from the root.
        _renderer.gameObject.layer = InventoryManager.HeldMask;

        _transform.parent = joint;

        _transform.localPosition = Vector3.zero;
        _transform.localEulerAngles = Vector3.zero;
        _transform.localScale = Vector3.one;

        // Shifts the item back by _holdJoint's local offset, so that point, rather than the pivot,
        // meets the joint.
        if (_holdJoint != null)
        {
            _transform.localPosition += -_holdJoint.localPosition;
        }

        _isTaken = true;
        _isThrown = false;
    }

    protected void SetHintBlock(bool state)
    {
        IsHintBlocked = state;
    }

    protected void OnPullToPoint()
    {
        // With time 0.5 and deltaTime 0.02, each update adds 0.04, so the pull finishes after 25
        // updates. The curve shapes progress between the start and target points.
        _pullT += Time.deltaTime / _pullTime;
        if (_pullT >= 1f)
        {
            _pullT = 1f;

            _isPulling = false;
        }

        _rigidbody.MovePosition(Vector3.Lerp(_initialPullPos, _pullPos, _pullCurve.Evaluate(_pullT)));
    }

    protected void OnHide()
    {
        // Scales from Vector3.one toward zero along _hideCurve, and deactivates the object when
        // progress reaches 1.
        _hideT += Time.deltaTime / _hideTime;
        if (_hideT >= 1f)
        {
            _hideT = 1f;

            _isHiding = false;

            _gameObject.SetActive(false);
        }

        _transform.localScale = Vector3.Lerp(Vector3.one, Vector3.zero, _hideCurve.Evaluate(_hideT));
    }

    protected virtual void OnThrowScaling()
    {
        // Blends from the scale held at throw time back to _initialScale over _throwScaleTime,
        // which is 0.07 s.
        _throwT += Time.deltaTime / _throwScaleTime;
        if (_throwT >= 1f)
        {
            _throwT = 1f;

            _isThrownScaling = false;
        }

        _transform.localScale = Vector3.Lerp(_throwScale, _initialScale, _throwT);
    }

    /// <summary>
    /// Sweeps the item's sphere from _prevPos to the current rigidbody position, so fast items
    /// cannot skip past colliders between updates. Own colliders are disabled during each cast so
    /// the sphere does not hit the item itself. A hit found in the flying phase is reused for the
    /// bounce rather than cast again.
    /// </summary>
    protected virtual void CheckCollision()
    {
        _wasThrownFlying = false;

        _rPos = _rigidbody.position;

        _rSqrSpeed = _rigidbody.velocity.sqrMagnitude;

        if (_isThrownFlying == true)
        {
            for (int i = 0; i < _colliders.Length; i++)
            {
                _colliders[i].enabled = false;
            }

            _colStep = _rPos - _prevPos;
            _colDir = _colStep.normalized;
            _colDist = _colStep.magnitude;
            // _extentsCenter offsets the sphere from the pivot, _extentsRadius sizes it, and
            // _colMask limits which layers can be hit.
            if (Physics.SphereCastNonAlloc(_prevPos + _extentsCenter, _extentsRadius, _colDir, _colHitInfo, _colDist, _colMask) > 0)
            {
                _rVel = _rigidbody.velocity;

                CheckCollisionEvent();

                _wasThrownFlying = true;
            }

            for (int i = 0; i < _colliders.Length; i++)
            {
                _colliders[i].enabled = true;
            }
        }

        // Slow items are left to the physics engine. Below the threshold, _prevPos just follows
        // and no bounce is applied, even after a flying-phase hit.
        if (_rSqrSpeed < _rigidbody_MinCheckSpeed)
        {
            _prevPos = _rPos;
            return;
        }

        if (_wasThrownFlying == false)
        {
            for (int i = 0; i < _colliders.Length; i++)
            {
                _colliders[i].enabled = false;
            }

            _colStep = _rPos - _prevPos;
            _colDir = _colStep.normalized;
            _colDist = _colStep.magnitude;
            if (Physics.SphereCastNonAlloc(_prevPos + _extentsCenter, _extentsRadius, _colDir, _colHitInfo, _colDist, _colMask) > 0)
            {
                _rVel = _rigidbody.velocity;

                OnCollision();
            }
            else
            {
                // _prevPos advances only when nothing was hit, because after a hit OnCollision
                // sets it.
                _prevPos = _rPos;
            }

            for (int i = 0; i < _colliders.Length; i++)
            {
                _colliders[i].enabled = true;
            }
        }
        else
        {
            OnCollision();
        }
    }

    /// <summary>
    /// Handles the first non-trigger hit of a throw. It plays the hit sound with a random factor
    /// between 0.9 and 1.1 and passes this rigidbody, the pre-hit velocity, the point and the
    /// normal to an IHittable on the hit body. It then ends the flying phase, while a trigger hit
    /// leaves the flying phase on.
    /// </summary>
    protected void CheckCollisionEvent()
    {
        if (_colHitInfo[0].collider.isTrigger == false)
        {
            _colRigidbody = _colHitInfo[0].collider.attachedRigidbody;

            AudioManager.instance.PlaySFX(SFX.DEFAULT_HIT, _rigidbody.position, UnityEngine.Random.Range(0.9f, 1.1f));

            if (_colRigidbody)
            {
                _colHittableObj = _colRigidbody.GetComponent<IHittable>();
                if (_colHittableObj != null)
                {
                    _colHittableObj.OnHit(_rigidbody, _rVel, _colHitInfo[0].point, _colHitInfo[0].normal);
                }
            }

            _isThrownFlying = false;
        }
    }

    /// <summary>
    /// Resolves a fast non-trigger hit by moving the item out of the collider and setting a slower
    /// reflected velocity directly on the rigidbody.
    /// </summary>
    protected virtual void OnCollision()
    {
        if (_colHitInfo[0].collider.isTrigger == false)
        {
            _colRigidbody = _colHitInfo[0].collider.attachedRigidbody;

            // Landing on another body tagged Item only fires the land event, and no bounce is
            // applied.
            if (_colRigidbody && _colRigidbody.CompareTag("Item"))
            {
                if (_landEvent != null)
                {
                    _landEvent.Invoke();
                }

                _prevPos = _rPos;

                return;
            }

            // A hit point of exactly (0,0,0) is treated as unusable. The item is stepped back by
            // the radius along the cast direction and sent the opposite way.
            if (_colHitInfo[0].point.x == 0 && _colHitInfo[0].point.y == 0 && _colHitInfo[0].point.z == 0)
            {
                _rPos += _velocity * Time.deltaTime - (_colDir * _extentsRadius); // velocity * dt - direction of interset (approximately what has inter. with the collider)
                // The bounce keeps a quarter of the speed: a squared speed of 100 gives speed 10
                // and a new speed of 2.5.
                _velocity = Mathf.Sqrt(_rSqrSpeed) * 0.25f * -_colDir;
            }
            else
            {
                _rPos = _colHitInfo[0].point - _extentsCenter + _colHitInfo[0].normal * _extentsRadius; // position of colliding midpoint minus current extents + normal of the hit (produce reflect)
                _velocity = Mathf.Sqrt(_rSqrSpeed) * 0.25f * Vector3.Reflect(_rigidbody.velocity.normalized, _colHitInfo[0].normal); // velocity of speed where the rigidbody can go through + vector of direction to the reflection range of the hit
            }

            _prevPos = _rPos;

            // Position and velocity are written straight to the rigidbody, overriding the physics
            // result for this update.
            _rigidbody.position = _rPos;
            _rigidbody.velocity = _velocity;

            if (_landEvent != null)
            {
                _landEvent.Invoke();
            }
        }
        else
        {
            _prevPos = _rPos;
        }
    }

    protected void CheckRigidbody()
    {
        // _hasRigidbody stays false when there is no Rigidbody, and AddRigidbody sets it later.
        _rigidbody = _gameObject.GetComponent<Rigidbody>();
        if (_rigidbody != null)
        {
            _hasRigidbody = true;
        }
    }

    protected void AddRigidbody()
    {
        _rigidbody = _gameObject.AddComponent<Rigidbody>();
        _rigidbody.mass = 1f;
        _hasRigidbody = true;
    }

    /// <summary>
    /// Unlike OnActivate, this ignores the area and whether the item is held.
    /// </summary>
    public void SetActive(bool state)
    {
        _isActive = state;
        _gameObject.SetActive(state);
    }

    /// <summary>
    /// Taking an item also clears its hint outline.
    /// </summary>
    public virtual void Use(Transform joint = null)
    {
        OnTakeItem(joint);
        OnHinted(false);
    }

    public virtual Sprite GetSprite()
    {
        return null;
    }

    public void SetPosition(Vector3 pos)
    {
        _transform.position = pos;
    }

    /// <summary>
    /// Needs a rigidbody, which OnTakeItem guarantees. The scale present while held is blended back
    /// to _initialScale by OnThrowScaling, and _prevPos seeds the first sweep.
    /// </summary>
    public virtual void OnThrow(Vector3 force)
    {
        SetHintBlock(false);

        _gameObject.layer = InventoryManager.DefMask;
        if (Id < ProductsManager.ProductIdsBorder)
        {
            _transform.parent = ObjectManager.ProductContainer;
        }
        else
        {
            _transform.parent = ObjectManager.ItemContainer;
        }

        _throwScale = _transform.localScale;
        _isThrownScaling = true;
        _throwT = 0f;

        _rigidbody.isKinematic = false;
        _rigidbody.AddForce(force, ForceMode.Impulse);

        _prevPos = _transform.position + _extentsCenter;

        _renderer.gameObject.layer = InventoryManager.DefMask;

        _isTaken = false;
        _isThrown = true;
        _isThrownFlying = true;
    }

    /// <summary>
    /// Unlike OnThrow, scale is restored at once and no collision checks start. _isThrown keeps the
    /// false value set by OnTakeItem.
    /// </summary>
    public virtual void OnDrop(Vector3 pos)
    {
        SetHintBlock(false);

        _gameObject.layer = InventoryManager.DefMask;
        if (Id < ProductsManager.ProductIdsBorder)
        {
            _transform.parent = ObjectManager.ProductContainer;
        }
        else
        {
            _transform.parent = ObjectManager.ItemContainer;
        }

        _transform.localScale = _initialScale;
        _transform.position = pos;

        _rigidbody.isKinematic = false;

        _renderer.gameObject.layer = InventoryManager.DefMask;

        _isTaken = false;
    }

    public virtual void OnHinted(bool state) { }

    public bool CheckHintable()
    {
        return !IsHintBlocked;
    }

    public virtual Vector3 GetHintPosition()
    {
        // Falls back to the item's own position when no hint joint is assigned.
        return _hintJoint == null ? _transform.position : _hintJoint.position;
    }

    public virtual Vector3 GetPosition()
    {
        return _transform.position;
    }

    /// <summary>
    /// Starts a tween that OnUpdateObject runs, so only items with a rigidbody move. A time of 0
    /// makes the first step infinite, so the pull ends on the first update.
    /// </summary>
    public void PullItemToPoint(Vector3 pos, float time, AnimationCurve curve)
    {
        _isPulling = true;

        _initialPullPos = _transform.position;

        _pullT = 0f;
        _pullTime = time;
        _pullPos = pos;
        _pullCurve = curve;
    }

    public void SetKinematic(bool state)
    {
        _rigidbody.isKinematic = state;
    }

    public void ResetVelocity()
    {
        _rigidbody.velocity = Vector3.zero;
    }

    /// <summary>
    /// A positive time starts a shrink animation run by OnUpdateObject, while zero or negative
    /// hides the item at once.
    /// </summary>
    public void Hide(float time = 0f)
    {
        if (time > 0f)
        {
            _isHiding = true;

            _hideT = 0f;
            _hideTime = time;
        }
        else
        {
            _gameObject.SetActive(false);
        }
    }

    public void OnLifted(float speed, Vector3 dir)
    {
        // Each call applies a continuous force of dir times speed for that physics step.
        _rigidbody.AddForce(dir * speed, ForceMode.Force);
    }

    public string GetHintText()
    {
        return _hintText;
    }
}
