/*
 * Builds a labyrinth shot on top of TrailerManager: it initializes the environment and background,
 * spawns leaves on a random subset of points and updates them each frame. The main camera clears
 * to a solid colour when idle and switches to depth-only clearing while running.
 */
using System.Collections.Generic;
using UnityEngine;

public class Trailer_Labyrinth : TrailerManager
{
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

    private Leaf[] _leaves;

    protected override void Initialize()
    {
        base.Initialize();

        _environment.Init();
        _background.Init();

        InitLeaves();

        // Matches the state that StopCamera restores.
        _camera.clearFlags = CameraClearFlags.SolidColor;
    }

    protected override void OnUpdate()
    {
        base.OnUpdate();

        for (int i = 0; i < _leaves.Length; i++)
        {
            _leaves[i].Update();
        }
    }

    protected override void StartCamera()
    {
        base.StartCamera();

        _camera.clearFlags = CameraClearFlags.Depth;
    }

    protected override void StopCamera()
    {
        base.StopCamera();

        _camera.clearFlags = CameraClearFlags.SolidColor;
    }

    private void InitLeaves()
    {
        // The shared curve must be set before any Leaf instance is created.
        Leaf.InitStatic(_leafMoveCurve);

        // Ranges from half the points to one fewer than all, since the integer maximum is
        // exclusive; 4 points give 2 or 3 leaves.
        int leavesSpawned = Random.Range(_leafPoints.Length / 2, _leafPoints.Length);
        _leaves = new Leaf[leavesSpawned];

        int _idPoint;
        GameObject _leaf_GO;

        // Holds the indices not yet used; each pick is removed, so no point gets two leaves.
        List<int> _randId = new List<int>(_leafPoints.Length);
        for (int i = 0; i < _leafPoints.Length; i++)
        {
            _randId.Add(i);
        }

        for (int i = 0; i < leavesSpawned; i++)
        {
            _idPoint = _randId[Random.Range(0, _randId.Count)];
            _leaf_GO = Instantiate(_leaf_Prefab, _leafContainer);
            _leaves[i] = new Leaf(_leaf_GO);
            // Every leaf here uses RadiusType.L.
            _leaves[i].Set(_leafPoints[_idPoint].position, Leaf.RadiusType.L, true);

            _randId.Remove(_idPoint);
        }

        _leaf_GO = null;
        _randId = null;
    }
}
