/*
 * Builds a training page that plots the raw blood volume pulse trace on one line graph and marks
 * each detected heartbeat with its rate in beats per minute. The constructor loads the HRV
 * feedback class, creates the graph object with its camera and configures it. Start, Stop, Pause
 * and Resume forward to the graph only when the base class accepted the state change, so graph and
 * page state stay in step. The heartbeat handler is subscribed in the constructor and removed in
 * Destroy.
 */
using UnityEngine;

using TeldeTix;

public class GraphTrainingPageBVP : GraphTrainingPageBase {

    private AdvancedLineGraph rawBVPTraceGraph;

    public GraphTrainingPageBVP() {
        var usedFeedback = ActiveUser.instance.Feedback;

        // Any feedback other than SimpleHRV is replaced by HRV, so only these two classes are
        // loaded here.
        if (usedFeedback != "SimpleHRV")
            usedFeedback = "HRV";

        // load the HRV feedback if its class is active
        if (SVClient.instance.IsFeedbackClassActive(usedFeedback)) {
            SVClient.instance.LoadFeedbackChannelSet(new FeedbackChannelHandleSet(
            new FeedbackChannelHandle(usedFeedback)
            ));
        }

        GameObject rawBVPObject = new GameObject("Raw BVP Trace Line Graph");
        // Find returns null when that path is missing, and the next line would then throw, so the
        // layout object must exist before the page is built.
        GameObject lineGraphs = GameObject.Find("/GUI Layout/Line Graphs");
        rawBVPObject.transform.parent = lineGraphs.transform;

        GraphTrainingPageBase.CreateCameraForTheGraph(rawBVPObject);
        rawBVPTraceGraph = rawBVPObject.AddComponent<AdvancedLineGraph>();

        // Plots measurement WDBVP from the generic device; the last argument is the text shown
        // when no data arrives.
        var blueLine = LineGraphTraining.CreateLine(
                    SVClient.instance.GenericDevice,
                    "WDBVP",
                    "No BVP Data Available");
        blueLine.LineWidth = 3;
        blueLine.LineRenderMode = GraphLineBase.RenderMode.GL;
        blueLine.DisabledLineTintColor = rawBVPTraceGraph.DisabledGUITintColor;
        rawBVPTraceGraph.AddLine(blueLine);

        // With the auto range mode set below, these y bounds are only the starting range.
        rawBVPTraceGraph.AxisMin = new Vector2(0, 347000);      // x: time, y: BVP
        rawBVPTraceGraph.AxisMax = new Vector2(40, 348000);     // x: time, y: BVP

        rawBVPTraceGraph.LabelText = "Blood Volume Pulse";
        rawBVPTraceGraph.DrawBorder = true;
        rawBVPTraceGraph.AxisLabelPrecision = new Vector2(2, 0);
        rawBVPTraceGraph.ShowYAxisLabelsOnTheRight = true;
        rawBVPTraceGraph.AutoAddsPauseMarkers = false;
        rawBVPTraceGraph.ShowAxisLabelsX = false;
        rawBVPTraceGraph.CommentLineColor = new Color(0.905f, 0.807f, 0.286f, 1.0f);

        rawBVPTraceGraph.UpdateInterval = 0.01f;                // update the graph at 100Hz
        rawBVPTraceGraph.UseUrgentMeasurement = true;
        rawBVPTraceGraph.XAxisMinRange = 5.0f;
        rawBVPTraceGraph.HasYAxisControls = true;               // add +- zoom buttons
        rawBVPTraceGraph.YAxisRangeMode = LineGraphTraining.AxisRangeMode.Auto;
        rawBVPTraceGraph.HasToggleAutoRangeButton = true;
        rawBVPTraceGraph.YAxisZoomMaxLevel = 0.00002f;

        // Removed in Destroy; without that, the client would keep calling into a destroyed page.
        SVClient.instance.HeartBeatEvent += OnHeartBeat;
    }

    protected override void LayoutPage() {
        var tmpRect = contentRect;

        rawBVPTraceGraph.Layout(tmpRect);
    }

    protected override void PassOnGUIPage() {
    }

    override public void PassUpdate() {
    }

    public override bool Start(float startTime = 0.0f) {
        var result = base.Start(startTime);
        if (result) {
            rawBVPTraceGraph.Run(startTime);
        }
        return result;
    }

    public override bool Stop() {
        var result = base.Stop();
        if (result) {
            // Stop clears the graph, whereas Pause keeps its contents.
            rawBVPTraceGraph.ResetAll();
        }
        return result;
    }

    public override bool Pause() {
        var result = base.Pause();
        if (result)
            rawBVPTraceGraph.Pause();
        return result;
    }

    public override bool Resume() {
        var result = base.Resume();
        if (result)
            rawBVPTraceGraph.Resume();
        return result;
    }

    public override void AddComment(string commentText) {
        rawBVPTraceGraph.AddComment(commentText, -1f, false);
    }

    public override void PassOnPostRenderPage() {
    }

    public override void Destroy() {
        base.Destroy();
        SVClient.instance.HeartBeatEvent -= OnHeartBeat;
        UnityEngine.GameObject.Destroy(rawBVPTraceGraph.gameObject);
    }

    public override bool Enabled {
        set {
            // Only a real change is pushed to the graph.
            if (base.Enabled != value)
                rawBVPTraceGraph.GUIEnabled = value;
            base.Enabled = value;
        }
    }

    public override int GUIDepth {
        get {
            return base.GUIDepth;
        }

        set {
            base.GUIDepth = value;
            // Reads back the base value so the graph gets whatever the base stored.
            rawBVPTraceGraph.GUIDepth = base.GUIDepth;
        }
    }

    void OnHeartBeat(float interBeatInterval, float timeStamp) {
        // Beats per minute from the interval in seconds; e.g. 0.8 gives 60 / 0.8 = 75.
        int heartRate = Mathf.RoundToInt(60f / interBeatInterval);
        // Rates are placed at the beat's timestamp only while running, unpaused and receiving
        // data, so stopped or paused periods get no rate markers.
        if (isRunning && !isPaused && rawBVPTraceGraph.IsReceivingData) {
            rawBVPTraceGraph.AddComment(heartRate.ToString(), timeStamp, false);
        }
    }
}
