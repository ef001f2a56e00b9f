/*
 * Drives a training page with four graphs, three number panels and two hide/show toggle buttons.
 * While running and not paused, PassUpdate reads a device channel each frame and advances the
 * plotted score, the score line's colour, the time spent in low, medium and high zones, and the
 * longest and total streak above the halfway mark. LayoutPage splits the content area into a left
 * column and a row sized by BottomPartPercentY, with sizes set by the two toggles. PassOnGUIPage
 * re-runs that layout when a toggle flips, then draws the panels. Start, Stop, Pause and Resume
 * call the base page first and forward to the graphs only when it accepts; Stop also clears every
 * counter.
 */
using UnityEngine;
using TeldeTix;
using TeldeTix.Mobile;
using TeldeTix.Data;
using TeldeTix.Biofeedback;
using TeldeTix.Localization;
using Screen = TeldeTix.Screen;

[PrimaryFeedbackChannel("HRV")]
public class GraphTrainingPageFFT : GraphTrainingPageBase
{
	/// <summary>
	/// The heart-rate line graph is the only graph that receives comments from AddComment, and its
	/// auto-range button frame, when present, decides where the left toggle sits.
	/// </summary>
	protected HeartRateGraph absHRGraph;
	/// <summary>
	/// Plots accumulatedScore through simulatedMeasurement; its fixed Y axis span also sets how
	/// fast the score changes in PassUpdate.
	/// </summary>
	protected AdvancedLineGraph accumulatedScoreGraph;
	protected HRSpectralGraph FFTGraph;
	/// <summary>
	/// Shows the share of running time spent in each zone; its laid-out GraphRect fixes the band
	/// that the number panels and the left column line up with.
	/// </summary>
	protected BarGraphTraining smoothnessRatioBarGraph;
	
	/// <summary>
	/// Handles returned by AddBar, passed back to SetBarValue to update each bar.
	/// </summary>
	protected object lowSmoothnessRatioBar;
	protected object mediumSmoothnessRatioBar;
	protected object highSmoothnessRatioBar;
	
	/// <summary>
	/// Grows or shrinks on each running frame and is held at zero or above.
	/// </summary>
	protected float accumulatedScore = 0;
	
	/// <summary>
	/// Seconds summed from Time.deltaTime over running, unpaused frames that have a channel value;
	/// this is the divisor for the three zone shares. The streak fields count only time strictly
	/// above 0.5.
	/// </summary>
	protected float totalTime = 0;
	protected float totalTimeAbove50Percent = 0;
	protected float currentPeriodAbove50Percent = 0;
	protected float longestPeriodAbove50Percent = 0;
	protected float lowSmoothnessTime = 0;
	protected float middleSmoothnessTime = 0;
	protected float highSmoothnessTime = 0;
	
	/// <summary>
	/// Fractions of the padded content frame: the height of the row holding the bar graph and
	/// panels, the width of the left column, and the fallback height for both toggle buttons.
	/// </summary>
	const float BottomPartPercentY = 0.49f;
	const float LeftPartPercentX = 0.48f;
	const float TogglePagePartVisibilityButtonPercentHeight = 0.06f;
	
	protected float updateTimer;
	
	
	
	/// <summary>
	/// Panel texts for the longest streak and the total time above the halfway mark, in whole
	/// seconds rounded down by GetTimeZoneNumbers.
	/// </summary>
	protected string timeZoneFirstNumber;
	protected string timeZoneSecondNumber;
	
	/// <summary>
	/// A toggle state of Off or FromOnToOff means its block is shown; both buttons start titled
	/// Hide.
	/// </summary>
	private ToggleButton toggleBottomRightGraphsVisibilityButton = new ToggleButton(false);
	private ToggleButton toggleLeftGraphsVisibilityButton = new ToggleButton(false);
	
	/// <summary>
	/// These readonly fields are reassigned in the constructor, which C# allows; the ratio
	/// description changes when coherence is in use.
	/// </summary>
	readonly String timeZoneNumber1Descr = string.Empty; 
	readonly String timeZoneNumber2Descr = string.Empty;
	readonly String LFHFRatioDescr = "LF / Other";
	
	/// <summary>
	/// LayoutPage fills these rectangles only while the bottom-right block is shown, then converts
	/// them with Calc.RectToGUI for drawing in PassOnGUIPage.
	/// </summary>
	protected Rect timeZoneNumber1Rect = new Rect(0,0,0,0);
	protected Rect timeZoneNumber2Rect = new Rect(0,0,0,0);
	
	protected Rect timeZoneNumber1BgTextureRect = new Rect(0,0,0,0);
	protected Rect timeZoneNumber2BgTextureRect = new Rect(0,0,0,0);
	
	protected Rect timeZoneNumber1DescrRect = new Rect(0,0,0,0);
	protected Rect timeZoneNumber2DescrRect = new Rect(0,0,0,0);
	protected Rect LFHFRatioRect = new Rect(0,0,0,0);
	protected Rect LFHFRatioDescrRect = new Rect(0,0,0,0);
	
	protected Rect LFHFRatioBgTextureRect = new Rect(0,0,0,0);
	
	/// <summary>
	/// Ratio panel text; it is refreshed only while running and not paused, and reset to this value
	/// on Stop.
	/// </summary>
	protected string LFHFRatio = "0.00";
	
	/// <summary>
	/// Spacing is a fraction of frame height; both paddings are fractions of frame width and are
	/// applied to both text styles.
	/// </summary>
	static readonly float graphSpacingPercent = 0.02f;
	static readonly float numbersLeftPaddingPercent = 0.01f;
	static readonly float numbersRightPaddingPercent = 0.01f;
	
