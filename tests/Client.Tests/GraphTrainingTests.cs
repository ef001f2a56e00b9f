/*
 * Tests the graph training section. A private MonoBehaviour registered as the MainMenu scene signs
 * a user in and opens the section at once; the scripts then click pages and the Start, Pause, Stop
 * and Back buttons. Helpers split the printed output into screens at each page title label, so
 * every page's draws can be checked on their own, and they measure the y-axis label spread and
 * strip vertex counts to show graphs growing or zooming. One test instead walks the welcome, user
 * and main menu path and checks the saved session and settings files.
 */
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

public class GraphTrainingTests
{
    /// <summary>
    /// Stands in the main menu: signs a new user in and opens graph training, as the main menu's
    /// entry does.
    /// </summary>
    private class OpenGraphTraining : MonoBehaviour
    {
        /// <summary>
        /// Static so it survives new instances; Run clears it before each run so that every run
        /// adds and selects Tester again.
        /// </summary>
        public static bool SignedIn;

        private void Update()
        {
            // When the MainMenu scene is built again, as after Back, this flag skips the sign-in
            // and the new component only reopens the section.
            if (!SignedIn)
            {
                SVClient.instance.SVAddUser("Tester", null);
                SVClient.instance.SVSetUser("Tester");
                SignedIn = true;
            }
            Nav.instance.OpenSection(Nav.Section.GraphTraining);
            // Disabling after the first Update makes each component open the section just once.
            enabled = false;
        }
    }

    // The layout's buttons at 1280 x 720.
    private const string Start = "click 900 28\n", Pause = "click 1050 28\n", Stop = "click 1150 28\n", Back = "click 100 28\n";

    private static string Page(int index)
    {
        // Page buttons are clicked at x 30, 57.6 pixels apart from y 66: page 3 gives 66 + 172.8 =
        // 238.8. The invariant culture keeps the decimal point that the script's numbers need.
        return "click 30 " + (66 + 57.6f * index).ToString(System.Globalization.CultureInfo.InvariantCulture) + "\n";
    }

    private static string Run(string script)
    {
        OpenGraphTraining.SignedIn = false;
        // Two frames and a click at 10,10 come first, then ten frames in which the component above
        // opens graph training, before the test's own steps.
        return PlayerRun.Run("frames 2\nclick 10 10\nframes 10\n" + script, scenes: () =>
            Player.RegisterScene("MainMenu", () => new GameObject("Main Menu").AddComponent<OpenGraphTraining>()));
    }

    /// <summary>
    /// The draw list of each screen with the page title it shows; the page's graphs are drawn
    /// before the title.
    /// </summary>
    private static List<KeyValuePair<string, string>> Screens(string printed)
    {
        var screens = new List<KeyValuePair<string, string>>();
        int from = 0;
        // Each title closes a screen: the text from the previous title's end up to this one is
        // that page's draws, since graphs come before the title. The optional group drops the
        // running seconds, so "Heart Rate  12s" keys as "Heart Rate". Output after the last title
        // is dropped.
        foreach (Match title in Regex.Matches(printed, @"^Label 256,0,384,57.6 (.+?)(  \d+s)?$", RegexOptions.Multiline))
        {
            screens.Add(new KeyValuePair<string, string>(title.Groups[1].Value, printed.Substring(from, title.Index - from)));
            from = title.Index + title.Length;
        }
        return screens;
    }

    private static Dictionary<string, string> ScreensByTitle(string printed)
    {
        var screens = new Dictionary<string, string>();
        foreach (var screen in Screens(printed))
            screens[screen.Key] = screen.Value;
        return screens;
    }

    /// <summary>
    /// The spread of the values labelled on the right-hand y axis.
    /// </summary>
    private static float YAxisSpan(string screen)
    {
        var values = new List<float>();
        // Takes labels whose x starts with 12 and two more digits and whose text is a bare number.
        // After sorting, the span is last minus first: labels 60, 80 and 100 give 40. A screen
        // without such labels makes the index throw.
        foreach (Match label in Regex.Matches(screen, @"^Label 12\d\d[0-9.]*,[0-9.]+,[0-9.]+,[0-9.]+ ([0-9.]+)$", RegexOptions.Multiline))
            values.Add(float.Parse(label.Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture));
        values.Sort();
        return values[values.Count - 1] - values[0];
    }

