/*
 * Extends the trailer camera for a store scene: on start it sets up particles, the object and
 * product managers around a products pool, and the characters. It then fills every product slot
 * with its product prefab and sets up price tags whose material marks discounts. Each frame it
 * also updates the store screen after the camera phases. Product placement walks nested arrays
 * whose product id lists run parallel to the joint lists, and LoadObject reuses the last loaded
 * prefab between calls.
 */
using UnityEngine;

public class Trailer_Store : TrailerManager
{
    // COMPONENTS & REFERENCES
    [Space(10)]
    [SerializeField]
    private ParticleManager _particleManager;
    [SerializeField]
    private ProductsPool _productsPool;

    [SerializeField]
    private ProductPlace[] _productPlaces;
    [SerializeField]
    private PriceTagPlace[] _priceTagPlaces;

    [SerializeField]
    private GameObject _priceTag_Prefab;

    [SerializeField]
    private Character[] _characters;
    [SerializeField]
    private StoreScreen _storeScreen;

    [SerializeField]
    private Material _discountPriceTag_Material;
    [SerializeField]
    private Material _defPriceTag_Material;

    // FIELDS
    protected string _objectPath;
    protected GameObject _objectPrefab;
    protected GameObject _tGO;

    private bool _isLoadingObjects;
    private string _productPrefabName;
    /// <summary>
    /// Id of the product whose prefab name is cached; -1 means none yet.
    /// </summary>
    private int _curObjectId = -1;

    // INDICES
    private int _li;
    private int _lj;
    private int _lk;


    // CUSTOM FUNCTIONS ---
    protected override void Initialize()
    {
        base.Initialize();

        _particleManager.Init();

        ObjectManager.Init(_productsPool.transform, _productsPool.transform, _productsPool.transform);
        ProductsManager.Load(_productsPool);

        for (int i = 0; i < _characters.Length; i++)
        {
            _characters[i].Init();
        }

        OnLoadProducts();

        InitializePriceTags();

        _camera.clearFlags = CameraClearFlags.SolidColor;
    }

    protected override void OnUpdate()
    {
        base.OnUpdate();

        _storeScreen.OnUpdate();
    }

    private void OnLoadProducts()
    {
        for (_li = 0; _li < _productPlaces.Length; _li++)
        {
            for (_lj = 0; _lj < _productPlaces[_li].Joints.Length; _lj++)
            {
                for (_lk = 0; _lk < _productPlaces[_li].Joints[_lj].Joints.Length; _lk++)
                {
                    // A negative id marks an empty slot, which is skipped.
                    if (_productPlaces[_li].ProductIds.ProductIds[_lj].ProductIds[_lk] >= 0)
                    {
                        if (_curObjectId != _productPlaces[_li].ProductIds.ProductIds[_lj].ProductIds[_lk])
                        {
                            _curObjectId = _productPlaces[_li].ProductIds.ProductIds[_lj].ProductIds[_lk];
                            // Clearing the prefab makes LoadObject load the new one; only the last
                            // id is remembered, so ids 3, 3, 5 cause two loads while 3, 5, 3 cause
                            // three.
                            _objectPrefab = null;

                            _productPrefabName = ProductsManager.GetProductPrefabName(_productPlaces[_li].ProductIds.ProductIds[_lj].ProductIds[_lk]);
                        }

                        LoadObject(2, _productPrefabName, _productPlaces[_li].Joints[_lj].Joints[_lk].Joint);
                    }
                }
            }
        }
    }

    protected GameObject LoadObject(int type, string prefabName, Transform joint)
    {
        if (_objectPrefab == null)
        {
            _objectPath = ObjectManager.GetPrefabPath(type, prefabName);
            // Loads from Resources only when the cache was cleared, so repeated calls for the same
            // product reuse the loaded prefab.
            _objectPrefab = Resources.Load<GameObject>(_objectPath);
        }

        _tGO = Instantiate(_objectPrefab, joint);
        // Naming after the prefab drops the (Clone) suffix Unity adds to instances.
        _tGO.name = _objectPrefab.name;

        return _tGO;
    }

    private void InitializePriceTags()
    {
        int productId = -1;
        Material priceTagMaterial;

        for (int li = 0; li < _priceTagPlaces.Length; li++)
        {
            _priceTagPlaces[li].Init(_priceTag_Prefab);

            for (int lj = 0; lj < _priceTagPlaces[li].PriceTags.Length; lj++)
            {
                productId = _priceTagPlaces[li].ProductIds.PriceTagsProductsIds[lj];

                // A slot without a product gets a null material; otherwise the discount or default
                // material is chosen per product.
                if (productId < 0)
                {
                    priceTagMaterial = null;
                }
                else if (ProductsManager.IsProductDiscounted(productId))
                {
                    priceTagMaterial = _discountPriceTag_Material;
                }
                else
                {
                    priceTagMaterial = _defPriceTag_Material;
                }

                _priceTagPlaces[li].PriceTags[lj].Init(productId, priceTagMaterial);
            }
        }
    }
}
