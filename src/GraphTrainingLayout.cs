/*
 * Builds the list of graph training pages that GraphTrainingPageBase.CanPageLoad accepts and opens
 * the user's last screen, or the first one. The layout, not the page, owns the session state:
 * Update advances sessionTime only while running and not paused, and a page opened during a
 * session is started at that time and paused to match. Each session step goes to SVClient first
 * and then to the open page. OnGUI reads the page list, the buttons and the comment field each
 * frame, and lays everything out again whenever the screen size changes.
 */
using System;
using TeldeTix;
using TeldeTix.Mobile;
using UnityEngine;
using Screen = TeldeTix.Screen;

/// <summary>
/// The root of the GraphTraining scene. It offers the graph training pages the user's feedback
/// allows, shows one at a time (the user's last one first), and runs a session with it: start,
/// pause, resume, stop and comments. Its camera gives the page its post-render pass.
/// </summary>
[RequireComponent(typeof(Camera))]
public class GraphTrainingLayout : MonoBehaviour
{
	private struct PageEntry
	{
		public Type Type;
		public string Title;
	}

	/// <summary>
	/// The order here is the order of the page list. Type.Name is what is stored as the user's last
	/// graphing screen and matched in Awake.
	/// </summary>
	private static readonly PageEntry[] pages = {
		new PageEntry { Type = typeof(GraphTrainingPageHRAbsolute), Title = "Heart Rate" },
		new PageEntry { Type = typeof(GraphTrainingPageHRPacer), Title = "Heart Rate with Pacer" },
		new PageEntry { Type = typeof(GraphTrainingPagePacer), Title = "Pacer" },
		new PageEntry { Type = typeof(GraphTrainingPageBVP), Title = "Blood Volume Pulse" },
		new PageEntry { Type = typeof(GraphTrainingPageFFT), Title = "Frequency Analysis" },
		new PageEntry { Type = typeof(GraphTrainingPageAccumulatedScore), Title = "Accumulated Score" },
		new PageEntry { Type = typeof(GraphTrainingPageAccumulatedScoreBar), Title = "Accumulated Score Bars" },
		new PageEntry { Type = typeof(GraphTrainingPageAccumulatedScoreLine), Title = "Accumulated Score Line" },
		new PageEntry { Type = typeof(GraphTrainingPageSmoothness), Title = "Smoothness" },
		new PageEntry { Type = typeof(GraphTrainingPageSkinSweatWithHeartRate), Title = "Skin Sweat with Heart Rate" },
		new PageEntry { Type = typeof(GraphTrainingPageSimpleAutomaticFeedback), Title = "Simple Automatic Feedback" },
	};

	/// <summary>
	/// Shares of the screen: at 1920x1080 the top bar is 86.4 px high, the bottom bar 75.6 px, and
	/// the page list column 384 px wide.
	/// </summary>
	private const float TopBarPercentY = 0.08f;
	private const float BottomBarPercentY = 0.07f;
	private const float PageListPercentX = 0.2f;

	/// <summary>
	/// Set in Awake; OnDestroy clears it only if it still points at this layout.
	/// </summary>
	public static GraphTrainingLayout instance;

	/// <summary>
	/// The pages leave the loaded feedback as it is in calibration screen mode.
	/// </summary>
	public bool CalibrationScreenMode { get; private set; }

	/// <summary>
	/// The feedback class the user trains.
	/// </summary>
	public static string CurrentFeedback
	{
		get { return ActiveUser.instance.Feedback; }
	}

	/// <summary>
	/// Items are added to pageList in this array's order, so a list index is also an index into
	/// offeredPages.
	/// </summary>
	private PageEntry[] offeredPages = new PageEntry[0];
	private readonly ToggleContainer pageList = new ToggleContainer();
	private GraphTrainingPageBase page;
	/// <summary>
	/// -1 while no page is open; ClosePage resets it, so OpenPage's same-index check does not block
	/// reopening.
	/// </summary>
	private int pageIndex = -1;

	private RollButton backButton;
	private RollButton startButton;
	private RollButton pauseButton;
	private RollButton stopButton;
	private RollButton commentButton;
	private readonly GUIStyle titleStyle = new GUIStyle();
	private readonly GUIStyle commentFieldStyle = new GUIStyle();
	private Rect titleRect;
	private Rect commentFieldRect;
	private string commentText = string.Empty;
	private int layoutWidth;
	private int layoutHeight;

	private bool sessionRunning;
	private bool sessionPaused;
	private float sessionTime;

