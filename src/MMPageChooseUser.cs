/*
 * Drives a user-selection page built on Unity's immediate-mode GUI, where a person picks, adds,
 * renames, deletes, imports or exports a user held by the SVClient server connection. InitPage
 * creates the buttons and dialogs and loads the cached user list. LayoutPage turns mainContentRect
 * into rectangles for the background, the right-hand button column, the scrolling name list and
 * the text-entry form. PassOnGUIPage draws the page and dispatches clicks, and PassUpdate polls
 * each frame for server results, pending alerts and navigation. The section field ties these
 * together: it selects the visible buttons, through sectionDataMap and userButtonFlags, and what a
 * click on a name means, in UserNameClicked.
 */
using UnityEngine;
using System.Collections.Generic;

using TeldeTix.Mobile;

/// <summary>
/// A page type driven by its base class, from which it takes mainContentRect and guiNeedsLayout.
/// Long server operations are shown as "please wait" message boxes, which are closed when the
/// server reports a changed user list or a user system message appears.
/// </summary>
public class MMPageChooseUser : MMPageBase
{
    /// <summary>
    /// The page's current mode. It picks the side buttons that are allowed and the action
    /// UserNameClicked takes on a name or on typed text.
    /// </summary>
    public enum Section
    {
        NewUser,
        ChooseUser,
        RemoveUser,
        ImportUser,
        ExportUser,
        ChooseUserToRename,
        RenameUser
    }

    /// <summary>
    /// These values are also the indices into userButton. InitPage creates a button at each index,
    /// and LayoutPage stacks the active ones top to bottom in this order. Count is the array
    /// length, not a button.
    /// </summary>
    public enum UserButtonEnum
    {
        NewUser = 0,
        RenameUser,
        ImportUser,
        ExportUser,
        Quit,
        RemoveUser,
        Cancel,
        Count,
    }

    /// <summary>
    /// Bits that UpdateUserButtonsStates tests, but only for buttons that have an entry in
    /// userButtonFlags.
    /// </summary>
    [System.Flags]
    private enum UserButtonFlags
    {
        None = 0x00,
        RequiresClinicalVersion = 0x01,
        NoReviewMode = 0x02,
        All = RequiresClinicalVersion | NoReviewMode,
    }

    /// <summary>
    /// Per-section configuration: the caption and left-bar prompt for the Cancel button, and the
    /// side buttons the section allows.
    /// </summary>
    private struct SectionData
    {
        public string CancelSectionText;
        public string CancelSectionButtonText;
        public UserButtonEnum[] AllowedButtons;

        /// <summary>
        /// The caption comes first and the prompt second. A non-empty prompt allows only the Cancel
        /// button, and an empty prompt allows none. A missing caption falls back to "cancel", so
        /// NewUser, built from two empty strings, ends up with no side buttons and the caption
        /// "cancel".
        /// </summary>
        public SectionData(string cancelSectionButtonText, string cancelSectionText)
        {
            CancelSectionText = cancelSectionText;
            if (! string.IsNullOrEmpty(CancelSectionText))
            {
                AllowedButtons = new UserButtonEnum[] { UserButtonEnum.Cancel };
            }
            else
            {
                // A zero-length array rather than null. UpdateUserButtonsStates turns zero length
                // into null, so both mean that no side button is shown.
                AllowedButtons = new UserButtonEnum[0];
            }
            CancelSectionButtonText = cancelSectionButtonText;
            if (string.IsNullOrEmpty(CancelSectionButtonText))
            {
                CancelSectionButtonText = "cancel";
            }
        }

        /// <summary>
        /// Used for sections with a fixed button list. The empty strings mean LayoutPage neither
        /// relabels Cancel nor sets the left-bar prompt for these sections.
        /// </summary>
        public SectionData(UserButtonEnum[] allowedButtons)
        {
            AllowedButtons = allowedButtons;
            CancelSectionText = string.Empty;
            CancelSectionButtonText = string.Empty;
        }
    }
	
	/// <summary>
	/// Vertical offset of the name list. GUI.BeginScrollView, the scroll wheel and OnFingerMoved
	/// all change it, and only OnFingerMoved clamps it to the content range.
	/// </summary>
	private Vector2 scrollPosition = new Vector2(0, 0);
	/// <summary>
	/// The background frame takes 80% of the content width and 90% of its height, centred.
	/// </summary>
	private const float backgroundPercentX = 0.8f;
    private const float backgroundPercentY = 0.9f;
    /// <summary>
    /// Side buttons are 20% of the content width, and their height is the width divided by 2.125.
    /// For a content area 1000 px wide that gives 200 by about 94.1 px.
    /// </summary>
    private const float userButtonPercentX = 0.2f;
	private const float userButtonRatio = 2.125f;
	
	/// <summary>
	/// The scroll view takes 90% of the background in each axis, centred inside it.
	/// </summary>
	private float scrollPercentBackgroundX = 0.9f; 
	private float scrollPercentBackgroundY = 0.9f;
    private float userButtonSpacing = 2;
    private float userNameButtonSpacing = 4;

	public bool userThumbnails;

	/// <summary>
	/// The number of name rows visible at once. LayoutPage divides the scroll height by it, and the
	/// NewUser button uses it as the threshold beyond which a clinical version is needed.
	/// </summary>
	private const int numUserNameButtonsPerPage = 6;

	/// <summary>
	/// Style for the label beside the text field. The field's own style is taken from GUI.skin in
	/// LayoutPage.
	/// </summary>
	private GUIStyle addUserTextStyle = new GUIStyle();
    private GUIStyle addUserTextInputStyle = new GUIStyle();
	private string addUserTextInput = string.Empty;

	/// <summary>
	/// statusDialog shows information messages, and its result goes to statusDialogAction.
	/// questionDlg asks the two delete confirmations.
	/// </summary>
	private DialogWindow statusDialog = new DialogWindow();
    private DialogWindow questionDlg = new DialogWindow();

	Section section = Section.ChooseUser;

    /// <summary>
    /// userList holds the server's user names. users holds the buttons currently drawn in the list,
    /// built either from userList or from the exported-users list in the import section.
    /// </summary>
    List<string> userList = new List<string>();
	RollButton[] users;

