/*
 * Plots one colored line graph in Unity from (x, y) samples, drawn either with immediate-mode GL
 * or with rotated GUI boxes. AddPoint stores each sample in data, appending it or, when
 * dataPointsSorted is false, inserting it by x. It also keeps a running average and bounding box,
 * and turns appended samples into pixel points inside drawingRect through TransformDataPoint and
 * AddTransformedDataPoint. Setters that change axes, size, scale or clipping only raise the
 * rebuildTransformedData or calcVisiblePointRange flags, which both render methods act on before
 * drawing. Breaks in the line are stored as points with negative y, which both renderers skip, and
 * DrawLegend places the legend label next to the first transformed point.
 */
using System;
using System.Collections.Generic;
using TeldeTix;
using TeldeTix.Mobile;
using UnityEngine;
using Screen = TeldeTix.Screen;

public class GraphLine : GraphLineBase {
	
	
	/// <summary>
	/// One stored sample: the raw (x, y) value passed to AddPoint and the color of the segment that
	/// starts at it; the one-argument constructor leaves the color clear.
	/// </summary>
	protected struct DataSample {
		public Vector2 originalValue;
		public Color   color;
		
		public DataSample (Vector2 _originalValue) {
			originalValue = _originalValue;
			color         = Color.clear;
		}
	}

	/// <summary>
	/// Orders samples by x alone, returning only the sign of the difference, so List.BinarySearch
	/// in FindDataSampleIndex can find an x whatever the y; samples with equal x compare as equal.
	/// </summary>
	protected struct DataSampleComparer : IComparer<DataSample> {
		
		int IComparer<DataSample>.Compare (DataSample x, DataSample y) {
			float xy = x.originalValue.x - y.originalValue.x;
			return xy > 0 ? 1 : xy < 0 ? -1 : 0;
		}
		
	}

	/// <summary>
	/// Raw samples; FindDataSampleIndex and the visible range logic assume this list is sorted by
	/// x.
	/// </summary>
	protected List<DataSample> data               = new List<DataSample>();
	/// <summary>
	/// Pixel points relative to the drawingRect origin for the visible slice. The entry at
	/// activeTransformedPointsCount - 1 is a live copy of the newest point that the next add
	/// overwrites, and entries with y of -1 mark breaks between line blocks.
	/// </summary>
	protected Vector2[]        transformedData;
	/// <summary>
	/// activeSegmentsColors[i] colors the segment from transformedData[i] to transformedData[i +
	/// 1].
	/// </summary>
	protected Color[]          activeSegmentsColors;
	/// <summary>
	/// Number of used transformedData entries, counting the trailing copy of the newest point; the
	/// renderers draw segment i to i + 1 for each i below this minus one.
	/// </summary>
	protected int              activeTransformedPointsCount;
	
	/// <summary>
	/// Data values that map to the bottom-left and top-right of drawingRect; sample x has
	/// xAxisOffset taken off before it is compared with these.
	/// </summary>
	protected Vector2          axisMin            = new Vector2(0f, 0f);
	protected Vector2          axisMax            = new Vector2(120f, 1f);
	
	/// <summary>
	/// Inclusive index range into data that is transformed and drawn; -1 means none.
	/// </summary>
	protected int              leftMostVisiblePointIndex = -1;
	protected int              rightMostVisiblePointIndex = -1;
	
	protected float            averageYValue      = 0f;
	protected float            sumOfYValues       = 0f;
	
	/// <summary>
	/// dataBox bounds all samples, with xAxisOffset taken off x. drawingRect is the plot area in
	/// bottom-up pixels, and drawingGUIRect is the same area converted by Calc.RectToGUI for
	/// top-down GUI calls.
	/// </summary>
	protected Rect             dataBox            = new Rect(0f, 0f, 0f, 0f);
	protected Rect             drawingRect        = new Rect(0f, 0f, 0f, 0f);
	protected Rect             drawingGUIRect     = new Rect(0f, 0f, 0f, 0f);
	
	/// <summary>
	/// Deferred work, read at the start of both render methods, so several setter calls in a row
	/// cost a single recomputation.
	/// </summary>
	protected bool             rebuildTransformedData = false;
	protected bool             calcVisiblePointRange = false;
	
	/// <summary>
	/// Initial capacity of data and, plus one, length of both transformed arrays; also the growth
	/// step when InternalAddTransformedDataPoint has to enlarge them.
	/// </summary>
	protected int              defaultCapacity    = 512;
	protected float            xAxisOffset		  = 0f;
	
	protected bool			   legendNeedsLayout  = true;

	protected GUIStyle         thickLineStyle     = new GUIStyle();
	
	protected float            vertScale			  = 1f;
	
	/// <summary>
	/// Field initializers have already run, so with the default 512 the list gets capacity 512 and
	/// both transformed arrays get 513 slots.
	/// </summary>
	public GraphLine () {
		data.Capacity = defaultCapacity;
		ReallocDataArrays();
	}
	
	/// <summary>
	/// Clipping state kept between calls to AddTransformedDataPoint: the previous point after any
	/// clipping, and whether it lay outside the drawing area.
	/// </summary>
	protected bool lastLinePointClipped = true;
	protected Vector2 lastLinePoint = new Vector2(0f, 0f);
	
	/// <summary>
	/// AddPoint inserts an out-of-order sample at its sorted position only while this is false;
	/// while it is true every sample is appended.
	/// </summary>
	protected bool dataPointsSorted = true;
	
