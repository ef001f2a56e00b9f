/*
 * Shows a scrolling review page with one bar graph per session statistic, titled with the current
 * training category and user. A hidden camera object holds the SRBarGraph components, which are
 * added one per GUI pass while the Loading section runs. When all exist, DefineGraphs runs and the
 * page switches to Main. LayoutPage then places a title, a scroll view sized for two graphs per
 * screen, and a done button. PassOnGUIPage draws the graphs and scrolls the view by mouse wheel;
 * SwipeGestureController scrolls it by finger drags, and while it holds a finger the graphs ignore
 * touches.
 */
using System;

using System.Collections.Generic;
using UnityEngine;
using TeldeTix.Mobile;
using Screen = TeldeTix.Screen;
using SessionStatistics = TeldeTix.SessionStatistics;

public partial class MMPageDetailedMultiSession : MMPageBase
{
    /// <summary>
    /// Loading lasts until every graph component exists and DefineGraphs has run; Main draws the
    /// graphs.
    /// </summary>
    public enum PageSection 
    {
		Loading,
		Main
	};

	const float backButtonPercentX = 0.12f;
	const float backButtonRatio = 2.2f;
	const int originalGraphTitleFontSize = 18;
	
	PageSection 		currentSection 					= PageSection.Loading;
	string 				loadingText;
	bool				isLoaded						= false;
	bool				creatingGraphs					= false;
	Rect				scrollRect 						= new Rect(0, 0, 0, 0);
	Rect				scrollAreaRect 					= new Rect(0,0,0,0);
	Rect				titleRect 						= new Rect(0, 0, 0, 0);
	Rect                loadingRect                     = new Rect(0, 0, 0, 0);
    RollButton          backButton                      = new RollButton();
	
	GUIStyle 	titleStyle 		                        = new GUIStyle();
	GUIStyle 	graphBGStyle 	                        = new GUIStyle();
	GUIStyle    graphTitleStyle                         = new GUIStyle();
	GUIStyle    graphLegendStyle                        = new GUIStyle();
    GUIStyle    suggestionTextStyle                     = new GUIStyle();
	
	string				titleText;
	Texture				graphBG;
    /// <summary>
    /// Number of graphs that fit in the visible scroll area; each graph's height is the scroll
    /// height divided by this.
    /// </summary>
    int graphNumPerScroll                               = 2;
	Rect[]			    graphRects, graphTitleRect, graphStatsRect;
	/// <summary>
	/// Row 0 of each column is drawn as that graph's title and row 1 as its stats text.
	/// </summary>
	String[,]			graphLegend;
	float				graphRectHeight;
	float               graphMarginsYPercent            = 0.1f;
	float               graphMarginY;
	float 				graphRectXPercent 				= 0.75f;
	float 				graphMarginRight 				= 0.05f;
	bool 				useSCL							= false;
    bool                useBVP                          = false;
    Vector2             scrollPos                       = new Vector2(0, 0);
	
	SRBarGraph[] 		barGraph;
    int createdBarGraphCount;
    string[]            graphStatus;
    Rect[]              graphStatusRect;
	
	GameObject 		go;
	
	GUIStyle	graphStatusStyle;
	Font		originalGraphTitleFont;
	
	/// <summary>
	/// Smallest wheel scroll step seen so far, in pixels; -1 means no step has been measured yet.
	/// </summary>
	int deltaY                                          = -1;
	float eventCurrentDeltaY;
	float prevScrollViewY;
	bool possibleNeedScroll;
    List<SessionStatistics.StatisticType> graphStatisticTypes;

