using UnityEngine;
using System;
using TeldeTix;
using TeldeTix.Session;
using TeldeTix.SessionStatistics;
using TeldeTix.Mobile;
using TeldeTix.Diagnostics;
using System.Collections.Generic;
using TeldeTix.Biofeedback;
using Screen = TeldeTix.Screen;


/// <summary>
/// Scene behaviour that owns the bottom graphs, the feedback and difficulty menus, the device
/// status alert and the recording session. A session is restarted when it is stopped by someone
/// else, and also when it resumes after a pause of at least
/// PauseLengthSecondsThatStartsANewSession.
/// </summary>
public class IntroBehaviour : MonoBehaviour 
{


	/// <summary>
	/// Used as a fraction, so 0.15 on a 720 pixel tall screen gives a frame 108 pixels high.
	/// </summary>
	private const float SelectionBoxMaxPercentHeight = 0.15f;	// max allowed height for selection box - percentage of screen height
	
	
	
	private BottomGraphsManager bottomGraphsManager;



	
	// ---------------------------------------------------------------------------
	/// <summary>
	/// Determines how long the user must be on "pause" to start a new session (in seconds).
	/// 
	/// This values is used when the game is paused via InGame property, NOT when unity is paused by calling OnApplicationPause().
	/// </summary>
	public float PauseLengthSecondsThatStartsANewSession = 3600;										// 60 minutes

	public string SessionType = "Games";

	public string SessionSubtype = "General";

	private GUIUtilities.DialogWindowResult<DialogWindow.ButtonType> statusAlertWnd = null;

	private int lastScreenWidth = 0;
	private int lastScreenHeight = 0;

	/// <summary>
	/// Stays null until the first CheckGlobalStatus call, which forces that first call to evaluate
	/// the status and show or hide the alert.
	/// </summary>
	private int? lastGlobalStatus = null;
	private String lastGlobalStatusDescription = null;

	private FeedbackMenu feedbackButton = null;
	private bool feedbackButtonVisible = true;
	
	private DropdownListButton difficultyLevelsButton = null;
	private bool difficultyLevelsButtonVisible = true;

	// ----------------------------------------
	// the following variables/properties are used when the app gets paused (silenced or put
	// to sleep) or when the game is not in the selection state
	private ISessionPauseHandle sessionPauseHandle = null;

	private StopWatch sessionPauseStopWatch;											// this will be used to measure how long has the current session been on pause
	
	private bool unityPlayerIsPaused = false;
	/// <summary>
	/// Stays null until a client scene first sets InGame to true. Setting it to false first is
	/// ignored, so the first real true is what starts recording.
	/// </summary>
	private bool? inGame = null;

	/// <summary>
	/// Remembers whether we are allowed to start our own session or not. If we are
	/// not allowed then additional sessions won't be either
	/// </summary>
	private bool isAllowedToStartOwnSession = true;

	private ISession currentSession = null;
	
	// ----------------------------------------
	private ShowHideBottomGraphsButton showHideBottomGraphsButton;

	private bool? userHasChosenToHideGraphs = null;

