using System;
using System.Collections.Generic;

/// <summary>
/// The user the client has loaded from the engine: name, breath time, feedback class, difficulty
/// level and flags.
/// </summary>
public class ActiveUser
{
	public static readonly ActiveUser instance = new ActiveUser();

	/// <summary>
	/// Count stands for an unknown level.
	/// </summary>
	public enum DifficultyLevel
	{
		Easy,
		Standard,
		Hard,
		Count
	}

	// The engine names no difficulty levels (on Android the activity did), so these are built in.
	private static readonly string[] difficultyLevelStrings = { "Easy", "Standard", "Hard" };

	private string name;
	private string feedback;
	private bool userDataLoaded;
	private Dictionary<string, string> flags = new Dictionary<string, string>();

	private ActiveUser()
	{
		Reset();
	}

	public float BreathTime { get; set; }

	public bool IsBreathsPerMinute { get; set; }

	/// <summary>
	/// The range the set-pacer slider offers: 8 to 4 breaths per minute.
	/// </summary>
	public float MinSecondsPerBreath { get { return 7.5f; } }

	public float MaxSecondsPerBreath { get { return 15f; } }

	/// <summary>
	/// Adaptive: the engine's pacer moves the breath time itself; constant: it keeps BreathTime.
	/// </summary>
	public bool UsesAdaptiveBreathPacer
	{
		get { return usesAdaptiveBreathPacer; }
		set
		{
			usesAdaptiveBreathPacer = value;
			if (SVClient.instance != null && SVClient.instance.IsConnected())
				SVClient.instance.AdaptiveBehaviourAllowed = value;
		}
	}
	private bool usesAdaptiveBreathPacer;

	public DifficultyLevel CurrentDifficultyLevel { get; set; }

	public string LastGraphingScreen { get; private set; }

	/// <summary>
	/// A change of the selected feedback class is stored with the user.
	/// </summary>
	public string Feedback
	{
		get { return feedback; }
		set
		{
			if (value == feedback)
				return;
			feedback = value;
			if (!string.IsNullOrEmpty(feedback) && SVClient.instance != null && SVClient.instance.IsConnected())
				SVClient.instance.SendActiveUserFeedbackSelection();
		}
	}

	/// <summary>
	/// Forgets the loaded user.
	/// </summary>
	public void Reset()
	{
		name = null;
		feedback = null;
		userDataLoaded = false;
		flags.Clear();
		BreathTime = 0f;
		IsBreathsPerMinute = false;
		CurrentDifficultyLevel = DifficultyLevel.Count;
		LastGraphingScreen = string.Empty;
	}

	public string GetName()
	{
		return name;
	}

	/// <summary>
	/// The name the review pages show: the engine's user name as it is.
	/// </summary>
	public string GetDisplayName()
	{
		return name;
	}

	public void SetName(string userName)
	{
		name = userName;
	}

	public bool GetUserDataLoaded()
	{
		return userDataLoaded;
	}

	public void SetUserDataLoaded(bool loaded)
	{
		userDataLoaded = loaded;
	}

	public void ParseGraphingScreens(string graphingScreens)
	{
		LastGraphingScreen = graphingScreens ?? string.Empty;
	}

	/// <summary>
	/// Reads the user's flags, written as "name=value" pairs separated by ';'.
	/// </summary>
	public void SetUserFlags(string userFlags)
	{
		flags.Clear();
		foreach (var pair in (userFlags ?? string.Empty).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
		{
			int separator = pair.IndexOf('=');
			if (separator > 0)
				flags[pair.Substring(0, separator)] = pair.Substring(separator + 1);
		}
	}

	public string CurrentDifficultyLevelString
	{
		get { return GetDifficultyLevelString(CurrentDifficultyLevel); }
	}

	/// <summary>
	/// The units of a breath time as the user reads it.
	/// </summary>
	public string GetSecondsPerBreathLabel()
	{
		return IsBreathsPerMinute ? "breaths/min" : "sec/breath";
	}

	/// <summary>
	/// A breath time in seconds, as breaths per minute when the user reads it so: 7.5 gives 8.
	/// </summary>
	public float GetBPMIfNeeded(float secondsPerBreath)
	{
		return IsBreathsPerMinute && secondsPerBreath > 0 ? 60f / secondsPerBreath : secondsPerBreath;
	}

	public string GetBPMStringIfNeeded(float secondsPerBreath)
	{
		return GetBPMIfNeeded(secondsPerBreath).ToString("0.#", System.Globalization.CultureInfo.InvariantCulture);
	}

	/// <summary>
	/// Sets one of the user's flags and stores the flags with the user in the engine.
	/// </summary>
	public void SetUserFlag(string flagName, int value)
	{
		flags[flagName] = value.ToString();
		var pairs = new List<string>();
		foreach (var flag in flags)
			pairs.Add(flag.Key + "=" + flag.Value);
		if (SVClient.instance != null && SVClient.instance.IsConnected())
			SVClient.instance.SVSetUserFlags(name, string.Join(";", pairs.ToArray()));
	}

	/// <summary>
	/// The user's flag UseCoherence (1) has the graphs show the coherence ratio instead of LF / other.
	/// </summary>
	public bool IsUsingCoherence()
	{
		string value;
		return flags.TryGetValue("UseCoherence", out value) && value == "1";
	}

	public static string GetDifficultyLevelString(DifficultyLevel level)
	{
		return level >= 0 && level < DifficultyLevel.Count ? difficultyLevelStrings[(int)level] : string.Empty;
	}

	/// <summary>
	/// Count when the text names no level.
	/// </summary>
	public static DifficultyLevel ParseDifficultyLevel(string levelString)
	{
		int index = Array.IndexOf(difficultyLevelStrings, levelString);
		return index < 0 ? DifficultyLevel.Count : (DifficultyLevel)index;
	}
}
