/*
 * Checks that pressing ACTION on a floor button inside an elevator cabin moves the player to
 * another area, while the same press from the hall does nothing. The Elevator helper builds an
 * elevator on a SceneBuilder with two buttons. The test places two of them, one in the start area
 * and one for the roof, and links them through the handler's _elevators array. It also registers a
 * Roof scene for the ride to load. The player then walks into the cabin and presses the button.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class ElevatorTests : GameTest
{
    /// <summary>An elevator of the game scene at pos, its cabin 2 m wide, deep and tall, its hall 10 m
    /// around, with buttons for two floors; the player is found on its layer, 8.</summary>
    static Elevator Elevator(SceneBuilder b, int id, Vector3 pos, string areaName)
    {
        // The button arrays are sized before Add, so the new elevator is built with two buttons in
        // each array.
        b.ArrayLengths["Elevator._buttons"] = 2;
        b.ArrayLengths["Elevator._buttons_Alt"] = 2;
        Elevator e = b.Add<Elevator>("Elevator " + id);
        e.transform.position = pos;
        e.AreaName = areaName;
        SceneBuilder.Set(e, "_id", id);
        // Each elevator starts with its own floor's id as the pressed button.
        SceneBuilder.Set(e, "_pressedButtonId", id);
        SceneBuilder.Set(e, "_halfExtents", Vector3.one);
        // 1 << 8 is 256, a mask that selects only layer 8, the layer the test gives the player.
        SceneBuilder.Set(e, "_player_Mask", (LayerMask)(1 << 8));
        // Min and max lie 5 m from pos on every axis, giving a 10 m box.
        SceneBuilder.Set(e, "_boundsBox", new AABB_Box { MinPoint = pos - Vector3.one * 5, MaxPoint = pos + Vector3.one * 5 });
        return e;
    }

    [Fact]
    public void ActionOnAFloorButtonInTheCabinRidesToTheOtherAreaAndFromTheHallDoesNothing()
    {
        Elevator roof = null;
        GameHandler h = Game((b, area) => { }, (b, handler) =>
        {
            // The hall's elevator: its cabin starts 1.2 m before the player, the roof's floor button just inside.
            Elevator hall = Elevator(b, 0, new Vector3(0, 0, 2.2f), GameScene.StartAreaScene);
            // The roof elevator sits 200 m away along x, far from the start area.
            roof = Elevator(b, 1, new Vector3(200, 0, 0), "Roof");
            ElevatorButton button = Get<ElevatorButton[]>(hall, "_buttons")[1];
            // Giving the hall's second button the roof elevator's id makes it the button that
            // rides to the roof.
            SceneBuilder.Set(button, "_id", 1);
            // At z 1.4 the button lies inside the cabin span of 1.2 to 3.2.
            button.transform.position = new Vector3(0, 0, 1.4f);
            button.gameObject.tag = "Object";
            button.gameObject.AddComponent<Rigidbody>();
            button.gameObject.AddComponent<BoxCollider>().size = Vector3.one * 0.2f;
            // The array order matches the ids, 0 for the hall and 1 for the roof.
            SceneBuilder.Set(handler, "_elevators", new[] { hall, roof });
            // The player must sit on layer 8 for the elevator's player mask to find it.
            handler.Player.gameObject.layer = 8;
        });
        // This is the content loaded when the ride asks for the Roof area. It holds only an
        // AreaManager tagged as ROOF, with no music.
        SceneManager.sceneContents["Roof"] = () =>
        {
            SceneBuilder roofScene = new SceneBuilder("Roof");
            AreaManager area = roofScene.Add<AreaManager>("AreaManager");
            area.AreaId = (int)AreaManager.Areas.ROOF;
            area.AreaMusic = null;
            roofScene.Activate();
            return new[] { area.gameObject };
        };

        // The player still stands in the hall at this point, so this ACTION must not start a ride.
        Tap(KeyCode.E);
        Assert.False(Get<bool>(h, "_isElevatoring"));
        // Walking forward for half a second carries the player into the cabin.
        Input.PressKey(KeyCode.W);
        Run(0.5f);
        Input.ReleaseKey(KeyCode.W);
        // The six seconds let the ride and the area change finish before the asserts run.
        Tap(KeyCode.E, 6f);

        Assert.Equal((int)AreaManager.Areas.ROOF, Get<AreaManager>(h, "_curArea").AreaId);
        // Arrival is checked loosely, within 2 m of the roof elevator.
        Assert.True(Vector3.Distance(roof.transform.position, h.Player.GetPosition()) < 2f);
    }
}
