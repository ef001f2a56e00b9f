using System;
using System.Collections.Generic;
using System.Linq;

namespace TeldeTix.SessionStatistics
{
	/// <summary>
	/// An implementation of <see cref="TeldeTix.SessionStatistics.IBasicFilteringParameters"/> that supports a
	/// complex training category filter
	/// </summary>
	/// <remarks>This filter is used in complex search scenarios, where the complex criteria is created by an entry
	/// in <see cref="NeutralZoneBalloon.UI.XmlData.TrainingCategoryToFeedbackMap"/>, and expressed in a
	/// <see cref="NeutralZoneBalloon.BalloonData.TrainingCategoryFilteringComplex"/> instance</remarks>
	public struct TrainingCategoryComplexFilteringParameters : IEquatable<TrainingCategoryComplexFilteringParameters>, TeldeTix.SessionStatistics.IBasicFilteringParameters {
		/// <summary>
		/// Session feedback.  See <see cref="NeutralSessionBase.Feedback"/>
		/// </summary>
		public string SessionFeedback { 
			get {
				return sessionFeedback;
			} set {
				sessionFeedback = value;
				// Every setter flags the cached hash as stale; any new field feeding
				// CalculateHashCode needs the same flag in its setter.
				hashCodeNeedsRecalculating = true;
			} 
		}

		/// <summary>
		/// Statistic feedback. See <see cref="SessionStatistics.StatisticFilter.Feedback"/>
		/// </summary>
		public string StatisticFeedback { 
			get {
				return string.IsNullOrEmpty (statisticFeedback) ? SessionFeedback : statisticFeedback; 
			} set {
				statisticFeedback = value;
				hashCodeNeedsRecalculating = true;
			}
		}


		/// <summary>
		/// Gets or sets the aray of training category items that refer to the given categories.
		/// </summary>
		/// <remarks>When referred directly, all items are only considered to belong to that category</remarks>
		public IEnumerable<ITrainingCategoryItem> TrainingCategoryItems { 
			get 
			{ 
				return trainingCategoryItems;
			}
			set 
			{ 
			// Null and empty input both store null, so Equals treats "no items" and "empty list"
			// as the same filter.
			if (value == null || value.Count () == 0)
				{
					trainingCategoryItems = null;
					hashCodeNeedsRecalculating = true;
					return;
				}

				// Copied into a HashSet so duplicates collapse and order does not matter for
				// SetEquals; later changes to the caller's sequence are not seen.
				trainingCategoryItems = new HashSet<ITrainingCategoryItem>(value);
				hashCodeNeedsRecalculating = true;
			}
		}

		/// <summary>
		/// Gets or sets the list of training categories to use for matching
		/// </summary>
		public IEnumerable<ITrainingCategory> TrainingCategories { 
			get 
			{ 
				return trainingCategories; 
			}
			set
			{ 
			    if (value == null || value.Count() == 0)
				{
					trainingCategories = null;
					hashCodeNeedsRecalculating = true;
					return;
				}

				trainingCategories = new HashSet<ITrainingCategory>(value);
				hashCodeNeedsRecalculating = true;
			}
		}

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

			if (!(obj is TrainingCategoryComplexFilteringParameters))
			{
				return false;
			}

			TrainingCategoryComplexFilteringParameters p = (TrainingCategoryComplexFilteringParameters)obj;

			return Equals (p);
		}

		/// <summary>
		/// Equals
		/// </summary>
		public bool Equals(TrainingCategoryComplexFilteringParameters p)
		{
			if (SessionFeedback != p.SessionFeedback)
			{
				return false;
			}

			if (StatisticFeedback != p.StatisticFeedback)
			{
				return false;
			}

			// Two nulls share a reference and pass here; one null against a non-null set fails,
			// which is why empty input is stored as null.
			if (!ReferenceEquals(trainingCategories, p.trainingCategories))
			{
				if (trainingCategories == null || p.trainingCategories == null)
				{
					return false;
				}

				if (!trainingCategories.SetEquals (p.trainingCategories))
				{
					return false;
				}
			}

			if (!ReferenceEquals(trainingCategoryItems, p.trainingCategoryItems))
			{
				if (trainingCategoryItems == null || p.trainingCategoryItems == null)
				{
					return false;
				}

				if (!trainingCategoryItems.SetEquals (p.trainingCategoryItems))
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Generate a hashcode for the current instance
		/// </summary>
		public override int GetHashCode ()
		{
			// The struct is copied by value, so a cached hash computed on one copy is not seen by
			// others; each copy recalculates once. A default instance has the flag false and
			// returns hash 0, which matches what CalculateHashCode would give with all fields
			// null.
			if (hashCodeNeedsRecalculating)
			{
				CalculateHashCode();
				hashCodeNeedsRecalculating = false;
			}

			return hashCode;
		}

		void CalculateHashCode()
		{
			hashCode = 0;

			if (SessionFeedback != null)
			{
				hashCode ^= SessionFeedback.GetHashCode ();
			}

			if (StatisticFeedback != null)
			{
				hashCode ^= StatisticFeedback.GetHashCode ();
			}

			if (TrainingCategories != null)
			{
				// XOR over a set is order-independent, matching SetEquals; duplicates cannot
				// cancel since the HashSet holds each element once.
				foreach (ITrainingCategory cat in TrainingCategories)
				{
					hashCode ^= cat.GetHashCode ();
				}
			}

			if (TrainingCategoryItems != null)
			{
				foreach (ITrainingCategoryItem cat in TrainingCategoryItems)
				{
					hashCode ^= cat.GetHashCode ();
				}
			}

		}

		/// <summary>
		/// Equality operator
		/// </summary>
		public static bool operator == (TrainingCategoryComplexFilteringParameters a, TrainingCategoryComplexFilteringParameters b)
		{
			return a.Equals (b);
		}

		/// <summary>
		/// Inequality operator
		/// </summary>
		public static bool operator != (TrainingCategoryComplexFilteringParameters a, TrainingCategoryComplexFilteringParameters b)
		{
			return !a.Equals (b);
		}


		HashSet<ITrainingCategory> trainingCategories;
		HashSet<ITrainingCategoryItem> trainingCategoryItems;

		bool hashCodeNeedsRecalculating;
		int hashCode;
		string sessionFeedback;
		string statisticFeedback;
	}
}
