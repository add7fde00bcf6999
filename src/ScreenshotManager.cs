using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Every _takeTime seconds it records a 4x2 grid of frames taken FrameTime apart into one texture,
/// then thins the list for the credits.
/// </summary>
public class ScreenshotManager : MonoBehaviour
{
    public const float FrameTime = 0.33f;
    public const int Screenshot_FramesCount_X = 4;
    public const int Screenshot_FramesCount_Y = 2;
    /// <summary>
    /// 4 x 2 gives 8 frames per screenshot.
    /// </summary>
    public const int Screenshot_FramesCount = Screenshot_FramesCount_X * Screenshot_FramesCount_Y;

    private const int _credits_Count = 9;
    private const float _takeTime = 10f;
    private const int _deleteCount = 3;
    private const int _screenshot_Width = 256;
    private const int _screenshot_Height = 144;

    private const int _screenshotCount_Max = 10;

    public static ScreenshotManager instance;

    /// <summary>
    /// Camera.
    /// </summary>
    [SerializeField]
    private ScreenshotCamera _camera;
    /// <summary>
    /// Camera screenshot render texture.
    /// </summary>
    [SerializeField]
    private RenderTexture _rt;

    /// <summary>
    /// Screenshorts by int id.
    /// </summary>
    private Dictionary<int, Texture2D> _screenshots;
    /// <summary>
    /// Screenshot ids in order.
    /// </summary>
    private List<int> _screenshotsIds;
    /// <summary>
    /// Screenshot times in order.
    /// </summary>
    private List<float> _screenshotsTimes;
    
    /// <summary>
    /// Is manager active.
    /// </summary>
    private bool _isActive;
    /// <summary>
    /// Is taking screenshot.
    /// </summary>
    private bool _isTakingScreenshot;

    /// <summary>
    /// Screenshot timer.
    /// </summary>
    private float _t;
    /// <summary>
    /// Game time.
    /// </summary>
    private float _time;

    /// <summary>
    /// Current screenshot id.
    /// </summary>
    private int _curId;
    /// <summary>
    /// Id of screenshot to be taken.
    /// </summary>
    private int _takeId;
    /// <summary>
    /// Screenshot point x to be taken.
    /// </summary>
    private int _takeX;
    /// <summary>
    /// Screenshot point y to be taken.
    /// </summary>
    private int _takeY;

    /// <summary>
    /// Real screenshot width.
    /// </summary>
    private int _screenshot_Width_Cur;

    /// <summary>
    /// Screenshot.
    /// </summary>
    [SerializeField]
    private Texture2D _screenshot;
    /// <summary>
    /// Screenshot rect.
    /// </summary>
    private Rect _screenshotRect;

    /// <summary>
    /// Decals for parts.
    /// </summary>
    [SerializeField]
    private Texture2D[] _decals;

    /// <summary>
    /// Wait until end of frame.
    /// </summary>
    private WaitForEndOfFrame _endFrameWait;
    /// <summary>
    /// Wait until screenshot done.
    /// </summary>
    private WaitForSeconds _frameTimeWait;
    /// <summary>
    /// Current screenshot coroutine.
    /// </summary>
    private Coroutine _takeScreenshot_Ctine;

    /// <summary>
    /// Take screenshot calculations.
    /// </summary>
    private int _x1;
    private int _x2;
    private int _y1;
    private int _y2;

    #region __MONOBEHAVIOUR__

    // On destroy.
    private void OnDestroy()
    {
        _screenshots = null;
        _screenshotsIds = null;
        _screenshotsTimes = null;
        Destroy(_rt);
        _rt = null;
        _screenshot = null;
        _decals = null;
        Resources.UnloadUnusedAssets();
    }

    // Awake.
    void Awake()
    {
        DontDestroyOnLoad(gameObject);
        instance = this;
    }

    // Update
    private void Update()
    {
        if (_isActive)
            CheckScreenshot();
    }

    #endregion

