/*
 * Extends the trailer camera for a park scene: on start it sets up the environment, the
 * background, wind at the camera's start position, a random set of leaves and the powerlines, then
 * advances every leaf and powerline each frame. The camera clears to a solid color while paused or
 * stopped and draws the skybox only while moving along its path.
 */
using System.Collections.Generic;
using UnityEngine;

public class Trailer_ParkTables : TrailerManager
{
    // COMPONENTS & REFERENCES
    [SerializeField]
    private Camera _bgCamera;
    [Header("Park 2")]
    [SerializeField]
    private EnvironmentManager _environment;
    [SerializeField]
    private VoidBackground _background;
    [Header("Leaves")]
    [SerializeField]
    private GameObject _leaf_Prefab;
    [SerializeField]
    private Transform[] _leafPoints;
    [SerializeField]
    private Transform _leafContainer;
    [SerializeField]
    private AnimationCurve _leafMoveCurve;
    [Header("Powerlines")]
    [SerializeField]
    private Transform[] _powerlines_Ts;
    [SerializeField]
    private AnimationCurve _powerlines_TurnCurve;

    // FIELDS
    private Leaf[] _leaves;
    private Powerline[] _powerlines;


    // CUSTOM FUNCTIONS ---

    protected override void Initialize()
    {
        base.Initialize();

        _environment.Init();
        _background.Init();

        _environment.ActivateWind(_camera_T.localPosition);

        InitLeaves();
        InitPowerlines();

        _camera.clearFlags = CameraClearFlags.SolidColor;
    }

    protected override void OnUpdate()
    {
        base.OnUpdate();

        for (int i = 0; i < _leaves.Length; i++)
        {
            // Leaves and powerlines are advanced after the base camera update, during the pause as
            // well as the move.
            _leaves[i].Update();
        }

        for (int i = 0; i < _powerlines.Length; i++)
        {
            _powerlines[i].Update();
        }
    }

    protected override void StartCamera()
    {
        base.StartCamera();
        
        _camera.clearFlags = CameraClearFlags.Skybox;
    }

    protected override void StopCamera()
    {
        base.StopCamera();
        
        _camera.clearFlags = CameraClearFlags.SolidColor;
    }

    private void InitLeaves()
    {
        // The shared leaf curve is set before any leaf is built.
        Leaf.InitStatic(_leafMoveCurve);

        // Random.Range with ints excludes the maximum, so 10 points give 5 to 9 leaves; with zero
        // or one point no leaf is made.
        int amount = UnityEngine.Random.Range(_leafPoints.Length / 2, _leafPoints.Length);
        _leaves = new Leaf[amount];

        int pointId;
        GameObject leafGO;
        // Each used point id is removed from this list, so no two leaves share a point.
        List<int> freePointIds = new List<int>(_leafPoints.Length);

        for (int i = 0; i < _leafPoints.Length; i++)
        {
            freePointIds.Add(i);
        }


        for (int c = 0; c < amount; c++)
        {
            pointId = freePointIds[UnityEngine.Random.Range(0, freePointIds.Count)];
            leafGO = Instantiate(_leaf_Prefab, _leafContainer);

            _leaves[c] = new Leaf(leafGO);
            _leaves[c].Set(_leafPoints[pointId].position, Leaf.RadiusType.L, true);

            freePointIds.Remove(pointId);
        }

        leafGO = null;
        freePointIds = null;
    }

    private void InitPowerlines()
    {
        // The shared turn curve is set before the powerlines are built, one per transform.
        Powerline.InitStatic(_powerlines_TurnCurve);

        _powerlines = new Powerline[_powerlines_Ts.Length];

        for (int i = 0; i < _powerlines.Length; i++)
        {
            _powerlines[i] = new Powerline(_powerlines_Ts[i], false);
        }
    }
}
