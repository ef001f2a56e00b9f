/*
 * Builds a multi-graph page with at most one graph per listed config type, keeping only types
 * whose lines match a primary measurement of some registered feedback channel. Selecting a graph
 * loads the feedback channels behind its lines, except in calibration mode. Comments and GUI depth
 * go to every graph through ForEachGraph. An optional first-time dialog is kept full-screen on
 * layout and polled in PassUpdate until it is answered, and Destroy closes it if it is still open.
 */
using System;
using System.Collections.Generic;
using TeldeTix;
using TeldeTix.Extensions;
using TeldeTix.Mobile;
using static TeldeTix.Mobile.GUIUtilities;
using UnityEngine;

public class GraphTrainingPageSimpleAutomaticFeedback : GraphTrainingMultiGraphPage
{
	private static readonly MultiUserGraphConfig.Type[] configTypes = new MultiUserGraphConfig.Type[] {
		MultiUserGraphConfig.Type.SCLAutoSecondary,
		MultiUserGraphConfig.Type.AverageHeartRateAutoSecondary,
		MultiUserGraphConfig.Type.BVPRangeAutoSecondary,
		MultiUserGraphConfig.Type.HeartRateRangeAutoSecondary,
		MultiUserGraphConfig.Type.SCLStabilityAutoSecondary,
		MultiUserGraphConfig.Type.SmoothnessAutoSecondary,
		MultiUserGraphConfig.Type.ValenceSecondary,
		MultiUserGraphConfig.Type.ArousalRelaxationSecondary,
		MultiUserGraphConfig.Type.ArousalActivationSecondary,
		MultiUserGraphConfig.Type.Relaxation,
		MultiUserGraphConfig.Type.SimpleHRV,
	};

	private DialogWindowResult<DialogWindow.ButtonType> firstTimeOpenAlert;
	
	public GraphTrainingPageSimpleAutomaticFeedback()
	{
		IFeedbackClassRegistry registry = SVClient.instance;
		List<GraphSite> graphs = new List<GraphSite>();
		GraphSite initialSelected = null;
		// For each config type, the search walks classes, then channels, then the config's lines,
		// and stops at the first channel whose primary measurement matches any line. The found
		// flag breaks all three loops, so at most one graph is created per type, in configTypes
		// order. Types with no match are skipped.
		foreach (var type in configTypes) {
			MultiLineGraph.ConfigSettings configSettings = MultiUserGraphConfig.Get(type).Value;
			for (int i = 0; i < registry.FeedbackClassCount; i++) {
				bool found = false;
				FeedbackClass feedbackClass = registry.GetFeedbackClassAt(i);
				for (int ch = 0; ch < feedbackClass.ChannelCount; ch++) {
					string measurementId = registry.GetPrimaryMeasurementId(new FeedbackChannelHandle(feedbackClass.Name, ch));
					for (int l = 0; l < configSettings.Lines.Length; l++) {
						if (configSettings.Lines[l].MeasurementId != measurementId) continue;
						// These overrides are applied to the local settings before Create. Auto
						// y-range and the y-axis controls are turned off, and pause markers are
						// turned on.
						configSettings.AutoAddsPauseMarkers = true;
						configSettings.HasToggleAutoRangeButton = false;
						configSettings.AutoAdjustsYAxisRange = false;
						configSettings.HasYAxisControls = false;
						var graph = MultiLineGraph.Create(SVClient.instance.GenericDevice, configSettings);
						// If more than one graph belongs to the current feedback class, the last
						// one created becomes the initial selection.
						if (feedbackClass.Name == GraphTrainingLayout.CurrentFeedback)
							initialSelected = graph;
						graphs.Add(graph);
						found = true;
						break;
					}
					if (found) break;
				}
				if (found) break;
			}
		}
		
		// A copy of the default settings is made so that assigning Graphs does not change
		// ConfigSettings.Default.
		var config = new ConfigSettings(ConfigSettings.Default);
		config.Graphs = graphs;
		Configure(config);
		
		if (initialSelected != null)
			SelectGraph(initialSelected);
	}

	public override void Destroy()
	{
		DestroyGraphs();
		base.Destroy();

		if (firstTimeOpenAlert != null) {
			firstTimeOpenAlert.Close();
			firstTimeOpenAlert = null;
		}
	}

	public override void AddComment(string commentText)
	{
		ForEachGraph<LineGraphTraining>((g) => g.AddComment(commentText, -1, false));
	}

	protected override void LayoutPage()
	{
		base.LayoutPage();

		if (firstTimeOpenAlert != null)
			firstTimeOpenAlert.ParentRect = new Rect(0, 0, TeldeTix.Screen.Width, TeldeTix.Screen.Height);
	}

	public override void PassUpdate()
	{
		base.PassUpdate();

		// A value of NULL means the dialog is still unanswered and is checked again on the next
		// update. Any other answer closes it, and DontShowAgain also stores the user flag as 1.
		if (firstTimeOpenAlert != null) {
			var buttonType = firstTimeOpenAlert.Value;
			if (buttonType != DialogWindow.ButtonType.NULL) {
				if (buttonType == DialogWindow.ButtonType.DontShowAgain)
					ActiveUser.instance.SetUserFlag("FirstSimpleAutomaticFeedback", 1);
				firstTimeOpenAlert.Close();
				firstTimeOpenAlert = null;
			}
		}
	}
	
	protected override void OnGraphSelected(GraphSite graph)
	{
		base.OnGraphSelected(graph);
		if (GraphTrainingLayout.instance.CalibrationScreenMode) {
			// during calibration just keep the current feedback loaded
			return;
		}
		MultiLineGraph multiLineGraph = graph as MultiLineGraph;
		if (multiLineGraph == null)
			return;
		
		FeedbackChannelHandleSet handleSet = null;
		IFeedbackClassRegistry registry = SVClient.instance;
		
		// For each line of the selected graph, the first class and channel whose primary
		// measurement matches is added to one handle set. The first match creates the set, and
		// later matches are added to it. Lines with no match add nothing.
		for (int i = 0; i < multiLineGraph.Config.Lines.Length; i++) {
			for (int f = 0; f < registry.FeedbackClassCount; f++) {
				bool found = false;
				FeedbackClass feedbackClass = registry.GetFeedbackClassAt(f);
				for (int ch = 0; ch < feedbackClass.ChannelCount; ch++) {
					var handle = new FeedbackChannelHandle(feedbackClass.Name, ch);
					string measurementId = registry.GetPrimaryMeasurementId(handle);
					var config = multiLineGraph.Config;
					if (config.Lines[i].MeasurementId != measurementId) continue;
					if (handleSet == null) {
						handleSet = new FeedbackChannelHandleSet(handle);
					} else {
						handleSet.Add(handle);
					}
					found = true;
					break;
				}
				if (found) break;
			}
		}
		
		// If nothing matched, no load is requested, so the previously loaded feedback stays
		// active.
		if (handleSet != null)
			SVClient.instance.LoadFeedbackChannelSet(handleSet);
	}

	public override int GUIDepth
	{
		get {
			return base.GUIDepth;
		}
		set {
			base.GUIDepth = value;
			ForEachGraph<GraphSite>(g => g.GUIDepth = GUIDepth);
		}
	}
}