	/// <summary>
	/// Stores a sample. A sample that lands at the end of data is transformed at once, so the line
	/// grows without a full rebuild; a sample inserted in the middle instead raises the rebuild and
	/// visible range flags for the next render.
	/// </summary>
	public void AddPoint (Vector2 vec, Color clr) {
		DataSample dataSample = new DataSample(vec);
		dataSample.color = clr;
		
		int dataIndexToAdd = data.Count;
		int index;
		
		// Optmized for processing of the sorted array
		if (!dataPointsSorted && data.Count > 0) {
			float x = dataSample.originalValue.x;
			DataSample lastDataSample = data[data.Count - 1];
			
			// Only an x smaller than the last sample's needs a search; an equal or larger x is
			// appended.
			if (x < lastDataSample.originalValue.x) {
				// Find index of the data sample to insert
				index = FindDataSampleIndex(dataSample.originalValue.x);
				
				// FindDataSampleIndex returns -1 when x lies past every sample; the sample then
				// falls through to the append below.
				if (index >= 0 && index < data.Count) {
					// Insert new value
					data.Insert(index, dataSample);
					rebuildTransformedData = true;
					calcVisiblePointRange = true;
					dataIndexToAdd = index;
				}
			}
		}
		
		// Add new point to the end of the list
		if (dataIndexToAdd == data.Count) {
			data.Add(dataSample);
		}
		
		// The first sample opens the visible range at index 0. Each later sample moves its right
		// end to the new last index, whatever the axis limits, until CalculateVisiblePointRange
		// narrows it.
		if (leftMostVisiblePointIndex < 0) {
			leftMostVisiblePointIndex = data.Count - 1;
		}
		else {
			rightMostVisiblePointIndex = data.Count - 1;
		}
		
		// Running mean over every sample added since the last Reset: y values 2, 4 and 9 give a
		// sum of 15 and an average of 5.
		sumOfYValues += vec.y;
		averageYValue = sumOfYValues / (float)data.Count;
		
		// True only for an append, because dataIndexToAdd still holds the old Count; inserted
		// samples wait for RebuildTransformedData.
		if (dataIndexToAdd == data.Count - 1) {
			AddTransformedDataPoint(TransformDataPoint(vec), clr);
		}
		
		// The first sample fixes the box corner and keeps the previous width and height, which
		// Reset sets to zero.
		if (data.Count == 1) {
			dataBox = new Rect(vec.x - xAxisOffset, vec.y, dataBox.width, dataBox.height);
		}
		else {
			// Each later sample grows the box just enough to hold it. For a box with x 10 and
			// width 5, a sample at 20 adds 5 to the width, and a sample at 8 adds 2 and moves x to
			// 8; vec is a local copy, so shifting it here leaves the stored sample alone.
			if (data.Count > 1) {
				Rect tempDataBox = dataBox;
				vec.x = vec.x - xAxisOffset;
				
				if (dataBox.x + dataBox.width < vec.x) {
					tempDataBox.width = tempDataBox.width + (vec.x - (dataBox.x + dataBox.width));
				}
				if (dataBox.x > vec.x) {
					tempDataBox.width = tempDataBox.width + (dataBox.x - vec.x);
					tempDataBox.x = vec.x;
				}
				if (dataBox.y + dataBox.height < vec.y) {
					tempDataBox.height = tempDataBox.height + (vec.y - (dataBox.y + dataBox.height));
				}
				if (dataBox.y > vec.y) {
					tempDataBox.height = tempDataBox.height + (dataBox.y - vec.y);
					tempDataBox.y = vec.y;
				}
				
				dataBox = tempDataBox;
			}
		}
	}

	/// <summary>
	/// Draws each segment as a GUI.Box that is stretched to the segment length, rotated about its
	/// start point and textured by thickLineStyle. GUI calls only work while Unity processes OnGUI.
	/// Points are flipped by subtracting y from Screen.Height, because GUI coordinates run top-down
	/// while transformed points run bottom-up.
	/// </summary>
	public void RenderUsingGUI () {
		if (calcVisiblePointRange) {
			CalculateVisiblePointRange();
		}
		
		if (rebuildTransformedData) {
			RebuildTransformedData();
		}
		
		if (activeTransformedPointsCount > 1) {
			Color tmpColor = GUI.backgroundColor;
			
			// Box height is the line width. The left and right borders of half the width hold the
			// rounded caps from GenerateGUILineTexture, which GUIStyle draws unstretched while the
			// middle stretches.
			Rect rect = new Rect(0, 0, 0, lineWidth);
			thickLineStyle.border.left = lineWidth / 2;
			thickLineStyle.border.right = lineWidth / 2;
			
			Matrix4x4 matrix = GUI.matrix;
			for (int i = 0; i < activeTransformedPointsCount - 1; i++) {
				Color color = activeSegmentsColors[i];
				GUI.backgroundColor = color;
				
				// A negative y marks a break. When the end point is one, this segment and the next
				// one, which would start at it, are both skipped; when only the start point is
				// one, just this segment is skipped.
				if (transformedData[i + 1].y < 0) {
					i++;
					continue;
				}
				
				if (transformedData[i].y < 0) {
					continue;
				}
				
				float distance = Vector2.Distance(transformedData[i], transformedData[i + 1]);
				
				// The box starts half a line width before the start point and spans the segment
				// plus both caps, so caps overlap at joints: points 30 pixels apart with lineWidth
				// 4 give a box 34 wide that starts 2 pixels left of the start point.
				rect.width = thickLineStyle.border.left + thickLineStyle.border.right + distance;
				rect.x = transformedData[i].x - thickLineStyle.border.left;
				rect.y = Screen.Height - transformedData[i].y - rect.height / 2f;
				
				Vector2 pivot = new Vector2(transformedData[i].x, Screen.Height - transformedData[i].y);
				Vector2 pivot2 = new Vector2(transformedData[i + 1].x, Screen.Height - transformedData[i + 1].y);
				
				// Angle in degrees from the slope in GUI space; a segment whose x extent is zero
				// or negative keeps angle 0 and is drawn horizontal.
				float angle = 0f;
				if (transformedData[i + 1].x - transformedData[i].x > 0) {
					angle = Mathf.Atan((pivot2.y - pivot.y) / (transformedData[i + 1].x - transformedData[i].x));
					angle *= Mathf.Rad2Deg;
				}
				GUIUtility.RotateAroundPivot(angle, pivot);
				GUI.Box(rect, string.Empty, thickLineStyle);
				
				// RotateAroundPivot multiplies into GUI.matrix, so the saved matrix is restored
				// after each box to stop rotations from adding up.
				GUI.matrix = matrix;
			}
			
			GUI.backgroundColor = tmpColor;
		}
	}
	