    /// <summary>
    /// userToRemove keeps the chosen name across both delete confirmations. userNameCausingConflict
    /// keeps the name while an overwrite prompt is open.
    /// </summary>
    string userToRemove = string.Empty;
	string userNameCausingConflict = string.Empty;

    /// <summary>
    /// Quit and Cancel have no entry here, so they skip the flag checks entirely.
    /// </summary>
    static readonly Dictionary<UserButtonEnum, UserButtonFlags> userButtonFlags = new Dictionary<UserButtonEnum, UserButtonFlags>()
    {
            // To turn on/off button based on flags, see MMPageChooseUser.UpdateUserButtonsStates
        {UserButtonEnum.ImportUser, UserButtonFlags.All},
        {UserButtonEnum.ExportUser, UserButtonFlags.All},
        {UserButtonEnum.NewUser, UserButtonFlags.NoReviewMode},
        {UserButtonEnum.RemoveUser, UserButtonFlags.NoReviewMode},
        {UserButtonEnum.RenameUser, UserButtonFlags.NoReviewMode},
    };

    /// <summary>
    /// Indexed by casting UserButtonEnum to int, so the array and the enum must stay the same
    /// length and order.
    /// </summary>
    RollButton[] userButton;
    // Button order must match UserButtonEnum order:
    // 0. new user
    // 1. rename user
    // 2. import user
    // 3. export user
    // 4. quit
    // 5. delete user
    // 6. cancel

    // Scrollview stuff
    Rect scrollRect;
    Rect scrollContentRect;
    
	// Add user section
	Rect addUserRect;
	Rect addUserTextRect;
	Rect addUserTextInputRect;
	RollButton addUserOKButton;
	RollButton addUserCancelButton;
    private bool inputHasFocus;

	Rect backgroundImageRect;
	Texture backgroundImage;

	
	/// <summary>
	/// Set only when a name is clicked in the ChooseUser section. From then on, PassUpdate and
	/// PassOnGUIPage both wait for the user's data and then leave this page.
	/// </summary>
	bool userChoosed;

    // Dialogs stuff
    System.Action<DialogWindow.ButtonType> statusDialogAction; 
    /// <summary>
    /// Set when the clinical-version dialog opens and cleared on the next PassOnGUIPage.
    /// </summary>
    bool suggestionReceived;
    /// <summary>
    /// Step of the two-stage delete confirmation: 0 means no prompt, 1 means the first prompt is
    /// shown and 2 means the second prompt is shown.
    /// </summary>
    int removingUser;
    static bool firstTimeOpen = true;

    /// <summary>
    /// Handles of the open message boxes. They are kept so the page can close them or read their
    /// button result later.
    /// </summary>
    GUIUtilities.DialogWindowResult<DialogWindow.ButtonType> exportInProgressAlert;
    GUIUtilities.DialogWindowResult<DialogWindow.ButtonType> importInProgressAlert;
    GUIUtilities.DialogWindowResult<DialogWindow.ButtonType> retrievingExportedUsersListAlert;

    GUIUtilities.DialogWindowResult<DialogWindow.ButtonType> userAlreadyExistsAlert;
    GUIUtilities.DialogWindowResult<DialogWindow.ButtonType> userAlreadyExportedAlert;

	GUIUtilities.DialogWindowResult<DialogWindow.ButtonType> retrievingUserListAlert;
	/// <summary>
	/// Set by ImportUser and used by the next OpenSection into a section other than ImportUser,
	/// which then asks the server for a fresh user list.
	/// </summary>
	bool reloadUserListFromServer;

    /// <summary>
    /// Copies the client's cached user list into userList and rebuilds the list buttons. Connected
    /// with no users, it switches to the NewUser form and users keeps its previous value. When not
    /// connected, it shows twenty placeholder buttons labelled "Test 0" to "Test 19".
    /// </summary>
    public void GetStoredServerUserList()
    {
        userList.Clear();
		userList.AddRange(SVClient.instance.GUIGetUserList()); // will block if it can't return, so make sure server doesn't get in a bad state
		// Snapshot of the names, used to caption the buttons below.
		string[] userArray = userList.ToArray();
		
        if (SVClient.instance != null && SVClient.instance.IsConnected())
        {
            // An empty server list leaves nothing to choose from, so the page goes straight to the
            // add-user form. The guard stops OpenSection running again when the form is already
            // open.
            if (userList.Count < 1)
            {
                // Go right to the "new user" screen
                if (section != Section.NewUser)
                {
                    OpenSection(Section.NewUser);
                }
            }
            else
            {
                users = new RollButton[userList.Count];

			    for (int i = 0; i < users.Length; i++)
			    {
			    	users[i] = new RollButton(RollButton.Type.UserName, userArray[i]);
			    }
            }
        }
        else
        {
            // The offline case gives the list fixed placeholder content, so the layout and
            // scrolling can still be exercised.
            users = new RollButton[20];
            for(int i=0;i<users.Length;i++)
            {
                users[i] = new RollButton(RollButton.Type.UserName, "Test " + i.ToString());
            }
        }
    }

    /// <summary>
    /// Names that the server has available for import. Null means they have not arrived yet, and
    /// PassUpdate keeps trying to fetch them while it is null.
    /// </summary>
    string[] usersAvailableForImport = null;

    /// <summary>
    /// Tracks vertical finger drags over the name list. They are turned into scroll movement by
    /// OnFingerMoved, which is subscribed in InitPage.
    /// </summary>
    SwipeGestureController swipeGestureController;
	
