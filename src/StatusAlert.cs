/*
 * Keeps device and session status in static fields shared by every caller, with no locking.
 * Callers set a numeric device status, its text and a session-paused flag. GetStatus and
 * GetStatusString let a paused session override the device values, but only while the device
 * status is 1 or -4. The IgnoreSession variants skip that override when asked, and
 * GetStatusAsPausing reduces any status to -1 or 1.
 */
using System;
using UnityEngine;

public static class StatusAlert
{
	private static string deviceString = "Device Status";
	private static string statusString = string.Empty;
	/// <summary>
	/// Starts at -2, which GetStatusAsPausing reports as -1 until SetStatus is called.
	/// </summary>
	private static int status = -2;
	private static string sessionStatusString = string.Empty;
	private static int sessionStatus = -1;
	private static bool sessionPaused = false;
	private static bool isFromFingerSensors = false;
	private static bool sessionStarted = false;
    private static string sessionPausedMessageText;

    public static string SessionPausedMessageText
    {
        // A null or empty custom text falls back to the default message.
        get { return !String.IsNullOrEmpty(sessionPausedMessageText) ? sessionPausedMessageText : "Session Paused";}
        set { sessionPausedMessageText = value; }
    }


    public static void SetStatus(int _status)
	{
		status = _status;
	}
    
    public static void SetStatusToCurrent()
    {
        SetStatus(status);
    }
    
    public static void SetSessionStarted(bool started)
    {
        sessionStarted = started;
    }
    public static bool GetSessionStarted()
    {
        return sessionStarted;
    }

	/// <summary>
	/// The paused text is copied into sessionStatusString when this is called, so a later change to
	/// SessionPausedMessageText shows only after the next call.
	/// </summary>
	public static void SetSessionPaused(bool paused)
	{
		sessionPaused = paused;

		if(sessionPaused == true)
		{
			sessionStatus = -1;
			sessionStatusString = SessionPausedMessageText;
		}
		else
		{
			sessionStatus = 1;
			sessionStatusString = string.Empty;
		}  
	}

	public static bool GetSessionPaused()
	{
		return sessionPaused;       
	}
    
    public static string GetSessionStatusString()
    {
        return sessionStatusString;
    }

	public static int GetStatusIgnoreSession(bool ignore)
	{
		if(ignore == true)
		{
			return status;
		}
		else
		{
			return GetStatus();
		}
	}

	/// <summary>
	/// Example: status 1 while paused returns sessionStatus (-1); status -2 while paused returns
	/// -2, because the override covers only 1 and -4.
	/// </summary>
	public static int GetStatus()
	{
		if(status == 1 || status == -4)
		{
			if(sessionPaused == true)
			{
				return sessionStatus;
			}
		}

		return status;
	}

	/// <summary>
	/// -2 and -1 become -1, and every other value becomes 1. Example: status -4 while paused with
	/// ignoreSession false goes through GetStatus to -1 and stays -1.
	/// </summary>
	public static int GetStatusAsPausing(bool ignoreSession)
	{
		int temp = GetStatusIgnoreSession(ignoreSession);

		if(temp == -2)
		{
			temp = -1;
		}
		else if(temp != -1)
		{
			temp = 1;
		}

		return temp;
	}

	/// <summary>
	/// Same mapping as the overload above, applied to the session-aware GetStatus.
	/// </summary>
	public static int GetStatusAsPausing()
	{
		int temp = GetStatus();

		if(temp == -2)
		{
			temp = -1;
		}
		else if(temp != -1)
		{
			temp = 1;
		}

		return temp;
	}

	/// <summary>
	/// True exactly when GetStatus and GetStatusString return the session values instead of the
	/// device ones.
	/// </summary>
	public static bool IsSessionStatus()
	{
		bool isSessionStatus = false;

		if(status == 1 || status == -4)
		{
			if(sessionPaused == true)
			{
				isSessionStatus = true;
			}
		}

		return isSessionStatus;
	}

	/// <summary>
	/// One specific input string is replaced by a fixed error label and sets the finger-sensor
	/// flag; any other string clears that flag.
	/// </summary>
	public static void SetDeviceString(string _deviceString)
	{
		deviceString = _deviceString;

		if(deviceString == "Wild Divine")
		{
			deviceString = "Finger Sensor Error";
			isFromFingerSensors = true;
		}
		else
		{
			isFromFingerSensors = false;
		}
	}

	public static string GetDeviceString()
	{
		return string.Empty;
	}

	public static void SetStatusString(string _statusString)
	{
		statusString = _statusString;
	}

	public static string GetStatusStringIgnoreSession(bool ignore)
	{
		if(ignore == true)
		{
			return statusString;
		}
		else
		{
			return GetStatusString();
		}
	}

	/// <summary>
	/// Uses the same condition as GetStatus, so the returned text matches the returned code.
	/// </summary>
	public static string GetStatusString()
	{
		if(status == 1 || status == -4)
		{
			if(sessionPaused == true)
			{
				return sessionStatusString;
			}
		}

		return statusString;
	}

	public static bool IsFromFingerSensors()
	{
		return isFromFingerSensors;
	}
}
