using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using TeldeTix.Mobile;
using Range = TeldeTix.Math.Range;

/// <summary>
/// Draws one measurement of a recorded session (SVSession) as a curve over the IMGUI page that
/// holds it: background, axis labels, the session's comments, the audio time mark and the line.
/// The page calls init with the session, then layout with mainRect set, then render in its OnGUI.
/// </summary>
public class PlotGraph : MonoBehaviour
{
	public enum MeasurementsType
	{
		PercentToTarget,
		HeartRateSmoothness,
		SimpleHeartRateSmoothness,
		HeartRate,
		Pacer,
		AverageHeartRate,
		BVPAmplitude,
		SCL,
		SCLST,
		HeartRateRange,
		RawSmoothness,
		Valence,
		ArousalRelaxation
	}

	/// <summary>
	/// Duration labels the elapsed time under the graph; AutoSessionDateAndDuration puts the
	/// session's date and start time first.
	/// </summary>
	public enum AxisXLabelType
	{
		Duration,
		AutoSessionDateAndDuration
	}

	private const int axisLabelCount = 5;

	public bool showAxisXLabels = true;
	public bool showAxisYLabels = true;
	/// <summary>
	/// Manual Y labels are not computed from the data; no labels are drawn then.
	/// </summary>
	public bool axisYLabelsManual = false;
	public AxisXLabelType typeAxisX = AxisXLabelType.Duration;
	public MeasurementsType measureType = MeasurementsType.PercentToTarget;
	/// <summary>
	/// Thickness of the line in pixels, and the width of its anti-aliasing fringe.
	/// </summary>
	public float pointSize = 2f;
	public float AAsize = 1f;
	public Color defaultLineColor = new Color(0.2f, 0.4f, 0.9f, 0.95f);
	public string[] CommentsToIgnore;
	public Rect mainRect = new Rect(0, 0, 0, 0);
	public int MaxLines = 1;
	/// <summary>
	/// Seconds of the session marked with a vertical line (the audio position), or none.
	/// </summary>
	public float? MarkTime;

	private static Texture2D backgroundTexture;

	private SVSession session;
	private SVSession.RecordedMeasurement measurement;
	private float duration;
	private Range axisRange = new Range(0f, 1f);
	private bool percentLabels;
	private Color[] lineColors = new Color[0];
	private readonly List<KeyValuePair<float, string>> comments = new List<KeyValuePair<float, string>>();
	private Rect graphRect;
	private string[] labelsY = new string[0];
	private Rect[] labelYRects = new Rect[0];
	private string[] labelsX = new string[0];
	private Rect[] labelXRects = new Rect[0];
	private bool needsLayout;
	private readonly GUIStyle labelStyle = new GUIStyle();
	private readonly GUIStyle backgroundStyle = new GUIStyle();

	/// <summary>
	/// The light block drawn behind charted data (also behind the bar graphs).
	/// </summary>
	public static Texture BackgroundTexture
	{
		get
		{
			if (backgroundTexture == null)
			{
				backgroundTexture = new Texture2D(1, 1, TextureFormat.ARGB32, false);
				backgroundTexture.SetPixel(0, 0, new Color(1f, 1f, 1f, 0.55f));
				backgroundTexture.Apply();
			}
			return backgroundTexture;
		}
	}

