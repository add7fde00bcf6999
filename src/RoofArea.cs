/*
 * Runs the roof area. If DataManager already records postcard 98, Init hides the flying pigeons,
 * the luggage and the king pigeon. Otherwise using the king pigeon awards that postcard. Each wind
 * turbine gets a random start angle and speed, and OnUpdate applies these while the area is not
 * paused. Entering and leaving toggle the roof skybox and roof music, and pause state is forwarded
 * to every pigeon.
 */
using UnityEngine;

public class RoofArea : AreaManager
{
    private const int _pigeonPostcardId = 98;

    [Header("Roof")]
    [SerializeField] private Pigeon[] _pigeons;

    [SerializeField] private Pigeon[] _pigeonsToFly;
    [SerializeField] private GameObject[] _luggage;

    [SerializeField] private Pigeon _kingPigeon;

    [SerializeField] private Transform[] _windTurbines;
    [SerializeField] private float _windTurbine_Speed_Min;
    [SerializeField] private float _windTurbine_Speed_Max;

    private float[] _windTurbine_Speeds;

    public override void Init(GameHandler gameHandler,
                             System.Action<int> onStartDialog,
                             System.Action<DialogLine, float, float, bool> onStartTalk,
                             System.Action<int, bool> onEndTalk,
                             System.Action<int, GameEventTypes, bool> onStartReact,
                             System.Action<int, bool> onEndReact)
    {
        base.Init(gameHandler, onStartDialog, onStartTalk, onEndTalk, onStartReact, onEndReact);

        if (DataManager.CheckIfPostcardReceived_Current(_pigeonPostcardId))
        {
            // In this branch the king pigeon is deactivated without being initialized, so it never
            // gets a use callback.
            for (int i = 0; i < _pigeonsToFly.Length; i++)
            {
                _pigeonsToFly[i].SetActive(false);
            }
            for (int i = 0; i < _luggage.Length; i++)
            {
                _luggage[i].SetActive(false);
            }

            _kingPigeon.SetActive(false);
        }
        else
        {
            _kingPigeon.Init(OnPigeonUse);
        }

        _windTurbine_Speeds = new float[_windTurbines.Length];

        for (int i = 0; i < _windTurbines.Length; i++)
        {
            // A random start angle around local Z keeps the turbines out of step. The speed is in
            // degrees per second, since UpdateWindTurbines multiplies it by Time.deltaTime.
            _windTurbines[i].Rotate(Random.Range(0, 360f) * Vector3.forward);
            _windTurbine_Speeds[i] = Random.Range(_windTurbine_Speed_Min, _windTurbine_Speed_Max);
        }

        _isInitialized = true;
    }

    public override void OnPlayerEnter()
    {
        base.OnPlayerEnter();

        _gameHandler.GUIHandler.LocationTitlePanel.ShowTitle(AreaTitle);
        _gameHandler.ShowClouds(false);
        _gameHandler.ShowSkyboxRoof(true);
        AudioManager.instance.UnmuteMusic(MUSIC.ROOF_AREA, 5f);
    }

    public override void OnPlayerLeave()
    {
        base.OnPlayerLeave();

        _gameHandler.ShowSkyboxRoof(false);
        AudioManager.instance.MuteMusic(MUSIC.ROOF_AREA, 3f);
    }

    public override void OnGamePaused()
    {
        base.OnGamePaused();

        for (int i = 0; i < _pigeons.Length; i++)
        {
            _pigeons[i].SetPaused(true);
        }

        // The king pigeon is paused separately, even when Init deactivated it.
        _kingPigeon.SetPaused(true);
    }

    public override void OnGameUnpaused()
    {
        base.OnGameUnpaused();

        for (int i = 0; i < _pigeons.Length; i++)
        {
            _pigeons[i].SetPaused(false);
        }

        _kingPigeon.SetPaused(false);

    }

    protected override void OnUpdate()
    {
        base.OnUpdate();

        if (!_isPaused)
        {
            UpdateWindTurbines();
        }
    }

    private void UpdateWindTurbines()
    {
        for (int i = 0; i < _windTurbines.Length; i++)
        {
            // For example, a speed of 90 turns a turbine a quarter circle each second.
            _windTurbines[i].Rotate(_windTurbine_Speeds[i] * Time.deltaTime * Vector3.forward);
        }
    }

    /// <summary>
    /// The king pigeon's use callback; Pigeon.Use invokes it.
    /// </summary>
    private void OnPigeonUse()
    {
        _gameHandler.OnPostcardReceived(_pigeonPostcardId);
    }
}
