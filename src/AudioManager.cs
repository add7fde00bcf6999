/*
 * Plays the game's music and sound effects from clip lists assigned in the inspector, addressed by
 * MUSIC and SFX enum ids. Awake hands the fade curve to the nested MusicTrack class, then builds
 * lookup dictionaries and two pools of eight effect sources, one plain and one made from a 3D
 * prefab. A music track creates its own AudioSource when activated, and Update steps every track
 * each frame to drive its fades and mutes. Static volume fields and a static event let one
 * SetVolume call reach every activated track and every pooled effect source. Effects play
 * round-robin through the pools, so each new sound takes the next source.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class AudioManager : MonoBehaviour
{
    private const String _musicName = "Music";
    private const String _sfxName = "SFX";

    private const Int32 _musicSourcesCount = 2;
    private const Int32 _sfxSourcesCount = 8;
    private const Int32 _voiceSourcesCount = 4;

    public static AudioManager instance;

    #region Volume
    /// <summary>
    /// Master, music and effect levels as 0–1 factors. They are static, so all instances share
    /// them, and they stay 0 until SetVolume sets them.
    /// </summary>
    private static Single _masterVolume;
    private static Single _musicVolume;
    private static Single _sfxVolume;

    public static Single MasterVolume
    {
        get { return _masterVolume; }
    }
    public static Single MusicVolume
    {
        get { return _musicVolume; }
    }
    public static Single SFXVolume
    {
        get { return _sfxVolume; }
    }
    #endregion

    public Int32 CurrentMusicSID
    {
        get { return _mflip; }
    }

    #region Helper_Class
    /// <summary>
    /// Wraps one music clip and an AudioSource that is created only when needed. The output volume
    /// is the shared music level × the shared master mute factor × the track's own mute factor, and
    /// during fades also × the fade curve at _t. For example, 0.4 × 1 × 1 × curve(0.5).
    /// </summary>
    [Serializable]
    private class MusicTrack
    {
        /// <summary>
        /// Shared by every track and set once in Awake through InitStatic. It is evaluated at _t
        /// and _muteT, which stay within 0..1.
        /// </summary>
        private static AnimationCurve _fadeCurve;
        /// <summary>
        /// Holds the already combined master × music level from AudioManager.SetVolume. It starts
        /// at 1, so tracks play at full level before any volume is set.
        /// </summary>
        private static Single _musicVolume = 1f;
        /// <summary>
        /// Either 1 or 0, set by MuteAllMusic and UnmuteAllMusic. It applies to all tracks on top
        /// of each track's own mute factor.
        /// </summary>
        private static Single _masterMuteVolume = 1f;
        /// <summary>
        /// Static multicast delegate that activated tracks join. SetMusicVolume and
        /// SetMasterMuteVolume raise it so each track recomputes its volume.
        /// </summary>
        private static System.Action MusicVolumeUpdated_Event;

        public MUSIC Id;
        public AudioClip Clip;
        public Boolean IsAreaMusic = false;

        private AudioSource _source;

        /// <summary>
        /// Fade progress, where 0 is silent and 1 is full. Each frame it moves by Time.deltaTime /
        /// _fadeTime.
        /// </summary>
        private Single _t;
        /// <summary>
        /// Mute progress on the same 0–1 scale as _t but kept separately, so a track can be muted
        /// and fading at the same time.
        /// </summary>
        private Single _muteT = 1f;

        private Single _fadeTime;
        private Single _muteTime;

        private Boolean _isActive;
        private Boolean _isFadeIn;
        private Boolean _isFadeOut;
        private Boolean _isMuteIn;
        private Boolean _isMuteOut;
        /// <summary>
        /// Set by a faded Stop so that OnFadeOut stops the source when _t reaches 0, instead of
        /// leaving it playing at zero volume.
        /// </summary>
        private Boolean _isStopping;

        private Single _muteVolume = 1f;

        public Boolean IsActive { get { return _isActive; } }
        public AudioSource Source { get { return _source; } }

        public static void InitStatic(AnimationCurve fadeCurve)
        {
            _fadeCurve = fadeCurve;
        }

        /// <summary>
        /// Creates the child GameObject and AudioSource only when _source is null, which means on
        /// first activation or after Deactivate. Later calls only mark the track active. Deactivate
        /// undoes the subscriptions made here.
        /// </summary>
        public void Activate(Transform parent)
        {
            // If hasn't yet been activated
            if (_source == null)
            {
                GameObject go = new GameObject(_musicName);
                go.transform.parent = parent;
                _source = go.AddComponent<AudioSource>();
                _source.playOnAwake = false;
                _source.clip = Clip;
                _source.volume = _musicVolume * _masterMuteVolume * _muteVolume;
                _source.loop = true;

                // Joins the shared event so that volume changes made while the track is idle still
                // reach this source.
                MusicVolumeUpdated_Event += OnUpdateVolume;

                // Area tracks also follow MusicManager's volume for their id, which OnUpdateVolume
                // applies.
                if (IsAreaMusic) MusicManager.AddAreaListener(OnUpdateVolume);
            }

            _isActive = true;
        }

        public void Deactivate()
        {
            // The cast to object compares the raw reference and bypasses Unity's overloaded null
            // check. The unsubscribe steps below therefore still run when the GameObject was
            // already destroyed, for example during scene teardown. The inner check uses Unity's
            // null so that Destroy is not called on an object that is already destroyed.
            if ((object)_source != null)
            {
                // Unload clip
                Resources.UnloadAsset(Clip);

                if (_source != null) GameObject.Destroy(_source.gameObject);
                _source = null;
                MusicVolumeUpdated_Event -= OnUpdateVolume;

                if (IsAreaMusic) MusicManager.RemoveAreaListener(OnUpdateVolume);
            }

            _isActive = false;
        }

        /// <summary>
        /// Starts the source if it is not playing. With fadeTime 0 it jumps straight to full
        /// volume; otherwise it arms a fade-in that Update advances. Activate must be called first,
        /// because _source is used directly.
        /// </summary>
        public void Play(Single fadeTime)
        {
            if (!_source.isPlaying)
            {
                _source.Play();
            }

            if (fadeTime == 0)
            {
                _t = 1;
                _fadeTime = 0;
                _isFadeIn = false;
                _isFadeOut = false;
                _isStopping = false;

                _source.volume = (_musicVolume * _masterMuteVolume * _muteVolume);
            }
            else
            {
                // A fade-in already in progress keeps its own duration, and the new fadeTime is
                // ignored.
                if (_isFadeIn) return;

                // Rescales progress when the fade length changes. For example, _t 0.5 from a 4 s
                // fade becomes 0.25 when the new fade is 2 s.
                if (_fadeTime != 0 && _t != 0)
                {
                    _t = _t * (fadeTime / _fadeTime);
                }

                _fadeTime = fadeTime;

                // Sets the starting volume right away, so the first frame before OnFadeIn runs
                // plays at the curve's current level.
                _source.volume = (_musicVolume * _masterMuteVolume * _muteVolume) * _fadeCurve.Evaluate(_t);

                _isFadeIn = true;
                _isFadeOut = false;
            }
        }

        /// <summary>
        /// With fadeTime 0 it silences and stops the source at once. Otherwise it arms a fade-out
        /// that ends in Stop through _isStopping. A later faded Play clears _isFadeOut, so the
        /// pending stop is not reached.
        /// </summary>
        public void Stop(Single fadeTime)
        {
            if (fadeTime == 0)
            {
                _t = 0;
                _fadeTime = 0;

                _source.volume = 0;
                _source.Stop();
            }
            else
            {
                if (_isFadeOut) return;

                if (_fadeTime != 0 && _t != 1)
                {
                    _t = _t * (fadeTime / _fadeTime);
                }

                _fadeTime = fadeTime;

                _isFadeIn = false;
                _isFadeOut = true;
                _isStopping = true;
            }
        }

        /// <summary>
        /// Works like Play/Stop but on the separate mute factor: 0 restores it at once, otherwise
        /// _muteT climbs to 1 in Update. Muting never stops the source.
        /// </summary>
        public void Unmute(Single muteTime)
        {
            if (muteTime == 0)
            {
                _muteT = 1;
                _muteTime = 0;

                _muteVolume = 1;

                _source.volume = (_musicVolume * _masterMuteVolume * _muteVolume);
            }
            else
            {
                if (_isMuteIn) return;

                if (_muteTime != 0 && _muteT != 0)
                {
                    _muteT = _muteT * (muteTime / _muteTime);
                }

                _muteTime = muteTime;

                _isMuteIn = true;
                _isMuteOut = false;
            }
        }

        public void Mute(Single muteTime)
        {
            if (muteTime == 0)
            {
                _muteT = 0;
                _muteTime = 0;

                _muteVolume = 0;

                _source.volume = (_musicVolume * _masterMuteVolume * _muteVolume);
            }
            else
            {
                if (_isMuteOut) return;

                if (_muteTime != 0 && _muteT != 1)
                {
                    _muteT = _muteT * (muteTime / _muteTime);
                }

                _muteTime = muteTime;

                _isMuteIn = false;
                _isMuteOut = true;
            }
        }

        /// <summary>
        /// Acts only on active tracks that are currently sounding.
        /// </summary>
        public void Pause()
        {
            if (_isActive && _source.isPlaying)
            {
                _source.Pause();
            }
        }

        public void Unpause()
        {
            // The time != 0 check resumes only a track whose playback position is past the start.
            // A track sitting at position 0 is left alone.
            if (_isActive && !_source.isPlaying && _source.time != 0)
            {
                _source.UnPause();
            }
        }

        /// <summary>
        /// AudioManager.Update calls this each frame, because MusicTrack is not a component and
        /// gets no Unity callbacks. Fade and mute advance independently in the same frame.
        /// </summary>
        public void Update()
        {
            if (_isActive)
            {
                if (_isFadeIn)
                {
                    OnFadeIn();
                }
                else if (_isFadeOut)
                {
                    OnFadeOut();
                }

                if (_isMuteIn)
                {
                    OnMuteIn();
                }
                else if (_isMuteOut)
                {
                    OnMuteOut();
                }
            }
        }

        private void OnMuteIn()
        {
            // Example: a 2 s muteTime at 50 fps adds 0.01 per frame, so the unmute takes about 100
            // frames. The clamp then holds _muteT at 1 and ends the unmute.
            _muteT += Time.deltaTime / _muteTime;

            if (_muteT >= 1)
            {
                _muteT = 1;
                _isMuteIn = false;
            }

            _muteVolume = _fadeCurve.Evaluate(_muteT);
            _source.volume = (_musicVolume * _masterMuteVolume * _muteVolume);
        }

        private void OnMuteOut()
        {
            _muteT -= Time.deltaTime / _muteTime;

            if (_muteT <= 0)
            {
                _muteT = 0;
                _isMuteOut = false;
            }

            _muteVolume = _fadeCurve.Evaluate(_muteT);
            _source.volume = (_musicVolume * _masterMuteVolume * _muteVolume);
        }

        private void OnFadeIn()
        {
            _t += Time.deltaTime / _fadeTime;

            if (_t >= 1)
            {
                _t = 1;
                _isFadeIn = false;
            }

            // During fades the MusicManager factor of area tracks is not included. OnUpdateVolume
            // applies it only when no fade is running.
            _source.volume = (_musicVolume * _masterMuteVolume * _muteVolume) * _fadeCurve.Evaluate(_t);
        }

        private void OnFadeOut()
        {
            _t -= Time.deltaTime / _fadeTime;

            if (_t <= 0)
            {
                _t = 0;
                _isFadeOut = false;

                if (_isStopping)
                {
                    _source.Stop();
                }
                _isStopping = false;
            }

            _source.volume = (_musicVolume * _masterMuteVolume * _muteVolume) * _fadeCurve.Evaluate(_t);
        }

        private void OnUpdateVolume()
        {
            // If not fading in/out - change volume source (otherwise it will be managed by fade in/out process)
            if (!_isFadeIn && !_isFadeOut)
            {
                if (IsAreaMusic)
                {
                    // Area tracks also multiply in MusicManager's level for their Id.
                    _source.volume = (_musicVolume * _masterMuteVolume * _muteVolume * MusicManager.GetVolume(Id));
                    return;
                }
                _source.volume = (_musicVolume * _masterMuteVolume * _muteVolume);
            }
        }

        /// <summary>
        /// Updates the shared factor, then notifies every activated track through the event.
        /// </summary>
        public static void SetMasterMuteVolume(Single volume)
        {
            _masterMuteVolume = volume;
            if (MusicVolumeUpdated_Event != null) MusicVolumeUpdated_Event();
        }

        /// <summary>
        /// Receives master × music, not the raw music setting.
        /// </summary>
        public static void SetMusicVolume(Single volume)
        {
            _musicVolume = volume;
            if (MusicVolumeUpdated_Event != null) MusicVolumeUpdated_Event();
        }
    }

    /// <summary>
    /// Pairs an SFX enum id with its clip. The id is the key in AudioManager's effect lookup.
    /// </summary>
    [Serializable]
    public class SFXTrack
    {
        public SFX Id;
        public AudioClip Clip;
    }

    /// <summary>
    /// Wraps an instance of the 3D effect prefab, which must carry an AudioSource.
    /// </summary>
    private class AudioSource3D
    {
        private Transform _transform;

        private AudioSource _audioSource;
        private Single _volume_Def;

        public Boolean IsPlaying { get { return _audioSource.isPlaying; } }

        public AudioSource3D(Transform t)
        {
            this._transform = t;
            this._audioSource = t.GetComponent<AudioSource>();
            // Captures the prefab's own volume once, so SetVolume scales from it instead of
            // compounding. For example, prefab volume 0.5 with master 0.8 and SFX 1 gives 0.4.
            this._volume_Def = this._audioSource.volume;
        }

        public void Activate(Vector3 pos, AudioClip clip)
        {
            // Moves the pooled object to the sound's position before playing, so spatial playback
            // comes from that point.
            this._transform.position = pos;
            this._audioSource.clip = clip;
            this._audioSource.Play();
        }

        public void Pause()
        {
            _audioSource.Pause();
        }

        public void UnPause()
        {
            _audioSource.UnPause();
        }

        public void SetPitch(Single pitch)
        {
            _audioSource.pitch = pitch;
        }

        public void SetPanStereo(Single pan)
        {
            _audioSource.panStereo = pan;
        }

        public void SetVolume(Single vol)
        {
            _audioSource.volume = _volume_Def * vol;
        }
    }
    #endregion

    #region Upper_Declaration
    /// <summary>
    /// InitStatic has to run before any track fades, because fades evaluate the shared curve.
    /// RhythmHandler and AudioListener are read with GetComponent, so both must be on this
    /// GameObject.
    /// </summary>
    private void Awake()
    {
        instance = this;
        MusicTrack.InitStatic(_fadeCurve);
        _transform = transform;
        _rhythmHandler = GetComponent<RhythmHandler>();
        Init();
    }

    /// <summary>
    /// Advances every track's fade and mute. Inactive tracks return at once inside
    /// MusicTrack.Update.
    /// </summary>
    private void Update()
    {
        for (Int32 i = 0; i < _musicTracks.Length; i++)
        {
            _musicTracks[i].Update();
        }
    }

    /// <summary>
    /// Deactivating unsubscribes each track from the static event and from MusicManager; otherwise
    /// those subscriptions would outlive this component and call into destroyed sources. It also
    /// unloads each track's clip.
    /// </summary>
    private void OnDestroy()
    {
        for (Int32 i = 0; i < _musicTracks.Length; i++)
        {
            _musicTracks[i].Deactivate();
        }
    }

    /// <summary>
    /// Maps each enum value, cast to int, to its array index. Dictionary.Add throws if two entries
    /// share an Id.
    /// </summary>
    public void Init()
    {
        // Init dictionaries
        _musicTrackIds = new Dictionary<Int32, Int32>();
        for (Int32 i = 0; i < _musicTracks.Length; i++)
        {
            _musicTrackIds.Add((Int32)_musicTracks[i].Id, i);
        }

        _sfxTrackIds = new Dictionary<Int32, Int32>();
        for (Int32 i = 0; i < _sfxTracks.Length; i++)
        {
            _sfxTrackIds.Add((Int32)_sfxTracks[i].Id, i);
        }

        // Init AudioSources
        GameObject go;

        Int32 sources_i = 0;
        // Eight plain sources for 2D effects, each starting at master × SFX volume.
        _sfxSources = new AudioSource[_sfxSourcesCount];
        _wasSfxPlaying = new Boolean[_sfxSourcesCount];
        for (; sources_i < _sfxSourcesCount; sources_i++)
        {
            go = new GameObject(_sfxName);
            go.transform.parent = _transform;
            _sfxSources[sources_i] = go.AddComponent<AudioSource>();
            _sfxSources[sources_i].volume = _masterVolume * _sfxVolume;
            _sfxSources[sources_i].playOnAwake = false;

            _wasSfxPlaying[sources_i] = false;
        }

        sources_i = 0;
        // Eight more sources made from the prefab for positioned effects, with their own pause
        // flags.
        _sfx3DSources = new AudioSource3D[_sfxSourcesCount];
        _wasSfx3DPlaying = new Boolean[_sfxSourcesCount];
        for(; sources_i < _sfxSourcesCount; sources_i++)
        {
            go = GameObject.Instantiate(_sfx3D_Prefab, _transform);

            _sfx3DSources[sources_i] = new AudioSource3D(go.transform);
            _sfx3DSources[sources_i].SetVolume(_masterVolume * _sfxVolume);
            _wasSfx3DPlaying[sources_i] = false;
        }
        // The listener on this GameObject starts disabled, and SetAudioListener switches it.
        _audioListener = GetComponent<AudioListener>();
        _audioListener.enabled = false;

        go = null;
    }

    public void SetAudioListener(Boolean state)
    {
        _audioListener.enabled = state;
    }

    /// <summary>
    /// The static BPM has to be set before Init, because Init derives the beat length from it.
    /// </summary>
    public void SetBPM(Single bpm)
    {
        RhythmHandler.SetBPM(bpm);
        _rhythmHandler.Init();
    }

    /// <summary>
    /// volume is a 0–100 setting, so 80 becomes 0.8. A master change reapplies both the music level
    /// (master × music) and the effect levels. Each category change recomputes only its own
    /// sources.
    /// </summary>
    public void SetVolume(AudioSettingsManager.VolumeTypes type, Int32 volume)
    {
        switch (type)
        {
            case AudioSettingsManager.VolumeTypes.MASTER:
                _masterVolume = volume * 0.01f;
                MusicTrack.SetMusicVolume(_masterVolume * _musicVolume);
                for (Int32 i = 0; i < _sfxSources.Length; i++)
                {
                    _sfxSources[i].volume = _masterVolume * _sfxVolume;
                }
                for (Int32 i = 0; i < _sfx3DSources.Length; i++)
                {
                    _sfx3DSources[i].SetVolume(_masterVolume * _sfxVolume);
                }
                break;
            case AudioSettingsManager.VolumeTypes.MUSIC:
                _musicVolume = volume * 0.01f;
                MusicTrack.SetMusicVolume(_masterVolume * _musicVolume);
                break;
            case AudioSettingsManager.VolumeTypes.SFX:
                _sfxVolume = volume * 0.01f;
                for (Int32 i = 0; i < _sfxSources.Length; i++)
                {
                    _sfxSources[i].volume = _masterVolume * _sfxVolume;
                }
                for (Int32 i = 0; i < _sfx3DSources.Length; i++)
                {
                    _sfx3DSources[i].SetVolume(_masterVolume * _sfxVolume);
                }
                break;
        }
    }
    #endregion

    #region Music
    /// <summary>
    /// The music methods look up the id and log a warning instead of throwing when it is not in the
    /// list.
    /// </summary>
    public void ActivateMusic(MUSIC id)
    {
        if (_musicTrackIds.ContainsKey((Int32)id))
        {
            _musicTracks[_musicTrackIds[(Int32)id]].Activate(_transform);
        }
        else
        {
            UnityEngine.Debug.LogWarning("NO SUCH MUSIC IS HERE!");
        }
    }

    public void DeactivateMusic(MUSIC id)
    {
        if (_musicTrackIds.ContainsKey((Int32)id))
        {
            _musicTracks[_musicTrackIds[(Int32)id]].Deactivate();
        }
        else
        {
            UnityEngine.Debug.LogWarning("NO SUCH MUSIC IS HERE!");
        }
    }

    public void PlayMusic(MUSIC id, Single fadeTime = 0f)
    {
        if (_musicTrackIds.ContainsKey((Int32)id))
        {
            _musicTracks[_musicTrackIds[(Int32)id]].Play(fadeTime);
        }
        else
        {
            UnityEngine.Debug.LogWarning("NO SUCH MUSIC IS HERE!");
        }
    }

    public void StopMusic(MUSIC id, Single fadeTime = 0f)
    {
        if (_musicTrackIds.ContainsKey((Int32)id))
        {
            _musicTracks[_musicTrackIds[(Int32)id]].Stop(fadeTime);
        }
        else
        {
            UnityEngine.Debug.LogWarning("NO SUCH MUSIC IS HERE!");
        }
    }

    public void MuteMusic(MUSIC id, Single fadeTime = 0f)
    {
        if (_musicTrackIds.ContainsKey((Int32)id))
        {
            _musicTracks[_musicTrackIds[(Int32)id]].Mute(fadeTime);
        }
        else
        {
            UnityEngine.Debug.LogWarning("NO SUCH MUSIC IS HERE!");
        }
    }

    public void UnmuteMusic(MUSIC id, Single fadeTime = 0f)
    {
        if (_musicTrackIds.ContainsKey((Int32)id))
        {
            _musicTracks[_musicTrackIds[(Int32)id]].Unmute(fadeTime);
        }
        else
        {
            UnityEngine.Debug.LogWarning("NO SUCH MUSIC IS HERE!");
        }
    }

    /// <summary>
    /// Pauses every active, playing track. UnpauseMusic resumes those paused past the start.
    /// </summary>
    public void PauseMusic()
    {
        for (Int32 i = 0; i < _musicTracks.Length; i++)
        {
            _musicTracks[i].Pause();
        }
    }

    public void UnpauseMusic()
    {
        for (Int32 i = 0; i < _musicTracks.Length; i++)
        {
            _musicTracks[i].Unpause();
        }
    }

    /// <summary>
    /// Unknown ids are ignored here without a warning.
    /// </summary>
    public void PauseMusic(MUSIC id)
    {
        if (_musicTrackIds.ContainsKey((Int32)id))
        {
            _musicTracks[_musicTrackIds[(Int32)id]].Pause();
        }
    }

    public void UnpauseMusic(MUSIC id)
    {
        if (_musicTrackIds.ContainsKey((Int32)id))
        {
            _musicTracks[_musicTrackIds[(Int32)id]].Unpause();
        }
    }

    /// <summary>
    /// Sets the shared mute factor to 0 for every track. Each track's own Mute state is kept and
    /// takes effect again after UnmuteAllMusic.
    /// </summary>
    public void MuteAllMusic()
    {
        MusicTrack.SetMasterMuteVolume(0f);
    }

    public void UnmuteAllMusic()
    {
        MusicTrack.SetMasterMuteVolume(1f);
    }
    #endregion

    #region SFX
    /// <summary>
    /// Uses the next source in the 2D pool. A pitch of 0 or less plays at normal pitch 1. The
    /// dictionary lookup throws KeyNotFoundException for an id missing from the effect list.
    /// </summary>
    public void PlaySFX(SFX s, Single pitch = 0, Single pan = 0)
    {
        _sfxSources[_sid].clip = _sfxTracks[_sfxTrackIds[(Int32)s]].Clip;
        if (pitch > 0)
        {
            _sfxSources[_sid].pitch = pitch;
        }
        else
        {
            _sfxSources[_sid].pitch = 1;
        }

        _sfxSources[_sid].panStereo = pan;
        _sfxSources[_sid].Play();
        // Round-robin: with 8 sources, the ninth call reuses source 0 and cuts it off if it is
        // still playing.
        _sid = ((_sid + 1) % _sfxSourcesCount);
    }

    /// <summary>
    /// Uses the same pooling for positioned sounds, through the 3D pool and its own index.
    /// </summary>
    public void PlaySFX(SFX s, Vector3 pos, Single pitch = 0, Single pan = 0)
    {
        if (pitch > 0)
        {
            _sfx3DSources[_s3Did].SetPitch(pitch);
        }
        else
        {
            _sfx3DSources[_s3Did].SetPitch(1);
        }

        _sfx3DSources[_s3Did].SetPanStereo(pan);
        _sfx3DSources[_s3Did].Activate(pos, _sfxTracks[_sfxTrackIds[(Int32)s]].Clip);
        _s3Did = ((_s3Did + 1) % _sfxSourcesCount);
    }

    /// <summary>
    /// Records which sources were sounding, so UnpauseSFX resumes only those and not sources that
    /// had already finished.
    /// </summary>
    public void PauseSFX()
    {
        for (Int32 i = 0; i < _sfxSources.Length; i++)
        {
            if (_sfxSources[i].isPlaying)
            {
                _wasSfxPlaying[i] = true;
                _sfxSources[i].Pause();
            }
        }

        for (Int32 i = 0; i < _sfx3DSources.Length; i++)
        {
            if(_sfx3DSources[i].IsPlaying)
            {
                _wasSfx3DPlaying[i] = true;
                _sfx3DSources[i].Pause();
            }
        }
    }

    public void UnpauseSFX()
    {
        for (Int32 i = 0; i < _sfxSources.Length; i++)
        {
            if(_wasSfxPlaying[i])
            {
                // The flag is cleared before resuming, so a second UnpauseSFX call does nothing.
                _wasSfxPlaying[i] = false;
                _sfxSources[i].UnPause();
            }
        }

        for (Int32 i = 0; i < _sfx3DSources.Length; i++)
        {
            if (_wasSfx3DPlaying[i])
            {
                _wasSfx3DPlaying[i] = false;
                _sfx3DSources[i].UnPause();
            }
        }
    }
    #endregion

    #region Other
    [UnityEngine.Header("Music")]

    [UnityEngine.SerializeField]
    private MusicTrack[] _musicTracks;

    [UnityEngine.Header("SFX")]

    [UnityEngine.SerializeField]
    private SFXTrack[] _sfxTracks;

    [UnityEngine.Header("Other")]

    [UnityEngine.SerializeField]
    private GameObject _sfx3D_Prefab;

    [UnityEngine.SerializeField]
    private AnimationCurve _fadeCurve;

    /// <summary>
    /// Next pool slots used by PlaySFX. Each index wraps at _sfxSourcesCount.
    /// </summary>
    private Int32 _sid;
    private Int32 _s3Did;
    private Int32 _mflip;
    private Int32 _vid;
    private RhythmHandler _rhythmHandler;
    private AudioListener _audioListener;

    // Music

    // Array of audio sources to play music
    private AudioSource[] _musicSources;

    // SFX/Voice

    // Array of audio sources to play sfx
    private AudioSource[] _sfxSources;

    // Array of audio sources to play voices
    private AudioSource[] _voiceSources;

    // Array of 3D sources (to give a 3D sense)
    private AudioSource3D[] _sfx3DSources;

    // I need this bool's to pause sfx and autoresume later need this
    private Boolean[] _wasSfxPlaying;
    private Boolean[] _wasSfx3DPlaying;

    // Var to store corutine for voices
    private Coroutine _voiceCtine;
    private Single _curVoiceTime;
    private Int32 _curVoiceId;

    private Int32 _curMusicId;

    // Dictionaries
    private Dictionary<Int32, Int32> _musicTrackIds;
    /// <summary>
    /// Maps each SFX enum value to its index in _sfxTracks; built in Init.
    /// </summary>
    private Dictionary<Int32, Int32> _sfxTrackIds;

    private Transform _transform;
    #endregion
}
