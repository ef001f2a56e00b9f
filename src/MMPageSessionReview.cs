/*
 * Shows the review page for one training session. While loading, it asks the server for the
 * summary's session file; once loaded, it draws a session graph, an average-value caption,
 * coaching text and a history dropdown that restarts the review with another training-category
 * filter. InitPage builds the text styles, the sorted category dropdown and a GameObject that
 * carries a non-clearing Camera and a PlotGraph. PassUpdate moves currentPage from Loading to Main
 * once the client reports the session as parsed, LayoutPage computes every rectangle for the
 * current page, and PassOnGUIPage draws them and handles the dropdown and the bottom navigation
 * bar. GetTotalsSuggestion fills suggestionTextLines, which LayoutSuggestions then positions and
 * PassOnGUIPage draws.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TeldeTix;
using TeldeTix.Mobile;
using Screen = TeldeTix.Screen;
using GUIElement = TeldeTix.Mobile.GUIElement;
using SessionStatistics = TeldeTix.SessionStatistics;


public class MMPageSessionReview : MMPageBase
{
	private const float backgroundPercentY = 0.96f; // 96% of screen height
	private float backgroundPercentX = 0.95f; // 95% of screen width

	// bar at bottom that contains back button
	private const float backButtonPercentX = 0.15f;	// 15% of screen width
	/// <summary>
	/// Also used in LayoutPage as a width fraction: the two top buttons share reviewRect's width
	/// minus 10%.
	/// </summary>
	private const float upperButtonsPercentY = 0.1f;	// 10% of background height

	private Texture reviewBGImage;
	private Texture graphBGImage;

	private Rect reviewBGRect = new Rect(0, 0, 0, 0);
	private Rect graphBGRect = new Rect(0, 0, 0, 0);

	private string multiSessionTitle = "Session Review";
	private string sessionNameTitle = String.Empty;

	private TeldeTix.Localization.String titleText;
	private TeldeTix.Localization.String textAvgSmothness;

	private Rect titleRect = new Rect(0, 0, 0, 0);
	private Rect reviewRect = new Rect(0, 0, 0, 0);
	private Rect avgTextRect = new Rect(0, 0, 0, 0);

	private MMReviewNavigationBar navBar = new MMReviewNavigationBar();
	/// <summary>
	/// Width-to-height ratio of the navigation bar; a 150-pixel-wide bar comes out about 71 pixels
	/// high.
	/// </summary>
	private float backButtonRatio = 2.1f;

	/// <summary>
	/// Starts as Page.Loading, the enum's zero value, so the page shows the loading text until
	/// PassUpdate switches it.
	/// </summary>
	private Page currentPage;
	private RollButton userButton = new RollButton();

	private Section historySection = new Section();
		
	private TeldeTix.Localization.String loadingText;
	private Rect loadingRect = new Rect(0, 0, 0, 0);

	private GUIStyle titleStyle = new GUIStyle();
	private GUIStyle suggestionTextStyle = new GUIStyle();
	private GUIStyle avgTextStyle = new GUIStyle();

	private SuggestionTextLines suggestionTextLines;

	/// <summary>
	/// Limits the server request in PassUpdate to one send; nothing in this class sets it back to
	/// true.
	/// </summary>
	private bool requestSessionFromServer = true;

	/// <summary>
	/// Handed to the graph in InitPage as its CommentsToIgnore list.
	/// </summary>
	private static readonly string[] commentsToIgnore =
	{
		"Error measuring heart rate (movement error)"
	};

	public MMPageSessionReview() {}

	/// <summary>
	/// Loads the textures, builds the styles and the history dropdown, and creates the graph
	/// object; PassUpdate and LayoutPage rely on plotGraph, session and the dropdown items existing
	/// after this.
	/// </summary>
	public override void InitPage(MainMenuNav.MMPage page)
	{
		reviewBGImage = ResourceLoader.Instance.Get("gui/MainMenu/UserBackground") as Texture;
		graphBGImage = ResourceLoader.Instance.Get("gui/MainMenu/MMHistoryLighten") as Texture;

		titleStyle.font = Calc.DefaultFontProvider.GetFont(Screen.AdjustFontSize(26));
		titleStyle.normal.textColor = new Color(1, 1, 1, 1);
		titleStyle.clipping = TextClipping.Overflow;
		titleStyle.alignment = TextAnchor.UpperLeft;				

		avgTextStyle.font = Calc.DefaultFontProvider.GetFont(Screen.AdjustFontSize(16));
		avgTextStyle.normal.textColor = MMComponentFactory.Instance.BaseColor;
		avgTextStyle.clipping = TextClipping.Overflow;
		avgTextStyle.alignment = TextAnchor.MiddleLeft;

		historySection.button = new RollButton();
		{
			ITrainingCategoryManager source = SVClient.instance;
			// Counting pass for the dropdown size; it starts at 1 for the All entry and must match
			// the filling pass below exactly.
			int size = 1;
			// include All, the first category is the All category, the default
			IEnumerable<string> items = TeldeTix.Project.Config.Current.InterestingTrainingCategories;
			foreach (string uiCategoryName in items)
			{
				ITrainingCategory category = source.FindCategory(uiCategoryName);
				if (category != null)
				{
					// A category's real item count excludes separators. One real item adds only
					// the category entry; for example, 3 items with 1 separator gives 2 real items
					// and adds 3 entries (category plus both items). Zero adds nothing.
					if ((category.ItemCount - category.SeparatorItemCount) == 1)
					{
						size++;
					}
					else if ((category.ItemCount - category.SeparatorItemCount) > 1)
					{
						size += 1 + (category.ItemCount - category.SeparatorItemCount);
					}
				}
			}
			historySection.popUp = new DropdownList();
			historySection.popUp.TipIsAtBottom = false;
			historySection.popUp.IsScrollable = true;
			historySection.popUp.Visible = false;
			// SectionItem is a struct and this is an array, so itemData[i].text and the other
			// fields below are set directly on the stored elements.
			historySection.itemData = new SectionItem[size];
			historySection.itemData[0].text = "All";
			// The All entry gets a filter built with no category.
			historySection.itemData[0].trainingCategoryFilter = new TrainingCategoryFilter();
			{
				int i;
				ITrainingCategory category;
				int j;
				ITrainingCategoryItem item;

				// Filling pass that mirrors the counting rule: the category entry when it has any
				// real items, then each real item when it has two or more, so i ends equal to
				// size.
				i = 1;
				foreach (string uiCategoryName in items)
				{
					category = source.FindCategory(uiCategoryName);
					if (category != null)
					{
						if ((category.ItemCount - category.SeparatorItemCount) > 0)
						{
							historySection.itemData[i].text = category.UserFriendlyName;
							historySection.itemData[i].trainingCategoryFilter = new TrainingCategoryFilter(category);
							i++;
						}
						if ((category.ItemCount - category.SeparatorItemCount) >= 2)
						{
							// Walks all ItemCount slots and skips the separator by reference
							// identity, so only real items become entries.
							for (j = 0; j < category.ItemCount; j++)
							{
								item = category.GetItemAt(j);
								if (object.ReferenceEquals(item, category.SeparatorItem))
								{
									continue;
								}
								historySection.itemData[i].text = item.UserFriendlyName;
								historySection.itemData[i].trainingCategoryFilter = new TrainingCategoryFilter(item);
								i++;
							}
						}
					}
				}
				// Sorting by filter moves entries, including All, to the comparer's order; indices
				// used by the popup refer to this sorted array.
				Array.Sort(historySection.itemData, new SectionItemComparer(default(TrainingCategoryFilterComparer)));
				{
					for (j = 0; j < historySection.itemData.Length; j++)
					{
						// Each popup item carries its sorted index as data, which PassOnGUIPage
						// reads back from LastSelectedItemData and passes to SectionButtonClicked.
						historySection.itemData[j].self = historySection.popUp.Add(
							historySection.itemData[j].text, j);
					}
					suggestionTextStyle.font = Calc.DefaultFontProvider.GetFont(Screen.AdjustFontSize(13));
					suggestionTextStyle.normal.textColor = new Color(0.247f, 0.247f, 0.247f, 1);
					suggestionTextStyle.clipping = TextClipping.Overflow;
					suggestionTextStyle.alignment = TextAnchor.LowerLeft;							
					suggestionTextStyle.wordWrap = true;
					{
						// Gives the first suggestion line an initial text; the line is changed and
						// stored back through the indexer so the change reaches the collection.
						SuggestionTextLine suggestionTextLine = suggestionTextLines[0];
						suggestionTextLine.Content = new GUIContent(@"You're getting better with these techniques. Keep challenge yourself with different games. It's OK to revisit ""the coach"" for refreshers on techniques." +
							"Keep it up, you're doing really well!");
						suggestionTextLines[0] = suggestionTextLine;
					}

					//GAM-352 Attempt at fixing ECG Flat line when swtiching from no to sample data
					go = new GameObject("ECGGraph");
					// The graph lives on its own GameObject with a Camera and a PlotGraph;
					// CleanupPage destroys this object.
					go.AddComponent("Camera");
					{
						Camera cam = (Camera)go.GetComponent("Camera");
						// With CameraClearFlags.Nothing this camera does not clear the screen
						// before rendering.
						cam.clearFlags = CameraClearFlags.Nothing;
						plotGraph = (PlotGraph)go.AddComponent("PlotGraph");
						plotGraph.showAxisXLabels = true;
						plotGraph.showAxisYLabels = true;
						plotGraph.axisYLabelsManual = false;
						plotGraph.typeAxisX = PlotGraph.AxisXLabelType.AutoSessionDateAndDuration;
						plotGraph.measureType = PlotGraph.MeasurementsType.PercentToTarget;
						plotGraph.pointSize = 5;
						plotGraph.AAsize = 1.5f;
						plotGraph.defaultLineColor = new Color(1, 0.4f, 0, 0.95f);
						// LayoutPage and GetTotalsSuggestion read session, so it is given an
						// SVSession here; PassUpdate replaces it with SVSession.currentSession
						// when loading finishes.
						session = new SVSession();
						plotGraph.CommentsToIgnore = commentsToIgnore;
					}
				}
			}
		}
	}

	//- Layout Page ------------------------------------------------------------
	public override void LayoutPage()
	{
		// Main lays out in dependency order: the background and margins, then the buttons, the
		// graph background, the popup tip, the suggestions (which need graphBGRect and the nav bar
		// frame), and finally the graph and its caption.
		switch (currentPage)
		{
			case Page.Main:
				{
					// Uses the session's primary feedback type when it names a known class;
					// otherwise falls back to the class named by the current filter's statistic
					// feedback.
					FeedbackClass feedbackClass = null;
					string primaryFeedbackType = session.PrimaryFeedbackType;
					if (!String.IsNullOrEmpty(primaryFeedbackType))
					{
						feedbackClass = SVClient.instance.FindFeedbackClass(primaryFeedbackType);
					}
					if (feedbackClass == null)
					{
						feedbackClass = SVClient.instance.FindFeedbackClass(
							SessionReview.CurrentFilter.StatisticFeedback);
					}


					reviewBGRect = Calc.SizeRectInRect(this.mainContentRect, backgroundPercentX,
						backgroundPercentY, Calc.Align.CenterCenter, Vector2.zero, 0, true);

					// The margin is about 2% of the background width: a width of 1000 gives MARG
					// 20, so reviewRect is inset 40 on the left, 24 on top, and is 60 narrower and
					// 44 shorter.
					int MARG = Mathf.RoundToInt(reviewBGRect.width - reviewBGRect.width * 0.98f);
					reviewRect.x = reviewBGRect.x + MARG * 2;
					reviewRect.y = reviewBGRect.y + MARG * 1.2f;
					reviewRect.width = reviewBGRect.width - MARG * 3;
					reviewRect.height = reviewBGRect.height - MARG * 2.2f;

					// title
					titleText = multiSessionTitle;
					if (sessionNameTitle != String.Empty)
						titleText += ": " + sessionNameTitle;

					// The title rect is sized to the measured localized text, e.g. "Session
					// Review: " followed by the session name when one is set.
					Vector2 titleSize = titleStyle.CalcSize(new GUIContent(titleText.LocalizedValue));
					titleRect.x = reviewRect.x;
					titleRect.y = reviewRect.y;
					titleRect.width = titleSize.x;
					titleRect.height = titleSize.y;

					// The top button row starts one margin below the title.
					float yTopRight = reviewRect.y + titleRect.height + MARG;

					// 90% of reviewRect width; with a width of 940 this is 846, of which the user
					// button takes about 510 and the history button about 338.
					float topRightWidth = reviewRect.width - reviewRect.width * upperButtonsPercentY;

					userButton.Init(RollButton.Type.UserName, ActiveUser.instance.GetDisplayName());
					// The user button is shifted right by 5.5% of reviewRect width, and the
					// history button starts at its right edge.
					userButton.rect = new Rect(
						reviewRect.x + reviewRect.width * 0.055f, yTopRight,
						topRightWidth * .603f, upperButtonsPercentY * reviewBGRect.height);
					userButton.Build();

					historySection.button.Init(RollButton.Type.History, "history");
					historySection.button.rect = new Rect(
						userButton.rect.x + userButton.rect.width, yTopRight,
						topRightWidth * .4f, upperButtonsPercentY * reviewBGRect.height);
					historySection.button.Build();

					graphBGRect.x = reviewRect.x;
					graphBGRect.y = userButton.rect.y + userButton.rect.height;
					graphBGRect.width = topRightWidth + reviewRect.width * 0.055f;
					// The graph background spans the button row's width plus the same 5.5% inset
					// and is half the main content height, starting right under the buttons.
					graphBGRect.height = mainContentRect.height * 0.50f;

					//This is the popup list that displays after clicking on history button
					historySection.popUp.Frame = mainBackgroundRect;
					historySection.popUp.Offset = new Vector2(0, 0);
					Rect tipRect = historySection.popUp.TipRect;
					Vector2 tipOffset = new Vector2(
						historySection.button.rect.x - mainBackgroundRect.x + tipRect.x +
						tipRect.width / 2f,
						historySection.button.rect.y - mainBackgroundRect.y +
						historySection.button.rect.height - tipRect.height - 2f
					);
					// The offset is measured from mainBackgroundRect: the tip is centred
					// horizontally on the history button's tip rect and placed 2 pixels above the
					// button's bottom edge.
					historySection.popUp.Offset = tipOffset;

					//Text Suggestion depending on totals. 
					GetTotalsSuggestion();
				  

					// The bar is 15% of the content width wide and 1/2.1 of that high, anchored to
					// the bottom of reviewRect; its frame must be set before LayoutSuggestions
					// reads it.
					float navWidth = mainContentRect.width * backButtonPercentX;
					float navHeight = navWidth / backButtonRatio;
					Vector2 navSize = navBar.GetSizeThatFits(new Vector2(reviewRect.width, navHeight));
					navBar.Frame = new Rect(reviewRect.x, reviewRect.y + reviewRect.height - navHeight, navSize.x, navSize.y);

					// GOTOSUGG - Layout things below plotGraph, and under the history button
					LayoutSuggestions();

					// graph
					graphRect = Calc.SizeRectInRect(graphBGRect, 0.94f, 0.68f, Calc.Align.TopCenter,
						new Vector2(0, Mathf.RoundToInt(graphBGRect.height * backButtonPercentX)), 0, true);

					// The graph takes 94% by 68% of its background, top-centred and pushed down by
					// 15% of the background height (60 pixels for a height of 400).
					plotGraph.mainRect = graphRect;
					plotGraph.layout();

					// avg smoothness
					{
						float? avgFeedback = default(float?);
						// The average comes from the review summary when the feedback class is the
						// filter's statistic, otherwise from the session's "Avg" trend value;
						// either can be null.
						if (feedbackClass.Name ==
							SessionReview.CurrentFilter.StatisticFeedback)
						{
							avgFeedback = SessionReview.CurrentSummary[
								SessionStatistics.StatisticType.PercentToTargetAverage];
						}
						else
						{
							avgFeedback = session.GetTrendValue(
								feedbackClass.PrimaryMeasurementID,
								"Avg");
						}
						// The caption starts with the category item's name when the summary has
						// one, otherwise with the session type.
						if (SessionReview.CurrentSummary.TrainingCategoryItem != null)
						{
							textAvgSmothness = SessionReview.CurrentSummary.TrainingCategoryItem.UserFriendlyName + " - ";
						}
						else
						{
							textAvgSmothness = session.GetSessionType() + " - ";
						}
						// The average is shown only when present, rounded to a whole percent:
						// 0.734 shows as 73%.
						if (avgFeedback != null)
							textAvgSmothness += String.Format("Avg. " + feedbackClass.ShortCharacteristicCapitalized + ": {0}%",
								Mathf.RoundToInt((float)avgFeedback * 100));

						avgTextRect.x = graphRect.x;
						avgTextRect.y = graphRect.y + graphRect.height;
						avgTextRect.width = graphRect.width;
						// The caption fills the space from the graph's bottom to the bottom of the
						// graph background.
						avgTextRect.height = graphBGRect.height + graphBGRect.y - avgTextRect.y;
					}
				}
				break;
			case Page.Loading:
				{
					// The loading text is measured with the suggestion style and centred in the
					// main content area.
					loadingText = "loading, please wait...";
					Vector2 loadSize = suggestionTextStyle.CalcSize(new GUIContent(loadingText.LocalizedValue));
					loadingRect.width = loadSize.x;
					loadingRect.height = loadSize.y;
					loadingRect = Calc.AlignRectInRect(loadingRect, mainContentRect, Calc.Align.CenterCenter, new Vector2(0, 0), true);
				}
				break;
		}
	}

	/// <summary>
	/// This rebuilds the coaching lines from the session's average, its first 15 value and its last
	/// third value. The lines are cleared first, so when any of the three values is missing the
	/// method returns with no lines and nothing is drawn under the graph.
	/// </summary>
	private void GetTotalsSuggestion()
	{
		suggestionTextLines.Clear();

		FeedbackClass feedbackClass = null;
		string primaryFeedbackType = session.PrimaryFeedbackType;
		if (!String.IsNullOrEmpty(primaryFeedbackType))
		{
			feedbackClass = SVClient.instance.FindFeedbackClass(primaryFeedbackType);
		}
		if (feedbackClass == null)
		{
			feedbackClass = SVClient.instance.FindFeedbackClass(
				SessionReview.CurrentFilter.StatisticFeedback);
		}

		SessionReview.Summary summary = SessionReview.CurrentSummary;
		float? avg, first, end; 
		{
			avg = default(float?);
			first = default(float?);
			end = default(float?);

			// The statistic path stops at the first missing value in the order avg, first, end;
			// the trend path reads all three and then stops if any is null.
			if (feedbackClass.Name == SessionReview.CurrentFilter.StatisticFeedback)
			{
				avg = summary[SessionStatistics.StatisticType.PercentToTargetAverage];
				if (avg == null)
				{
					return;
				}
				first = summary[SessionStatistics.StatisticType.PercentToTargetAverageFirst15];
				if (first == null)
				{
					return;
				}
				end = summary[SessionStatistics.StatisticType.PercentToTargetAverageLastThird];
				if (end == null)
				{
					return;
				}
			}
			else
			{
				avg = session.GetTrendValue(feedbackClass.PrimaryMeasurementID, "Avg");
				first = session.GetTrendValue(feedbackClass.PrimaryMeasurementID, "First15");
				end = session.GetTrendValue(feedbackClass.PrimaryMeasurementID, "LastThird");
				if (avg == null || first == null || end == null)
				{
					return;
				}
			}

			string feedbackCharacteristic = feedbackClass.ShortCharacteristic;

			SuggestionTextLine suggestionTextLine = default(SuggestionTextLine);

			// Bands: avg >= 0.7, avg < 0.3, or in between. Inside each band a start-to-end change
			// of at most 0.05 counts as steady, a larger rise as improved, and the rest as
			// dropped.
			if ((float)avg >= 0.7f)
			{
				//ABOVE 70%

				if (Mathf.Abs((float)end - (float)first) <= 0.05f)
				{
					//no change in percentage from beginning to end of session:
					suggestionTextLine.Content = new GUIContent(
						LocalizationProvider.GetLocalizedValue(String.Format(@"You're doing great!" +
							"\nYour average " + feedbackCharacteristic + " stayed around {0:0}% during the session.", (float)avg * 100))
					);
					suggestionTextLines[0] = suggestionTextLine;
				}
				else if ((float)end - (float)first > 0)
				{ //percentage improved:
					suggestionTextLine.Content = new GUIContent(
						LocalizationProvider.GetLocalizedValue(String.Format(@"You're doing great!" +
							"\nYour average " + feedbackCharacteristic + " is {0:0}%, which improved from {1:0}% in the beginning of the session",
							(float)avg * 100, (float)first * 100))
					);
					suggestionTextLines[0] = suggestionTextLine;
					suggestionTextLine.Content = new GUIContent(
						LocalizationProvider.GetLocalizedValue(String.Format(@"to {0:0}% at the end of the session.", (float)end * 100))
					);
					suggestionTextLines[1] = suggestionTextLine;
				}
				else
				{ //percentaged dropped:
					suggestionTextLine.Content = new GUIContent(
						LocalizationProvider.GetLocalizedValue(String.Format(@"You're doing great!" +
							"\nYour average " + feedbackCharacteristic + " is {0:0}%, but dropped from {1:0}% at the beginning to {2:0}% at the end of the session." +
							"  If this happens often you may be trying too hard or need a break.",
							(float)avg * 100, (float)first * 100, (float)end * 100))
					);
					suggestionTextLines[0] = suggestionTextLine;
				}
			}
			else if ((float)avg < 0.3f)
			{//BELOW 30%
				// For example, avg 0.25, first 0.22 and end 0.26 differ by 0.04, which is within
				// 0.05, so only the steady line is written.
				if (Mathf.Abs((float)end - (float)first) <= 0.05f)
				{
					//no change in percentage from beginning to end of session:
					
					suggestionTextLine.Content = new GUIContent(
						LocalizationProvider.GetLocalizedValue(String.Format(@"Your average " + feedbackCharacteristic + " stayed around {0:0}% during the session.", (float)avg * 100))
					);					
					suggestionTextLines[0] = suggestionTextLine;
				}
				else if ((float)end - (float)first > 0)
				{ //percentage improved:					
					suggestionTextLine.Content = new GUIContent(
						LocalizationProvider.GetLocalizedValue(String.Format(@"Your average " + feedbackCharacteristic + " is {0:0}%, but improved during the session from {1:0}% at the beginning of the session to {2:0}% at the end of the session.",
							(float)avg * 100, (float)first * 100, (float)end * 100))
					);					
					suggestionTextLines[0] = suggestionTextLine;
					suggestionTextLine.Content = new GUIContent(LocalizationProvider.GetLocalizedValue(@"You're on the right track.  Keep training!")
					);					
					suggestionTextLines[1] = suggestionTextLine;
				}
				else
				{ //percentaged dropped:					
					suggestionTextLine.Content = new GUIContent(
						LocalizationProvider.GetLocalizedValue(String.Format(@"Your average " + feedbackCharacteristic + " is {0:0}%, but dropped from {1:0}% at the beginning to {2:0}% at the end of the session.",
							(float)avg * 100, (float)first * 100, (float)end * 100))
					);					
					suggestionTextLines[0] = suggestionTextLine;
				}
			}
			else
			{ // Between 30% and 70%
				if (Mathf.Abs((float)end - (float)first) <= 0.05f)
				{
					//no change in percentage from beginning to end of session:					
					suggestionTextLine.Content = new GUIContent(
						LocalizationProvider.GetLocalizedValue(String.Format(@"You're doing good!" +
							"\nYour average " + feedbackCharacteristic + " stayed around {0:0}% during the session. ", (float)avg * 100))
					);					
					suggestionTextLines[0] = suggestionTextLine;
				}
				else if ((float)end - (float)first > 0)
				{ //percentage improved:					
					// The improved message is split over two lines, which LayoutSuggestions stacks
					// one under the other.
					suggestionTextLine.Content = new GUIContent(
						LocalizationProvider.GetLocalizedValue(String.Format(@"You're doing good!" + "\nYour average " + feedbackCharacteristic + " is {0:0}%, which improved from {1:0}%", (float)avg * 100, (float)first * 100))
					);					
					suggestionTextLines[0] = suggestionTextLine;
					suggestionTextLine.Content = new GUIContent(
						LocalizationProvider.GetLocalizedValue(String.Format(@"in the beginning of the session to {0:0}% at the end of the session.", (float)end * 100))
					);					
					suggestionTextLines[1] = suggestionTextLine;
				}
				else
				{ //percentaged dropped:					
					suggestionTextLine.Content = new GUIContent(
						LocalizationProvider.GetLocalizedValue(String.Format(@"You're doing good!" + "\nYour average " + feedbackCharacteristic + " is {0:0}%, but dropped from {1:0}% at the beginning to {2:0}% at the end of the session.",
							(float)avg * 100, (float)first * 100, (float)end * 100))
					);					
					suggestionTextLines[0] = suggestionTextLine;
					suggestionTextLine.Content = new GUIContent(LocalizationProvider.GetLocalizedValue(@"If this happens often you may be trying too hard or need a break.")
					);					
					suggestionTextLines[1] = suggestionTextLine;
				}			
			}
		}
	}

	//- Pass Update ------------------------------------------------------------
	public override void PassUpdate()
	{
		// Sends the request only on the loading page, once the summary is Ready and the client is
		// connected; if either is missing, it is retried on later updates.
		if (currentPage == Page.Loading)
		{
			SessionReview.Summary summary = SessionReview.CurrentSummary;
			if (requestSessionFromServer && summary.CurrentState == SessionReview.Summary.State.Ready)
			{
				if (SVClient.instance != null
					&& SVClient.instance.IsConnected())
				{
					SVClient.instance.RequestSessionFromServer(summary.FileName);
					requestSessionFromServer = false;
				}
			}
		}
		if ((SVClient.instance != null)
			&& (SVClient.instance.IsConnected()))
		{
			// IsSessionParsed is three-valued: null means keep waiting, false returns to the
			// multi-session page, and true sets up the graph and shows the main page. This check
			// is not limited to the loading page.
			bool? loadingDone = SVClient.instance.IsSessionParsed;
			if ((loadingDone != null) && (!(bool)loadingDone))
			{
				MainMenuNav.instance.Open(MainMenuNav.MMPage.MultiSession);
			}
			else if (loadingDone != null)
			{
				IFeedbackClassRegistry classRegistry = SVClient.instance;
				FeedbackClass feedbackClass = null;
				string primaryFeedbackType = SVSession.currentSession.PrimaryFeedbackType;
				if (!string.IsNullOrEmpty(primaryFeedbackType))
				{
					feedbackClass = classRegistry.FindFeedbackClass(primaryFeedbackType);
				}
				if (feedbackClass == null)
				{
					feedbackClass = classRegistry.FindFeedbackClass(
						SessionReview.CurrentFilter.StatisticFeedback);
				}
				// The color computed below will be one of the 
                // secondary channel colors (the first of them) 
                // Throught the project, the combined channel
                // color is special, in this case we don't draw
                // the combined channel, only the secondary channels
				if (feedbackClass != null
					&& SVClient.instance.IsFeedbackClassActive(feedbackClass.Name)
					&& feedbackClass.ChannelCount > 1)
				{
					// We are displaying a composite measure so indicate that
					// we want to allow for displaying two lines
					plotGraph.MaxLines = 2;
				}
				// Composite classes (active, with more than one channel) get a two-line graph;
				// MaxLines is set before init is called.
				session = SVSession.currentSession;
				plotGraph.init(session, SessionReview.CurrentSummary);
				// The second line is coloured light blue, blended 10% toward pure blue.
				if (plotGraph.MaxLines > 1)
				{
					plotGraph.SetLineColor(1,
						Color.Lerp(new Color(0.541f, 0.819f, 0.933f),
						Color.blue, 0.1f));
				}
				// Switching to Main makes Ready true and sets the layout flag so the main-page
				// rectangles get computed.
				this.currentPage = Page.Main;
				guiNeedsLayout = true;
			}
		}

		// The graph updates only while the main page is shown.
		if (currentPage == Page.Main)
			plotGraph.Update();
	}

	private GameObject go;
	private PlotGraph plotGraph;
	private Rect graphRect;
	private SVSession session;

	//- OnGUI Page -------------------------------------------------------------
	public override void PassOnGUIPage()
	{
		// The drawing order sets what overlaps what: the backgrounds first, then the buttons, the
		// suggestion text, the graph and caption, the popup, and finally the interactive nav bar.
		switch (currentPage)
		{
			case Page.Main:
				// background
				GUI.DrawTexture(reviewBGRect, reviewBGImage);

				GUI.DrawTexture(graphBGRect, graphBGImage);

				// title
				GUI.Label(titleRect, titleText.LocalizedValue, titleStyle);

				// user button
				userButton.GUIButton();

				// history button
				if (!historySection.popUp.Visible)
				{
					// A click opens the popup only on touch devices; without touch, hovering opens
					// it further down.
					if (historySection.button.GUIButton() && Screen.Input.TouchSupported)
					{
						historySection.popUp.Visible = true;
					}
				}
				else
				{
					// While the popup is open the history button is drawn as a box, shown hovered
					// on touch devices.
					historySection.button.GUIButtonAsBox(Screen.Input.TouchSupported
						? RollButton.BoxType.AsIfHovered
						: RollButton.BoxType.Normal);
				}

				// bottom page navigation bar
				navBar.AcceptsUserInput = false;
				// The bar is drawn without input here so it stays visible under an open popup; it
				// is drawn again with input below only when the popup is closed.
				navBar.OnGUI();

				// Layout each suggestion line and then lay out all the
				// content based on that
				LayoutSuggestions();

				// text under graph
				TextAnchor oldAlignment = suggestionTextStyle.alignment;
				suggestionTextStyle.alignment = TextAnchor.UpperLeft;				
				// Only lines marked visible are drawn, using the rects LayoutSuggestions just
				// computed, with upper-left alignment that is restored afterwards.
				for (int i = 0; i < suggestionTextLines.Count; ++i)
				{
					SuggestionTextLine suggestionTextLine = suggestionTextLines[i];
					if (suggestionTextLine.IsVisible)
					{
						GUI.Label(suggestionTextLine.Rect, suggestionTextLine.Content, suggestionTextStyle);
					}
				}
				suggestionTextStyle.alignment = oldAlignment;

				// graph
				plotGraph.render(plotGraph.mainRect, Vector2.zero);

				// average smoothness text
				GUI.Label(avgTextRect, textAvgSmothness.LocalizedValue, avgTextStyle);

				// either the popup list is open (history section) (or we are leaving and we need to close it)
				if (!Screen.Input.TouchSupported)
				{
					// Without touch, hovering the history button opens the popup; a selection
					// closes it and applies the chosen entry.
					bool overHistoryButton = historySection.button.Over();

					// not touch supported so, hover on history button must open popup
					if (overHistoryButton)
					{
						historySection.popUp.Visible = true;
					}

					GUIElement.State state = historySection.popUp.OnGUI();

					// check if selected
					if (historySection.popUp.Visible && historySection.popUp.LastSelectedItemData != null)
					{
						historySection.popUp.Visible = false;
						SectionButtonClicked((int)historySection.popUp.LastSelectedItemData);
					}
					else if (!overHistoryButton)
					{
						// Away from the button, the popup stays open only while the pointer hovers
						// over it.
						historySection.popUp.Visible = (state == GUIElement.State.Hover);
					}
				}
				else if (historySection.popUp.Visible)
				{
					GUIElement.State state = historySection.popUp.OnGUI();

					// check if selected
					if (historySection.popUp.LastSelectedItemData != null)
					{
						historySection.popUp.Visible = false;
						SectionButtonClicked((int)historySection.popUp.LastSelectedItemData);
					}
					// if a click outside has occured close popup
					else if (GUIElement.RespondsToEvent(Event.current) && state != GUIElement.State.Hover)
					{
						// On touch devices an event the popup responds to without hovering counts
						// as a click outside, and closes it.
						historySection.popUp.Visible = false;
					}
				}

				// or the navigation bar is visible
				if (!historySection.popUp.Visible)
				{
					// Input is accepted only when the popup is closed. Back returns to the
					// multi-session page, and ClinicalView opens the detailed single-session page.
					navBar.AcceptsUserInput = true;
					navBar.OnGUI();

					if (navBar.LastClickedButton == MMReviewNavigationBar.ButtonEnum.Back)
					{
						MainMenuNav.instance.Open(MainMenuNav.MMPage.MultiSession);
					}
					else if (navBar.LastClickedButton == MMReviewNavigationBar.ButtonEnum.ClinicalView)
					{
						MainMenuNav.instance.Open(MainMenuNav.MMPage.DetailedSingleSession);
					}
				}
				break;

			case Page.Loading:
				GUI.Label(loadingRect, loadingText.LocalizedValue, suggestionTextStyle);
				break;
		}
	}

	public override void CleanupPage()
	{
		// Removes the graph object together with its Camera and PlotGraph.
		UnityEngine.Object.Destroy(go);		
	}

	//- SectionButtonClicked ---------------------------------------------------
	private void SectionButtonClicked(int btn)
	{
		Debug.Log("Button clicked: " + btn + "; MaxButton: " + historySection.itemData.Length + ";");

		// A valid index ends the current review and starts a new one with a copy of the current
		// filter whose training-category filter is the chosen entry's.
		if ((btn >= 0) && (btn < historySection.itemData.Length))
		{
			SessionReview.EndReview();
			SessionReview.Filter filter = new SessionReview.Filter(SessionReview.CurrentFilter);
			filter.TrainingCategoryFilter = historySection.itemData[btn].
				trainingCategoryFilter;
			SessionReview.BeginReview(filter);
		}

		// Returns to the multi-session page whether or not the index was valid.
		MainMenuNav.instance.Open(MainMenuNav.MMPage.MultiSession);
	}

	/// <summary>
	/// Reports ready only after PassUpdate has switched to the main page.
	/// </summary>
	public override Boolean Ready { get { return currentPage == Page.Main; } }

	//- Layout Suggestions -----------------------------------------------------
	private void LayoutSuggestions()
	{
		// Stacks the suggestion lines downward from 6 scaled pixels below the graph background,
		// inside reviewRect, keeping each line clear of the navigation bar.
		TextAnchor oldAlignment =  suggestionTextStyle.alignment;
		suggestionTextStyle.alignment = TextAnchor.UpperLeft;

		Rect suggestionsRect = reviewRect;
		suggestionsRect.y = graphBGRect.yMax + Screen.ScalePixelsY(6);
        suggestionsRect.height = reviewRect.yMax - suggestionsRect.y;

		// Calculate the region given to us by the navigation bar, we
		// want to exclude jumping into that
		Rect navigationBounds;
		Rect navigationGUIRect = navBar.Frame;
		// Bounds is offset by the nav bar's frame position to give screen coordinates comparable
		// with the line rects.
		navigationBounds = new Rect(
			navigationGUIRect.x + navBar.Bounds.x,
			navBar.Frame.y + navBar.Bounds.y,
			navBar.Bounds.width, navBar.Bounds.height);
		for (int i = 0; i < suggestionTextLines.Count; ++i)
		{
			SuggestionTextLine suggestionTextLine = suggestionTextLines[i];
            suggestionTextLine.Rect = suggestionsRect;
			// Calculate the height based on the text content
            suggestionTextLine.Rect.height = suggestionTextStyle.CalcHeight(suggestionTextLine.Content, suggestionTextLine.Rect.width);
			// Clamp the content to not jump into the navigation bar
			if (suggestionTextLine.Rect.Overlaps(navigationBounds))
			{
				// A line that overlaps the bar is narrowed so its right edge meets the bar's left
				// edge: xMax 940 against a bar at 700 cuts the width by 240. Its height is then
				// measured again, since narrower text wraps onto more lines.
				suggestionTextLine.Rect.width -= suggestionTextLine.Rect.xMax - navigationBounds.xMin;
				// Recalculate the content deadline size so that we change
				// the spacing for this suggestion line.
				suggestionTextLine.Rect.height = suggestionTextStyle.CalcHeight(suggestionTextLine.Content, suggestionTextLine.Rect.width);
			}

			// Move the next line
            suggestionsRect.y += suggestionTextLine.Rect.height;
            // The next line starts right under this one's final height; each line is stored back
            // so PassOnGUIPage draws the new rect.
            suggestionsRect.height -= suggestionTextLine.Rect.height;
			suggestionTextLines[i] = suggestionTextLine;
		}
		suggestionTextStyle.alignment = oldAlignment;
	}

	/// <summary>
	/// Orders dropdown entries by their training-category filters only; the text and popup handle
	/// play no part.
	/// </summary>
	private struct SectionItemComparer
		: IComparer<SectionItem>
	{
		private IComparer<TrainingCategoryFilter> comparer;

		public SectionItemComparer( IComparer<TrainingCategoryFilter> comparer )
		{
			this.comparer = comparer;
		}

		int IComparer<SectionItem>.Compare(SectionItem x, SectionItem y)
		{
			return this.comparer.Compare(x.trainingCategoryFilter, y.trainingCategoryFilter);
		}
	}

    //| Enums -----------------------------------------------------------------
	private enum Page : int
	{
		/// <summary>
		/// Loading is the zero value, which is the page's starting state.
		/// </summary>
		Loading, Main
	}

    //| Structs ---------------------------------------------------------------
	private struct Section
	{
		/// <summary>
		/// Section is a struct held in a field, so assignments through historySection change the
		/// stored value directly.
		/// </summary>
		public RollButton button;
		public DropdownList popUp;
		public SectionItem[] itemData;
	}

	/// <summary>
	/// One dropdown entry: its label, the popup item returned by Add, and the filter applied when
	/// it is chosen.
	/// </summary>
	private struct SectionItem
	{
		public string text;
		public DropdownList.Item self;
		public TrainingCategoryFilter trainingCategoryFilter;
	}
}