	/// <summary>
	/// Draws the visible line with immediate-mode GL in pixel coordinates: triangle strips for
	/// widths above 1, plain GL.LINES otherwise. A disabled line has each segment color multiplied
	/// by disabledLineTintColor.
	/// </summary>
	public void RenderUsingGL () {
		if (calcVisiblePointRange)
			CalculateVisiblePointRange();
		
		if (rebuildTransformedData)
			RebuildTransformedData();
		
		GL.PushMatrix();
		Screen.GL.LoadPixelMatrix();
		
		// GLLineClippingType.Custom handles clipping of line segments
		// that go outside of the drawing area
		Vector2 offset = new Vector2(drawingRect.x, drawingRect.y);
		// In GL clipping mode the viewport is narrowed to drawingRect, so points stay relative to
		// its origin and GL cuts off anything that overflows. In Custom mode points are shifted by
		// the rect origin, and clipping already happened when they were added.
		if (glLineClippingType == GLLineClippingType.GL) {
			GL.Viewport(drawingRect);
			offset.x = 0;
			offset.y = 0;
		}
		
		if (activeTransformedPointsCount > 1) {
			if (lineWidth > 1) {
				GL.Begin(GL.TRIANGLE_STRIP);
				
				float thickness = lineWidth;
				// Starts true, so the first drawn segment at once ends the empty strip opened
				// above and begins its own.
				bool glBlockIsEnded = true;
				
				for (int i = 0; i < activeTransformedPointsCount - 1; i++) {
					Vector3 point = transformedData[i];
					Vector3 point2 = transformedData[i + 1];
					
					if (point2.y < 0) {
						i++;
						glBlockIsEnded = true;
						continue;
					}
					
					if (point.y < 0) {
						glBlockIsEnded = true;
						continue;
					}
					
					// After a break the strip is restarted so that no triangles bridge the gap;
					// otherwise the four vertices continue the current strip.
					if (glBlockIsEnded) {
						GL.End();
						GL.Begin(GL.TRIANGLE_STRIP);
						
						point.x = point.x + offset.x;
						point.y = point.y + offset.y;
						
						point2.x = point2.x + offset.x;
						point2.y = point2.y + offset.y;
						
						Vector3 x1 = point;
						Vector3 x2 = point2;
						
						// x1 and x2 receive the partner vertices from Calc.CalcThickSegment, and
						// all four vertices are clamped to drawingRect. In a triangle strip,
						// emitting x1, point, x2, point2 forms the two triangles of the segment's
						// quad.
						CalcClippedThickSegment(ref point, out x1, ref point2, out x2, thickness);
						
						Color color = activeSegmentsColors[i];
						GL.Color(enabled ? color : disabledLineTintColor * color);
						
						GL.Vertex(x1);
						GL.Vertex(point);
						GL.Vertex(x2);
						GL.Vertex(point2);
						
						glBlockIsEnded = false;
					}
					else {
						point.x = point.x + offset.x;
						point.y = point.y + offset.y;
						
						point2.x = point2.x + offset.x;
						point2.y = point2.y + offset.y;
						
						Vector3 x1 = point;
						Vector3 x2 = point2;
						
						CalcClippedThickSegment(ref point, out x1, ref point2, out x2, thickness);
						
						Color color = activeSegmentsColors[i];
						GL.Color(enabled ? color : disabledLineTintColor * color);
						
						GL.Vertex(x1);
						GL.Vertex(point);
						GL.Vertex(x2);
						GL.Vertex(point2);
					}
				}
			}
			else {
				GL.Begin(GL.LINES);
				for (int i = 0; i < activeTransformedPointsCount - 1; i++) {
					Vector3 point = transformedData[i];
					Vector3 point2 = transformedData[i + 1];
					
					// Here the color is set before the break checks. GL.LINES takes vertices in
					// pairs, so each emitted pair is a separate segment.
					Color color = activeSegmentsColors[i];
					GL.Color(enabled ? color : disabledLineTintColor * color);
					
					if (point2.y < 0) {
						i++;
						continue;
					}
					
					if (point.y < 0) {
						continue;
					}
					
					point.x = point.x + offset.x;
					point.y = point.y + offset.y;
					
					point2.x = point2.x + offset.x;
					point2.y = point2.y + offset.y;
					
					GL.Vertex3(point.x, point.y, 0f);
					GL.Vertex3(point2.x, point2.y, 0f);
				}
			}
			
			GL.End();
		}
		GL.PopMatrix();
	}

