using UnityEngine;

/// <summary>
/// The right hand's collider, which keeps a held item out of walls. It is on only while an item is
/// held or shown.
/// </summary>
public class PlayerRightHand : MonoBehaviour
{
    private Collider _collider;

    /// <summary>
    /// Must run before the check is switched; the hand starts empty, so the check starts off.
    /// </summary>
    public void Init()
    {
        _collider = GetComponent<Collider>();
        _collider.enabled = false;
    }

    public void ActivateHandCheck()
    {
        _collider.enabled = true;
    }

    public void DeactivateHandCheck()
    {
        _collider.enabled = false;
    }
}
