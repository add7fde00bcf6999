/*
 * Drives the main menu's Collection section with simulated key taps and checks both of its entries
 * against saved progress. Each test seeds DataManager, relaunches and reaches the main menu. It
 * then calls OpenCollectionMenuEntry to open the postcard collection (entry 0) or the phonebook
 * (entry 1). The postcard test follows one card from the grid into its viewer and back. The
 * phonebook test checks that only found numbers get a name.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class CollectionTests : GameTest
{
    /// <summary>Main menu: Collection (second from the end, with or without Continue), then the
    /// collection menu's first or second entry.</summary>
    static void OpenCollectionMenuEntry(int entry)
    {
        // Collection is counted up from the end of the list, so the same two taps reach it whether
        // or not a Continue entry sits above it.
        Tap(KeyCode.UpArrow);
        Tap(KeyCode.UpArrow);
        Tap(KeyCode.Return);
        // Entry 0 takes no Down tap and entry 1 takes one, so only the two values the summary
        // names are meaningful.
        for (int i = 0; i < entry; i++) Tap(KeyCode.DownArrow);
        Tap(KeyCode.Return);
    }

    [Fact]
    public void CollectionOffersOnlyReceivedPostcardsAndShowsTheChosenOne()
    {
        DataManager.Init();
        DataManager.AddReceivedPostcard(1);
        DataManager.AddReceivedPostcard(3);
        // The relaunch makes the menu start from the received postcards just seeded.
        Relaunch();
        MainMenuHandler handler = MainMenu();
        GetPostcardPanel postcardPanel = handler.GUIHandler.GetPostcardPanel;

        OpenCollectionMenuEntry(0);
        Assert.True(handler.GUIHandler.CollectionPanel.IsActive);
        CollectionButton[] buttons = handler.GUIHandler.CollectionPanel.GetComponentsInChildren<CollectionButton>(true);
        // The true argument also gathers buttons on inactive objects. Postcards 1 and 3 were
        // received, so the first and third portraits are shown and the second stays hidden.
        Assert.Equal(new[] { true, false, true }, System.Array.ConvertAll(buttons, x => Get<Image>(x, "_portrait").enabled));

        Tap(KeyCode.RightArrow);
        // Return on a card that was not received must leave the viewer closed.
        Tap(KeyCode.Return);        // postcard 2: not received
        Assert.False(postcardPanel.IsActive);
        Tap(KeyCode.RightArrow);
        Tap(KeyCode.Return);        // postcard 3

        Assert.True(postcardPanel.IsActive);
        Assert.False(handler.GUIHandler.CollectionPanel.IsActive);
        Assert.Equal("Snow", Get<Text>(postcardPanel, "_labelText").text);
        // The viewer's card holder gets an instance of the postcard's model, named with Unity's
        // "(Clone)" suffix for instantiated copies.
        Assert.Equal("Snow(Clone)", Get<Transform>(postcardPanel, "_postcardT").GetChild(0).gameObject.name);
        Tap(KeyCode.Escape, 2f);    // no effect while the card comes in
        Assert.True(postcardPanel.IsActive);
        Tap(KeyCode.Escape);
        Assert.False(postcardPanel.IsActive);
        Assert.True(handler.GUIHandler.CollectionPanel.IsActive);
        // Once the viewer closes, the spawned card model is gone from the holder.
        Assert.Equal(0, Get<Transform>(postcardPanel, "_postcardT").childCount);
    }

    [Fact]
    public void PhonebookNamesTheFoundNumbersOnly()
    {
        DataManager.Init();
        // Only the middle row of the first three is filled, because id 4 is the second phonebook
        // entry.
        DataManager.AddFoundPhonebookNumber(4);     // Grandma Mila, the second phonebook number
        Relaunch();
        MainMenuHandler handler = MainMenu();

        OpenCollectionMenuEntry(1);

        Assert.True(handler.GUIHandler.PhonebookPanel.IsActive);
        PhonebookField[] fields = handler.GUIHandler.PhonebookPanel.GetComponentsInChildren<PhonebookField>(true);
        // fields[..3] is a C# range that takes the first three fields. The unfound rows keep the
        // "???" placeholder on both sides.
        Assert.Equal(new[] { "???", "4626", "???" }, System.Array.ConvertAll(fields[..3], f => Get<Text>(f, "_textLeft").text));
        Assert.Equal(new[] { "???", "Grandma Mila", "???" }, System.Array.ConvertAll(fields[..3], f => Get<Text>(f, "_textRight").text));
    }
}
