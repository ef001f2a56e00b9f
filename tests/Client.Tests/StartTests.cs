/*
 * Starts the built Client.dll as a separate dotnet process, passing it a script file in a fresh
 * temporary folder. It checks the process's exit code and standard output. Start points the
 * engine's data folder at that temporary folder, turns on fast mode in the child's environment,
 * and deletes the folder once the process exits.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

public class StartTests
{
    /// <summary>
    /// Runs the program as its start does, on a script file, in a fresh folder; returns its exit
    /// code and what it printed.
    /// </summary>
    static int Start(string script, out string printed)
    {
        string folder = Directory.CreateTempSubdirectory().FullName;
        File.WriteAllText(Path.Combine(folder, "script.txt"), script);
        var start = new ProcessStartInfo("dotnet") { WorkingDirectory = folder, RedirectStandardOutput = true, RedirectStandardError = true };
        start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Client.dll"));
        start.ArgumentList.Add("script.txt");
        start.Environment["UNITY_STANDIN_FAST"] = "1";
        start.Environment["BFBLIB_DATA_DIR"] = folder;
        using (var process = Process.Start(start))
        {
            // Standard error is drained in the background so the child cannot block on a full
            // error pipe while standard output is read to its end.
            process.StandardError.ReadToEndAsync();
            printed = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            Directory.Delete(folder, true);
            return process.ExitCode;
        }
    }

    [Fact]
    public void TheStartShowsTheConnectButtonAndQuitEndsItWithExitCodeZero()
    {
        string printed;
        // Only one Connect button is printed although the script has two screen commands, so quit
        // ends the program before the second one.
        Assert.Equal(0, Start("frames 2\nscreen\nquit\nscreen\n", out printed));
        Assert.Single(Regex.Matches(printed, @"Button 0,0,1280,23 Connect\n"));
    }

    [Fact]
    public void EachButtonOfTheRefusalScreenEndsTheProgramAndTwoOpenTheirAddresses()
    {
        // OK, the launcher app, learn more and purchase.
        foreach (int y in new[] { 350, 476, 602 })
        {
            string printed;
            Assert.NotEqual(0, Start("frames 2\nclick 640 10\nframes 3\nscreen\nclick 640 " + y + "\nframes 3\nscreen\n", out printed));
            Assert.Single(Regex.Matches(printed, @"Button [\d.,]+ Learn More & Purchase\n"));
            // The button at y 350 opens no address; the other two each open exactly one.
            Assert.Equal(y == 350 ? 0 : 1, Regex.Matches(printed, @"OpenURL: http").Count);
        }
    }
}
