using System;
using System.Linq;
using System.Text.RegularExpressions;
using TeldeTix.Mobile;
using TeldeTix.SessionStatistics;
using UnityEngine;
using Xunit;

public class ReviewTests
{
    /// <summary>
    /// Stands in the main menu: records two graph training sessions of a new user through
    /// SVClient, the second cut in two by a comment; with Review set, then reviews them as the
    /// progress review does (statistics first, summaries preloaded by the timer).
    /// </summary>
    private class SessionRecorder : MonoBehaviour
    {
        public static bool Review;
        public static SessionReview.Summary[] Summaries;
        public static float?[] Values;
        public static float Average, Max, Min;
        private int frame;

        private void Update()
        {
            var client = SVClient.instance;
            switch (++frame)
            {
                case 1:
                    client.SVAddUser("Tester", null);
                    client.SVSetUser("Tester");
                    client.SVSetSessionType("Techniques", "Graph Training");
                    client.SVSessionStart();
                    break;
                case 60:
                case 180:
                    client.SVSessionStop();
                    break;
                case 70:
                    client.SVSessionStart();
                    break;
                case 120:
                    client.AddSessionUserComment("Breathe slower");
                    break;
                case 190:
                    if (!Review) break;
                    SessionReview.Clear();
                    SessionReview.BeginReview(new SessionReview.Filter { StatisticFeedback = "SimpleHRV" });
                    SessionReview.PreloadSummaries = true;
                    break;
            }
            if (frame > 190 && Review && SessionReview.IsReadyForUse())
            {
                Summaries = new[] { SessionReview.GetSummaryFromCurrentSet(0), SessionReview.GetSummaryFromCurrentSet(1) };
                Values = Summaries.Select(summary => summary[StatisticType.PercentToTargetAverage]).ToArray();
                Average = SessionReview.GetCurrentSummarySetAvgOf(StatisticType.PercentToTargetAverage);
                Max = SessionReview.GetCurrentSummarySetMaxOf(StatisticType.PercentToTargetAverage);
                Min = SessionReview.GetCurrentSummarySetMinOf(StatisticType.PercentToTargetAverage);
            }
        }
    }

    /// <summary>Records one session of half a second, with HRV feedback loaded.</summary>
    private class ShortSessionRecorder : MonoBehaviour
    {
        private int frame;

        private void Update()
        {
            var client = SVClient.instance;
            if (++frame == 1)
            {
                client.SVAddUser("Tester", null);
                client.SVSetUser("Tester");
                client.SVSetSessionType("Techniques", "Graph Training");
                client.LoadFeedbackChannelSet(new TeldeTix.FeedbackChannelHandleSet(new TeldeTix.FeedbackChannelHandle("HRV")));
                client.SVSessionStart();
            }
            else if (frame == 16)
            {
                client.SVSessionStop();
            }
        }
    }

    private static void RecordTwoSessions(bool review)
    {
        SessionRecorder.Review = review;
        PlayerRun.Run("frames 2\nclick 10 10\nframes 260\n", scenes: () => Player.RegisterScene("MainMenu", () => new GameObject("Recorder").AddComponent<SessionRecorder>()));
    }

    [Fact]
    public void SummariesAndStatisticsOfTheRecordedSessions()
    {
        RecordTwoSessions(review: true);

        var first = SessionRecorder.Summaries[0];
        var second = SessionRecorder.Summaries[1];
        Assert.All(SessionRecorder.Summaries, summary => Assert.Equal(SessionReview.Summary.State.Ready, summary.CurrentState));
        Assert.Equal(new[] { 0, 1 }, SessionRecorder.Summaries.Select(summary => summary.SessionIndex));
        Assert.True(first.Date < second.Date);
        Assert.Equal("Graph Training", second.TrainingCategoryItem.UserFriendlyName);
        Assert.Equal(2, second.SubSessionCount);
        Assert.EndsWith(".xml", second.FileName);
        // Category statistics: the average weighted by duration, the highest and the lowest.
        float a = SessionRecorder.Values[0].Value, b = SessionRecorder.Values[1].Value;
        Assert.Equal((a * first.Duration + b * second.Duration) / (first.Duration + second.Duration), SessionRecorder.Average, 3);
        Assert.Equal(Math.Max(a, b), SessionRecorder.Max, 5);
        Assert.Equal(Math.Min(a, b), SessionRecorder.Min, 5);
    }

