/*
 * Park area that places animated leaves on a random subset of its spawn points at init and steps
 * them each frame. Init runs the base setup and then InitLeaves. Entering the area turns the wind
 * on and shows the area title.
 */
using System.Collections.Generic;
using UnityEngine;

public class Park1Area : AreaManager
{
    #region Variables
    [Header("Leaves")]
    [SerializeField] GameObject _leaf_Prefab;
    [SerializeField] Transform[] _leafPoints;
    [SerializeField] Transform _leafContainer;
    [SerializeField] AnimationCurve _leafMoveCurve;
    /// <summary>
    /// Editor toggle for drawing the spawn points as spheres of Leaf.Radius_L.
    /// </summary>
    [SerializeField] bool _isShowingLeafGizmos;
    private Leaf[] _leaves;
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

        _isInitialized = true;
    }

    protected override void OnUpdate()
    {
        base.OnUpdate();

        // animate leaves
        for (int i = 0; i < _leaves.Length; i++)
        {
            _leaves[i].Update();
        }
    }
    #endregion



    #region Private Methods
    // leaves
    private void InitLeaves()
    {
        // Static setup, so this curve replaces whatever curve another area, such as GardenArea,
        // passed before.
        Leaf.InitStatic(_leafMoveCurve);

        // With 4 points the count is 2 or 3; with none, Range(0,0) returns 0 and no leaves are
        // made.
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
            // Picks a point still in the pool; removing it afterwards keeps leaves on distinct
            // points.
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
    #endregion



    #region Public Methods
    public override void OnPlayerEnter()
    {
        base.OnPlayerEnter();

        _gameHandler.EnvironmentManager.ActivateWind();

        _gameHandler.GUIHandler.LocationTitlePanel.ShowTitle(AreaTitle);
    }
    #endregion

}
