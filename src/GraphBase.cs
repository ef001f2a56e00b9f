/*
 * Implements a camera component that draws a 2D graph frame: a gradient background with stripes, a
 * border, solid and dashed grid lines, X and Y axis labels, a caption label, an optional fade
 * cover and an optional autorange toggle button. Layout is lazy. Setters OR bits into layoutFlags,
 * and ProcessLayoutFlags recomputes the X labels, the Y labels and the graph rectangles when
 * GraphRect, ToggleAutoRangeButtonFrame or OnGraphGUI next runs. Grid geometry is emitted in
 * OnGraphPostRender with GL immediate mode, using graphRect, whose top edge is y + height. Labels
 * are drawn in OnPostGUI with IMGUI, using guiGraphRect. Subclasses extend it through the virtual
 * On* hooks and the label text and visibility overrides.
 */
using TeldeTix.Localization;
using TeldeTix.Mobile;
using System.Collections.Generic;
using System.Text;
using UnityEngine;


/// <summary>
/// OnPostRender, which draws the grid, is only invoked by Unity on scripts attached to a camera, so
/// the component requires one.
/// </summary>
[RequireComponent(typeof(Camera))]
public class GraphBase : MonoBehaviour, IGraphSite
{
    #region Private data structures

    /// <summary>
    /// Each bit marks one part of the layout as stale. ProcessLayoutFlags clears a bit once that
    /// part is recomputed, and the field starts as All so the first access lays out everything.
    /// </summary>
    [System.FlagsAttribute]
    private enum LayoutFlags
    {
        None = 0,
        XAxisLabels = 1 << 0,
        Label = 1 << 1,
        All = XAxisLabels | Label
    }

    /// <summary>
    /// This is a value type. Code reads an element out of a list, changes that copy, and must write
    /// it back (for example axisLabelsX[index] = axisLabel); otherwise the change is lost.
    /// </summary>
    private struct AxisLabel : GraphSiteUtils.IAxisLabel
    {
        /// <summary>
        /// A label built here starts visible but not valid. Only valid X labels get grid lines in
        /// OnGraphPostRender, so GetXAxisLabel sets Valid explicitly.
        /// </summary>
        public AxisLabel(string labelText, string localizedLabelText)
        {
            text = labelText;
            rect = new Rect(0f, 0f, 0f, 0f);
            value = 0f;
            gridLine = 0f;
            visible = true;
            alignedValue = 0f;
            dashedGridLineStep = 0f;
            valid = false;
            dashedGridLineCount = 0;
            alignedGridLine = 0f;
            localizedText = localizedLabelText;
        }

        public AxisLabel(string labelText)
            : this(labelText, null)
        {
        }

        /// <summary>
        /// This is the same initialisation as the first constructor, except that the caller's
        /// rectangle is kept instead of an empty one.
        /// </summary>
        public AxisLabel(string labelText, string localizedLabelText, Rect labelRect)
        {
            text = labelText;
            rect = labelRect;
            value = 0f;
            gridLine = 0f;
            visible = true;
            alignedValue = 0f;
            dashedGridLineStep = 0f;
            valid = false;
            dashedGridLineCount = 0;
            alignedGridLine = 0f;
            localizedText = localizedLabelText;
        }

        public AxisLabel(string labelText, Rect labelRect)
            : this(labelText, null, labelRect)
        {
        }

        public bool Visible
        {
            get { return visible; }
            set { visible = value; }
        }

        public float AlignedGridLine
        {
            get { return alignedGridLine; }
            set { alignedGridLine = value; }
        }

        public int DashedGridLineCount
        {
            get { return dashedGridLineCount; }
            set { dashedGridLineCount = value; }
        }

        /// <summary>
        /// Marking a label invalid also hides it. Marking it valid again does not make it visible,
        /// so callers must set Visible themselves.
        /// </summary>
        public bool Valid
        {
            get { return valid; }
            set
            {
                valid = value;
                if (!valid)
                {
                    visible = false;
                }
            }
        }

        public string Text
        {
            get { return text; }
            set { text = value; }
        }

        /// <summary>
        /// Falls back to Text when no localized string was assigned, so X labels always have
        /// something to draw.
        /// </summary>
        public string LocalizedText
        {
            get { return (localizedText == null ? text : localizedText); }
            set { localizedText = value; }
        }

        public float Value
        {
            get { return value; }
            set { this.value = value; }
        }

        public float AlignedValue
        {
            get { return alignedValue; }
            set { alignedValue = value; }
        }

        public float GridLine
        {
            get { return gridLine; }
            set { gridLine = value; }
        }

        public float DashedGridLineStep
        {
            get { return dashedGridLineStep; }
            set { dashedGridLineStep = value; }
        }

        public Rect Rect
        {
            get { return rect; }
            set { rect = value; }
        }

        /// <summary>
        /// Origin and Location both read and write the top-left corner of rect and leave its size
        /// unchanged.
        /// </summary>
        public Vector2 Origin
        {
            get { return new Vector2(rect.x, rect.y); }
            set { rect.x = value.x; rect.y = value.y; }
        }

        public Vector2 Size
        {
            get { return new Vector2(rect.width, rect.height); }
            set { rect.width = value.x; rect.height = value.y; }
        }

        /// <summary>
        /// Setting the center moves the rectangle and keeps its size. For example, a rect 20 wide
        /// with its center set to x = 50 gets rect.x = 40.
        /// </summary>
        public Vector2 Center
        {
            get { return new Vector2(rect.x + rect.width / 2.0f, rect.y + rect.height / 2.0f); }
            set { rect.x = value.x - rect.width / 2.0f; rect.y = value.y - rect.height / 2.0f; }
        }

        public Vector2 Location
        {
            get { return new Vector2(rect.x, rect.y); }
            set { rect.x = value.x; rect.y = value.y; }
        }

        private string text;
        private Rect rect;
        private float value;
        private float gridLine;
        private bool visible;
        private float dashedGridLineStep;
        private float alignedValue;
        private bool valid;
        private int dashedGridLineCount;
        private float alignedGridLine;
        private string localizedText;
    }

    #endregion // Private data structures

    #region Private data

    /// <summary>
    /// frame is the whole area passed to Layout. graphRect is the inner plot area after insets for
    /// labels and the button, in GL pixel coordinates. guiGraphRect is the same area in GUI
    /// coordinates, and the two are kept in step through RectToGUI and GUIToRect.
    /// </summary>
    protected Rect frame = new Rect(0,0,0,0);
    protected Rect graphRect = new Rect(0, 0, 0, 0);

    protected Rect guiGraphRect = new Rect(0, 0, 0, 0);

    /// <summary>
    /// The default axis range is x from 0 to 120 and y from 0 to 1. The constructor copies these
    /// values as the initial limits.
    /// </summary>
    private Vector2 axisMin = new Vector2(0, 0);

    private Vector2 axisMax = new Vector2(120, 1);

    /// <summary>
    /// When this is true, X label values are truncated to int and turned into text by
    /// Calc.GetTimeLabel instead of a numeric format.
    /// </summary>
    protected bool timeX = true;

    /// <summary>
    /// This is the caption drawn at the top-left of the graph. LabelText exposes RawValue, while
    /// drawing and measuring use LocalizedValue.
    /// </summary>
    protected String labelText = (String)string.Empty;
    private Rect labelRect = new Rect(0, 0, 0, 0);
    protected GUIStyle labelStyle = new GUIStyle();

    protected bool showXGrid = true;
    protected bool showYGrid = true;
    protected bool showAxisLabelsX = true;
    protected bool showAxisLabelsY = true;
    protected Color gridLineColor = new Color(0.698f, 0.698f, 0.698f, 0.8f); // light grey
    protected Color gridDashedLineColor = new Color(0.698f, 0.698f, 0.698f, 0.5f);
    protected GUIStyle xAxisLabelStyle = new GUIStyle();
    protected GUIStyle yAxisLabelStyle;
    /// <summary>
    /// Dashed grid lines are 5 pixels on and 3 pixels off, so each dash period is 8 pixels.
    /// </summary>
    private static readonly float dashedGridLineSegmentSize = 5;
    private static readonly float dashedGridLineSegmentSpacing = 3;
    private static readonly Color backgroundBottomColor = new Color(0.539f, 0.539f, 0.539f, 1.0f);
    private static readonly Color backgroundTopColor = new Color(0.347f, 0.350f, 0.347f, 1.0f);
    protected bool drawBorder = true;
    protected Vector2 gridLabelRatio = new Vector2(1.0f, 1.0f);
    protected Texture opacityCover;
    protected float updateTimer;

