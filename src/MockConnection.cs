/*
 * Drives a simulated heart-rate device through the native BFBLib library from a Unity component.
 * Connect creates a native application handle, starts its heart-rate simulation and passes the
 * handle's string form to the shared SVClient. Disconnect undoes this and destroys the handle. The
 * handle field is the shared state: every frame and GUI method checks it against IntPtr.Zero. Each
 * frame, Update pumps the native application. OnGUI shows a Connect button until a handle exists
 * and, when the pane flag is set, draws controls that edit the heart-rate range and toggle a
 * forced device error.
 */
using UnityEngine;
using System;
using System.Runtime.InteropServices;
using TeldeTix.Diagnostics;
using TeldeTix.BFBLibInterop;

/// <summary>
/// Provides a simulated heart rate device connection.
/// </summary>
public class MockConnection : Singleton<MockConnection> {
	/// <summary>
	/// Last virtual screen size seen by OnGUI, compared on each call to detect a size change.
	/// </summary>
	private int lastScreenHeight = 0;
	private int lastScreenWidth = 0;
	/// <summary>
	/// Mirrors the Force device error toggle; the native set or clear call is made only when the
	/// toggle's new state differs from this value.
	/// </summary>
	private bool simErrorOccured = false;
	private bool isSumulationPaneVisible = false;
	/// <summary>
	/// Null until the first SimulateHeartRate call; Disconnect resets it, so the next simulation
	/// begins again with an immediate random rate.
	/// </summary>
	private StopWatch simTimer;
	/// <summary>
	/// Seconds until the next simulated beat, 60 divided by the rate drawn for it; e.g. 75 bpm
	/// gives 0.8 s.
	/// </summary>
	private float IBI;

	#region SVPrototypeApplicationNative

	[DllImport("BFBLib", EntryPoint = "SVPrototypeApplicationCreate")]
	private static extern SVPrototypeApplicationResultCode SVPrototypeApplicationCreate(SVString dataDirectory, out IntPtr app, out IntPtr lastError);

	[DllImport("BFBLib", EntryPoint = "SVPrototypeApplicationDestroy")]
	private static extern SVPrototypeApplicationResultCode SVPrototypeApplicationDestroy(ref IntPtr app, out IntPtr lastError);

	[DllImport("BFBLib", EntryPoint = "SVPrototypeApplicationSetDeviceErrorMessage")]
	private static extern SVPrototypeApplicationResultCode SVPrototypeApplicationSetDeviceErrorMessage(IntPtr app, SVString errorMessageText);

	[DllImport("BFBLib", EntryPoint = "SVPrototypeApplicationClearDeviceErrorMessage")]
	private static extern SVPrototypeApplicationResultCode SVPrototypeApplicationClearDeviceErrorMessage(IntPtr app);

	[DllImport("BFBLib", EntryPoint = "SVPrototypeApplicationSetInstantHeartRate")]
	private static extern SVPrototypeApplicationResultCode SVPrototypeApplicationSetInstantHeartRate(IntPtr app, double heartRate);

	[DllImport("BFBLib", EntryPoint = "SVPrototypeApplicationStartHeartRateSimulation")]
	private static extern SVPrototypeApplicationResultCode SVPrototypeApplicationStartHeartRateSimulation(IntPtr app);

	[DllImport("BFBLib", EntryPoint = "SVPrototypeApplicationStopHeartRateSimulation")]
	private static extern SVPrototypeApplicationResultCode SVPrototypeApplicationStopHeartRateSimulation(IntPtr app);

    [DllImport("BFBLib", EntryPoint = "SVPrototypeApplicationUpdate")]
    private static extern SVPrototypeApplicationResultCode SVPrototypeApplicationUpdate(IntPtr app);

    #endregion // SVPrototypeApplicationNative

	/// <summary>
	/// Does nothing without a handle. Otherwise it disconnects the client before destroying the
	/// native application, then logs and frees any error the destroy call reports.
	/// </summary>
	private void Disconnect()
	{
		if (appHandle == IntPtr.Zero)
		{
			return;
		}

		Singleton<SVClient>.Instance.Disconnect();

		simTimer = null;

		IntPtr lastError;
		SVPrototypeApplicationDestroy(ref appHandle, out lastError);
		SVPrototypeApplicationLastError.LogAndFree(ref lastError);
	}

	private void Connect()
	{
		// Disconnecting first destroys any earlier native application before a new handle is
		// created.
		Disconnect();

		// An unallocated SVString with zero Data is passed as the data directory; TryFree returns
		// false for it without freeing anything.
		var appDataPath = new SVString();
		try
		{
			IntPtr lastError;
			SVPrototypeApplicationCreate(appDataPath, out appHandle, out lastError);
			SVPrototypeApplicationLastError.LogAndFree(appHandle, ref lastError);
		}
		finally
		{
			SVString.TryFree(ref appDataPath);
		}

		// Creation can leave the handle zero, in which case the simulation is not started and the
		// client stays disconnected.
		if (appHandle != IntPtr.Zero)
		{
			new BFBLibResult(SVPrototypeApplicationStartHeartRateSimulation(appHandle));
			Singleton<SVClient>.Instance.Connect(appHandle.ToString());
		}
	}
	/// <summary>
	/// Reports a beat once the current interbeat interval has elapsed. The first call sends a
	/// random rate within the low-high range at once. Later calls send 60 / IBI, the rate matching
	/// the interval just waited, and restart the timer. Either way a new random rate is then drawn
	/// and converted into the next IBI.
	/// </summary>
	private void SimulateHeartRate()
	{
		System.Random rng;
		if (simTimer == null)
		{
			simTimer = new StopWatch();

			rng = new System.Random();
			simHeartRate = simHeartRateLow + (float)rng.NextDouble() * (simHeartRateHigh - simHeartRateLow);

			new BFBLibResult(SVPrototypeApplicationSetInstantHeartRate(appHandle, simHeartRate));
		}
		else
		{
			if (simTimer.Time < IBI)
			{
				return;
			}

			rng = new System.Random();
			// Example: an IBI of 0.8 s gives 60 / 0.8 = 75 bpm.
			simHeartRate = 60 / IBI;

			new BFBLibResult(SVPrototypeApplicationSetInstantHeartRate(appHandle, simHeartRate));

			simTimer.Start(0);
		}

		// With the defaults 50 and 90, a NextDouble of 0.25 gives 60 bpm, so the next IBI is 1 s.
		var beatsPerMinute = simHeartRateLow + (float)rng.NextDouble() * (simHeartRateHigh - simHeartRateLow);
		IBI = 60 / beatsPerMinute;
	}

