/*
 * Samples the ranged value of `linkProp` at a fixed interval and plots it as a line against a
 * stopwatch time. Each sample is mapped into the X window [`minX`, `maxX`] and Y range [`minY`,
 * `maxY`], squeezed into a vertical band, and converted to pixel coordinates inside `graphRect`.
 * `renderType` 0 feeds a `LineRenderer` every `Update`; `renderType` 1 draws GL lines in
 * `OnPostRender`, using the static material owned by `LineGraphGrid`. `OnGUI` draws a label and a
 * fading cover. `resetData` sizes the sample buffer from the window width and interval, empties
 * it, and restarts the clock; it runs on enable, on layout and whenever the window moves or the
 * buffer fills.
 */
using UnityEngine;
using System;

using TeldeTix.Mobile;
using TeldeTix.Diagnostics;
using TeldeTix.Localization;
using TeldeTix.Links;
using Screen = TeldeTix.Screen;
using LocalizedString = TeldeTix.Localization.String;

[RequireComponent (typeof (Camera))]
public class LineGraph : MonoBehaviour
{
	/// <summary>
	/// One plotted point in three forms: the raw (time, value) pair, the 0..1 position after range
	/// mapping and vertical banding, and the pixel position in `graphRect`. `color` is picked per
	/// sample from the error state.
	/// </summary>
	struct DataSample 
	{
		public Vector2 originalValue;
		public Vector2 rangedValue;
		public Vector2 transformedValue;
		public Color color;

		public DataSample(Color _color)
		{
			this.color = _color;
			originalValue = new Vector2(0f, 0f);
			rangedValue = new Vector2(0f, 0f);
			transformedValue = new Vector2 (0f, 0f);
		}
	}
	public int renderType=1;//0: line renderer, 1:custom rendering
	public int maxPoints=1000;
    public Rect graphRect= new Rect(0,100,1000,150);
	public bool preRangedX;
	public bool preRangedY=true;
	public float minY;
	public float maxY=1f;
	public float minX;
	public float maxX=120;
	public float vertScale=0.7f;
	public Color lineColor=new Color(1.0f, 0.5f, 0.0f, 0.55f);
	public Color labelColor = new Color (0.247f, 0.247f, 0.247f, 0.77f);
	public bool doubleThick=true;
	public Font labelFont;
	public Texture labelBackground;
	/// <summary>
	/// Eased toward `targetOpacity` in `Update`; while below 1, `OnGUI` covers the graph with
	/// `opacityCover` at alpha 1 - `opacity`.
	/// </summary>
	private float opacity=1f;
	public float targetOpacity=1f;
	private LineRenderer LR;
	/// <summary>
	/// Window width captured once in `Start`, used by `add` to slide the X window forward by
	/// exactly one width.
	/// </summary>
	private float rangeX;
	private DataSample[] data;
	private StopWatch currentTime;
	private int dataIndex;
	public Texture opacityCover;
	private GUIStyle fontStyle;
	private Camera attachedCam;
	public float updateInterval = 0.033f;
	private StopWatch updateTimer;
	public ILinkProperty linkProp;
	public ILinkProperty errorLinkProp;
	public Color lineErrorColor = Color.red;
	public Color? ContentColor { get; set; }

	/// <summary>
	/// The stopwatches are created here because `OnEnable` runs before `Start` and calls
	/// `resetData`, which restarts `currentTime` when it exists.
	/// </summary>
	void Awake()
	{
		 currentTime = new StopWatch ();
		 updateTimer = new StopWatch ();
		 HasLabel = true;
	}
	void Start ()
	{
        rangeX = maxX - minX;
        resetData ();
		if (renderType == 0) {
			LR = (LineRenderer)gameObject.GetComponent ("LineRenderer");
			attachedCam = (Camera)gameObject.GetComponent ("Camera");
		}
		else if (renderType == 1 && LineGraphGrid.gridMaterial == null) {//use opengl to draw the line
			LineGraphGrid.CreateLineMaterial();
		}
	}
		
