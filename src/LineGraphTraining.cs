using System.Collections.Generic;
using TeldeTix.Biofeedback;
using TeldeTix.Data;
using TeldeTix.Mobile;
using UnityEngine;

/// <summary>
/// Time line graph of the graph training pages. While it runs, each line reads its data channel
/// every UpdateInterval seconds and the x axis follows the time. Comments and pause markers are
/// vertical lines at their time, with their text at the top.
/// </summary>
public class LineGraphTraining : GraphSite, IRunnableGraph
{
	public enum AxisRangeMode
	{
		Fixed,
		Auto
	}

	/// <summary>
	/// A graph line that reads one measurement of a device.
	/// </summary>
	public class CustomGraphLine : GraphLine
	{
		private readonly IDevice device;
		private readonly string measurementId;
		private readonly string noDataMessage;

		public CustomGraphLine(IDevice device, string measurementId, string noDataMessage)
		{
			this.device = device;
			this.measurementId = measurementId;
			this.noDataMessage = noDataMessage ?? string.Empty;
			Index = -1;
		}

		/// <summary>
		/// Place in the graph's lines, set by AddLine.
		/// </summary>
		public int Index { get; set; }

		public string MeasurementId { get { return measurementId; } }

		public string NoDataMessage { get { return noDataMessage; } }

		public IDataChannel Channel
		{
			get { return device == null ? null : device.GetDataChannel(measurementId); }
		}

		/// <summary>
		/// The value to plot for a reading: Ranged lines plot the share of the measurement's range,
		/// ReverseRanged lines one minus that share.
		/// </summary>
		public float ToPlotValue(float data)
		{
			if (YAxis == Axis.Standard || device == null)
				return data;
			Measurement measurement = device.MeasurementRegistry.FindMeasurement(measurementId);
			float ranged = measurement == null ? data : measurement.Range.Clamp(data);
			return YAxis == Axis.ReverseRanged ? 1f - ranged : ranged;
		}
	}

	private struct Comment
	{
		public float Time;
		public string Text;
		public bool IsPauseMarker;
	}

	private static readonly Color pauseMarkerColor = new Color(0.8f, 0.8f, 0.8f, 0.8f);

	protected readonly List<CustomGraphLine> lines = new List<CustomGraphLine>();
	private readonly List<Comment> comments = new List<Comment>();
	private readonly GUIStyle commentStyle = new GUIStyle();
	private readonly GUIStyle noDataStyle = new GUIStyle();
	private PushButton zoomInButton;
	private PushButton zoomOutButton;

	private bool recording;
	private bool paused;
	protected float currentTime;
	protected float runStartTime;
	protected float lastSampleRealtime = -1f;

	public static GraphLineBase CreateLine(IDevice device, string measurementId, string noDataMessage = "")
	{
		return new CustomGraphLine(device, measurementId, noDataMessage);
	}

	protected override void OnAwake()
	{
		base.OnAwake();
		commentStyle.font = Calc.DefaultFontProvider.GetFont(TeldeTix.Screen.AdjustFontSize(10));
		commentStyle.alignment = TextAnchor.UpperLeft;
		commentStyle.clipping = TextClipping.Overflow;
		noDataStyle.font = Calc.DefaultFontProvider.GetFont(TeldeTix.Screen.AdjustFontSize(16));
		noDataStyle.normal.textColor = Color.white;
		noDataStyle.alignment = TextAnchor.MiddleCenter;
		CommentLineColor = new Color(0.905f, 0.807f, 0.286f, 1f);
	}

	public void AddLine(GraphLineBase line)
	{
		var customLine = (CustomGraphLine)line;
		customLine.Index = lines.Count;
		lines.Add(customLine);
	}

	public int LineCount { get { return lines.Count; } }

	public Color CommentLineColor
	{
		get { return commentStyle.normal.textColor; }
		set { commentStyle.normal.textColor = value; }
	}

	/// <summary>
	/// A comment's text is shown only this far from the last shown one: in x axis units when
	/// absolute, else in widths of the comment's text.
	/// </summary>
	public float CommentsMinimalInterval { get; set; }

	public bool CommentsMinimalIntervalIsAbsolute { get; set; }

	/// <summary>
	/// A pause of the graph leaves a marker at its time.
	/// </summary>
	public bool AutoAddsPauseMarkers { get; set; }

	/// <summary>
	/// Auto fits the y axis to the values shown; the autorange button switches between the two.
	/// </summary>
	public AxisRangeMode YAxisRangeMode
	{
		get { return IsToggleAutoRangeButtonOn ? AxisRangeMode.Auto : AxisRangeMode.Fixed; }
		set { IsToggleAutoRangeButtonOn = value == AxisRangeMode.Auto; }
	}

	/// <summary>
	/// "+" and "-" buttons that zoom the y axis in and out.
	/// </summary>
	public bool HasYAxisControls
	{
		get { return zoomInButton != null; }
		set
		{
			if (value == HasYAxisControls)
				return;
			zoomInButton = value ? CreateZoomButton("+") : null;
			zoomOutButton = value ? CreateZoomButton("-") : null;
		}
	}

