/*
 * Plots a running accumulated score driven by a clamped biofeedback reading, with three boxes
 * beside the graph for the longest, total and average time above the 0.5 mark. The constructor
 * loads the HRV or SimpleHRV channel set and creates a simulated measurement that holds the score.
 * It also adds a line for that measurement to a new AdvancedLineGraph and styles the number boxes.
 * On each connected PassUpdate, the measurement's colour is set from the reading. While running
 * and unpaused, the score also moves up or down and the streak counters and box strings update.
 * LayoutPage places the graph and boxes, and PassOnGUIPage draws the boxes with IMGUI.
 */
using System;
using UnityEngine;
using TeldeTix;
using TeldeTix.Biofeedback;
using TeldeTix.Localization;
using TeldeTix.Mobile;

public class GraphTrainingPageAccumulatedScoreLine : GraphTrainingPageBase {
	// UI
	protected AdvancedLineGraph accumulatedScoreGraph;
	private static readonly float accumulatedScoreGraphPercentY = 0.98f; // Percent of full height.
	private static readonly float accumulatedScoreGraphPercentX = 0.65f; // Percent of full width. (We reduce space used by the graph to support the number boxes on the right side.)
	private static readonly float graphSpacingPercent = 0.02f; // Percent of full width & height. (Creates uniform spacing around UI elements.)
	
	// Data
	protected float accumulatedScore = 0.0f;
	/// <summary>
	/// Display strings for the three boxes, rebuilt by GetTimeZoneNumbers. The constructor fills
	/// them so they hold values before the first draw.
	/// </summary>
	protected string timeZoneFirstNumber;
	protected string timeZoneSecondNumber;
	protected string timeZoneThirdNumber;
	
	/// <summary>
	/// Seconds counted while running, unpaused and receiving data.
	/// </summary>
	protected float totalTime = 0.0f;
	/// <summary>
	/// Sum of every running frame whose reading was strictly above 0.5.
	/// </summary>
	protected float totalTimeAbove50Percent = 0.0f;
	/// <summary>
	/// Length of the current streak above 0.5. Zero means no streak is open, which PassUpdate uses
	/// to detect that a new one has started.
	/// </summary>
	protected float currentPeriodAbove50Percent = 0.0f;
	protected float longestPeriodAbove50Percent = 0.0f;
	/// <summary>
	/// Number of streaks started since the last Stop; it is the divisor for the average box.
	/// </summary>
	protected int highSmoothnessTimePeriodCount = 0;
	
	protected float updateTimer = 0.0f;
	
	/// <summary>
	/// Its Data is overwritten with the accumulated score on each connected frame, and the graph
	/// line is created from it.
	/// </summary>
	private TeldeTix.Biofeedback.SimulatedMeasurement simulatedMeasurement;
	
	/// <summary>
	/// Five stops spaced 0.25 apart, blended by GetColorForHRSmoothness to give the measurement's
	/// colour.
	/// </summary>
	protected static readonly Color[] smoothnessColors = {
			new Color(0.984f, 0.082f, 0.066f, 1.000f), 
			new Color(1.000f, 0.549f, 0.000f, 1.000f), 
			new Color(0.004f, 0.431f, 0.996f, 1.000f), 
			new Color(0.247f, 0.811f, 0.619f, 1.000f), 
			new Color(0.082f, 0.760f, 0.204f, 1.000f) 
	};
	
	// Images (textures) and Text
	
	// Number Box - Texture:
	protected Texture numbersBackground;
	/// <summary>
	/// Layout output: each box has a background rect, a number rect and a description rect.
	/// LayoutPage fills them in GUI coordinates and PassOnGUIPage reads them.
	/// </summary>
	protected Rect timeZoneNumber1Rect = new Rect(0f, 0f, 0f, 0f);
	protected Rect timeZoneNumber2Rect = new Rect(0f, 0f, 0f, 0f);
	protected Rect timeZoneNumber3Rect = new Rect(0f, 0f, 0f, 0f);
	protected Rect timeZoneNumber1BgTextureRect = new Rect(0f, 0f, 0f, 0f);
	protected Rect timeZoneNumber2BgTextureRect = new Rect(0f, 0f, 0f, 0f);
	protected Rect timeZoneNumber3BgTextureRect = new Rect(0f, 0f, 0f, 0f);
	protected Rect timeZoneNumber1DescrRect = new Rect(0f, 0f, 0f, 0f);
	protected Rect timeZoneNumber2DescrRect = new Rect(0f, 0f, 0f, 0f);
	protected Rect timeZoneNumber3DescrRect = new Rect(0f, 0f, 0f, 0f);

