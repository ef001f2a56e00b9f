/*
 * Checks the licence gate on connect: when the run is not authenticated, connecting shows the
 * refusal dialog and never builds the main menu, whose probe would otherwise record the engine's
 * user list. The second test runs twice, keeping the data, so the user the probe adds in the first
 * run must come back from the engine in the second.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class LicenceTests
{
    /// <summary>Stands in the main menu that a connected client opens.</summary>
    class MainMenuProbe : MonoBehaviour
    {
        /// <summary>
        /// Null means the probe's Update never ran, so the main menu was never built.
        /// </summary>
        public static List<string> Users;

        void Update()
        {
            Users = new List<string>(SVClient.instance.GUIGetUserList());
            // Ann is added only to an empty list, so the first run creates her and the second run
            // just reads her.
            if (Users.Count == 0)
                SVClient.instance.SVAddUser("Ann", null);
        }
    }

    static void ProbeMainMenu()
    {
        Player.RegisterScene("MainMenu", () => new GameObject("Probe").AddComponent<MainMenuProbe>());
    }

    [Fact]
    public void WithoutTheLauncherConnectShowsTheRefusalAndLoadsNothing()
    {
        MainMenuProbe.Users = null;
        string printed = PlayerRun.Run("frames 2\nclick 640 10\nframes 5\nscreen\n", authenticated: false, scenes: ProbeMainMenu);

        Assert.Contains("the launcher app did not answer", printed);
        Assert.Contains(" OK", printed);
        Assert.Contains(" Get iFeel Launcher App", printed);
        Assert.Contains(" Learn More & Purchase", printed);
        Assert.Null(MainMenuProbe.Users);
        Assert.False(SVClient.instance.IsConnected());
    }

    [Fact]
    public void BehindTheCheckConnectLoadsTheEnginesUsers()
    {
        PlayerRun.Run("frames 2\nclick 640 10\nframes 30\n", scenes: ProbeMainMenu);
        // Cleared between the runs so the assertion sees only the second run's read.
        MainMenuProbe.Users = null;
        PlayerRun.Run("frames 2\nclick 640 10\nframes 30\n", keepData: true, scenes: ProbeMainMenu);

        Assert.Equal(new[] { "Ann" }, MainMenuProbe.Users);
    }
}