	private static PushButton CreateZoomButton(string title)
	{
		var button = new PushButton();
		button.Title = title;
		return button;
	}

	/// <summary>
	/// Adds a comment at a time of the x axis; -1 is now.
	/// </summary>
	public void AddComment(string text, float time, bool isPauseMarker)
	{
		comments.Add(new Comment {
			Time = time < 0f ? currentTime : ToGraphTime(time),
			Text = text,
			IsPauseMarker = isPauseMarker
		});
	}

	/// <summary>
	/// The x of a time given by the caller; the graph's own clock by default.
	/// </summary>
	protected virtual float ToGraphTime(float time)
	{
		return time;
	}

	/// <summary>
	/// Colour of the segment that ends at the point; the reading's colour by default.
	/// </summary>
	protected virtual Color CheckGraphLineSegmentColor(CustomGraphLine graphLine, Vector2 point, Color segColor)
	{
		return segColor;
	}

	#region IRunnableGraph

	public virtual bool Run(float xAxisOffset = 0)
	{
		if (recording)
			return false;
		recording = true;
		paused = false;
		currentTime = xAxisOffset;
		runStartTime = xAxisOffset;
		updateTimer = 0f;
		return true;
	}

	public virtual bool Pause()
	{
		if (!recording || paused)
			return false;
		paused = true;
		if (AutoAddsPauseMarkers)
			AddComment("Paused", -1f, true);
		return true;
	}

	public virtual bool Resume()
	{
		if (!recording || !paused)
			return false;
		paused = false;
		return true;
	}

	public void Stop()
	{
		ResetAll();
	}

	public virtual bool CanRun { get { return true; } }

	public bool IsRunning { get { return recording; } }

	public bool IsPaused { get { return paused; } }

	public bool XAxisIsTime { get { return timeX; } }

	#endregion

	/// <summary>
	/// Stops the graph and clears its lines and comments; the axes go back to their first range.
	/// </summary>
	public override void ResetAll()
	{
		base.ResetAll();
		recording = false;
		paused = false;
		currentTime = 0f;
		lastSampleRealtime = -1f;
		foreach (var line in lines)
			line.Reset();
		comments.Clear();
	}

	protected override void OnGraphUpdate()
	{
		base.OnGraphUpdate();
		if (recording && !paused)
		{
			updateTimer += Time.deltaTime;
			if (updateTimer >= updateInterval)
			{
				SampleLines(updateTimer);
				updateTimer = 0f;
			}
			UpdateAxes();
		}
	}

	/// <summary>
	/// Advances the graph's clock and adds each line's current reading.
	/// </summary>
	protected virtual void SampleLines(float elapsed)
	{
		currentTime += elapsed;
		foreach (var line in lines)
		{
			IDataChannel channel = line.Channel;
			if (channel != null && channel.Data.HasValue)
				AddSample(line, currentTime, channel.Data.Value, channel.Color);
		}
	}

	protected void AddSample(CustomGraphLine line, float time, float data, Color? color)
	{
		var point = new Vector2(time, line.ToPlotValue(data));
		line.AddPoint(point, CheckGraphLineSegmentColor(line, point, color ?? line.LineColor));
		lastSampleRealtime = Time.realtimeSinceStartup;
	}

	/// <summary>
	/// How long the x axis is while running.
	/// </summary>
	protected virtual float XAxisLength
	{
		get { return DefaultAxisMax.x - DefaultAxisMin.x; }
	}

	/// <summary>
	/// The x axis shows the last XAxisLength seconds; an auto y axis fits the shown values with a
	/// tenth of their spread to spare.
	/// </summary>
	private void UpdateAxes()
	{
		float length = XAxisLength;
		float xMax = Mathf.Max(currentTime, runStartTime + length);
		Vector2 min = AxisMin;
		Vector2 max = AxisMax;
		min.x = xMax - length;
		max.x = xMax;
		SyncLines(min, max);

		if (YAxisRangeMode == AxisRangeMode.Auto)
		{
			float low = float.MaxValue, high = float.MinValue;
			foreach (var line in lines)
			{
				float lineLow, lineHigh;
				if (line.TryGetVisibleYAxisRange(out lineLow, out lineHigh))
				{
					low = Mathf.Min(low, lineLow);
					high = Mathf.Max(high, lineHigh);
				}
			}
			if (low <= high)
			{
				float spare = high > low ? (high - low) * 0.1f : Mathf.Max(Mathf.Abs(high) * 0.05f, 0.001f);
				min.y = low - spare;
				max.y = high + spare;
			}
		}

		if (min != AxisMin)
			AxisMin = min;
		if (max != AxisMax)
			AxisMax = max;
	}

	private void SyncLines(Vector2 min, Vector2 max)
	{
		Rect drawingRect = graphRect;
		foreach (var line in lines)
		{
			if (line.AxisMin != min)
				line.AxisMin = min;
			if (line.AxisMax != max)
				line.AxisMax = max;
			if (line.DrawingRect != drawingRect)
				line.DrawingRect = drawingRect;
			line.Enabled = guiEnabled;
		}
	}