	protected Texture numbersBackground;		
	protected GUIStyle numbersTextStyle = new GUIStyle();
	protected GUIStyle numbersDescrTextStyle = new GUIStyle();
	
	/// <summary>
	/// Width of the widest of the three localized descriptions at the description font, measured
	/// once in the constructor; it sets the width of the number panels.
	/// </summary>
	protected float maxDescrWidth;
	protected bool usingCoherence;
	
	/// <summary>
	/// PassUpdate writes the score and a colour into this measurement, and the score graph's line
	/// reads from it.
	/// </summary>
	private TeldeTix.Biofeedback.SimulatedMeasurement simulatedMeasurement;
	
	
	/// <summary>
	/// Five evenly spaced colour stops, running from the lowest value to the highest, blended by
	/// GetColorForHRSmoothness.
	/// </summary>
	protected static readonly Color[] smoothnessColors = new Color[] {
		new Color(0.984f, 0.082f, 0.066f, 1f),
		new Color(1f, 0.549f, 0f, 1f),
		new Color(0.004f, 0.431f, 0.996f, 1f),
		new Color(0.247f, 0.811f, 0.619f, 1f),
		new Color(0.082f, 0.76f, 0.204f, 1f),
	};
	
	
	/// <summary>
	/// Builds every graph and style up front. The order matters: usingCoherence must be read before
	/// the descriptions are final, and maxDescrWidth must be measured after that.
	/// </summary>
	public GraphTrainingPageFFT()
	{
		simulatedMeasurement = new TeldeTix.Biofeedback.SimulatedMeasurement(
			SVClient.instance,
			SVClient.instance.GenericDevice,
			new TeldeTix.Biofeedback.MeasurementInfo
			{
				Id = "WDACSC",
				Name = "Accumulated Score",
				Range = new TeldeTix.Math.Range(0f, float.MaxValue),
				Units = "points",
				ShortUnits = "pts"
			}
		);
		
		// Read only here, so the ratio label and the channel PassUpdate reads stay as chosen for
		// the life of the page.
		usingCoherence = ActiveUser.instance.IsUsingCoherence();
		
		if (usingCoherence)
		{
			LFHFRatioDescr = "Raw Coherence Value";
		}
	
		timeZoneNumber1Descr = "Longest Time " + TeldeTix.Project.Config.Current.SmoothnessWordingAsAdjective + ", sec";
		timeZoneNumber2Descr = "Total Time " + TeldeTix.Project.Config.Current.SmoothnessWordingAsAdjective + ", sec";
		
		
		// Create the absolute HR graph.
		this.absHRGraph = HeartRateGraph.Create(GameObject.Find("/GUI Layout/Line Graphs"), "Main HR Line Graph", HeartRateGraph.Measurement.Smooth);
		// X spans 0 to 120 and Y spans 50 to 90, with the Y labels drawn on the right.
		this.absHRGraph.AxisMin = new Vector2(0f, 50);
		this.absHRGraph.AxisMax = new Vector2(120f, 90f);
		
		this.absHRGraph.LabelText = "Heart Rate";
		this.absHRGraph.DrawBorder = true;
		this.absHRGraph.AxisLabelPrecision = new Vector2(2.0f, 0f);
		this.absHRGraph.ShowYAxisLabelsOnTheRight = true;
		this.absHRGraph.CommentsMinimalInterval = 1f;
		this.absHRGraph.CommentsMinimalIntervalIsAbsolute = false;
		this.absHRGraph.CommentLineColor = new Color(0.905f, 0.807f, 0.286f, 1f); 
		
		// Create the accumulated score graph.
		GameObject gameObj = new GameObject("Accumulated Score Line Graph");
		// Each graph gets its own GameObject under the same layout node and its own camera; the
		// spectral and bar graphs below follow the same pattern.
		GameObject graphView = GameObject.Find("/GUI Layout/Line Graphs");
		gameObj.transform.parent = graphView.transform;
		GraphTrainingPageBase.CreateCameraForTheGraph(gameObj);

		this.accumulatedScoreGraph = gameObj.AddComponent<AdvancedLineGraph>();
		// The line looks up the simulated measurement by its id, so whatever PassUpdate writes to
		// simulatedMeasurement.Data is plotted here.
		GraphLineBase line = LineGraphTraining.CreateLine(this.simulatedMeasurement, this.simulatedMeasurement.Id);
		line.LineWidth = 4;
		line.LineRenderMode = GraphLineBase.RenderMode.GL;
		line.DisabledLineTintColor = this.accumulatedScoreGraph.DisabledGUITintColor;
		
		this.accumulatedScoreGraph.AddLine(line);
		
		// The Y range of -5 to 100 is fixed and has no axis controls. PassUpdate scales the score
		// rate by this 105-point span, so changing it changes how fast the score moves.
		this.accumulatedScoreGraph.AxisMin = new Vector2(0f, -5f);
		this.accumulatedScoreGraph.AxisMax = new Vector2(180f, 100f);
		this.accumulatedScoreGraph.LabelText = "Accumulated " + TeldeTix.Project.Config.Current.SmoothnessWordingCapitalized;
		this.accumulatedScoreGraph.DrawBorder = true;
		this.accumulatedScoreGraph.AxisLabelPrecision = new Vector2(2.0f, 0f);
		this.accumulatedScoreGraph.YAxisRangeMode = LineGraphTraining.AxisRangeMode.Fixed;
		this.accumulatedScoreGraph.HasYAxisControls = false;
		this.accumulatedScoreGraph.ShowAxisLabelsX = true;
		this.accumulatedScoreGraph.ShowAxisLabelsY = false;
		this.accumulatedScoreGraph.AutoAddsPauseMarkers = false;
		
		// Create the FFT spectral graph.
		gameObj = new GameObject("FFT Spectral Graph");
		graphView = GameObject.Find("/GUI Layout/Line Graphs");
		gameObj.transform.parent = graphView.transform;
		GraphTrainingPageBase.CreateCameraForTheGraph(gameObj);

		// The component is added and then looked up by its type name.
		gameObj.AddComponent("HRSpectralGraph");
		this.FFTGraph = (HRSpectralGraph)gameObj.GetComponent("HRSpectralGraph");
		
		// Uses thirty bars. LayoutPage lays this graph out before placing the left toggle whenever
		// it has an auto-range button, because the toggle can be sized from that button's frame.
		this.FFTGraph.FixedBarCount = 30;
		this.FFTGraph.HasToggleAutoRangeButton = true;
		
		// Create the smoothness ratio bar graph.
		gameObj = new GameObject(TeldeTix.Project.Config.Current.SmoothnessWordingCapitalized + " Bar Graph");
		graphView = GameObject.Find("/GUI Layout/Line Graphs");
		gameObj.transform.parent = graphView.transform;
		GraphTrainingPageBase.CreateCameraForTheGraph(gameObj);

		gameObj.AddComponent("BarGraphTraining");
		this.smoothnessRatioBarGraph = (BarGraphTraining)gameObj.GetComponent("BarGraphTraining");
		// The Y axis runs 0 to 100 in %, while PassUpdate passes each bar a zone time divided by
		// totalTime.
		this.smoothnessRatioBarGraph.AxisMin = new Vector2(0f, 0f);
		this.smoothnessRatioBarGraph.AxisMax = new Vector2(1f, 100f);
		this.smoothnessRatioBarGraph.LabelText = "Your Time in Different Zones of " + TeldeTix.Project.Config.Current.SmoothnessWordingCapitalized;
		this.smoothnessRatioBarGraph.DrawBorder = true;
		this.smoothnessRatioBarGraph.XAxisLabelInterval = 1f;
		this.smoothnessRatioBarGraph.AxisLabelPrecision = new Vector2(0.0f, 0f);
		this.smoothnessRatioBarGraph.YAxisUnits = "%";
		this.smoothnessRatioBarGraph.BarSpacingPercent = 0.183f;
		this.smoothnessRatioBarGraph.ShowXGrid = false;
		
		// Bars are added in low, medium, high order, matching the zone tests in PassUpdate.
		lowSmoothnessRatioBar = this.smoothnessRatioBarGraph.AddBar(
			"Low", 
			string.Empty, 
			new Color(1f, 1f, 0f, 1f),
			new Color(0.847f, 0.239f, 0f, 1f),
			true
			);
			
		mediumSmoothnessRatioBar = this.smoothnessRatioBarGraph.AddBar(
			"Medium",
			"Med.", 
			new Color(0.325f, 0.89f, 0.957f, 1f),
			new Color(0.039f, 0f, 0.698f, 1f), 
			true
			);
			
		highSmoothnessRatioBar = this.smoothnessRatioBarGraph.AddBar(
			"High", 
			string.Empty, 
			new Color(0.624f, 0.957f, 0.298f, 1f), 
			new Color(0.003f, 0.557f, 0.173f, 1f), 
			true
			);
		
		// Both styles overflow rather than clip and are anchored right, so each number and its
		// description line up at the panel's right padding.
		numbersTextStyle.font = Calc.DefaultFontProvider.GetFont(Screen.AdjustFontSize(22));
		numbersTextStyle.normal.textColor = Color.white;
		numbersTextStyle.clipping = TextClipping.Overflow;
		numbersTextStyle.alignment = TextAnchor.LowerRight;
		
		numbersDescrTextStyle.font = Calc.DefaultFontProvider.GetFont(Screen.AdjustFontSize(10));
		numbersDescrTextStyle.normal.textColor = Color.black;
		numbersDescrTextStyle.clipping = TextClipping.Overflow;
		numbersDescrTextStyle.alignment = TextAnchor.UpperRight;
		
		// The longest description decides panel width, so a longer translation widens the panels
		// and narrows the bar graph.
		maxDescrWidth = Mathf.Max(numbersDescrTextStyle.CalcSize(new GUIContent(LFHFRatioDescr.LocalizedValue)).x, Mathf.Max(numbersDescrTextStyle.CalcSize(new GUIContent(timeZoneNumber1Descr.LocalizedValue)).x, numbersDescrTextStyle.CalcSize(new GUIContent(timeZoneNumber2Descr.LocalizedValue)).x));
		
		// Fills the number texts with "0" before any data arrives.
		GetTimeZoneNumbers();
		
		numbersBackground = Resources.Load<Texture>("Mobile/Textures/single_number_bg");
		
		this.toggleLeftGraphsVisibilityButton.Title = "Hide";
		this.toggleLeftGraphsVisibilityButton.ButtonKind = ToggleButton.Kind.LeftRight;
		
		this.toggleBottomRightGraphsVisibilityButton.Title = "Hide";
		this.toggleBottomRightGraphsVisibilityButton.ButtonKind = ToggleButton.Kind.UpDown;
	}
	