	private void Awake()
	{

		// Set the global variable controlling whether to display the graphs on big-picture startup:
		userHasChosenToHideGraphs = (PlayerPrefs.GetInt("UserHasChosenToHideGraphs", 0) == 0 ? false : true);

		
		
        // Create the bottom graph manager and the button to control it
		bottomGraphsManager = gameObject.AddComponent<BottomGraphsManager>();
        bottomGraphsManager.UtilLinkPropertyProvider = SVClient.instance;
        bottomGraphsManager.GenericLinkPropertyProviderRegistry = SVClient.instance;
        bottomGraphsManager.Feedback = ActiveUser.instance.Feedback;
        bottomGraphsManager.SessionManager = SVClient.instance;
        bottomGraphsManager.ContentColor = ContentColor;
		
		showHideBottomGraphsButton = gameObject.AddComponent<ShowHideBottomGraphsButton>();
		showHideBottomGraphsButton.BottomGraphsManager = bottomGraphsManager;
		// Set before the handler is attached, so restoring the saved choice does not fire
		// OnBottomGraphsVisibilityChanged or write PlayerPrefs back.
		showHideBottomGraphsButton.BottomGraphsVisible = !userHasChosenToHideGraphs.GetValueOrDefault();

		showHideBottomGraphsButton.BottomGraphsVisibilityChanged += OnBottomGraphsVisibilityChanged;
		
		// We'll put a pointer to the LineGraphGrid we find so we can make its
		// colours slightly transparent - we have to jigger them separately,
		// since the LineGraphGrid may start to move (as the user achieves its
		// goals) before we've had a chance to do the adjustment.
		LineGraphGrid gridGraph = GetComponentInChildren<LineGraphGrid>();

		if (gridGraph != null)
		{
			Color startingAdjColor = gridGraph.StartingColor;
			Color targetAdjColor = gridGraph.TargetColor;
			
			// Only alpha changes. The RGB of both grid colours keeps whatever the grid was given.
			startingAdjColor.a = 0.75f;
			targetAdjColor.a = 0.75f;
			
			gridGraph.StartingColor = startingAdjColor;
			gridGraph.TargetColor = targetAdjColor;
		}
	}
 
 
	// Use this for initialization
	private void Start ()
	{
		CreateFeedbackButton();

		CreateDifficultyLevelsButton();
		
		sessionPauseStopWatch = new StopWatch();
		// The stopwatch is created paused. It only measures pause time once OnSessionStatusChanged
		// or UpdateState restarts it.
		sessionPauseStopWatch.Pause();

		// register ourselves for the SVClient status changes, no matter if we are starting
		// our own new sessions or not (this object could be attached to a scen that belongs
		// to a different app and in that case the new app might want to take control of the session
		SVClient.instance.CurrentSessionStatusChanged += OnSessionStatusChanged;
	}

	private void OnDestroy()
	{
		SVClient.instance.CurrentSessionStatusChanged -= OnSessionStatusChanged;

		// The handler is only attached while the button is enabled (see HasBottomGraphs), so
		// detaching is tied to the same condition.
		if (showHideBottomGraphsButton.enabled)
		{
			showHideBottomGraphsButton.BottomGraphsVisibilityChanged -= OnBottomGraphsVisibilityChanged;
		}

		if (sessionPauseHandle != null)
		{
			sessionPauseHandle.Close();
			sessionPauseHandle = null;
		}

		HideStatusAlert();
		// Passing false means the session is stopped only when we are allowed to own one. A
		// session belonging to another app is left running.
		StopRecording(false);
	}

	private void ShowStatusAlert(bool ignoreSessionStatus)
	{
		// Only one alert exists at a time. The old window is closed before a new one replaces the
		// field.
		if (statusAlertWnd != null)
		{
			statusAlertWnd.Close();
		}

		DialogWindow.Type type = DialogWindow.Type.NoButtons;

		String statusMessage = StatusAlert.GetStatusStringIgnoreSession(ignoreSessionStatus);

		// Indexing StatusExtras assumes a "RestartOption" entry is always present.
		String restartOption = SVClient.instance.GenericDevice.StatusExtras["RestartOption"].Value;
		// A single custom restart button is offered only for pausing device errors that supply a
		// restart option text. Every other alert has no buttons.
		if (SVClient.instance.GenericDevice.LastErrorKind == DeviceErrorKind.PausingError
		    && !string.IsNullOrEmpty(restartOption))
		{
			type = DialogWindow.Type.CustomButtons;
		}

		statusAlertWnd = GUIUtilities.Instance.MessageBox(StatusAlert.GetDeviceString(),
		                                                  statusMessage,
		                                                  type,
		                                                  StatusAlert.IsSessionStatus() ? GUIUtilities.DialogWindowModalityClass.Low
		                                                                                : GUIUtilities.DialogWindowModalityClass.High,
		                                                  false);
		
		if (type == DialogWindow.Type.CustomButtons)
		{
			statusAlertWnd.SetButtonsTitles(new String[] {restartOption});
		}
		
		statusAlertWnd.ParentRect = new Rect(0, 0, Screen.Width, Screen.Height);
		
		// The menus stop taking input while an alert is up. HideStatusAlert gives it back.
		if (feedbackButton != null)
		{
			feedbackButton.AcceptsUserInput = false;
		}
		
		if (difficultyLevelsButton != null)
		{
			difficultyLevelsButton.AcceptsUserInput = false;
		}
	}

	private void HideStatusAlert()
	{
		if (statusAlertWnd != null)
		{
			statusAlertWnd.Close();
			statusAlertWnd = null;

			if (feedbackButton != null)
			{
				feedbackButton.AcceptsUserInput = true;
			}
			
			if (difficultyLevelsButton != null)
			{
				// The difficulty menu stays locked while the feedback dropdown is open, so only
				// one list takes input at a time.
				difficultyLevelsButton.AcceptsUserInput = feedbackButton == null ? true : (!feedbackButton.DropdownListVisible);
			}
		}
	}
	
