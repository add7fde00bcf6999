using UnityEngine;

/// <summary>
/// A collectable postcard: its id, label and the prefab shown on the postcard panel.
/// </summary>
[System.Serializable]
public class Postcard
{
    public int Id;
    public string Name;
    public GameObject Prefab;
    public Vector2 PivotOffset;
    public bool WithLight;
}
