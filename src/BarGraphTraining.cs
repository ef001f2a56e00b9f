using UnityEngine;
using System.Collections.Generic;
using TeldeTix.Mobile;
using System;

/// <summary>A simple bar graph for the training set.</summary>
public class BarGraphTraining : GraphBase
{
	/// <summary>List of bars to render.</summary>
	private List<Bar> bars = new List<Bar>();

	/// <summary>Specifies the percentage of the graph's width is reserved for empty space between the bars,
	/// the rest for the bars themselves</summary>
	protected float barSpacingPercent = 0.1f;

	/// <summary>Specifies the calculated bar width so that they fit the graph siezed correctly on screen, with the
	/// above barSpacingPercent</summary>
	protected float optimalBarWidth = 0.0f;

	/// <summary>Specifies the calculated space between bars in screen pixels</summary>
	protected float barSpacingPixels = 0.0f;

	/// <summary>Used internally, specifies if the labels on the x-axis are the shorter version or not.</summary>
	protected bool useShortXAxisLabels = false;
	
	/// <summary>What the label uses to show itself onscreen.</summary>
	public enum LabelUseMode : int
	{
		/// <summary>Full name with value.</summary>
		Normal,

		/// <summary>Short name with value.</summary>
		Short,

		/// <summary>Short name only.</summary>
		ShortNoValue
	};
	
	/// <summary>Internal, gets/sets a forced way for the label to use if any are too long in width.  Setting it to null puts it back to the normal mode.</summary>
	public LabelUseMode? ForcedLabelUseMode { get; set; }
	
	/// <summary>The bar itself to show the fill ratio.</summary>
	private class Bar
	{
		public Color gradientFromColor = Color.clear;
		public Color gradientToColor = Color.clear;
		public float value = 0.0f;
		public string name = null;
		public Rect rect = new Rect(0.0f, 0.0f, 0.0f, 0.0f);
		public Color currentTargetColor = Color.clear;
		public string shortName = null;
		
		public LabelUseMode labelUseMode = LabelUseMode.Normal;

		/// <summary>Does its name need to be localized?</summary>
		public bool NeedsLocalizing = false;

		public Bar(string barName)
		{	
			this.name = barName;
			this.shortName = name; // By default, it is the same as name
		}
	};
	
	/// <summary>Stuff in the layout flags to tell what must be recalculated.</summary>
	[Flags]
	protected enum LayoutFlags
	{
		/// <summary>Nothing to have to layout.</summary>
		None = 0x0,
		
		/// <summary>Set if the bars have to be repositioned.</summary>
		Bars = 0x01,
		
		/// <summary>Everything has to be recalculated.</summary>
		All = Bars
	};		

	/// <summary>The layout flags.</summary>
	protected LayoutFlags layoutFlags = LayoutFlags.Bars;
	
	/// <summary>Constructor</summary>
	public BarGraphTraining()
	{
		// The x-axis runs 0..100 and label interval spacing places each bar at one interval step,
		// so the range must be set before any bar is added.
		this.xAxisLabelStyle.normal.background = (Texture2D)ResourceLoader.Instance.Get("gui/zone_mark");
		this.xAxisLabelHPaddingIsPercent =  true;
		this.xAxisLabelPadding.x = 0.141f;
		Vector2 axisMin = AxisMin;
		axisMin.x = 0.0f;
		AxisMin = axisMin;
		Vector2 axisMax = AxisMax;
		axisMax.x = 100.0f;
		AxisMax = axisMax;
		// Clearing the initial-axis flags and preserving the x range keeps base-class rescaling
		// from changing the 0..100 span that bar positions are computed against.
		this.hasInitialAxisMin =  false;
		this.hasInitialAxisMax =  false;
		this.preserveXAxisRange =  true;
		this.preserveXAxisLabelInterval =  true;
		// The leftmost and rightmost labels fall on the axis ends, where no bar sits, so only the
		// labels between them are shown.
		this.showLeftmostXAxisLabel = false;
		this.showRightmostXAxisLabel = false;
		this.allowXAxisLabelBackgroundShrinking =  true;
	}
	