	// Update is called once per frame
	private void Update ()
	{
		// Runs every frame, so the alert follows the device status even when nothing else changed.
		CheckGlobalStatus();

		//
		// did we do something that requires re-layouting the GUI?
		bool needsLayout = false;

		if (lastScreenWidth != Screen.Width || lastScreenHeight != Screen.Height)
		{
			needsLayout = true;
			lastScreenWidth  = Screen.Width;
			lastScreenHeight = Screen.Height;
		}

		// update the status alert window state
		if (statusAlertWnd != null)
		{
			var result = statusAlertWnd.Value;

			// Any button press dismisses the alert and resumes the graphs. Only the first button
			// also asks the device to restart.
			if (result != DialogWindow.ButtonType.None)
			{
				HideStatusAlert();
				bottomGraphsManager.Resume();
				
				if (result == DialogWindow.ButtonType.First)  // -- OK button? restart the device, maybe?
				{
					SVClient.instance.GenericDevice.TryRestart();
				}
			}
		}
		
		// Checked again because the block above may already have closed and cleared the window.
		if (statusAlertWnd != null)
		{
			if (needsLayout)
			{
				statusAlertWnd.ParentRect = new Rect(0, 0, Screen.Width, Screen.Height);
			}
		}

		//
		if (feedbackButton != null && feedbackButton.IsReady)
		{
			feedbackButton.SelectedFeedback = ActiveUser.instance.Feedback;

			// the feedback selection box should be hidden when only one feedback can be selected
			if (feedbackButton.ItemCount < 2)
			{
				feedbackButton = null;
				
				// allow for difficulty levels button to appear
				if (difficultyLevelsButton != null)
				{
					difficultyLevelsButton.AcceptsUserInput = statusAlertWnd == null;
				}
			}
			else if (feedbackButton.Visible != feedbackButtonVisible)
			{
				needsLayout = true;
				feedbackButton.Visible = feedbackButtonVisible;
			}
		}
		
		// re-layout the GUI?
		if (needsLayout)
		{
			LayoutSelectionBoxes();
		}
	}

	/// <summary>
	/// Attempt to start/restart an activity recording according to the following schema:
	/// If force is true then current sesson will be stopped (normal termination) and attempt 
	/// to start a new session will be carried out, always.
	/// force is false then this method won't do anthing if any of the following applies:
	///   1) Recording may not start because we are not allowed to (isAllowedToStartOwnSession == false)
	///   2) Current session is alive already (and we are allowed to start our own session at some time)
	///   
	/// </summary>
	/// <param name='force'>
	/// Force.
	/// </param>
	private void StartRecording(bool force = true)
	{
		if (!force)
		{
			if (!isAllowedToStartOwnSession)
			{
				// in this case there is no point starting a new session
				return;
			}
			
			if (SVClient.instance.CurrentSession.Status != SessionStatus.Stopped
			    && SVClient.instance.CurrentSession.Type == SessionType
			    && SVClient.instance.CurrentSession.Subtype == SessionSubtype)
			{
				// there is no point starting the scene if the right one is already loaded, that smells of an internal sesson start
				return;
			}
		}

		// Cleared first so status events raised by SVSessionStop are not mistaken for our session
		// being stopped.
		currentSession = null;

		// stop the session (if any)
		if (SVClient.instance.CurrentSession.Status != SessionStatus.Stopped)
		{
			SVClient.instance.SVSessionStop ();
		}
		
		if (isAllowedToStartOwnSession)
		{
			SVClient.instance.SVSetSessionType (SessionType, SessionSubtype);
		}
		else
		{
			// When we may not start our own session, the current session's type and subtype are
			// reused, so only that same kind of session is restarted.
			SVClient.instance.SVSetSessionType (SVClient.instance.CurrentSession.Type, SVClient.instance.CurrentSession.Subtype);
		}
		
		// start session, if possible, of course
		SVClient.instance.SVSessionStart ();
		
		// A start that leaves the status Stopped is reported to the user, and currentSession stays
		// null, so later status events are ignored.
		if (SVClient.instance.CurrentSession.Status == SessionStatus.Stopped)
		{
			GUIUtilities.Instance.MessageBox("Error", "Session not started", DialogWindow.Type.OK, GUIUtilities.DialogWindowModalityClass.Low, false);
		}
		else
		{
			currentSession = SVClient.instance.CurrentSession;
		}
	}
	
