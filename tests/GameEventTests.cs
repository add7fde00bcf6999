/*
 * Checks that quest-tracking game events are raised by throwing things at targets and by sitting
 * on the painting chair, and that they survive a relaunch. Small builders place a sculpture or
 * flower pot as a layer-8 target, plus snowballs and paper cups as throwable items, in front of
 * the player in the start area. BuildThrowScene and BuildPaintingScene wrap Game and mark the
 * needed quest as in progress. TakeAndThrow and key taps then play the action. After a relaunch,
 * StartGameEvents reloads the event state, so the final asserts read back what was saved.
 */
using UnityEngine;
using Xunit;

public class GameEventTests : GameTest
{
    /// <summary>The game scene's static start (GameHandler.StaticInitialize's part for events).</summary>
    static void StartGameEvents()
    {
        // DataManager is initialised before GameEventsManager, following the order of the game
        // scene's static start.
        DataManager.Init();
        GameEventsManager.Init();
    }

    /// <summary>A sculpture of an area scene 3 m before the player, with its own events, a whole and a
    /// broken model: a body with a box on layer 8, which thrown things meet.</summary>
    static SnowSculpture Sculpture(SceneBuilder b, AreaManager area)
    {
        SnowSculpture sculpture = b.Add<SnowSculpture>("SnowSculpture", area.transform);
        // The target stands 3 m out, beyond the items that lie at 0.9 m and 1 m.
        Target(sculpture, 3);
        SceneBuilder.Set(sculpture, "_useEvent", GameEventTypes.NONE);
        // Breaking the sculpture raises the quest-completed event that the tests assert on.
        SceneBuilder.Set(sculpture, "_brokenEvent", GameEventTypes.QUEST_COMPLETED_SNOWBALL);
        // The broken model starts hidden, so the tests can see it switch on.
        Get<GameObject>(sculpture, "_brokenSculpture").SetActive(false);
        return sculpture;
    }

    /// <summary>
    /// Shared by the sculpture and the flower pot. The target is placed on the z axis, put on layer
    /// 8 (the layer the thrown items' masks hit), and given a body and a box to be hit.
    /// </summary>
    static void Target(Component target, float z)
    {
        target.transform.position = new Vector3(0, 0, z);
        target.gameObject.layer = 8;
        target.gameObject.AddComponent<Rigidbody>();
        target.gameObject.AddComponent<BoxCollider>();
    }

    /// <summary>A snowball lying 0.9 m before the player: a tagged body with its sphere, whose flight
    /// meets layer 8.</summary>
    static void Snowball(SceneBuilder b, AreaManager area)
    {
        Snowball ball = b.Add<Snowball>("Snowball", area.transform);
        Item(ball, 0.9f);
        ball.gameObject.tag = "Item";
        // A radius of 0.25 keeps the ball's sphere small, well short of the 3 m target.
        Get<SphereCollider>(ball, "_meshCollider").radius = 0.25f;
        SceneBuilder.Set(ball, "_colMask", (LayerMask)(1 << 8));
    }

    /// <summary>A paper cup lying 1 m before the player: a body tagged PaperCup with its box tagged Item,
    /// whose flight meets layer 8.</summary>
    static void PaperCup(SceneBuilder b, AreaManager area)
    {
        PaperCup cup = b.Add<PaperCup>("PaperCup", area.transform);
        Item(cup, 1f);
        cup.gameObject.tag = "PaperCup";
        BoxCollider box = Get<BoxCollider>(cup, "_meshCollider");
        box.size = Vector3.one * 0.5f;
        box.gameObject.tag = "Item";
        SceneBuilder.Set(cup, "_throwMask", (LayerMask)(1 << 8));
    }

    /// <summary>
    /// Snowballs and paper cups share id 2003. The three-vertex mesh gives the item's mesh filter a
    /// non-empty mesh.
    /// </summary>
    static void Item(InventoryItem item, float z)
    {
        item.Id = 2003;
        item.transform.position = new Vector3(0, 0, z);
        item.gameObject.AddComponent<Rigidbody>();
        Get<MeshFilter>(item, "_meshFilter").mesh = new Mesh { vertices = new Vector3[3] };
    }

    /// <summary>The game scene around a start area; its one particle effect is water, which thrown snowballs
    /// and cups break into.</summary>
    static void BuildThrowScene(System.Action<SceneBuilder, AreaManager> fillStartArea)
    {
        Game(fillStartArea, (b, h) =>
            Get<ParticleManager.ParticlePrefab[]>(h.ParticleManager, "_particlePrefabs")[0].Type = ParticleManager.ParticleType.WATER);
    }

    /// <summary>ACTION takes the nearest thing lying before the player; holding the throw key a while and
    /// letting go throws it.</summary>
    static void TakeAndThrow()
    {
        Tap(KeyCode.E);
        Input.PressKey(KeyCode.G);
        Run(0.3f);
        Input.ReleaseKey(KeyCode.G);
        // The extra second gives the thrown item time to reach a target 3 m away.
        Run(1f);
    }

