/*
 * Each physics step sweeps a box upward through the trigger area and tells each ILiftable it finds
 * to rise at _liftSpeed along the trigger's up direction.
 */
using UnityEngine;

public class TriggerLifter : MonoBehaviour
{
    [SerializeField]
    private float _liftSpeed;

    [Space(10)]
    [SerializeField]
    private Transform _trigger_T;
    [SerializeField]
    private CenterSize_Box _trigger_Box;
    [SerializeField]
    private LayerMask _trigger_Mask;

    private RaycastHit[] _hits;
    private Rigidbody _rigidbody;
    private ILiftable _l;

    private Vector3 _velocity;


    private void OnDrawGizmos()
    {
        _trigger_Box.OnDrawGizmos();
    }

    private void Awake()
    {
        _trigger_Box.Init();

        // At most 10 hits are reported per step; any beyond that are not lifted that step.
        _hits = new RaycastHit[10];
    }

    private void FixedUpdate()
    {
        LiftObjects();
    }

    private void LiftObjects()
    {
        // The cast starts 0.1 below the box centre and travels 0.2 along up, so it covers the box
        // stretched by 0.1 both ways.
        int hitAmount = Physics.BoxCastNonAlloc(_trigger_Box.Center - 0.1f * _trigger_T.up, _trigger_Box.HalfSize, _trigger_T.up,
            _hits, _trigger_T.rotation, 0.2f, _trigger_Mask);

        if (hitAmount > 0)
        {
            _velocity = _liftSpeed * _trigger_T.up;

            for (int i = 0; i < hitAmount; i++)
            {
                _rigidbody = _hits[i].collider.attachedRigidbody;

                // With a rigidbody, the ILiftable is looked up on the rigidbody; otherwise only a
                // player-tagged collider is checked, on the collider itself.
                if (_rigidbody != null)
                {
                    _l = _rigidbody.GetComponent<ILiftable>();
                    if (_l != null)
                    {
                        _l.OnLifted(_liftSpeed, _trigger_T.up);
                    }
                }
                else if (_hits[i].collider.CompareTag(Tags.PlayerTag))
                {
                    _l = _hits[i].collider.GetComponent<ILiftable>();
                    if (_l != null)
                    {
                        _l.OnLifted(_liftSpeed, _trigger_T.up);
                    }
                }
            }
        }
    }
}
