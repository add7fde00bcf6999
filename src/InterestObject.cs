/*
 * A usable object that, on use, plays the base sound, asks InterestManager to start a description
 * for its dialog type and name at a talk point, and turns its outline off.
 */
using UnityEngine;

public class InterestObject : UsableObject
{
    [Header("Interest")]
    [SerializeField]
    private DialogTypes _type = default;
    [SerializeField]
    private string _name = default;
    [SerializeField]
    private Transform _talkPoint_Transform = default;

    private Vector3 _talkPoint;

    public override void Init()
    {
        base.Init();

        // The talk point is read once during Init, which UsableObject calls from Awake. Moving the
        // talk-point transform later has no effect.
        _talkPoint = _talkPoint_Transform.position;
    }

    public override void Use(Transform joint)
    {
        base.Use(joint);

        InterestManager.StartDescription((int)_type, _name, _talkPoint);

        OnHinted(false);
    }
}