    /// <summary>
    /// The part of the run's output from the given page's opening to the next page's.
    /// </summary>
    private static string Page(string printed, string page, int occurrence = 0)
    {
        var parts = Regex.Split(printed, @"\[Log\] Open ");
        return parts.Where(part => part.StartsWith(page + "\n")).ElementAt(occurrence);
    }

    [Fact]
    public void ProgressReviewOpensEachSessionPageAndGoesBack()
    {
        RecordTwoSessions(review: false);
        // A new run starts as a new process would, with no user loaded.
        ActiveUser.instance.Reset();
        string printed = PlayerRun.Run(string.Join("\n",
            "frames 2", "click 10 10", "frames 30",
            "click 1000 390", "frames 5", "click 600 100", "frames 60", // dismiss the welcome, choose Tester
            "click 700 70", "frames 90", "screen",                    // main menu: progress review
            "click 728 380", "frames 60", "screen",                   // the second bar: its session
            "click 1060 632", "frames 90", "screen",                  // clinical view
            "click 1150 630", "frames 60", "click 1150 632", "frames 60", // back, back
            "click 1060 632", "frames 90", "screen",                  // clinical view of all sessions
            "click 1100 675", "frames 60", "click 1150 632", "frames 30", "screen"), // done, back
            keepData: true);

        string progress = Page(printed, "MultiSession");
        Assert.Equal(2, Regex.Matches(progress, @"\nLabel [^\n]* Graph Training\n").Count);
        Assert.Contains("All - Avg. Smoothness: ", progress);

        string session = Page(printed, "SessionReview");
        Assert.Contains("Label 404.96,35.06,98,17 Session Review", session);
        Assert.Matches(@"Graph Training - Avg\. Smoothness: \d+%", session);
        Assert.Contains("GL.QUADS", session);
        Assert.Contains(" Breathe slower\n", session);

        string detailed = Page(printed, "DetailedSingleSession");
        Assert.Contains("Heart Rhythm Smoothness\n", detailed);
        Assert.Matches(@"TextArea [^\n]* Breathe slower\nTextField [^\n]* 2s\n", detailed);

        string multi = Page(printed, "DetailedMultiSession");
        Assert.Contains("All Multi Session Review for Tester", multi);
        Assert.Matches(@"Smoothness Average\nLabel [^\n]* Average: \d+%\\nHighest: \d+%\\nLowest: \d+%", multi);

        Assert.Contains("Button 583.2,37.66,459.2,71.24 progress review", Page(printed, "MainMenu", 1));
        Assert.DoesNotContain("Exception", PlayerRun.Errors);
    }

    /// <summary>
    /// A session recorded with another feedback class than the review's statistic: its page
    /// reads the session's own trend values.
    /// </summary>
    [Fact]
    public void SessionPageOfAShortSessionWithOtherFeedbackShowsNoSuggestion()
    {
        PlayerRun.Run("frames 2\nclick 10 10\nframes 40\n", scenes: () => Player.RegisterScene("MainMenu", () => new GameObject("Recorder").AddComponent<ShortSessionRecorder>()));
        ActiveUser.instance.Reset();
        string printed = PlayerRun.Run(string.Join("\n",
            "frames 2", "click 10 10", "frames 30",
            "click 1000 390", "frames 5", "click 600 100", "frames 60", // dismiss the welcome, choose Tester
            "click 700 70", "frames 90",                              // main menu: progress review
            "click 548 370", "frames 60", "screen"),                  // the session's bar
            keepData: true);

        // The session's own trend values lack its last third: the page shows without a suggestion.
        string session = Page(printed, "SessionReview");
        Assert.Contains("Graph Training - Avg. Smoothness: ", session);
        Assert.DoesNotContain("You're doing", session);
        Assert.DoesNotContain("Exception", printed);
    }
}
