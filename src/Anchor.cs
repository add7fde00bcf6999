/*
 * Moves its GameObject toward a target point over a set time, shaped by an animation curve and
 * advanced each frame in Update. It can also reparent inventory items under itself so they travel
 * with it.
 */
using UnityEngine;

public class Anchor : MonoBehaviour
{
    private Transform _transform;

    private bool _isMoving;
    private float _moveT;
    private float _moveTime;
    private Vector3 _initialMovePos;
    private Vector3 _movePos;

    private AnimationCurve _moveCurve;


    private void Start()
    {
        Init();
    }

    private void Init()
    {
        _transform = transform;
    }

    private void Update()
    {
        if (_isMoving)
        {
            OnMove();
        }
    }

    /// <summary>
    /// Progress grows by deltaTime/time each frame, so a time of 2 at 50 frames per second takes
    /// 100 frames. It is clamped to 1 on the last step, so the object ends at the curve's value for
    /// 1.
    /// </summary>
    private void OnMove()
    {
        _moveT += Time.deltaTime / _moveTime;
        if (_moveT >= 1)
        {
            _moveT = 1;
            _isMoving = false;
        }
        _transform.position = Vector3.Lerp(_initialMovePos, _movePos, _moveCurve.Evaluate(_moveT));
    }

    /// <summary>
    /// Reads the transform cached in Start. A new call restarts the move from the current position
    /// and replaces any move still running.
    /// </summary>
    public void MoveToPoint(Vector3 pos, float time, AnimationCurve moveCurve)
    {
        _isMoving = true;
        _initialMovePos = _transform.position;
        _movePos = pos;
        _moveTime = time;
        _moveT = 0;

        _moveCurve = moveCurve;
    }

    /// <summary>
    /// Null entries are skipped. SetParent keeps each item's world position.
    /// </summary>
    public void SetChildren(InventoryItem[] items)
    {
        for (int i = 0; i < items.Length; i++)
        {
            if (items[i] != null)
            {
                items[i].transform.SetParent(_transform);
            }
        }
    }
}
