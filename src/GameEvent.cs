/*
 * Wraps a GameEventObject asset and tracks whether its condition currently holds. Init stores a
 * start and an end callback and checks the condition once. Activate subscribes OnGameEvent with
 * GameEventsManager, and Deactivate removes the same handler. Each notification recomputes the
 * condition and calls the matching callback.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

public class GameEvent
{
    /// <summary>
    /// Set from the constructor in code, not by Unity serialization.
    /// </summary>
    [NonSerialized]
    public GameEventObject GameEventObject;

    protected UnityAction<GameEventTypes, bool> _gameEventCallback;
    protected UnityAction<GameEventTypes> _endGameEventCallback;

    protected bool _hasHappened;
    protected bool _isGameEventItemGiven;

    public GameEvent(GameEventObject o)
    {
        GameEventObject = o;
    }

    public bool HasHappened
    {
        get { return _hasHappened; }
    }

    public virtual void Init(UnityAction<GameEventTypes, bool> gameEventCallback, UnityAction<GameEventTypes> endGameEventCallback, bool fireEventOnStart = true)
    {
        _gameEventCallback = gameEventCallback;
        _endGameEventCallback = endGameEventCallback;

        // With no dependencies the condition is whether the event's own type has happened.
        // Otherwise it is an AND over pairs: DependentGameEventStates[i] is the required value for
        // DependentGameEventTypes[i]. For example, types {A,B} with states {true,false} hold only
        // when A happened and B did not.
        if (GameEventObject.DependentGameEventTypes == null || GameEventObject.DependentGameEventTypes.Length == 0)
        {
            _hasHappened = GameEventsManager.CheckIfEventHappened(GameEventObject.GameEventType);
        }
        else
        {
            _hasHappened = true;
            for (int i = 0; i < GameEventObject.DependentGameEventTypes.Length; i++)
            {
                if (GameEventsManager.CheckIfEventHappened(GameEventObject.DependentGameEventTypes[i]) != GameEventObject.DependentGameEventStates[i])
                {
                    _hasHappened = false;
                    break;
                }
            }
        }

        // Firing here lets an event that is already satisfied on load run its start callback
        // without waiting for a notification.
        if (fireEventOnStart &&  _hasHappened)
        {
            OnGameEvent(true);
        }
    }

    public void Activate()
    {
        // Subscribes to every dependency instead of the own type, so a change in any of them
        // re-evaluates the whole condition.
        if (GameEventObject.DependentGameEventTypes == null || GameEventObject.DependentGameEventTypes.Length == 0)
        {
            GameEventsManager.AddGameEventListener(GameEventObject.GameEventType, OnGameEvent);
        }
        else
        {
            for (int i = 0; i < GameEventObject.DependentGameEventTypes.Length; i++)
            {
                GameEventsManager.AddGameEventListener(GameEventObject.DependentGameEventTypes[i], OnGameEvent);
            }
        }
    }

    public void Deactivate()
    {
        if (GameEventObject.DependentGameEventTypes == null || GameEventObject.DependentGameEventTypes.Length == 0)
        {
            GameEventsManager.RemoveGameEventListener(GameEventObject.GameEventType, OnGameEvent);

        }
        else
        {
            for (int i = 0; i < GameEventObject.DependentGameEventTypes.Length; i++)
            {
                GameEventsManager.RemoveGameEventListener(GameEventObject.DependentGameEventTypes[i], OnGameEvent);

            }
        }
    }

    /// <summary>
    /// With dependencies the passed flag is not used. The condition is re-read from
    /// GameEventsManager, because one notification covers only one of the types.
    /// </summary>
    public void OnGameEvent(bool hasHappened)
    {
        if (GameEventObject.DependentGameEventTypes == null || GameEventObject.DependentGameEventTypes.Length == 0)
        {
            _hasHappened = hasHappened;
        }
        else
        {
            _hasHappened = true;
            for (int i = 0; i < GameEventObject.DependentGameEventTypes.Length; i++)
            {
                if (GameEventsManager.CheckIfEventHappened(GameEventObject.DependentGameEventTypes[i]) != GameEventObject.DependentGameEventStates[i])
                {
                    _hasHappened = false;
                    break;
                }
            }
        }

        // At most one of the two callbacks runs per call, chosen by the recomputed state; a null
        // callback is skipped.
        if (_hasHappened && _gameEventCallback != null)
        {
            _gameEventCallback.Invoke(GameEventObject.GameEventType, GameEventObject.IsDialogReaction);

        }

        if (!_hasHappened && _endGameEventCallback != null)
        {
            _endGameEventCallback.Invoke(GameEventObject.GameEventType);

        }
    }

    public void SetResults()
    {
        GameEventsManager.SetResults(GameEventObject.GameEventType);
    }
}
