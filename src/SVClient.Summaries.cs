/*
 * Turns session statistic and session summary requests into calls on the native engine, passing
 * marshalled strings and structs. The three RequestStatistics overloads check their feedback
 * classes and filter, and hand an empty filter to the overload taking IBasicFilteringParameters.
 * Otherwise each overload finds or creates a per-filter dictionary keyed by statistic parameter
 * and fills it with one engine query per parameter, calling TryFree in finally blocks on each
 * native string it may have allocated. RequestSummaries checks its input and starts a coroutine.
 * After one frame, that coroutine walks a native summary list by pointer arithmetic and passes
 * each summary to SessionReview.AddSummary as a name/value dictionary. The other members reload
 * the feedback set, reassign or send the active user's feedback, apply default calibration, and
 * store the session audio mode in PlayerPrefs.
 */
using System.Collections.Generic;

using TeldeTix;
using TeldeTix.Activation;
using TeldeTix.Alive.Links.Enumeration;
using TeldeTix.Biofeedback;
using TeldeTix.Extensions;
using TeldeTix.Input;
using TeldeTix.Links;
using TeldeTix.Links.Enumeration;
using TeldeTix.Session;
using System.Runtime.InteropServices;
using BFBLibInterop = TeldeTix.BFBLibInterop;
using SessionReview = TeldeTix.SessionReview;
using SessionStatistics = TeldeTix.SessionStatistics;

