using UnityEngine;

/// <summary>
/// A light without a renderer: a tinted sphere whose influence falls linearly from 1 at its
/// position to 0 at its radius.
/// </summary>
[System.Serializable]
public class PseudoLight
{
    public Vector3 Position;
    public float Radius = 1f;
    public Color Color = Color.white;

    /// <summary>
    /// rgb is the tint; a is the influence at pos, 0 at or beyond the radius.
    /// </summary>
    public Color GetColor(Vector3 pos)
    {
        Color color = Color;
        color.a = Mathf.Clamp01(1f - Vector3.Distance(pos, Position) / Radius);
        return color;
    }

    /// <summary>
    /// Draws the reach of the light in the current gizmo color.
    /// </summary>
    public void DrawGizmos()
    {
        Gizmos.DrawWireSphere(Position, Radius);
    }
}