	/// <summary>
	/// The engine's id of the measurement a graph type shows. PercentToTarget is the primary
	/// measurement of the current session's feedback class (else the review's statistic feedback);
	/// Valence and ArousalRelaxation only when the current session recorded them. Null when none.
	/// </summary>
	public static string GetMeasurementId(MeasurementsType type)
	{
		switch (type)
		{
			case MeasurementsType.PercentToTarget:
				if (SVClient.instance == null)
					return null;
				TeldeTix.FeedbackClass feedbackClass = null;
				if (SVSession.currentSession != null && !string.IsNullOrEmpty(SVSession.currentSession.PrimaryFeedbackType))
					feedbackClass = SVClient.instance.FindFeedbackClass(SVSession.currentSession.PrimaryFeedbackType);
				if (feedbackClass == null && !string.IsNullOrEmpty(SessionReview.CurrentFilter.StatisticFeedback))
					feedbackClass = SVClient.instance.FindFeedbackClass(SessionReview.CurrentFilter.StatisticFeedback);
				return feedbackClass == null ? null : feedbackClass.PrimaryMeasurementID;
			case MeasurementsType.HeartRateSmoothness: return "WDHRVLFP";
			case MeasurementsType.SimpleHeartRateSmoothness: return "WDSIMPLEHRV";
			case MeasurementsType.HeartRate: return "WDHR";
			case MeasurementsType.Pacer: return "BREATHPACER";
			case MeasurementsType.AverageHeartRate: return "WDHRA";
			case MeasurementsType.BVPAmplitude: return "WDZ17";
			case MeasurementsType.SCL: return "WDSCL";
			case MeasurementsType.SCLST: return "WDSCLST";
			case MeasurementsType.HeartRateRange: return "WDHRR";
			case MeasurementsType.RawSmoothness: return "WDHRVLFPABS";
			case MeasurementsType.Valence: return RecordedOrNull("WDZ18");
			case MeasurementsType.ArousalRelaxation: return RecordedOrNull("RELAXATION");
		}
		return null;
	}

	private static string RecordedOrNull(string measurementId)
	{
		return SVSession.currentSession != null && SVSession.currentSession.GetMeasurement(measurementId) != null ? measurementId : null;
	}

	/// <summary>
	/// Measurements that are fractions of a target (shown in percent).
	/// </summary>
	public static bool IsPercentToTargetLikeMeasurement(MeasurementsType type)
	{
		return type == MeasurementsType.PercentToTarget || type == MeasurementsType.Valence || type == MeasurementsType.ArousalRelaxation;
	}

	/// <summary>
	/// The values a graph of this type spans: the registered range for fractions of a target and
	/// smoothness, else the lowest to the highest recorded value. Null when the session did not
	/// record the measurement.
	/// </summary>
	public static Range? CalculateYAxisRange(SVSession session, MeasurementsType type, SessionReview.Summary summary)
	{
		SVSession.RecordedMeasurement recorded = session == null ? null : session.GetMeasurement(GetMeasurementId(type));
		if (recorded == null)
			return null;
		if (IsPercentToTargetLikeMeasurement(type) || type == MeasurementsType.HeartRateSmoothness || type == MeasurementsType.SimpleHeartRateSmoothness || recorded.Values.Count == 0)
			return recorded.Range;
		float min = float.MaxValue, max = float.MinValue;
		foreach (var value in recorded.Values)
		{
			min = Mathf.Min(min, value.Value);
			max = Mathf.Max(max, value.Value);
		}
		return new Range(min, max);
	}

	public void init(SVSession _session, SessionReview.Summary summary)
	{
		session = _session;
		measurement = session.GetMeasurement(GetMeasurementId(measureType));
		float.TryParse(session.GetDuration(), NumberStyles.Float, CultureInfo.InvariantCulture, out duration);

		Range? range = CalculateYAxisRange(session, measureType, summary);
		percentLabels = range.HasValue && range.Value.Min == 0f && range.Value.Max == 1f;
		axisRange = range ?? new Range(0f, 1f);
		if (axisRange.Type == TeldeTix.Math.RangeType.Empty)
			axisRange = new Range(axisRange.Min - 1f, axisRange.Max + 1f);

		lineColors = new Color[Mathf.Max(MaxLines, 1)];
		for (int i = 0; i < lineColors.Length; ++i)
			lineColors[i] = defaultLineColor;

		comments.Clear();
		foreach (var comment in session.Comments)
		{
			if (CommentsToIgnore == null || System.Array.IndexOf(CommentsToIgnore, comment.Value) < 0)
				comments.Add(comment);
		}
		needsLayout = true;
	}

