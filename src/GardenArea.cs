/*
 * Garden area that spawns animated leaves, puts the crow at a random point on its path and tracks
 * throwable balls, moving any that fall below a height limit back to their start. On first load it
 * destroys leftover fruits from the static array unless the player holds them, reactivates the box
 * fruits, destroys the flower pots and resolves each ball against ObjectManager and the inventory.
 * Later loads instead reactivate the pots and scatter eatable fruits around tree joints. Both load
 * paths deactivate the kids once the ball quest is complete. OnUpdate steps the leaves and checks
 * for ball respawns every frame.
 */
using System.Collections.Generic;
using UnityEngine;

public class GardenArea : AreaManager
{
    #region Constants
    /// <summary>
    /// A character Id, looked up through _characterIds_Dict, not an index into Characters.
    /// </summary>
    private const int _crowCharId = 11;

    // fruits
    private const float _spawnRadius_Min = 0.1f;

    private const float _spawnRadius_Lemon = 0.4f;
    /// <summary>
    /// Half-height: a lemon's vertical offset is drawn between -0.4 and 0.4 around its joint.
    /// </summary>
    private const float _spawnHHeight_Lemon = 0.4f;
    private const float _spawnRadius_AppleRed = 0.5f;
    private const float _spawnHHeight_AppleRed = 0.5f;

    private const int _fruitSpawnCount_Min = 0;
    /// <summary>
    /// Integer Random.Range excludes the max, so each joint gets 0, 1 or 2 fruits, never 3.
    /// </summary>
    private const int _fruitSpawnCount_Max = 3;

    /// <summary>
    /// Area id checked with DataManager.CheckIfAreaVisited; when it has been visited, the first
    /// load opens the elevators.
    /// </summary>
    private const int _caveAreaId = 12;

    // balls 
    private const float _balls_RespawnY = -100f;
    #endregion



    #region Variables
    [Header("Garden")]
    [SerializeField] GameObject[] _fruits;
    [SerializeField] GameObject[] _balls;
    [SerializeField] GameObject[] _flowerPots;
    [Space(10)]
    [SerializeField] int[] _kidsCharIds;

    // leaves
    [Header("Leaves")]
    [SerializeField] GameObject _leaf_Prefab;
    /// <summary>
    /// Large, small and medium leaf spawn points; the gizmos draw them with radii 5, 1.5 and 2.5.
    /// </summary>
    [SerializeField] Transform[] _leafPoints;
    [SerializeField] Transform[] _leafPoints_S;
    [SerializeField] Transform[] _leafPoints_M;
    [SerializeField] Transform _leafContainer;
    [SerializeField] AnimationCurve _leafMoveCurve;

    // eatable fruits
    [Header("Eatable Fruits")]
    [SerializeField] Transform[] _joints_AppleRed;
    [SerializeField] Transform[] _joints_Lemon;
    [SerializeField] GameObject _appleRed_Prefab;
    [SerializeField] GameObject _lemon_Prefab;

    private Leaf[] _leaves;
    private static Color _leafGizmo_Color = new Color(0f, 1f, 0f, .2f);
    /// <summary>
    /// Parallel to _balls: entry i is the live InventoryItem for ball i, which can be the scene
    /// ball, a world item or an inventory item.
    /// </summary>
    private InventoryItem[] _balls_Current;
    /// <summary>
    /// Start positions, taken from the scene balls before LoadBalls can destroy them.
    /// </summary>
    private Vector3[] _balls_RespawnPos;

    // fruits
    private static GameObject[] _curBoxFruits;
    #endregion



    #region On Gizmos
    protected override void OnDrawGizmos()
    {
        base.OnDrawGizmos();

        // The gizmo radii are fixed numbers here, not read from Leaf.
        Gizmos.color = _leafGizmo_Color;
        for (int i = 0; i < _leafPoints.Length; i++)
        {
            Gizmos.DrawWireSphere(_leafPoints[i].position, 5f);
        }

        for (int i = 0; i < _leafPoints_S.Length; i++)
        {
            Gizmos.DrawWireSphere(_leafPoints_S[i].position, 1.5f);
        }

        for (int i = 0; i < _leafPoints_M.Length; i++)
        {
            Gizmos.DrawWireSphere(_leafPoints_M[i].position, 2.5f);
        }
    }
    #endregion