	/// <summary>
	/// The buttons and dialogs are created before GetStoredServerUserList runs. That call can reach
	/// OpenSection and then UpdateUserButtonsStates, which walks the userButton array.
	/// </summary>
	public override void InitPage(MainMenuNav.MMPage page)
    {
        swipeGestureController = new SwipeGestureController() { Type = SwipeGestureControllerType.Vertical };
        swipeGestureController.FingerMoved += OnFingerMoved;
		
        section = Section.ChooseUser;

        // wait for users to be returned
        if (SVClient.instance != null && SVClient.instance.IsConnected())
         {
            // Spins for up to 2 seconds of real time, independent of Time.timeScale, until the
            // client reports that the user list has returned. The loop blocks the thread, so no
            // frame is drawn meanwhile. On timeout the page goes on with whatever list the client
            // holds.
            float waitTime = 2.0f;
            float endTime = Time.realtimeSinceStartup + waitTime;
            while (!SVClient.instance.GetUserListReturned())
            {
                if (Time.realtimeSinceStartup > endTime)
                {
                    break;
                }
            }
		 }
		
		userThumbnails = MainMenuNav.instance.userThumbnails;
		 
        backgroundImage = (Texture)ResourceLoader.Instance.Get("gui/MainMenu/UserBackground");

		// The font size 16 goes through AdjustFontSize, so the label scales with the screen in the
		// same way as the other text.
		addUserTextStyle.font = TeldeTix.Mobile.Calc.DefaultFontProvider.GetFont(TeldeTix.Screen.AdjustFontSize(16));
		addUserTextStyle.normal.textColor = new Color(0, 0, 0, 1);
		addUserTextStyle.clipping = TextClipping.Overflow;
		addUserTextStyle.alignment = TextAnchor.MiddleLeft;
		
        // Seven slots, one per button value, with Count as the size.
        userButton = new RollButton[(int)UserButtonEnum.Count];

        userButton[(int)UserButtonEnum.NewUser] = new RollButton(RollButton.Type.DefaultSmall, "new user");
        userButton[(int)UserButtonEnum.RenameUser] = new RollButton(RollButton.Type.DefaultSmall, "rename user"); 
        userButton[(int)UserButtonEnum.Quit] = new RollButton(RollButton.Type.DefaultSmall, "quit");
        userButton[(int)UserButtonEnum.RemoveUser] = new RollButton(RollButton.Type.DefaultSmall, "delete user");
        userButton[(int)UserButtonEnum.ImportUser] = new RollButton(RollButton.Type.DefaultSmall, "import user");
        userButton[(int)UserButtonEnum.ExportUser] = new RollButton(RollButton.Type.DefaultSmall, "export user");
        userButton[(int)UserButtonEnum.Cancel] = new RollButton(RollButton.Type.DefaultSmall, "cancel");

		addUserOKButton = new RollButton(RollButton.Type.DefaultSmall, "ok");
		addUserCancelButton = new RollButton(RollButton.Type.DefaultSmall, "cancel");

		// Prepared with the first question. UserNameClicked initialises it again before each
		// delete.
		questionDlg.Init(mainContentRect, "Are you sure?", "Are you sure you want to delete this user?", true, DialogWindow.Type.YesNo);
		questionDlg.Build();

        // Cleared so that PassUpdate requests the exported-users list again after each init.
        usersAvailableForImport = null;
		
		GetStoredServerUserList();
    }

	/// <summary>
	/// Every Section value has an entry. ChooseUser shows new, rename and delete. The sections that
	/// have a prompt show only Cancel under their own caption. NewUser and RenameUser show no side
	/// button because they draw their own OK and Cancel.
	/// </summary>
	static readonly Dictionary<Section, SectionData> sectionDataMap = new Dictionary<Section, SectionData>()
	{
        {Section.NewUser, new SectionData(string.Empty, string.Empty)},
        {Section.ChooseUser, new SectionData(new [] {UserButtonEnum.NewUser, UserButtonEnum.RenameUser, UserButtonEnum.RemoveUser})},
		{Section.RemoveUser, new SectionData("cancel", "Click on a user to permanently delete that user.\nClick \"cancel\" to return to user selection")},
		{Section.ImportUser, new SectionData("back", "Click on a user to import that user.\nClick \"back\" to return to user selection")},
		{Section.ExportUser, new SectionData("back", "Click on a user to export that user.\nClick \"back\" to return to user selection")},
		{Section.ChooseUserToRename, new SectionData("back", "Click on a user to rename that user.\nClick \"back\" to return to user selection")},
		{Section.RenameUser, new SectionData(string.Empty, string.Empty)},
	};
	