	public void SetLineColor(int line, Color color)
	{
		if (line >= 0 && line < lineColors.Length)
			lineColors[line] = color;
	}

	/// <summary>
	/// Places the plot inside mainRect, leaving room for the axis labels on the left and below.
	/// </summary>
	public void layout()
	{
		needsLayout = false;
		labelStyle.font = Calc.DefaultFontProvider.GetFont(TeldeTix.Screen.AdjustFontSize(11));
		labelStyle.normal.textColor = new Color(0.247f, 0.247f, 0.247f, 1f);
		labelStyle.clipping = TextClipping.Overflow;
		labelStyle.alignment = TextAnchor.MiddleRight;
		backgroundStyle.normal.background = (Texture2D)BackgroundTexture;

		graphRect = mainRect;
		float labelHeight = labelStyle.CalcSize(new GUIContent("0")).y;

		// Y axis: rounded steps over the range, the top label first.
		labelsY = new string[0];
		if (showAxisYLabels && !axisYLabelsManual)
		{
			Calc.GraphAxis axis = Calc.GetGraphAxisParams(axisRange.Min, axisRange.Max, axisLabelCount);
			if (axis.numLabels > 1)
			{
				axisRange = new Range(axis.min, axis.max);
				labelsY = new string[axis.numLabels];
				float labelWidth = 0f;
				for (int i = 0; i < labelsY.Length; ++i)
				{
					float value = axis.max - axis.increment * i;
					labelsY[i] = percentLabels ? Mathf.RoundToInt(value * 100f) + "%" : value.ToString("0.##");
					labelWidth = Mathf.Max(labelWidth, labelStyle.CalcSize(new GUIContent(labelsY[i])).x);
				}
				graphRect.x += labelWidth + 6f;
				graphRect.width -= labelWidth + 6f;
			}
		}
		if (showAxisXLabels)
		{
			graphRect.height -= labelHeight + 4f;
		}

		labelYRects = new Rect[labelsY.Length];
		for (int i = 0; i < labelsY.Length; ++i)
		{
			float y = graphRect.y + graphRect.height * i / (labelsY.Length - 1);
			labelYRects[i] = new Rect(mainRect.x, y - labelHeight / 2f, graphRect.x - mainRect.x - 6f, labelHeight);
		}

		// X axis: the elapsed time at even steps, after the session's start when asked for.
		labelsX = new string[0];
		labelXRects = new Rect[0];
		if (showAxisXLabels)
		{
			labelsX = new string[axisLabelCount];
			labelXRects = new Rect[axisLabelCount];
			for (int i = 0; i < axisLabelCount; ++i)
			{
				labelsX[i] = Calc.GetTimeLabel(Mathf.RoundToInt(duration * i / (axisLabelCount - 1)));
				float width = graphRect.width / axisLabelCount;
				labelXRects[i] = new Rect(graphRect.x + graphRect.width * i / (axisLabelCount - 1) - width / 2f, graphRect.yMax + 4f, width, labelHeight);
			}
			if (typeAxisX == AxisXLabelType.AutoSessionDateAndDuration && session != null)
			{
				System.DateTime start;
				if (System.DateTime.TryParse(session.GetDate(), CultureInfo.InvariantCulture, DateTimeStyles.None, out start))
					labelsX[0] = start.ToString("M/d H:mm", CultureInfo.InvariantCulture);
			}
		}
	}

	public void Update()
	{
		if (needsLayout && session != null)
			layout();
	}

