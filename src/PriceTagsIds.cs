using UnityEngine;

/// <summary>
/// Product ids for a PriceTagPlace, kept as an asset: PriceTagsProductsIds[i] is the product of
/// PriceTags[i]. A negative id gives a tag with no product.
/// </summary>
public class PriceTagsIds : ScriptableObject
{
    public int[] PriceTagsProductsIds;
}