    private static int StripVertices(string screen)
    {
        // Reads the first triangle strip's vertex count; with no strip the group is empty and
        // int.Parse throws.
        return int.Parse(Regex.Match(screen, @"GL.TRIANGLE_STRIP [\d.,]+ (\d+) vertices").Groups[1].Value);
    }

    [Fact]
    public void FromTheStartRecordsACommentedSessionThroughPauseAndResumeForTheProgressReview()
    {
        // Connect, the welcome dialog, a new user, the user, the main menu's graph training entry.
        string printed = PlayerRun.Run("frames 2\nclick 10 10\nframes 5\nclick 1040 392\nframes 3\nclick 800 270\ntype Tester\n" +
            "click 1060 380\nframes 10\nclick 700 100\nframes 10\nclick 800 525\nframes 10\n" +
            Start + "frames 30\nclick 400 694\ntype hello\nclick 1000 694\nframes 10\nscreen\n" +
            Pause + "frames 5\nscreen\nclick 900 28\nframes 5\nscreen\n" + Stop + "frames 5\n" + Back + "frames 5\nscreen\nclick 800 70\nframes 30\nscreen\n");

        // The heart rate strip is followed by its title, the Autorange button and the typed
        // comment hello as a label.
        Assert.Matches(@"GL.TRIANGLE_STRIP .*\n(.*\n)*Label [^\n]* Heart Rate\nButton [^\n]* Autorange\nLabel [^\n]* hello\n", printed);
        // While paused the title holds its seconds with "(paused)"; a later title shows the count
        // running again after the Start position is clicked to resume.
        Assert.Matches(@"Heart Rate  1s \(paused\)\n(.*\n)*Label [^\n]* Heart Rate  \d+s\n", printed);
        Assert.Matches(@"Button [^\n]* Resume", printed);
        // After the last paused screen, Back has left the section and the main menu's graph
        // training entry is drawn.
        Assert.Contains("Button 583.2,489.07,459.2,71.24 graph training", printed.Substring(printed.LastIndexOf("(paused)")));
        // The progress review lists the session.
        Assert.Matches(@"Label [^\n]* \d+ seconds?\nLabel [^\n]* Graph Training\n", printed);
        string session = File.ReadAllText(Path.Combine(PlayerRun.DataDir, "Tester", "Session0001.xml"));
        Assert.Contains("Subtype=\"Graph Training\"", session);
        Assert.Matches("<Comment Time=\"[0-9.]+\">hello</Comment>", session);
    }

    [Fact]
    public void EveryPageShowsItsGraphsTakingValues()
    {
        string script = Start;
        for (int page = 0; page < 11; page++)
            script += Page(page) + "frames 5\nscreen\nframes 20\nscreen\n";
        string printed = Run(script);
        Dictionary<string, string> screens = ScreensByTitle(printed);

        // The lines grow as the values come in.
        var firstScreens = new Dictionary<string, string>();
        // The first screen per title was dumped 5 frames after its page click and the last one 20
        // frames later, so more strip vertices show the line grew.
        foreach (var screen in Screens(printed))
            if (!firstScreens.ContainsKey(screen.Key))
                firstScreens[screen.Key] = screen.Value;
        foreach (string title in new[] { "Heart Rate", "Pacer", "Accumulated Score Line", "Smoothness", "Simple Automatic Feedback" })
            Assert.True(StripVertices(screens[title]) > StripVertices(firstScreens[title]), title);

        string strip = "GL.TRIANGLE_STRIP ";
        Assert.Contains(strip, screens["Heart Rate"]);
        Assert.Matches(@"Label [^\n]* Heart Rate\n(.*\n)*Label [^\n]* Pacer\n", screens["Heart Rate with Pacer"]);
        Assert.Contains(strip, screens["Pacer"]);
        Assert.Contains("Blood Volume Pulse", screens["Blood Volume Pulse"]);
        // Frequency analysis must draw 30 four-vertex quads in a row: one, then 29 more.
        Assert.Matches(@"GL.QUADS [^\n]* 4 vertices\n(GL.QUADS [^\n]* 4 vertices\n){29}", screens["Frequency Analysis"]);
        Assert.Contains("Hz", screens["Frequency Analysis"]);
        Assert.Contains("Accumulated Smoothness", screens["Accumulated Score"]);
        Assert.Matches(@"Label [^\n]* Low - [1-9]\d*%", screens["Accumulated Score Bars"]);
        Assert.Contains(strip, screens["Accumulated Score Line"]);
        Assert.Contains(strip, screens["Smoothness"]);
        Assert.Matches(@"Label [^\n]* \d\.\d\d uSiemens\n", screens["Skin Sweat with Heart Rate"]);
        Assert.Matches(@"Label [^\n]* \d+ bpm\n", screens["Skin Sweat with Heart Rate"]);
        Assert.Contains(strip, screens["Simple Automatic Feedback"]);
        // Every page's screen holds at least one GL.LINES batch.
        foreach (var screen in screens.Values)
            Assert.Contains("GL.LINES ", screen);
    }