	private void StopRecording(bool force = true)
	{
		// force overrides ownership, but nothing is stopped without a connected client.
		if ((force || isAllowedToStartOwnSession) && SVClient.instance != null && SVClient.instance.IsConnected())
		{
			currentSession = null;
			SVClient.instance.SVSessionStop();
		}
	}

	/// <summary>
	/// Acts only on a change of status code or text. The code -1 pauses the graphs and shows the
	/// alert, 1 hides the alert and resumes the graphs, and any other value only updates the
	/// remembered state.
	/// </summary>
	private void CheckGlobalStatus()
	{
		// The session part of the status is ignored while not in game, since recording is paused
		// deliberately then.
		if (lastGlobalStatus == null
		    || (StatusAlert.GetStatusAsPausing(!inGame.GetValueOrDefault()) != lastGlobalStatus)
		    || (lastGlobalStatusDescription != StatusAlert.GetStatusStringIgnoreSession(!inGame.GetValueOrDefault())))
		{
			if (StatusAlert.GetStatusAsPausing(!inGame.GetValueOrDefault()) == -1)
			{
				ShowStatusAlert(!inGame.GetValueOrDefault());
				bottomGraphsManager.Pause();
			}
			else if (StatusAlert.GetStatusAsPausing(!inGame.GetValueOrDefault()) == 1)
			{
				HideStatusAlert();
				bottomGraphsManager.Resume();
			}
			
			lastGlobalStatus = StatusAlert.GetStatusAsPausing(!inGame.GetValueOrDefault());
			lastGlobalStatusDescription = StatusAlert.GetStatusStringIgnoreSession(!inGame.GetValueOrDefault());
		}
	}

	private void CreateFeedbackButton()
	{
		if (SVClient.instance == null || !SVClient.instance.IsConnected())
		{
			return;
		}
		
		if (feedbackButton != null)
		{
			return;
		}
		
		// Created once, and only with a connected client. Start calls this just once, so a client
		// that connects later gets no menu from this object.
		feedbackButton = new FeedbackMenu();
		
		feedbackButton.ActivationManager = SVClient.instance;
		feedbackButton.FeedbackClassRegistry = SVClient.instance;
		feedbackButton.StatisticProvider = SVClient.instance;
		feedbackButton.IgnoreNeverTrainedFeedbacks = false;
		
		// Groups "SimpleHRV" with "HRV" in the menu ordering.
		feedbackButton.GroupOrdering = new [] { new [] { "SimpleHRV", "HRV" } };
		
		// Hidden until Update finds the menu ready and applies feedbackButtonVisible.
		feedbackButton.Visible = false;
		
		feedbackButton.AcceptsUserInput = (statusAlertWnd == null);
	}

	private void LayoutSelectionBoxes()
	{
		// Running y offset, so each visible box is placed directly below the one before it,
		// right-aligned.
		float y = 0;
		
		// -- feedback selection box (on the right, always)
		if (feedbackButton != null && feedbackButton.Visible)
		{
			feedbackButton.AutoFitsByWidth = false;
			feedbackButton.AutoFitsByHeight = false;
			
			// Frame caps the box at the full width and 15% of the height. Bounds then gives the
			// fitted size that is used for placement.
			feedbackButton.Frame = new Rect(0, 0, Screen.Width, (Screen.Height * SelectionBoxMaxPercentHeight));
			
			// now we don't need to style the size of the frame anymore, it's in Frame actually!
			feedbackButton.Position = new Vector2(Screen.Width - feedbackButton.Bounds.width, y);
			y += feedbackButton.Bounds.height;
		}

		if (difficultyLevelsButton != null && difficultyLevelsButton.Visible)
		{
			difficultyLevelsButton.AutoFitsByWidth = false;
			difficultyLevelsButton.AutoFitsByHeight = false;
			
			difficultyLevelsButton.Frame = new Rect(0, 0, Screen.Width, (Screen.Height * SelectionBoxMaxPercentHeight));
			
			Vector2 pos = new Vector2(Screen.Width - difficultyLevelsButton.Bounds.width, y);
			
			// A box wider than the screen would get a negative x, so it is pinned to the left edge
			// and fitted by width.
			if (pos.x < 0)
			{
				pos.x = 0;
				difficultyLevelsButton.AutoFitsByWidth = true;
			}
			
			difficultyLevelsButton.Position = pos;
			y += difficultyLevelsButton.Bounds.height;
		}
	}

