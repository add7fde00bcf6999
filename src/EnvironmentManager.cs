/*
 * Runs a fixed pool of ten wind objects around either the player or a given point. Init
 * instantiates the pool and must run before any activation. ActivateWind picks the center, starts
 * about half the winds at once and sets the active flag. After that, Update moves running winds
 * and starts idle ones once their timers elapse. DeactivateWind only clears the flag, which stops
 * the per-frame updates.
 */
using UnityEngine;

public class EnvironmentManager:MonoBehaviour
{

    private const int _windCount = 10;

    private const float _minWindDist = 5;
    private const float _maxWindDist = 15;

    [SerializeField]
    private Player _player;

    [SerializeField]
    private GameObject _windPrefab;

    [SerializeField]
    private Transform _windContainer;

    private Wind[] _winds;

    private bool _isActive;
    private bool _isPlayerCenter;

    private Vector3 _windCenterPos;

    #region GAMELOOP

    private void Update()
    {
        if(_isActive)
            UpdateWinds();
    }

    #endregion

    #region INIT

    public void Init()
    {
        InitWind();
    }

    private void InitWind()
    {

        _winds = new Wind[_windCount];
        GameObject tempGO;

        for(int i = 0; i < _windCount; i++)
        {
            tempGO = Instantiate<GameObject>(_windPrefab, _windContainer);
            _winds[i] = new Wind(tempGO);
        }

    }

    #endregion

    #region UPDATE

    private void UpdateWinds()
    {

        for(int i = 0; i < _windCount; i++)
        {
            if(_winds[i].IsActive)
            {
                _winds[i].Move();
            }
            else
            {
                // An idle wind accumulates frame time in T and is activated once T reaches its
                // CurrentTime.
                _winds[i].T += Time.deltaTime;
                if(_winds[i].T >= _winds[i].CurrentTime)
                {
                    // The spawn point lies on a horizontal ring: a random yaw rotates forward,
                    // then the point is placed 5 to 15 units out. For example, yaw 90 and distance
                    // 10 give the center plus (10, 0, 0).
                    _winds[i].Activate((_isPlayerCenter ? 
                                       _player.GetPosition() : 
                                       _windCenterPos) + Quaternion.Euler(Vector3.up * Random.Range(0f, 360f)) * Vector3.forward * Random.Range(_minWindDist, _maxWindDist));
                }
            }
        }

    }

    #endregion

    #region OTHER

    public void ActivateWind()
    {

        // The call is ignored while the wind is already active, so the center cannot change until
        // DeactivateWind runs.
        if(_isActive)
            return;

        _isPlayerCenter = true;

        for(int i = 0; i < _windCount; i++)
        {

            // Integer Random.Range excludes its maximum, so this yields 0 or 1, giving each wind
            // an even chance.
            if(Random.Range(0, 2) == 1)
            {
                _winds[i].Activate(
                    _player.GetPosition() + Quaternion.Euler(Vector3.up * Random.Range(0f, 360f)) * Vector3.forward * Random.Range(_minWindDist, _maxWindDist)
                );
            }
            else
            {
                _winds[i].Deactivate();
            }

        }

        _isActive = true;

    }

    public void ActivateWind(Vector3 pos)
    {

        if(_isActive)
            return;

        // Clearing this flag makes later respawns in UpdateWinds use the stored position rather
        // than the player's.
        _isPlayerCenter = false;

        _windCenterPos = pos;

        for(int i = 0; i < _windCount; i++)
        {

            if(Random.Range(0, 2) == 1)
            {
                _winds[i].Activate(
                    _windCenterPos + Quaternion.Euler(Vector3.up * Random.Range(0f, 360f)) * Vector3.forward * Random.Range(_minWindDist, _maxWindDist)
                );
            }
            else
            {
                _winds[i].Deactivate();
            }

        }

        _isActive = true;

    }

    public void DeactivateWind()
    {

        if(!_isActive)
            return;

        _isActive = false;

    }

    #endregion

}
