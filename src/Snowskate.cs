/*
 * A usable object that stops being hintable and usable once it is marked used. That happens when
 * Init finds _useEvent already recorded, when Use records it, or when the SNOWSKATE_TOUCHED
 * listener receives true. The listener is added in Init and removed in OnDestroy.
 */
using UnityEngine;

public class Snowskate : UsableObject
{
    [SerializeField]
    private GameEventTypes _useEvent = default;

    private void OnDestroy()
    {
        GameEventsManager.RemoveGameEventListener(GameEventTypes.SNOWSKATE_TOUCHED, OnSnowskateTouched);
    }

    public override void Init()
    {
        base.Init();

        if (GameEventsManager.CheckIfEventHappened(_useEvent))
        {
            _isHintBlocked = true;
            _isUseBlocked = true;
        }

        GameEventsManager.AddGameEventListener(GameEventTypes.SNOWSKATE_TOUCHED, OnSnowskateTouched);
    }

    public override void Use(Transform joint = default)
    {
        // The base Use is not called, so no sound plays. A second use does nothing once the event
        // is recorded.
        if (!GameEventsManager.CheckIfEventHappened(_useEvent))
        {
            GameEventsManager.SetEventHappened(_useEvent, true);

            _isHintBlocked = true;
            _isUseBlocked = true;
            OnHinted(false);
        }
    }

    private void OnSnowskateTouched(bool state)
    {
        // A false value leaves the flags unchanged, so it never unblocks the object again.
        if (state)
        {
            _isHintBlocked = true;
            _isUseBlocked = true;
            OnHinted(false);
        }
    }
}
