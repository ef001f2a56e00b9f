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

	private static string[] difficultyLevelStrings = { "Easy", "Standard", "Hard" };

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
			if (separator <= 0)
				throw new FormatException("Invalid user flag '" + pair + "'");
			flags[pair.Substring(0, separator)] = pair.Substring(separator + 1);
		}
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

	/// <summary>
	/// Names the levels from firstLevel on; null keeps the names.
	/// </summary>
	public static void SetDifficultyLevels(string[] levelStrings, int firstLevel)
	{
		if (levelStrings == null)
			return;
		for (int i = 0; i < levelStrings.Length && firstLevel + i < (int)DifficultyLevel.Count; ++i)
			difficultyLevelStrings[firstLevel + i] = levelStrings[i];
	}
}
