/*
 * Checks how held items are taken, stored, selected and thrown, and that each change reaches the
 * saved play session. Apple builds an eatable item with two eat stages, and with other ids it also
 * makes the pear. Tests tap ACTION to take the nearest item, then use the slot, switch, show/hide
 * and throw keys. After each step they check InventoryManager.CurrentItems, the in-hand id and
 * DataManager.PlaySession.InventoryItemsIds.
 */
using UnityEngine;
using Xunit;

public class InventoryTests : GameTest
{
    /// <summary>An apple on a shelf of the start area, before the player: a tagged body with a box and two eat stages, each a mesh.</summary>
    internal static EatableItem Apple(SceneBuilder b, AreaManager area, Vector3 pos, int id = 2014, int leftoverId = 2016)
    {
        // Two entries each, for the two eat stages and their outlines.
        b.ArrayLengths["EatableItem._eatStateObjects"] = 2;
        b.ArrayLengths["EatableItem._outlineRenderers"] = 2;
        EatableItem apple = b.Add<EatableItem>("Apple", area.transform);
        apple.Id = id;
        SceneBuilder.Set(apple, "_leftoverId", leftoverId);
        apple.transform.position = pos;
        apple.gameObject.tag = "Item";
        apple.gameObject.AddComponent<Rigidbody>();
        apple.gameObject.AddComponent<BoxCollider>().size = new Vector3(0.3f, 0.3f, 0.3f);
        // Each stage gets a renderer and a three-vertex mesh, so every stage has something to
        // show.
        foreach (GameObject stage in Get<GameObject[]>(apple, "_eatStateObjects"))
        {
            stage.AddComponent<MeshRenderer>();
            stage.AddComponent<MeshFilter>().mesh = new Mesh { vertices = new Vector3[3] };
        }
        return apple;
    }

    [Fact]
    public void ActionTakesAnAppleIntoTheChosenSlotSavedAndBitingTurnsItIntoItsLeftover()
    {
        EatableItem apple = null;
        GameHandler h = Game((b, area) => apple = Apple(b, area, new Vector3(0, 0, 1)));
        InventoryManager inventory = h.InventoryManager;
        // One frame lets the built scene start before the first tap.
        Run(Frame);

        Tap(KeyCode.E);

        Assert.Same(apple, InventoryManager.CurrentItems[0]);
        Assert.Equal(2014, inventory.GetInHandItemId());
        Assert.Equal(2014, DataManager.PlaySession.InventoryItemsIds[0]);
        Assert.False(GameEventsManager.CheckIfEventHappened(GameEventTypes.EMPTY_INVENTORY));

        // A second ACTION on the held apple bites it. Its id becomes the leftover id 2016, in the
        // object and in the saved slot.
        Tap(KeyCode.E);

        Assert.Equal(2016, apple.Id);
        Assert.Equal(2016, DataManager.PlaySession.InventoryItemsIds[0]);
    }

    [Fact]
    public void ASecondItemGoesToTheNextFreeSlotAndTheKeysSwitchShowAndThrow()
    {
        EatableItem apple = null, pear = null;
        GameHandler h = Game((b, area) =>
        {
            apple = Apple(b, area, new Vector3(0, 0, 1));
            // The pear lies 0.3 m farther, so the first tap takes the apple and the second takes
            // the pear.
            pear = Apple(b, area, new Vector3(0, 0, 1.3f), 2013, 2017);
        });
        InventoryManager inventory = h.InventoryManager;
        Run(Frame);

        Tap(KeyCode.E);
        Tap(KeyCode.E);

        Assert.Same(pear, InventoryManager.CurrentItems[1]);
        // Seven slots, with -1 marking an empty one.
        Assert.Equal(new[] { 2014, 2013, -1, -1, -1, -1, -1 }, DataManager.PlaySession.InventoryItemsIds);
        Assert.Equal(2013, inventory.GetInHandItemId());
        // The apple is hidden once the pear goes into the hand.
        Assert.False(apple.gameObject.activeSelf);

        Tap(KeyCode.Alpha1);
        Assert.Equal(2014, inventory.GetInHandItemId());
        Tap(KeyCode.X);
        Assert.Equal(2013, inventory.GetInHandItemId());
        // From the pear, the first Z goes back to the apple and the second leaves the hand empty.
        // X from there returns to the apple.
        Tap(KeyCode.Z);
        Tap(KeyCode.Z);
        Assert.Equal(-1, inventory.GetInHandItemId());
        Tap(KeyCode.X);
        Assert.Equal(2014, inventory.GetInHandItemId());

        // F hides the held item, leaving no in-hand id, and a second F shows it again.
        Tap(KeyCode.F);
        Assert.Equal(-1, inventory.GetInHandItemId());
        Tap(KeyCode.F);
        Assert.Equal(2014, inventory.GetInHandItemId());

        Input.PressKey(KeyCode.G);
        Run(0.3f);
        Input.ReleaseKey(KeyCode.G);
        // The throw empties slot 0 in memory and in the save, hands physics back to the apple's
        // body, and leaves the pear in hand.
        Run(Frame * 2);

        Assert.Null(InventoryManager.CurrentItems[0]);
        Assert.Equal(-1, DataManager.PlaySession.InventoryItemsIds[0]);
        Assert.False(apple.GetComponent<Rigidbody>().isKinematic);
        Assert.Equal(2013, inventory.GetInHandItemId());
    }
}
