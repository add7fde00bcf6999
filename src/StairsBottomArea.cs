/*
 * On entry, shows the area title and unmutes the stairs music only when the last visited area was
 * CAVE_WARES.
 */
using UnityEngine;

public class StairsBottomArea : AreaManager
{
    public override void OnPlayerEnter()
    {
        base.OnPlayerEnter();

        _gameHandler.GUIHandler.LocationTitlePanel.ShowTitle(AreaTitle);

        if (DataManager.LastVisitedAreaId == (int)AreaManager.Areas.CAVE_WARES)
        {
            AudioManager.instance.UnmuteMusic(MUSIC.A_STAIRS_AREA, 3);

        }
    }

}
