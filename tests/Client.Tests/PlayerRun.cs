using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using UnityEngine;

/// <summary>
/// Runs the player on an input script as the start does, in a fresh engine data folder (also the
/// working folder, where PlayerPrefs are kept), and returns what it printed.
/// </summary>
static class PlayerRun
{
    /// <summary>
    /// From the start to the main menu page: connect, leave the welcome dialog, add the user
    /// "Tester" and choose it.
    /// </summary>
    public const string ToMainMenu =
        "frames 2\nclick 10 10\nframes 30\nclick 1000 390\nframes 5\nclick 800 270\ntype Tester\nclick 1060 380\nframes 60\nclick 700 100\nframes 60\n";

    /// <summary>The data folder of the last run.</summary>
    public static string DataDir;

    /// <summary>What the last run printed on standard error.</summary>
    public static string Errors;

    /// <summary>
    /// With authenticated, the run starts behind the licence check: the test sets the two fields
    /// that the check sets once the launcher has vouched for the device. With keepData, the run
    /// reuses the data folder of the last run. Scenes registers the test's own scenes over the
    /// program's.
    /// </summary>
    public static string Run(string script, bool authenticated = true, bool keepData = false, Action scenes = null)
    {
        if (!keepData || DataDir == null)
        {
            string last = DataDir;
            DataDir = Path.Combine(Path.GetTempPath(), "client-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(DataDir);
            Directory.SetCurrentDirectory(DataDir);
            if (last != null)
                Directory.Delete(last, true);
        }
        // The engine reads its data folder from the C library's environment. Frames run without
        // waiting, and the engine's clock advances a frame's time at each update.
        setenv("BFBLIB_DATA_DIR", DataDir, 1);
        setenv("BFBLIB_CLOCK_STEP", (1.0 / 30).ToString(System.Globalization.CultureInfo.InvariantCulture), 1);
        Environment.SetEnvironmentVariable("UNITY_STANDIN_FAST", "1");
        ResetSingletons();
        Program.RegisterScenes();
        if (scenes != null)
            scenes();
        if (authenticated)
        {
            Player.RegisterScene("Connect", () =>
            {
                Authenticate(Singleton<SVClient>.Instance);
                new GameObject("MockConnection").AddComponent("MockConnection");
            });
        }

        TextWriter output = Console.Out, errors = Console.Error;
        var printed = new StringWriter();
        var printedErrors = new StringWriter();
        Console.SetOut(printed);
        Console.SetError(printedErrors);
        try
        {
            Player.Run("Connect", new StringReader(script));
        }
        finally
        {
            Console.SetOut(output);
            Console.SetError(errors);
        }
        Errors = printedErrors.ToString();
        return printed.ToString();
    }

    [DllImport("libc")]
    static extern int setenv(string name, string value, int overwrite);

    [DllImport("BFBLib")]
    static extern int SVPrototypeApplicationSetDeviceErrorMessage(IntPtr app, TeldeTix.BFBLibInterop.SVString text);

    [DllImport("BFBLib")]
    static extern int SVPrototypeApplicationClearDeviceErrorMessage(IntPtr app);

    /// <summary>The connected engine's device reports an error, as a device in trouble does.</summary>
    public static void SetDeviceError(string text)
    {
        SVPrototypeApplicationSetDeviceErrorMessage(SVClient.instance.AppHandle, TeldeTix.BFBLibInterop.SVString.Alloc(text));
    }

    public static void ClearDeviceError()
    {
        SVPrototypeApplicationClearDeviceErrorMessage(SVClient.instance.AppHandle);
    }

    public static void Authenticate(SVClient client)
    {
        foreach (string field in new[] { "checkedAuthentication", "deviceAuthenticated" })
            typeof(SVClient).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(client, true);
    }

    /// <summary>
    /// A process keeps a singleton's statics across runs; the player starts a new run as a new
    /// process would.
    /// </summary>
    static void ResetSingletons()
    {
        foreach (Type type in typeof(SVClient).Assembly.GetTypes())
        {
            Type baseType = type.BaseType;
            if (baseType == null || !baseType.IsGenericType || baseType.GetGenericTypeDefinition() != typeof(Singleton<>))
                continue;
            baseType.GetField("createdOnce", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
            baseType.GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }
    }
}
