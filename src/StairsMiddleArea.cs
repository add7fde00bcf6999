/*
 * Stairs middle area that animates a window light. On entry it shows its title, hides the clouds,
 * and unmutes the stairs music when the last visited area was ELEVATOR_ENTRANCE.
 */
using UnityEngine;

public class StairsMiddleArea : AreaManager
{
    [Header("Stairs Middle")]
    [SerializeField] private Transform _windowLight_T;
    [SerializeField] private AnimationCurve _windowLight_Curve;

    private WindowLight _windowLight;

    public override void Init(GameHandler gameHandler,
                              System.Action<int> onStartDialog,
                              System.Action<DialogLine, float, float, bool> onStartTalk,
                              System.Action<int, bool> onEndTalk,
                              System.Action<int, GameEventTypes, bool> onStartReact,
                              System.Action<int, bool> onEndReact)
    {
        base.Init(gameHandler, onStartDialog, onStartTalk, onEndTalk, onStartReact, onEndReact);
        // The WindowLight is created here, so Init must run before OnUpdate, which ticks it.
        _windowLight = new WindowLight(_windowLight_T, _windowLight_Curve);

        _isInitialized = true;
    }

    public override void OnPlayerEnter()
    {
        base.OnPlayerEnter();

        _gameHandler.GUIHandler.LocationTitlePanel.ShowTitle(AreaTitle);
        _gameHandler.ShowClouds(false);

        if (DataManager.LastVisitedAreaId == (int)AreaManager.Areas.ELEVATOR_ENTRANCE)
        {
            AudioManager.instance.UnmuteMusic(MUSIC.A_STAIRS_AREA, 3);
        }
    }

    protected override void OnUpdate()
    {
        base.OnUpdate();

        // Advances the window light's width animation by one frame.
        _windowLight.Update();
    }
}