    public MMPageDetailedMultiSession()
    {
        // Fifteen statistics, one graph each, in the order they are drawn from the top.
        graphStatisticTypes = new List<SessionStatistics.StatisticType>() {
            SessionStatistics.StatisticType.PercentToTargetAverage,
            SessionStatistics.StatisticType.PercentToTargetMin,
            SessionStatistics.StatisticType.PercentToTargetMax,
            SessionStatistics.StatisticType.PercentToTargetAverageFirst15,
            SessionStatistics.StatisticType.PercentToTargetAverageLast15,
            SessionStatistics.StatisticType.PercentToTargetChange,
            SessionStatistics.StatisticType.PercentToTargetAverageFirstThird,
            SessionStatistics.StatisticType.PercentToTargetAverageMiddleThird,
            SessionStatistics.StatisticType.PercentToTargetAverageLastThird,
            SessionStatistics.StatisticType.HRAverage,
            SessionStatistics.StatisticType.HRAverageMin,
            SessionStatistics.StatisticType.HRAverageMax,
            SessionStatistics.StatisticType.HRAverageChange,
            SessionStatistics.StatisticType.HRAveragePercentChange,
            SessionStatistics.StatisticType.BreathTime
        };
    }

    SwipeGestureController swipeGestureController;

    public override void InitPage(MainMenuNav.MMPage page)
	{
		swipeGestureController = new SwipeGestureController()
		{
			Type = SwipeGestureControllerType.Vertical
		};
		swipeGestureController.FingerMoved += OnFingerMoved;

		// The appends must come before the arrays below are allocated, because every per-graph
		// array is sized from this list's count.
		if (useSCL) {
            graphStatisticTypes.Add(SessionStatistics.StatisticType.SCLChange);
            graphStatisticTypes.Add(SessionStatistics.StatisticType.SCLPercentChange);
            graphStatisticTypes.Add(SessionStatistics.StatisticType.SCLSTAverage);
        };

        if (useBVP)
        {
            graphStatisticTypes.Add(SessionStatistics.StatisticType.BVPAmplitudeChange);
        };

		titleStyle.font = Calc.DefaultFontProvider.GetFont(Screen.AdjustFontSize(20));
		titleStyle.normal.textColor = new Color(0.247f,0.247f, 0.247f,1f);  
		titleStyle.clipping = TextClipping.Overflow;

		titleStyle.alignment = TextAnchor.UpperRight;

        originalGraphTitleFont = Calc.DefaultFontProvider.GetFont(Screen.AdjustFontSize(originalGraphTitleFontSize));
        graphTitleStyle.font = originalGraphTitleFont;
        graphTitleStyle.normal.textColor = new Color(0.247f, 0.247f, 0.247f, 0.8f);
        graphTitleStyle.clipping = TextClipping.Overflow;

        graphTitleStyle.alignment = TextAnchor.LowerRight;
        graphTitleStyle.wordWrap = true;

        graphLegendStyle.font = Calc.DefaultFontProvider.GetFont(Screen.AdjustFontSize(14));
        graphLegendStyle.normal.textColor = new Color(0.247f, 0.247f, 0.247f, 0.8f);
        graphLegendStyle.clipping = TextClipping.Overflow;

        graphLegendStyle.alignment = TextAnchor.UpperRight;
        graphLegendStyle.wordWrap = true;

        suggestionTextStyle.font = Calc.DefaultFontProvider.GetFont(Screen.AdjustFontSize(16));
        suggestionTextStyle.normal.textColor = new Color(0.247f, 0.247f, 0.247f, 1f);
        suggestionTextStyle.clipping = TextClipping.Overflow;

        suggestionTextStyle.alignment = TextAnchor.MiddleLeft;
        suggestionTextStyle.wordWrap = true;
		
		graphBG = (Texture)ResourceLoader.Instance.Get("gui/MainMenu/MMGraphBG");
		graphBGStyle.normal.background = (Texture2D)graphBG;

        titleText = string.Format("{0} Multi Session Review for {1}", SessionReview.CurrentTrainingCategoryDisplayName, ActiveUser.instance.GetDisplayName());

        graphRects = new Rect[graphStatisticTypes.Count];
        graphTitleRect = new Rect[graphStatisticTypes.Count];
        graphStatsRect = new Rect[graphStatisticTypes.Count];
        graphLegend = new String[2, graphStatisticTypes.Count];
        barGraph = new SRBarGraph[graphStatisticTypes.Count];
        graphStatusRect = new Rect[graphStatisticTypes.Count];
        graphStatus = new string[graphStatisticTypes.Count];

        // Copies the title style so that changes to the status style's font and alignment leave
        // graph titles unchanged.
        graphStatusStyle = new GUIStyle(graphTitleStyle);
        graphStatusStyle.wordWrap = false;
        graphStatusStyle.alignment = TextAnchor.MiddleCenter;
    }

