// Engine stand-in: Canvas, CanvasRenderer and Font. They keep what is set on them and draw nothing;
// a CanvasRenderer holds the mesh and materials last given to it.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum RenderMode
    {
        ScreenSpaceOverlay = 0,
        ScreenSpaceCamera = 1,
        WorldSpace = 2
    }

    public sealed class Canvas : Behaviour
    {
        [SerializeField] RenderMode _renderMode;

        public Canvas() { }

        public RenderMode renderMode { get { return _renderMode; } set { _renderMode = value; } }
    }

    public sealed class CanvasRenderer : Component
    {
        readonly List<Material> _materials = new List<Material>();
        readonly List<Texture> _textures = new List<Texture>();
        [System.NonSerialized] Mesh _mesh;

        public CanvasRenderer() { }

        public int materialCount
        {
            get { return _materials.Count; }
            set
            {
                while (_materials.Count < value) { _materials.Add(null); _textures.Add(null); }
                if (_materials.Count > value)
                {
                    _materials.RemoveRange(value, _materials.Count - value);
                    _textures.RemoveRange(value, _textures.Count - value);
                }
            }
        }

        /// <summary>The mesh last given by SetMesh, null after Clear.</summary>
        internal Mesh mesh { get { return _mesh; } }

        public void Clear()
        {
            _mesh = null;
            _materials.Clear();
            _textures.Clear();
        }

        public void SetMaterial(Material material, Texture texture)
        {
            if (_materials.Count == 0) materialCount = 1;
            _materials[0] = material;
            _textures[0] = texture;
        }


        public void SetMesh(Mesh mesh) { _mesh = mesh; }
    }

    public sealed class Font : Object
    {
        Material _material;

        public Font() { }

        /// <summary>The font's texture material; one is made for the font on first use when none was set.</summary>
        public Material material
        {
            get
            {
                if (_material == null) _material = new Material(new Shader("UI/Default Font"));
                return _material;
            }
            set { _material = value; }
        }
    }
}
