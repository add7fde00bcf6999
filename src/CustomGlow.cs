/*
 * Keeps one shared set of objects that should glow. Each CustomGlow adds itself to the
 * CustomGlowSystem singleton on Start and OnEnable, and removes itself on OnDisable. Every add or
 * remove raises OnUpdateRenderer so a listener can rebuild whatever draws the set. The singleton
 * is created on first access.
 */
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class CustomGlow : MonoBehaviour
{
    #region Variables

    public Material GlowMaterial;
    public Color GlowColor;

    private Renderer _renderer;

    #endregion

    #region Properties

    public Renderer Renderer
    {
        get
        {
            // The Renderer is looked up on first access and then cached.
            if (_renderer == null)
            {
                _renderer = GetComponent<Renderer>();
            }

            return _renderer;
        }
    }

    #endregion

    #region UnityFunctions

    private void Start()
    {
        // Start and OnEnable both add the object. The set holds it once, but OnUpdateRenderer
        // fires on each call.
        CustomGlowSystem.instance.Add(this);
    }

    private void OnEnable()
    {
        CustomGlowSystem.instance.Add(this);
    }

    private void OnDisable()
    {
        CustomGlowSystem.instance.Remove(this);
    }

    #endregion
}

public class CustomGlowSystem
{
    #region Variables

    private static CustomGlowSystem _instance;

    public System.Action OnUpdateRenderer;

    public HashSet<CustomGlow> GlowObjs = new HashSet<CustomGlow>();

    #endregion

    #region Properties

    public static CustomGlowSystem instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new CustomGlowSystem();
            }

            return _instance;
        }
    }

    #endregion

    #region PublicFunctions

    public void Add(CustomGlow o)
    {
        // Removing first means a repeated add still leaves a single entry.
        GlowObjs.Remove(o);
        GlowObjs.Add(o);

        if (OnUpdateRenderer != null)
        {
            OnUpdateRenderer();
        }
    }

    public void Remove(CustomGlow o)
    {
        GlowObjs.Remove(o);

        if (OnUpdateRenderer != null)
        {
            OnUpdateRenderer();
        }
    }

    #endregion
}