    /// <summary>
    /// Recomputes every rectangle from mainContentRect. It also clears the swipe area so that the
    /// next draw derives it again from the new rectangles.
    /// </summary>
    public override void LayoutPage()
    {
        swipeGestureController.AreaRectToTrack = null;

		MainMenuLayout.instance.SetLeftBarCaption(string.Empty);
		
		if (section == Section.ChooseUser) MainMenuLayout.instance.SetLeftBarLabel("Choose your name from the list or click the New User tab if you're signing in for the first time.");
		else if (section == Section.NewUser && userList.Count == 0) MainMenuLayout.instance.SetLeftBarLabel("Welcome to the " + TeldeTix.Project.Config.Current.DetailedProductName + ".");
		
		// GUIStyle is a reference type, so this changes the skin's own textField style: the font,
		// colour and alignment set below apply to every text field drawn with that skin.
		addUserTextInputStyle = GUI.skin.textField;
		addUserTextInputStyle.font = TeldeTix.Mobile.Calc.DefaultFontProvider.GetFont(TeldeTix.Screen.AdjustFontSize(18));
		addUserTextInputStyle.normal.textColor = new Color(1, 1, 1, 1);
		addUserTextInputStyle.clipping = TextClipping.Clip;
		addUserTextInputStyle.alignment = TextAnchor.MiddleLeft;

        backgroundImageRect = TeldeTix.Mobile.Calc.SizeRectInRect(mainContentRect, backgroundPercentX, backgroundPercentY, TeldeTix.Mobile.Calc.Align.CenterCenter, Vector2.zero, 1.2f, true);

        SectionData sectionData;
        // The active flag is saved before the relabelling Init and restored after it, so that
        // whether Cancel shows remains the choice of UpdateUserButtonsStates.
        if (sectionDataMap.TryGetValue(section, out sectionData) && ! string.IsNullOrEmpty(sectionData.CancelSectionText))
        {
            bool btnShow = userButton[(int)UserButtonEnum.Cancel].active;

            userButton[(int)UserButtonEnum.Cancel].Init(RollButton.Type.DefaultSmall, sectionData.CancelSectionButtonText);

            userButton[(int)UserButtonEnum.Cancel].active = btnShow;

            MainMenuLayout.instance.SetLeftBarLabel(sectionData.CancelSectionText);
        }

        float buttonwidth = userButtonPercentX * mainContentRect.width;
        float buttonheight = buttonwidth / userButtonRatio;

        // In sections with a button column, the background gives up one button width at its right.
        // For example, a background 800 px wide at x=100 shrinks to 600 px, and the buttons start
        // at x=700.
        if (section != Section.NewUser && section != Section.RenameUser)
        {
        	backgroundImageRect.width -= buttonwidth;
        }

        float buttonX = backgroundImageRect.x + backgroundImageRect.width;
        float buttonY = backgroundImageRect.y;

        // Only active buttons take a slot, so the visible buttons stack with a gap of 2 px and no
        // holes where hidden buttons would be.
        for (int i = 0; i < (int)UserButtonEnum.Count; i++)
        {
            if (userButton[i].active)
            {
                userButton[i].rect = new Rect(buttonX, buttonY, buttonwidth, buttonheight);
                userButton[i].Build();

                buttonY += buttonheight + userButtonSpacing;
            }
        }
		
		
		// Start with region within background image that's the boundaries of the scrollview
		scrollRect = TeldeTix.Mobile.Calc.SizeRectInRect(backgroundImageRect, scrollPercentBackgroundX, scrollPercentBackgroundY, TeldeTix.Mobile.Calc.Align.CenterCenter, Vector2.zero, 0, true);
		
		// The form sections shrink the background to fit one input row above one row of OK and
		// Cancel.
		if(section == Section.NewUser || section == Section.RenameUser)
		{
            inputHasFocus = false;

			// The text row is 30 px at font size 18, scaled with the adjusted size. If
			// AdjustFontSize(18) returns 27, the row is 45 px.
			float lft = 30 * TeldeTix.Screen.AdjustFontSize(18) / 18;
			float left = scrollRect.x - backgroundImageRect.x;
			// Margin, button, margin, text row and margin. With a 20 px margin, a 94.1 px button
			// and a 30 px row, the height is 184.1 px.
			float height = left + buttonheight + left + lft + left;
			
			// Make background image as small as possible, wrapping it around the icons
			backgroundImageRect.height = height;
			// The background is centred again, because shrinking its height would otherwise leave
			// it near the top of the content area.
			backgroundImageRect = TeldeTix.Mobile.Calc.AlignRectInRect(backgroundImageRect, mainContentRect, TeldeTix.Mobile.Calc.Align.CenterCenter, Vector2.zero, true);
			
			// Get scrollRect
			scrollRect = TeldeTix.Mobile.Calc.SizeRectInRect(backgroundImageRect, scrollPercentBackgroundX, scrollPercentBackgroundY, TeldeTix.Mobile.Calc.Align.CenterCenter, Vector2.zero, 0, true);
			
			
			// Get user text input area rect
			var tmpAddUserTextY = backgroundImageRect.y + left;
			// The label is measured, so the text field can start one margin after the label's real
			// width.
			Vector2 textSize = addUserTextStyle.CalcSize(new GUIContent((section == Section.NewUser) ? "type new user" : "type new user name"));
			
            addUserTextRect = new Rect(scrollRect.x, tmpAddUserTextY, textSize.x, lft);
			var tmpInputBoxX = addUserTextRect.x + addUserTextRect.width + left;
            // The field fills the rest of the row, up to the right edge of the scroll area.
            addUserTextInputRect = new Rect(tmpInputBoxX, tmpAddUserTextY, (scrollRect.x + scrollRect.width) - tmpInputBoxX, lft);
			
			// Set up ok and cancel buttons, which were created in Init(), though we haven't activated them yet because we're not in new section
            buttonwidth *= 0.8f;
			addUserOKButton.rect = new Rect(scrollRect.x + scrollRect.width - buttonwidth, backgroundImageRect.y + height - buttonheight - left, buttonwidth, buttonheight);
			addUserOKButton.Build();
			
			addUserCancelButton.rect = new Rect(tmpInputBoxX, backgroundImageRect.y + height - buttonheight - left, buttonwidth, buttonheight);
			addUserCancelButton.Build();
		}



		// Now that I have the final scrollRect, I can set up the buttons inside, with some knowledge of how
		// wide the scrollview is and how tall they are
		buttonheight = scrollRect.height / numUserNameButtonsPerPage;
        buttonheight -= userNameButtonSpacing;

        // The rows leave room for the vertical scrollbar, so it does not cover them.
        buttonwidth = scrollRect.width - TeldeTix.Mobile.WindowLayout.GetScrollbarWidth();
        buttonY = 0;
        if (users != null)
        {
            for (int i = 0; i < users.Length; i++)
            {
                users[i].rect = new Rect(0, buttonY, buttonwidth, buttonheight);
                users[i].Build();

                buttonY += buttonheight + userNameButtonSpacing;
            }
        }

        // scrollcontent rect is the size of all the users, leaving room for the scrollbar on the right
        scrollContentRect = new Rect(0, 0, buttonwidth, buttonY);
    }

