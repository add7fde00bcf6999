using UnityEngine;

/// <summary>
/// Product ids for a ProductPlace, kept as an asset: ProductIds[j].ProductIds[k] is the product on
/// Joints[j].Joints[k]. A negative id leaves the joint empty.
/// </summary>
public class ProductShelvesIds : ScriptableObject
{
    [System.Serializable]
    public class ShelfIds
    {
        public int[] ProductIds;
    }

    public ShelfIds[] ProductIds;
}
