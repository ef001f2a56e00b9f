/*
 * Builds a sub-session review that code can fill in after construction. The review keeps
 * sub-sessions in an array that PutSubSession grows on demand. Each MutableSubSession keeps its
 * measurements in a list sorted by name, and each MutableMeasurement holds statistic values keyed
 * by statistic. MutableResultSet adds setters over a result set's fields. Index lookups on the
 * review and on a sub-session return null rather than throwing when the index or ID is missing.
 */
using System;
using System.Collections;
using System.Collections.Generic;


public abstract class MutableSubSessionReview : SubSessionReview
{
	protected static readonly MutableSubSessionReview.MutableSubSession nullSubSession = new MutableSubSessionReview.MutableSubSession(string.Empty);

	protected MutableSubSessionReview.MutableSubSession[] subSessions;

	/// <summary>
	/// Returns null for a negative index, an index past the end, or a slot that PutSubSession has
	/// not filled.
	/// </summary>
	public override SubSessionReview.SubSession this[int index]
	{
		get
		{
			SubSessionReview.SubSession result = null;
			if (index >= 0 && index < this.subSessions.Length)
			{
				result = this.subSessions[index];
			}
			return result;
		}
	}

	/// <summary>
	/// Counts array slots, including empty ones left when PutSubSession skips indexes. The
	/// filled-slot count is kept separately in actualSubSessionCount.
	/// </summary>
	public override int SubSessionCount
	{
		get
		{
			return this.subSessions.Length;
		}
	}

	/// <summary>
	/// The array starts with subSessionCount empty slots. These count toward SubSessionCount but
	/// not toward actualSubSessionCount until they are filled.
	/// </summary>
	public MutableSubSessionReview(string _sessionFileName, int subSessionCount)
	{
		this.sessionFileName = _sessionFileName;
		this.subSessions = new MutableSubSessionReview.MutableSubSession[subSessionCount];
	}

	/// <summary>
	/// Stores a sub-session at index and returns false only for a negative index. An index past the
	/// end grows the array to index + 1: with 3 slots, index 5 gives 6 slots and leaves slots 3 and
	/// 4 empty. actualSubSessionCount rises only when the target slot was empty, so replacing an
	/// entry does not count it twice.
	/// </summary>
	public bool PutSubSession(int index, MutableSubSessionReview.MutableSubSession subSession)
	{
		bool result = false;
		if (index >= 0)
		{
			if (index >= this.subSessions.Length)
			{
				Array.Resize<MutableSubSessionReview.MutableSubSession>(ref this.subSessions, index + 1);
			}
			if (this.subSessions[index] == null)
			{
				this.actualSubSessionCount++;
			}
			this.subSessions[index] = subSession;
			result = true;
		}
		return result;
	}

	public class MutableSubSession : SubSessionReview.SubSession
	{
		protected static readonly MutableSubSessionReview.MutableSubSession.MutableMeasurement nullMeasurement = new MutableSubSessionReview.MutableSubSession.MutableMeasurement(string.Empty);

		protected int completedMeasurementsCount;

		/// <summary>
		/// Keyed by measurement name, so the int indexer and GetMeasurementIndex both follow sorted
		/// key order rather than insertion order.
		/// </summary>
		protected SortedList<string, MutableSubSessionReview.MutableSubSession.MutableMeasurement> measurementData = new SortedList<string, MutableSubSessionReview.MutableSubSession.MutableMeasurement>();

		public int CompletedMeasurementsCount
		{
			get
			{
				return this.completedMeasurementsCount;
			}
			set
			{
				this.completedMeasurementsCount = value;
			}
		}

		public string Emotion
		{
			get
			{
				return this.emotion;
			}
			set
			{
				this.emotion = value;
			}
		}

		public float StartTime
		{
			get
			{
				return this.startTime;
			}
			set
			{
				this.startTime = value;
			}
		}

		public float EndTime
		{
			get
			{
				return this.endTime;
			}
			set
			{
				this.endTime = value;
			}
		}

		public SubSessionReview.SubSession.State CurrentState
		{
			get
			{
				return this.currentState;
			}
			set
			{
				this.currentState = value;
			}
		}

		public override SubSessionReview.SubSession.Measurement this[string measurementID]
		{
			get
			{
				MutableSubSessionReview.MutableSubSession.MutableMeasurement result;
				if (!this.measurementData.TryGetValue(measurementID, out result))
				{
					result = null;
				}
				return result;
			}
		}

