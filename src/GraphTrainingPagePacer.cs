/*
 * Shows a breathing pacer graph, with an optional breathing animation below it that the user can
 * hide or show with a toggle button. The constructor subscribes to breath-time changes, sets up
 * the animation paused, builds the pacer graph under the shared "Line Graphs" object, and may load
 * the HRV-style feedback set. LayoutPage chooses between the graph-plus-animation arrangement and
 * a graph-only arrangement based on showBreathingAnimation. PassOnGUIPage flips that flag from the
 * button state and lays the page out again. The lifecycle methods keep the graph and the animation
 * running or paused together.
 */
using UnityEngine;
using TeldeTix;
using TeldeTix.Mobile;
using System;

public class GraphTrainingPagePacer : GraphTrainingPageBase
{
    protected PacerGraph mainGraph;
    private BreathingDemo breathingDemo;
    private ToggleButton toggleVisibilityButton;
    private bool showBreathingAnimation = true;

    public GraphTrainingPagePacer()
    {
        // Paired with the removal in Destroy; if Destroy is skipped, the client's event keeps a
        // reference to this page and keeps re-initialising the demo.
        SVClient.instance.BreathTimeChanged += OnBreathTimeChanged;
        
        breathingDemo = BreathingDemo.Instance();
        // With no breath time available, the demo is not initialised here and only a warning is
        // logged; a later BreathTimeChanged event can still initialise it.
        float? breatheTime = SVClient.instance.BreathPacerBreathTime;
        if (breatheTime.HasValue)
            breathingDemo.Init(breatheTime.Value);
        else
            Debug.LogWarning("breath pacer breath time is null");
        // The animation starts visible but paused; Start or Resume later calls Play.
        breathingDemo.SetBackgroundRender(false);
        breathingDemo.Pause();

        toggleVisibilityButton = new ToggleButton(true);
        toggleVisibilityButton.Title = "Hide";
        toggleVisibilityButton.ButtonKind = ToggleButton.Kind.UpDown;
        
        GameObject pacerGraphParent = new GameObject("Main HR Line Graph");
        GameObject mainGraphParentGO = GameObject.Find("/GUI Layout/Line Graphs");
        pacerGraphParent.transform.parent = mainGraphParentGO.transform;
        GraphTrainingPageBase.CreateCameraForTheGraph(pacerGraphParent);
        pacerGraphParent.AddComponent("PacerGraph");
        mainGraph = (PacerGraph)pacerGraphParent.GetComponent("PacerGraph");
        mainGraph.AxisMin = new Vector2(0, -0.4f);
        mainGraph.AxisMax = new Vector2(60, 1.25f); ;
        mainGraph.LabelText = "Pacer";
        mainGraph.DrawBorder = false;
        mainGraph.ShowYAxisLabelsOnTheRight = true;
        mainGraph.CommentsMinimalInterval = 1.0f;
        mainGraph.CommentsMinimalIntervalIsAbsolute = false;
        mainGraph.CommentLineColor = new Color(0.905f, 0.807f, 0.286f, 1.0f);

        string currentFeedback = ActiveUser.instance.Feedback;
        if (currentFeedback != "SimpleHRV")
            currentFeedback = "HRV";

        // Feedback is loaded only outside calibration mode, and only when the class both exists
        // and is active. Values other than "SimpleHRV" are first mapped to "HRV".
        if (!GraphTrainingLayout.instance.CalibrationScreenMode && (SVClient.instance.FindFeedbackClass(currentFeedback) != null && SVClient.instance.IsFeedbackClassActive(currentFeedback)))
            SVClient.instance.LoadFeedbackChannelSet(
                new TeldeTix.FeedbackChannelHandleSet(
                    new TeldeTix.FeedbackChannelHandle(currentFeedback)));
    }

