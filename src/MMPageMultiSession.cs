/*
 * Runs a main-menu page that shows a bar graph of past training-session statistics, with a history
 * dropdown for filtering by training category, a text summary of trends, and a navigation bar.
 * InitPage builds the dropdown entries, starts or resumes the shared SessionReview, and creates
 * the GameObject that hosts the bar graph. The page stays in Loading until IsReviewReady holds,
 * then switches to Main and asks for a layout. LayoutPage computes all rectangles from
 * mainContentRect, and PassOnGUIPage draws them and handles input each GUI pass. Choosing a new
 * filter restarts SessionReview and sets barGraphNeedsResetting, which PassUpdate applies once the
 * new review reports ready.
 */
using TeldeTix.Mobile;

public class MMPageMultiSession : MMPageBase {

	#region nested type definitions

	/// <summary>
	/// Groups the history button, its dropdown and the entries behind it; the item data each
	/// dropdown entry carries is that entry's index into itemData.
	/// </summary>
	private struct Section {
		public TeldeTix.Mobile.RollButton button;

		public TeldeTix.Mobile.DropdownList popUp;

		public SectionItem[] itemData;
	}

	/// <summary>
	/// One dropdown entry: its label, the dropdown item made for it, and the filter applied to
	/// SessionReview when it is chosen.
	/// </summary>
	private struct SectionItem {
		public string text;

		public TeldeTix.Mobile.DropdownList.Item self;

		public TeldeTix.TrainingCategoryFilter trainingCategoryFilter;
	}

	/// <summary>
	/// Orders entries only by their filters, using the wrapped filter comparer, so the labels play
	/// no part in the order.
	/// </summary>
	private struct SectionItemComparer : System.Collections.Generic.IComparer<SectionItem> {
		private System.Collections.Generic.IComparer<TeldeTix.TrainingCategoryFilter> comparer;

		public SectionItemComparer(System.Collections.Generic.IComparer<TeldeTix.TrainingCategoryFilter> comparer) {
			this.comparer = comparer;
		}


		public int Compare(SectionItem x, SectionItem y) {
			return this.comparer.Compare(x.trainingCategoryFilter, y.trainingCategoryFilter);
		}
	}

	#endregion


	#region constants

	/// <summary>
	/// Loading until SessionReview (and the feedback menu, if any) is ready, then Main for the rest
	/// of the page's life.
	/// </summary>
	public enum PageSection {
		Loading,
		Main
	}


	/// <summary>
	/// The background takes 96% of the content height; its width share is the backgroundPercentX
	/// field.
	/// </summary>
	private const float backgroundPercentY = 0.96f;

	// Percentage (in width) of the back button based on the width of the safe area
	private const float backButtonPercentX = 0.15f;

	// Individual button sections
	private const float upperButtonsPercentY = 0.1f;

	#endregion

	#region private members
	/// <summary>
	/// Starts in Loading; PassOnGUIPage moves it to Main, which is also what Ready reports.
	/// </summary>
	PageSection currentSection = PageSection.Loading;

	/// <summary>
	/// Outer background; reviewRect is inset inside it by LayoutPage.
	/// </summary>
	UnityEngine.Rect reviewBGRect = new UnityEngine.Rect(0f, 0f, 0f, 0f);
	UnityEngine.Texture reviewBGImage;
	float backgroundPercentX = 0.95f;
	UnityEngine.Texture historyBGImage;

	UnityEngine.Rect graphBGRect = new UnityEngine.Rect(0f, 0f, 0f, 0f);
	UnityEngine.Texture graphBGImage;

	string multiSessionTitle = "Progress Review";
	string sessionNameTitle = string.Empty;
	TeldeTix.Localization.String titleText;
	TeldeTix.Localization.String loadingText = (TeldeTix.Localization.String)string.Empty;
	TeldeTix.Localization.String textHRVAvg;
	SRBarGraph barGraph;
	/// <summary>
	/// Holds the camera and the SRBarGraph component; CleanupPage destroys it along with them.
	/// </summary>
	UnityEngine.GameObject go;

	UnityEngine.Rect titleRect = new UnityEngine.Rect(0f, 0f, 0f, 0f);
	UnityEngine.Rect reviewRect = new UnityEngine.Rect(0f, 0f, 0f, 0f);
	UnityEngine.Rect loadingRect = new UnityEngine.Rect(0f, 0f, 0f, 0f);
	UnityEngine.Rect avgTextRect = new UnityEngine.Rect(0f, 0f, 0f, 0f);
	UnityEngine.Rect tooltipRect = new UnityEngine.Rect(0f, 0f, 0f, 0f);
	MMReviewNavigationBar navBar = new MMReviewNavigationBar();

	// Back button width/height definitions
	private float backButtonRatio = 2.1f;

	TeldeTix.Mobile.RollButton userButton = new TeldeTix.Mobile.RollButton();

	Section historySection = new Section();

	TeldeTix.Mobile.RollButton reviewTestButton = new TeldeTix.Mobile.RollButton();

	UnityEngine.GUIStyle titleStyle = new UnityEngine.GUIStyle();

	UnityEngine.GUIStyle suggestionTextStyle = new UnityEngine.GUIStyle();

	UnityEngine.GUIStyle avgTextStyle = new UnityEngine.GUIStyle();
	UnityEngine.GUIStyle tooltipStyle = new UnityEngine.GUIStyle();

	TeldeTix.Mobile.DialogWindow welcomeWnd = new TeldeTix.Mobile.DialogWindow();
	bool showWelcomeWindow = true;
	SuggestionTextLines suggestionTextLines = new SuggestionTextLines();

	/// <summary>
	/// Set when the review filter changes; PassUpdate clears it after resetting the graph once the
	/// new review is ready.
	/// </summary>
	bool barGraphNeedsResetting;
	TeldeTix.Mobile.FeedbackMenu feedbackMenu;

	#endregion

	void CreateFeedbackMenu() {
	}

