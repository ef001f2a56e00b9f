/*
 * Manages a page of several graph sites where only one is visible at a time, picked from a
 * dropdown that exists only when more than one graph is configured. Configure stores the settings,
 * makes the first graph active and hides the others, then lays out and calls OnGraphSelected.
 * Start, Stop, Pause and Resume act on the graphs only after the base class accepts the call.
 * Tri-state aggregates combine the per-graph answers, and a false result resets all graphs. A run
 * that cannot start yet is kept as a pending command and retried from PassUpdate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.XPath;
using UnityEngine;
using TeldeTix;
using TeldeTix.Mobile;
using Screen = TeldeTix.Screen;

public class GraphTrainingMultiGraphPage : GraphTrainingPageBase
{
    /// <summary>
    /// Clears the selection state before reading the new graphs, so a repeated call drops the old
    /// dropdown. The sequence is enumerated several times here and in later members, so it must
    /// yield the same graphs each time.
    /// </summary>
    protected void Configure(ConfigSettings config)
    {
        this.config = config;
        activeGraph = null;
        graphSelectionButton = null;
        delayedGraphCommand = DelayedGraphCommand.None;

        if(this.config.Graphs == null)
            return;

        int graphCount = this.config.Graphs.Count();
        // An empty sequence is stored as null, so every later null check also covers the no-graph
        // case. No graph is then selected and OnGraphSelected is not called.
        if(graphCount == 0)
        {
            this.config.Graphs = null;
            return;
        }
        // With a single graph no dropdown is built, and the visibility of the other graphs is left
        // untouched.
        activeGraph = this.config.Graphs.First();
        activeGraph.Visible = true;

        if(graphCount > 1)
        {
            graphSelectionButton = new DropdownListButton();
            graphSelectionButton.Title = activeGraph.LabelText;
            graphSelectionButton.Background = TeldeTix.Mobile.PushButton.BackgroundType.Black;
            graphSelectionButton.Icon = Resources.Load<Texture>("Mobile/Textures/MMCaret");
            graphSelectionButton.IconHover = Resources.Load<Texture>("Mobile/Textures/MMCaretOver");
            graphSelectionButton.DropdownListScrollable = false;
            graphSelectionButton.AutoFitsByHeight = false;
            graphSelectionButton.AutoFitsByWidth = false;
            graphSelectionButton.ButtonFontSize = Screen.AdjustFontSize(14);

            foreach(var graph in this.config.Graphs)
            {
                // Each graph is its own dropdown payload, which PassOnGUIPage casts back to
                // GraphSite.
                graphSelectionButton.AddItem(graph.LabelText, graph);
                if(!object.ReferenceEquals(graph, activeGraph))
                    graph.Visible = false;
            }
        }

        // A zero content height skips layout here.
        if(contentRect.height > 0.0f)
            LayoutPage();
        OnGraphSelected(activeGraph);
    }


    /// <summary>
    /// Hides the base class's ConfigSettings. The copy constructor shares the same Graphs sequence
    /// instead of copying its items.
    /// </summary>
    protected new struct ConfigSettings
    {
        public ConfigSettings(ConfigSettings other)
        {
            Graphs = other.Graphs;
            GraphSpacingPercent = other.GraphSpacingPercent;
        }

        /// <summary>
        /// The flag only gives this constructor a distinct signature. A spacing of 0.02 is two
        /// percent of the content height: 500 px of height gives a 10 px margin.
        /// </summary>
        private ConfigSettings(bool isDefault)
        {
            Graphs = null;
            GraphSpacingPercent = 0.02f;
        }

        public IEnumerable<GraphSite> Graphs { get; set; }
        public float GraphSpacingPercent { get; set; }

        public static readonly ConfigSettings Default = new ConfigSettings(true);
    }

    private ConfigSettings config = ConfigSettings.Default;


    protected override void PassOnGUIPage()
    {
        if(graphSelectionButton != null)
        {
            // Render yields the chosen item or null. Choosing the graph that is already active
            // returns early in ActivateGraph.
            var selection = graphSelectionButton.Render();
            if(selection != null)
                ActivateGraph((GraphSite) selection);
        }
    }

    /// <summary>
    /// Run is set when a run was asked for while some graph could not run yet.
    /// </summary>
    private enum DelayedGraphCommand
    {
        None = 0,
        Run,
    }

    private void RunGraphs()
    {
        if(config.Graphs == null)
            return;

        // Null means no graph implements IRunnableGraph, so nothing is queued.
        bool? canAllRun = AllGraphsCanRun;
        if(!canAllRun.HasValue)
            return;
        if(!canAllRun.Value)
        {
            // PassUpdate calls RunGraphs again on every update until every runnable graph can run.
            if(delayedGraphCommand == DelayedGraphCommand.None)
                delayedGraphCommand = DelayedGraphCommand.Run;
            return;
        }

        foreach(var graph in config.Graphs)
            RunGraph<GraphSite>(graph, CurrentTime);

        bool? those = AllGraphsRunning;
        // A null result compares as not equal to false, so pages without runnable graphs are never
        // reset here. A false result, meaning some graph failed to start, resets all graphs, and
        // that also clears the pending command.
        if(those == false)
        {            
            StopGraphs();
        }

        if(delayedGraphCommand == DelayedGraphCommand.Run)
            delayedGraphCommand = DelayedGraphCommand.None;
    }

    private void StopGraphs()
    {
        if(config.Graphs == null)
            return;

        // Clears the pending command first, so PassUpdate cannot restart graphs after a stop.
        // ResetAll runs on every graph, runnable or not.
        delayedGraphCommand = DelayedGraphCommand.None;

        foreach(var graph in config.Graphs)
            graph.ResetAll();
    }

    public override void PassUpdate()
    {
        if(delayedGraphCommand == DelayedGraphCommand.Run)
            RunGraphs();
 
    }

    public override bool Start(float startTime = 0.0f)
    {
        if(!base.Start(startTime))
            return false;
        // Graphs start at CurrentTime, but only graphs with a time x-axis receive it.
        RunGraphs();
        return true;
    }

    public override bool Stop()
    {
        if(!base.Stop())
            return false;
        StopGraphs();
        return true;
    }

    private void PauseGraphs()
    {
        if(config.Graphs == null)
            return;

        // GraphsRunning may reset the graphs itself when it finds a mix of running and stopped
        // graphs.
        if(GraphsRunning != true)
            return;

        foreach(var graph in config.Graphs)
            PauseGraph<GraphSite>(graph);

        // Any runnable graph that did not pause causes a reset, so the graphs never end up partly
        // paused.
        if(AllGraphsPaused == false)
        {
            StopGraphs();
        }
    }

    public override bool Pause()
    {
        if(!base.Pause())
            return false;
        PauseGraphs();
        return true;
    }

    private void ResumeGraphs()
    {
        if(config.Graphs == null)
            return;

        if(GraphsRunning != true)
            return;

        foreach(var graph in config.Graphs)
            ResumeGraph<GraphSite>(graph);

        // AllGraphsResumed is false while any runnable graph still reports paused.
        if(AllGraphsResumed == false)
        {
            StopGraphs();
        }
    }

    public override bool Resume()
    {
        if(!base.Resume())
            return false;
        ResumeGraphs();
        return true;
    }

    public override void PassOnPostRenderPage()
    {
    }

    protected void DestroyGraphs()
    {
        if(config.Graphs == null)
            return;

        // Destroys each graph's GameObject, then nulls Graphs so that all other members treat the
        // page as empty.
        foreach(var graph in config.Graphs)
            UnityEngine.Object.Destroy(graph.gameObject);
        config.Graphs = null;
    }

    public override void Destroy()
    {
        base.Destroy();
        // default(ConfigSettings) has null Graphs and a spacing of 0, not the 0.02 that
        // ConfigSettings.Default holds.
        config = default(ConfigSettings);
    }

    public override float RightPadding
    {
        get {
            if(activeGraph == null)
                return 0.0f;
            // Gap between the right edge of the content and the active plot area: content x 0,
            // width 800 and GraphRect x 60, width 700 give 40.
            return contentRect.x + contentRect.width - (activeGraph.GraphRect.x + activeGraph.GraphRect.width);
        }
    }

    public override bool Enabled
    {
        set
        {
            base.Enabled = value;

            if(config.Graphs == null)
                return;

            foreach(var graph in config.Graphs)
                graph.GUIEnabled = value;
        }
    }

    public override float CameraDepth
    {
        get {
            return base.CameraDepth;
        }
        set {
            base.CameraDepth = value;

            if(config.Graphs == null)
                return;

            foreach(var graph in config.Graphs)
            {
                // The component is looked up by its type name. Graphs without a Camera are
                // skipped.
                Camera cam = graph.gameObject.GetComponent("Camera") as Camera;
                if(cam != null)
                    cam.depth = value;
            }
        }
    }

    public override int GUIDepth
    {
        get {
            return base.GUIDepth;
        }
        set {
            base.GUIDepth = value;

            if(config.Graphs == null)
                return;

            foreach(var graph in config.Graphs)
                graph.GUIDepth = value;
        }
    }

    protected override void LayoutPage()
    {
        if(config.Graphs == null)
            return;

        // Insets the content on every side by the spacing: 800x500 at 0.02 gives a spacing of 10
        // and an area of 780x480 at offset 10,10.
        Rect r = contentRect;
        float spacing = config.GraphSpacingPercent * contentRect.height;
        r.x += spacing;
        r.y += spacing;
        r.width -= 2.0f * spacing;
        r.height -= 2.0f * spacing;

        if(graphSelectionButton != null)
        {
            Rect bouttons = r;
            // Flips the y value against Screen.Height: Screen.Height 600, y 10 and height 480 give
            // 110. The graph area then loses the button height plus one spacing.
            bouttons.y = Screen.Height - bouttons.y - bouttons.height;
            bouttons.x += spacing;
            graphSelectionButton.Frame = bouttons;
            r.height -= graphSelectionButton.Bounds.height + spacing;
        }

        // Every graph gets the same rect, because only one is visible at a time.
        foreach(var graph in config.Graphs)
            graph.Layout(r);

        if(graphSelectionButton != null)
        {
            Rect frame = activeGraph.Frame;
            Rect buttonBounds = graphSelectionButton.Bounds;
            Vector2 buttonPosition = graphSelectionButton.Position;

            Rect graphRect = activeGraph.GraphRect;
            float rightPadding = frame.x + frame.width - (graphRect.x + graphRect.width);
 
            // Puts the button's right edge two paddings left of the frame's right edge. Frame x
            // 10, width 780, graphRect x 60, width 690 and a 120-wide button give padding 40 and x
            // = 790 - 80 - 120 = 590.
            buttonPosition.x = frame.x + frame.width - rightPadding * 2.0f - buttonBounds.width;

            float toggleButtonHeight = spacing;
            if(activeGraph != null && activeGraph.HasToggleAutoRangeButton)
                toggleButtonHeight =  activeGraph.ToggleAutoRangeButtonFrame.height;
            // Puts the button above the plot area, raised by the auto-range toggle height when the
            // graph has one, else by the spacing.
            buttonPosition.y = Screen.Height - graphRect.y - graphRect.height - buttonBounds.height - toggleButtonHeight;

            graphSelectionButton.Position = buttonPosition;
        }
    }

    /// <summary>
    /// Activates the graph only if that same instance is in the configured sequence. Force makes
    /// the layout and the notification happen again even when it is already active.
    /// </summary>
    protected void SelectGraph(GraphSite otherGraph)
    {
        if(config.Graphs == null)
            return;

        foreach(var graph in config.Graphs)
        {
            if(object.ReferenceEquals(otherGraph, graph))
            {
                ActivateGraph(otherGraph, true);
                break;
            }
        }
    }

    /// <summary>
    /// Without force, picking the current graph does nothing. Otherwise it swaps visibility,
    /// retitles the dropdown, lays out again and notifies.
    /// </summary>
    private void ActivateGraph(GraphSite graph, bool force = false)
    {
        if(!force && object.ReferenceEquals(activeGraph, graph))
            return;

        activeGraph.Visible = false;
        activeGraph = graph;
        activeGraph.Visible = true;

        if(graphSelectionButton != null)
            graphSelectionButton.Title = activeGraph.LabelText;
        LayoutPage();
        OnGraphSelected(activeGraph);
    }

    /// <summary>
    /// Hook called at the end of Configure and after every activation.
    /// </summary>
    protected virtual void OnGraphSelected(GraphSite graph)
    {
    }

    /// <summary>
    /// The result is the first non-null answer, and any false returns at once. Non-runnable,
    /// running, stopped gives null, then true, then false.
    /// </summary>
    private bool? AllGraphsRunning
    {
        get {
            if(config.Graphs == null)
                return null;
            bool? result = null;
            bool? check;
            foreach(var graph in config.Graphs)
            {
                check = IsGraphRunning(graph);
                if(result == null)
                    result = check;
                if(check != null && check == false)
                    return false;
            }
            return result;
        }
    }

    private bool? AllGraphsCanRun
    {
        get {
            if(config.Graphs == null)
                return null;
            bool? result = null;
            bool? check;
            foreach(var graph in config.Graphs)
            {
                check = GraphCanRun(graph);
                if(result == null)
                    result = check;
                if(check != null && check == false)
                    return false;
            }
            return result;
        }
    }

    private bool? AllGraphsPaused
    {
        get {
            if(config.Graphs == null)
                return null;
            bool? result = null;
            bool? check;
            foreach(var graph in config.Graphs)
            {
                check = IsGraphPaused(graph);
                if(result == null)
                    result = check;
                if(check != null && check == false)
                    return false;
            }
            return result;
        }
    }

    private bool? AllGraphsResumed
    {
        get {
            if(config.Graphs == null)
                return null;
            bool? result = null;
            bool? check;
            foreach(var graph in config.Graphs)
            {
                check = IsGraphPaused(graph);
                // Inverts IsPaused: true when at least one runnable graph exists and none is
                // paused.
                if(result == null && check != null)
                    result = check == false;
                if(check != null && check == true)
                    return false;
            }
            return result;
        }
    }

    /// <summary>
    /// Runs the action on the graphs of type T and skips the rest.
    /// </summary>
    protected void ForEachGraph<T>(Action<T> action) where T : GraphSite
    {
        if(config.Graphs == null)
            return;

        foreach(var slot in config.Graphs)
        {
            T graph = slot as T;
            if(graph == null)
                continue;
            action(graph);
        }
    }

    /// <summary>
    /// Stops at the first graph for which the predicate returns true.
    /// </summary>
    protected void ForEachGraph<T>(Func<T, bool> pred) where T : GraphSite
    {
        if(config.Graphs == null)
            return;

        foreach(var slot in config.Graphs)
        {
            T graph = slot as T;
            if(graph == null)
                continue;
            if(pred(graph))
                break;
        }
    }

    private bool? GraphsRunning
    {
        get {
            if(config.Graphs == null)
                return null;
            bool? runs = AllGraphsRunning;
            bool? stops = AllGraphsStopped;
            // Runs false with stops false means the graphs are mixed, some running and some not,
            // so all are reset. If all are stopped, false is returned without a reset.
            if(runs != null && runs == false && stops != null && stops == false)
            {
                StopGraphs();
                return false;
            }
            return runs;
        }
    }

    /// <summary>
    /// True only when every runnable graph reports not running, and null when none is runnable.
    /// </summary>
    private bool? AllGraphsStopped
    {
        get {
            if(config.Graphs == null)
                return null;
            bool? result = null;
            bool? check;
            foreach(var graph in config.Graphs)
            {
                check = IsGraphRunning(graph);
                if(result == null && check != null)
                    result = check == false;
                if(check != null && check == true)
                    return false;
            }
            return result;
        }
    }

    /// <summary>
    /// Graphs that are not IRunnableGraph are ignored. Only graphs with a time x-axis get the start
    /// time.
    /// </summary>
    private static void RunGraph<T>(T graph, float startTime = 0.0f)
    {
        IRunnableGraph igraph = graph as IRunnableGraph;
        if(igraph == null)
            return;
        if(igraph.XAxisIsTime)
            igraph.Run(startTime);
        else
            igraph.Run();
    }

    private static void PauseGraph<T>(T graph)
    {
        IRunnableGraph igraph = graph as IRunnableGraph;
        if(igraph == null)
            return;
        igraph.Pause();
    }

    private static void ResumeGraph<T>(T graph)
    {
        IRunnableGraph igraph = graph as IRunnableGraph;
        if(igraph == null)
            return;
        igraph.Resume();
    }

    /// <summary>
    /// Null for non-runnable graphs, which the aggregates treat as no answer.
    /// </summary>
    private static bool? IsGraphRunning<T>(T graph)
    {
        IRunnableGraph igraph = graph as IRunnableGraph;
        if(igraph == null)
            return null;
        return igraph.IsRunning;
    }

    private static bool? IsGraphPaused<T>(T graph)
    {
        IRunnableGraph igraph = graph as IRunnableGraph;
        if(igraph == null)
            return null;
        return igraph.IsPaused;
    }

    private static bool? GraphCanRun<T>(T graph)
    {
        IRunnableGraph igraph = graph as IRunnableGraph;
        if(igraph == null)
            return null;
        return igraph.CanRun;
    }

    /// <summary>
    /// Null while no graphs are configured.
    /// </summary>
    private GraphSite activeGraph = null;
    /// <summary>
    /// Null unless more than one graph is configured.
    /// </summary>
    private DropdownListButton graphSelectionButton = null;

    private DelayedGraphCommand delayedGraphCommand = DelayedGraphCommand.None;
}
