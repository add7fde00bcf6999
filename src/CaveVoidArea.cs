/*
 * Area that, at init, shows either the untaken postcard or the opened postcard box, depending on
 * whether saved data marks the postcard as received. Using the postcard reports it to the game
 * handler and switches to the opened layout. Entering the area turns the void effect on.
 */
using UnityEngine;

public class CaveVoidArea : AreaManager
{
    #region Variables
    [Header("Cave Void")]
    [SerializeField] private PostcardItem _postcard;
    [SerializeField] GameObject _postcard_GO;
    [SerializeField] GameObject _postcardBox_Opened;
    #endregion



    #region Init
    public override void Init(        
        GameHandler gameHandler,
        System.Action<int> onStartDialog,
        System.Action<DialogLine, float, float, bool> onStartTalk,
        System.Action<int, bool> onEndTalk,
        System.Action<int, GameEventTypes, bool> onStartReact, 
        System.Action<int, bool> onEndReact)
    {
        base.Init(gameHandler, onStartDialog, onStartTalk, onEndTalk, onStartReact, onEndReact);

        // The use callback is only registered while the postcard is still shown; a received
        // postcard gets no callback and stays hidden.
        if (DataManager.CheckIfPostcardReceived_Current(_postcard.PostcardId))
        {
            _postcard_GO.SetActive(false);

            _postcardBox_Opened.SetActive(true);
        }
        else
        {
            _postcard.SetUseCallback(OnPostcardUse);      
            
            _postcard_GO.SetActive(true);

            _postcardBox_Opened.SetActive(false);            
        }        
    }
    #endregion    



    #region Public Methods
    public override void OnPlayerEnter()
    {
        base.OnPlayerEnter();

        _gameHandler.ShowVoid(true);
    }

    public override void OnPlayerLeave()
    {
        base.OnPlayerLeave();
    }
    #endregion



    #region Private Methods
    // Callbacks
    private void OnPostcardUse(int id)
    {
        // remove postcard
        _gameHandler.OnPostcardReceived(id);

        // Leaves the objects in the same state the received branch of Init sets, so the area looks
        // the same after a reload.
        _postcard_GO.SetActive(false);

        _postcardBox_Opened.SetActive(true);
    }
    #endregion
}
