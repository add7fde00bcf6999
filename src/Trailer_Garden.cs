/*
 * Builds a garden shot on top of TrailerManager. After the base Initialize, it initializes the
 * environment, background and characters, places the first character on its path and starts wind
 * at the camera's local position. It then scatters leaves and fruit at random. Leaves are kept in
 * _leaves and advanced every update, while fruit is spawned once and not tracked. The main camera
 * clears to a solid colour when idle and switches to depth-only clearing between StartCamera and
 * StopCamera.
 */
using System.Collections.Generic;
using UnityEngine;

public class Trailer_Garden : TrailerManager
{
    /// <summary>
    /// A fruit is never placed closer than this to its joint horizontally, for either fruit type.
    /// </summary>
    private const float _spawnRadius_Min = 0.1f;
    private const float _spawnRadius_Lemon = 0.4f;
    /// <summary>
    /// Half of the vertical band around a lemon joint in which a lemon can spawn.
    /// </summary>
    private const float _spawnHHeight_Lemon = 0.4f;

    private const float _spawnRadius_AppleRed = 0.5f;
    private const float _spawnHHeight_AppleRed = 0.5f;

    private const int _fruitSpawnCount_Min = 0;
    /// <summary>
    /// Integer Random.Range excludes the maximum, so each joint gets 0, 1 or 2 fruit.
    /// </summary>
    private const int _fruitSpawnCount_Max = 3;

    [SerializeField]
    private Camera _bgCamera;

    [Header("Garden")]
    [SerializeField]
    private EnvironmentManager _environment;
    [SerializeField]
    private VoidBackground _background;
    [SerializeField]
    private Character[] _characters;

    [Header("Leaves")]
    [SerializeField]
    private GameObject _leaf_Prefab;
    [SerializeField]
    private Transform[] _leafPoints;
    [SerializeField]
    private Transform[] _leafPoints_S;
    [SerializeField]
    private Transform[] _leafPoints_M;
    [SerializeField]
    private Transform _leafContainer;
    [SerializeField]
    private AnimationCurve _leafMoveCurve;

    [Header("Eatable Fruits")]
    [SerializeField]
    private Transform[] _joints_AppleRed;
    [SerializeField]
    private Transform[] _joints_Lemon;
    [SerializeField]
    private GameObject _appleRed_Prefab;
    [SerializeField]
    private GameObject _lemon_Prefab;
    [SerializeField]
    private Transform _fruitContainer_T;

    private Leaf[] _leaves;