    [Fact]
    public void OpensTheUsersLastGraphingScreen()
    {
        // Back rebuilds the MainMenu scene, whose component reopens graph training; it must return
        // to page 3 from the user's saved setting.
        string printed = Run(Page(3) + "frames 3\n" + Back + "frames 5\nscreen\n");

        Assert.Contains("Blood Volume Pulse", ScreensByTitle(printed).Keys);
        Assert.Contains("LastGraphingScreen=\"GraphTrainingPageBVP\"", File.ReadAllText(Path.Combine(PlayerRun.DataDir, "Tester", "Settings.xml")));
    }

    [Fact]
    public void SkinSweatLegendKeepsItsPlaceWhenStartedAgain()
    {
        string printed = Run(Page(9) + Start + "frames 10\n" + Stop + "frames 3\n" + Start + "frames 10\nscreen\n");

        // Page 9's legend background is drawn at a nonzero y after the second Start, and never at
        // y 0.
        Assert.Matches(@"DrawTexture [\d.,]+,[1-9][\d.]* single_number_bg\n", printed);
        Assert.DoesNotMatch(@"DrawTexture [\d.,]+,0 single_number_bg\n", printed);
    }

    [Fact]
    public void PageControlsChangeWhatThePageShows()
    {
        // BVP zoom, FFT's lower right block, the pacer animation, the heart rate under the
        // smoothness, the automatic feedback's graph.
        string printed = Run(Page(3) + Start + "frames 10\nscreen\nclick 261 115\nframes 2\nscreen\n" + Page(4) + "frames 3\nclick 770 360\nframes 2\nscreen\n" +
            Page(2) + "frames 3\nclick 265 405\nframes 2\nscreen\n" + Page(8) + "frames 3\nclick 280 650\nframes 2\nscreen\n" +
            Page(10) + "frames 3\nclick 1100 90\nframes 5\nclick 1000 120\nframes 20\nscreen\n");

        // Both screens are page 3's, dumped before and after its zoom click, so a smaller spread
        // shows the axis narrowed.
        List<KeyValuePair<string, string>> screens = Screens(printed);
        Assert.True(YAxisSpan(screens[1].Value) < YAxisSpan(screens[0].Value));
        Assert.Matches(@"Button 760.25,[0-9.,]+ Show\n", printed);
        Assert.Matches(@"Button [^\n]* Show\nDrawTexture [^\n]* arrow_down", printed);
        Assert.Contains("Hide Heart Rate", printed);
        // PlayerPrefs keeps page 8's bottom graph choice, set to 1 by the click that shows it.
        Assert.Equal(1, PlayerPrefs.GetInt("GraphTrainingScreen_HeartRateSmoothness_ShowBottomGraph", 0));
        Assert.Matches(@"Label [^\n]* SCL - Automatic \(Lower the SCL Line\)\n", printed);
    }
}