	/// <summary>
	/// Lays the page out in dependency order. The bar graph goes first, because its GraphRect fixes
	/// the band. The score graph is stretched to that band, and the number panels split it into
	/// thirds. Next comes the right toggle, which sets where the spectral graph starts, then the
	/// left toggle beside whichever auto-range button exists. Graphs that wait on the toggle frame
	/// are laid out last.
	/// </summary>
	protected override void LayoutPage()
	{
		Rect frame = this.contentRect;
		// The margin on every side is 2% of content height; a 600-high frame gives 12 per side and
		// leaves 576 of height.
		float spacing = GraphTrainingPageFFT.graphSpacingPercent * frame.height;
		
		frame.x += spacing;
		frame.y += spacing;
		frame.width -= 2f * spacing;
		frame.height -= 2f * spacing;
		
		ToggleButton.ToggleStateType toggleState = this.toggleLeftGraphsVisibilityButton.ToggleState;
		// The single | on two bools gives the same result as ||; any state other than these two
		// hides the block.
		bool showLeftGraphs = (toggleState == ToggleButton.ToggleStateType.FromOnToOff | toggleState == ToggleButton.ToggleStateType.Off);
		
		toggleState = this.toggleBottomRightGraphsVisibilityButton.ToggleState;
		bool showRightBottomGraphs = (toggleState == ToggleButton.ToggleStateType.FromOnToOff | toggleState == ToggleButton.ToggleStateType.Off);
		
		Rect leftGraphRect = frame;
        leftGraphRect.width = LeftPartPercentX * frame.width;
		
		// The row spans what the left column leaves, minus one spacing, or the full width when the
		// column is hidden, and it is right-aligned to the frame.
		Rect wideBottomGraphRect = frame;
			wideBottomGraphRect.height = BottomPartPercentY  * frame.height;
			
		if (showLeftGraphs)
		{
			wideBottomGraphRect.width = frame.width - (leftGraphRect.width + spacing);
		}
		
		wideBottomGraphRect.x = frame.x + frame.width - wideBottomGraphRect.width;
		
		Rect smallBottomGraphRect = wideBottomGraphRect;
		
		if (showRightBottomGraphs)
		{
			// Padding is reset from frame width on every layout, so panel width equals
			// maxDescrWidth plus 2% of frame width.
			numbersDescrTextStyle.padding.right = (int)(numbersRightPaddingPercent * frame.width);
			numbersTextStyle.padding.right = numbersDescrTextStyle.padding.right;
			
			numbersDescrTextStyle.padding.left = (int)(numbersLeftPaddingPercent * frame.width);
			numbersTextStyle.padding.left = numbersDescrTextStyle.padding.left;
			
			
			LFHFRatioBgTextureRect.x = wideBottomGraphRect.x;
			LFHFRatioBgTextureRect.width = maxDescrWidth + numbersTextStyle.padding.left + numbersTextStyle.padding.right;
			
			// The bar graph takes the rest of the band to the right of the panels, after one
			// spacing.
			smallBottomGraphRect.x = LFHFRatioBgTextureRect.x + LFHFRatioBgTextureRect.width + spacing;
			smallBottomGraphRect.width = wideBottomGraphRect.x + wideBottomGraphRect.width - smallBottomGraphRect.x;
			
			// After Layout, the bar graph's actual GraphRect, widened back to the full row,
			// becomes the band that the panels and the right toggle align with.
			smoothnessRatioBarGraph.Layout(smallBottomGraphRect);
			smallBottomGraphRect = smoothnessRatioBarGraph.GraphRect;
			smallBottomGraphRect.x = wideBottomGraphRect.x;
			smallBottomGraphRect.width = wideBottomGraphRect.width;			
		}
		
		if (showLeftGraphs)
		{
			Rect fullLeftGraphRect = leftGraphRect;
			if (showRightBottomGraphs)
			{
				// With the right block shown, the score graph runs to the band's far edge so both
				// columns end together; otherwise it takes the plain row height.
				fullLeftGraphRect.height = smallBottomGraphRect.y + smallBottomGraphRect.height - fullLeftGraphRect.y;
			} 
			else
			{
				fullLeftGraphRect.height = wideBottomGraphRect.height;
			}
			
			accumulatedScoreGraph.Layout(fullLeftGraphRect);
		
			if (!showRightBottomGraphs)
			{
				// Without the bar graph, the score graph's rect defines the band instead.
				smallBottomGraphRect = accumulatedScoreGraph.GraphRect;
				smallBottomGraphRect.x = wideBottomGraphRect.x;
				smallBottomGraphRect.width = wideBottomGraphRect.width;
			}	
		}
		
		if (showRightBottomGraphs)
		{
			LFHFRatioBgTextureRect.y = smallBottomGraphRect.y;
			// The band is split into three equal cells for the ratio and the two streak numbers.
			// Number 2's labels go in the middle cell and number 1's in the last. Their
			// backgrounds share one texture, so the cell order only shows in the labels.
			LFHFRatioBgTextureRect.height = smallBottomGraphRect.height / 3f;
			
			timeZoneNumber1BgTextureRect = LFHFRatioBgTextureRect;
				timeZoneNumber1BgTextureRect.y += timeZoneNumber1BgTextureRect.height;
			
			
			timeZoneNumber2BgTextureRect = timeZoneNumber1BgTextureRect;
				timeZoneNumber2BgTextureRect.y += timeZoneNumber2BgTextureRect.height;
			
			
			LFHFRatioDescrRect = LFHFRatioBgTextureRect;
			// The split point centres a strip of both line heights in the cell and cuts it one
			// description line in. Example: with a cell of 90, a description line of 12 and a
			// number line of 26, the split is 45 - 19 + 12 = 38, leaving 52 for the number.
			float heightSubtract = LFHFRatioDescrRect.y + LFHFRatioDescrRect.height / 2f - (numbersDescrTextStyle.lineHeight + numbersTextStyle.lineHeight) / 2f + numbersDescrTextStyle.lineHeight;
			LFHFRatioDescrRect.height = heightSubtract - LFHFRatioDescrRect.y;
			
			LFHFRatioRect = LFHFRatioBgTextureRect;
			LFHFRatioRect.y = LFHFRatioDescrRect.y + LFHFRatioDescrRect.height;
			LFHFRatioRect.height -= LFHFRatioDescrRect.height;
			
			timeZoneNumber2DescrRect = LFHFRatioDescrRect;
			timeZoneNumber2DescrRect.y += LFHFRatioBgTextureRect.height;
			
			timeZoneNumber2Rect = LFHFRatioRect;
			timeZoneNumber2Rect.y += LFHFRatioBgTextureRect.height;
				
			timeZoneNumber1DescrRect = timeZoneNumber2DescrRect;
			timeZoneNumber1DescrRect.y += LFHFRatioBgTextureRect.height;
			
			timeZoneNumber1Rect = timeZoneNumber2Rect;
			timeZoneNumber1Rect.y += LFHFRatioBgTextureRect.height;		
			
				
			// Every panel rect was computed in the same space as the graph rects, so each is
			// converted here for GUI drawing.
			timeZoneNumber1Rect					= Calc.RectToGUI(timeZoneNumber1Rect 				);	 
			timeZoneNumber2Rect					= Calc.RectToGUI(timeZoneNumber2Rect 				);	 
			timeZoneNumber1DescrRect			= Calc.RectToGUI(timeZoneNumber1DescrRect 			);		 
			timeZoneNumber2DescrRect			= Calc.RectToGUI(timeZoneNumber2DescrRect 			);		 
			LFHFRatioRect 						= Calc.RectToGUI(LFHFRatioRect 						);	 
			LFHFRatioDescrRect 					= Calc.RectToGUI(LFHFRatioDescrRect 				);		 
			timeZoneNumber1BgTextureRect 		= Calc.RectToGUI(timeZoneNumber1BgTextureRect 		);		 
			timeZoneNumber2BgTextureRect 		= Calc.RectToGUI(timeZoneNumber2BgTextureRect 		);		 
			LFHFRatioBgTextureRect 				= Calc.RectToGUI(LFHFRatioBgTextureRect 			);		 
		}
			       
		Rect buttonFrame = new Rect();
		buttonFrame.width = wideBottomGraphRect.width;
		
		// Stays null unless the score graph is shown and has an auto-range button; when set, the
		// right toggle matches that button's height so the two sit in line.
		Rect? smallAutoRangeButtonFrame = null;
		
		if (showLeftGraphs && accumulatedScoreGraph.HasToggleAutoRangeButton)
		{
			smallAutoRangeButtonFrame = Calc.RectToGUI(accumulatedScoreGraph.ToggleAutoRangeButtonFrame);
		}
		
		if (smallAutoRangeButtonFrame != null)
		{
			var smallAutoRangeButtonFrameValue = smallAutoRangeButtonFrame.Value;
			buttonFrame.height = smallAutoRangeButtonFrameValue.height;
			this.toggleBottomRightGraphsVisibilityButton.AutoFitsByHeight = true;
		}
		else
		{
			buttonFrame.height = GraphTrainingPageFFT.TogglePagePartVisibilityButtonPercentHeight * frame.height;
			this.toggleBottomRightGraphsVisibilityButton.AutoFitsByHeight = false;
		}

		this.toggleBottomRightGraphsVisibilityButton.Frame = buttonFrame;

		Vector2 toggleBottomRightGraphsVisibilityButtonPosition = new Vector2();
		// The Y position is found by subtracting from Screen.Height. It aligns with the score
		// graph's auto-range button when there is one, otherwise it sits one spacing past the
		// band; when the block is hidden it is placed at the band's start.
		toggleBottomRightGraphsVisibilityButtonPosition.x = smallBottomGraphRect.x;
		
		if (showRightBottomGraphs)
		{
			if (smallAutoRangeButtonFrame != null)
			{
				var smallAutoRangeButtonFrameValue = smallAutoRangeButtonFrame.Value;
				toggleBottomRightGraphsVisibilityButtonPosition.y = smallAutoRangeButtonFrameValue.y;
			}
			else
			{
				toggleBottomRightGraphsVisibilityButtonPosition.y = Screen.Height - (smallBottomGraphRect.y + smallBottomGraphRect.height + spacing) - this.toggleBottomRightGraphsVisibilityButton.Bounds.height;
			}
		}
		else
		{
			toggleBottomRightGraphsVisibilityButtonPosition.y = Screen.Height - smallBottomGraphRect.y - this.toggleBottomRightGraphsVisibilityButton.Bounds.height;
		}
		
		this.toggleBottomRightGraphsVisibilityButton.Position = toggleBottomRightGraphsVisibilityButtonPosition;
		
		Rect graphFFTRect = wideBottomGraphRect;
		// The spectral graph begins where the right toggle sits, converted back from GUI space,
		// and runs to the frame's far edge, so moving the toggle resizes it.
		graphFFTRect.y = Screen.Height - toggleBottomRightGraphsVisibilityButtonPosition.y;
	    graphFFTRect.height = (frame.height - (graphFFTRect.y - frame.y));
		
		Rect? toggleAutoRangeButtonFrame = null;
		
		// The heart-rate graph fills the space from past the score graph, plus one spacing, to the
		// frame edge; it is laid out here because the left toggle needs its button frame.
		if (showLeftGraphs && absHRGraph.HasToggleAutoRangeButton)
		{
			leftGraphRect.y = accumulatedScoreGraph.GraphRect.y + accumulatedScoreGraph.GraphRect.height + spacing;
			leftGraphRect.height = frame.y + frame.height - leftGraphRect.y;
			
			absHRGraph.Layout(leftGraphRect);
			
			toggleAutoRangeButtonFrame = Calc.RectToGUI(absHRGraph.ToggleAutoRangeButtonFrame);
		}
		
		if (FFTGraph.HasToggleAutoRangeButton)
		{
			FFTGraph.Layout(graphFFTRect);
			
			// When both graphs have a button, the heart-rate graph's button wins.
			if (toggleAutoRangeButtonFrame == null)
				toggleAutoRangeButtonFrame = Calc.RectToGUI(FFTGraph.ToggleAutoRangeButtonFrame);
		}

		
		if (toggleAutoRangeButtonFrame != null)
		{
			var toggleAutoRangeButtonFrameValue = toggleAutoRangeButtonFrame.Value;
			
			// The toggle runs from the left edge up to the auto-range button, so the two never
			// overlap.
			buttonFrame.width = toggleAutoRangeButtonFrameValue.x - leftGraphRect.x;
			buttonFrame.height = toggleAutoRangeButtonFrameValue.height;
			this.toggleLeftGraphsVisibilityButton.AutoFitsByHeight = true;
		}
		else
		{
			buttonFrame.width = frame.width;
			buttonFrame.height = GraphTrainingPageFFT.TogglePagePartVisibilityButtonPercentHeight * frame.height;
			this.toggleLeftGraphsVisibilityButton.AutoFitsByHeight = false;
		}

		buttonFrame.x = (showLeftGraphs ? leftGraphRect.x : graphFFTRect.x);
		
		if (toggleAutoRangeButtonFrame != null)
		{
			var toggleAutoRangeButtonFrameValue = toggleAutoRangeButtonFrame.Value;
			buttonFrame.y = toggleAutoRangeButtonFrameValue.y;
		}
		else if (showLeftGraphs) 
		{
			buttonFrame.y = Screen.Height - (leftGraphRect.y + leftGraphRect.height);
		}
		else
		{
			buttonFrame.y = Screen.Height - (graphFFTRect.y + graphFFTRect.height);
		}

		this.toggleLeftGraphsVisibilityButton.Frame = buttonFrame;
		
		// Without its own button, the heart-rate graph is laid out last and ends one spacing
		// before the left toggle.
		if (showLeftGraphs && !absHRGraph.HasToggleAutoRangeButton)
		{
			leftGraphRect.y = accumulatedScoreGraph.GraphRect.y + accumulatedScoreGraph.GraphRect.height + spacing;
			leftGraphRect.height = Screen.Height - (buttonFrame.y + buttonFrame.height + spacing) - leftGraphRect.y;
			
			absHRGraph.Layout(leftGraphRect);
		}
		
		if (!FFTGraph.HasToggleAutoRangeButton)
		{
		 	FFTGraph.Layout(graphFFTRect);
		}
	}
	
	
	/// <summary>
	/// On each GUI pass, both toggles first handle input. A flip changes the button's title and its
	/// graphs' visibility, and the page is laid out again before drawing so this pass already uses
	/// the new rects.
	/// </summary>
	protected override void PassOnGUIPage()
	{
		bool layoutNeeded = false;
		
		// OnGUI must run before ToggleState is read, so a click in this pass is seen at once.
		this.toggleBottomRightGraphsVisibilityButton.OnGUI();
		
		ToggleButton.ToggleStateType toggleState = this.toggleBottomRightGraphsVisibilityButton.ToggleState;
		if (toggleState == ToggleButton.ToggleStateType.FromOnToOff)
		{
			layoutNeeded = true;
			this.toggleBottomRightGraphsVisibilityButton.Title = "Hide";
			this.smoothnessRatioBarGraph.Visible = true;
		}
		else if (toggleState == ToggleButton.ToggleStateType.FromOffToOn)
		{
			layoutNeeded = true;
			this.toggleBottomRightGraphsVisibilityButton.Title = "Show";
			this.smoothnessRatioBarGraph.Visible = false;
		}
		
		// Read after OnGUI, so the panels disappear in the same pass as the toggle flips.
		bool showRightBottomGraphs = (toggleState == ToggleButton.ToggleStateType.FromOnToOff | toggleState == ToggleButton.ToggleStateType.Off);
		
		this.toggleLeftGraphsVisibilityButton.OnGUI();
		
		toggleState = this.toggleLeftGraphsVisibilityButton.ToggleState;
		if (toggleState == ToggleButton.ToggleStateType.FromOnToOff)
		{
			layoutNeeded = true;
			this.toggleLeftGraphsVisibilityButton.Title = "Hide";
			this.absHRGraph.Visible = true;
			this.accumulatedScoreGraph.Visible = true; 
		}
		else if (toggleState == ToggleButton.ToggleStateType.FromOffToOn)
		{
			layoutNeeded = true;
			this.toggleLeftGraphsVisibilityButton.Title = "Show";
			this.absHRGraph.Visible = false;
			this.accumulatedScoreGraph.Visible = false; 
		}
		
		
		if (layoutNeeded)
		{
			// Runs only on a flip; otherwise the rects from the previous layout are reused.
			this.LayoutPage();
		}
		
		
		if (showRightBottomGraphs)
		{
			GUI.DrawTexture(timeZoneNumber1BgTextureRect, numbersBackground);
			GUI.DrawTexture(timeZoneNumber2BgTextureRect, numbersBackground);
			GUI.DrawTexture(LFHFRatioBgTextureRect, numbersBackground);
			
			GUI.Label(timeZoneNumber1Rect, timeZoneFirstNumber, numbersTextStyle);
			GUI.Label(timeZoneNumber1DescrRect, timeZoneNumber1Descr.LocalizedValue, numbersDescrTextStyle);
			
			GUI.Label(timeZoneNumber2Rect, timeZoneSecondNumber, numbersTextStyle);
			GUI.Label(timeZoneNumber2DescrRect, timeZoneNumber2Descr.LocalizedValue, numbersDescrTextStyle);
			
			GUI.Label(LFHFRatioRect, LFHFRatio, numbersTextStyle);
			GUI.Label(LFHFRatioDescrRect, LFHFRatioDescr.LocalizedValue, numbersDescrTextStyle);
		}
	}
	
