/*
 * Builds a training page with three graphs and three numeric boxes, all driven by one normalised
 * feedback value read each frame. The constructor picks the feedback class, creates the heart-rate
 * line graph, a score line graph fed by a SimulatedMeasurement, and a three-bar zone graph, then
 * measures the description labels. PassUpdate reads the source channel, clamped by its
 * measurement's Range. It grows or shrinks the accumulated score, tints its line, and on running,
 * unpaused frames adds up zone times and stretches above 0.5. GetTimeZoneNumbers turns those
 * totals into the strings PassOnGUIPage draws inside the boxes that LayoutPage places. Start,
 * Pause and Resume forward to the base first, while Stop also clears every statistic.
 */
#region Usings

using System;
using TeldeTix;
using TeldeTix.Biofeedback;
using TeldeTix.Localization;
using Range = TeldeTix.Math.Range;
using TeldeTix.Mobile;
using UnityEngine;

#endregion

public class GraphTrainingPageAccumulatedScore : GraphTrainingPageBase
{
	#region Fields

	#region UI

	protected HeartRateGraph absHRGraph;
	protected AdvancedLineGraph accumulatedScoreGraph;
	protected BarGraphTraining smoothnessRatioBarGraph;
	protected Rect timeZoneNumber1Rect = new Rect( 0, 0, 0, 0 );
	protected Rect timeZoneNumber2Rect = new Rect( 0, 0, 0, 0 );
	protected Rect timeZoneNumber3Rect = new Rect( 0, 0, 0, 0 );
	protected Rect timeZoneNumber1BgTextureRect = new Rect( 0, 0, 0, 0 );
	protected Rect timeZoneNumber2BgTextureRect = new Rect( 0, 0, 0, 0 );
	protected Rect timeZoneNumber3BgTextureRect = new Rect( 0, 0, 0, 0 );
	protected Rect timeZoneNumber1DescrRect = new Rect( 0, 0, 0, 0 );
	protected Rect timeZoneNumber2DescrRect = new Rect( 0, 0, 0, 0 );
	protected Rect timeZoneNumber3DescrRect = new Rect( 0, 0, 0, 0 );
	protected GUIStyle numbersTextStyle = new GUIStyle();
	protected GUIStyle numbersDescrTextStyle = new GUIStyle();

	#endregion

	#region Logic Data

	/// <summary>
	/// Opaque handles returned by AddBar in the constructor; SetBarValue needs them to say which
	/// bar gets which fraction.
	/// </summary>
	protected object lowSmoothnessRatioBar;
	protected object mediumSmoothnessRatioBar;
	protected object highSmoothnessRatioBar;
	/// <summary>
	/// Never negative: PassUpdate clamps it to 0 on every frame with data, and Stop resets it. It
	/// is pushed into simulatedMeasurement each frame to plot the line.
	/// </summary>
	protected float accumulatedScore;
	/// <summary>
	/// Seconds of running, unpaused time with data; the divisor for the three bar fractions, so
	/// low, middle and high times always sum to it.
	/// </summary>
	protected float totalTime;
	protected float totalTimeAbove50Percent;
	/// <summary>
	/// Length of the stretch above 0.5 in progress; zero means no stretch is open, which is how the
	/// next frame above 0.5 is counted as a new period.
	/// </summary>
	protected float currentPeriodAbove50Percent;
	protected float longestPeriodAbove50Percent;
	/// <summary>
	/// Number of separate stretches above 0.5, used only as the divisor for the average shown in
	/// the third box.
	/// </summary>
	protected int highSmoothnessTimePeriodCount;
	protected float lowSmoothnessTime;
	protected float middleSmoothnessTime;
	protected float highSmoothnessTime;
	protected float updateTimer;

	#endregion

	protected Texture numbersBackground;
	/// <summary>
	/// Display strings rebuilt by GetTimeZoneNumbers: longest stretch, total time and average
	/// stretch above 0.5, in whole seconds.
	/// </summary>
	protected string timeZoneFirstNumber;
	protected string timeZoneSecondNumber;
	protected string timeZoneThirdNumber;
	private readonly TeldeTix.Localization.String timeZoneNumber1Descr = string.Empty;
	private readonly TeldeTix.Localization.String timeZoneNumber2Descr = string.Empty;
	private readonly TeldeTix.Localization.String timeZoneNumber3Descr = string.Empty;
	/// <summary>
	/// Width of the widest of the three localized descriptions. It is measured once in the
	/// constructor and sets the width of every number box in LayoutPage.
	/// </summary>
	protected float maxDescrWidth;
	private SimulatedMeasurement simulatedMeasurement;

