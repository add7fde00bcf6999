// Engine stand-in: text layout (TextGenerator, TextGenerationSettings, UIVertex and the anchor,
// wrap and font style enums; the style does not change the layout). Glyphs have a fixed advance of
// half the font size (fontSize, 14 when unset, times scaleFactor) and are one font size high.
// Populate gives one quad (4 vertices: top-left, top-right, bottom-right, bottom-left) per
// character of the string, in string order, so quad i is character i; whitespace, line breaks and
// rich-text tags (<b>, <i>, <color=..>, <size=..>, <material=..>) get an empty quad collapsed onto
// one point. Lines wrap at word boundaries at generationExtents.x when horizontalOverflow is Wrap;
// lines are lineSpacing × their height apart.
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
    public enum TextAnchor
    {
        UpperLeft = 0,
        UpperCenter = 1,
        UpperRight = 2,
        MiddleLeft = 3,
        MiddleCenter = 4,
        MiddleRight = 5,
        LowerLeft = 6,
        LowerCenter = 7,
        LowerRight = 8
    }

    public enum HorizontalWrapMode
    {
        Wrap = 0,
        Overflow = 1
    }

    public enum VerticalWrapMode
    {
        Truncate = 0,
        Overflow = 1
    }

    public enum FontStyle
    {
        Normal = 0,
        Bold = 1,
        Italic = 2,
        BoldAndItalic = 3
    }

    public struct UIVertex
    {
        public Vector3 position;
        public Color32 color;
        public Vector2 uv0;
    }

    public struct TextGenerationSettings
    {
        /// <summary>
        /// Not read anywhere in the layout. The engine measures glyphs from this font, but here
        /// each glyph's width and height come only from fontSize (or a size tag) and scaleFactor.
        /// </summary>
        public Font font;
        public Color color;
        public int fontSize;
        public FontStyle fontStyle;
        public float lineSpacing;
        public bool richText;
        public float scaleFactor;
        public TextAnchor textAnchor;
        /// <summary>
        /// Ignored here. In the engine, best fit changes the font size so the text fits the
        /// extents; here the layout always keeps the given font size.
        /// </summary>
        public bool resizeTextForBestFit;
        /// <summary>
        /// Ignored here. Lines that fall below the extents are still laid out and still get quads,
        /// whereas the engine drops them under Truncate.
        /// </summary>
        public VerticalWrapMode verticalOverflow;
        public HorizontalWrapMode horizontalOverflow;
        public Vector2 generationExtents;
        public Vector2 pivot;
        public bool generateOutOfBounds;
    }

    public sealed class TextGenerator
    {
        const float DefaultFontSize = 14f;
        const float AdvancePerSize = 0.5f;

        readonly List<UIVertex> _verts;
        int _characterCount;

        public TextGenerator() : this(50) { }

        public TextGenerator(int initialCapacity)
        {
            _verts = new List<UIVertex>((initialCapacity + 1) * 4);
        }

        public IList<UIVertex> verts { get { return _verts.AsReadOnly(); } }
        public int characterCount { get { return _characterCount; } }
        public int vertexCount { get { return _verts.Count; } }

        public bool Populate(string str, TextGenerationSettings settings)
        {
            float width, height;
            _verts.Clear();
            Layout(str ?? "", settings, _verts, out width, out height);
            _characterCount = (str ?? "").Length;
            return true;
        }

        /// <summary>Width of the widest line with no wrapping.</summary>
        public float GetPreferredWidth(string str, TextGenerationSettings settings)
        {
            float width, height;
            settings.horizontalOverflow = HorizontalWrapMode.Overflow;
            Layout(str ?? "", settings, null, out width, out height);
            return width;
        }

        /// <summary>Height of all lines, wrapped as the settings say.</summary>
        public float GetPreferredHeight(string str, TextGenerationSettings settings)
        {
            float width, height;
            Layout(str ?? "", settings, null, out width, out height);
            return height;
        }

        struct Glyph
        {
            public bool Visible;
            public bool Tag;
            public bool Space;
            public bool Newline;
            public float Size;
            public float Advance;
            public Color32 Color;
        }

        static void Layout(string str, TextGenerationSettings settings, List<UIVertex> output, out float preferredWidth, out float preferredHeight)
        {
            float scale = settings.scaleFactor > 0f ? settings.scaleFactor : 1f;
            float baseSize = settings.fontSize > 0 ? settings.fontSize : DefaultFontSize;
            Glyph[] glyphs = Parse(str, settings, baseSize, scale);

            // Lines as [start, end) ranges of characters.
            var lineStarts = new List<int>();
            var lineEnds = new List<int>();
            bool wrap = settings.horizontalOverflow == HorizontalWrapMode.Wrap && settings.generationExtents.x > 0f;
            float maxWidth = settings.generationExtents.x;
            int lineStart = 0, wordStart = 0;
            float x = 0f, xAtWordStart = 0f;
            for (int i = 0; i < glyphs.Length; i++)
            {
                Glyph g = glyphs[i];
                if (g.Newline)
                {
                    lineStarts.Add(lineStart);
                    lineEnds.Add(i + 1);
                    lineStart = wordStart = i + 1;
                    x = xAtWordStart = 0f;
                    continue;
                }
                if (g.Space)
                {
                    x += g.Advance;
                    wordStart = i + 1;
                    xAtWordStart = x;
                    continue;
                }
                if (wrap && g.Visible && x + g.Advance > maxWidth + 0.001f && i > lineStart)
                {
                    if (wordStart > lineStart)
                    {
                        lineStarts.Add(lineStart);
                        lineEnds.Add(wordStart);
                        lineStart = wordStart;
                        x -= xAtWordStart;
                    }
                    else
                    {
                        lineStarts.Add(lineStart);
                        lineEnds.Add(i);
                        lineStart = wordStart = i;
                        x = 0f;
                    }
                    xAtWordStart = 0f;
                }
                x += g.Advance;
            }
            lineStarts.Add(lineStart);
            lineEnds.Add(glyphs.Length);

            int lineCount = lineStarts.Count;
            float[] lineWidths = new float[lineCount];
            float[] lineHeights = new float[lineCount];
            preferredWidth = 0f;
            preferredHeight = 0f;
            for (int l = 0; l < lineCount; l++)
            {
                float w = 0f, widthToLastVisible = 0f, h = 0f;
                for (int i = lineStarts[l]; i < lineEnds[l]; i++)
                {
                    w += glyphs[i].Advance;
                    if (glyphs[i].Visible) widthToLastVisible = w;
                    if (!glyphs[i].Tag && glyphs[i].Size > h) h = glyphs[i].Size;
                }
                lineWidths[l] = widthToLastVisible;
                lineHeights[l] = h > 0f ? h : baseSize * scale;
                if (lineWidths[l] > preferredWidth) preferredWidth = lineWidths[l];
                preferredHeight += l < lineCount - 1 ? lineHeights[l] * settings.lineSpacing : lineHeights[l];
            }
            if (output == null) return;

            float areaWidth = settings.generationExtents.x, areaHeight = settings.generationExtents.y;
            float left = -settings.pivot.x * areaWidth;
            float top = (1f - settings.pivot.y) * areaHeight;
            int column = (int)settings.textAnchor % 3, row = (int)settings.textAnchor / 3;
            float lineTop = row == 0 ? top : row == 1 ? top - (areaHeight - preferredHeight) * 0.5f : top - areaHeight + preferredHeight;
            for (int l = 0; l < lineCount; l++)
            {
                float pen = column == 0 ? left : column == 1 ? left + (areaWidth - lineWidths[l]) * 0.5f : left + areaWidth - lineWidths[l];
                float bottom = lineTop - lineHeights[l];
                for (int i = lineStarts[l]; i < lineEnds[l]; i++)
                {
                    Glyph g = glyphs[i];
                    if (g.Visible)
                    {
                        float glyphTop = bottom + g.Size;
                        output.Add(Vertex(pen, glyphTop, g.Color, 0f, 1f));
                        output.Add(Vertex(pen + g.Advance, glyphTop, g.Color, 1f, 1f));
                        output.Add(Vertex(pen + g.Advance, bottom, g.Color, 1f, 0f));
                        output.Add(Vertex(pen, bottom, g.Color, 0f, 0f));
                    }
                    else
                    {
                        for (int k = 0; k < 4; k++) output.Add(Vertex(pen, bottom, g.Color, 0f, 0f));
                    }
                    pen += g.Advance;
                }
                lineTop -= lineHeights[l] * settings.lineSpacing;
            }
        }

        static UIVertex Vertex(float x, float y, Color32 color, float u, float v)
        {
            UIVertex vertex = new UIVertex();
            vertex.position = new Vector3(x, y, 0f);
            vertex.color = color;
            vertex.uv0 = new Vector2(u, v);
            return vertex;
        }

        static Glyph[] Parse(string str, TextGenerationSettings settings, float baseSize, float scale)
        {
            Glyph[] glyphs = new Glyph[str.Length];
            var colors = new Stack<Color32>();
            var sizes = new Stack<float>();
            colors.Push(settings.color);
            sizes.Push(baseSize);
            for (int i = 0; i < str.Length; i++)
            {
                int tagLength;
                if (settings.richText && str[i] == '<' && (tagLength = ReadTag(str, i, colors, sizes)) > 0)
                {
                    for (int k = i; k < i + tagLength; k++)
                    {
                        glyphs[k].Tag = true;
                        glyphs[k].Color = colors.Peek();
                    }
                    i += tagLength - 1;
                    continue;
                }
                char c = str[i];
                Glyph g = new Glyph();
                g.Size = sizes.Peek() * scale;
                g.Color = colors.Peek();
                g.Newline = c == '\n';
                g.Space = !g.Newline && char.IsWhiteSpace(c);
                g.Visible = !char.IsWhiteSpace(c) && !char.IsControl(c);
                g.Advance = g.Newline || (char.IsControl(c) && !g.Space) ? 0f : g.Size * AdvancePerSize;
                glyphs[i] = g;
            }
            return glyphs;
        }

        /// <summary>Length of the rich-text tag at str[start], applying it to the colour and size stacks; 0 if none.</summary>
        static int ReadTag(string str, int start, Stack<Color32> colors, Stack<float> sizes)
        {
            int end = str.IndexOf('>', start);
            if (end < 0) return 0;
            string inner = str.Substring(start + 1, end - start - 1);
            int length = end - start + 1;
            switch (inner)
            {
                // Bold, italic and material tags are only stripped from the layout. The engine
                // draws bold and italic glyphs, but here those characters keep the plain advance
                // and quad.
                case "b": case "/b": case "i": case "/i": case "/material":
                    return length;
                case "/color":
                    if (colors.Count > 1) colors.Pop();
                    return length;
                case "/size":
                    if (sizes.Count > 1) sizes.Pop();
                    return length;
            }
            int eq = inner.IndexOf('=');
            if (eq < 0) return 0;
            string key = inner.Substring(0, eq);
            string value = inner.Substring(eq + 1).Trim('"', '\'');
            if (key == "material") return length;
            if (key == "size")
            {
                float size;
                if (!float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out size)) return 0;
                sizes.Push(size);
                return length;
            }
            if (key == "color")
            {
                Color32 color;
                if (!TryParseColor(value, out color)) return 0;
                colors.Push(color);
                return length;
            }
            return 0;
        }

        static bool TryParseColor(string value, out Color32 color)
        {
            color = new Color32(0, 0, 0, 255);
            // Only these names are known here. A colour name that the engine accepts but this list
            // lacks makes ReadTag return 0, so the whole tag is laid out as visible characters.
            switch (value.ToLowerInvariant())
            {
                case "black": value = "#000000ff"; break;
                case "white": value = "#ffffffff"; break;
                case "red": value = "#ff0000ff"; break;
                case "green": value = "#008000ff"; break;
                case "lime": value = "#00ff00ff"; break;
                case "blue": value = "#0000ffff"; break;
                case "yellow": value = "#ffff00ff"; break;
                case "cyan": case "aqua": value = "#00ffffff"; break;
                case "magenta": case "fuchsia": value = "#ff00ffff"; break;
                case "grey": case "gray": value = "#808080ff"; break;
                case "orange": value = "#ffa500ff"; break;
                case "purple": value = "#800080ff"; break;
                case "brown": value = "#a52a2aff"; break;
            }
            if (value.Length != 7 && value.Length != 9 || value[0] != '#') return false;
            uint rgba;
            if (!uint.TryParse(value.Substring(1), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out rgba)) return false;
            if (value.Length == 7) rgba = (rgba << 8) | 0xff;
            color = new Color32((byte)(rgba >> 24), (byte)(rgba >> 16), (byte)(rgba >> 8), (byte)rgba);
            return true;
        }
    }
}