    protected override void Initialize()
    {
        base.Initialize();

        _environment.Init();
        _background.Init();

        for (int i = 0; i < _characters.Length; i++)
        {
            _characters[i].Init();
        }

        if (_characters.Length > 0)
        {
            // Only the first character is placed; 0.73 is passed straight to SetPositionOnPath.
            _characters[0].SetPositionOnPath(0.73f);
        }

        _environment.ActivateWind(_camera_T.localPosition);

        InitLeaves();
        InitEatableFruits();

        // Starts with solid-colour clearing, the same state that StopCamera restores.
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
        // Leaf's shared move curve is set before any Leaf is created.
        Leaf.InitStatic(_leafMoveCurve);

        // Each set spawns between half its points and one fewer than all of them, since the
        // integer maximum is exclusive. For example, 6 points give 3 to 5 leaves, and 1 point
        // gives none.
        int leavesSpawned_Basic = Random.Range(_leafPoints.Length / 2, _leafPoints.Length);
        int leavesSpawned_Small = Random.Range(_leafPoints_S.Length / 2, _leafPoints_S.Length);
        int leavesSpawned_Medium = Random.Range(_leafPoints_M.Length / 2, _leafPoints_M.Length);
        // Basic leaves fill the front of _leaves, small ones follow, and medium ones come last.
        _leaves = new Leaf[leavesSpawned_Basic + leavesSpawned_Small + leavesSpawned_Medium];

        int _idPoint;
        GameObject _leaf_GO;

        // A pool of unused point indices, so no point gets two leaves.
        List<int> _randId_Basic = new List<int>(_leafPoints.Length);
        for (int i = 0; i < _leafPoints.Length; i++)
        {
            _randId_Basic.Add(i);
        }

        for (int i = 0; i < leavesSpawned_Basic; i++)
        {
            // Draws a random remaining index; the Remove below takes it out of the pool by value.
            _idPoint = _randId_Basic[Random.Range(0, _randId_Basic.Count)];
            _leaf_GO = Instantiate(_leaf_Prefab, _leafContainer);
            _leaves[i] = new Leaf(_leaf_GO);
            // RadiusType.M is passed for all three point sets.
            _leaves[i].Set(_leafPoints[_idPoint].position, Leaf.RadiusType.M, true);

            _randId_Basic.Remove(_idPoint);
        }

        List<int> _randId_Small = new List<int>(_leafPoints_S.Length);
        for (int i = 0; i < _leafPoints_S.Length; i++)
        {
            _randId_Small.Add(i);
        }

        for (int i = leavesSpawned_Basic; i < leavesSpawned_Basic + leavesSpawned_Small; i++)
        {
            _idPoint = _randId_Small[Random.Range(0, _randId_Small.Count)];
            _leaf_GO = Instantiate(_leaf_Prefab, _leafContainer);
            _leaves[i] = new Leaf(_leaf_GO);
            _leaves[i].Set(_leafPoints_S[_idPoint].position, Leaf.RadiusType.M, true);

            _randId_Small.Remove(_idPoint);
        }

        List<int> _randId_Medium = new List<int>(_leafPoints_M.Length);
        for (int i = 0; i < _leafPoints_M.Length; i++)
        {
            _randId_Medium.Add(i);
        }

        for (int i = leavesSpawned_Basic + leavesSpawned_Small; i < leavesSpawned_Basic + leavesSpawned_Small + leavesSpawned_Medium; i++)
        {
            _idPoint = _randId_Medium[Random.Range(0, _randId_Medium.Count)];
            _leaf_GO = Instantiate(_leaf_Prefab, _leafContainer);
            _leaves[i] = new Leaf(_leaf_GO);
            _leaves[i].Set(_leafPoints_M[_idPoint].position, Leaf.RadiusType.M, true);

            _randId_Medium.Remove(_idPoint);
        }

        _leaf_GO = null;
        _randId_Basic = null;
        _randId_Small = null;
    }

    /// <summary>
    /// Scatters fruit around each apple and lemon joint inside a cylinder. Each fruit gets a random
    /// height within plus or minus the half height, a horizontal distance between the minimum and
    /// the type's radius, and a random yaw. Example for apples: up to 0.5 above or below the joint,
    /// and 0.1 to 0.5 out sideways.
    /// </summary>
    private void InitEatableFruits()
    {
        GameObject go;
        Transform t;
        int count;
        float dist_Y, dist_H;
        Vector3 dir;

        for (int i = 0; i < _joints_AppleRed.Length; i++)
        {
            count = Random.Range(_fruitSpawnCount_Min, _fruitSpawnCount_Max);

            for (int j = 0; j < count; j++)
            {
                go = Instantiate(_appleRed_Prefab, _fruitContainer_T);
                t = go.transform;

                dist_Y = Random.Range(-_spawnHHeight_AppleRed, _spawnHHeight_AppleRed);
                dist_H = Random.Range(_spawnRadius_Min, _spawnRadius_AppleRed);
                // Turns the world right vector by a random yaw, giving a horizontal unit
                // direction.
                dir = Quaternion.Euler(Vector3.up * Random.Range(0f, 360f)) * Vector3.right;

                t.position = _joints_AppleRed[i].position + Vector3.up * dist_Y + dir * dist_H;
            }
        }

        for (int i = 0; i < _joints_Lemon.Length; i++)
        {
            count = Random.Range(_fruitSpawnCount_Min, _fruitSpawnCount_Max);

            for (int j = 0; j < count; j++)
            {
                go = Instantiate(_lemon_Prefab, _fruitContainer_T);
                t = go.transform;

                dist_Y = Random.Range(-_spawnHHeight_Lemon, _spawnHHeight_Lemon);
                dist_H = Random.Range(_spawnRadius_Min, _spawnRadius_Lemon);
                dir = Quaternion.Euler(Vector3.up * Random.Range(0f, 360f)) * Vector3.right;

                t.position = _joints_Lemon[i].position + Vector3.up * dist_Y + dir * dist_H;
            }
        }

        go = null;
        t = null;
    }
}