	/// <summary>
	/// Transformed points are thinned by this distance when they are added, so only a real change
	/// needs a rebuild; Mathf.Approximately ignores a value that differs by rounding alone.
	/// </summary>
	public override float MinPointDistance {
		get { return minPointDistance; }
		set {
			float distance = minPointDistance;
			base.MinPointDistance = value;
			
			if (!Mathf.Approximately(minPointDistance, distance)) {
				rebuildTransformedData = true;
			}
		}
	}
	
	public Rect DataBox {
		get { return dataBox; }
	}

	/// <summary>
	/// Negative values become 0. A change resizes both transformed arrays to value + 1 and drops
	/// the transformed points for a rebuild; the capacity of data itself is applied again only by
	/// Reset.
	/// </summary>
	public int DefaultCapacity {
		get { return defaultCapacity; }
		set {
			if (defaultCapacity != value) {
				if (value < 0) {
					value = 0;
				}
				defaultCapacity = value;
				ReallocDataArrays();
				activeTransformedPointsCount = 0;
				rebuildTransformedData = true;
			}
		}
	}

	/// <summary>
	/// The rect's width and height scale every transformed point, so a new rect needs a rebuild.
	/// The legend is placed inside drawingGUIRect, so it needs a new layout.
	/// </summary>
	public Rect DrawingRect {
		get { return drawingRect; }
		set {
			drawingRect = value;
			drawingGUIRect = Calc.RectToGUI(drawingRect);
			rebuildTransformedData = true;
			
			legendNeedsLayout = true;
		}
	}
	
	/// <summary>
	/// Moves the plot without a rebuild, because transformed points are relative to the rect origin
	/// and TransformDataPoint uses only its size. The legend keeps its offset from the GUI rect:
	/// legend x 30 with the old GUI rect at x 10 and a new origin x of 50 gives 70.
	/// </summary>
	public Vector2 DrawingOrigin {
		get { return new Vector2(drawingRect.x, drawingRect.y); }
		set {
			legendRect.x = value.x + (legendRect.x - drawingGUIRect.x);
			legendRect.y = value.y + (legendRect.y - drawingGUIRect.y);
			drawingRect.x = value.x;
			drawingRect.y = value.y;
			drawingGUIRect = Calc.RectToGUI(drawingRect);
		}
	}
	
	/// <summary>
	/// Empties the line and its derived state; axis limits, vertScale, render settings and the
	/// legend text are kept.
	/// </summary>
	public void Reset () {
		data.Clear();
		
		sumOfYValues = 0f;
		averageYValue = 0f;
		
		data.Capacity = defaultCapacity;
		ReallocDataArrays();
		
		activeTransformedPointsCount = 0;
		dataBox = new Rect(0f, 0f, 0f, 0f);
		
		lastLinePointClipped = true;
		lastLinePoint = new Vector2(0f, 0f);
		
		leftMostVisiblePointIndex = -1;
		rightMostVisiblePointIndex = -1;
		
		legendNeedsLayout = true;
	}
	
	/// <summary>
	/// Array.Resize allocates when the field is null and otherwise keeps the leading entries, so
	/// arrays that already have defaultCapacity + 1 slots are left as they are.
	/// </summary>
	protected void ReallocDataArrays () {
		if (transformedData == null || transformedData.Length != defaultCapacity + 1) {
			Array.Resize(ref transformedData, defaultCapacity + 1);
		}
		
		if (activeSegmentsColors == null || activeSegmentsColors.Length != defaultCapacity + 1) {
			Array.Resize(ref activeSegmentsColors, defaultCapacity + 1);
		}
	}
	
	/// <summary>
	/// Runs the stored visible slice of data through TransformDataPoint and
	/// AddTransformedDataPoint, with the clipping state reset so the first sample starts a fresh
	/// block. Both render methods first call CalculateVisiblePointRange when its flag is set,
	/// because this method reads the stored indices. The flag is cleared even when there is nothing
	/// to rebuild.
	/// </summary>
	public void RebuildTransformedData () {
		if (transformedData != null) {
			activeTransformedPointsCount = 0;
			
			if (leftMostVisiblePointIndex >= 0) {
				
				lastLinePointClipped = true;
				lastLinePoint = new Vector2(0f, 0f);
				
				for (int i = leftMostVisiblePointIndex; i <= rightMostVisiblePointIndex; i++) {
					DataSample dataSample = data[i];
					
					Vector2 point = dataSample.originalValue;
					TransformDataPoint(ref point);
					
					AddTransformedDataPoint(point, dataSample.color);
				}
			}
		}
		
		rebuildTransformedData = false;
	}
	
	protected Vector2 TransformDataPoint (Vector2 vec) {
		Vector2 point = vec;
		TransformDataPoint(ref point);
		return point;
	}
	