	public float BarSpacingPercent
	{
		get { return this.barSpacingPercent; }
		set { this.barSpacingPercent = value; }
	}
	
	/// <summary>Adds a bar to show.</summary>
	/// <param name='barName'>The normal name of the bar</param>
	/// <param name='shortBarName'>The short name for the bar, if it is the same as the normal name just put an empty string. The short one is shown if segments or fonts aren't big enough.</param>
	/// <param name='gradientFromColor'>The color of the bar at 0%</param>
	/// <param name='gradientToColor'>The color of the bar at 100%</param>
	/// <param name='needsLocalizing'>True if its name needs to be localized, false if not.</param>
	/// <returns>A handle to use for later use with SetBarValue.  null on error.</returns>
	public object AddBar(string barName, string shortBarName, Color gradientFromColor, Color gradientToColor, bool needsLocalizing = false)
	{
		object key = null;
		
		if(!BarExists(barName))
		{
			Bar newBar = new Bar(barName);
			// An empty short name keeps the default set by the Bar constructor, which copies the
			// full name. A null short name is not empty, so it would replace that default.
			if(shortBarName != string.Empty)
			{
				newBar.shortName = shortBarName;
			}
			newBar.gradientFromColor = gradientFromColor;
			newBar.gradientToColor = gradientToColor;
			newBar.NeedsLocalizing = needsLocalizing;

			// The interval divides the range into Count + 1 steps so the bars sit at the inner
			// points, for example three bars on 0..100 give an interval of 25 and positions 25, 50
			// and 75.
			float range = (this.AxisMax.x - this.AxisMin.x);
			this.bars.Add(newBar);
			float interval = this.XAxisLabelInterval;
			interval = range / (float)(this.bars.Count + 1) ;
			// Preservation is lifted only for this assignment so the new interval takes effect,
			// then restored so later layout passes keep it.
			this.preserveXAxisLabelInterval =  false;
			this.XAxisLabelInterval = interval;
			this.preserveXAxisLabelInterval = true;
			this.layoutFlags |= LayoutFlags.Bars;
			
			// The key is the list index boxed as an int. Keys stay valid only while bars are never
			// removed or reordered, because the key-based overloads unbox and index directly.
			key = this.bars.Count - 1;
		}
		
		return key;
	}
	
	/// <summary>Sets a bar value by name.</summary>
	/// <param name='barName'>The name of the bar to set.</param>
	/// <param name='rangedValue'>The value of the bar between 0.0f and 1.0f inclusive.</param>
	public void SetBarValue(string barName, float rangedValue)
	{
		int barIndex = GetBarIndex(barName);
		
		if(barIndex >= 0)
		{
			Bar bar = this.bars[barIndex];
			
			// Values that are nearly equal are skipped so that repeated identical updates do not
			// trigger a full x-axis relayout every time.
			if(!Mathf.Approximately(rangedValue, bar.value))
			{
				bar.value = rangedValue;
				// The top colour is interpolated between the two gradient ends by the ranged
				// value, for example 0.5 gives the midpoint colour. Values outside 0..1 are
				// clamped by Color.Lerp.
				bar.currentTargetColor = Color.Lerp(bar.gradientFromColor, bar.gradientToColor, rangedValue);
				LayoutBar(barIndex);
				
				this.LayoutGraphAlongXAxis();
			}
		}
	}
	
	public override void Layout (Rect rect)
	{
		base.Layout (rect);
		// A resize changes graphRect, so bar width and positions must be recomputed on the next
		// GUI pass.
		this.layoutFlags |= LayoutFlags.Bars;
	}
	
	protected override void OnGraphUpdate ()
	{
		base.OnGraphUpdate ();
	}

	/// <summary>Returns if the labelIndex tests positive of needing localization.</summary>
	/// <param name="labelIndex">Index of the label to look up in the array.</param>
	/// <returns>As above.</returns>
	protected override bool XAxisLabelNeedsLocalizing(int labelIndex)
	{
		// Label 0 is the axis start, which has no bar, so label i maps to bar i - 1 and only
		// indices 1..Count have a bar.
		if(labelIndex > 0 && labelIndex < (this.bars.Count + 1))
		{
			Bar bar = this.bars[labelIndex - 1];
			return bar.NeedsLocalizing;
		}
		return false;
	}

