using System.Text.RegularExpressions;
using UnityEngine;
using TeldeTix.Mobile;
using SessionStatistics = TeldeTix.SessionStatistics;

public partial class MMPageDetailedMultiSession
{
	/// <summary>
	/// Fills each graph's title (row 0 of graphLegend) and its statistics text (row 1): the
	/// average, highest and lowest value of its statistic over the reviewed sessions. Titles are
	/// the statistic's name in words, "PercentToTarget" read as the trained characteristic.
	/// </summary>
	void DefineGraphs()
	{
		TeldeTix.FeedbackClass feedbackClass = SVClient.instance.FindFeedbackClass(SessionReview.CurrentFilter.StatisticFeedback);
		string characteristic = feedbackClass == null ? TeldeTix.Project.Config.Current.SmoothnessWordingCapitalized : feedbackClass.ShortCharacteristicCapitalized;
		for (int i = 0; i < graphStatisticTypes.Count; i++)
		{
			SessionStatistics.StatisticType type = graphStatisticTypes[i];
			string title = Regex.Replace(type.ToString(), "(?<=[a-z0-9])(?=[A-Z])|(?<=[a-z])(?=[0-9])|(?<=[A-Z])(?=[A-Z][a-z])", " ");
			graphLegend[0, i] = title.Replace("Percent To Target", characteristic).Replace("HR ", "Heart Rate ");
			graphLegend[1, i] = string.Format("Average: {0}\nHighest: {1}\nLowest: {2}",
				FormatStatistic(type, SessionReview.GetCurrentSummarySetAvgOf(type)),
				FormatStatistic(type, SessionReview.GetCurrentSummarySetMaxOf(type)),
				FormatStatistic(type, SessionReview.GetCurrentSummarySetMinOf(type)));
		}
	}

	/// <summary>
	/// In the units of the bar graph's axis: fractions and percent changes in percent.
	/// </summary>
	static string FormatStatistic(SessionStatistics.StatisticType type, float value)
	{
		switch (type)
		{
			case SessionStatistics.StatisticType.HRAverage:
			case SessionStatistics.StatisticType.HRAverageMin:
			case SessionStatistics.StatisticType.HRAverageMax:
			case SessionStatistics.StatisticType.HRAverageChange:
				return value.ToString("0.#") + " bpm";
			case SessionStatistics.StatisticType.BreathTime:
				return value.ToString("0.#") + " sec/br";
			case SessionStatistics.StatisticType.SCLChange:
				return value.ToString("0.##") + " uS";
			case SessionStatistics.StatisticType.BVPAmplitudeChange:
				return value.ToString("0.##");
			default:
				return Mathf.RoundToInt(value * 100f) + "%";
		}
	}
}