    public override void PassUpdate()
    {
        base.PassUpdate();

		swipeGestureController.Update();

		// Graph components exist only after loading, so they are not touched before Main.
		if (currentSection == PageSection.Main)
		{
			for (var i = 0; i < graphStatisticTypes.Count; i++)
				barGraph[i].IgnoreTouch = swipeGestureController.IsFingerCaptured;
		}
    }
	
	public override void LayoutPage()
	{
		mainContentRect = new Rect(0, 0, Screen.Width, Screen.Height);
		// Clearing isLoaded here means that if layout runs during Loading, CreateGraphs runs
		// DefineGraphs again once every component exists.
		isLoaded = false;
		switch (currentSection)
		{
            case PageSection.Loading:
				loadingText = "loading, please wait...";
                Vector2 textSize = suggestionTextStyle.CalcSize(new GUIContent(loadingText));
                loadingRect.width = textSize.x;
                loadingRect.height = textSize.y;
                loadingRect = loadingRect.AlignRectInRect(mainContentRect, Calc.Align.CenterCenter, new Vector2(0, 0), true);
				break;
			case PageSection.Main:
				{
					// Cleared so the next Main GUI pass recomputes the swipe area from the new
					// scroll rect.
					swipeGestureController.AreaRectToTrack = null;
					titleRect = mainContentRect.SizeRectInRect(0.95f, 0.08f, Calc.Align.TopLeft, new Vector2(0, 0), 0, true);
					scrollRect = mainContentRect.SizeRectInRect(0.95f, 1f, Calc.Align.CenterLeft, new Vector2(0, 0), 0, true);
					scrollRect.y += titleRect.height;
					scrollRect.height -= titleRect.height;

                    backButton.Init(RollButton.Type.Default, "done");
					// The button is 12% of screen width and width/2.2 tall, e.g. 120 x 54.5 on a
					// 1000-pixel-wide screen. It sits at the scroll rect's bottom-right, 8 scaled
					// pixels above the bottom.
					float backButtonWidth = mainContentRect.width * backButtonPercentX;
					float backButtonHeight = backButtonWidth / backButtonRatio;
                    backButton.rect = new Rect(scrollRect.x + scrollRect.width - backButtonWidth,
                                                                                      scrollRect.y + scrollRect.height - backButtonHeight - Screen.ScalePixelsY(8),
                                                                                      backButtonWidth,
                                                                                      backButtonHeight);
					backButton.Build();
					// Shrinks the scroll view so the graphs stop above the button, with 16 pixels
					// of extra gap.
					scrollRect.height -= backButtonHeight + 16f;
					
					graphRectHeight = scrollRect.height/graphNumPerScroll;
					graphMarginY = graphRectHeight * graphMarginsYPercent;
					
					// For example, a 600-pixel scroll height gives 300-pixel graphs and 30-pixel
					// gaps, so 15 graphs need 15*300 + 14*30 = 4920 pixels. The 16 pixels taken
					// from the width leave room for the vertical scrollbar.
					scrollAreaRect.height = graphRectHeight*graphStatisticTypes.Count+graphMarginY*(graphStatisticTypes.Count-1);
					scrollAreaRect.width = scrollRect.width - 16f;
					for (int i = 0; i < graphStatisticTypes.Count; i++)
					{
						graphRects[i].y 		= i * (graphRectHeight+graphMarginY);
						graphRects[i].height 	= graphRectHeight;
						graphRects[i].width 	= scrollAreaRect.width * graphRectXPercent;
						// The graph spans 75% of the content width and ends 5% from the right, so
						// it starts at 20%. The title and stats column in front of it gets 95% of
						// that 20%.
						graphRects[i].x 		= scrollAreaRect.width * (1-graphMarginRight) - graphRects[i].width;
						
						graphTitleRect[i].width = graphRects[i].x *0.95f;
						graphTitleRect[i].y 	= graphRects[i].y;
						graphTitleRect[i].height= graphRectHeight*0.2f;
						
						graphStatsRect[i].width = graphTitleRect[i].width;
						graphStatsRect[i].y 	= graphTitleRect[i].y + graphTitleRect[i].height;
						graphStatsRect[i].height= graphRectHeight-graphTitleRect[i].height;

                        barGraph[i].showAxisXLabels = false;
                        barGraph[i].showAxisYLabels = true;
                        barGraph[i].axisYLabelsManual = false;
						
						// Without SCL statistics but with BVP, the last graph is given
						// BVPAmplitudeChange, the type InitPage appended last.
						if (!useSCL && useBVP && i == graphStatisticTypes.Count - 1)
						{
							barGraph[i].SetDataType(SessionStatistics.StatisticType.BVPAmplitudeChange);
						}
						else
						{
							barGraph[i].SetDataType(graphStatisticTypes[i]);
						}
						barGraph[i].init();

                        barGraph[i].mainRect = graphRects[i].SizeRectInRect(0.9f, 0.8f, Calc.Align.CenterCenter, new Vector2(0, 0), 0, true);
						barGraph[i].layout();

                        // For a graph with no data, the status text fills the space from the
                        // bottom of the graph's plot area (80% of the rect height, centred) to the
                        // bottom of its background rect.
                        if (barGraph[i].Empty)
                        {
                            graphStatus[i] = "No data were recorded for this channel";
                            graphStatusRect[i] = barGraph[i].mainRect;
                            graphStatusRect[i].y += graphStatusRect[i].height;
                            graphStatusRect[i].height = graphRects[i].y + graphRects[i].height  - graphStatusRect[i].y;

                            graphStatusStyle.font = originalGraphTitleFont;
                            int fontSize = 0;
                            Calc.CalcSize(graphStatusStyle, graphStatus[i], new Vector2(graphStatusRect[i].width, graphStatusRect[i].height), Screen.AdjustFontSize(originalGraphTitleFontSize), out fontSize);
                        }
                        else
                        {
                            // A zero height marks that graph as having no status text, so
                            // PassOnGUIPage skips drawing it.
                            graphStatusRect[i].height = 0;
                        }
					}
				}
				
				break;
		}
	}