    /// <summary>
    /// Init.
    /// </summary>
    public void Init()
    {
        // waits
        _endFrameWait = new WaitForEndOfFrame();
        _frameTimeWait = new WaitForSeconds(FrameTime);

        _screenshots = new Dictionary<int, Texture2D>(_screenshotCount_Max);
        _screenshotsIds = new List<int>(_screenshotCount_Max);
        _screenshotsTimes = new List<float>(_screenshotCount_Max);

        // calculate screenshot width
        _screenshot_Width_Cur = (int)(((float)Screen.width / Screen.height) * _screenshot_Height);
        // set rect for screenshot
        _screenshotRect = new Rect(0f, 0f, _screenshot_Width_Cur * Screenshot_FramesCount_X, _screenshot_Height * Screenshot_FramesCount_Y);

        // recreate texture
        _rt = new RenderTexture(_screenshot_Width_Cur * Screenshot_FramesCount_X, _screenshot_Height * Screenshot_FramesCount_Y, 0, RenderTextureFormat.ARGB32, RenderTextureReadWrite.sRGB);
        _camera.SetRenderTexture(_rt, _screenshot_Width_Cur, _screenshot_Height);

        // get decals
        _decals = new Texture2D[Screenshot_FramesCount];
        // Each decal is the cleared atlas with only cell i white, so the camera can mask one cell
        // at a time. Cell i sits at column i%4, row i/4.
        for (int i = 0; i < Screenshot_FramesCount; i++)
        {
            _decals[i] = new Texture2D(_screenshot_Width_Cur * Screenshot_FramesCount_X, _screenshot_Height * Screenshot_FramesCount_Y, TextureFormat.ARGB32, false);
            _decals[i].filterMode = FilterMode.Point;
            _decals[i].wrapMode = TextureWrapMode.Clamp;

            RenderTexture.active = _rt;
            GL.Clear(true, true, Color.clear);
            _decals[i].ReadPixels(_screenshotRect, 0, 0, false);
            RenderTexture.active = null;

            // recreate image
            _takeX = i % Screenshot_FramesCount_X;
            _takeY = i / Screenshot_FramesCount_X;
            _x1 = _takeX * _screenshot_Width_Cur;
            _x2 = _x1 + _screenshot_Width_Cur;
            _y1 = _takeY * _screenshot_Height;
            _y2 = _y1 + _screenshot_Height;

            for (int y = _y1; y < _y2; y++)
            {
                for (int x = _x1; x < _x2; x++)
                {
                    _decals[i].SetPixel(x, y, Color.white);
                }
            }

            _decals[i].Apply();
        }
    }
    /// <summary>
    /// Check for screenshot timing.
    /// </summary>
    private void CheckScreenshot()
    {
        // _t reaches 1 once every 10 seconds. Subtracting 1 keeps the overshoot so the intervals
        // do not drift.
        _t += Time.deltaTime / _takeTime;
        _time += Time.deltaTime;
        if (_t >= 1f)
        {
            _t--;
            // take screenshot
            TakeScreenshot();
        }
    }
    
    /// <summary>
    /// Clear screenshots in order so there's as much as maximum can be used for credits. (max index - 1).
    /// </summary>
    private void ClearScreenshotsByTime()
    {
        int i = 1;
        // Keeps about one screenshot per time step so roughly _credits_Count remain. For example,
        // with the last taken at 80 s the step is 80/8 = 10 s. An entry is dropped when an earlier
        // survivor already covers its step. The first and last are never removed.
        float timeStep = _screenshotsTimes[_screenshotsTimes.Count - 1] / (_credits_Count - 1);
        float nextTime = timeStep;
        while (i < _screenshots.Count)
        {
            // never clear the first and the last one
            if (i == _screenshots.Count - 1)
                break;
            // check if has to be cleared
            if (_screenshotsTimes[i] < nextTime)
            {
                // clear
                _screenshots.Remove(_screenshotsIds[i]);
                _screenshotsIds.RemoveAt(i);
                _screenshotsTimes.RemoveAt(i);
            }
            else
            {
                i++;
                nextTime += timeStep;
            }
        }

        Resources.UnloadUnusedAssets();
    }