	/// <summary>Gets the text for the xxAxisLabel based on its index</summary>
	/// <param name="labelIndex">Zero based index of the label to return the text for.</param>
	/// <returns>The mark or string of text; NULL if the graph technically has no string for that index.</returns>
	protected override string GetXAxisLabelText(int labelIndex)
	{
		string result = base.GetXAxisLabelText(labelIndex);

		// Only labels already produced by the base class are rewritten, so an interval label the
		// base suppresses stays suppressed.
		if(!string.IsNullOrEmpty(result) && (labelIndex > 0 && labelIndex < (this.bars.Count + 1)))
		{
			Bar bar = this.bars[labelIndex - 1];

			if(bar.labelUseMode == LabelUseMode.Normal || bar.labelUseMode == LabelUseMode.Short)
			{
				string format = Calc.GetPrecisionString((int)this.axisLabelPrecision.y);
				
				// Builds a composite format such as "Name - {0:F1}" from the precision string, and
				// the unit suffix is appended literally after it.
				format = (bar.labelUseMode == LabelUseMode.Normal ? bar.name : bar.shortName) + " - {0" + format + "}";
				if(this.yAxisUnits != string.Empty)
				{
					format += this.yAxisUnits;
				}
				
				// Converts the 0..1 bar value back to axis units, for example 0.5 on a y axis of
				// 20..60 shows 40.
				result = string.Format(format, bar.value * (this.AxisMax.y - this.AxisMin.y) + this.AxisMin.y);
			}
			else if(bar.labelUseMode == LabelUseMode.ShortNoValue)
			{
				result = bar.shortName;
			}
		}

		return result;
	}
	
	/// <summary>Lays out all the bars taking into account LayoutFlags.</summary>
	protected void LayoutBars()
	{
		for(int i = 0;i < this.bars.Count;i++)
		{
			LayoutBar(i);
		}
	}
	
	/// <summary>Lets you know if there is a bar with a given name.</summary>
	/// <param name='barName'>The name of the possibly existent bar to test if it exists.</param>
	/// <returns>True if there is a bar named barName, false otherwise.</returns>
	public bool BarExists(string barName)
	{
		bool result = false;
		
		foreach(Bar bar in this.bars)
		{
			if(bar.name == barName)
			{
				result = true;
				break;
			}
		}
		
		return result;
	}
	
	/// <summary>Lets you know if there is a bar with a given key.</summary>
	/// <param name='barKey'>The key of the possibly existent bar to test if it exists.</param>
	/// <returns>True if there is a bar with the key barKey, false otherwise.</returns>
	public bool BarExists(object barKey)
	{
		bool result = false;
		
		// Unboxing throws if barKey is null or not a boxed int, so only keys returned by AddBar or
		// GetBarKey may be passed.
		int barKeyInt = (int)barKey;
		
		if(barKeyInt >= 0 && barKeyInt < this.bars.Count)
		{
			result = true;
		}
		
		return result;
	}
	
	/// <summary>Gets the index of a bar by name.</summary>
	/// <param name='barName'>The name of the bar to find the index for.</param>
	/// <returns>The index of the bar named barName; -1 if there is no bar by that name.</returns>
	protected int GetBarIndex(string barName)
	{
		int barIndex = -1;
		
		for(int i = 0;i < this.bars.Count;i++)
		{
			Bar bar = this.bars[i];
			
			if(bar.name == barName)
			{
				barIndex = i;
				break;
			}
		}
		
		return barIndex;
	}
	
	/// <summary>Gets the ID of a bar by name.</summary>
	/// <param name='barName'>The name of the bar to get the ID for.</param>
	/// <returns>The ID of the bar named barName; null if there is no bar by that name.</returns>
	public object GetBarKey(string barName)
	{
		int barIndex = GetBarIndex(barName);

