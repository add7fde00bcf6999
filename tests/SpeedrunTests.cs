/*
 * Checks the speedrun timer alone in a MainMenu scene: once activated its thread counts, F1 starts
 * and pauses, F2 resets, F3 hides and shows the panel, and deactivating ends the thread. The
 * thread counts in real time, so the tests sleep and then run a frame before reading the text.
 */
using System.Diagnostics;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class SpeedrunTests : GameTest
{
    static SpeedrunManager BuildTimer()
    {
        InputManager.Init();
        SceneBuilder b = new SceneBuilder("MainMenu");
        SpeedrunManager speedrun = b.Add<SpeedrunManager>("SpeedrunManager");
        b.Activate();
        Run(Frame);
        return speedrun;
    }

    static string TimeText(SpeedrunManager speedrun)
    {
        return Get<Text>(Get<SpeedrunTimerPanel>(speedrun, "_speedrunTimerPanel"), "_timerText").text;
    }

    /// <summary>The timer's thread starts it reset and paused; waits (real time) until it has.</summary>
    static void WaitUntilPaused(SpeedrunManager speedrun)
    {
        Stopwatch sw = Stopwatch.StartNew();
        while (!speedrun.IsPaused && sw.ElapsedMilliseconds < 2000) Thread.Sleep(5);
        // After at most two seconds of real time the timer must have paused.
        Assert.True(speedrun.IsPaused);
        // It pauses, then resets (paused at 0): a start pressed between the two would be undone.
        Thread.Sleep(50);
    }

    [Fact]
    public void TimerRunsPausesResetsAndHidesWithTheSpeedrunKeys()
    {
        SpeedrunManager speedrun = BuildTimer();
        SpeedrunTimerPanel panel = Get<SpeedrunTimerPanel>(speedrun, "_speedrunTimerPanel");
        Assert.False(panel.IsActive);

        speedrun.ActivateSpeedrun(true);
        WaitUntilPaused(speedrun);
        Run(Frame);
        Assert.True(panel.IsActive);
        // Activation leaves the timer at zero, shown as hours, minutes, seconds and milliseconds.
        Assert.Equal("00:00:00.000", TimeText(speedrun));

        Tap(KeyCode.F1, Frame);
        // Real sleep lets the thread count; the following frame copies the time into the text.
        Thread.Sleep(150);
        Run(Frame);
        string running = TimeText(speedrun);
        Assert.NotEqual("00:00:00.000", running);

        Tap(KeyCode.F1, Frame);
        string paused = TimeText(speedrun);
        Thread.Sleep(100);
        Run(Frame);
        Assert.True(speedrun.IsPaused);
        Assert.Equal(paused, TimeText(speedrun));
        // With fixed-width text an ordinal string comparison orders the times, so the paused value
        // is not below the earlier running one.
        Assert.True(string.CompareOrdinal(paused, running) >= 0);

        Tap(KeyCode.F2, Frame);
        Assert.Equal("00:00:00.000", TimeText(speedrun));
        Assert.Equal(0, speedrun.Time);

        Tap(KeyCode.F3, Frame);
        Assert.False(panel.IsActive);
        Tap(KeyCode.F3, Frame);
        Assert.True(panel.IsActive);
    }

    [Fact]
    public void DeactivatedTimerHidesEndsItsThreadAndIgnoresTheKeys()
    {
        SpeedrunManager speedrun = BuildTimer();
        speedrun.ActivateSpeedrun(true);
        WaitUntilPaused(speedrun);
        Thread thread = Get<Thread>(speedrun, "_thread");

        speedrun.ActivateSpeedrun(false);

        // The thread has already ended by the time ActivateSpeedrun(false) returns.
        Assert.False(thread.IsAlive);
        Assert.False(Get<SpeedrunTimerPanel>(speedrun, "_speedrunTimerPanel").IsActive);
        Tap(KeyCode.F3, Frame);
        Tap(KeyCode.F1, Frame);
        Assert.False(Get<SpeedrunTimerPanel>(speedrun, "_speedrunTimerPanel").IsActive);
        Assert.False(speedrun.IsActive);
    }
}
