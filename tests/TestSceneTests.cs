/*
 * Starts the standalone TestScene with a TestHandler and a TestArea for half a second while
 * console output is captured. It then checks that nothing written mentions an exception and that
 * the handler's turn curve became Character.TurnCurve.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

public class TestSceneTests : GameTest
{
    [Fact]
    public void StandaloneTestSceneStartsAndSetsTheCharacterCurves()
    {
        StringWriter log = new StringWriter();
        TextWriter console = Console.Out;
        Console.SetOut(log);
        AnimationCurve turn = new AnimationCurve(new Keyframe { time = 0, value = 1 }, new Keyframe { time = 2, value = 0 });
        try
        {
            SceneBuilder b = new SceneBuilder("TestScene");
            TestHandler handler = b.Add<TestHandler>("TestHandler");
            SceneBuilder.Set(handler, "_characterTurnCurve", turn);
            b.Add<TestArea>("AreaManager");
            b.Activate();
            Run(0.5f);
        }
        finally { Console.SetOut(console); }

        Assert.DoesNotContain("Exception", log.ToString());
        Assert.Same(turn, Character.TurnCurve);
    }
}