	/// <summary>
	/// Assigned in the constructor once the configured smoothness wording is known; they hold the
	/// captions for the longest, total and average boxes.
	/// </summary>
	private readonly TeldeTix.Localization.String timeZoneNumber1Descr = string.Empty;
	private readonly TeldeTix.Localization.String timeZoneNumber2Descr = string.Empty;
	private readonly TeldeTix.Localization.String timeZoneNumber3Descr = string.Empty;
	// Number Box - Numers:
	protected GUIStyle numbersTextStyle = new GUIStyle();
	protected GUIStyle numbersDescrTextStyle = new GUIStyle();
	/// <summary>
	/// Fractions of the inset content width, applied as padding to both text styles in LayoutPage.
	/// </summary>
	private static readonly float numbersLeftPaddingPercent = 0.01f;
	private static readonly float numbersRightPaddingPercent = 0.01f;
	protected float maxDescrWidth;
	
	// ==========
	
	// Constructor
	
	public GraphTrainingPageAccumulatedScoreLine() : base() {
		
		// Any feedback setting other than SimpleHRV falls back to the HRV channel set, which is
		// loaded only if the client reports that feedback class as active.
		string channelSet = ActiveUser.instance.Feedback;
		if (channelSet != "SimpleHRV")
			channelSet = "HRV";
		if (SVClient.instance.IsFeedbackClassActive(channelSet))
			SVClient.instance.LoadFeedbackChannelSet(
				new TeldeTix.FeedbackChannelHandleSet(
					new TeldeTix.FeedbackChannelHandle(channelSet)
				)
			);
		
		// Accumulated Score simulated measuremnet
		
		simulatedMeasurement = new TeldeTix.Biofeedback.SimulatedMeasurement(
			SVClient.instance,
			SVClient.instance.GenericDevice,
			new TeldeTix.Biofeedback.MeasurementInfo() { // measurementInfo
				Id = "WDACSC",
				Name = "Accumulated Score",
				Range = new TeldeTix.Math.Range(0, float.MaxValue),
				Units = "points",
				ShortUnits = "pts",
			}
		);
		
		// Captions 1 to 3 match GetTimeZoneNumbers: longest streak, total time and average streak
		// length above 0.5, all in whole seconds.
		timeZoneNumber1Descr = "Longest Time " + TeldeTix.Project.Config.Current.SmoothnessWordingAsAdjective + ", sec";
		timeZoneNumber2Descr = "Total Time " + TeldeTix.Project.Config.Current.SmoothnessWordingAsAdjective + ", sec";
		timeZoneNumber3Descr = "Average Time " + TeldeTix.Project.Config.Current.SmoothnessWordingAsAdjective + ", sec";
		
		// UI:
		GameObject graph = new GameObject("Accumulated Score Line Graph");
		// GameObject.Find returns null when this path is missing, so the container must exist
		// before the parent is set.
		GameObject graphsParent = GameObject.Find("/GUI Layout/Line Graphs");
		graph.transform.parent = graphsParent.transform;
		CreateCameraForTheGraph(graph);
		
		accumulatedScoreGraph = graph.AddComponent<AdvancedLineGraph>();
		
		// Create line
		GraphLineBase normalizedLine = LineGraphTraining.CreateLine(simulatedMeasurement, simulatedMeasurement.Id);
		normalizedLine.LineWidth = 4;
		normalizedLine.LineRenderMode = GraphLineBase.RenderMode.GL;
		normalizedLine.DisabledLineTintColor = accumulatedScoreGraph.DisabledGUITintColor;
		
		// And add to the graph
		accumulatedScoreGraph.AddLine(normalizedLine);
		
		// Configure graph
		accumulatedScoreGraph.AxisMin = new Vector2(0.0f, -5.0f);
		// The Y span from -5 to 100 also sets the score rate in PassUpdate, so changing these
		// bounds changes how fast the score moves.
		accumulatedScoreGraph.AxisMax = new Vector2(180.0f, 100.0f);
		accumulatedScoreGraph.LabelText = "Accumulated " + TeldeTix.Project.Config.Current.SmoothnessWordingCapitalized;
		accumulatedScoreGraph.DrawBorder = true;
		// Units & Layout
		accumulatedScoreGraph.AxisLabelPrecision = new Vector2(2, 0);
		// Fixed mode with no axis controls keeps this Y range unchanged during a session.
		accumulatedScoreGraph.YAxisRangeMode = LineGraphTraining.AxisRangeMode.Fixed;
		accumulatedScoreGraph.HasYAxisControls = false;
		accumulatedScoreGraph.ShowAxisLabelsX = true;
		accumulatedScoreGraph.ShowAxisLabelsY = false;
		accumulatedScoreGraph.AutoAddsPauseMarkers = false;
		
		// Number + Description Boxes
		
		numbersTextStyle.font = Calc.DefaultFontProvider.GetFont(
			TeldeTix.Screen.AdjustFontSize(22));
		numbersTextStyle.normal.textColor = Color.white;
		numbersTextStyle.clipping = TextClipping.Overflow;
		numbersTextStyle.alignment = TextAnchor.LowerRight;
		
		numbersDescrTextStyle.font = Calc.DefaultFontProvider.GetFont(
			TeldeTix.Screen.AdjustFontSize(10));
		numbersDescrTextStyle.normal.textColor = Color.black;
		numbersDescrTextStyle.clipping = TextClipping.Overflow;
		numbersDescrTextStyle.alignment = TextAnchor.UpperRight;
		
		// Widest of the three localized captions, measured with the description style.
		maxDescrWidth = Mathf.Max(
			numbersDescrTextStyle.CalcSize(new GUIContent(timeZoneNumber3Descr.LocalizedValue)).x,
				Mathf.Max(
					numbersDescrTextStyle.CalcSize(new GUIContent(timeZoneNumber1Descr.LocalizedValue)).x,
						numbersDescrTextStyle.CalcSize(new GUIContent(timeZoneNumber2Descr.LocalizedValue)).x
				));
		
		// The counters are all zero here, so each of the three strings starts as "0".
		GetTimeZoneNumbers();
		
		// One background texture is shared by all three boxes.
		numbersBackground = Resources.Load<Texture>("Mobile/Textures/single_number_bg");
	}
	
