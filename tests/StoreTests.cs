/*
 * Checks the store's price display. Action on a shelf price tag opens the price panel with the
 * product's name and prices, and a second Action closes it; a tag with product id -1 opens
 * nothing; and Action on the scanner with a product in hand shows the same panel. PriceTagShelf
 * builds the shelf place in the start area and gives it a tag made from a hand-built prefab, and
 * AssertPriceShown holds the shared panel checks.
 */
using UnityEngine;
using Xunit;

public class StoreTests : GameTest
{
    /// <summary>
    /// AssertPriceShown expects this product's name to read "cheese" and its previous price 120.
    /// </summary>
    const int CheeseId = 101;

    static string Text(Panel panel, string field) { return Get<UnityEngine.UI.Text>(panel, field).text; }

    /// <summary>A shelf's price-tag place before the player, with its ids asset and one joint, given its tag
    /// from the store's price-tag prefab (an outlined tag with a box tagged PriceTag) as the store does at Init.</summary>
    static GameHandler PriceTagShelf(int productId)
    {
        PriceTagPlace place = null;
        GameHandler h = Game((b, area) =>
        {
            b.ArrayLengths["PriceTagPlace.PriceTagJoints"] = 1;
            place = b.Add<PriceTagPlace>("PriceTagPlace", area.transform);
            place.transform.position = new Vector3(0, 0, 1);
            place.ProductIds = ScriptableObject.CreateInstance<PriceTagsIds>();
            place.ProductIds.PriceTagsProductsIds = new[] { productId };
        });
        GameObject prefabs = new GameObject("Prefabs");
        // Under an inactive parent the built tag object is not active in the hierarchy, as a
        // prefab is not.
        prefabs.SetActive(false);
        GameObject prefab = new SceneBuilder("Prefabs").Add<PriceTag>("PriceTag", prefabs.transform).gameObject;
        prefab.tag = "PriceTag";
        prefab.AddComponent<BoxCollider>().size = new Vector3(0.3f, 0.3f, 0.3f);
        place.Init(prefab);
        // The tag gets the place's first product id and a material with no shader.
        place.PriceTags[0].Init(place.ProductIds.PriceTagsProductsIds[0], new Material((Shader)null));
        Run(Frame);
        return h;
    }

    /// <summary>The price panel shows the product's name, its price, and its previous price only when discounted.</summary>
    static void AssertPriceShown(GameHandler h, int id)
    {
        PricePanel panel = h.GUIHandler.PricePanel;
        Assert.True(panel.IsActive);
        Assert.Equal("cheese", Text(panel, "_name"));
        // The price comes from ProductsManager itself; the previous-price text is 120 either way,
        // and only its object's active state follows the discount.
        Assert.Equal(ProductsManager.GetProductPrice(id).ToString(), Text(panel, "_price"));
        Assert.Equal("120", Text(panel, "_prevPrice"));
        Assert.Equal(ProductsManager.IsProductDiscounted(id), Get<GameObject>(panel, "_prevPrice_GO").activeSelf);
    }

    [Fact]
    public void ActionOnAPriceTagOnAShelfShowsItsProductsNameAndPriceAndActionClosesIt()
    {
        GameHandler h = PriceTagShelf(CheeseId);

        Tap(KeyCode.E);

        AssertPriceShown(h, CheeseId);
        Tap(KeyCode.E);
        Assert.False(h.GUIHandler.PricePanel.IsActive);
    }

    [Fact]
    public void ActionOnAnEmptyPriceTagDoesNothing()
    {
        GameHandler h = PriceTagShelf(-1);

        Tap(KeyCode.E);

        Assert.False(h.GUIHandler.PricePanel.IsActive);
        Assert.False(Get<bool>(h.Player, "_isTalking"));
    }

    [Fact]
    public void ActionOnTheScannerWithAProductInHandShowsItsNameAndPrice()
    {
        GameHandler h = Game((b, area) =>
        {
            ProductItem cheese = b.Add<ProductItem>("Cheese", area.transform);
            cheese.Id = CheeseId;
            // The cheese at z 1 and the scanner at z 1.4 both lie ahead of the player, who stands
            // at the origin facing +z.
            cheese.transform.position = new Vector3(0, 0, 1);
            cheese.gameObject.tag = "Item";
            cheese.gameObject.AddComponent<Rigidbody>();
            cheese.gameObject.AddComponent<BoxCollider>().size = new Vector3(0.3f, 0.3f, 0.3f);
            SpriteRenderer sprite = b.Add<SpriteRenderer>("Sprite", cheese.transform);
            sprite.sprite = Sprite.Create(null, new Rect(0, 0, 64, 64), new Vector2(0.5f, 0.5f));
            SceneBuilder.Set(cheese, "_renderer", sprite);
            ProductScanner scanner = b.Add<ProductScanner>("ProductScanner", area.transform);
            scanner.transform.position = new Vector3(0, 0, 1.4f);
            scanner.gameObject.tag = "ProductScanner";
            scanner.gameObject.AddComponent<Rigidbody>();
            scanner.gameObject.AddComponent<BoxCollider>().size = new Vector3(0.3f, 0.3f, 0.3f);
        });
        Run(Frame);

        Tap(KeyCode.E);
        // The first Action picks up the cheese; the second is aimed at the scanner, 0.4 m beyond
        // where the cheese lay.
        Assert.Equal(CheeseId, h.InventoryManager.GetInHandItemId());
        Tap(KeyCode.E);

        AssertPriceShown(h, CheeseId);
    }
}