	private void Awake()
	{
		instance = this;
		// Clearing nothing and culling every layer keeps the camera from drawing anything over
		// other cameras; it is used only for OnPostRender.
		var layoutCamera = GetComponent<Camera>();
		layoutCamera.clearFlags = CameraClearFlags.Nothing;
		layoutCamera.cullingMask = 0;

		backButton = new RollButton(RollButton.Type.Default, "Main Menu");
		startButton = new RollButton(RollButton.Type.Start, "Start");
		pauseButton = new RollButton(RollButton.Type.Pause, "Pause");
		stopButton = new RollButton(RollButton.Type.Stop, "Stop");
		commentButton = new RollButton(RollButton.Type.DefaultSmall, "Add Comment");
		titleStyle.font = Calc.DefaultFontProvider.GetFont(Screen.AdjustFontSize(18));
		titleStyle.normal.textColor = Color.white;
		titleStyle.alignment = TextAnchor.MiddleLeft;
		commentFieldStyle.font = Calc.DefaultFontProvider.GetFont(Screen.AdjustFontSize(14));
		commentFieldStyle.normal.textColor = Color.white;
		commentFieldStyle.normal.background = Resources.Load<Texture2D>("Mobile/Textures/single_number_bg");
		commentFieldStyle.alignment = TextAnchor.MiddleLeft;

		offeredPages = Array.FindAll(pages, entry => GraphTrainingPageBase.CanPageLoad(entry.Type));
		foreach (var entry in offeredPages)
			pageList.AddItem(entry.Title);

		// No match gives -1 and falls back to page 0; with no offered pages, OpenPage(0) fails its
		// bounds check and no page opens.
		int last = Array.FindIndex(offeredPages, entry => entry.Type.Name == ActiveUser.instance.LastGraphingScreen);
		LayoutAll();
		OpenPage(last < 0 ? 0 : last);
	}

	private void OnDestroy()
	{
		// Stopping first lets the open page receive Stop before it is destroyed.
		StopSession();
		ClosePage();
		if (instance == this)
			instance = null;
	}

	/// <summary>
	/// Shows the offered page at the index; a running session goes on with it at the session's
	/// time. The page chosen is kept as the user's last graphing screen.
	/// </summary>
	private void OpenPage(int index)
	{
		// Choosing the page already shown does nothing, so the page is not recreated.
		if (index < 0 || index >= offeredPages.Length || index == pageIndex)
			return;
		ClosePage();
		pageIndex = index;
		pageList.ActiveButtonIndex = index;

		string screenName = offeredPages[index].Type.Name;
		// The choice is kept both locally and in the engine.
		ActiveUser.instance.ParseGraphingScreens(screenName);
		SVClient.instance.SVSendLastGraphingScreen(screenName);

		// The page type needs a parameterless constructor for Activator.CreateInstance.
		page = (GraphTrainingPageBase)Activator.CreateInstance(offeredPages[index].Type);
		page.Layout(ContentRect);
		// A page opened mid-session joins at the current sessionTime and copies the paused state.
		if (sessionRunning)
		{
			page.Start(sessionTime);
			if (sessionPaused)
				page.Pause();
		}
	}

	private void ClosePage()
	{
		if (page == null)
			return;
		page.Destroy();
		page = null;
		pageIndex = -1;
	}

	/// <summary>
	/// The page's area in screen pixels from the bottom left, as the pages lay out their graphs.
	/// </summary>
	private Rect ContentRect
	{
		get
		{
			// At 1920x1080 this gives x 384, y 75.6, width 1536, height 1080 - 75.6 - 86.4 = 918.
			float left = PageListPercentX * Screen.Width;
			float bottom = BottomBarPercentY * Screen.Height;
			return new Rect(left, bottom, Screen.Width - left, Screen.Height - bottom - TopBarPercentY * Screen.Height);
		}
	}

	private void LayoutAll()
	{
		layoutWidth = Screen.Width;
		layoutHeight = Screen.Height;
		float top = TopBarPercentY * Screen.Height;
		float bottom = BottomBarPercentY * Screen.Height;
		float left = PageListPercentX * Screen.Width;
		float margin = 0.01f * Screen.Width;

		backButton.rect = new Rect(margin, margin / 2f, left - 2f * margin, top - margin);
		titleRect = new Rect(left, 0f, 0.3f * Screen.Width, top);
		float buttonWidth = 0.1f * Screen.Width;
		// Buttons line up from the right edge: with width 192 and margin 19.2, Stop starts at x
		// 1708.8, Pause at 1497.6 and Start at 1286.4.
		stopButton.rect = new Rect(Screen.Width - margin - buttonWidth, margin / 2f, buttonWidth, top - margin);
		pauseButton.rect = new Rect(stopButton.rect.x - margin - buttonWidth, stopButton.rect.y, buttonWidth, top - margin);
		// Rect is a struct, so Start gets a copy of Pause's rect and is then shifted left without
		// moving Pause.
		startButton.rect = pauseButton.rect;
		startButton.rect.x -= margin + buttonWidth;

		commentFieldRect = new Rect(left + margin, Screen.Height - bottom + margin / 2f, 0.5f * Screen.Width, bottom - margin);
		commentButton.rect = new Rect(commentFieldRect.xMax + margin, commentFieldRect.y, 0.15f * Screen.Width, bottom - margin);
		foreach (var button in new[] { backButton, startButton, pauseButton, stopButton, commentButton })
			button.Build();

		// Height below the top bar is shared among the pages, capped at 8% of screen height: 11
		// pages at 1080 px give 90.3, capped to 86.4. Max(1, …) avoids dividing by zero when no
		// page is offered.
		float itemHeight = Mathf.Min((Screen.Height - top) / Mathf.Max(1, offeredPages.Length), 0.08f * Screen.Height);
		pageList.Layout(new Vector2(margin, top), new Vector2(left - 2f * margin, itemHeight));

		if (page != null)
			page.Layout(ContentRect);
	}