	// ==========
	
	// Custom
	
	protected static Color GetColorForHRSmoothness( float rangedValue )
	{
		// Out-of-range inputs are clamped first, so they get the end colours.
		rangedValue = Mathf.Clamp01( rangedValue );
		// With five colours the step is 0.25. For 0.6 the index is 2 and the factor is (0.6 - 0.5)
		// * 4 = 0.4. For 1.0 the index 4 is stepped back to 3, and factor 1 gives the last colour.
		Color outColor = Color.clear;

		// find the range
		float colorRangeStep = 1.0f / (smoothnessColors.Length - 1);
		
		// find the floor color
		int floorIndex = Mathf.FloorToInt( rangedValue / colorRangeStep );
		
		// make sure we don't error at index
		if (floorIndex >= smoothnessColors.Length - 1)
			floorIndex--;
		
		// set color
		outColor = Color.Lerp(
			smoothnessColors[ floorIndex ], 
			smoothnessColors[ floorIndex + 1 ],
			(rangedValue - (floorIndex * colorRangeStep)) * (smoothnessColors.Length - 1));
		
		// return
		return outColor;
	}
	
	// Layout
	
	protected override void LayoutPage() {
		// Spacing comes from the height only: a content height of 500 gives 10.
		float spacing = graphSpacingPercent * contentRect.height;
		
		//  Adjust content rect for spacing
		contentRect.x += spacing;
		// The inherited contentRect is inset in place, so everything below works on the smaller
		// rectangle.
		contentRect.y += spacing;
		contentRect.width -= 2 * spacing;
		contentRect.height -= 2 * spacing;
		
		// Graph frame
		//
		Rect graphFrame = new Rect(contentRect);
		graphFrame.height = accumulatedScoreGraphPercentY * contentRect.height;
		// The graph takes 65% of the inset width. For example, a width of 780 gives 507, leaving
		// 780 - 507 - 10 = 263 for the boxes at spacing 10.
		graphFrame.width = contentRect.width * accumulatedScoreGraphPercentX;
		
		// UI
		accumulatedScoreGraph.Layout(graphFrame);
		
		// Numbers Text Box - Layout
		
		// Background Texture Rects:
		
		timeZoneNumber3BgTextureRect.x = accumulatedScoreGraph.Frame.x + accumulatedScoreGraph.Frame.width + spacing;
		// The boxes line up with the plot area (GraphRect) rather than the outer frame, and each
		// takes a third of its height.
		timeZoneNumber3BgTextureRect.y = accumulatedScoreGraph.GraphRect.y;
		timeZoneNumber3BgTextureRect.height = accumulatedScoreGraph.GraphRect.height / 3.0f;
		
		// Text Inside Texture Buttons
		
		numbersDescrTextStyle.padding.right = (int) (numbersRightPaddingPercent * contentRect.width);
		// Both styles share the same padding, so numbers and captions keep the same right edge.
		numbersTextStyle.padding.right = numbersDescrTextStyle.padding.right;
		numbersDescrTextStyle.padding.left = (int) (numbersLeftPaddingPercent * contentRect.width);
		numbersTextStyle.padding.left = numbersDescrTextStyle.padding.left;
		
		// Box width is the inset width left after the graph frame and one spacing.
		timeZoneNumber3BgTextureRect.width = contentRect.width - graphFrame.width - spacing;
		
		// In layout coordinates, box 1 sits one box height beyond box 3, and box 2 one height
		// beyond box 1.
		timeZoneNumber1BgTextureRect = timeZoneNumber3BgTextureRect;
		timeZoneNumber1BgTextureRect.y += timeZoneNumber1BgTextureRect.height;
		
		timeZoneNumber2BgTextureRect = timeZoneNumber1BgTextureRect;
		timeZoneNumber2BgTextureRect.y += timeZoneNumber2BgTextureRect.height;
		
		// Text Rects
		
		timeZoneNumber3DescrRect = timeZoneNumber3BgTextureRect;
		
		// This splits a box between caption and number. For a box at y 0 with height 90, a caption
		// line of 12 and a number line of 28, the centre is 45 and newY is 45 - 20 + 12 = 37. The
		// caption rect is therefore 37 tall and the number rect runs from 37 to 90.
		float center = timeZoneNumber3DescrRect.y + timeZoneNumber3DescrRect.height / 2;
		float newY = center - (numbersDescrTextStyle.lineHeight + numbersTextStyle.lineHeight) / 2.0f + numbersDescrTextStyle.lineHeight;
		float newHeight = newY - timeZoneNumber3DescrRect.y;
		
		timeZoneNumber3DescrRect.height = newHeight;
		
		timeZoneNumber3Rect = timeZoneNumber3BgTextureRect;
		// The number rect takes the rest of the box below the caption.
		timeZoneNumber3Rect.y = timeZoneNumber3DescrRect.y + timeZoneNumber3DescrRect.height;
		timeZoneNumber3Rect.height -= timeZoneNumber3DescrRect.height;
		
		// The text rects for the other boxes are copies of box 3's, shifted by one and two box
		// heights.
		timeZoneNumber2DescrRect = timeZoneNumber3DescrRect;
		timeZoneNumber2DescrRect.y += timeZoneNumber3BgTextureRect.height;
		
		timeZoneNumber2Rect = timeZoneNumber3Rect;
		timeZoneNumber2Rect.y += timeZoneNumber3BgTextureRect.height;
		
		timeZoneNumber1DescrRect = timeZoneNumber2DescrRect;
		timeZoneNumber1DescrRect.y += timeZoneNumber3BgTextureRect.height;
		
		timeZoneNumber1Rect = timeZoneNumber2Rect;
		timeZoneNumber1Rect.y += timeZoneNumber3BgTextureRect.height;
		
		// Convert to GUI Rects
		
		timeZoneNumber1Rect = Calc.RectToGUI(timeZoneNumber1Rect);
		timeZoneNumber2Rect = Calc.RectToGUI(timeZoneNumber2Rect);
		timeZoneNumber1DescrRect = Calc.RectToGUI(timeZoneNumber1DescrRect);
		timeZoneNumber2DescrRect = Calc.RectToGUI(timeZoneNumber2DescrRect);
		
		timeZoneNumber3Rect = Calc.RectToGUI(timeZoneNumber3Rect);
		timeZoneNumber3DescrRect = Calc.RectToGUI(timeZoneNumber3DescrRect);
		
		timeZoneNumber1BgTextureRect = Calc.RectToGUI(timeZoneNumber1BgTextureRect);
		timeZoneNumber2BgTextureRect = Calc.RectToGUI(timeZoneNumber2BgTextureRect);
		timeZoneNumber3BgTextureRect = Calc.RectToGUI(timeZoneNumber3BgTextureRect);
	}
	
