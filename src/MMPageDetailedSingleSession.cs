/*
 * Shows a detailed review page for one recorded session. The page has a loading stage and a main
 * stage. InitPage works out which measurement graphs to show, builds the text styles and title
 * text, and puts one PlotGraph component per graph on a shared camera object. While loading,
 * PassOnGUIPage waits for the session summary, runs one sub-session statistics query per graph,
 * builds a table from each result, and can load a matching audio file. Once that is done, it
 * switches to Main and asks for a new layout. LayoutPage then stacks the graphs, legends and
 * tables in a scroll view, which PassOnGUIPage draws and which swipes or the scroll wheel move.
 */
using System;
using System.IO;

using UnityEngine;
using TeldeTix.Mobile;
using TeldeTix;
using static TeldeTix.Math;
using Range = TeldeTix.Math.Range;

public class MMPageDetailedSingleSession : MMPageBase
{
    /// <summary>
    /// Loading is the starting stage because currentSection's default value is its first member;
    /// only PassOnGUIPage moves it to Main.
    /// </summary>
    public enum PageSection
    {
        Loading,
        Main
    };

    /// <summary>
    /// scrollRect is the visible viewport on screen, and scrollAreaRect is the full content area
    /// inside it; both are set by LayoutPage in the Main stage.
    /// </summary>
    Rect scrollRect = new Rect(0, 0, 0, 0);
    Rect scrollAreaRect = new Rect(0, 0, 0, 0);

    Rect titleRect = new Rect(0, 0, 0, 0);
    Rect loadingRect = new Rect(0, 0, 0, 0);
    Rect leftSideTextRect = new Rect(0, 0, 0, 0);

    RollButton backButton = new RollButton();

    /// <summary>
    /// Starts as Loading by default; Ready and PassUpdate treat the page as usable only once this
    /// is Main.
    /// </summary>
    PageSection currentSection;

    string titleText;
    string leftSideText = string.Empty;
    GUIStyle titleStyle = new GUIStyle();
    GUIStyle graphBGStyle = new GUIStyle();
    GUIStyle graphTitleStyle = new GUIStyle();
    GUIStyle graphLegendStyle = new GUIStyle();
    GUIStyle loadingTextStyle = new GUIStyle();

    SVSession session;

    private const float backButtonPercentX = 0.12f;
    private const float backButtonRatio = 2.2f;

    Texture graphBG;
    /// <summary>
    /// Per-graph arrays are all sized to graphNum in InitPage and indexed by the same graph index
    /// as measurementTypes and plotGraph.
    /// </summary>
    Rect[] graphRects;
    Rect[] graphTitleRect;
    Rect[] graphStatsRect;
    /// <summary>
    /// Row 0 holds each graph's title and row 1 holds its averages text, one column per graph.
    /// </summary>
    string[,] graphLegend;

    float graphRectHeight;

    /// <summary>
    /// The graph height is the viewport height divided by this, so about one and a quarter graphs
    /// fit on screen at once.
    /// </summary>
    private const float graphNumPerScroll = 1.25f;
    /// <summary>
    /// Graphs take 75% of the content width and sit 2% in from the right edge, which leaves the
    /// left 23% for the title and averages.
    /// </summary>
    private const float graphRectXPercent = 0.75f;
    private const float graphMarginRight = 0.02f; // in percent of screen width
    private int graphNum = 4;
    /// <summary>
    /// The gap between stacked blocks is 10% of one graph's height.
    /// </summary>
    private float graphMarginsYPercent = 0.1f;
    float graphMarginY;


    Vector2 scrollPos = new Vector2(0, 0);

    private const int originalGraphTitleFontSize = 24;
    Font originalGraphTitleFont;

    private const float statTableMarginYPercent = 0.04f; // of GUI height
    private float statTableMarginY;
    private bool useSCL;
    private bool useBVP;

    /// <summary>
    /// The number of statistic columns in each table; statColumns is indexed by the Statistic
    /// enum's integer value, so that enum's members are expected to run from 0 to 5.
    /// </summary>
    private const int statisticCount = 6;

    PlotGraph[] plotGraph;
    PlotGraph.MeasurementsType[] measurementTypes;

    /// <summary>
    /// One query result per graph; this array stays null until the loading stage has started the
    /// queries, and the loading logic uses that null to tell whether the queries are still to be
    /// issued.
    /// </summary>
    SubSessionReview.ResultSet[] subSessionStats;
    /// <summary>
    /// One table per graph, filled in as each result becomes readable; entries stay null for graphs
    /// whose results cannot advance.
    /// </summary>
    CellGridView[] subSessionStatTables;
    int statTableCount;
    string[] graphStatus;
    Rect[] graphStatusRect;
    GUIStyle graphStatusStyle;

    /// <summary>
    /// A single GameObject that holds a camera and every PlotGraph component; CleanupPage destroys
    /// it, which removes all of them together.
    /// </summary>
    GameObject go;

    private SwipeGestureController swipeGestureController;

    AudioPlayer audioPlayer;
    /// <summary>
    /// Non-null once an audio load has started; it also decides whether the audio bar is laid out
    /// and drawn, and it stops any further sub-session table processing while loading.
    /// </summary>
    private WWW audioResource;
    /// <summary>
    /// Looks up the scene object named "Audio Player" or creates it, adds the component if it is
    /// missing, and calls Init, then caches the result so later reads return at once.
    /// </summary>
    private AudioPlayer AudioPlayer
    {
        get
        {
            if (audioPlayer != null) return audioPlayer;
            GameObject audioPlayerObj = GameObject.Find("Audio Player");
            if (audioPlayerObj != null)
            {
                audioPlayer = audioPlayerObj.GetComponent<AudioPlayer>();
            }
            else
            {
                audioPlayerObj = new GameObject("Audio Player");
            }
            if (audioPlayer == null)
            {
                audioPlayer = audioPlayerObj.AddComponent<AudioPlayer>();
            }
            audioPlayer.Init();
            return audioPlayer;
        }
    }