	#endregion

	#region Magic Numbers

	private static readonly float accumulatedScoreGraphPercentY = 0.49f;
	private static readonly float accumulatedScoreGraphPercentX = 0.48f;
	private static readonly float graphSpacingPercent = 0.02f;
	private static readonly float numbersLeftPaddingPercent = 0.01f;
	private static readonly float numbersRightPaddingPercent = 0.01f;

	#endregion

	#region Static

	/// <summary>
	/// Five evenly spaced colour stops for GetColorForHRSmoothness. Index 0 is reached at value 0
	/// and the last stop at value 1.
	/// </summary>
	protected static readonly Color[] smoothnessColors = new Color[]
	{
		new Color( 0.984f, 0.082f, 0.066f, 1 ), new Color( 1, 0.549f, 0, 1 ), new Color( 0.004f, 0.431f, 0.996f, 1 ),
		new Color( 0.247f, 0.811f, 0.619f, 1 ), new Color( 0.082f, 0.76f, 0.204f, 1 )
	};

	#endregion

	#region Ctor

	public GraphTrainingPageAccumulatedScore()
	{
		// Any feedback setting other than "SimpleHRV" is treated as "HRV". The channel set is
		// loaded only when the server reports that class as active.
		string feedbackClass = ActiveUser.instance.Feedback;
		if( feedbackClass != "SimpleHRV" )
		{
			feedbackClass = "HRV";
		}
		if( SVClient.instance.IsFeedbackClassActive( feedbackClass ) )
		{
			SVClient.instance.LoadFeedbackChannelSet(
				new FeedbackChannelHandleSet( new FeedbackChannelHandle( feedbackClass ) ) );
		}

		// Holds the score series drawn by accumulatedScoreGraph. Its range has no upper bound
		// because the score only has a floor of 0.
		simulatedMeasurement = new SimulatedMeasurement( SVClient.instance,
														 SVClient.instance.GenericDevice, new MeasurementInfo
														                                       {
														                                       	Id = "WDACSC",
														                                       	Name = "Accumulated Score",
														                                       	Range = new Range( 0, float.MaxValue ),
														                                       	Units = "points",
														                                       	ShortUnits = "pts"
														                                       } );

		timeZoneNumber1Descr = ( "Longest Time " + TeldeTix.Project.Config.Current.SmoothnessWordingAsAdjective + ", sec" );
		timeZoneNumber2Descr = ( "Total Time " + TeldeTix.Project.Config.Current.SmoothnessWordingAsAdjective + ", sec" );
		timeZoneNumber3Descr = ( "Average Time " + TeldeTix.Project.Config.Current.SmoothnessWordingAsAdjective + ", sec" );

		absHRGraph = HeartRateGraph.Create( GameObject.Find( "/GUI Layout/Line Graphs" ), "Main HR Line Graph",
		                                    HeartRateGraph.Measurement.Smooth );
		absHRGraph.AxisMin = new Vector2( 0, 50 );
		absHRGraph.AxisMax = new Vector2( 120, 90 );
		absHRGraph.LabelText = "Heart Rate";
		absHRGraph.DrawBorder = true;
		absHRGraph.AxisLabelPrecision = new Vector2( 2, 0 );
		absHRGraph.ShowYAxisLabelsOnTheRight = true;
		absHRGraph.CommentsMinimalInterval = 1f;
		absHRGraph.CommentsMinimalIntervalIsAbsolute = false;
		absHRGraph.CommentLineColor = new Color( 0.905f, 0.807f, 0.286f, 1 );

		// ***********

		GameObject lineGraphHolder = new GameObject( "Accumulated Score Line Graph" );

		lineGraphHolder.transform.parent = GameObject.Find( "/GUI Layout/Line Graphs" ).transform;
		CreateCameraForTheGraph( lineGraphHolder );

		accumulatedScoreGraph = lineGraphHolder.AddComponent< AdvancedLineGraph >();

		// The score line reads its values from simulatedMeasurement, so whatever PassUpdate
		// assigns to Data and Color is what this line shows.
		GraphLineBase line = LineGraphTraining.CreateLine( simulatedMeasurement, simulatedMeasurement.Id );
		line.LineWidth = 4;
		line.LineRenderMode = GraphLineBase.RenderMode.GL;
		line.DisabledLineTintColor = accumulatedScoreGraph.DisabledGUITintColor;
		accumulatedScoreGraph.AddLine( line );

		accumulatedScoreGraph.AxisMin = new Vector2( 0, -5 );
		accumulatedScoreGraph.AxisMax = new Vector2( 180, 100 );
		accumulatedScoreGraph.LabelText = "Accumulated " + TeldeTix.Project.Config.Current.SmoothnessWordingCapitalized;
		accumulatedScoreGraph.DrawBorder = true;
		accumulatedScoreGraph.AxisLabelPrecision = new Vector2( 2, 0 );
		accumulatedScoreGraph.YAxisRangeMode = LineGraphTraining.AxisRangeMode.Fixed;
		accumulatedScoreGraph.HasYAxisControls = false;
		accumulatedScoreGraph.ShowAxisLabelsX = true;
		accumulatedScoreGraph.ShowAxisLabelsY = false;
		accumulatedScoreGraph.AutoAddsPauseMarkers = false;

		// ***********

		lineGraphHolder = new GameObject( TeldeTix.Project.Config.Current.SmoothnessWordingCapitalized + " Bar Graph" );

		lineGraphHolder.transform.parent = GameObject.Find( "/GUI Layout/Line Graphs" ).transform;
		CreateCameraForTheGraph( lineGraphHolder );

		lineGraphHolder.AddComponent( "BarGraphTraining" );
		smoothnessRatioBarGraph = (BarGraphTraining)lineGraphHolder.GetComponent( "BarGraphTraining" );

		smoothnessRatioBarGraph.AxisMin = new Vector2( 0, 0 );
		smoothnessRatioBarGraph.AxisMax = new Vector2( 1, 100 );
		smoothnessRatioBarGraph.LabelText = "Your Time in Different Zones of " +
		                                    TeldeTix.Project.Config.Current.SmoothnessWordingCapitalized;
		smoothnessRatioBarGraph.DrawBorder = true;
		smoothnessRatioBarGraph.XAxisLabelInterval = 1f;
		smoothnessRatioBarGraph.AxisLabelPrecision = new Vector2( 0, 0 );
		smoothnessRatioBarGraph.YAxisUnits = "%";
		smoothnessRatioBarGraph.BarSpacingPercent = 0.183f;
		smoothnessRatioBarGraph.ShowXGrid = false;

		// On screens at or above this density the bars use short labels without values and a
		// smaller axis font.
		if( UnityEngine.Screen.dpi >= 327 )
		{
			smoothnessRatioBarGraph.XAxisLabelPercentPadding = 0;
			smoothnessRatioBarGraph.ForcedLabelUseMode = BarGraphTraining.LabelUseMode.ShortNoValue;
			smoothnessRatioBarGraph.AxisLabelFont = Calc.DefaultFontProvider.GetFont( TeldeTix.Screen.AdjustFontSize( 6 ) );
		}

		// Bars are added in low, medium, high order; each keeps its handle for the per-frame
		// SetBarValue calls.
		lowSmoothnessRatioBar = smoothnessRatioBarGraph.AddBar( "Low", string.Empty, new Color( 1, 1, 0, 1 ),
		                                                        new Color( 0.847f, 0.239f, 0, 1 ) );
		mediumSmoothnessRatioBar = smoothnessRatioBarGraph.AddBar( "Medium", "Med.", new Color( 0.325f, 0.89f, 0.957f, 1 ),
		                                                           new Color( 0.039f, 0, 0.698f, 1 ) );
		highSmoothnessRatioBar = smoothnessRatioBarGraph.AddBar( "High", string.Empty,
		                                                         new Color( 0.624f, 0.957f, 0.298f, 1 ),
		                                                         new Color( 0.003f, 0.557f, 0.173f, 1 ) );

		// *********** GUI STUFF

		numbersTextStyle.font = Calc.DefaultFontProvider.GetFont( TeldeTix.Screen.AdjustFontSize( 14 ) );
		numbersTextStyle.normal.textColor = Color.white;
		numbersTextStyle.clipping = TextClipping.Overflow;
		numbersTextStyle.alignment = TextAnchor.LowerRight;

		numbersDescrTextStyle.font = Calc.DefaultFontProvider.GetFont( TeldeTix.Screen.AdjustFontSize( 10 ) );
		numbersDescrTextStyle.normal.textColor = Color.black;
		numbersDescrTextStyle.clipping = TextClipping.Overflow;
		numbersDescrTextStyle.alignment = TextAnchor.UpperRight;

		// Box width must fit the longest localized description, so all three are measured with the
		// description style.
		maxDescrWidth = Mathf.Max( numbersDescrTextStyle.CalcSize( new GUIContent( timeZoneNumber3Descr.LocalizedValue ) ).x,
		                           Mathf.Max(
		                           	numbersDescrTextStyle.CalcSize( new GUIContent( timeZoneNumber1Descr.LocalizedValue ) ).x,
		                           	numbersDescrTextStyle.CalcSize( new GUIContent( timeZoneNumber2Descr.LocalizedValue ) ).x ) );

		// Fills the number strings with zeros so the first OnGUI pass has text before any data
		// arrives.
		GetTimeZoneNumbers();

		numbersBackground = Resources.Load< Texture >( "Mobile/Textures/single_number_bg" );
	}

