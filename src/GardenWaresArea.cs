/*
 * Entering shows the elevators, fog and clouds, turns off the wind, and mutes the vents music when
 * the player arrives from VENTS_2. Leaving through an elevator hides the fog and clouds again; no
 * other exit path is handled here.
 */
using UnityEngine;

public class GardenWaresArea : AreaManager
{
    #region Public Methods
    public override void OnPlayerEnter()
    {
        base.OnPlayerEnter();

        _gameHandler.ShowElevators();

        _gameHandler.ShowFog(true);
        _gameHandler.ShowClouds(true);

        _gameHandler.EnvironmentManager.DeactivateWind();

        if (DataManager.LastVisitedAreaId == (int)AreaManager.Areas.VENTS_2)
        {
            AudioManager.instance.MuteMusic(MUSIC.A_VENTS_AREA, 3f);
        }
    }

    public override void OnPlayerLeaveThroughElevator()
    {
        base.OnPlayerLeaveThroughElevator();

        _gameHandler.ShowFog(false);
        _gameHandler.ShowClouds(false);
    }
    #endregion
}
