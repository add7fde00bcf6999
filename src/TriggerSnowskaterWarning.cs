/*
 * Raises the snowskating warning when any collider enters this trigger and clears it when one
 * exits.
 */
using UnityEngine;

public class TriggerSnowskaterWarning : MonoBehaviour
{
    private void OnTriggerEnter(Collider col)
    {
        GameEventsManager.OnTriggerEntered_SnowskatingWarning(true);
    }

    private void OnTriggerExit(Collider col)
    {
        GameEventsManager.OnTriggerEntered_SnowskatingWarning(false);
    }
}