	/// <summary>
	/// Runs for each GUI event. It first handles navigation and list refreshes, then the dialogs,
	/// and only then draws, so a state change takes effect before its controls are drawn.
	/// </summary>
	public override void PassOnGUIPage()
    {
        // The same exit check that PassUpdate makes, so the page leaves as soon as either path
        // sees the user's data loaded.
        if (userChoosed)
        {
            if (SVClient.instance != null && SVClient.instance.IsConnected())
	        {
				if (ActiveUser.instance.GetUserDataLoaded())
				{
					Debug.Log("received data. Go to next.");
                    TeldeTix.Mobile.SessionReview.Clear(); // Need to call this each time we get another user
					MainMenuNav.instance.Open(MainMenuNav.MMPage.MainMenu);
				}
	        }
	        else
	        {
				Nav.instance.OpenSection(Nav.Section.Coach);
	        }
        }

        // Has user list changed? Does user list need updating?
		if (section != Section.ImportUser && SVClient.instance != null && SVClient.instance.IsConnected() && SVClient.instance.GetUserListChanged())
		{
			if (section == Section.NewUser || section == Section.RemoveUser || section == Section.RenameUser)
			{
				if (retrievingUserListAlert != null)
				{
					retrievingUserListAlert.Close();
					retrievingUserListAlert = null;
				}
				OpenSection(Section.ChooseUser);
			}
			else
			{
				GetStoredServerUserList();
				guiNeedsLayout = true;
			}
		}
		
		
		
		// The dialog is drawn every pass. Its callback fires once for the first real button result
		// and is then dropped, so a later result cannot run it again.
		DialogWindow.ButtonType ret = statusDialog.GUIWindow();
		if (statusDialogAction != null && ret != DialogWindow.ButtonType.NoButtonPress)
		{
			statusDialogAction(ret);
			statusDialogAction = null;
		}
		if (suggestionReceived)
        {
			suggestionReceived = false;
		}
		
		
		// Two-step delete. Yes at step 1 replaces the dialog with a half-height, stronger warning.
		// Yes at step 2 sends SVRemoveUser and opens a wait box, which the list-change check above
		// closes. No at either step cancels and returns to ChooseUser.
		if (removingUser > 0)
		{
            ret = questionDlg.GUIWindow();
			if (ret == DialogWindow.ButtonType.Yes)
			{
				if (removingUser == 1)
				{
					removingUser = 2;
					questionDlg.Init(new Rect(mainContentRect.x, mainContentRect.y, mainContentRect.width, mainContentRect.height / 2), "Repeat confirmation", "ALL USER FILES WILL BE PERMANENTLY DELETED AND CANNOT BE RESTORED!  Are you sure you want to permanently delete user " + userToRemove + "?", true, DialogWindow.Type.YesNo);
					questionDlg.Build();
					questionDlg.ShowWindow(true);
				}
				else if (removingUser == 2)
				{
					removingUser = 0;

                    if (SVClient.instance != null && SVClient.instance.IsConnected())
					{
						SVClient.instance.SVRemoveUser(userToRemove);
						userToRemove = string.Empty;
						if (retrievingUserListAlert == null)
						{
							retrievingUserListAlert = GUIUtilities.Instance.MessageBox(string.Empty, "Retrieving a list of users, please wait...", DialogWindow.Type.NoButtons, GUIUtilities.DialogWindowModalityClass.Low, false);
						}
					}
					else
					{
						// Without a connection nothing can be deleted, so the name is dropped and
						// the page returns to the list.
						userToRemove = string.Empty;
						OpenSection(Section.ChooseUser);
					}
				}
			}
			else if (ret == DialogWindow.ButtonType.No)
			{
				removingUser = 0;
				userToRemove = string.Empty;
				OpenSection(Section.ChooseUser);
			}
		}
		
		
		// GUI update
        GUI.DrawTexture(backgroundImageRect, backgroundImage);

        // A click is handled right away, which can change the section while the rest of this pass
        // still draws under the old layout.
        for (int i = 0; i < (int)UserButtonEnum.Count; i++)
        {
            if (userButton[i].active && userButton[i].GUIButton())
            {
                UserButtonClicked((UserButtonEnum)i);
            }
        }

		// The list is hidden while the add or rename form is shown.
		if (users != null && section != Section.NewUser && section != Section.RenameUser)
		{
		    // Computed once per layout. The scroll rectangle is moved into screen space and its y
		    // is flipped to a bottom-left origin. For example, with Screen.height 1080, a top at
		    // 200 and a height of 540, yMax is 740, so y becomes 340.
		    if (! swipeGestureController.AreaRectToTrack.HasValue)
		    {
                var scrollRectScreen = scrollContentRect;
                scrollRectScreen.height = scrollRect.height;
                scrollRectScreen.position = GUIUtility.GUIToScreenPoint(scrollRect.position);
                scrollRectScreen.y = Screen.height - scrollRectScreen.yMax;
                swipeGestureController.AreaRectToTrack = scrollRectScreen;
            }

			if (Event.current.type == EventType.ScrollWheel)
			{
				scrollPosition.y += Event.current.delta.y;
			}

		    // While a swipe holds the finger, click and move events are copied and then
		    // neutralised: their type is set to Ignore and the pointer is moved to the screen
		    // corner. This stops a drag from pressing a name. The copy is restored after
		    // EndScrollView for the code that runs later.
		    Event savedCurrentEvent = null;
		    if (swipeGestureController.IsFingerCaptured)
		    {
                if (Event.current.type == EventType.MouseUp || Event.current.type == EventType.MouseDown || Event.current.type == EventType.MouseMove)
                {
                    savedCurrentEvent = new Event(Event.current);
                    Event.current.type = EventType.Ignore;
                    Event.current.mousePosition = new Vector2(Screen.width, Screen.height);
                }
		    }
		
			scrollPosition = GUI.BeginScrollView(scrollRect, scrollPosition, scrollContentRect);
			
			for (int i = 0; i < users.Length; i++)
			{
			    // While a drag is in progress, names are drawn as boxes that do not respond and
			    // look unhovered.
			    if (swipeGestureController.IsFingerCaptured)
			    {
                    users[i].GUIButtonAsBox(RollButton.BoxType.AsIfNotHovered);
                }
                else if (users[i].GUIButton())
				{
					UserNameClicked(users[i].text);
				}
			}
		
			GUI.EndScrollView();

		    if (savedCurrentEvent != null)
		    {
		        Event.current = savedCurrentEvent;
		    }
		}
		
		if (section == Section.NewUser || section == Section.RenameUser)
		{
			GUI.Label(addUserTextRect, (section == Section.NewUser) ? "type new user" : "type new user name", addUserTextStyle);
			if (addUserCancelButton.GUIButton()) OpenSection(Section.ChooseUser);
			// The typed text goes through UserNameClicked, which adds or renames depending on the
			// section, and the field is then emptied.
			if (addUserOKButton.GUIButton()) 
			{
				UserNameClicked(addUserTextInput);
				addUserTextInput = string.Empty;
			}
			// The control name lets FocusControl target the field. LayoutPage clears
			// inputHasFocus, so focus is requested once per layout and not every frame, which
			// leaves the user free to click elsewhere.
			GUI.SetNextControlName("input");
			// GUI layout caclulations happen before PassOnGUI, so this doesn't cause any GUI problems
			addUserTextInput = GUI.TextField(addUserTextInputRect, addUserTextInput, addUserTextInputStyle);

            if (!inputHasFocus)
            {
                inputHasFocus = true;
                GUI.FocusControl("input");
            }
		}
	}
    /// <summary>
    /// Rebuilds the list buttons from the exported-users names. Callers first check that the array
    /// is not null.
    /// </summary>
    private void PopulateExportedUsersList()
    {
        users = new RollButton[usersAvailableForImport.Length];
        for (int i = 0; i < users.Length; i++)
        {
            users[i] = new RollButton(RollButton.Type.UserName, usersAvailableForImport[i]);
        }
    }

