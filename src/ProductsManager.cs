/*
 * Loads the product and item catalogues from JSON text assets in Resources, indexes them by id,
 * and answers lookups for names, prices, barcodes and GUI sprites. Load must run before any
 * getter. It also generates each product's random barcode and discount once, so those stay fixed
 * until the next Load. It keeps two running lists, purchased and cat-eaten product ids, whose
 * totals are priced from the catalogue.
 */
using System.Collections.Generic;
using UnityEngine;

public static class ProductsManager
{
    public const int ProductIdsBorder = 2000;
    /// <summary>
    /// Ids below this value count as eatable in CheckEatable; for example, 899 is eatable and 900
    /// is not.
    /// </summary>
    public const int EatableProductIdsBorder = 900;


    public static List<Product> Products;
    public static List<Product> Items;

    /// <summary>
    /// These map a catalogue id to its index in Products or Items. Every getter goes through them,
    /// so an unknown id throws KeyNotFoundException.
    /// </summary>
    private static Dictionary<int, int> _productsIds;
    private static Dictionary<int, int> _itemsIds;

    private static ProductsPool _productsPool;

    /// <summary>
    /// Maps a media Id to its index in the pool's ProductsMedia array, which the GUI sprite getters
    /// use.
    /// </summary>
    private static Dictionary<int, int> _productsMediaIds;

    public static int Inventory_ManyProductsId;

    private static List<int> _purchasedProductsIds;
    private static List<int> _catEatenProductsIds;

    private static string[] _urls = { "Products/greenery", "Products/dairy", "Products/grocery", "Products/preservery", "Products/freezery", "Products/bakery", "Products/sweetery", "Products/snackery",
                                      "Products/drinkery", "Products/hyginery", "Products/householdery", "Products/petfoodery", "Products/papery" };

    private static string _itemsURL = "Products/items";


    public static void Load(ProductsPool productsPool)
    {
        Products = new List<Product>(200);
        _productsIds = new Dictionary<int, int>(200);

        _productsPool = productsPool;

        _productsMediaIds = new Dictionary<int, int>(_productsPool.ProductsMedia.Length);

        for (int i = 0; i < _productsPool.ProductsMedia.Length; i++)
        {
            // A repeated media Id makes Dictionary.Add throw.
            _productsMediaIds.Add(_productsPool.ProductsMedia[i].Id, i);
        }

        TextAsset data; ProductsData products;

        for (int j = 0; j < _urls.Length; j++)
        {
            // Each path must name a TextAsset under a Resources folder, since a missing asset
            // leaves data null and the next line throws.
            data = Resources.Load<TextAsset>(_urls[j]);
            products = JsonUtility.FromJson<ProductsData>(data.text);

            for (int i = 0; i < products.products.Count; i++)
            {
                Products.Add(products.products[i]);
                Products[Products.Count - 1].GenerateBarcode();
                Products[Products.Count - 1].GenerateDiscount();

                // Products from all category files share one id space, so an id repeated across
                // files makes this Add throw.
                _productsIds.Add(products.products[i].id, Products.Count - 1);
            }
        }


        Items = new List<Product>(50);
        _itemsIds = new Dictionary<int, int>(50);

        data = Resources.Load<TextAsset>(_itemsURL);
        products = JsonUtility.FromJson<ProductsData>(data.text);

        for (int i = 0; i < products.products.Count; i++)
        {
            // Unlike products, items get no barcode or discount generation.
            Items.Add(products.products[i]);
            _itemsIds.Add(products.products[i].id, Items.Count - 1);
        }


        _catEatenProductsIds = new List<int>();
        _purchasedProductsIds = new List<int>(7);

        data = null;
        products = null;
    }

    public static void Unload()
    {
        Products = null;
        _productsIds = null;
        _productsPool = null;
        _catEatenProductsIds = null;
        _purchasedProductsIds = null;

        Items = null;
        _itemsIds = null;

        Inventory_ManyProductsId = -1;
    }


    public static string GetItemPrefabName(int id)
    {
        return Items[_itemsIds[id]].prefab_name;
    }

    public static string GetProductPrefabName(int id)
    {
        return Products[_productsIds[id]].prefab_name;
    }

    public static string GetProductName(int id)
    {
        return Products[_productsIds[id]].plural_name;
    }

    public static string GetProductName_Singular(int id)
    {
        return Products[_productsIds[id]].singular_name;
    }

    public static string GetProductDescription(int id)
    {
        return Products[_productsIds[id]].description;
    }

    public static int GetProductPrice(int id)
    {
        // Returns the effective price: NewPrice when discounted, otherwise the listed price.
        return Products[_productsIds[id]].IsDiscounted ? Products[_productsIds[id]].NewPrice : Products[_productsIds[id]].price;
    }

    public static List<int> GetProductBarcode(int id)
    {
        return Products[_productsIds[id]].Barcode_BarsWidths;
    }

    public static bool IsProductDiscounted(int id)
    {
        return Products[_productsIds[id]].IsDiscounted;
    }

    public static int GetProductPreviousPrice(int id)
    {
        return Products[_productsIds[id]].price;
    }

    public static Sprite GetProductGUIImageFront(int id)
    {
        return _productsPool.ProductsMedia[_productsMediaIds[id]].GUIImage_Front;
    }

    public static Sprite GetProductGUIImageBack(int id)
    {
        return _productsPool.ProductsMedia[_productsMediaIds[id]].GUIImage_Back;
    }

    public static bool GetProductGUIImageBackFlip(int id)
    {
        return _productsPool.ProductsMedia[_productsMediaIds[id]].IsBackFlipX;
    }


    public static string GetRandomProductName()
    {
        return Products[Random.Range(0, Products.Count)].plural_name;
    }

    public static bool CheckEatable(int id)
    {
        if (id < EatableProductIdsBorder) return true;
        return false;
    }


    public static void AddPurchasedProduct(int id)
    {
        _purchasedProductsIds.Add(id);
    }

    public static int GetPurchasedProductsPrice()
    {
        var s_price = 0;
        for (int i = 0; i < _purchasedProductsIds.Count; i++)
        {
            // Sums effective prices and counts each repeated id again. For example, a product
            // priced 100 and discounted to 80, bought once, plus a product priced 50 gives 130.
            s_price += Products[_productsIds[_purchasedProductsIds[i]]].IsDiscounted ?  Products[_productsIds[_purchasedProductsIds[i]]].NewPrice : Products[_productsIds[_purchasedProductsIds[i]]].price;
        }
        return s_price;
    }

    public static void AddCatEatenProduct(int id)
    {
        _catEatenProductsIds.Add(id);
    }

    public static int GetCatEatenProductsPrice()
    {
        var s_price = 0;
        for (int i = 0; i < _catEatenProductsIds.Count; i++)
        {
            // Cat-eaten products are totalled at the listed price, ignoring any discount.
            s_price += Products[_productsIds[_catEatenProductsIds[i]]].price;
        }
        return s_price;
    }

    public static int GetCatEatenProductsCount()
    {
        return _catEatenProductsIds.Count;
    }

    public static string GetRandomCatEatenProductName()
    {
        // Needs at least one eaten product: with an empty list, Random.Range(0, 0) returns 0 and
        // the index is out of range.
        return Products[_productsIds[_catEatenProductsIds[Random.Range(0, _catEatenProductsIds.Count)]]].plural_name;
    }
}