	static protected Color GetColorForHRSmoothness(float rangedValue)
	{
		rangedValue = Mathf.Clamp01(rangedValue);		
		
		Color c = Color.clear;
				
		
		// Clamps the value to 0..1, then blends within one of four segments, each 0.25 wide.
		// Example: 0.6 gives index 2 and t = (0.6 - 0.5) * 4 = 0.4, which blends between stops 2
		// and 3.
		float bias = 1f/(GraphTrainingPageFFT.smoothnessColors.Length - 1);
		int index = Mathf.FloorToInt(rangedValue / bias);

		// At exactly 1.0 the index would be 4, past the last segment, so it steps back to 3 with t
		// = 1, giving the last colour.
		if (index >= GraphTrainingPageFFT.smoothnessColors.Length - 1)
			index--;

		c = Color.Lerp(GraphTrainingPageFFT.smoothnessColors[index], GraphTrainingPageFFT.smoothnessColors[index + 1], (rangedValue - (float)index * bias) * (GraphTrainingPageFFT.smoothnessColors.Length - 1));
		
		return c;
	}
	
	protected void GetTimeZoneNumbers()
	{
		// Fractional seconds are dropped, so 12.9 becomes "12".
		timeZoneFirstNumber = Mathf.FloorToInt(longestPeriodAbove50Percent).ToString();
		timeZoneSecondNumber = Mathf.FloorToInt(totalTimeAbove50Percent).ToString();
	}
	
