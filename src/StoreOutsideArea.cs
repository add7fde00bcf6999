/*
 * Builds and animates the outdoor scenery of the store area on top of AreaManager. Init runs the
 * base setup and readies the cars manager. It then creates leaves, trees, the bus stop passerby,
 * passerby lanes and powerlines from serialized transforms. Each helper type gets its curve
 * through InitStatic before any instance of it is made. OnUpdate then ticks every one of these
 * objects once per frame, so it depends on Init having filled the arrays.
 */
using System.Collections.Generic;
using UnityEngine;

public class StoreOutsideArea : AreaManager
{
    #region VARIABLES

    // Variables - SerializeField
    [Header("Leaves")]
    [SerializeField] private GameObject     _leaf_Prefab                = default;
    [SerializeField] private Transform[]    _leafPoints                 = default;
    [SerializeField] private Transform      _leafContainer              = default;
    [SerializeField] private AnimationCurve _leafMoveCurve              = default;
    [SerializeField] private bool           _isShowingLeafGizmos        = default;
    [Header("Trees")]
    [SerializeField] private Transform[]    _trees_Ts                   = default;
    [SerializeField] private AnimationCurve _treeMoveCurve              = default;
    [Header("Cars")]
    [SerializeField] private EnvironmentCarsManager _carsManager        = default;
    [Header("Passerby Busstop")]
    [SerializeField] private Transform      _busstopPasserby_T          = default;
    [SerializeField] private Transform[]    _busstopPasserby_Points_Ts  = default;
    [SerializeField] private AnimationCurve _busstopPasserby_TurnCurve  = default;
    [Header("Passerbys")]
    [SerializeField] private Transform[]    _passerbyLanes_Ts           = default;
    [SerializeField] private AnimationCurve _passerby_TiltCurve         = default;
    [Header("Powerlines")]
    [SerializeField] private Transform[]    _powerlines_Ts              = default;
    [SerializeField] private AnimationCurve _powerlines_TurnCurve      = default;

    // Variables - Private
    private Leaf[]              _leaves;
    private Tree[]              _trees;
    private PasserbyBusstop     _busstopPasserby;
    private PasserbyLane[]      _passerbyLanes;
    private Powerline[]         _powerlines;

    #endregion

    #region INITIALIZATION
    /// <summary>
    /// After the base gizmos, draws a green wire sphere of radius 5 at every candidate leaf point
    /// when the inspector flag is on.
    /// </summary>
    protected override void OnDrawGizmos()
    {
        base.OnDrawGizmos();

        if (_isShowingLeafGizmos)
        {
            Gizmos.color = Color.green;
            for (int i = 0; i < _leafPoints.Length; i++)
            {
                Gizmos.DrawWireSphere(_leafPoints[i].position, 5f);
            }
        }
    }
    protected override void OnDestroy()
    {
        base.OnDestroy();

        _leaf_Prefab = null;
    }
    /// <summary>
    /// The area is flagged initialized only after the cars manager and every scenery helper have
    /// been built.
    /// </summary>
    public override void Init(GameHandler gameHandler, System.Action<int> onStartDialog, System.Action<DialogLine, float, float, bool> onStartTalk, System.Action<int, bool> onEndTalk, System.Action<int, GameEventTypes, bool> onStartReact, System.Action<int, bool> onEndReact)
    {
        base.Init(gameHandler, onStartDialog, onStartTalk, onEndTalk, onStartReact, onEndReact);

        _carsManager.Init();
        InitLeaves();
        InitTrees();
        InitBusstopPasserby();
        InitPasserbyLanes();
        InitPowerlines();

        _isInitialized = true;
    }
    #endregion

    #region MAIN_METHODS
    /// <summary>
    /// The base update runs first, then each leaf, tree, lane and powerline, then the bus stop
    /// passerby and finally the cars.
    /// </summary>
    protected override void OnUpdate()
    {
        base.OnUpdate();

        for (int i = 0; i < _leaves.Length; i++)
        {
            _leaves[i].Update();
        }
        for (int i = 0; i < _trees.Length; i++)
        {
            _trees[i].Update();
        }
        for (int i = 0; i < _passerbyLanes.Length; i++)
        {
            _passerbyLanes[i].Update();
        }
        for (int i = 0; i < _powerlines.Length; i++)
        {
            _powerlines[i].Update();
        }
        _busstopPasserby.Update();

        _carsManager.OnUpdate();
    }
    /// <summary>
    /// Scatters leaves over a random subset of the points, using each point at most once. Integer
    /// Random.Range excludes its max, so the count runs from half the points (rounded down) up to
    /// one less than all of them. For example, 10 points give 5 to 9 leaves, and 0 or 1 point gives
    /// none.
    /// </summary>
    private void InitLeaves()
    {
        Leaf.InitStatic(_leafMoveCurve);

        int fallenLeavesCount = Random.Range(_leafPoints.Length / 2, _leafPoints.Length);
        _leaves = new Leaf[fallenLeavesCount];

        List<int> usablePositionsList = new List<int>(_leafPoints.Length);
        for (int i = 0; i < _leafPoints.Length; i++)
        {
            usablePositionsList.Add(i);
        }

        int rand_i;
        for (int i = 0; i < fallenLeavesCount; i++)
        {
            // Draws an index from the ones not yet used. Remove below deletes it by value, which
            // is unambiguous because each index was added exactly once.
            rand_i = usablePositionsList[Random.Range(0, usablePositionsList.Count)];

            // Each leaf gets its own prefab instance parented under the container, then is placed
            // at the chosen point.
            GameObject leafObj = Instantiate(_leaf_Prefab, _leafContainer);
            _leaves[i] = new Leaf(leafObj);
            _leaves[i].Set(_leafPoints[rand_i].position, Leaf.RadiusType.L, false);

            usablePositionsList.Remove(rand_i);
        }
    }
    private void InitTrees()
    {
        Tree.InitStatic(_treeMoveCurve);

        // Trees map one to one onto the serialized transforms. The shared tree curve was set just
        // above, before any Tree exists.
        _trees = new Tree[_trees_Ts.Length];
        for (int i = 0; i < _trees_Ts.Length; i++)
        {
            _trees[i] = new Tree(_trees_Ts[i]);
        }
    }
    private void InitBusstopPasserby()
    {
        PasserbyBusstop.InitStatic(_busstopPasserby_TurnCurve);

        _busstopPasserby = new PasserbyBusstop(_busstopPasserby_T);
        // Starts the single passerby at one randomly chosen stop point, so at least one point must
        // be assigned.
        _busstopPasserby.Activate(_busstopPasserby_Points_Ts[Random.Range(0, _busstopPasserby_Points_Ts.Length)].position);
    }
    private void InitPasserbyLanes()
    {
        Passerby.InitStatic(_passerby_TiltCurve);

        // Each lane transform gets its own PasserbyLane. The tilt curve is handed to Passerby, not
        // to PasserbyLane.
        _passerbyLanes = new PasserbyLane[_passerbyLanes_Ts.Length];
        for (int i = 0; i < _passerbyLanes_Ts.Length; i++)
        {
            _passerbyLanes[i] = new PasserbyLane(_passerbyLanes_Ts[i]);
        }
    }
    private void InitPowerlines()
    {
        Powerline.InitStatic(_powerlines_TurnCurve);

        _powerlines = new Powerline[_powerlines_Ts.Length];
        // One Powerline per serialized transform, each built after the shared turn curve is set.
        for (int i = 0; i < _powerlines.Length; i++)
        {
            _powerlines[i] = new Powerline(_powerlines_Ts[i], true);
        }
    }
    #endregion
}
