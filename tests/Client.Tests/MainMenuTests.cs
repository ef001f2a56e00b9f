/*
 * Exercises the user chooser and the main menu through scripted runs: adding, refusing, renaming,
 * deleting and selecting users, opening each entry and coming back with Escape, setting the
 * difficulty and quitting, and a device calibration that blocks the page. Assertions read the
 * printed screens, PlayerRun.Errors, the user folders in the data directory and each user's
 * Settings.xml. ToMainMenu brings a fresh run to the main menu with the user Dana.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

public class MainMenuTests
{
    // Connects, closes the first-run welcome notice (where it shows; else the click meets nothing)
    // and creates the first user, which the empty list asks for, then selects it.
    const string ToMainMenu = @"frames 3
click 10 10
frames 40
click 980 380
frames 3
type Dana
click 1060 380
frames 5
click 700 100
frames 5
";

    [Fact]
    public void AddsRefusesRenamesDeletesAndSelectsUsers()
    {
        // The third add confirms an empty name; three Backspaces clear a name before Carol is
        // typed, and the later clicks go through both removal prompts for Alice before a user is
        // selected.
        string printed = PlayerRun.Run(@"frames 3
click 10 10
frames 40
click 980 380
frames 3
type Alice
click 1060 380
frames 5
click 1080 70
frames 3
type Bob
click 1060 380
frames 5
click 1080 70
frames 3
click 1060 380
frames 5
screen
click 1080 160
frames 3
click 700 190
frames 3
key Backspace
key Backspace
key Backspace
type Carol
click 1060 380
frames 5
click 1080 250
frames 3
click 700 100
frames 3
click 730 375
frames 3
click 730 205
frames 5
click 700 100
frames 5
screen
");
        // The empty name: the engine refuses it and the list stays as it was.
        Assert.Contains("invalid user name ''", PlayerRun.Errors);
        // Alice and Bob are listed in that order, one line apart, on the dump taken after the
        // refused add.
        Assert.Matches(@"Button [\d.,]+ Alice\n.*\nButton [\d.,]+ Bob\n", printed);
        Assert.Contains("Rename user: Carol", printed);
        Assert.Contains("Are you sure you want to remove user Alice?", printed);
        Assert.Contains("Are you sure you want to permanently delete user Alice?", printed);
        // Each user has a folder under the data directory, and only Carol's remains.
        Assert.Equal(new[] { "Carol" }, Directory.GetDirectories(PlayerRun.DataDir).Select(Path.GetFileName));
        Assert.Contains("Welcome Carol.", printed);
        Assert.Matches(@"Button [\d.,]+ progress review", printed);
    }

    [Fact]
    public void MainMenuEntriesOpenTheirPagesAndEscapeComesBack()
    {
        // Each entry is followed by Escape back to the main menu; the last entry leads to the
        // chooser, and after the user is picked again graph training opens.
        string printed = PlayerRun.Run(ToMainMenu + @"click 800 73
frames 5
key Escape
click 800 150
frames 3
screen
key Escape
click 800 375
frames 3
screen
key Escape
click 800 450
frames 3
screen
key Escape
click 800 600
frames 3
click 700 100
frames 5
click 800 525
frames 5
screen
");
        Assert.Contains("[Log] Open MultiSession", printed);
        Assert.Contains("sec/breath", printed);
        Assert.Contains("Inner Tube - Select a Pack", printed);
        Assert.Contains("Label 388,162,849,73 Particle Editor", printed);
        // Six opens: the first arrival, four returns by Escape and one after picking the user in
        // the chooser.
        Assert.Equal(6, Regex.Matches(printed, @"\[Log\] Open MainMenu").Count);
        Assert.Contains("[Log] Open ChooseUser", printed);
        Assert.Contains("Changing section from ChooseUser to GraphTraining", printed);
        Assert.Contains("Heart Rate with Pacer", printed);
    }

    [Fact]
    public void DifficultyDialogSetsTheLevelAndQuitEndsTheRun()
    {
        string printed = PlayerRun.Run(ToMainMenu + @"click 1000 710
frames 3
click 640 420
frames 3
screen
click 1250 710
frames 3
screen
");
        // The level the engine keeps for the user.
        Assert.Contains("DifficultyLevel=\"Hard\"", File.ReadAllText(Path.Combine(PlayerRun.DataDir, "Dana", "Settings.xml")));
        // Only the screen before the quit is printed.
        Assert.Single(Regex.Matches(printed, "smoothness difficulty: Hard"));
    }

    /// <summary>The device calibrates for a while once the user is on the main menu page.</summary>
    class CalibratingDevice : MonoBehaviour
    {
        /// <summary>
        /// Counts frames from when the MainMenu scene is built.
        /// </summary>
        int frame;

        void Update()
        {
            // The error is set on the 80th frame and cleared on the 120th, so calibration lasts 40
            // frames.
            if (++frame == 80)
                PlayerRun.SetDeviceError("Sensor calibrating");
            else if (frame == 120)
                PlayerRun.ClearDeviceError();
        }
    }

    [Fact]
    public void CalibrationBlocksTheMainMenuPageUntilItEnds()
    {
        string printed = PlayerRun.Run(ToMainMenu + "frames 30\nscreen\nframes 40\nscreen\n", scenes: () =>
            Player.RegisterScene("MainMenu", () =>
            {
                // The real main menu is built, with the device added beside it rather than in its
                // place.
                Program.BuildMainMenu();
                new GameObject("Device").AddComponent<CalibratingDevice>();
            }));

        // The last welcome starts the final screen: the calibration window must appear before it
        // and be gone in it.
        int second = printed.LastIndexOf("Welcome Dana.");
        Assert.Matches(@"Window [\d.,]+ [^\n]*\n(.*\n)*Label [\d.,]+ Sensor calibrating", printed.Substring(0, second));
        Assert.DoesNotContain("Sensor calibrating", printed.Substring(second));
    }
}
