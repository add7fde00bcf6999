/*
 * Gives postcard 4 through GameHandler as a dialog would and checks that the panel shows and the
 * pending id drops to -1, and that after a relaunch both progress and play session still hold it.
 */
using UnityEngine;
using Xunit;

public class PostcardTests : GameTest
{
    [Fact]
    public void AGivenPostcardIsShownAndKeptInProgressAndPlaySession()
    {
        DataManager.Init();
        GameHandler h = Game();
        DialogManager.IsGivingPostcard = true;
        DialogManager.PostcardToGiveId = 4;

        h.OnPostcardReceived(DialogManager.PostcardToGiveId);
        Run(0.5f);

        Assert.True(h.GUIHandler.GetPostcardPanel.IsActive);
        Assert.Equal(-1, DialogManager.PostcardToGiveId);
        Relaunch();
        DataManager.Init();
        Assert.Contains(4, DataManager.Progress.ReceivedPostcardsIds);
        Assert.True(DataManager.CheckIfPostcardReceived_Current(4));
    }
}
