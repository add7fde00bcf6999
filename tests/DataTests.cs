/*
 * Checks that DataManager keeps two things: audio volumes saved before a relaunch, and a
 * character's dialog ids after one of them is removed. Each test calls DataManager.Init first.
 */
using Xunit;

public class DataTests : GameTest
{
    [Fact]
    public void AudioSettingsAreSavedAndReadBackByAFreshInit()
    {
        DataManager.Init();
        DataManager.SetVolume(AudioSettingsManager.VolumeTypes.MUSIC, 35);
        DataManager.SetVolume(AudioSettingsManager.VolumeTypes.SFX, 60);

        // The volumes are read only after Relaunch and a second Init. MasterVolume was never set,
        // so 100 is the value that fresh Init gives it.
        Relaunch();
        DataManager.Init();

        Assert.Equal(35, DataManager.AudioSettings.MusicVolume);
        Assert.Equal(60, DataManager.AudioSettings.SFXVolume);
        Assert.Equal(100, DataManager.AudioSettings.MasterVolume);
    }

    [Fact]
    public void ARemovedDialogIdLeavesTheSessionAndTheOthersStay()
    {
        DataManager.Init();
        DataManager.SetCharacterName(DialogTests.GrandmaId, "Grandma");
        DataManager.AddCharacterDialogId(DialogTests.GrandmaId, (int)DialogTypes.QUEST_1, 3);
        DataManager.AddCharacterDialogId(DialogTests.GrandmaId, (int)DialogTypes.QUEST_1, 0);

        DataManager.RemoveCharacterDialogId(DialogTests.GrandmaId, (int)DialogTypes.QUEST_1, 3);

        // CharacterDataIds maps the grandma's id to her index in CharacterData. Only QUEST_1 ids
        // were added, and they are read from her first CurrentDialogIds entry.
        DataManager.CharacterData grandma = DataManager.PlaySession.CharacterData[DataManager.PlaySession.CharacterDataIds[DialogTests.GrandmaId]];
        Assert.Equal(new[] { 0 }, grandma.CurrentDialogIds[0].CurrentDialogIds);
    }
}
