using System;
using System.IO;
using System.Text.RegularExpressions;
using TeldeTix.Session;
using UnityEngine;
using Xunit;

public class OverlayTests
{
    /// <summary>
    /// Stands in the main menu: the first time, signs a new user in and opens a game; back from
    /// the game, notes the session's status.
    /// </summary>
    private class OpenGame : MonoBehaviour
    {
        /// <summary>
        /// Static so it outlives the menu object and the test can read it after Run returns; it is
        /// only set on the second visit to the menu, after the game.
        /// </summary>
        public static SessionStatus StatusOnReturn;

        private void Update()
        {
            // No loaded user means this is the first visit, so a user is made and the game is
            // opened; any later visit takes the else branch.
            if (ActiveUser.instance.GetName() == null)
            {
                SVClient.instance.SVAddUser("Tester", null);
                SVClient.instance.SVSetUser("Tester");
                Application.LoadLevel("Game");
            }
            else
                StatusOnReturn = SVClient.instance.CurrentSession.Status;
            enabled = false;
        }
    }

    /// <summary>
    /// Plays the game's part beside the overlay: InGame while playing, Escape leaves for the main
    /// menu; OnFrame runs the test's steps each frame.
    /// </summary>
    private class Play : MonoBehaviour
    {
        /// <summary>
        /// Static because each load of the game scene creates a new Play; Run assigns it before
        /// every run, so a null default also clears the previous test's hook.
        /// </summary>
        public static Action<IntroBehaviour, int> OnFrame;
        private int frame;

        private void Start()
        {
            // Set in Start so the overlay treats the player as in the game from its first frame.
            GetComponent<IntroBehaviour>().InGame = true;
        }

