using System;
using UnityEngine;

using TeldeTix.SessionStatistics;

namespace TeldeTix.SessionReview
{
    /// <summary>
    /// A struct of options to filter the training sessions.
    /// </summary>
    public struct FilteringParameters : IEquatable<FilteringParameters>, IBasicFilteringParameters
    {
        /// <summary>
        /// Copies the backing fields, so an unset statistic feedback or count stays unset in the
        /// copy and is not fixed to its fallback value.
        /// </summary>
        public FilteringParameters(FilteringParameters other)
        {
            SessionFeedback = other.SessionFeedback;
            this.statisticFeedback = other.statisticFeedback;
            this.TrainingCategoryFilter = other.TrainingCategoryFilter;
            SessionStartIndex = other.SessionStartIndex;
            this.sessionCount = other.sessionCount;
        }

        /// <summary>
        /// Select sessions by feedback given by the athlete about the session.
        /// </summary>
        public string SessionFeedback { get; set; }

        /// <summary>
        /// Select statistics by feedback given by the athlete about the session.
        /// It allows athletes to give different feedback about the session,
        /// but a shared feedback about the sessions in the statistics.
        /// Falls back to the session feedback when not set.
        /// </summary>
        public string StatisticFeedback
        {
            // Null or empty falls back to SessionFeedback, so setting "" acts the same as never
            // setting it.
            get
            {
                if (string.IsNullOrEmpty(this.statisticFeedback))
                {
                    return SessionFeedback;
                }

                return this.statisticFeedback;
            }
            set
            {
                this.statisticFeedback = value;
            }
        }

        public TrainingCategoryFilter TrainingCategoryFilter { get; set; }

        /// <summary>
        /// Select a subset of sessions by index of training session.
        /// This is the 0 based index of the first session to include.
        /// </summary>
        public int SessionStartIndex { get; set; }

        /// <summary>
        /// Select a subset of sessions by count of training sessions.
        /// This is the max number of sessions to include.
        /// </summary>
        public int SessionCount
        {
            // An unset count means no limit.
            get
            {
                if (this.sessionCount == null)
                {
                    return int.MaxValue;
                }

                return this.sessionCount.Value;
            }
            set
            {
                this.sessionCount = value;
            }
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (!(obj is FilteringParameters))
            {
                return false;
            }

            var fp = (FilteringParameters)obj;
            return Equals(fp);
        }

        /// <summary>
        /// Compares effective values through the properties. An unset count equals an explicit
        /// int.MaxValue, and an unset statistic feedback equals one set to the session feedback.
        /// </summary>
        public bool Equals(FilteringParameters p)
        {
            if (SessionFeedback != p.SessionFeedback ||
                StatisticFeedback != p.StatisticFeedback ||
                !TrainingCategoryFilter.Equals(p.TrainingCategoryFilter) ||
                SessionStartIndex != p.SessionStartIndex ||
                SessionCount != p.SessionCount)
            {
                return false;
            }

            return true;
        }

        public override int GetHashCode()
        {
            // Uses the same effective values as Equals, so equal instances hash alike. When
            // StatisticFeedback falls back, the two identical string hashes cancel under XOR.
            int hashcode = this.SessionStartIndex ^ this.SessionCount;
            if (this.SessionFeedback != null)
            {
                hashcode ^= this.SessionFeedback.GetHashCode();
            }

            if (this.StatisticFeedback != null)
            {
                hashcode ^= this.StatisticFeedback.GetHashCode();
            }

            hashcode ^= this.TrainingCategoryFilter.GetHashCode();

            return hashcode;
        }

        /// <summary>
        /// Value equality, with the same rules as Equals.
        /// </summary>
        public static bool operator ==(FilteringParameters a, FilteringParameters b)
        {
            return a.Equals(b);
        }

        public static bool operator !=(FilteringParameters a, FilteringParameters b)
        {
            return !a.Equals(b);
        }

        private string statisticFeedback;
        private int? sessionCount;
    }
}
