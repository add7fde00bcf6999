/*
 * Prepares shared managers on Awake, initializing DataManager only when it is not yet initialized,
 * then hands the two inspector curves to Character's static fields.
 */
using UnityEngine;

public class TestHandler : MonoBehaviour
{
    [SerializeField]
    private AnimationCurve _characterTurnCurve;
    [SerializeField]
    private AnimationCurve _characterMoveCurve_Tilt;

    private void Awake()
    {
        Init();
    }

    private void Init()
    {
        if (!DataManager.IsInitialized)
        {
            DataManager.Init();
        }
        ObjectManager.Init(null, null, null);
        LightingManager.Init();
        GameEventsManager.Init();

        Character.TurnCurve = _characterTurnCurve;
        Character.MoveCurve_Tilt = _characterMoveCurve_Tilt;
    }
}
