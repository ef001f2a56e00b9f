/*
 * Serves session statistics for the active user and decides which feedback signals a training item
 * may use. RequestStatistics calls the native library through appHandle once for each
 * StatisticParameter. It writes each result into three caches (sessionStatisticsByCategory,
 * sessionStatisticsBySessionType and sessionStatisticsByCategoryComplex) under a key built from
 * the session and statistic feedback names, and removes the entry when validation or the call
 * fails. The GetStatistic overloads only read those caches, so they return the default result
 * until a matching RequestStatistics call has run. Strings passed to the library are allocated
 * with SVString.Alloc, either directly or by the Convert helpers, and freed after the native calls
 * return.
 */
using TeldeTix;
using TeldeTix.Biofeedback;
using TeldeTix.BFBLibInterop;
using TeldeTix.Extensions;
using TeldeTix.Links;
using TeldeTix.Links.Enumeration;
using TeldeTix.Session;
using TeldeTix.SessionStatistics;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;
using UnityEngine;
using TeldeTix.Input;
using TeldeTix.Activation;

public partial class SVClient : Singleton<SVClient>,
    System.Collections.IEnumerable,
    IEnumerable<Measurement>,
    IKeyboardMonitor,
    IFeedbackActivationManager,
    IProductActivationManager,
    IBreathPacer,
    IFeedbackClassRegistry,
    TeldeTix.Biofeedback.IDeviceManager,
    IMeasurementRegistry,
    ITrainingCategoryManager,
    IEnumerable<LinkPropertyProviderRegistryEntry<GenericLinkProperty>>,
    ILinkPropertyProvider<GenericLinkProperty>,
    ILinkPropertyProvider<UtilLinkProperty>,
    ILinkPropertyProviderRegistry<GenericLinkProperty>,
    ISessionManager,
    ILinkPropertyProvider<TeldeTix.Alive.Links.Enumeration.LegacyLinkProperty>,
    ILinkPropertyProviderRegistry<FeedbackLinkProperty>,
    IEnumerable<LinkPropertyProviderRegistryEntry<FeedbackLinkProperty>>,
    ILinkPropertyProvider<FeedbackLinkProperty>,
    ISessionStatisticProvider
{
    /// <summary>
    /// Returns whether a training item may run with the named feedback class. Invalid input (an
    /// unknown category, an unregistered feedback, or an item outside its category) is logged and
    /// yields false. Once those checks pass, the answer depends on the category name and, for
    /// Games, on the item name.
    /// </summary>
    public bool ItemSupportsFeedback(ITrainingCategoryItem item, string feedback)
    {
        if (!CategoryExists(item.Category))
        {
            Debug.LogError("No such category " + item.Category.UserFriendlyName);
            return false;
        }
        else if (!this.HasFeedbackClass(feedback))
        {
            Debug.LogError("Invalid feedback");
            return false;
        }
        else if (item == item.Category.SeparatorItem)
        {
            // The category's separator item is accepted for any registered feedback before the
            // membership check, so it need not be listed among the category's items.
            return true;
        }
        else if (!item.Category.ItemExists(item))
        {
            Debug.LogError(item.UserFriendlyName + " does not belong to the " + item.Category.UserFriendlyName + " category");
            return false;
        }
        else
        {
            // Only the SCL and HRV feedback names pass for the restricted categories below; for
            // example feedback "SCL" on a JetSki item gives true and any other name gives false.
            bool canHaveFeedback = (feedback == "SCL" || feedback == "HRV");
            if (item.Category.Name == "MediaPlayer")
            {
                return canHaveFeedback;
            }
            else if (item.Category.Name == "ParticleEditor")
            {
                return canHaveFeedback;
            }
            else if (item.Category.Name == "InnerTube")
            {
                return canHaveFeedback;
            }
            else if (item.Category.Name == "Games" && item.Name == "HL2")
            {
                // Within Games only the item named HL2 is restricted, and to HRV alone; every
                // other Games item falls through to the final branch and accepts any registered
                // feedback.
                return feedback == "HRV";
            }
            else if (item.Category.Name == "JetSki")
            {
                return canHaveFeedback;
            }
            else if (item.Category.Name == "SpoonBending")
            {
                return canHaveFeedback;
            }
            else
            {
                // Categories not named above place no limit on the feedback beyond the earlier
                // validity checks.
                return true;
            }
        }
    }

    /// <summary>
    /// Reads a statistic cached by RequestStatistics for category filtering and never calls the
    /// native library. A complete entry is wrapped in a Statistic, a pending entry yields a pending
    /// result, and a missing entry or unrequested filter yields the default result.
    /// </summary>
    public RequestResult<Statistic> GetStatistic(TrainingCategoryFilteringParameters filteringParameters, StatisticParameter statisticParameter)
    {
        Dictionary<StatisticParameter, RequestResult<StatisticData>> cache;
        if (!sessionStatisticsByCategory.TryGetValue(filteringParameters, out cache))
        {
            // With no entry for this exact key, the other caches can stand in only if the category
            // filter is empty. The fallback then needs the same feedback pair in both the
            // session-type cache and the complex cache. Each successful TryGetValue overwrites
            // cache, so the complex cache's dictionary is the one read. RequestStatistics writes
            // and removes entries in all three caches together.
            if (!filteringParameters.TrainingCategoryFilter.IsEmpty //filtering from another cache
                ||
                !sessionStatisticsBySessionType.TryGetValue(new SessionTypeFilteringParameters() { SessionFeedback = filteringParameters.SessionFeedback, StatisticFeedback = filteringParameters.StatisticFeedback }, out cache) //filtering from another cache
                ||
                !sessionStatisticsByCategoryComplex.TryGetValue(new TrainingCategoryComplexFilteringParameters() { SessionFeedback = filteringParameters.SessionFeedback, StatisticFeedback = filteringParameters.StatisticFeedback }, out cache)) //filtering from another cache
            { //the statistic has not been requested
                return default(RequestResult<Statistic>);
            }
        }

        RequestResult<StatisticData> rawStatistic = default(RequestResult<StatisticData>);
        if (cache.TryGetValue(statisticParameter, out rawStatistic))
        { //found the statistic
            if (rawStatistic.IsComplete)
            { //construct user-friendly representation of the statistic
                return new Statistic(statisticParameter, (StatisticData)rawStatistic);
            }
            else if (rawStatistic.IsPending)
            { //not ready yet...
                return RequestResult<Statistic>.CreatePending();
            }
        }

        // Reached when the parameter was never requested, its request failed, or its entry is
        // neither complete nor pending.
        return default(RequestResult<Statistic>);
    }

    /// <summary>
    /// Same lookup as the category overload, keyed by session type. The fallback needs an empty
    /// session type filter, and both the category cache and then the complex cache must hold the
    /// feedback pair, leaving the complex one in cache.
    /// </summary>
    public RequestResult<Statistic> GetStatistic(SessionTypeFilteringParameters filteringParameters, StatisticParameter statisticParameter)
    {
        Dictionary<StatisticParameter, RequestResult<StatisticData>> cache;
        if (!sessionStatisticsBySessionType.TryGetValue(filteringParameters, out cache))
        {
            if (!filteringParameters.SessionTypeFilter.IsEmpty //filtering from another cache
                ||
                !sessionStatisticsByCategory.TryGetValue(new TrainingCategoryFilteringParameters() { SessionFeedback = filteringParameters.SessionFeedback, StatisticFeedback = filteringParameters.StatisticFeedback }, out cache) //filtering from another cache
                ||
                !sessionStatisticsByCategoryComplex.TryGetValue(new TrainingCategoryComplexFilteringParameters() { SessionFeedback = filteringParameters.SessionFeedback, StatisticFeedback = filteringParameters.StatisticFeedback }, out cache)) //filtering from another cache
            { //the statistic has not been requested
                return default(RequestResult<Statistic>);
            }
        }

        RequestResult<StatisticData> rawStatistic = default(RequestResult<StatisticData>);
        if (cache.TryGetValue(statisticParameter, out rawStatistic))
        { //found the statistic
            if (rawStatistic.IsComplete)
            { //construct user-friendly representation of the statistic
                return new Statistic(statisticParameter, (StatisticData)rawStatistic);
            }
            else if (rawStatistic.IsPending)
            { //not ready yet...
                return RequestResult<Statistic>.CreatePending();
            }
        }

        return default(RequestResult<Statistic>);
    }    

    /// <summary>
    /// Same lookup for complex category filtering, again reading only cached results.
    /// </summary>
    public RequestResult<Statistic> GetStatistic(TrainingCategoryComplexFilteringParameters filteringParameters, StatisticParameter statisticParameter)
    {
        Dictionary<StatisticParameter, RequestResult<StatisticData>> cache;
        if (!sessionStatisticsByCategoryComplex.TryGetValue(filteringParameters, out cache))
        {
            // The fallback applies only when both TrainingCategoryItems and TrainingCategories are
            // null. It checks the session-type cache and then the category cache, so cache ends as
            // the category cache's dictionary.
            if (filteringParameters.TrainingCategoryItems != null //filtering from another cache
                ||
                filteringParameters.TrainingCategories != null //filtering from another cache
                ||
                !sessionStatisticsBySessionType.TryGetValue(new SessionTypeFilteringParameters() { SessionFeedback = filteringParameters.SessionFeedback, StatisticFeedback = filteringParameters.StatisticFeedback }, out cache) //filtering from another cache
                ||
                !sessionStatisticsByCategory.TryGetValue(new TrainingCategoryFilteringParameters() { SessionFeedback = filteringParameters.SessionFeedback, StatisticFeedback = filteringParameters.StatisticFeedback }, out cache)) //filtering from another cache
            { //the statistic has not been requested
                return default(RequestResult<Statistic>);
            }
        }

        RequestResult<StatisticData> rawStatistic = default(RequestResult<StatisticData>);
        if (cache.TryGetValue(statisticParameter, out rawStatistic))
        { //found the statistic
            if (rawStatistic.IsComplete)
            { //construct user-friendly representation of the statistic
                return new Statistic(statisticParameter, (StatisticData)rawStatistic);
            }
            else if (rawStatistic.IsPending)
            { //not ready yet...
                return RequestResult<Statistic>.CreatePending();
            }
        }

        return default(RequestResult<Statistic>);
    }

    /// <summary>
    /// Translates a parameter's order modifier and limit into the native limit struct. First and
    /// Last map to those strings with IsPercent left false, while the Percent variants also set
    /// IsPercent; for example PercentLast with Limit 10 gives OrderModifier "Last", IsPercent true
    /// and Value 10. The caller owns the allocated OrderModifier string and must free it.
    /// </summary>
    private static SVPrototypeApplicationSessionStatisticLimit ConvertLimit(StatisticParameter statisticParameter)
    {
        // None means no limit; callers choose the no-limit native call for it instead of coming
        // here.
        if (statisticParameter.OrderModifier == StatisticOrderModifier.None)
        {
            throw new ArgumentException("Order modifier must not be None", "statisticParameter");
        }

        SVPrototypeApplicationSessionStatisticLimit limit = default(SVPrototypeApplicationSessionStatisticLimit);
        if (statisticParameter.OrderModifier == StatisticOrderModifier.First)
        {
            limit.OrderModifier = SVString.Alloc("First");
        }
        else if (statisticParameter.OrderModifier == StatisticOrderModifier.Last)
        {
            limit.OrderModifier = SVString.Alloc("Last");
        }
        else if (statisticParameter.OrderModifier == StatisticOrderModifier.PercentFirst)
        {
            limit.IsPercent = true;
            limit.OrderModifier = SVString.Alloc("First");
        }
        else if (statisticParameter.OrderModifier == StatisticOrderModifier.PercentLast)
        {
            limit.IsPercent = true;
            limit.OrderModifier = SVString.Alloc("Last");
        }
        else
        {
            // Any other enum value is rejected before a string is allocated, so this throw leaves
            // nothing to free.
            throw new ArgumentException("Order modifier " + statisticParameter.OrderModifier.ToString() + " is not supported", "statisticParameter");
        }

        limit.Value = statisticParameter.Limit;

        return limit;
    }

    /// <summary>
    /// Copies the session and statistic feedback names into a native filter struct, leaving a field
    /// unset when its name is null. On success the caller owns both strings and must free them. On
    /// failure any string already allocated is freed before the exception is rethrown.
    /// </summary>
    private static SVPrototypeApplicationSessionFilterBasicParameters ConvertFilteringParameters<T>(T basicParameters) where T : IBasicFilteringParameters
    {
        SVPrototypeApplicationSessionFilterBasicParameters convertedParameters = default(SVPrototypeApplicationSessionFilterBasicParameters);
        try
        {
            if (basicParameters.SessionFeedback != null)
            {
                convertedParameters.SessionFeedbackClassName = SVString.Alloc(basicParameters.SessionFeedback);
            }

            if (basicParameters.StatisticFeedback != null)
            {
                convertedParameters.StatisticFeedbackClassName = SVString.Alloc(basicParameters.StatisticFeedback);
            }
        }
        catch (Exception)
        {
            // TryFree covers a field that was never allocated, e.g. when the second Alloc throws
            // after the first succeeded.
            SVString.TryFree(ref convertedParameters.SessionFeedbackClassName);
            SVString.TryFree(ref convertedParameters.StatisticFeedbackClassName);
            throw;
        }

        return convertedParameters;
    }

    /// <summary>
    /// Converts a category filter into native form, allocating the category name and item name only
    /// when the category or item is set. The caller frees both fields; on failure the partly built
    /// struct is freed and the exception rethrown.
    /// </summary>
    private static SVPrototypeApplicationSessionFilterTrainingCategory ConvertTrainingCategoryFilter(TrainingCategoryFilter filter)
    {
        SVPrototypeApplicationSessionFilterTrainingCategory convertedFilter = default(SVPrototypeApplicationSessionFilterTrainingCategory);
        try
        {
            if (filter.TrainingCategory != null)
            {
                convertedFilter.TrainingCategoryName = SVString.Alloc(filter.TrainingCategory.Name);
            }

            if (filter.TrainingCategoryItem != null)
            {
                convertedFilter.TrainingCategoryItemName = SVString.Alloc(filter.TrainingCategoryItem.Name);
            }
        }
        catch (Exception)
        {
            SVString.TryFree(ref convertedFilter.TrainingCategoryName);
            SVString.TryFree(ref convertedFilter.TrainingCategoryItemName);
            throw;
        }

        return convertedFilter;
    }

    /// <summary>
    /// Same pattern for the session type and subtype strings: a null string leaves its field unset,
    /// the caller frees the result, and an Alloc failure frees whatever was already allocated.
    /// </summary>
    private static SVPrototypeApplicationSessionFilterSessionTypeSubtype ConvertSessionTypeFilter(SessionTypeFilter filter)
    {
        SVPrototypeApplicationSessionFilterSessionTypeSubtype convertedFilter = default(SVPrototypeApplicationSessionFilterSessionTypeSubtype);
        try
        {
            if (filter.SessionType != null)
            {
                convertedFilter.SessionType = SVString.Alloc(filter.SessionType);
            }

            if (filter.SessionSubtype != null)
            {
                convertedFilter.SessionSubtype = SVString.Alloc(filter.SessionSubtype);
            }
        }
        catch (Exception)
        {
            SVString.TryFree(ref convertedFilter.SessionType);
            SVString.TryFree(ref convertedFilter.SessionSubtype);
            throw;
        }

        return convertedFilter;
    }

    /// <summary>
    /// Rejects any statistic type whose enum name starts with PercentToTarget when no statistic
    /// feedback is given, logging the error and returning false; every other combination passes.
    /// </summary>
    private static bool CheckStatisticParameter(string statisticFeedback, StatisticParameter statisticParameter)
    {
        if (statisticFeedback == null && statisticParameter.Type.ToString().StartsWith("PercentToTarget"))
        {
            Debug.LogError("Invalid statistic parameter: statistic type " + statisticParameter.Type.ToString() + " requires that the statistic feedback parameter must not be omitted!");
            return false;
        }
        return true;
    }
    
    /// <summary>
    /// Fetches unfiltered statistics for the active user and caches them under the default key of
    /// each of the three caches, so GetStatistic called with default filtering parameters finds
    /// them. Calls are made one parameter at a time. A parameter that fails validation, or whose
    /// native call fails, has its cached entry removed so no stale earlier value is kept.
    /// </summary>
    public void RequestStatistics(params StatisticParameter[] statisticParameters)
    {
        if (statisticParameters.Length == 0)
        {//nothing to do
            return;
        }

        Dictionary<StatisticParameter, RequestResult<StatisticData>> cached_statistics_a = null;
        Dictionary<StatisticParameter, RequestResult<StatisticData>> cached_statistics_b = null;
        Dictionary<StatisticParameter, RequestResult<StatisticData>> cached_statistics_d = null;
        // The default-key dictionaries are created on first use and kept, so later calls add to or
        // replace entries in them.
        if (!sessionStatisticsByCategory.TryGetValue(default(TrainingCategoryFilteringParameters), out cached_statistics_a))
        {
            cached_statistics_a = new Dictionary<StatisticParameter, RequestResult<StatisticData>>();
            sessionStatisticsByCategory.Add(default(TrainingCategoryFilteringParameters), cached_statistics_a);
        }
        if (!sessionStatisticsBySessionType.TryGetValue(default(SessionTypeFilteringParameters), out cached_statistics_b))
        {
            cached_statistics_b = new Dictionary<StatisticParameter, RequestResult<StatisticData>>();
            sessionStatisticsBySessionType.Add(default(SessionTypeFilteringParameters), cached_statistics_b);
        }
        if (!sessionStatisticsByCategoryComplex.TryGetValue(default(TrainingCategoryComplexFilteringParameters), out cached_statistics_d))
        {
            cached_statistics_d = new Dictionary<StatisticParameter, RequestResult<StatisticData>>();
            sessionStatisticsByCategoryComplex.Add(default(TrainingCategoryComplexFilteringParameters), cached_statistics_d);
        }

        SVString userNameInterop = default(SVString);
        SVString statisticMethodInterop = default(SVString);
        SVString statisticTypeInterop = default(SVString);
        SVPrototypeApplicationSessionStatisticLimit statisticLimitInterop = default(SVPrototypeApplicationSessionStatisticLimit);
        try
        {
            // The user name is allocated once and shared by every native call in the loop; finally
            // frees it.
            userNameInterop = SVString.Alloc(ActiveUser.instance.GetName());

            for (int i = 0; i < statisticParameters.Length; ++i)
            {
                // Passing null as the statistic feedback means every PercentToTarget type is
                // rejected here; such types can only be fetched through the filtered overload with
                // a statistic feedback set.
                if(!CheckStatisticParameter(null, statisticParameters[i]))
                {
                    cached_statistics_a.Remove(statisticParameters[i]);
                    cached_statistics_b.Remove(statisticParameters[i]);
                    cached_statistics_d.Remove(statisticParameters[i]);
                    continue;
                }
                SVPrototypeApplicationSessionStatisticData statisticData = default(SVPrototypeApplicationSessionStatisticData);
                // Method and type are passed to the library by their enum names, allocated afresh
                // for each parameter and freed right after the call.
                statisticMethodInterop = SVString.Alloc(statisticParameters[i].Method.ToString());
                statisticTypeInterop = SVString.Alloc(statisticParameters[i].Type.ToString());

                BFBLibResult result;
                // A parameter with an order modifier uses the WithLimit entry point. Its limit
                // string is freed as soon as the call returns, so the next iteration can allocate
                // a new one.
                if (statisticParameters[i].OrderModifier != StatisticOrderModifier.None)
                {
                    statisticLimitInterop = ConvertLimit(statisticParameters[i]);

                    result = (BFBLibResult)SVPrototypeApplicationGetSessionStatisticNoFilterWithLimit(
                        appHandle,
                        userNameInterop,
                        statisticMethodInterop,
                        statisticTypeInterop,
                        statisticLimitInterop,
                        out statisticData);

                    SVString.Free(ref statisticLimitInterop.OrderModifier);
                }
                else
                {
                    result = (BFBLibResult)SVPrototypeApplicationGetSessionStatisticNoFilter(
                        appHandle,
                        userNameInterop,
                        statisticMethodInterop,
                        statisticTypeInterop,
                        out statisticData);
                }

                // These are freed inside the loop because the same variables are reused on each
                // iteration. The TryFree calls in finally only matter when an exception leaves a
                // string allocated mid-iteration.
                SVString.Free(ref statisticMethodInterop);
                SVString.Free(ref statisticTypeInterop);

                // A failed call drops any earlier cached value for this parameter, so GetStatistic
                // then returns the default result for it rather than old data.
                if (!(bool)result)
                {
                    cached_statistics_a.Remove(statisticParameters[i]);
                    cached_statistics_b.Remove(statisticParameters[i]);
                    cached_statistics_d.Remove(statisticParameters[i]);
                    continue;
                }

                // When the library reports no value (IsSet false), a default StatisticData is
                // cached in place of the value and sample count, so an entry is still written.
                StatisticData rawStatistic = statisticData.IsSet ?
                    new StatisticData((float)statisticData.Value, statisticData.SampleCount) :
                    default(StatisticData);

                // The same value is written under this parameter in all three caches, so each
                // GetStatistic overload, including its fallback path, can reach it.
                cached_statistics_a[statisticParameters[i]] = rawStatistic;
                cached_statistics_b[statisticParameters[i]] = rawStatistic;
                cached_statistics_d[statisticParameters[i]] = rawStatistic;
            }
        }
        catch (Exception)
        {
            // On an exception every parameter of this call is removed from the caches, including
            // ones already stored by earlier iterations, so no partly filled batch stays behind.
            // The exception is then rethrown.
            for (int i = 0; i < statisticParameters.Length; ++i)
            {
                cached_statistics_a.Remove(statisticParameters[i]);
                cached_statistics_b.Remove(statisticParameters[i]);
                cached_statistics_d.Remove(statisticParameters[i]);
            }
            throw;
        }
        finally
        {
            // Frees whatever interop strings are still allocated, whether the loop ended normally
            // or through an exception.
            SVString.TryFree(ref userNameInterop);
            SVString.TryFree(ref statisticMethodInterop);
            SVString.TryFree(ref statisticTypeInterop);
            SVString.TryFree(ref statisticLimitInterop.OrderModifier);
        }
    }

    /// <summary>
    /// Fetches statistics restricted to the given session and statistic feedback classes and caches
    /// them under keys built from those names. An unknown feedback class is logged and nothing is
    /// requested. If both names are null, the call is handed to the unfiltered overload, which uses
    /// the default keys.
    /// </summary>
    public void RequestStatistics(IBasicFilteringParameters filteringParameters, params StatisticParameter[] statisticParameters)
    {
        if (statisticParameters.Length == 0)
        {//nothing to do
            return;
        }
        else if (filteringParameters.SessionFeedback != null && !this.HasFeedbackClass(filteringParameters.SessionFeedback))
        {
            Debug.LogError("Invalid session feedback object");
            return;
        }
        else if (filteringParameters.StatisticFeedback != null && !this.HasFeedbackClass(filteringParameters.StatisticFeedback))
        {
            Debug.LogError("Invalid statistic feedback object");
            return;
        }
        else if (filteringParameters.SessionFeedback == null && filteringParameters.StatisticFeedback == null)
        {
            RequestStatistics(statisticParameters);
            return;
        }

        Dictionary<StatisticParameter, RequestResult<StatisticData>> cached_statistics_a = null;
        Dictionary<StatisticParameter, RequestResult<StatisticData>> cached_statistics_b = null;
        Dictionary<StatisticParameter, RequestResult<StatisticData>> cached_statistics_d = null;
        // Each key type is built from the same basic parameters through With, so the three caches
        // each get one dictionary for this feedback pair.
        if(!sessionStatisticsByCategory.TryGetValue(new TrainingCategoryFilteringParameters() { With = filteringParameters }, out cached_statistics_a))
        {
            cached_statistics_a = new Dictionary<StatisticParameter, RequestResult<StatisticData>>();
            sessionStatisticsByCategory.Add(new TrainingCategoryFilteringParameters() { With = filteringParameters }, cached_statistics_a);
        }
        if(!sessionStatisticsBySessionType.TryGetValue(new SessionTypeFilteringParameters() { With = filteringParameters }, out cached_statistics_b))
        {
            cached_statistics_b = new Dictionary<StatisticParameter, RequestResult<StatisticData>>();
            sessionStatisticsBySessionType.Add(new SessionTypeFilteringParameters() { With = filteringParameters }, cached_statistics_b);
        }
        if(!sessionStatisticsByCategoryComplex.TryGetValue(new TrainingCategoryComplexFilteringParameters() { With = filteringParameters }, out cached_statistics_d))
        {
            cached_statistics_d = new Dictionary<StatisticParameter, RequestResult<StatisticData>>();
            sessionStatisticsByCategoryComplex.Add(new TrainingCategoryComplexFilteringParameters() { With = filteringParameters }, cached_statistics_d);
        }

        SVString userNameInterop = default(SVString);
        SVString statisticMethodInterop = default(SVString);
        SVString statisticTypeInterop = default(SVString);
        SVPrototypeApplicationSessionStatisticLimit statisticLimitInterop = default(SVPrototypeApplicationSessionStatisticLimit);
        SVPrototypeApplicationSessionFilterBasicParameters basicParametersInterop = default(SVPrototypeApplicationSessionFilterBasicParameters);
        try
        {
            userNameInterop = SVString.Alloc(ActiveUser.instance.GetName());
            // The feedback filter is converted once and reused for every native call; its strings
            // are freed in finally.
            basicParametersInterop = ConvertFilteringParameters(filteringParameters);

            for (int i = 0; i < statisticParameters.Length; ++i)
            {
                // Here a PercentToTarget type passes only when StatisticFeedback is set.
                if (!CheckStatisticParameter(filteringParameters.StatisticFeedback, statisticParameters[i]))
                {
                    cached_statistics_a.Remove(statisticParameters[i]);
                    cached_statistics_b.Remove(statisticParameters[i]);
                    cached_statistics_d.Remove(statisticParameters[i]);
                    continue;
                }
                SVPrototypeApplicationSessionStatisticData statisticData = default(SVPrototypeApplicationSessionStatisticData);
                statisticMethodInterop = SVString.Alloc(statisticParameters[i].Method.ToString());
                statisticTypeInterop = SVString.Alloc(statisticParameters[i].Type.ToString());

                BFBLibResult result;
                if (statisticParameters[i].OrderModifier != StatisticOrderModifier.None)
                {
                    statisticLimitInterop = ConvertLimit(statisticParameters[i]);

                    // Same split between the limit and no-limit entry points as the unfiltered
                    // overload, with the converted feedback filter added as an argument.
                    result = (BFBLibResult)SVPrototypeApplicationGetSessionStatisticWithLimit(
                        appHandle,
                        userNameInterop,
                        statisticMethodInterop,
                        statisticTypeInterop,
                        statisticLimitInterop,
                        basicParametersInterop,
                        out statisticData);

                    SVString.Free(ref statisticLimitInterop.OrderModifier);
                }
                else
                {
                    result = (BFBLibResult)SVPrototypeApplicationGetSessionStatistic(
                        appHandle,
                        userNameInterop,
                        statisticMethodInterop,
                        statisticTypeInterop,
                        basicParametersInterop,
                        out statisticData);
                }

                SVString.Free(ref statisticMethodInterop);
                SVString.Free(ref statisticTypeInterop);

                // As in the unfiltered overload, only this parameter's entries are removed and the
                // loop moves on to the next parameter.
                if (!(bool)result)
                {
                    cached_statistics_a.Remove(statisticParameters[i]);
                    cached_statistics_b.Remove(statisticParameters[i]);
                    cached_statistics_d.Remove(statisticParameters[i]);
                    continue;
                }

                StatisticData rawStatistic = statisticData.IsSet ?
                    new StatisticData((float)statisticData.Value, statisticData.SampleCount) :
                    default(StatisticData);

                cached_statistics_a[statisticParameters[i]] = rawStatistic;
                cached_statistics_b[statisticParameters[i]] = rawStatistic;
                cached_statistics_d[statisticParameters[i]] = rawStatistic;
            }
        }
        catch (Exception)
        {
            // Removes the whole batch on an exception, as in the unfiltered overload, then
            // rethrows.
            for(int i = 0; i < statisticParameters.Length; ++i)
            {
                cached_statistics_a.Remove(statisticParameters[i]);
                cached_statistics_b.Remove(statisticParameters[i]);
                cached_statistics_d.Remove(statisticParameters[i]);
            }
            throw;
        }
        finally
        {
            SVString.TryFree(ref userNameInterop);
            SVString.TryFree(ref statisticMethodInterop);
            SVString.TryFree(ref statisticTypeInterop);
            SVString.TryFree(ref statisticLimitInterop.OrderModifier);
            // The filter's feedback strings belong to this method once ConvertFilteringParameters
            // returns, so they are released here; a name left null was never allocated.
            SVString.TryFree(ref basicParametersInterop.SessionFeedbackClassName);
            SVString.TryFree(ref basicParametersInterop.StatisticFeedbackClassName);
        }
    }
}
