/*
 * Builds an area around a grandma character or an interest object and presses ACTION (E) to talk.
 * Each test checks the lines shown in the first text bubble, then the quest, event and given-item
 * state kept by DataManager and GameEventsManager, often across a Relaunch followed by Init.
 * Grandma and GrandmaId are internal so other tests can reuse them, as DataTests does. One test
 * also checks that an area dropping its listeners takes a traversing character out of
 * ObjectManager's update list.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class DialogTests : GameTest
{
    internal const int GrandmaId = 4;

    /// <summary>A quest-giver as an area scene holds her: one pose with a mesh, a tagged body to
    /// aim at, her dialogs file and one quest.</summary>
    internal static Character Grandma(SceneBuilder b, AreaManager area, params QuestGameEventObject[] quests)
    {
        // Set before Add, so the grandma gets exactly the one pose whose GameObject is read below.
        b.ArrayLengths["Character._poses"] = 1;
        b.ArrayLengths["Character._defaultPoseIds"] = 1;
        Character c = b.Add<Character>("Grandma", area.transform);
        SceneBuilder.Set(c, "_id", GrandmaId);
        c.Name = "Grandma";
        c.DialogsFilename = "grandma";
        c.IsUpdatingStates = false;
        // The unit BoxCollider spans z 1 to 2. Physics casts meet collider boxes, so a cast along
        // +z from the origin enters this one at distance 1 and finds the tagged body.
        c.transform.position = new Vector3(0, 0, 1.5f);
        c.gameObject.tag = "Character";
        c.gameObject.AddComponent<Rigidbody>();
        c.gameObject.AddComponent<BoxCollider>().size = Vector3.one;
        GameObject pose = Get<Pose[]>(c, "_poses")[0].GameObject;
        pose.AddComponent<MeshRenderer>();
        pose.AddComponent<MeshFilter>().mesh = new Mesh { vertices = new Vector3[3] };
        // With no quests passed, this is an empty array, so the grandma has no quest lines.
        SceneBuilder.Set(c, "_questObjects", quests);
        area.Characters = new[] { c };
        return c;
    }

    static QuestGameEventObject BringSomethingQuest()
    {
        QuestGameEventObject q = ScriptableObject.CreateInstance<QuestGameEventObject>();
        // The game event that completes the quest; the continued-game test sets it to get "You did
        // it."
        q.GameEventType = GameEventTypes.QUEST_COMPLETED_SNOWBALL;
        q.QuestType = DialogTypes.QUEST_1;
        q.PreQuestType = DialogTypes.PRE_QUEST_1;
        q.PostQuestType = DialogTypes.POST_QUEST_1;
        q.QuestCompletedType = DialogTypes.QUEST_COMPLETED_1;
        q.QuestCompletedGameEvent = GameEventTypes.NONE;
        // Marked as happened once the quest is given, which the first test checks right after
        // talking.
        q.QuestGameEvent = GameEventTypes.INPROGRESS_QUEST_SNOWBALL;
        q.QuestGameEventState = true;
        q.QuestHasPostcard = false;
        return q;
    }

    static string BubbleText(GameHandler h)
    {
        TextBubble bubble = Get<TextBubble[]>(h.GUIHandler.DialogPanel, "_bubbles")[0];
        return Get<string>(bubble, "_text");
    }

    static GameHandler BuildGrandmasArea()
    {
        GameHandler h = Game((b, area) => Grandma(b, area, BringSomethingQuest()));
        Run(1f);
        return h;
    }

    /// <summary>Talks to the one in front with ACTION and reads each line until the talk ends.</summary>
    static List<string> Talk(GameHandler h)
    {
        List<string> lines = new List<string>();
        // Ten taps is the limit. A tap that leaves _isDialog false ends the talk and adds no line,
        // so only shown lines are returned.
        for (int i = 0; i < 10; i++)
        {
            Tap(KeyCode.E, 2f);
            if (!Get<bool>(h, "_isDialog")) return lines;
            lines.Add(BubbleText(h));
        }
        return lines;
    }

    [Fact]
    public void TalkingToAQuestGiverShowsHerQuestLinesInOrderAndSavesTheQuestGiven()
    {
        DataManager.Init();
        DataManager.SetPlayerName("Boop");

        Assert.Equal(new[] { "Please bring me something.", "Thank you." }, Talk(BuildGrandmasArea()));

        Assert.True(GameEventsManager.CheckIfEventHappened(GameEventTypes.INPROGRESS_QUEST_SNOWBALL));
        Relaunch();
        DataManager.Init();
        Assert.True(DataManager.CheckIfQuestGameEventActivated(GrandmaId, 0));
        Assert.False(DataManager.CheckIfQuestGameEventCompleted(GrandmaId, 0));
    }

    [Fact]
    public void AContinuedGameKeepsTheQuestGivenAndItsEventLetsGrandmaCompleteIt()
    {
        DataManager.Init();
        DataManager.SetPlayerName("Boop");
        Talk(BuildGrandmasArea());
        Relaunch();
        DataManager.Init();

        GameHandler h = BuildGrandmasArea();
        // The quest is still in progress after the relaunch, so she only says "Not now." Once the
        // completion event is set, she gives the completion line and then the post-quest line.
        Assert.Equal(new[] { "Not now." }, Talk(h));
        GameEventsManager.SetEventHappened(GameEventTypes.QUEST_COMPLETED_SNOWBALL, true);
        Assert.Equal(new[] { "You did it." }, Talk(h));
        Assert.Equal(new[] { "Thanks again." }, Talk(h));

        Relaunch();
        DataManager.Init();
        Assert.True(DataManager.CheckIfQuestGameEventCompleted(GrandmaId, 0));
    }

    [Fact]
    public void AfterItsEventGrandmaGivesTheItemOfHerEventDialogOnce()
    {
        DataManager.Init();
        DataManager.SetPlayerName("Boop");
        GameHandler h = Game((b, area) =>
        {
            Character grandma = Grandma(b, area);
            GameEventObject kidsGone = ScriptableObject.CreateInstance<GameEventObject>();
            kidsGone.GameEventType = GameEventTypes.PARK_KIDS_GONE;
            kidsGone.TriggerGameEvent = GameEventTypes.NONE;
            SceneBuilder.Set(grandma, "_dialogGameEventObjects", new[] { kidsGone });
            // The apple only serves as the prefab handed over. It is placed well away from the
            // grandma at the origin.
            GameObject apple = InventoryTests.Apple(b, area, new Vector3(20, 0, 20)).gameObject;
            SceneBuilder.Set(grandma, "_dialogGivenItems", new[] { new GameEventsManager.DialogGivenItem { GameEventType = GameEventTypes.PARK_KIDS_GONE, GivenItemPrefab = apple } });
        });
        Run(1f);
        GameEventsManager.SetEventHappened(GameEventTypes.PARK_KIDS_GONE, true);

        Assert.Equal(new[] { "The kids left this. Take it." }, Talk(h));
        Assert.Equal(2014, h.InventoryManager.GetInHandItemId());
        Assert.True(GameEventsManager.DialogGivenItems[GrandmaId][(int)GameEventTypes.PARK_KIDS_GONE].IsGiven);
        // The item is marked as given, so the next talk falls back to her greeting with the
        // player's name.
        Assert.Equal(new[] { "Hello, Boop.", "Nice day." }, Talk(h));
    }

    [Fact]
    public void ATraversingCharacterLeavesTheObjectUpdatesWhenItsAreaRemovesItsListeners()
    {
        DataManager.Init();
        Character grandma = null;
        AreaManager start = null;
        Game((b, area) => { grandma = Grandma(b, area); grandma.IsTraversing = true; start = area; });
        Run(1f);
        // Reads ObjectManager's private static list of update handlers by reflection, to see
        // whether the grandma is registered.
        var updated = (List<ObjectManager.ObjectsUpdatedHandler>)typeof(ObjectManager)
            .GetField("_objectsUpdatedList", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).GetValue(null);
        Assert.Contains(updated, u => u.Target == grandma);

        start.RemoveAllListeners();

        Assert.DoesNotContain(updated, u => u.Target == grandma);
    }

    [Fact]
    public void ActionOnAnInterestObjectShowsItsDescriptionsInTurn()
    {
        GameHandler h = Game((b, area) =>
        {
            InterestObject door = b.Add<InterestObject>("RestroomDoor", area.transform);
            SceneBuilder.Set(door, "_type", DialogTypes.INTEREST_RESTROOMDOOR);
            SceneBuilder.Set(door, "_name", "Door");
            door.transform.position = new Vector3(0, 0, 1.5f);
            door.gameObject.tag = "Object";
            door.gameObject.AddComponent<Rigidbody>();
            door.gameObject.AddComponent<BoxCollider>().size = Vector3.one;
        });
        Run(1f);

        List<string> shown = new List<string>();
        // Each round is two taps: the first shows a description and the second closes the talk.
        // The third round shows the door's first description again.
        for (int i = 0; i < 3; i++)
        {
            Tap(KeyCode.E, 2f);
            shown.Add(BubbleText(h));
            Tap(KeyCode.E, 2f);
            Assert.False(Get<bool>(h, "_isDialog"));
        }

        Assert.Equal(new[] { "A closed door.", "It stays closed.", "A closed door." }, shown);
    }
}