	/// <summary>
	/// Runs once per frame. It updates the swipe controller and the button states, handles leaving
	/// the page after a user is chosen, manages the import and export alerts, fetches the
	/// exported-users list and shows the first-run welcome.
	/// </summary>
	public override void PassUpdate()
    {
        swipeGestureController.Update();

        // Recomputed every frame, so a change in connection or version shows up without a section
        // change.
        UpdateUserButtonsStates();
        if (userChoosed)
        {
            if (SVClient.instance != null && SVClient.instance.IsConnected())
	        {
				if (ActiveUser.instance.GetUserDataLoaded())
				{
                    TeldeTix.Mobile.SessionReview.Clear(); // Need to call this each time we get another user

					Debug.Log("opening main menu");
					MainMenuNav.instance.Open(MainMenuNav.MMPage.MainMenu);
				}
	        }
	        else
	        {
				// Without a connection the chosen user's data cannot load, so navigation goes
				// straight to the Coach section.
				Debug.Log("Not connected: open Coach");
				Nav.instance.OpenSection(Nav.Section.Coach);
	        }
            // Do nothing until connection is complete
        }
        else
        {
            if (section == Section.ExportUser)
            {
                // A user system message marks the export as finished. The wait box closes, and the
                // export list is cleared so that it is fetched again with the new entry.
                if (MainMenuNav.instance.IsDisplayingUserSystemMessage)
                {
                    if (this.exportInProgressAlert != null)
                    {
                        this.exportInProgressAlert.Close();
                        this.exportInProgressAlert = null;
                        this.usersAvailableForImport = null; // force the list of users to be reloaded from the server
                    }
                }

                if (this.userAlreadyExportedAlert != null)
                {
                    // Value stays NoButtonPress while the prompt is open. The handle is cleared on
                    // any answer, and only Yes repeats the export under the stored name.
                    var result = this.userAlreadyExportedAlert.Value;
                    if (result != DialogWindow.ButtonType.NoButtonPress)
                    {
                        this.userAlreadyExportedAlert = null;
                        if (result == DialogWindow.ButtonType.Yes)
                        {
                            ExportUser(userNameCausingConflict);
                        }
                    }
                }
            }
            else if (section == Section.ImportUser)
            {
                if (MainMenuNav.instance.IsDisplayingUserSystemMessage)
                {
                    // Unlike export, a finished import leaves the export list as it is, because
                    // importing does not change it.
                    if (this.importInProgressAlert != null)
                    {
                        this.importInProgressAlert.Close();
                        this.importInProgressAlert = null;
                    }
                }

                if (this.userAlreadyExistsAlert != null)
                {
                    var result = this.userAlreadyExistsAlert.Value;
                    if (result != DialogWindow.ButtonType.NoButtonPress)
                    {
                        this.userAlreadyExistsAlert = null;
                        if (result == DialogWindow.ButtonType.Yes)
                        {
                            ImportUser(userNameCausingConflict);
                        }
                    }
                }
            }

            // Fetching and its wait box only run while no user system message is shown. If a
            // message appears, the wait box is closed.
            if (! MainMenuNav.instance.IsDisplayingUserSystemMessage)
            {
                if (usersAvailableForImport == null && SVClient.instance != null && SVClient.instance.IsConnected())
                {
                    TeldeTix.RequestResult<string[]> result = (string[])null;
                    // When the result is complete, the names are stored, the wait box closes, and
                    // the list is rebuilt if the import section is open. While pending, at most
                    // one wait box is opened, because of the null check.
                    if (result.IsComplete)
                    {
                        usersAvailableForImport = (string[])result;
                        if (this.retrievingExportedUsersListAlert != null)
                        {
                            this.retrievingExportedUsersListAlert.Close();
                            this.retrievingExportedUsersListAlert = null;
                        }

                        if (section == Section.ImportUser && usersAvailableForImport != null)
                        {
                            PopulateExportedUsersList();
                            guiNeedsLayout = true;
                        }
                    }
                    else if (result.IsPending)
                    {
                        if (this.retrievingExportedUsersListAlert == null)
                        {
                            this.retrievingExportedUsersListAlert = GUIUtilities.Instance.MessageBox(string.Empty, "Retrieving exported users' names, please wait...", DialogWindow.Type.NoButtons, GUIUtilities.DialogWindowModalityClass.Low, false);
                        }
                    }
                }
            }
            else
            {
                if (this.retrievingExportedUsersListAlert != null)
                {
                    this.retrievingExportedUsersListAlert.Close();
                    this.retrievingExportedUsersListAlert = null;
                }
            }

				// The welcome dialog appears at most once per process, through the static flag,
				// and only once layout has given a non-empty content area and no other status
				// dialog is up. Choosing DontShowAgain stores 1 in the preference, which
				// suppresses it in later runs.
				if (! statusDialog.IsShown() && mainContentRect.width > 0 && mainContentRect.height > 0 && firstTimeOpenPioneer && SVClient.instance.IsPioneerVersion)
				{
					firstTimeOpenPioneer = false;
	
	                if (PlayerPrefs.GetInt("FirstTimeOpenAlivePioneer", 0) == 0)
	                {
                        string msg = "Welcome to Alive Pioneer. ";
                        msg += "If you have not yet read the Pioneer Version User Guide please go to Start Menu -> Programs -> Alive -> Alive Pioneer Version User Guide PDF.\n\n";
                        msg += "Alive Pioneer introduces many new measurements and important features. We highly recommend you fully read through the user guide to get the most out of Alive Pioneer.";
	                statusDialog.Init(mainContentRect, string.Empty, msg, true, DialogWindow.Type.ShowAgainButtons);
						statusDialog.Build();
						statusDialog.ShowWindow(true);
	                    this.statusDialogAction = dlgResult =>
	                    {
	                        if (dlgResult == DialogWindow.ButtonType.DontShowAgain)
	                            PlayerPrefs.SetInt("FirstTimeOpenAlivePioneer", 1);
	                    };
	                }
				}
        }

				// Re-initialised every frame while shown, so the dialog follows any change to
				// mainContentRect.
				if (statusDialog.IsShown())
				{
					// Only necessary to reinitialize if dialog has a scrollbar and the text might have now changed
					// But just in case I add scrollbars later or the text changes (which it does a lot in Review), play it safe
					statusDialog.ReInit(mainContentRect);
					statusDialog.Build();
				}
    }

