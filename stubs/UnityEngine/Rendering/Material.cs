// Engine stand-in: Material, MaterialPropertyBlock and Shader. A material keeps the colours, floats,
// vectors and textures set on it by name; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        internal Shader(string shaderName) { name = shaderName; }

        /// <summary>
        /// Always true in this stub; in Unity it is false when the shader cannot run on the current
        /// graphics hardware.
        /// </summary>
        public bool isSupported { get { return true; } }

        /// <summary>
        /// Empty body: the value is dropped here, while Unity stores it as a global shader property
        /// that shaders read when a material does not set it.
        /// </summary>
        public static void SetGlobalVector(string name, Vector4 value) { }
    }

    public class Material : Object
    {
        Shader _shader;
        int _renderQueue = -1;
        Dictionary<string, Color> _colors = new Dictionary<string, Color>();
        Dictionary<string, float> _floats = new Dictionary<string, float>();
        Dictionary<string, Vector4> _vectors = new Dictionary<string, Vector4>();
        Dictionary<string, Texture> _textures = new Dictionary<string, Texture>();
        Dictionary<string, Vector2> _textureOffsets = new Dictionary<string, Vector2>();

        public Material(Shader shader)
        {
            _shader = shader;
            if (shader != null) name = shader.name;
        }

        public Material(Material source)
        {
            name = source.name;
            _shader = source._shader;
            _renderQueue = source._renderQueue;
            _colors = new Dictionary<string, Color>(source._colors);
            _floats = new Dictionary<string, float>(source._floats);
            _vectors = new Dictionary<string, Vector4>(source._vectors);
            _textures = new Dictionary<string, Texture>(source._textures);
            _textureOffsets = new Dictionary<string, Vector2>(source._textureOffsets);
        }

        public Shader shader { get { return _shader; } set { _shader = value; } }

        /// <summary>-1 means the shader's queue, which the stand-in takes as the geometry queue 2000.</summary>
        public int renderQueue
        {
            get { return _renderQueue < 0 ? 2000 : _renderQueue; }
            set { _renderQueue = value; }
        }

        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }

        public Vector2 mainTextureOffset
        {
            get
            {
                Vector2 offset;
                return _textureOffsets.TryGetValue("_MainTex", out offset) ? offset : Vector2.zero;
            }
            set { _textureOffsets["_MainTex"] = value; }
        }

        public void SetColor(string name, Color value) { _colors[name] = value; }

        public Color GetColor(string name)
        {
            Color value;
            return _colors.TryGetValue(name, out value) ? value : new Color(0f, 0f, 0f, 0f);
        }

        public void SetFloat(string name, float value) { _floats[name] = value; }

        public void SetVector(string name, Vector4 value) { _vectors[name] = value; }

        public void SetTexture(string name, Texture value) { _textures[name] = value; }

        public Texture GetTexture(string name)
        {
            Texture value;
            return _textures.TryGetValue(name, out value) ? value : null;
        }
    }

    public sealed class MaterialPropertyBlock
    {
        internal readonly Dictionary<string, Color> Colors = new Dictionary<string, Color>();
        internal readonly Dictionary<string, float> Floats = new Dictionary<string, float>();
        internal readonly Dictionary<string, Vector4> Vectors = new Dictionary<string, Vector4>();

        public MaterialPropertyBlock() { }

        public void SetColor(string name, Color value) { Colors[name] = value; }
        public void SetFloat(string name, float value) { Floats[name] = value; }
        public void SetVector(string name, Vector4 value) { Vectors[name] = value; }

        public void Clear()
        {
            Colors.Clear();
            Floats.Clear();
            Vectors.Clear();
        }

        internal void CopyFrom(MaterialPropertyBlock other)
        {
            Clear();
            foreach (var pair in other.Colors) Colors[pair.Key] = pair.Value;
            foreach (var pair in other.Floats) Floats[pair.Key] = pair.Value;
            foreach (var pair in other.Vectors) Vectors[pair.Key] = pair.Value;
        }
    }
}
