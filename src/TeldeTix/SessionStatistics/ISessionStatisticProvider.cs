/*
 * Reads single statistics and requests batches of them, in each case with one of three filtering
 * parameter types. GetStatistic takes one statistic parameter and returns a RequestResult wrapping
 * a Statistic. RequestStatistics takes an array of parameters and returns nothing, so its results
 * are not handed back by that call.
 */
namespace TeldeTix.SessionStatistics
{
	public interface ISessionStatisticProvider
	{
        RequestResult<Statistic> GetStatistic(TrainingCategoryFilteringParameters filteringParameters, StatisticParameter statisticParameter);
        RequestResult<Statistic> GetStatistic(SessionTypeFilteringParameters filteringParameters, StatisticParameter statisticParameter);

        RequestResult<Statistic> GetStatistic(TrainingCategoryComplexFilteringParameters filteringParameters, StatisticParameter statisticParameter);

        void RequestStatistics(TrainingCategoryFilteringParameters filteringParameters, StatisticParameter[] statisticParameters);
        void RequestStatistics(SessionTypeFilteringParameters filteringParameters, StatisticParameter[] statisticParameters);
        void RequestStatistics(TrainingCategoryComplexFilteringParameters filteringParameters, StatisticParameter[] statisticParameters);
    }
}