	/// <summary>
	/// Chooses what the graph and averages show: the percent-to-target average when there is no
	/// feedback menu, the raw simple HRV average when there is one.
	/// </summary>
	TeldeTix.SessionStatistics.StatisticType BarGraphStatisticType {
		get {
			return feedbackMenu == null ? TeldeTix.SessionStatistics.StatisticType.PercentToTargetAverage : TeldeTix.SessionStatistics.StatisticType.RawSimpleHRVAverage;
		}
	}

	/// <summary>
	/// Called each Main GUI pass; acts only on the pass where the feedback menu returns a
	/// selection, and then restarts the review with a filter copied from the current one.
	/// </summary>
	void DrawFeedbackMenu() {
		if (feedbackMenu == null) {
			return;
		}
		TeldeTix.FeedbackClass result = feedbackMenu.Render();
		if (result == null) {
			return;
		}
		TeldeTix.Mobile.SessionReview.Filter filter;
		// The shared AnyFeedbackClass sentinel means no particular class: statistics fall back to
		// "SimpleHRV" and the session feedback filter is cleared.
		if (object.ReferenceEquals(result, TeldeTix.Mobile.FeedbackMenu.AnyFeedbackClass)) {
			filter = new TeldeTix.Mobile.SessionReview.Filter(TeldeTix.Mobile.SessionReview.CurrentFilter);
			filter.StatisticFeedback = "SimpleHRV";
			filter.SessionFeedback = null;
		}
		else {
			filter = new TeldeTix.Mobile.SessionReview.Filter(TeldeTix.Mobile.SessionReview.CurrentFilter);
			filter.StatisticFeedback = result.Name;
			filter.SessionFeedback = result.Name;
		}
		// The old review is ended before the new filter starts; the graph reset is deferred to
		// PassUpdate, since the new review may not be ready yet.
		TeldeTix.Mobile.SessionReview.EndReview();
		TeldeTix.Mobile.SessionReview.BeginReview(filter);
		this.barGraphNeedsResetting = true;
		SetSessionType();
		this.guiNeedsLayout = true;
	}