    private static readonly string loadingText = "loading, please wait...";
    /// <summary>
    /// Comment texts that every PlotGraph is told to skip when drawing annotations.
    /// </summary>
    private static readonly string[] commentsToIgnore = new string[1]{
        "Error measuring heart rate (movement error)" // ecg comment
    };

    /// <summary>
    /// Handles a vertical swipe by moving the scroll position by delta and clamping it to the
    /// content. The clamp keeps y between the top of the content and its bottom minus one viewport
    /// height. For example, with content 0 to 2000 and a 500-high viewport, y stays within 0 to
    /// 1500. The swipe is ignored while any table has captured the gesture, so swiping inside a
    /// table does not also scroll the page.
    /// </summary>
    void OnFingerMoved(SwipeGestureController sender, float delta)
    {
        if (subSessionStatTables != null)
        {
            for (int i = 0; i < subSessionStatTables.Length; ++i)
            {
                if (subSessionStatTables[i] != null && subSessionStatTables[i].IsSwipeGestureCaptured)
                {
                    return;
                }
            }
        }

        scrollPos.y += delta;
        if (scrollPos.y < this.scrollAreaRect.y)
        {
            scrollPos.y = this.scrollAreaRect.y;
        }
        else if (scrollPos.y > this.scrollAreaRect.yMax - this.scrollRect.height)
        {
            scrollPos.y = this.scrollAreaRect.yMax - this.scrollRect.height;
        }
    }