	private void OnGUI()
	{	
		// A GUI.depth of 301 draws these controls above the graphs.
		GUI.depth = 301;  // well above the graphs
		
		bool needsLayout = false;
		
		Color oldColor = GUI.color;

		// difficulty levels box
		if (difficultyLevelsButton != null)
		{
			// Content colour is applied only to the closed button, so an open list draws in the
			// default colour. The colour is restored right after Render.
			if (!difficultyLevelsButton.DropdownListVisible)
			{
				GUI.color = bottomGraphsManager.ContentColor.Value;
			}

			// -------------------

			// the difficulty levels button should only respond to ui input when the feedback menu button is not active 
			if (feedbackButton != null && statusAlertWnd == null)
			{
				difficultyLevelsButton.AcceptsUserInput = !(feedbackButton.DropdownListVisible);
			}
			
			// -------------------

			object selection = difficultyLevelsButton.Render();
			GUI.color = oldColor;
			
			// A null selection maps to Count, which is filtered out below.
			ActiveUser.DifficultyLevel level = (ActiveUser.DifficultyLevel) (selection == null ?
			                                                                 (int)ActiveUser.DifficultyLevel.Count :
			                                                                 (int)selection);
			// Selections are ignored while input is locked, for example under an alert or an open
			// feedback list.
			if (level != ActiveUser.DifficultyLevel.Count && difficultyLevelsButton.AcceptsUserInput)
			{

				//
				// need to start a new session if currently running
				if (level != ActiveUser.instance.CurrentDifficultyLevel)
				{
					ActiveUser.instance.CurrentDifficultyLevel = level;

					// The client receives the numeric level, which is the enum index also used as
					// the item value when the menu was built.
					SVClient.instance.SVSetDifficultyLevel((int)ActiveUser.instance.CurrentDifficultyLevel);

					difficultyLevelsButton.Title = "Smoothness Difficulty: " + ActiveUser.instance.CurrentDifficultyLevelString;
					needsLayout = true;


                    bottomGraphsManager.Feedback = ActiveUser.instance.Feedback;
				}
			}
		}
		
		// feedback choose box:
		if (feedbackButton != null)
		{
			if (!feedbackButton.DropdownListVisible)
			{
				GUI.color = bottomGraphsManager.ContentColor.Value;
			}
			
			FeedbackClass newValue = feedbackButton.Render();
			
			GUI.color = oldColor;

			if (newValue != null)
			{
				ActiveUser.instance.Feedback = newValue.Name;
				
				// Changing feedback reloads the client's channel set with the single chosen
				// feedback.
				SVClient.instance.LoadFeedbackChannelSet(new FeedbackChannelHandleSet(new FeedbackChannelHandle(ActiveUser.instance.Feedback)));
				
				if (difficultyLevelsButton != null)
				{
					// The difficulty menu only applies to HRV and SimpleHRV, and it also respects
					// the visibility chosen by the client scene.
					difficultyLevelsButton.Visible = (difficultyLevelsButtonVisible && ( ActiveUser.instance.Feedback == "HRV" || ActiveUser.instance.Feedback == "SimpleHRV"));
					needsLayout = true;
				} 

                bottomGraphsManager.Feedback = ActiveUser.instance.Feedback;
			}
		}
		

		// -- do layout, if needed
		if (needsLayout)
		{
			LayoutSelectionBoxes();
		}
	}
	
	
	private void CreateDifficultyLevelsButton()
	{
		// The list is skipped when the enum defines no levels, and it is never built without a
		// connected client.
		if (ActiveUser.DifficultyLevel.Count > 0
		    && difficultyLevelsButton == null
		    && SVClient.instance != null
		    && SVClient.instance.IsConnected())
		{
			difficultyLevelsButton = new DropdownListButton();
			
			difficultyLevelsButton.Title = "Smoothness Difficulty: " + ActiveUser.instance.CurrentDifficultyLevelString;
			difficultyLevelsButton.Background = PushButton.BackgroundType.Black;
			difficultyLevelsButton.Icon = Resources.Load<Texture>("Mobile/Textures/MMCaret");
			difficultyLevelsButton.IconHover = Resources.Load<Texture>("Mobile/Textures/MMCaretOver");
			difficultyLevelsButton.ButtonFontSize = Screen.AdjustFontSize(14);
			
			// the most low level items should go first
			for (int i = 0 ; i < (int) ActiveUser.DifficultyLevel.Count ; ++i)
			{
				difficultyLevelsButton.AddItem(ActiveUser.GetDifficultyLevelString((ActiveUser.DifficultyLevel) i), i);
			}
			
			difficultyLevelsButton.Visible = (difficultyLevelsButtonVisible && ( ActiveUser.instance.Feedback == "HRV" || ActiveUser.instance.Feedback == "SimpleHRV"));
			difficultyLevelsButton.AcceptsUserInput = statusAlertWnd == null && (feedbackButton == null || !feedbackButton.DropdownListVisible);
		}
	}