	/// <summary>
	/// Must run before LayoutPage or PassOnGUIPage, since it creates the dropdown entries, the
	/// styles and the bar graph that they use.
	/// </summary>
	public override void InitPage(MainMenuNav.MMPage page) {
		reviewBGImage = (UnityEngine.Texture)ResourceLoader.Instance.Get("gui/MainMenu/UserBackground");
		graphBGImage = (UnityEngine.Texture)ResourceLoader.Instance.Get("gui/MainMenu/MMHistoryLighten");

		titleStyle.font = TeldeTix.Mobile.Calc.DefaultFontProvider.GetFont(TeldeTix.Screen.AdjustFontSize(26));
		titleStyle.normal.textColor = new UnityEngine.Color(1f, 1f, 1f, 1);
		titleStyle.clipping = UnityEngine.TextClipping.Overflow;
		titleStyle.alignment = UnityEngine.TextAnchor.UpperLeft;

		avgTextStyle.font = TeldeTix.Mobile.Calc.DefaultFontProvider.GetFont(TeldeTix.Screen.AdjustFontSize(16));
		avgTextStyle.normal.textColor = MMComponentFactory.Instance.BaseColor;
		avgTextStyle.clipping = UnityEngine.TextClipping.Overflow;
		avgTextStyle.alignment = UnityEngine.TextAnchor.MiddleLeft;

		historySection.button = new TeldeTix.Mobile.RollButton();

		// First pass only sizes the entry array. It starts at 1 for "All"; a category with one
		// non-separator item adds 1 (the category itself), and one with n > 1 adds 1 + n (category
		// plus each item). Example: categories with 1 and 3 items give 1 + 1 + 4 = 6 entries.
		// Categories that FindCategory does not return add nothing.
		TeldeTix.ITrainingCategoryManager manager = SVClient.instance;
		int count = 1;
		System.Collections.Generic.IEnumerable<string> interestingTrainingCategories = TeldeTix.Project.Config.Current.InterestingTrainingCategories;
		foreach (string trainingCategoryName in interestingTrainingCategories) {
			TeldeTix.ITrainingCategory trainingCategory = manager.FindCategory(trainingCategoryName);
			if (trainingCategory == null) {
				continue;
			}
			if (trainingCategory.ItemCount - trainingCategory.SeparatorItemCount == 1) {
				count += 1;
			}
			else if (trainingCategory.ItemCount - trainingCategory.SeparatorItemCount > 1) {
				count += 1 + trainingCategory.ItemCount - trainingCategory.SeparatorItemCount;
			}
		}

		historySection.popUp = new TeldeTix.Mobile.DropdownList();
		historySection.popUp.TipIsAtBottom = false;
		historySection.popUp.IsScrollable = true;
		historySection.popUp.Visible = false;

		historySection.itemData = new SectionItem[count];

		historySection.itemData[0].text = "All";
		historySection.itemData[0].trainingCategoryFilter = new TeldeTix.TrainingCategoryFilter();

		int loci = 1;

		// Second pass fills the array with the same rules as the sizing pass; the two must stay in
		// step, or loci runs past the array or leaves default entries at the end.
		foreach (string trainingCategoryName in interestingTrainingCategories) {
			TeldeTix.ITrainingCategory trainingCategory = manager.FindCategory(trainingCategoryName);
			if (trainingCategory == null) {
				continue;
			}
			if (trainingCategory.ItemCount - trainingCategory.SeparatorItemCount > 0) {
				historySection.itemData[loci].text = trainingCategory.UserFriendlyName;
				historySection.itemData[loci].trainingCategoryFilter = new TeldeTix.TrainingCategoryFilter(trainingCategory);
				++loci;
			}
			if (trainingCategory.ItemCount - trainingCategory.SeparatorItemCount < 2) {
				continue;
			}
			// Walks every item but skips those identical to SeparatorItem, so the number written
			// matches ItemCount - SeparatorItemCount only when every separator is that same
			// object.
			for (int index = 0; index < trainingCategory.ItemCount; ++index) {
				TeldeTix.ITrainingCategoryItem trainingSessionType = trainingCategory.GetItemAt(index);
				if (object.ReferenceEquals(trainingSessionType, trainingCategory.SeparatorItem)) {
					continue;
				}
				historySection.itemData[loci].text = trainingSessionType.UserFriendlyName;
				historySection.itemData[loci].trainingCategoryFilter = new TeldeTix.TrainingCategoryFilter(trainingSessionType);
				++loci;
			}
		}

		// Sorting happens before the entries are added to the dropdown, so the index stored with
		// each dropdown item is its post-sort position; "All" may move away from index 0.
		System.Array.Sort(historySection.itemData, new SectionItemComparer(new TeldeTix.TrainingCategoryFilterComparer()));

		for (int i = 0; i < historySection.itemData.Length; ++i) {
			historySection.itemData[i].self = historySection.popUp.Add(historySection.itemData[i].text, i);
		}

		// Sets the title suffix from the review's current category before the first layout.
		SetSessionType();

		suggestionTextStyle.font = TeldeTix.Mobile.Calc.DefaultFontProvider.GetFont(TeldeTix.Screen.AdjustFontSize(13));
		suggestionTextStyle.normal.textColor = new UnityEngine.Color(0.247f, 0.247f, 0.247f, 1);
		suggestionTextStyle.clipping = UnityEngine.TextClipping.Overflow;
		suggestionTextStyle.alignment = UnityEngine.TextAnchor.LowerLeft;
		suggestionTextStyle.wordWrap = true;

		tooltipStyle.font = TeldeTix.Mobile.Calc.DefaultFontProvider.GetFont(TeldeTix.Screen.AdjustFontSize(14));
		tooltipStyle.normal.textColor = new UnityEngine.Color(0.247f, 0.247f, 0.247f, 1);
		tooltipStyle.clipping = UnityEngine.TextClipping.Overflow;
		tooltipStyle.alignment = UnityEngine.TextAnchor.MiddleLeft;

		// The line is copied out, given its text and written back so the change is kept.
		SuggestionTextLine line = suggestionTextLines[0];
		line.Content = new UnityEngine.GUIContent("You're doing great!\n\nTo review an individual session double click on the bar above the session date");
		suggestionTextLines[0] = line;

		currentSection = PageSection.Loading;


		CreateFeedbackMenu();

		// With no active review, the old one is ended and either the last category review is
		// resumed (when the current filter is not empty) or a fresh review with "SimpleHRV"
		// statistics begins. An active review is kept, and only the feedback menu selection is
		// synced.
		if (!TeldeTix.Mobile.SessionReview.IsActive()) {
			TeldeTix.Mobile.SessionReview.EndReview();
			TeldeTix.Mobile.SessionReview.Filter filter = TeldeTix.Mobile.SessionReview.CurrentFilter;
			if (!filter.IsEmpty) {
				if (feedbackMenu != null) {
					feedbackMenu.SelectedFeedback = TeldeTix.Mobile.SessionReview.CurrentFilter.SessionFeedback;
				}
				TeldeTix.Mobile.SessionReview.BeginLastCategoryReview();
			}
			else {
				TeldeTix.Mobile.SessionReview.BeginReview(new TeldeTix.Mobile.SessionReview.Filter() { StatisticFeedback = "SimpleHRV" });
			}
		}
		else {
			TeldeTix.Mobile.SessionReview.Filter filter = TeldeTix.Mobile.SessionReview.CurrentFilter;
			if (!filter.IsEmpty && feedbackMenu != null) {
				feedbackMenu.SelectedFeedback = TeldeTix.Mobile.SessionReview.CurrentFilter.SessionFeedback;
			}
		}
		TeldeTix.Mobile.SessionReview.PreloadSummaries = true;

		// The camera gets clear flags Nothing so rendering through it does not clear what the page
		// has already drawn.
		go = new UnityEngine.GameObject("ECGGraph");
		go.AddComponent("Camera");
		UnityEngine.Camera cam = (UnityEngine.Camera)go.GetComponent("Camera");
		cam.clearFlags = UnityEngine.CameraClearFlags.Nothing;
		barGraph = (SRBarGraph)go.AddComponent("SRBarGraph");
		barGraph.init();
	}

