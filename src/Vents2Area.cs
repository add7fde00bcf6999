/*
 * Adds a spinning fan with a looping sound to an AreaManager area. Entering starts the fan audio,
 * fades its volume up, hides fog and clouds, and shows the area title. Leaving stops the audio and
 * starts a fade down. OnUpdate turns the fan and advances whichever fade flag is set, and pausing
 * or unpausing the game pauses or resumes the fan audio.
 */
using UnityEngine;

public class Vents2Area : AreaManager
{
    #region VARIABLES

    // Variables - Constant
    private const float     _fan_VolumeChangeTime = .5f;

    // Variables - SerializeField
    [Header("Vents_2")]
    [SerializeField] private Transform      _fan_T              = default;
    [SerializeField] private AudioSource    _fan_Audio          = default;

    // Variables - Private
    private bool            _isUppingFanVolume;
    private bool            _isDowningFanVolume;
    /// <summary>
    /// Both fades share this 0 to 1 progress value, so a fade reverses from the current level:
    /// leaving at 0.4 reaches 0 after 0.2 s rather than 0.5 s.
    /// </summary>
    private float           _volT;

    // Settings - SerializeField
    [SerializeField] private float          _fan_RotateSpeed    = 90f;

    #endregion

    #region INITIALIZATION
    public override void Init(GameHandler gameHandler, System.Action<int> onStartDialog, System.Action<DialogLine, float, float, bool> onStartTalk, System.Action<int, bool> onEndTalk, System.Action<int, GameEventTypes, bool> onStartReact, System.Action<int, bool> onEndReact)
    {
        base.Init(gameHandler, onStartDialog, onStartTalk, onEndTalk, onStartReact, onEndReact);
        _isInitialized = true;
    }
    public override void OnPlayerEnter()
    {
        base.OnPlayerEnter();

        _fan_Audio.Play();
        SetFanVolumeUp();

        _gameHandler.ShowFog(false);
        _gameHandler.ShowClouds(false);

        _gameHandler.GUIHandler.LocationTitlePanel.ShowTitle(AreaTitle);

        // The vents music is unmuted only when the player arrives from the tiny vents place.
        if (DataManager.LastVisitedAreaId == LocationID.VENTS_TINY_PLACE)
        {
            AudioManager.instance.UnmuteMusic(MUSIC.A_VENTS_AREA, 3f);
        }
    }
    public override void OnPlayerLeave()
    {
        base.OnPlayerLeave();

        _fan_Audio.Stop();
        SetFanVolumeDown();
    }
    #endregion

    #region MAIN_METHODS
    protected override void OnUpdate()
    {
        base.OnUpdate();

        RotateFan();

        if (_isUppingFanVolume)
        {
            OnFanVolumeUp();
        }
        if (_isDowningFanVolume)
        {
            OnFanVolumeDown();
        }
    }
    public override void OnGamePaused()
    {
        base.OnGamePaused();

        _fan_Audio.Pause();
    }
    public override void OnGameUnpaused()
    {
        base.OnGameUnpaused();

        _fan_Audio.UnPause();
    }
    private void RotateFan()
    {
        // Spins around the local up axis at _fan_RotateSpeed degrees per second, which is 90 by
        // default.
        _fan_T.Rotate(_fan_RotateSpeed * Time.deltaTime * Vector3.up);
    }
    private void OnFanVolumeUp()
    {
        // Clamps at 1 and clears its own flag so the fade stops. Lerp from 0 to 1 makes the volume
        // equal _volT.
        _volT += Time.deltaTime / _fan_VolumeChangeTime;
        if (_volT >= 1f)
        {
            _volT = 1f;
            _isUppingFanVolume = false;
        }

        _fan_Audio.volume = Mathf.Lerp(0f, 1f, _volT);
    }
    private void OnFanVolumeDown()
    {
        // Mirrors the fade up, clamping at 0. This leaves _volT at 0, so the next entry fades in
        // from silence.
        _volT -= Time.deltaTime / _fan_VolumeChangeTime;
        if (_volT <= 0f)
        {
            _volT = 0f;
            _isDowningFanVolume = false;
        }

        _fan_Audio.volume = Mathf.Lerp(0f, 1f, _volT);
    }
    /// <summary>
    /// Setting one fade flag clears the other, so only one fade runs at a time.
    /// </summary>
    private void SetFanVolumeUp()
    {
        _isUppingFanVolume = true;
        _isDowningFanVolume = false;
    }
    private void SetFanVolumeDown()
    {
        _isUppingFanVolume = false;
        _isDowningFanVolume = true;
    }
    #endregion
}