	/// <summary>
	/// 
	/// This object implements the graphs at the bottom and a couple of buttons, one at
	/// the right upper corner for feedback selection and a second button to allow a new
	/// sesión to be set. Depending on the logical state of this object - that is, what do
	/// our client scenes want to do - new sessions can be started without limit or not.
	/// Additionally, individual buttons can be set visible and invisible.
	/// 
	/// This method is meant to set both buttons' visibility at once to a given state.
	/// </summary>
	/// <value>
	/// <c>true</c> if feedback visible; otherwise, <c>false</c>.
	/// </value>
	public bool FeedbackControlsVisible
	{
		get
		{
			// Reads true only when both menus are meant to be visible.
			return (FeedbackButtonVisible && DifficultyLevelsButtonVisible);
		}
		
		set
		{
			FeedbackButtonVisible = value;
			DifficultyLevelsButtonVisible = value;
		}
	}

	/// <summary>
	/// 
	/// This object implements the graphs at the bottom and a couple of buttons, one at
	/// the right upper corner for feedback selection and a second button to allow a new
	/// sesión to be set. Depending on the logical state of this object - that is, what do
	/// our client scenes want to do - new sessions can be started without limit or not.
	/// Additionally, individual buttons can be set visible and invisible.
	/// </summary>
	/// <value>
	/// <c>true</c> if start session visible; otherwise, <c>false</c>.
	/// </value>
	public bool DifficultyLevelsButtonVisible
	{
		get
		{
			return difficultyLevelsButtonVisible;
		}
		
		set
		{
			if (difficultyLevelsButtonVisible != value)
			{
				difficultyLevelsButtonVisible = value;
				
				if (difficultyLevelsButton != null)
				{
					difficultyLevelsButton.Visible = (difficultyLevelsButtonVisible && ( ActiveUser.instance.Feedback == "HRV" || ActiveUser.instance.Feedback == "SimpleHRV"));
				}
				
				LayoutSelectionBoxes();
			}
		}
	}
	
	/// <summary>
	/// 
	/// This object implements the graphs at the bottom and a couple of buttons, one at
	/// the right upper corner for feedback selection and a second button to allow a new
	/// sesión to be set. Depending on the logical state of this object - that is, what do
	/// our client scenes want to do - new sessions can be started without limit or not.
	/// Additionally, individual buttons can be set visible and invisible.
	/// </summary>
	/// <value>
	/// <c>true</c> if feedback visible; otherwise, <c>false</c>.
	/// </value>
	public bool FeedbackButtonVisible
	{
		get
		{
			return feedbackButtonVisible;
		}
		
		set
		{
			if (feedbackButtonVisible != value)
			{
				feedbackButtonVisible = value;
				
				if (feedbackButton != null)
				{
					// Never shown before the menu reports ready. Update applies the stored flag
					// later.
					feedbackButton.Visible = feedbackButtonVisible && feedbackButton.IsReady;
				}
				
				LayoutSelectionBoxes();
			}
		}
	}

	/// <summary>
	/// 
	/// This object implements the graphs at the bottom and a couple of buttons, one at
	/// the right upper corner for feedback selection and a second button to allow a new
	/// sesión to be set. Depending on the logical state of this object - that is, what do
	/// our client scenes want to do - new sessions can be started without limit or not.
	/// Additionally, individual buttons can be set visible and invisible.
	/// 
	/// The operations enabled by this object depend on the entering, exiting or
	/// "in" game-states, however. Client scenes are required to update this property
	/// when the user is selecting from programs.
	/// 
	/// </summary>
	public bool InGame 
	{
		get { return inGame.GetValueOrDefault(); }
		
		set
		{
			// this can happen when the program sets InGame = false before might be set to true by Update in this object!
			if ((inGame == null && value == false)
			    || (inGame != null && inGame.Value == value))
			{
				return;
			}

			// this will issue a session start if supposed to do it at all, of course
            if(inGame == null && value != false )
            {
                inGame = value;
                StartRecording(false);
            }
            else
            {
           	 inGame = value;
            }
			

			UpdateState();
		}
	}
	