		// The cast to object is needed so that both branches of the conditional share a type. A
		// missing name yields null rather than -1.
		return (barIndex < 0 ? null : (object)barIndex);
	}
	
	/// <summary>Sets a bar value by key.</summary>
	/// <param name='barKey'>A key to the bar to set.</param>
	/// <param name='rangedValue'>The value of the bar between 0.0f and 1.0f inclusive.</param>
	public void SetBarValue(object barKey, float rangedValue)
	{
		int barKeyInt = (int)barKey;
		
		if(barKeyInt >= 0 && barKeyInt < this.bars.Count)
		{
			Bar bar = this.bars[barKeyInt];
			bar.value = rangedValue;
			bar.currentTargetColor = Color.Lerp(bar.gradientFromColor, bar.gradientToColor, rangedValue);
			LayoutBar(barKeyInt);
			this.LayoutGraphAlongXAxis();
		}
	}
	
	/// <summary>Lays out the bar based on the values currently in it and the AxisMin and AxisMax.</summary>
	protected void LayoutBar(int barIndex)
	{
		Bar bar = this.bars[barIndex];
		bar.rect.y = 0.0f;
		// Height is in graph pixels from the bottom, so a value of 1 fills the whole graph height.
		bar.rect.height = bar.value * this.graphRect.height;
		// Bar i sits at interval * (i + 1) as a fraction of the x range, for example with an
		// interval of 25 on 0..100 bar 1 sits at 0.5. The bar is centred on that point by
		// subtracting half its width.
		float fract = ((this.XAxisLabelInterval + (this.XAxisLabelInterval * (float)barIndex)) / (this.AxisMax.x - this.AxisMin.x));
		bar.rect.x = fract * this.graphRect.width - (this.optimalBarWidth / 2.0f);
		bar.rect.width = this.optimalBarWidth;
	}
	
	/// <summary>Calculates this.optimalBarWidth and this.barSpacingPixels so that all the bars fit on the graph with correct spacing.</summary>
	private void CalculateOptimalBarWidth()
	{
		// With zero bars this divides by zero. Callers reach it only through ProcessLayoutFlags,
		// and in that case the following bar loop does nothing.
		this.barSpacingPixels = this.barSpacingPercent * this.graphRect.width / this.bars.Count;
		
		// Spacing is kept to at least one pixel so adjacent bars never touch.
		if(this.barSpacingPixels < 1.0f)
		{
			this.barSpacingPixels = 1.0f;
		}
		
		float barsAndSpacingFract = 0.0f;
		
		// A single bar's interval is half the range, so it is given the full width instead of the
		// interval fraction.
		if(this.bars.Count == 1)
		{
			barsAndSpacingFract = 1.0f;
		}
		else
		{ 
			barsAndSpacingFract = this.XAxisLabelInterval / (this.AxisMax.x - this.AxisMin.x);
		}
		
		float barsAndSpacingPixels = barsAndSpacingFract * this.graphRect.width;
		
		this.optimalBarWidth = barsAndSpacingPixels - this.barSpacingPixels;
	}
	
	/// <summary>Just before the base class prepares the grid, calls it's respective virtual function, allowing the graph to customize it on the fly.</summary>
	protected override void OnGraphPostRender()
	{
		base.OnGraphPostRender();

		if (this.visible)
		{
			GL.PushMatrix();
			// The pixel matrix makes vertex coordinates screen pixels, matching graphRect. Push
			// and pop keep the camera matrices unchanged for other rendering.
			TeldeTix.Screen.GL.LoadPixelMatrix();

			GL.Begin(GL.QUADS);
			// Draw a quad for each bar
			for (int i = 0; i < this.bars.Count; ++i)
			{
				Bar bar = this.bars[i];

				// Top left
				GL.Color(this.guiEnabled ? bar.currentTargetColor : this.disabledGUITintColor * bar.currentTargetColor);
				GL.Vertex3(this.graphRect.x + bar.rect.x, this.graphRect.y + bar.rect.y + bar.rect.height, 0f);

				// Top Right
				GL.Vertex3(this.graphRect.x + bar.rect.x + bar.rect.width, this.graphRect.y + bar.rect.y + bar.rect.height, 0f);

				// Bottom Right
				GL.Color(this.guiEnabled ? bar.gradientFromColor : this.disabledGUITintColor * bar.gradientFromColor);
				GL.Vertex3(this.graphRect.x + bar.rect.x + bar.rect.width, this.graphRect.y + bar.rect.y, 0f);

				// Bottom Left
				GL.Vertex3(this.graphRect.x + bar.rect.x, this.graphRect.y + bar.rect.y, 0f);
			}
			GL.End();
			GL.PopMatrix();
		}
	}
	
