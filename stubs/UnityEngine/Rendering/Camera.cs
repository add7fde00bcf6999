// Engine stand-in: Camera, a component that keeps its settings and renders nothing. Camera.main is the
// first enabled camera on an active object tagged "MainCamera"; WorldToViewportPoint is a plain
// perspective projection from the camera's transform, field of view and the screen's aspect.
namespace UnityEngine
{
    public enum CameraClearFlags
    {
        Skybox = 1,
        Color = 2,
        SolidColor = 2,
        Depth = 3,
        Nothing = 4
    }

    public enum DepthTextureMode
    {
        None = 0,
        Depth = 1,
        DepthNormals = 2,
        MotionVectors = 4
    }

    public class Camera : Behaviour
    {
        public Camera() { }

        public static Camera main
        {
            get
            {
                foreach (GameObject go in GameObject.All)
                {
                    if (!go.activeInHierarchy || !go.CompareTag("MainCamera")) continue;
                    Camera cam = go.GetComponent<Camera>();
                    if (cam != null && cam.enabled) return cam;
                }
                return null;
            }
        }

        [SerializeField] CameraClearFlags _clearFlags = CameraClearFlags.Skybox;
        [SerializeField] Color _backgroundColor = new Color(0.19f, 0.3f, 0.47f, 0f);
        [SerializeField] DepthTextureMode _depthTextureMode;
        [SerializeField] float _farClipPlane = 1000f;
        [SerializeField] float _nearClipPlane = 0.3f;
        [SerializeField] int _cullingMask = -1;
        [SerializeField] float _fieldOfView = 60f;

        public CameraClearFlags clearFlags { get { return _clearFlags; } set { _clearFlags = value; } }
        public Color backgroundColor { get { return _backgroundColor; } set { _backgroundColor = value; } }
        public DepthTextureMode depthTextureMode { get { return _depthTextureMode; } set { _depthTextureMode = value; } }
        public float farClipPlane { get { return _farClipPlane; } set { _farClipPlane = value; } }
        public float nearClipPlane { get { return _nearClipPlane; } set { _nearClipPlane = value; } }
        public int cullingMask { get { return _cullingMask; } set { _cullingMask = value; } }
        public float fieldOfView { get { return _fieldOfView; } set { _fieldOfView = value; } }
        internal float aspect { get { return (float)Screen.width / Screen.height; } }

        /// <summary>Viewport coordinates (0..1 across the view) with z the distance along the view axis.</summary>
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 local = transform.InverseTransformPoint(position);
            float halfHeight = (float)System.Math.Tan(_fieldOfView * 0.5f * System.Math.PI / 180.0) * local.z;
            float halfWidth = halfHeight * aspect;
            return new Vector3(local.x / (2f * halfWidth) + 0.5f, local.y / (2f * halfHeight) + 0.5f, local.z);
        }
    }
}
