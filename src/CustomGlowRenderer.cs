using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Renderer side of CustomGlowSystem: keeps the list of glowing renderers to draw, rebuilt on the
/// frame after the glow set or the screen changes. Drawing them is left to the engine.
/// </summary>
public class CustomGlowRenderer : MonoBehaviour
{
    private readonly List<CustomGlow> _glowObjs = new List<CustomGlow>();
    private bool _isDirty;

    private void OnEnable()
    {
        CustomGlowSystem.instance.OnUpdateRenderer += CleanupDelayed;
        _isDirty = true;
    }

    private void OnDisable()
    {
        CustomGlowSystem.instance.OnUpdateRenderer -= CleanupDelayed;
        _glowObjs.Clear();
    }

    private void LateUpdate()
    {
        if (!_isDirty)
        {
            return;
        }

        _isDirty = false;
        _glowObjs.Clear();
        _glowObjs.AddRange(CustomGlowSystem.instance.GlowObjs);
    }

    /// <summary>
    /// Drops the current draw list; it is rebuilt on the next frame.
    /// </summary>
    public void CleanupDelayed()
    {
        _isDirty = true;
    }
}