	/// <summary>Just before the base class calls OnGUI, calls it's respective virtual function, allowing the graph to customize it on the fly.</summary>
	protected override void OnGraphGUI()
	{
		int barIndex = 0;

		// Initialize first
		for(barIndex = 0; barIndex < bars.Count; ++barIndex)
		{
			Bar bar = this.bars[barIndex];
			// Labels are reset to the forced mode, or to Normal, before the base lays out labels,
			// so the overlap test below starts from the longest form each frame.
			bar.labelUseMode = this.ForcedLabelUseMode.GetValueOrDefault(LabelUseMode.Normal);
		}

		// Call the base
		base.OnGraphGUI();

		// Do preliminary layout of stuff first
		if (this.layoutFlags != LayoutFlags.None)
		{
			ProcessLayoutFlags();
		}

		// Now do our forced logic afterwards
		LabelUseMode currentMode = this.ForcedLabelUseMode.GetValueOrDefault(LabelUseMode.Normal);
		// Labels shorten one step at a time (Normal, then Short, then ShortNoValue) with a full
		// relayout after each step. The loop ends at ShortNoValue even if labels still overlap.
		while(this.xAxisLabelsOverlap && currentMode != LabelUseMode.ShortNoValue)
		{
			if(currentMode == LabelUseMode.Normal)
			{
				currentMode = LabelUseMode.Short;
			}
			else
			{
				currentMode = LabelUseMode.ShortNoValue;
			}
			for(barIndex = 0;barIndex < this.bars.Count;barIndex++)
			{
				this.bars[barIndex].labelUseMode = currentMode;
			}
			this.LayoutEntireGraphImmediately();
		}
		
		base.OnPostGUI();
	}

	/// <summary>Resets all the values in all the graphs.</summary>
	public override void ResetAll()
	{
		base.ResetAll ();
		
		for(int barIndex = 0;barIndex < this.bars.Count;barIndex++)
		{
			Bar bar = this.bars[barIndex];
			bar.value = 0.0f;
			// A zero value corresponds to the 0% gradient end, so the top colour is reset to match
			// it without calling Lerp.
			bar.currentTargetColor = bar.gradientFromColor;
		}
		
		this.layoutFlags |= LayoutFlags.Bars;
		this.LayoutGraphAlongXAxis();
	}
	
	/// <summary>Checks if a single layout flag is set.</summary>
	/// <param name="flag">The single layout flag to check.</param>
	/// <returns>Returns true if it is set, false otherwise.</returns>
	protected bool IsLayoutFlagSet(LayoutFlags flag) 
	{
		// Testing equality with the flag rather than against non-zero makes a combined mask true
		// only when all of its bits are set.
		return (this.layoutFlags & flag) == flag;
	}
	
	/// <summary>Clears a single layout flag.</summary>
	/// <param name="flag">The single layout flag to clear.</param>
	protected void ClearLayoutFlag(LayoutFlags flag) 
	{
		this.layoutFlags = (this.layoutFlags & ~flag);
	}

	/// <summary>Processes all the layout flags that have been flagged that need to be recalculated.</summary>
	protected void ProcessLayoutFlags() 
	{
		if (IsLayoutFlagSet(LayoutFlags.Bars)) 
		{
			// The width has to be computed before LayoutBars because LayoutBar reads
			// optimalBarWidth.
			CalculateOptimalBarWidth();
			LayoutBars();
			ClearLayoutFlag(LayoutFlags.Bars);
		}
	}
}
