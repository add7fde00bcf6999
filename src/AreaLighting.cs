/*
 * Gives an area its lighting lookup. IsInsideArea tests a point against the boxes handed to Init,
 * and CalculateLight returns a single color for a point, taken from one of the serialized lights.
 */
using UnityEngine;

public class AreaLighting : MonoBehaviour
{
    #region VARIABLES
    // Variables - SerializeField
    [SerializeField] private PseudoLight[] _lights = default;

    // Variables - Private
    private AABB_Box[]  _bounds;
    private Color       _resColor, _tColor;
    private float       _maxAlpha;

    #endregion

    #region INITIALIZATION
    private void OnDrawGizmos()
    {
        if (AreaManager.Gizmos_IsShowing_AreaLighting)
        {
            Gizmos.color = Color.white;
        
            for (int i = 0; i < _lights.Length; i++)
            {
                _lights[i].DrawGizmos();
            }
        }
    }
    public void Init(AABB_Box[] bounds)
    {
        _bounds = bounds;
    }
    #endregion

    #region MAIN_METHODS
    /// <summary>
    /// Returns true at the first box that contains pos, and false for an empty array. Init must
    /// have run first, because _bounds is only set there.
    /// </summary>
    public bool IsInsideArea(Vector3 pos)
    {
        for (int i = 0; i < _bounds.Length; i++)
        {
            if (_bounds[i].IsInside(pos))
            {
                return true;
            }
        }

        return false;
    }
    /// <summary>
    /// Keeps the color of the light with the highest alpha instead of blending them. Because the
    /// test is &gt;=, a later light wins a tie: alphas 0.3, 0.7, 0.7 pick the third light. With no
    /// lights the result is opaque black.
    /// </summary>
    public Color CalculateLight(Vector3 pos)
    {
        _resColor = Color.black;
        _maxAlpha = 0f;

        for (int i = 0; i < _lights.Length; i++)
        {
            _tColor = _lights[i].GetColor(pos);
            if (_tColor.a >= _maxAlpha)
            {
                _resColor = _tColor;

                _maxAlpha = _tColor.a;
            }
        }

        // Only the upper bound is clamped; a channel below zero is left as it is.
        if (_resColor.r > 1f)
        {
            _resColor.r = 1f;
        }
        if (_resColor.g > 1f)
        {
            _resColor.g = 1f;
        }
        if (_resColor.b > 1f)
        {
            _resColor.b = 1f;
        }

        _resColor.a = 1f;
        return _resColor;
    }
    #endregion
}
