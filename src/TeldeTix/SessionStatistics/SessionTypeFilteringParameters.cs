using System;

namespace TeldeTix.SessionStatistics
{
	/// <summary>
	/// An implementation of <see cref="TeldeTix.SessionStatistics.IBasicFilteringParameters"/> that supports filtering
	/// based on session type or session sub type
	/// </summary>
	public struct SessionTypeFilteringParameters : IEquatable<SessionTypeFilteringParameters>, TeldeTix.SessionStatistics.IBasicFilteringParameters
	{

		/// <summary>
		/// Gets or sets Session feedback.  See <see cref="TeldeTix.Alive.Sessions.ISession1.Feedback"/>
		/// </summary>
		public string SessionFeedback { get; set; }

		/// <summary>
		/// Gets or sets Statistic feedback.  See <see cref="TeldeTix.SessionStatistics.StatisticFilter.Feedback"/>
		/// </summary>
		public string StatisticFeedback { get { return string.IsNullOrEmpty (statisticFeedback) ? SessionFeedback : statisticFeedback; } set { statisticFeedback = value; } }

		/// <summary>
		/// Session type filter.
		/// </summary>
		public SessionTypeFilter SessionTypeFilter { get; set; }

		/// <summary>
		/// Assign the SessionFeedback and StatisticFeedback properties from the assigned filtering parameters.
		/// Convenience method
		/// </summary>
		public TeldeTix.SessionStatistics.IBasicFilteringParameters With { set { SessionFeedback = value == null ? null : value.SessionFeedback; statisticFeedback = value == null ? null : value.StatisticFeedback; } }

		/// <summary>
		/// Equals
		/// </summary>
		public override bool Equals (object obj)
		{
			if (obj == null)
			{
				return false;
			}

			if (!(obj is SessionTypeFilteringParameters))
			{
				return false;
			}

			SessionTypeFilteringParameters p = (SessionTypeFilteringParameters)obj;

			return Equals (p);
		}

		/// <summary>
		/// Equals
		/// </summary>
		public bool Equals(SessionTypeFilteringParameters p)
		{
			if (SessionFeedback != p.SessionFeedback)
			{
				return false;
			}

			if (StatisticFeedback != p.StatisticFeedback)
			{
				return false;
			}

			if (!SessionTypeFilter.Equals(p.SessionTypeFilter))
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Generate a hashcode for the current instance
		/// </summary>
		public override int GetHashCode ()
		{
			// When both feedback strings resolve to the same value their XORs cancel and only the
			// session type hash remains.
			int res = SessionTypeFilter.GetHashCode();
			if (SessionFeedback != null)
			{
				res ^= SessionFeedback.GetHashCode ();
			}

			if (StatisticFeedback != null)
			{
				res ^= StatisticFeedback.GetHashCode ();
			}

			return res;
		}

		/// <summary>
		/// Equality operator
		/// </summary>
		public static bool operator == (SessionTypeFilteringParameters a, SessionTypeFilteringParameters b)
		{
			return a.Equals (b);
		}

		/// <summary>
		/// Inequality operator
		/// </summary>
		public static bool operator != (SessionTypeFilteringParameters a, SessionTypeFilteringParameters b)
		{
			return !a.Equals (b);
		}

		string statisticFeedback;
	}
}
