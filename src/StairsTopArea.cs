/*
 * Stairs top area. Init gives the fog trigger the player and makes the fog transparent only if the
 * GARDEN area is already loaded. Entering shows the clouds, calls ShowElevator(3), turns off the
 * wind and shows the title. It unmutes the stairs music when the player arrives from GARDEN.
 */
using UnityEngine;

public class StairsTopArea : AreaManager
{
    [Header("Area Stairs Top")]
    [SerializeField] private TriggerFog _fogTrigger;

    public override void Init(GameHandler gameHandler,
                              System.Action<int> onStartDialog,
                              System.Action<DialogLine, float, float, bool> onStartTalk,
                              System.Action<int, bool> onEndTalk,
                              System.Action<int, GameEventTypes, bool> onStartReact,
                              System.Action<int, bool> onEndReact)
    {
        base.Init(gameHandler, onStartDialog, onStartTalk, onEndTalk, onStartReact, onEndReact);

        // Load state is sampled once here; this class does not check it again.
        bool isGardenLoaded = gameHandler.CheckIfAreaLoaded((int)AreaManager.Areas.GARDEN);

        _fogTrigger.SetPlayer(_gameHandler.Player);

        if (!isGardenLoaded)
        {
            _fogTrigger.SetTransparent(false);
        }

        else if (isGardenLoaded)
        {
            _fogTrigger.SetTransparent(true);
        }
    }

    public override void OnPlayerEnter()
    {
        base.OnPlayerEnter();

        _gameHandler.ShowClouds(true);
        _gameHandler.ShowElevator(3);
        _gameHandler.EnvironmentManager.DeactivateWind();
        _gameHandler.GUIHandler.LocationTitlePanel.ShowTitle(AreaTitle);

        if (DataManager.LastVisitedAreaId == (int)AreaManager.Areas.GARDEN)
        {
            AudioManager.instance.UnmuteMusic(MUSIC.A_STAIRS_AREA, 3);
 
        }
    }
}
