/*
 * Builds a one-graph training page that shows a smoothed heart-rate line and forwards the page's
 * lifecycle to it. The constructor selects which feedback set to load, creates the graph under the
 * shared "Line Graphs" object and configures its axes, labels and comment markers. Start, Stop,
 * Pause and Resume act on the graph only when the base page accepts the transition. Layout gives
 * the graph the whole content rect, and Destroy removes the graph's GameObject after the base
 * cleanup.
 */
using UnityEngine;

public class GraphTrainingPageHRAbsolute : GraphTrainingPageBase
{
    protected HeartRateGraph mainGraph;

    public GraphTrainingPageHRAbsolute()
    {
        // Any feedback value other than "SimpleHRV", including null or an empty string, is
        // replaced by "HRV", so only these two names ever reach the client.
        string currentFeedback = ActiveUser.instance.Feedback;
        if (currentFeedback != "SimpleHRV")
            currentFeedback = "HRV";

        // The channel set is loaded only when that feedback class is already active; otherwise
        // whatever the client currently has stays in place.
        if (SVClient.instance.IsFeedbackClassActive(currentFeedback))
            SVClient.instance.LoadFeedbackChannelSet(
                new TeldeTix.FeedbackChannelHandleSet(
                    new TeldeTix.FeedbackChannelHandle(currentFeedback)));

        mainGraph = HeartRateGraph.Create(
            GameObject.Find("/GUI Layout/Line Graphs"),
            "Main HR Line Graph",
            HeartRateGraph.Measurement.Smooth);

        mainGraph.AxisMin = new Vector2(0, 50); 
        mainGraph.AxisMax = new Vector2(120, 90);
        mainGraph.LabelText = "Heart Rate";
        mainGraph.DrawBorder = false;
        mainGraph.AxisLabelPrecision = new Vector2(2, 0);
        mainGraph.ShowYAxisLabelsOnTheRight = true;
        mainGraph.CommentsMinimalInterval = 1.0f;
        mainGraph.CommentsMinimalIntervalIsAbsolute = false;
        mainGraph.CommentLineColor = new Color(0.905f, 0.807f, 0.286f, 1.0f);
    }

    protected override void LayoutPage()
    {
        mainGraph.Layout(contentRect);
    }

    protected override void PassOnGUIPage()
    {
    }

    public override void PassUpdate()
    {        
    }

    public override bool Start(float startTime = 0.0f)
    {
        // The graph follows the base result, so a start the base page refuses never sets the graph
        // running.
        bool result = base.Start(startTime);
        if (result)
            mainGraph.Run(startTime);
        return result;
    }

    public override bool Stop()
    {
        bool result = base.Stop();
        if (result)
            mainGraph.ResetAll();
        return result;
    }

    public override bool Pause()
    {
        bool result = base.Pause();
        if (result)
            mainGraph.Pause();
        return result;
    }

    public override bool Resume()
    {
        bool result = base.Resume();
        if (result)
            mainGraph.Resume();
        return result;
    }

    public override void AddComment(string commentText)
    {
        mainGraph.AddComment(commentText, -1, false);
    }

    public override void PassOnPostRenderPage()
    {
    }

    public override void Destroy()
    {
        base.Destroy();
        UnityEngine.Object.Destroy(mainGraph.gameObject);
    }

    public override bool Enabled
    {
        set
        {
            // Graph visibility is pushed only on a real change, while the base value is always
            // written.
            if (Enabled != value)
            {
                mainGraph.GUIEnabled = value;
            }
            base.Enabled = value;
        }
    }

    public override int GUIDepth
    {
        get
        {
            return base.GUIDepth;
        }
        set
        {
            base.GUIDepth = value;
            // The graph copies base.GUIDepth back rather than the incoming value, so any change
            // the base setter makes to the depth is mirrored.
            mainGraph.GUIDepth = base.GUIDepth;
        }
    }
}