	/// <summary>
	/// Normalizes each axis to 0..1 against axisMin and axisMax. Only inside the unit square is y
	/// pulled toward the middle by vertScale, and then both axes are scaled by the rect size. With
	/// axes 0..120 and 0..1, no offset, a 240 by 100 rect and vertScale 0.8, (60, 0.5) becomes
	/// (0.5, 0.5), y stays 0.5 (0.4 + 0.1), and the result is (120, 50). Equal limits on an axis
	/// divide by zero, giving infinity or NaN.
	/// </summary>
	protected void TransformDataPoint (ref Vector2 vec) {
		vec.y = (vec.y - axisMin.y) / (axisMax.y - axisMin.y);
		vec.x = (vec.x - xAxisOffset - axisMin.x) / (axisMax.x - axisMin.x);
		
		if (vec.y >= 0f && vec.y <= 1f && vec.x >= 0f && vec.x <= 1f) {
			vec.y = vec.y * vertScale + (1f - vertScale) / 2f;
		}
		
		vec.x = vec.x * drawingRect.width;
		vec.y = vec.y * drawingRect.height;
	}
	
	/// <summary>
	/// Either limit changes which samples are visible and where each one maps, so both deferred
	/// flags are raised.
	/// </summary>
	public Vector2 AxisMin {
		get { return axisMin; }
		set {
			rebuildTransformedData = true;
			calcVisiblePointRange = true;
			axisMin = value;
		}
	}
	
	public Vector2 AxisMax {
		get { return axisMax; }
		set {
			rebuildTransformedData = true;
			calcVisiblePointRange = true;
			axisMax = value;
		}
	}

	/// <summary>
	/// Binary search by x over data, which must be sorted by x. Returns the index of a sample with
	/// exactly that x, or else the index of the first larger x, or -1 when x is past every sample.
	/// With x values 0, 10 and 20, x 10 gives 1, x 15 gives 2 and x 25 gives -1; among equal x
	/// values any one may be found.
	/// </summary>
	private int FindDataSampleIndex (float x) {
		int foundIndex = -1;
		int index = data.BinarySearch(new DataSample(new Vector2(x, 0)),
		                              default(DataSampleComparer));

		if (index >= 0) {
			foundIndex = index;
		}
		else {
			// if value is not found, we get bitwise complement
			// of the index where new element should be inserted.
			index = ~index;
			
			if (index < data.Count) {
				foundIndex = index;
			}
		}
		
		return foundIndex;
	}
	
	/// <summary>
	/// Finds the first sample at or after each axis limit, shifted by xAxisOffset, then widens the
	/// range by one sample on each side so the segments that cross the left and right edges still
	/// get drawn. With x values 0, 10, 20, 30 and axis 5..15, left 1 becomes 0 and right 2 becomes
	/// 3. A right limit past all data picks the last sample; a left limit past all data leaves -1,
	/// so nothing is drawn.
	/// </summary>
	public void CalculateVisiblePointRange () {
		leftMostVisiblePointIndex = FindDataSampleIndex(axisMin.x + xAxisOffset);
		rightMostVisiblePointIndex = FindDataSampleIndex(axisMax.x + xAxisOffset);
		
		if (rightMostVisiblePointIndex < 0) {
			rightMostVisiblePointIndex = data.Count - 1;
		}
		else {
			if (rightMostVisiblePointIndex < data.Count - 1) {
				rightMostVisiblePointIndex++;
			}
		}
		
		if (leftMostVisiblePointIndex > 0) {
			leftMostVisiblePointIndex--;
		}
		
		calcVisiblePointRange = false;
	}
	
	/// <summary>
	/// Recomputes the visible range and scans its raw y values, including the extra sample on each
	/// side. When fewer than two samples are in range it returns false, with the current axis y
	/// limits as outputs.
	/// </summary>
	public bool TryGetVisibleYAxisRange (out float yAxisMin, out float yAxisMax) {
		yAxisMin = axisMin.y;
		yAxisMax = axisMax.y;
		CalculateVisiblePointRange();
		
		if (leftMostVisiblePointIndex < 0 || rightMostVisiblePointIndex - leftMostVisiblePointIndex < 1) {
			return false;
		}
		
		yAxisMin = float.MaxValue;
		yAxisMax = float.MinValue;
		
		for (int i = leftMostVisiblePointIndex; i <= rightMostVisiblePointIndex; i++) {
			Vector2 point = data[i].originalValue;
			
			if (point.y > yAxisMax) {
				yAxisMax = point.y;
			}
			if (point.y < yAxisMin) {
				yAxisMin = point.y;
			}
		}
		
		return true;
	}
	
	/// <summary>
	/// Works like TransformDataPoint but stays in 0..1 units. Both axes are clamped first, so
	/// vertScale always applies: with vertScale 0.5, a y below axisMin clamps to 0 and ends at
	/// 0.25.
	/// </summary>
	protected void GetRanged (ref Vector2 vec) {
		vec.y = (vec.y - axisMin.y) / (axisMax.y - axisMin.y);
		vec.x = (vec.x - xAxisOffset - axisMin.x) / (axisMax.x - axisMin.x);
		
		vec.x = Mathf.Clamp01(vec.x);
		vec.y = Mathf.Clamp01(vec.y);
		
		vec.y = vec.y * vertScale + (1f - vertScale) / 2f;
	}
	
	protected Vector2 GetRanged (Vector2 vec) {
		Vector2 point = vec;
		GetRanged(ref point);
		return point;
	}
	
	/// <summary>
	/// Appends a point without a color; it serves for the (-1, -1) break marker. It takes the slot
	/// that held the trailing copy of the newest point and advances the count.
	/// </summary>
	private void InternalAddTransformedDataPoint (Vector2 vec) {
		if (transformedData.Length < activeTransformedPointsCount + 1) {
			Array.Resize(ref transformedData, activeTransformedPointsCount + defaultCapacity);
		}

		transformedData[activeTransformedPointsCount - 1] = vec;
		activeTransformedPointsCount++;
	}