	protected override void OnToggleAutoRangeButtonPressed()
	{
		if (YAxisRangeMode == AxisRangeMode.Fixed)
			SetYAxisRange(DefaultAxisMin.y, DefaultAxisMax.y);
	}

	private void SetYAxisRange(float low, float high)
	{
		AxisMin = new Vector2(AxisMin.x, low);
		AxisMax = new Vector2(AxisMax.x, high);
	}

	/// <summary>
	/// The smallest y range the zoom goes to.
	/// </summary>
	protected virtual float MinYAxisZoomRange
	{
		get { return 0f; }
	}

	/// <summary>
	/// Zooms the y axis around its centre by the factor; the axis then keeps that range.
	/// </summary>
	private void ZoomYAxis(float factor)
	{
		float centre = (AxisMin.y + AxisMax.y) / 2f;
		float half = Mathf.Max((AxisMax.y - AxisMin.y) * factor, MinYAxisZoomRange) / 2f;
		YAxisRangeMode = AxisRangeMode.Fixed;
		SetYAxisRange(centre - half, centre + half);
	}

	protected override void OnGraphPostRender()
	{
		base.OnGraphPostRender();
		if (!Visible)
			return;

		SyncLines(AxisMin, AxisMax);
		foreach (var line in lines)
		{
			if (line.LineRenderMode == GraphLineBase.RenderMode.GL)
				line.RenderUsingGL();
		}

		float range = AxisMax.x - AxisMin.x;
		if (comments.Count == 0 || range <= 0f)
			return;
		gridMaterial.SetPass(0);
		GL.PushMatrix();
		TeldeTix.Screen.GL.LoadPixelMatrix();
		GL.Begin(GL.LINES);
		foreach (var comment in comments)
		{
			if (comment.Time < AxisMin.x || comment.Time > AxisMax.x)
				continue;
			float x = graphRect.x + (comment.Time - AxisMin.x) / range * graphRect.width;
			if (comment.IsPauseMarker)
			{
				DrawVerticalDashedLine(x, graphRect.y, graphRect.y + graphRect.height, dashedGridLineSegmentSize, dashedGridLineSegmentSpacing, pauseMarkerColor, false);
			}
			else
			{
				GL.Color(CommentLineColor);
				GL.Vertex3(x, graphRect.y, 0f);
				GL.Vertex3(x, graphRect.y + graphRect.height, 0f);
			}
		}
		GL.End();
		GL.PopMatrix();
	}

	protected override void OnGraphGUI()
	{
		base.OnGraphGUI();
		OnPostGUI();
		if (!Visible)
			return;

		foreach (var line in lines)
		{
			if (line.LineRenderMode == GraphLineBase.RenderMode.GUI && Event.current.type == EventType.Repaint)
				line.RenderUsingGUI();
			line.DrawLegend();
		}
		DrawComments();
		DrawNoDataMessage();
		DrawYAxisControls();
	}

	private void DrawComments()
	{
		float range = AxisMax.x - AxisMin.x;
		if (range <= 0f)
			return;
		float lastShownX = float.MinValue;
		foreach (var comment in comments)
		{
			if (comment.Time < AxisMin.x || comment.Time > AxisMax.x)
				continue;
			float x = guiGraphRect.x + (comment.Time - AxisMin.x) / range * guiGraphRect.width;
			Vector2 size = commentStyle.CalcSize(new GUIContent(comment.Text));
			float interval = CommentsMinimalIntervalIsAbsolute
				? CommentsMinimalInterval / range * guiGraphRect.width
				: CommentsMinimalInterval * size.x;
			if (x - lastShownX < interval)
				continue;
			lastShownX = x;
			GUI.Label(new Rect(x + 2f, guiGraphRect.y + LabelRect.height, size.x, size.y), comment.Text, commentStyle);
		}
	}

	private void DrawNoDataMessage()
	{
		foreach (var line in lines)
		{
			if (line.NoDataMessage.Length == 0)
				continue;
			IDataChannel channel = line.Channel;
			if (channel == null || !channel.Data.HasValue)
			{
				GUI.Label(guiGraphRect, line.NoDataMessage, noDataStyle);
				return;
			}
		}
	}

	private void DrawYAxisControls()
	{
		if (zoomInButton == null)
			return;
		// Square buttons as high as the graph's title, below it.
		float size = LabelRect.height;
		float top = guiGraphRect.y + size + 2f;
		zoomInButton.Frame = new Rect(guiGraphRect.x + 2f, top, size, size);
		zoomOutButton.Frame = new Rect(guiGraphRect.x + 2f, top + size + 2f, size, size);
		if (zoomInButton.OnGUI() == GUIElement.State.Active)
			ZoomYAxis(0.5f);
		if (zoomOutButton.OnGUI() == GUIElement.State.Active)
			ZoomYAxis(2f);
	}
}