    #region On Destroy
    protected override void OnDestroy()
    {
        base.OnDestroy();

        _leaf_Prefab = null;

        _appleRed_Prefab = null;
        _lemon_Prefab = null;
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
        // Filled before base.Init so both arrays exist whenever a load path calls LoadBalls.
        _balls_Current = new InventoryItem[_balls.Length];
        _balls_RespawnPos = new Vector3[_balls.Length];
        for (int i = 0; i < _balls_RespawnPos.Length; i++)
        {
            _balls_RespawnPos[i] = _balls[i].transform.position;
        }
        
        base.Init(gameHandler, onStartDialog, onStartTalk, onEndTalk, onStartReact, onEndReact);

        // Throws KeyNotFoundException if no registered character has Id 11; the path position is a
        // random fraction from 0 to 1.
        Characters[_characterIds_Dict[_crowCharId]].SetPositionOnPath(UnityEngine.Random.Range(0f, 1f));

        InitLeaves();

        _isInitialized = true;
    }
    #endregion



    #region Public Methods
    public override void OnPlayerEnter()
    {
        base.OnPlayerEnter();

        _gameHandler.ShowElevators();

        _gameHandler.HideElevator(3);

        _gameHandler.EnvironmentManager.ActivateWind();

        _gameHandler.GUIHandler.LocationTitlePanel.ShowTitle(AreaTitle);

        if (DataManager.LastVisitedAreaId == (int)AreaManager.Areas.STAIRS_TOP)
        {
            AudioManager.instance.MuteMusic(MUSIC.A_STAIRS_AREA, 3f);
        }
    }
    #endregion



    #region Protected Methods
    protected override void LoadArea_FirstLoaded()
    {
        base.LoadArea_FirstLoaded();

        // The kids are deactivated on every load, but PARK_KIDS_GONE is only set the first time it
        // is found missing.
        if (GameEventsManager.CheckIfEventHappened(GameEventTypes.QUEST_COMPLETED_BALL))
        {
            // deactivate kids
            for (int i = 0; i < _kidsCharIds.Length; i++)
            {
                Characters[_characterIds_Dict[_kidsCharIds[i]]].Deactivate();
            }

            if(!GameEventsManager.CheckIfEventHappened(GameEventTypes.PARK_KIDS_GONE))
            {
                GameEventsManager.SetEventHappened(GameEventTypes.PARK_KIDS_GONE, true, true);
            }
        }

        // destory left fruits
        for (int i = 0; i < _curBoxFruits.Length; i++)
        {
            if (_curBoxFruits[i] != null)
            {
                if (!_gameHandler.Player.CheckIfHeld(_curBoxFruits[i]))
                {
                    Destroy(_curBoxFruits[i]);
                }
            }
        }

        // create fruits
        _curBoxFruits = new GameObject[_fruits.Length];
        for (int i = 0; i < _fruits.Length; i++)
        {
            _fruits[i].SetActive(true);

            _curBoxFruits[i] = _fruits[i];
        }

        if (GameEventsManager.CheckIfEventHappened(GameEventTypes.QUEST_COMPLETED_APPLE))
        {
            // remove red apple
            _fruits[0].SetActive(false);
        }

        // destroy pots; LoadBalls below destroys the scene balls whose copy is kept elsewhere
        for (int i = 0; i < _flowerPots.Length; i++)
        {
            // The pots are destroyed outright here, whereas later loads reactivate them.
            Destroy(_flowerPots[i]);
        }

        LoadBalls();

        // Only the cave visit is needed here, unlike ElevatorEntranceArea, which also needs the
        // garden.
        if (DataManager.CheckIfAreaVisited(_caveAreaId))
        {
            _gameHandler.OpenElevators();
        }
    }

