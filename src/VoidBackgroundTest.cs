/*
 * Animates a background material each frame. Three colours cycle their hue through a full turn
 * every ten seconds. Three 8 by 8 alpha textures are refilled from Perlin.Noise sampled at world
 * positions across a square plane. Start converts the inspector colours to HSV once. Update then
 * shifts the hues, reads the plane's corner and axes, fills each texture in turn from one shared
 * pixel buffer and binds all three to the material.
 */
using UnityEngine;

public class VoidBackgroundTest : MonoBehaviour
{
    private const string _voidColor1_Name = "_Color1";
    private const string _voidColor2_Name = "_Color2";
    private const string _voidColor3_Name = "_Color3";
    private const string _perlinTex1_Name = "_PerlinTex1";
    private const string _perlinTex2_Name = "_PerlinTex2";
    private const string _perlinTex3_Name = "_PerlinTex3";

    private const float _voidColorTime = 10f; // время, за которое происходит плавный переход между цветами

    /// <summary>
    /// The width and height of each texture in texels; the plane is sampled on this grid.
    /// </summary>
    private const int _perlinTexSize = 8;

    [Header("Void")]
    [SerializeField]
    private Transform _plane;
    [SerializeField]
    private float _planeWidth;

    [SerializeField]
    private Material _voidMat;
    [SerializeField]
    private Color _voidColor_1;
    [SerializeField]
    private Color _voidColor_2;
    [SerializeField]
    private Color _voidColor_3;

    [SerializeField]
    private float _perlinCellSize;
    [SerializeField]
    private float _perlinScrollSpeed;
    [SerializeField]
    private float _perlinOffset;

    /// <summary>
    /// The start colours in HSV, so the hue can be offset while saturation and value stay fixed.
    /// </summary>
    private ColorHSV _voidHSV_1;
    private ColorHSV _voidHSV_2;
    private ColorHSV _voidHSV_3;
    /// <summary>
    /// A shared hue offset in [0, 1), added to all three colours.
    /// </summary>
    private float _voidT;

    private Texture2D _perlin1_Tex;
    private Texture2D _perlin2_Tex;
    private Texture2D _perlin3_Tex;
    /// <summary>
    /// One buffer reused for all three textures; only its alpha is rewritten.
    /// </summary>
    private Color[] _perlinPixels;

    private Vector3 _planePos;
    private Vector3 _planeRight;
    private Vector3 _planeUp;
    private Vector3 _perlinPos;
    private float _planePosX;
    private float _planePosY;
    private float _planePosZ;
    private float _planeRightX;
    private float _planeRightY;
    private float _planeRightZ;
    private float _planeUpX;
    private float _planeUpY;
    private float _planeUpZ;
    private float _perlinX;
    private float _perlinY;
    private float _perlinZ;

    private float _time;

    /// <summary>
    /// The generated textures are Unity objects that need explicit destruction, so they go with the
    /// component.
    /// </summary>
    private void OnDestroy()
    {
        Destroy(_perlin1_Tex);
        Destroy(_perlin2_Tex);
        Destroy(_perlin3_Tex);

        _perlin1_Tex = null;
        _perlin2_Tex = null;
        _perlin3_Tex = null;
    }

    private void Update()
    {
        OnUpdateVoid();
    }

    private void Start()
    {
        InitVoid();
    }

    private void InitVoid()
    {
        // Alpha8 stores only alpha; these textures have no mipmaps and hold linear, non-sRGB data.
        _perlin1_Tex = new Texture2D(_perlinTexSize, _perlinTexSize, TextureFormat.Alpha8, false, true);
        _perlin2_Tex = new Texture2D(_perlinTexSize, _perlinTexSize, TextureFormat.Alpha8, false, true);
        _perlin3_Tex = new Texture2D(_perlinTexSize, _perlinTexSize, TextureFormat.Alpha8, false, true);

        _perlinPixels = new Color[_perlinTexSize * _perlinTexSize];
        for (int i = 0; i < _perlinPixels.Length; i++)
        {
            _perlinPixels[i] = Color.clear;
        }

        // Writes straight into the fields of each ColorHSV.
        Color.RGBToHSV(_voidColor_1, out _voidHSV_1.Hue, out _voidHSV_1.Saturation, out _voidHSV_1.Value);
        Color.RGBToHSV(_voidColor_2, out _voidHSV_2.Hue, out _voidHSV_2.Saturation, out _voidHSV_2.Value);
        Color.RGBToHSV(_voidColor_3, out _voidHSV_3.Hue, out _voidHSV_3.Saturation, out _voidHSV_3.Value);

        // Sets the unshifted colours, so the material matches the inspector before the first
        // Update.
        _voidMat.SetColor(_voidColor1_Name, _voidColor_1);
        _voidMat.SetColor(_voidColor2_Name, _voidColor_2);
        _voidMat.SetColor(_voidColor3_Name, _voidColor_3);
    }

