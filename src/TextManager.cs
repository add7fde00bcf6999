/*
 * Replaces three-character emoji tags in rendered text with icon quads taken from an atlas eight
 * cells wide. Init builds a tag-to-index lookup over the static _emojis table and must run before
 * FormatEmoji, which reads that lookup. For each '{' it finds, FormatEmoji writes an icon quad,
 * its triangles and its atlas UVs into the caller's emoji arrays. It then collapses the quads of
 * the three tag letters so they draw nothing.
 */
using System.Collections.Generic;
using System.Text;

using UnityEngine;

public static class TextManager
{
    //- EMOJI.
    private const char _emojiBracket_Open = (char)123; //{
    private const char _emojiBracket_Close = (char)125; //}

    /// <summary>
    /// Maps each Emoji.Tag to its index in _emojis; Dictionary.Add in Init throws if two entries
    /// share a tag.
    /// </summary>
    private static Dictionary<char, int> _emojisIds;
    private static StringBuilder _builder;
    private static bool _isInitialized;

    /// <summary>
    /// 0 - U
    /// 1 - D
    /// 2 - L
    /// 3 - R
    /// 4 - A
    /// 5 - B
    /// 6 - >
    /// 7 - <
    /// 8 - $
    /// 9 - +
    /// 10 - ^
    /// 11 - (
    /// 12 - L
    /// 13 - R
    /// 14 - )
    /// 15 - X
    /// 16 - Y
    /// </summary>
    private static Emoji[] _emojis = new Emoji[]
    {
        new Emoji((char)117, 0, 0), //U
        new Emoji((char)100, 1, 0), //D
        new Emoji((char)108, 2, 0), //L
        new Emoji((char)114, 3, 0), //R
        new Emoji((char)65, 4, 0), //A
        new Emoji((char)66, 5, 0), //B
        new Emoji((char)62, 6, 0), //>
        new Emoji((char)60, 7, 0), //<

        new Emoji((char)36, 0, 1), //$
        new Emoji((char)43, 1, 1), //+
        new Emoji((char)94, 2, 1), //^
        new Emoji((char)40, 3, 1), //(
        new Emoji((char)76, 4, 1), //L
        new Emoji((char)82, 5, 1), //R
        new Emoji((char)41, 6, 1), //)

        new Emoji((char)88, 0, 2), //X
        new Emoji((char)89, 1, 2), //Y
    };

    public static bool IsInitialized
    {
        get { return _isInitialized; }
    }

    public static void Init()
    {
        _emojisIds = new Dictionary<char, int>(_emojis.Length);
        for (int i = 0; i < _emojis.Length; i++)
        {
            _emojisIds.Add(_emojis[i].Tag, i);
        }
        _builder = new StringBuilder(255);

        _isInitialized = true;
    }

    /// <summary>
    /// Expects four vertices per character of text, with vertex 0 at the top of the letter and
    /// vertex 3 at its bottom. The emoji arrays are filled from index 0 on each call and need room
    /// for four vertices, four UVs and six triangle indices per tag. emojiLetterIds is only
    /// appended to.
    /// </summary>
    public static void FormatEmoji(string text,
        ref Vector3[] vertices,
        ref List<int> emojiLetterIds, ref int[] emojiTriangles, ref Vector3[] emojiVertices, ref Vector2[] emojiUVs)
    {
        char letter;

        char tag;
        int emojiId;
        bool isReadingEmojiTag = false;
        int emojiVertersStart = 0;
        int emojiTrianglesStart = 0;

        _builder.Remove(0, _builder.Length);
        for (int i = 0; i < text.Length;)
        {
            if (text[i] == _emojiBracket_Open)
            {
                // The character after '{' picks the emoji; a character absent from the lookup
                // makes the indexer throw KeyNotFoundException.
                tag = text[i + 1];
                emojiId = _emojisIds[tag];

                emojiLetterIds.Add(i);

                // The icon is a square as tall as the '{' letter, centred between the left edge of
                // '{' and vertex 1 of the third letter. Example: '{' starting at x = 10 with
                // height 8, and a third letter whose vertex 1 is at x = 30, give centre 20 and
                // corners at x = 16 and 24.
                float letterHeight = vertices[i * 4].y - vertices[i * 4 + 3].y;
                float iconBottomY = vertices[i * 4 + 3].y;
                float iconCenterX = vertices[i * 4].x + (vertices[(i + 2) * 4 + 1].x - vertices[i * 4].x) * 0.5f;
                emojiVertices[emojiVertersStart] = new Vector3(iconCenterX - letterHeight * 0.5f, iconBottomY + letterHeight);
                emojiVertices[emojiVertersStart + 1] = new Vector3(iconCenterX + letterHeight * 0.5f, iconBottomY + letterHeight);
                emojiVertices[emojiVertersStart + 2] = new Vector3(iconCenterX + letterHeight * 0.5f, iconBottomY);
                emojiVertices[emojiVertersStart + 3] = new Vector3(iconCenterX - letterHeight * 0.5f, iconBottomY);

                // Two triangles, 0-1-2 and 0-2-3, cover the quad in its vertex order: top-left,
                // top-right, bottom-right, bottom-left.
                emojiTriangles[emojiTrianglesStart] = emojiVertersStart;
                emojiTriangles[emojiTrianglesStart + 1] = emojiVertersStart + 1;
                emojiTriangles[emojiTrianglesStart + 2] = emojiVertersStart + 2;
                emojiTriangles[emojiTrianglesStart + 3] = emojiVertersStart;
                emojiTriangles[emojiTrianglesStart + 4] = emojiVertersStart + 2;
                emojiTriangles[emojiTrianglesStart + 5] = emojiVertersStart + 3;

                for (int j = 0; j < 4; j++)
                {
                    emojiUVs[emojiVertersStart + j] = _emojis[emojiId].UVs[j];
                }

                emojiVertersStart += 4;
                emojiTrianglesStart += 6;

                //- Empty letters.
                for (int j = i; j < i + 3; j++)
                {
                    // Pulling the other three corners onto corner 0 leaves each tag letter's quad
                    // with zero area, so it renders nothing.
                    vertices[j * 4 + 1] = vertices[j * 4];
                    vertices[j * 4 + 2] = vertices[j * 4];
                    vertices[j * 4 + 3] = vertices[j * 4];
                }

                // Skips the bracket, the tag character and the character after it, without
                // checking that this last one is the closing bracket.
                i += 3;
            }
            else
            {
                i++;
            }
        }
    }

    public class Emoji
    {
        /// <summary>
        /// Columns and rows are both divided by this, so each cell spans 1/8 of the texture in each
        /// direction.
        /// </summary>
        private const int _grid_Width = 8;

        public char Tag;
        public UnityEngine.Vector2[] UVs;

        public Emoji(char tag, int grid_X, int grid_Y)
        {
            Tag = tag;

            // The UVs follow the quad's vertex order, with the top row at grid_Y + 1. For example,
            // cell (3, 1) spans u from 0.375 to 0.5 and v from 0.125 to 0.25.
            UVs = new UnityEngine.Vector2[]
            {
            new Vector2((float)grid_X / _grid_Width, (float)(grid_Y + 1) / _grid_Width),
            new Vector2((float)(grid_X + 1) / _grid_Width, (float)(grid_Y + 1) / _grid_Width),
            new Vector2((float)(grid_X + 1) / _grid_Width, (float)grid_Y / _grid_Width),
            new Vector2((float)grid_X / _grid_Width, (float)grid_Y / _grid_Width)
            };
        }
    }
}
