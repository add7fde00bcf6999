/*
 * Spawns one price tag prefab under each joint and stores its PriceTag component at the matching
 * index.
 */
using UnityEngine;

public class PriceTagPlace : MonoBehaviour
{
    public Transform[] PriceTagJoints;

    /// <summary>
    /// Built at runtime by Init, not serialized.
    /// </summary>
    [System.NonSerialized] public PriceTag[] PriceTags;

    [Space(10)]
    public PriceTagsIds ProductIds;

    public void Init(GameObject priceTag_Prefab)
    {
        PriceTags = new PriceTag[PriceTagJoints.Length];

        GameObject go;

        for (int i = 0; i < PriceTagJoints.Length; i++)
        {
            go = Instantiate(priceTag_Prefab, PriceTagJoints[i]);
            PriceTags[i] = go.GetComponent<PriceTag>();
        }
    }
}
