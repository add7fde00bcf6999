/*
 * Draws a speech bubble as two procedural meshes, a nine-vertex fan for the body and a
 * three-vertex tail, that points at a speaker's spot on a panel, scales in, types out a line, and
 * scales out again. The owner sets shared panel size and show curve with InitStatic, calls Init
 * per bubble, starts lines with ShowDialogLine, and feeds target points with SetDialogPoint. Each
 * frame it drives CheckPanelState, AdjustDialogPanel and CheckVisible. A small state machine
 * (SHOWING, TEXTING, IDLE, HIDING) advances _showT between 0 and 1, and callbacks report line
 * start, line end and hiding with the speaker id.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

public class TextBubble : MonoBehaviour
{
    private const float _nameBorder = 50f;
    private const float _pronounsBorder = 10f;
    
    /// <summary>
    /// Shader float that receives the combined alpha in CheckVisible, on both mesh property blocks
    /// and on the name and pronoun materials.
    /// </summary>
    private const string _visibilityName = "_Visibility";
    private const string _maskColorName = "_ColorBubble";

    /// <summary>
    /// Fraction of the gap to the target distance that AdjustDialogPanel closes per call unless
    /// asked to set instantly.
    /// </summary>
    private const float _dialogPanelAdjustCoef = 0.14f;
    private const float _bubbleTailAdjustCoef = 1f;
    private const float _defaultDialogPanelDistance = 400f;
    private const float _defaultTailHalfWidth = 75f;
    /// <summary>
    /// Bubble radius in the panel's unscaled units; GetBubbleRadius and the gizmo multiply it by
    /// the current scale.
    /// </summary>
    private const float _defaultBubbleRadius = 325f;
    /// <summary>
    /// Show and hide each take 0.25 s, and the skip timer in OnText uses the same rate.
    /// </summary>
    private const float _showTime = 0.25f;
    private const float _letterShowTime = 0.04f;
    private const float _bgSpeed = 1f;
    private const float _pauseTime = 1f;
    private const float _nonSkipTime = 0.25f;
    private const float _nextIconDeltaX = 4f;
    private const float _bubbleTransitionTime = 0.4f;
    
    /// <summary>
    /// CheckVisible eases _visA toward the visible or invisible alpha by this fraction on every
    /// call.
    /// </summary>
    private const float _visibilityCoef = 0.3f;
    private const float _visibleAlpha = 1f;
    private const float _invisibleAlpha = 0.15f;
    
    /// <summary>
    /// Each cut corner of the bubble outline gets its own random inset from this range.
    /// </summary>
    private const float _minBubbleCornerCut = 10f;
    private const float _maxBubbleCornerCut = 25f;
    
    /// <summary>
    /// Shared by every bubble; SetDialogPoint scales normalized points by it into panel coordinates
    /// centered on the middle of the panel.
    /// </summary>
    private static Vector2 _panelSize;
    /// <summary>
    /// Shared by every bubble and evaluated at _showT for scale and distance, so InitStatic must
    /// run before any bubble starts showing.
    /// </summary>
    private static AnimationCurve _showCurve;

    /// <summary>
    /// IDLE means the full line is on screen and nothing advances until a new line or a hide.
    /// </summary>
    private enum DIALOG_PANEL_STATE
    {
        SHOWING,
        TEXTING,
        HIDING,
        IDLE
    }

    [SerializeField] private MeshFilter _tailMeshFilter;
    [SerializeField] private MeshFilter _bubbleMeshFilter;
    [SerializeField] private RectTransform _dialogPanelT;
    [SerializeField] private RectTransform _textContainerT;
    [SerializeField] private Image _bg;
    [SerializeField] private BubbleText _textField;
    [SerializeField] private RectTransform _nextIconT;
    [SerializeField] private RectTransform _closeIconT;
    
    [Space(10f)]
    [SerializeField] private RectTransform _nameContainerT;
    [SerializeField] private BubbleNameText _nameText;
    [SerializeField] private Image _nameBg;

    [Space(10f)]
    [SerializeField] private RectTransform _pronounsContainerT;
    [SerializeField] private BubbleNameText _pronounsText;
    [SerializeField] private Image _pronounsBg;

    [Space(10f)]
    [SerializeField] private AnimationCurve _distanceCurve;
    [SerializeField] private AnimationCurve _distanceAlphaCurve;
    
    private Mesh _tailMesh;
    private Mesh _bubbleMesh;
    
    private Vector3[] _tailVertices;
    private Vector3[] _bubbleVertices;
    /// <summary>
    /// Start and end shapes of the outline morph, blended by _bubbleT in AdjustDialogPanel.
    /// </summary>
    private Vector3[] _lastBubbleVertices;
    private Vector3[] _newBubbleVertices;

    private Renderer _tailMeshRenderer;
    private Renderer _bubbleMeshRenderer;

    private Material _nameBgMaterial;
    private Material _pronounsBgMaterial;

    private Image _nextIcon;
    private Image _closeIcon;

    private Vector2 _initialNextIconPos;
    
    private string _text;

    private int _curTextId;
    /// <summary>
    /// -1 means no speaker; Hide only fires the hidden callback for ids of 0 or more.
    /// </summary>
    private int _curCharId = -1;
    private int _curLetterId;
    /// <summary>
    /// 0 is fully collapsed and 1 fully shown; OnShow raises it and OnHide lowers it.
    /// </summary>
    private float _showT;
    private float _curOffset;
    private bool _isWithPause;
    private bool _isWindowShown;
    private bool _isFullText;
    private DialogPanel.DialogLineState _lineState;

    /// <summary>
    /// Counts up during texting at 1/_showTime per second; a skip reveals the text only once it
    /// reaches 1, after 0.25 s.
    /// </summary>
    private float _skipT;
    /// <summary>
    /// Morph progress of the outline; 1 means no morph is running.
    /// </summary>
    private float _bubbleT;

    private float _minDistance;
    private float _maxDistance;
    private DIALOG_PANEL_STATE _curPanelState;
    
    /// <summary>
    /// Per-line direction from ShowDialogLine or SetBubblePosition; SetDialogPoint copies it into
    /// _direction unless the point lies off the panel.
    /// </summary>
    private Vector2 _bubbleDirection;
    private Vector2 _direction;
    /// <summary>
    /// Target point in centered panel coordinates; the tail apex sits here.
    /// </summary>
    private Vector2 _point;
    
    private float _tailHalfWidth;
    
    private Action<int> _endLineCallback;
    private Action<int> _startLineCallback;
    private Action<int> _hiddenCallback;

    private bool _isActive;
    /// <summary>
    /// OnShow applies scale only after AdjustDialogPanel has placed the panel once, though _showT
    /// keeps advancing meanwhile.
    /// </summary>
    private bool _isPositionSet;
    private bool _hasDialogPoint;
    
    private float _curBubbleScale;
    private float _curDialogPanelDistance;

    private Vector2 _initialBubblePos;

    private bool _isVisible = true;
    private float _visA = 1f;

    private MaterialPropertyBlock _matBlock;

    private Vector2 _prevPoint;

    private TextGenerator _textGen;
    private TextGenerationSettings _textGenSettings_Name;
    private TextGenerationSettings _textGenSettings_Pronouns;
    
    private GameObject _nameContainerGO;

    /// <summary>
    /// Multiplied into the alpha in CheckVisible and only set in SetDialogPoint.
    /// </summary>
    private float _curDistanceAlpha;

    private bool _isAmbientTalk;

    /// <summary>
    /// The text container width on every line comes from the dialog panel's sizeDelta as it was at
    /// Init.
    /// </summary>
    private Vector2 _initialPanelSize;

    public bool IsActive { get => _isActive; }
    public int CharId { get => _curCharId; }
    public bool IsAmbientTalk { get => _isAmbientTalk; }
    
    public float MinDistance { get => _minDistance; }
    public float MaxDistance { get => _maxDistance; }

    /// <summary>
    /// Draws the bubble radius in world units by applying the panel's own x scale and its
    /// grandparent's x scale.
    /// </summary>
    private void OnDrawGizmos()
    {
        Gizmos.color = Color.cyan;
        Gizmos.DrawWireSphere(_dialogPanelT.position, _defaultBubbleRadius * _dialogPanelT.localScale.x * _dialogPanelT.parent.parent.localScale.x);
    }

    public static void InitStatic(Vector2 panelSize, AnimationCurve showCurve)
    {
        _panelSize = panelSize;
        _showCurve = showCurve;
    }

    public static void UpdatePanelSize(Vector2 panelSize)
    {
        _panelSize = panelSize;
    }

    /// <summary>
    /// One-time setup that must precede every other instance call. It ends with Hide, which fires
    /// no hidden callback because _curCharId is still -1.
    /// </summary>
    public void Init(Action<int> startLineCallback, Action<int> endLineCallback, Action<int> textBubbleHiddenCallback)
    {
        _startLineCallback = startLineCallback;
        _endLineCallback = endLineCallback;
        _hiddenCallback = textBubbleHiddenCallback;
        
        _nextIcon = _nextIconT.GetComponent<Image>();
        _closeIcon = _closeIconT.GetComponent<Image>();

        _nameText.Init();

        _nextIcon.enabled = false;
        _closeIcon.enabled = false;

        _tailMeshRenderer = _tailMeshFilter.GetComponent<Renderer>();
        _bubbleMeshRenderer = _bubbleMeshFilter.GetComponent<Renderer>();
        
        // Each bubble gets its own copies of the name and pronoun materials, so SetColor and
        // SetFloat in SetName and CheckVisible don't change other bubbles.
        _nameBgMaterial = Instantiate(_nameBg.material);
        _nameBg.material = _nameBgMaterial;
        
        _pronounsBgMaterial = Instantiate(_pronounsBg.material);
        _pronounsBg.material = _pronounsBgMaterial;

        _initialPanelSize = _dialogPanelT.sizeDelta;

        // init tail mesh vertices
        _tailMesh = new Mesh();
        // All three tail vertices start at the origin; AdjustDialogPanel, SetBubblePosition and
        // ResetPanelSize rewrite them later.
        _tailVertices = new Vector3[3]
        {
            Vector3.zero, Vector3.zero, Vector3.zero
        };
        _tailMesh.vertices = _tailVertices;
        _tailMesh.triangles = new int[3]
        {
            0, 1, 2
        };
        _tailMeshFilter.sharedMesh = _tailMesh;
        
        // init bubble mesh vertices
        _bubbleMesh = new Mesh();
        _bubbleVertices = new Vector3[9];
        _lastBubbleVertices = new Vector3[9];
        _newBubbleVertices = new Vector3[9];
        // Writes the vertices to the mesh before triangles are assigned, because Unity rejects
        // triangle indices beyond the current vertex count.
        SetBubbleVertices(false);
        
        // Builds a fan around center vertex 0: triangles (i, 0, i+1) for i = 1 to 7, e.g. (1, 0,
        // 2), then the closing (8, 0, 1), giving 8 triangles and 24 indices.
        int n = 0;
        int[] triangles = new int[(_bubbleVertices.Length - 1) * 3];
        for (int i = 1; i < _bubbleVertices.Length - 1; i++)
        {
            triangles[n * 3] = i;
            triangles[n * 3 + 1] = 0;
            triangles[n * 3 + 2] = i + 1;
            n++;
        }
        triangles[n * 3 + 0] = _bubbleVertices.Length - 1;
        triangles[n * 3 + 1] = 0;
        triangles[n * 3 + 2] = 1;

        _bubbleMesh.triangles = triangles;
        _bubbleMeshFilter.sharedMesh = _bubbleMesh;

        _matBlock = new MaterialPropertyBlock();

        // The text field calls OnTextShown once it has typed the whole line.
        _textField.Init(OnTextShown);

        _nameContainerGO = _nameContainerT.gameObject;

        // Used only to measure the name and pronoun widths in SetName and SetPronouns.
        _textGen = new TextGenerator(100);

        InitNameTextGenSettings();
        InitPronounsTextGenSettings();
        
        Hide();
    }
    
    /// <summary>
    /// Copies font, color, pivot and spacing from the name label so GetPreferredWidth measures text
    /// as the label draws it. The scale factor of 1 keeps the measure in unscaled units.
    /// </summary>
    private void InitNameTextGenSettings()
    {
        _textGenSettings_Name = new TextGenerationSettings();
        // Name
        _textGenSettings_Name.textAnchor = TextAnchor.UpperLeft;
        _textGenSettings_Name.color = _nameText.Text.color;
        _textGenSettings_Name.pivot = _nameText.Text.rectTransform.pivot;
        _textGenSettings_Name.richText = true;
        _textGenSettings_Name.font = _nameText.Text.font;
        _textGenSettings_Name.verticalOverflow = VerticalWrapMode.Overflow;
        _textGenSettings_Name.horizontalOverflow = HorizontalWrapMode.Wrap;                
        _textGenSettings_Name.generationExtents = _nameContainerT.sizeDelta;
        _textGenSettings_Name.lineSpacing = _nameText.Text.lineSpacing;
        _textGenSettings_Name.generateOutOfBounds = true;
        _textGenSettings_Name.resizeTextForBestFit = false;
        _textGenSettings_Name.scaleFactor = 1f;
    }

    private void InitPronounsTextGenSettings()
    {
        _textGenSettings_Pronouns = new TextGenerationSettings();
        _textGenSettings_Pronouns.textAnchor = TextAnchor.UpperLeft;
        _textGenSettings_Pronouns.color = _pronounsText.Text.color;
        _textGenSettings_Pronouns.pivot = _pronounsText.Text.rectTransform.pivot;
        _textGenSettings_Pronouns.richText = true;
        _textGenSettings_Pronouns.font = _pronounsText.Text.font;
        _textGenSettings_Pronouns.verticalOverflow = VerticalWrapMode.Overflow;
        _textGenSettings_Pronouns.horizontalOverflow = HorizontalWrapMode.Wrap;                
        _textGenSettings_Pronouns.generationExtents = _pronounsContainerT.sizeDelta;
        _textGenSettings_Pronouns.lineSpacing = _pronounsText.Text.lineSpacing;
        _textGenSettings_Pronouns.generateOutOfBounds = true;
        _textGenSettings_Pronouns.resizeTextForBestFit = false;
        _textGenSettings_Pronouns.scaleFactor = 1f;
    }

    /// <summary>
    /// Shapes the outline from the text container size, so callers must set that size first. Vertex
    /// 0 is the center. The top-right, bottom-left and bottom-right corners are cut by random
    /// insets of 10 to 25, while vertices 3 and 4 coincide and leave the top-left corner square.
    /// For a 600×300 container with d1 = 20, vertex 1 is (300, 130) and vertex 2 is (280, 150).
    /// </summary>
    private void SetBubbleVertices(bool withTransition)
    {
        float borderY = _textContainerT.sizeDelta.y * 0.5f;
        float borderX = _textContainerT.sizeDelta.x * 0.5f;
        
        float d1 = UnityEngine.Random.Range(_minBubbleCornerCut, _maxBubbleCornerCut);
        float d2 = UnityEngine.Random.Range(_minBubbleCornerCut, _maxBubbleCornerCut);
        float d3 = UnityEngine.Random.Range(_minBubbleCornerCut, _maxBubbleCornerCut);

        if (withTransition)
        {
            // Restarts the morph so AdjustDialogPanel blends toward the new shape over
            // _bubbleTransitionTime.
            _bubbleT = 0f;

            _lastBubbleVertices = _bubbleVertices;

            _newBubbleVertices[0] = Vector3.zero;
            _newBubbleVertices[1] = new Vector3(borderX, borderY - d1);
            _newBubbleVertices[2] = new Vector3(borderX - d1, borderY);
            _newBubbleVertices[3] = new Vector3(-borderX, borderY);
            _newBubbleVertices[4] = new Vector3(-borderX, borderY);
            _newBubbleVertices[5] = new Vector3(-borderX, -borderY + d2);
            _newBubbleVertices[6] = new Vector3(-borderX + d2, -borderY);
            _newBubbleVertices[7] = new Vector3(borderX - d3, -borderY);
            _newBubbleVertices[8] = new Vector3(borderX, -borderY + d3);
        }
        else
        {
            // Snaps straight to the new shape and marks the morph finished.
            _bubbleT = 1f;
            _bubbleVertices[0] = Vector3.zero;
            _bubbleVertices[1] = new Vector3(borderX, borderY - d1);
            _bubbleVertices[2] = new Vector3(borderX - d1, borderY);
            _bubbleVertices[3] = new Vector3(-borderX, borderY);
            _bubbleVertices[4] = new Vector3(-borderX, borderY);
            _bubbleVertices[5] = new Vector3(-borderX, -borderY + d2);
            _bubbleVertices[6] = new Vector3(-borderX + d2, -borderY);
            _bubbleVertices[7] = new Vector3(borderX - d3, -borderY);
            _bubbleVertices[8] = new Vector3(borderX, -borderY + d3);

            _bubbleMesh.vertices = _bubbleVertices;
        }
    }

    /// <summary>
    /// Runs each SHOWING frame. Body scale follows the show curve times the distance scale, while
    /// tail width grows linearly. When _showT passes 1 it clamps, marks the window shown, starts
    /// texting and fires the start callback.
    /// </summary>
    private void OnShow()
    {
        _showT += Time.deltaTime / _showTime;

        if (_isPositionSet)
        {
            if (_showT > 1f)
            {
                _showT = 1f;
                
                _dialogPanelT.localScale = Vector3.one * _curBubbleScale * _showCurve.Evaluate(_showT);
                _tailHalfWidth = _curBubbleScale * Mathf.Lerp(0f, _defaultTailHalfWidth, _showT);

                _nameContainerT.localScale = Vector3.one * _showCurve.Evaluate(_showT);
                
                _isWindowShown = true;
                StartTexting();

                _startLineCallback(_curCharId);
            }
            else
            {
                _nameContainerT.localScale = Vector3.one * _showCurve.Evaluate(_showT);

                _dialogPanelT.localScale = Vector3.one * _curBubbleScale * _showCurve.Evaluate(_showT);
                _tailHalfWidth = _curBubbleScale * Mathf.Lerp(0f, _defaultTailHalfWidth, _showT);
            }
        }
    }

    /// <summary>
    /// Advances the skip timer and lets the text field type further; the text field ends this state
    /// through OnTextShown.
    /// </summary>
    private void OnText()
    {
        _skipT += Time.deltaTime / _showTime;
        
        _textField.UpdateText();
    }

    private void OnTextShown()
    {
        // Setting this to 1 lets SkipDialogLine treat the line as finished, and IDLE stops OnText
        // from running.
        _skipT = 1f;
        _isFullText = true;

        // The next arrow appears only on NOT_LAST lines and the close icon only on LAST lines; other
        // states show neither.
        if (_lineState == DialogPanel.DialogLineState.NOT_LAST)
        {
            _nextIcon.enabled = true;
        }

        else if (_lineState == DialogPanel.DialogLineState.LAST)
        {
            _closeIcon.enabled = true;
        }

        _curPanelState = DIALOG_PANEL_STATE.IDLE;
        
        _endLineCallback(_curCharId);
    }

    /// <summary>
    /// Mirrors OnShow. Once _showT drops below 0, ResetPanelSize collapses everything and Hide
    /// reports the speaker as gone.
    /// </summary>
    private void OnHide()
    {
        _showT -= Time.deltaTime / _showTime;

        if (_showT < 0f)
        {
            ResetPanelSize();
            Hide();
        }
        else
        {
            _nameContainerT.localScale = Vector3.one * _showCurve.Evaluate(_showT);
            
            _dialogPanelT.localScale = Vector3.one * _curBubbleScale * _showCurve.Evaluate(_showT);
            _tailHalfWidth = _curBubbleScale * Mathf.Lerp(0f, _defaultTailHalfWidth, _showT);
        }
    }

    /// <summary>
    /// Sizes the name plate to the measured text width plus 100 units of padding, so a 180-wide
    /// name gives a 280-wide plate.
    /// </summary>
    private void SetName(string name, Color color)
    {
        float preferredWidth = _textGen.GetPreferredWidth(name, _textGenSettings_Name);
        float width = preferredWidth + 100f;
        _nameContainerT.sizeDelta = new Vector2(width, _nameContainerT.sizeDelta.y);

        _nameText.SetName(name);

        _nameBg.material.SetColor("_Color", color);
    }

    /// <summary>
    /// A null or empty value hides the pronoun plate. Otherwise the plate is sized to the measured
    /// width plus 20 units of padding.
    /// </summary>
    private void SetPronouns(string pronouns)
    {
        if (string.IsNullOrEmpty(pronouns))
        {
            _pronounsBg.enabled = false;
            _pronounsText.SetActive(false);
        }
        else
        {
            _pronounsBg.enabled = true;
            _pronounsText.SetActive(true);
            
            float preferredWidth = _textGen.GetPreferredWidth(pronouns, _textGenSettings_Pronouns);
            float width = preferredWidth + 20f;
            _pronounsContainerT.sizeDelta = new Vector2(width, _pronounsContainerT.sizeDelta.y);
            
            _pronounsText.SetName(pronouns);
        }
    }

    /// <summary>
    /// Only turns drawing back on; the state machine starts separately through ShowPanel.
    /// </summary>
    public void Show()
    {
        _isActive = true;
        _bg.enabled = true;
        _bubbleMeshRenderer.enabled = true;
        _tailMeshRenderer.enabled = true;
    }

    /// <summary>
    /// The callback fires before _curCharId is cleared, so the owner receives the id of the bubble
    /// that went away.
    /// </summary>
    public void Hide()
    {
        if (_curCharId >= 0)
        {
            _hiddenCallback(_curCharId);
        }

        _isActive = false;
        _curCharId = -1;
        _bg.enabled = false;
        _bubbleMeshRenderer.enabled = false;
        _tailMeshRenderer.enabled = false;
    }

    /// <summary>
    /// Easing runs per call, not per second, so it depends on the call rate. From 1 toward 0.15 it
    /// gives 0.745, then 0.5665.
    /// </summary>
    public void CheckVisible()
    {
        if (_isVisible)
        {
            // Eases 30% of the way each call toward full or faded alpha; the distance alpha is
            // applied to the output only, so it does not feed back into the next call.
            _visA = Mathf.Lerp(_visA, _visibleAlpha, _visibilityCoef);
        }
        else
        {
            _visA = Mathf.Lerp(_visA, _invisibleAlpha, _visibilityCoef);
        }

        float alpha = _visA * _curDistanceAlpha;

        // Reads the renderer's current block first so values already on it are kept, then reuses
        // the same block object for the second renderer.
        _tailMeshRenderer.GetPropertyBlock(_matBlock);
        _matBlock.SetFloat(_visibilityName, alpha);
        _tailMeshRenderer.SetPropertyBlock(_matBlock);
        
        _bubbleMeshRenderer.GetPropertyBlock(_matBlock);
        _matBlock.SetFloat(_visibilityName, alpha);
        _bubbleMeshRenderer.SetPropertyBlock(_matBlock);
        
        _nameBg.material.SetFloat(_visibilityName, alpha);
        _pronounsBg.material.SetFloat(_visibilityName, alpha);

        _textField.SetVisibility(alpha);
        _nameText.SetVisibility(alpha);
    }

    /// <summary>
    /// Per-frame dispatch on the panel state. IDLE and inactive bubbles do nothing.
    /// </summary>
    public void CheckPanelState()
    {
        if (!_isActive)
        {
            return;
        }

        switch (_curPanelState)
        {
            case DIALOG_PANEL_STATE.SHOWING:
                OnShow();
                break;
            
            case DIALOG_PANEL_STATE.TEXTING:
                OnText();
                break;
            
            case DIALOG_PANEL_STATE.HIDING:
                OnHide();
                break;
            
            default:
                break;
        }
    }

    /// <summary>
    /// Needs a prior SetDialogPoint. The panel sits opposite _direction from the point, at a
    /// distance eased toward the target and scaled by the show curve, so it grows out of the point.
    /// For an off-panel point this places it back toward the panel center. With distance 300 and
    /// target 400 the eased value is 314 before scaling.
    /// </summary>
    public void AdjustDialogPanel(bool setInstantly)
    {
        if (!_isActive || !_hasDialogPoint)
        {
            return;
        }
        
        Vector3 point = _point;
        Vector3 dir = -_direction;

        float distance = Vector2.Distance(_dialogPanelT.localPosition, point);
        distance = Mathf.Lerp(distance, _curDialogPanelDistance, setInstantly ? 1f : _dialogPanelAdjustCoef);
        distance *= _showCurve.Evaluate(_showT);
        _dialogPanelT.localPosition = point + dir * distance;

        // Takes a point half the text container's height below its anchored position and converts
        // it into the same space as _point and the panel's localPosition, which the tail vertices
        // use.
        Vector3 borderPoint = _dialogPanelT.parent.InverseTransformPoint(_textContainerT.TransformPoint(_textContainerT.anchoredPosition3D - Vector3.up * _textContainerT.sizeDelta.y * 0.5f));

        // The tail is a triangle with its apex at the point and its base centered on borderPoint,
        // spread ±_tailHalfWidth perpendicular to dir.
        _tailVertices[1] = point;
        _tailVertices[2] = borderPoint + new Vector3(-dir.y, dir.x) * _tailHalfWidth;
        _tailVertices[0] = borderPoint + new Vector3(dir.y, -dir.x) * _tailHalfWidth;
        _tailMesh.vertices = _tailVertices;

        if (_bubbleT < 1f)
        {
            // Advances the morph at 1/0.4 per second and clamps at 1, so later calls skip this
            // block.
            _bubbleT += Time.deltaTime / _bubbleTransitionTime;
            if (_bubbleT >= 1f)
            {
                _bubbleT = 1f;
            }

            for (int i = 0; i < _bubbleVertices.Length; i++)
            {
                _bubbleVertices[i] = Vector3.Lerp(_lastBubbleVertices[i], _newBubbleVertices[i], _bubbleT);
            }
            
            _bubbleMesh.vertices = _bubbleVertices;
        }

        _isPositionSet = true;
    }

    /// <summary>
    /// Clearing _isWindowShown blocks SkipDialogLine until OnShow finishes. _showT is left
    /// unchanged, so showing resumes from its current value.
    /// </summary>
    public void ShowPanel()
    {
        _isWindowShown = false;
        _curPanelState = DIALOG_PANEL_STATE.SHOWING;
    }

    /// <summary>
    /// Collapses the tail to one point and zeroes scales and distances. It clears both point flags,
    /// so the next SetDialogPoint and AdjustDialogPanel start fresh.
    /// </summary>
    private void ResetPanelSize()
    {
        Vector3 borderPoint = _dialogPanelT.parent.InverseTransformPoint(_textContainerT.TransformPoint(_textContainerT.anchoredPosition3D - Vector3.up * _textContainerT.sizeDelta.y * 0.5f));
        
        _tailVertices[1] = borderPoint;
        _tailVertices[2] = borderPoint;
        _tailVertices[0] = borderPoint;
        _tailMesh.vertices = _tailVertices;

        _isPositionSet = false;
        _hasDialogPoint = false;
        
        _showT = 0f;
        _direction = Vector2.zero;
        _point = Vector2.zero;

        _tailHalfWidth = 0f;

        _dialogPanelT.localScale = Vector2.zero;
        _nameContainerT.localScale = Vector3.zero;
        
        _curBubbleScale = 0f;
        _curDialogPanelDistance = 0f;
    }

    /// <summary>
    /// Called by OnShow when the show finishes; it restarts the skip timer for the new line.
    /// </summary>
    public void StartTexting()
    {
        _skipT = 0f;
        _isFullText = false;
        _curLetterId = 0;
        _curPanelState = DIALOG_PANEL_STATE.TEXTING;
    }

    public void SetVisible(bool isVisible)
    {
        _isVisible = isVisible;
    }

    /// <summary>
    /// pos is normalized to the panel, with 0.5 at the center. On a 1920×1080 panel, (0.75, 0.5)
    /// becomes (480, 0). Both curves are read at 1 - dist. Target distance is the curve scale times
    /// 400, so a scale of 0.5 gives 200.
    /// </summary>
    public void SetDialogPoint(Vector2 pos, float dist)
    {
        _curBubbleScale = _distanceCurve.Evaluate(1f - dist);
        _curDistanceAlpha = _distanceAlphaCurve.Evaluate(1f - dist);
        
        _curDialogPanelDistance = Mathf.Lerp(0f, _defaultDialogPanelDistance, _curBubbleScale);

        // During SHOWING and HIDING, OnShow and OnHide apply scale through the show curve instead.
        if (_curPanelState == DIALOG_PANEL_STATE.TEXTING || _curPanelState == DIALOG_PANEL_STATE.IDLE)
        {
            _dialogPanelT.localScale = Vector3.one * _curBubbleScale;
            _tailHalfWidth = Mathf.Lerp(0f, _defaultTailHalfWidth, _curBubbleScale);
        }

        if (!_hasDialogPoint)
        {
            _prevPoint = _point;
        }

        _point = new Vector2(pos.x - 0.5f, pos.y - 0.5f);
        _point.x *= _panelSize.x;
        _point.y *= _panelSize.y;

        if (!_hasDialogPoint)
        {
            _prevPoint = _point;
        }
        _prevPoint = _point;
        
        _direction = _bubbleDirection;

        // For non-ambient lines, a point on or outside the panel edge is projected back onto the
        // edge along the line from the center, and the direction becomes that outward line. phi
        // and psi are unsigned angles of 0 to 180 degrees, so points below the axis use the same
        // branches and _direction supplies the sign. On 1920×1080, psi is about 29.4°.
        if (!_isAmbientTalk)
        {
            if (_point.x >= _panelSize.x * 0.5f || _point.x <= _panelSize.x * -0.5f ||
                _point.y >= _panelSize.y * 0.5f || _point.y <= _panelSize.y * -0.5f)
            {
                _direction = _point.normalized;
                
                // угол между векторами
                float phi = Vector2.Angle(Vector2.right, _point.normalized);

                float psi = Vector2.Angle(Vector2.right, _panelSize.normalized);
                
                // попадаем в правую грань
                if (phi <= psi)
                {
                    // Right edge: the length along _direction that reaches x = half width, e.g.
                    // (1200, 0) becomes (960, 0).
                    _point = _direction * (_panelSize.x * 0.5f / Mathf.Cos(Mathf.Deg2Rad * phi));
                }

                else if (phi <= 90f)
                {
                    // Top or bottom edge between the diagonal and vertical: half height divided by
                    // sin(phi), e.g. (0, 800) becomes (0, 540).
                    _point = _direction * (_panelSize.y * 0.5f / Mathf.Cos(Mathf.Deg2Rad * (90f - phi)));
                }

                else if (phi <= 90f + (90f - psi))
                {
                    // Top or bottom edge on the left side of vertical, measured from 90 degrees.
                    _point = _direction * (_panelSize.y * 0.5f / Mathf.Cos(Mathf.Deg2Rad * (phi - 90f)));
                }

                // в левую
                else if (phi <= 180f)
                {
                    // Left edge, mirrored from the right with 180 - phi.
                    _point = _direction * (_panelSize.x * 0.5f / Mathf.Cos(Mathf.Deg2Rad * (180f - phi)));
                }
            }
        }

        _hasDialogPoint = true;
    }

    /// <summary>
    /// Starts one line. Ambient lines keep the current visibility fade, while other lines snap
    /// fully visible. A new speaker collapses and reshows the bubble with a fresh shape. The same
    /// speaker keeps its size and morphs the outline. If _showT is still 1, the next OnShow call
    /// goes straight to texting.
    /// </summary>
    public void ShowDialogLine(
        int charId, 
        bool isAmbientTalk, 
        Vector2 bDirection, 
        float minDistance,
        float maxDistance,
        string name, 
        string pronouns,
        Color nameColor,
        string text, 
        List<int> pauseIds, 
        bool isWhisper,
        DialogPanel.DialogLineState state)
    {
        _isAmbientTalk = isAmbientTalk;
        
        _bubbleDirection = bDirection;

        if (!_isAmbientTalk)
        {
            _isVisible = true;
            _visA = 1f;
        }

        if (_isActive)
        {
            Show();
        }

        SetName(name, nameColor);
        SetPronouns(pronouns);

        _lineState = state;
        
        _minDistance = minDistance;
        _maxDistance = maxDistance;

        _nextIcon.enabled = false;
        _closeIcon.enabled = false;
        
        _skipT = 0f;
        _curTextId = 0;

        _text = text;
        _textField.Clear();
        _textField.ShowText(_text, pauseIds, isWhisper);

        // Must precede SetBubbleVertices, which reads this size. Height is the text height plus
        // 100 units of padding.
        _textContainerT.sizeDelta = new Vector2(_initialPanelSize.x, _textField.GetTextHeight(_text) + 100f);

        if (charId != _curCharId)
        {
            _curCharId = charId;
            ResetPanelSize();
            ShowPanel();
            SetBubbleVertices(false);
        }
        else
        {
            ShowPanel();
            SetBubbleVertices(true);
        }
    }

    /// <summary>
    /// Returns without effect before Init, since the icons are only fetched there. Immediate hiding
    /// skips the HIDING animation.
    /// </summary>
    public void HideTextBubble(bool immediately = false)
    {
        if (_nextIcon == null || _closeIcon == null)
        {
            return;
        }
        
        _isWindowShown = false;
        _nextIcon.enabled = false;
        _closeIcon.enabled = false;

        _initialBubblePos = _dialogPanelT.anchoredPosition;
            
        if (!immediately)
        {
            _curPanelState = DIALOG_PANEL_STATE.HIDING;
        }
        else
        {
            ResetPanelSize();
            Hide();
        }
    }

    /// <summary>
    /// Returns true only when the window is shown and the line is fully displayed. The first
    /// allowed press reveals the rest of the text and returns false. Presses during the show
    /// animation, or before 0.25 s of typing unless speedrun mode is on, also return false.
    /// </summary>
    public bool SkipDialogLine()
    {
        if (_isWindowShown)
        {
            if ((SpeedrunManager.instance != null && SpeedrunManager.instance.IsActivated) || _skipT >= 1f)
            {
                if (!_isFullText)
                {
                    _isFullText = true;
                    _textField.ShowTextImmediately(_text);
                    // IDLE stops OnText, so the text field is no longer advanced after the instant
                    // reveal.
                    _curPanelState = DIALOG_PANEL_STATE.IDLE;

                    _endLineCallback(_curCharId);

                    if (_lineState == DialogPanel.DialogLineState.NOT_LAST)
                    {
                        _nextIcon.enabled = true;
                    }

                    else if (_lineState == DialogPanel.DialogLineState.LAST)
                    {
                        _closeIcon.enabled = true;
                    }
                    
                    return false;
                }
            }
        }

        // окно крутится вхолостую
        if (_isWindowShown)
        {
            if (SpeedrunManager.instance == null || !SpeedrunManager.instance.IsActivated)
            {
                if (!_isFullText && _skipT < 1f)
                {
                    return false;
                }
            }
        }
        
        if (!_isWindowShown)
        {
            return false;
        }

        return true;
    }

    public Vector2 GetBubbleDirection()
    {
        return _bubbleDirection;
    }

    public Vector2 GetBubblePosition()
    {
        return _dialogPanelT.localPosition;
    }
    
    /// <summary>
    /// Uses the current local scale, so at scale 0.5 it returns 162.5; the canvas scale is not
    /// applied.
    /// </summary>
    public float GetBubbleRadius()
    {
        return _dialogPanelT.localScale.x * _defaultBubbleRadius;
    }
    
    /// <summary>
    /// Places the panel at pos relative to the point and stores the opposite direction as
    /// _bubbleDirection, so AdjustDialogPanel keeps it on that side once SetDialogPoint copies the
    /// value over. The target distance only grows: a target of 200 with pos 250 away becomes 250.
    /// The tail apex stays unchanged and only its base moves.
    /// </summary>
    public void SetBubblePosition(Vector2 pos)
    {
        Vector2 dir = (pos - _point).normalized;

        float d = Vector2.Distance(pos, _point);
        
        _bubbleDirection = -dir;
        
        if (d > _curDialogPanelDistance)
        {
            _curDialogPanelDistance = d;            
        }

        _dialogPanelT.localPosition = _point + dir * _curDialogPanelDistance * _showCurve.Evaluate(_showT);
        
        Vector3 borderPoint = _dialogPanelT.parent.InverseTransformPoint(_textContainerT.TransformPoint(_textContainerT.anchoredPosition3D - Vector3.up * _textContainerT.sizeDelta.y * 0.5f));
        
        _tailVertices[2] = borderPoint + new Vector3(-dir.y, dir.x) * _tailHalfWidth;
        _tailVertices[0] = borderPoint + new Vector3(dir.y, -dir.x) * _tailHalfWidth;
        _tailMesh.vertices = _tailVertices;
    }
}
