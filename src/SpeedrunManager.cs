using UnityEngine;
using System.Threading;
using System.Diagnostics;

/// <summary>
/// Persistent singleton speedrun timer. A background thread copies the stopwatch into _time every
/// 30 ms, and Update pushes that value to the panel.
/// </summary>
public class SpeedrunManager : MonoBehaviour
{
    public static SpeedrunManager instance;

    /// <summary>
    /// Is activated.
    /// </summary>
    public bool IsActivated { get { return _isActivated; } }
    /// <summary>
    /// Is tracking (tracking means being not paused)
    /// </summary>
    public bool IsActive { get { return _isActive; } }
    /// <summary>
    /// Is paused.
    /// </summary>
    public bool IsPaused { get { return _isPaused; } }
    /// <summary>
    /// Return current time.
    /// </summary>
    public long Time { get { return _time; } } // ms

    /// <summary>
    /// Speedrun timer panel.
    /// </summary>
    [SerializeField]
    private SpeedrunTimerPanel _speedrunTimerPanel;

    /// <summary>
    /// Current time.
    /// </summary>
    private long _time;
    /// <summary>
    /// Is event activevated.
    /// </summary>
    private bool _isActivated;
    /// <summary>
    /// Is timer active (keeping track of time).
    /// </summary>
    private bool _isActive;
    /// <summary>
    /// Is timer shown.
    /// </summary>
    private bool _isShown;
    /// <summary>
    /// Is timer paused.
    /// </summary>
    private bool _isPaused;

    /// <summary>
    /// Game object so doesn't DontDestroyOnLoad every frame.
    /// </summary>
    private GameObject _go;

    /// <summary>
    /// Timer thread.
    /// </summary>
    private Thread _thread;
    /// <summary>
    /// A stopwatch based on system timer.
    /// </summary>
    private Stopwatch _sw;

    #region __MONOBEHAVIOUR__

    private void OnDestroy()
    {
        if (_thread != null && _thread.IsAlive)
        {
            _isActive = false;
            _thread = null;
        }
    }

    // Awake
    private void Awake()
    {
        // A second instance, for example from reloading a scene, destroys itself so only the first
        // is kept.
        if (instance != null)
        {
            Destroy(gameObject);
            return;
        }

        instance = this;
        _go = gameObject;
        DontDestroyOnLoad(_go);
    }

    // Start
    private void Start()
    {
        Init();
    }

    // Update is called once per frame
    private void Update()
    {
        if (_isActive)
            OnUpdateTimer();
        if (_isActivated)
            CheckControls();
    }

    #endregion

    /// <summary>
    /// Init.
    /// </summary>
    private void Init()
    {
        _speedrunTimerPanel.Init();
        _speedrunTimerPanel.Hide();
    }

    /// <summary>
    /// On update timer.
    /// </summary>
    private void OnUpdateTimer()
    {
        _speedrunTimerPanel.SetTime(_time);
    }

    /// <summary>
    /// Check player controls.
    /// </summary>
    private void CheckControls()
    {
        if (InputManager.CheckButtonDown(InputManager.Action.SPEEDRUN_TIMER_STOP_START))
        {
            PauseTimer();
        }
        if (InputManager.CheckButtonDown(InputManager.Action.SPEEDRUN_TIMER_RESET))
        {
            ResetTimer();
        }
        if (InputManager.CheckButtonDown(InputManager.Action.SPEEDRUN_TIMER_HIDE_SHOW))
        {
            ShowTimer();
        }
    }
    /// <summary>
    /// Timer thread.
    /// </summary>
    void Timer_Thread()
    {
        // The thread starts in a reset, paused state at 0: the watch is created stopped at zero.
        // The run begins on the first start/stop press.
        _sw = new Stopwatch();
        // paused at 0; Update pushes _time to the panel on the main thread
        _isPaused = true;
        _time = 0;
        while (_isActive)
        {
            // wait
            Thread.Sleep(30);

            // Written from the worker thread without locking. _time is a long, read on the main
            // thread by OnUpdateTimer.
            _time = _sw.ElapsedMilliseconds;
        }
        _sw.Stop();
    }
    
    /// <summary>
    /// Activate or deactivate speedrun.
    /// </summary>
    /// <param name="state"></param>
    public void ActivateSpeedrun(bool state)
    {
        // Both activating and deactivating zero the time and clear the paused flag.
        _isActivated = state;
        _isShown = state;
        _isPaused = false;
        _time = 0;

        if (state == true)
        {
            _speedrunTimerPanel.SetTime(_time);
            _speedrunTimerPanel.Show();
            StartTimer();
        }
        else
        {
            _speedrunTimerPanel.Hide();
            StopTimer();
        }
    }

    /// <summary>
    /// Start speedrun timer.
    /// </summary>
    private void StartTimer()
    {
        _isActive = true;
        _isPaused = false;
        _thread = new Thread(Timer_Thread);
        _thread.IsBackground = true;
        _thread.Start();
    }
    /// <summary>
    /// Stop speedrun timer;
    /// </summary>
    private void StopTimer()
    {
        _isActive = false;
        if (_sw != null)
            _sw.Stop();
        if (_thread != null && _thread.IsAlive)
        {
            _thread.Join();
            _thread = null;
        }
    }

    /// <summary>
    /// Pause timer.
    /// </summary>
    public void PauseTimer()
    {
        if (_isActive && _sw != null)
        {
            // Toggles the watch. Elapsed time freezes while paused and continues from the same
            // value on resume.
            if (!_isPaused)
                _sw.Stop();
            else
                _sw.Start();
            _isPaused = !_isPaused;
            _time = _sw.ElapsedMilliseconds;
            OnUpdateTimer();
        }
    }
    /// <summary>
    /// Reset timer.
    /// </summary>
    public void ResetTimer()
    {
        if (_isActive && _sw != null)
        {
            _sw.Reset();
            // After a reset the timer is paused at 0 until start/stop is pressed.
            _isPaused = true;
            _time = _sw.ElapsedMilliseconds;
            OnUpdateTimer();
        }
    }
    /// <summary>
    /// Show/hide timer.
    /// </summary>
    public void ShowTimer()
    {
        if (_isActivated)
        {
            if (_isShown)
            {
                _isShown = false;
                _speedrunTimerPanel.Hide();
            }
            else
            {
                _isShown = true;
                _speedrunTimerPanel.Show();
            }
        }
    }
}
