using UnityEngine;
using Xunit;

public class GameEventTests : GameTest
{
    /// <summary>The game scene's static start (GameHandler.StaticInitialize's part for events).</summary>
    static void StartGameEvents()
    {
        DataManager.Init();
        GameEventsManager.Init();
    }

    /// <summary>A sculpture as an area scene holds it: its own events, a whole and a broken model.</summary>
    static SnowSculpture BuildSculpture()
    {
        SceneBuilder b = new SceneBuilder("Park1");
        SnowSculpture sculpture = b.Add<SnowSculpture>("SnowSculpture");
        SceneBuilder.Set(sculpture, "_useEvent", GameEventTypes.NONE);
        SceneBuilder.Set(sculpture, "_brokenEvent", GameEventTypes.QUEST_COMPLETED_SNOWBALL);
        Get<GameObject>(sculpture, "_brokenSculpture").SetActive(false);
        b.Activate();
        return sculpture;
    }

    [Fact]
    public void SnowballHitsOnTheSculptureCountTheQuestAndBreakItSavedInThePlaySession()
    {
        StartGameEvents();
        GameEventsManager.SetEventHappened(GameEventTypes.INPROGRESS_QUEST_SNOWBALL, true);
        SnowSculpture sculpture = BuildSculpture();

        for (int hit = 0; hit < 4; hit++) sculpture.OnHit(null);
        Assert.True(GameEventsManager.CheckIfEventHappened(GameEventTypes.QUEST_SNOWBALL_HIT_4));
        Assert.False(GameEventsManager.CheckIfEventHappened(GameEventTypes.QUEST_COMPLETED_SNOWBALL));
        sculpture.OnHit(null);
        DataManager.CheckSavePlaySessionData();

        Assert.True(GameEventsManager.CheckIfEventHappened(GameEventTypes.QUEST_COMPLETED_SNOWBALL));
        Assert.False(Get<GameObject>(sculpture, "_defSculpture").activeSelf);
        Assert.True(Get<GameObject>(sculpture, "_brokenSculpture").activeSelf);
        Relaunch();
        StartGameEvents();
        Assert.True(GameEventsManager.CheckIfEventHappened(GameEventTypes.QUEST_SNOWBALL_HIT_3));
        Assert.True(GameEventsManager.CheckIfEventHappened(GameEventTypes.QUEST_COMPLETED_SNOWBALL));
        Assert.False(GameEventsManager.CheckIfEventHappened(GameEventTypes.HIT_BY_ITEM_SCULPTURE));
    }

    [Fact]
    public void HitsBeforeTheQuestIsGivenCountNothing()
    {
        StartGameEvents();
        SnowSculpture sculpture = BuildSculpture();

        sculpture.OnHit(null);

        Assert.False(GameEventsManager.CheckIfEventHappened(GameEventTypes.QUEST_SNOWBALL_HIT_1));
        Assert.True(Get<GameObject>(sculpture, "_defSculpture").activeSelf);
    }

    /// <summary>The painting chair of an area scene, 1.5 m before the player: a tagged body with a
    /// box, its seat path running along x.</summary>
    static PaintingChair PaintingChair(SceneBuilder b, AreaManager area)
    {
        PaintingChair chair = b.Add<PaintingChair>("PaintingChair", area.transform);
        chair.transform.position = new Vector3(0, 0, 1.5f);
        chair.gameObject.tag = "Sitter";
        chair.gameObject.AddComponent<Rigidbody>();
        chair.gameObject.AddComponent<BoxCollider>().size = Vector3.one;
        SceneBuilder.Set(chair.Path, "_points", new[] { new Vector3(-1, 0, 0.5f), new Vector3(-0.3f, 0, 0.5f), new Vector3(0.3f, 0, 0.5f), new Vector3(1, 0, 0.5f) });
        SceneBuilder.Set(chair.Path, "_modes", new BezierControlPointMode[2]);
        return chair;
    }