	/// <summary>
	/// Main computes every rectangle from mainContentRect in order; later rectangles depend on
	/// earlier ones (title, then buttons, graph background, nav bar, graph, suggestions).
	/// </summary>
	public override void LayoutPage() {
		string WelcomeMessage = "Welcome to Progress Review!" + "\n\n" +
			"In the Progress Review you can view how your heart rate " + TeldeTix.Project.Config.Current.SmoothnessWording + " changes over time." + "\n\n" +
			"To review an individual session, press the session bar.";

		MainMenuLayout.instance.SetLeftBarLabel(WelcomeMessage);

		// Both sections lay out the loading message, so it is placed even in Main while the review
		// is not ready.
		switch (currentSection) {
			case PageSection.Main:
				// Uses the "SimpleHRVRaw" feedback class for the raw statistic, otherwise the
				// class named by the current filter.
				TeldeTix.FeedbackClass defaultFeedbackClass = SVClient.instance.FindFeedbackClass((BarGraphStatisticType == TeldeTix.SessionStatistics.StatisticType.RawSimpleHRVAverage ? "SimpleHRVRaw" : TeldeTix.Mobile.SessionReview.CurrentFilter.StatisticFeedback));
				if (!IsReviewReady) {
					LayoutLoadingMessage();
				}
				reviewBGRect = (TeldeTix.Mobile.Calc.SizeRectInRect(mainContentRect, backgroundPercentX, backgroundPercentY, TeldeTix.Mobile.Calc.Align.CenterCenter, new UnityEngine.Vector2(0, 0), 0, true));
				// offsetH is 2% of the background width, rounded; for a width of 1000 it is 20,
				// giving a review area inset 40 left, 24 top, 20 right and 20 bottom.
				int offsetH = UnityEngine.Mathf.RoundToInt(reviewBGRect.width - (reviewBGRect.width * 0.98f));
				reviewRect.x = reviewBGRect.x + (offsetH * 2);
				reviewRect.y = reviewBGRect.y + (offsetH * 1.2f);
				reviewRect.width = reviewBGRect.width - (offsetH * 3);
				reviewRect.height = reviewBGRect.height - (offsetH * 2.2f);

				titleText = (TeldeTix.Localization.String)multiSessionTitle;

				// SetSessionType leaves the name empty for "All", so then the title is just the
				// base title.
				if (sessionNameTitle != string.Empty)
					titleText = (TeldeTix.Localization.String)(titleText + ": " + sessionNameTitle);

				UnityEngine.Vector2 titleSize = titleStyle.CalcSize(new UnityEngine.GUIContent(titleText.LocalizedValue));
				titleRect.x = reviewRect.x;
				titleRect.y = reviewRect.y;
				titleRect.width = titleSize.x;
				titleRect.height = titleSize.y;

				float userButtonY = reviewRect.y + titleRect.height + (offsetH * 1f);

				// upperButtonsPercentY is used twice: here it trims 10% off the width, and below
				// it sets button height to 10% of the background height.
				float buttonWidth = reviewRect.width - (reviewRect.width * upperButtonsPercentY);

				userButton.Init(TeldeTix.Mobile.RollButton.Type.UserName, ActiveUser.instance.GetDisplayName());
				userButton.rect = new UnityEngine.Rect(reviewRect.x + (reviewRect.width * 0.055f), userButtonY, buttonWidth * 0.603f, upperButtonsPercentY * reviewBGRect.height);
				// With a feedback menu, the menu takes the user button's frame, the user button
				// shrinks by the menu width plus 2, and the menu sits 1 unit to its right.
				if (feedbackMenu != null) {
					feedbackMenu.Frame = userButton.rect;
					userButton.rect.width -= feedbackMenu.Bounds.width + 2f;
					feedbackMenu.Position = new UnityEngine.Vector2(userButton.rect.xMax + 1f, userButton.rect.y);
				}
				userButton.Build();

				historySection.button.Init(TeldeTix.Mobile.RollButton.Type.History, "history");
				// The history button starts where the user button ends; with a feedback menu it is
				// moved to 1 unit past the menu instead.
				historySection.button.rect = new UnityEngine.Rect(userButton.rect.x + userButton.rect.width, userButtonY, buttonWidth * 0.400f, upperButtonsPercentY * reviewBGRect.height);
				if (feedbackMenu != null) {
					historySection.button.rect.x = feedbackMenu.Position.x + feedbackMenu.Bounds.width + 1f;
				}
				historySection.button.Build();

				graphBGRect.x = reviewRect.x;
				graphBGRect.y = userButton.rect.y + userButton.rect.height;
				graphBGRect.width = buttonWidth + (reviewRect.width * 0.055f);
				graphBGRect.height = mainContentRect.height * 0.5f;

				// The dropdown's offset is rebuilt so its tip is centred horizontally on the
				// history button and ends 2 units above the button's bottom edge, measured from
				// mainBackgroundRect.
				historySection.popUp.Frame = mainBackgroundRect;
				historySection.popUp.Offset = new UnityEngine.Vector2(0, 0);
				UnityEngine.Rect tip = historySection.popUp.TipRect;
				UnityEngine.Vector2 theOffset = new UnityEngine.Vector2(
					historySection.button.rect.x - mainBackgroundRect.x + tip.x + (tip.width / 2f),
					historySection.button.rect.y - mainBackgroundRect.y + historySection.button.rect.height - tip.height - 2f
				);
				historySection.popUp.Offset = theOffset;

				// Back button
				float backButtonWidth = mainContentRect.width * backButtonPercentX;
				// Back button height is its width divided by backButtonRatio (2.1); for 1000 units
				// of content width that is 150 by about 71. The nav bar is pinned to the bottom of
				// reviewRect at the size it asks for.
				float backButtonHeight = backButtonWidth / backButtonRatio;
				UnityEngine.Vector2 s = navBar.GetSizeThatFits(new UnityEngine.Vector2(reviewRect.width, backButtonHeight));
				navBar.Frame = new UnityEngine.Rect(reviewRect.x, reviewRect.y + reviewRect.height - backButtonHeight, s.x, s.y);

				textHRVAvg = (TeldeTix.Localization.String)TeldeTix.Mobile.SessionReview.CurrentTrainingCategoryDisplayName;
				// The average is scaled to percent and rounded; an average of 0.734 shows as 73%.
				textHRVAvg = (TeldeTix.Localization.String)(textHRVAvg + string.Format(" - Avg. " + defaultFeedbackClass.ShortCharacteristicCapitalized + ": {0}%", UnityEngine.Mathf.RoundToInt(TeldeTix.Mobile.SessionReview.GetCurrentSummarySetAvgOf(BarGraphStatisticType) * 100f)));

				// The graph takes 94% by 68% of its background, top-centred and pushed down by 15%
				// of the background height.
				barGraph.mainRect = TeldeTix.Mobile.Calc.SizeRectInRect(graphBGRect, 0.94f, 0.68f, TeldeTix.Mobile.Calc.Align.TopCenter, new UnityEngine.Vector2(0, UnityEngine.Mathf.RoundToInt(graphBGRect.height * 0.15f)), 0, true);
				barGraph.SetDataType(BarGraphStatisticType);
				barGraph.layout();

				float tooltipWidth = mainContentRect.width * 0.18f;
				float tooltipHeight = tooltipWidth / 4.6f;

				// With no sessions in the current summary set, a single line names the category,
				// or just says none for "All"; otherwise the trend text comes from
				// GetTotalsSuggestion.
				if (TeldeTix.Mobile.SessionReview.GetCurrentSummarySetSize() == 0) { // no sessions
					suggestionTextLines.Clear();
					SuggestionTextLine line = suggestionTextLines[0];
					if (TeldeTix.Mobile.SessionReview.CurrentTrainingCategoryDisplayName == "All") {
						line.Content = new UnityEngine.GUIContent(TeldeTix.LocalizationProvider.GetLocalizedValue("No sessions recorded."));
					}
					else {
						line.Content = new UnityEngine.GUIContent(TeldeTix.LocalizationProvider.GetLocalizedValue(string.Format("No \"{0}\" sessions recorded.", TeldeTix.Mobile.SessionReview.CurrentTrainingCategoryDisplayName)));
					}
					suggestionTextLines[0] = line;
				}
				else {
					GetTotalsSuggestion();
				}


				// Lines are placed now so their rectangles exist before the first draw;
				// PassOnGUIPage places them again on every pass.
				LayoutSuggestions();

				tooltipRect.x = barGraph.GetGraphRect().x;
				// The tooltip pane sits directly above the graph area, 18% of the content width
				// wide and width/4.6 high.
				tooltipRect.y = barGraph.GetGraphRect().y - tooltipHeight;
				tooltipRect.width = tooltipWidth;
				tooltipRect.height = tooltipHeight;

				// Title average HRV
				UnityEngine.Vector2 textSize = avgTextStyle.CalcSize(new UnityEngine.GUIContent(textHRVAvg.LocalizedValue));
				// The average text fills the space from the graph's bottom edge down to the bottom
				// of the graph background.
				avgTextRect.x = barGraph.mainRect.x;
				avgTextRect.y = barGraph.mainRect.y + barGraph.mainRect.height;
				avgTextRect.width = barGraph.mainRect.width;
				avgTextRect.height = graphBGRect.height + graphBGRect.y - avgTextRect.y;

				reviewTestButton.rect = new UnityEngine.Rect((reviewBGRect.x), (reviewBGRect.y + reviewBGRect.height), reviewBGRect.width * 0.3f, backButtonHeight);
				reviewTestButton.Init(TeldeTix.Mobile.RollButton.Type.DefaultSmall, "review questionnaire");
				reviewTestButton.Build();

				break;

			case PageSection.Loading:
				LayoutLoadingMessage();
				break;
		}

	}
	