	#endregion

	#region Methods

	protected override void LayoutPage()
	{
		// Spacing scales with the content height. contentRect itself is inset by it on every side,
		// and every rect below is computed from the shrunken values.
		float spacing = graphSpacingPercent * contentRect.height;
		contentRect.x += spacing;
		contentRect.y += spacing;
		contentRect.width -= 2 * spacing;
		contentRect.height -= 2 * spacing;
		Rect rectToSet = new Rect( contentRect );
		rectToSet.height = accumulatedScoreGraphPercentY * contentRect.height;
		rectToSet.width = contentRect.width * accumulatedScoreGraphPercentX;
		accumulatedScoreGraph.Layout( rectToSet );

		// The boxes form a column just right of the score graph. Each one is a third of the
		// graph's plot height, so the three together span the plot area.
		timeZoneNumber3BgTextureRect.x = accumulatedScoreGraph.Frame.x + accumulatedScoreGraph.Frame.width + spacing;
		timeZoneNumber3BgTextureRect.y = accumulatedScoreGraph.GraphRect.y;
		timeZoneNumber3BgTextureRect.height = accumulatedScoreGraph.GraphRect.height / 3;

		numbersDescrTextStyle.padding.right = (int)( numbersRightPaddingPercent * contentRect.width );
		numbersTextStyle.padding.right = numbersDescrTextStyle.padding.right;
		numbersDescrTextStyle.padding.left = (int)( numbersLeftPaddingPercent * contentRect.width );
		numbersTextStyle.padding.left = numbersDescrTextStyle.padding.left;

		timeZoneNumber3BgTextureRect.width = maxDescrWidth + numbersTextStyle.padding.left + numbersTextStyle.padding.right;

		// Background slots stack downward: box 3 on top, then box 1, then box 2. Only the text
		// rects decide which number appears in which slot.
		timeZoneNumber1BgTextureRect = timeZoneNumber3BgTextureRect;
		timeZoneNumber1BgTextureRect.y += timeZoneNumber1BgTextureRect.height;

		timeZoneNumber2BgTextureRect = timeZoneNumber1BgTextureRect;
		timeZoneNumber2BgTextureRect.y += timeZoneNumber2BgTextureRect.height;

		timeZoneNumber3DescrRect = timeZoneNumber3BgTextureRect;
		// The description rect runs from the box top to bottomline, and the number rect takes the
		// rest. Example: box y 0, height 90, description lineHeight 12, number lineHeight 18 gives
		// bottomline 45 - 15 + 12 = 42, so the description is 0 to 42 and the number is 42 to 90.
		float bottomline = timeZoneNumber3DescrRect.y + timeZoneNumber3DescrRect.height / 2 -
		                   ( numbersDescrTextStyle.lineHeight + numbersTextStyle.lineHeight ) / 2 + numbersDescrTextStyle.lineHeight;
		timeZoneNumber3DescrRect.height = ( bottomline - timeZoneNumber3DescrRect.y );

		timeZoneNumber3Rect = timeZoneNumber3BgTextureRect;
		timeZoneNumber3Rect.y = timeZoneNumber3DescrRect.y + timeZoneNumber3DescrRect.height;
		timeZoneNumber3Rect.height -= timeZoneNumber3DescrRect.height;

		// Text rects are offset from box 3 by whole box heights: the second pair goes one slot
		// down and the first pair two slots down. Number 2 therefore shows in the middle slot and
		// number 1 at the bottom.
		timeZoneNumber2DescrRect = timeZoneNumber3DescrRect;
		timeZoneNumber2DescrRect.y += timeZoneNumber3BgTextureRect.height;
		timeZoneNumber2Rect = timeZoneNumber3Rect;
		timeZoneNumber2Rect.y += timeZoneNumber3BgTextureRect.height;

		timeZoneNumber1DescrRect = timeZoneNumber2DescrRect;
		timeZoneNumber1DescrRect.y += timeZoneNumber3BgTextureRect.height;
		timeZoneNumber1Rect = timeZoneNumber2Rect;
		timeZoneNumber1Rect.y += timeZoneNumber3BgTextureRect.height;

		// Each rect is converted only after all stacking arithmetic is done, so every offset above
		// is computed in the graph Frame's coordinates.
		timeZoneNumber1Rect = Calc.RectToGUI( timeZoneNumber1Rect );
		timeZoneNumber2Rect = Calc.RectToGUI( timeZoneNumber2Rect );
		timeZoneNumber1DescrRect = Calc.RectToGUI( timeZoneNumber1DescrRect );
		timeZoneNumber2DescrRect = Calc.RectToGUI( timeZoneNumber2DescrRect );
		timeZoneNumber3Rect = Calc.RectToGUI( timeZoneNumber3Rect );
		timeZoneNumber3DescrRect = Calc.RectToGUI( timeZoneNumber3DescrRect );
		timeZoneNumber1BgTextureRect = Calc.RectToGUI( timeZoneNumber1BgTextureRect );
		timeZoneNumber2BgTextureRect = Calc.RectToGUI( timeZoneNumber2BgTextureRect );
		timeZoneNumber3BgTextureRect = Calc.RectToGUI( timeZoneNumber3BgTextureRect );

		// The bar graph takes the score graph's vertical extent and fills the width from the right
		// of the box column to the content's right edge.
		Rect r = accumulatedScoreGraph.Frame;
		r.x = timeZoneNumber3BgTextureRect.x + timeZoneNumber3BgTextureRect.width + spacing;
		r.width = contentRect.x + contentRect.width - r.x;
		smoothnessRatioBarGraph.Layout( r );

		// The heart-rate graph takes the full content width and everything below the score graph.
		rectToSet = contentRect;
		rectToSet.y = accumulatedScoreGraph.Frame.y + accumulatedScoreGraph.Frame.height + spacing;
		rectToSet.height = contentRect.y + contentRect.height - rectToSet.y;
		absHRGraph.Layout( rectToSet );
	}