	private void DrawSimulationControls()
	{
		// The pane fills the top fifth of the virtual screen, centred by flexible space on both
		// sides.
		GUILayout.BeginArea(new Rect(0, 0, TeldeTix.Screen.Width, TeldeTix.Screen.Height * 0.2f));

		GUILayout.BeginHorizontal();
		GUILayout.FlexibleSpace();

		GUILayout.BeginVertical(GUI.skin.box);
		GUILayout.BeginHorizontal();
		GUILayout.Label("Heart rate: ");
		var tmp = GUILayout.TextField(simHeartRateLow.ToString());
		// float.TryParse sets the bound to 0 when the text is not a number.
		float.TryParse(tmp, out simHeartRateLow);
		GUILayout.BeginVertical();
		// The slider shows simHeartRate within the current bounds; its returned value is kept only
		// in a local.
		var oldSimHeartRate = GUILayout.HorizontalSlider(simHeartRate, simHeartRateLow, simHeartRateHigh, GUILayout.MinWidth(80));
		GUILayout.Label(simHeartRate.ToString());
		GUILayout.EndVertical();
		tmp = GUILayout.TextField(simHeartRateHigh.ToString());
		float.TryParse(tmp, out simHeartRateHigh);
		GUILayout.EndHorizontal();

		GUILayout.BeginHorizontal();
		var newSimErrorOccurred = GUILayout.Toggle(simErrorOccured, "Force device error");
		if (newSimErrorOccurred != simErrorOccured)
		{
			simErrorOccured = newSimErrorOccurred;
			if (simErrorOccured)
			{
				// The message lives in unmanaged memory and is freed in finally after the native
				// call, whether or not that call succeeds.
				var simErrorText = SVString.Alloc("SVClient simulated device error");
				try
				{
					new BFBLibResult(SVPrototypeApplicationSetDeviceErrorMessage(appHandle, simErrorText));
				}
				finally
				{
					SVString.Free(ref simErrorText);
				}
			}
			else
			{
				new BFBLibResult(SVPrototypeApplicationClearDeviceErrorMessage(appHandle));
			}
		}
		GUILayout.EndHorizontal();

		GUILayout.EndVertical();

		GUILayout.FlexibleSpace();
		GUILayout.EndHorizontal();

		GUILayout.EndArea();
	}

    //OnGUI is also called for Layout and Repaint events. GUILayout methods only work in these event types.
    private void OnGUI() {
        
        // Must come before reading TeldeTix.Screen sizes and before drawing, so layout uses the
        // virtual resolution.
        TeldeTix.Screen.GUI.LoadPixelMatrix(); // sets up proper scaling for virtual device resolution:

        bool resizeEvent = false;

        if (lastScreenHeight != TeldeTix.Screen.Height || lastScreenWidth != TeldeTix.Screen.Width)
        {
            lastScreenHeight = TeldeTix.Screen.Height;
            lastScreenWidth = TeldeTix.Screen.Width;
            resizeEvent = true;
        }

        // The Connect button appears only while there is no handle; clicking it may create one
        // during this same call, which is why the handle is tested again below.
        if (appHandle == IntPtr.Zero)
        {
            GUI.color = Color.green;
            if (GUILayout.Button("Connect"))
            {
                Connect();
            }
        }

        if (appHandle == IntPtr.Zero)
        {
            return;
        }

        // A lower GUI.depth draws this GUI on top of components with a higher depth.
        GUI.depth = -3000;

        if (isSumulationPaneVisible) 
        {
            DrawSimulationControls();
        }
    }

    private void Update()
	{
		if (appHandle == IntPtr.Zero)
		{
			return;
		}

		// Advances the native application once per frame while connected.
		new BFBLibResult(SVPrototypeApplicationUpdate(appHandle));
	}

    private void OnApplicationQuit() {
        Debug.Log("Mock connection closing...");

        // Releases the client connection and the native application before the player exits.
        Disconnect();
    }

    //OnPostRender is only called for cameras
    private void OnPostRender()
    {
    }

    private void Start()
    {
        LineGraphGrid.CreateLineMaterial();
    }

    /// <summary>
    /// Native application handle; IntPtr.Zero means disconnected.
    /// </summary>
    private IntPtr appHandle = IntPtr.Zero;
    /// <summary>
    /// Bounds in beats per minute for randomly drawn simulated rates, editable from the simulation
    /// pane; simHeartRate holds the last rate drawn or sent.
    /// </summary>
    private float simHeartRateLow = 50f;
    private float simHeartRateHigh = 90f;
    private float simHeartRate = 64f;
    public int numPoints = 4096;
}