	/// <summary>
	/// Draws the graph. clip is the visible area in screen coordinates (the page's scroll view, or
	/// the graph itself); scroll is that view's position, already included in the GUI's offset.
	/// </summary>
	public void render(Rect clip, Vector2 scroll)
	{
		if (session == null)
			return;
		if (needsLayout)
			layout();

		GUI.Label(graphRect, string.Empty, backgroundStyle);
		labelStyle.alignment = TextAnchor.MiddleRight;
		for (int i = 0; i < labelsY.Length; ++i)
			GUI.Label(labelYRects[i], labelsY[i], labelStyle);
		labelStyle.alignment = TextAnchor.UpperCenter;
		for (int i = 0; i < labelsX.Length; ++i)
			GUI.Label(labelXRects[i], labelsX[i], labelStyle);
		labelStyle.alignment = TextAnchor.UpperLeft;
		foreach (var comment in comments)
			GUI.Label(new Rect(TimeToX(comment.Key) + 2f, graphRect.y, graphRect.xMax - TimeToX(comment.Key), graphRect.height), comment.Value, labelStyle);

		if (Event.current.type != EventType.Repaint || duration <= 0f)
			return;

		// GL draws in screen pixels with the origin at the bottom left.
		Vector2 offset = GUIUtility.GUIToScreenPoint(Vector2.zero);
		Rect visible = new Rect(graphRect.x + offset.x, graphRect.y + offset.y, graphRect.width, graphRect.height);
		if (!visible.Overlaps(clip))
			return;
		GL.PushMatrix();
		TeldeTix.Screen.GL.LoadPixelMatrix();
		foreach (var comment in comments)
			DrawVerticalLine(comment.Key, offset, clip, new Color(0.247f, 0.247f, 0.247f, 0.5f));
		if (MarkTime.HasValue)
			DrawVerticalLine(MarkTime.Value, offset, clip, Color.red);
		if (measurement != null && measurement.Values.Count > 1)
		{
			Color color = lineColors.Length > 0 ? lineColors[0] : defaultLineColor;
			Color fringe = color;
			fringe.a *= 0.35f;
			DrawLine(offset, clip, fringe, pointSize + AAsize * 2f);
			DrawLine(offset, clip, color, pointSize);
		}
		GL.PopMatrix();
	}

	private float TimeToX(float time)
	{
		return graphRect.x + graphRect.width * Mathf.Clamp01(time / duration);
	}

	private float ValueToY(float value)
	{
		return graphRect.yMax - graphRect.height * axisRange.Clamp(value);
	}

	/// <summary>
	/// One quad a segment between neighbouring values; segments leaving the visible area are left
	/// out.
	/// </summary>
	private void DrawLine(Vector2 offset, Rect clip, Color color, float thickness)
	{
		GL.Begin(GL.QUADS);
		GL.Color(color);
		for (int i = 1; i < measurement.Values.Count; ++i)
		{
			Vector2 from = new Vector2(TimeToX(measurement.Values[i - 1].Key), ValueToY(measurement.Values[i - 1].Value)) + offset;
			Vector2 to = new Vector2(TimeToX(measurement.Values[i].Key), ValueToY(measurement.Values[i].Value)) + offset;
			if (!clip.Contains(from) || !clip.Contains(to))
				continue;
			Vector3 pointFrom = new Vector3(from.x, UnityEngine.Screen.height - from.y, 0f);
			Vector3 pointTo = new Vector3(to.x, UnityEngine.Screen.height - to.y, 0f);
			Vector3 pointFrom2, pointTo2;
			Calc.CalcThickSegment(ref pointFrom, out pointFrom2, ref pointTo, out pointTo2, thickness);
			GL.Vertex(pointFrom);
			GL.Vertex(pointTo);
			GL.Vertex(pointTo2);
			GL.Vertex(pointFrom2);
		}
		GL.End();
	}

	private void DrawVerticalLine(float time, Vector2 offset, Rect clip, Color color)
	{
		float x = TimeToX(time) + offset.x;
		float top = Mathf.Max(graphRect.y + offset.y, clip.y);
		float bottom = Mathf.Min(graphRect.yMax + offset.y, clip.yMax);
		if (top >= bottom || x < clip.x || x > clip.xMax)
			return;
		GL.Begin(GL.LINES);
		GL.Color(color);
		GL.Vertex3(x, UnityEngine.Screen.height - top, 0f);
		GL.Vertex3(x, UnityEngine.Screen.height - bottom, 0f);
		GL.End();
	}
}
