using System;
using System.Collections.Generic;
using TeldeTix.Mobile;
using UnityEngine;

/// <summary>
/// Axis labels, grid lines and stripes of the graph sites (GraphSite, GraphBase). Labels are put on
/// round steps of the axis range (Calc.GetGraphAxisParams) and all take the size of the largest one.
/// Positions are relative to the bounds given: a label is centred on its grid line and on the edge
/// of the bounds it belongs to.
/// </summary>
public static class GraphSiteUtils
{
	public interface IAxisLabel
	{
		bool Visible { get; set; }
		string Text { get; set; }
		float Value { get; set; }
		float AlignedValue { get; set; }
		/// <summary>
		/// Pixel position of the label's value along the axis, in the coordinates of the bounds.
		/// </summary>
		float GridLine { get; set; }
		Rect Rect { get; set; }
		Vector2 Size { get; set; }
		Vector2 Location { get; set; }
	}

	public enum AxisPlacement
	{
		VerticalLeft,
		VerticalRight,
		HorizontalBottom,
		LeftOrAbove = VerticalLeft,
		RightOrBelow = VerticalRight
	}

	public struct AxisParameters
	{
		public float AxisMin;
		public float AxisMax;
		public AxisPlacement AxisPlacement;
		/// <summary>
		/// Dashed lines between two labels.
		/// </summary>
		public int NumIntermediaryGridLines;
		public Func<float, string> FormatLabel;
		public Func<float, bool> CanShowLabelAt;
		public GUIStyle LabelStyle;
		public float LabelPaddingX;
		public bool LabelPaddingXIsPercent;
		public float LabelPaddingY;
		public bool LabelPaddingYIsPercent;
		public bool LabelBackgroundShrinkingAllowed;
		/// <summary>
		/// Decimals shown; the label step is never smaller than the last shown decimal.
		/// </summary>
		public int LabelPrecision;
		public bool IntermediaryLabelsVisible;
		public bool FirstLabelVisible;
		public bool LastLabelVisible;
		/// <summary>
		/// Room left between two labels along the axis.
		/// </summary>
		public float LabelExtraPixelSpacing;
		/// <summary>
		/// GUI rect of the axis; a negative height flips the vertical axis so values grow upward.
		/// </summary>
		public Rect GraphBounds;

		// Results of PreCalculateAxisLabels.
		public Vector2 FixedLabelPixelSize;
		public float LabelIncrement;
	}

	private const int MaxLabels = 11;

	private static bool IsVertical(AxisParameters p)
	{
		return p.AxisPlacement != AxisPlacement.HorizontalBottom;
	}

	private static string FormatLabel(AxisParameters p, float value)
	{
		return p.FormatLabel != null ? p.FormatLabel(value) : value.ToString();
	}

	/// <summary>
	/// Fills the labels of the axis range with their texts, values, visibility and size, and gives
	/// the size of the largest label in FixedLabelPixelSize. How many labels there are depends on
	/// the length of GraphBounds along the axis.
	/// </summary>
	public static void PreCalculateAxisLabels<T>(ref AxisParameters p, List<T> labels) where T : struct, IAxisLabel
	{
		labels.Clear();
		p.FixedLabelPixelSize = Vector2.zero;
		p.LabelIncrement = 0f;
		if (!(p.AxisMax > p.AxisMin))
			return;

		bool vertical = IsVertical(p);
		Rect probe = new Rect();
		CalculateAxisLabelSize(p, FormatLabel(p, p.AxisMin), ref probe);
		float extent = vertical ? probe.height : probe.width;
		CalculateAxisLabelSize(p, FormatLabel(p, p.AxisMax), ref probe);
		extent = Mathf.Max(extent, vertical ? probe.height : probe.width);
		float length = Mathf.Abs(vertical ? p.GraphBounds.height : p.GraphBounds.width);

		// Each label keeps a label's extent free on both sides.
		int desired = Mathf.Clamp(Mathf.FloorToInt(length / (2f * extent + p.LabelExtraPixelSpacing + 1f)) + 1, 2, MaxLabels);
		Calc.GraphAxis axis = Calc.GetGraphAxisParams(p.AxisMin, p.AxisMax, desired, 0f);
		float smallestStep = Mathf.Pow(10f, -Mathf.Max(0, p.LabelPrecision));
		if (axis.increment < smallestStep)
			axis = Calc.GetGraphAxisParams(p.AxisMin, p.AxisMax, desired, smallestStep);
		if (axis.increment <= 0f || axis.numLabels > 100 * MaxLabels)
			return;
		p.LabelIncrement = axis.increment;

		float tolerance = axis.increment * 0.001f;
		for (int i = 0; i < axis.numLabels; i++)
		{
			float value = axis.min + i * axis.increment;
			if (value < p.AxisMin - tolerance || value > p.AxisMax + tolerance)
				continue;
			T label = new T();
			label.Value = value;
			label.AlignedValue = value;
			label.Text = FormatLabel(p, value);
			Rect rect = new Rect();
			CalculateAxisLabelSize(p, label.Text, ref rect);
			label.Rect = rect;
			p.FixedLabelPixelSize.x = Mathf.Max(p.FixedLabelPixelSize.x, rect.width);
			p.FixedLabelPixelSize.y = Mathf.Max(p.FixedLabelPixelSize.y, rect.height);
			labels.Add(label);
		}

		for (int i = 0; i < labels.Count; i++)
		{
			T label = labels[i];
			bool visible = i == 0 ? p.FirstLabelVisible : i == labels.Count - 1 ? p.LastLabelVisible : p.IntermediaryLabelsVisible;
			if (visible && p.CanShowLabelAt != null)
				visible = p.CanShowLabelAt(label.Value);
			label.Visible = visible;
			label.Size = p.FixedLabelPixelSize;
			labels[i] = label;
		}
	}