    /// <summary>
    /// This is the axis distance between consecutive X labels, in x-axis units.
    /// </summary>
    private float xAxisLabelInterval = 30;

    /// <summary>
    /// The x component is the decimal precision for X labels and the y component is the precision
    /// for Y labels. Both are floored to int where they are used.
    /// </summary>
    protected Vector2 axisLabelPrecision = new Vector2(2, 2);

    /// <summary>
    /// axisLabelsY is filled by GraphSiteUtils. The stripe rectangles and the dashed-line offsets
    /// are measured down from the top edge, because drawing subtracts them from graphRect.y +
    /// graphRect.height.
    /// </summary>
    private List<AxisLabel> axisLabelsY = new List<AxisLabel>();
    private List<Rect> yAxisIntermediaryGridStripes = new List<Rect>();
    private List<float> yAxisIntermediaryGridLines = new List<float>();

    private List<AxisLabel> axisLabelsX = new List<AxisLabel>();

    /// <summary>
    /// opacity eases toward targetOpacity in OnGraphUpdate. Any value below 1 makes OnPostGUI draw
    /// opacityCover with alpha 1 - opacity.
    /// </summary>
    protected float opacity = 1.0f;
    protected float targetOpacity = 1.0f;

    protected float updateInterval = 0.033f;

    protected bool showBackground = true;

    /// <summary>
    /// Every graph instance shares this material. The first Awake creates it and later instances
    /// reuse it.
    /// </summary>
    protected static Material gridMaterial = null;

    /// <summary>
    /// recording is set by Run and cleared by ResetAll. paused can only change while recording.
    /// </summary>
    protected bool paused = false;
    protected bool recording = false;

    private LayoutFlags layoutFlags = LayoutFlags.All;

    protected int guiDepth = 2;

    /// <summary>
    /// These hold the largest label sizes found during layout. CalculateAndLayoutYAxisLabels uses
    /// them to inset the graph rectangle so that labels centered on its edges stay inside frame.
    /// </summary>
    protected Vector2 xAxisMaxLabelSize = new Vector2(0f, 0f);
    protected Vector2 yAxisMaxLabelSize = new Vector2(0f, 0f);

    /// <summary>
    /// These are the limits that ResetAll restores. They are captured by the first AxisMin or
    /// AxisMax assignment after the hasInitial flags are cleared.
    /// </summary>
    protected Vector2 initialAxisMin;
    protected Vector2 initialAxisMax;

    protected bool hasInitialAxisMin = false;
    protected bool hasInitialAxisMax = false;

    protected bool showYAxisLabelsOnTheRight = true;

    protected float labelIndent = 3f;

    /// <summary>
    /// When a percent flag is set, the padding component is a fraction of the label size per side
    /// instead of pixels. For example, a text width of 60 with 0.1 gives 60 / (1 - 0.2) = 75.
    /// </summary>
    protected bool xAxisLabelHPaddingIsPercent = false;
    protected bool xAxisLabelVPaddingIsPercent = false;
    protected Vector2 xAxisLabelPadding = new Vector2(3f, 3f);
    protected bool yAxisLabelHPaddingIsPercent = false;
    protected bool yAxisLabelVPaddingIsPercent = false;
    protected Vector2 yAxisLabelPadding = new Vector2(3f, 3f);

    /// <summary>
    /// When shrinking is not allowed, an X label is never narrower than its background texture.
    /// </summary>
    protected bool allowXAxisLabelBackgroundShrinking = false;
    protected bool allowYAxisLabelBackgroundShrinking = false;

    /// <summary>
    /// When preserveXAxisRange is set, the AxisMin and AxisMax setters keep the current x limit and
    /// change only y. When preserveXAxisLabelInterval is set, the XAxisLabelInterval setter ignores
    /// new values.
    /// </summary>
    protected bool preserveXAxisRange = false;
    protected bool preserveXAxisLabelInterval = false;

    /// <summary>
    /// When this is true, LayoutXAxisLabel gives every X label the largest size measured in
    /// CalculateXAxisLabels.
    /// </summary>
    protected bool keepXAxisLabelsSameSize = true;
    protected bool keepYAxisLabelsSameSize = true;

    /// <summary>
    /// By default the leftmost X label is shown and the rightmost one is hidden. These flags also
    /// decide which side of the graph is inset for X label width and whether the first Y label may
    /// appear.
    /// </summary>
    protected bool showRightmostXAxisLabel = false;
    /// <summary>
    /// LayoutXAxisLabels sets this flag when two neighbouring visible X labels intersect.
    /// </summary>
    protected bool xAxisLabelsOverlap = false;

    /// <summary>
    /// This is the X label count from the last CalculateXAxisLabels run. GetXAxisLabelValue uses it
    /// to recognise the last index.
    /// </summary>
    protected int numAxisLabelsXInt = 0;

    protected string xAxisUnits = string.Empty;
    protected string yAxisUnits = string.Empty;

    /// <summary>
    /// The autorange button sits in a strip at the top of the frame, and its height is this
    /// fraction of the frame height.
    /// </summary>
    private bool hasToggleAutoRangeButton = false;
    private ToggleButton toggleAutorangeButton = new ToggleButton(false);
    private float toggleAutorangeButtonPercentHeight = 0.11f;

    protected bool showLeftmostXAxisLabel = true;

    protected float yAxisIntermediaryLabelIncrement = 0f;

    protected bool guiEnabled = true;

    /// <summary>
    /// When guiEnabled is false, background and grid colors are multiplied by this tint. With the
    /// default alpha of 0.6, an opaque color becomes 60 percent opaque.
    /// </summary>
    protected Color disabledGUITintColor = new Color(1f, 1f, 1f, 0.6f);

    protected bool visible = true;

    #endregion // Private data

    #region Construction/GameObject Behavior Methods

    /// <summary>
    /// Copies the default limits so that ResetAll has values to restore even before any axis setter
    /// has run.
    /// </summary>
    public GraphBase()
    {
        initialAxisMin = axisMin;
        initialAxisMax = axisMax;
    }

    #endregion // Construction/GameObject Behavior Methods

    #region Public Properties

    /// <summary>
    /// A change here forces a full relayout, because the button reserves space at the top of the
    /// frame.
    /// </summary>
    public bool HasToggleAutoRangeButton
    {
        get { return hasToggleAutoRangeButton; }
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
        set
        {
            disabledGUITintColor = value;
        }
    }

    public bool Visible
    {
        get { return visible; }
        set { visible = value; }
    }

    public virtual bool GUIEnabled
    {
        get { return guiEnabled; }
        set
        {
            guiEnabled = value;
        }
    }

    /// <summary>
    /// Any pending layout is applied first, so callers always get the rectangle for the current
    /// settings.
    /// </summary>
    public Rect GraphRect
    {
        get
        {
            if (layoutFlags != LayoutFlags.None)
            {
                ProcessLayoutFlags();
            }
            return graphRect;
        }
    }

    public string XAxisUnits
    {
        get { return xAxisUnits; }
        set { xAxisUnits = value; }
    }

    public string YAxisUnits
    {
        get { return yAxisUnits; }
        set { yAxisUnits = value; }
    }