    static GameHandler BuildPaintingScene()
    {
        GameHandler h = Game((b, area) => PaintingChair(b, area));
        GameEventsManager.SetEventHappened(GameEventTypes.INPROGRESS_QUEST_PAINTING, true);
        Run(1f);
        return h;
    }

    [Fact]
    public void SittingOnThePaintingChairThroughTheTimeCompletesThePaintingQuestSaved()
    {
        BuildPaintingScene();

        Tap(KeyCode.E, 3f);
        Assert.True(GameEventsManager.CheckIfEventHappened(GameEventTypes.PAINTING_START));
        Assert.False(GameEventsManager.CheckIfEventHappened(GameEventTypes.PAINTING_HALFWAY));
        Run(8f);
        Assert.True(GameEventsManager.CheckIfEventHappened(GameEventTypes.PAINTING_HALFWAY));
        Assert.False(GameEventsManager.CheckIfEventHappened(GameEventTypes.QUEST_COMPLETED_PAINTING));
        Run(8f);

        Assert.True(GameEventsManager.CheckIfEventHappened(GameEventTypes.QUEST_COMPLETED_PAINTING));
        Relaunch();
        StartGameEvents();
        Assert.True(GameEventsManager.CheckIfEventHappened(GameEventTypes.QUEST_COMPLETED_PAINTING));
    }

    [Fact]
    public void StandingUpFromThePaintingChairEarlyResetsTheAttempt()
    {
        BuildPaintingScene();

        Tap(KeyCode.E, 5f);
        Input.PressKey(KeyCode.W);
        Run(2f);
        Input.ReleaseKey(KeyCode.W);
        Run(15f);

        Assert.True(GameEventsManager.CheckIfEventHappened(GameEventTypes.PAINTING_RESET));
        Assert.False(GameEventsManager.CheckIfEventHappened(GameEventTypes.PAINTING_START));
        Assert.False(GameEventsManager.CheckIfEventHappened(GameEventTypes.QUEST_COMPLETED_PAINTING));
    }

    [Fact]
    public void PaperCupsMakeTheSixQuestPotsBloomAndTheLastCompletesTheBloomQuestSaved()
    {
        FlowerPot[] pots = new FlowerPot[6];
        GameHandler h = Game((b, area) =>
        {
            for (int i = 0; i < pots.Length; i++)
            {
                pots[i] = b.Add<FlowerPot>("FlowerPot", area.transform);
                pots[i].transform.position = new Vector3(i, 0, 3);
                SceneBuilder.Set(pots[i], "_isQuestObject", true);
                SceneBuilder.Set(pots[i], "_bloomEventType", GameEventTypes.QUEST_BLOOM_GROW_FLOWER_1 + i);
            }
        });
        Run(1f);
        GameObject cup = new GameObject("PaperCup") { tag = "PaperCup" };
        Rigidbody snowball = new GameObject("Snowball").AddComponent<Rigidbody>();

        pots[0].OnHit(snowball);
        Assert.False(GameEventsManager.CheckIfEventHappened(GameEventTypes.QUEST_BLOOM_GROW_FLOWER_1));
        for (int i = 0; i < 5; i++) pots[i].OnHit(cup.AddComponent<Rigidbody>());
        Run(1f);
        Assert.Equal(1f, Get<Transform>(pots[0], "_flowerT").localScale.x, 3);
        Assert.Equal(0f, Get<Transform>(pots[0], "_dryT").localScale.x, 3);
        Assert.False(GameEventsManager.CheckIfEventHappened(GameEventTypes.QUEST_COMPLETED_BLOOM));
        pots[5].OnHit(cup.GetComponent<Rigidbody>());
        Run(0.1f);

        Assert.True(GameEventsManager.CheckIfEventHappened(GameEventTypes.QUEST_COMPLETED_BLOOM));
        Relaunch();
        StartGameEvents();
        Assert.True(GameEventsManager.CheckIfEventHappened(GameEventTypes.QUEST_BLOOM_GROW_FLOWER_6));
        Assert.True(GameEventsManager.CheckIfEventHappened(GameEventTypes.QUEST_COMPLETED_BLOOM));
    }
}