	/// <summary>
	/// Writes the point and its segment color into the trailing slot, advances the count and copies
	/// the point into the new trailing slot, so the array ends with a duplicate of the newest
	/// point. Both arrays grow by defaultCapacity when the next index would not fit.
	/// </summary>
	private void InternalAddTransformedDataPoint (Vector2 vec, Color clr) {
		if (transformedData.Length < activeTransformedPointsCount + 1) {
			Array.Resize(ref transformedData, activeTransformedPointsCount + defaultCapacity);
		}
		if (activeSegmentsColors.Length < activeTransformedPointsCount + 1) {
			Array.Resize(ref activeSegmentsColors, activeTransformedPointsCount + defaultCapacity);
		}
		
		transformedData[activeTransformedPointsCount - 1] = vec;
		activeSegmentsColors[activeTransformedPointsCount - 1] = clr;
		
		activeTransformedPointsCount++;
		transformedData[activeTransformedPointsCount - 1] = vec;
	}
	
	/// <summary>
	/// Appends a pixel point by one of three paths. The first point is stored directly. With Custom
	/// clipping, when this or the previous point lies outside, the segment from lastLinePoint is
	/// cut against the area. Otherwise the trailing slot is updated, and the point is committed
	/// only when it lies at least minPointDistance from the last committed point. Clipping adds a
	/// (-1, -1) break marker, then the entry point, then the current point.
	/// </summary>
	protected void AddTransformedDataPoint (Vector2 vec, Color clr) {
		bool addPoint = true;
		bool pointOutsideOfGraph = vec.x < 0f || vec.x > drawingRect.width || vec.y < 0f || vec.y > drawingRect.height;
		bool clipped = false;
		
		Rect clippingRect = drawingRect;
		clippingRect.x = 0f;
		clippingRect.y = 0f;
		
		Vector2 vecTo = vec;
		
		if (activeTransformedPointsCount > 0 && glLineClippingType == GLLineClippingType.Custom
				&& (pointOutsideOfGraph || lastLinePointClipped)) {
			Vector2 start, end;
			int intersects = Calc.CheckSegmentIntersectsWithRect(lastLinePoint, vec, clippingRect, out start, out end);
			// Two crossings mean the segment passes through the area with both ends outside; a new
			// block runs from the crossing with the smaller x to the other one.
			if (intersects > 1) {
				if (start.x > end.x) {
					vecTo = end;
					vec = start;
				}
				else {
					vecTo = start;
					vec = end;
				}
				
				clipped = true;
			}
			else if (intersects > 0) {
				// One crossing. Entering the area, with this point inside and the previous one
				// outside, restarts the block at the crossing and continues to this point; leaving
				// it adds only the crossing, so the line ends at the edge.
				vecTo = start;
				clipped = !pointOutsideOfGraph && lastLinePointClipped;
			}
			else {
				// No crossing means the segment misses the area and nothing is added, though
				// lastLinePoint still moves to this point.
				addPoint = false;
			}
		}
		else if (activeTransformedPointsCount == 0) {
			// The first point takes slot 0, and the colored add below writes it again with its
			// color, leaving count 2 with a trailing copy; the legend is anchored to this point,
			// so it needs a new layout.
			transformedData[activeTransformedPointsCount] = vec;
			activeTransformedPointsCount++;
			legendNeedsLayout = true;
		}
		else {
			// Overwriting the trailing copy makes the open end of the line follow the newest point
			// even when that point is not committed.
			transformedData[activeTransformedPointsCount - 1] = vec;
			
			if (activeTransformedPointsCount > 1) {
				float distance = Vector2.Distance(vec, transformedData[activeTransformedPointsCount - 2]);
				// Points closer than minPointDistance pixels to the last committed point are not
				// committed, which thins dense data.
				if (distance < minPointDistance) {
					addPoint = false;
				}
				else if (activeTransformedPointsCount == 2) {
					// With only the first point committed, the line through it and the new point
					// is tested against the area; on a hit the new block starts at the crossing,
					// taking the one with the smaller x when there are two.
					Vector2 start, end;
					int intersects = Calc.CheckLineIntersectsWithRect(transformedData[activeTransformedPointsCount - 2], vec, clippingRect, out start, out end);

					if (intersects > 0) {
						if (intersects > 1 && start.x > end.x) {
							vecTo = end;
						}
						else {
							vecTo = start;
						}
						
						clipped = true;
					}
				}
			}
		}
		
		if (clipped) {
			// Separate current block from the previous one
			// -1; -1 values are skipped when rendering
			InternalAddTransformedDataPoint(new Vector2(-1f, -1f));
		}

		if (addPoint) {
			InternalAddTransformedDataPoint(vecTo, clr);
		}
		
		if (clipped) {
			InternalAddTransformedDataPoint(vec, clr);
		}

		// Keeps this point, after any clipping replacement, as the start of the next segment test.
		lastLinePointClipped = pointOutsideOfGraph;
		lastLinePoint = vec;
	}

	/// <summary>
	/// The private setter ignores its value, so the style can only be changed through the returned
	/// object.
	/// </summary>
	public GUIStyle ThickLineStyle {
		get { return thickLineStyle; }
		private set {}
	}

