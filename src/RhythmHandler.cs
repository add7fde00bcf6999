/*
 * Fires RhythmEvents on a beat grid timed by the audio DSP clock at a shared static BPM. SetBPM
 * must come before Init, which creates the event lists and fixes the beat length. Activate clears
 * all events and starts the grid one beat from now. Update keeps two grids: sound events receive
 * their beat's DSP time up to one second early, and plain events are called once the beat has
 * arrived.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class RhythmHandler : MonoBehaviour
{
    private static Single _bpm;

    private Boolean _running;

    private Single _beat;
    private Double _nextBeat;
    private Double _nextSoundBeat;

    private Boolean _isEndingVoice;
    private Single _voiceTime;
    private Double _voiceTimer;

    private List<RhythmEvent> _currentSoundEvents;
    private List<RhythmEvent> _currentEvents;

    /// <summary>
    /// Converts beats to seconds: at 120 BPM, 4 beats give 2 s.
    /// </summary>
    public static Single GetTime(Int32 beats)
    {
        return beats * (60f / _bpm);
    }

    public static void SetBPM(Single bpm)
    {
        _bpm = bpm;
    }

    public void Init()
    {
        _currentEvents = new List<RhythmEvent>();
        _currentSoundEvents = new List<RhythmEvent>();
        _beat = GetTime(1);
    }

    public void Activate()
    {
        RemoveAllEvents();
        _nextBeat = AudioSettings.dspTime + _beat;
        _nextSoundBeat = _nextBeat;
        _running = true;
    }

    public void Deactivate()
    {
        _running = false;
    }

    /// <summary>
    /// Applies the first countdown step at once, so an event with a delay of 1 or less fires
    /// immediately and is stored only if it loops. It uses the parameterless Invoke, so the event
    /// must have been built with the Action constructor.
    /// </summary>
    public void AddEvent(RhythmEvent ev)
    {
        if (ev.DecreaseBeats())
        {
            ev.Invoke();
            if (ev.IsLooped)
            {
                _currentEvents.Add(ev);
            }
        }
        else
        {
            _currentEvents.Add(ev);
        }
    }

    /// <summary>
    /// Works like AddEvent, except that an immediate firing receives the current DSP time.
    /// </summary>
    public void AddSoundEvent(RhythmEvent ev)
    {
        if (ev.DecreaseBeats())
        {
            ev.Invoke(AudioSettings.dspTime);
            if (ev.IsLooped)
            {
                _currentSoundEvents.Add(ev);
            }
        }
        else
        {
            _currentSoundEvents.Add(ev);
        }
    }

    public void RemoveAllEvents()
    {
        if (_currentEvents.Count > 0)
        {
            _currentEvents.Clear();
        }
        if (_currentSoundEvents.Count > 0)
        {
            _currentSoundEvents.Clear();
        }
    }

    private void Update()
    {
        if (!_running)
            return;

        Double t = AudioSettings.dspTime;

        // Sound beats are processed up to one second ahead, so their callbacks receive a
        // _nextSoundBeat time that is still in the future. At most one beat per grid is handled
        // each frame; if several beats have passed, later frames process them one by one.
        if (t + 1.0d >= _nextSoundBeat)
        {
            Int32 j = 0;
            while(j < _currentSoundEvents.Count)
            {
                if (_currentSoundEvents[j].DecreaseBeats())
                {
                    _currentSoundEvents[j].Invoke(_nextSoundBeat);
                    if (!_currentSoundEvents[j].IsLooped)
                    {
                        // After RemoveAt the next event slides into index j, so j is not advanced.
                        _currentSoundEvents.RemoveAt(j);
                    }
                    else
                    {
                        j++;
                    }
                }
                else
                {
                    j++;
                }
            }
            _nextSoundBeat += _beat;
        }        

        if (t >= _nextBeat)
        {
            Int32 j = 0;
            while (j < _currentEvents.Count)
            {
                if (_currentEvents[j].DecreaseBeats())
                {
                    _currentEvents[j].Invoke();
                    if (!_currentEvents[j].IsLooped)
                    {
                        _currentEvents.RemoveAt(j);
                    }
                    else
                    {
                        j++;
                    }
                }
                else
                {
                    j++;
                }
            }
            _nextBeat += _beat;
        }
    }
}
