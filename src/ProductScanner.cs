/*
 * A usable object that is hintable and usable only while the item in hand has an id from 0 up to,
 * but not including, ProductsManager.ProductIdsBorder.
 */
using UnityEngine;

public class ProductScanner : UsableObject
{
    public override bool CheckHintable()
    {
        return InventoryManager.instance.GetInHandItemId() >= 0 && InventoryManager.instance.GetInHandItemId() < ProductsManager.ProductIdsBorder;
    }

    public override bool CheckUsable()
    {
        return InventoryManager.instance.GetInHandItemId() >= 0 && InventoryManager.instance.GetInHandItemId() < ProductsManager.ProductIdsBorder;
    }
}
