using UnityEngine;

/// <summary>
/// Interface for all hintable objects.
/// </summary>
public interface IHintable
{
    /// <summary>
    /// Helper function to let the MonoBehaviour know they are checked whether hinting should be displayed or not.
    /// </summary>
    bool CheckHintable();

    /// <summary>
    /// Get the position where the hint should be presented.
    /// </summary>
    Vector3 GetHintPosition();

    /// <summary>
    /// Get the hint message.
    /// </summary>
    string GetHintText();

    /// <summary>
    /// Helper function to let the MonoBehaviour know they are, or are not being hinted. 
    /// </summary>
    void OnHinted(bool state);
}