	private void Update()
	{
		// The stored size catches resolution changes, so buttons and the page are laid out again.
		if (layoutWidth != Screen.Width || layoutHeight != Screen.Height)
			LayoutAll();
		if (sessionRunning && !sessionPaused)
			sessionTime += Time.deltaTime;
		if (page != null)
			page.PassUpdate();
	}

	private void OnPostRender()
	{
		if (page != null)
			page.PassOnPostRenderPage();
	}

	private void OnGUI()
	{
		Screen.GUI.LoadPixelMatrix();

		// RenderGUI changes ActiveButtonIndex when the user clicks an item, so comparing before
		// and after detects the click.
		int chosen = pageList.ActiveButtonIndex;
		pageList.RenderGUI();
		if (pageList.ActiveButtonIndex != chosen)
			OpenPage(pageList.ActiveButtonIndex);

		if (backButton.GUIButton())
		{
			// Nothing else is drawn this frame once the page is closed and the main menu opens.
			BackToMainMenu();
			return;
		}

		string title = pageIndex < 0 ? "Graph Training" : offeredPages[pageIndex].Title;
		if (sessionRunning)
			title += "  " + Calc.GetTimeLabel((int)sessionTime) + (sessionPaused ? " (paused)" : string.Empty);
		GUI.Label(titleRect, title, titleStyle);

		// A single button serves as Start before a session and as Resume while paused; it is
		// hidden while the session runs.
		startButton.text = sessionRunning && sessionPaused ? "Resume" : "Start";
		if ((!sessionRunning || sessionPaused) && startButton.GUIButton())
		{
			if (sessionRunning)
				Resume();
			else
				StartSession();
		}
		if (sessionRunning && !sessionPaused && pauseButton.GUIButton())
			Pause();
		if (sessionRunning && stopButton.GUIButton())
			StopSession();

		if (sessionRunning)
		{
			commentText = GUI.TextField(commentFieldRect, commentText, commentFieldStyle);
			if (commentButton.GUIButton())
				AddComment(commentText);
		}

		if (page != null)
			page.PassOnGUI();
	}

	/// <summary>
	/// Records a session of the graph training item and runs the page with it.
	/// </summary>
	private void StartSession()
	{
		if (sessionRunning || page == null)
			return;
		// If the category or item is missing, the session starts without a session type being set.
		ITrainingCategory category = SVClient.instance.FindCategory("GraphTraining");
		ITrainingCategoryItem item = category == null ? null : category.FindItem("GraphTraining");
		if (item != null)
			SVClient.instance.SVSetSessionType(item.SessionType, item.SessionSubtype);
		SVClient.instance.SVSessionStart();
		sessionRunning = true;
		sessionPaused = false;
		sessionTime = 0f;
		// The page starts at time 0 in step with the new session.
		page.Start(sessionTime);
	}

	private void Pause()
	{
		if (!sessionRunning || sessionPaused)
			return;
		SVClient.instance.SVSessionPause();
		sessionPaused = true;
		if (page != null)
			page.Pause();
	}

	private void Resume()
	{
		if (!sessionRunning || !sessionPaused)
			return;
		SVClient.instance.SVSessionResume();
		sessionPaused = false;
		if (page != null)
			page.Resume();
	}

	private void StopSession()
	{
		if (!sessionRunning)
			return;
		SVClient.instance.SVSessionStop();
		sessionRunning = false;
		sessionPaused = false;
		if (page != null)
			page.Stop();
	}

	/// <summary>
	/// Puts the comment on the page's graphs and in the session; empty text is skipped.
	/// </summary>
	private void AddComment(string text)
	{
		// Text made only of whitespace is skipped too, and the field keeps its text.
		if (!sessionRunning || string.IsNullOrWhiteSpace(text))
			return;
		SVClient.instance.AddSessionUserComment(text);
		if (page != null)
			page.AddComment(text);
		commentText = string.Empty;
	}

	private void BackToMainMenu()
	{
		// The same order as OnDestroy: the engine session and the page stop before the page is
		// closed and the section changes.
		StopSession();
		ClosePage();
		Nav.instance.OpenSection(Nav.Section.MainMenu);
	}
}