public partial class SVClient : Singleton<SVClient>,
                        System.Collections.IEnumerable,
                        IEnumerable<Measurement>,
                        IKeyboardMonitor,
                        IFeedbackActivationManager, IProductActivationManager,
                        IBreathPacer,
                        IFeedbackClassRegistry,
                        IDeviceManager, IMeasurementRegistry,
                        ITrainingCategoryManager,
                        IEnumerable<LinkPropertyProviderRegistryEntry<GenericLinkProperty>>,
                        ILinkPropertyProvider<GenericLinkProperty>,
                        ILinkPropertyProvider<UtilLinkProperty>,
                        ILinkPropertyProviderRegistry<GenericLinkProperty>,
                        ISessionManager,
                        ILinkPropertyProvider<LegacyLinkProperty>,
                        ILinkPropertyProviderRegistry<FeedbackLinkProperty>,
                        IEnumerable<LinkPropertyProviderRegistryEntry<FeedbackLinkProperty>>,
                        ILinkPropertyProvider<FeedbackLinkProperty>,
                        SessionStatistics.ISessionStatisticProvider
{
    /// <summary>
    /// Handles a filter naming at most one training category and one of its items. Results are not
    /// returned; they are written into the dictionary stored in sessionStatisticsByCategory for
    /// this filter, one entry per statistic parameter.
    /// </summary>
    public void RequestStatistics(SessionStatistics.TrainingCategoryFilteringParameters filteringParameters, SessionStatistics.StatisticParameter[] statisticParameters)
    {
        // An empty parameter array returns before any check or cache change; there is nothing to
        // query.
        if (statisticParameters.Length == 0)
        {
            return;
        }

        // A null session feedback means no filtering by it. A non-null one must be a registered
        // feedback class, or the whole request is dropped with an error log and the cache is left
        // as it was.
        if (filteringParameters.SessionFeedback != null && !this.HasFeedbackClass(filteringParameters.SessionFeedback))
        {
            UnityEngine.Debug.LogError("Invalid session feedback object");
            return;
        }

        if (filteringParameters.StatisticFeedback != null && !this.HasFeedbackClass(filteringParameters.StatisticFeedback))
        {
            UnityEngine.Debug.LogError("Invalid statistic feedback object");
            return;
        }

        // The category must be one known to this registry, not merely an object of the right type.
        if (filteringParameters.TrainingCategoryFilter.TrainingCategory != null && !this.CategoryExists(filteringParameters.TrainingCategoryFilter.TrainingCategory))
        {
            UnityEngine.Debug.LogError("Invalid category object");
            return;
        }

        // The item is checked against the filter's own category, so an item belonging to a
        // different category is rejected.
        if (filteringParameters.TrainingCategoryFilter.TrainingCategoryItem != null && !filteringParameters.TrainingCategoryFilter.TrainingCategory.ItemExists(filteringParameters.TrainingCategoryFilter.TrainingCategoryItem))
        {
            UnityEngine.Debug.LogError("Invalid category item object");
            return;
        }

        // With neither category nor item set, this is a plain basic filter. The cast makes the
        // call bind to the IBasicFilteringParameters overload; without it the call would bind back
        // to this method.
        if (filteringParameters.TrainingCategoryFilter.TrainingCategory == null && filteringParameters.TrainingCategoryFilter.TrainingCategoryItem == null)
        {
            RequestStatistics((SessionStatistics.IBasicFilteringParameters)filteringParameters, statisticParameters);
            return;
        }

        Dictionary<SessionStatistics.StatisticParameter, RequestResult<SessionStatistics.StatisticData>> storedStatistics;
        // Each distinct filter gets its own result dictionary. It is created on the first request
        // and reused afterwards, so later requests overwrite or remove entries in the same
        // dictionary.
        if (!sessionStatisticsByCategory.TryGetValue(filteringParameters, out storedStatistics))
        {
            storedStatistics = new Dictionary<SessionStatistics.StatisticParameter, RequestResult<SessionStatistics.StatisticData>>();
            sessionStatisticsByCategory.Add(filteringParameters, storedStatistics);
        }

        // All native handles are declared before the try and start as default, so the finally
        // block can release whichever ones were reached before a failure.
        BFBLibInterop.SVString userName = default(BFBLibInterop.SVString);
        BFBLibInterop.SVString method = default(BFBLibInterop.SVString);
        BFBLibInterop.SVString type = default(BFBLibInterop.SVString);
        SVPrototypeApplicationSessionStatisticLimit limit = default(SVPrototypeApplicationSessionStatisticLimit);
        SVPrototypeApplicationSessionFilterBasicParameters basicParameters = default(SVPrototypeApplicationSessionFilterBasicParameters);
        SVPrototypeApplicationSessionFilterTrainingCategory filter = default(SVPrototypeApplicationSessionFilterTrainingCategory);

        try
        {
            userName = BFBLibInterop.SVString.Alloc(ActiveUser.instance.GetName());
            // The converted basic parameters carry native strings for the two feedback class
            // names, which are released through their fields in the finally block.
            basicParameters = ConvertFilteringParameters(filteringParameters);
            filter = ConvertTrainingCategoryFilter(filteringParameters.TrainingCategoryFilter);

            for (int i = 0; i < statisticParameters.Length; i++)
            {
                // A parameter that does not pass CheckStatisticParameter for the statistic
                // feedback has any earlier result removed, so a stale value from a previous
                // request cannot remain.
                if (!CheckStatisticParameter(filteringParameters.StatisticFeedback, statisticParameters[i]))
                {
                    storedStatistics.Remove(statisticParameters[i]);
                    continue;
                }

                SVPrototypeApplicationSessionStatisticData outStatistic = default(SVPrototypeApplicationSessionStatisticData);
                // Method and type are passed to the engine as the text produced by their ToString
                // calls.
                method = BFBLibInterop.SVString.Alloc(statisticParameters[i].Method.ToString());
                type = BFBLibInterop.SVString.Alloc(statisticParameters[i].Type.ToString());
                BFBLibResult result;
                // Any order modifier other than None selects the engine's limit variant. The
                // limit's OrderModifier string is freed right after that call, and again through
                // TryFree in finally in case the call throws.
                if (statisticParameters[i].OrderModifier != SessionStatistics.StatisticOrderModifier.None)
                {
                    limit = ConvertLimit(statisticParameters[i]);
                    result = SVPrototypeApplicationGetSessionStatisticByTrainingCategoryWithLimit(appHandle, userName, method, type, limit, basicParameters, filter, out outStatistic);
                    BFBLibInterop.SVString.Free(ref limit.OrderModifier);
                }
                else
                {
                    result = SVPrototypeApplicationGetSessionStatisticByTrainingCategory(appHandle, userName, method, type, basicParameters, filter, out outStatistic);
                }
                // Method and type are freed on every iteration, so only one pair of these strings
                // is live at a time however many parameters are queried.
                BFBLibInterop.SVString.Free(ref method);
                BFBLibInterop.SVString.Free(ref type);

                // A failed engine call removes the entry rather than keeping an older value.
                if (!result)
                {
                    storedStatistics.Remove(statisticParameters[i]);
                    continue;
                }

                // A successful call with no data (IsSet false) stores a default StatisticData.
                // That separates "queried, nothing found" from a missing entry, which means failed
                // or invalid. The engine's value is narrowed to float.
                storedStatistics[statisticParameters[i]] = outStatistic.IsSet ? new SessionStatistics.StatisticData((float)outStatistic.Value, outStatistic.SampleCount) : default(SessionStatistics.StatisticData);
            }
        }
        catch (System.Exception)
        {
            // On any exception, the entry for every requested parameter is removed, including ones
            // already filled this call, so the dictionary never holds a half-updated mix. The
            // exception is then rethrown unchanged.
            for (int i = 0; i < statisticParameters.Length; i++)
            {
                storedStatistics.Remove(statisticParameters[i]);
            }
            throw;
        }
        finally
        {
            BFBLibInterop.SVString.TryFree(ref userName);
            BFBLibInterop.SVString.TryFree(ref method);
            BFBLibInterop.SVString.TryFree(ref type);
            BFBLibInterop.SVString.TryFree(ref limit.OrderModifier);
            BFBLibInterop.SVString.TryFree(ref basicParameters.SessionFeedbackClassName);
            BFBLibInterop.SVString.TryFree(ref basicParameters.StatisticFeedbackClassName);
            BFBLibInterop.SVString.TryFree(ref filter.TrainingCategoryName);
            BFBLibInterop.SVString.TryFree(ref filter.TrainingCategoryItemName);
        }
    }

    /// <summary>
    /// Same flow as the category overload, but the filter is a session type with an optional
    /// subtype, and results go to sessionStatisticsBySessionType.
    /// </summary>
    public void RequestStatistics(SessionStatistics.SessionTypeFilteringParameters filteringParameters, SessionStatistics.StatisticParameter[] statisticParameters)
    {
        if (statisticParameters.Length == 0)
        {
            return;
        }

        if (filteringParameters.SessionFeedback != null && !this.HasFeedbackClass(filteringParameters.SessionFeedback))
        {
            UnityEngine.Debug.LogError("Invalid session feedback object");
            return;
        }

        if (filteringParameters.StatisticFeedback != null && !this.HasFeedbackClass(filteringParameters.StatisticFeedback))
        {
            UnityEngine.Debug.LogError("Invalid statistic feedback object");
            return;
        }

        if (filteringParameters.SessionTypeFilter.SessionType != null)
        {
            // Null means "do not filter by type", but an empty string is rejected outright.
            if (filteringParameters.SessionTypeFilter.SessionType == string.Empty)
            {
                UnityEngine.Debug.LogError("Session type is empty");
                return;
            }
        }

        if (filteringParameters.SessionTypeFilter.SessionSubtype != null)
        {
            // A subtype only has meaning under a type, so a subtype given without a type aborts
            // the request.
            if (filteringParameters.SessionTypeFilter.SessionType == null)
            {
                UnityEngine.Debug.LogError("Session type is missing");
                return;
            }
        }

        // With neither type nor subtype set, the request is handed to the basic-filter overload
        // via the cast, exactly as in the category overload.
        if (filteringParameters.SessionTypeFilter.SessionType == null && filteringParameters.SessionTypeFilter.SessionSubtype == null)
        {
            RequestStatistics((SessionStatistics.IBasicFilteringParameters)filteringParameters, statisticParameters);
            return;
        }

        Dictionary<SessionStatistics.StatisticParameter, RequestResult<SessionStatistics.StatisticData>> storedStatistics;
        // Results are kept per distinct session-type filter, separate from the category caches.
        if (!sessionStatisticsBySessionType.TryGetValue(filteringParameters, out storedStatistics))
        {
            storedStatistics = new Dictionary<SessionStatistics.StatisticParameter, RequestResult<SessionStatistics.StatisticData>>();
            sessionStatisticsBySessionType.Add(filteringParameters, storedStatistics);
        }

        BFBLibInterop.SVString userName = default(BFBLibInterop.SVString);
        BFBLibInterop.SVString method = default(BFBLibInterop.SVString);
        BFBLibInterop.SVString type = default(BFBLibInterop.SVString);
        SVPrototypeApplicationSessionStatisticLimit limit = default(SVPrototypeApplicationSessionStatisticLimit);
        SVPrototypeApplicationSessionFilterBasicParameters basicParameters = default(SVPrototypeApplicationSessionFilterBasicParameters);
        SVPrototypeApplicationSessionFilterSessionTypeSubtype filter = default(SVPrototypeApplicationSessionFilterSessionTypeSubtype);

        try
        {
            userName = BFBLibInterop.SVString.Alloc(ActiveUser.instance.GetName());
            basicParameters = ConvertFilteringParameters(filteringParameters);
            // The converted filter holds native strings for type and subtype. They are released in
            // the finally block.
            filter = ConvertSessionTypeFilter(filteringParameters.SessionTypeFilter);

            for (int i = 0; i < statisticParameters.Length; i++)
            {
                // A parameter rejected by CheckStatisticParameter loses any earlier cached result.
                if (!CheckStatisticParameter(filteringParameters.StatisticFeedback, statisticParameters[i]))
                {
                    storedStatistics.Remove(statisticParameters[i]);
                    continue;
                }

                SVPrototypeApplicationSessionStatisticData outStatistic = default(SVPrototypeApplicationSessionStatisticData);
                method = BFBLibInterop.SVString.Alloc(statisticParameters[i].Method.ToString());
                type = BFBLibInterop.SVString.Alloc(statisticParameters[i].Type.ToString());
                BFBLibResult result;
                // A non-None order modifier selects the engine's limit variant. Its OrderModifier
                // string is freed right after the call.
                if (statisticParameters[i].OrderModifier != SessionStatistics.StatisticOrderModifier.None)
                {
                    limit = ConvertLimit(statisticParameters[i]);
                    result = SVPrototypeApplicationGetSessionStatisticBySessionTypeSubtypeWithLimit(appHandle, userName, method, type, limit, basicParameters, filter, out outStatistic);
                    BFBLibInterop.SVString.Free(ref limit.OrderModifier);
                }
                else
                {
                    result = SVPrototypeApplicationGetSessionStatisticBySessionTypeSubtype(appHandle, userName, method, type, basicParameters, filter, out outStatistic);
                }
                BFBLibInterop.SVString.Free(ref method);
                BFBLibInterop.SVString.Free(ref type);

                // On failure the parameter's entry is removed.
                if (!result)
                {
                    storedStatistics.Remove(statisticParameters[i]);
                    continue;
                }

                // No data stores a default StatisticData.
                storedStatistics[statisticParameters[i]] = outStatistic.IsSet ? new SessionStatistics.StatisticData((float)outStatistic.Value, outStatistic.SampleCount) : default(SessionStatistics.StatisticData);
            }
        }
        catch (System.Exception)
        {
            // On an exception, every requested parameter is cleared before rethrowing, so callers
            // never see results from a request that failed partway.
            for (int i = 0; i < statisticParameters.Length; i++)
            {
                storedStatistics.Remove(statisticParameters[i]);
            }
            throw;
        }
        finally
        {
            BFBLibInterop.SVString.TryFree(ref userName);
            BFBLibInterop.SVString.TryFree(ref method);
            BFBLibInterop.SVString.TryFree(ref type);
            BFBLibInterop.SVString.TryFree(ref limit.OrderModifier);
            BFBLibInterop.SVString.TryFree(ref basicParameters.SessionFeedbackClassName);
            BFBLibInterop.SVString.TryFree(ref basicParameters.StatisticFeedbackClassName);
            BFBLibInterop.SVString.TryFree(ref filter.SessionType);
            BFBLibInterop.SVString.TryFree(ref filter.SessionSubtype);
        }
    }

    /// <summary>
    /// Accepts any number of training category items and whole categories at once. Each item and
    /// each category becomes one filter record, and the engine receives the records as an array
    /// plus its length. Results go to sessionStatisticsByCategoryComplex.
    /// </summary>
    public void RequestStatistics(SessionStatistics.TrainingCategoryComplexFilteringParameters filteringParameters, SessionStatistics.StatisticParameter[] statisticParameters)
    {
        if (statisticParameters.Length == 0)
        {
            return;
        }

        if (filteringParameters.SessionFeedback != null && !this.HasFeedbackClass(filteringParameters.SessionFeedback))
        {
            UnityEngine.Debug.LogError("Invalid session feedback object");
            return;
        }

        if (filteringParameters.StatisticFeedback != null && !this.HasFeedbackClass(filteringParameters.StatisticFeedback))
        {
            UnityEngine.Debug.LogError("Invalid statistic feedback object");
            return;
        }

        if (filteringParameters.TrainingCategoryItems != null)
        {
            // Every listed item must be non-null, have a registered Category, and belong to that
            // category. The first item failing any check aborts the whole request, with no cache
            // change.
            foreach (ITrainingCategoryItem item in filteringParameters.TrainingCategoryItems)
            {
                if (item == null)
                {
                    UnityEngine.Debug.LogError("Category item is null");
                    return;
                }
                if (!this.CategoryExists(item.Category))
                {
                    UnityEngine.Debug.LogError("Invalid category object");
                    return;
                }
                if (!item.Category.ItemExists(item))
                {
                    UnityEngine.Debug.LogError("Invalid category item object");
                    return;
                }
            }
        }

        if (filteringParameters.TrainingCategories != null)
        {
            // Every listed category must be non-null and registered; the first failure aborts the
            // request.
            foreach (ITrainingCategory category in filteringParameters.TrainingCategories)
            {
                if (category == null)
                {
                    UnityEngine.Debug.LogError("Category is null");
                    return;
                }
                if (!this.CategoryExists(category))
                {
                    UnityEngine.Debug.LogError("Invalid category object");
                    return;
                }
            }
        }

        // Only when both collections are null does the request go to the basic overload. Empty but
        // non-null collections continue below and produce a zero-length filter array.
        if (filteringParameters.TrainingCategoryItems == null && filteringParameters.TrainingCategories == null)
        {
            RequestStatistics((SessionStatistics.IBasicFilteringParameters)filteringParameters, statisticParameters);
            return;
        }

        Dictionary<SessionStatistics.StatisticParameter, RequestResult<SessionStatistics.StatisticData>> storedStatistics;
        if (!sessionStatisticsByCategoryComplex.TryGetValue(filteringParameters, out storedStatistics))
        {
            storedStatistics = new Dictionary<SessionStatistics.StatisticParameter, RequestResult<SessionStatistics.StatisticData>>();
            sessionStatisticsByCategoryComplex.Add(filteringParameters, storedStatistics);
        }

        BFBLibInterop.SVString userName = default(BFBLibInterop.SVString);
        BFBLibInterop.SVString method = default(BFBLibInterop.SVString);
        BFBLibInterop.SVString type = default(BFBLibInterop.SVString);
        SVPrototypeApplicationSessionStatisticLimit limit = default(SVPrototypeApplicationSessionStatisticLimit);
        SVPrototypeApplicationSessionFilterBasicParameters basicParameters = default(SVPrototypeApplicationSessionFilterBasicParameters);
        // Stays null until the array is built, which is why the finally block checks it before
        // freeing per-element strings.
        SVPrototypeApplicationSessionFilterTrainingCategory[] filter = null;

        try
        {
            userName = BFBLibInterop.SVString.Alloc(ActiveUser.instance.GetName());
            basicParameters = ConvertFilteringParameters(filteringParameters);
            // Items are converted first, then categories. For example, two items and one category
            // give an array of three records: the items at indices 0 and 1, the category at index
            // 2, with a count of 3.
            var filterList = new List<SVPrototypeApplicationSessionFilterTrainingCategory>();
            if (filteringParameters.TrainingCategoryItems != null)
                foreach (ITrainingCategoryItem item in filteringParameters.TrainingCategoryItems)
                    filterList.Add(ConvertTrainingCategoryFilter(new TrainingCategoryFilter(item)));
            if (filteringParameters.TrainingCategories != null)
                foreach (ITrainingCategory category in filteringParameters.TrainingCategories)
                    filterList.Add(ConvertTrainingCategoryFilter(new TrainingCategoryFilter(category)));
            filter = filterList.ToArray();

            for (int i = 0; i < statisticParameters.Length; i++)
            {
                if (!CheckStatisticParameter(filteringParameters.StatisticFeedback, statisticParameters[i]))
                {
                    storedStatistics.Remove(statisticParameters[i]);
                    continue;
                }

                SVPrototypeApplicationSessionStatisticData outStatistic = default(SVPrototypeApplicationSessionStatisticData);
                method = BFBLibInterop.SVString.Alloc(statisticParameters[i].Method.ToString());
                type = BFBLibInterop.SVString.Alloc(statisticParameters[i].Type.ToString());
                BFBLibResult result;
                if (statisticParameters[i].OrderModifier != SessionStatistics.StatisticOrderModifier.None)
                {
                    limit = ConvertLimit(statisticParameters[i]);
                    // The array length is passed alongside the array so the engine knows how many
                    // records to read.
                    result = SVPrototypeApplicationGetSessionStatisticByComplexTrainingCategoryWithLimit(appHandle, userName, method, type, limit, basicParameters, filter, filter.Length, out outStatistic);
                    BFBLibInterop.SVString.Free(ref limit.OrderModifier);
                }
                else
                {
                    result = SVPrototypeApplicationGetSessionStatisticByComplexTrainingCategory(appHandle, userName, method, type, basicParameters, filter, filter.Length, out outStatistic);
                }
                BFBLibInterop.SVString.Free(ref method);
                BFBLibInterop.SVString.Free(ref type);

                // A failed call removes the parameter's entry; otherwise the result or a default
                // is stored below.
                if (!result)
                {
                    storedStatistics.Remove(statisticParameters[i]);
                    continue;
                }

                storedStatistics[statisticParameters[i]] = outStatistic.IsSet ? new SessionStatistics.StatisticData((float)outStatistic.Value, outStatistic.SampleCount) : default(SessionStatistics.StatisticData);
            }
        }
        catch (System.Exception)
        {
            // On an exception, all requested entries are cleared and the exception is rethrown.
            for (int i = 0; i < statisticParameters.Length; i++)
            {
                storedStatistics.Remove(statisticParameters[i]);
            }
            throw;
        }
        finally
        {
            BFBLibInterop.SVString.TryFree(ref userName);
            BFBLibInterop.SVString.TryFree(ref method);
            BFBLibInterop.SVString.TryFree(ref type);
            BFBLibInterop.SVString.TryFree(ref limit.OrderModifier);
            BFBLibInterop.SVString.TryFree(ref basicParameters.SessionFeedbackClassName);
            BFBLibInterop.SVString.TryFree(ref basicParameters.StatisticFeedbackClassName);
            // Each record in the array owns two native name strings, so both are released element
            // by element.
            if (filter != null)
            {
                for (int i = 0; i < filter.Length; i++)
                {
                    BFBLibInterop.SVString.TryFree(ref filter[i].TrainingCategoryName);
                    BFBLibInterop.SVString.TryFree(ref filter[i].TrainingCategoryItemName);
                }
            }
        }
    }

    /// <summary>
    /// Gets a summary for the requested sessions.
    /// </summary>
    /// <param name="filteringParameters"><see cref="TeldeTix.SessionReview.FilteringParameters"/> object holding the filtering parameters for the sessions</param>
    /// <seealso cref="TeldeTix.SessionReview.Summary"/>
    public void RequestSummaries(SessionReview.FilteringParameters filteringParameters)
    {
        // Checks that are cheap and local run here, so bad input is rejected before any coroutine
        // is started or native string allocated.
        if (filteringParameters.SessionFeedback != null && !this.HasFeedbackClass(filteringParameters.SessionFeedback))
        {
            UnityEngine.Debug.LogError("Invalid session feedback object");
            return;
        }

        if (filteringParameters.StatisticFeedback != null && !this.HasFeedbackClass(filteringParameters.StatisticFeedback))
        {
            UnityEngine.Debug.LogError("Invalid statistic feedback object");
            return;
        }

        // Any non-empty category filter must name a registered category.
        if (!filteringParameters.TrainingCategoryFilter.IsEmpty)
        {
            if (!this.CategoryExists(filteringParameters.TrainingCategoryFilter.TrainingCategory))
            {
                UnityEngine.Debug.LogError("Invalid category object");
                return;
            }
        }

        // When the filter is full, it must hold a category, and the item must belong to that
        // category.
        if (filteringParameters.TrainingCategoryFilter.IsFull)
        {
            if (filteringParameters.TrainingCategoryFilter.TrainingCategory == null)
            {
                UnityEngine.Debug.LogError("Missing training category");
                return;
            }
            if (!filteringParameters.TrainingCategoryFilter.TrainingCategory.ItemExists(filteringParameters.TrainingCategoryFilter.TrainingCategoryItem))
            {
                UnityEngine.Debug.LogError("Invalid category item object");
                return;
            }
        }

        // A negative start index or count is rejected. Zero values pass through to the engine
        // unchanged.
        if (filteringParameters.SessionStartIndex < 0)
        {
            UnityEngine.Debug.LogError("Invalid session start index (" + filteringParameters.SessionStartIndex + ")");
            return;
        }

        if (filteringParameters.SessionCount < 0)
        {
            UnityEngine.Debug.LogError("Invalid session count (" + filteringParameters.SessionCount + ")");
            return;
        }

        // The query runs later, in the coroutine. Results never come back from this method; they
        // arrive through SessionReview.AddSummary.
        StartCoroutine(DoRequestSummaries(filteringParameters));
    }

    /// <summary>
    /// Reads the summaries of the requested sessions from the engine one frame after the request
    /// and hands each one to the session review as its attribute names and values.
    /// </summary>
    private System.Collections.IEnumerator DoRequestSummaries(SessionReview.FilteringParameters filteringParameters)
    {
        // These native strings are allocated when the coroutine first runs, before the wait. They
        // are all released in the finally block.
        BFBLibInterop.SVString userName = BFBLibInterop.SVString.Alloc(ActiveUser.instance.GetName());
        SVPrototypeApplicationSessionFilterBasicParameters basicParameters = ConvertFilteringParameters(filteringParameters);
        SVPrototypeApplicationSessionFilterTrainingCategory convertedTrainingCategoryFilter = ConvertTrainingCategoryFilter(filteringParameters.TrainingCategoryFilter);
        System.IntPtr summaryListHandle = System.IntPtr.Zero;
        try
        {
            // Waits one frame before querying the engine.
            yield return null;

            // The start index and count from the filter are passed directly, so the engine decides
            // which sessions fall in that window.
            BFBLibResult result = SVPrototypeApplicationGetSessionSummaryList(appHandle, userName, basicParameters, convertedTrainingCategoryFilter, filteringParameters.SessionStartIndex, filteringParameters.SessionCount, out summaryListHandle);
            // A failed call or a zero list handle ends the coroutine early; the finally block
            // still frees the strings.
            if (!result || summaryListHandle == System.IntPtr.Zero)
            {
                yield break;
            }
            // Copies the list header out of native memory to get the entry pointer and entry
            // count.
            var summaryList = (SVPrototypeApplicationSessionSummaryList)Marshal.PtrToStructure(summaryListHandle, typeof(SVPrototypeApplicationSessionSummaryList));
            int summarySize = Marshal.SizeOf(typeof(SVPrototypeApplicationSessionSummary));
            int attributeSize = Marshal.SizeOf(typeof(SVPrototypeApplicationSessionSummaryAttribute));
            System.IntPtr iter = summaryList.Entries;
            // The end pointer is the entry start plus count times struct size. For example, 3
            // entries of a 24-byte struct end 72 bytes past Entries, and the loop stops exactly
            // there. The long arithmetic keeps the product from overflowing int.
            System.IntPtr endIter = new System.IntPtr(summaryList.Entries.ToInt64() + (long)summaryList.Size * summarySize);
            for (; iter != endIter; iter = new System.IntPtr(iter.ToInt64() + summarySize))
            {
                var summary = (SVPrototypeApplicationSessionSummary)Marshal.PtrToStructure(iter, typeof(SVPrototypeApplicationSessionSummary));
                var summaryAttributes = new Dictionary<string, string>();
                System.IntPtr attributeIter = summary.Attributes;
                // Each summary's attributes are walked the same way, using its own attribute
                // pointer and NumAttributes.
                System.IntPtr attributeEnd = new System.IntPtr(summary.Attributes.ToInt64() + (long)summary.NumAttributes * attributeSize);
                for (; attributeIter != attributeEnd; attributeIter = new System.IntPtr(attributeIter.ToInt64() + attributeSize))
                {
                    var attribute = (SVPrototypeApplicationSessionSummaryAttribute)Marshal.PtrToStructure(attributeIter, typeof(SVPrototypeApplicationSessionSummaryAttribute));
                    // Name and Value are pointers to native SVString structs. Each is copied out
                    // and then converted to a managed string.
                    var name = (string)(BFBLibInterop.SVString)Marshal.PtrToStructure(attribute.Name, typeof(BFBLibInterop.SVString));
                    // Attributes with null or empty names are skipped. A repeated name keeps the
                    // last value read.
                    if (!string.IsNullOrEmpty(name))
                    {
                        summaryAttributes[name] = (string)(BFBLibInterop.SVString)Marshal.PtrToStructure(attribute.Value, typeof(BFBLibInterop.SVString));
                    }
                }
                // Summaries are handed over one by one in the engine's list order, each as its own
                // dictionary.
                TeldeTix.Mobile.SessionReview.AddSummary(summaryAttributes);
            }
        }
        finally
        {
            // Also runs when the coroutine is stopped while waiting, so the converted filter
            // strings and the list are always released.
            BFBLibInterop.SVString.TryFree(ref userName);
            BFBLibInterop.SVString.TryFree(ref basicParameters.SessionFeedbackClassName);
            BFBLibInterop.SVString.TryFree(ref basicParameters.StatisticFeedbackClassName);
            BFBLibInterop.SVString.TryFree(ref convertedTrainingCategoryFilter.TrainingCategoryName);
            BFBLibInterop.SVString.TryFree(ref convertedTrainingCategoryFilter.TrainingCategoryItemName);
            if (summaryListHandle != System.IntPtr.Zero)
            {
                // The list is released only when the engine actually returned one; the handle is
                // passed by ref to the release call.
                SVPrototypeApplicationReleaseSessionSummaryList(appHandle, ref summaryListHandle);
            }
        }
    }

    /// <summary>
    /// Reloads whatever set was last loaded. With none loaded, it only logs.
    /// </summary>
    private void ReloadFeedbackSet()
    {
        if (loadedFeedbackChannelSet == null)
        {
            UnityEngine.Debug.Log("Nothing to reload");
            return;
        }
        UnityEngine.Debug.Log("Reloading the current feedback set");
        // The field is cleared before LoadFeedbackChannelSet is called with the saved reference,
        // so the load runs with no set recorded as loaded.
        var feedbackChannelSet = loadedFeedbackChannelSet;
        loadedFeedbackChannelSet = null;
        LoadFeedbackChannelSet(feedbackChannelSet);
    }

    /// <summary>
    /// Re-applies the feedback selection, but only when the name matches the active user; any other
    /// name just logs.
    /// </summary>
    private void ResetUserFeedback(string userName)
    {
        if (userName == null)
        {
            UnityEngine.Debug.Log("No user");
            return;
        }
        if (ActiveUser.instance.GetName() != userName)
        {
            UnityEngine.Debug.Log(userName + " is not an active user");
            return;
        }
        // Assigning null and then the saved value runs the Feedback setter twice. The final value
        // is unchanged.
        string feedback = ActiveUser.instance.Feedback;
        ActiveUser.instance.Feedback = null;
        ActiveUser.instance.Feedback = feedback;
    }

    /// <summary>
    /// Sends the active user's feedback class to the engine after three checks. No selection just
    /// logs; an unknown or inactive class also clears the selection, so it is not sent again later.
    /// </summary>
    public void SendActiveUserFeedbackSelection()
    {
        if (string.IsNullOrEmpty(ActiveUser.instance.Feedback))
        {
            UnityEngine.Debug.Log("The active user does not have any feedback class selected");
            return;
        }
        if (!this.HasFeedbackClass(ActiveUser.instance.Feedback))
        {
            UnityEngine.Debug.Log(ActiveUser.instance.Feedback + " feedback class does not exist");
            ActiveUser.instance.Feedback = null;
            return;
        }
        if (!IsFeedbackClassActive(ActiveUser.instance.Feedback))
        {
            UnityEngine.Debug.Log(ActiveUser.instance.Feedback + " feedback class is not active");
            ActiveUser.instance.Feedback = null;
            return;
        }

        // Both native strings are released in finally, even if allocating the second or the engine
        // call throws.
        BFBLibInterop.SVString userName = default(BFBLibInterop.SVString);
        BFBLibInterop.SVString feedbackName = default(BFBLibInterop.SVString);
        try
        {
            userName = BFBLibInterop.SVString.Alloc(ActiveUser.instance.GetName());
            feedbackName = BFBLibInterop.SVString.Alloc(ActiveUser.instance.Feedback);
            new BFBLibResult(SVPrototypeApplicationSetUserFeedbackType(appHandle, userName, feedbackName));
        }
        finally
        {
            BFBLibInterop.SVString.TryFree(ref userName);
            BFBLibInterop.SVString.TryFree(ref feedbackName);
        }
    }

    /// <summary>
    /// For every active feedback class, turns off automatic recalibration. It then sets fixed
    /// starting and target levels for HRRange, HRVRaw and SCLStability, and recalibrates every
    /// other active class.
    /// </summary>
    private void DefaultCalibrate()
    {
        // In the pioneer version only, the SCL class gets a different user-facing name. If the
        // class is not found, nothing is renamed.
        if (IsPioneerVersion)
        {
            var sclClass = (FeedbackClassImpl)FindFeedbackClass("SCL");
            if (sclClass != null)
            {
                sclClass.UserFriendlyName = "Skin Conductance Level - Manual";
            }
        }

        for (int i = 0; i < FeedbackClassCount; ++i)
        {
            var feedback = GetFeedbackClassAt(i);
            if (!IsFeedbackClassActive(feedback.Name))
            {
                continue;
            }

            // Auto-recalibration is disabled for every active class, whether it gets preset levels
            // or a recalibration below.
            GenericDevice.DisableAutoRecalibrate(feedback.Name);
            FeedbackChannelCalibrationSettings? settings = null;
            if (feedback.Name == "HRRange")
            {
                settings = new FeedbackChannelCalibrationSettings(2f, 15f);
            }
            else if (feedback.Name == "HRVRaw")
            {
                settings = new FeedbackChannelCalibrationSettings(0.3f, 0.75f);
            }
            else if (feedback.Name == "SCLStability")
            {
                settings = new FeedbackChannelCalibrationSettings(0f, 1f);
            }
            // Classes without a preset level pair are recalibrated by the device. The three named
            // ones get the preset starting and target levels instead.
            if (!settings.HasValue)
            {
                GenericDevice.Recalibrate(feedback.Name);
            }
            else
            {
                GenericDevice.SetStartingLevel(feedback.Name, settings.Value.StartingLevel);
                GenericDevice.SetTargetLevel(feedback.Name, settings.Value.TargetLevel);
            }
        }
    }

    /// <summary>
    /// Gets the session audio mode user preference.
    /// </summary>
    ///
    /// <returns>
    /// The session audio mode user preference or null if not set.
    /// </returns>
    private static SessionAudioMode? InternalSessionAudioModePreference
    {
        // A missing or empty preference returns null. A stored string that does not parse as a
        // SessionAudioMode is logged and also returns null. Enum.Parse also accepts numeric text,
        // so a stored number parses even if it matches no named value.
        get
        {
            string sessionAudioModePreferenceString = UnityEngine.PlayerPrefs.GetString("SessionAudioMode", string.Empty);
            if (!string.IsNullOrEmpty(sessionAudioModePreferenceString))
            {
                try
                {
                    return (SessionAudioMode)System.Enum.Parse(typeof(SessionAudioMode), sessionAudioModePreferenceString);
                }
                catch (System.Exception e)
                {
                    UnityEngine.Debug.LogError(e.Message);
                }
            }
            return null;
        }
        // The mode is stored by its name, so a renamed enum member would no longer parse on read.
        set
        {
            // Assigning null deletes the key, so the getter then returns null rather than a stale
            // mode.
            if (value != null)
            {
                UnityEngine.PlayerPrefs.SetString("SessionAudioMode", value.ToString());
            }
            else
            {
                UnityEngine.PlayerPrefs.DeleteKey("SessionAudioMode");
            }
            // Save writes the changed preferences to disk at once.
            UnityEngine.PlayerPrefs.Save();
        }
    }
}
