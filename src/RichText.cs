/*
 * Lays out a string with Unity's TextGenerator into a fixed-size glyph mesh plus a separate emoji
 * mesh, then reveals it symbol by symbol. Init allocates every buffer once and must run before any
 * other call. ShowText fills both meshes with all alpha at zero and resets the reveal state.
 * UpdateText, called each frame, then advances a reveal index on a timer and fades each revealed
 * symbol in on its own timer, holding at listed pause indices. ShowTextImmediately builds the same
 * meshes at the generator's colours and marks the text shown at once.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

//////////////////////////////////////////////////////////////////
// Provides a way to show given text elements with a 
// delay between symbols, fading each symbol in separately.

public class RichText : MonoBehaviour
{
	/// <summary>
	/// Buffer capacity: 140 glyph quads of four vertices and six indices each, and 16 emoji quads;
	/// generated vertices beyond this are not copied into the mesh.
	/// </summary>
	private const int _maxLetterCount = 140;
	private const int _maxEmojiCount = 16;
	/// <summary>
	/// Seconds a single symbol or emoji takes to go from transparent to opaque.
	/// </summary>
	private const float _symbolShowTime = 0.25f;
	private const float _emojiShowTime = 0.25f;
	/// <summary>
	/// Seconds between revealing consecutive symbols; the next constant is how long the reveal
	/// holds at a pause index.
	/// </summary>
	private const float _showPauseTime = 0.005f;
	private const float _textPauseTime = 0.5f;

	[SerializeField] protected Font _font;
	[SerializeField] protected Color32 _fontColor;
	[SerializeField] protected TextAnchor _textAnchor;
	[SerializeField] protected AnimationCurve _showCurve;
	[Header("Emoji")]
	[SerializeField] protected Material _emojiMaterial;
	[SerializeField] protected CanvasRenderer _emojiRenderer;

	protected RectTransform _transform;
	protected Mesh _mesh;
	[SerializeField] protected Mesh _emojiMesh;
	
	protected CanvasRenderer _renderer;
	protected TextGenerator _textGen;
	protected TextGenerationSettings _defTextGenSettings;

	protected Action _shownCallback;

	/// <summary>
	/// Per-symbol start and end positions interpolated by UpdateSymbols_Scale; ShowText clears
	/// them.
	/// </summary>
	protected List<Vector3> _startVerts;
	protected List<Vector3> _endVerts;
	protected List<Vector3> _startEmojiVerts;
	protected List<Vector3> _endEmojiVerts;
	protected Vector3[] _verts;
	protected int[] _inds;
	protected Color32[] _colors;
	protected Vector2[] _uvs;
	
	protected Vector3[] _emojiVerts;
	protected int[] _emojiInds;
	protected Color32[] _emojiColors;
	protected Vector2[] _emojiUVs;
	
	protected List<int> _emojiLetterIds;
	protected List<int> _textPauseIds;

	/// <summary>
	/// Count of symbols revealed so far; symbol i animates only while i &lt; _showInd. _showTs
	/// holds each symbol's fade progress in 0..1.
	/// </summary>
	protected int _showInd;
	protected float[] _showTs;
	protected float[] _showEmojiTs;
	/// <summary>
	/// Accumulated reveal time in units of the current interval; each whole unit reveals one more
	/// symbol.
	/// </summary>
	protected float _showPauseT;
	protected bool _isShown;
	protected bool _isTextPause;

	protected float _curVertCount;
	protected TextGenerationSettings _curTextGenSettings;

	/// <summary>
	/// Reused scratch vertex for copying generator output.
	/// </summary>
	protected UIVertex _tVertex = new UIVertex();
	
	public bool IsShown { get { return _isShown; } }

	public virtual void Init(Action shownCallback)
	{
		_shownCallback = shownCallback;
		
		// Every buffer is allocated here once and reused afterwards, so text over capacity is
		// truncated rather than grown.
		_startVerts = new List<Vector3>(_maxLetterCount*4);
		_endVerts = new List<Vector3>(_maxLetterCount*4);
		_startEmojiVerts = new List<Vector3>(_maxEmojiCount*4);
		_endEmojiVerts = new List<Vector3>(_maxEmojiCount*4);
		_verts = new Vector3[_maxLetterCount*4];
		_colors = new Color32[_maxLetterCount*4];
		_uvs = new Vector2[_maxLetterCount*4];
		_inds = new int[_maxLetterCount*6];
		
		_emojiVerts = new Vector3[_maxEmojiCount*4];
		_emojiUVs = new Vector2[_maxEmojiCount*4];
		_emojiColors = new Color32[_maxEmojiCount*4];
		_emojiInds = new int[_maxEmojiCount*6];
		_emojiLetterIds = new List<int>(_maxEmojiCount);

		_mesh = new Mesh();
		_emojiMesh = new Mesh();

		_transform = GetComponent<RectTransform>();
	
		_textGen = new TextGenerator(255);
		_defTextGenSettings = new TextGenerationSettings();
		_defTextGenSettings.textAnchor = _textAnchor;
		_defTextGenSettings.color = _fontColor;
		// Layout size is read from the RectTransform at this moment; later resizes of the rect are
		// not picked up by these settings.
		_defTextGenSettings.generationExtents = _transform.rect.size;
		_defTextGenSettings.pivot = _transform.pivot;
		_defTextGenSettings.richText = true;
		_defTextGenSettings.font = _font;
		_defTextGenSettings.verticalOverflow = VerticalWrapMode.Overflow;
		_defTextGenSettings.horizontalOverflow = HorizontalWrapMode.Wrap;
		_defTextGenSettings.lineSpacing = 1.0F;
		_defTextGenSettings.generateOutOfBounds = true;
		_defTextGenSettings.resizeTextForBestFit = false;
		_defTextGenSettings.scaleFactor = 1.0F;

		// TextGenerationSettings is a struct, so this is a copy and later edits to either one do
		// not affect the other.
		_curTextGenSettings = _defTextGenSettings;

		_renderer = GetComponent<CanvasRenderer>();
	}

	public virtual void ShowText(string text, List<int> pauseIds, bool isWhisper)
	{
		ShowText(text, pauseIds);
	}
	
	public virtual void ShowText(string text, List<int> pauseIds)
	{
		// The list is kept by reference and UpdateText removes indices from it as pauses are
		// consumed, so the caller's list loses each matched entry.
		_textPauseIds = pauseIds;
		_textGen.Populate(text, _curTextGenSettings);
		
		_startVerts.Clear();
		_endVerts.Clear();
		_startEmojiVerts.Clear();
		_endEmojiVerts.Clear();
		
		_curVertCount = _textGen.vertexCount;
		
		// Copies generator vertices into the fixed buffers and zeroes the rest, so glyphs left
		// from longer earlier text become invisible degenerate quads at the origin.
		for(int i = 0; i < _colors.Length; i++)
		{
			if(i < _curVertCount)
			{
				_tVertex = _textGen.verts[i];
				_colors[i] = _tVertex.color;
				_verts[i] = _tVertex.position;
				_uvs[i] = _tVertex.uv0;
			}
			else
			{
				_colors[i] = Utils.Color32_Clear;
				_verts[i] = Vector3.zero;
				_uvs[i] = Vector2.zero;
			}
		}
		
		_emojiLetterIds.Clear();
		TextManager.FormatEmoji(text, ref _verts, ref _emojiLetterIds, ref _emojiInds, ref _emojiVerts, ref _emojiUVs);
		
		for(int i = 0; i < _emojiVerts.Length; i++)
		{
			_emojiColors[i] = _fontColor;
		}
		
		// The emoji buffers get lengths for exactly the emoji found: six indices and four vertices
		// per entry in _emojiLetterIds.
		Utils.UpdateArray(ref _emojiInds, _emojiLetterIds.Count*6);
		Utils.UpdateArray(ref _emojiVerts, _emojiLetterIds.Count*4);
		Utils.UpdateArray(ref _emojiColors, _emojiLetterIds.Count*4);
		Utils.UpdateArray(ref _emojiUVs, _emojiLetterIds.Count*4);
		
		// All alpha starts at zero so nothing shows until UpdateText reveals it; the other colour
		// channels keep the generator's values.
		for(int i = 0; i < _colors.Length; i++)
		{
			_colors[i].a = 0;
		}
		
		for(int i = 0; i < _emojiColors.Length; i++)
		{
			_emojiColors[i].a = 0;
		}
		
		_mesh.Clear();
		_mesh.vertices = _verts;
		_mesh.colors32 = _colors;
		_mesh.uv = _uvs;
		
		_emojiMesh.Clear();
		_emojiMesh.vertices = _emojiVerts;
		_emojiMesh.triangles = _emojiInds;
		_emojiMesh.colors32 = _emojiColors;
		_emojiMesh.uv = _emojiUVs;
		_emojiMesh.RecalculateBounds();
		
		// One quad of six indices per four generated vertices, e.g. 40 vertices give 60 indices.
		UpdateTriangles(_textGen.vertexCount/4*6);
		
		UpdateRenderer();
		
		// One fade timer per character of the string, including any rich-text tag characters, so
		// the reveal steps through string characters.
		_showTs = new float[text.Length];
		
		for(int i = 0; i < _showTs.Length; i++)
		{
			_showTs[i] = 0.0F;
		}
		
		_showEmojiTs = new float[_emojiLetterIds.Count];
		
		for(int i = 0; i < _showEmojiTs.Length; i++)
		{
			_showEmojiTs[i] = 0.0F;
		}
		
		_showInd = 0;
		_isShown = false;
	}

	/// <summary>
	/// Unlike ShowText, alpha is left as generated, pause ids and timers are untouched, and the
	/// index count comes from characterCount rather than vertexCount.
	/// </summary>
	public virtual void ShowTextImmediately(string text)
	{
		_textGen.Populate(text, _curTextGenSettings);
		_curVertCount = _textGen.vertexCount;
		
		for(int i = 0; i < _colors.Length; i++)
		{
			if(i < _curVertCount)
			{
				_tVertex = _textGen.verts[i];
				_colors[i] = _tVertex.color;
				_verts[i] = _tVertex.position;
				_uvs[i] = _tVertex.uv0;
			}
			else
			{
				_colors[i] = Utils.Color32_Clear;
				_verts[i] = Vector3.zero;
				_uvs[i] = Vector2.zero;
			}
		}
		
		_emojiLetterIds.Clear();
		TextManager.FormatEmoji(text, ref _verts, ref _emojiLetterIds, ref _emojiInds, ref _emojiVerts, ref _emojiUVs);
		
		for(int i = 0; i < _emojiVerts.Length; i++)
		{
			_emojiColors[i] = _fontColor;
		}
		
		Utils.UpdateArray(ref _emojiInds, _emojiLetterIds.Count*6);
		Utils.UpdateArray(ref _emojiVerts, _emojiLetterIds.Count*4);
		Utils.UpdateArray(ref _emojiColors, _emojiLetterIds.Count*4);
		Utils.UpdateArray(ref _emojiUVs, _emojiLetterIds.Count*4);
		
		_mesh.Clear();
		_mesh.vertices = _verts;
		_mesh.colors32 = _colors;
		_mesh.uv = _uvs;

		_emojiMesh.Clear();
		_emojiMesh.vertices = _emojiVerts;
		_emojiMesh.triangles = _emojiInds;
		_emojiMesh.colors32 = _emojiColors;
		_emojiMesh.uv = _emojiUVs;
		_emojiMesh.RecalculateBounds();
		
		UpdateTriangles(_textGen.characterCount*6);
		
		UpdateRenderer();
		
		_isShown = true;
	}

	/// <summary>
	/// Reassigns material and mesh on both renderers; UpdateText calls this every frame so mesh
	/// edits appear.
	/// </summary>
	protected virtual void UpdateRenderer()
	{
		_renderer.Clear();
		_renderer.materialCount = 1;
		_renderer.SetMaterial(_font.material, null);
		_renderer.SetMesh(_mesh);
		
		_emojiRenderer.Clear();
		_emojiRenderer.materialCount = 1;
		_emojiRenderer.SetMaterial(_emojiMaterial, null);
		_emojiRenderer.SetMesh(_emojiMesh);
	}

	/// <summary>
	/// Writes triangles (0,1,2) and (0,2,3) per quad; the body advances i by five and the loop by
	/// one, so each pass fills six indices while vertInd moves by four. Slots at or past
	/// indicesCount become all-zero degenerate triangles. Example: indicesCount 12 fills indices
	/// 0..11 for vertices 0..7 and zeroes the rest. Needs _inds.Length to be a multiple of six.
	/// </summary>
	protected void UpdateTriangles(int indicesCount)
	{
		int vertInd = 0;
		
		for(int i = 0; i < _inds.Length; i++)
		{
			if(i < indicesCount)
			{
				_inds[i++] = vertInd + 0;
				_inds[i++] = vertInd + 1;
				_inds[i++] = vertInd + 2;
				
				_inds[i++] = vertInd + 0;
				_inds[i++] = vertInd + 2;
				_inds[i] = vertInd + 3;
			}
			else
			{
				_inds[i++] = 0;
				_inds[i++] = 0;
				_inds[i++] = 0;
				
				_inds[i++] = 0;
				_inds[i++] = 0;
				_inds[i] = 0;
			}
			
			vertInd += 4;
		}
		
		_mesh.triangles = _inds;
		_mesh.RecalculateBounds();
	}
	
	/// <summary>
	/// Grows each revealed symbol's quad: vertex 1 moves from start to end, vertex 0 moves only in
	/// y, vertex 2 only in x, and vertex 3 stays put. With curve value 0.5, start (0,0) and end
	/// (10,20), vertex 1 lands at (5,10). Emoji do the same once their letter index is revealed.
	/// </summary>
	protected void UpdateSymbols_Scale()
	{
		for(int i = 0; i < _showInd; i++)
		{
			if(_showTs[i] < 1.0F)
			{
				_showTs[i] += Time.deltaTime/_symbolShowTime;
				
				if(_showTs[i] > 1.0F)
				{
					_showTs[i] = 1.0F;
				}
				
				_verts[i*4 + 0].x = _startVerts[i].x;
				_verts[i*4 + 0].y = _startVerts[i].y + (_endVerts[i].y - _startVerts[i].y)*_showCurve.Evaluate(_showTs[i]);
				
				_verts[i*4 + 1] = _startVerts[i] + (_endVerts[i] - _startVerts[i])*_showCurve.Evaluate(_showTs[i]);
				
				_verts[i*4 + 2].x = _startVerts[i].x + (_endVerts[i].x - _startVerts[i].x)*_showCurve.Evaluate(_showTs[i]);
				_verts[i*4 + 2].y = _startVerts[i].y;
			}
		}
		
		for(int i = 0; i < _emojiLetterIds.Count; i++)
		{
			if(_emojiLetterIds[i] < _showInd && _showEmojiTs[i] < 1.0F)
			{
				_showEmojiTs[i] += Time.deltaTime/_emojiShowTime;
				
				if(_showEmojiTs[i] > 1.0F)
				{
					_showEmojiTs[i] = 1.0F;
				}
				
				_emojiVerts[i*4 + 0].x = _startEmojiVerts[i].x;
				_emojiVerts[i*4 + 0].y = _startEmojiVerts[i].y + (_endEmojiVerts[i].y - _startEmojiVerts[i].y)*_showCurve.Evaluate(_showEmojiTs[i]);
				
				_emojiVerts[i*4 + 1] = _startEmojiVerts[i] + (_endEmojiVerts[i] - _startEmojiVerts[i])*_showCurve.Evaluate(_showEmojiTs[i]);
				
				_emojiVerts[i*4 + 2].x = _startEmojiVerts[i].x + (_endEmojiVerts[i].x - _startEmojiVerts[i].x)*_showCurve.Evaluate(_showEmojiTs[i]);
				_emojiVerts[i*4 + 2].y = _startEmojiVerts[i].y;
			}
		}
		
		_mesh.vertices = _verts;
		
		_emojiMesh.vertices = _emojiVerts;
	}
	
	/// <summary>
	/// Adds frame time to each revealed, unfinished timer; at 60 fps that is about 0.067 per frame,
	/// so a symbol takes roughly 15 frames. Alpha is the timer scaled to 0..255 and truncated, e.g.
	/// 0.5 gives 127.
	/// </summary>
	protected void UpdateSymbols_Alpha()
	{
		byte value = 0;
		
		for(int i = 0; i < _showInd; i++)
		{
			if(_showTs[i] < 1.0F)
			{
				_showTs[i] += Time.deltaTime/_symbolShowTime;
				
				if(_showTs[i] > 1.0F)
				{
					_showTs[i] = 1.0F;
				}
				
				value = (byte)Mathf.Lerp(0.0F, 255.0F, _showTs[i]);
				
				// Only the first 140 symbols have vertices in the colour buffer; later timers
				// still advance but write nothing.
				if(i < _maxLetterCount)
				{
					_colors[i*4 + 0].a = value;
					_colors[i*4 + 1].a = value;
					_colors[i*4 + 2].a = value;
					_colors[i*4 + 3].a = value;
				}
			}
		}
		
		for(int i = 0; i < _emojiLetterIds.Count; i++)
		{
			// An emoji starts fading once the letter index it is attached to has been revealed.
			if(_emojiLetterIds[i] < _showInd && _showEmojiTs[i] < 1.0F)
			{
				_showEmojiTs[i] += Time.deltaTime/_emojiShowTime;
				
				if(_showEmojiTs[i] > 1.0F)
				{
					_showEmojiTs[i] = 1.0F;
				}
				
				value = (byte)Mathf.Lerp(0.0F, 255.0F, _showEmojiTs[i]);
				
				_emojiColors[i*4 + 0].a = value;
				_emojiColors[i*4 + 1].a = value;
				_emojiColors[i*4 + 2].a = value;
				_emojiColors[i*4 + 3].a = value;
			}
		}
		
		_mesh.colors32 = _colors;
		
		_emojiMesh.colors32 = _emojiColors;
	}

	/// <summary>
	/// Advances the reveal clock, updates alpha and both renderers, and reports completion. Must
	/// follow ShowText so that _showTs and _textPauseIds exist.
	/// </summary>
	public void UpdateText()
	{
		// At 0.005 s per symbol and 60 fps the clock gains about 3.3 per frame, so several symbols
		// are revealed in one call.
		_showPauseT += Time.deltaTime/(_isTextPause?_textPauseTime:_showPauseTime);
		
		while(_showPauseT >= 1.0F)
		{
			// Index before stepping; pause ids are matched against this value.
			int showInd = _showInd;
			
			if(_isTextPause)
			{
				_isTextPause = false;
			}
			
			_showPauseT -= 1.0F;
			_showInd += 1;
			
			if(_showInd > _showTs.Length)
			{
				_showInd = _showTs.Length;
			}
			
			// A match undoes the step, resets the clock and switches to the 0.5 s interval. One
			// occurrence of the id is removed, so the next step passes that index. Resetting to
			// zero also ends the loop for this frame.
			if(_textPauseIds.Count > 0 && _textPauseIds.Contains(showInd))
			{
				_showPauseT = 0.0F;
				_isTextPause = true;
				
				_textPauseIds.Remove(showInd);
				
				_showInd = showInd;
			}
		}

		UpdateSymbols_Alpha();

		UpdateRenderer();
		
		// Done when every symbol is revealed and the last one's fade has reached 1, or at once for
		// empty text. The condition stays true, so each later call invokes the callback again.
		if(_showInd == _showTs.Length && (_showTs.Length == 0 || _showTs[_showTs.Length - 1] == 1.0F))
		{
			_isShown = true;
			
			if(_shownCallback != null)
			{
				_shownCallback();
			}
		}
	}

	public void Clear()
	{
		_renderer.Clear();
	}
	
	public float GetTextHeight(string text)
	{
		// Height the string would need under the current layout settings.
		return _textGen.GetPreferredHeight(text, _curTextGenSettings);
	}
}
