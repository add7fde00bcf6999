/*
 * Park area with leaves, swaying powerlines, two labyrinth characters and an artist easel. Init
 * builds the leaves and powerlines, and OnUpdate steps both every frame. On either load path, the
 * labyrinth characters are deactivated once their postcard has been received, and the easel shows
 * the painting once the painting quest is complete. Pause, unpause and pre-destroy notices are
 * forwarded to the painting chair.
 */
using System.Collections.Generic;
using UnityEngine;

public class Park2Area : AreaManager
{
    #region Variables
    [Header("Park 2")]
    [SerializeField] int _labyrinther_1_Id;
    [SerializeField] int _labyrinther_2_Id;
    /// <summary>
    /// Postcard id checked with DataManager; once it is received, both labyrinth characters are
    /// deactivated.
    /// </summary>
    [SerializeField] int _labyrinther_Postcard_Id;
    [SerializeField] ArtistEasel _artistEasel;
    [SerializeField] PaintingChair _paintingChair;

    [Header("Leaves")]
    [SerializeField] GameObject _leaf_Prefab;
    [SerializeField] Transform[] _leafPoints;
    [SerializeField] Transform _leafContainer;
    [SerializeField] AnimationCurve _leafMoveCurve;
    [SerializeField] bool _isShowingLeafGizmos;

    [Header("Powerlines")]
    [SerializeField] Transform[] _powerlines_Ts;
    /// <summary>
    /// Passed to Powerline.InitStatic and shared by every powerline.
    /// </summary>
    [SerializeField] AnimationCurve _powerlines_TurnCurve;

    private Leaf[] _leaves;

    private Powerline[] _powerlines;
    #endregion



    #region On Gizmos
    protected override void OnDrawGizmos()
    {
        base.OnDrawGizmos();

        if (_isShowingLeafGizmos)
        {
            Gizmos.color = Color.green;
            for (int i = 0; i < _leafPoints.Length; i++)
            {
                Gizmos.DrawWireSphere(_leafPoints[i].position, Leaf.Radius_L);
            }
        }
    }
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

        InitLeaves();
        // OnUpdate loops over both arrays, so both have to be built here.
        InitPowerlines();

        _isInitialized = true;
    }

    protected override void LoadArea_FirstLoaded()
    {
        base.LoadArea_FirstLoaded();

        if (DataManager.CheckIfPostcardReceived_Current(_labyrinther_Postcard_Id))
        {
            // Identical in both load paths, so the state is restored on a first load and on later
            // loads alike.
            Characters[_labyrinther_1_Id].Deactivate();
            Characters[_labyrinther_2_Id].Deactivate();
        }

        // paintings
        if(GameEventsManager.CheckIfEventHappened(GameEventTypes.QUEST_COMPLETED_PAINTING))
        {
            // Only the completed case is handled; otherwise the easel renderers keep the state set
            // up in the scene.
            _artistEasel.ShowPainting(true);
        }
    }

    protected override void LoadArea_NotFirstLoaded()
    {
        base.LoadArea_NotFirstLoaded();

        if (DataManager.CheckIfPostcardReceived_Current(_labyrinther_Postcard_Id))
        {
            Characters[_labyrinther_1_Id].Deactivate();
            Characters[_labyrinther_2_Id].Deactivate();
        }

        // paintings
        if (GameEventsManager.CheckIfEventHappened(GameEventTypes.QUEST_COMPLETED_PAINTING))
        {
            _artistEasel.ShowPainting(true);
        }
    }

    protected override void OnUpdate()
    {
        base.OnUpdate();

        // animate leaves
        for (int i = 0; i < _leaves.Length; i++)
        {
            _leaves[i].Update();
        }

        // animate hanging powerlines
        for (int i = 0; i < _powerlines.Length; i++)
        {
            _powerlines[i].Update();
        }
    }
    #endregion



    #region Private Methods
    // leaves
    private void InitLeaves()
    {
        Leaf.InitStatic(_leafMoveCurve);

        // Same rule as Park1Area: between half the points and one fewer than all of them.
        int count_L = Random.Range((_leafPoints.Length / 2), _leafPoints.Length);
        _leaves = new Leaf[count_L];

        int randomLeafPosIndex;
        GameObject tLeaf_GO;
        List<int> leafPoints = new List<int>(_leafPoints.Length);
        for (int i = 0; i < _leafPoints.Length; i++)
        {
            leafPoints.Add(i);
        }

        for (int i = 0; i < count_L; i++)
        {
            // Picks a remaining point; removing it afterwards keeps leaves on distinct points.
            randomLeafPosIndex = leafPoints[Random.Range(0, leafPoints.Count)];

            tLeaf_GO = Instantiate(_leaf_Prefab, _leafContainer);

            // assign leaf
            _leaves[i] = new Leaf(tLeaf_GO);
            _leaves[i].Set(_leafPoints[randomLeafPosIndex].position, Leaf.RadiusType.L, false);

            leafPoints.Remove(randomLeafPosIndex);
        }

        tLeaf_GO = null;
        leafPoints = null;
    }

    // powerlines
    private void InitPowerlines()
    {
        Powerline.InitStatic(_powerlines_TurnCurve);

        _powerlines = new Powerline[_powerlines_Ts.Length];
        for (int i = 0; i < _powerlines.Length; i++)
        {
            // One Powerline per configured transform.
            _powerlines[i] = new Powerline(_powerlines_Ts[i], false);
        }
    }
    #endregion



    #region Public Methods
    public override void OnPreDestroy()
    {
        base.OnPreDestroy();

        // The chair is notified after the base pre-destroy step.
        _paintingChair.OnPreDestroy();
    }

    public override void OnPlayerEnter()
    {
        base.OnPlayerEnter();

        _gameHandler.GUIHandler.LocationTitlePanel.ShowTitle(AreaTitle);
    }

    public override void OnGamePaused()
    {
        base.OnGamePaused();

        // Pausing passes true to the chair and unpausing passes false.
        _paintingChair.OnPause(true);
    }

    public override void OnGameUnpaused()
    {
        base.OnGameUnpaused();

        _paintingChair.OnPause(false);
    }
    #endregion
}
