using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Top-level shape of a product data file, as read by JsonUtility.
/// </summary>
[System.Serializable]
public class ProductsData
{
    public List<Product> products;
}

[System.Serializable]
public class Product
{
    // Data

    public int      id;
    public string   prefab_name;

    public string   singular_name;
    public string   plural_name;
    public int      article_id;
    public string   description;
    public int      price;

    // Generated

    const int       _barcode_Width = 150;
    /// <summary>
    /// Bar widths picked at random to build a barcode no wider than _barcode_Width.
    /// </summary>
    static int[]    _barcode_BarWidths = { 2, 6, 10 };
    public List<int>
                    Barcode_BarsWidths;

    static float[]  _discountPercents = { 0.15f, 0.2f, 0.25f, 0.3f, 0.4f, 0.5f, 0.85f };
    public bool     IsDiscounted;
    public int      NewPrice;


    // Impl

    public void GenerateBarcode()
    {
        Barcode_BarsWidths = new List<int>(20);

        int totalWidth = 0;
        int w = 0;

        // A bar that would reach or pass the width is dropped but still advances totalWidth,
        // ending the loop; e.g. at totalWidth 146 a 6 is skipped and the loop stops.
        while (totalWidth < _barcode_Width)
        {
            w = _barcode_BarWidths[Random.Range(0, _barcode_BarWidths.Length)];
            if (totalWidth + w < _barcode_Width) Barcode_BarsWidths.Add(w);

            totalWidth += w;
        }
    }

    /// <summary>
    /// 30% chance of a discount. NewPrice truncates, e.g. price 99 at 0.15 off gives 84. With no
    /// discount NewPrice is left unset.
    /// </summary>
    public void GenerateDiscount()
    {
        if (Random.Range(0, 100) < 30)
        {
            IsDiscounted = true;
            NewPrice = (int)(price * (1f - _discountPercents[Random.Range(0, _discountPercents.Length)]));
        }
    }
}
