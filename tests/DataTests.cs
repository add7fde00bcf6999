using Xunit;

public class DataTests : GameTest
{
    [Fact]
    public void AudioSettingsAreSavedAndReadBackByAFreshInit()
    {
        DataManager.Init();
        DataManager.SetVolume(AudioSettingsManager.VolumeTypes.MUSIC, 35);
        DataManager.SetVolume(AudioSettingsManager.VolumeTypes.SFX, 60);

        // The values come from what was saved, not from memory. Master was never set, so it stays
        // 100.
        Relaunch();
        DataManager.Init();

        Assert.Equal(35, DataManager.AudioSettings.MusicVolume);
        Assert.Equal(60, DataManager.AudioSettings.SFXVolume);
        Assert.Equal(100, DataManager.AudioSettings.MasterVolume);
    }
}
