/*
 * Holds xunit tests of the client framework. Most check small value types and helpers directly,
 * while the timer and dialog tests register a scene with Player and drive it with a script of
 * frames and clicks. The scene components store their results in static fields, and the tests read
 * those fields after Player.Run returns.
 */
using System.IO;
using TeldeTix;
using TeldeTix.BFBLibInterop;
using TeldeTix.Mobile;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class FrameworkTests
{
    [Fact]
    public void RangesTakeTheirTypeFromTheirEnds()
    {
        Assert.Equal(Math.RangeType.Positive, new Math.Range(10, 20).Type);
        Assert.Equal(Math.RangeType.Empty, new Math.Range(5, 5).Type);
        var reversed = new Math.Range(20, 10);
        float ranged;
        // The range 20 to 10 runs backwards, so 12 maps to (12 - 20) / (10 - 20) = 0.8.
        Assert.True(reversed.TryClamp(12, out ranged));
        Assert.Equal(0.8f, ranged, 3);
        // 25 lies outside the range, so TryClamp fails, while Clamp on the forward range pins 25
        // to its top end, 1.
        Assert.False(reversed.TryClamp(25, out ranged));
        Assert.Equal(1f, new Math.Range(10, 20).Clamp(25));
    }

    [Fact]
    public void GraphAxisRoundsTheStepAndCoversTheRange()
    {
        var axis = Calc.GetGraphAxisParams(0, 100, 6, 0);
        Assert.Equal(20f, axis.increment);
        Assert.True(axis.min <= 0 && axis.max >= 100);
        // An empty range such as 5 to 5 yields no labels.
        Assert.Equal(0, Calc.GetGraphAxisParams(5, 5, 6, 0).numLabels);
    }

    [Fact]
    public void SVStringsRoundTripUtf8AndFreeOnce()
    {
        var text = SVString.Alloc("é");
        // Length counts UTF-8 bytes, and "é" takes two.
        Assert.Equal(2, text.Length);
        Assert.Equal("é", (string)text);
        Assert.True(SVString.TryFree(ref text));
        // TryFree takes the string by ref, so a second call on the same variable reports that
        // nothing is left to free.
        Assert.False(SVString.TryFree(ref text));
        // Null and the empty string stay distinct after the round trip.
        Assert.Null((string)SVString.Alloc(null));
        Assert.Equal("", (string)SVString.Alloc(""));
    }

    [Fact]
    public void NavKeepsTheSectionHistory()
    {
        Nav.instance.SetCurrentSection(Nav.Section.ChooseUser);
        Nav.instance.SetCurrentSection(Nav.Section.MainMenu);
        Assert.Equal(Nav.Section.MainMenu, Nav.instance.GetCurrentSection());
        Assert.Equal(Nav.Section.ChooseUser, Nav.instance.GetLastSection());
    }

    private struct Point : TeldeTix.Graphing.IGraphLinePoint
    {
        public float X { get; set; }
        public float Y { get; set; }
    }

    [Fact]
    public void GraphLineBoundsForgetARemovedPoint()
    {
        var line = new TeldeTix.Graphing.Generic.GraphLine<Point>();
        line.TryAddPoint(new Point { X = 0, Y = 10 });
        line.TryAddPoint(new Point { X = 1, Y = 20 });
        // This removes the second point (Y 20), so a MaxY of 15 shows the bound was recomputed
        // rather than kept at 20.
        line.TryRemovePoint(1);
        line.TryAddPoint(new Point { X = 2, Y = 15 });
        Assert.Equal(2f, line.MaxX);
        Assert.Equal(15f, line.MaxY);
    }

    /// <summary>Subscribes three handlers to the timer, then removes the first and the third.</summary>
    private class TimerUser : MonoBehaviour
    {
        public static int[] Calls;

        private void Start()
        {
            Calls = new int[3];
            var handles = new object[3];
            for (int i = 0; i < 3; i++)
            {
                // This copies the loop variable, because the lambdas would otherwise share i, read
                // 3 and index past Calls.
                int n = i;
                handles[i] = SVTimer.Instance.AddSubscriber(0.01f, (sender, eventType) =>
                {
                    if (eventType == SVTimer.EventType.IntervalElapsed)
                        Calls[n]++;
                    return true;
                });
            }
            // The handles are removed in the same Start, before any interval can elapse.
            SVTimer.Instance.RemoveSubscriber(handles[0]);
            SVTimer.Instance.RemoveSubscriber(handles[2]);
        }
    }

    [Fact]
    public void TimerRemovesTheSubscriberOfAHandle()
    {
        Player.RegisterScene("Timer", () => new GameObject("Timer User").AddComponent<TimerUser>());
        Player.Run("Timer", new StringReader("frames 5\n"));
        Assert.Equal(0, TimerUser.Calls[0]);
        // Only the middle handler still fires, and its count depends on how many intervals the
        // five frames cover, so a range is checked.
        Assert.InRange(TimerUser.Calls[1], 1, 6);
        Assert.Equal(0, TimerUser.Calls[2]);
    }

    /// <summary>Shows a message box with four buttons and keeps the button pressed.</summary>
    private class DialogUser : MonoBehaviour
    {
        public static DialogWindow.ButtonType Pressed;
        private GUIUtilities.DialogWindowResult<DialogWindow.ButtonType> dialog;

        private void Start()
        {
            Pressed = DialogWindow.ButtonType.Unknown;
            dialog = GUIUtilities.Instance.MessageBox("Choose", "Pick one", DialogWindow.Type.CustomButtons, GUIUtilities.DialogWindowModalityClass.Normal, false);
            dialog.SetButtonsTitles(new[] { "One", "Two", "Three", "Four" });
        }

        private void Update()
        {
            // Value stays Unknown until a button is pressed, so Update polls it each frame.
            if (dialog.Value != DialogWindow.ButtonType.Unknown)
                Pressed = dialog.Value;
        }
    }

    [Fact]
    public void MessageBoxTellsTheFourthButton()
    {
        Player.RegisterScene("Dialog", () => new GameObject("Dialog User").AddComponent<DialogUser>());
        // The script runs three frames to show the box, then a click at the button's position,
        // then two frames for the press to register.
        Player.Run("Dialog", new StringReader("frames 3\nclick 758 400\nframes 2\n")); // the button "Four"
        Assert.Equal(DialogWindow.ButtonType.Fourth, DialogUser.Pressed);
    }
}
