using UnityEngine;

/// <summary>
/// Line graph of the engine's breath pacer (BREATHPACER); the pacer pages add it by name.
/// </summary>
public class PacerGraph : AdvancedLineGraph
{
	protected override void OnAwake()
	{
		base.OnAwake();
		var line = CreateLine(SVClient.instance.GenericDevice, "BREATHPACER");
		line.LineWidth = 3;
		line.LineColor = new Color(0.325f, 0.89f, 0.957f, 1f);
		line.DisabledLineTintColor = DisabledGUITintColor;
		AddLine(line);
		YAxisRangeMode = AxisRangeMode.Fixed;
	}

	/// <summary>
	/// Labels the axes as the heart rate graph does (whole seconds, whole y values), so the two
	/// plots line up when stacked.
	/// </summary>
	public void SetToMatchHeartRateGraph()
	{
		AxisLabelPrecision = new Vector2(2, 0);
	}
}
