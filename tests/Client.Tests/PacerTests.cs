/*
 * Runs the program's real main menu with scripts that first reach it. A PacerProbe is added that
 * survives scene loads and samples the engine's pacer breath time into a static list on every
 * connected frame. Tests assert on the printed draw calls, on that list and on the user's
 * Settings.xml. DemoFrames pulls the breathing animation's frame numbers out of the drawn
 * textures.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

public class PacerTests
{
    /// <summary>
    /// After reaching the main menu, clicks the pacer entry and waits three frames for its page to
    /// open.
    /// </summary>
    const string ToSetPacer = PlayerRun.ToMainMenu + "click 800 150\nframes 3\n";

    /// <summary>
    /// Reads the engine's pacer through the client each frame. Key F9 opens a game scene, with its
    /// overlay, as a game entry of the main menu does.
    /// </summary>
    class PacerProbe : MonoBehaviour
    {
        /// <summary>
        /// Run clears this list, so each test sees only its own run's samples.
        /// </summary>
        public static List<float> EngineBreathTimes = new List<float>();

        /// <summary>
        /// Kept across scene loads so sampling spans the whole run; the Find check in Run stops a
        /// second probe from being created when the menu is rebuilt.
        /// </summary>
        void Awake() { DontDestroyOnLoad(gameObject); }

        void Update()
        {
            // Frames before the client connects are skipped, so the first sample comes from the
            // first connected frame.
            if (SVClient.instance == null || !SVClient.instance.IsConnected())
                return;
            EngineBreathTimes.Add(SVClient.instance.BreathPacerBreathTime.Value);
            if (Input.GetKeyDown(KeyCode.F9))
                Nav.instance.OpenSection(Nav.Section.Coach);
        }
    }

    static string Run(string script)
    {
        PacerProbe.EngineBreathTimes.Clear();
        return PlayerRun.Run(script, scenes: () => Player.RegisterScene("MainMenu", () =>
        {
            Program.BuildMainMenu();
            if (GameObject.Find("Pacer Probe") == null)
                new GameObject("Pacer Probe").AddComponent<PacerProbe>();
        }));
    }

    static int[] DemoFrames(string printed)
    {
        // For example, "DrawTexture 1,2,3,4 b0042" yields 42.
        return Regex.Matches(printed, @"DrawTexture [\d.,]+ b(\d{4})").Select(m => int.Parse(m.Groups[1].Value)).ToArray();
    }

    [Fact]
    public void SliderSetsTheEngineBreathTimeAndBackReturnsToTheMainMenu()
    {
        string printed = Run(ToSetPacer + "click 863 175\nframes 3\nscreen\nclick 810 601\nframes 3\nscreen\n");

        // The first sample is the default of 7 s, taken before the slider moves; the last sample
        // is the slider's 12.5.
        Assert.Equal(7f, PacerProbe.EngineBreathTimes.First());
        Assert.Equal(12.5f, PacerProbe.EngineBreathTimes.Last());
        Assert.Matches(@"HorizontalSlider [\d.,]+ 12.5\n.*sec/breath\nLabel [\d.,]+ 12.5\n", printed);
        Assert.Contains("<User OptimalSecondsPerBreath=\"12.500\"", System.IO.File.ReadAllText(PlayerRun.DataDir + "/Tester/Settings.xml"));
        // Text after the last "sec/breath" comes after the Back click, so it must show the main
        // menu's welcome.
        Assert.Contains("Welcome Tester.", printed.Substring(printed.LastIndexOf("sec/breath")));
    }

    [Fact]
    public void BreathingAnimationAdvancesOverFramesAndWrapsEachBreath()
    {
        // 7 s a breath: 2.24 s inhale (frames 1-50), 0.7 s hold, 3.36 s exhale (100-150), 0.7 s hold.
        string printed = Run(ToSetPacer + "screen\nframes 30\nscreen\nframes 60\nscreen\nframes 60\nscreen\nframes 60\nscreen\n");

        int[] frames = DemoFrames(printed);
        Assert.Equal(5, frames.Length);
        Assert.True(frames[0] < frames[1] && frames[1] <= 50, string.Join(",", frames));
        Assert.InRange(frames[2], 100, 150);
        Assert.True(frames[3] > frames[2]);
        // At the 1/30 s clock step, 30+60+60+60 = 210 frames is 7 s, exactly one breath after the
        // first screen, so the animation is back in the inhale range.
        Assert.InRange(frames[4], 1, 50);
    }

    [Fact]
    public void BreathingAnimationPlaysAgainAfterGraphTrainingPausedIt()
    {
        // Main menu -> graph training -> its Pacer page, which pauses the shared demo -> Main Menu -> set pacer.
        string printed = Run(PlayerRun.ToMainMenu + "click 800 525\nframes 10\nclick 30 181.2\nframes 10\nclick 100 28\nframes 10\n"
            + "click 800 150\nframes 3\nscreen\nframes 30\nscreen\n");

        int[] frames = DemoFrames(printed);
        Assert.Equal(2, frames.Length);
        Assert.True(frames[0] < frames[1], string.Join(",", frames));
    }

    [Fact]
    public void ControlPanelSwitchesUnitsPacerModeAndBreathTime()
    {
        string printed = Run(PlayerRun.ToMainMenu + "key F9\nframes 30\nclick 79 690\nframes 3\n"
            + "click 640 239\nframes 3\nclick 560 317\nframes 20\n"                // units: breaths per minute
            + "click 640 315\nframes 3\nclick 540 367\nframes 20\nframes 450\n"  // adaptive
            + "screen\nclick 640 353\nframes 3\nclick 540 430\nframes 20\n"      // constant
            + "click 640 391\nframes 3\nclick 540 290\nframes 20\nscreen\n"      // 6 breaths/min
            + "click 640 466\nframes 3\nscreen\n");                            // close

        // The adaptive pacer moved the breath time towards 10 s; constant set it back to 7 s.
        Assert.Contains("Button 494.95,317.62,290.11,70.76 Adaptive Pacer", printed);
        List<float> times = PacerProbe.EngineBreathTimes;
        // The first sample strictly between 7 and 8 shows the adaptive pacer drifting; 7 must
        // reappear after it once constant mode is chosen.
        int drifted = times.FindIndex(t => t > 7f && t < 8f);
        Assert.True(drifted > 0);
        Assert.Contains(7f, times.Skip(drifted));
        // 6 breaths a minute is 60 / 6 = 10 s per breath.
        Assert.Equal(10f, times.Last());
        Assert.Matches(@"Pacer Units: breaths per minute\n.*\nButton [\d.,]+ Constant Pacer\n.*\nButton [\d.,]+ 6 breaths/min\n", printed);
        // Text after the last "6 breaths/min" comes after the close click, so the panel's title
        // must be gone.
        Assert.DoesNotContain("Breath Pacer Control Panel", printed.Substring(printed.LastIndexOf("6 breaths/min")));
    }
}
