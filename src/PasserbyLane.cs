/*
 * Runs a pool of pedestrians, one per child of a lane point, that walk 160 units along the point's
 * forward axis. One pedestrian starts partway along the lane at construction. Others enter at the
 * lane start every 30 to 90 seconds while a free one exists. Finished walkers return to the free
 * list through the callback given to each Passerby.
 */
using System;
using System.Collections.Generic;    // needed for use of 'List<>'
using UnityEngine;


public class PasserbyLane
{
    private const float _spawnTime_Min = 30f;
    private const float _spawnTime_Max = 90f;

    private const float _distance = 160f;

    // own stuff

    private Transform _point_T;
    private GameObject _passerby_Prefab;
    private Passerby[] _passerbys;

    private List<int> _freePasserbysIds;    // for add + remove

    private float _spawnT;

    private float _spawnTime;



    public PasserbyLane(Transform pointT)
    {
        _point_T = pointT;

        this.InitPasserbys();
    }

    private void InitPasserbys()
    {
        // At least one child is required, since the first pedestrian is activated right away.
        int passerbysCount = _point_T.childCount;
        _passerbys = new Passerby[passerbysCount];

        _freePasserbysIds = new List<int>(passerbysCount);

        for (int i = 0; i < passerbysCount; i++)
        {
            _passerbys[i] = new Passerby(i, _point_T.GetChild(i), OnPasserbyFinishedMove);
            _passerbys[i].SetDistance(_distance);

            // fill pool
            _freePasserbysIds.Add(i);
        }

        _spawnTime = UnityEngine.Random.Range(_spawnTime_Min, _spawnTime_Max);

        float spawnDistance = UnityEngine.Random.Range(0f, _distance);
        // Starting progress matches the offset, so the walk still ends at the lane's end: an
        // offset of 40 starts at 0.25.
        _passerbys[0].Activate(_point_T.position + spawnDistance * _point_T.forward, _point_T.forward, spawnDistance / _distance);
        _freePasserbysIds.Remove(0);
    }

    private void OnSpawn()
    {
        _spawnT += Time.deltaTime / _spawnTime;

        // The timer keeps growing while no pedestrian is free, so one spawns in the first frame a
        // pedestrian is returned.
        if (_freePasserbysIds.Count > 0 && _spawnT >= 1f)
        {
            _spawnT = 0f;
            _spawnTime = UnityEngine.Random.Range(_spawnTime_Min, _spawnTime_Max);

            // Ids are taken from the front and returned at the back, so the pedestrian that has
            // been idle longest goes next.
            _passerbys[_freePasserbysIds[0]].Activate(_point_T.position, _point_T.forward);

            // remove 1st item
            _freePasserbysIds.RemoveAt(0);
        }
    }

    private void OnPasserbyFinishedMove(int id)
    {
        _freePasserbysIds.Add(id);
        _passerbys[id].Deactivate();
    }

    public void Update()
    {
        for (int i = 0; i < _passerbys.Length; i++)
        {
            // Pedestrians update before the spawn check, so one that finishes this frame can be
            // reused in the same frame.
            _passerbys[i].Update();
        }

        this.OnSpawn();
    }
}
