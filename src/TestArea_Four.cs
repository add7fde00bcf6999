/*
 * Area with no additions; nothing here sets _isInitialized, so OnUpdate never runs.
 */
using UnityEngine;

public class TestArea_Four : AreaManager {
}
