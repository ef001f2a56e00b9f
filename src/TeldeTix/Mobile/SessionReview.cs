/*
 * Keeps a browsable review of past training-session summaries and their aggregate statistics, all
 * held in shared static state and filled by a connected SVClient. BeginReview checks the filter,
 * drops cached statistics for it and asks the client for aggregate statistics. Callers then poll
 * IsReadyForUse, which becomes true once every statistic response is complete; at that point it
 * builds the filtered slot array for the current category. Summaries are requested one at a time
 * or in runs, marked Pending, and filled in later when the client hands attribute dictionaries to
 * AddSummary, which raises OnSummaryBecomeAvailable. A timer subscription can preload further
 * batches while the review is Ready, and EndReview or Clear reset it.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using static Util;
using TeldeTix.SessionStatistics;

namespace TeldeTix.Mobile
{
	public static class SessionReview
	{
		/// <summary>
		/// The index is the summary's slot in the current filtered set, or its global SessionIndex
		/// when the filter has no category, as chosen in InternalAddSummary.
		/// </summary>
		public delegate void SummaryArrivalEventHandler(int summaryIndexWithinCurrentSet, Summary summary);
		/// <summary>
		/// Raised only while the review is Ready, and only for summaries that resolved to a
		/// training category item unless the filter has no category.
		/// </summary>
		static public event SummaryArrivalEventHandler OnSummaryBecomeAvailable;
		
		/// <summary>
		/// Selects which sessions a review covers. Two filters compare equal on their effective
		/// feedback values, so the fallback in StatisticFeedback counts as a match.
		/// </summary>
		public struct Filter : System.IEquatable<Filter>
		{
			
			/// <summary>
			/// Copies the raw statisticFeedback field rather than the property, so a copy keeps
			/// falling back to SessionFeedback and does not freeze the fallback value.
			/// </summary>
			public Filter(Filter other) : this()
			{
				SessionFeedback = other.SessionFeedback;
				statisticFeedback = other.statisticFeedback;
				TrainingCategoryFilter = other.TrainingCategoryFilter;
			}
			
			public string SessionFeedback { get; set;}
			/// <summary>
			/// Falls back to SessionFeedback when no statistic feedback is set. For example,
			/// SessionFeedback "a" with statisticFeedback null or empty reads back as "a".
			/// </summary>
			public string StatisticFeedback
			{
				get
				{
					if (string.IsNullOrEmpty(statisticFeedback))
					{
						return SessionFeedback;
					}
					return statisticFeedback;
				}
				set { statisticFeedback = value; }
			}
			private string statisticFeedback;
			public TrainingCategoryFilter TrainingCategoryFilter { get; set;}
			
			
			public override bool Equals(object obj)
			{
				if(obj == null)
					return false;
				
				if(!(obj is Filter))
					return false;
				
				Filter objFilter = (Filter)obj;
				return Equals(objFilter);
			}
			/// <summary>
			/// Uses the effective StatisticFeedback. A filter with SessionFeedback "a" and no
			/// statistic feedback therefore equals one with SessionFeedback "a" and
			/// StatisticFeedback "a".
			/// </summary>
			public bool Equals(Filter p)
			{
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
			/// Hashes the same effective values that Equals compares, so equal filters give equal
			/// hashes when used as dictionary keys in categoryStatistics.
			/// </summary>
			public override int GetHashCode()
			{
				int hash = TrainingCategoryFilter.GetHashCode();
				if (SessionFeedback != null)
				{
					hash ^= SessionFeedback.GetHashCode();
				}
				if (StatisticFeedback != null)
				{
					hash ^= StatisticFeedback.GetHashCode();
				}
				return hash;
			}

			/// <summary>
			/// Empty means no feedback of either kind and no category restriction; because of the
			/// fallback, a set SessionFeedback alone makes the filter non-empty.
			/// </summary>
			public bool IsEmpty
			{
				get
				{
					return string.IsNullOrEmpty(SessionFeedback) && string.IsNullOrEmpty(StatisticFeedback) && TrainingCategoryFilter.IsEmpty;
				}
			}
			
			public static bool operator == (Filter a, Filter b)
			{
				return a.Equals(b);
			}
			public static bool operator != (Filter a, Filter b)
			{
				return !a.Equals(b);
			}
		}
		
		public class Summary
		{
			/// <summary>
			/// Keys each stored value by statistic type and the feedback it was recorded under, so
			/// one summary can hold values for several feedbacks side by side.
			/// </summary>
			protected struct StatisticKey : System.IEquatable<StatisticKey>
			{
				public StatisticType StatisticType { get; set;}
				public string StatisticFeedback { get; set;}

				public override bool Equals(object obj)
				{
					if(obj == null)
						return false;
					
					if(!(obj is StatisticKey))
						return false;
					
					StatisticKey objFilter = (StatisticKey)obj;
					return Equals(objFilter);
				}
				public bool Equals(StatisticKey p)
				{
					if (StatisticFeedback != p.StatisticFeedback)
					{
						return false;
					}
					if (StatisticType != p.StatisticType)
					{
						return false;
					}
					return true;
				}
				public override int GetHashCode()
				{
					int hash = (int)StatisticType;
					if (StatisticFeedback != null)
					{
						hash ^= StatisticFeedback.GetHashCode();
					}
					return hash;
				}

				public static bool operator == (StatisticKey a, StatisticKey b)
				{
					return a.Equals(b);
				}
				public static bool operator != (StatisticKey a, StatisticKey b)
				{
					return !a.Equals(b);
				}
			};
			
			/// <summary>
			/// None means the slot has not been requested, Pending means a request was sent, and
			/// Ready means InternalAddSummary has filled it.
			/// </summary>
			public enum State
			{
				None = 0,
				Pending,
				Ready
			}
			protected State currentState;
			protected ITrainingCategoryItem trainingCategoryItem;
			protected int subSessionCount;
			protected float duration;
			protected string fileName = string.Empty;
			protected string sessionType = string.Empty;
			protected string sessionSubType = string.Empty;
			protected string sessionName = string.Empty;
			protected System.DateTime date = new System.DateTime();
			protected string originalDateString = string.Empty;
			/// <summary>
			/// Filled only through MutableSummary.AddStatisticValue; writing the same type and
			/// feedback again overwrites the earlier value.
			/// </summary>
			protected Dictionary<StatisticKey, float> data = new Dictionary<StatisticKey, float>();
			protected int sessionIndex = -1;
			protected int sessionIndexWithinCategory = -1;
			protected int sessionIndexWithinSubCategory = -1;
			protected string labelText = string.Empty;
			protected string feedbackType = string.Empty;
			protected string feedbackTypeUserFriendlyName = string.Empty;
			public string FeedbackType
			{
				get { return feedbackType; }
				private set { }
			}
			public string FeedbackTypeUserFriendlyName
			{
				get { return feedbackTypeUserFriendlyName; }
				private set { }
			}
			public int SessionIndex
			{
				get { return sessionIndex; }
				private set { }
			}
			public int SessionIndexWithinCategory
			{
				get { return sessionIndexWithinCategory; }
				private set { }
			}
			public int SessionIndexWithinSubCategory
			{
				get { return sessionIndexWithinSubCategory; }
				private set { }
			}

			/// <summary>
			/// Looks up the value under the review's current StatisticFeedback at read time, so the
			/// same summary can answer differently after the filter changes. Returns null when no
			/// value was recorded for that pair.
			/// </summary>
			public float? this[StatisticType val]
			{
                get
                {
					StatisticKey key = new StatisticKey();
					key.StatisticType = val;
					key.StatisticFeedback = SessionReview.CurrentFilter.StatisticFeedback;

					float returnVal;
					if (!data.TryGetValue(key, out returnVal))
					{
						return null;
					}
					return returnVal;
                }
			}
			public string FileName
			{
				get { return fileName; }
				private set { }
			}
			public string SessionType
			{
				get { return sessionType; }
				private set { }
			}
			public string SessionSubType
			{
				get { return sessionSubType; }
				private set { }
			}
			public System.DateTime Date
			{
				get { return date; }
				private set { }
			}
			public float Duration
			{
				get { return duration; }
				private set { }
			}
			public string OriginalDateString
			{
				get { return originalDateString; }
				private set { }
			}
			public ITrainingCategoryItem TrainingCategoryItem
			{
				get { return trainingCategoryItem; }
				private set { }
			}
			public string SessionName
			{
				get { return sessionName; }
				private set { }
			}
			public string Label
			{
				get { return labelText; }
				private set { }
			}
			public State CurrentState
			{
				get { return currentState; }
				private set { }
			}
			public int SubSessionCount
			{
				get { return subSessionCount; }
				private set { }
			}
			/// <summary>
			/// Shared placeholder in state None, returned by the lookups below instead of null when
			/// a slot is out of range or empty.
			/// </summary>
			public static Summary NullSummary = new Summary();
		}
		
		/// <summary>
		/// Private subclass that exposes setters over the protected fields. The public API hands
		/// instances out as Summary, so outside code only sees the read-only getters.
		/// </summary>
		private class MutableSummary : Summary
		{
			public string FeedbackType
			{
				get { return feedbackType; }
				set { feedbackType = value; }
			}
			public string FeedbackTypeUserFriendlyName
			{
				get { return feedbackTypeUserFriendlyName; }
				set { feedbackTypeUserFriendlyName = value; }
			}
			public int SessionIndex
			{
				get { return sessionIndex; }
				set { sessionIndex = value; }
			}
			public int SessionIndexWithinCategory
			{
				get { return sessionIndexWithinCategory; }
				set { sessionIndexWithinCategory = value; }
			}
			public int SessionIndexWithinSubCategory
			{
				get { return sessionIndexWithinSubCategory; }
				set { sessionIndexWithinSubCategory = value; }
			}

			public bool HasStatisticFeedback(string statisticFeedback)
			{
				return statisticFeedbacks.Contains(statisticFeedback);
			}
			/// <summary>
			/// Stores the value under the (type, feedback) key and remembers the feedback in
			/// statisticFeedbacks.
			/// </summary>
			public void AddStatisticValue(string statisticFeedback, StatisticType statisticType, float statisticValue)
			{
				statisticFeedbacks.Add(statisticFeedback);
				
				StatisticKey key = new StatisticKey();
				key.StatisticType = statisticType;
				key.StatisticFeedback = statisticFeedback;
				data[key] = statisticValue;

			}
			public string FileName
			{
				get { return fileName; }
				set { fileName = value; }
			}
			public string SessionType
			{
				get { return sessionType; }
				set { sessionType = value; }
			}
			public string SessionSubType
			{
				get { return sessionSubType; }
				set { sessionSubType = value; }
			}
			public System.DateTime Date
			{
				get { return date; }
				set { date = value; }
			}
			public float Duration
			{
				get { return duration; }
				set { duration = value; }
			}
			public State CurrentState
			{
				get { return currentState; }
				set { currentState = value; }
			}
			public string OriginalDateString
			{
				get { return originalDateString; }
				set { originalDateString = value; }
			}
			public ITrainingCategoryItem TrainingCategoryItem
			{
				get { return trainingCategoryItem; }
				set { trainingCategoryItem = value; }
			}
			public string SessionName
			{
				get { return sessionName; }
				set { sessionName = value; }
			}
			public string Label
			{
				get { return labelText; }
				set { labelText = value; }
			}
			public int SubSessionCount
			{
				get { return subSessionCount; }
				set { subSessionCount = value; }
			}
			/// <summary>
			/// Set of every feedback string that AddStatisticValue has recorded a value under.
			/// </summary>
			private HashSet<string> statisticFeedbacks = new HashSet<string>();
		}

		/// <summary>
		/// Aggregate values for one filter, built fresh by CheckStatisticsReceived. Each Try method
		/// returns false and yields 0 when the type has no entry.
		/// </summary>
		private class CategoryStatistic
		{
			protected int sessionCount;
			protected Dictionary<StatisticType, float> maxValues = new Dictionary<StatisticType, float>();
			protected Dictionary<StatisticType, float> minValues = new Dictionary<StatisticType, float>();
			protected Dictionary<StatisticType, float> avgValues = new Dictionary<StatisticType, float>();
			protected Dictionary<StatisticType, float> avgValuesFirst15 = new Dictionary<StatisticType, float>();
			protected Dictionary<StatisticType, float> avgValuesLast33 = new Dictionary<StatisticType, float>();
			
			public bool TryGetMaxValue(StatisticType summaryValue, out float result)
			{
				return maxValues.TryGetValue(summaryValue, out result);
			}
			public bool TryGetMinValue(StatisticType summaryValue, out float result)
			{
				return minValues.TryGetValue(summaryValue, out result);
			}
			public bool TryGetAverageValue(StatisticType summaryValue, out float result)
			{
				return avgValues.TryGetValue(summaryValue, out result);
			}
			public bool TryGetAverageValueFirst15(StatisticType summaryValue, out float result)
			{
				return avgValuesFirst15.TryGetValue(summaryValue, out result);
			}
			public bool TryGetAverageValueLast33(StatisticType summaryValue, out float result)
			{
				return avgValuesLast33.TryGetValue(summaryValue, out result);
			}
			
			public int SessionCount
			{
				get { return sessionCount; }
				set { sessionCount = value; }
			}
			/// <summary>
			/// Keeps the larger of the stored and new value; the first value for a type is stored
			/// as is. SetMinValue mirrors this, keeping the smaller.
			/// </summary>
			public void SetMaxValue(StatisticType summaryValue, float value)
			{
				float oldValue;
				if (maxValues.TryGetValue(summaryValue, out oldValue))
				{
					if (value > oldValue)
					{
						maxValues[summaryValue] = value;
					}
				}
				else
				{
					maxValues[summaryValue] = value;
				}
			}
			public void SetMinValue(StatisticType summaryValue, float value)
			{
				float oldValue;
				if (minValues.TryGetValue(summaryValue, out oldValue))
				{
					if (value < oldValue)
					{
						minValues[summaryValue] = value;
					}
				}
				else
				{
					minValues[summaryValue] = value;
				}
			}
			/// <summary>
			/// The average setters overwrite without comparing.
			/// </summary>
			public void SetAverageValue(StatisticType summaryValue, float value)
			{
				avgValues[summaryValue] = value;
			}
			public void SetAverageValueLast33(StatisticType summaryValue, float value)
			{
				avgValuesLast33[summaryValue] = value;
			}
			public void SetAverageValueFirst15(StatisticType summaryValue, float value)
			{
				avgValuesFirst15[summaryValue] = value;
			}
		}
		
		/// <summary>
		/// None covers a review never started or reset by Clear. NonActive is a review ended by
		/// EndReview, which keeps cached summaries. WaitingForStatistics and Ready both count as
		/// active in IsActive.
		/// </summary>
		private enum State
		{
			None = 0,
			NonActive,
			WaitingForStatistics,
			Ready
		};
		
		/// <summary>
		/// Empty statistic used whenever the current filter has no stored entry, so the
		/// GetCurrentSummarySet getters read 0 instead of failing.
		/// </summary>
		private static readonly CategoryStatistic nullCategoryStatistic = new CategoryStatistic();
		
		private static Filter currentFilter = new Filter();
		private static string currentTrainingCategoryDisplayName = string.Empty;
		/// <summary>
		/// Slots for the current filtered set, indexed by position within the category or item.
		/// When the filter is empty this is the same array instance as allSummariesArray. Null
		/// entries have not been requested yet.
		/// </summary>
		private static MutableSummary[] currentSessionSummaries = null;
		/// <summary>
		/// Every received summary keyed by its parsed date; a second summary with the same date is
		/// ignored by InternalAddSummary. OnCurrentCategoryChanged walks it in date order.
		/// </summary>
		private static SortedList<System.DateTime, MutableSummary> allSessionSummaries = new SortedList<System.DateTime, MutableSummary>();
		/// <summary>
		/// Every received summary indexed by its global SessionIndex. It grows as needed and is
		/// only dropped by Clear.
		/// </summary>
		private static MutableSummary[] allSummariesArray = null;
		/// <summary>
		/// Statistics per filter. BeginReview and EndReview remove the entry for the current filter
		/// so it is fetched again.
		/// </summary>
		private static Dictionary<TrainingCategoryFilter, CategoryStatistic> categoryStatistics = new Dictionary<TrainingCategoryFilter, CategoryStatistic>();
		private static State state = State.None;
		private static CategoryStatistic currentCategoryStatistic = nullCategoryStatistic;

		/// <summary>
		/// Lets the connected client drop its own sub-session review data whenever this review is
		/// cleared.
		/// </summary>
		private static void OnClear()
		{
			if (SVClient.instance != null)
			{
				SVClient.instance.ClearSubSessionReview();
			}
		}
		
		/**
		 * Returns whether or not the button that allows the player to "zoom in" on a summary is enabled
		 */
		public static bool IsMoreInfoEnabled()
		{
			// Deep review (the clinical views) comes with the clinical edition
			return SVClient.instance != null && SVClient.instance.IsClinicalVersion;
		}
		
		/**
		 * Returns whether or not a review session is currently running
		 */
		public static bool IsActive()
		{
			return state != State.None && state != State.NonActive;
		}
		
		/**
		 * Prepare the session summary data so the user can browse them
		 */
		public static void BeginReview(Filter filter)
		{
			// Without a connected client nothing can be fetched, so any running review is ended
			// instead of started.
			if (SVClient.instance == null || !SVClient.instance.IsConnected())
			{
				EndReview();
				return;
			}

			// A category or item that the client does not know ends any running review and leaves
			// the state unchanged otherwise.
			if (!filter.TrainingCategoryFilter.IsEmpty)
			{
				if (!((ITrainingCategoryManager)SVClient.instance).CategoryExists(filter.TrainingCategoryFilter.TrainingCategory))
				{
					Debug.LogError("Invalid training category");
					EndReview();
					return;
				}
				if (filter.TrainingCategoryFilter.IsFull && !filter.TrainingCategoryFilter.TrainingCategory.ItemExists(filter.TrainingCategoryFilter.TrainingCategoryItem))
				{
					Debug.LogError("Invalid training category item");
					EndReview();
					return;
				}
			}

			// A second BeginReview while one is active is refused; callers must EndReview first.
			if (state != State.None && state != State.NonActive)
			{
				Debug.LogError("Can not begin review: already doing some review");
				return;
			}

			// Summaries are only stored for one StatisticFeedback (see InternalAddSummary), so a
			// change of feedback discards every cached summary and statistic. Clear also resets
			// currentFilter, which is reassigned just after.
			if (currentFilter.SessionFeedback != filter.SessionFeedback || currentFilter.StatisticFeedback != filter.StatisticFeedback)
			{
				Clear();
			}
			currentFilter = filter;
			if (currentFilter.TrainingCategoryFilter.IsEmpty)
			{
				currentTrainingCategoryDisplayName = "All";
			}
			else if (currentFilter.TrainingCategoryFilter.IsPartial)
			{
				currentTrainingCategoryDisplayName = currentFilter.TrainingCategoryFilter.TrainingCategory.UserFriendlyName;
				
			}
			else
			{
				currentTrainingCategoryDisplayName = currentFilter.TrainingCategoryFilter.TrainingCategoryItem.UserFriendlyName;
			}
			// From here the per-filter caches are reset so fresh statistics are requested. Cached
			// summaries in allSessionSummaries and allSummariesArray are kept for reuse.
			state = State.WaitingForStatistics;


			categoryStatistics.Remove(currentFilter.TrainingCategoryFilter);
			currentSessionSummaries = null;
			preloadBatchPosition = -1;
			SVTimer.Instance.RemoveSubscriber(timerEventSubscriber);
			timerEventSubscriber = null;
			pendingPreloadBatchSummaries.Clear();
			RequestCategoryStatistics();
		}
		
		/**
		 * Prepare the session summary data so the user can browse them (default filter)
		 */
		public static void BeginReview()
		{
			BeginReview(new Filter());
		}

		/**
		 * Prepare the session summary data so the user can browse them (filter is current filter)
		 */
		public static void BeginLastCategoryReview()
		{
			BeginReview(currentFilter);
		}

		/**
		 * End the current review session
		 */
		public static void EndReview()
		{
			// Ends only an active review. Cached summaries stay, so a later BeginReview with the
			// same feedback can fill the filtered set without fetching them again.
			if (state != State.None && state != State.NonActive)
			{
				categoryStatistics.Remove(currentFilter.TrainingCategoryFilter);
				currentSessionSummaries = null;
				preloadBatchPosition = -1;
				SVTimer.Instance.RemoveSubscriber(timerEventSubscriber);
				timerEventSubscriber = null;
				pendingPreloadBatchSummaries.Clear();
				state = State.NonActive;
			}
		}

		private static bool preloadSummaries = false;
		public static bool PreloadSummaries
		{
			get { return preloadSummaries; }
			set
			{
				// The timer is only added or removed here while Ready; otherwise
				// OnCurrentCategoryChanged subscribes once the review becomes Ready and preloading
				// is on.
				if (preloadSummaries != value)
				{
					if (state == State.Ready)
					{
						if (!value && preloadSummaries)
						{
							SVTimer.Instance.RemoveSubscriber(timerEventSubscriber);
							timerEventSubscriber = null;
						}
						else if (value && !preloadSummaries)
						{
							timerEventSubscriber = SVTimer.Instance.AddSubscriber(1/*timerInterval*/, TimerEventHandler);
						}
					}
					preloadSummaries = value;
				}
			}
		}
		
		/// <summary>
		/// Upper bound on how many summary requests one preload batch may leave pending at once.
		/// </summary>
		private static int preloadBatchSize = 30;
		public static int PreloadBatchSize
		{
			get { return preloadBatchSize; }
			set { preloadBatchSize = value; }
		}

		/**
		 * Clear all session summary data and reset the review
		 */
		public static void Clear()
		{
			// Full reset: drops all cached summaries, statistics and preload state, and returns to
			// state None, in which AddSummary ignores incoming data.
			currentSummaryIndex = -1;
			currentSessionSummaries = null;
			allSummariesArray = null;
			allSessionSummaries.Clear();
			categoryStatistics.Clear();
			state = State.None;

			currentFilter = new Filter();
			currentTrainingCategoryDisplayName = "All";
			
			preloadBatchPosition = -1;
			SVTimer.Instance.RemoveSubscriber(timerEventSubscriber);
			timerEventSubscriber = null;
			pendingPreloadBatchSummaries.Clear();

			OnClear();
		}
		
		/**
		 * Get whether or not the review is ready to be used 
		 */
		public static bool IsReadyForUse()
		{
			// Polling step that moves WaitingForStatistics to Ready at most once, then builds the
			// current set; later calls only report Ready.
			if (state == State.WaitingForStatistics)
			{
				if (CheckStatisticsReceived())
				{
					state = State.Ready;
					OnCurrentCategoryChanged();
				}
			}
			return state == State.Ready;
		}
		
		public static string CurrentTrainingCategoryDisplayName
		{
			get { return currentTrainingCategoryDisplayName; }
		}

		private static void OnCurrentCategoryChanged()
		{
			// With no statistics stored for the filter (no response carried a sample count) the
			// null statistic is used and currentSessionSummaries is left as BeginReview set it.
			if (!categoryStatistics.TryGetValue(currentFilter.TrainingCategoryFilter, out currentCategoryStatistic))
			{
				currentCategoryStatistic = nullCategoryStatistic;
			}
			else
			{
				if (currentFilter.TrainingCategoryFilter.IsEmpty)
				{
					// Without a category restriction the filtered set is the global array itself,
					// already sized by CheckStatisticsReceived.
					currentSessionSummaries = allSummariesArray;
				}
				else if (currentCategoryStatistic.SessionCount > 0)
				{
					// Rebuilds the set at the size reported by the server and places each cached
					// Ready summary of the matching category at its within-category or within-item
					// index. Summaries whose index falls outside the array are skipped; the other
					// slots stay null until requested.
					currentSessionSummaries = new MutableSummary[currentCategoryStatistic.SessionCount];
					foreach (var pair in allSessionSummaries)
					{
						MutableSummary summary = pair.Value;
						if (summary == null)
							continue;

						if (summary.CurrentState != Summary.State.Ready)
							continue;
						
						if (summary.TrainingCategoryItem == null)
							continue;
						if(!currentFilter.TrainingCategoryFilter.TrainingCategory.Equals(summary.TrainingCategoryItem.Category))
						{
							continue;
						}

						if (currentFilter.TrainingCategoryFilter.IsPartial)
						{
							if (summary.SessionIndexWithinCategory < 0 || summary.SessionIndexWithinCategory >= currentSessionSummaries.Length)
							{
								continue;
							}
							currentSessionSummaries[summary.SessionIndexWithinCategory] = summary;
						}
						else
						{
							if (!currentFilter.TrainingCategoryFilter.TrainingCategoryItem.Equals(summary.TrainingCategoryItem))
							{
								continue;
							}

							if (summary.SessionIndexWithinSubCategory < 0 || summary.SessionIndexWithinSubCategory >= currentSessionSummaries.Length)
							{
								continue;
							}
							currentSessionSummaries[summary.SessionIndexWithinSubCategory] = summary;
						}
					}
				}
				if (currentSessionSummaries != null)
				{
					// Preloading starts from the last slot and moves toward index 0 in
					// CheckPreloadBatch.
					preloadBatchPosition = currentSessionSummaries.Length - 1;
				}
				// Subscribes only once, so repeated calls do not add more timer handlers.
				if (preloadSummaries && timerEventSubscriber == null)
				{
					timerEventSubscriber = SVTimer.Instance.AddSubscriber(1/*timerInterval*/, TimerEventHandler);
				}
			}
		}
		
		/**
		 * Return the number of all known session summaries
		 */
		public static int AllSummariesCount()
		{
			// Counts slots, not loaded summaries; slots for summaries not received yet are null.
			return allSummariesArray == null ? 0 : allSummariesArray.Length;
		}

		/**
		 * Manually add a Summary instance, as the result of a SvClient.RequestSummaries() call
		 */
		public static void AddSummary(Dictionary<string, string> summaryAttributes)
		{
			// Ignored in state None; a review ended with EndReview still accepts late summaries
			// into the caches.
			if (state != State.None)
			{
				InternalAddSummary(summaryAttributes);
			}
		}
		
		public static float GetCurrentSummarySetAvgOf(StatisticType val)
		{
			// TryGetValue writes 0 on a miss, so these getters return 0 for statistic types that
			// the server did not report.
			float result = 0f;
			currentCategoryStatistic.TryGetAverageValue(val, out result);
			return result;
		}
		public static float GetCurrentSummarySetMaxOf(StatisticType val)
		{
			float result = 0f;
			currentCategoryStatistic.TryGetMaxValue(val, out result);
			return result;
		}
		public static float GetCurrentSummarySetMinOf(StatisticType val)
		{
			float result = 0f;
			currentCategoryStatistic.TryGetMinValue(val, out result);
			return result;
		}
		public static float GetCurrentSummarySetAvgFirst15Of(StatisticType val)
		{
			float result = 0f;
			currentCategoryStatistic.TryGetAverageValueFirst15(val, out result);
			return result;
		}
		public static float GetCurrentSummarySetAvgLast33Of(StatisticType val)
		{
			float result = 0f;
			currentCategoryStatistic.TryGetAverageValueLast33(val, out result);
			return result;
		}

		/**
		 * Return the number of sessions belonging to the currently browsed training category
		 */
		public static int GetCurrentSummarySetSize()
		{
			return currentSessionSummaries == null ? 0 : currentSessionSummaries.Length;
		}

		private static void RequestCategoryStatistics()
		{
			if (SVClient.instance != null && SVClient.instance.IsConnected())
			{
				// Asks for five statistics per StatisticType value: duration-weighted average,
				// max, min, and duration-weighted averages with PercentFirst 15 and PercentLast
				// 33. AllStatisticResponsesReturned and CheckStatisticsReceived read back exactly
				// these parameter sets, so a change must be made in all three places.
				Array statisticTypes = Enum.GetValues(typeof(StatisticType));

				List<StatisticParameter> requestedStatistics = new List<StatisticParameter>();
				for (int i = 0; i < statisticTypes.Length; ++i)
				{
					StatisticType statisticType = (StatisticType)statisticTypes.GetValue(i);
					requestedStatistics.Add(new StatisticParameter(statisticType, StatisticMethod.AverageWeightedByDuration));
					requestedStatistics.Add(new StatisticParameter(statisticType, StatisticMethod.Max));
					requestedStatistics.Add(new StatisticParameter(statisticType, StatisticMethod.Min));
					requestedStatistics.Add(new StatisticParameter(statisticType, StatisticMethod.AverageWeightedByDuration, StatisticOrderModifier.PercentFirst, 15));
					requestedStatistics.Add(new StatisticParameter(statisticType, StatisticMethod.AverageWeightedByDuration, StatisticOrderModifier.PercentLast, 33));
				}
				
				SVClient.instance.RequestStatistics(
					new TrainingCategoryFilteringParameters() { SessionFeedback = currentFilter.SessionFeedback, StatisticFeedback = currentFilter.StatisticFeedback, TrainingCategoryFilter = currentFilter.TrainingCategoryFilter },
					requestedStatistics.ToArray()
					);
			}
		}

		/// <summary>
		/// Returns false at the first response that is not complete, so the state stays
		/// WaitingForStatistics until every one of the requested statistics has arrived.
		/// </summary>
		private static bool AllStatisticResponsesReturned()
		{
			if (SVClient.instance == null || !SVClient.instance.IsConnected()) return false;
			RequestResult<Statistic> statistic;
			var trainingCategoryFilteringParameters = new TrainingCategoryFilteringParameters()
			{
				SessionFeedback = currentFilter.SessionFeedback,
				StatisticFeedback = currentFilter.StatisticFeedback,
				TrainingCategoryFilter = currentFilter.TrainingCategoryFilter
			};

			Array statisticTypes = Enum.GetValues(typeof(StatisticType));

			for (int i = 0; i < statisticTypes.Length; ++i)
			{
				StatisticType statisticType = (StatisticType)statisticTypes.GetValue(i);
				
				statistic = SVClient.instance.GetStatistic(trainingCategoryFilteringParameters, new StatisticParameter(statisticType, StatisticMethod.AverageWeightedByDuration));
				if (!statistic.IsComplete) return false;
				
				statistic = SVClient.instance.GetStatistic(trainingCategoryFilteringParameters, new StatisticParameter(statisticType, StatisticMethod.Max));
				if (!statistic.IsComplete) return false;

				statistic = SVClient.instance.GetStatistic(trainingCategoryFilteringParameters, new StatisticParameter(statisticType, StatisticMethod.Min));
				if (!statistic.IsComplete) return false;
				
				statistic = SVClient.instance.GetStatistic(trainingCategoryFilteringParameters, new StatisticParameter(statisticType, StatisticMethod.AverageWeightedByDuration, StatisticOrderModifier.PercentFirst, 15));
				if (!statistic.IsComplete) return false;
				
				statistic = SVClient.instance.GetStatistic(trainingCategoryFilteringParameters, new StatisticParameter(statisticType, StatisticMethod.AverageWeightedByDuration, StatisticOrderModifier.PercentLast, 33));
				if (!statistic.IsComplete) return false;
			}
			
			return true;
		}

		private static bool CheckStatisticsReceived()
		{
			bool result = false;
			if (SVClient.instance != null)
			{
				if (AllStatisticResponsesReturned())
				{
					result = true;
					Statistic statistic;



					var trainingCategoryFilteringParameters = new TrainingCategoryFilteringParameters()
					{
						SessionFeedback = currentFilter.SessionFeedback,
							StatisticFeedback = currentFilter.StatisticFeedback,
							TrainingCategoryFilter = currentFilter.TrainingCategoryFilter
					};

					CategoryStatistic stat = new CategoryStatistic();
					Array statisticTypes = Enum.GetValues(typeof(StatisticType));


					// The session count is the largest SampleCount among the average, max and min
					// responses; the percent averages are not counted. For example, sample counts
					// 12, 12 and 15 give 15 sessions.
					int? totalSessions = null;


					for (int i = 0; i < statisticTypes.Length; ++i)
					{
						StatisticType statisticType = (StatisticType)statisticTypes.GetValue(i);
						
						statistic = (Statistic)SVClient.instance.GetStatistic(trainingCategoryFilteringParameters, new StatisticParameter(statisticType, StatisticMethod.AverageWeightedByDuration));
						if (statistic.IsSet)
						{
							stat.SetAverageValue(statisticType, statistic.Data.Value);
							if (!totalSessions.HasValue)
							{
								totalSessions = statistic.Data.SampleCount;
							}
							else if (totalSessions.Value < statistic.Data.SampleCount)
							{
								totalSessions = statistic.Data.SampleCount;
							}
						}
						
						statistic = (Statistic)SVClient.instance.GetStatistic(trainingCategoryFilteringParameters, new StatisticParameter(statisticType, StatisticMethod.Max));
						if (statistic.IsSet)
						{
							stat.SetMaxValue(statisticType, statistic.Data.Value);
							if (!totalSessions.HasValue)
							{
								totalSessions = statistic.Data.SampleCount;
							}
							else if (totalSessions.Value < statistic.Data.SampleCount)
							{
								totalSessions = statistic.Data.SampleCount;
							}
						}
						
						statistic = (Statistic)SVClient.instance.GetStatistic(trainingCategoryFilteringParameters, new StatisticParameter(statisticType, StatisticMethod.Min));
						if (statistic.IsSet)
						{
							stat.SetMinValue(statisticType, statistic.Data.Value);
							if (!totalSessions.HasValue)
							{
								totalSessions = statistic.Data.SampleCount;
							}
							else if (totalSessions.Value < statistic.Data.SampleCount)
							{
								totalSessions = statistic.Data.SampleCount;
							}
						}
						
						statistic = (Statistic)SVClient.instance.GetStatistic(trainingCategoryFilteringParameters, new StatisticParameter(statisticType, StatisticMethod.AverageWeightedByDuration, StatisticOrderModifier.PercentFirst, 15));
						if (statistic.IsSet)
						{
							stat.SetAverageValueFirst15(statisticType, statistic.Data.Value);
						}
						
						statistic = (Statistic)SVClient.instance.GetStatistic(trainingCategoryFilteringParameters, new StatisticParameter(statisticType, StatisticMethod.AverageWeightedByDuration, StatisticOrderModifier.PercentLast, 33));
						if (statistic.IsSet)
						{
							stat.SetAverageValueLast33(statisticType, statistic.Data.Value);
						}
					}
					
					// When no response was set, nothing is stored and OnCurrentCategoryChanged
					// falls back to the null statistic.
					if (totalSessions.HasValue)
					{
						stat.SessionCount = totalSessions.Value;
						
						if (currentFilter.TrainingCategoryFilter.IsEmpty)
						{
							// Grows the global array to the reported count so every slot can be
							// requested; it is never shrunk here.
							if ((allSummariesArray == null && stat.SessionCount > 0)
							    || (allSummariesArray != null && allSummariesArray.Length < stat.SessionCount))
							{
								Array.Resize(ref allSummariesArray, stat.SessionCount);
							}
						}
						
						categoryStatistics[currentFilter.TrainingCategoryFilter] = stat;
					}
				}
			}
			return result;
		}

		/*
		 * Return the <code>Summary</code> instance at position <code>index</code> in the current summary set
		 */
		public static Summary GetSummaryFromCurrentSet(int index)
		{
			// Out-of-range indexes and slots that are still empty give NullSummary, never null.
			Summary result = Summary.NullSummary;
			
			if (currentSessionSummaries != null && index >= 0 && index < currentSessionSummaries.Length)
			{
				MutableSummary currentSummary = currentSessionSummaries[index];

				if (currentSummary != null)
				{
					result = currentSummary;
				}
			}
			
			return result;
		}
		
		public static void SetCurrentSummary(int index)
		{
			if (state == State.Ready)
			{
				// If this call sent a request, the current index is left alone. Otherwise it takes
				// the slot's global SessionIndex. A placeholder that is still Pending has
				// SessionIndex -1, so CurrentSummary reads NullSummary until the summary arrives.
				if (!RequestSummaryFromCurrentSet(index) && currentSessionSummaries != null)
				{
					if (index >= 0 && index < currentSessionSummaries.Length)
					{
						var summary = currentSessionSummaries[index];
						if (summary != null)
						{
							currentSummaryIndex = summary.SessionIndex;
						}
					}
				}
			}
		}
		private static int currentSummaryIndex = -1;
		public static Summary CurrentSummary
		{
			get
			{
				Summary result = Summary.NullSummary;

				// Reads by global SessionIndex, so it stays valid across filter changes as long as
				// Clear is not called.
				if (currentSummaryIndex >= 0 && allSummariesArray != null && currentSummaryIndex < allSummariesArray.Length)
				{
					result = allSummariesArray[currentSummaryIndex];
				}

				return result;
			}
		}
		
		public static bool RequestSummaryFromCurrentSet(int index)
		{
			bool didRequest = false;
			if (SVClient.instance != null && SVClient.instance.IsConnected())
			{
				if ((currentSessionSummaries != null) && index >= 0 && (index < currentSessionSummaries.Length))
				{
					MutableSummary summary = currentSessionSummaries[index];
					if (summary == null)
					{
						summary = new MutableSummary();
						currentSessionSummaries[index] = summary;
					}
					
					// Only a slot that has never been requested sends a request; Pending and Ready
					// slots make this return false.
					if (summary.CurrentState == Summary.State.None)
					{
						//create a subsessionreview request
						SVClient.instance.RequestSummaries(new TeldeTix.SessionReview.FilteringParameters()
						                                   {
							SessionFeedback = currentFilter.SessionFeedback,
							StatisticFeedback = currentFilter.StatisticFeedback,
							TrainingCategoryFilter = currentFilter.TrainingCategoryFilter,
							SessionStartIndex = index,
							SessionCount = 1
						});
						summary.CurrentState = Summary.State.Pending;
						didRequest = true;
					}
				}
			}
			return didRequest;
		}

		private static int preloadBatchPosition = -1;
		/// <summary>
		/// Runs only after every summary of the previous batch has arrived. Example with 100 slots
		/// and batch size 30: position 99 requests slot 99 and leaves reminder 29, so position
		/// moves to 70. The next pass requests 70 to 98, which reaches 30 pending and ends. The
		/// following batch finds 70 to 99 already requested, moves to 40 and requests 40 to 69. The
		/// loop stops once position drops below 0.
		/// </summary>
		private static void CheckPreloadBatch()
		{
			if (pendingPreloadBatchSummaries.Count == 0)
			{
				int reminder = preloadBatchSize;
				while (pendingPreloadBatchSummaries.Count < preloadBatchSize && preloadBatchPosition >= 0)
				{
					var pendingSummaries = RequestSummariesFromCurrentSet(preloadBatchPosition, reminder);
					for (int i = 0; i < pendingSummaries.Count; ++i)
					{
						pendingPreloadBatchSummaries.Add(pendingSummaries[i]);
					}
					reminder -= pendingSummaries.Count;
					if (preloadBatchPosition > 0 && preloadBatchPosition - reminder < 0)
					{
						preloadBatchPosition = 0;
					}
					else
					{
						preloadBatchPosition -= reminder;
					}
				}
			}
		}

		/// <summary>
		/// Shared result buffer, cleared at the start of each RequestSummariesFromCurrentSet call;
		/// CheckPreloadBatch copies its entries out straight after each call.
		/// </summary>
		private static MutableList<int> lastRequestedSummaries = new MutableList<int>();

		public static ImmutableList<int> RequestSummariesFromCurrentSet(int startIndex, int count)
		{
			lastRequestedSummaries.Clear();
			if (SVClient.instance != null && SVClient.instance.IsConnected())
			{
				if (currentSessionSummaries != null && startIndex >= 0)
				{
					int summaryStartIndexInBatch = -1;
					int summaryEndIndexInBatch = -1;
					// Groups consecutive never-requested slots into runs and sends one request per
					// run. With start 10, count 5 and slot 12 already Ready, runs 10 to 11 and 13
					// to 14 each go out with count 2.
					for (int i = startIndex; i < currentSessionSummaries.Length && i < startIndex + count; ++i)
					{
						MutableSummary summary = currentSessionSummaries[i];
						if (summary == null)
						{
							summary = new MutableSummary();
							currentSessionSummaries[i] = summary;
						}
						
						// The placeholder is marked Pending before the request is sent, so a later
						// call never requests the same slot twice.
						if (summary.CurrentState == Summary.State.None)
						{
							//create a subsessionreview request
							if (summaryStartIndexInBatch < 0)
							{
								summaryStartIndexInBatch = i;
							}
							
							summary.CurrentState = Summary.State.Pending;
							lastRequestedSummaries.Add(i);
							// The run closes at the last slot of the range or of the array.
							if ((i + 1 >= currentSessionSummaries.Length) || (i + 1 >= startIndex + count))
							{
								summaryEndIndexInBatch = i;
							}
						}
						else
						{
							// A slot that is already Pending or Ready closes the open run at the
							// slot before it.
							if (summaryStartIndexInBatch >= 0)
							{
								summaryEndIndexInBatch = i - 1;
								if (summaryEndIndexInBatch < 0)
								{
									summaryEndIndexInBatch = 0;
								}
							}
						}
						// Sends the closed run using indexes within the current filtered set, then
						// resets so a new run can start.
						if (summaryStartIndexInBatch >= 0 && summaryEndIndexInBatch >= 0)
						{
							var summaryCount = summaryEndIndexInBatch - summaryStartIndexInBatch + 1;
							SVClient.instance.RequestSummaries(new TeldeTix.SessionReview.FilteringParameters()
							                                   {
								SessionFeedback = currentFilter.SessionFeedback,
								StatisticFeedback = currentFilter.StatisticFeedback,
								TrainingCategoryFilter = currentFilter.TrainingCategoryFilter,
								SessionStartIndex = summaryStartIndexInBatch,
								SessionCount = summaryCount
							});

							summaryStartIndexInBatch = -1;
							summaryEndIndexInBatch = -1;
						}
					}
				}
			}
			return lastRequestedSummaries;
		}

		private static void InternalAddSummary(Dictionary<string, string> summaryAttributes)
		{
			string statisticFeedback;
			summaryAttributes.TryGetValue("StatisticFeedback", out statisticFeedback);

			// Summaries recorded under a different feedback than the current filter's effective
			// StatisticFeedback are dropped; a missing attribute reads as null.
			if (statisticFeedback != currentFilter.StatisticFeedback)
			{
				return;
			}
			
			string value;
			if (summaryAttributes.TryGetValue("Date", out value))
			{
				bool converted = true;
				DateTime key = new DateTime();
				try
				{
					key = System.Convert.ToDateTime(value);
				}
				catch (Exception e)
				{
					converted = false;
					Debug.Log(e.Message);
				}
				
				// A date that cannot be parsed, or one already cached, stops processing, so the
				// first summary received for a date is kept.
				if (converted && !allSessionSummaries.ContainsKey(key))
				{
					string sessionDate = value;

					int summaryIndex, summaryIndexWithinCategory, summaryIndexWithinSubCategory;
					if (!summaryAttributes.TryGetValue("SessionIndex", out value)
					    || value == string.Empty
					    || !int.TryParse(value, out summaryIndex)
					    || !summaryAttributes.TryGetValue("SessionIndexWithinCategory", out value)
					    || value == string.Empty
					    || !int.TryParse(value, out summaryIndexWithinCategory)
					    || !summaryAttributes.TryGetValue("SessionIndexWithinSubCategory", out value)
					    || value == string.Empty
					    || !int.TryParse(value, out summaryIndexWithinSubCategory))
					{
						return;
					}
					// Rejects negative indexes and int.MaxValue; the latter would overflow the
					// index + 1 used when resizing the arrays below.
					if (summaryIndex < 0 || summaryIndex == int.MaxValue
					    || summaryIndexWithinCategory < 0 || summaryIndexWithinCategory == int.MaxValue
					    || summaryIndexWithinSubCategory < 0 || summaryIndexWithinSubCategory == int.MaxValue)
					{
						return;
					}

					string sessionType = string.Empty;
					string sessionSubType = string.Empty;
					string categoryName = string.Empty;
					string subCategoryName = string.Empty;

					summaryAttributes.TryGetValue(SVXml.ATT_SESSION_TYPE.ToString(), out sessionType);
					summaryAttributes.TryGetValue(SVXml.ATT_SESSION_SUBTYPE.ToString(), out sessionSubType);
					summaryAttributes.TryGetValue("Category", out categoryName);
					summaryAttributes.TryGetValue("SubCategory", out subCategoryName);

					string subSessionCountString;
					int subSessionCount = 0;
					// A missing, empty or unparsable SubSessionCount is stored as 0.
					if (summaryAttributes.TryGetValue("SubSessionCount", out subSessionCountString))
					{
						if (subSessionCountString == string.Empty || !int.TryParse(subSessionCountString, out subSessionCount))
						{
							subSessionCount = 0;
						}
					}

					// find category and sub-category object from names
					ITrainingCategoryManager client = SVClient.instance;
					ITrainingCategory category = client.FindCategory(categoryName);
					ITrainingCategoryItem subCategory = null;
					if (category != null)
					{
						subCategory = category.FindItem(subCategoryName);
					}


					// Grows the global array so the summary's SessionIndex is a valid slot; for
					// example index 7 with length 5 gives length 8.
					if (allSummariesArray == null || summaryIndex >= allSummariesArray.Length)
					{
						Array.Resize(ref allSummariesArray, summaryIndex + 1);
					}

					MutableSummary summary = null;
					int index = summaryIndex;
					// With a category filter, a matching summary goes to its within-item slot
					// (full filter) or within-category slot (partial filter). Reusing the slot's
					// object turns the Pending placeholder into the filled summary, and index
					// becomes the slot reported to listeners.
					if (!currentFilter.TrainingCategoryFilter.IsEmpty && subCategory != null)
					{
						if (currentFilter.TrainingCategoryFilter.IsFull)
						{
							if (currentFilter.TrainingCategoryFilter.TrainingCategoryItem.Equals(subCategory))
							{
								if (currentSessionSummaries == null || summaryIndexWithinSubCategory >= currentSessionSummaries.Length)
								{
									Array.Resize(ref currentSessionSummaries, summaryIndexWithinSubCategory + 1);
								}
								index = summaryIndexWithinSubCategory;
								summary = currentSessionSummaries[summaryIndexWithinSubCategory];
								if (summary == null)
								{
									summary = new MutableSummary();
									currentSessionSummaries[summaryIndexWithinSubCategory] = summary;
								}
							}
						}
						else if (currentFilter.TrainingCategoryFilter.TrainingCategory.Equals(subCategory.Category))
						{
							if (currentSessionSummaries == null || summaryIndexWithinCategory >= currentSessionSummaries.Length)
							{
								Array.Resize(ref currentSessionSummaries, summaryIndexWithinCategory + 1);
							}
							index = summaryIndexWithinCategory;
							summary = currentSessionSummaries[summaryIndexWithinCategory];
							if (summary == null)
							{
								summary = new MutableSummary();
								currentSessionSummaries[summaryIndexWithinCategory] = summary;
							}
						}
					}

					// Otherwise the object already in the global slot is reused, or a new one is
					// made when that slot is empty.
					if (summary == null)
					{
						summary = allSummariesArray[summaryIndex];
					}

					if (summary == null)
					{
						summary = new MutableSummary();
					}

					summary.TrainingCategoryItem = subCategory;
					summary.SessionIndex = summaryIndex;
					summary.SessionIndexWithinCategory = summaryIndexWithinCategory;
					summary.SessionIndexWithinSubCategory = summaryIndexWithinSubCategory;
					summary.SessionType = sessionType;
					summary.SessionSubType = sessionSubType;
					summary.SubSessionCount = subSessionCount;

					if (summaryAttributes.TryGetValue(SVXml.ATT_SESSION_NAME.ToString(), out value))
					{
						summary.SessionName = value;
					}

					if (summaryAttributes.TryGetValue(SVXml.ATT_FILENAME.ToString(), out value))
					{
						summary.FileName = value;
					}


					if (summaryAttributes.TryGetValue("Label", out value))
					{
						summary.Label = value;
					}
					if (summaryAttributes.TryGetValue("FeedbackType", out value))
					{
						summary.FeedbackType = value;
					}

					if (summaryAttributes.TryGetValue("Duration", out value))
					{
						if (value != string.Empty)
						{
							float duration = 0.0f;
							if (float.TryParse(value, out duration))
							{
								summary.Duration = duration;
							}
						}
					}

					Array statisticTypes = Enum.GetValues(typeof(StatisticType));
					for (int i = 0; i < statisticTypes.Length; ++i)
					{
						if (summaryAttributes.TryGetValue(statisticTypes.GetValue(i).ToString(), out value))
						{
							float statisticValue = 0f;
							// An empty value is stored as 0; a value that does not parse as a
							// float is skipped.
							if (string.IsNullOrEmpty(value) || float.TryParse(value, out statisticValue))
							{
								StatisticType statisticType = (StatisticType)statisticTypes.GetValue(i);
								summary.AddStatisticValue(statisticFeedback, statisticType, statisticValue);
							}
						}
					}


					// Marking Ready here lets OnCurrentCategoryChanged place this summary when a
					// later review uses the same cache.
					summary.CurrentState = Summary.State.Ready;

					summary.Date = key;
					summary.OriginalDateString = sessionDate;

					if (summary.FeedbackType != string.Empty)
					{
						FeedbackClass feedbackType = SVClient.instance.FindFeedbackClass(summary.FeedbackType);
						if (feedbackType != null)
						{
							summary.FeedbackTypeUserFriendlyName = feedbackType.UserFriendlyName;
						}
					}

					// The date key was checked as absent above, so Add does not meet a duplicate
					// here.
					allSessionSummaries.Add(key, summary);
					allSummariesArray[summaryIndex] = summary;

					if (state == State.Ready)
					{
						if (OnSummaryBecomeAvailable != null)
						{
							// Summaries whose category item could not be found are only announced
							// when the filter has no category.
							if (summary.TrainingCategoryItem != null || currentFilter.TrainingCategoryFilter.IsEmpty)
							{
								OnSummaryBecomeAvailable(index, summary);
							}
						}
					}
					// Frees a preload slot so CheckPreloadBatch can start the next batch once all
					// of the current batch's indexes are gone.
					for (int i = 0; i < pendingPreloadBatchSummaries.Count; ++i)
					{
						if (pendingPreloadBatchSummaries[i] == index)
						{
							pendingPreloadBatchSummaries.RemoveAt(i);
							break;
						}

					}
				}
			}
		}



		/// <summary>
		/// Token returned by SVTimer.AddSubscriber and passed back to RemoveSubscriber; null when
		/// no timer is subscribed.
		/// </summary>
		private static object timerEventSubscriber = null;
		/// <summary>
		/// Returning true presumably keeps the subscription. Only interval ticks advance
		/// preloading.
		/// </summary>
		static bool TimerEventHandler(SVTimer sender, SVTimer.EventType eventType)
		{
			if (eventType == SVTimer.EventType.IntervalElapsed)
			{
				CheckPreloadBatch();
			}
			return true;
		}
		public static Filter CurrentFilter
		{
			get { return currentFilter; }
		}
		
		/// <summary>
		/// Indexes requested by the current preload batch that have not arrived yet; cleared by
		/// BeginReview, EndReview and Clear.
		/// </summary>
		private static List<int> pendingPreloadBatchSummaries = new List<int>();
	}
}
