/*
 * Names the statistics that can be requested: HR, SCL, BVP, HRV, breath and duration measures
 * first, then percent-to-target measures. Values follow declaration order from 0, so adding a
 * member anywhere but the end renumbers every later one.
 */
namespace TeldeTix.SessionStatistics
{
	public enum StatisticType
	{
        HRMax,
        HRMin,
        HRAverage,
        HRChange,
        HRPercentChange,
        HRAverageMax,
        HRAverageMin,
        HRAverageChange,
        HRAveragePercentChange,
        SCLChange,
        SCLPercentChange,
        SCLSTAverage,
        BVPAmplitudeAverage,
        BVPAmplitudeChange,
        BVPAmplitudePercentChange,
        RawSimpleHRVAverage,
        BreathTime,
        Duration,

        PercentToTargetMax,
        PercentToTargetMin,
        PercentToTargetAverage,
        PercentToTargetChange,

        PercentToTargetAverageFirst15,
        PercentToTargetAverageLast15,
        PercentToTargetAverageFirstThird,
        PercentToTargetAverageMiddleThird,
        PercentToTargetAverageLastThird,
    }
}