	public override void PassUpdate()
	{
		// The score and zone work needs a connection plus both the measurement and the data
		// channel for the same id. The ratio panel below needs only the connection.
		bool deviceIsConnected = SVClient.instance != null && SVClient.instance.IsConnected();
		
		if (deviceIsConnected)
		{
			Measurement measurement = SVClient.instance.FindMeasurement("WDHRVLFP");
			IDataChannel dataChannel = SVClient.instance.GenericDevice.GetDataChannel("WDHRVLFP");
			
			if (simulatedMeasurement != null && dataChannel != null && measurement != null)
			{
				float animationValue;
				
				if (dataChannel.Data.HasValue)
				{
					// The value is clamped into the measurement's range; the thresholds below read
					// it on a 0-to-1 scale.
					animationValue = measurement.Range.Clamp(dataChannel.Data.Value);
					
					Vector2 axisMax = accumulatedScoreGraph.AxisMax;
					// The rate is the axis span divided by 300, per second, scaled from -1 to +1
					// by the value. Example: a span of 105 gives 0.35 points per second; 0.75 adds
					// 0.175 per second, 0.25 removes the same, and 0.5 holds still.
					float increasingBy = (axisMax.y - accumulatedScoreGraph.AxisMin.y) / 300f * Time.deltaTime;
					increasingBy *= (animationValue - 0.5f) * 2f;
					if (this.isRunning && !this.isPaused)
						accumulatedScore += increasingBy;
					
					if (accumulatedScore < 0f)
					{
						accumulatedScore = 0f;
					}
					
					// Written on every frame with data, paused frames included, so the line keeps
					// receiving the current score.
					simulatedMeasurement.Data = accumulatedScore;
					simulatedMeasurement.Color = GetColorForHRSmoothness(animationValue);
					
					// The colour keeps moving while paused or stopped. The score above, the zone
					// times and streaks are gated on running and not paused.
					if (this.isRunning && !this.isPaused)
					{
						// totalTime grows before the divisions below, so it is above zero there
						// whenever deltaTime is.
						totalTime += Time.deltaTime;
						
						// Below 0.5 counts as low, from 0.5 up to below 0.75 as medium, and the
						// rest as high; the three shares sum to 1.
						if (animationValue < 0.5f)
						{
							lowSmoothnessTime += Time.deltaTime;
						}
						else if (animationValue < 0.75f)
						{
							middleSmoothnessTime += Time.deltaTime;
						}
						else
						{
							highSmoothnessTime += Time.deltaTime;
						}
						
						smoothnessRatioBarGraph.SetBarValue(lowSmoothnessRatioBar, lowSmoothnessTime / totalTime);
						smoothnessRatioBarGraph.SetBarValue(mediumSmoothnessRatioBar, middleSmoothnessTime / totalTime);
						smoothnessRatioBarGraph.SetBarValue(highSmoothnessRatioBar, highSmoothnessTime / totalTime);
						
						// The test is strictly above 0.5, so a value of exactly 0.5 counts as
						// medium time but ends the streak.
						if (animationValue > 0.5f)
						{
							totalTimeAbove50Percent += Time.deltaTime;
							currentPeriodAbove50Percent += Time.deltaTime;
							
							// It only ever grows until Stop.
							if (currentPeriodAbove50Percent > longestPeriodAbove50Percent)
							{
								longestPeriodAbove50Percent = currentPeriodAbove50Percent;
							}

						}
						else
						{
							currentPeriodAbove50Percent = 0f;
						}
		
						// Also refreshed on Stop only, so the shown numbers stand still while
						// paused.
						GetTimeZoneNumbers();
					}
				}
			}
			
			if (this.isRunning && !this.isPaused)
			{
				// The ratio panel follows the channel that matches the description chosen in the
				// constructor; when that channel has no value, the previous text stays.
				if (usingCoherence)
				{
					IDataChannel lfHfRatio = SVClient.instance.GenericDevice.GetDataChannel("WDZ42");

					if (lfHfRatio != null && lfHfRatio.Data.HasValue)
					{
						string format = Calc.GetPrecisionString(2);
						// The precision suffix is wrapped into a single composite format item for
						// string.Format.
						format = "{0" + format + "}";
						
						LFHFRatio = string.Format(format, lfHfRatio.Data.Value);
					}
				}
				else
				{
					IDataChannel lfHfRatio = SVClient.instance.GenericDevice.GetDataChannel("WDHRVLFPABS");

					if (lfHfRatio != null && lfHfRatio.Data.HasValue)
					{
						string format = Calc.GetPrecisionString(2);
						format = "{0" + format + "}";
						
						LFHFRatio = string.Format(format, lfHfRatio.Data.Value);
					}
				}
			}
		}
	}
	