	/// <summary>
	/// 
	/// This is called when the session status of our client changes to paused, recording or stopped.
	/// Changes of sessions other than the one we started are ignored. If our session gets stopped
	/// by someone else it is restarted right away; if it resumes after having been paused for more
	/// than PauseLengthSecondsThatStartsANewSession a new session is started.
	/// 
	/// In both cases the "pause-timer" is reset.
	/// 
	/// </summary>
	/// <param name='session'>
	/// Session.
	/// </param>
	/// <param name='fromStatus'>
	/// From status.
	/// </param>
	/// <param name='toStatus'>
	/// To status.
	/// </param>
	private void OnSessionStatusChanged(ISession session, SessionStatus fromStatus, SessionStatus toStatus)
	{
		if (session != currentSession)
		{
			return;
		}

		if (toStatus == SessionStatus.Paused)
		{
			// Start(0) restarts the stopwatch from zero at the moment the pause begins.
			sessionPauseStopWatch.Start(0);  // session pause just started

			return;
		}
		else if (toStatus == SessionStatus.Recording)
		{
			if (fromStatus == SessionStatus.Paused)  // only restart pause if it was on pause before
			{
				// Example: with the default of 3600, a resume after an hour or more of pause ends
				// this session and starts a new one.
				if (sessionPauseStopWatch.Time >= PauseLengthSecondsThatStartsANewSession)
				{
					Debug.Log("Session has been on pause for more than " + PauseLengthSecondsThatStartsANewSession + " seconds. Restart it now");
					StopRecording();
					StartRecording();
				}
			}
		}
		else  // -- 'Stopped'
		{
			Debug.Log("Someone has stopped our session. Restart it.");
			
			// Cleared before restarting, so the Stopped event raised by StopRecording is ignored
			// by the check at the top.
			currentSession = null;
			StopRecording();
			StartRecording();
		}




		// > here the session is already running, so only the session start counter should be started - restarted - to count
		// the time we spend paused
        sessionPauseStopWatch.Start(0);
        sessionPauseStopWatch.Pause();



	}
	
	// ----------------------------------------------------------




	private void OnApplicationPause(bool pauseStatus)
	{
		// Acts only on real changes. Unity may report the same pause state more than once.
		if (pauseStatus != unityPlayerIsPaused)
		{
			unityPlayerIsPaused = pauseStatus;

			UpdateState();
		}
	}

	private void UpdateState()
	{
		// remember the session status before placing/removing the pause handle
		SessionStatus rememberOldSessionStatus = SVClient.instance.CurrentSession.Status;
		
		// -- placing the session pause handle
		if (unityPlayerIsPaused || !InGame)
		{
			if (sessionPauseHandle == null)
			{
				// paused until we say
				sessionPauseHandle = SVClient.instance.AcquireCurrentSessionPauseHandle();
			}
		}
		else  // -- remove session pause
		{
			if (sessionPauseHandle != null)
			{
				sessionPauseHandle.Close();
				sessionPauseHandle = null;
			}
		}
		
		// Acquiring the handle may not raise a Paused event we can rely on, so the pause timer is
		// started here as well.
		if (rememberOldSessionStatus == SessionStatus.Recording
		    && SVClient.instance.CurrentSession.Status == SessionStatus.Paused)
		{
			sessionPauseStopWatch.Start(0);
		}
		
		CheckGlobalStatus();
	}


