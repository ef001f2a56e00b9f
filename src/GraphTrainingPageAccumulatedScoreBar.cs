/*
 * Shows a bar graph of how a training session's time splits across low, medium and high ranges of
 * a clamped biofeedback reading. The constructor picks the HRV or SimpleHRV channel set, creates a
 * simulated accumulated-score measurement, and builds and styles the bar graph under the shared
 * graph container. On each PassUpdate that is connected, running and not paused, the frame's
 * Time.deltaTime goes into one of three buckets. Each bar is then set to its bucket's share of the
 * total time. Stop clears the counters, and Layout, Enabled, GUIDepth and Destroy are passed on to
 * the graph.
 */
using System;
using UnityEngine;
using TeldeTix;

public class GraphTrainingPageAccumulatedScoreBar : GraphTrainingPageBase {
	// UI
	protected BarGraphTraining smoothnessRatioBarGraph;
	/// <summary>
	/// Handles returned by AddBar in the constructor. PassUpdate passes them back to SetBarValue to
	/// choose which bar changes.
	/// </summary>
	protected object lowSmoothnessRatioBar = null;
	protected object mediumSmoothnessRatioBar = null;
	protected object highSmoothnessRatioBar = null;
	private static readonly float accumulatedScoreGraphPercentY = 0.98f; // Percent of full height.
	private static readonly float accumulatedScoreGraphPercentX = 0.48f; // Percent of full width.
	/// <summary>
	/// LayoutPage multiplies this by the content height alone and uses the result as the inset on
	/// all four sides.
	/// </summary>
	private static readonly float graphSpacingPercent = 0.02f; // Percent of full width & height. (Creates uniform spacing around UI elements.)
	
	// Data
	protected float accumulatedScore = 0.0f;
	
	/// <summary>
	/// Seconds of running, unpaused time with valid data. It is the denominator for every bar value
	/// and is reset by Stop.
	/// </summary>
	protected float totalTime = 0.0f;
	protected float totalTimeAbove50Percent = 0.0f;
	protected float currentPeriodAbove50Percent = 0.0f;
	protected float longestPeriodAbove50Percent = 0.0f;
	protected int highSmoothnessTimePeriodCount = 0;
	/// <summary>
	/// Each frame that adds to totalTime also adds the same delta to exactly one of these, so their
	/// sum equals totalTime and the three bar fractions add up to 1.
	/// </summary>
	protected float lowSmoothnessTime = 0.0f;
	protected float middleSmoothnessTime = 0.0f;
	protected float highSmoothnessTime = 0.0f;
	
	protected float updateTimer = 0.0f;
	
	/// <summary>
	/// Created once in the constructor with a range from zero to float.MaxValue. PassUpdate here
	/// only checks it for null before reading the live measurement.
	/// </summary>
	private TeldeTix.Biofeedback.SimulatedMeasurement simulatedMeasurement;
	
	/// <summary>
	/// Five stops spaced 0.25 apart over 0 to 1, blended by GetColorForHRSmoothness.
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
	// Number Box - Numers:
	protected GUIStyle numbersTextStyle = new GUIStyle();
	protected GUIStyle numbersDescrTextStyle = new GUIStyle();
	private static readonly float numbersLeftPaddingPercent = 0.01f;
	private static readonly float numbersRightPaddingPercent = 0.01f;
	protected float maxDescrWidth;
	
	// ==========
	
	// Constructor
	