    /// <summary>
    /// Switches the section, rebuilds the list that section needs, and updates the buttons in the
    /// same call, so that they match before the next draw.
    /// </summary>
    public void OpenSection(Section theSection)
    {
        section = theSection;

        // The list is hidden until the export names exist. If they arrive later, PassUpdate fills
        // the list.
        if (section == Section.ImportUser)
        {
            // If server greetings have already been received from server
            users = null;
            if (usersAvailableForImport != null)
            {
                PopulateExportedUsersList();
            }
        }
        else
        {
            // Every other section shows the cached server list. A pending reload from an import
            // also asks the server for a fresh copy, and that copy comes back through the
            // list-change check in PassOnGUIPage.
            GetStoredServerUserList();
            // Will start to update the second we are back on this screen below

            if (reloadUserListFromServer)
            {
                // ask the server for the latest user list
                if (SVClient.instance != null && SVClient.instance.IsConnected())
                {
                    SVClient.instance.SVGetUserList();
                }
                reloadUserListFromServer = false;
            }
        }

        guiNeedsLayout = true;
        // Called right away, so the side buttons change in this frame instead of waiting for the
        // next PassUpdate.
        UpdateUserButtonsStates();
    }
	
    void UserButtonClicked(UserButtonEnum button)
    {
        switch (button)
        {
		case UserButtonEnum.NewUser:
			// Only more than six existing users triggers the check. With seven users, a
			// non-clinical server gets the information dialog. With six, the form opens. Without a
			// connection and over the threshold, the click does nothing.
			if (users.Length > numUserNameButtonsPerPage) 
			{
				if (SVClient.instance != null && SVClient.instance.IsConnected())
				 {
					if (SVClient.instance.IsClinicalVersion) 
					{
						OpenSection(Section.NewUser);
					}
					else
					{
						DialogWindow.Type btns = DialogWindow.Type.OK;

						suggestionReceived = true;
                    statusDialog.Init(mainContentRect, "Clinical Version Required", "To create more than 7 users you need to purchase the Clinical Version of " + TeldeTix.Project.Config.Current.ProductName + ".\n\nThe Clinical Version of " + TeldeTix.Project.Config.Current.ProductName + " includes additional advanced graph training modes, extensive review graphs, including various heart rate and skin sweat graphs, both for single and multi-session review, as well as commonly used clinical features, such as the ability for new users to skip the coach and go directly to the main menu.\n\nYou can purchase the Clinical Version of " + TeldeTix.Project.Config.Current.ProductName + " from your retailer or at teldetix.com", true, btns);
						statusDialog.Build();
						statusDialog.ShowWindow(true);
					}
				 }
			}
			else
			{
				OpenSection(Section.NewUser);
			}
            break;
        case UserButtonEnum.RemoveUser:
            OpenSection(Section.RemoveUser);
            break;
		case UserButtonEnum.ImportUser:
			OpenSection(Section.ImportUser);
            break;
		case UserButtonEnum.ExportUser:
			OpenSection(Section.ExportUser);
            break;
        case UserButtonEnum.Quit:
            Application.Quit();
            break;
		case UserButtonEnum.RenameUser:
			// Renaming first asks which user to rename. The form opens only after a name is
			// picked.
			OpenSection(Section.ChooseUserToRename);
			break;
        case UserButtonEnum.Cancel:
            OpenSection(Section.ChooseUser);
            break;
        }
    }

    /// <summary>
    /// The meaning of a name depends on the section: choose, confirm a delete, add, export, import,
    /// pick a user for renaming, or apply a new name.
    /// </summary>
    void UserNameClicked(string name)
    {
        switch (section)
        {
        case Section.ChooseUser:
            Debug.Log("Set user: " + name);
            // Reset runs before SetName so that the new name is set on the reset user. Once
            // userChoosed is set, the update loop waits for the user's data and leaves the page.
            ActiveUser.instance.Reset();

            ActiveUser.instance.SetName(name);

            if (SVClient.instance != null && SVClient.instance.IsConnected())
            {
                SVClient.instance.SVSetUser(name);
            }

            userChoosed = true;
            break;
        case Section.RemoveUser:
            // Only the first confirmation is opened here. PassOnGUIPage moves removingUser through
            // the second step.
            userToRemove = name;
            questionDlg.Init(mainContentRect, "Are you sure?", "Are you sure you want to remove user " + userToRemove + "?", true, DialogWindow.Type.YesNo);
            questionDlg.Build();
            questionDlg.ShowWindow(true);
            removingUser = 1;
            break;
        case Section.NewUser:
            Debug.Log("Add user: " + name);

            if (SVClient.instance != null && SVClient.instance.IsConnected())
            {
				// The wait box opened here is closed when the server reports a changed user list,
				// which also returns the page to ChooseUser.
				SVClient.instance.SVAddUser(name, string.Empty);
				if (retrievingUserListAlert == null)
				{
					retrievingUserListAlert = GUIUtilities.Instance.MessageBox(string.Empty, "Retrieving a list of users, please wait...", DialogWindow.Type.NoButtons, GUIUtilities.DialogWindowModalityClass.Low, false);
				}
			}
			else
			{
				OpenSection(Section.ChooseUser);
			}
            break;
        case Section.ExportUser:
            // A conflict exists only if the name is already in the export list. If that list has
            // not arrived yet, the export starts directly.
            if (usersAvailableForImport != null && System.Array.IndexOf(usersAvailableForImport, name) >= 0)
            {
                userNameCausingConflict = name;
                userAlreadyExportedAlert = GUIUtilities.Instance.MessageBox(string.Empty, "You already have a user named " + name + " exported. Would you like to overwrite this user?", DialogWindow.Type.YesNo, GUIUtilities.DialogWindowModalityClass.Low, false);
            }
            else
            {
                ExportUser(name);
            }
            break;
        case Section.ImportUser:
            // Imports are checked against the local user names. A match waits for the overwrite
            // prompt, which PassUpdate resolves.
            if (! this.userList.Contains(name))
            {
                ImportUser(name);
            }
            else
            {
                userNameCausingConflict = name;
                userAlreadyExistsAlert = GUIUtilities.Instance.MessageBox(string.Empty, "You already have a user named " + name + ". Would you like to overwrite this user?", DialogWindow.Type.YesNo, GUIUtilities.DialogWindowModalityClass.Low, false);
            }
            break;
		case Section.RenameUser:
			Debug.Log("Rename user: " + name);
			// An unchanged name or no connection sends nothing to the server and returns straight
			// to the list.
			if (userToRename != name && SVClient.instance != null && SVClient.instance.IsConnected())
			{
				SVClient.instance.RenameUser(userToRename, name);
				if (retrievingUserListAlert == null)
				{
					retrievingUserListAlert = GUIUtilities.Instance.MessageBox(string.Empty, "Retrieving a list of users, please wait...", DialogWindow.Type.NoButtons, GUIUtilities.DialogWindowModalityClass.Low, false);
				}
			}
			else
			{
				// back to choose user screen
				OpenSection(Section.ChooseUser);
			}
			break;
		case Section.ChooseUserToRename:
			userToRename = name;
			// The field is filled with the current name, so the rename form starts from it.
			addUserTextInput = name;
			OpenSection(Section.RenameUser);
			break;
        }
    }