	/// <summary>
	/// Places the labels of PreCalculateAxisLabels in GraphBounds: each label's GridLine is the
	/// pixel position of its value, and its rect is centred there on the axis edge. A label that
	/// overlaps the previous shown one is hidden.
	/// </summary>
	public static void CalculateAndLayoutAxisLabels<T>(ref AxisParameters p, List<T> labels) where T : struct, IAxisLabel
	{
		bool vertical = IsVertical(p);
		Rect b = p.GraphBounds;
		int lastShown = -1;
		for (int i = 0; i < labels.Count; i++)
		{
			T label = labels[i];
			float position = GetPixelPosition(p, label.Value);
			label.GridLine = position;
			Vector2 size = label.Size;
			if (vertical)
			{
				float x = p.AxisPlacement == AxisPlacement.VerticalRight ? b.x + b.width : b.x;
				label.Location = new Vector2(x - size.x / 2f, position - size.y / 2f);
			}
			else
			{
				float y = Mathf.Max(b.y, b.y + b.height);
				label.Location = new Vector2(position - size.x / 2f, y - size.y / 2f);
			}

			if (label.Visible)
			{
				if (lastShown >= 0 && label.Rect.RectsIntersectStrict(labels[lastShown].Rect))
					label.Visible = false;
				else
					lastShown = i;
			}
			labels[i] = label;
		}
	}

	/// <summary>
	/// Darker stripes across every second interval between two labels of a vertical axis; y and
	/// height are measured like the labels' grid lines.
	/// </summary>
	public static void CalculateAndlayoutIntermediaryGridStripes<T>(AxisParameters p, List<T> labels, List<Rect> stripes) where T : struct, IAxisLabel
	{
		stripes.Clear();
		if (!IsVertical(p))
			return;
		Rect b = p.GraphBounds;
		for (int i = 0; i + 1 < labels.Count; i += 2)
		{
			float a = labels[i].GridLine;
			float c = labels[i + 1].GridLine;
			stripes.Add(new Rect(b.x, Mathf.Min(a, c), Mathf.Abs(b.width), Mathf.Abs(a - c)));
		}
	}

	/// <summary>
	/// Positions of the dashed lines that split each label step in NumIntermediaryGridLines + 1
	/// parts, over the whole axis range.
	/// </summary>
	public static void CalculateAndlayoutIntermediaryGridLines<T>(AxisParameters p, List<T> labels, List<float> gridLines) where T : struct, IAxisLabel
	{
		gridLines.Clear();
		int parts = p.NumIntermediaryGridLines + 1;
		if (parts < 2 || labels.Count == 0 || p.LabelIncrement <= 0f)
			return;
		float step = p.LabelIncrement / parts;
		float first = labels[0].Value;
		int from = Mathf.CeilToInt((p.AxisMin - first) / step - 0.001f);
		int to = Mathf.FloorToInt((p.AxisMax - first) / step + 0.001f);
		for (int j = from; j <= to && j - from < 100 * MaxLabels; j++)
		{
			if (j % parts == 0)
				continue;
			gridLines.Add(GetPixelPosition(p, first + j * step));
		}
	}

	/// <summary>
	/// The label's size: the text with its padding (in pixels, or as a share of the size), at least
	/// the label background unless shrinking is allowed.
	/// </summary>
	public static void CalculateAxisLabelSize(AxisParameters p, string labelText, ref Rect labelRect)
	{
		Vector2 textSize = p.LabelStyle.CalcSize(new GUIContent(labelText));
		float width = p.LabelPaddingXIsPercent ? textSize.x / (1f - 2f * p.LabelPaddingX) : textSize.x + 2f * p.LabelPaddingX;
		float height = p.LabelPaddingYIsPercent ? textSize.y / (1f - 2f * p.LabelPaddingY) : textSize.y + 2f * p.LabelPaddingY;
		Texture2D background = p.LabelStyle.normal.background;
		if (background != null && !p.LabelBackgroundShrinkingAllowed)
		{
			width = Mathf.Max(width, background.width);
			height = Mathf.Max(height, background.height);
		}
		labelRect.width = width;
		labelRect.height = height;
	}

	/// <summary>
	/// Whether two laid-out labels of the same graph overlap; hidden labels never do.
	/// </summary>
	public static bool AxisLabelsIntersect(AxisParameters xAxisParameters, IAxisLabel xAxisLabel, AxisParameters yAxisParameters, IAxisLabel yAxisLabel)
	{
		return xAxisLabel.Visible && yAxisLabel.Visible && xAxisLabel.Rect.RectsIntersectStrict(yAxisLabel.Rect);
	}

	private static float GetPixelPosition(AxisParameters p, float value)
	{
		Rect b = p.GraphBounds;
		float fraction = (value - p.AxisMin) / (p.AxisMax - p.AxisMin);
		return IsVertical(p) ? b.y + b.height * fraction : b.x + b.width * fraction;
	}
}
