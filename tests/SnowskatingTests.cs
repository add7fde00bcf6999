/*
 * Builds the cave's skating show on a straight 12 m path with simple curves and steps it frame by
 * frame. It checks that the rider stays on the path, jumps, reaches the end and turns back, and
 * that the cheer callback runs once.
 */
using UnityEngine;
using Xunit;

public class SnowskatingTests : GameTest
{
    static AnimationCurve Curve(params float[] timeValues)
    {
        // Arguments come as time, value pairs; integer halving drops an odd last value, so 5
        // numbers give 2 keys.
        Keyframe[] keys = new Keyframe[timeValues.Length / 2];
        for (int i = 0; i < keys.Length; i++) keys[i] = new Keyframe { time = timeValues[2 * i], value = timeValues[2 * i + 1] };
        return new AnimationCurve(keys);
    }

    /// <summary>The cave's skating show as the scene holds it: a rider (a character with its poses),
    /// a board and a straight 12 m path along x.</summary>
    static Snowskating BuildShow(out Character skater, out NavPath path)
    {
        SceneBuilder b = new SceneBuilder("CaveArea");
        b.ArrayLengths["Character._poses"] = 3;
        Snowskating show = b.Add<Snowskating>("Snowskating");
        skater = Get<Character>(show, "_snowskater");
        path = Get<NavPath>(show, "_path");
        SceneBuilder.Set(path, "_points", new[] { new Vector3(0, 0, 0), new Vector3(4, 0, 0), new Vector3(8, 0, 0), new Vector3(12, 0, 0) });
        SceneBuilder.Set(path, "_modes", new BezierControlPointMode[2]);
        SceneBuilder.Set(show, "_startMoveCurve", Curve(0, 0, 1, 1));
        SceneBuilder.Set(show, "_slowCurve", Curve(0, 1, 1, 0.6f));
        SceneBuilder.Set(show, "_endMoveCurve", Curve(0, 1, 1, 0.2f));
        SceneBuilder.Set(show, "_jumpCurve", Curve(0, 0, 0.5f, 1, 1, 0));
        SceneBuilder.Set(show, "_snowskaterTurnCurve", Curve(0, 0, 0.5f, 0.5f, 1, 1));
        b.Activate();
        Run(Frame);
        return show;
    }

    [Fact]
    public void SkaterRidesAlongItsPathJumpsOnceAndRidesBack()
    {
        Snowskating show = BuildShow(out Character skater, out NavPath path);
        int cheers = 0;
        show.Init(() => cheers++);

        // lastX starts below the path so the first frame counts as forward; the loop gives up
        // after 60 × 20 = 1200 frames, 20 simulated seconds.
        float lastX = -1, highest = 0;
        bool turnedBack = false;
        // The cave area updates the show once a frame.
        for (int frame = 0; frame < 60 * 20 && !turnedBack; frame++)
        {
            EngineLoop.Step(Frame);
            show.OnUpdate();
            Vector3 pos = skater.GetPosition();
            // Only x may change; the jump height is read from the body joint's local y, not the
            // rider's position.
            Assert.Equal(0, pos.y, 3);
            Assert.Equal(0, pos.z, 3);
            Assert.InRange(pos.x, 0f, 12f);
            highest = System.Math.Max(highest, Get<Transform>(skater, "_bodyJointT").localPosition.y);
            // A drop of over 1 mm in x counts as riding back; lastX then holds the furthest x
            // reached, which must be 12.
            if (pos.x < lastX - 1e-3f) turnedBack = true;
            else lastX = pos.x;
        }

        Assert.True(turnedBack);
        Assert.Equal(12f, lastX, 2);
        Assert.Equal(1, cheers);
        Assert.True(highest > 0.05f);
    }
}