	/// <summary>
	/// Centres the loading text in mainContentRect at its natural size in the suggestion style.
	/// </summary>
	void LayoutLoadingMessage() {
		loadingText = (TeldeTix.Localization.String)"loading, please wait...";
		UnityEngine.Vector2 textSize = suggestionTextStyle.CalcSize(new UnityEngine.GUIContent(loadingText.LocalizedValue));
		loadingRect.width = textSize.x;
		loadingRect.height = textSize.y;
		loadingRect = TeldeTix.Mobile.Calc.AlignRectInRect(loadingRect, mainContentRect, TeldeTix.Mobile.Calc.Align.CenterCenter, new UnityEngine.Vector2(0, 0), true);
	}

	/// <summary>
	/// Picks one or two lines from three bands of the overall average (&gt;= 0.7, &lt; 0.3,
	/// otherwise in between) and the change from the first-sessions average to the last-sessions
	/// average. A change of at most 0.05 either way counts as steady, above that a rise is
	/// improved, and anything else is a drop. Example: overall 0.5, first 0.40, last 0.48 gives a
	/// change of 0.08, so the middle band's improved text shows "50%, which improved from 40%" and
	/// then "to 48%".
	/// </summary>
	void GetTotalsSuggestion() {
		TeldeTix.FeedbackClass defaultFeedbackClass = SVClient.instance.FindFeedbackClass((BarGraphStatisticType == TeldeTix.SessionStatistics.StatisticType.RawSimpleHRVAverage ? "SimpleHRVRaw" : TeldeTix.Mobile.SessionReview.CurrentFilter.StatisticFeedback));

		float avgAllHRV = TeldeTix.Mobile.SessionReview.GetCurrentSummarySetAvgOf(BarGraphStatisticType);
		float avgFirst15HRV = TeldeTix.Mobile.SessionReview.GetCurrentSummarySetAvgFirst15Of(BarGraphStatisticType);
		float avgLast33HRV = TeldeTix.Mobile.SessionReview.GetCurrentSummarySetAvgLast33Of(BarGraphStatisticType);
		string characteristicStr = defaultFeedbackClass.ShortCharacteristic;

		// Earlier lines are cleared first, so a one-line result leaves no stale second line.
		suggestionTextLines.Clear();
		SuggestionTextLine line = new SuggestionTextLine();

		if (avgAllHRV >= 0.7f) {
			if (UnityEngine.Mathf.Abs(avgLast33HRV - avgFirst15HRV) <= 0.05f) {
				// Percentages use the {0:0} format, so they are rounded to whole numbers;
				// localization is applied to the already formatted text.
				line.Content = new UnityEngine.GUIContent(TeldeTix.LocalizationProvider.GetLocalizedValue(string.Format("You're doing great!\nYour average " + characteristicStr + " has stayed around {0:0}%.",
						avgAllHRV * 100f)));
				suggestionTextLines[0] = line;
				return;
			}
			else if (avgLast33HRV - avgFirst15HRV > 0f) {
				line.Content = new UnityEngine.GUIContent(TeldeTix.LocalizationProvider.GetLocalizedValue(string.Format("You're doing great!\nYour average " + characteristicStr + " is {0:0}%, which improved from {1:0}%",
					avgAllHRV * 100f, avgFirst15HRV * 100f)));
				suggestionTextLines[0] = line;
				line.Content = new UnityEngine.GUIContent(TeldeTix.LocalizationProvider.GetLocalizedValue(string.Format("for the first few sessions to {0:0}% for the last few sessions.", avgLast33HRV * 100f)));
				suggestionTextLines[1] = line;
				return;
			}
			else {
				line.Content = new UnityEngine.GUIContent(TeldeTix.LocalizationProvider.GetLocalizedValue(string.Format("You're doing great!  Your average " + characteristicStr + " is {0:0}%, but dropped from {1:0}% for the first few sessions to {2:0}% for the last few sessions.",
					avgAllHRV * 100f, avgFirst15HRV * 100f, avgLast33HRV * 100f)));
				suggestionTextLines[0] = line;
				line.Content = new UnityEngine.GUIContent(TeldeTix.LocalizationProvider.GetLocalizedValue("If you are trying harder games this may be why your " + characteristicStr + " declined."));
				suggestionTextLines[1] = line;
				return;
			}
		}
		else if (avgAllHRV < 0.3f) {
			if (UnityEngine.Mathf.Abs(avgLast33HRV - avgFirst15HRV) <= 0.05f) {
				line.Content = new UnityEngine.GUIContent(TeldeTix.LocalizationProvider.GetLocalizedValue(string.Format("Your average " + characteristicStr + " has stayed around {0:0}%.", avgAllHRV * 100f)));
				suggestionTextLines[0] = line;
				line.Content = new UnityEngine.GUIContent(TeldeTix.LocalizationProvider.GetLocalizedValue("Don't give up, do shorter training sessions, remembering not to try too hard.  You will naturally learn how to make this change over time."));
				suggestionTextLines[1] = line;
				return;
			}
			else if (avgLast33HRV - avgFirst15HRV > 0f) {
				line.Content = new UnityEngine.GUIContent(TeldeTix.LocalizationProvider.GetLocalizedValue(string.Format("Your average " + characteristicStr + " is {0:0}%, but improved from {1:0}% for the first few sessions to {2:0}% for the last few sessions.\nYou're on the right track.  Keep training!",
					avgAllHRV * 100f, avgFirst15HRV * 100f, avgLast33HRV * 100f)));
				suggestionTextLines[0] = line;
				return;
			}
			else {
				line.Content = new UnityEngine.GUIContent(TeldeTix.LocalizationProvider.GetLocalizedValue(string.Format("Your average " + characteristicStr + " is {0:0}%, but dropped from {1:0}% for the first few sessions to {2:0}% for the last few sessions.",
					avgAllHRV * 100f, avgFirst15HRV * 100f, avgLast33HRV * 100f)));
				suggestionTextLines[0] = line;
				line.Content = new UnityEngine.GUIContent(TeldeTix.LocalizationProvider.GetLocalizedValue("Don't give up, do shorter training sessions,\nremembering not to try too hard.\nYou will naturally learn how to make this change over time."));
				suggestionTextLines[1] = line;
				return;
			}
		}
		else {
			if (UnityEngine.Mathf.Abs(avgLast33HRV - avgFirst15HRV) <= 0.05f) {
				line.Content = new UnityEngine.GUIContent(TeldeTix.LocalizationProvider.GetLocalizedValue(string.Format("You're doing good!\nYour average " + characteristicStr + " has stayed around {0:0}%.", avgAllHRV * 100f)));
				suggestionTextLines[0] = line;
				return;
			}
			else if (avgLast33HRV - avgFirst15HRV > 0f) {
				line.Content = new UnityEngine.GUIContent(TeldeTix.LocalizationProvider.GetLocalizedValue(string.Format("You're doing good!\nYour average " + characteristicStr + " is {0:0}%, which improved from {1:0}%",
					avgAllHRV * 100f, avgFirst15HRV * 100f)));
				suggestionTextLines[0] = line;
				line.Content = new UnityEngine.GUIContent(TeldeTix.LocalizationProvider.GetLocalizedValue(string.Format("for the first few sessions to {0:0}% for the last few sessions.", avgLast33HRV * 100f)));
				suggestionTextLines[1] = line;
				return;
			}
			else {
				line.Content = new UnityEngine.GUIContent(TeldeTix.LocalizationProvider.GetLocalizedValue(string.Format("You're doing good!\nYour average " + characteristicStr + " is {0:0}%, but dropped from {1:0}% for the first few sessions to {2:0}% for the last few sessions.", avgAllHRV * 100f, avgFirst15HRV * 100f, avgLast33HRV * 100f)));
				suggestionTextLines[0] = line;
				line.Content = new UnityEngine.GUIContent(TeldeTix.LocalizationProvider.GetLocalizedValue("If you are trying harder games this may be why your " + characteristicStr + " declined.\nAlso, you may be trying too hard or need a break."));
				suggestionTextLines[1] = line;
				return;
			}
		}
	}