	protected override void PassOnGUIPage() {
		// UI: Numbers Text
		
		GUI.DrawTexture(timeZoneNumber1BgTextureRect, numbersBackground);
		GUI.DrawTexture(timeZoneNumber2BgTextureRect, numbersBackground);
		GUI.DrawTexture(timeZoneNumber3BgTextureRect, numbersBackground);
		
		GUI.Label(timeZoneNumber1Rect, timeZoneFirstNumber, numbersTextStyle);
		GUI.Label(timeZoneNumber1DescrRect, timeZoneNumber1Descr.LocalizedValue, numbersDescrTextStyle);
		
		GUI.Label(timeZoneNumber2Rect, timeZoneSecondNumber, numbersTextStyle);
		GUI.Label(timeZoneNumber2DescrRect, timeZoneNumber2Descr.LocalizedValue, numbersDescrTextStyle);
		
		GUI.Label(timeZoneNumber3Rect, timeZoneThirdNumber, numbersTextStyle);
		GUI.Label(timeZoneNumber3DescrRect, timeZoneNumber3Descr.LocalizedValue, numbersDescrTextStyle);
	}
	
	// ==========
	
	// Data Update
	
	public override void PassUpdate() {
		if (SVClient.instance != null && SVClient.instance.IsConnected()) {
			// SimpleHRV feedback reads its own measurement id; every other setting reads this
			// default one.
			string measurementId = "WDHRVLFP";
			if (ActiveUser.instance.Feedback == "SimpleHRV")
				measurementId = "WDSIMPLEHRV";
			
			Measurement measurement = SVClient.instance.FindMeasurement(measurementId);
			var dataChannel = SVClient.instance.GenericDevice.GetDataChannel(measurementId);
			
			if (simulatedMeasurement != null && dataChannel != null && measurement != null) {
				if (dataChannel.Data != null) {
					// The live value is clamped to the measurement's declared range.
					float rangedValue = measurement.Range.Clamp(dataChannel.Data.Value);
					
					// The line colour updates on every connected frame where data is present. The
					// score only changes while running and not paused, like the time counters
					// below.
					Vector2 axisMax = accumulatedScoreGraph.AxisMax;
					// The full-scale rate is the Y span divided by 300, per second: (100 - (-5)) /
					// 300 = 0.35 points per second.
					float increment = (axisMax.y - accumulatedScoreGraph.AxisMin.y) / 300.0f * Time.deltaTime;
					
					// The reading scales that rate by (value - 0.5) * 2. At 0.5 the score holds,
					// at 1.0 it gains 0.35 per second, at 0.0 it loses 0.35, and at 0.75 it gains
					// 0.175.
					increment *= (rangedValue - 0.5f) * 2.0f;
					if (isRunning && !isPaused)
						accumulatedScore += increment;

					// The score is held at zero from below, but nothing here caps it from above.
					if (accumulatedScore < 0)
					{
						accumulatedScore = 0;
					}

					simulatedMeasurement.Data = accumulatedScore;
					simulatedMeasurement.Color = GetColorForHRSmoothness(rangedValue);

					
					if (isRunning && !isPaused) {
						totalTime += Time.deltaTime;
						
						// Only readings strictly above 0.5 count; a reading of exactly 0.5 ends
						// the current streak.
						if (rangedValue > 0.5f) {
							totalTimeAbove50Percent += Time.deltaTime;
							
							// A zero streak length means this frame opens a new streak, so the
							// count rises once per streak.
							if (currentPeriodAbove50Percent == 0.0f)
								highSmoothnessTimePeriodCount++;
							
							currentPeriodAbove50Percent += Time.deltaTime;
							
							// The longest streak is updated while the current streak is still
							// growing.
							if (currentPeriodAbove50Percent > longestPeriodAbove50Percent)
								longestPeriodAbove50Percent = currentPeriodAbove50Percent;
						}
						else
							currentPeriodAbove50Percent = 0.0f;
						
						// The strings are rebuilt on every running frame so the boxes follow the
						// counters live.
						GetTimeZoneNumbers();
					}
				}
			}
		}
	}
	