	/// <summary>
	/// Called once per Loading GUI pass. The first call creates the object and its camera, which
	/// uses clear flags Nothing. Each later call adds one SRBarGraph. The call after the last graph
	/// is added runs DefineGraphs and sets isLoaded.
	/// </summary>
	void CreateGraphs()
	{
        if (!creatingGraphs)
        {
            go = new GameObject("ECGGraph");
            go.AddComponent("Camera");

            Camera goCamera = (Camera)go.GetComponent("Camera");
            goCamera.clearFlags = CameraClearFlags.Nothing;

            creatingGraphs = true;
        }
        
		if (createdBarGraphCount < graphStatisticTypes.Count)
        {
            barGraph[createdBarGraphCount] = (SRBarGraph)go.AddComponent("SRBarGraph");
            createdBarGraphCount++;
        }
        else
        {
		    if (!isLoaded)
		    {
			    DefineGraphs();
			    isLoaded = true;
		    }
        }
	}
	
	public override void PassOnGUIPage()
	{
		switch (currentSection)
		{
			case PageSection.Main:
			    // Runs inside OnGUI because GUIToScreenPoint needs the current GUI state. The
			    // swipe area covers the visible part of the scroll view. Its y is flipped because
			    // Unity screen coordinates start at the bottom-left while GUI coordinates start at
			    // the top-left.
			    if (!swipeGestureController.AreaRectToTrack.HasValue )
			    {
			        var hiddenPartRect = scrollAreaRect;
			        hiddenPartRect.height = scrollRect.height;
                    hiddenPartRect.position = GUIUtility.GUIToScreenPoint(scrollRect.position);
                    hiddenPartRect.y = UnityEngine.Screen.height - hiddenPartRect.yMax;
                    swipeGestureController.AreaRectToTrack = hiddenPartRect;
			    }

				GUI.Label(titleRect, titleText, titleStyle);
				EventType eventType = Event.current.type;

				// On the Layout pass after a wheel event, the position is noted before the scroll
				// view runs, so the check below can tell whether the scroll view moved it.
				if (possibleNeedScroll && eventType == EventType.Layout)
				{
					prevScrollViewY = scrollPos.y;
				}
							
				scrollPos =	GUI.BeginScrollView(	scrollRect, scrollPos, scrollAreaRect);
				
				int i;
				for (i = 0; i < graphStatisticTypes.Count; i++)
				{
					GUI.Label(graphRects[i], string.Empty, graphBGStyle);
					barGraph[i].Render(scrollPos, scrollRect);
					GUI.Label(graphTitleRect[i], graphLegend[0, i], graphTitleStyle);
					GUI.Label(graphStatsRect[i], graphLegend[1, i], graphLegendStyle);

                    if (graphStatusRect[i].height > 0)
                    {
                        GUI.Label(graphStatusRect[i], graphStatus[i], graphStatusStyle);
                    }
				}
				GUI.EndScrollView();

				if (eventType == EventType.Layout)
				{
					// If the scroll view moved after a wheel event, the smallest step is kept. For
					// example, moves of 40 and then 20 leave deltaY at 20. If it did not move, the
					// page scrolls itself: by the raw wheel delta until a step is known, then by
					// deltaY in the wheel's direction.
					if (possibleNeedScroll)
					{
						if (prevScrollViewY != scrollPos.y)
						{
							if (deltaY < 0)
							{
								deltaY = Math.Abs((int)(prevScrollViewY - scrollPos.y));
							}
							else
							{
								deltaY = Math.Min(deltaY, Math.Abs((int)(prevScrollViewY - scrollPos.y)));
							}
						}
						else
						{
							if (deltaY < 0)
							{
								scrollPos.y += eventCurrentDeltaY;
							}
							else if (eventCurrentDeltaY > 0)
							{
								scrollPos.y += deltaY;
							}
							else
							{
								scrollPos.y -= deltaY;
							}
						}
						possibleNeedScroll = false;
						prevScrollViewY = scrollPos.y;
					}
				}
				// Records the wheel event so the next Layout pass can check whether the scroll
				// view reacted to it.
				if (eventType == EventType.ScrollWheel)
				{
					possibleNeedScroll = true;
					prevScrollViewY = scrollPos.y;
					eventCurrentDeltaY = Event.current.delta.y;
				}
				
				if (backButton.GUIButton())
                {
					MainMenuNav.instance.Open(MainMenuNav.MMPage.MultiSession);
				}
				break;
			case PageSection.Loading:
				// The loading text is drawn only once the session data is ready, and each such
				// pass builds one more graph.
				if (!isLoaded && SessionReview.IsReadyForUse())
				{
					GUI.Label(loadingRect, loadingText, suggestionTextStyle);
					CreateGraphs();
				}
				if (isLoaded)
				{
					currentSection = PageSection.Main;
					// Switching to Main makes the page request a new layout so the Main rects and
					// graphs are set up.
					guiNeedsLayout = true;					
				}
				break;
		}
	}
	
	public override void CleanupPage()
	{
		// Destroys each graph component before the object that holds them.
		for (var i = 0; i < graphStatisticTypes.Count; i++)
		    GameObject.Destroy(barGraph[i]);
		GameObject.Destroy(go);
	}
    public override bool Ready
    {
        get
        {
            // The page counts as ready only after loading has finished and Main is shown.
            return currentSection == PageSection.Main;
        }
    }

    private void OnFingerMoved(SwipeGestureController sender, float delta)
    {
        // Finger movement scrolls the view, clamped between the top of the content and its height
        // minus the visible height. For example, 4920 pixels of content in a 600-pixel view allow
        // y from 0 to 4320.
        scrollPos.y += delta;

        if (scrollPos.y < scrollAreaRect.y)
            scrollPos.y = scrollAreaRect.y;
        else if (scrollPos.y > scrollAreaRect.yMax - scrollRect.height)
            scrollPos.y = scrollAreaRect.yMax - scrollRect.height;
    }
}
