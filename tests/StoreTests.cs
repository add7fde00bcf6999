using UnityEngine;
using Xunit;

public class StoreTests : GameTest
{
    static string Text(Panel panel, string field) { return Get<UnityEngine.UI.Text>(panel, field).text; }

    [Fact]
    public void PriceTagOnAShelfShowsItsProductsNameAndPrice()
    {
        GameHandler h = GameScene.Build();
        int id = 101;

        h.Player.OnShowPrice(id);
        Run(1f);

        PricePanel panel = h.GUIHandler.PricePanel;
        Assert.True(panel.IsActive);
        Assert.Equal(ProductsManager.GetProductName_Singular(id), Text(panel, "_name"));
        Assert.Equal(ProductsManager.GetProductPrice(id).ToString(), Text(panel, "_price"));
        Assert.Equal(ProductsManager.GetProductPreviousPrice(id).ToString(), Text(panel, "_prevPrice"));
        Assert.Equal(ProductsManager.IsProductDiscounted(id), Get<GameObject>(panel, "_prevPrice_GO").activeSelf);
    }
}
