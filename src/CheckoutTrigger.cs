/*
 * Loops a bob-and-shrink animation on an arrow and ring once per second, and when used raises the
 * checkout event after the base use logic.
 */
using UnityEngine;

public class CheckoutTrigger : UsableObject
{
    private const float _arrowMoveTime = 1f;
    private const float _arrowMoveDelta_Y = 0.1f;
    private const float _ring_ScalePercent = 0.5f;

    [SerializeField]
    private Transform _arrowT;
    [SerializeField]
    private Transform _ring_T;

    [SerializeField]
    private AnimationCurve _arrowCurve;

    private Vector3 _initialPos;
    private Vector3 _ring_initialScale;
    private float _animT;


    private void Awake()
    {
        _initialPos = _arrowT.localPosition;
        _ring_initialScale = _ring_T.localScale;
    }

    private void Update()
    {
        OnMoveArrow();
    }

    private void OnMoveArrow()
    {
        // Lerp
        _animT += Time.deltaTime / _arrowMoveTime;

        if (_animT >= 1)
        {
            // Subtracting instead of zeroing keeps the overshoot, so the loop stays in phase when
            // a frame crosses the end.
            _animT--;
        }

        _arrowT.localPosition = _initialPos + _arrowMoveDelta_Y * _arrowCurve.Evaluate(_animT) * Vector3.up;

        // A curve value of 1 shrinks the ring to half its initial scale while the arrow sits 0.1
        // units above its start.
        _ring_T.localScale = _ring_initialScale - _arrowCurve.Evaluate(_animT) * _ring_ScalePercent * _ring_initialScale;
    }


    public override void Use(Transform joint)
    {
        base.Use(joint);

        GameEventsManager.OnUsed_TriggerCheckout();
    }
}
