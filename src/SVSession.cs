using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using TeldeTix;

/// <summary>
/// A recorded session read from the engine's session file: its attributes and the values recorded
/// for each measurement.
/// </summary>
public class SVSession
{
	/// <summary>
	/// The session SVClient loaded last.
	/// </summary>
	public static SVSession currentSession;

	private readonly Dictionary<string, string> attributes = new Dictionary<string, string>();
	private readonly Dictionary<string, RecordedMeasurement> recordedMeasurements = new Dictionary<string, RecordedMeasurement>();

	/// <summary>
	/// A measurement as the session file records it: its name, short units, the range the engine
	/// registered for it and its (seconds, value) pairs.
	/// </summary>
	public class RecordedMeasurement
	{
		public string Name;
		public string ShortUnits;
		public TeldeTix.Math.Range Range;
		public List<KeyValuePair<float, float>> Values;
	}

	/// <summary>
	/// The comments entered during the session: (seconds of recording, text).
	/// </summary>
	public readonly List<KeyValuePair<float, string>> Comments = new List<KeyValuePair<float, string>>();

	/// <summary>
	/// Reads a session file; false when the text holds no session.
	/// </summary>
	public bool ParseXML(string sessionData)
	{
		var document = new XmlDocument();
		document.LoadXml(sessionData);
		var session = document.DocumentElement;
		if (session == null || session.Name != "Session")
			return false;
		foreach (XmlAttribute attribute in session.Attributes)
			attributes[attribute.Name] = attribute.Value;
		foreach (XmlElement measurement in session.GetElementsByTagName("Measurement"))
		{
			var values = new List<KeyValuePair<float, float>>();
			foreach (var pair in measurement.InnerText.Split(new[] { ' ', '\n', '\r', '\t' }, StringSplitOptions.RemoveEmptyEntries))
			{
				var timeAndValue = pair.Split(',');
				values.Add(new KeyValuePair<float, float>(float.Parse(timeAndValue[0], CultureInfo.InvariantCulture), float.Parse(timeAndValue[1], CultureInfo.InvariantCulture)));
			}
			recordedMeasurements[measurement.GetAttribute("Id")] = new RecordedMeasurement
			{
				Name = measurement.GetAttribute("Name"),
				ShortUnits = measurement.GetAttribute("ShortUnits"),
				Range = new TeldeTix.Math.Range(float.Parse(measurement.GetAttribute("Low"), CultureInfo.InvariantCulture), float.Parse(measurement.GetAttribute("High"), CultureInfo.InvariantCulture)),
				Values = values
			};
		}
		foreach (XmlElement comment in session.GetElementsByTagName("Comment"))
			Comments.Add(new KeyValuePair<float, string>(float.Parse(comment.GetAttribute("Time"), CultureInfo.InvariantCulture), comment.InnerText));
		return true;
	}

	public string PrimaryFeedbackType
	{
		get { return GetAttribute("FeedbackType"); }
	}

	public string GetSessionType()
	{
		return GetAttribute("Type");
	}

	public string GetDate()
	{
		return GetAttribute("Start");
	}

	/// <summary>
	/// The recorded seconds.
	/// </summary>
	public string GetDuration()
	{
		return GetAttribute("Duration");
	}

	/// <summary>
	/// The feedback classes trained, by their user friendly names.
	/// </summary>
	public string GetFeedbackString()
	{
		var names = new List<string>();
		foreach (var name in GetAttribute("FeedbackClasses").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
		{
			FeedbackClass feedbackClass = SVClient.instance == null ? null : SVClient.instance.FindFeedbackClass(name);
			names.Add(feedbackClass == null ? name : feedbackClass.UserFriendlyName);
		}
		return string.Join(", ", names.ToArray());
	}

	public string GetDifficultyLevelsString()
	{
		return GetAttribute("DifficultyLevels").Replace(",", ", ");
	}

	/// <summary>
	/// Average of the measurement over the whole session ("Avg"), its first 15 percent ("First15")
	/// or its last third ("LastThird"); null when nothing was recorded there.
	/// </summary>
	public float? GetTrendValue(string measurementId, string trend)
	{
		RecordedMeasurement recorded = GetMeasurement(measurementId);
		float duration;
		if (recorded == null || !float.TryParse(GetDuration(), NumberStyles.Float, CultureInfo.InvariantCulture, out duration))
			return null;
		float from = 0f, to = duration;
		if (trend == "First15")
			to = duration * 0.15f;
		else if (trend == "LastThird")
			from = duration * 2f / 3f;
		float sum = 0f;
		int count = 0;
		foreach (var value in recorded.Values)
		{
			if (value.Key < from || value.Key > to)
				continue;
			sum += value.Value;
			++count;
		}
		return count == 0 ? (float?)null : sum / count;
	}

	/// <summary>
	/// The recorded measurement, or null when the session holds none with that id.
	/// </summary>
	public RecordedMeasurement GetMeasurement(string measurementId)
	{
		RecordedMeasurement measurement;
		return measurementId != null && recordedMeasurements.TryGetValue(measurementId, out measurement) ? measurement : null;
	}

	private string GetAttribute(string name)
	{
		string value;
		return attributes.TryGetValue(name, out value) ? value : string.Empty;
	}
}
