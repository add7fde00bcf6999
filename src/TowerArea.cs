/*
 * An area with no behavior beyond what AreaManager provides.
 */
using UnityEngine;

public class TowerArea : AreaManager
{
}
