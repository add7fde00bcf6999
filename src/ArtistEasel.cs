/*
 * Swaps an easel between showing a blank canvas and a finished painting, and moves its object
 * between a configurable layer and layer 0. Start subscribes three handlers to global game events,
 * and OnDestroy removes the same three. Only the painting-completed handler acts: it passes the
 * event flag straight to ShowPainting. Other objects can call ShowPainting and SetLayerInUse
 * directly.
 */
using UnityEngine;

public class ArtistEasel : MonoBehaviour
{
    [SerializeField] Renderer _painting_R;
    [SerializeField] Renderer _canvas_R;

    private GameObject _gameObject;

    /// <summary>
    /// Layer that SetLayerInUse(true) assigns; SetLayerInUse(false) puts the object back on layer
    /// 0.
    /// </summary>
    [SerializeField] int _layer_InUse = 2;



    #region Constructor
    private void OnDestroy()
    {
        GameEventsManager.RemoveGameEventListener(GameEventTypes.QUEST_COMPLETED_PAINTING, OnPaintingCompleted);
        GameEventsManager.RemoveGameEventListener(GameEventTypes.PAINTING_START, OnPaintingStart);
        GameEventsManager.RemoveGameEventListener(GameEventTypes.PAINTING_RESET, OnPaintingReset);
    }


    private void Awake()
    {
        // Cached here, so SetLayerInUse needs Awake to have run first or it hits a null reference.
        _gameObject = gameObject;
    }


    private void Start()
    {
        Init();
    }

    public void Init()
    {
        GameEventsManager.AddGameEventListener(GameEventTypes.PAINTING_START, OnPaintingStart);
        GameEventsManager.AddGameEventListener(GameEventTypes.PAINTING_RESET, OnPaintingReset);
        GameEventsManager.AddGameEventListener(GameEventTypes.QUEST_COMPLETED_PAINTING, OnPaintingCompleted);
    }
    #endregion



    #region Callbacks
    private void OnPaintingStart(bool state)
    {
    }

    private void OnPaintingReset(bool state)
    {
    }

    private void OnPaintingCompleted(bool state)
    {
        ShowPainting(state);
    }
    #endregion



    public void ShowPainting(bool state)
    {
        // The two renderers are always toggled in opposite directions, so exactly one of canvas or
        // painting is visible.
        if (state)
        {
            _canvas_R.enabled = false;
            _painting_R.enabled = true;
        }
        else
        {
            _canvas_R.enabled = true;
            _painting_R.enabled = false;
        }
    }

    public void SetLayerInUse(bool state)
    {
        if (state)
        {
            _gameObject.layer = _layer_InUse;
        }
        else
        {
            _gameObject.layer = 0;
        }
    }
}
