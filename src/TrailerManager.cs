/*
 * Runs a trailer camera in two timed phases: a pause with nothing rendered, then one pass along a
 * path, after which rendering is switched off again. Start calls Initialize and Update calls
 * OnUpdate, and subclasses extend Initialize, OnUpdate, StartCamera and StopCamera around these
 * phases. The single _t timer is shared by both phases and reset when the camera starts. Camera
 * direction and position are published as global shader vectors every frame.
 */
using UnityEngine;

public class TrailerManager : MonoBehaviour
{
    // CONSTS
    private const string _charMatCamDirTag = "_CameraDir";
    private const string _charMatCamPosTag = "_CameraPos";


    [SerializeField]
    private AnimationCurve _moveCurve_Tilt;
    [SerializeField]
    private AnimationCurve _turnCurve;

    [Header("Trailer Camera")]
    [SerializeField]
    protected float _camera_PauseTime = 3f;
    [SerializeField]
    protected Transform _camera_T;
    [SerializeField]
    protected NavPath _camera_Path;
    [SerializeField]
    protected float _camera_MoveTime;


    protected Camera _camera;

    protected float _t;
    protected bool _isCameraPaused;
    protected bool _isCameraMoving;

    protected int _defCullingMask;


    private void Awake()
    {
        Character.MoveCurve_Tilt = _moveCurve_Tilt;
        Character.TurnCurve = _turnCurve;

        _camera = _camera_T.GetComponent<Camera>();
        // Kept so StartCamera can restore the layers after Initialize sets the mask to zero.
        _defCullingMask = _camera.cullingMask;

        Cursor.visible = false;
    }

    private void Start()
    {
        Initialize();
    }

    private void Update()
    {
        CheckControls();
        OnUpdate();
    }

    private void LateUpdate()
    {
        // Sent in LateUpdate, after Update has moved the camera this frame.
        Shader.SetGlobalVector(_charMatCamDirTag, _camera_T.forward);
        Shader.SetGlobalVector(_charMatCamPosTag, _camera_T.position);
    }

    private void CheckControls()
    {
        // Esc
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            Application.Quit();
        }
    }


    protected virtual void Initialize()
    {
        _camera.cullingMask = 0;
        _isCameraPaused = true;
    }

    protected virtual void OnUpdate()
    {
        if (_isCameraPaused)
        {
            OnCameraPause();
        }

        if (_isCameraMoving)
        {
            OnCameraMove();
        }
    }

    protected virtual void OnCameraPause()
    {
        // With the default 3 s pause, a 60 fps frame adds about 0.0056, so the move begins after
        // roughly 180 frames.
        _t += Time.deltaTime / _camera_PauseTime;

        if (_t >= 1)
        {
            _t = 1;
            StartCamera();
        }
    }

    protected virtual void OnCameraMove()
    {
        _t += Time.deltaTime / _camera_MoveTime;

        if (_t >= 1)
        {
            _t = 1;
            // After StopCamera neither flag is set, so OnUpdate does nothing further; the line
            // below still places the camera at the path point for _t = 1.
            StopCamera();
        }
        _camera_T.localPosition = _camera_Path.GetPoint(_t);
    }

    protected virtual void StartCamera()
    {
        _isCameraPaused = false;
        _isCameraMoving = true;
        _t = 0;

        _camera.cullingMask = _defCullingMask;
    }

    protected virtual void StopCamera()
    {
        _isCameraMoving = false;
        _camera.cullingMask = 0;
    }
}