    [Fact]
    public void SnowballsThrownAtTheSculptureCountTheQuestAndBreakItSavedInThePlaySession()
    {
        SnowSculpture sculpture = null;
        BuildThrowScene((b, area) =>
        {
            sculpture = Sculpture(b, area);
            // Five snowballs give one per throw, matching the five throws of the test.
            for (int i = 0; i < 5; i++) Snowball(b, area);
        });
        // The hits only count while the quest is in progress.
        GameEventsManager.SetEventHappened(GameEventTypes.INPROGRESS_QUEST_SNOWBALL, true);

        // Four hits raise HIT_4 but not completion, and the fifth hit completes the quest.
        for (int hit = 0; hit < 4; hit++) TakeAndThrow();
        Assert.True(GameEventsManager.CheckIfEventHappened(GameEventTypes.QUEST_SNOWBALL_HIT_4));
        Assert.False(GameEventsManager.CheckIfEventHappened(GameEventTypes.QUEST_COMPLETED_SNOWBALL));
        TakeAndThrow();

        Assert.True(GameEventsManager.CheckIfEventHappened(GameEventTypes.QUEST_COMPLETED_SNOWBALL));
        Assert.False(Get<GameObject>(sculpture, "_defSculpture").activeSelf);
        Assert.True(Get<GameObject>(sculpture, "_brokenSculpture").activeSelf);
        // After the relaunch, HIT_3 and completion are read back from saved data.
        // HIT_BY_ITEM_SCULPTURE must not have been raised by the quest's hits.
        Relaunch();
        StartGameEvents();
        Assert.True(GameEventsManager.CheckIfEventHappened(GameEventTypes.QUEST_SNOWBALL_HIT_3));
        Assert.True(GameEventsManager.CheckIfEventHappened(GameEventTypes.QUEST_COMPLETED_SNOWBALL));
        Assert.False(GameEventsManager.CheckIfEventHappened(GameEventTypes.HIT_BY_ITEM_SCULPTURE));
    }

    [Fact]
    public void HitsBeforeTheQuestIsGivenCountNothing()
    {
        SnowSculpture sculpture = null;
        BuildThrowScene((b, area) =>
        {
            sculpture = Sculpture(b, area);
            Snowball(b, area);
        });

        // Without the quest the throw still uses up the only snowball, yet no hit is counted and
        // the sculpture stays whole.
        TakeAndThrow();

        Assert.Empty(Object.FindObjectsOfType<Snowball>());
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
        // The four path points line up along x at z 0.5.
        SceneBuilder.Set(chair.Path, "_points", new[] { new Vector3(-1, 0, 0.5f), new Vector3(-0.3f, 0, 0.5f), new Vector3(0.3f, 0, 0.5f), new Vector3(1, 0, 0.5f) });
        // Four points come with two mode entries, both left at the enum's default.
        SceneBuilder.Set(chair.Path, "_modes", new BezierControlPointMode[2]);
        return chair;
    }

    static GameHandler BuildPaintingScene()
    {
        GameHandler h = Game((b, area) => PaintingChair(b, area));
        // The painting quest is marked in progress, then the scene runs for a second before any
        // input.
        GameEventsManager.SetEventHappened(GameEventTypes.INPROGRESS_QUEST_PAINTING, true);
        Run(1f);
        return h;
    }

    [Fact]
    public void SittingOnThePaintingChairThroughTheTimeCompletesThePaintingQuestSaved()
    {
        BuildPaintingScene();

        // Timeline: START is seen 3 s after sitting, HALFWAY by 11 s, and completion by 19 s.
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

        // Walking away 5 s in ends the attempt long before the 19 s needed. The 15 s that follow
        // show it never completes, and START is cleared by the reset.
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
    public void APaperCupThrownAtTheLastQuestPotMakesItBloomAndCompletesTheBloomQuestSaved()
    {
        FlowerPot pot = null;
        BuildThrowScene((b, area) =>
        {
            pot = b.Add<FlowerPot>("FlowerPot", area.transform);
            Target(pot, 3);
            SceneBuilder.Set(pot, "_isQuestObject", true);
            SceneBuilder.Set(pot, "_bloomEventType", GameEventTypes.QUEST_BLOOM_GROW_FLOWER_6);
            // The snowball lies at 0.9 m and the cup at 1 m, so the first take grabs the snowball.
            // The snowball must not make the pot bloom, and the second throw is the cup.
            Snowball(b, area);
            PaperCup(b, area);
        });
        // The other five quest pots bloomed before.
        for (int i = 0; i < 5; i++) GameEventsManager.SetEventHappened(GameEventTypes.QUEST_BLOOM_GROW_FLOWER_1 + i, true);

        TakeAndThrow();
        Assert.False(GameEventsManager.CheckIfEventHappened(GameEventTypes.QUEST_BLOOM_GROW_FLOWER_6));
        TakeAndThrow();
        // The extra second lets the bloom finish before the scales are read.
        Run(1f);

        // A full bloom means a flower scale of 1 and a dry scale of 0, compared to three decimals.
        Assert.Equal(1f, Get<Transform>(pot, "_flowerT").localScale.x, 3);
        Assert.Equal(0f, Get<Transform>(pot, "_dryT").localScale.x, 3);
        Assert.True(GameEventsManager.CheckIfEventHappened(GameEventTypes.QUEST_COMPLETED_BLOOM));
        Relaunch();
        StartGameEvents();
        // Both the sixth pot's event and the quest completion are read back after the relaunch.
        Assert.True(GameEventsManager.CheckIfEventHappened(GameEventTypes.QUEST_BLOOM_GROW_FLOWER_6));
        Assert.True(GameEventsManager.CheckIfEventHappened(GameEventTypes.QUEST_COMPLETED_BLOOM));
    }
}
