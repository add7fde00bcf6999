// Engine stand-in: Sprite, a rectangle of a texture with a pivot, 100 pixels per unit by default.
// Its bounds and outline vertices are worked out from the rectangle and pivot.
namespace UnityEngine
{
    public sealed class Sprite : Object
    {
        Texture2D _texture;
        Rect _rect;
        Vector2 _pivot;
        float _pixelsPerUnit;

        Sprite() { }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return Create(texture, rect, pivot, 100f);
        }

        internal static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            Sprite sprite = new Sprite();
            sprite._texture = texture;
            sprite._rect = rect;
            sprite._pivot = pivot;
            sprite._pixelsPerUnit = pixelsPerUnit;
            return sprite;
        }

        public Rect rect { get { return _rect; } }

        public Bounds bounds
        {
            get
            {
                float w = _rect.width / _pixelsPerUnit, h = _rect.height / _pixelsPerUnit;
                return new Bounds(new Vector3((0.5f - _pivot.x) * w, (0.5f - _pivot.y) * h, 0f), new Vector3(w, h, 0.2f));
            }
        }

        /// <summary>The four corners of the full rectangle in local units, around the pivot.</summary>
        public Vector2[] vertices
        {
            get
            {
                float w = _rect.width / _pixelsPerUnit, h = _rect.height / _pixelsPerUnit;
                float left = -_pivot.x * w, bottom = -_pivot.y * h;
                return new Vector2[]
                {
                    new Vector2(left, bottom + h),
                    new Vector2(left + w, bottom + h),
                    new Vector2(left + w, bottom),
                    new Vector2(left, bottom)
                };
            }
        }
    }
}