	/// <summary>
	/// Kept while the rename form is open, because the typed text replaces the old name only when
	/// OK is pressed.
	/// </summary>
	string userToRename; // the user that the rename text box was opened for. stored to pass to SVClient.RenameUser()
	

    /// <summary>
    /// Static, so the welcome check happens once per process across all instances of the page.
    /// </summary>
    static bool firstTimeOpenPioneer = true;
    /// <summary>
    /// A button is active if the section allows it. Listed buttons must then pass their flag
    /// checks. guiNeedsLayout is set only when some state actually changes, because active buttons
    /// decide the stack positions.
    /// </summary>
    void UpdateUserButtonsStates()
    {
        // Without a connection the page counts as non-clinical, which hides any button flagged
        // RequiresClinicalVersion.
        bool isClinicalVersion = false;

        if (SVClient.instance != null && SVClient.instance.IsConnected())
        {
            isClinicalVersion = SVClient.instance.IsClinicalVersion;
        }

        SectionData sectionData;
        UserButtonEnum[] allowedButtons = null;

        // A section with no entry allows every button. A zero-length allowed list is made null, so
        // it allows none.
        bool allowAll = ! sectionDataMap.TryGetValue(section, out sectionData);
        if (! allowAll)
        {
            allowedButtons = sectionData.AllowedButtons;
            if (allowedButtons.Length == 0)
            {
                allowedButtons = null;
            }
        }

        // turn on/off buttons based on flags
        for (int i = 0; i < this.userButton.Length; ++i)
        {
            var buttonIndex = (UserButtonEnum)i;

            bool shouldBeActive = allowAll;
            if (! shouldBeActive && allowedButtons != null)
            {
                foreach (var allowedButtonIndex in allowedButtons)
                {
                    if (allowedButtonIndex == buttonIndex)
                    {
                        shouldBeActive = true;
                        break;
                    }
                }
            }

            {
                var flags = UserButtonFlags.None;
                if (userButtonFlags.TryGetValue(buttonIndex, out flags))
                {
                    if (shouldBeActive)
                    {
                        // Tests a bit: OR-ing in a bit that is already set leaves flags unchanged.
                        // ImportUser has All, 0x03, and 0x03|0x01 equals 0x03, so it needs the
                        // clinical version. NewUser has 0x02, and 0x03 differs from 0x02, so it is
                        // unaffected.
                        if ((flags | UserButtonFlags.RequiresClinicalVersion) == flags)
                        {
                            shouldBeActive = isClinicalVersion;
                        }
                    }

                    if (shouldBeActive)
                    {
                        if ((flags | UserButtonFlags.NoReviewMode) == flags)
                        {
                            shouldBeActive = true; // Always enable these buttons!
                        }
                    }
                }
            }

            // Only a real change triggers a new layout, because this runs every frame.
            if (this.userButton[i].active != shouldBeActive)
        {
                this.guiNeedsLayout = true;
                this.userButton[i].active = shouldBeActive;
            }
        }
    }

    /// <summary>
    /// Without a connection this does nothing. Otherwise it marks the server list for reload on the
    /// next section change and shows a wait box, which PassUpdate closes.
    /// </summary>
    void ImportUser(string name)
    {
        if (SVClient.instance != null && SVClient.instance.IsConnected())
        {
            reloadUserListFromServer = true;
            importInProgressAlert = GUIUtilities.Instance.MessageBox(string.Empty, "Importing, please wait...", DialogWindow.Type.NoButtons, GUIUtilities.DialogWindowModalityClass.Low, false);
        }
    }

    void ExportUser(string name)
    {
        if (SVClient.instance != null && SVClient.instance.IsConnected())
        {
            // PassUpdate closes this wait box when a user system message appears while the export
            // section is open.
            exportInProgressAlert = GUIUtilities.Instance.MessageBox(string.Empty, "Exporting, please wait...", DialogWindow.Type.NoButtons, GUIUtilities.DialogWindowModalityClass.Low, false);
        }
    }

    /// <summary>
    /// The new state is passed on to both dialogs only when it actually changes, so setting the
    /// same value again has no effect on them.
    /// </summary>
    public override bool Enabled
    {
        get
        {
            return base.Enabled;
        }

        set
        {
            var oldEnabled = Enabled;
            base.Enabled = value;

            if (Enabled != oldEnabled)
            {
                statusDialog.IsStatusAlert = Enabled;
                questionDlg.IsStatusAlert = Enabled;
            }
        }
    }

    public override void CleanupPage()
    {
        base.CleanupPage();

        // Clears the left-bar caption after the base cleanup, so the caption this page cleared
        // does not carry over to the next page.
        MainMenuLayout.instance.SetLeftBarCaption(string.Empty);
    }

    /// <summary>
    /// Adds the drag distance, then clamps between the top of the content and its height minus the
    /// visible height. With 900 px of content in a 540 px view, a move to 400 is clamped to 360.
    /// </summary>
    private void OnFingerMoved(SwipeGestureController sender, float delta)
    {
        scrollPosition.y += delta;

        if (scrollPosition.y < this.scrollContentRect.y)
        {
            scrollPosition.y = this.scrollContentRect.y;
        }
        else if (scrollPosition.y > (this.scrollContentRect.yMax - this.scrollRect.height))
        {
            scrollPosition.y = (this.scrollContentRect.yMax - this.scrollRect.height);
        }
    }
}