	public GraphTrainingPageAccumulatedScoreBar() : base() {
		
		// Any feedback setting other than SimpleHRV falls back to the HRV channel set. The set is
		// loaded only when the client reports that feedback class as active.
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
		
		// The graph gets its own GameObject under the shared container. GameObject.Find returns
		// null when that path is missing, so the parent assignment below needs it to exist.
		GameObject barGraph = new GameObject(TeldeTix.Project.Config.Current.SmoothnessWordingCapitalized + " Bar Graph");
		GameObject graphsParent = GameObject.Find("/GUI Layout/Line Graphs");
		barGraph.transform.parent = graphsParent.transform;
		CreateCameraForTheGraph(barGraph);
		
		// The component is added by type name and fetched back by the same name, so the cast
		// depends on that name resolving to BarGraphTraining.
		barGraph.AddComponent("BarGraphTraining");
		smoothnessRatioBarGraph = (BarGraphTraining)barGraph.GetComponent("BarGraphTraining");
		
		smoothnessRatioBarGraph.AxisMin = new Vector2(0.0f, 0.0f);
		// The Y axis runs to 100 with "%" units; SetBarValue takes fractions from 0 to 1, which the bar graph maps onto the axis.
		smoothnessRatioBarGraph.AxisMax = new Vector2(1.0f, 100.0f);
		smoothnessRatioBarGraph.LabelText = "Your Time in Different Zones of " + TeldeTix.Project.Config.Current.SmoothnessWordingCapitalized;
		smoothnessRatioBarGraph.DrawBorder = true;
		smoothnessRatioBarGraph.XAxisLabelInterval = 1.0f;
		smoothnessRatioBarGraph.AxisLabelPrecision = new Vector2(0, 0);
		smoothnessRatioBarGraph.YAxisUnits = "%";
		smoothnessRatioBarGraph.BarSpacingPercent = 0.183f;
		smoothnessRatioBarGraph.ShowXGrid = false;
		
		lowSmoothnessRatioBar = smoothnessRatioBarGraph.AddBar("Low", "", new Color(1.000f, 1.000f, 0.000f), new Color(0.847f, 0.239f, 0.000f), true);
		mediumSmoothnessRatioBar = smoothnessRatioBarGraph.AddBar("Medium", "Med.", new Color(0.325f, 0.890f, 0.957f), new Color(0.039f, 0.000f, 0.698f), true);
		highSmoothnessRatioBar = smoothnessRatioBarGraph.AddBar("High", "", new Color(0.624f, 0.957f, 0.298f), new Color(0.003f, 0.557f, 0.173f), true);
		
		// Number + Description Boxes
		
		numbersTextStyle.font = TeldeTix.Mobile.Calc.DefaultFontProvider.GetFont(
			TeldeTix.Screen.AdjustFontSize(22));
		numbersTextStyle.normal.textColor = Color.white;
		numbersTextStyle.clipping = TextClipping.Overflow;
		numbersTextStyle.alignment = TextAnchor.LowerRight;
		
		numbersDescrTextStyle.font = TeldeTix.Mobile.Calc.DefaultFontProvider.GetFont(
			TeldeTix.Screen.AdjustFontSize(10));
		numbersDescrTextStyle.normal.textColor = Color.black;
		numbersDescrTextStyle.clipping = TextClipping.Overflow;
		numbersDescrTextStyle.alignment = TextAnchor.UpperRight;
		
		numbersBackground = Resources.Load<Texture>("Mobile/Textures/single_number_bg");
	}
	
	// ==========
	
	// Custom
	
	protected static Color GetColorForHRSmoothness( float rangedValue )
	{
		// Out-of-range inputs are clamped first, so they get the end colours.
		rangedValue = Mathf.Clamp01( rangedValue );
		// With five colours the step is 0.25. For 0.6 the floor index is 2 and the blend factor is
		// (0.6 - 0.5) * 4 = 0.4 between colours 2 and 3. For 1.0 the index 4 is stepped back to 3,
		// and factor 1 gives the last colour without reading past the array.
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
		// contentRect is the inherited field and is changed in place, so the rest of this method
		// uses the inset rectangle.
		contentRect.y += spacing;
		contentRect.width -= 2 * spacing;
		contentRect.height -= 2 * spacing;
		
		// Graph frame
		//
		Rect graphFrame = new Rect(contentRect);
		// With an inset rect of 780 by 480 and spacing 10, the frame becomes 770 wide and 470.4
		// tall at the inset origin.
		graphFrame.height = accumulatedScoreGraphPercentY * contentRect.height;
		graphFrame.width = contentRect.width - spacing;
		
		// UI
		smoothnessRatioBarGraph.Layout(graphFrame);
	}
	
	/// <summary>
	/// This page adds no IMGUI drawing of its own.
	/// </summary>
	protected override void PassOnGUIPage() {
	}
	
	// ==========
	
	// Data Update
	