    public override void InitPage(MainMenuNav.MMPage page)
    {
        // The controller is created before the session check, so it exists even when setup stops
        // early.
        this.swipeGestureController = new SwipeGestureController() { Type = SwipeGestureControllerType.Vertical };
        swipeGestureController.FingerMoved += OnFingerMoved;


        if (SVSession.currentSession != null)
        {
            session = SVSession.currentSession;
        }
        else
        {
            Debug.Log("session is not initialized to use");
            // Navigation is requested and setup stops here, because the later session calls
            // depend on session having a value.
            MainMenuNav.instance.Open(MainMenuNav.MMPage.SessionReview);
            return;
        }

        // Seven graphs are always present (heart rate smoothness, heart rate, pacer, average heart
        // rate, range, simple smoothness and raw smoothness); optional graphs are counted on top
        // of these. The count must match the number of measurementTypes entries filled in below,
        // or the array writes would overrun or leave gaps.
        graphNum = 7;
        //fixed graphs;
        if (useSCL)
        {
            graphNum += 2;

        }
        if (useBVP)
        {
            graphNum += 1;
        }


        // Assume the percent-to-target like measurements correspond to the same training
        // type as the overall smoothness and if it has its own smoothness (the simple
        // heart rate smoothness) then use that?
        String percentToTargetMeasurement =
            PlotGraph.GetMeasurementId(PlotGraph.MeasurementsType.PercentToTarget);
        String simpleSmoothnessMeasurement =
            PlotGraph.GetMeasurementId(PlotGraph.MeasurementsType.HeartRateSmoothness);
        String valenceMeasurement =
            PlotGraph.GetMeasurementId(PlotGraph.MeasurementsType.Valence);
        String arousalMeasurement =
            PlotGraph.GetMeasurementId(PlotGraph.MeasurementsType.ArousalRelaxation);
        String heartRateSmoothnessMeasurement =
            PlotGraph.GetMeasurementId(PlotGraph.MeasurementsType.SimpleHeartRateSmoothness);

        // A percent-to-target graph gets its own slot only when its measurement id differs from
        // both smoothness ids; otherwise the variable is nulled so no extra slot is counted or
        // filled, and the smoothness graph stands in for it.
        if (percentToTargetMeasurement != null)
        {
            if (percentToTargetMeasurement != simpleSmoothnessMeasurement &&
                percentToTargetMeasurement != heartRateSmoothnessMeasurement)
            {
                ++graphNum; // Percent to Target with custom label
            }
            else
            {
                percentToTargetMeasurement = null; // Use simpleSmoothness as the title for this graph
            }
        }
        // Valence and arousal each add a graph unless their id equals the percent-to-target id
        // kept above; once that has been nulled, any non-null id counts as different.
        if (valenceMeasurement != null)
        {
            if (valenceMeasurement != percentToTargetMeasurement)
            {
                ++graphNum; // Add valence
            }
            else
            {
                valenceMeasurement = null;
            }
        }
        if (arousalMeasurement != null)
        {
            if (arousalMeasurement != percentToTargetMeasurement)
            {
                ++graphNum; // Arousal Relax
            }
            else
            {
                arousalMeasurement = null;
            }
        }

        // All page text uses the same dark grey at 80% opacity, with font sizes scaled for the
        // screen.
        titleStyle.font = Calc.DefaultFontProvider.GetFont(TeldeTix.Screen.AdjustFontSize(18));
        titleStyle.normal.textColor = new Color(0.247f, 0.247f, 0.247f, 0.8f);
        titleStyle.clipping = TextClipping.Overflow;
        titleStyle.alignment = TextAnchor.UpperRight;

        originalGraphTitleFont = Calc.DefaultFontProvider.GetFont(TeldeTix.Screen.AdjustFontSize(originalGraphTitleFontSize));
        graphTitleStyle.font = originalGraphTitleFont;
        graphTitleStyle.normal.textColor = new Color(0.247f, 0.247f, 0.247f, 0.8f);
        graphTitleStyle.clipping = TextClipping.Overflow;
        graphTitleStyle.alignment = TextAnchor.LowerRight;
        graphTitleStyle.wordWrap = true;

        graphLegendStyle.font = Calc.DefaultFontProvider.GetFont(TeldeTix.Screen.AdjustFontSize(14));
        graphLegendStyle.normal.textColor = new Color(0.247f, 0.247f, 0.247f, 0.8f);
        graphLegendStyle.clipping = TextClipping.Overflow;
        graphLegendStyle.alignment = TextAnchor.UpperRight;
        graphLegendStyle.wordWrap = true;

        graphBG = (Texture)ResourceLoader.Instance.Get("gui/MainMenu/MMGraphBG");
        graphBGStyle.normal.background = (Texture2D)graphBG;

        // The title has three lines: the user's display name, the session date and time, and the
        // duration in words.
        titleText = string.Format("Detailed Session Review for {0}\r\n", ActiveUser.instance.GetDisplayName());

        // The session date and duration come back as strings, which are parsed here and in
        // SecondsToLongTimeString using the current culture's format.
        DateTime sessionDate = Convert.ToDateTime(session.GetDate());
        titleText += string.Format("Session on {0} at {1}\r\n", sessionDate.ToShortDateString(), sessionDate.ToShortTimeString());
        titleText += SecondsToLongTimeString(session.GetDuration());

        string feedback = session.GetFeedbackString();
        string originalFeedback = feedback;

        Debug.Log(feedback);
        // Both capitalizations are replaced with the configured wording; Replace is
        // case-sensitive, so the two passes do not affect each other.
        if (feedback.IndexOf("Smoothness") >= 0)
        {
            Debug.Log("has Smoothness");
            feedback = feedback.Replace("Smoothness", TeldeTix.Project.Config.Current.SmoothnessWordingCapitalized);
        }
        if (feedback.IndexOf("smoothness") >= 0)
        {
            Debug.Log("has smoothness");
            feedback = feedback.Replace("smoothness",TeldeTix.Project.Config.Current.SmoothnessWording);
        }
        Debug.Log(feedback);

        leftSideText = string.Empty;
        if (feedback != string.Empty)
        {
            leftSideText = "Training: ";
            leftSideText += feedback;
        }

        // The difficulty line is added only for heart rate smoothness training. The original
        // feedback is checked because the wording replacement above may have removed the word
        // "Smoothness".
        if (originalFeedback.IndexOf("Heart Rate Smoothness") >= 0)
        {
            string difficulty = session.GetDifficultyLevelsString();
            if (difficulty != string.Empty)
            {
                if (leftSideText != string.Empty)
                {
                    leftSideText += "\r\n";
                }
                leftSideText += "Difficulty: ";
                leftSideText += difficulty;
            }
        }


        graphRects = new Rect[graphNum];
        graphTitleRect = new Rect[graphNum];
        graphStatsRect = new Rect[graphNum];
        graphLegend = new string[2, graphNum];

        plotGraph = new PlotGraph[graphNum];
        measurementTypes = new PlotGraph.MeasurementsType[graphNum];

        // The order here sets the top-to-bottom order of the graphs; graphIndex ends equal to
        // graphNum only if the conditions match those used when counting.
        int graphIndex = 0;
        if (percentToTargetMeasurement != null)
        {
            measurementTypes[graphIndex++] = PlotGraph.MeasurementsType.PercentToTarget;
        }
        measurementTypes[graphIndex++] = PlotGraph.MeasurementsType.HeartRateSmoothness;
        measurementTypes[graphIndex++] = PlotGraph.MeasurementsType.HeartRate;
        measurementTypes[graphIndex++] = PlotGraph.MeasurementsType.Pacer;
        measurementTypes[graphIndex++] = PlotGraph.MeasurementsType.AverageHeartRate;
        if (useBVP)
        {
            measurementTypes[graphIndex++] = PlotGraph.MeasurementsType.BVPAmplitude;
        }
        if (useSCL)
        {
            measurementTypes[graphIndex++] = PlotGraph.MeasurementsType.SCL;
            measurementTypes[graphIndex++] = PlotGraph.MeasurementsType.SCLST;
        }
        measurementTypes[graphIndex++] = PlotGraph.MeasurementsType.HeartRateRange;
        measurementTypes[graphIndex++] = PlotGraph.MeasurementsType.SimpleHeartRateSmoothness;
        measurementTypes[graphIndex++] = PlotGraph.MeasurementsType.RawSmoothness;

        if (valenceMeasurement != null)
        {
            measurementTypes[graphIndex++] = PlotGraph.MeasurementsType.Valence;
        }
        if (arousalMeasurement != null)
        {
            measurementTypes[graphIndex++] = PlotGraph.MeasurementsType.ArousalRelaxation;
        }


        // The camera clears nothing, so drawing the graphs does not wipe what the GUI has already
        // drawn.
        go = new GameObject("ECGGraph");
        go.AddComponent("Camera");
        Camera cam = (Camera)go.GetComponent("Camera");
        cam.clearFlags = CameraClearFlags.Nothing;
        for (int i = 0; i < graphNum; ++i)
        {
            // Every graph is a separate PlotGraph component on the same GameObject, and each is
            // paired with its measurement type by index in LayoutPage.
            plotGraph[i] = (PlotGraph)go.AddComponent("PlotGraph");

            // There is an issue with the highlight causing an incorrect median.
            // We need to get that fixed first, then we can start showing highlight comments
            // again in the review.
            plotGraph[i].CommentsToIgnore = commentsToIgnore;
        }

        loadingTextStyle.font = Calc.DefaultFontProvider.GetFont(TeldeTix.Screen.AdjustFontSize(16));
        loadingTextStyle.normal.textColor = new Color(0.247f, 0.247f, 0.247f, 1f);
        loadingTextStyle.clipping = TextClipping.Overflow;
        loadingTextStyle.alignment = TextAnchor.MiddleLeft;
        loadingTextStyle.wordWrap = true;

        graphStatusRect = new Rect[graphNum];
        graphStatus = new string[graphNum];

        // This status area should be just like the graph legend area, but aligned in the
        // middle and not wrapping text.
        graphStatusStyle = new GUIStyle(graphTitleStyle);
        graphStatusStyle.wordWrap = false; // this causes a bug with the text measurement stuff in the MainMenu code
        graphStatusStyle.alignment = TextAnchor.MiddleCenter;
    }

