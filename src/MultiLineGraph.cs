using TeldeTix.Biofeedback;
using TeldeTix.Data;
using TeldeTix.Mobile;
using UnityEngine;
using Range = TeldeTix.Math.Range;

/// <summary>
/// Line graph built from a ConfigSettings (MultiUserGraphConfig): one line per LineConfig, drawn
/// in its ErrorColor while its error measurement is above 0, and with boxes of the lines' last
/// values when HasBoxes is set.
/// </summary>
public class MultiLineGraph : AdvancedLineGraph
{
	public enum Axis
	{
		Standard = GraphLineBase.Axis.Standard,
		Ranged = GraphLineBase.Axis.Ranged,
		ReverseRanged = GraphLineBase.Axis.ReverseRanged
	}

	public struct LineConfig
	{
		public string MeasurementId;
		public string ErrorMeasurementId;
		public Color NormalColor;
		public Color ErrorColor;
		public string Units;
		public string Legend;
		public Axis YAxis;
	}

	/// <summary>
	/// The baseline of the primary graphs; it has no settings of its own yet.
	/// </summary>
	public struct BaseLineConfig
	{
		public BaseLineConfig(BaseLineConfig other)
		{
			this = other;
		}

		public static readonly BaseLineConfig Default = new BaseLineConfig();
	}

	/// <summary>
	/// Titles for picking the starting and target levels on a primary graph.
	/// </summary>
	public struct YAxisRangeSelectionConfig
	{
		public YAxisRangeSelectionConfig(YAxisRangeSelectionConfig other)
		{
			this = other;
		}

		public string StartingLevelTitle;
		public string TargetLevelTitle;

		public static readonly YAxisRangeSelectionConfig Default = new YAxisRangeSelectionConfig {
			StartingLevelTitle = "Starting Level",
			TargetLevelTitle = "Target Level"
		};
	}

	/// <summary>
	/// A value type, so each caller edits its own copy; the Lines array is shared by the copies.
	/// </summary>
	public struct ConfigSettings
	{
		public ConfigSettings(ConfigSettings other)
		{
			this = other;
		}

		public LineConfig[] Lines;
		public Range YAxisRange;
		public string Label;
		public float XAxisLabelInterval;
		public int XAxisLabelPrecision;
		public int YAxisLabelPrecision;
		public float XAxisLength;
		public float XAxisMinRange;
		public bool AutoAddsPauseMarkers;
		public bool AutoAdjustsYAxisRange;
		public bool HasToggleAutoRangeButton;
		public bool HasYAxisControls;
		public bool HasBoxes;
		public BaseLineConfig? BaseLine;
		public YAxisRangeSelectionConfig? YAxisRangeSelection;

		public static readonly ConfigSettings Default = new ConfigSettings {
			Lines = new LineConfig[0],
			YAxisRange = new Range(0f, 1f),
			Label = string.Empty,
			XAxisLabelInterval = 15f,
			XAxisLabelPrecision = 2,
			YAxisLabelPrecision = 2,
			XAxisLength = 60f
		};
	}

	private ConfigSettings config = ConfigSettings.Default;
	private IDevice device;
	private readonly GUIStyle boxStyle = new GUIStyle();

	/// <summary>
	/// Makes the graph with its own camera under "/GUI Layout/Line Graphs" when the scene has it.
	/// </summary>
	public static MultiLineGraph Create(IDevice device, ConfigSettings config)
	{
		var graphObject = new GameObject(config.Label);
		GameObject parent = GameObject.Find("/GUI Layout/Line Graphs");
		if (parent != null)
			graphObject.transform.parent = parent.transform;
		var camera = graphObject.AddComponent<Camera>();
		camera.clearFlags = CameraClearFlags.Nothing;
		camera.cullingMask = 0;
		var graph = graphObject.AddComponent<MultiLineGraph>();
		graph.Configure(device, config);
		return graph;
	}

	public ConfigSettings Config { get { return config; } }

	public LineConfig GetLine(int index)
	{
		return config.Lines[index];
	}

	private void Configure(IDevice device, ConfigSettings settings)
	{
		config = settings;
		this.device = device;
		foreach (var lineConfig in settings.Lines)
		{
			var line = CreateLine(device, lineConfig.MeasurementId);
			line.SetProperties(GraphLineBase.LineConfig.Default, lineConfig.NormalColor, lineConfig.Legend ?? string.Empty, DisabledGUITintColor);
			line.YAxis = (GraphLineBase.Axis)lineConfig.YAxis;
			AddLine(line);
		}
		AxisMin = new Vector2(0f, Mathf.Min(settings.YAxisRange.Min, settings.YAxisRange.Max));
		AxisMax = new Vector2(settings.XAxisLength, Mathf.Max(settings.YAxisRange.Min, settings.YAxisRange.Max));
		LabelText = settings.Label;
		AxisLabelPrecision = new Vector2(settings.XAxisLabelPrecision, settings.YAxisLabelPrecision);
		AutoAddsPauseMarkers = settings.AutoAddsPauseMarkers;
		HasToggleAutoRangeButton = settings.HasToggleAutoRangeButton;
		YAxisRangeMode = settings.AutoAdjustsYAxisRange ? AxisRangeMode.Auto : AxisRangeMode.Fixed;
		HasYAxisControls = settings.HasYAxisControls;
		XAxisMinRange = settings.XAxisMinRange;

		boxStyle.font = Calc.DefaultFontProvider.GetFont(TeldeTix.Screen.AdjustFontSize(11));
		boxStyle.alignment = TextAnchor.MiddleRight;
		boxStyle.normal.background = Resources.Load<Texture2D>("Mobile/Textures/single_number_bg");
		boxStyle.padding.left = 4;
		boxStyle.padding.right = 4;
	}

	protected override Color CheckGraphLineSegmentColor(CustomGraphLine graphLine, Vector2 point, Color segColor)
	{
		LineConfig lineConfig = config.Lines[graphLine.Index];
		if (device != null && !string.IsNullOrEmpty(lineConfig.ErrorMeasurementId))
		{
			IDataChannel error = device.GetDataChannel(lineConfig.ErrorMeasurementId);
			if (error != null && error.Data.HasValue && error.Data.Value > 0f)
				return lineConfig.ErrorColor;
		}
		return segColor;
	}

	protected override void OnGraphGUI()
	{
		base.OnGraphGUI();
		if (config.HasBoxes && Visible)
			DrawBoxes();
	}

	/// <summary>
	/// One box a line, top right in the plot: the line's last value with its units.
	/// </summary>
	private void DrawBoxes()
	{
		float y = guiGraphRect.y + 2f;
		for (int i = 0; i < lines.Count; i++)
		{
			int count = lines[i].GetDataSampleCount();
			if (count == 0)
				continue;
			float value = lines[i].GetDataSampleOriginalValue(count - 1).y;
			string text = value.ToString("F" + config.YAxisLabelPrecision);
			if (!string.IsNullOrEmpty(config.Lines[i].Units))
				text += " " + config.Lines[i].Units;
			Vector2 size = boxStyle.CalcSize(new GUIContent(text));
			boxStyle.normal.textColor = config.Lines[i].NormalColor;
			GUI.Label(new Rect(guiGraphRect.x + guiGraphRect.width - size.x - 2f, y, size.x, size.y), text, boxStyle);
			y += size.y + 2f;
		}
	}
}
