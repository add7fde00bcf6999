/*
 * A seat for the painting quest. While the quest is in progress and not completed, sitting starts
 * a two-second wait, followed by a fifteen-second timed sit that sets a halfway event at its
 * midpoint and the completion event at its end. Standing up, or OnPreDestroy, during the quest
 * clears the start and halfway events and sets the reset event. Update advances the wait and the
 * timer only while OnPause has not paused them, and both phases count through _sitT from zero.
 */
using UnityEngine;

public class PaintingChair : Sitter
{
    private const float _sitTime = 15f;
    private const float _waitTime = 2f;

    private float _sitT;

    private bool _isWaiting;
    private bool _isTimerSitting;
    private bool _isActive;

    private void Start()
    {
        _isActive = true;
    }

    private void Update()
    {
        if (_isActive)
        {
            if (_isWaiting)
                OnWait();
            if (_isTimerSitting)
                OnTimerSitting();
        }
    }

    private void OnWait()
    {
        // The wait lasts two seconds, so after one second _sitT is 0.5.
        _sitT += Time.deltaTime / _waitTime;

        if (_sitT >= 1f)
        {
            // If the quest condition no longer holds, StartTimerSitting changes nothing.
            // _isWaiting stays true and this call repeats every frame.
            StartTimerSitting();
        }
    }

    private void OnTimerSitting()
    {
        _sitT += Time.deltaTime / _sitTime;

        // The halfway point comes after 7.5 seconds of sitting. The check stops the event from
        // being set again on every later frame.
        if (_sitT >= 0.5f && !GameEventsManager.CheckIfEventHappened(GameEventTypes.PAINTING_HALFWAY))
            GameEventsManager.SetEventHappened(GameEventTypes.PAINTING_HALFWAY, true);

        if (_sitT >= 1f)
        {
            _isTimerSitting = false;

            // _sitT is not clamped. Clearing _isTimerSitting ends the timer, so the completion
            // event is set only once per run.
            GameEventsManager.SetEventHappened(GameEventTypes.QUEST_COMPLETED_PAINTING, true);
        }
    }

    private void StartTimerSitting()
    {
        if (GameEventsManager.CheckIfEventHappened(GameEventTypes.INPROGRESS_QUEST_PAINTING) && !GameEventsManager.CheckIfEventHappened(GameEventTypes.QUEST_COMPLETED_PAINTING))
        {
            GameEventsManager.SetEventHappened(GameEventTypes.PAINTING_START, true);
            // Halfway and reset are cleared so that events from an earlier interrupted attempt do
            // not carry over into the new run.
            GameEventsManager.SetEventHappened(GameEventTypes.PAINTING_HALFWAY, false);
            GameEventsManager.SetEventHappened(GameEventTypes.PAINTING_RESET, false);

            _isWaiting = false;
            _isTimerSitting = true;
            _sitT = 0f;
        }
    }

    public override void OnSit()
    {
        base.OnSit();

        if (GameEventsManager.CheckIfEventHappened(GameEventTypes.INPROGRESS_QUEST_PAINTING) && !GameEventsManager.CheckIfEventHappened(GameEventTypes.QUEST_COMPLETED_PAINTING))
        {
            _isWaiting = true;
            // Every new sit restarts the wait from zero, so time from an earlier sit is discarded.
            _sitT = 0f;
        }
    }

    public override void OnStand()
    {
        base.OnStand();

        if (GameEventsManager.CheckIfEventHappened(GameEventTypes.INPROGRESS_QUEST_PAINTING) && !GameEventsManager.CheckIfEventHappened(GameEventTypes.QUEST_COMPLETED_PAINTING))
        {
            GameEventsManager.SetEventHappened(GameEventTypes.PAINTING_START, false);
            GameEventsManager.SetEventHappened(GameEventTypes.PAINTING_HALFWAY, false);
            GameEventsManager.SetEventHappened(GameEventTypes.PAINTING_RESET, true);

            // Both phases stop, so any partial progress is lost and the next sit starts again with
            // the wait.
            _isWaiting = _isTimerSitting = false;
        }
    }

    public void OnPause(bool state)
    {
        _isActive = !state;
    }

    public void OnPreDestroy()
    {
        if (GameEventsManager.CheckIfEventHappened(GameEventTypes.INPROGRESS_QUEST_PAINTING) && !GameEventsManager.CheckIfEventHappened(GameEventTypes.QUEST_COMPLETED_PAINTING))
        {
            GameEventsManager.SetEventHappened(GameEventTypes.PAINTING_START, false);
            GameEventsManager.SetEventHappened(GameEventTypes.PAINTING_HALFWAY, false);
            GameEventsManager.SetEventHappened(GameEventTypes.PAINTING_RESET, true);
        }
    }
}
