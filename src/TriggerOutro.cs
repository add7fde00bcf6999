/*
 * Reports the outro trigger as entered or left whenever any collider enters or exits.
 */
using UnityEngine;

public class TriggerOutro : MonoBehaviour
{
    private void OnTriggerEnter(Collider col)
    {
        GameEventsManager.OnTriggerEntered_Outro(true);
    }

    private void OnTriggerExit(Collider col)
    {
        GameEventsManager.OnTriggerEntered_Outro(false);
    }
}
