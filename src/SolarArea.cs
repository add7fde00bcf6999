/*
 * An area with no behavior of its own beyond AreaManager.
 */
using UnityEngine;

public class SolarArea : AreaManager
{
}
