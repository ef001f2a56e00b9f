/*
 * Filter fields naming a session feedback and a statistic feedback as strings.
 */
namespace TeldeTix.SessionStatistics
{
    public interface IBasicFilteringParameters
    {
        string SessionFeedback { get; }
        string StatisticFeedback { get; }
    }
}