	/// <summary>
	/// 
	/// This object implements the graphs at the bottom and a couple of buttons, one at
	/// the right upper corner for feedback selection and a second button to allow a new
	/// sesión to be set. Depending on the logical state of this object - that is, what do
	/// our client scenes want to do - new sessions can be started without limit or not.
	/// Additionally, individual buttons can be set visible and invisible.
	/// </summary>
	/// <value>
	/// <c>true</c> if this instance has bottom graphs; otherwise, <c>false</c>.
	/// </value>
	public bool HasBottomGraphs
	{ 
		get { return showHideBottomGraphsButton.enabled; }
		
		set 
		{
			if (showHideBottomGraphsButton.enabled != value)
			{
				// The visibility handler is attached only while the button is enabled. Re-enabling
				// restores the user's saved choice.
				showHideBottomGraphsButton.enabled = value;
				
				if (value)
				{
					showHideBottomGraphsButton.BottomGraphsVisible = !userHasChosenToHideGraphs.GetValueOrDefault();
								
					showHideBottomGraphsButton.BottomGraphsVisibilityChanged += OnBottomGraphsVisibilityChanged;
				}
				else
				{
					showHideBottomGraphsButton.BottomGraphsVisibilityChanged -= OnBottomGraphsVisibilityChanged;
					
					showHideBottomGraphsButton.BottomGraphsVisible = false;
				}
			}
			
			
		}
	}
	
	
	/// <summary>
	/// 
	/// This object implements the graphs at the bottom and a couple of buttons, one at
	/// the right upper corner for feedback selection and a second button to allow a new
	/// sesión to be set. Depending on the logical state of this object - that is, what do
	/// our client scenes want to do - new sessions can be started without limit or not.
	/// Additionally, individual buttons can be set visible and invisible.
	/// </summary>
	/// <value>
	/// Just a proxy for ShowHideBottomGraphsButton.BottomGraphsVisible, but that we
	/// also use to persist the user's "do not display graphs at startup next time"
	/// selection.
	/// </value>
	public bool BottomGraphsVisible
	{ 
		get { return showHideBottomGraphsButton.BottomGraphsVisible; }
		
		set 
		{
			showHideBottomGraphsButton.ShowHideButtonVisible = value;
			// Detached while the value is set, so a programmatic change is not saved as the user's
			// choice.
			showHideBottomGraphsButton.BottomGraphsVisibilityChanged -= OnBottomGraphsVisibilityChanged;
			
					
			if (value)
			{
				showHideBottomGraphsButton.BottomGraphsVisible = !userHasChosenToHideGraphs.GetValueOrDefault();
				
			}
			else
			{
				showHideBottomGraphsButton.BottomGraphsVisible = false;
			}
					
			showHideBottomGraphsButton.BottomGraphsVisibilityChanged += OnBottomGraphsVisibilityChanged;
		}
	}
	
	/// <summary>
	/// 
	/// This object implements the graphs at the bottom and a couple of buttons, one at
	/// the right upper corner for feedback selection and a second button to allow a new
	/// sesión to be set. Depending on the logical state of this object - that is, what do
	/// our client scenes want to do - new sessions can be started without limit or not.
	/// Additionally, individual buttons can be set visible and invisible.
	/// </summary>
	/// <value>
	/// Sets an overlay to be drawn uppon the top graph number.
	/// </value>
	public IOverlay TopGraphNumberOverlay
	{
		get
		{
			return bottomGraphsManager.TopGraphNumberOverlay;
		}
		
		set
		{
			bottomGraphsManager.TopGraphNumberOverlay = value;
		}
	}
	
	private void OnBottomGraphsVisibilityChanged(ShowHideBottomGraphsButton sender)
	{
		Debug.Log("Bottom graphs have been " + (!showHideBottomGraphsButton.BottomGraphsVisible ? "hidden" : "shown"));
		
		// Only user-driven changes arrive here, and each one is written to PlayerPrefs
		// immediately.
		userHasChosenToHideGraphs = !showHideBottomGraphsButton.BottomGraphsVisible;
				
		PlayerPrefs.SetInt("UserHasChosenToHideGraphs", (!userHasChosenToHideGraphs.Value ? 0 : 1));
		PlayerPrefs.Save();
	}

	/// <summary>
	/// 
	/// This object implements the graphs at the bottom and a couple of buttons, one at
	/// the right upper corner for feedback selection and a second button to allow a new
	/// sesión to be set. Depending on the logical state of this object - that is, what do
	/// our client scenes want to do - new sessions can be started without limit or not.
	/// Additionally, individual buttons can be set visible and invisible.
	/// 
	/// Sets whether we are allowed to start our own recording session or not.
	/// </summary>
	/// <value>
	/// <c>true</c> if we may start our own session; otherwise, <c>false</c>.
	/// </value>
	public bool IsAllowedToStartOwnSession
	{
		get { return isAllowedToStartOwnSession; }
		
		set
		{
			if (isAllowedToStartOwnSession != value)
			{
				isAllowedToStartOwnSession = value;
				
				// Outside the game the change only takes effect when InGame later becomes true.
				if (InGame)
				{
					// starts a new session, but only if needed (of course)
					StartRecording(false);
				}
			}
		}
	}
	
	public Rect BottomGraphsGUIRect
	{ 
		get { return bottomGraphsManager.GUIRect; }
	}


    public Color ContentColor = new Color(1,1,1, 0.75F);

}