	// Start, Stop and Pause
	
	public override bool Start(float startTime = 0.0f) {
		bool started = base.Start(startTime);
		
		if (started) {
			// The graph starts from the same start time, and only when the base start succeeded.
			accumulatedScoreGraph.Run(startTime);
		}
		
		return started;
	}
	
	public override bool Stop() {
		bool stopped = base.Stop();
		
		// The graph is reset only on a successful base stop, but the counters below are reset
		// either way.
		if (stopped)
			accumulatedScoreGraph.ResetAll();
		
		totalTime = 0.0f;
		accumulatedScore = 0.0f;
		currentPeriodAbove50Percent = 0.0f;
		longestPeriodAbove50Percent = 0.0f;
		totalTimeAbove50Percent = 0.0f;
		highSmoothnessTimePeriodCount = 0;
		
		// Refreshing after the reset makes all three boxes show "0".
		GetTimeZoneNumbers();
		
		return stopped;
	}
	
	public override bool Pause() {
		bool paused = base.Pause();
		
		if (paused) {
			// Pause and Resume reach the graph only when the base call succeeded.
			accumulatedScoreGraph.Pause();
		}
		
		return paused;
	}

	public override bool Resume() {
		bool resumed = base.Resume();
		
		if (resumed) {
			accumulatedScoreGraph.Resume();
		}
		
		return resumed;
	}