    private void OnUpdateVoid()
    {
        // Each frame adds deltaTime / 10, so one hue cycle takes ten seconds; subtracting 1 keeps
        // the value below 1.
        _voidT += Time.deltaTime / _voidColorTime;
        if (_voidT >= 1f) _voidT -= 1f;

        // The hue wraps with modulo 1: hue 0.8 with offset 0.3 becomes 0.1.
        _voidMat.SetColor(_voidColor1_Name, Color.HSVToRGB((_voidHSV_1.Hue + _voidT) % 1f, _voidHSV_1.Saturation, _voidHSV_1.Value));
        _voidMat.SetColor(_voidColor2_Name, Color.HSVToRGB((_voidHSV_2.Hue + _voidT) % 1f, _voidHSV_2.Saturation, _voidHSV_2.Value));
        _voidMat.SetColor(_voidColor3_Name, Color.HSVToRGB((_voidHSV_3.Hue + _voidT) % 1f, _voidHSV_3.Saturation, _voidHSV_3.Value));

        // The plane's corner and axes are refreshed every frame, so moving or rotating the plane
        // shifts the noise.
        GetPlaneParams();

        // All three textures sample the same positions, at time offsets of 0, 1 and 2 times
        // _perlinOffset.
        UpdatePerlinTex(_perlin1_Tex, _perlinOffset * 0f);
        UpdatePerlinTex(_perlin2_Tex, _perlinOffset * 1f);
        UpdatePerlinTex(_perlin3_Tex, _perlinOffset * 2f);

        _voidMat.SetTexture(_perlinTex1_Name, _perlin1_Tex);
        _voidMat.SetTexture(_perlinTex2_Name, _perlin2_Tex);
        _voidMat.SetTexture(_perlinTex3_Name, _perlin3_Tex);
    }

    private void GetPlaneParams()
    {
        _planeRight = _plane.right;
        _planeRightX = _planeRight.x;
        _planeRightY = _planeRight.y;
        _planeRightZ = _planeRight.z;

        _planeUp = _plane.up;
        _planeUpX = _plane.up.x;
        _planeUpY = _plane.up.y;
        _planeUpZ = _plane.up.z;

        // The corner lies half a width back along right and along up from the centre, treating the
        // plane as a square with sides of _planeWidth.
        _planePos = _plane.position - _planeRight * _planeWidth * 0.5f - _planeUp * _planeWidth * 0.5f;
        _planePosX = _planePos.x;
        _planePosY = _planePos.y;
        _planePosZ = _planePos.z;
    }

    /// <summary>
    /// Column j steps along the plane's right axis and row i along its up axis, each by _planeWidth
    /// / 8; with a width of 4, j = 2 lies 1 unit along right from the corner. Positions are divided
    /// by _perlinCellSize, then time scrolls x down and z up at _perlinScrollSpeed.
    /// </summary>
    private void UpdatePerlinTex(Texture2D tex, float timeOffset)
    {
        // Time.time is the same throughout a frame, so all three textures share one base time.
        _time = Time.time;

        for (int i = 0; i < _perlinTexSize; i++)
        {
            for (int j = 0; j < _perlinTexSize; j++)
            {
                _perlinX = (_planePosX + _planeRightX * _planeWidth * ((float)j / _perlinTexSize) + _planeUpX * _planeWidth * ((float)i / _perlinTexSize)) / _perlinCellSize - (_time + timeOffset) * _perlinScrollSpeed;
                _perlinY = (_planePosY + _planeRightY * _planeWidth * ((float)j / _perlinTexSize) + _planeUpY * _planeWidth * ((float)i / _perlinTexSize)) / _perlinCellSize;
                _perlinZ = (_planePosZ + _planeRightZ * _planeWidth * ((float)j / _perlinTexSize) + _planeUpZ * _planeWidth * ((float)i / _perlinTexSize)) / _perlinCellSize + (_time + timeOffset) * _perlinScrollSpeed;

                // Fills row by row: row i, column j goes to index i * 8 + j.
                _perlinPixels[i * _perlinTexSize + j].a = (float)Perlin.Noise(_perlinX, _perlinY, _perlinZ);
            }
        }

        // SetPixels and Apply must finish before the next texture overwrites _perlinPixels.
        tex.SetPixels(_perlinPixels);
        tex.Apply();
    }
}