	protected override void PassOnGUIPage()
	{
		GUI.DrawTexture( timeZoneNumber1BgTextureRect, numbersBackground );
		GUI.DrawTexture( timeZoneNumber2BgTextureRect, numbersBackground );
		GUI.DrawTexture( timeZoneNumber3BgTextureRect, numbersBackground );
		GUI.Label( timeZoneNumber1Rect, timeZoneFirstNumber, numbersTextStyle );
		GUI.Label( timeZoneNumber1DescrRect, timeZoneNumber1Descr.LocalizedValue, numbersDescrTextStyle );
		GUI.Label( timeZoneNumber2Rect, timeZoneSecondNumber, numbersTextStyle );
		GUI.Label( timeZoneNumber2DescrRect, timeZoneNumber2Descr.LocalizedValue, numbersDescrTextStyle );
		GUI.Label( timeZoneNumber3Rect, timeZoneThirdNumber, numbersTextStyle );
		GUI.Label( timeZoneNumber3DescrRect, timeZoneNumber3Descr.LocalizedValue, numbersDescrTextStyle );
	}

	public override void PassUpdate()
	{
		// Skips the whole frame unless the client is connected, the source channel and its
		// measurement are found, and the channel has data; the score, tint and statistics then
		// stay as they were.
		bool svConnected = SVClient.instance != null && SVClient.instance.IsConnected();

		if( svConnected )
		{
			// The channel choice mirrors the constructor's feedback class test: "SimpleHRV" reads
			// its own channel, and every other setting reads the default one.
			string sourceChannel = "WDHRVLFP";

			if( ActiveUser.instance.Feedback == "SimpleHRV" )
			{
				sourceChannel = "WDSIMPLEHRV";
			}

			Measurement hrAbsMeasurement = SVClient.instance.FindMeasurement( sourceChannel );
			TeldeTix.Data.IDataChannel sourceChannelData = SVClient.instance.GenericDevice.GetDataChannel( sourceChannel );

			if( simulatedMeasurement != null && sourceChannelData != null && hrAbsMeasurement != null )
			{
				float albsHRDataValue;
				if( sourceChannelData.Data != null )
				{
					albsHRDataValue = hrAbsMeasurement.Range.Clamp( sourceChannelData.Data.Value );

					// The line colour updates on every connected frame that has data. The score and
					// the time statistics below only change on running, unpaused frames.
					float grapgDayMinMax = accumulatedScoreGraph.AxisMax.y - accumulatedScoreGraph.AxisMin.y;
					// The rate comes from the score graph's visible Y span. With the default axes
					// (100 - -5 = 105) that is 0.35 points per second; the next factor maps value
					// 0 to -1, 0.5 to 0 and 1 to +1, so a value of 0.75 adds 0.175 points per
					// second.
					float increaseVolume = grapgDayMinMax / 300f * Time.deltaTime;
					increaseVolume *= ( albsHRDataValue - 0.5f ) * 2;

					if( isRunning && !isPaused )
						accumulatedScore += increaseVolume;

					if( accumulatedScore < 0 )
					{
						accumulatedScore = 0;
					}

					simulatedMeasurement.Data = accumulatedScore;
					// Colour is taken from the clamped value on every frame with data, even while
					// paused or stopped.
					simulatedMeasurement.Color = GetColorForHRSmoothness( albsHRDataValue );

					if( isRunning && !isPaused )
					{
						totalTime += Time.deltaTime;

						// Zones: below 0.5 is low, 0.5 up to but not including 0.75 is medium, and
						// 0.75 and above is high. A value of exactly 0.5 counts as medium but not
						// as above 50 percent.
						if( albsHRDataValue < 0.5f )
						{
							lowSmoothnessTime += Time.deltaTime;
						}
						else if( albsHRDataValue < 0.75f )
						{
							middleSmoothnessTime += Time.deltaTime;
						}
						else
						{
							highSmoothnessTime += Time.deltaTime;
						}

						// Bars receive fractions of totalTime, not seconds, so the three values
						// always add up to 1.
						smoothnessRatioBarGraph.SetBarValue( lowSmoothnessRatioBar, lowSmoothnessTime / totalTime );
						smoothnessRatioBarGraph.SetBarValue( mediumSmoothnessRatioBar, middleSmoothnessTime / totalTime );
						smoothnessRatioBarGraph.SetBarValue( highSmoothnessRatioBar, highSmoothnessTime / totalTime );

						// Stretch tracking example: above 0.5 for 3 s, then below, then above for
						// 5 s gives count 2, longest 5, total 8 and average 4.
						if( albsHRDataValue > 0.5f )
						{
							totalTimeAbove50Percent += Time.deltaTime;
							if( currentPeriodAbove50Percent == 0 )
							{
								// A zero current period marks the first frame of a new stretch,
								// because any frame at or below 0.5 resets it to 0.
								highSmoothnessTimePeriodCount++;
							}
							currentPeriodAbove50Percent += Time.deltaTime;

							// It is updated while a stretch is still growing, so the figure shown
							// is live.
							if( currentPeriodAbove50Percent > longestPeriodAbove50Percent )
							{
								longestPeriodAbove50Percent = currentPeriodAbove50Percent;
							}
						}
						else
						{
							currentPeriodAbove50Percent = 0;
						}

						// Rebuilt only on frames that change the statistics; Stop calls it again
						// so the boxes show zeros.
						GetTimeZoneNumbers();
					}
				}
			}
		}
	}

