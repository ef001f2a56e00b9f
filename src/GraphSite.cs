/*
 * A Unity camera component that draws a 2D graph: a gradient background with darker stripes, a
 * border, solid and dashed grid lines, X and Y axis labels, a title label, and an optional
 * autorange toggle button. Property setters usually only set bits in layoutFlags.
 * ProcessLayoutFlags does the actual layout later, from OnGraphGUI, GraphRect or
 * ToggleAutoRangeButtonFrame. Layout shrinks frame into graphRect and guiGraphRect to make room
 * for labels and the button, using GraphSiteUtils for label placement. OnPostRender then draws the
 * background and lines with immediate-mode GL in pixel space. OnPostGUI draws the text and the
 * button in GUI space, offset by guiGraphRect.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Text;
using System;


using TeldeTix;
using TeldeTix.Localization;
using TeldeTix.Mobile;

/// <summary>
/// frame is the outer area given to Layout. graphRect and guiGraphRect are the inner plot area
/// derived from it, in GL pixel space and GUI space respectively, and only
/// CalculateAndLayoutAxisLabels and FrameOrigin change them.
/// </summary>
[RequireComponent(typeof(Camera))]
public class GraphSite : MonoBehaviour, IGraphSite
{
	protected Rect frame = new Rect(0, 0, 0, 0);
	protected Rect graphRect = new Rect(0, 0, 0, 0);
	protected Rect guiGraphRect = new Rect(0, 0, 0, 0);

	/// <summary>
	/// The visible value range defaults to 0..120 on X and 0..1 on Y. The nullable defaults stay
	/// empty until a default is set or an axis setter first runs, and ResetAll restores them.
	/// </summary>
	private Vector2 axisMin = new Vector2(0, 0);
	private Vector2 axisMax = new Vector2(120, 1);
	private Vector2? defaultAxisMin;
	private Vector2? defaultAxisMax;

	/// <summary>
	/// When set, X labels come from Calc.GetTimeLabel with the value truncated to int, and X label
	/// precision is forced to 0.
	/// </summary>
	protected bool timeX = true;
    protected TeldeTix.Localization.String labelText = (TeldeTix.Localization.String)string.Empty;
    private Rect labelRect = new Rect(0, 0, 0, 0);
	protected GUIStyle labelStyle = new GUIStyle();

    /// <summary>
    /// Dashed grid lines repeat a 5 pixel dash and a 3 pixel gap, an 8 pixel period.
    /// </summary>
    protected static readonly float dashedGridLineSegmentSize = 5.0f;
    protected static readonly float dashedGridLineSegmentSpacing = 3.0f;
    protected bool showXGrid = true;
    protected bool showYGrid = true;
    protected bool showAxisLabelsX = true;
    protected bool showAxisLabelsY = true;
    /// <summary>
    /// When a percent flag is set, the matching padding is a fraction of the label size per side
    /// instead of pixels. For example, padding 0.1 and text width 40 give a label width of
    /// 40/(1-0.2) = 50.
    /// </summary>
    protected bool xAxisLabelHPaddingIsPercent;
    protected bool xAxisLabelVPaddingIsPercent;
    protected bool yAxisLabelHPaddingIsPercent;
    protected bool yAxisLabelVPaddingIsPercent;
    /// <summary>
    /// Without shrinking, a label is never narrower than its background texture.
    /// </summary>
    protected bool allowXAxisLabelBackgroundShrinking;
    protected bool allowYAxisLabelBackgroundShrinking;
	/// <summary>
	/// gridLineColor is used for the border and the solid lines at labelled values.
	/// gridDashedLineColor is used for the intermediary dashed lines.
	/// </summary>
	protected Color gridLineColor = new Color(0.698f, 0.698f, 0.698f, 0.8f); //0xB2B2B2CC;
	protected Color gridDashedLineColor = new Color(0.698f, 0.698f, 0.698f, 0.5f);
    protected bool showRightmostXAxisLabel;
	protected GUIStyle xAxisLabelStyle = new GUIStyle();
	/// <summary>
	/// Stays null until Awake copies the X label style into it, so anything touching the Y style
	/// needs Awake to have run.
	/// </summary>
	protected GUIStyle yAxisLabelStyle;
	protected float updateTimer;

	/// <summary>
	/// Holds one axis label and its grid line position. It is a struct, so changing an element of a
	/// label list needs a read, modify and write back, as the overlap pass does. Rect is relative
	/// to the graph area in GUI space, and OnPostGUI adds guiGraphRect's origin when drawing.
	/// </summary>
	private struct AxisLabel:GraphSiteUtils.IAxisLabel
	{
		private string text;
		private Rect rect;
		private float value;
		private float gridLine;

		private bool visible;

		private float alignedValue;

		public AxisLabel(string labelText){
			text = labelText;
			rect = new Rect(0,0,0,0);
			value = 0;
			gridLine = 0;
			visible = true;
			alignedValue = 0;
		}

		public AxisLabel(string labelText, Rect labelRect){
			text = labelText;
			rect = labelRect;
			value = 0;
			gridLine = 0;
			visible = true;
			alignedValue = 0;
		}

		public bool Visible {
			get{ return visible; }
			set{ visible = value; }
		}

		public string Text {
			get{ return text; }
			set{ text = value; }
		}

		public float Value {
			get{return value;}
			set{ this.value = value; }
		}

		public float AlignedValue{
			get{ return alignedValue; }
			set{ alignedValue = value; }
		}

		public float GridLine {
			get{ return gridLine; }
			set{ gridLine = value; }
		}

		public Rect Rect {
			get{ return rect; }
			set{ rect = value; }
		}

		/// <summary>
		/// Changes only width and height, keeping the label's position.
		/// </summary>
		public Vector2 Size {
			get{ return new Vector2( rect.width, rect.height ); }
			set
			{
				rect.width = value.x;
				rect.height = value.y;
			}
		}

		/// <summary>
		/// Changes only the position, keeping the label's size.
		/// </summary>
		public Vector2 Location {
			get{ return new Vector2( rect.x, rect.y ); }
			set
			{
				rect.x = value.x;
				rect.y = value.y;
			}
		}
	};

	/// <summary>
	/// These lists are filled by GraphSiteUtils during layout. Values are offsets inside the graph,
	/// and OnGraphPostRender converts them by subtracting from graphRect's top edge (graphRect.y +
	/// graphRect.height).
	/// </summary>
	private List<AxisLabel> axisLabelsY = new List<AxisLabel>();
	private List<Rect> yAxisIntermediaryGridStripes = new List<Rect>();
	private List<float> yAxisIntermediaryGridLines = new List<float>();

	private List<AxisLabel> axisLabelsX = new List<AxisLabel>();
	private List<float> xAxisIntermediaryGridLines = new List<float>();

	/// <summary>
	/// Update eases opacity toward targetOpacity through Calc.TargetOpacity. While opacity is not
	/// 1, OnPostGUI covers the graph with opacityCover at alpha 1 - opacity; for example, opacity
	/// 0.25 gives a cover at alpha 0.75.
	/// </summary>
	protected float opacity = 1;
	protected float targetOpacity = 1;
	protected float updateInterval = 0.033f;

	/// <summary>
	/// Shared by every instance. The first Awake that finds it unset creates it, and hide flags
	/// keep it out of the scene and out of saving.
	/// </summary>
	protected static Material gridMaterial = null;

	protected Texture opacityCover;
	protected bool showBackground = true;

	private static readonly Color backgroundBottomColor = new Color(0.539f, 0.539f, 0.539f, 1f);
	private static readonly Color backgroundTopColor = new Color(0.347f, 0.35f, 0.347f, 1f);

	/// <summary>
	/// Dirty bits for deferred layout. AxisLabels recomputes the graph rect, labels and grid. Label
	/// resizes only the title label.
	/// </summary>
	[Flags]
    private enum LayoutFlags : int
    {
        None = 0,
        AxisLabels = (1 << 0),
        Label = (1 << 1),

        All = AxisLabels | Label
    }
	LayoutFlags layoutFlags = LayoutFlags.All;
	protected int guiDepth = 2;

    /// <summary>
    /// Written by CalculateAndLayoutAxisLabels from the first label pass. They are the largest
    /// label sizes and are used to inset the graph rect.
    /// </summary>
    protected Vector2 xAxisMaxLabelSize = new Vector2(0.0f, 0.0f);
    protected Vector2 yAxisMaxLabelSize = new Vector2(0.0f, 0.0f);
    protected bool showYAxisLabelsOnTheRight = true;

    protected float labelIndent = 3.0f;

    /// <summary>
    /// Defaults to 3 pixels per side, or a fraction when the matching percent flag is set.
    /// </summary>
    protected Vector2 xAxisLabelPadding = new Vector2(3,3);
    protected Vector2 yAxisLabelPadding = new Vector2(3,3);

    /// <summary>
    /// x gives the decimal places for X labels, and y gives the decimal places for Y labels and
    /// FormatYAxisLabel.
    /// </summary>
    protected Vector2 axisLabelPrecision = new Vector2(2, 2);
    protected string xAxisUnits = System.String.Empty;
    protected string yAxisUnits = System.String.Empty;
    protected bool drawBorder = true;
    protected bool showLeftmostXAxisLabel = true;
    private bool hasToggleAutoRangeButton;
    protected bool guiEnabled = true;
    private bool visible = true;
    protected Color disabledGUITintColor = new Color(1f, 1f, 1f, 0.6f);

	/// <summary>
	/// The button starts in its off state.
	/// </summary>
	TeldeTix.Mobile.ToggleButton toggleAutorangeButton = new TeldeTix.Mobile.ToggleButton( false );

	/// <summary>
	/// Fraction of frame height used as the button's layout frame. The setter clamps it to 0..1.
	/// </summary>
	float toggleAutorangeButtonPercentHeight = 0.11f;

	/// <summary>
	/// Holds 10^0 through 10^7 so GetPowerOfTen can look up common exponents without a loop.
	/// </summary>
	private static readonly int[] powOf10Table = new int[]{ 1, 10, 100, 1000, 10000, 100000, 1000000, 10000000 };

	public GraphSite()
	{
	}

	/// <summary>
	/// A change re-runs Layout with the current frame, because adding or removing the button
	/// changes how much the graph is inset at the top.
	/// </summary>
	public bool HasToggleAutoRangeButton
	{
		get{ return hasToggleAutoRangeButton; }
		set
		{
		    if (hasToggleAutoRangeButton != value)
		    {
		        hasToggleAutoRangeButton = value;
		        layoutFlags |= LayoutFlags.All;
		        Layout(frame);
            }
		}
	}

    public Color DisabledGUITintColor
    {
        get { return disabledGUITintColor; }
        set { disabledGUITintColor = value; }
    }

    /// <summary>
    /// When false, both OnGraphPostRender and OnPostGUI return without drawing anything.
    /// </summary>
    public virtual bool Visible
    {
        get { return visible; }
        
        set
        {
            visible = value;
        }
    }

    /// <summary>
    /// When false, drawn colors are multiplied by disabledGUITintColor, and OnPostGUI turns
    /// GUI.enabled off while it draws.
    /// </summary>
    public virtual bool GUIEnabled
    {
        get { return guiEnabled; }

        set
        {
            guiEnabled = value;
        }
    }

	/// <summary>
	/// Runs any pending layout first, so callers always get a rect that matches the current
	/// settings.
	/// </summary>
	public Rect GraphRect {
		get {
		    if( layoutFlags != GraphSite.LayoutFlags.None )
		    {
		        ProcessLayoutFlags();
		    }
		    return graphRect; 
		}
	}

    public string XAxisUnits
    {
        get { return xAxisUnits; }
        set
        {
            xAxisUnits = value;
        }
    }

    public string YAxisUnits
    {
        get { return yAxisUnits; }
        set
        {
            yAxisUnits = value;
        }
    }

    /// <summary>
    /// The indent is truncated to int for the style's left and top padding. LayoutLabel adds it on
    /// both sides of the text size.
    /// </summary>
    public float LabelIndent
    {
        get { return labelIndent; }
        set
        {
            labelIndent = value;
            labelStyle.padding.left = (int) labelIndent;
            labelStyle.padding.top = (int) labelIndent;
            layoutFlags |= LayoutFlags.Label;
        }
    }

    public bool ShowBackground
    {
        get { return showBackground; }
        set { showBackground = value; }
    }

    public bool ShowYAxisLabelsOnTheRight
    {
        get { return showYAxisLabelsOnTheRight; }
        set { showYAxisLabelsOnTheRight = value; }
    }

	/// <summary>
	/// The first value ever assigned also becomes the default unless one was set before. The setter
	/// only marks axis labels dirty, so the graph is laid out again on its next processing.
	/// </summary>
	public virtual Vector2 AxisMin {
		get{ return axisMin; }
		set
		{
			axisMin = value;
			if( !defaultAxisMin.HasValue )
			{
				defaultAxisMin = axisMin;
			}
		    LayoutEntireGraph();
		}
	}

	/// <summary>
	/// Returns the current axisMin until a default exists.
	/// </summary>
	public Vector2 DefaultAxisMin{
		get
		{
		    if (!defaultAxisMin.HasValue)
		    {
		        return axisMin;
            }
            return defaultAxisMin.Value;
        }
		set{ defaultAxisMin = value; }
	}

	public Vector2 DefaultAxisMax{
		get
		{
		    if (!defaultAxisMax.HasValue)
		    {
		        return axisMax;
            }
            return defaultAxisMax.Value;
        }
		set{ defaultAxisMax = value; }
	}

	public virtual Vector2 AxisMax {
		get{ return axisMax; }
		set
		{
			axisMax = value;
			if( !defaultAxisMax.HasValue )
			{
				defaultAxisMax = axisMax;
			}
		    LayoutEntireGraph();
		}
	}

	public bool TimeX {
		get{ return timeX; }
		set{ timeX = value; }
	}

    public string LabelText
    {
        get { return labelText.RawValue; }
        set
        {
            labelText = (TeldeTix.Localization.String)value;
            layoutFlags |= LayoutFlags.Label;
        }
    }

    public bool ShowXGrid
    {
        get { return showXGrid; }
        set { showXGrid = value; }
    }

    public bool ShowYGrid
    {
        get { return showYGrid; }
        set { showYGrid = value; }
    }

	public bool ShowAxisLabelsX {
		get{ return showAxisLabelsX; }
		set{ showAxisLabelsX = value; }
	}

	/// <summary>
	/// Re-lays out only on a real change, because Y labels take horizontal room from the graph.
	/// </summary>
	public bool ShowAxisLabelsY {
		get{ return showAxisLabelsY; }
		set
        {
            if (showAxisLabelsY != value)
            {
                showAxisLabelsY = value;
                LayoutEntireGraph();
            }
        }
	}

    public Color GridLineColor
    {
        get { return gridLineColor; }
        set { gridLineColor = value; }
    }

    public Color GridDashedLineColor
    {
        get { return gridDashedLineColor; }
        set { gridDashedLineColor = value; }
    }

    public bool DrawBorder
    {
        get { return drawBorder; }
        set { drawBorder = value; }
    }

	/// <summary>
	/// Parameters are rebuilt on each layout, and FormatYAxisLabel reads this field directly, so a
	/// new precision appears on the next label layout.
	/// </summary>
	public virtual Vector2 AxisLabelPrecision {
		get{ return axisLabelPrecision; }
		set
        {
            axisLabelPrecision = value; 
        }
	}

	public float Opacity {
		get{ return opacity; }
		set{ opacity = value; }
	}

	public float TargetOpacity {
		get{ return targetOpacity; }
		set{ targetOpacity = value; }
	}

	public Texture OpacityCover {
		get{ return opacityCover; }
		set{ opacityCover = value; }
	}

	public float UpdateInterval {
		get{ return updateInterval; }
		set{ updateInterval = value; }
	}

	/// <summary>
	/// The transitional FromOffToOn state already counts as on. The setter writes only the steady
	/// On or Off states.
	/// </summary>
	protected bool IsToggleAutoRangeButtonOn
	{
	    get
	    {
	        return toggleAutorangeButton.ToggleState == TeldeTix.Mobile.ToggleButton.ToggleStateType.On || toggleAutorangeButton.ToggleState == TeldeTix.Mobile.ToggleButton.ToggleStateType.FromOffToOn;
        }

	    set
	    {
	        toggleAutorangeButton.ToggleState = value ? TeldeTix.Mobile.ToggleButton.ToggleStateType.On : TeldeTix.Mobile.ToggleButton.ToggleStateType.Off;
	    }
	}

	/// <summary>
	/// Returns an empty rect when there is no button. Otherwise it processes pending layout,
	/// combines the button's frame position with its bounds size, and converts from GUI space to
	/// rect space with Calc.GUIToRect.
	/// </summary>
	public Rect ToggleAutoRangeButtonFrame {
		get {
			Rect ret = new Rect( 0, 0, 0, 0 );
			if( hasToggleAutoRangeButton )
			{
				if( layoutFlags != GraphSite.LayoutFlags.None )
				{
					ProcessLayoutFlags();
				}
				
				ret = toggleAutorangeButton.Frame;
				
				Rect bounds = toggleAutorangeButton.Bounds;
				
				ret.width = bounds.width;
				ret.height = bounds.height;
				
				ret = Calc.GUIToRect( ret );
			}
			
			return ret;
		}
	}

	public int GUIDepth{
		get{ return guiDepth; }
		set{ guiDepth = value; }
	}

	public Texture2D LabelBackground {
		get { return labelStyle.normal.background; }
        set { labelStyle.normal.background = value; }
	}

	public Color LabelColor {
		get { return labelStyle.normal.textColor; }
        set { labelStyle.normal.textColor = value; }
	}

	public Font LabelFont {
		get { return labelStyle.font; }
		set 
		{
			labelStyle.font = value;
    	    layoutFlags |= LayoutFlags.Label;
		}
	}

    /// <summary>
    /// Sets both axis styles, so the X and Y fonts always match after this call. The Y style exists
    /// only after Awake.
    /// </summary>
    public Font AxisLabelFont
    {
        get { return xAxisLabelStyle.font; }
        set
        {
            xAxisLabelStyle.font = value;
            yAxisLabelStyle.font = value;
        }
    }

    public Color AxisLabelTextColor
    {
        get { return xAxisLabelStyle.normal.textColor; }
        set
        {
            xAxisLabelStyle.normal.textColor = value;
            yAxisLabelStyle.normal.textColor = value;
        }
    }

	public Rect Frame {
	    get { return frame; }
	}

	/// <summary>
	/// Moves the graph rect and the button by the same delta as the frame, without a new layout.
	/// graphRect must be updated before frame, because the delta uses the old frame. Example: frame
	/// at (10,20) and graphRect at (15,40) moved to (100,50) gives graphRect (105,70). The button's
	/// x changes by +90 and its y by -30, because its position is in GUI space.
	/// </summary>
	public virtual Vector2 FrameOrigin {
		get	{	return new Vector2(frame.x, frame.y);	}

		set
		{
			graphRect.x = value.x + (graphRect.x - frame.x);
			graphRect.y = value.y + (graphRect.y - frame.y);
			guiGraphRect = Calc.RectToGUI(graphRect);

			if( hasToggleAutoRangeButton )
			{
				Vector2 pos = toggleAutorangeButton.Position;
				pos.x += value.x - frame.x;
				pos.y -= value.y - frame.y;
				toggleAutorangeButton.Position = pos;
			}

			frame.x = value.x;
			frame.y = value.y;
		}
	}

	/// <summary>
	/// Sets up the X label style, then copies it so the Y style can change independently. It
	/// creates the shared line material only once, then calls the OnAwake hook.
	/// </summary>
	void Awake()
    {
		xAxisLabelStyle.normal.background = (Texture2D)ResourceLoader.Instance.Get("gui/mark");
		xAxisLabelStyle.font = Calc.DefaultFontProvider.GetFont(TeldeTix.Screen.AdjustFontSize(10));
		xAxisLabelStyle.normal.textColor = Color.white;
		xAxisLabelStyle.alignment = TextAnchor.MiddleCenter;

		yAxisLabelStyle = new GUIStyle(xAxisLabelStyle);

        if (!gridMaterial)
        {
            var shaderText = "Shader \"Lines/Colored Blended\" {" +
                                 "SubShader { Pass {   " +
                                 "BindChannels { Bind \"Color\",color }   " +
                                 "Blend SrcAlpha OneMinusSrcAlpha   " +
                                 "ZWrite Off Cull Off Fog { Mode Off }" +
                                 "} } }";
            gridMaterial = new Material(shaderText);
            gridMaterial.hideFlags = HideFlags.HideAndDontSave;
            gridMaterial.shader.hideFlags = HideFlags.HideAndDontSave;
        }
        OnAwake();
    }

    /// <summary>
    /// Defaults are normally still unset here, so ResetAll only marks the axis labels dirty.
    /// Assigning LabelIndent to itself pushes the indent into the freshly styled title label and
    /// marks it for layout.
    /// </summary>
    protected virtual void OnAwake()
    {
        ResetAll();

        //Setup default stylings.

        labelStyle.font = Calc.DefaultFontProvider.GetFont(TeldeTix.Screen.AdjustFontSize(13));
        labelStyle.normal.textColor = new Color(0.247f, 0.247f, 0.247f, 1f);
        labelStyle.clipping = TextClipping.Clip;
        labelStyle.normal.background = Resources.Load<Texture2D>("Mobile/Textures/graph_label");
        
        LabelIndent = labelIndent;

        toggleAutorangeButton.Title = "Autorange";
        toggleAutorangeButton.ButtonKind = TeldeTix.Mobile.ToggleButton.Kind.Bulb;
        toggleAutorangeButton.FontSize = TeldeTix.Screen.AdjustFontSize(13);
    }

	void Update()
    {
	    OnGraphUpdate();
    }

    /// <summary>
    /// Eases opacity only while it differs from its target.
    /// </summary>
    protected virtual void OnGraphUpdate()
    {
        //Update opacity

        if (opacity != targetOpacity)
        {
            opacity = Calc.TargetOpacity(opacity, targetOpacity);
        }
    }

	void OnPostRender()
    {
        OnGraphPostRender();
    }

    /// <summary>
    /// Draws everything in one QUADS batch (background gradient and stripes) and one LINES batch
    /// (border and grid), in pixel coordinates, within a push and pop of the GL matrix. The dashed
    /// line helpers are called with useOwnContext false because they add vertices to the open LINES
    /// batch.
    /// </summary>
    protected virtual void OnGraphPostRender()
    {
        if (!visible)
        {
            return;
        }

        gridMaterial.SetPass(0);

        GL.PushMatrix();
        TeldeTix.Screen.GL.LoadPixelMatrix();

        if (showBackground)
        {
            GL.Begin(GL.QUADS);
            GL.Color(guiEnabled ? backgroundTopColor : disabledGUITintColor*backgroundTopColor);
            // graphRect.y + graphRect.height is the top edge in this space, so the top color goes
            // on the upper two vertices and the bottom color on the lower two.
            GL.Vertex3(graphRect.x, graphRect.y + graphRect.height, 0);
            GL.Vertex3(graphRect.x + graphRect.width, graphRect.y + graphRect.height, 0);
            GL.Color(guiEnabled ? backgroundBottomColor : disabledGUITintColor*backgroundBottomColor);
            GL.Vertex3(graphRect.x + graphRect.width, graphRect.y, 0);
            GL.Vertex3(graphRect.x, graphRect.y, 0);

            if (yAxisIntermediaryGridStripes.Count > 0)
            {
                // Each stripe is a 20 percent black overlay drawn in the same quad batch as the
                // background.
                GL.Color(new Color(0f, 0f, 0f, 0.2f));
                for (int i = 0; i < yAxisIntermediaryGridStripes.Count; ++i)
                {
                    Rect currStripe = yAxisIntermediaryGridStripes[i];
                    // Converts the stripe's offset into pixel space. Example: graphRect y=100 and
                    // height=200 with a stripe at y=20, height=30 gives 300 - 50 = 250, so the
                    // quad spans 250 to 280.
                    currStripe.y = graphRect.y + graphRect.height - (currStripe.y + currStripe.height);
                    GL.Vertex3(graphRect.x, currStripe.y, 0);
                    GL.Vertex3(graphRect.x + graphRect.width, currStripe.y, 0);
                    GL.Vertex3(graphRect.x + graphRect.width, currStripe.y + currStripe.height, 0);
                    GL.Vertex3(graphRect.x, currStripe.y + currStripe.height, 0);
                }
            }
            GL.End();
        }

        Vector2 maxCorner = new Vector2(graphRect.x + graphRect.width, graphRect.y + graphRect.height);

        GL.Begin(GL.LINES);
        GL.Color(guiEnabled ? gridLineColor : disabledGUITintColor*gridLineColor);

        if (drawBorder)
        {
            GL.Vertex3(graphRect.x, graphRect.y, 0);
            GL.Vertex3(graphRect.x + graphRect.width, graphRect.y, 0);

            GL.Vertex3(graphRect.x + graphRect.width, graphRect.y, 0);
            GL.Vertex3(graphRect.x + graphRect.width, graphRect.y + graphRect.height, 0);

            GL.Vertex3(graphRect.x + graphRect.width, graphRect.y + graphRect.height, 0);
            GL.Vertex3(graphRect.x, graphRect.y + graphRect.height, 0);

            GL.Vertex3(graphRect.x, graphRect.y + graphRect.height, 0);
            GL.Vertex3(graphRect.x, graphRect.y, 0);
        }

        float graphRectBottom = graphRect.y + graphRect.height;

        // Intermediary X positions get dashed lines. Positions of X labels get full-height solid
        // lines, even for labels hidden by overlap.
        if (showXGrid)
        {
            for (int i = 0; i < xAxisIntermediaryGridLines.Count; ++i)
            {
                float currGridLine = graphRect.x + xAxisIntermediaryGridLines[i];

                DrawVerticalDashedLine(currGridLine, graphRect.y, maxCorner.y, dashedGridLineSegmentSize, dashedGridLineSegmentSpacing, gridDashedLineColor,false);
            }

            for (int i = 0; i < axisLabelsX.Count; ++i)
            {
                float currGridLine = graphRect.x + axisLabelsX[i].GridLine;
                GL.Vertex3(currGridLine, graphRectBottom, 0);
                GL.Vertex3(currGridLine, graphRect.y, 0);
            }
        }

        if (showYGrid)
        {
            for (int i = 0; i < yAxisIntermediaryGridLines.Count; ++i)
            {
                float currGridLine = graphRect.y + graphRect.height - yAxisIntermediaryGridLines[i];
                DrawHorizontalDashedLine(currGridLine, graphRect.x, maxCorner.x, dashedGridLineSegmentSize, dashedGridLineSegmentSpacing, gridDashedLineColor, false);
            }

            for (int i = 0; i < axisLabelsY.Count; ++i)
            {
                float currGridLine = graphRect.y + graphRect.height - axisLabelsY[i].GridLine;
                GL.Vertex3(graphRect.x, currGridLine, 0);
                GL.Vertex3(maxCorner.x, currGridLine, 0);
            }
        }

        GL.End();

        GL.PopMatrix();
    }

    /// <summary>
    /// Applies pending layout before any GUI drawing, so the labels and button use rects that match
    /// the current settings.
    /// </summary>
    protected virtual void OnGraphGUI()
    {
        if( layoutFlags != GraphSite.LayoutFlags.None )
        {
            ProcessLayoutFlags();
        }

        GUI.depth = guiDepth;
    }

    private void OnGUI()
    {
        TeldeTix.Screen.GUI.LoadPixelMatrix();
        OnGraphGUI();
    }

	/// <summary>
	/// Draws vertical dashes between two y values given in either order, because the swap puts them
	/// in ascending order. floor(length / period) dashes are emitted as vertex pairs, and a
	/// leftover of at least 1 pixel becomes a final short dash. Example: length 20, dash 5, gap 3
	/// gives dashes at 0-5 and 8-13, then 16-20. With useOwnContext false, the caller must already
	/// be inside GL.LINES.
	/// </summary>
	protected static void DrawVerticalDashedLine( float x, float yLower, float yUpper, float segmentSize, float segmentSpacing, Color lineColor, bool useOwnContext )
    {
        if (yUpper < yLower)
        {
            float swap = yLower;
            yLower = yUpper;
            yUpper = swap;
        }

	    if( useOwnContext )
	    {
	        GL.Begin(GL.LINES);
	    }

        GL.Color(lineColor);

        for (int i = Mathf.FloorToInt((yUpper - yLower)/(segmentSize + segmentSpacing)); i > 0; --i)
        {			// A quick loop to draw the dashes.
            GL.Vertex3(x,yLower,0);
            yLower += segmentSize;
            GL.Vertex3(x, yLower, 0);
            yLower += segmentSpacing;
        }

        if (yUpper - yLower >= 1f)
        {			// Finish off the last few pixels if the line isn't finished.
            GL.Vertex3(x, yLower, 0);
            yLower += yUpper - yLower;
            GL.Vertex3(x, yLower, 0);
        }

	    if( useOwnContext )
	    {
	        GL.End();
	    }
	}

	/// <summary>
	/// Horizontal version of DrawVerticalDashedLine, with the same swap, dash count and remainder
	/// rules along x.
	/// </summary>
	protected static void DrawHorizontalDashedLine( float y, float xLeft, float xRight, float segmentSize, float segmentSpacing, Color lineColor, bool useOwnContext)
    {
        if (xRight < xLeft)
        {
            float swap = xLeft;
            xLeft = xRight;
            xRight = swap;
        }

	    if( useOwnContext )
	    {
	        GL.Begin(GL.LINES);
	    }

        GL.Color(lineColor);

        for (int i = Mathf.FloorToInt((xRight - xLeft)/(segmentSize + segmentSpacing)); i > 0; --i)
        {			// A quick loop to draw the dashes.
            GL.Vertex3(xLeft, y, 0);
            xLeft += segmentSize;
            GL.Vertex3(xLeft, y, 0);
            xLeft += segmentSpacing;
        }

        if (xRight - xLeft >= 1f)
        {			// Finish off the last few pixels if the line isn't finished.
            GL.Vertex3(xLeft, y, 0);
            xLeft += xRight - xLeft;
            GL.Vertex3(xLeft, y, 0);
        }

	    if( useOwnContext )
	    {
	        GL.End();
	    }
	}     

	/// <summary>
	/// Restores the default axis range through the axis setters, then marks the axis labels for
	/// layout even when no defaults exist.
	/// </summary>
	public virtual void ResetAll()
	{
		if( defaultAxisMin.HasValue )
		{
			AxisMin = defaultAxisMin.Value;
		}

		if( defaultAxisMax.HasValue )
		{
			AxisMax = defaultAxisMax.Value;
		}

	    LayoutEntireGraph();
	}

	/// <summary>
	/// Forces a full label and graph layout now, then restores the earlier flags. Bits that were
	/// pending stay pending. For example, if only Label was set before, the label is laid out now
	/// and again at the next processing.
	/// </summary>
	protected void LayoutEntireGraphImmediately()
    {
        var currentFlags = layoutFlags;
        LayoutEntireGraph();
        ProcessLayoutFlags();

        layoutFlags = currentFlags;
    }

    /// <summary>
    /// Only marks the axis labels dirty. The real work happens in ProcessLayoutFlags.
    /// </summary>
    protected void LayoutEntireGraph()
    {
        layoutFlags |= LayoutFlags.AxisLabels;
    }

    /// <summary>
    /// Stores the new outer area and marks everything dirty. Nothing is measured until the next
    /// processing.
    /// </summary>
    public virtual void Layout(Rect rect)
    {
        frame = rect;
        layoutFlags = LayoutFlags.All;
    }

    /// <summary>
    /// Sets only the label's size, which is the localized text size plus the indent on each side.
    /// Its position stays at the origin of the graph group in OnPostGUI.
    /// </summary>
    protected void LayoutLabel()
    {
        Vector2 size = labelStyle.CalcSize(new GUIContent(labelText.LocalizedValue));

        labelRect.width = size.x + labelIndent*2; 
        labelRect.height = size.y + labelIndent*2;
    }

    protected Rect LabelRect
    {
        get { return labelRect; }
    }

    /// <summary>
    /// Keeps the background texture's aspect ratio, so the style's background must exist. Example:
    /// a 40x20 background (ratio 2), text width 30 and padding 3 give 36, raised to 40 without
    /// shrinking, so the height is 20. A minimum label height of 16 needs 22, so the height becomes
    /// 22 and the width 44.
    /// </summary>
    protected Vector2 CalculateXAxisLabelSize(string labelText, float minLabelHeight = 0f)
    {
        Vector2 bgSize = new Vector2(xAxisLabelStyle.normal.background.width, xAxisLabelStyle.normal.background.height);
        float bgRatio = bgSize.x/bgSize.y;

        Vector2 labelSize = Vector2.zero;
        float labelTextWidth = xAxisLabelStyle.CalcSize(new GUIContent(labelText)).x;
        if (xAxisLabelHPaddingIsPercent)
        {
            labelSize.x = labelTextWidth/(1f - (2f*xAxisLabelPadding.x));
        }
        else
        {
            labelSize.x = labelTextWidth + (2f * xAxisLabelPadding.x);
        }
        if (!allowXAxisLabelBackgroundShrinking && labelSize.x < bgSize.x)
            labelSize.x = bgSize.x;
        labelSize.y = labelSize.x/bgRatio;

        float minHeight = minLabelHeight + (xAxisLabelPadding.y*2f);
        if (xAxisLabelVPaddingIsPercent)
            minHeight = minLabelHeight/(1f - (2f*xAxisLabelPadding.y));
        if (labelSize.y < minHeight)
        {
            labelSize.y = minHeight;
            labelSize.x = labelSize.y*bgRatio;   
        }

        return labelSize;
    }

    /// <summary>
    /// Builds a composite format from the precision spec returned by Calc, with the units appended
    /// directly after the placeholder. For time axes it returns the time label of the value
    /// truncated to int.
    /// </summary>
    protected string GetXAxisLabelText(float val)
    {
        if (timeX)
            return Calc.GetTimeLabel((int) val);
        string format = Calc.GetPrecisionString((int) axisLabelPrecision.x);
        format = "{0" + format + "}";
        if (xAxisUnits != System.String.Empty)
        {
            format += xAxisUnits;
        }
        return System.String.Format(format, val);
    }

    /// <summary>
    /// Draws the X and Y labels in GUI space, then the opacity cover, then the title inside a group
    /// at the graph rect, then the toggle button. GUI.enabled is turned off only if it was on and
    /// this graph is disabled, and it is turned back on only in that case, so an outer disabled
    /// state is kept. A button in a transitional state calls OnToggleAutoRangeButtonPressed.
    /// </summary>
    protected virtual void OnPostGUI()
    {
        if (visible)
        {
            bool origGUIEnabledState = GUI.enabled;

            if (origGUIEnabledState && !guiEnabled)
            {
                GUI.enabled = false;
            }
            
            if (showAxisLabelsX)
            {
                for (int i = 0; i < axisLabelsX.Count; ++i)
                {
                    AxisLabel currLabel = axisLabelsX[i];
                    if (!currLabel.Visible)
                        continue;
                    Rect guiRect = axisLabelsX[i].Rect;
                    guiRect.x += guiGraphRect.x;
                    guiRect.y += guiGraphRect.y;
        
                    GUI.Label(guiRect, axisLabelsX[i].Text, xAxisLabelStyle); 
                }
            }
            if (showAxisLabelsY)
            {
                for (int i = 0; i < axisLabelsY.Count; ++i)
                {
                    AxisLabel currLabel = axisLabelsY[i];
                    if (!currLabel.Visible)
                        continue;
                    Rect guiRect = axisLabelsY[i].Rect;
                    guiRect.x += guiGraphRect.x;
                    guiRect.y += guiGraphRect.y;
        
                    GUI.Label(guiRect, axisLabelsY[i].Text, yAxisLabelStyle);
                }
            }

            if (opacity != 1.0f)
            {
                Color origGUIColor = GUI.color;
                GUI.color = new Color(1f, 1f ,1f,1f -opacity);
                GUI.DrawTexture(guiGraphRect, opacityCover);
                GUI.color = origGUIColor;
            }

            GUI.BeginGroup(Calc.RectToGUI(graphRect));
            GUI.Label(labelRect, labelText.LocalizedValue, labelStyle);
            GUI.EndGroup();

		    if( hasToggleAutoRangeButton )
		    {
		        toggleAutorangeButton.OnGUI();

		        var toggleButtonState = toggleAutorangeButton.ToggleState;
		        if (toggleButtonState == ToggleButton.ToggleStateType.FromOnToOff || toggleButtonState == ToggleButton.ToggleStateType.FromOffToOn)
		        {
		            OnToggleAutoRangeButtonPressed();
		        }
		    }

            if (origGUIEnabledState && !guiEnabled)
            {
                GUI.enabled = true;
            }
        }
    }

    /// <summary>
    /// Axis labels run before the title label, and each bit is cleared only after its work is done.
    /// </summary>
    private void ProcessLayoutFlags()
    {
        if( IsLayoutFlagSet( GraphSite.LayoutFlags.AxisLabels ) )
        {
            CalculateAndLayoutAxisLabels();
            ClearLayoutFlag( GraphSite.LayoutFlags.AxisLabels );
        }
	    if( IsLayoutFlagSet( GraphSite.LayoutFlags.Label ) )
	    {
	        LayoutLabel();
            ClearLayoutFlag( GraphSite.LayoutFlags.Label );
	    }
    }

	/// <summary>
	/// True only when every bit in flag is set, so asking for All needs both AxisLabels and Label.
	/// </summary>
	private bool IsLayoutFlagSet( GraphSite.LayoutFlags flag )
    {
        return ( layoutFlags & flag ) == flag;
    }

    private void ClearLayoutFlag( GraphSite.LayoutFlags flag )
    {
        layoutFlags &= ~flag;
    }

	protected virtual void OnGraphDisable()
	{
		
	}

	protected virtual void OnGraphEnable()
	{

	}

	void OnEnable()
	{
		OnGraphEnable();
	}

	void OnDisable()
	{
		OnGraphDisable();
	}
	/// <summary>
	/// Re-lays out only when the button exists, because otherwise the value has no effect on
	/// layout.
	/// </summary>
	public float ToggleAutorangeButtonPercentHeight {
		get {
			return toggleAutorangeButtonPercentHeight;
		}
		set {
			toggleAutorangeButtonPercentHeight = Mathf.Clamp01( value );
			if( hasToggleAutoRangeButton )
			{
				Layout( frame );
			}
		}
	}

	/// <summary>
	/// Negative exponents give 0. Exponents 0 to 7 come from the table. Larger ones multiply 10^7
	/// by 10 once per extra exponent, so 9 gives 10^9.
	/// </summary>
	private static int GetPowerOfTen( int exponent )
	{
		if( exponent < 0 )
		{
			return 0;
		}

		if( exponent < powOf10Table.Length )
		{
			return powOf10Table[exponent];
		}

		int result = powOf10Table[powOf10Table.Length - 1];
		for( int i = powOf10Table.Length; i <= exponent; ++i )
		{
			result *= 10;
		}
		return result;
	}

	/// <summary>
	/// Splits the value into an integer part and rounded fractional digits scaled by 10^precision,
	/// carrying into the integer part when rounding reaches the scale. Example with precision 2:
	/// 2.996 gives 2 and round(99.6)=100, so it carries to "3.00". 1.05 gives fraction 5, padded to
	/// "1.05". Precision 0 gives scale 1, so only the integer is printed.
	/// </summary>
	protected string FormatYAxisLabel( float value )
	{
		int integerPart;
		int fractionalPart;
		int precision = Mathf.FloorToInt( axisLabelPrecision.y );
		int scale = GetPowerOfTen( precision );

		// Negative values round the integer part toward zero, so the fraction is positive.
		// Example: -1.5 at precision 1 gives -1 and 5, printed "-1.5".
		if( value < 0f )
		{
			integerPart = Mathf.CeilToInt( value );
			fractionalPart = Mathf.RoundToInt( ( integerPart - value ) * scale );
			if( fractionalPart >= scale )
			{
				fractionalPart = 0;
				--integerPart;
			}
		}
		else
		{
			integerPart = Mathf.FloorToInt( value );
			fractionalPart = Mathf.RoundToInt( ( value - integerPart ) * scale );
			if( fractionalPart >= scale )
			{
				fractionalPart = 0;
				++integerPart;
			}
		}

		StringBuilder builder = new StringBuilder();
		// A zero integer part prints no sign, so it is added here. Example: -0.25 gives "-0.25",
		// but -0.004 at precision 2 rounds to fraction 0 and prints "0.00" without a sign.
		if( value < 0f && integerPart == 0 && fractionalPart != 0 )
		{
			builder.Append( '-' );
		}
		builder.Append( integerPart );

		if( fractionalPart != 0 )
		{
			builder.Append( '.' );
			string fractionText = fractionalPart.ToString();
			if( fractionText.Length < precision )
			{
				builder.Append( '0', precision - fractionText.Length );
			}
			builder.Append( fractionText );
		}
		else if( precision > 0 )
		{
			builder.Append( '.' );
			builder.Append( '0', precision );
		}

		if( !string.IsNullOrEmpty( yAxisUnits ) )
		{
			builder.Append( ' ' );
			builder.Append( yAxisUnits );
		}

		return builder.ToString();
	}

	protected virtual void OnToggleAutoRangeButtonPressed()
	{
	}

	/// <summary>
	/// Used as the Y axis CanShowLabelAt callback. The X axis uses a lambda that always allows
	/// labels.
	/// </summary>
	protected virtual bool CanShowYAxisLabel( float labelValue )
	{
		return true;
	}

	/// <summary>
	/// A lazily built cache of Y axis parameters read from the current fields. Layout clears it so
	/// the fields are read again, then stores back the version that GraphSiteUtils updated.
	/// </summary>
	GraphSiteUtils.AxisParameters? yAxisParametersInternal;

	protected GraphSiteUtils.AxisParameters YAxisParameters
	{
		get
		{
			if( yAxisParametersInternal.HasValue )
			{
				return yAxisParametersInternal.Value;
			}

			GraphSiteUtils.AxisParameters value = new GraphSiteUtils.AxisParameters();
			value.AxisMin = axisMin.y;
			value.AxisMax = axisMax.y;
		    value.AxisPlacement = showYAxisLabelsOnTheRight ? GraphSiteUtils.AxisPlacement.VerticalRight : GraphSiteUtils.AxisPlacement.VerticalLeft; 
			value.NumIntermediaryGridLines = 1;
			value.FormatLabel = FormatYAxisLabel;
			value.CanShowLabelAt = CanShowYAxisLabel;
		    value.LabelStyle = yAxisLabelStyle;
		    value.LabelPaddingX = yAxisLabelPadding.x;
		    value.LabelPaddingXIsPercent = yAxisLabelHPaddingIsPercent;
		    value.LabelPaddingY = yAxisLabelPadding.y;
		    value.LabelPaddingYIsPercent = yAxisLabelVPaddingIsPercent;
		    value.LabelBackgroundShrinkingAllowed = allowYAxisLabelBackgroundShrinking;
		    value.LabelPrecision = Mathf.FloorToInt(axisLabelPrecision.y);
			value.IntermediaryLabelsVisible = showAxisLabelsY;
		    // The first Y label is requested only when the X label at the corner on the Y axis's
		    // side is turned off, so the two corner labels are not both asked for.
		    value.FirstLabelVisible = showAxisLabelsY &&
		                              ((showYAxisLabelsOnTheRight && !showRightmostXAxisLabel) ||
		                               (!showYAxisLabelsOnTheRight && !showLeftmostXAxisLabel));
			value.LastLabelVisible = showAxisLabelsY;
			value.LabelExtraPixelSpacing = 4f;
			yAxisParametersInternal = value;			

			return yAxisParametersInternal.Value;
		}
		private set{ yAxisParametersInternal = value; }
	}

	GraphSiteUtils.AxisParameters? xAxisParametersInternal;

	protected GraphSiteUtils.AxisParameters XAxisParameters
	{
		get
		{
			if( xAxisParametersInternal.HasValue )
			{
				return xAxisParametersInternal.Value;
			}

			GraphSiteUtils.AxisParameters value = new GraphSiteUtils.AxisParameters();
			value.AxisMin = axisMin.x;
		    value.AxisMax = axisMax.x;
			value.AxisPlacement = GraphSiteUtils.AxisPlacement.HorizontalBottom;
			// X gets two intermediary grid lines between labels, while Y gets one.
			value.NumIntermediaryGridLines = 2;
			value.FormatLabel = GetXAxisLabelText;
			value.CanShowLabelAt = ( v ) => { return true; };
		    value.LabelStyle = xAxisLabelStyle;
		    value.LabelPaddingX = xAxisLabelPadding.x;
		    value.LabelPaddingXIsPercent = xAxisLabelHPaddingIsPercent;
		    value.LabelPaddingY = xAxisLabelPadding.y;
		    value.LabelPaddingYIsPercent = xAxisLabelVPaddingIsPercent;
		    value.LabelBackgroundShrinkingAllowed = allowXAxisLabelBackgroundShrinking;
		    value.LabelPrecision = timeX ? 0 : Mathf.FloorToInt(axisLabelPrecision.x);
			value.IntermediaryLabelsVisible = showAxisLabelsX;
		    value.FirstLabelVisible = showAxisLabelsX && showLeftmostXAxisLabel;
		    value.LastLabelVisible = showAxisLabelsX && showRightmostXAxisLabel;
			value.LabelExtraPixelSpacing = 4f;
			xAxisParametersInternal = value;			

			return xAxisParametersInternal.Value;
		}
		private set{ xAxisParametersInternal = value; }
	}
		
	/// <summary>
	/// Runs in two passes. The first measures labels against the whole frame to get the largest
	/// label sizes. The frame is then inset at the top for the top Y label or the button, at the
	/// bottom for half the label height, and at the sides for half label widths that depend on Y
	/// placement and the corner X labels. The second pass lays out labels and grid inside the
	/// resulting graph rect. X labels that overlap a Y label are then hidden, and the button is
	/// positioned.
	/// </summary>
	private void CalculateAndLayoutAxisLabels()
	{
		var currentGUIFrame = Calc.RectToGUI( frame );

		yAxisParametersInternal = null;
		var yAxisParameters = YAxisParameters;
		yAxisParameters.GraphBounds = currentGUIFrame;
		GraphSiteUtils.PreCalculateAxisLabels( ref yAxisParameters, axisLabelsY );
		this.yAxisMaxLabelSize = yAxisParameters.FixedLabelPixelSize;

		xAxisParametersInternal = null;
		var xAxisParameters = XAxisParameters;
		xAxisParameters.GraphBounds = currentGUIFrame;
		GraphSiteUtils.PreCalculateAxisLabels( ref xAxisParameters, axisLabelsX );
		this.xAxisMaxLabelSize = xAxisParameters.FixedLabelPixelSize;

		Vector2 toggleAutorangeButtonSize = Vector2.zero;
		Vector2 toggleAutorangeButtonLocation = Vector2.zero;

		// Adds 5 pixels between the button and the graph only when the button exists.
		float assumedPadding = 0.0f;

		if( hasToggleAutoRangeButton )
		{
			Rect buttonFrame = new Rect( 0, 0, frame.width, toggleAutorangeButtonPercentHeight * frame.height );
			toggleAutorangeButton.Frame = buttonFrame;
			Rect bounds = toggleAutorangeButton.Bounds;
			toggleAutorangeButtonSize.y = bounds.height;
			toggleAutorangeButtonSize.x = bounds.width;

			assumedPadding = 5.0f;
		}

		// Starts the button at the frame's right edge. It moves inward later if the top Y label is
		// shown.
		toggleAutorangeButtonLocation.x = currentGUIFrame.x + currentGUIFrame.width - toggleAutorangeButtonSize.x;

		if (showAxisLabelsX || showAxisLabelsY)
        {
		    if (yAxisParameters.LastLabelVisible)
		    {
		        // The top inset is whichever is larger: half the tallest Y label, or the button
		        // height plus padding. Example: a 20 pixel label and a 30 pixel button give
		        // max(10, 35) = 35.
		        currentGUIFrame.y += Mathf.Max(yAxisMaxLabelSize.y/2.0f, toggleAutorangeButtonSize.y + assumedPadding);
		        currentGUIFrame.height -= Mathf.Max(yAxisMaxLabelSize.y/2.0f, toggleAutorangeButtonSize.y + assumedPadding);
		    }
		    else
		    {
		        currentGUIFrame.y += toggleAutorangeButtonSize.y + assumedPadding;
		        currentGUIFrame.height -= toggleAutorangeButtonSize.y + assumedPadding;
		    }

		    if (xAxisParameters.FirstLabelVisible || xAxisParameters.IntermediaryLabelsVisible ||
		        xAxisParameters.LastLabelVisible)
		    {
		        if (yAxisParameters.FirstLabelVisible)
		        {
                    currentGUIFrame.height -= (Mathf.Max(yAxisMaxLabelSize.y, xAxisMaxLabelSize.y)/2.0f);
		        }
		        else
		        {
		            currentGUIFrame.height -= (xAxisMaxLabelSize.y/2.0f);
                }

            }
            else if (yAxisParameters.FirstLabelVisible)
            {
                currentGUIFrame.height -= (yAxisMaxLabelSize.y/2.0f);
            }

		    if (yAxisParameters.AxisPlacement == GraphSiteUtils.AxisPlacement.VerticalLeft &&
		        (yAxisParameters.FirstLabelVisible || yAxisParameters.IntermediaryLabelsVisible ||
		         yAxisParameters.LastLabelVisible))
		    {
		        if( xAxisParameters.FirstLabelVisible )
		        {
				    currentGUIFrame.x += (Mathf.Max( yAxisMaxLabelSize.x, xAxisMaxLabelSize.x ) / 2.0f);
		        	currentGUIFrame.width -= (Mathf.Max( yAxisMaxLabelSize.x, xAxisMaxLabelSize.x ) / 2.0f);
		        }
		        else
		        {
		        	currentGUIFrame.x += ( yAxisMaxLabelSize.x/2.0f );
		        	currentGUIFrame.width -= ( yAxisMaxLabelSize.x/2.0f );
		        }
            }
		    else if( xAxisParameters.FirstLabelVisible )
		    {
		        currentGUIFrame.x += (xAxisMaxLabelSize.x/2.0f);
                currentGUIFrame.width -= (xAxisMaxLabelSize.x/2.0f);
		    }

            if( yAxisParameters.AxisPlacement == GraphSiteUtils.AxisPlacement.VerticalRight &&
		        (yAxisParameters.FirstLabelVisible || yAxisParameters.IntermediaryLabelsVisible ||
		         yAxisParameters.LastLabelVisible))
		    {
		        if( xAxisParameters.LastLabelVisible )
		        {
		        	currentGUIFrame.width -= (Mathf.Max( yAxisMaxLabelSize.x, xAxisMaxLabelSize.x ) / 2.0f);
		        }
		        else
		        {
		        	currentGUIFrame.width -= ( yAxisMaxLabelSize.x/2.0f );
		        }
		    }
		    else if( xAxisParameters.LastLabelVisible )
		    {
		        currentGUIFrame.width -= ( xAxisMaxLabelSize.x/2.0f );
		    }
		   
		    if( yAxisParameters.LastLabelVisible )
		    {
			    // Keeps the button clear of the top Y label by placing it half a label width
			    // inside the graph's right edge, minus its own width and padding.
			    toggleAutorangeButtonLocation.x = currentGUIFrame.x + currentGUIFrame.width - (yAxisMaxLabelSize.x / 2.0f) - (toggleAutorangeButtonSize.x+assumedPadding);
		    }

		}
		else
		{
			currentGUIFrame.y += toggleAutorangeButtonSize.y + assumedPadding;
			currentGUIFrame.height -= toggleAutorangeButtonSize.y + assumedPadding;
		}

		// The button sits directly above the graph's top edge in GUI space, separated by the
		// padding.
		toggleAutorangeButtonLocation.y = currentGUIFrame.y - (toggleAutorangeButtonSize.y+assumedPadding);

		guiGraphRect = currentGUIFrame;
		graphRect = Calc.GUIToRect( guiGraphRect );

		// Bounds become relative to the graph's own origin, starting at its bottom edge in GUI
		// space with a negative height. Example: a 200 pixel tall graph gives (0, 200, width,
		// -200).
		currentGUIFrame.x = 0;
		currentGUIFrame.y = currentGUIFrame.height;
		currentGUIFrame.height = -currentGUIFrame.height;

		yAxisParameters.GraphBounds = currentGUIFrame;
		GraphSiteUtils.CalculateAndLayoutAxisLabels( ref yAxisParameters, axisLabelsY );
		GraphSiteUtils.CalculateAndlayoutIntermediaryGridStripes( yAxisParameters, axisLabelsY, yAxisIntermediaryGridStripes );
		GraphSiteUtils.CalculateAndlayoutIntermediaryGridLines( yAxisParameters, axisLabelsY, yAxisIntermediaryGridLines );

		xAxisParameters.GraphBounds = currentGUIFrame;
		GraphSiteUtils.CalculateAndLayoutAxisLabels( ref xAxisParameters, axisLabelsX );
		GraphSiteUtils.CalculateAndlayoutIntermediaryGridLines( xAxisParameters, axisLabelsX, xAxisIntermediaryGridLines );

		// Stores the parameters as updated by the second pass, so the cached parameters match the
		// labels until the next layout.
		YAxisParameters = yAxisParameters;
		XAxisParameters = xAxisParameters;

		for (int xAxisLabelIndex = 0; xAxisLabelIndex < axisLabelsX.Count; ++xAxisLabelIndex)
		{
		    AxisLabel currX = axisLabelsX[xAxisLabelIndex];
			if( !currX.Visible ) continue;
			for (int yAxisLabelIndex = 0; yAxisLabelIndex < axisLabelsY.Count; ++yAxisLabelIndex)
			{
			    AxisLabel currY = axisLabelsY[yAxisLabelIndex];			    
			    if( !currY.Visible ) continue;

			    // An X label is hidden by the first visible Y label it overlaps and written back
			    // into the list, because AxisLabel is a struct.
			    if (GraphSiteUtils.AxisLabelsIntersect(xAxisParameters, currX, yAxisParameters, currY))	
                {
					currX.Visible = false;
					axisLabelsX[xAxisLabelIndex] = currX;
					break;
				}
		 	}
		}

        if( hasToggleAutoRangeButton )
        {
            toggleAutorangeButton.Position = toggleAutorangeButtonLocation;
        }        
	}

	/// <summary>
	/// Rebuilds the Y parameters from the current fields before measuring, so the size reflects the
	/// current style, padding and precision. Graph bounds are not set for this call.
	/// </summary>
	protected void CalculateYAxisLabelSize( string labelText, ref Rect labelRect )
	{
		yAxisParametersInternal = null;
		var yAxisParameters = YAxisParameters;
		GraphSiteUtils.CalculateAxisLabelSize( yAxisParameters, labelText, ref labelRect );
	}

	/// <summary>
	/// Exposes the component's GameObject through the graph interface.
	/// </summary>
	public GameObject GameObject {
		get{ return gameObject; }
	}
}
