/*
 * Names five order modifiers; None is 0, so it is also the enum's default value.
 */
namespace TeldeTix.SessionStatistics
{
	public enum StatisticOrderModifier
	{
        None,
        First,
        PercentFirst,
        Last,
        PercentLast
    }
}