    /// <summary>
    /// Take screenshot frame by frame.
    /// </summary>
    /// <returns></returns>
    private System.Collections.IEnumerator _onTakeScreenshot()
    {
        _takeId = 0;
        _takeX = 0;
        _takeY = 0;
        RenderTexture.active = _rt;
        GL.Clear(true, true, Color.clear);
        RenderTexture.active = null;
        // Each frame waits FrameTime, renders its cell, then waits for end of frame before moving
        // on, so one screenshot spans about 8 x 0.33 s.
        while (_takeId < Screenshot_FramesCount)
        {
            yield return _frameTimeWait;
            _camera.TakeScreenshot(_takeX, _takeY, _decals[_takeId]);
            yield return _endFrameWait;
            _takeId++;
            _takeX = _takeId % Screenshot_FramesCount_X;
            _takeY = _takeId / Screenshot_FramesCount_X;
        }

        // snapshot
        yield return _endFrameWait;
        RenderTexture.active = _rt;
        _screenshot.ReadPixels(_screenshotRect, 0, 0, false);
        _screenshot.Apply();
        RenderTexture.active = null;

        // Each capture gets its own texture made in TakeScreenshot, so stored entries are not
        // overwritten by the next one.
        _screenshots.Add(_curId, _screenshot);
        _screenshotsIds.Add(_curId);
        _screenshotsTimes.Add(_time);

        _curId++;
        _isTakingScreenshot = false;
    }

    /// <summary>
    /// Take screenshot.
    /// </summary>
    public void TakeScreenshot()
    {
        // check if have to clear screenshots
        if (_screenshots.Count >= _screenshotCount_Max)
            ClearScreenshotsByTime();

        _isTakingScreenshot = true;
        _screenshot = new Texture2D(Screenshot_FramesCount_X * _screenshot_Width_Cur, _screenshot_Height * Screenshot_FramesCount_Y, TextureFormat.ARGB32, false);
        _takeScreenshot_Ctine = StartCoroutine(_onTakeScreenshot());
    }
    
    /// <summary>
    /// On pause.
    /// </summary>
    /// <param name="state"></param>
    public void OnPauseGame(bool state)
    {
        _isActive = !state;
    }

    /// <summary>
    /// Activate manager.
    /// </summary>
    public void Activate()
    {
        _isActive = true;
    }
    /// <summary>
    /// Deactivate manager.
    /// </summary>
    public void Deactivate()
    {
        if (_takeScreenshot_Ctine != null)
        {
            StopCoroutine(_takeScreenshot_Ctine);
            _takeScreenshot_Ctine = null;
        }

        _camera = null;
        _isActive = false;
    }

    /// <summary>
    /// Destroy manager.
    /// </summary>
    public void Destroy()
    {
        Deactivate();
        OnDestroy();
        Destroy(gameObject);
    }

    /// <summary>
    /// Get available screenshot count.
    /// </summary>
    /// <returns></returns>
    public int GetScreenshotCount()
    {
        return _screenshots.Count;
    }

    /// <summary>
    /// Clear screenshots in credits. (max index - 1).
    /// </summary>
    public void PrepareScreenshotsForCredits()
    {
        // clear
        if (_screenshots.Count <= _credits_Count)
            return;

        ClearScreenshotsByTime();
    }

    /// <summary>
    /// Get screenshot by index.
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    public Texture2D GetScreenshot(int id)
    {
        // The index wraps, so any non-negative id is valid while at least one screenshot exists.
        return _screenshots[_screenshotsIds[id % _screenshotsIds.Count]];
    }
    /// <summary>
    /// Get screenshot width.
    /// </summary>
    /// <returns></returns>
    public int GetScreenshotWidth()
    {
        return (int)(((float)Screen.width / Screen.height) * _screenshot_Height);
    }
    /// <summary>
    /// Get screenshot height.
    /// </summary>
    /// <returns></returns>
    public int GetScreenshotHeight()
    {
        return _screenshot_Height;
    }
}