    /// <summary>
    /// The page spans the whole background (the left bar is hidden on this page). Main stacks, in
    /// a scroll view, each graph with its title and averages on its left and its sub-session table
    /// below it; the title, the training text and the back button (with the audio bar) stay put.
    /// </summary>
    public override void LayoutPage()
    {
        // The Loading branch only centres the loading text, while the Main branch lays out every
        // graph. The Main branch also re-initialises every graph because of plotGraph init and
        // layout calls, so it runs again on each new layout.
        Rect area = mainBackgroundRect;
        switch (currentSection)
        {
            case PageSection.Loading:
                {
                    Vector2 textSize = loadingTextStyle.CalcSize(new GUIContent(loadingText));
                    loadingRect = Calc.AlignRectInRect(new Rect(0, 0, textSize.x, textSize.y), area, Calc.Align.CenterCenter, Vector2.zero, true);
                }
                break;
            case PageSection.Main:
                {
                    // Clearing the tracked area makes PassOnGUIPage recompute it from the new
                    // rectangles on its next Main pass.
                    swipeGestureController.AreaRectToTrack = null;
                    titleRect = Calc.SizeRectInRect(area, 0.95f, 0.12f, Calc.Align.TopCenter, Vector2.zero, 0, true);
                    leftSideTextRect = titleRect;
                    leftSideTextRect.width = titleRect.width * 0.5f;

                    // For example, an area 1000 wide gives a back button 120 wide and about 54.5
                    // high; the scroll view ends 16 scaled pixels above the button row.
                    float backButtonWidth = area.width * backButtonPercentX;
                    float backButtonHeight = backButtonWidth / backButtonRatio;
                    scrollRect = new Rect(titleRect.x, titleRect.yMax, titleRect.width, area.yMax - titleRect.yMax - backButtonHeight - TeldeTix.Screen.ScalePixelsY(16));
                    backButton.Init(RollButton.Type.Default, "back");
                    backButton.rect = new Rect(scrollRect.xMax - backButtonWidth, scrollRect.yMax + TeldeTix.Screen.ScalePixelsY(8), backButtonWidth, backButtonHeight);
                    backButton.Build();
                    if (audioResource != null)
                    {
                        // The audio bar shares the back button's row and height and fills the
                        // width to its left, minus a 16 pixel gap.
                        this.AudioPlayer.Build(new Rect(scrollRect.x, backButton.rect.y, scrollRect.width - backButtonWidth - 16f, backButtonHeight));
                    }

                    // For example, a 500-high viewport gives graphs 400 high with a 40 gap between
                    // blocks.
                    graphRectHeight = scrollRect.height / graphNumPerScroll;
                    graphMarginY = graphRectHeight * graphMarginsYPercent;
                    statTableMarginY = area.height * statTableMarginYPercent;
                    // Content is 16 pixels narrower than the viewport, which leaves room for a
                    // vertical scrollbar.
                    float contentWidth = scrollRect.width - 16f;
                    float y = 0f;
                    for (int i = 0; i < graphNum; ++i)
                    {
                        // For example, with content 800 wide the graph starts at x 184 and is 600
                        // wide; the title column beside it is 95% of 184 wide and 20% of the graph
                        // height tall, and the averages fill the rest of that height.
                        graphRects[i] = new Rect(contentWidth * (1f - graphMarginRight - graphRectXPercent), y, contentWidth * graphRectXPercent, graphRectHeight);
                        graphTitleRect[i] = new Rect(0f, y, graphRects[i].x * 0.95f, graphRectHeight * 0.2f);
                        graphStatsRect[i] = new Rect(0f, graphTitleRect[i].yMax, graphTitleRect[i].width, graphRectHeight - graphTitleRect[i].height);

                        plotGraph[i].measureType = measurementTypes[i];
                        plotGraph[i].init(session, SessionReview.CurrentSummary);
                        // The plot itself uses 94% by 80% of the graph box, centred, which leaves
                        // a border for the background texture.
                        plotGraph[i].mainRect = Calc.SizeRectInRect(graphRects[i], 0.94f, 0.8f, Calc.Align.CenterCenter, Vector2.zero, 0, true);
                        plotGraph[i].layout();

                        // Title and averages of the recorded measurement, or a note that none was recorded.
                        string measurementId = PlotGraph.GetMeasurementId(measurementTypes[i]);
                        SVSession.RecordedMeasurement recorded = session.GetMeasurement(measurementId);
                        // Uses the recorded measurement's name with the configured smoothness
                        // wording, or the enum name when nothing was recorded under that id.
                        graphLegend[0, i] = recorded == null ? measurementTypes[i].ToString() : recorded.Name.Replace("Smoothness", TeldeTix.Project.Config.Current.SmoothnessWordingCapitalized);
                        graphLegend[1, i] = string.Empty;
                        // A zero height hides the status label; it becomes the whole graph box
                        // only when there is no data, so the note is drawn across the empty graph.
                        graphStatusRect[i].height = 0;
                        if (recorded == null || recorded.Values.Count == 0)
                        {
                            graphStatus[i] = "No data were recorded for this channel";
                            graphStatusRect[i] = graphRects[i];
                        }
                        else
                        {
                            // Each trend appears only if the session has a value for it. A
                            // measurement whose range is exactly 0 to 1 is shown as a rounded
                            // percentage (0.734 becomes "73%"); any other is shown to one decimal
                            // place with its short units (72.46 becomes "72.5 bpm" if the units
                            // are "bpm").
                            string[] trends = { "Avg", "First15", "LastThird" };
                            string[] trendNames = { "Average", "First 15%", "Last third" };
                            for (int j = 0; j < trends.Length; ++j)
                            {
                                float? value = session.GetTrendValue(measurementId, trends[j]);
                                if (value.HasValue)
                                {
                                    graphLegend[1, i] += trendNames[j] + ": " + (recorded.Range.Min == 0f && recorded.Range.Max == 1f
                                        ? Mathf.RoundToInt(value.Value * 100f) + "%"
                                        : value.Value.ToString("F1") + " " + recorded.ShortUnits) + "\n";
                                }
                            }
                        }

                        // y moves past the graph and, when a table exists, past the table's own
                        // height plus its margin, then past the gap to the next graph.
                        y = graphRects[i].yMax;
                        if (subSessionStatTables != null && subSessionStatTables[i] != null)
                        {
                            subSessionStatTables[i].Frame = new Rect(graphRects[i].x, y + statTableMarginY, graphRects[i].width, graphRectHeight);
                            y = subSessionStatTables[i].Frame.y + subSessionStatTables[i].Bounds.height;
                        }
                        y += graphMarginY;
                    }
                    // The content height leaves out the gap after the last block, so scrolling
                    // ends at the last graph or table.
                    scrollAreaRect = new Rect(0f, 0f, contentWidth, y - graphMarginY);
                }
                break;
        }
    }

