using UnityEngine;

/// <summary>
/// Line graph of the user's smoothness (WDSIMPLEHRV for the SimpleHRV feedback, else WDHRVLFP),
/// on its 0..1 range; the smoothness page adds it by name.
/// </summary>
public class SmoothnessGraph : AdvancedLineGraph
{
	protected override void OnAwake()
	{
		base.OnAwake();
		string measurementId = ActiveUser.instance.Feedback == "SimpleHRV" ? "WDSIMPLEHRV" : "WDHRVLFP";
		var line = CreateLine(SVClient.instance.GenericDevice, measurementId);
		line.LineWidth = 3;
		line.DisabledLineTintColor = DisabledGUITintColor;
		AddLine(line);
		AxisMin = new Vector2(0, 0);
		AxisMax = new Vector2(120, 1);
		AxisLabelPrecision = new Vector2(2, 1);
		YAxisRangeMode = AxisRangeMode.Fixed;
	}
}
