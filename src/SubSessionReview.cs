/*
 * Defines the abstract model of a reviewed session made of sub-sessions, each holding measurements
 * that map statistics to float values, plus a ResultSet record for queries. Subclasses supply
 * sub-session and measurement lookup, ProcessQuery, which turns a sub-session name and a
 * measurement ID into a ResultSet, and Advance and CanAdvance, which take that ResultSet back.
 * Each concrete property reads a protected field or the statistics dictionary, so derived classes
 * fill in all state.
 */
using System.Collections.Generic;

public abstract class SubSessionReview
{
    /// <summary>
    /// Separate from the abstract SubSessionCount; nothing in this class writes it, so it stays 0
    /// unless a subclass sets it.
    /// </summary>
    protected int actualSubSessionCount = 0;
    protected string sessionFileName = string.Empty;

    public int ActualSubSessionCount
    {
        get { return actualSubSessionCount; }
        // The private setter stores nothing; this value changes only when a derived class writes
        // actualSubSessionCount.
        private set {}
    }

    public string SessionFileName
    {
        get { return sessionFileName; }
        private set {}
    }

    public abstract SubSession this[int index]
    {
        get;
    }

    public abstract int SubSessionCount
    {
        get;
    }
    
    public abstract ResultSet ProcessQuery(string subSessionName, string measurementID);
    public abstract bool Advance(ResultSet resultSet);
    public abstract bool CanAdvance(ResultSet resultSet);

    public abstract class SubSession
    {
        /// <summary>
        /// Values run from None to Complete, with a pending step before partial completion and
        /// another before full completion.
        /// </summary>
        public enum State
        {
            None,
            PendingPartialCompletion,
            PartiallyComplete,
            PendingCompletion,
            Complete
        }

        protected float startTime = 0.0f;
        protected float endTime = 0.0f;

        protected string name = string.Empty;
        protected string emotion = string.Empty;

        /// <summary>
        /// Every sub-session starts in None until a derived class moves it on.
        /// </summary>
        protected State currentState = State.None;

        public string Name
        {
            get { return name; }
            private set {}
        }

        public string Emotion
        {
            get { return emotion; }
            private set {}
        }

        public float StartTime
        {
            get { return startTime; }
            private set {}
        }

        public float EndTime
        {
            get { return endTime; }
            private set {}
        }

        public State CurrentState
        {
            get { return currentState; }
            private set {}
        }

        /// <summary>
        /// Lookup works both by measurement ID and by position; ContainsMeasurement and
        /// GetMeasurementIndex link the two forms.
        /// </summary>
        public abstract Measurement this[string measurementID]
        {
            get;
        }

        public abstract Measurement this[int index]
        {
            get;
        }

        public abstract int MeasurementCount
        {
            get;
        }

        public abstract bool ContainsMeasurement(string measurementID);
        public abstract int GetMeasurementIndex(string measurementID);

        public class Measurement
        {
            public enum State
            {
                None,
                Pending,
                PendingExistent,
                NonExistent,
                Existent,
                Ready
            }

            /// <summary>
            /// Count is also the statistic a new ResultSet reports by default.
            /// </summary>
            public enum Statistic
            {
                Average,
                Max,
                Min,
                Start,
                End,
                Change,
                Count
            }

            protected string name = string.Empty;
            /// <summary>
            /// Starts empty and nothing here adds entries, so derived classes must fill it before
            /// the statistic indexer is read.
            /// </summary>
            protected Dictionary<Statistic, float> statistics = new Dictionary<Statistic, float>();

            protected State currentState = State.None;

            public string Name
            {
                get { return name; }
                private set {}
            }

            public State CurrentState
            {
                get { return currentState; }
                private set {}
            }

            public float this[Statistic stat]
            {
                // The Dictionary indexer throws KeyNotFoundException when the statistic is absent.
                get { return statistics[stat]; }
                private set {}
            }

            /// <summary>
            /// Use this to test for a statistic without an exception; on a miss it returns false
            /// and sets result to 0.
            /// </summary>
            public bool TryGetValue(Statistic stat, out float result)
            {
                return statistics.TryGetValue(stat, out result);
            }            
        }
    }
    /// <summary>
    /// Every field is protected and has a default, and Ready starts false, so only a derived result
    /// type can mark a result as filled.
    /// </summary>
    public class ResultSet
    {
        protected bool ready = false;
        protected float statisticValue = 0.0f;
        protected float subSessionStartTime = 0.0f;
        protected float subSessionEndTime = 0.0f;
        /// <summary>
        /// Defaults to 0, the same as the first sub-session's index, so this value alone cannot
        /// tell a fresh result from a real one.
        /// </summary>
        protected int subSessionIndex = 0;

        protected string subSessionName = string.Empty;
        protected string measurementID = string.Empty;
        protected SubSession.Measurement.Statistic statistic = SubSession.Measurement.Statistic.Count;
        protected string subSessionEmotion = string.Empty;

        public bool Ready
        {
            get { return ready; }
            private set {}
        }

        public string SubSessionName
        {
            get { return subSessionName; }
            private set {}
        }

        public string MeasurementID
        {
            get { return measurementID; }
            private set {}
        }

        public SubSession.Measurement.Statistic Statistic
        {
            get { return statistic; }
            private set {}
        }

        public float StatisticValue
        {
            get { return statisticValue; }
            private set {}
        }

        public string SubSessionEmotion
        {
            get { return subSessionEmotion; }
            private set {}
        }

        public float SubSessionStartTime
        {
            get { return subSessionStartTime; }
            private set {}
        }

        public float SubSessionEndTime
        {
            get { return subSessionEndTime; }
            private set {}
        }

        public int SubSessionIndex
        {
            get { return subSessionIndex; }
            private set {}
        }
    }
}