    /// <summary>
    /// Writes the buffered Max and Min of a finished row. With a non-empty range both are clamped,
    /// swapped if reversed, and shown as percentages (0.456 becomes "46%"). With no range they are
    /// shown to two decimals. Nothing is written when the row is null (before the first row), when
    /// either value is missing, or when the range is empty. Both values are reset to null at the
    /// end, so the next row starts without stale numbers.
    /// </summary>
    private void OnRowComplete(CellGridView.Column[] statColumns, CellGridView.Row row, ref float? maxStatistic, ref float? minStatistic, Range? range = null)
    {
        if (row != null && maxStatistic.HasValue && minStatistic.HasValue)
        {
            if (range.HasValue)
            {
                if (range.Value.Type != RangeType.Empty)
                {
                    maxStatistic = range.Value.Clamp(maxStatistic.Value);
                    minStatistic = range.Value.Clamp(minStatistic.Value);

                    // Make sure max and min are in the right order.
                    if (maxStatistic.Value < minStatistic.Value)
                    {
                        float value = minStatistic.Value;
                        minStatistic = maxStatistic;
                        maxStatistic = value;
                    }
                    row.SetCellValue(statColumns[(int)SubSessionReview.SubSession.Measurement.Statistic.Max], Mathf.RoundToInt(maxStatistic.Value*100.0f).ToString() + "%");
                    row.SetCellValue(statColumns[(int)SubSessionReview.SubSession.Measurement.Statistic.Min], Mathf.RoundToInt(minStatistic.Value * 100.0f).ToString() + "%");
                }
            }
            else
            {
                row.SetCellValue(statColumns[(int)SubSessionReview.SubSession.Measurement.Statistic.Max], maxStatistic.Value.ToString("F2"));
                row.SetCellValue(statColumns[(int)SubSessionReview.SubSession.Measurement.Statistic.Min], minStatistic.Value.ToString("F2"));
            }
        }
        maxStatistic = null;
        minStatistic = null;
    }

