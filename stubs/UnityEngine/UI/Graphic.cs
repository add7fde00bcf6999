// Engine stand-in: the UI visuals (Graphic and its kinds Text, Image and RawImage). They keep their
// colour, material, text, font, font size and style, sprite and texture rectangle and draw nothing.
namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        static Material _defaultMaterial;

        [SerializeField] Color _color = new Color(1f, 1f, 1f, 1f);
        [SerializeField] Material _material;

        public Graphic() { }

        public virtual Color color { get { return _color; } set { _color = value; } }

        /// <summary>The material set on this graphic, or the shared default UI material when none was set.</summary>
        public virtual Material material
        {
            get
            {
                if (_material != null) return _material;
                if (_defaultMaterial == null) _defaultMaterial = new Material(new Shader("UI/Default"));
                return _defaultMaterial;
            }
            set { _material = value; }
        }

        /// <summary>A UI element sits on a RectTransform; one replaces the plain Transform if the object has none.</summary>
        public RectTransform rectTransform
        {
            get
            {
                RectTransform rt = transform as RectTransform;
                if (rt == null) rt = gameObject.AddComponent<RectTransform>();
                return rt;
            }
        }
    }

    public class Text : Graphic
    {
        [SerializeField] string _text = "";
        [SerializeField] Font _font;
        [SerializeField] float _lineSpacing = 1f;
        [SerializeField] int _fontSize = 14;
        [SerializeField] FontStyle _fontStyle;

        public Text() { }

        public virtual string text { get { return _text; } set { _text = value ?? ""; } }
        public Font font { get { return _font; } set { _font = value; } }
        public float lineSpacing { get { return _lineSpacing; } set { _lineSpacing = value; } }
        public int fontSize { get { return _fontSize; } set { _fontSize = value; } }
        public FontStyle fontStyle { get { return _fontStyle; } set { _fontStyle = value; } }
    }

    public class Image : Graphic
    {
        [SerializeField] Sprite _sprite;

        public Image() { }

        public Sprite sprite { get { return _sprite; } set { _sprite = value; } }
    }

    public class RawImage : Graphic
    {
        [SerializeField] Texture _texture;
        [SerializeField] Rect _uvRect = new Rect(0f, 0f, 1f, 1f);

        public RawImage() { }

        public Texture texture { get { return _texture; } set { _texture = value; } }
        public Rect uvRect { get { return _uvRect; } set { _uvRect = value; } }
    }
}