	public override bool Start(float startTime = 0f)
	{
		// The base decides whether the page can start. The graphs run only if it did, and all but
		// the spectral graph take the same start time.
		bool result = base.Start(startTime);
		
		if (result)
		{
			this.absHRGraph.Run(startTime);
			this.accumulatedScoreGraph.Run(startTime);
			this.FFTGraph.Run();
		}
		
		return result;
	}

	
	public override bool Stop()
	{
		// Counters and texts are cleared even if base.Stop refuses; only the graph resets depend
		// on its result.
		bool result = base.Stop();
		
		if (result)
		{
			this.absHRGraph.ResetAll();
			this.accumulatedScoreGraph.ResetAll();
			this.FFTGraph.ResetAll();
			this.smoothnessRatioBarGraph.ResetAll();
		}
		
		totalTime = 0f;
		lowSmoothnessTime = 0f;
		middleSmoothnessTime = 0f;
		highSmoothnessTime = 0f;
		accumulatedScore = 0f;
		currentPeriodAbove50Percent = 0;
		longestPeriodAbove50Percent = 0;
		totalTimeAbove50Percent = 0;
		
		LFHFRatio = "0.00";
		
		GetTimeZoneNumbers();
		
		return result;
	}

	public override bool Pause()
	{
		// Forwarded to the three time-based graphs; the bar graph is fed only from PassUpdate,
		// which already skips paused frames.
		bool result = base.Pause();
		
		if (result)
		{
			this.absHRGraph.Pause();
			this.accumulatedScoreGraph.Pause();
			this.FFTGraph.Pause();
		}
		
		return result;
	}

	
	public override bool Resume()
	{
		bool result = base.Resume();
		
		if (result)
		{
			this.absHRGraph.Resume();
			this.accumulatedScoreGraph.Resume();
			this.FFTGraph.Resume();
		}
		
		return result;
	}

	
	public override void AddComment(string commentText)
	{
		// Comments go only to the heart-rate graph.
		this.absHRGraph.AddComment(commentText, -1f, false);
	}
	