    public override void PassOnGUIPage()
    {
        switch (currentSection)
        {
            case PageSection.Main:
                {
                    // Size the window when the page is ready (to prevent problems with the safe area not (yet) providing correct data when page starts)
                    if (!this.swipeGestureController.AreaRectToTrack.HasValue)
                    {
                        // The tracked area is built in screen coordinates: it takes the content
                        // width, the viewport height and the viewport's screen position. Its y is
                        // then flipped to count from the bottom of the screen, which the tracked
                        // area is given in. It is set only once after each layout, because the
                        // safe area may not report correct data right when the page starts.
                        Rect areaRectToTrack = this.scrollAreaRect;
                        areaRectToTrack.height = this.scrollRect.height;
                        areaRectToTrack.position = GUIUtility.GUIToScreenPoint(this.scrollRect.position); 
                        areaRectToTrack.y = UnityEngine.Screen.height - areaRectToTrack.yMax; // Use bottom for distance from top of screen.
                        this.swipeGestureController.AreaRectToTrack = areaRectToTrack;
                    }

                    // One style is shared by both labels, so wrapping and alignment are set before
                    // each one: the title is unwrapped and right-aligned, and the training text is
                    // wrapped and left-aligned.
                    titleStyle.wordWrap = false;
                    titleStyle.alignment = TextAnchor.UpperRight;
                    GUI.Label(titleRect, titleText, titleStyle);

                    titleStyle.wordWrap = true;
                    titleStyle.alignment = TextAnchor.UpperLeft;
                    GUI.Label(leftSideTextRect, leftSideText, titleStyle);

                    if (audioResource != null)
                    {

                        this.AudioPlayer.PassOnGUI();
                    }

                    // This shouldn't be necessary, but apparently the event.delta.y gets set to 0 on the device
                    // when a scroll view is set.
                    if (Event.current.type == EventType.ScrollWheel)
                    {
                        this.scrollPos.y += Event.current.delta.y;
                    }
                    // The audio player's time is passed to each graph as its time mark, so the
                    // graphs can mark the playback position; without audio the mark is null.
                    float? timeMark = (audioResource != null) ? this.AudioPlayer.Time : null;
                    // The scroll view returns the position changed by its own input, and that
                    // value is kept for the swipe clamp and the next frame.
                    scrollPos = GUI.BeginScrollView(scrollRect, scrollPos, scrollAreaRect);
                     

                    for (int i = 0; i < graphNum; ++i)
                    {
                        plotGraph[i].MarkTime = timeMark;

                        // Draws the background texture behind each graph box before the plot, so
                        // the plot appears on top.
                        GUI.Label(graphRects[i], string.Empty, graphBGStyle);
                        // Graphs and tables are given the viewport and scroll position to render
                        // inside the scroll view.
                        plotGraph[i].render(scrollRect, scrollPos);

                        GUI.Label(graphTitleRect[i], graphLegend[0, i], graphTitleStyle);
                        GUI.Label(graphStatsRect[i], graphLegend[1, i], graphLegendStyle);
                        if (graphStatusRect[i].height > 0) // positive height means it is present
                        {
                            GUI.Label(graphStatusRect[i], graphStatus[i], graphStatusStyle);
                        }
                        if (subSessionStatTables != null && subSessionStatTables[i] != null)
                        {
                            subSessionStatTables[i].Render(scrollRect, scrollPos);
                        }
                    }
                    GUI.EndScrollView();

                    if (backButton.GUIButton())
                    {
                        MainMenuNav.instance.Open(MainMenuNav.MMPage.SessionReview);
                    }
                } // case MMPageDetailedSingleSession.PageSection.Main
                break;
            case PageSection.Loading:
                {
                    GUI.Label(loadingRect, loadingText, loadingTextStyle);

                    // Nothing moves forward until the session summary reports Ready; until then
                    // only the loading text is drawn.
                    var summary = SessionReview.CurrentSummary;
                    if (summary.CurrentState == SessionReview.Summary.State.Ready)
                    {
                        bool finished = true;
                        // This branch runs on passes after the queries have been started and while
                        // no audio load has begun. The first graph whose result is not ready stops
                        // the loop and keeps the page loading, and the loop runs again next frame.
                        // Tables already built are skipped because of the null check.
                        if (audioResource == null && subSessionStats != null)
                        {
                            // The subsession stats are being processed.
                            var subSessionReview = SVClient.instance.GetSubSessionReview(summary);
                            if (subSessionReview != null)
                            {
                                // Get the y-axis range for Percent-To-Target type graphs from the very first code block
                                var globalPTTRange = PlotGraph.CalculateYAxisRange(session, PlotGraph.MeasurementsType.PercentToTarget, SessionReview.CurrentSummary);

                                for (int i = 0; i < graphNum; i++)
                                {
                                    Range? yAxisRange = null;

                                    if (measurementTypes[i] == PlotGraph.MeasurementsType.PercentToTarget)
                                    {
                                        yAxisRange = globalPTTRange;
                                    }
                                    else if (PlotGraph.IsPercentToTargetLikeMeasurement(measurementTypes[i]) || measurementTypes[i] == PlotGraph.MeasurementsType.HeartRateSmoothness || measurementTypes[i] == PlotGraph.MeasurementsType.SimpleHeartRateSmoothness)
                                    {
                                        // Check each PCT code block to get the y-axis range
                                        yAxisRange = PlotGraph.CalculateYAxisRange(session, measurementTypes[i], SessionReview.CurrentSummary);
                                    }

                                    if (subSessionStats[i].Ready == false)
                                    {
                                        finished = false;
                                        break;
                                    }
                                    // A table is built at most once per graph, and only when its
                                    // result can be read; statTableCount counts the tables built.
                                    if (subSessionStatTables[i] == null && subSessionReview.CanAdvance(subSessionStats[i]))
                                    {
                                        subSessionStatTables[i] = new CellGridView();
                                        statTableCount++;

                                        // The column order is name, start time and length,
                                        // followed by one column per statistic in enum order.
                                        var subSessionNameColumn = CreateSubSessionStatsColumn(subSessionStatTables[i], "Name", true, true);
                                        subSessionNameColumn.PercentWidth = 0.25f;
                                        subSessionNameColumn.CellAlignment = TextAnchor.MiddleLeft;

                                        var subSessionStartTimeColumn = CreateSubSessionStatsColumn(subSessionStatTables[i], "Start Time", true, false);
                                        var subSessionLengthColumn = CreateSubSessionStatsColumn(subSessionStatTables[i], "Length", true, false);

                                        CellGridView.Column[] statColumns = new CellGridView.Column[statisticCount];
                                        for (int j = 0; j < statisticCount; ++j)
                                        {
                                            statColumns[j] = CreateSubSessionStatsColumn(subSessionStatTables[i],
                                                                                         GetSubSessionMeasurementStatisticUserFriendlyName((SubSessionReview.SubSession.Measurement.Statistic)j),
                                                                                         true, false);
                                        }

                                        // For handling Min/Max chronologically.
                                        int lastSubSessionIndex = -1;
                                        CellGridView.Row row = null;
                                        // These are only used for determining min/max for % to target type measurements for now.
                                        float? maxStatistic = null;
                                        float? minStatistic = null;
                                        // Each record read carries a sub-session index, a
                                        // statistic and its value. When the index changes, the
                                        // previous row's buffered Max and Min are written and a
                                        // new row is started. Max and Min are held back until the
                                        // row ends because they are clamped and ordered as a pair.
                                        // Other statistics are written right away into the column
                                        // matching their enum value.
                                        while (subSessionReview.Advance(subSessionStats[i]))
                                        {
                                            if (lastSubSessionIndex != subSessionStats[i].SubSessionIndex)
                                            {
                                                // Add/Start the next subsession row.
                                                // Set the last row's min and max if needed.
                                                OnRowComplete(statColumns, row, ref maxStatistic, ref minStatistic, yAxisRange);
                                                
                                                row = subSessionStatTables[i].AddRow(string.Empty);
                                                lastSubSessionIndex = subSessionStats[i].SubSessionIndex;

                                                // Subsession name and start time.
                                                row.SetCellValue(subSessionNameColumn, subSessionStats[i].SubSessionName);
                                                // Start and end times are rounded to whole units
                                                // before labelling, and the length is their
                                                // difference; for example 12.4 to 75.6 gives start
                                                // 12 and length 64.
                                                int subSessionStartTime = Mathf.RoundToInt(subSessionStats[i].SubSessionStartTime);
                                                int subSessionEndTime = Mathf.RoundToInt(subSessionStats[i].SubSessionEndTime);
                                                row.SetCellValue(subSessionStartTimeColumn,
                                                                 Calc.GetTimeLabel(subSessionStartTime));
                                                row.SetCellValue(subSessionLengthColumn,
                                                                 Calc.GetTimeLabel(subSessionEndTime - subSessionStartTime));
                                            }

                                            if (subSessionStats[i].Statistic == SubSessionReview.SubSession.Measurement.Statistic.Max)
                                            {
                                                maxStatistic = subSessionStats[i].StatisticValue;
                                            }
                                            else if (subSessionStats[i].Statistic == SubSessionReview.SubSession.Measurement.Statistic.Min)
                                            {
                                                minStatistic = subSessionStats[i].StatisticValue;
                                            }
                                            else if (row != null)
                                            {
                                                float statisticValue = subSessionStats[i].StatisticValue;
                                                string statisticString = null;
                                                // Check whether this value needs clamping
                                                if (yAxisRange != null)
                                                {
                                                    statisticString = string.Empty;
                                                    if (yAxisRange.Value.Type != RangeType.Empty)
                                                    {
                                                        if (subSessionStats[i].Statistic == SubSessionReview.SubSession.Measurement.Statistic.Change)
                                                        {
                                                            statisticValue = yAxisRange.Value.ClampDelta(statisticValue);
                                                        }
                                                        else
                                                        {
                                                            statisticValue = yAxisRange.Value.Clamp(statisticValue);
                                                        }

                                                        statisticString = Mathf.RoundToInt(statisticValue * 100.0f).ToString() + "%";
                                                    }
                                                }

                                                if (statisticString == null) statisticString = statisticValue.ToString("F2");

                                                row.SetCellValue(statColumns[(int)subSessionStats[i].Statistic], statisticString);
                                            }
                                        }
                                        // The last row is finished after the loop, since no later
                                        // index change will trigger its Max and Min.
                                        OnRowComplete(statColumns, row, ref maxStatistic, ref minStatistic, yAxisRange);
                                    } // if (subSessionStatTables[i] == null && subSessionReview.CanAdvance(subSessionStats[i])) {
                                } // for (int i = 0; i < graphNum; i++)
                            }
                        } // if (audioResource == null && subSessionStats != null) {
                        else if (audioResource == null)
                        {
                            // This first-pass branch starts one query per graph when a device is
                            // connected and a sub-session review is available, and keeps the page
                            // loading. If neither holds, finished stays true and the page goes on
                            // without tables.
                            bool deviceConnected = SVClient.instance != null && SVClient.instance.IsConnected();
                            if (deviceConnected)
                            {
                                var subSessionReview = SVClient.instance.GetSubSessionReview(summary);
                                if (subSessionReview != null)
                                {
                                    finished = false;
                                    subSessionStats = new SubSessionReview.ResultSet[graphNum];
                                    subSessionStatTables = new CellGridView[graphNum];
                                    for (int i = 0; i < graphNum; ++i)
                                    {
                                        string measurementName = PlotGraph.GetMeasurementId(measurementTypes[i]);
                                        subSessionStats[i] = subSessionReview.ProcessQuery(string.Empty, measurementName);
                                    }
                                }
                            }
                        }

                        // Once the tables are done, the audio stage runs only for the pioneer
                        // version. It starts one WWW request for the session's file with an .ogg
                        // extension in the user's sessions folder, and waits across frames until
                        // the request is done.
                        if (finished)
                        {
                            // Load ogg audio file if there is any
                            if (SVClient.instance.IsPioneerVersion)
                            {
                                finished = false;

                                if (audioResource == null)
                                {
                                    string sessionsDirPath = SVClient.instance.UserSessionsDirectoryPath;
                                    string audioPath = Path.Combine(sessionsDirPath, summary.FileName);
                                    audioPath = Path.ChangeExtension(audioPath, ".ogg");
                                    Debug.Log("Path to audio: " + audioPath);

                                    string audioUrlString = "file://" + audioPath;
                                    Debug.Log("Audio URL: " + audioUrlString);
                                    audioResource = new WWW(audioUrlString);
                                }
                                if (audioResource.isDone)
                                {
                                    finished = true;
                                    // If the load fails, audioResource goes back to null, so the
                                    // page opens without an audio bar and the audio player is not
                                    // unloaded on cleanup.
                                    if (string.IsNullOrEmpty(audioResource.error))
                                    {
                                        Debug.Log("Done downloading audio resource");
                                        AudioPlayer.LoadClip(audioResource.GetAudioClip(false, false, AudioType.OGGVORBIS));
                                    }
                                    else
                                    {
                                        Debug.Log("Cannot load audio: " + audioResource.error);
                                        audioResource = null;
                                    }
                                }
                            }

                            if (finished)
                            {
                                // The switch to Main requests a layout, so LayoutPage places the
                                // graphs and tables before the first Main draw.
                                currentSection = PageSection.Main;
                                guiNeedsLayout = true;
                            }
                        }
                    } // if(SessionReview.CurrentSummary.CurrentState == SessionReview.Summary.State.Ready)
                }// case MMPageDetailedSingleSession.PageSection.Loading
                break;
        } // switch currentSection
    } // public override void PassOnGUIPage()