	/// <summary>
	/// Main draws in a fixed order that decides which control sees each event first: backgrounds,
	/// title, buttons, average text, the nav bar (input off), suggestions, the bar graph, the
	/// dropdown, the feedback menu, then the nav bar again with input on.
	/// </summary>
	public override void PassOnGUIPage() {
		switch (currentSection) {

			case PageSection.Main:
				// Any button press on the welcome window ends it; "don't show again" also stores a
				// user flag.
				TeldeTix.Mobile.DialogWindow.ButtonType userChoice = welcomeWnd.GUIWindow();

				if (userChoice != TeldeTix.Mobile.DialogWindow.ButtonType.None) {
					showWelcomeWindow = false;
					if (userChoice == TeldeTix.Mobile.DialogWindow.ButtonType.DontShowAgain) {
						UnityEngine.Debug.Log("Don't Show Progress Review Message Again");
						ActiveUser.instance.SetUserFlag("FirstProgressReview", 1);
					}
				}

				bool isModal = false;
				// While the review is still loading, the loading text is drawn and the GUI is
				// disabled for the rest of the pass; isModal records that this pass did it, so it
				// only re-enables what it disabled.
				if (!IsReviewReady) {
					UnityEngine.GUI.Label(loadingRect, loadingText.LocalizedValue, suggestionTextStyle);

					if (UnityEngine.GUI.enabled) {
						UnityEngine.GUI.enabled = false;
						isModal = true;
					}
				}

				UnityEngine.GUI.DrawTexture(reviewBGRect, reviewBGImage);
				UnityEngine.GUI.DrawTexture(graphBGRect, graphBGImage);


				// Title Message
				UnityEngine.GUI.Label(titleRect, titleText.LocalizedValue, titleStyle);

				// On touch devices, pressing the user button closes both dropdowns.
				if (userButton.GUIButton()) {
					if (TeldeTix.Screen.Input.TouchSupported) {
						historySection.popUp.Visible = false;
						if (feedbackMenu != null) {
							feedbackMenu.DropdownListVisible = false;
						}
					}
				}

				// The history button is a live button only while its dropdown is closed; while
				// open it is drawn as a box, looking hovered on touch devices.
				if (!historySection.popUp.Visible) {
					if (historySection.button.GUIButton()) {
						if (TeldeTix.Screen.Input.TouchSupported) {
							historySection.popUp.Visible = true;
							if (feedbackMenu != null) {
								feedbackMenu.DropdownListVisible = false;
							}
						}
					}
				}
				else {
					historySection.button.GUIButtonAsBox(TeldeTix.Screen.Input.TouchSupported ? TeldeTix.Mobile.RollButton.BoxType.AsIfHovered : TeldeTix.Mobile.RollButton.BoxType.Normal);
				}

				UnityEngine.GUI.Label(avgTextRect, textHRVAvg.LocalizedValue, avgTextStyle);

				// Drawn here without input so it appears beneath later controls; it is drawn again
				// with input near the end.
				navBar.AcceptsUserInput = false;
				navBar.OnGUI();

				// Lines are re-laid out each pass because the nav bar bounds they avoid may have
				// changed.
				LayoutSuggestions();
				UnityEngine.TextAnchor prevTextAnchorSuggestionTextStyle = suggestionTextStyle.alignment;

				suggestionTextStyle.alignment = UnityEngine.TextAnchor.UpperLeft;
				for (int i = 0; i < suggestionTextLines.Count; ++i) {
					SuggestionTextLine line = suggestionTextLines[i];
					if (line.IsVisible) {
						UnityEngine.GUI.Label(line.Rect, line.Content, suggestionTextStyle);
					}
				}
				suggestionTextStyle.alignment = prevTextAnchorSuggestionTextStyle;

				// Mouse mode opens the dropdown on hover and keeps it open only while it is
				// hovered; touch mode opens it from the button and closes it on an unrelated
				// event.
				if (!TeldeTix.Screen.Input.TouchSupported) {

					bool overButton = historySection.button.Over();
					UnityEngine.EventType eventType = UnityEngine.Event.current.type;

					// in PC mode, the bar graph is the only control that gets called before the dropdown list "control"
					// because this causes a new event to start on the drop down list, need to keep the current event in tact
					// by resetting it after the bar graph was rendered.
					if (overButton) {
						// Hovering the history button opens the dropdown.
						barGraph.Render(true); // send in HoveringOverChart = true in order to not lose tool tip event
						historySection.popUp.Visible = true;
					}
					else if (IsUserSelectingFromMenu) {
						barGraph.Render(true); // send in HoveringOverChart = true in order to not lose tool tip event
					}
					else {
						barGraph.Render();
					}
					// done with barGraph update; if there was an event before bar graph update, and it was changed, then change it back
					if (IsUserSelectingFromMenu && UnityEngine.Event.current.type == UnityEngine.EventType.Used) {
						UnityEngine.Event.current.type = eventType;
					}

					TeldeTix.Mobile.GUIElement.State popUpState = historySection.popUp.OnGUI();

					// A chosen entry closes the dropdown and applies its filter; the item data is
					// the index into itemData.
					if (historySection.popUp.Visible && historySection.popUp.LastSelectedItemData != null) {
						historySection.popUp.Visible = false;
						SectionButtonClicked((int)historySection.popUp.LastSelectedItemData);
					}
					else if (!overButton) {
						// Off the button, the dropdown stays visible only while its own state is
						// Hover, so moving the mouse away closes it.
						historySection.popUp.Visible = popUpState == TeldeTix.Mobile.GUIElement.State.Hover;
					}
				}
				else {
					UnityEngine.EventType eventType = UnityEngine.Event.current.type;
					// The graph ignores touches while a modal GUI element is up.
					barGraph.IgnoreTouch = TeldeTix.Mobile.GUIUtilities.Instance.IsModal;
					if (IsUserSelectingFromMenu) {
						barGraph.Render(true); // send in HoveringOverChart = true in order to not lose tool tip event
					}
					else {
						barGraph.Render();
					}
					// done with barGraph update; if there was an event before bar graph update, and it was changed, then change it back
					if (IsUserSelectingFromMenu && UnityEngine.Event.current.type == UnityEngine.EventType.Used) {
						UnityEngine.Event.current.type = eventType;
					}

					if (historySection.popUp.Visible) {
						TeldeTix.Mobile.GUIElement.State popUpState = historySection.popUp.OnGUI();

						if (historySection.popUp.LastSelectedItemData != null) {
							historySection.popUp.Visible = false;
							SectionButtonClicked((int)historySection.popUp.LastSelectedItemData);
						}
						else if (TeldeTix.Mobile.GUIElement.RespondsToEvent(UnityEngine.Event.current) && popUpState != TeldeTix.Mobile.GUIElement.State.Hover) {
							// An event the GUI responds to that does not land on the dropdown
							// closes it.
							historySection.popUp.Visible = false;
						}
					}
				}

				DrawFeedbackMenu();

				if (!IsUserSelectingFromMenu) {
					// Takes input only when no dropdown is open, so a click meant for a menu entry
					// cannot also press a nav button.
					navBar.AcceptsUserInput = true;
					// Controls in front of this section will now receive events
					navBar.OnGUI();
					if (navBar.LastClickedButton == MMReviewNavigationBar.ButtonEnum.ClinicalView) {
						MainMenuNav.instance.Open(MainMenuNav.MMPage.DetailedMultiSession);
					}
					else if (navBar.LastClickedButton == MMReviewNavigationBar.ButtonEnum.Back) {
						MainMenuNav.instance.Open(MainMenuNav.MMPage.MainMenu);
					}
				}

				// Tip pane for the graph stats: overall, fastest etc
				UnityEngine.GUI.Label(tooltipRect, UnityEngine.GUI.tooltip, tooltipStyle);

				// Re-enables the GUI only if this pass disabled it.
				if (isModal) {
					UnityEngine.GUI.enabled = true;
				}
				break;

			case PageSection.Loading:
				// Checked each pass; once ready, the page moves to Main, asks for a fresh layout
				// and resets the graph for the loaded review.
				UnityEngine.GUI.Label(loadingRect, loadingText.LocalizedValue, suggestionTextStyle);

				if (IsReviewReady) {
					currentSection = PageSection.Main;
					guiNeedsLayout = true;

					barGraph.ResetReview();
				}
				break;
		}
	}

