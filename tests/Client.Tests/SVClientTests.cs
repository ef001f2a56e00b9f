using System.Collections.Generic;
using TeldeTix.Links;
using TeldeTix.Mobile;
using TeldeTix.Session;
using TeldeTix.SessionStatistics;
using UnityEngine;
using Xunit;

public class SVClientTests
{
    /// <summary>
    /// Stands in the main menu, which the client opens once connected: records a session of a new
    /// user while following the heart beats, then reads its statistics and its summary.
    /// </summary>
    private class SessionRecorder : MonoBehaviour
    {
        /// <summary>
        /// Static so the test method can read the values after the run, since the behaviour
        /// instance is created inside the scene factory.
        /// </summary>
        public static SessionStatus StatusWhileRecording;
        public static Statistic Duration;
        public static SessionReview.Summary Summary;
        public static float LastInterBeatInterval;
        /// <summary>
        /// Counts this behaviour's Update calls: setup happens on the first, the session stops on
        /// the 75th, and later frames poll for the summary.
        /// </summary>
        private int frame;

        private void Update()
        {
            var client = SVClient.instance;
            // Pre-increment makes the first Update see 1, so setup runs exactly once.
            if (++frame == 1)
            {
                client.HeartBeatEvent += (interBeatInterval, timeStamp) => LastInterBeatInterval = interBeatInterval;
                // The user is added before being selected, and the session type is set before the
                // session starts.
                client.SVAddUser("Tester", null);
                client.SVSetUser("Tester");
                client.SVSetSessionType("Techniques", "Graph Training");
                client.SVSessionStart();
                // Read straight after the start; the test expects Recording here.
                StatusWhileRecording = client.CurrentSession.Status;
            }
            else if (frame == 75)
            {
                client.SVSessionStop();
                var duration = new StatisticParameter(StatisticType.Duration, StatisticMethod.Total);
                // Statistics are requested before GetStatistic reads them; the test expects a
                // total duration of 2 to 3.
                client.RequestStatistics(duration);
                Duration = client.GetStatistic(default(TrainingCategoryFilteringParameters), duration);
                SessionReview.BeginReview(new SessionReview.Filter { SessionFeedback = "SimpleHRV" });
            }
            else if (frame > 75 && SessionReview.IsReadyForUse() && !SessionReview.RequestSummaryFromCurrentSet(0))
            {
                Summary = SessionReview.GetSummaryFromCurrentSet(0);
            }
        }
    }

    [Fact]
    public void RecordsASessionAndReadsItsStatisticsAndSummary()
    {
        // The run lasts 150 frames after the click, leaving frames after the 75th for the review
        // to become ready.
        PlayerRun.Run("frames 2\nclick 10 10\nframes 150", scenes: () =>
            Player.RegisterScene("MainMenu", () => new GameObject("Main Menu").AddComponent<SessionRecorder>()));

        Assert.InRange(SessionRecorder.LastInterBeatInterval, 0.4f, 1.5f);
        Assert.Equal(SessionStatus.Recording, SessionRecorder.StatusWhileRecording);
        Assert.True(SessionRecorder.Duration.IsSet);
        Assert.InRange(SessionRecorder.Duration.Data.Value, 2f, 3f);
        Assert.Equal(SessionReview.Summary.State.Ready, SessionRecorder.Summary.CurrentState);
        Assert.Equal("Techniques", SessionRecorder.Summary.SessionType);
        // Summary duration must match the statistic to two decimal places.
        Assert.Equal(SessionRecorder.Duration.Data.Value, SessionRecorder.Summary.Duration, 2);
    }

    /// <summary>Asks the engine, once connected, for what it refuses.</summary>
    private class Refusals : MonoBehaviour
    {
        public static bool[] Results;
        public static float? BreathTime;