	public override bool Start( float startTime = 0.0f )
	{
		// The graphs start only if the base page accepted the start. Pause and Resume below follow
		// the same pattern.
		bool retVal = base.Start( startTime );

		if( retVal )
		{
			absHRGraph.Run( startTime );
			accumulatedScoreGraph.Run( startTime );
		}
		return retVal;
	}

	public override bool Stop()
	{
		// Graph contents are cleared only when the base stop succeeds. All counters are reset
		// whatever base.Stop returns.
		bool retVal = base.Stop();

		if( retVal )
		{
			absHRGraph.ResetAll();
			accumulatedScoreGraph.ResetAll();
			smoothnessRatioBarGraph.ResetAll();
		}

		totalTime = 0;
		lowSmoothnessTime = 0;
		middleSmoothnessTime = 0;
		highSmoothnessTime = 0;

		accumulatedScore = 0;
		currentPeriodAbove50Percent = 0;
		longestPeriodAbove50Percent = 0;
		totalTimeAbove50Percent = 0;
		highSmoothnessTimePeriodCount = 0;
		GetTimeZoneNumbers();

		return retVal;
	}

	public override bool Pause()
	{
		bool retVal = base.Pause();

		if( retVal )
		{
			absHRGraph.Pause();
			accumulatedScoreGraph.Pause();
		}
		return retVal;
	}

