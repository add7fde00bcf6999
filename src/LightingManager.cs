/*
 * Keeps a registry of area lighting volumes and two lists of listener callbacks, and passes update
 * calls on to those callbacks. Init must run before any Add or Update call because it creates the
 * lists. Deinit nulls them, and the Remove methods then return early, so a late unregistration
 * does nothing. GetLight answers a position query by asking each registered area in turn.
 */
using UnityEngine;
using System.Collections.Generic;

public static class LightingManager
{
    public delegate void LightingUpdatedHandler();
    public delegate void LightingAreasUpdatedHandler();

    public const float LightLerpCoef = 0.3f;

    /// <summary>
    /// Areas are kept in registration order, and GetLight takes the first match, so overlapping
    /// areas resolve to the one added earliest.
    /// </summary>
    private static List<AreaLighting> _curAreaLightings;

    private static List<LightingUpdatedHandler> _lightingUpdatedList;
    private static List<LightingAreasUpdatedHandler> _lightingAreasUpdatedList;

    private static bool _isDeinitialized;


    public static void Init()
    {
        _lightingUpdatedList = new List<LightingUpdatedHandler>(500);
        _lightingAreasUpdatedList = new List<LightingAreasUpdatedHandler>(500);
        _curAreaLightings = new List<AreaLighting>();

        _isDeinitialized = false;
    }

    public static void Deinit()
    {
        _curAreaLightings = null;
        _lightingUpdatedList = null;
        _lightingAreasUpdatedList = null;

        _isDeinitialized = true;
    }


    public static void AddLightingListener(LightingUpdatedHandler onLightingUpdated, LightingAreasUpdatedHandler onLightingAreasUpdated)
    {
        // The two handlers go into separate lists, and each is invoked once per Add. Registering
        // the same pair twice makes both fire twice, and each Remove takes out one copy.
        _lightingUpdatedList.Add(onLightingUpdated);
        _lightingAreasUpdatedList.Add(onLightingAreasUpdated);
    }

    public static void RemoveLightingListener(LightingUpdatedHandler onLightingUpdated, LightingAreasUpdatedHandler onLightingAreasUpdated)
    {
        if (_isDeinitialized) return;

        _lightingUpdatedList.Remove(onLightingUpdated);
        _lightingAreasUpdatedList.Remove(onLightingAreasUpdated);
    }

    public static void UpdateLighting()
    {
        for (int i = 0; i < _lightingUpdatedList.Count; i++)
        {
            _lightingUpdatedList[i]();
        }
    }

    public static void UpdateLightingAreas()
    {
        for (int i = 0; i < _lightingAreasUpdatedList.Count; i++)
        {
            _lightingAreasUpdatedList[i]();
        }
    }

    public static void AddAreaLighting(AreaLighting lighting)
    {
        _curAreaLightings.Add(lighting);
    }

    public static void RemoveAreaLighting(AreaLighting lighting)
    {
        if (_isDeinitialized) return;

        _curAreaLightings.Remove(lighting);
    }

    public static Color GetLight(Vector3 pos, bool ignoreAreaBounds = false)
    {
        for (int i = 0; i < _curAreaLightings.Count; i++)
        {
            if (_curAreaLightings[i].IsInsideArea(pos))
            {
                return _curAreaLightings[i].CalculateLight(pos);
            }
        }

        // Black is returned when no registered area contains the position, including when no areas
        // are registered.
        return Color.black;
    }
}