	void Update ()
	{
		// At most one sample per `updateInterval`, none while paused. A missing link or result
		// plots 0. A sample counts as an error when the error link's ranged value is above 0.
		// `updateTimer` is restarted after each sample.
		if (updateTimer.Time > updateInterval && !currentTime.IsPaused) {
            bool isError = false;
            if (errorLinkProp != null) {
                isError = errorLinkProp.RangedResult != null && errorLinkProp.RangedResult.Value > 0.0f;
            }

			add (new Vector2(currentTime.Time, (linkProp != null && linkProp.RangedResult!= null ? linkProp.RangedResult.Value : 0.0f)), isError);
			updateTimer.Start(0);
		}
			
		if (opacity != targetOpacity) {
			opacity = Calc.TargetOpacity(opacity, targetOpacity);
		}
		// `LineRenderer` path: every position is rebuilt each frame, turning pixel coordinates
		// into world space through the attached camera at depth 0.
		if (renderType == 0) {//line renderer
			LR.SetVertexCount(dataIndex);
			for (int i=0; i<dataIndex; i++) {
				Vector3 pos=attachedCam.ScreenToWorldPoint(new Vector3(data[i].transformedValue.x,data[i].transformedValue.y,0f));
				LR.SetPosition(i, pos);
			}
		}
	}

	public void resetData ()
	{
		// The buffer holds one window of samples plus slack; with `minX` 0, `maxX` 120 and
		// interval 0.033, ceil(3636.4) + 10 = 3647 slots. Any existing samples are discarded.
		maxPoints = Mathf.CeilToInt((maxX - minX) / updateInterval) + 10; 
		data = new DataSample[maxPoints];
		dataIndex = 0;

		// The clock restarts at 0 but keeps its paused state, so a reset while paused does not
		// resume sampling.
		if (currentTime != null) {
			bool wasPaused = currentTime.IsPaused;
			currentTime.Start (0);
			if (wasPaused) {
				currentTime.Pause ();
			}
		}
	}

	public void LayoutAll ()
	{
		resetData();
	}

	/// <summary>
	/// Stores one sample. It first moves the X window or clears the buffer as needed, so
	/// `dataIndex` always indexes a free slot, then derives the normalized and pixel forms.
	/// </summary>
	void add (Vector2 vec, bool isError)
	{
		// When time passes the window's right edge, the window jumps one full width. For example,
		// 0..120 becomes 120..240 for x = 125, and the buffer is cleared.
		if (!preRangedX && vec.x > maxX) {
			minX += rangeX;
			maxX += rangeX;
			resetData ();
		}
		
		// A full buffer is cleared rather than overwritten, keeping `dataIndex` + 1 below
		// `maxPoints`.
		if (dataIndex + 1 >= maxPoints) {
			resetData ();
		}
	
		// A value still outside the window, on either side, starts a new window at that value with
		// the same width.
		if (vec.x > maxX || vec.x < minX) {
			float delta=maxX-minX;
			minX=vec.x;
			maxX=minX+delta;
			resetData ();	
		}
			
		data [dataIndex].originalValue = vec;
        data[dataIndex].color = !isError ? lineColor : lineErrorColor;
        if (ContentColor != null) {
            // The per-channel multiply also scales alpha, so `ContentColor` can fade the line.
            data[dataIndex].color *= ContentColor.Value;
        }

        // Unless already in 0..1, values are normalized against their range. Out-of-range results
        // are then clamped.
        if (!preRangedY) {
			vec.y=(vec.y-minY)/(maxY-minY);
		}
		if (!preRangedX) {
			vec.x=(vec.x-minX)/(maxX-minX);
		}
		
		vec.x=Mathf.Clamp01(vec.x);
		vec.y=Mathf.Clamp01(vec.y);
		
		// Squeezes 0..1 into a centered band; with `vertScale` 0.7, 0 maps to 0.15 and 1 maps to
		// 0.85.
		vec.y = (vec.y * vertScale) + (1.0f - vertScale) / 2.0f;
		
		data [dataIndex].rangedValue = vec;
			
		// The normalized value is kept in `rangedValue` so `ApplyOffset` can recompute pixels
		// without the raw range.
		vec.x = graphRect.x + vec.x * graphRect.width;
		vec.y = graphRect.y + vec.y * graphRect.height;
		
		data [dataIndex].transformedValue = vec;	
		dataIndex++;	
	}
	