	public override void PassOnPostRenderPage()
	{
	}
	
	public override void Destroy()
	{
		base.Destroy();
		
		// Each graph is destroyed with its whole GameObject, together with the camera created for it.
		GameObject.Destroy(this.absHRGraph.gameObject);
		GameObject.Destroy(this.accumulatedScoreGraph.gameObject);
		GameObject.Destroy(this.FFTGraph.gameObject);
		GameObject.Destroy(this.smoothnessRatioBarGraph.gameObject);
	}
	
	public override bool Enabled 
	{ 
		set 
		{
			// The graphs are touched only on an actual change, but base.Enabled is set every time.
			if (base.Enabled != value)
			{
				this.absHRGraph.GUIEnabled = value;
				this.accumulatedScoreGraph.GUIEnabled = value;
				this.FFTGraph.GUIEnabled = value;
				this.smoothnessRatioBarGraph.GUIEnabled = value;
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
			
			// The graphs copy whatever the base stored after the set, not the raw value.
			this.absHRGraph.GUIDepth = base.GUIDepth;
			this.accumulatedScoreGraph.GUIDepth = base.GUIDepth;
			this.FFTGraph.GUIDepth = base.GUIDepth;
			this.smoothnessRatioBarGraph.GUIDepth = base.GUIDepth;
		}
	}
}