		public string Name
		{
			get
			{
				return this.name;
			}
			set
			{
				this.name = value;
			}
		}

		/// <summary>
		/// Returns the measurement at this position in sorted name order, which matches the index
		/// GetMeasurementIndex returns. Returns null when the index is out of range.
		/// </summary>
		public override SubSessionReview.SubSession.Measurement this[int index]
		{
			get
			{
				MutableSubSessionReview.MutableSubSession.MutableMeasurement result = null;
				IList<MutableSubSessionReview.MutableSubSession.MutableMeasurement> values = this.measurementData.Values;
				if (index >= 0 && index < values.Count)
				{
					result = values[index];
				}
				return result;
			}
		}

		public override int MeasurementCount
		{
			get
			{
				return this.measurementData.Count;
			}
		}

		public MutableSubSession(string _name)
		{
			this.name = _name;
		}

		/// <summary>
		/// Keeps the first measurement added under a name. A later one with the same name is
		/// ignored and does not replace it.
		/// </summary>
		public void AddMeasurement(MutableSubSessionReview.MutableSubSession.MutableMeasurement measurement)
		{
			if (!this.measurementData.ContainsKey(measurement.Name))
			{
				this.measurementData.Add(measurement.Name, measurement);
			}
		}

		public override bool ContainsMeasurement(string measurementID)
		{
			return this.measurementData.ContainsKey(measurementID);
		}

		/// <summary>
		/// Returns -1 when the ID is not present.
		/// </summary>
		public override int GetMeasurementIndex(string measurementID)
		{
			return this.measurementData.IndexOfKey(measurementID);
		}

		public class MutableMeasurement : SubSessionReview.SubSession.Measurement
		{
			public SubSessionReview.SubSession.Measurement.State CurrentState
			{
				get
				{
					return this.currentState;
				}
				set
				{
					this.currentState = value;
				}
			}

			public float this[SubSessionReview.SubSession.Measurement.Statistic stat]
			{
				get
				{
					return this.statistics[stat];
				}
				set
				{
					this.statistics[stat] = value;
				}
			}

			public MutableMeasurement(string _name)
			{
				this.name = _name;
			}

			public MutableMeasurement(MutableSubSessionReview.MutableSubSession.MutableMeasurement other)
			{
				this.CopyFrom(other);
			}

			/// <summary>
			/// The statistics dictionary is copied into a new one, so later changes to either
			/// measurement's statistics do not affect the other.
			/// </summary>
			public void CopyFrom(MutableSubSessionReview.MutableSubSession.MutableMeasurement other)
			{
				this.name = other.name;
				this.statistics = new Dictionary<SubSessionReview.SubSession.Measurement.Statistic, float>(other.statistics);
				this.currentState = other.currentState;
			}
		}
	}

	/// <summary>
	/// Adds a setter for each result-set field, including the Ready flag, so a result set can be
	/// filled in one property at a time.
	/// </summary>
	public class MutableResultSet : SubSessionReview.ResultSet
	{
		public bool Ready
		{
			get
			{
				return this.ready;
			}
			set
			{
				this.ready = value;
			}
		}

		public string SubSessionName
		{
			get
			{
				return this.subSessionName;
			}
			set
			{
				this.subSessionName = value;
			}
		}

		public string MeasurementID
		{
			get
			{
				return this.measurementID;
			}
			set
			{
				this.measurementID = value;
			}
		}

		public SubSessionReview.SubSession.Measurement.Statistic Statistic
		{
			get
			{
				return this.statistic;
			}
			set
			{
				this.statistic = value;
			}
		}

		public float StatisticValue
		{
			get
			{
				return this.statisticValue;
			}
			set
			{
				this.statisticValue = value;
			}
		}

		public string SubSessionEmotion
		{
			get
			{
				return this.subSessionEmotion;
			}
			set
			{
				this.subSessionEmotion = value;
			}
		}

		public float SubSessionStartTime
		{
			get
			{
				return this.subSessionStartTime;
			}
			set
			{
				this.subSessionStartTime = value;
			}
		}

		public float SubSessionEndTime
		{
			get
			{
				return this.subSessionEndTime;
			}
			set
			{
				this.subSessionEndTime = value;
			}
		}
	}
}
