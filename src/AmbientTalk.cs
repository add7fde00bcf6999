/*
 * A ScriptableObject base for ambient conversations. Init stores the id and marks the talk active,
 * and OnDestroy clears that flag. The update, start, end and pause hooks do nothing here and are
 * meant to be overridden. SetCallbacks stores the delegates that subclasses call when a line
 * starts and when a talk ends. By default the talk reports no characters.
 */
using UnityEngine;
using System;

public class AmbientTalk : ScriptableObject
{
    protected const int _lineLength = 140;
    protected const int _maxTagLength = 5;
    protected const int _maxWordLength = 20;

    protected int _id;

    protected Action<DialogLine, float, float, bool> _startTalkCallback;

    protected Action<int, bool> _endTalkCallback;


    public float MinDistance;

    public float MaxDistance;

    protected bool _isActive;


    public bool IsActive
    {
        get { return _isActive; }
    }

    public virtual void Init(int talkId)
    {
       _id = talkId;
        _isActive = true;
    }

    public virtual void OnDestroy()
    {
        _isActive = false;
    }


    public virtual void Update()
    {
    }


    public virtual void StartTalk()
    {
    }


    public virtual void EndTalk()
    {
    }


    public virtual void PauseTalk()
    {
    }


    public virtual void UnpauseTalk()
    {
    }


    /// <summary>
    /// Subclasses call these delegates directly, so set them before the talk is updated or
    /// destroyed.
    /// </summary>
    public void SetCallbacks(Action<DialogLine, float, float, bool> onStartTalk, Action<int, bool> onEndTalk)
    {
        _startTalkCallback = onStartTalk;
        _endTalkCallback = onEndTalk;
    }


    public virtual bool ContainsCharacter(int charId)
    {
        return false;
    }

    public virtual int[] GetCharacterIds()
    {
        return new int[] { };
    }


}