        private void Update()
        {
            // A non-null Results makes the body run on only one frame.
            if (Results != null)
                return;
            var client = SVClient.instance;
            client.SVAddUser("Ann", null);
            client.SVAddUser("Bob", null);
            // Each call is expected to fail: Ann already exists, Bob is already taken as a rename
            // target, and Nobody was never added.
            Results = new[] { client.SVAddUser("Ann", null), client.RenameUser("Ann", "Bob"), client.SVRemoveUser("Nobody") };
            client.SVSetBreathTime(7, 0);
            // 50 is expected to be refused with an "out of range" error, leaving the pacer at 7.
            client.SVSetBreathTime(50, 0);
            BreathTime = client.BreathPacerBreathTime;
        }
    }

    [Fact]
    public void EngineRefusalsFailTheCallAndLeaveTheEngineAsItWas()
    {
        // Reset because the static value would otherwise persist from an earlier run and skip the
        // body.
        Refusals.Results = null;
        PlayerRun.Run("frames 2\nclick 10 10\nframes 10", scenes: () =>
            Player.RegisterScene("MainMenu", () => new GameObject("Main Menu").AddComponent<Refusals>()));

        Assert.Equal(new[] { false, false, false }, Refusals.Results);
        Assert.Equal(7f, Refusals.BreathTime);
        Assert.Contains("out of range", PlayerRun.Errors);
    }

    /// <summary>
    /// Follows the device's measurements through a link provider of its own, as the client's
    /// feedback providers do: two links on the heart rate, one of them moved to another
    /// measurement, a smoothed link, and a smoothed link added while already in use.
    /// </summary>
    private class LinkFollower : MonoBehaviour
    {
        public static ConcreteLinkPropertyProvider<string> Provider;
        public static Dictionary<string, int> Updates;
        public static HashSet<ILinkProperty> Smoothed;
        private int frame;

        private void Update()
        {
            if (++frame == 1)
            {
                Smoothed = new HashSet<ILinkProperty>();
                // "late" is listed so its handler is attached and counted, although it is
                // configured only after subscription.
                Updates = new Dictionary<string, int> { { "a", 0 }, { "b", 0 }, { "smooth", 0 }, { "late", 0 } };
                Provider = new ConcreteLinkPropertyProvider<string>(SVClient.instance.GenericDevice, SVClient.instance, new Dictionary<string, LinkPropertyConfigurationSettings>
                {
                    { "a", new LinkPropertyConfigurationSettings { MeasurementId = "WDHR" } },
                    { "b", new LinkPropertyConfigurationSettings { MeasurementId = "WDHR" } },
                    { "smooth", new LinkPropertyConfigurationSettings { MeasurementId = "WDHRS", SmoothAmount = 1 } },
                });
                foreach (string link in Updates.Keys)
                    Provider.Events[link].LinkPropertyUpdated += (key, property, flags) =>
                    {
                        Updates[key]++;
                        if (key == "smooth")
                            Smoothed.Add(property);
                    };
                // Added while the provider is already built and subscribed, to check that a late
                // link is also updated.
                Provider.SetLinkPropertyConfigurationSettings("late", new LinkPropertyConfigurationSettings { MeasurementId = "WDHRA", SmoothAmount = 1 });
            }
            else if (frame == 10)
            {
                // Moves "a" to another measurement; counters are then cleared so the test only
                // counts updates after the move.
                Provider.SetLinkPropertyConfigurationSettings("a", new LinkPropertyConfigurationSettings { MeasurementId = "WDHRA" });
                // Keys are copied first, since writing to the dictionary while enumerating its
                // Keys would throw.
                foreach (string link in new List<string>(Updates.Keys))
                    Updates[link] = 0;
            }
        }
    }

    [Fact]
    public void LinkPropertiesFollowTheirMeasurements()
    {
        PlayerRun.Run("frames 2\nclick 10 10\nframes 40", scenes: () =>
            Player.RegisterScene("MainMenu", () => new GameObject("Main Menu").AddComponent<LinkFollower>()));

        // Each link is updated after the move, the one left behind on the heart rate too.
        Assert.All(LinkFollower.Updates.Values, count => Assert.InRange(count, 10, 100));
        // A smoothed link keeps the one property that its listeners are given.
        Assert.Same(LinkFollower.Provider.FindLinkProperty("smooth"), Assert.Single(LinkFollower.Smoothed));
    }
}