    /// <summary>
    /// Only the left and top padding come from the indent, truncated to int. LayoutLabel adds the
    /// indent twice to the text size, so the right and bottom get the same margin.
    /// </summary>
    public float LabelIndent
    {
        get { return labelIndent; }
        set
        {
            labelIndent = value;
            labelStyle.padding.left = (int)labelIndent;
            labelStyle.padding.top = (int)labelIndent;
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
    /// With preserveXAxisRange set, only y changes. The first assignment after the hasInitial flag
    /// is cleared also becomes the value ResetAll restores. The XAxisLabels flag set by
    /// LayoutEntireGraph relayouts both axes.
    /// </summary>
    public virtual Vector2 AxisMin
    {
        get { return axisMin; }
        set
        {
            Vector2 newLimit = value;
            if (preserveXAxisRange)
            {
                newLimit.x = axisMin.x;
            }
            axisMin = newLimit;
            if (!hasInitialAxisMin)
            {
                initialAxisMin = axisMin;
                hasInitialAxisMin = true;
            }
            LayoutEntireGraph();
        }
    }

    /// <summary>
    /// This mirrors the AxisMin setter for the upper limit.
    /// </summary>
    public virtual Vector2 AxisMax
    {
        get { return axisMax; }
        set
        {
            Vector2 newLimit = value;
            if (preserveXAxisRange)
            {
                newLimit.x = axisMax.x;
            }
            axisMax = newLimit;
            if (!hasInitialAxisMax)
            {
                initialAxisMax = axisMax;
                hasInitialAxisMax = true;
            }
            LayoutEntireGraph();
        }
    }

    public bool TimeX
    {
        get { return timeX; }
        set { timeX = value; }
    }

    public string LabelText
    {
        get { return labelText.RawValue; }
        set
        {
            labelText = (String)value;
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

    public bool ShowAxisLabelsX
    {
        get { return showAxisLabelsX; }
        set { showAxisLabelsX = value; }
    }

    /// <summary>
    /// Relayout happens only on an actual change, because showing or hiding Y labels changes the
    /// graph insets.
    /// </summary>
    public bool ShowAxisLabelsY
    {
        get { return showAxisLabelsY; }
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

    public Vector2 GridLabelRatio
    {
        get { return gridLabelRatio; }
        set { gridLabelRatio = value; }
    }

    /// <summary>
    /// The getter returns NaN while the horizontal padding is in pixels. Assigning a value switches
    /// the horizontal padding to percent mode.
    /// </summary>
    public virtual float XAxisLabelPercentPadding
    {
        get
        {
            if (xAxisLabelHPaddingIsPercent)
            {
                return xAxisLabelPadding.x;
            }
            return float.NaN;
        }
        set
        {
            xAxisLabelHPaddingIsPercent = true;
            xAxisLabelPadding.x = value;
            layoutFlags |= LayoutFlags.XAxisLabels;
        }
    }

    /// <summary>
    /// The layout flag is set even when preserveXAxisLabelInterval blocks the new value.
    /// </summary>
    public virtual float XAxisLabelInterval
    {
        get { return xAxisLabelInterval; }
        set
        {
            if (!preserveXAxisLabelInterval)
            {
                xAxisLabelInterval = value;
            }
            layoutFlags |= LayoutFlags.XAxisLabels;
        }
    }

    public virtual Vector2 AxisLabelPrecision
    {
        get { return axisLabelPrecision; }
        set { axisLabelPrecision = value; }
    }

    public float Opacity
    {
        get { return opacity; }
        set { opacity = value; }
    }

    public float TargetOpacity
    {
        get { return targetOpacity; }
        set { targetOpacity = value; }
    }

    public Texture OpacityCover
    {
        get { return opacityCover; }
        set { opacityCover = value; }
    }

    public float UpdateInterval
    {
        get { return updateInterval; }
        set { updateInterval = value; }
    }

    /// <summary>
    /// The transitional FromOffToOn state counts as on. Setting false writes FromOnToOff instead of
    /// a plain off state.
    /// </summary>
    protected bool IsToggleAutoRangeButtonOn
    {
        get
        {
            return (toggleAutorangeButton.ToggleState == ToggleButton.ToggleStateType.On ||
                    toggleAutorangeButton.ToggleState == ToggleButton.ToggleStateType.FromOffToOn);
        }
        set
        {
            toggleAutorangeButton.ToggleState =
                value ? ToggleButton.ToggleStateType.On : ToggleButton.ToggleStateType.FromOnToOff;
        }
    }

    /// <summary>
    /// Returns an empty rect when there is no button. Otherwise it applies pending layout, then
    /// combines the button's Frame position with its Bounds size and converts the result out of GUI
    /// coordinates.
    /// </summary>
    public Rect ToggleAutoRangeButtonFrame
    {
        get
        {
            Rect autoRangeRect = new Rect(0f, 0f, 0f, 0f);
            if (hasToggleAutoRangeButton)
            {
                if (layoutFlags != LayoutFlags.None)
                {
                    ProcessLayoutFlags();
                }
                autoRangeRect = toggleAutorangeButton.Frame;
                Rect bounds = toggleAutorangeButton.Bounds;
                autoRangeRect.width = bounds.width;
                autoRangeRect.height = bounds.height;
                autoRangeRect = autoRangeRect.GUIToRect();
            }
            return autoRangeRect;
        }
    }

    public int GUIDepth
    {
        get { return guiDepth; }
        set { guiDepth = value; }
    }

    public Texture2D LabelBackground
    {
        get { return labelStyle.normal.background; }
        set { labelStyle.normal.background = value; }
    }

    public Color LabelColor
    {
        get { return labelStyle.normal.textColor; }
        set { labelStyle.normal.textColor = value; }
    }

    public Font LabelFont
    {
        get { return labelStyle.font; }
        set
        {
            labelStyle.font = value;
            layoutFlags |= LayoutFlags.Label;
        }
    }

    /// <summary>
    /// Both axis styles get the font. No layout flag is set here.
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

    public Rect Frame
    {
        get { return frame; }
    }

    /// <summary>
    /// Moves the whole graph without a relayout. graphRect keeps its offset from frame: with
    /// frame.x 10, graphRect.x 25 and a new x of 50, graphRect.x becomes 65. The button's x moves
    /// by the same delta, and its y delta is applied with the opposite sign.
    /// </summary>
    public virtual Vector2 FrameOrigin
    {
        get { return new Vector2(frame.x, frame.y); }
        set
        {
            // Update graph rect
            graphRect.x = value.x + (graphRect.x - frame.x);
            graphRect.y = value.y + (graphRect.y - frame.y);
            guiGraphRect = graphRect.RectToGUI();

            // Update button pos
            if (hasToggleAutoRangeButton)
            {
                Vector2 autoRangePos = toggleAutorangeButton.Position;
                autoRangePos.x += (value.x - frame.x);
                autoRangePos.y -= (value.y - frame.y);
                toggleAutorangeButton.Position = autoRangePos;
            }

            // Update frame
            frame.x = value.x;
            frame.y = value.y;
        }
    }

    public GameObject GameObject
    {
        get { return base.gameObject; }
    }

    #endregion // Public Properties

    #region MonoBehaviour implementation

    private void Awake()
    {
        // X labels use the "gui/mark" texture as background. CalculateXAxisLabelSize relies on
        // this texture's size and aspect ratio.
        xAxisLabelStyle.normal.background = (Texture2D)ResourceLoader.Instance.Get("gui/mark");
        xAxisLabelStyle.font = Calc.DefaultFontProvider.GetFont(TeldeTix.Screen.AdjustFontSize(10));
        xAxisLabelStyle.normal.textColor = Color.white;
        xAxisLabelStyle.alignment = TextAnchor.MiddleCenter;

        // The Y style is a copy of the finished X style, so both start with the same background,
        // font, color and alignment.
        yAxisLabelStyle = new GUIStyle(xAxisLabelStyle);

        // Static, common grid material
        if (gridMaterial == null)
        {
            // The shader uses vertex colors, alpha blending, no depth writes and no culling, so GL
            // lines and quads blend over whatever the camera has already rendered.
            gridMaterial = new Material("Shader \"Lines/Colored Blended\" {" +
                                        "SubShader { Pass { " +
                                        "	BindChannels { Bind \"Color\",color } " +
                                        "	Blend SrcAlpha OneMinusSrcAlpha " +
                                        "	ZWrite Off Cull Off Fog { Mode Off }" +
                                        "} } }");
            // HideAndDontSave keeps the shared material out of saved scenes and stops scene
            // unloads from destroying it.
            gridMaterial.hideFlags = HideFlags.HideAndDontSave;
            gridMaterial.shader.hideFlags = HideFlags.HideAndDontSave;
        }

        OnAwake();
    }

    /// <summary>
    /// ResetAll goes through the AxisMin and AxisMax setters, which set both hasInitial flags.
    /// Clearing the flags afterwards makes the next external axis assignment the new reset target.
    /// </summary>
    protected virtual void OnAwake()
    {
        // Init common values
        ResetAll();

        hasInitialAxisMin = false;
        hasInitialAxisMax = false;

        labelStyle.font = Calc.DefaultFontProvider.GetFont(TeldeTix.Screen.AdjustFontSize(13));
        labelStyle.normal.textColor = new Color(0.247f, 0.247f, 0.247f, 1.0f);
        labelStyle.clipping = TextClipping.Clip;
        // Load graph label background
        labelStyle.normal.background = Resources.Load<Texture2D>("Mobile/Textures/graph_label");
        // Assigning the property to itself pushes the indent into labelStyle's padding and marks
        // the caption for relayout.
        LabelIndent = labelIndent;

        toggleAutorangeButton.Title = "Autorange";
        toggleAutorangeButton.ButtonKind = ToggleButton.Kind.Bulb;
        toggleAutorangeButton.FontSize = TeldeTix.Screen.AdjustFontSize(13);
    }

    private void Update()
    {
        OnGraphUpdate();
    }

    /// <summary>
    /// Calc.TargetOpacity is called each frame only while opacity still differs from the target.
    /// </summary>
    protected virtual void OnGraphUpdate()
    {
        if (opacity != targetOpacity)
        {
            opacity = Calc.TargetOpacity(opacity, targetOpacity);
        }
    }

    private void OnPostRender()
    {
        OnGraphPostRender();
    }

    /// <summary>
    /// Background quads are drawn first so the grid lines in the single LINES batch that follows
    /// sit on top. All coordinates come from graphRect in the pixel matrix.
    /// </summary>
    protected virtual void OnGraphPostRender()
    {
        if (visible)
        {
            gridMaterial.SetPass(0);
            GL.PushMatrix();

            // Set pixel matrix.
            TeldeTix.Screen.GL.LoadPixelMatrix();

            // Fill background
            if (showBackground)
            {
                GL.Begin(GL.QUADS);
                // The two top vertices get the top color and the two bottom ones the bottom color,
                // which gives a vertical gradient.
                GL.Color(guiEnabled ? backgroundTopColor : (disabledGUITintColor * backgroundTopColor));
                GL.Vertex3(graphRect.x, graphRect.y + graphRect.height, 0.0f);
                GL.Vertex3(graphRect.x + graphRect.width, graphRect.y + graphRect.height, 0.0f);
                GL.Color(guiEnabled ? backgroundBottomColor : (disabledGUITintColor * backgroundBottomColor));
                GL.Vertex3(graphRect.x + graphRect.width, graphRect.y, 0.0f);
                GL.Vertex3(graphRect.x, graphRect.y, 0.0f);

                if (yAxisIntermediaryGridStripes.Count > 0)
                {
                    GL.Color(new Color(0f, 0f, 0f, 0.2f));
                    for (int i = 0; i < yAxisIntermediaryGridStripes.Count; i++)
                    {
                        Rect stripe = yAxisIntermediaryGridStripes[i];
                        // Converts a stripe measured from the top edge to GL coordinates. With
                        // graphRect.y 100 and height 200, a stripe at y 20 with height 30 maps to
                        // y 250, spanning 250 to 280.
                        stripe.y = graphRect.y + graphRect.height - stripe.y - stripe.height;
                        GL.Vertex3(graphRect.x, stripe.y, 0.0f);
                        GL.Vertex3(graphRect.x + graphRect.width, stripe.y, 0.0f);
                        GL.Vertex3(graphRect.x + graphRect.width, stripe.y + stripe.height, 0.0f);
                        GL.Vertex3(graphRect.x, stripe.y + stripe.height, 0.0f);
                    }
                }

                GL.End();
            }

            // Draw "inner" (tint) grid lines
            GL.Begin(GL.LINES);
            // The dashed-line helpers below are called with useOwnContext false, so they add
            // vertices to this same LINES batch and change the current GL color.
            GL.Color(guiEnabled ? gridLineColor : (disabledGUITintColor * gridLineColor));

            Vector2 lowerRight = new Vector2(graphRect.x + graphRect.width, graphRect.y + graphRect.height);

            // Draw border
            if (drawBorder)
            {
                GL.Vertex3(graphRect.x, graphRect.y, 0.0f);
                GL.Vertex3(graphRect.x + graphRect.width, graphRect.y, 0.0f);

                GL.Vertex3(graphRect.x + graphRect.width, graphRect.y, 0.0f);
                GL.Vertex3(graphRect.x + graphRect.width, graphRect.y + graphRect.height, 0.0f);

                GL.Vertex3(graphRect.x + graphRect.width, graphRect.y + graphRect.height, 0.0f);
                GL.Vertex3(graphRect.x, graphRect.y + graphRect.height, 0.0f);

                GL.Vertex3(graphRect.x, graphRect.y + graphRect.height, 0.0f);
                GL.Vertex3(graphRect.x, graphRect.y, 0.0f);
            }

            // Draw grid lines
            float gridUpperLimit = graphRect.y + graphRect.height;

            // Draw grid lines parallel to the Y axis
            if (showXGrid)
            {
                for (int i = 0; i < axisLabelsX.Count; i++)
                {
                    AxisLabel label = axisLabelsX[i];
                    if (label.Valid)
                    {
                        // The solid line for a valid X label runs the full height of the plot at
                        // its GridLine offset from the left edge.
                        GL.Vertex3(graphRect.x + label.GridLine, gridUpperLimit, 0.0f);
                        GL.Vertex3(graphRect.x + label.GridLine, graphRect.y, 0.0f);

                        // Dashed sub-lines start one step to the right of the label's aligned
                        // position. LayoutXAxisLabel sets their count to between zero and two,
                        // depending on how many fit inside the plot.
                        float nextSubGridLine = graphRect.x + label.AlignedGridLine + label.DashedGridLineStep;
                        for (int j = 0; j < label.DashedGridLineCount; j++)
                        {
                            DrawVerticalDashedLine(nextSubGridLine, graphRect.y, lowerRight.y, dashedGridLineSegmentSize, dashedGridLineSegmentSpacing, gridDashedLineColor, false);
                            nextSubGridLine += label.DashedGridLineStep;
                        }
                    }
                }
            }

            // Draw grid lines parallel to the X axis
            if (showYGrid)
            {
                // intermediary ones
                for (int i = 0; i < yAxisIntermediaryGridLines.Count; i++)
                {
                    float gridLine = graphRect.y + graphRect.height - yAxisIntermediaryGridLines[i];
                    DrawHorizontalDashedLine(gridLine, graphRect.x, lowerRight.x, dashedGridLineSegmentSize, dashedGridLineSegmentSpacing, gridDashedLineColor, false);
                }

                // y axis reference ones
                for (int i = 0; i < axisLabelsY.Count; i++)
                {
                    float gridLine = graphRect.y + graphRect.height - axisLabelsY[i].GridLine;
                    GL.Vertex3(graphRect.x, gridLine, 0.0f);
                    GL.Vertex3(lowerRight.x, gridLine, 0.0f);
                }
            }
            GL.End();
            GL.PopMatrix();
        }
    }

    /// <summary>
    /// Pending layout is applied during the GUI pass, before labels are drawn, so label rects match
    /// the current settings.
    /// </summary>
    protected virtual void OnGraphGUI()
    {
        // Redo layout if required
        if (layoutFlags != LayoutFlags.None)
        {
            ProcessLayoutFlags();
        }

        GUI.depth = guiDepth;
    }

    private void OnGUI()
    {
        // Switches GUI drawing to the pixel matrix before subclasses draw anything in OnGraphGUI.
        TeldeTix.Screen.GUI.LoadPixelMatrix();
        OnGraphGUI();
    }

    #endregion // MonoBehaviour implementation

    #region Post-GUI Drawing

    /// <summary>
    /// Draws in this order: axis labels, the fade cover, the caption, then the button, so the
    /// caption stays above the cover. GUI.enabled is restored only if this method turned it off.
    /// </summary>
    protected virtual void OnPostGUI()
    {
        if (visible)
        {
            bool wasEnabled = GUI.enabled;
            if (wasEnabled && !guiEnabled)
            {
                GUI.enabled = false;
            }

            // Draw axis labels
            // X Axis
            if (showAxisLabelsX)
            {
                for (int i = 0; i < axisLabelsX.Count; i++)
                {
                    AxisLabel axisLabel = axisLabelsX[i];
                    if (axisLabel.Visible)
                    {
                        Rect labelRect = axisLabel.Rect;
                        // Label rects are stored relative to the plot, so the GUI plot origin is
                        // added before drawing.
                        labelRect.x += guiGraphRect.x;
                        labelRect.y += guiGraphRect.y;
                        // X labels draw their localized text. Y labels below draw Text directly.
                        GUI.Label(labelRect, axisLabelsX[i].LocalizedText, xAxisLabelStyle);
                    }
                }
            }
            // Y axis
            if (showAxisLabelsY)
            {
                for (int i = 0; i < axisLabelsY.Count; i++)
                {
                    AxisLabel axisLabel = axisLabelsY[i];
                    if (axisLabel.Visible)
                    {
                        Rect labelRect = axisLabel.Rect;
                        labelRect.x += guiGraphRect.x;
                        labelRect.y += guiGraphRect.y;
                        GUI.Label(labelRect, axisLabelsY[i].Text, yAxisLabelStyle);
                    }
                }
            }

            if (opacity != 1.0f)
            {
                UnityEngine.Color previousGUIColor = GUI.color;
                // The cover's alpha is the inverse of the graph's opacity. For example, opacity
                // 0.25 draws the cover at alpha 0.75.
                GUI.color = new UnityEngine.Color(1.0f, 1.0f, 1.0f, 1.0f - opacity);
                GUI.DrawTexture(guiGraphRect, opacityCover);
                GUI.color = previousGUIColor;
            }

            // Label should always be over everything else
            GUI.BeginGroup(graphRect.RectToGUI());
            GUI.Label(labelRect, labelText.LocalizedValue, labelStyle);
            GUI.EndGroup();

            // Autorange button
            if (hasToggleAutoRangeButton)
            {
                toggleAutorangeButton.OnGUI();
                ToggleButton.ToggleStateType state = toggleAutorangeButton.ToggleState;
                // The callback fires only while the button is in a transitional state.
                if (state == ToggleButton.ToggleStateType.FromOnToOff ||
                    state == ToggleButton.ToggleStateType.FromOffToOn)
                {
                    OnToggleAutoRangeButtonPressed();
                }
            }

            if (wasEnabled && !guiEnabled)
            {
                GUI.enabled = true;
            }
        }
    }

    #endregion // Post-GUI Drawing

    #region Layout

    /// <summary>
    /// The order matters. CalculateXAxisLabels produces xAxisMaxLabelSize, which
    /// CalculateAndLayoutYAxisLabels needs to inset the plot and set graphRect and guiGraphRect.
    /// LayoutXAxisLabels then needs those widths and the new Y labels to position the X labels and
    /// test them for overlap.
    /// </summary>
    private void ProcessLayoutFlags()
    {
        if (IsLayoutFlagSet(LayoutFlags.XAxisLabels))
        {
            CalculateXAxisLabels();
            CalculateAndLayoutYAxisLabels();
            LayoutXAxisLabels();
            ClearLayoutFlag(LayoutFlags.XAxisLabels);
        }
        if (IsLayoutFlagSet(LayoutFlags.Label))
        {
            LayoutLabel();
            ClearLayoutFlag(LayoutFlags.Label);
        }
    }

    #region utility methods for flags

    private bool IsLayoutFlagSet(LayoutFlags flag)
    {
        // All bits of the argument must be set. Passing All returns true only when both parts are
        // stale.
        return (layoutFlags & flag) == flag;
    }

    private void ClearLayoutFlag(LayoutFlags flag)
    {
        layoutFlags &= ~flag;
    }

    #endregion // utility methods for flags

    #region x axis

    /// <summary>
    /// Builds the X label list with text and size, but no position yet. The count has one slot per
    /// whole interval plus the minimum and the axisMax end. For example, range 100 with interval 30
    /// gives floor(3.33) + 2 = 5 labels: 0, 30, 60, 90 and 100.
    /// </summary>
    private void CalculateXAxisLabels()
    {
        float axisRange = axisMax.x - axisMin.x;
        float floatNumLabels = axisRange / xAxisLabelInterval;
        numAxisLabelsXInt = Mathf.FloorToInt(floatNumLabels) + 2;

        axisLabelsX.Clear();

        // A sample containing both tall and descending glyphs gives the full line height, so short
        // strings do not produce shorter labels.
        float minHeight = xAxisLabelStyle.CalcSize(new GUIContent("Aypqj")).y;

        // Re-set max values
        xAxisMaxLabelSize.x = 0.0f;
        xAxisMaxLabelSize.y = 0.0f;

        Rect labelRect = new Rect();
        for (int labelIndex = 0; labelIndex < numAxisLabelsXInt; labelIndex++)
        {
            AxisLabel axisLabel = GetXAxisLabel(labelIndex);
            axisLabel.Visible = true;
            Vector2 labelSize = CalculateXAxisLabelSize(axisLabel.Text, minHeight);
            labelRect.width = labelSize.x;
            labelRect.height = labelSize.y;

            if (xAxisMaxLabelSize.y < labelRect.height)
            {
                xAxisMaxLabelSize.y = labelRect.height;
            }
            if (xAxisMaxLabelSize.x < labelRect.width)
            {
                xAxisMaxLabelSize.x = labelRect.width;
            }

            axisLabel.Rect = labelRect;

            axisLabelsX.Add(axisLabel);
        }
    }

    /// <summary>
    /// Positions one X label centered on its value along the bottom edge, and works out its grid
    /// line and dashed sub-lines. For example, on axis 0 to 100 with a plot 400 wide, value 30
    /// gives fraction 0.3, a grid line at 120 pixels and, for a label 60 wide, x = 120 - 30 = 90.
    /// </summary>
    protected void LayoutXAxisLabel(int index)
    {
        AxisLabel axisLabel = axisLabelsX[index];
        Vector2 labelPos = axisLabel.Origin;
        Vector2 size = axisLabel.Size;

        float axisLabelPosition = (axisLabel.Value - axisMin.x) / (axisMax.x - axisMin.x);

        if (keepXAxisLabelsSameSize)
        {
            size.y = xAxisMaxLabelSize.y;
            size.x = xAxisMaxLabelSize.x;
            axisLabel.Size = size;
        }

        labelPos.x = axisLabelPosition * guiGraphRect.width - axisLabel.Rect.width / 2;
        // The label is centered vertically on the bottom edge of the plot, so half of it hangs
        // below. The Y layout reserves that half height.
        labelPos.y = guiGraphRect.height - (axisLabel.Rect.height / 2);

        axisLabel.Origin = labelPos;
        axisLabel.GridLine = axisLabelPosition * graphRect.width;

        // sub grid line measurement
        float dashedGridLineStep = xAxisLabelInterval / 3;
        // Sub-lines divide each interval into thirds. An interval of 30 on a range of 100 in a
        // 400-pixel plot gives a step of 10 / 100 * 400 = 40 pixels.
        dashedGridLineStep /= axisMax.x - axisMin.x;
        dashedGridLineStep *= graphRect.width;

        int extraLines = 0;

        // Continuing the example, the aligned position is 120 and the candidates 160 and 200 both
        // lie inside 0 to 400, so the count is 2. A label at 100 gives 400, and 440 and 480 fall
        // outside, so the count is 0.
        float alignedValue = (axisLabel.AlignedValue - axisMin.x) / (axisMax.x - axisMin.x) * graphRect.width;
        axisLabel.AlignedGridLine = alignedValue;

        alignedValue += dashedGridLineStep;
        if (alignedValue > 0 && alignedValue < graphRect.width)
        {
            extraLines++;
        }
        alignedValue += dashedGridLineStep;
        if (alignedValue > 0 && alignedValue < graphRect.width)
        {
            extraLines++;
        }

        axisLabel.DashedGridLineStep = dashedGridLineStep;
        axisLabel.DashedGridLineCount = extraLines;

        axisLabelsX[index] = axisLabel;
    }

    /// <summary>
    /// Sets the visibility of the first and last labels from the show flags, lays out every label,
    /// hides any X label that strictly intersects the first Y label, and records whether visible
    /// neighbours overlap.
    /// </summary>
    private void LayoutXAxisLabels()
    {
        xAxisLabelsOverlap = false;

        // Make sure there's at least one label
        if (axisLabelsX.Count < 1)
        {
            return;
        }

        // priorLabel stays hidden when there are no Y labels, so the intersection test below never
        // hides anything in that case.
        AxisLabel priorLabel = new AxisLabel();
        priorLabel.Visible = false;
        if (axisLabelsY.Count > 0)
        {
            priorLabel = axisLabelsY[0];
        }

        AxisLabel axisLabel = axisLabelsX[0];
        axisLabel.Visible = showAxisLabelsX && showLeftmostXAxisLabel;
        axisLabelsX[0] = axisLabel;
        axisLabel = axisLabelsX[axisLabelsX.Count - 1];
        axisLabel.Visible = showAxisLabelsX && showRightmostXAxisLabel;
        axisLabelsX[axisLabelsX.Count - 1] = axisLabel;

        for (int labelIndex = 0; labelIndex < axisLabelsX.Count; ++labelIndex)
        {
            LayoutXAxisLabel(labelIndex);
            axisLabel = axisLabelsX[labelIndex];

            // check if we need to hide the leftmost visible label
            if (axisLabel.Visible && priorLabel.Visible && axisLabel.Rect.RectsIntersectStrict(priorLabel.Rect))
            {
                axisLabel.Visible = false;
            }

            if (labelIndex > 0 && !xAxisLabelsOverlap && axisLabel.Visible)
            {
                AxisLabel prevAxisLabel = axisLabelsX[labelIndex - 1];
                if (prevAxisLabel.Visible)
                {
                    xAxisLabelsOverlap = axisLabel.Rect.RectsIntersectStrict(prevAxisLabel.Rect);
                }
            }

            axisLabelsX[labelIndex] = axisLabel;
        }

        // Need to always check this one against the last visible one
        if (axisLabelsX.Count > 2)
        {
            axisLabel = axisLabelsX[axisLabelsX.Count - 2];
            if (axisLabel.Visible)
            {
                AxisLabel lastAxisLabel = axisLabelsX[axisLabelsX.Count - 1];
                axisLabel.Visible = !axisLabel.Rect.RectsIntersectStrict(lastAxisLabel.Rect);

                if (!xAxisLabelsOverlap)
                {
                    xAxisLabelsOverlap = !axisLabel.Visible && lastAxisLabel.Visible;
                }

                axisLabelsX[axisLabelsX.Count - 2] = axisLabel;
            }
        }
    }

    #endregion // x axis

    #endregion // Layout

    #region utility methods for grids

    /// <summary>
    /// Swaps the ends so drawing always runs upward. With 8-pixel periods, a length of 100 gives
    /// floor(100 / 8) = 12 full dashes covering 96 pixels, and the remaining 4 pixels, being at
    /// least 1, are drawn as a short final dash. With useOwnContext false, the caller must already
    /// be inside GL.Begin(GL.LINES).
    /// </summary>
    protected static void DrawVerticalDashedLine(float x, float yLower, float yUpper, float segmentSize, float segmentSpacing, Color lineColor, bool useOwnContext)
    {
        if (yUpper < yLower)
        {
            float swap = yLower;
            yLower = yUpper;
            yUpper = swap;
        }
        if (useOwnContext)
        {
            GL.Begin(GL.LINES);
        }
        GL.Color(lineColor);
        for (int segment = Mathf.FloorToInt((yUpper - yLower) / (segmentSize + segmentSpacing)); segment > 0; --segment)
        {
            GL.Vertex3(x, yLower, 0f);
            yLower += segmentSize;
            GL.Vertex3(x, yLower, 0f);
            yLower += segmentSpacing;
        }
        if (yUpper - yLower >= 1.0f)
        {
            GL.Vertex3(x, yLower, 0f);
            yLower += yUpper - yLower;
            GL.Vertex3(x, yLower, 0f);
        }
        if (useOwnContext)
        {
            GL.End();
        }
    }

    /// <summary>
    /// This is the horizontal counterpart of DrawVerticalDashedLine, with the same dash arithmetic
    /// along x.
    /// </summary>
    protected static void DrawHorizontalDashedLine(float y, float xLeft, float xRight, float segmentSize, float segmentSpacing, Color lineColor, bool useOwnContext)
    {
        if (xRight < xLeft)
        {
            float swap = xLeft;
            xLeft = xRight;
            xRight = swap;
        }
        if (useOwnContext)
        {
            GL.Begin(GL.LINES);
        }
        GL.Color(lineColor);
        for (int segment = Mathf.FloorToInt((xRight - xLeft) / (segmentSize + segmentSpacing)); segment > 0; --segment)
        {
            GL.Vertex3(xLeft, y, 0f);
            xLeft += segmentSize;
            GL.Vertex3(xLeft, y, 0f);
            xLeft += segmentSpacing;
        }
        if (xRight - xLeft >= 1.0f)
        {
            GL.Vertex3(xLeft, y, 0f);
            xLeft += xRight - xLeft;
            GL.Vertex3(xLeft, y, 0f);
        }
        if (useOwnContext)
        {
            GL.End();
        }
    }

    #endregion // utility methods for grids

    #region runnable, pausable, resumeable

    /// <summary>
    /// Pausing succeeds only while recording and not already paused. The return value tells whether
    /// the state changed.
    /// </summary>
    public virtual bool Pause()
    {
        bool ret = false;
        if (!paused && recording)
        {
            paused = true;
            ret = true;
        }
        return ret;
    }

    public virtual bool CanRun
    {
        get { return true; }
    }

    /// <summary>
    /// Resuming succeeds only while recording and paused.
    /// </summary>
    public virtual bool Resume()
    {
        bool ret = false;
        if (paused && recording)
        {
            paused = false;
            ret = true;
        }
        return ret;
    }

    /// <summary>
    /// Running leaves paused unchanged. It only starts recording when recording is not already on.
    /// </summary>
    public virtual bool Run()
    {
        bool ret = false;
        if (!recording)
        {
            recording = true;
            ret = true;
        }
        return ret;
    }

    public bool IsRunning
    {
        get { return recording; }
        private set { }
    }

    public bool IsPaused
    {
        get { return paused; }
        private set { }
    }

    #endregion // runnable, pausable, resumeable

    #region resetable

    /// <summary>
    /// The limits are restored through the property setters, so preserveXAxisRange still keeps the
    /// current x limits. Run state is cleared afterwards.
    /// </summary>
    public virtual void ResetAll()
    {
        AxisMin = initialAxisMin;
        AxisMax = initialAxisMax;

        LayoutEntireGraph();

        paused = false;
        recording = false;
    }

    /// <summary>
    /// Forces the X and Y layout to run now, then restores the flags that were pending before the
    /// call. Any part that was already pending stays pending and runs again on the next
    /// ProcessLayoutFlags.
    /// </summary>
    protected void LayoutEntireGraphImmediately()
    {
        LayoutFlags currentLayoutFlags = layoutFlags;
        LayoutEntireGraph();
        ProcessLayoutFlags();
        layoutFlags = currentLayoutFlags;
    }

    protected void LayoutEntireGraph()
    {
        layoutFlags |= LayoutFlags.XAxisLabels;
    }

    protected void LayoutGraphAlongXAxis()
    {
        layoutFlags |= LayoutFlags.XAxisLabels;
    }

    /// <summary>
    /// Only stores the frame and marks everything stale. The plot and label geometry are computed
    /// lazily on the next ProcessLayoutFlags.
    /// </summary>
    public virtual void Layout(Rect rect)
    {
        frame = rect;

        layoutFlags = LayoutFlags.All;
    }

    protected void LayoutLabel()
    {
        // Calc size
        Vector2 textSize = labelStyle.CalcSize(new GUIContent(labelText.LocalizedValue));
        // The caption box is the localized text size plus the indent on each side. For example,
        // text of 80 by 16 with indent 3 gives 86 by 22, and its origin is left unchanged.
        labelRect.width = textSize.x + (labelIndent * 2);
        labelRect.height = textSize.y + (labelIndent * 2);
    }

    /// <summary>
    /// The bounds of the label, relative to the graph rectangle.
    /// </summary>
    protected Rect LabelRect
    {
        get { return labelRect; }
    }

    #endregion // resetable

    #region axis

    /// <summary>
    /// By default the text is derived from the label's value. Subclasses can override this per
    /// index.
    /// </summary>
    protected virtual string GetXAxisLabelText(int labelIndex)
    {
        return GetXAxisLabelText(GetXAxisLabelValue(labelIndex));
    }

    protected virtual bool XAxisLabelNeedsLocalizing(int labelIndex)
    {
        return false;
    }

    /// <summary>
    /// The first index is always axisMin.x and the last is always axisMax.x, while the others step
    /// by the interval. With min 0, interval 30 and 5 labels, this gives 0, 30, 60, 90 and 100.
    /// </summary>
    private float GetXAxisLabelValue(int labelIndex)
    {
        float axisLabelVal = axisMin.x;
        if (labelIndex == numAxisLabelsXInt - 1)
        {
            axisLabelVal = axisMax.x;
        }
        else if (labelIndex > 0)
        {
            axisLabelVal = axisMin.x + (xAxisLabelInterval * labelIndex);
        }
        return axisLabelVal;
    }

    private AxisLabel GetXAxisLabel(int labelIndex)
    {
        AxisLabel label = new AxisLabel();

        // Valid must be true for OnGraphPostRender to draw this label's grid line.
        label.Valid = true;

        float axisLabelVal = GetXAxisLabelValue(labelIndex);
        label.Value = axisLabelVal;
        // AlignedValue equals the value here, so dashed sub-lines start at the label's own grid
        // line.
        label.AlignedValue = axisLabelVal;
        label.Text = GetXAxisLabelText(labelIndex);
        if (XAxisLabelNeedsLocalizing(labelIndex))
        {
            // The lookup runs only when the subclass says this index needs localizing. Otherwise
            // LocalizedText falls back to Text.
            label.LocalizedText = TeldeTix.LocalizationProvider.GetLocalizedValue(label.Text);
        }

        return label;
    }

    #endregion // axis

    #region GUI layout related

    /// <summary>
    /// The background texture's aspect ratio is kept. With a 40 by 20 background (ratio 2), text 30
    /// wide and pixel padding 3, the width 36 is raised to 40 and the height is 20. If
    /// minLabelHeight is 18, the minimum height 24 overrides it and the width becomes 48. The style
    /// must have a background texture, which Awake assigns.
    /// </summary>
    protected Vector2 CalculateXAxisLabelSize(string labelText, float minLabelHeight = 0.0f)
    {
        Vector2 bgSize = new Vector2(xAxisLabelStyle.normal.background.width, xAxisLabelStyle.normal.background.height);
        float ratio = bgSize.x / bgSize.y;
        Vector2 labelSize = Vector2.zero;

        float textSizeX = xAxisLabelStyle.CalcSize(new GUIContent(labelText)).x;

        if (xAxisLabelHPaddingIsPercent)
        {
            labelSize.x = textSizeX / (1f - 2 * xAxisLabelPadding.x);
        }
        else
        {
            labelSize.x = textSizeX + 2 * xAxisLabelPadding.x;
        }
        if (!allowXAxisLabelBackgroundShrinking && labelSize.x < bgSize.x)
        {
            labelSize.x = bgSize.x;
        }

        labelSize.y = labelSize.x / ratio;

        float minHeight = minLabelHeight + xAxisLabelPadding.y * 2;
        if (xAxisLabelVPaddingIsPercent)
        {
            minHeight = minLabelHeight / (1f - 2 * xAxisLabelPadding.y);
        }
        if (labelSize.y < minHeight)
        {
            labelSize.y = minHeight;
            labelSize.x = labelSize.y * ratio;
        }

        return labelSize;
    }

    protected string GetXAxisLabelText(float val)
    {
        if (timeX)
        {
            return Calc.GetTimeLabel((int)val);
        }

        // The format is "{0" plus Calc's precision string plus "}". X units follow the number with
        // no space, unlike Y units.
        string precisionString = Calc.GetPrecisionString((int)axisLabelPrecision.x);
        precisionString = "{0" + precisionString + "}";

        if (xAxisUnits != string.Empty)
        {
            precisionString += xAxisUnits;
        }

        return string.Format(precisionString, val);
    }
    #endregion // GUI layout related

    #region label settings

    /// <summary>
    /// Reserves room for the button and for labels centered on the plot edges, sets guiGraphRect
    /// and graphRect from what remains, then lays out the Y labels, stripes and dashed lines inside
    /// the plot and positions the button.
    /// </summary>
    private void CalculateAndLayoutYAxisLabels()
    {
        Rect bounds = frame.RectToGUI();
        GraphSiteUtils.AxisParameters axisParams = YAxisParameters;
        axisParams.GraphBounds = bounds;

        // pre-process labels to find the biggest one
        GraphSiteUtils.PreCalculateAxisLabels<AxisLabel>(ref axisParams, axisLabelsY);
        yAxisMaxLabelSize = axisParams.FixedLabelPixelSize;

        Vector2 autoRangeRightShift = Vector2.zero, labelPos = Vector2.zero;
        float spacing = 0.0f;

        if (hasToggleAutoRangeButton)
        {
            // The button spans the frame width with a height that is a fraction of the frame
            // height. Its Bounds give the actual space reserved at the top and right, plus 5
            // pixels of spacing.
            toggleAutorangeButton.Frame = new Rect(0, 0, frame.width, toggleAutorangeButtonPercentHeight * frame.height);
            Rect buttonBounds = toggleAutorangeButton.Bounds;
            autoRangeRightShift.y = buttonBounds.height;
            autoRangeRightShift.x = buttonBounds.width;
            spacing = 5.0f;
        }
        labelPos.x = bounds.x + bounds.width - autoRangeRightShift.x;

        if (showAxisLabelsX || showAxisLabelsY)
        {
            if (showAxisLabelsY)
            {
                // The top inset is the larger of half a Y label and the button strip. For example,
                // a Y label 20 high gives 10, and a button 24 high plus spacing gives 29, so the
                // inset is 29.
                bounds.y += Mathf.Max(yAxisMaxLabelSize.y / 2.0f, autoRangeRightShift.y + spacing);
                bounds.height -= Mathf.Max(yAxisMaxLabelSize.y / 2.0f, autoRangeRightShift.y + spacing);
            }
            else
            {
                bounds.y += autoRangeRightShift.y + spacing;
                bounds.height -= autoRangeRightShift.y + spacing;
            }
            if (showAxisLabelsY && showAxisLabelsX)
            {
                // The bottom inset is half the taller label, because X labels and the lowest Y
                // label are centered on the bottom edge.
                bounds.height -= Mathf.Max(yAxisMaxLabelSize.y, xAxisMaxLabelSize.y) / 2.0f;
            }
            else if (showAxisLabelsX)
            {
                bounds.height -= xAxisMaxLabelSize.y / 2.0f;
            }
            else if (showAxisLabelsY)
            {
                bounds.height -= yAxisMaxLabelSize.y / 2.0f;
            }

            // The left inset uses half the wider label only when both a Y label and the leftmost X
            // label sit at the left corner. Otherwise it uses whichever of the two is present.
            if (showAxisLabelsY && !showYAxisLabelsOnTheRight && showAxisLabelsX && showLeftmostXAxisLabel)
            {
                bounds.x += Mathf.Max(yAxisMaxLabelSize.x, xAxisMaxLabelSize.x) / 2.0f;
                bounds.width -= Mathf.Max(yAxisMaxLabelSize.x, xAxisMaxLabelSize.x) / 2.0f;
            }
            else if (showAxisLabelsX && showLeftmostXAxisLabel)
            {
                bounds.x += xAxisMaxLabelSize.x / 2.0f;
                bounds.width -= xAxisMaxLabelSize.x / 2.0f;
            }
            else if (showAxisLabelsY && !showYAxisLabelsOnTheRight)
            {
                bounds.x += yAxisMaxLabelSize.x / 2.0f;
                bounds.width -= yAxisMaxLabelSize.x / 2.0f;
            }

            if (showAxisLabelsY && showYAxisLabelsOnTheRight && showAxisLabelsX && showRightmostXAxisLabel)
            {
                bounds.width -= Mathf.Max(yAxisMaxLabelSize.x, xAxisMaxLabelSize.x) / 2.0f;
            }
            else if (showAxisLabelsX && showRightmostXAxisLabel)
            {
                bounds.width -= xAxisMaxLabelSize.x / 2.0f;
            }
            else if (showAxisLabelsY && showYAxisLabelsOnTheRight)
            {
                bounds.width -= yAxisMaxLabelSize.x / 2.0f;
            }

            if (showAxisLabelsY)
            {
                // With Y labels shown, the button's right edge is pulled in past half a Y label
                // plus the spacing.
                labelPos.x = bounds.x + bounds.width - yAxisMaxLabelSize.x / 2.0f - (autoRangeRightShift.x + spacing);
            }
        }
        else
        {
            bounds.y += autoRangeRightShift.y + spacing;
            bounds.height -= autoRangeRightShift.y + spacing;
        }
        // Places the button in the strip just above the plot. With frame y 0 and a top inset of
        // 29, bounds.y is 29 and the button y is 0.
        labelPos.y = bounds.y - (autoRangeRightShift.y + spacing);

        guiGraphRect = bounds;
        graphRect = guiGraphRect.GUIToRect();

        // The Y layout runs in plot-local bounds with a negative height, so GraphSiteUtils
        // measures from the bottom of the plot upward.
        bounds.x = 0.0f;
        bounds.y = bounds.height;
        bounds.height = -bounds.height;
        axisParams.GraphBounds = bounds;
        GraphSiteUtils.CalculateAndLayoutAxisLabels<AxisLabel>(ref axisParams, axisLabelsY);

        // intermediary grids
        GraphSiteUtils.CalculateAndlayoutIntermediaryGridStripes(axisParams, axisLabelsY, yAxisIntermediaryGridStripes);
        GraphSiteUtils.CalculateAndlayoutIntermediaryGridLines(axisParams, axisLabelsY, yAxisIntermediaryGridLines);

        if (hasToggleAutoRangeButton)
        {
            toggleAutorangeButton.Position = labelPos;
        }
    }

    /// <summary>
    /// Measures a Y label with the same parameters used for layout, so the size matches what layout
    /// would produce.
    /// </summary>
    protected void CalculateYAxisLabelSize(string labelText, ref Rect labelRect)
    {
        GraphSiteUtils.CalculateAxisLabelSize(YAxisParameters, labelText, ref labelRect);
    }
    #endregion // label settings

    #region Lifetime

    protected virtual void OnGraphDisable()
    {
    }

    protected virtual void OnGraphEnable()
    {
    }

    private void OnEnable()
    {
        OnGraphEnable();
    }

    private void OnDisable()
    {
        OnGraphDisable();
    }

    #endregion // Lifetime

    #region Toggle Auto Range Pressed

    public float ToggleAutorangeButtonPercentHeight
    {
        get { return toggleAutorangeButtonPercentHeight; }
        set
        {
            // The value is clamped to 0 to 1. Relayout happens only if the button exists, because
            // otherwise the fraction has no effect.
            toggleAutorangeButtonPercentHeight = Mathf.Clamp01(value);
            if (hasToggleAutoRangeButton)
            {
                Layout(frame);
            }
        }
    }

    protected virtual void OnToggleAutoRangeButtonPressed()
    {
        // Empty body definition for overrides
    }

    #endregion // Toggle Auto Range Button Pressed

    #region Y axis formating

    /// <summary>
    /// Exponents 0 to 7 are looked up directly. Larger ones multiply by 10 from the last entry, and
    /// negative ones return 0.
    /// </summary>
    private static readonly int[] powOf10Table = { 1, 10, 100, 1000, 10000, 100000, 1000000, 10000000 };

    private static int GetPowerOfTen(int value)
    {
        if (value < 0)
        {
            return 0;
        }

        if (value < powOf10Table.Length)
        {
            return powOf10Table[value];
        }

        int result = powOf10Table[powOf10Table.Length - 1];
        for (int iteration = powOf10Table.Length; iteration <= value; ++iteration)
        {
            result *= 10;
        }
        return result;
    }

    /// <summary>
    /// Splits the value into an integer part and a rounded fraction scaled by 10^precision. For
    /// example, 3.14159 with precision 2 gives 3 and 14, so "3.14". The value 2.999 rounds its
    /// fraction to 100, which carries into "3.00".
    /// </summary>
    protected string FormatYAxisLabel(float value)
    {
        int axisLabelVal;
        int axisLabelExtra;
        int precision = Mathf.FloorToInt(axisLabelPrecision.y);
        int powerOf10 = GetPowerOfTen(precision);

        if (value < 0.0f)
        {
            // Negative values use the ceiling so the fraction is measured toward zero. For
            // example, -1.5 gives -1 and 50, so "-1.50".
            axisLabelVal = Mathf.CeilToInt(value);
            axisLabelExtra = Mathf.RoundToInt((axisLabelVal - value) * powerOf10);
            if (axisLabelExtra >= powerOf10)
            {
                axisLabelExtra = 0;
                --axisLabelVal;
            }
        }
        else
        {
            axisLabelVal = Mathf.FloorToInt(value);
            axisLabelExtra = Mathf.RoundToInt((value - axisLabelVal) * powerOf10);
            if (axisLabelExtra >= powerOf10)
            {
                axisLabelExtra = 0;
                ++axisLabelVal;
            }
        }

        StringBuilder builder = new StringBuilder();
        // A value such as -0.25 has integer part 0, which prints no sign, so the minus is added
        // explicitly to give "-0.25".
        if (value < 0.0f && axisLabelVal == 0 && axisLabelExtra != 0)
        {
            builder.Append('-');
        }
        builder.Append(axisLabelVal);
        if (axisLabelExtra != 0)
        {
            builder.Append('.');
            string extraString = axisLabelExtra.ToString();
            // The fraction is left-padded with zeros. For example, 3.05 gives an extra of 5, which
            // becomes "05", so "3.05".
            if (extraString.Length < precision)
            {
                builder.Append('0', precision - extraString.Length);
            }
            builder.Append(extraString);
        }
        else if (precision > 0)
        {
            builder.Append('.');
            builder.Append('0', precision);
        }

        if (!string.IsNullOrEmpty(yAxisUnits))
        {
            builder.Append(' ');
            builder.Append(yAxisUnits);
        }

        return builder.ToString();
    }
    #endregion Y axis formating

    // To override
    protected virtual bool CanShowYAxisLabel(float labelValue)
    {
        return true;
    }

    /// <summary>
    /// Builds a fresh parameter set on each access, so Y layout and measuring always see the
    /// current axis, style, padding and precision settings.
    /// </summary>
    private GraphSiteUtils.AxisParameters YAxisParameters
    {
        get
        {
            GraphSiteUtils.AxisParameters parameters = new GraphSiteUtils.AxisParameters();
            parameters.AxisMin = axisMin.y;
            parameters.AxisMax = axisMax.y;
            parameters.AxisPlacement = showYAxisLabelsOnTheRight ? GraphSiteUtils.AxisPlacement.RightOrBelow : GraphSiteUtils.AxisPlacement.LeftOrAbove;
            parameters.NumIntermediaryGridLines = 1;
            parameters.FormatLabel = FormatYAxisLabel;
            parameters.CanShowLabelAt = CanShowYAxisLabel;
            parameters.LabelStyle = yAxisLabelStyle;
            parameters.LabelPaddingX = yAxisLabelPadding.x;
            parameters.LabelPaddingXIsPercent = yAxisLabelHPaddingIsPercent;
            parameters.LabelPaddingY = yAxisLabelPadding.y;
            parameters.LabelPaddingYIsPercent = yAxisLabelVPaddingIsPercent;
            parameters.LabelBackgroundShrinkingAllowed = allowYAxisLabelBackgroundShrinking;
            parameters.LabelPrecision = Mathf.FloorToInt(axisLabelPrecision.y);
            parameters.IntermediaryLabelsVisible = showAxisLabelsY;
            // The first Y label is shown only when the X label at the same side is hidden. That is
            // the rightmost X label when Y labels are on the right, and the leftmost otherwise.
            parameters.FirstLabelVisible = (showAxisLabelsY && ((showYAxisLabelsOnTheRight && !showRightmostXAxisLabel) || (!showYAxisLabelsOnTheRight && !showLeftmostXAxisLabel)));
            parameters.LastLabelVisible = showAxisLabelsY;
            return parameters;
        }
    }
}