	public override void PassUpdate() {
		// Readings are taken only while the client exists and reports a connection; otherwise the
		// counters and bars keep their values.
		if (SVClient.instance != null && SVClient.instance.IsConnected()) {
			// SimpleHRV feedback reads its own measurement id; every other setting reads this
			// default one.
			string measurementId = "WDHRVLFP";
			if (ActiveUser.instance.Feedback == "SimpleHRV")
				measurementId = "WDSIMPLEHRV";
			
			TeldeTix.Biofeedback.Measurement measurement = SVClient.instance.FindMeasurement(measurementId);
			var dataChannel = SVClient.instance.GenericDevice.GetDataChannel(measurementId);
			
			if (simulatedMeasurement != null && dataChannel != null && measurement != null) {
				if (dataChannel.Data != null) {
					// The live value is clamped to the measurement's declared range before it is
					// bucketed.
					float rangedValue = measurement.Range.Clamp(dataChannel.Data.Value);

					// Time is counted only while the page is running and not paused.
					if (isRunning && !isPaused) {
						totalTime += Time.deltaTime;
						
						// The buckets are half-open: below 0.5 is low, 0.5 up to but not including
						// 0.75 is medium, and 0.75 or more is high.
						if (rangedValue < 0.5f) {
							lowSmoothnessTime += Time.deltaTime;
						}
						else if (rangedValue < 0.75f) {
							middleSmoothnessTime += Time.deltaTime;
						}
						else {
							highSmoothnessTime += Time.deltaTime;
						}
						
						// Each bar gets its bucket's share of totalTime, which grew earlier in
						// this frame. For example, 30 s low, 45 s medium and 25 s high out of 100
						// s give 0.30, 0.45 and 0.25.
						smoothnessRatioBarGraph.SetBarValue(lowSmoothnessRatioBar, lowSmoothnessTime / totalTime);
						smoothnessRatioBarGraph.SetBarValue(mediumSmoothnessRatioBar, middleSmoothnessTime / totalTime);
						smoothnessRatioBarGraph.SetBarValue(highSmoothnessRatioBar, highSmoothnessTime / totalTime);
					}
				}
			}
		}
	}
	
	// Start, Stop and Pause
	
	public override bool Start(float startTime = 0.0f) {
		// Start, Pause and Resume only defer to the base class. PassUpdate's isRunning and
		// isPaused checks decide when the buckets grow.
		bool started = base.Start(startTime);
		
		if (started) {
		}
		
		return started;
	}
	
	public override bool Stop() {
		bool stopped = base.Stop();
		
		if (stopped) {
			// The bars are cleared only when the base stop succeeded, but the counters below are
			// reset either way.
			smoothnessRatioBarGraph.ResetAll();
		}
		
		totalTime = 0.0f;
		lowSmoothnessTime = 0.0f;
		middleSmoothnessTime = 0.0f;
		highSmoothnessTime = 0.0f;
		accumulatedScore = 0.0f;
		currentPeriodAbove50Percent = 0.0f;
		longestPeriodAbove50Percent = 0.0f;
		totalTimeAbove50Percent = 0.0f;
		highSmoothnessTimePeriodCount = 0;
		
		return stopped;
	}
	
	public override bool Pause() {
		bool paused = base.Pause();
		
		if (paused) {
		}
		
		return paused;
	}

	public override bool Resume() {
		bool resumed = base.Resume();
		
		if (resumed) {
		}
		
		return resumed;
	}

	public override void AddComment(string commentText) {
	}
	
	// ==========
	

	public override void PassOnPostRenderPage() {
		
	}
	
	public override void Destroy() {
		// The base teardown runs first, then the graph's own GameObject is destroyed.
		base.Destroy();
		UnityEngine.Object.Destroy(smoothnessRatioBarGraph.gameObject);
	}
	
	// ==========
	
	// Enabled
	
	public override bool Enabled {
		set {
			// The graph's GUI flag changes only when the value actually differs, while the base
			// setter always runs.
			if (Enabled != value)
				smoothnessRatioBarGraph.GUIEnabled = value;
			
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
			smoothnessRatioBarGraph.GUIDepth = base.GUIDepth;
		}
	}
	
	// ==========
}
