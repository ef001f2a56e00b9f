/*
 * Drives the scripted player through the main menu's activity pages (environments, mini games, the
 * inner tube packs and the particle editor) and checks the printed draw lists, the saved session
 * file and the progress review. Each PlayerRun.Run script of clicks, frame counts, keys and screen
 * dumps is appended to PlayerRun.ToMainMenu, which first brings the run to the main menu, and the
 * call returns everything printed. One test calls Game.Open directly to check which parameters may
 * replace the current run.
 */
using System.IO;
using System.Linq;
using Xunit;

public class ActivityTests
{
    [Fact]
    public void EnvironmentPlaysInItsGameSceneAndEscapeGoesBackToTheMainMenu()
    {
        // Breath Spirals plays for 60 frames and Escape leaves it; the last click opens the main
        // menu entry whose MultiSession log the review checks below cut at.
        string printed = PlayerRun.Run(PlayerRun.ToMainMenu + "click 800 220\nframes 5\nscreen\nclick 400 370\nframes 60\nscreen\nkey Escape\nframes 30\nscreen\n"
            + "click 800 73\nframes 30\nscreen\n");

        Assert.Contains("Button 357,363,105,17 Breath Spirals", printed);
        Assert.Contains("Button 932,416,105,17 Clicks", printed);
        // The game scene shows the overlay (its bottom graphs' Hide button), then the main menu again.
        Assert.Matches("(?s)Game scene BreathSpirals: playing.* Hide\n.*Game scene BreathSpirals: left.*Button [\\d.,]+ environments", printed);
        // Session0001.xml is the first session saved under the run's user folder, Tester, so the
        // environment's run is the only one recorded.
        string session = File.ReadAllText(Path.Combine(PlayerRun.DataDir, "Tester", "Session0001.xml"));
        Assert.Contains("Type=\"Environments\" Subtype=\"Breath Spirals\" Category=\"Environments\" SubCategory=\"BreathSpirals\"", session);
        // The progress review labels the session's bar with its item and shows no tooltip of the environment page.
        string review = printed.Substring(printed.IndexOf("[Log] Open MultiSession"));
        Assert.Matches("\nLabel [^\n]* Breath Spirals\n", review);
        Assert.DoesNotContain("Increase coherence", review);
    }

    [Fact]
    public void MiniGameOpensItsGameScene()
    {
        string printed = PlayerRun.Run(PlayerRun.ToMainMenu + "click 800 295\nframes 5\nscreen\nclick 620 395\nframes 5\n");

        Assert.Contains("Label 357,265,911,73 Mini Games. Select an Effect or Video Clip", printed);
        Assert.Contains("Button 932,389,105,17 Space Shuttle", printed);
        Assert.Contains("Game scene CityAtNight: playing", printed);
        // The run ends while the game plays: its session is stopped and saved, and no other is left.
        Assert.Equal(new[] { "Session0001.xml" }, Directory.GetFiles(Path.Combine(PlayerRun.DataDir, "Tester"), "Session*.xml").Select(Path.GetFileName));
    }

    [Fact]
    public void InnerTubePackOpensTheDisplayWithItsSettings()
    {
        string printed = PlayerRun.Run(PlayerRun.ToMainMenu + "click 800 370\nframes 5\nscreen\nclick 700 395\nframes 5\n");

        Assert.Contains("Label 377,265,871,73 Inner Tube - Select a Pack", printed);
        Assert.Contains("Button 597,389,210,17 Pack 1 - Space Station", printed);
        // The pack's mesh and settings arguments reach the display as one string, so this pins its
        // exact text and backslashes.
        Assert.Contains("showing InnerTube with settings file '/mesh:meshes\\ship_pack1.x /settings:settings\\tld_pack1.txt'", printed);
    }

    [Fact]
    public void ParticleEditorShowsTheSmoothnessPackAndOpensItsDisplay()
    {
        string printed = PlayerRun.Run(PlayerRun.ToMainMenu + "click 800 445\nframes 5\nscreen\nclick 450 340\nframes 5\n");

        Assert.Contains(" HR Smoothness", printed);
        Assert.Contains("Button 531,492,133,17 Waterfall", printed);
        Assert.Contains("showing ParticleEditor with settings file 'presets\\heart_coherence\\Andromeda_Set\\Andromeda.par'", printed);
    }

    [Fact]
    public void OpenRunsOnlyWhatCanRunAndKeepsItsFlags()
    {
        // Only the first call carries a named display with a settings file; the empty Display, the
        // training item named Off and the missing Data follow it, and the asserts show none of
        // them replaced Game.Current or cleared its flag.
        var display = new Game.Display { Name = "InnerTube", SettingsFile = "settings.txt" };
        Game.Open(new Game.Parameters<Game.Display> { Data = display, CalibrationAllowed = true });
        Game.Open(new Game.Parameters<Game.Display> { Data = new Game.Display() });
        Game.Open(new Game.Parameters<SVClient.TrainingCategoryItem> { Data = new SVClient.TrainingCategoryItem { Name = "Off" } });
        Game.Open(new Game.Parameters<Game.IRunnable>());

        // Assert.Same checks reference identity, so a copy of the display would fail here.
        Assert.Same(display, Game.Current.Data);
        Assert.True(Game.Current.CalibrationAllowed);
    }
}
