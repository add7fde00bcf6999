/*
 * Runs a pool of cars so that one drives at a time. Init sets the shared travel distance, gives
 * every car its index and finish callback, and sends one car off. When a car reports its trip
 * done, it is hidden and returned to the free list, and a random pause of 5 to 20 seconds starts.
 * After the pause another free car is sent from a random spawn point. The owner calls OnUpdate
 * every frame.
 */
using System.Collections.Generic;
using UnityEngine;

public class EnvironmentCarsManager : MonoBehaviour
{
    #region Variables

    private const float _pauseTime_Min = 5f;
    private const float _pauseTime_Max = 20f;

    [SerializeField] private Car[] _cars;
    [SerializeField] private Transform[] _spawnPoints;

    private bool _isActive;
    private bool _isPausing;
    private List<int> _freeCarsIds;
    private float _t;
    private float _pauseTime;

    #endregion

    #region PublicFunctions

    public void Init()
    {
        _freeCarsIds = new List<int>(_cars.Length);

        // Needs at least two spawn points. The distance is the world z gap between the first two;
        // for example, z of 0 and 80 gives 80.
        Car.InitStatic(_spawnPoints[1].position.z - _spawnPoints[0].position.z);

        for (int i = 0; i < _cars.Length; i++)
        {
            _freeCarsIds.Add(i);
            _cars[i].Init(i, OnCarFinishedMoving);
        }

        ActivateCar();
        _isActive = true;
    }

    public void OnUpdate()
    {
        if (_isActive)
        {
            for (int i = 0; i < _cars.Length; i++)
            {
                _cars[i].OnUpdate();
            }

            if (_isPausing)
            {
                OnPause();
            }
        }
    }

    #endregion

    #region PrivateFunctions

    private void ActivateCar()
    {
        if (_freeCarsIds.Count == 0)
        {
            return;
        }

        // Picks a random free car and a random spawn point. Activate uses the spawn point's
        // position and forward direction.
        int carId = _freeCarsIds[UnityEngine.Random.Range(0, _freeCarsIds.Count)];

        int spawnId = UnityEngine.Random.Range(0, _spawnPoints.Length);
        _cars[carId].Activate(_spawnPoints[spawnId].position, _spawnPoints[spawnId].forward);

        _freeCarsIds.Remove(carId);
        // Clearing the flag ends the pause, so only one car is sent after each pause.
        _isPausing = false;
    }

    private void OnCarFinishedMoving(int id)
    {
        _cars[id].Deactivate();
        _freeCarsIds.Add(id);

        _t = 0f;
        _pauseTime = Random.Range(_pauseTime_Min, _pauseTime_Max);
        _isPausing = true;
    }

    private void OnPause()
    {
        // For example, a pause time of 10 adds 0.1 per second, so the pause ends after 10 seconds.
        _t += Time.deltaTime / _pauseTime;

        if (_t >= 1f)
        {
            ActivateCar();
        }
    }

    #endregion
}
