using System.Collections;
using System.Collections.Generic;

namespace TeldeTix
{
	/// <summary>
	/// Starting and target level a feedback channel is calibrated to.
	/// </summary>
	public struct FeedbackChannelCalibrationSettings
	{
		public FeedbackChannelCalibrationSettings(float startingLevel, float targetLevel)
		{
			StartingLevel = startingLevel;
			TargetLevel = targetLevel;
		}

		public float StartingLevel { get; private set; }
		public float TargetLevel { get; private set; }
	}

	/// <summary>
	/// One channel of a feedback class, with optional fixed calibration. Handles compare by value.
	/// </summary>
	public struct FeedbackChannelHandle
	{
		public FeedbackChannelHandle(string className, int channelNumber = 0, FeedbackChannelCalibrationSettings? calibrationSettings = null)
		{
			ClassName = className;
			ChannelNumber = channelNumber;
			CalibrationSettings = calibrationSettings;
		}

		public string ClassName { get; private set; }
		public int ChannelNumber { get; private set; }
		public FeedbackChannelCalibrationSettings? CalibrationSettings { get; private set; }

		/// <summary>
		/// A default handle names no class and is not valid.
		/// </summary>
		public bool IsValid { get { return !string.IsNullOrEmpty(ClassName) && ChannelNumber >= 0; } }

		public static bool operator ==(FeedbackChannelHandle a, FeedbackChannelHandle b)
		{
			return a.ClassName == b.ClassName && a.ChannelNumber == b.ChannelNumber && Equals(a.CalibrationSettings, b.CalibrationSettings);
		}

		public static bool operator !=(FeedbackChannelHandle a, FeedbackChannelHandle b)
		{
			return !(a == b);
		}

		public override bool Equals(object obj)
		{
			return obj is FeedbackChannelHandle && this == (FeedbackChannelHandle)obj;
		}

		public override int GetHashCode()
		{
			return (ClassName ?? string.Empty).GetHashCode() ^ ChannelNumber;
		}

		public override string ToString()
		{
			return ClassName + "[" + ChannelNumber + "]";
		}
	}

	/// <summary>
	/// The feedback channels loaded together: the primary one and its fallback, which is the
	/// primary itself when none is given.
	/// </summary>
	public class FeedbackChannelHandleSet : IEnumerable<FeedbackChannelHandle>
	{
		private readonly List<FeedbackChannelHandle> handles = new List<FeedbackChannelHandle>();

		public FeedbackChannelHandleSet(FeedbackChannelHandle primary) : this(primary, primary) { }

		public FeedbackChannelHandleSet(FeedbackChannelHandle primary, FeedbackChannelHandle fallback)
		{
			PrimaryFeedbackChannelHandle = primary;
			FallbackFeedbackChannelHandle = fallback;
			handles.Add(primary);
			if (fallback != primary) handles.Add(fallback);
		}

		public FeedbackChannelHandle PrimaryFeedbackChannelHandle { get; private set; }
		public FeedbackChannelHandle FallbackFeedbackChannelHandle { get; private set; }

		public int Count { get { return handles.Count; } }

		/// <summary>
		/// Adds a further channel to load with the set; a handle already in it is not added twice.
		/// </summary>
		public void Add(FeedbackChannelHandle handle)
		{
			if (!handles.Contains(handle)) handles.Add(handle);
		}

		public IEnumerator<FeedbackChannelHandle> GetEnumerator() { return handles.GetEnumerator(); }

		IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

		/// <summary>
		/// Two sets are equal when they hold equal primary and fallback handles and the same channels.
		/// </summary>
		public override bool Equals(object obj)
		{
			var other = obj as FeedbackChannelHandleSet;
			return other != null && other.PrimaryFeedbackChannelHandle == PrimaryFeedbackChannelHandle && other.FallbackFeedbackChannelHandle == FallbackFeedbackChannelHandle && System.Linq.Enumerable.SequenceEqual(other.handles, handles);
		}

		public override int GetHashCode()
		{
			return PrimaryFeedbackChannelHandle.GetHashCode() ^ FallbackFeedbackChannelHandle.GetHashCode();
		}
	}
}