    public override void CleanupPage()
    {
        // The audio player is unloaded only if an audio resource is still held, which matches when
        // it was loaded.
        if (audioResource != null)
        {
            this.AudioPlayer.Unload();
        }
        GameObject.Destroy(go);
    }

    /// <summary>
    /// Turns a duration in seconds, given as text, into words. For example "3725.4" gives 1 hour,
    /// then 125.4 seconds left, 2 minutes, then 5.4 seconds, which rounds to "1 hour 2 minutes 5
    /// seconds". Minutes and seconds are written whenever a larger unit is present, so 3600 gives
    /// "1 hour 0 minutes 0 seconds". A duration that rounds to zero gives an empty string.
    /// </summary>
    string SecondsToLongTimeString(string seconds)
    {
        float time = float.Parse(seconds);
        int wholeSeconds = 0;
        int minutes = 0;
        int hours = 0;
        string output = string.Empty;

        if (time >= 3600)
        {
            hours = (int)(time / 3600);
            time -= (hours * 3600);
        }

        if (time >= 60)
        {
            minutes = (int)(time / 60);
            time -= (minutes * 60);
        }

        if (time < 60)
        {
            wholeSeconds = Mathf.RoundToInt(time);
        }

        if (hours > 0)
        {
            output = (hours > 1) ? string.Format("{0} hours ", hours) : string.Format("{0} hour ", hours);
        }

        if (minutes > 0 || hours > 0)
        {
            output += (minutes == 1) ? string.Format("{0} minute ", minutes) : string.Format("{0} minutes ", minutes);
        }

        if (wholeSeconds > 0 || minutes > 0 || hours > 0)
        {
            output += (wholeSeconds == 1) ? string.Format("{0} second", wholeSeconds) : string.Format("{0} seconds", wholeSeconds);
        }
        return output;
    }