    protected override void LoadArea_NotFirstLoaded()
    {
        base.LoadArea_NotFirstLoaded();

        if (GameEventsManager.CheckIfEventHappened(GameEventTypes.QUEST_COMPLETED_BALL))
        {
            // deactivate kids
            for (int i = 0; i < _kidsCharIds.Length; i++)
            {
                Characters[_characterIds_Dict[_kidsCharIds[i]]].Deactivate();
            }

            if (!GameEventsManager.CheckIfEventHappened(GameEventTypes.PARK_KIDS_GONE))
            {
                GameEventsManager.SetEventHappened(GameEventTypes.PARK_KIDS_GONE, true, true);
            }
        }

        // show fruits
        _curBoxFruits = new GameObject[_fruits.Length];
        for (int i = 0; i < _fruits.Length; i++)
        {
            _fruits[i].SetActive(true);

            _curBoxFruits[i] = _fruits[i];
        }

        LoadBalls();

        for (int i = 0; i < _flowerPots.Length; i++)
        {
            _flowerPots[i].SetActive(true);
        }

        // Eatable fruits are only scattered on later loads.
        InitEatableFruits();
    }

    protected override void OnUpdate()
    {
        base.OnUpdate();

        // animate leaves
        for (int i = 0; i < _leaves.Length; i++)
        {
            _leaves[i].Update();
        }

        // check for ball
        CheckBallsRespawn();
    }
    #endregion

    #region Private Methods
    // balls
    private void CheckBallsRespawn()
    {
        Vector3 ballPos;
        for (int i = 0; i < _balls_Current.Length; i++)
        {
            if (_balls_Current[i] != null)
            {
                ballPos = _balls_Current[i].GetPosition();
                // Only the height is tested; index i keeps each ball matched to its own start
                // position.
                if (ballPos.y < _balls_RespawnY)
                {
                    // move ball to start position
                    _balls_Current[i].SetPosition(_balls_RespawnPos[i]);
                    // Clears the speed the ball gained while falling, so it does not keep falling
                    // from its restored position.
                    _balls_Current[i].ResetVelocity();
                }
            }
        }
    }

    private void LoadBalls()
    {
        int ballId;
        Transform tBall;
        for (int i = 0; i < _balls.Length; i++)
        {
            // Each _balls entry must carry an InventoryItem, or this throws
            // NullReferenceException.
            ballId = _balls[i].GetComponent<InventoryItem>().Id;

            // The world registry is checked first, then the inventory, and only then is the scene
            // ball used; in the first two cases the scene copy is destroyed so just one instance
            // exists. If the lookup returns null, the tracked entry is left unchanged.
            if (ObjectManager.CheckIfItemExists(ballId))
            {
                // remove this ball
                Destroy(_balls[i]);

                tBall = ObjectManager.GetItem(ballId);
                if (tBall != null)
                {
                    _balls_Current[i] = tBall.GetComponent<InventoryItem>();
                }
            }
            else if (InventoryManager.instance.CheckIfItemExists(ballId))
            {
                // remove this ball
                Destroy(_balls[i]);

                tBall = InventoryManager.instance.GetItem(ballId);
                if (tBall != null)
                {
                    _balls_Current[i] = tBall.GetComponent<InventoryItem>();
                }
            }
            else
            {
                _balls[i].SetActive(true);
                _balls_Current[i] = _balls[i].GetComponent<InventoryItem>();
            }
        }

        tBall = null;
    }