	/// <summary>
	/// Builds the texture behind thickLineStyle: lineWidth rows by lineWidth + 16 columns, white
	/// between columns halfWidth and imageWidth - halfWidth and clear outside, with rounded caps
	/// then added row by row.
	/// </summary>
	protected void GenerateGUILineTexture () {
		const int extraWidth = 8;
		int imageWidth = extraWidth * 2 + lineWidth;

		if (thickLineStyle.normal.background == null) {
			thickLineStyle.normal.background = new Texture2D(imageWidth, lineWidth, TextureFormat.ARGB32, false);
		}
		else if (thickLineStyle.normal.background.height != lineWidth) {
			thickLineStyle.normal.background.Resize(imageWidth, lineWidth, TextureFormat.ARGB32, false);
		}
		
		Color[] pixels = new Color[thickLineStyle.normal.background.width * thickLineStyle.normal.background.height];
		
		int halfWidth = lineWidth / 2;
		
		// Fill the middle with white and the edges with transparent color
		for (int i = 0; i < pixels.Length; i++) {
			pixels[i] = Color.white;
			
			int k = i % imageWidth;
			if (k >= halfWidth && k <= imageWidth - halfWidth) {
				pixels[i] = Color.white;
			}
			else {
				pixels[i] = Color.clear;
			}
		}
		
		// Cache some frequently used values
		float halfLineWidth = (float) halfWidth;
		
		// In each row, sqrtV is the half chord of a circle of radius halfWidth at that row's
		// distance from the center, and the cap fills halfWidth - startX pixels outward from each
		// edge of the white band. With lineWidth 4 (20 columns, half 2), the middle row gets sqrtV
		// 2 and startX 0, so columns 1 and 19 turn white, while the top row gains nothing.
		for (int y = 0; y < lineWidth; y++) {
			float h = y - halfLineWidth;
			float sqrtV = (float) System.Math.Sqrt(halfLineWidth * halfLineWidth - h * h);
			
			int startX = Mathf.CeilToInt(halfLineWidth - sqrtV);
			
			for (int x = 0; x < halfWidth - startX; x++) {
				// Left side: Symmetrical to the right side
				pixels[y * imageWidth + (halfWidth - x)] = Color.white;
				
				// Right side: Calculate sqrt(r^2 - y^2) for each point of the circle
				pixels[y * imageWidth + (imageWidth - halfWidth + x)] = Color.white;
			}
		}
		
		thickLineStyle.normal.background.SetPixels(pixels);
		thickLineStyle.normal.background.Apply();
	}

	/// <summary>
	/// The cap texture depends on the width, so it is rebuilt after a real change, but only while
	/// GUI rendering is active; LineRenderMode rebuilds it when switching into GUI mode.
	/// </summary>
	public override int LineWidth {
		set {
			int prevWidth = lineWidth;
			base.LineWidth = value;

			if (prevWidth != lineWidth && renderMode == RenderMode.GUI) {
				GenerateGUILineTexture();
			}
		}
		get {
			return base.LineWidth;
		}
	}
	
	public override RenderMode LineRenderMode {
		set {
			RenderMode prevMode = renderMode;
			base.LineRenderMode = value;
			
			if (prevMode != renderMode && renderMode == RenderMode.GUI) {
				GenerateGUILineTexture();
			}
		}
		get {
			return base.LineRenderMode;
		}
	}
	
	/// <summary>
	/// Break markers and crossing points are only produced under Custom clipping, so a mode change
	/// requires the transformed points to be rebuilt.
	/// </summary>
	public override GLLineClippingType GLLineClippingMode {
		set {
			GLLineClippingType prevMode = glLineClippingType;
			base.GLLineClippingMode = value;
			
			if (prevMode != glLineClippingType) {
				rebuildTransformedData = true;
			}
		}
		get {
			return base.GLLineClippingMode;
		}
	}
	
	/// <summary>
	/// Share of the drawing height that in-range data occupies, centered vertically; a new value
	/// takes effect at the next rebuild.
	/// </summary>
	public float VertScale {
		set {
			if (!Mathf.Approximately(vertScale, value)) {
				vertScale = value;
				rebuildTransformedData = true;
			}
		}
		get {
			return vertScale;
		}
	}
	
	public float AverageYValue {
		get { return averageYValue; }
		private set {}
	}
	
	/// <summary>
	/// Clamps the two segment points and their partners from Calc.CalcThickSegment into drawingRect
	/// in absolute pixels, one coordinate at a time, so the thick segment's vertices stay within
	/// the plot.
	/// </summary>
	protected void CalcClippedThickSegment (ref Vector3 pointFrom, out Vector3 pointFrom2,
			ref Vector3 pointTo, out Vector3 pointTo2, float thickness) {
		Calc.CalcThickSegment(ref pointFrom, out pointFrom2, ref pointTo, out pointTo2, thickness);
		
		if (pointFrom.x < drawingRect.x) {
			pointFrom.x = drawingRect.x;
		}
		if (pointFrom.y < drawingRect.y) {
			pointFrom.y = drawingRect.y;
		}
		if (pointFrom.x > drawingRect.x + drawingRect.width) {
			pointFrom.x = drawingRect.x + drawingRect.width;
		}
		if (pointFrom.y > drawingRect.y + drawingRect.height) {
			pointFrom.y = drawingRect.y + drawingRect.height;
		}
		
		if (pointFrom2.x < drawingRect.x) {
			pointFrom2.x = drawingRect.x;
		}
		if (pointFrom2.y < drawingRect.y) {
			pointFrom2.y = drawingRect.y;
		}
		if (pointFrom2.x > drawingRect.x + drawingRect.width) {
			pointFrom2.x = drawingRect.x + drawingRect.width;
		}
		if (pointFrom2.y > drawingRect.y + drawingRect.height) {
			pointFrom2.y = drawingRect.y + drawingRect.height;
		}
		
		if (pointTo.x < drawingRect.x) {
			pointTo.x = drawingRect.x;
		}
		if (pointTo.y < drawingRect.y) {
			pointTo.y = drawingRect.y;
		}
		if (pointTo.x > drawingRect.x + drawingRect.width) {
			pointTo.x = drawingRect.x + drawingRect.width;
		}
		if (pointTo.y > drawingRect.y + drawingRect.height) {
			pointTo.y = drawingRect.y + drawingRect.height;
		}

		if (pointTo2.x < drawingRect.x) {
			pointTo2.x = drawingRect.x;
		}
		if (pointTo2.y < drawingRect.y) {
			pointTo2.y = drawingRect.y;
		}
		if (pointTo2.x > drawingRect.x + drawingRect.width) {
			pointTo2.x = drawingRect.x + drawingRect.width;
		}
		if (pointTo2.y > drawingRect.y + drawingRect.height) {
			pointTo2.y = drawingRect.y + drawingRect.height;
		}
	}
	