        private void Update()
        {
            if (OnFrame != null)
                OnFrame(GetComponent<IntroBehaviour>(), ++frame);
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                // InGame is cleared before the menu loads; the session-recording test expects
                // Stopped as the status the menu then reads.
                GetComponent<IntroBehaviour>().InGame = false;
                Application.LoadLevel("MainMenu");
            }
        }
    }

    private static string Run(string script, Action<IntroBehaviour, int> onFrame = null, bool keepData = false)
    {
        Play.OnFrame = onFrame;
        return PlayerRun.Run("frames 2\nclick 10 10\nframes 5\n" + script, keepData: keepData, scenes: () =>
        {
            Player.RegisterScene("MainMenu", () => new GameObject("Main Menu").AddComponent<OpenGame>());
            // Any scene name without its own registration, "Game" included, gets a game object
            // named after that scene.
            Player.RegisterDefaultScene(name =>
            {
                var game = new GameObject(name);
                game.AddComponent<IntroBehaviour>();
                game.AddComponent<Play>();
            });
        });
    }

    /// <summary>
    /// Reads a file from the "Tester" folder inside the last run's data folder.
    /// </summary>
    private static string UserFile(string name)
    {
        return File.ReadAllText(Path.Combine(PlayerRun.DataDir, "Tester", name));
    }

    [Fact]
    public void BottomGraphsShowTheFeedbackAndThePacerWithMovingValues()
    {
        string printed = Run("frames 30\nscreen\nframes 30\nscreen\n");

        // Each screen: the grid (border and lines), then the top (feedback) and bottom (pacer)
        // lines, which gain points; the slider's dot moves with the feedback.
        var lines = Regex.Matches(printed, @"^GL\.LINES [\d.,]+ (\d+) vertices$", RegexOptions.Multiline);
        // Two screens of four line draws each: border, grid lines, top graph and bottom graph.
        Assert.Equal(8, lines.Count);
        // Indices 2 and 6 are the top graph on the first and second screen; 30 frames later it
        // must have more vertices.
        Assert.True(int.Parse(lines[6].Groups[1].Value) > int.Parse(lines[2].Groups[1].Value));
        Assert.True(int.Parse(lines[7].Groups[1].Value) > int.Parse(lines[3].Groups[1].Value));
        var dots = Regex.Matches(printed, @"^DrawTexture [\d.,]+ hrv_dot$", RegexOptions.Multiline);
        Assert.NotEqual(dots[0].Value, dots[1].Value);
        Assert.Matches(@"Label [\d.,]+ \d+\nLabel [\d.,]+ 7\nLabel [\d.,]+ %\nLabel [\d.,]+ sec/breath", printed);
        Assert.Contains(" hrv_bg\n", printed);
        Assert.Matches(@"Label [\d.,]+ \d+%", printed);
    }

    [Fact]
    public void AverageLabelHoldsTheSessionAverageWhilePaused()
    {
        // Out of the game from frame 30, the session records nothing: the average holds, the dot moves.
        string printed = Run("frames 40\nscreen\nframes 200\nscreen\n",
            (intro, frame) => { if (frame == 30) intro.InGame = false; });

        // One average label per screen; both must match because nothing is recorded after frame
        // 30.
        var averages = Regex.Matches(printed, @"^Label [\d.,]+ (\d+%)$", RegexOptions.Multiline);
        var dots = Regex.Matches(printed, @"^DrawTexture [\d.,]+ hrv_dot$", RegexOptions.Multiline);
        Assert.Equal(2, averages.Count);
        Assert.Equal(averages[0].Groups[1].Value, averages[1].Groups[1].Value);
        Assert.NotEqual(dots[0].Value, dots[1].Value);
    }

    [Fact]
    public void HiddenGraphsStayHiddenAtTheNextStart()
    {
        string first = Run("frames 20\nclick 1250 584\nframes 5\nscreen\n");
        // keepData reuses the first run's data folder, so the second run starts from whatever
        // settings the first one saved.
        string second = Run("frames 20\nscreen\n", keepData: true);

        foreach (string printed in new[] { first, second })
        {
            Assert.Contains(" Show\n", printed);
            Assert.DoesNotContain("numbers_bg", printed);
        }
    }

    [Fact]
    public void FeedbackMenuChoosesTheUsersFeedback()
    {
        // HRV has a description: the first tap shows it, the second chooses.
        string printed = Run("frames 20\nclick 1230 8\nframes 2\nclick 1150 70\nframes 2\nclick 1150 70\nframes 5\nscreen\n");

        Assert.Matches(@"Button [\d.,]+ HRV\n", printed);
        // The chosen feedback must also be written to the user's Settings.xml, not just shown.
        Assert.Contains("FeedbackType=\"HRV\"", UserFile("Settings.xml"));
    }

    [Fact]
    public void DifficultyMenuSetsTheEnginesLevel()
    {
        string printed = Run("frames 20\nclick 1100 25\nframes 2\nclick 1080 100\nframes 20\nscreen\n");

        Assert.Contains("Smoothness Difficulty: Hard", printed);
        Assert.Contains("DifficultyLevel=\"Hard\"", UserFile("Settings.xml"));
    }

    [Fact]
    public void AGameRecordsGamesSessionsUntilItIsLeft()
    {
        // Filled at game frames 10, 20, 30 and 35 and compared as a whole afterwards.
        var statuses = new SessionStatus[4];
        Run("frames 50\nkey Escape\nframes 5\n", (intro, frame) =>
        {
            var client = SVClient.instance;
            if (frame == 10)
            {
                client.SVSessionStop();
                statuses[0] = client.CurrentSession.Status;
            }
            else if (frame == 20)
            {
                intro.InGame = false;
                statuses[1] = client.CurrentSession.Status;
            }
            else if (frame == 30)
            {
                intro.InGame = true;
                statuses[2] = client.CurrentSession.Status;
            }
            else if (frame == 35)
            {
                // A pause at least this long starts a new session on resuming.
                intro.PauseLengthSecondsThatStartsANewSession = 0;
                // With the threshold at zero, this immediate pause and resume counts as long
                // enough to start a new session.
                intro.InGame = false;
                intro.InGame = true;
                statuses[3] = client.CurrentSession.Status;
            }
        });

        Assert.Equal(new[] { SessionStatus.Recording, SessionStatus.Paused, SessionStatus.Recording, SessionStatus.Recording }, statuses);
        // Set by OpenGame when the Escape at the end of the script returns to the menu.
        Assert.Equal(SessionStatus.Stopped, OpenGame.StatusOnReturn);
        string[] sessions = Directory.GetFiles(Path.Combine(PlayerRun.DataDir, "Tester"), "Session*.xml");
        // Every session file in the user's folder is counted, and each must carry the
        // Games/General type.
        Assert.Equal(3, sessions.Length);
        Assert.All(sessions, file => Assert.Contains("Type=\"Games\" Subtype=\"General\"", File.ReadAllText(file)));
    }

    [Fact]
    public void ADeviceErrorShowsTheAlertUntilItClears()
    {
        string printed = Run("frames 40\nscreen\nframes 40\nscreen\n", (intro, frame) =>
        {
            if (frame == 20)
                PlayerRun.SetDeviceError("Sensor unplugged");
            else if (frame == 50)
                PlayerRun.ClearDeviceError();
        });

        // The last numbers_bg marks the second screen dump: the text before it contains the first
        // screen, taken while the error is set. The text after it belongs to the second screen,
        // taken after the error was cleared at frame 50.
        int second = printed.LastIndexOf("numbers_bg");
        Assert.Matches(@"Window [\d.,]+ \nLabel [\d.,]+ Sensor unplugged", printed.Substring(0, second));
        Assert.DoesNotContain("Window", printed.Substring(second));
    }
}
