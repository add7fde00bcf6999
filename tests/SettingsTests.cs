/*
 * Drives the settings panels by tapping keys as a player would, and checks that each change
 * reaches the panel's text, the manager that applies it and the saved file. SettingsMenu walks
 * from the main menu into one settings panel by its button index, and the test classes build on it
 * and on GameTest's Tap, Run, MainMenu and Relaunch. Several tests first write a setting through
 * DataManager and then call Relaunch, so the saved file is what the next launch reads. Saved JSON
 * values are matched as substrings, and private fields are read by name through Get.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The way a player walks from the main menu to a settings panel.</summary>
static class SettingsMenu
{
    /// <summary>Main menu: Start, Settings (no saved session); settings: Game, Video, Audio, Controls, Credits.</summary>
    public static void Open(int settingsButton)
    {
        // Down moves from Start to Settings. This holds only without a saved session: with one,
        // the menu has one more button above Settings, as the two Down taps in the reset-save test
        // show.
        GameTest.Tap(KeyCode.DownArrow);
        GameTest.Tap(KeyCode.Return);
        // Index 0 stays on Game, so Open(3), for example, taps Down three times to reach Controls
        // before the Return opens it.
        for (int i = 0; i < settingsButton; i++) GameTest.Tap(KeyCode.DownArrow);
        GameTest.Tap(KeyCode.Return);
    }
}

public class AudioSettingsTests : GameTest
{
    /// <summary>
    /// The 3D effect entries are read as plain objects from an Array, so their AudioSource is
    /// reached through its private field name.
    /// </summary>
    static float SourceVolume(object s3D) { return SceneBuilder.Get<AudioSource>(s3D, "_audioSource").volume; }

    static AudioSource MusicSource(MUSIC id)
    {
        AudioManager audio = AudioManager.instance;
        // The dictionary lookup throws if the id has no track. The mapped value is an index into
        // _musicTracks, whose element holds the AudioSource.
        int track = Get<Dictionary<int, int>>(audio, "_musicTrackIds")[(int)id];
        return Get<AudioSource>(Get<Array>(audio, "_musicTracks").GetValue(track), "_source");
    }

    [Fact]
    public void LoweringVolumesOnThePanelReachesEverySourceAndTheAudioFile()
    {
        MainMenuHandler handler = MainMenu();
        SettingsMenu.Open(2);
        AudioSettingsPanel panel = handler.GUIHandler.AudioSettingsPanel;
        Assert.True(panel.IsActive);

        // One Left on the first field lowers master to 95. After the Down, two Left taps lower
        // music to 60.
        Tap(KeyCode.LeftArrow);
        Tap(KeyCode.DownArrow);
        Tap(KeyCode.LeftArrow);
        Tap(KeyCode.LeftArrow);

        Assert.Equal("95%", Get<Text>(panel, "_masterVolText").text);
        Assert.Equal("60%", Get<Text>(panel, "_musicVolText").text);
        Assert.Contains("\"MasterVolume\":95", SavedFile("audio"));
        Assert.Contains("\"MusicVolume\":60", SavedFile("audio"));
        AudioManager audio = AudioManager.instance;
        // With the SFX level untouched, effect sources show master alone, 0.95, while the music
        // track gets master times music, 0.95 × 0.6 = 0.57.
        Assert.All(Get<AudioSource[]>(audio, "_sfxSources"), s => Assert.Equal(0.95f, s.volume, 3));
        Assert.All(Get<Array>(audio, "_sfx3DSources").Cast<object>(), s => Assert.Equal(0.95f, SourceVolume(s), 3));
        Assert.Equal(0.95f * 0.6f, MusicSource(MUSIC.MAIN_MENU).volume, 3);
    }

    [Fact]
    public void SavedVolumesReachTheSourcesAtLaunchAndStepsStopAt0And100()
    {
        DataManager.Init();
        // Written before the Relaunch so that the saved audio file, not the panel, sets the level
        // the launch applies: 3 gives 0.03 on every 3D source with master at 100.
        DataManager.SetVolume(AudioSettingsManager.VolumeTypes.SFX, 3);
        Relaunch();

        MainMenuHandler handler = MainMenu();
        Assert.All(Get<Array>(AudioManager.instance, "_sfx3DSources").Cast<object>(), s => Assert.Equal(0.03f, SourceVolume(s), 3));
        SettingsMenu.Open(2);
        // Right on master, already at 100, must leave it there. Up from master reaches the SFX
        // field, where one step down from 3 ends at 0 rather than below it.
        Tap(KeyCode.RightArrow);
        Tap(KeyCode.UpArrow);
        Tap(KeyCode.LeftArrow);

        AudioSettingsPanel panel = handler.GUIHandler.AudioSettingsPanel;
        Assert.Equal("100%", Get<Text>(panel, "_masterVolText").text);
        Assert.Equal("0%", Get<Text>(panel, "_sfxVolText").text);
        Assert.Contains("\"MasterVolume\":100", SavedFile("audio"));
        Assert.Contains("\"SFXVolume\":0", SavedFile("audio"));
        Assert.All(Get<AudioSource[]>(AudioManager.instance, "_sfxSources"), s => Assert.Equal(0f, s.volume));
    }

    [Fact]
    public void MusicPlayedAgainAtOnceDuringItsFadeOutKeepsPlayingAtFullVolume()
    {
        MainMenu();
        AudioManager audio = AudioManager.instance;
        AudioSource source = MusicSource(MUSIC.MAIN_MENU);

        // A 1.5 second fade-out starts, and 0.5 seconds later the same track is played again.
        // Running 2 more seconds passes the moment the fade would have ended, so a fade left
        // running would have stopped or silenced the source.
        audio.StopMusic(MUSIC.MAIN_MENU, 1.5f);
        Run(0.5f);
        audio.PlayMusic(MUSIC.MAIN_MENU);
        Run(2f);

        Assert.True(source.isPlaying);
        Assert.Equal(AudioManager.MasterVolume * AudioManager.MusicVolume, source.volume, 3);
    }

    [Fact]
    public void MutingAllMusicSilencesThePlayingTrackAtOnceUntilItIsUnmuted()
    {
        MainMenu();
        AudioSource source = MusicSource(MUSIC.MAIN_MENU);
        Assert.True(source.isPlaying);

        // No frames run between the calls and the asserts, so muting and unmuting must change the
        // volume at once rather than over time.
        AudioManager.instance.MuteAllMusic();
        Assert.Equal(0f, source.volume);
        AudioManager.instance.UnmuteAllMusic();
        Assert.Equal(AudioManager.MasterVolume * AudioManager.MusicVolume, source.volume, 3);
    }
}

public class VideoSettingsTests : GameTest
{
    [Fact]
    public void VideoPanelChangesResolutionWindowModeWalkAnimationAimAndFov()
    {
        MainMenuHandler handler = MainMenu();
        SettingsMenu.Open(1);
        VideoSettingsPanel panel = handler.GUIHandler.VideoSettingsPanel;
        Assert.Equal("1920x1080", Get<Text>(panel, "_resolutionText").text);

        // Left steps the resolution from 1920x1080 to 1680x1050, saved id 23 to 22. Each following
        // Down then Right turns windowed mode on, walk animation off, sets aim type to OPAQUE and
        // raises FOV from 60 to 61.
        Tap(KeyCode.LeftArrow);
        Tap(KeyCode.DownArrow);
        Tap(KeyCode.RightArrow);
        Tap(KeyCode.DownArrow);
        Tap(KeyCode.RightArrow);
        Tap(KeyCode.DownArrow);
        Tap(KeyCode.RightArrow);
        Tap(KeyCode.DownArrow);
        Tap(KeyCode.RightArrow);

        Assert.Equal(new[] { 1680, 1050 }, new[] { Screen.width, Screen.height });
        Assert.False(Screen.fullScreen);
        Assert.Equal(new[] { "1680x1050", "YES", "NO", "OPAQUE", "61" },
            new[] { "_resolutionText", "_windowedModeText", "_walkAnimationText", "_aimTypeText", "_fovText" }.Select(f => Get<Text>(panel, f).text));
        string video = SavedFile("video");
        Assert.Contains("\"ScreenResolutionId\":22", video);
        Assert.Contains("\"WindowedMode\":true", video);
        Assert.Contains("\"HasWalkAnimation\":false", video);
        Assert.Contains("\"AimTypeId\":1", video);
        Assert.Contains("\"FOVValue\":61", video);
        Assert.False(VideoSettingsManager.HasWalkAnimation);
        Assert.Equal(VideoSettingsManager.AimType.OPAQUE, VideoSettingsManager.CurrentAimType);
        Assert.Equal(61, VideoSettingsManager.CurrentFOV);
    }

    [Fact]
    public void ASavedResolutionBeyondThisScreensListFallsBackToTheNativeOneInTheSavedWindowMode()
    {
        DataManager.Init();
        // Id 40 lies past the resolution list, whose native 1920x1080 entry is id 23. The launch
        // is expected to use the native size yet keep the saved windowed flag.
        DataManager.SetScreenResolution(40);
        DataManager.SetScreenWindowedMode(true);
        Relaunch();

        MainMenu();

        Assert.Equal(new[] { 1920, 1080 }, new[] { Screen.width, Screen.height });
        Assert.False(Screen.fullScreen);
    }

    [Fact]
    public void ResetRestoresTheDefaultsAndFovStopsAtItsBounds()
    {
        DataManager.Init();
        // Non-default values for each field the reset covers, with FOV at 75, where the Right tap
        // below is expected to leave it.
        DataManager.SetScreenResolution(3);
        DataManager.SetScreenWindowedMode(true);
        DataManager.SetFOV(75);
        Relaunch();
        MainMenuHandler handler = MainMenu();
        SettingsMenu.Open(1);

        // The two Up taps and the Right must leave FOV at 75, and the Down then leaves the reset
        // button chosen for the Return.
        Tap(KeyCode.UpArrow);
        Tap(KeyCode.UpArrow);
        Tap(KeyCode.RightArrow);
        Assert.Equal("75", Get<Text>(handler.GUIHandler.VideoSettingsPanel, "_fovText").text);
        Tap(KeyCode.DownArrow);
        Tap(KeyCode.Return);

        Assert.Equal(new[] { 1920, 1080 }, new[] { Screen.width, Screen.height });
        Assert.True(Screen.fullScreen);
        Assert.Equal("60", Get<Text>(handler.GUIHandler.VideoSettingsPanel, "_fovText").text);
        Assert.Contains("\"ScreenResolutionId\":23", SavedFile("video"));
        Assert.Contains("\"WindowedMode\":false", SavedFile("video"));
        Assert.Contains("\"FOVValue\":60", SavedFile("video"));
    }
}

public class ControlsSettingsTests : GameTest
{
    static float LookY(string axis)
    {
        // The axis is set to 1 and put back to 0 after the read, so the result is the look
        // response to one unit of input and later reads start from rest.
        Input.SetAxis(axis, 1f);
        float y = InputManager.GetLookDelta().y;
        Input.SetAxis(axis, 0f);
        return y;
    }

    [Fact]
    public void MouseInvertYAndSensitivityReachInputManagerAndTheControlsFile()
    {
        MainMenuHandler handler = MainMenu();
        // Read before any change, so it carries the default sensitivity and sign that the expected
        // value is scaled from.
        float before = LookY("Mouse Y");
        SettingsMenu.Open(3);
        Tap(KeyCode.Return);
        Assert.True(handler.GUIHandler.MouseSettingsPanel.IsActive);

        // Right on the first field raises sensitivity from 100 to 105. Down then Right turns
        // inversion on, just as Down, Right alone inverts in the relaunch test.
        Tap(KeyCode.RightArrow);
        Tap(KeyCode.DownArrow);
        Tap(KeyCode.RightArrow);

        Assert.True(before > 0);
        // Inversion flips the sign and 105 percent scales by 1.05, so a default response of 2
        // would become -2.1.
        Assert.Equal(-before * 1.05f, LookY("Mouse Y"), 4);
        Assert.Contains("\"Mouse_Sensitivity\":105", SavedFile("controls"));
        Assert.Contains("\"Mouse_IsInverted_Y\":true", SavedFile("controls"));
        Assert.Equal("YES", Get<Text>(handler.GUIHandler.MouseSettingsPanel, "_invertYText").text);
    }

    [Fact]
    public void KeyboardToggleRunReachesInputManagerAndTheControlsFile()
    {
        MainMenuHandler handler = MainMenu();
        SettingsMenu.Open(3);
        Tap(KeyCode.DownArrow);
        Tap(KeyCode.Return);
        Assert.True(handler.GUIHandler.KeyboardSettingsPanel.IsActive);

        Tap(KeyCode.RightArrow);

        Assert.True(InputManager.KeyboardToggle_Run);
        Assert.Contains("\"Keyboard_IsToggle_Run\":true", SavedFile("controls"));
    }

    [Fact]
    public void GamepadLookSettingsReachInputManagerAndTheControlsFile()
    {
        MainMenuHandler handler = MainMenu();
        float before = LookY("Gamepad Look Y");
        SettingsMenu.Open(3);
        Tap(KeyCode.DownArrow);
        Tap(KeyCode.DownArrow);
        Tap(KeyCode.Return);
        Assert.True(handler.GUIHandler.GamepadSettingsPanel.IsActive);

        // Left lowers look sensitivity from 100 to 95 and Down, Right inverts it, so the response
        // becomes -before × 0.95.
        Tap(KeyCode.LeftArrow);
        Tap(KeyCode.DownArrow);
        Tap(KeyCode.RightArrow);

        Assert.True(before > 0);
        Assert.Equal(-before * 0.95f, LookY("Gamepad Look Y"), 4);
        Assert.Contains("\"Gamepad_Look_Sensitivity\":95", SavedFile("controls"));
        Assert.Contains("\"Gamepad_Look_IsInverted_Y\":true", SavedFile("controls"));
    }

    [Fact]
    public void GamepadLookSensitivityStepsFromItsMinimumOntoTheGridOfFivesAndBackToOne()
    {
        DataManager.Init();
        // 1 lies off the grid of fives, so Right must land on 5, not 6, and Left must go back to
        // 1, not 0.
        DataManager.SetControlsSettingsParameter(ref DataManager.ControlsSettings.Gamepad_Look_Sensitivity, 1);
        Relaunch();
        MainMenuHandler handler = MainMenu();
        SettingsMenu.Open(3);
        Tap(KeyCode.DownArrow);
        Tap(KeyCode.DownArrow);
        Tap(KeyCode.Return);
        Text sensitivity = Get<Text>(Get<MonoBehaviour[]>(handler.GUIHandler.GamepadSettingsPanel, "_settingsFields")[0], "_optionText");
        Assert.Equal("1%", sensitivity.text);

        Tap(KeyCode.RightArrow);
        Assert.Equal("5%", sensitivity.text);
        Tap(KeyCode.LeftArrow);

        Assert.Equal("1%", sensitivity.text);
        // The trailing comma pins the value to exactly 1, so a saved 10 or 15 would not match.
        Assert.Contains("\"Gamepad_Look_Sensitivity\":1,", SavedFile("controls"));
    }

    [Fact]
    public void SavedControlsAreAppliedToInputManagerAtTheNextLaunch()
    {
        MainMenu();
        SettingsMenu.Open(3);
        Tap(KeyCode.Return);
        Tap(KeyCode.DownArrow);
        Tap(KeyCode.RightArrow);
        // Read in this launch; after the Relaunch, the saved controls alone must reproduce the
        // same inverted value.
        float inverted = LookY("Mouse Y");

        Relaunch();
        MainMenu();

        Assert.True(inverted < 0);
        Assert.Equal(inverted, LookY("Mouse Y"));
    }
}

public class GameSettingsTests : GameTest
{
    [Fact]
    public void SpeedrunModeShowsAndHidesTheTimer()
    {
        MainMenuHandler handler = MainMenu();
        SettingsMenu.Open(0);
        SpeedrunTimerPanel timer = Get<SpeedrunTimerPanel>(SpeedrunManager.instance, "_speedrunTimerPanel");
        Assert.False(timer.IsActive);

        // Down reaches the speedrun field. Each Right toggles it, and the timer panel held by
        // SpeedrunManager must follow both ways.
        Tap(KeyCode.DownArrow);
        Tap(KeyCode.RightArrow);

        Assert.True(SpeedrunManager.instance.IsActivated);
        Assert.True(timer.IsActive);
        Assert.Equal("YES", Get<Text>(handler.GUIHandler.GameSettingsPanel, "_speedrunMode_Text").text);
        Tap(KeyCode.RightArrow);
        Assert.False(SpeedrunManager.instance.IsActivated);
        Assert.False(timer.IsActive);
        Assert.Equal("NO", Get<Text>(handler.GUIHandler.GameSettingsPanel, "_speedrunMode_Text").text);
    }

    [Fact]
    public void ResetSaveDataDeletesProgressAndSessionAndTheMenuOffersStartAgain()
    {
        SaveSession("Ada");
        MainMenuHandler handler = MainMenu();
        // With a saved session the menu shows Continue first, so two Down taps reach Settings. The
        // two Returns open Settings and then the Game panel.
        Tap(KeyCode.DownArrow);
        Tap(KeyCode.DownArrow);
        Tap(KeyCode.Return);
        Tap(KeyCode.Return);

        // Return on the reset field opens the confirm panel, the next Return deletes the progress
        // and session files, and a third closes the panel. The two Escapes then back out to the
        // main menu.
        Tap(KeyCode.Return);
        Assert.True(handler.GUIHandler.ResetSaveDataPanel.IsActive);
        Assert.True(File.Exists(Path.Combine(SaveDir, "progress")));
        Tap(KeyCode.Return);
        Assert.False(File.Exists(Path.Combine(SaveDir, "progress")));
        Assert.False(File.Exists(Path.Combine(SaveDir, "playsession")));
        Tap(KeyCode.Return);
        Assert.False(handler.GUIHandler.ResetSaveDataPanel.IsActive);
        Tap(KeyCode.Escape);
        Tap(KeyCode.Escape);

        Assert.True(handler.GUIHandler.MainMenuPanel.IsActive);
        Assert.Equal("Start", Get<Text>(Get<PauseMenuButton[]>(handler.GUIHandler.MainMenuPanel, "_buttons")[0], "_text").text);
        Assert.Null(DataManager.Progress.PlayerName);
    }
}

public class CreditsSettingsTests : GameTest
{
    [Fact]
    public void CreditsPanelListsTheLinesOfTheCreditsFile()
    {
        MainMenuHandler handler = MainMenu();
        SettingsMenu.Open(4);
        CreditsSettingsPanel panel = handler.GUIHandler.CreditsSettingsPanel;
        Assert.True(panel.IsActive);

        // The lines are read from the same credits resource the panel shows, as JSON objects with
        // left, center and right texts.
        JsonElement[] lines = JsonDocument.Parse(Resources.Load<TextAsset>("Credits/credits").text).RootElement.GetProperty("credits").EnumerateArray().ToArray();
        // Passing true includes inactive fields, so the count and the in-order comparison cover
        // every field created, whether shown or not.
        CreditsField[] fields = panel.GetComponentsInChildren<CreditsField>(true);
        Assert.Equal(lines.Length, fields.Length);
        for (int i = 0; i < lines.Length; i++)
        {
            Assert.Equal(lines[i].GetProperty("text_left").GetString(), Get<Text>(fields[i], "_textLeft").text);
            Assert.Equal(lines[i].GetProperty("text_center").GetString(), Get<Text>(fields[i], "_textCenter").text);
            Assert.Equal(lines[i].GetProperty("text_right").GetString(), Get<Text>(fields[i], "_textRight").text);
        }
    }
}
