/*
 * Extends GameEvent with quest progress: an activated flag seeded from the QuestGameEventObject
 * asset and a completed flag, both settable by callers.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

public class QuestGameEvent : GameEvent
{
    [NonSerialized]
    public QuestGameEventObject QuestObject;

    private bool _isQuestCompleted;
    private bool _isQuestActivated;

    public QuestGameEvent(QuestGameEventObject o) : base(o)
    {
        QuestObject = o;
        _isQuestActivated = QuestObject.IsQuestActivated;
    }

    public bool IsCompleted
    {
        get { return _isQuestCompleted; }
        set { _isQuestCompleted = value; }
    }

    public bool IsActivated
    {
        get { return _isQuestActivated; }
        set { _isQuestActivated = value; }
    }

    public override void Init(UnityAction<GameEventTypes, bool> gameEventCallback, UnityAction<GameEventTypes> endGameEventCallback, bool fireEventOnStart = true)
    {
        // Runs the base condition check first, which may already fire the start callback, then
        // resets the quest flags to the asset's activation value and to not completed.
        base.Init(gameEventCallback, endGameEventCallback, fireEventOnStart);

        _isQuestActivated = QuestObject.IsQuestActivated;
        _isQuestCompleted = false;
    }
    

}
