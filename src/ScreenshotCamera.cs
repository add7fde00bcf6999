/*
 * Captures one camera frame into a target RenderTexture through a material, while passing every
 * frame to the screen unchanged. SetRenderTexture must come first: it binds the target to the
 * material and allocates an intermediate texture at the given frame size. TakeScreenshot arms a
 * one-shot flag that OnRenderImage consumes on the next rendered frame.
 */
using System;
using UnityEngine;

public class ScreenshotCamera : MonoBehaviour
{
    private const string _scaleAndOffset_Name = "_ScaleAndOffset";
    private const string _destinationTex_Name = "_DestTex";
    private const string _decalTex_Name = "_DecalTex";

    [SerializeField]
    private Material _material;

    private RenderTexture _rt;
    private RenderTexture _tempRt;
    private Texture2D _decal;

    private Int32 _curOffset_X;
    private Int32 _curOffset_Y;

    private Int32 _frame_Width;
    private Int32 _frame_Height;

    /// <summary>
    /// Starts true, so the first rendered frame also runs the capture path. SetRenderTexture must
    /// have been called before then.
    /// </summary>
    private Boolean _isTakingScreenshot = true;

    private Vector4 _scaleAndOffsetVector = Vector4.zero;

    private void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        if (_isTakingScreenshot)
        {
            // Fixed x and y values plus the requested offsets go to the material as one vector
            // under _ScaleAndOffset.
            _scaleAndOffsetVector.x = 4f;
            _scaleAndOffsetVector.y = 2f;
            _scaleAndOffsetVector.z = _curOffset_X;
            _scaleAndOffsetVector.w = _curOffset_Y;

            // Copies the frame into the frame-sized texture first, then blits that copy through
            // the material into the target.
            Graphics.Blit(source, _tempRt);

            _material.SetVector(_scaleAndOffset_Name, _scaleAndOffsetVector);
            _material.SetTexture(_decalTex_Name, _decal);
            Graphics.Blit(_tempRt, _rt, _material);

            _isTakingScreenshot = false;
        }
        // Runs on every frame, whether or not a capture happens, so the screen output is
        // unaffected.
        Graphics.Blit(source, destination);
    }

    /// <summary>
    /// Reuses the last decal and offsets.
    /// </summary>
    public void TakeScreenshot()
    {
        _isTakingScreenshot = true;
    }

    public void SetRenderTexture(RenderTexture rt, Int32 frameWidth, Int32 frameHeight)
    {
        _rt = rt;
        _material.SetTexture(_destinationTex_Name, _rt);

        _frame_Width = frameWidth;
        _frame_Height = frameHeight;
        _tempRt = new RenderTexture(_frame_Width, _frame_Height, 0, RenderTextureFormat.ARGB32);
    }

    public void TakeScreenshot(Int32 x, Int32 y, Texture2D decal)
    {
        _decal = decal;
        _isTakingScreenshot = true;

        _curOffset_X = x;
        _curOffset_Y = y;
    }
}