	/// <summary>
	/// Applies a pending graph reset only in Main with the review ready; until then the flag stays
	/// set and is checked again next update.
	/// </summary>
	public override void PassUpdate() {
		if (currentSection == PageSection.Main
			&& IsReviewReady
			&& barGraphNeedsResetting
		) {
			guiNeedsLayout = true;
			barGraph.ResetReview();
			barGraphNeedsResetting = false;
		}
	}

	public override void CleanupPage() {
		UnityEngine.Object.Destroy(go);
	}

	/// <summary>
	/// Out-of-range indices are logged and ignored, though a layout is still requested. A valid
	/// index keeps the current filter and replaces only its training category part before
	/// restarting the review.
	/// </summary>
	void SectionButtonClicked(int btn) {
		TeldeTix.MonoLog.Info("Button clicked: " + btn + "; MaxButton: " + historySection.itemData.Length + ";");
		if (btn >= 0 && btn < historySection.itemData.Length) {
			TeldeTix.Mobile.SessionReview.EndReview();
			TeldeTix.Mobile.SessionReview.Filter filter = new TeldeTix.Mobile.SessionReview.Filter(TeldeTix.Mobile.SessionReview.CurrentFilter);
			filter.TrainingCategoryFilter = historySection.itemData[btn].trainingCategoryFilter;
			TeldeTix.Mobile.SessionReview.BeginReview(filter);
			barGraphNeedsResetting = true;
			SetSessionType();

		}
		guiNeedsLayout = true;
	}