    /// <summary>
    /// Base column setup shared by the overloads: the header uses the menu's base colour at 60%
    /// opacity with white text at 80%, and cells have no background and use the page's grey text;
    /// header and cell fonts are size 14.
    /// </summary>
    private static CellGridView.Column CreateSubSessionStatsColumn(CellGridView gridView, string headerTitle)
    {
        CellGridView.Column column = gridView.AddColumn(headerTitle, string.Empty);

        Color columnHeaderColor = MMComponentFactory.Instance.BaseColor;
        columnHeaderColor.a = 0.6f;
        column.HeaderBackgroundColor = columnHeaderColor;
        columnHeaderColor = Color.white;
        columnHeaderColor.a = 0.8f;
        column.HeaderTextColor = columnHeaderColor;
        column.CellBackgroundColor = Color.clear;
        column.CellTextColor = new Color(0.247f, 0.247f, 0.247f, 0.8f);

        column.HeaderFontSize = 14;
        column.CellFontSize = 14;
        return column;
    }

    private static CellGridView.Column CreateSubSessionStatsColumn(CellGridView gridView, string headerTitle, float percentWidth)
    {
        CellGridView.Column column = CreateSubSessionStatsColumn(gridView, headerTitle);
        column.PercentWidth = percentWidth;
        return column;
    }

    /// <summary>
    /// The table builder uses this overload for every column, setting header and cell wrapping
    /// separately; only the name column wraps its cells.
    /// </summary>
    private static CellGridView.Column CreateSubSessionStatsColumn(CellGridView gridView, string headerTitle, bool wordWrapHeader, bool wordWrapCells)
    {
        CellGridView.Column column = CreateSubSessionStatsColumn(gridView, headerTitle);
        column.WordWrapHeader = wordWrapHeader;
        column.WordWrapCells = wordWrapCells;
        return column;
    }

    /// <summary>
    /// Maps each statistic to its header text; any value outside the six handled gives a visible
    /// placeholder header.
    /// </summary>
    private static string GetSubSessionMeasurementStatisticUserFriendlyName(SubSessionReview.SubSession.Measurement.Statistic statistic)
    {
        switch (statistic)
        {
            case SubSessionReview.SubSession.Measurement.Statistic.Average:
                return "Average";
            case SubSessionReview.SubSession.Measurement.Statistic.Max:
                return "Max";
            case SubSessionReview.SubSession.Measurement.Statistic.Min:
                return "Min";
            case SubSessionReview.SubSession.Measurement.Statistic.Change:
                return "Change";
            case SubSessionReview.SubSession.Measurement.Statistic.Start:
                return "Start";
            case SubSessionReview.SubSession.Measurement.Statistic.End:
                return "End";
        }

        return "UNKNOWN STATISTIC!";
    }

    public override bool Ready
    {
        get
        {
            return (currentSection == PageSection.Main);
        }
    }

    /// <summary>
    /// Does nothing until the page reaches Main. After that, each frame advances every graph, every
    /// built table and the swipe controller, which may call OnFingerMoved.
    /// </summary>
    public override void PassUpdate()
    {
        if (Ready == false) return;
        for (int i = 0; i < graphNum; ++i)
        {
            plotGraph[i].Update();
        }

        if (subSessionStatTables != null)
        {
            for (int i = 0; i < subSessionStatTables.Length; i ++)
            {
                if (subSessionStatTables[i] != null) subSessionStatTables[i].Update();
            }
        }

        swipeGestureController.Update();
    }

} // public class MMPageDetailedSingleSession : MMPageBase