	public int GetDataSampleCount () {
		return data.Count;
	}
	
	/// <summary>
	/// An index at or past Count returns (0, 0); a negative index reaches the List indexer, which
	/// throws ArgumentOutOfRangeException.
	/// </summary>
	public Vector2 GetDataSampleOriginalValue (int index) {
		if (index >= data.Count) {
			return new Vector2(0, 0);
		}
		
		return data[index].originalValue;
	}

	/// <summary>
	/// The measured label size depends on the text, so the legend gets a new layout only when the
	/// stored text actually changed.
	/// </summary>
	public override string Legend {
		set {
			string prevLegend = base.Legend;
			base.Legend = value;
			
			if (prevLegend != base.Legend) {
				legendNeedsLayout = true;
			}
		}
		get {
			return base.Legend;
		}
	}

	/// <summary>
	/// A new size changes the measured label, and the base setter also reloads the font.
	/// </summary>
	public override int LegendFontSize {
		set {
			int prevFontSize = base.LegendFontSize;
			base.LegendFontSize = value;
			
			if (prevFontSize != base.LegendFontSize) {
				legendNeedsLayout = true;
			}
		}
		get {
			return base.LegendFontSize;
		}
	}

	/// <summary>
	/// Places legendRect inside drawingGUIRect next to the first transformed point, trying up-left,
	/// then down-left, then directly above or below it. With empty text the height stays 0 and
	/// DrawLegend draws nothing; without transformed points the label sits at the left edge,
	/// centered vertically.
	/// </summary>
	protected void LayoutLegend () {
		legendRect.height = 0f; // Don't draw a legend
		
		if (legend != string.Empty) {
			Vector2 textSize = legendStyle.CalcSize(new GUIContent(legend));
			legendRect.width = textSize.x;
			legendRect.height = textSize.y;
			
			// Initial position: near the line
			legendRect.x = 0f;
			legendRect.y = (drawingGUIRect.height / 2f - legendRect.height / 2f);
			
			if (activeTransformedPointsCount > 0 && transformedData != null) {
				// Initial point: first wave point
				Vector2 point = transformedData[0];
				// Converts the bottom-up point inside drawingRect to top-down coordinates relative
				// to drawingGUIRect, the group that DrawLegend draws in.
				point.y = Screen.Height - (drawingRect.y + point.y) - drawingGUIRect.y;
				
				bool putToCurve = true;
				
				// Now we want to put the legend near this point, and make sure it doesn't
				// overlap with the curve:
				// Check left: we want legend to have its right border
				// at the point (if there is enough space)
				if (point.x - legendRect.width >= 0) {
					// There is enough space to put it to left,
					// now check for intersection with the line.
					putToCurve = false;
					
					if (point.y - legendRect.height >= 0) {
						// Case: There is enough space for up-left position,
						// no line intersection, put to up-left
						legendRect.x = point.x - legendRect.width;
						legendRect.y = point.y - legendRect.height;
					}
					else if (point.y + legendRect.height <= drawingGUIRect.height) {
						// Case: Not enough space for up-left position, but
						// still no line intersection, put to down-left
						legendRect.x = point.x - legendRect.width;
						// The label's top goes a full label height below the point rather than at
						// it.
						legendRect.y = point.y + legendRect.height;
					}
					else {
						// Line generates an intersection, revert to upper or lower position
						putToCurve = true;
					}
				}

				if (putToCurve) {
					legendRect.x = point.x;
					
					// Check to see if we have enough space to put it to upper position
					if (point.y - legendRect.height >= 0) {
						legendRect.y = point.y - legendRect.height;
					}
					// If no again, put it somewhere lower
					else {
						legendRect.y = point.y + legendRect.height;
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Layout runs lazily, once after any change that raised legendNeedsLayout; legendRect is
	/// relative to drawingGUIRect because of the group.
	/// </summary>
	public virtual void DrawLegend () {
		if (legendNeedsLayout) {
			LayoutLegend();
			legendNeedsLayout = false;
		}

		GUI.BeginGroup(drawingGUIRect);
		
		if (legendRect.height > 0f) {
			GUI.Label(legendRect, legend, legendStyle);
		}
		
		GUI.EndGroup();
	}
}
