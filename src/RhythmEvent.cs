/*
 * Counts beats down toward a callback for RhythmHandler. The counter starts at the delay, and a
 * looped event restarts from beats after each firing. One constructor takes a plain callback and
 * the other a callback that receives the beat's DSP time; each Invoke calls only its matching
 * callback.
 */
using System;
using UnityEngine;

public class RhythmEvent
{
    private Action<Double> _callbackD;
    private Action _callback;
    private Int32 _beats;
    private Int32 _currentBeats;
    private Boolean _isLooped;
    private Int32 _delayBeats;

    public RhythmEvent(Int32 delayBeats, Action<Double> callback, Boolean isLooped, Int32 beats = 0)
    {
        this._callbackD = callback;
        this._beats = beats;
        this._delayBeats = delayBeats;
        this._currentBeats = delayBeats;
        this._isLooped = isLooped;
    }

    public RhythmEvent(Int32 delayBeats, Action callback, Boolean isLooped, Int32 beats = 0)
    {
        this._callback = callback;
        this._beats = beats;
        this._delayBeats = delayBeats;
        this._currentBeats = delayBeats;
        this._isLooped = isLooped;
    }

    public Int32 DelayBeats { get { return _delayBeats; } }
    public Boolean IsLooped { get { return _isLooped; } }

    /// <summary>
    /// Called once per beat; a true result means fire now. Example: delay 3, looped, beats 2.
    /// AddEvent's call leaves the counter at 2, and the event then fires on the second beat and on
    /// every second beat after that. With beats 0 the counter drops below zero, so the event fires
    /// every beat.
    /// </summary>
    public Boolean DecreaseBeats()
    {
        _currentBeats--;
        if (_currentBeats <= 0)
        {
            if (_isLooped)
            {
                _currentBeats = _beats;
            }
            return true;
        }
        return false;
    }

    public void Invoke(Double t)
    {
        _callbackD(t);
    }

    public void Invoke()
    {
        _callback();
    }
}