	public override bool Resume()
	{
		bool retVal = base.Resume();

		if( retVal )
		{
			absHRGraph.Resume();
			accumulatedScoreGraph.Resume();
		}
		return retVal;
	}

	public override void AddComment( string commentText )
	{
		// Comments go only to the heart-rate graph, which is configured in the constructor for
		// comment spacing and line colour.
		absHRGraph.AddComment( commentText, -1, false );
	}

	public override void PassOnPostRenderPage()
	{
	}

	public override void Destroy()
	{
		// Each graph lives on its own GameObject created in the constructor. These are destroyed
		// explicitly after the base cleanup.
		base.Destroy();

		MonoBehaviour.Destroy( absHRGraph.gameObject );

		MonoBehaviour.Destroy( accumulatedScoreGraph.gameObject );

		MonoBehaviour.Destroy( smoothnessRatioBarGraph.gameObject );
	}

	protected static Color GetColorForHRSmoothness( float rangedValue )
	{
		// Example with five stops: the step is 0.25. A value of 0.6 gives index floor(2.4) = 2 and
		// blend (0.6 - 0.5) * 4 = 0.4 between stops 2 and 3. A value of 1 gives index 4, which is
		// stepped back to 3 with blend 1, giving the last stop exactly.
		rangedValue = Mathf.Clamp01( rangedValue );
		Color retVal = Color.clear;
		float valueRange = 1 / ( (float)smoothnessColors.Length - 1f );
		int colorIndex = Mathf.FloorToInt( rangedValue * ( 1 / valueRange ) );
		if( colorIndex >= smoothnessColors.Length - 1 )
		{
			colorIndex--;
		}
		retVal = Color.Lerp( smoothnessColors[ colorIndex ], smoothnessColors[ colorIndex + 1 ],
		                     ( rangedValue - colorIndex * valueRange ) * ( smoothnessColors.Length - 1 ) );

		return retVal;
	}

