using System;

namespace TeldeTix.SessionStatistics
{
	/// <summary>
	/// An implementation of <see cref="TeldeTix.SessionStatistics.IBasicFilteringParameters"/> that supports
	/// filtering by a training category filter
	/// </summary>
	public struct TrainingCategoryFilteringParameters : IEquatable<TrainingCategoryFilteringParameters>, TeldeTix.SessionStatistics.IBasicFilteringParameters {
		/// <summary>
		/// Gets or sets Session feedback.  See <see cref="TeldeTix.Alive.Sessions.ISession1.Feedback"/>
		/// </summary>
		public string SessionFeedback { get; set; }

		/// <summary>
		/// Gets or sets Statistic feedback.  See <see cref="TeldeTix.SessionStatistics.StatisticFilter.Feedback"/>
		/// </summary>
		public string StatisticFeedback { get { return string.IsNullOrEmpty (statisticFeedback) ? SessionFeedback : statisticFeedback; } set { statisticFeedback = value; } }

		/// <summary>
		/// Training category filter.
		/// </summary>
		public TrainingCategoryFilter TrainingCategoryFilter { get; set; }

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

			if (!(obj is TrainingCategoryFilteringParameters))
			{
				return false;
			}

			TrainingCategoryFilteringParameters p = (TrainingCategoryFilteringParameters)obj;

			return Equals (p);
		}

		/// <summary>
		/// Equals
		/// </summary>
		public bool Equals(TrainingCategoryFilteringParameters p)
		{
			// StatisticFeedback is compared through its getter, so an unset statistic feedback
			// equals one explicitly set to the session feedback.
			if (SessionFeedback != p.SessionFeedback)
			{
				return false;
			}

			if (StatisticFeedback != p.StatisticFeedback)
			{
				return false;
			}

			if (!TrainingCategoryFilter.Equals(p.TrainingCategoryFilter))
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
			// XOR combination means swapping SessionFeedback and StatisticFeedback values gives
			// the same hash; that only costs collisions, not correctness.
			int res = TrainingCategoryFilter.GetHashCode();
			// When only SessionFeedback is set, StatisticFeedback returns the same string and the
			// two XORs cancel, leaving just the category filter's hash.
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
		public static bool operator == (TrainingCategoryFilteringParameters a, TrainingCategoryFilteringParameters b)
		{
			return a.Equals (b);
		}

		/// <summary>
		/// Inequality operator
		/// </summary>
		public static bool operator != (TrainingCategoryFilteringParameters a, TrainingCategoryFilteringParameters b)
		{
			return !a.Equals (b);
		}

		string statisticFeedback;
	}
}
