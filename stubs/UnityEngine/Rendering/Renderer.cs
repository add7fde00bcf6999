// Engine stand-in: Renderer and its kinds (MeshRenderer, SpriteRenderer, TrailRenderer). They keep
// their materials, property block and settings and draw nothing. As in the engine, reading
// Renderer.material gives this renderer its own copy of the shared material on first access.
namespace UnityEngine
{
    public class Renderer : Component
    {
        [SerializeField] bool _enabled = true;
        [SerializeField] Material[] _sharedMaterials = new Material[0];
        [System.NonSerialized] bool[] _instanced = new bool[0];
        [System.NonSerialized] MaterialPropertyBlock _block = new MaterialPropertyBlock();

        public Renderer() { }

        public bool enabled { get { return _enabled; } set { _enabled = value; } }

        public Material sharedMaterial
        {
            get { return _sharedMaterials.Length > 0 ? _sharedMaterials[0] : null; }
            set { sharedMaterials = new Material[] { value }; }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])_sharedMaterials.Clone(); }
            set
            {
                _sharedMaterials = value == null ? new Material[0] : (Material[])value.Clone();
                _instanced = new bool[_sharedMaterials.Length];
            }
        }

        public Material material
        {
            get
            {
                if (_sharedMaterials.Length == 0) return null;
                Instance(0);
                return _sharedMaterials[0];
            }
            set
            {
                if (_sharedMaterials.Length == 0) sharedMaterial = value;
                else _sharedMaterials[0] = value;
                if (_instanced.Length != _sharedMaterials.Length) _instanced = new bool[_sharedMaterials.Length];
                _instanced[0] = true;
            }
        }

        public Material[] materials
        {
            get
            {
                if (_instanced.Length != _sharedMaterials.Length) _instanced = new bool[_sharedMaterials.Length];
                for (int i = 0; i < _sharedMaterials.Length; i++) Instance(i);
                return (Material[])_sharedMaterials.Clone();
            }
            set
            {
                sharedMaterials = value;
                for (int i = 0; i < _instanced.Length; i++) _instanced[i] = true;
            }
        }

        void Instance(int index)
        {
            if (_instanced.Length != _sharedMaterials.Length) _instanced = new bool[_sharedMaterials.Length];
            if (_instanced[index] || _sharedMaterials[index] == null) return;
            Material copy = new Material(_sharedMaterials[index]);
            copy.name = _sharedMaterials[index].name + " (Instance)";
            _sharedMaterials[index] = copy;
            _instanced[index] = true;
        }

        public void GetPropertyBlock(MaterialPropertyBlock properties) { properties.CopyFrom(_block); }

        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            _block = new MaterialPropertyBlock();
            if (properties != null) _block.CopyFrom(properties);
        }
    }

    public class MeshRenderer : Renderer
    {
        public MeshRenderer() { }
    }

    public class SpriteRenderer : Renderer
    {
        [SerializeField] Sprite _sprite;
        [SerializeField] Color _color = new Color(1f, 1f, 1f, 1f);
        [SerializeField] bool _flipX;

        public SpriteRenderer() { }

        public Sprite sprite { get { return _sprite; } set { _sprite = value; } }
        public Color color { get { return _color; } set { _color = value; } }
        public bool flipX { get { return _flipX; } set { _flipX = value; } }
    }

    public class TrailRenderer : Renderer
    {
        [SerializeField] Color _startColor = new Color(1f, 1f, 1f, 1f);
        [SerializeField] Color _endColor = new Color(1f, 1f, 1f, 1f);

        public TrailRenderer() { }

        public Color startColor { get { return _startColor; } set { _startColor = value; } }
        public Color endColor { get { return _endColor; } set { _endColor = value; } }

        /// <summary>Removes the trail's points; the stand-in records none.</summary>
        public void Clear() { }
    }
}