	protected void GetTimeZoneNumbers()
	{
		// All three figures are floored to whole seconds. The average falls back to "0" when no
		// stretch has been counted, avoiding a division by zero.
		timeZoneFirstNumber = Mathf.FloorToInt( longestPeriodAbove50Percent ).ToString();
		timeZoneSecondNumber = Mathf.FloorToInt( totalTimeAbove50Percent ).ToString();
		timeZoneThirdNumber = highSmoothnessTimePeriodCount > 0
		                      	? Mathf.FloorToInt( totalTimeAbove50Percent / highSmoothnessTimePeriodCount ).ToString()
		                      	: "0";
	}

	#endregion

	#region Properties

	public override bool Enabled
	{
		// base.Enabled in getter
		set
		{
			// Graphs are toggled only when the value actually changes, but the base is always
			// assigned.
			if( base.Enabled != value )
			{
				absHRGraph.GUIEnabled = value;
				accumulatedScoreGraph.GUIEnabled = value;
				smoothnessRatioBarGraph.GUIEnabled = value;
			}
			base.Enabled = value;
		}
	}

	public override int GUIDepth
	{
		get { return base.GUIDepth; }
		set
		{
			// The base is set first and then read back, so the graphs receive whatever depth the
			// base stored.
			base.GUIDepth = value;

			absHRGraph.GUIDepth = GUIDepth;
			accumulatedScoreGraph.GUIDepth = GUIDepth;
			smoothnessRatioBarGraph.GUIDepth = GUIDepth;
		}
	}

	#endregion
}
