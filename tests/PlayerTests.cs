/*
 * Checks player controls in the GameScene: mouse look turns the body and tilts only the head, W
 * walks along the body's facing and Shift speeds it up, an inverted mouse reverses the tilt,
 * crouch shrinks the body, and Action seats the player on a bench path. Yaw and Pitch turn a
 * forward vector into degrees.
 */
using UnityEngine;
using Xunit;

public class PlayerTests : GameTest
{
    /// <summary>The game scene's player, started by GameHandler in a start area holding what
    /// <paramref name="fillStartArea"/> puts there.</summary>
    static Player BuildPlayer(System.Action<SceneBuilder, AreaManager> fillStartArea = null)
    {
        // Even without a filler an empty action is passed, so Game loads a start area scene
        // instead of using its plain area.
        return Game(fillStartArea ?? ((b, area) => { })).Player;
    }

    static float Yaw(Transform t)
    {
        Vector3 f = t.forward;
        // Atan2(x, z) measures the turn from +z toward +x; a forward of (0.707, 0, 0.707) gives
        // 45.
        return (float)(System.Math.Atan2(f.x, f.z) * 180 / System.Math.PI);
    }

    static float Pitch(Transform t)
    {
        // Asin of forward's y is the angle above horizontal, positive looking up; a y of 0.5 gives
        // 30.
        return (float)(System.Math.Asin(t.forward.y) * 180 / System.Math.PI);
    }

    [Fact]
    public void MouseTurnsTheBodyAndTiltsTheHeadAndWalkingFollowsTheBody()
    {
        Player player = BuildPlayer();

        Input.SetAxis("Mouse X", 1f);
        Input.SetAxis("Mouse Y", 1f);
        EngineLoop.Step(Frame);
        Input.SetAxis("Mouse X", 0f);
        Input.SetAxis("Mouse Y", 0f);

        Assert.True(Yaw(player.transform) > 0.5f);
        Assert.Equal(0, Pitch(player.transform), 3);
        Assert.True(Pitch(player.HeadT) > 0.5f);

        Vector3 start = player.GetPosition();
        Input.PressKey(KeyCode.W);
        Run(1f);
        Vector3 walked = player.GetPosition() - start;
        Input.PressKey(KeyCode.LeftShift);
        Run(1f);
        Vector3 ran = player.GetPosition() - start - walked;
        Input.ReleaseKey(KeyCode.LeftShift);
        Input.ReleaseKey(KeyCode.W);

        Vector3 body = player.transform.forward;
        // Only horizontal parts are compared, so head pitch or vertical motion cannot affect the
        // direction check.
        Assert.True(Vector3.Dot(new Vector3(walked.x, 0, walked.z).normalized, new Vector3(body.x, 0, body.z).normalized) > 0.99f);
        Assert.True(walked.magnitude > 1f);
        Assert.True(ran.magnitude > walked.magnitude * 1.5f);
    }

    [Fact]
    public void InvertedMouseLooksTheOtherWay()
    {
        Player player = BuildPlayer();
        DataManager.SetMouseInvertY(true);
        ControlsSettingsManager.Init();

        Input.SetAxis("Mouse Y", 1f);
        EngineLoop.Step(Frame);

        Assert.True(Pitch(player.HeadT) < -0.5f);
    }

    [Fact]
    public void HoldingCrouchShrinksThePlayerAndLettingGoStandsUp()
    {
        Player player = BuildPlayer();

        Input.PressKey(KeyCode.LeftControl);
        Run(1f);
        float crouched = player.transform.localScale.y;
        Input.ReleaseKey(KeyCode.LeftControl);
        Run(1f);

        Assert.True(crouched < 0.9f);
        Assert.Equal(1f, player.transform.localScale.y, 3);
    }

    [Fact]
    public void ActionOnABenchSeatsThePlayerWhoSlidesAlongItsPathWithRightInput()
    {
        Sitter bench = null;
        Player player = BuildPlayer((b, area) =>
        {
            // A bench 1 m ahead: a tagged body with a box, its seat path running along x.
            bench = b.Add<Sitter>("Bench", area.transform);
            bench.transform.position = new Vector3(0, 0, 1);
            bench.gameObject.AddComponent<Rigidbody>();
            bench.gameObject.tag = "Sitter";
            bench.gameObject.AddComponent<BoxCollider>().size = new Vector3(2, 1, 0.5f);
            // Four collinear points from x = -1 to 1 at local z 0.5 make a straight seat line, at
            // world z 1.5 with the bench at z 1.
            SceneBuilder.Set(bench.Path, "_points", new[] { new Vector3(-1, 0, 0.5f), new Vector3(-0.3f, 0, 0.5f), new Vector3(0.3f, 0, 0.5f), new Vector3(1, 0, 0.5f) });
            SceneBuilder.Set(bench.Path, "_modes", new BezierControlPointMode[2]);
        });
        Run(Frame);

        Tap(KeyCode.E);
        Vector3 seated = player.GetPosition();
        Input.PressKey(KeyCode.D);
        Run(1f);
        Input.ReleaseKey(KeyCode.D);
        Vector3 slid = player.GetPosition();

        // Seated at the path's middle, x 0 and z 1.5; one second of D moves x to between 0.3 and
        // 0.7 while z stays on the seat line.
        Assert.Equal(1.5f, seated.z, 2);
        Assert.Equal(0f, seated.x, 2);
        Assert.Equal(1.5f, slid.z, 2);
        Assert.InRange(slid.x, 0.3f, 0.7f);
        // The path is straight along +x, so its direction is the same at any sampled point.
        Assert.True(Vector3.Dot(player.transform.forward, bench.Path.GetDirection(0.75f)) > 0.99f);
    }
}
