/*
 * Shows a smoothed heart-rate graph and a breathing pacer graph stacked in the same content area,
 * both driven together by the page lifecycle. The constructor resolves the feedback set the same
 * way as the heart-rate-only page, then builds the pacer graph by hand: a new GameObject under the
 * shared "Line Graphs" parent, a camera, and a PacerGraph component. Every Start, Stop, Pause,
 * Resume, Enabled and GUIDepth change goes to both graphs, but comments go only to the heart-rate
 * graph. Destroy removes both GameObjects.
 */
using UnityEngine;

public class GraphTrainingPageHRPacer : GraphTrainingPageBase
{
    protected HeartRateGraph mainGraph;
    protected PacerGraph pacerGraph;

    public GraphTrainingPageHRPacer()
    {
        // Values other than "SimpleHRV" collapse to "HRV" before the active check below.
        string currentFeedback = ActiveUser.instance.Feedback;
        if (currentFeedback != "SimpleHRV")
            currentFeedback = "HRV";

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

        // The pacer graph has no Create helper here, so it gets its own parent object under the
        // line-graph container, its own camera, and the component added by name and fetched back
        // with a cast.
        GameObject pacerGraphParent = new GameObject("Pacer Graph");
        GameObject mainGrapthParentGO = GameObject.Find("/GUI Layout/Line Graphs");
        pacerGraphParent.transform.parent = mainGrapthParentGO.transform;
        GraphTrainingPageBase.CreateCameraForTheGraph(pacerGraphParent);
        pacerGraphParent.AddComponent("PacerGraph");
        pacerGraph = (PacerGraph)pacerGraphParent.GetComponent("PacerGraph");
        pacerGraph.AxisMin = new Vector2(0, -0.4f);
        pacerGraph.AxisMax = new Vector2(120, 1.25f);
        pacerGraph.LabelText = "Pacer";
        pacerGraph.DrawBorder = false;
        pacerGraph.ShowYAxisLabelsOnTheRight = true;
        pacerGraph.CommentsMinimalInterval = 1.0f;
        pacerGraph.CommentsMinimalIntervalIsAbsolute = false;
        pacerGraph.CommentLineColor = new Color(0.905f, 0.807f, 0.286f, 1.0f);
        // Called after the pacer's own axis and style values are set, so anything it changes
        // overrides those assignments.
        pacerGraph.SetToMatchHeartRateGraph();
    }

    protected override void LayoutPage()
    {
        // Splits the content into two equal bands with a 15-unit gap. For example, with a height
        // of 415 each band is (415 - 15) / 2 = 200. The heart-rate graph starts 215 above
        // contentRect.y, and the pacer graph keeps contentRect.y with the same 200 height.
        float spacing = 15;
        Rect myRect = contentRect;
        myRect.height = (contentRect.height - spacing) / 2;
        myRect.y += myRect.height + spacing;
        mainGraph.Layout(myRect);
  
        Rect pacerRect = contentRect;
        pacerRect.height = myRect.height;
        pacerGraph.Layout(pacerRect);
    }

    protected override void PassOnGUIPage()
    {
       
    }

    public override void PassUpdate()
    {        
    }

    public override bool Start(float startTime = 0.0f)
    {
        // Both graphs start from the same startTime, so their time axes line up.
        bool result = base.Start(startTime);
        if (result)
        {
            mainGraph.Run(startTime);
            pacerGraph.Run(startTime);
        }
        return result;
    }

    public override bool Stop()
    {
        bool result = base.Stop();
        if (result)
        {
            mainGraph.ResetAll();
            pacerGraph.ResetAll();
        }
        return result;
    }

    public override bool Pause()
    {
        bool result = base.Pause();
        if (result)
        {
            mainGraph.Pause();
            pacerGraph.Pause();
        }
        return result;
    }

    public override bool Resume()
    {
        bool result = base.Resume();
        if (result)
        {
            mainGraph.Resume();
            pacerGraph.Resume();
        }
        return result;
    }

    public override void AddComment(string commentText)
    {
        // Comments land only on the heart-rate graph; the pacer graph gets none.
        mainGraph.AddComment(commentText, -1, false);
    }

    public override void PassOnPostRenderPage()
    {
    }

    public override void Destroy()
    {
        // Both graph GameObjects are destroyed separately because each was created as its own
        // object.
        base.Destroy();
        UnityEngine.Object.Destroy(mainGraph.gameObject);
        UnityEngine.Object.Destroy(pacerGraph.gameObject);
    }

    public override bool Enabled
    {
        set 
        {
            // The change check keeps the two graphs from being toggled again when the value is
            // unchanged.
            if (Enabled != value)
            {
                mainGraph.GUIEnabled = value;
                pacerGraph.GUIEnabled = value;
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
            mainGraph.GUIDepth = base.GUIDepth;
            pacerGraph.GUIDepth = base.GUIDepth;
        }
    }
}
