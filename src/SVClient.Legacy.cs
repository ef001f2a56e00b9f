// Copies of SVClient members from the first commit that stand again, in the form their callers
// use, in the other SVClient files, or that cannot compile (the types they need exist nowhere).
// Kept out of the build: see README.md.
public partial class SVClient
{
    // From SVClient.Summaries.cs: the first DoRequestSummaries body, which names fields that exist nowhere (rewritten in SVClient.Summaries.cs).
        virtualDevice.RequestSessionReviewSummaries(appHandle, ActiveUser.instance.GetName(), basicParameters, convertedTrainingCategoryFilter, filteringParameters.SessionStartIndex, filteringParameters.SessionCount, filteringParameters.AscendingOrder);
        /// <summary>
        /// The four native strings are freed right after RequestSessionReviewSummaries returns. The
        /// polling loop below works only through virtualDevice and does not pass them again.
        /// </summary>
        BFBLibInterop.SVString.Free(ref basicParameters.SessionFeedbackClassName);
        BFBLibInterop.SVString.Free(ref basicParameters.StatisticFeedbackClassName);
        BFBLibInterop.SVString.Free(ref convertedTrainingCategoryFilter.TrainingCategoryName);
        BFBLibInterop.SVString.Free(ref convertedTrainingCategoryFilter.TrainingCategoryItemName);
        /// <summary>
        /// Polls the device until it reports the summaries as received. Nothing shown here bounds
        /// the wait: the loop only ends through the received branch.
        /// </summary>
        while (true)
        {
            // Each pass asks the device to fetch again before the flag is checked, so the flag
            // reflects the latest fetch.
            virtualDevice.FetchSessionReviewSummaries();
            if (virtualDevice.isSessionReviewSummariesReceived)

    // From SVClient.Summaries.cs: its end.

        var sessionReview = virtualDevice.sessionReviewSummaries;
        // Stays at its default value unless the review carries an error text.
        Error error = default(Error);
        // A non-empty error string marks the request as failed. A null or empty string is treated
        // as success.
        if (!string.IsNullOrEmpty(sessionReview.error))

    // From SVClient.Lifecycle.cs: Close through JNI (Android only).
        using (AndroidJavaClass jc = new AndroidJavaClass("com/unity3d/player/UnityPlayer"))
        {
            // The current activity is read from the static field of Unity's UnityPlayer Java
            // class. The Java method is then called on it.
            using (AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity"))
            {
                // The call takes no arguments and returns nothing. Both JNI wrappers are disposed
                // by the using blocks, even if the call throws.
                jo.Call("disconnectServiceFromDevice");
            }
        }


    // From SVClient.Lifecycle.cs: LoadDifficultyLevels through JNI (Android only).
        using (AndroidJavaClass jc = new AndroidJavaClass("com/unity3d/player/UnityPlayer"))
        {
            // Same activity lookup as in Close. The difficulty levels come back as a Java object
            // array.
            using (AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity"))
            {
                // The returned Java array is wrapped so that it is released when the inner using
                // block ends.
                using (AndroidJavaObject joo = jo.Call<AndroidJavaObject>("getDifficultyLevels"))
                {
                    // AndroidJNIHelper copies the Java string array into a managed string[]. The
                    // result can be null, which the next check allows for.
                    difficultyLevelStrings = AndroidJNIHelper.ConvertFromJNIArray<string[]>(joo.GetRawObject());

                    // On a null array, difficultyLevelStrings stays null and no level text is
                    // changed.
                    if (difficultyLevelStrings != null)
                    {
                        for (int i = 0; i < difficultyLevelStrings.Length; i++)
                        {
                            // Each non-breaking space (U+00A0) becomes an ordinary space, so later
                            // string matches against the level names see plain spaces.
                            difficultyLevelStrings[i] = difficultyLevelStrings[i].Replace('\u00A0', ' ');
                        }
                    }
                }
            }
        }


    // From SVClient.NativeTypes.cs: the decompiled iterators of RequestSubSessionReviewData (SVClient.cs) and DoRequestSummaries (SVClient.Summaries.cs).

	private sealed partial class RequestSubSessionReviewDataIterator : IEnumerator, IDisposable, IEnumerator<object>
	{
		/// <summary>
		/// With state 0, MoveNext yields null once and returns true. The native work therefore runs
		/// on the second call, state 1, which finishes it all in one pass and returns false.
		/// </summary>
		public bool MoveNext()
		{
			// The state is reset to -1 before any work. If anything throws or breaks out, a later
			// MoveNext finds no matching case and returns false.
			uint num = (uint)this.state;
			this.state = -1;
			switch (num)
			{
			// First step: nothing is read yet. Only the state is advanced.
			case 0U:
			{
				this.current = null;
				this.state = 1;
				return true;
			}
			// Second step: fetches the subsession list for one session file and merges it into the
			// review registered for that file.
			case 1U:
			{
				// The review must already be in client.subSessionReviews under this exact file
				// name. An unknown name is logged and the iterator ends without calling native
				// code.
				if (!this.client.subSessionReviews.TryGetValue(this.sessionFileName, out this.review))
				{
					UnityEngine.Debug.LogError("Unknown session filename detected while processing subsession review (" + this.sessionFileName + ")");
					break;
				}
				// All native handles are cleared before the try. FreeNativeResources in the
				// finally then releases only what this pass allocated.
				this.list = IntPtr.Zero;
				this.userName = default(SVString);
				this.fileName = default(SVString);
				this.id = default(SVString);
				try
				{
					// The user name and file name are always allocated. The id is allocated only
					// when a measurement ID was given.
					this.userName = SVString.Alloc(ActiveUser.instance.GetName());
					this.fileName = SVString.Alloc(this.sessionFileName);
					// An empty measurementId leaves id as the default SVString. In the same way,
					// the fourth argument is always passed as an empty SVString.
					if (!string.IsNullOrEmpty(this.measurementId))
					{
						this.id = SVString.Alloc(this.measurementId);
					}
					// Asks the native side for subsessionCount entries starting at
					// subsessionStartIndex. On success it fills list with a pointer to a native
					// list that must be released later.
					this.result = (BFBLibResult)SVClient.SVPrototypeApplicationGetSubsessionList(this.client.appHandle, this.userName, this.fileName, default(SVString), this.id, this.subsessionStartIndex, this.subsessionCount, out this.list);
					// A failing result ends the pass without reading list. The finally still frees
					// the strings and releases any list pointer that was set.
					if (!(bool)this.result)
					{
						break;
					}
					// A success that returns no list is treated like an empty one. The pass ends
					// with nothing merged.
					if (this.list == IntPtr.Zero)
					{
						break;
					}
					// Copies the list header, which holds the entry pointer and the entry count,
					// into a managed struct.
					this.subsessions = (SVClient.SVPrototypeApplicationSubsessionList)Marshal.PtrToStructure(this.list, typeof(SVClient.SVPrototypeApplicationSubsessionList));
					// Element sizes in bytes. They serve as strides for stepping through the
					// native arrays by pointer.
					this.subsessionSize = Marshal.SizeOf(typeof(SVClient.SVPrototypeApplicationSubsession));
					this.statisticListSize = Marshal.SizeOf(typeof(SVClient.SVPrototypeApplicationMeasurementStatisticList));
					this.statisticSize = Marshal.SizeOf(typeof(SVClient.SVPrototypeApplicationMeasurementStatisticData));
					this.iter = this.subsessions.Entries;
					// End pointer = Entries + Size × element size. For example, Size 3 with
					// 40-byte entries gives Entries + 120, which is one past the last entry.
					this.endIter = new IntPtr(this.subsessions.Entries.ToInt64() + (long)this.subsessions.Size * (long)this.subsessionSize);
					// Comparing pointers for equality means a Size of 0 runs the loop zero times.
					// It also relies on each step landing exactly on endIter.
					while (this.iter != this.endIter)
					{
						this.entry = (SVClient.SVPrototypeApplicationSubsession)Marshal.PtrToStructure(this.iter, typeof(SVClient.SVPrototypeApplicationSubsession));
						// The subsession name is held behind its own pointer. It is marshalled to
						// an SVString first, then converted to a managed string.
						this.name = (string)((SVString)Marshal.PtrToStructure(this.entry.Name, typeof(SVString)));
						// Subsessions are keyed by their index within the session. The first
						// sighting creates and stores one. Later passes reuse the stored object,
						// cast back to its mutable type.
						if (this.review[this.entry.IndexWithinSession] == null)
						{
							this.subsession = new MutableSubSessionReview.MutableSubSession(this.name);
							this.review.PutSubSession(this.entry.IndexWithinSession, this.subsession);
						}
						else
						{
							this.subsession = (this.review[this.entry.IndexWithinSession] as MutableSubSessionReview.MutableSubSession);
						}
						// Start time, end time and name are taken only while the subsession is
						// still pending. A subsession that has progressed keeps the values it
						// already holds.
						if (this.subsession.CurrentState == SubSessionReview.SubSession.State.Pending || this.subsession.CurrentState == SubSessionReview.SubSession.State.PendingPartialCompletion)
						{
							this.subsession.StartTime = (float)this.entry.StartTime;
							this.subsession.EndTime = (float)this.entry.EndTime;
							this.subsession.Name = this.name;
						}
						// measurementCount counts the measurements reported for this subsession. Entries with an
						// empty ID are not counted. It is compared with CompletedMeasurementsCount
						// afterwards to decide completeness.
						this.measurementCount = 0;
						// Each subsession carries its own table of per-measurement statistic
						// lists. The end pointer is built the same way as endIter.
						this.statisticListIter = this.entry.StatisticTable.Entries;
						this.statisticListEnd = new IntPtr(this.entry.StatisticTable.Entries.ToInt64() + (long)this.entry.StatisticTable.Size * (long)this.statisticListSize);
						while (this.statisticListIter != this.statisticListEnd)
						{
							this.statisticList = (SVClient.SVPrototypeApplicationMeasurementStatisticList)Marshal.PtrToStructure(this.statisticListIter, typeof(SVClient.SVPrototypeApplicationMeasurementStatisticList));
							this.statisticMeasurementId = (string)this.statisticList.MeasurementId;
							// A list with an empty measurement ID is skipped entirely: no
							// measurement is created, nothing is counted, and nothing is read.
							if (!string.IsNullOrEmpty(this.statisticMeasurementId))
							{
								// A measurement not seen before starts as Existent. One that was
								// waiting as Pending becomes PendingExistent, so the sweep below
								// does not mark it NonExistent.
								if (this.subsession[this.statisticMeasurementId] == null)
								{
									this.measurement = new MutableSubSessionReview.MutableSubSession.MutableMeasurement(this.statisticMeasurementId);
									this.measurement.CurrentState = SubSessionReview.SubSession.Measurement.State.Existent;
									this.subsession.AddMeasurement(this.measurement);
								}
								else
								{
									this.measurement = (this.subsession[this.statisticMeasurementId] as MutableSubSessionReview.MutableSubSession.MutableMeasurement);
									if (this.measurement.CurrentState == SubSessionReview.SubSession.Measurement.State.Pending)
									{
										this.measurement.CurrentState = SubSessionReview.SubSession.Measurement.State.PendingExistent;
									}
								}
								this.measurementCount++;
								// Only a list that has both an entry pointer and a non-zero size
								// marks the measurement Ready and supplies values. An empty list
								// leaves the measurement counted but not completed.
								if (this.statisticList.Entries != IntPtr.Zero && this.statisticList.Size != 0)
								{
									// The Ready check keeps repeated passes over the same
									// measurement from raising CompletedMeasurementsCount or the
									// review's counter more than once.
									if (this.measurement.CurrentState != SubSessionReview.SubSession.Measurement.State.Ready)
									{
										this.measurement.CurrentState = SubSessionReview.SubSession.Measurement.State.Ready;
										this.subsession.CompletedMeasurementsCount = this.subsession.CompletedMeasurementsCount + 1;
										this.review.IncrementMeasurementCounter(this.statisticMeasurementId);
									}
									this.statisticIter = this.statisticList.Entries;
									// Statistic entries are walked with the same stride pattern,
									// using statisticSize.
									this.statisticEnd = new IntPtr(this.statisticList.Entries.ToInt64() + (long)this.statisticList.Size * (long)this.statisticSize);
									while (this.statisticIter != this.statisticEnd)
									{
										this.statistic = (SVClient.SVPrototypeApplicationMeasurementStatisticData)Marshal.PtrToStructure(this.statisticIter, typeof(SVClient.SVPrototypeApplicationMeasurementStatisticData));
										this.statisticType = (string)this.statistic.StatisticType;
										// Entries with an empty statistic type are skipped.
										if (!string.IsNullOrEmpty(this.statisticType))
										{
											this.statisticKind = SVClient.GetSubSessionMeasurementStatisticFromString(this.statisticType);
											// A type whose kind maps to Statistic.Count is not
											// stored. Every other kind overwrites any earlier
											// value for that statistic.
											if (this.statisticKind != SubSessionReview.SubSession.Measurement.Statistic.Count)
											{
												this.measurement[this.statisticKind] = (float)this.statistic.StatisticValue;
											}
										}
										this.statisticIter = new IntPtr(this.statisticIter.ToInt64() + (long)this.statisticSize);
									}
									// When the native data has no Change value, it is derived as
									// End − Start, with a missing Start or End counting as 0. For
									// example, Start 12 and End 18 give 6. End 5 with no Start
									// gives 5.
									this.change = 0f;
									if (!this.measurement.TryGetValue(SubSessionReview.SubSession.Measurement.Statistic.Change, out this.change))
									{
										this.start = 0f;
										this.end = 0f;
										this.measurement.TryGetValue(SubSessionReview.SubSession.Measurement.Statistic.Start, out this.start);
										this.measurement.TryGetValue(SubSessionReview.SubSession.Measurement.Statistic.End, out this.end);
										this.measurement[SubSessionReview.SubSession.Measurement.Statistic.Change] = this.end - this.start;
									}
								}
							}
							// Advances to the next measurement's statistic list.
							this.statisticListIter = new IntPtr(this.statisticListIter.ToInt64() + (long)this.statisticListSize);
						}
						// After the table is merged, any measurement still Pending was not
						// reported in this pass and becomes NonExistent. PendingExistent and Ready
						// measurements are left as they are.
						this.measurementIndex = 0;
						while (this.measurementIndex < this.subsession.MeasurementCount)
						{
							this.measurementAtIndex = (this.subsession[this.measurementIndex] as MutableSubSessionReview.MutableSubSession.MutableMeasurement);
							if (this.measurementAtIndex.CurrentState == SubSessionReview.SubSession.Measurement.State.Pending)
							{
								this.measurementAtIndex.CurrentState = SubSessionReview.SubSession.Measurement.State.NonExistent;
							}
							this.measurementIndex++;
						}
						// The subsession is Complete once its completed count reaches the number
						// of IDs reported in this pass. For example, 3 reported with 2 Ready gives
						// PartiallyComplete. With 0 reported, the subsession counts as Complete.
						if (this.subsession.CompletedMeasurementsCount >= this.measurementCount)
						{
							// The review's completed count rises only on the transition into
							// Complete. The review itself turns Complete when that count reaches
							// SubSessionCount.
							if (this.subsession.CurrentState != SubSessionReview.SubSession.State.Complete)
							{
								this.subsession.CurrentState = SubSessionReview.SubSession.State.Complete;
								this.review.CompletedSubSessionsCount = this.review.CompletedSubSessionsCount + 1;
								if (this.review.CompletedSubSessionsCount >= this.review.SubSessionCount)
								{
									this.review.CurrentState = SVClient.AdvancedMutableSubSessionReview.State.Complete;
								}
							}
						}
						else
						{
							this.subsession.CurrentState = SubSessionReview.SubSession.State.PartiallyComplete;
						}
						// The pending result sets are rechecked after every subsession, not once
						// at the end, so they see each update as it is merged.
						this.review.CheckPendingResultSets();
						// Steps to the next subsession entry by one subsessionSize.
						this.iter = new IntPtr(this.iter.ToInt64() + (long)this.subsessionSize);
					}
				}
				finally
				{
					// Runs on every exit from the try, including the early breaks and exceptions,
					// so the strings and the native list are always released.
					this.FreeNativeResources();
				}
				this.state = -1;
				break;
			}
			}
			// Every path out of the second step ends here, so the iterator finishes after at most
			// two MoveNext calls.
			return false;
		}

		[DebuggerHidden]
		public void Dispose()
		{
			// Only marks the iterator as finished. No native resources are freed here, because the
			// second step allocates and frees within a single MoveNext.
			this.state = -1;
		}

		[DebuggerHidden]
		public void Reset()
		{
			// The iterator cannot be restarted. A new request needs a new instance.
			throw new NotSupportedException();
		}

		/// <summary>
		/// Each SVString goes through TryFree and the list is released only when non-null, so this
		/// is harmless for handles that were never allocated.
		/// </summary>
		private void FreeNativeResources()
		{
			SVString.TryFree(ref this.userName);
			SVString.TryFree(ref this.fileName);
			SVString.TryFree(ref this.id);
			if (this.list != IntPtr.Zero)
			{
				// Releases the list through the native release call with the same appHandle that
				// requested it. The handle is passed by reference.
				SVClient.SVPrototypeApplicationReleaseSubsessionList(this.client.appHandle, ref this.list);
			}
		}
	}

	private sealed partial class DoRequestSummariesIterator : IEnumerator, IDisposable, IEnumerator<object>
	{
		/// <summary>
		/// Native strings held across the iteration. FreeNativeResources releases them together
		/// with the basic-parameter and training-category strings.
		/// </summary>
		internal SVString userName;

		internal SVClient.SVPrototypeApplicationSessionFilterBasicParameters basicParameters;

		internal SVClient.SVPrototypeApplicationSessionFilterTrainingCategory convertedTrainingCategoryFilter;

		/// <summary>
		/// The native summary list. It must be released with
		/// SVPrototypeApplicationReleaseSessionSummaryList and is left alone while it is
		/// IntPtr.Zero.
		/// </summary>
		internal IntPtr summaryListHandle;

		internal TeldeTix.SessionReview.FilteringParameters filteringParameters;

		internal BFBLibResult result;

		internal SVClient.SVPrototypeApplicationSessionSummaryList summaryList;

		/// <summary>
		/// Byte sizes of one summary entry and one attribute entry, used as pointer strides.
		/// </summary>
		internal int summarySize;

		internal int attributeSize;

		internal Dictionary<string, string> summaryAttributes;

		/// <summary>
		/// Current position and end pointer while walking the native summary array.
		/// </summary>
		internal IntPtr iter;

		internal IntPtr endIter;

		internal SVClient.SVPrototypeApplicationSessionSummary summary;

		internal IntPtr attributeIter;

		internal IntPtr attributeEnd;

		internal SVClient.SVPrototypeApplicationSessionSummaryAttribute attribute;

		internal string gg;

		internal string gh;

		internal string gi;

		/// <summary>
		/// The iterator's position. It is read by Dispose to decide whether native resources are
		/// still held.
		/// </summary>
		internal int state;

		internal object current;

		internal TeldeTix.SessionReview.FilteringParameters initialFilteringParameters;

		internal SVClient client;

		/// <summary>
		/// Both Current properties return the same field, the last value yielded.
		/// </summary>
		object IEnumerator<object>.Current
		{
			[DebuggerHidden]
			get
			{
				return this.current;
			}
		}

		object IEnumerator.Current
		{
			[DebuggerHidden]
			get
			{
				return this.current;
			}
		}

		[DebuggerHidden]
		public void Dispose()
		{
			// The state is captured and then set to -1, so disposing twice frees nothing the
			// second time.
			uint num = (uint)this.state;
			this.state = -1;
			// Native resources are freed only when the iterator is disposed with state 1. In any
			// other state, Dispose releases nothing.
			if (num == 1U)
			{
				try
				{
				}
				finally
				{
					this.FreeNativeResources();
				}
			}
		}

		[DebuggerHidden]
		public void Reset()
		{
			// Resetting is not supported: callers start a new request instead.
			throw new NotSupportedException();
		}

		private void FreeNativeResources()
		{
			// The user string, the two feedback class names and the two training-category strings
			// are always passed to TryFree. The summary list is released only if a handle was
			// obtained.
			SVString.TryFree(ref this.userName);
			SVString.TryFree(ref this.basicParameters.SessionFeedbackClassName);
			SVString.TryFree(ref this.basicParameters.StatisticFeedbackClassName);
			SVString.TryFree(ref this.convertedTrainingCategoryFilter.TrainingCategoryName);
			SVString.TryFree(ref this.convertedTrainingCategoryFilter.TrainingCategoryItemName);
			if (this.summaryListHandle != IntPtr.Zero)
			{
				SVClient.SVPrototypeApplicationReleaseSessionSummaryList(this.client.appHandle, ref this.summaryListHandle);
			}
		}
	}

    // From SVClient.NativeMethods.cs: the summary attribute monikers, which need the missing TeldeTix.Alive.Session.SessionAttributeContract, and the first, empty link-property tables.
    private readonly static IDictionary<string, string> SummaryAttributeMonikers = new Dictionary<string, string>
    {
        { "path", "filePath" },
        { "date", "dateTime" },
        { "dateTime", "dateTime" },
        { "protocolType", "feedbackType" },
        { "protocolSubtype", "feedbackSubtype" },
        { "classname", "classname" },
        { "channels", "classname" },
        { "effectiveness", "effectiveness" },
        { "time", "durationInSeconds" },
        { "comments", "comments" },
        { "tags", "tags" },
        { "isBreath", Alive.Session.SessionAttributeContract.IS_BREATH },
        { "breathRateMinimum", Alive.Session.SessionAttributeContract.ASSISTED_BREATH_RATE_MINIMUM },
        { "breathRateAverage", Alive.Session.SessionAttributeContract.ASSISTED_BREATH_RATE_AVERAGE },
        { "breathRateMaximum", Alive.Session.SessionAttributeContract.ASSISTED_BREATH_RATE_MAXIMUM },
        { "overallSuccess", Alive.Session.SessionAttributeContract.OVERALL_SUCCESS },
        { "avgBreathSmoothness", Alive.Session.SessionAttributeContract.BREATH_SMOOTHNESS_AVERAGE },
        { "avgBreathAmplitude", Alive.Session.SessionAttributeContract.ASSISTED_BREATH_AMPLITUDE_AVERAGE },
        { "avgBreathIndex", Alive.Session.SessionAttributeContract.ASSISTED_BREATH_INDEX_AVERAGE },
        { "maxLowBreathSmoothness", Alive.Session.SessionAttributeContract.BREATH_SMOOTHNESS_LOW_MAXIMUM },
        { "maxHighBreathSmoothness", Alive.Session.SessionAttributeContract.BREATH_SMOOTHNESS_HIGH_MAXIMUM },
        { "avgLowBreathSmoothness", Alive.Session.SessionAttributeContract.BREATH_SMOOTHNESS_LOW_AVERAGE },
        { "avgHighBreathSmoothness", Alive.Session.SessionAttributeContract.BREATH_SMOOTHNESS_HIGH_AVERAGE },
        { "sequenceNum", "sequenceNumber" },
        { "lowestSecondsPerBreath", Alive.Session.SessionAttributeContract.ASSISTED_BREATH_INTERVAL_MINIMUM },
        { "highestSecondsPerBreath", Alive.Session.SessionAttributeContract.ASSISTED_BREATH_INTERVAL_MAXIMUM },
        { "averageSecondsPerBreath", Alive.Session.SessionAttributeContract.ASSISTED_BREATH_INTERVAL_AVERAGE },
        { "breathSmoothnessMinimum", Alive.Session.SessionAttributeContract.BREATH_SMOOTHNESS_MINIMUM },
        { "breathSmoothnessAverage", Alive.Session.SessionAttributeContract.BREATH_SMOOTHNESS_AVERAGE },
        { "breathSmoothnessMaximum", Alive.Session.SessionAttributeContract.BREATH_SMOOTHNESS_MAXIMUM },
        { "breathAmplitudeMinimum", Alive.Session.SessionAttributeContract.ASSISTED_BREATH_AMPLITUDE_MINIMUM },
        { "breathAmplitudeAverage", Alive.Session.SessionAttributeContract.ASSISTED_BREATH_AMPLITUDE_AVERAGE },
        { "breathAmplitudeMaximum", Alive.Session.SessionAttributeContract.ASSISTED_BREATH_AMPLITUDE_MAXIMUM },
        { "durationInSeconds", Alive.Session.SessionAttributeContract.DURATION_SECONDS },
        { "longestPauseInSeconds", Alive.Session.SessionAttributeContract.LONGEST_PAUSE_SECONDS },
        { "calories", Alive.Session.SessionAttributeContract.CALORIES_BURNED },
        { "feedbackSubtype", Alive.Session.SessionAttributeContract.FEEDBACK_SUBTYPE },
        { "feedbackType", Alive.Session.SessionAttributeContract.FEEDBACK_TYPE },
        { "filePath", Alive.Session.SessionAttributeContract.FILE_PATH },
        { "heartRateMinimum", Alive.Session.SessionAttributeContract.HEART_RATE_MINIMUM },
        { "heartRateAverage", Alive.Session.SessionAttributeContract.HEART_RATE_AVERAGE },
        { "heartRateMaximum", Alive.Session.SessionAttributeContract.HEART_RATE_MAXIMUM },
        { "sessionSubtype", Alive.Session.SessionAttributeContract.SESSION_SUBTYPE },
        { "sessionType", Alive.Session.SessionAttributeContract.SESSION_TYPE },
        { "trainingCategory", Alive.Session.SessionAttributeContract.TRAINING_CATEGORY },
        { "user", Alive.Session.SessionAttributeContract.USER_NAME }
    };
    

    // From SVClient.NativeMethods.cs: the legacy events, delegates and classes, whose names SVClient.cs and SVClient.NativeTypes.cs hold.
    [Obsolete("This is an anti-pattern which exists only for legacy reasons, and SHALL go away soon!")]
    public class HeartBeatEvent 
    {
        /// <summary>
        /// Timestamp
        /// </summary>
        public long system;

        /// <summary>
        /// Client event code
        /// </summary>
        public int op;

        /// <summary>
        /// Interested database
        /// </summary>
        public string db;

        /// <summary>
        /// Interested Mongo DB Collection
        /// </summary>
        public string col;

        /// <summary>
        /// Secondary text associated with event
        /// </summary>
        public string dat;

        /// <summary>
        /// Document ID associated with event
        /// </summary>
        public string docid;

    }

    // Marked obsolete like HeartBeatEvent. Its only field is the current user's name.
    [Obsolete("This is an anti-pattern which exists only for legacy reasons, and SHALL go away soon!")]
    public class UserSystemEvent
    {
        /// <summary>
        /// Name of the current user
        /// </summary>
        public string user;
    }

    // Marked obsolete with the same message as the two event classes above.
    [Obsolete("This is an anti-pattern which exists only for legacy reasons, and SHALL go away soon!")]
    public class NewSessionEvent

    // From SVClient.NativeMethods.cs: GetSummaryFieldOffsetMap, which needs the missing SVPrototypeApplicationSessionSummaryData.
            summaryFieldOffsetMap = new Dictionary<string, int>
            {
                { "dateTime", Marshal.OffsetOf(typeof(SVPrototypeApplicationSessionSummaryData), "dateTime").ToInt32() },
                { "filePath", Marshal.OffsetOf(typeof(SVPrototypeApplicationSessionSummaryData), "filePath").ToInt32() },
                { Alive.Session.SessionAttributeContract.USER_NAME, Marshal.OffsetOf(typeof(SVPrototypeApplicationSessionSummaryData), "user").ToInt32() },
                { "classname", Marshal.OffsetOf(typeof(SVPrototypeApplicationSessionSummaryData), "classname").ToInt32() },
                { Alive.Session.SessionAttributeContract.FEEDBACK_TYPE, Marshal.OffsetOf(typeof(SVPrototypeApplicationSessionSummaryData), "feedbackType").ToInt32() },
                { Alive.Session.SessionAttributeContract.FEEDBACK_SUBTYPE, Marshal.OffsetOf(typeof(SVPrototypeApplicationSessionSummaryData), "feedbackSubtype").ToInt32() },
                { Alive.Session.SessionAttributeContract.SESSION_TYPE, Marshal.OffsetOf(typeof(SVPrototypeApplicationSessionSummaryData), "sessionType").ToInt32() },
                { Alive.Session.SessionAttributeContract.SESSION_SUBTYPE, Marshal.OffsetOf(typeof(SVPrototypeApplicationSessionSummaryData), "sessionSubtype").ToInt32() },
                { Alive.Session.SessionAttributeContract.TRAINING_CATEGORY, Marshal.OffsetOf(typeof(SVPrototypeApplicationSessionSummaryData), "trainingCategory").ToInt32() },
                { "effectiveness", Marshal.OffsetOf(typeof(SVPrototypeApplicationSessionSummaryData), "effectiveness").ToInt32() },
                { "tags", Marshal.OffsetOf(typeof(SVPrototypeApplicationSessionSummaryData), "tags").ToInt32() },
                { "comments", Marshal.OffsetOf(typeof(SVPrototypeApplicationSessionSummaryData), "comments").ToInt32() },
                { Alive.Session.SessionAttributeContract.DURATION_SECONDS, Marshal.OffsetOf(typeof(SVPrototypeApplicationSessionSummaryData), "time").ToInt32() },
                { Alive.Session.SessionAttributeContract.IS_BREATH, Marshal.OffsetOf(typeof(SVPrototypeApplicationSessionSummaryData), "isBreath").ToInt32() },
                { Alive.Session.SessionAttributeContract.ASSISTED_BREATH_RATE_MINIMUM, Marshal.OffsetOf(typeof(SVPrototypeApplicationSessionSummaryData), "breathRateMinimum").ToInt32() },
                { Alive.Session.SessionAttributeContract.ASSISTED_BREATH_RATE_AVERAGE, Marshal.OffsetOf(typeof(SVPrototypeApplicationSessionSummaryData), "breathRateAverage").ToInt32() },
                { Alive.Session.SessionAttributeContract.ASSISTED_BREATH_RATE_MAXIMUM, Marshal.OffsetOf(typeof(SVPrototypeApplicationSessionSummaryData), "breathRateMaximum").ToInt32() },
                { Alive.Session.SessionAttributeContract.ASSISTED_BREATH_INTERVAL_MINIMUM, Marshal.OffsetOf(typeof(SVPrototypeApplicationSessionSummaryData), "lowestSecondsPerBreath").ToInt32() },
                { Alive.Session.SessionAttributeContract.ASSISTED_BREATH_INTERVAL_MAXIMUM, Marshal.OffsetOf(typeof(SVPrototypeApplicationSessionSummaryData), "highestSecondsPerBreath").ToInt32() },
                { Alive.Session.SessionAttributeContract.ASSISTED_BREATH_INTERVAL_AVERAGE, Marshal.OffsetOf(typeof(SVPrototypeApplicationSessionSummaryData), "averageSecondsPerBreath").ToInt32() },
                { Alive.Session.SessionAttributeContract.OVERALL_SUCCESS, Marshal.OffsetOf(typeof(SVPrototypeApplicationSessionSummaryData), "overallSuccess").ToInt32() },
                { Alive.Session.SessionAttributeContract.BREATH_SMOOTHNESS_MINIMUM, Marshal.OffsetOf(typeof(SVPrototypeApplicationSessionSummaryData), "breathSmoothnessMinimum").ToInt32() },
                { Alive.Session.SessionAttributeContract.BREATH_SMOOTHNESS_AVERAGE, Marshal.OffsetOf(typeof(SVPrototypeApplicationSessionSummaryData), "breathSmoothnessAverage").ToInt32() },
                { Alive.Session.SessionAttributeContract.BREATH_SMOOTHNESS_MAXIMUM, Marshal.OffsetOf(typeof(SVPrototypeApplicationSessionSummaryData), "breathSmoothnessMaximum").ToInt32() },
                { Alive.Session.SessionAttributeContract.ASSISTED_BREATH_AMPLITUDE_MINIMUM, Marshal.OffsetOf(typeof(SVPrototypeApplicationSessionSummaryData), "breathAmplitudeMinimum").ToInt32() },
                { Alive.Session.SessionAttributeContract.ASSISTED_BREATH_AMPLITUDE_AVERAGE, Marshal.OffsetOf(typeof(SVPrototypeApplicationSessionSummaryData), "breathAmplitudeAverage").ToInt32() },
                { Alive.Session.SessionAttributeContract.ASSISTED_BREATH_AMPLITUDE_MAXIMUM, Marshal.OffsetOf(typeof(SVPrototypeApplicationSessionSummaryData), "breathAmplitudeMaximum").ToInt32() },
                { Alive.Session.SessionAttributeContract.CALORIES_BURNED, Marshal.OffsetOf(typeof(SVPrototypeApplicationSessionSummaryData), "calories").ToInt32() },
                { Alive.Session.SessionAttributeContract.HEART_RATE_MINIMUM, Marshal.OffsetOf(typeof(SVPrototypeApplicationSessionSummaryData), "hearRateMinimum").ToInt32() },
                { Alive.Session.SessionAttributeContract.HEART_RATE_AVERAGE, Marshal.OffsetOf(typeof(SVPrototypeApplicationSessionSummaryData), "heartRateAverage").ToInt32() },
                { Alive.Session.SessionAttributeContract.HEART_RATE_MAXIMUM, Marshal.OffsetOf(typeof(SVPrototypeApplicationSessionSummaryData), "heartRateMaximum").ToInt32() }
            };
        }

        /// <summary>
        /// Keys are summary attribute names. Values are the byte offsets of the matching fields in
        /// the marshalled SVPrototypeApplicationSessionSummaryData, found with Marshal.OffsetOf, so
        /// a field can be read at the summary's base pointer plus its offset.
        /// </summary>
        return summaryFieldOffsetMap;

}
