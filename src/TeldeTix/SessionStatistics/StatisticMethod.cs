/*
 * Names seven aggregation methods, from Total through PercentChange.
 */
namespace TeldeTix.SessionStatistics
{
	public enum StatisticMethod
	{
        Total,
        Average,
        AverageWeightedByDuration,
        Max,
        Min,
        Change,
        PercentChange
    }
}
