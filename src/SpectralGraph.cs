/*
 * Draws a bar chart of spectral bins read from a connected device channel. On each graph update it
 * samples the channel at a fixed interval, and then a dirty-flag pipeline runs: pending calc flags
 * trigger RebuildData, which maps raw readings to 0..1 bar heights and, when auto-ranging, widens
 * or refits the axes, then sets a layout flag. On the next GUI pass BuildTransformedData turns
 * those heights into pixel rectangles and per-bar colors, which post-render draws as GL quads with
 * optional borders. The GUI pass also shows a centred no-data message from the first sampling tick
 * until a non-empty channel arrives.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using TeldeTix;
using TeldeTix.Data;
using TeldeTix.Localization;
using TeldeTix.Mobile;

using Screen = TeldeTix.Screen;

public class SpectralGraph : GraphBase {

	// --- PROTECTED TYPE DECLARATIONS ---
	[Flags]
	protected enum CalcFlags {
		None			= 0,
		RangedData		= 1 << 0,
		ResetYAxisRange	= 1 << 1,
		All				= RangedData | ResetYAxisRange
	}

	[Flags]
	protected enum LayoutFlags {
		None			= 0,
		Bars			= 1 << 0,
		NoDataMessage	= 1 << 1,
		All				= Bars | NoDataMessage
	}

	/// <summary>
	/// Orders boxed Vector2 values by x ascending, returning 0 for equal x.
	/// </summary>
	protected struct Vector2Comparer : IComparer {

		int IComparer.Compare(object x, object y) {
			float f = ((Vector2)x).x - ((Vector2)y).x;
			return f > 0f ? 1 : f < 0f ? -1 : 0;
		}
	}

	// --- PROTECTED CONSTANTS ---
	protected const int originalNoDataMessageFontSize = 20;
	/// <summary>
	/// Fraction of the graph width the no-data message may occupy; the box is centred, so 0.7
	/// leaves 15% on each side.
	/// </summary>
	protected const float noDataMessagePercentWidth = 0.7f;

	// --- PROTECTED MEMBERS ---

	// Graph Data
	protected Vector2[] originalData;
	/// <summary>
	/// One height per entry of originalData, in 0..1 after clamping and vertical scaling; it is
	/// reallocated together with originalData whenever the bin count changes.
	/// </summary>
	protected float[] rangedYData;
	/// <summary>
	/// Bar rectangles relative to graphRect, one per fixed bar or per data point; both gradient
	/// color arrays are always allocated at the same length.
	/// </summary>
	protected Rect[] transformedData;

	protected Color[] gradientFromColors;
	protected Color[] gradientToColors;

	// Graph Style
	protected Color barColor = new Color(1, 0.5f, 0, 1);
	protected Color barBorderColor = Color.clear;

	protected bool showBarBorders = true;

	// Graph Settings
	protected float barSpacing;
	/// <summary>
	/// Fraction of the height the data spans, centred: with 0.8, a clamped value of 0 maps to 0.1
	/// and 1 maps to 0.9.
	/// </summary>
	protected float vertScale = 1f;
	protected CalcFlags calcFlags = CalcFlags.None;
	/// <summary>
	/// Starts with every layout flag set so the first GUI pass lays out both the bars and the
	/// message.
	/// </summary>
	protected LayoutFlags layoutFlags = LayoutFlags.All;
	protected int fixedBarCount = 0;

	/// <summary>
	/// When true, raw Y values are treated as 0..1 fractions and mapped onto
	/// measurementMin..measurementMax before use.
	/// </summary>
	protected bool preRangedY = true;

	// Measurement
	protected string measurementID = string.Empty;
	protected float measurementMin;
	protected float measurementMax = 1;

	// No Data Message
	protected GUIStyle noDataMessageStyle = new GUIStyle();
	protected Rect noDataMessageRect = new Rect(0, 0, 0, 0);
	protected TeldeTix.Localization.String noDataMessage = (TeldeTix.Localization.String)string.Empty;
	protected Font originalNoDataMessageFont;
	/// <summary>
	/// Null until the first sampling tick sets it true; it turns false once a channel reports bins
	/// and stays false, even if bins drop to zero, until ResetAll makes it null again.
	/// </summary>
	protected bool? isNoDataMessageVisible = null;

	private bool autoAdjustsYAxisRange = false;

	/// <summary>
	/// Zeroes the X extent of both axes through the base setters, so no RangedData flag is raised,
	/// and clears the base class's initial-axis flags.
	/// </summary>
	public SpectralGraph() : base() {
		Vector2 temp = AxisMin;
		temp.x = 0;
		base.AxisMin = temp;
		temp = AxisMax;
		temp.x = 0;
		base.AxisMax = temp;

		hasInitialAxisMax = false;
		hasInitialAxisMin = false;

		noDataMessageStyle.normal.textColor = Color.white;
	}

	public bool AutoAdjustsYAxisRange {
		get { return autoAdjustsYAxisRange; }
		set { if(autoAdjustsYAxisRange != value) {
				autoAdjustsYAxisRange = value;
				// Turning auto-range on forces a full rebuild that discards the current Y axis;
				// turning it off restores the initial Y limits, whose setters in turn flag a
				// height rebuild.
				if(autoAdjustsYAxisRange) {
					calcFlags |= CalcFlags.All;
				} else {
					ClearCalcFlag(CalcFlags.ResetYAxisRange);
					Vector2 temp = AxisMin;
					temp.y = initialAxisMin.y;
					AxisMin = temp;
					temp = AxisMax;
					temp.y = initialAxisMax.y;
					AxisMax = temp;
				}
			}
		}
	}

	public override Vector2 AxisMin {
		get { return base.AxisMin; }
		// Any external axis change marks the heights for recomputation; RebuildData writes through
		// base.AxisMin and base.AxisMax so that it does not raise the flag again.
		set { base.AxisMin = value; calcFlags |= CalcFlags.RangedData; }
	}

	public override Vector2 AxisMax {
		get { return base.AxisMax; }
		set { base.AxisMax = value; calcFlags |= CalcFlags.RangedData; }
	}

	public float MeasurementMax {
		get { return measurementMax; }
		set {
			// These limits only affect heights when preRangedY is set, so a rebuild is flagged
			// only then.
			if(!Mathf.Approximately(measurementMax, value)) {
				measurementMax = value;
				if(preRangedY)
					calcFlags |= CalcFlags.RangedData;
			}
		}
	}

	public float MeasurementMin {
		get { return measurementMin; }
		set {
			if(!Mathf.Approximately(measurementMin, value)) {
				measurementMin = value;
				if(preRangedY)
					calcFlags |= CalcFlags.RangedData;
			}
		}
	}

	public string NoDataMessage {
		get { return noDataMessage.RawValue; }
		set {
			if(noDataMessage != (TeldeTix.Localization.String)value) {
				noDataMessage = (TeldeTix.Localization.String)value;
				layoutFlags |= LayoutFlags.NoDataMessage;
			}
		}
	}

	public Color NoDataMessageTextColor {
		get { return noDataMessageStyle.normal.textColor; }
		set { noDataMessageStyle.normal.textColor = value; }
	}

	public bool PreRangedY {
		get { return preRangedY; }
		set {
			if(preRangedY != value) {
				calcFlags |= CalcFlags.RangedData;
				preRangedY = value;
			}
		}
	}

	public string MeasurementID {
		get { return measurementID; }
		set { measurementID = value; }
	}

	public Color BarColor {
		get { return barColor; }
		set { barColor = value; }
	}

	public Color BarBorderColor {
		get { return barBorderColor; }
		set { barBorderColor = value; }
	}

	public bool ShowBarBorders {
		get { return showBarBorders; }
		set { showBarBorders = value; }
	}

	public float BarSpacing {
		get { return barSpacing; }
		set { barSpacing = value; }
	}

	public int FixedBarCount {
		get { return fixedBarCount; }
		// Negative counts clamp to 0, and 0 selects one bar per data point.
		set { if(fixedBarCount != value) { fixedBarCount = value; if(fixedBarCount < 0) fixedBarCount = 0; layoutFlags |= LayoutFlags.Bars; } }
	}

	protected override void OnGraphUpdate() {
		base.OnGraphUpdate();
		if(recording) {
			updateTimer += Time.deltaTime;
		}

		// Sampling runs only once the timer exceeds updateInterval while recording and unpaused;
		// the timer is reset on each such tick even when no device is connected.
		if(updateTimer > updateInterval && !paused && recording) {
			if(isNoDataMessageVisible == null) {
				isNoDataMessageVisible = true;
				layoutFlags |= LayoutFlags.NoDataMessage;
			}

			bool connected = SVClient.instance != null && SVClient.instance.IsConnected();

			if(connected) {
				ISpectralDataChannel currentData = SVClient.instance.GenericDevice.GetSpectralDataChannel(measurementID);

				if(currentData != null) {
					if(currentData.BinCount > 0) {
						isNoDataMessageVisible = false;
						// Arrays are reused in place while the bin count is unchanged.
						if(originalData == null || originalData.Length != currentData.BinCount) {
							originalData = new Vector2[currentData.BinCount];
							rangedYData = new float[originalData.Length];
						}

						for(int ii = 0; ii < currentData.BinCount; ii++) {
							originalData[ii] = currentData[ii].Value;
						}

						calcFlags |= CalcFlags.RangedData;
					} else {
						// An empty channel drops all data and bar arrays, so post-render draws
						// nothing.
						originalData = null;
						rangedYData = null;
						transformedData = null;
						gradientFromColors = null;
						gradientToColors = null;
					}
				}
			}

			updateTimer = 0;
		}

		// Calc work runs on every frame a flag is pending, not only on sampling ticks, so axis or
		// measurement changes take effect on the next update.
		if(calcFlags != CalcFlags.None) {
			ProcessCalcFlags();
		}
	}

	public override void Layout(Rect rect) {
		base.Layout(rect);
		// Any new bounds invalidate both the bar rectangles and the message box.
		layoutFlags |= LayoutFlags.All;
	}

	protected override void OnGraphPostRender() {
		base.OnGraphPostRender();

		if(visible) {
			if(transformedData != null) {
				GL.PushMatrix();
				Screen.GL.LoadPixelMatrix();

				for(int ii = 0; ii < transformedData.Length; ii++) {
					Rect rect = transformedData[ii];

					// Fill
					GL.Begin(GL.QUADS);
					// The edge at rect.y + height takes the to-color and the edge at rect.y the
					// from-color, giving a vertical gradient; a disabled graph multiplies both by
					// disabledGUITintColor.
					GL.Color(guiEnabled ? gradientToColors[ii] : disabledGUITintColor * gradientToColors[ii]);
					GL.Vertex3(graphRect.x + rect.x, graphRect.y + rect.y + rect.height, 0);
					GL.Vertex3(graphRect.x + rect.x + rect.width, graphRect.y + rect.y + rect.height, 0);
					GL.Color(guiEnabled ? gradientFromColors[ii] : disabledGUITintColor * gradientFromColors[ii]);
					GL.Vertex3(graphRect.x + rect.x + rect.width, graphRect.y + rect.y, 0);
					GL.Vertex3(graphRect.x + rect.x, graphRect.y + rect.y, 0);
					GL.End();

					if(showBarBorders) {
						// Border
						GL.Begin(GL.LINES);
						GL.Color(guiEnabled ? barBorderColor : disabledGUITintColor * barBorderColor);
						GL.Vertex3(graphRect.x + rect.x, graphRect.y + rect.y + rect.height, 0);
						GL.Vertex3(graphRect.x + rect.x, graphRect.y + rect.y, 0);
						GL.Vertex3(graphRect.x + rect.x, graphRect.y + rect.y, 0);
						GL.Vertex3(graphRect.x + rect.x + rect.width, graphRect.y + rect.y, 0);
						GL.Vertex3(graphRect.x + rect.x + rect.width, graphRect.y + rect.y, 0);
						GL.Vertex3(graphRect.x + rect.x + rect.width, graphRect.y + rect.y + rect.height, 0);
						GL.Vertex3(graphRect.x + rect.x + rect.width, graphRect.y + rect.y + rect.height, 0);
						GL.Vertex3(graphRect.x + rect.x, graphRect.y + rect.y + rect.height, 0);
						GL.End();
					}
				}

				GL.PopMatrix();
			}
		}
	}

	protected override void OnGraphGUI() {
		base.OnGraphGUI();

		if(layoutFlags != LayoutFlags.None) {
			ProcessLayoutFlags();
		}

		// This local holds the global GUI state and shadows the field this.guiEnabled, the graph's
		// own state; GUI is disabled only around the graph's drawing and re-enabled afterwards
		// only if it was enabled on entry.
		bool guiEnabled = GUI.enabled;

		if(guiEnabled && !this.guiEnabled) {
			GUI.enabled = false;
		}

		// A height of 0, set when the localized text is empty, suppresses the label.
		if(visible && recording && !paused && isNoDataMessageVisible != null && isNoDataMessageVisible.Value && noDataMessageRect.height > 0) {
			GUI.Label(noDataMessageRect, noDataMessage.LocalizedValue, noDataMessageStyle);
		}

		base.OnPostGUI();

		if(guiEnabled && !this.guiEnabled) {
			GUI.enabled = true;
		}
	}

	/// <summary>
	/// Runs only while RangedData is pending and data exists; otherwise it returns with the flag
	/// still set, so the work is retried on each update until data arrives.
	/// </summary>
	private void RebuildData() {
		if(originalData == null || rangedYData == null)
			return;

		if(!IsCalcFlagSet(CalcFlags.RangedData))
			return;

		ClearCalcFlag(CalcFlags.RangedData);

		float? minX = null, minY = null, maxX = null, maxY = null;
		// Seeding the limits with the current Y axis means auto-range can only widen it; with
		// ResetYAxisRange pending they start empty, so the range refits to the data, and without
		// auto-range they stay empty and Y is untouched.
		if(!IsCalcFlagSet(CalcFlags.ResetYAxisRange)) {
			minY = AxisMin.y;
			maxY = AxisMax.y;
		} else {
			ClearCalcFlag(CalcFlags.ResetYAxisRange);
		}

		for(int ii = 0; ii < originalData.Length; ii++) {
			Vector2 pt = originalData[ii];
			float y = pt.y;
			if(preRangedY) {
				y = measurementMin + ((measurementMax - measurementMin) * pt.y);
			}
			if(autoAdjustsYAxisRange) {
				if(!minY.HasValue || y < minY.Value)
					minY = y;
				if(!maxY.HasValue || y > maxY.Value)
					maxY = y;
			}
			if(!minX.HasValue || pt.x < minX.Value)
				minX = pt.x;
			if(!maxX.HasValue || pt.x > maxX.Value)
				maxX = pt.x;
		}

		// The X axis extends one label interval past the last bin: bins at x 0..90 with an
		// interval of 10 give an axis of 0..100.
		if(maxX.HasValue)
			maxX = maxX.Value + XAxisLabelInterval;

		// Corner-case for constant readings.
		if(minY.HasValue && maxY.HasValue && Mathf.Approximately(maxY.Value - minY.Value, 0)) {
			maxY = null;
			minY = null;
		}

		if(minX.HasValue && maxX.HasValue && Mathf.Approximately(maxX.Value - minX.Value, 0)) {
			maxX = null;
			minX = null;
		}

		if(minX.HasValue || minY.HasValue) {
			Vector2 temp = AxisMin;
			if(minX.HasValue)
				temp.x = minX.Value;
			if(minY.HasValue)
				temp.y = minY.Value;
			base.AxisMin = temp;
		}

		if(maxX.HasValue || maxY.HasValue) {
			Vector2 temp = AxisMax;
			if(maxX.HasValue)
				temp.x = maxX.Value;
			if(maxY.HasValue)
				temp.y = maxY.Value;
			base.AxisMax = temp;
		}

		// Final pass
		layoutFlags |= LayoutFlags.Bars;

		for(int ii = 0; ii < originalData.Length; ii++) {
			Vector2 pt = originalData[ii];
			float y = pt.y;

			if(preRangedY) {
				y = measurementMin + ((measurementMax - measurementMin) * pt.y);
			}

			// With a Y axis of 0..50, vertScale 1 and a reading of 20, the height is 0.4; readings
			// outside the axis clamp to 0 or 1 before scaling.
			float result = (y - AxisMin.y) / (AxisMax.y - AxisMin.y);
			result = Mathf.Clamp01(result);
			result = (result * vertScale) + ((1f - vertScale) / 2f);
			rangedYData[ii] = result;
		}
	}

	public override void ResetAll() {
		base.ResetAll();
		isNoDataMessageVisible = null;
		originalData = null;
		rangedYData = null;
		transformedData = null;
		gradientFromColors = null;
		gradientToColors = null;
	}

	/// <summary>
	/// Override point for per-bar coloring; x is the bar centre or bin position in data units, and
	/// the default paints a solid bar with no gradient.
	/// </summary>
	protected virtual void GetColorsForBar(float x, float rangedY, out Color fromColor, out Color toColor) {
		fromColor = barColor;
		toColor = barColor;
	}

	private void BuildTransformedData() {
		if(originalData == null)
			return;

		// Arrays are replaced only when the target count changes, so repeated layouts reuse them.
		if(transformedData == null) {
			if(fixedBarCount > 0) {
				transformedData = new Rect[fixedBarCount];
				gradientFromColors = new Color[fixedBarCount];
				gradientToColors = new Color[fixedBarCount];
			} else {
				transformedData = new Rect[originalData.Length];
				gradientFromColors = new Color[originalData.Length];
				gradientToColors = new Color[originalData.Length];
			}
		} else if(fixedBarCount > 0 && transformedData.Length != fixedBarCount) {
			transformedData = new Rect[fixedBarCount];
			gradientFromColors = new Color[fixedBarCount];
			gradientToColors = new Color[fixedBarCount];
		} else if(fixedBarCount == 0 && transformedData.Length != originalData.Length) {
			transformedData = new Rect[originalData.Length];
			gradientFromColors = new Color[originalData.Length];
			gradientToColors = new Color[originalData.Length];
		}

		if(fixedBarCount > 0) {
			float xRange = AxisMax.x - AxisMin.x;
			// With a width of 400, spacing 10 and 5 bars: (400 - 20 - 40) / 5 = 68 pixels, with
			// one spacing before the first bar, between bars and after the last.
			float barWidth = ((graphRect.width - (barSpacing * 2) - ((fixedBarCount - 1) * barSpacing)) / fixedBarCount);
			// These convert pixel widths into data-space x units, so bars can be matched against
			// bin positions.
			float barWidthRatio = barWidth / graphRect.width * xRange;
			float barSpaceRatio = barSpacing / graphRect.width * xRange;

			// Data-ranges are not evenly distributed.
			// We must iterate through the bars and then search the original
			// data to plot the correct representation.

			float curXPos = AxisMin.x + barSpaceRatio;

			for(int fixedBarIndex = 0; fixedBarIndex < fixedBarCount; fixedBarIndex++) {
				Rect curRect = new Rect(barSpacing + ((barWidth + barSpacing) * fixedBarIndex), 0, barWidth, 0);
				int closestLowerDataIndex = -1;
				int closestUpperDataIndex = -1;
				int exactDataIndex = -1;
				float closestLowerDataX = float.MinValue;
				float closestUpperDataX = float.MinValue;
				float dataXMin = float.MaxValue;
				float averageY = 0;
				int averageCount = 0;
				for(int dataIndex = 0; dataIndex < originalData.Length; dataIndex++) {
					Vector2 curPair = originalData[dataIndex];
					// Bins inside the bar's span are averaged, and the nearest bins below and
					// above the span are tracked for interpolation.
					if(curPair.x >= curXPos && curPair.x <= curXPos + barWidthRatio) {
						averageY += rangedYData[dataIndex];
						averageCount++;
					}

					if(curPair.x > closestLowerDataX && curPair.x < curXPos) {
						closestLowerDataX = curPair.x;
						closestLowerDataIndex = dataIndex;
					}

					if(curPair.x < dataXMin && curPair.x > curXPos + barWidthRatio) {
						dataXMin = curPair.x;
						closestUpperDataIndex = dataIndex;
					}
				}

				float curDataY;

				if(exactDataIndex < 0 && averageCount == 0) {
					// No data in bar range.

					if(closestLowerDataIndex >= 0 || closestUpperDataIndex >= 0) {
						// Get closest points and interpolate.
						float priorY = 0;
						float postY = 0;

						// When one side has no neighbour, that side is pinned to the axis edge
						// with height 0; otherwise the height is interpolated: a lower bin at x 0
						// with height 0.6, an upper bin at x 10 with height 0.2 and a bar centre
						// at 2.5 give a ratio of 0.25 and a height of 0.5.
						if(closestLowerDataIndex < 0) {
							closestLowerDataX = AxisMin.x;
							postY = rangedYData[closestUpperDataIndex];
						} else if(closestUpperDataIndex < 0) {
							priorY = rangedYData[closestLowerDataIndex];
							dataXMin = AxisMax.x;
						} else {
							priorY = rangedYData[closestLowerDataIndex];
							postY = rangedYData[closestUpperDataIndex];
						}

						float ratio = (curXPos + (barWidthRatio / 2) - closestLowerDataX) / (dataXMin - closestLowerDataX);
						curDataY = (((1f - ratio) * priorY) + (ratio * postY));
					} else {
						curDataY = 0;
					}
				} else if(exactDataIndex >= 0) {
					// Bar matches data exactly.
					curDataY = rangedYData[exactDataIndex];
				} else {
					// Intra-bar data. Take the bar average.
					curDataY = averageY / averageCount;
				}

				// Heights are fractions, so the rectangle height in pixels is that fraction of
				// graphRect.height.
				curRect.height = graphRect.height * curDataY;
				transformedData[fixedBarIndex] = curRect;
				GetColorsForBar(curXPos + (barWidthRatio / 2), curDataY, out gradientFromColors[fixedBarIndex], out gradientToColors[fixedBarIndex]);

				// Advances past this bar and the following gap in data units, matching the pixel
				// layout above.
				curXPos += barSpaceRatio + barWidthRatio;
			}
		} else {
			// Data-ranges are evenly distributed and directly mappable to bars.
			// We can simply iterate through data and create a bar per entry.

			float areaX = AxisMax.x - AxisMin.x;

			// Calculate Bar-width based on the smallest x-range.
			// This will ensure all bars remain constant in width.
			float barWidth = float.MaxValue;
			// The width is the smallest gap between consecutive bins in pixels, minus the spacing,
			// so bars keep one width and do not overlap when bins are sorted by x; with a single
			// bin the loop does not run and barWidth stays float.MaxValue.
			for(int ii = 0; ii < originalData.Length - 1; ii++) {
				Vector2 priorPair = originalData[ii];
				Vector2 postPair = originalData[ii + 1];
				float xDiff = (postPair.x - priorPair.x) / areaX * graphRect.width - barSpacing;
				if(xDiff < barWidth) {
					barWidth = xDiff;
				}
			}

			// Create bars and position at the measurement point.
			for(int ii = 0; ii < originalData.Length; ii++) {
				Vector2 curPair = originalData[ii];

				// Bars are left-aligned at their bin: a bin at x 30 on an axis of 0..100 over 400
				// pixels starts at 120 pixels.
				Rect rect = new Rect((curPair.x - AxisMin.x) / areaX * graphRect.width, 0, barWidth, rangedYData[ii] * graphRect.height);
				GetColorsForBar(curPair.x, rangedYData[ii], out gradientFromColors[ii], out gradientToColors[ii]);
				transformedData[ii] = rect;
			}
		}
	}

	protected bool IsCalcFlagSet(CalcFlags flag) {
		// True only when every bit of the given flag is set.
		return (calcFlags & flag) == flag;
	}

	protected void ClearCalcFlag(CalcFlags flag) {
		calcFlags &= ~flag;
	}

	protected bool IsLayoutFlagSet(LayoutFlags flag) {
		return (layoutFlags & flag) == flag;
	}

	protected void ClearLayoutFlag(LayoutFlags flag) {
		layoutFlags &= ~flag;
	}

	protected void ProcessCalcFlags() {
		RebuildData();
	}

	/// <summary>
	/// With no data, BuildTransformedData returns early but the Bars flag is still cleared, so the
	/// bars wait until the next RebuildData sets it again.
	/// </summary>
	protected void ProcessLayoutFlags() {
		if(IsLayoutFlagSet(LayoutFlags.Bars)) {
			BuildTransformedData();
			ClearLayoutFlag(LayoutFlags.Bars);
		}

		if(IsLayoutFlagSet(LayoutFlags.NoDataMessage)) {
			LayoutNoDataMessage();
			ClearLayoutFlag(LayoutFlags.NoDataMessage);
		}
	}

	protected override void OnAwake() {
		base.OnAwake();
		// The screen-adjusted font is kept so LayoutNoDataMessage can restore it before every
		// measurement.
		noDataMessageStyle.font = Calc.DefaultFontProvider.GetFont(Screen.AdjustFontSize(originalNoDataMessageFontSize));
		originalNoDataMessageFont = noDataMessageStyle.font;
		noDataMessageStyle.wordWrap = true;
		noDataMessageStyle.alignment = TextAnchor.MiddleCenter;
	}

	protected void LayoutNoDataMessage() {
		// While the message is hidden nothing changes, and the cleared flag means the box is not
		// re-measured until something sets the flag again.
		if(isNoDataMessageVisible != null && isNoDataMessageVisible.Value) {
			if(string.IsNullOrEmpty(noDataMessage.LocalizedValue)) {
				noDataMessageRect.height = 0;
			} else {
				noDataMessageRect = guiGraphRect;
				noDataMessageRect.width *= noDataMessagePercentWidth;
				noDataMessageStyle.font = originalNoDataMessageFont;
				int fontSize;
				// The height comes from measuring the wrapped text at 70% of the graph width, and
				// the box is then centred in guiGraphRect.
				noDataMessageRect.height = noDataMessageStyle.CalcSize(noDataMessage.LocalizedValue, new Vector2(noDataMessageRect.width, noDataMessageRect.height), Screen.AdjustFontSize(originalNoDataMessageFontSize), out fontSize).y;
				noDataMessageRect.x = (guiGraphRect.x + (guiGraphRect.width / 2)) - (noDataMessageRect.width / 2);
				noDataMessageRect.y = (guiGraphRect.y + (guiGraphRect.height / 2)) - (noDataMessageRect.height / 2);
			}
		}
	}

	public override bool Run() {
		bool result = base.Run();
		// Starting a run with auto-range on discards the previous Y range, so the next rebuild
		// fits the axis to the new data only.
		if(autoAdjustsYAxisRange) {
			calcFlags |= CalcFlags.All;
		}
		return result;
	}

	protected sealed override void OnToggleAutoRangeButtonPressed() {
		base.OnToggleAutoRangeButtonPressed();
		// Keeps the auto-range state in step with the toggle button, which triggers the rebuild or
		// restore handled by the property.
		AutoAdjustsYAxisRange = IsToggleAutoRangeButtonOn;
	}
}