    // leaves
    private void InitLeaves()
    {
        Leaf.InitStatic(_leafMoveCurve);

        // Integer Random.Range excludes the max: with 6 points the count is 3 to 5, so never every
        // point; with 1 point, Range(0,1) gives 0.
        int count_L = Random.Range((_leafPoints.Length / 2), _leafPoints.Length);
        int count_S = Random.Range((_leafPoints_S.Length / 2), _leafPoints_S.Length);
        int count_M = Random.Range((_leafPoints_M.Length / 2), _leafPoints_M.Length);

        // The three sizes share one array: large leaves first, then small, then medium.
        _leaves = new Leaf[count_L + count_S + count_M];

        int randomLeafPosIndex;
        GameObject tLeaf_GO;
        List<int> leafPoints = new List<int>(_leafPoints.Length);
        for (int i = 0; i < _leafPoints.Length; i++)
        {
            leafPoints.Add(i);
        }

        for (int i = 0; i < count_L; i++)
        {
            // Draws from the indexes still in the pool and removes the used one, so no point gets
            // two leaves.
            randomLeafPosIndex = leafPoints[Random.Range(0, leafPoints.Count)];

            tLeaf_GO = Instantiate(_leaf_Prefab, _leafContainer);

            // assign leaf
            _leaves[i] = new Leaf(tLeaf_GO);
            _leaves[i].Set(_leafPoints[randomLeafPosIndex].position, Leaf.RadiusType.L, false);

            leafPoints.Remove(randomLeafPosIndex);
        }


        // Each size gets a fresh pool because its points are a separate array.
        leafPoints = new List<int>(_leafPoints_S.Length);
        for (int i = 0; i < _leafPoints_S.Length; i++)
        {
            leafPoints.Add(i);
        }

        for (int i = count_L; i < count_L + count_S; i++)
        {
            randomLeafPosIndex = leafPoints[Random.Range(0, leafPoints.Count)];

            tLeaf_GO = Instantiate(_leaf_Prefab, _leafContainer);

            // assign leaf
            _leaves[i] = new Leaf(tLeaf_GO);
            _leaves[i].Set(_leafPoints_S[randomLeafPosIndex].position, Leaf.RadiusType.S, false);

            leafPoints.Remove(randomLeafPosIndex);
        }


        leafPoints = new List<int>(_leafPoints_M.Length);
        for (int i = 0; i < _leafPoints_M.Length; i++)
        {
            leafPoints.Add(i);
        }

        for (int i = count_L + count_S; i < count_L + count_S + count_M; i++)
        {
            randomLeafPosIndex = leafPoints[Random.Range(0, leafPoints.Count)];

            tLeaf_GO = Instantiate(_leaf_Prefab, _leafContainer);

            // assign leaf
            _leaves[i] = new Leaf(tLeaf_GO);
            _leaves[i].Set(
                _leafPoints_M[randomLeafPosIndex].position, 
                Leaf.RadiusType.M, false);

            leafPoints.Remove(randomLeafPosIndex);
        }

        tLeaf_GO = null;
        leafPoints = null;
    }

    // fruits
    private void InitEatableFruits()
    {
        GameObject tFruit_GO;
        Transform tFruit;
        int rCount;
        float height, radius;
        Vector3 radiusVec;

        for (int i = 0; i < _joints_AppleRed.Length; i++)
        {
            rCount = Random.Range(_fruitSpawnCount_Min, _fruitSpawnCount_Max);
            for (int j = 0; j < rCount; j++)
            {
                tFruit_GO = Instantiate(_appleRed_Prefab, ItemsContainer);
                tFruit = tFruit_GO.transform;

                height = Random.Range(-_spawnHHeight_AppleRed, _spawnHHeight_AppleRed);
                radius = Random.Range(_spawnRadius_Min, _spawnRadius_AppleRed);
                // Horizontal unit vector with a random yaw; for example, 90° turns right into
                // (0,0,-1), so radius 0.3 and height 0.2 put the apple at joint + (0, 0.2, -0.3).
                radiusVec = Quaternion.Euler(Vector3.up * Random.Range(0, 360f)) * Vector3.right;
                tFruit.position = _joints_AppleRed[i].position + Vector3.up * height + radiusVec * radius;                
            }            
        }

        for (int i = 0; i < _joints_Lemon.Length; i++)
        {
            rCount = Random.Range(_fruitSpawnCount_Min, _fruitSpawnCount_Max);
            for (int j = 0; j < rCount; j++)
            {
                tFruit_GO = Instantiate(_lemon_Prefab, ItemsContainer);
                tFruit = tFruit_GO.transform;

                height = Random.Range(-_spawnHHeight_Lemon, _spawnHHeight_Lemon);
                radius = Random.Range(_spawnRadius_Min, _spawnRadius_Lemon);
                // Lemons use the smaller 0.4 radius and half-height.
                radiusVec = Quaternion.Euler(Vector3.up * Random.Range(0, 360f)) * Vector3.right;
                tFruit.position = _joints_Lemon[i].position + Vector3.up * height + radiusVec * radius;
            }
        }

        tFruit_GO = null;
        tFruit = null;
    }
    #endregion



    #region Static Methods
    public static void CleanStaticData()
    {
        // Resets the only static state that a load reads back.
        _curBoxFruits = null;
    }
    #endregion

}