	void OnPostRender ()
	{ 
		// A segment joins sample i to sample i+1 in sample i's color, so at least two samples are
		// needed.
		if (renderType==1 && dataIndex > 1) {
			LineGraphGrid.gridMaterial.SetPass(0);
			GL.PushMatrix();
			Screen.GL.LoadPixelMatrix();
			GL.Begin(GL.LINES);
			
			for(int i=0; i<dataIndex-1; ++i)
			{
				GL.Color(data[i].color);
				GL.Vertex3(data[i].transformedValue.x,data[i].transformedValue.y,0);
				GL.Vertex3(data[i+1].transformedValue.x,data[i+1].transformedValue.y,0);
			}

			// Thickening draws the same segments twice more, shifted one pixel left and one pixel
			// down.
			if (doubleThick)
			{
				//shift left
				for(int i=0; i<dataIndex-1; ++i)
				{
					GL.Color(data[i].color);
					GL.Vertex3(data[i].transformedValue.x-1,data[i].transformedValue.y,0);
					GL.Vertex3(data[i+1].transformedValue.x-1,data[i+1].transformedValue.y,0);
				}
				//shift down
				for(int i=0; i<dataIndex-1; ++i)
				{
					GL.Color(data[i].color);
					GL.Vertex3(data[i].transformedValue.x,data[i].transformedValue.y-1,0);
					GL.Vertex3(data[i+1].transformedValue.x,data[i+1].transformedValue.y-1,0);
				}
			}
			
			
			GL.End();
			GL.PopMatrix();
		}
	}

	public bool HasLabel { get; set; }

	void OnGUI ()
	{
		Screen.GUI.LoadPixelMatrix ();//ensures font gets drawn properly
		GUI.depth = 301; //ensures the camera renders may parents/children

		// The label sits at the top-left of `graphRect` inside a GUI group, so its rect starts at
		// 0,0.
		Rect rect = Calc.RectToGUI (graphRect);
		if (HasLabel) 
		{
			GUI.BeginGroup (rect);


			fontStyle = new GUIStyle ();
			fontStyle.font = labelFont;
			fontStyle.normal.textColor = labelColor;

			if (ContentColor != null) {
				GUI.color = ContentColor.Value;
			}

			LocalizedString labelToDraw;
			// Wide screens show the full label; portrait or square screens use the short one. A
			// null label becomes an empty string.
			if (Screen.AspectRatio > 1.0f) {
				labelToDraw = (LocalizedString)((linkProp != null ? linkProp.Label : null) ?? string.Empty);
			} else {
				labelToDraw = (LocalizedString)((linkProp != null ? linkProp.ShortLabel : null) ?? string.Empty);
			}

			Vector2 labelSize = fontStyle.CalcSize(new GUIContent(labelToDraw.LocalizedValue));
			// Pads by half a line height on each axis, with a floor of 30 by 20 pixels so a
			// background still shows for empty text.
			labelSize.x = Mathf.Max(labelSize.x + fontStyle.lineHeight / 2.0f, 30.0f);
			labelSize.y = Mathf.Max(labelSize.y + fontStyle.lineHeight / 2.0f, 20.0f);


			if (labelBackground != null) {
				GUI.DrawTexture(new Rect(0, 0, labelSize.x, labelSize.y), labelBackground);
			}
			
			GUI.Label (new Rect (0, 0, labelSize.x, labelSize.y), labelToDraw.LocalizedValue, fontStyle);
			GUI.EndGroup ();
		}
		if (opacity != 1f) { 
			// `opacity` 0.25 draws the cover at alpha 0.75.
			GUI.color = new Color (1f, 1f, 1f, 1f - opacity);
			GUI.DrawTexture (rect, opacityCover);
		}
	}

	/// <summary>
	/// Returns true only if this call actually paused the clock; `Resume` mirrors it.
	/// </summary>
	public bool Pause()
	{
		bool result = false;
		if (currentTime.IsPaused == false) {
			result = true;
			currentTime.Pause();
		}
		return result;
	}
	
	public bool Resume()
	{
		bool result = false;
		if(currentTime.IsPaused == true) {
			result = true;
			currentTime.Resume();
		}

		return result;
	}

    /// <summary>
    /// Moves the graph without resampling: pixel positions are rebuilt from the stored 0..1 values
    /// against the shifted rect.
    /// </summary>
    public void ApplyOffset(Vector2 offset) {
        graphRect.x += offset.x;
        graphRect.y += offset.y;
        for (int i = 0; i < dataIndex; ++i) {
            data[i].transformedValue = 
                new Vector2(graphRect.x + data[i].rangedValue.x * graphRect.width,
                    graphRect.y + data[i].rangedValue.y * graphRect.height);
        }
    }

    void OnEnable()
    {
        resetData();
    }

}