    protected override void LayoutPage()
    {                
        // The graph takes height / 2.5, which is 40%, and the animation gets the remaining 60%
        // directly after it. For example, with a height of 500 the graph is 200 tall and the
        // animation area is 300 tall, starting at y + 200.
        Rect pacerGraphContenRect = contentRect;
        pacerGraphContenRect.height = contentRect.height/2.5f;
        Rect breathingAnimationRect = pacerGraphContenRect;
        breathingAnimationRect.height = contentRect.height - pacerGraphContenRect.height;
        breathingAnimationRect.y += pacerGraphContenRect.height;

        // The animation area is resized by the helper using the demo's original proportions and
        // then converted with RectToGUI, so the toggle position derived from it is in GUI
        // coordinates.
        breathingAnimationRect = breathingAnimationRect.SizeRectInRect(0.75f, 0.95f,Calc.Align.CenterCenter,new Vector2(0,0),breathingDemo.GetOriginalProportions()).RectToGUI();
        Rect toggleVisibilityRect = new Rect(0, 0, 200, 50);
        toggleVisibilityRect.x = pacerGraphContenRect.x;
        
        // With the animation shown, the y range becomes -0.15 to 1.35; hiding it restores -0.4 to
        // 1.25. The x range is kept as is.
        if (showBreathingAnimation)
        {
            mainGraph.AxisMin = new Vector2(mainGraph.AxisMin.x, -0.15f);
            mainGraph.AxisMax = new Vector2(mainGraph.AxisMax.x, 1.35f);
            breathingDemo.SetRect(breathingAnimationRect);
            toggleVisibilityRect.y = breathingAnimationRect.y + breathingAnimationRect.height - toggleVisibilityButton.Bounds.height;
        }
        else
        {
            // In graph-only mode the graph takes the full content height minus 45 (button height
            // 50 less 5), leaving a strip for the button.
            pacerGraphContenRect = contentRect;
            mainGraph.AxisMin = new Vector2(mainGraph.AxisMin.x, -0.4f);
            mainGraph.AxisMax = new Vector2(mainGraph.AxisMax.x, 1.25f);
            pacerGraphContenRect.height -= (toggleVisibilityRect.height - 5);
            toggleVisibilityRect.y = breathingAnimationRect.y;
        }

        toggleVisibilityButton.Frame = toggleVisibilityRect;
        Debug.Log(toggleVisibilityButton.Frame);
        Debug.Log(toggleVisibilityButton.Bounds);
        mainGraph.Layout(pacerGraphContenRect);
    }

    protected override void PassOnGUIPage()
    {
        // The button must be drawn before its ToggleState is read. The page is relaid out only on
        // the pass where the state flips; on all other passes the animation is rendered, so it
        // skips rendering on a flip pass.
        toggleVisibilityButton.OnGUI();
        switch (toggleVisibilityButton.ToggleState)
        {
            case ToggleButton.ToggleStateType.FromOnToOff:
                showBreathingAnimation = false;
                // Hiding the animation switches the demo to background rendering; showing it again
                // switches that back off.
                breathingDemo.SetBackgroundRender(true);
                toggleVisibilityButton.Title = "Show";
                LayoutPage();
                break;
            case ToggleButton.ToggleStateType.FromOffToOn:
                showBreathingAnimation = true;
                breathingDemo.SetBackgroundRender(false);
                toggleVisibilityButton.Title = "Hide";
                LayoutPage();
                break;
            default:
                breathingDemo.Render();
                break;
        }
        
    }

    public override void PassUpdate()
    {        
    }

    /// <summary>
    /// The graph and the animation are started together, and Stop, Pause and Resume below keep them
    /// in step.
    /// </summary>
    public override bool Start(float startTime = 0.0f)
    {
        bool result = base.Start(startTime);
        if (result)
        {
            mainGraph.Run(startTime);
            breathingDemo.Play();
        }
        return result;
    }

    public override bool Stop()
    {
        bool result = base.Stop();
        if (result)
        {
            mainGraph.ResetAll();
            breathingDemo.Pause();
        }
        return result;
    }

    public override bool Pause()
    {
        bool result = base.Pause();
        if (result)
        {
            mainGraph.Pause();
            breathingDemo.Pause();
        }
        return result;
    }

    public override bool Resume()
    {
        bool result = base.Resume();
        if (result)
        {
            mainGraph.Resume();
            breathingDemo.Play();
        }        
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
        // Unsubscribing here ends the handler registered in the constructor.
        SVClient.instance.BreathTimeChanged -= OnBreathTimeChanged;
    }

    public override bool Enabled
    {
        set
        {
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
            mainGraph.GUIDepth = base.GUIDepth;            
        }
    }

    private void OnBreathTimeChanged(IBreathPacer sender, float newBreathTime)
    {
        // Each new breath time re-initialises the demo with that value.
        breathingDemo.Init(newBreathTime);
    }
}
