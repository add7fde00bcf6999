/*
 * Moves an object along a NavPath in alternating phases. It first waits a random pause at the path
 * start, then travels the whole path from 0 to 1 over a random duration while its AudioSource
 * plays. When the run ends it stops the audio and pauses again before the next run. One progress
 * value, _t, drives both phases and is reset to 0 at every switch, and SetActive freezes or
 * resumes the cycle without resetting it.
 */
using UnityEngine;

public class CatCave : MonoBehaviour
{
    private enum Action
    {
        MOVE = 0,
        PAUSE = 1
    }

    [SerializeField]
    private NavPath _path = null;

    [SerializeField]
    private float _pathTime_Min = 2.5f;
    [SerializeField]
    private float _pathTime_Max = 5f;

    [SerializeField]
    private float _pauseTime_Min = 15f;
    [SerializeField]
    private float _pauseTime_Max = 60f;

    [Space(10)]

    [SerializeField]
    private AudioSource _audio = null;

    private Transform _transform    = null;
    private GameObject _go          = null;

    /// <summary>
    /// Normalised progress of the current phase, from 0 to 1, used both as the path position and as
    /// pause progress.
    /// </summary>
    private float _t = 0f;
    private bool _isActive = false;

    private Action _curAction = Action.MOVE;
    private float _curPathTime  = 0f;
    private float _curPauseTime  = 0f;

    private void Awake()
    {
        _transform  = transform;
        _go         = gameObject;
    }

    private void Start()
    {
        _transform.position = _path.GetPoint(0f);
        _transform.forward = _path.GetForwardDirection(0f);

        _curPathTime = Random.Range(_pathTime_Min, _pathTime_Max);
        _curPauseTime = Random.Range(_pauseTime_Min, _pauseTime_Max);
        // Starting in PAUSE makes the object wait a full random pause at the start point before
        // its first run.
        _curAction = Action.PAUSE;

        _isActive = true;
    }

    private void Update()
    {
        if (_isActive)
        {
            switch (_curAction)
            {
                case Action.MOVE:
                    OnMove();
                    break;
                case Action.PAUSE:
                    OnPause();
                    break;
                default:
                    break;
            }
        }
    }

    private void OnMove()
    {
        // Example: with a 4 second path at 60 fps each frame adds 1/240, so the end is reached
        // after about 240 frames.
        _t += Time.deltaTime / _curPathTime;
        if(_t >= 1f)
        {
            _t = 0f;
            _curPauseTime = Random.Range(_pauseTime_Min, _pauseTime_Max);
            _curAction = Action.PAUSE;
            _audio.Stop();
            return;
        }

        _transform.position = _path.GetPoint(_t);
        _transform.forward = _path.GetForwardDirection(_t);
    }

    private void OnPause()
    {
        _t += Time.deltaTime / _curPauseTime;
        if (_t >= 1f)
        {
            _t = 0f;
            _curPathTime = Random.Range(_pathTime_Min, _pathTime_Max);
            _curAction = Action.MOVE;
            _audio.Play();
            return;
        }
    }

    public void SetActive(bool state)
    {
        _isActive = state;
    }
}