	public override void AddComment(string commentText) {
		// Comments are passed on to the line graph.
		accumulatedScoreGraph.AddComment(commentText, -1, false);
	}
	
	// ==========
	

	public override void PassOnPostRenderPage() {
		
	}
	
	public override void Destroy() {
		// The base teardown runs first, then the graph's GameObject is destroyed.
		base.Destroy();
		UnityEngine.Object.Destroy(accumulatedScoreGraph.gameObject);
	}
	
	// ==========
	
	protected void GetTimeZoneNumbers() {
		// Values are floored to whole seconds. For example, streaks of 12.7 s and 20.4 s give a
		// longest of "20", a total of "33" from 33.1, and an average of 33.1 / 2 = 16.55, shown as
		// "16".
		timeZoneFirstNumber = Mathf.FloorToInt(longestPeriodAbove50Percent).ToString();
		timeZoneSecondNumber = Mathf.FloorToInt(totalTimeAbove50Percent).ToString();
		// With no streak yet, the average shows "0" instead of dividing by zero.
		timeZoneThirdNumber = highSmoothnessTimePeriodCount > 0 ? Mathf.FloorToInt(totalTimeAbove50Percent / highSmoothnessTimePeriodCount).ToString() : "0";
	}
	
	// Enabled
	
	public override bool Enabled {
		set {
			// The graph's GUI flag changes only when the value actually differs, while the base
			// setter always runs.
			if (Enabled != value)
				accumulatedScoreGraph.GUIEnabled = value;
			
			base.Enabled = value;
		}
	}
	
	public override int GUIDepth {
		get {
			return base.GUIDepth;
		}
		set {
			base.GUIDepth = value;
			// The graph receives the value read back from the base property after assignment,
			// which keeps both depths in step.
			accumulatedScoreGraph.GUIDepth = base.GUIDepth;
		}
	}

	// ==========
}