	/// <summary>
	/// The title suffix is the review's category name, with "All" mapped to empty.
	/// </summary>
	void SetSessionType() {
		sessionNameTitle = TeldeTix.Mobile.SessionReview.CurrentTrainingCategoryDisplayName;
		if (sessionNameTitle == "All") {
			sessionNameTitle = string.Empty;
		}
	}

	/// <summary>
	/// Updates the welcome window's status-alert flag only when the enabled value actually changes.
	/// </summary>
	public override bool Enabled {
		set {
			bool oldValue = this.Enabled;

			base.Enabled = value;
			if (this.Enabled != oldValue) {
				welcomeWnd.IsStatusAlert = this.Enabled;
			}
		}
		get {
			return base.Enabled;
		}
	}

	/// <summary>
	/// Needs both the feedback menu (when there is one) and SessionReview to be ready.
	/// </summary>
	bool IsReviewReady {
		get {
			return (feedbackMenu == null || feedbackMenu.IsReady) && TeldeTix.Mobile.SessionReview.IsReadyForUse();
		}
	}

	/// <summary>
	/// True while either dropdown is open; it decides how the graph renders and whether the nav bar
	/// takes input.
	/// </summary>
	bool IsUserSelectingFromMenu {
		get {
			return historySection.popUp.Visible || (feedbackMenu != null && feedbackMenu.DropdownListVisible);
		}
	}

	public override bool Ready {
		get {
			return currentSection == PageSection.Main;
		}
	}

	/// <summary>
	/// Stacks the suggestion lines from 6 scaled pixels below the graph background, each at the
	/// full review width and as tall as its wrapped text. A line overlapping the nav bar is
	/// narrowed so its right edge ends at the nav bar's left edge and its height is measured again;
	/// example: a line ending at x 900 beside a nav bar starting at 750 loses 150 units of width.
	/// The style's alignment is restored afterwards.
	/// </summary>
	void LayoutSuggestions() {
		UnityEngine.TextAnchor prevTextAnchorSuggestionTextStyle = this.suggestionTextStyle.alignment;
		this.suggestionTextStyle.alignment = UnityEngine.TextAnchor.UpperLeft;

		UnityEngine.Rect frame = this.reviewRect;
		frame.y = this.graphBGRect.yMax + TeldeTix.Screen.ScalePixelsY(6f);
		frame.height = this.reviewRect.yMax - frame.y;

		UnityEngine.Rect navBarFrame;
		{
			// Nav bar Bounds are relative to its Frame, so they are shifted by the frame origin
			// into page coordinates.
			navBarFrame = new UnityEngine.Rect(this.navBar.Frame.x + this.navBar.Bounds.x, this.navBar.Frame.y + this.navBar.Bounds.y, this.navBar.Bounds.width, this.navBar.Bounds.height);
		}

		for (int i = 0; i < this.suggestionTextLines.Count; ++i) {
			SuggestionTextLine line = this.suggestionTextLines[i];

			line.Rect = frame;
			line.Rect.height = this.suggestionTextStyle.CalcHeight(line.Content, line.Rect.width);

			if (line.Rect.Overlaps(navBarFrame)) {
				line.Rect.width -= line.Rect.xMax - navBarFrame.xMin;
				line.Rect.height = this.suggestionTextStyle.CalcHeight(line.Content, line.Rect.width);
			}

			frame.y += line.Rect.height;
			frame.height -= line.Rect.height;

			this.suggestionTextLines[i] = line;
		}

		this.suggestionTextStyle.alignment = prevTextAnchorSuggestionTextStyle;
	}
}
