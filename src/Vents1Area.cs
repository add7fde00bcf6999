/*
 * Marks the area initialized after the base setup. When the player enters, it shows the area title
 * and unmutes the vents music, passing 3f to UnmuteMusic, but only if the last visited area was
 * the women's house.
 */
using UnityEngine;

public class Vents1Area : AreaManager
{
    #region INITIALIZATION
    public override void Init(GameHandler gameHandler, System.Action<int> onStartDialog, System.Action<DialogLine, float, float, bool> onStartTalk, System.Action<int, bool> onEndTalk, System.Action<int, GameEventTypes, bool> onStartReact, System.Action<int, bool> onEndReact)
    {
        base.Init(gameHandler, onStartDialog, onStartTalk, onEndTalk, onStartReact, onEndReact);
        _isInitialized = true;
    }
    public override void OnPlayerEnter()
    {
        base.OnPlayerEnter();

        _gameHandler.GUIHandler.LocationTitlePanel.ShowTitle(AreaTitle);

        if (DataManager.LastVisitedAreaId == LocationID.WOMENS_HOUSE)
        {
            AudioManager.instance.UnmuteMusic(MUSIC.A_VENTS_AREA, 3f);
        }
    }
    #endregion
}
