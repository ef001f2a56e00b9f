/*
 * Draws a horizontally scrollable bar chart of per-session statistics with Unity's immediate-mode
 * GUI, one bar per summary in the current session-review set. init builds the styles, textures and
 * bars. layout turns mainRect into a floored graph area, trims room for axis labels and a scroll
 * bar strip, sizes four bars per visible width, and places labels, grid and bars. Render draws
 * everything inside a GUI scroll view and turns a click or an ended touch on a bar into opening
 * that session's review. Bars start as loading placeholders and are rebuilt as summaries arrive
 * through OnSummaryBecomeAvailable, or when the visible range is requested during slow scrolling.
 * The shared barLabelFontSize only shrinks between layouts, so labels of earlier bars are laid out
 * again when a later bar needs a smaller font.
 */
using System;
using UnityEngine;
using TeldeTix;
using TeldeTix.Mobile;

using Touch = UnityEngine.Touch;
using Mobile = TeldeTix.Mobile;
using SessionStatistics = TeldeTix.SessionStatistics;
using Math = System.Math;

[RequireComponent (typeof (Camera))]
public class SRBarGraph : MonoBehaviour
{
	/// <summary>
	/// Per-bar layout and display state. A non-empty text is drawn as one label inside the bar box.
	/// An empty text means the four separate label strings below are stacked inside textRect
	/// instead. rect is in scroll-content coordinates, with x counted from the first bar and y from
	/// the graph top.
	/// </summary>
	private struct BarData
	{
        public string text;
		public TextAnchor alignment;
		/// <summary>
		/// The bar label font size this bar was last laid out with. PlaceBars and
		/// OnSummaryBecomeAvailable compare it with the shared barLabelFontSize to find bars that
		/// need a fresh label layout.
		/// </summary>
		public int fontSize;
		public Rect textRect;
		public Rect rect;
		/// <summary>
		/// Fraction of the plot height the bar fills. PlaceBar multiplies it by the plot height and
		/// draws at least one pixel.
		/// </summary>
		public float heightPercent;
		public BarType type;

        public string dateTimeLabelText;
        public string lengthLabelText;
        public string gameLabelText;
        public string feedbackTypeLabelText;
        public Vector2 dateTimeLabelTextSize;
        public Vector2 lengthLabelTextSize;
        public Vector2 gameLabelTextSize;
        public Vector2 feedbackTypeLabelTextSize;

        /// <summary>
        /// Both constructors start the bar as NotReady with zero-sized rectangles and empty stacked
        /// labels. The one-argument form below centres its text.
        /// </summary>
        public BarData(string _text, TextAnchor _alignment)
        {
            this.text = _text;
            this.alignment = _alignment;
            this.textRect = new Rect(0,0,0,0);
            this.fontSize = 0;
            this.rect = new Rect(0, 0, 0, 0);

            this.dateTimeLabelText = string.Empty;
            this.lengthLabelText = string.Empty;
            this.gameLabelText = string.Empty;
            this.feedbackTypeLabelText = string.Empty;
            this.dateTimeLabelTextSize = new Vector2(0, 0);
            this.lengthLabelTextSize = new Vector2(0, 0);
            this.gameLabelTextSize = new Vector2(0, 0);
            this.feedbackTypeLabelTextSize = new Vector2(0, 0);
            this.heightPercent = 0;
			this.type = BarType.NotReady;
		}

        public BarData(string _text)
        {
            this.text = _text;
            this.alignment = TextAnchor.MiddleCenter;
            this.textRect = new Rect(0, 0, 0, 0);
            this.fontSize = 0;
            this.rect = new Rect(0, 0, 0, 0);

            this.dateTimeLabelText = string.Empty;
            this.lengthLabelText = string.Empty;
            this.gameLabelText = string.Empty;
            this.feedbackTypeLabelText = string.Empty;
            this.dateTimeLabelTextSize = new Vector2(0, 0);
            this.lengthLabelTextSize = new Vector2(0, 0);
            this.gameLabelTextSize = new Vector2(0, 0);
            this.feedbackTypeLabelTextSize = new Vector2(0, 0);
            this.heightPercent = 0;
            this.type = BarType.NotReady;
        }
	}
	/// <summary>
	/// The numeric values index barTexture and barTextureHover, so this order fixes which colour
	/// each type gets. Count must equal barsNumPerGraph, because both arrays are sized by that
	/// constant while GenerateBarTextures loops to Count.
	/// </summary>
	private enum BarType
	{
		Unsatisfactory,
		Satisfactory,
		Good,
		NotReady,
		Count
	}
	/// <summary>
	/// GenerateAxisXLabel and PlaceAxisXLabel size and place label rectangles only for Manual with
	/// at least one label set through setXAxisLabels.
	/// </summary>
	public enum AxisXLabelType
	{
		Manual,
		AutoSessionDate,
	}

    // a barGraphs numbers are indexed by their type:
    // UNSATISFACTORY
    // SATISFACTORY
    // GOOD
    // NOT READY
    const int barsNumPerGraph = 4;

	/// <summary>
	/// Bounds used by AssignBarType to sort a ready summary's value into Unsatisfactory,
	/// Satisfactory or Good. For heart rate, values at or above HRTooHigh or below HRTooLow are
	/// Unsatisfactory, and values under HRHigh are Good.
	/// </summary>
	const float HRVTooLow = 0.3f;
	const float HRVLow = 0.7f;
	const float HRTooHigh = 90;
	const float HRHigh = 60;
	const float HRTooLow = 40;
	const float TooLittleBreathTime = 7.5f;
	const float LittleBreathTime = 9f;
    const float SCLSTTooLow = 0.6f;
    const float SCLSTLow = 0.85f;

    /// <summary>
    /// While the measured scroll speed is above this many bars per second, DoRender stops
    /// requesting summaries for the visible range.
    /// </summary>
    const float maximalScrollingSpeedInBars = 3f;

    /// <summary>
    /// Base size for bar labels before TeldeTix.Screen.AdjustFontSize scales it. layout restores
    /// the shared size from it before the bars get a fresh layout.
    /// </summary>
    const int originalBarLabelFontSize = 14;

	const string abc = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ";
	/// <summary>
	/// Built once by the static constructor: the 52 single letters, followed by all 52 × 52 = 2704
	/// two-letter pairs, for 2756 strings in all.
	/// </summary>
	static readonly string[] dateSuffixes;

    GUIStyle textureStyle;
    GUIStyle axisLabelStyleY;
    GUIStyle axisLabelStyleX;
	string[] labelsAxisY;
    int numLabelsAxisY;
    Rect[] labelAxisYRect;
	/// <summary>
	/// When true, SetupYAxis keeps the labels given to setYAxisLabels and only derives the grid
	/// line count and increment from them. When false, it picks labels from the data type.
	/// </summary>
	public bool axisYLabelsManual;

    string[] labelsAxisX;
    int numLabelsAxisX;
    Rect[] labelAxisXRect;

	Texture2D gridTexture;
	public AxisXLabelType typeAxisX;

	int lastX;
	int lastY;
	/// <summary>
	/// Bar width and gap set by CalcBarWidth. Their sum is the horizontal stride used by PlaceBar,
	/// GetBarIndexAtPosition and the scroll-speed measure.
	/// </summary>
	float barWidth;
	float barMarginX;
    /// <summary>
    /// Total width of all bars and gaps. It is the content width of the scroll view and sets the
    /// upper limit for swipe scrolling.
    /// </summary>
    float scrollWidth;
    /// <summary>
    /// Height reserved at the bottom of graphRect for the horizontal scroll bar: 16 when the bars
    /// overflow the graph width, else 0. The plot height is always graphRect.height minus this.
    /// </summary>
    float graphHeightScrollDelta;
    /// <summary>
    /// Fraction of the graph width shared among the gaps between the four bars that fit in view.
    /// </summary>
    float barMarginSumPercentX = 0.05f;
    /// <summary>
    /// Translation from graph coordinates to the parent area's coordinates. It is set by
    /// Render(Vector2, Rect) and used for bar hit tests and the swipe area.
    /// </summary>
    float offsetY;
    float offsetX;
    /// <summary>
    /// Y-axis value range chosen by SetupYAxis. AssignBarPercent maps values into it, so it must be
    /// set before bars are created.
    /// </summary>
    float labelMax;
    float labelMin;
	/// <summary>
	/// Gap between stacked bar labels, as a fraction of the style's line height.
	/// </summary>
	const float barLabelInterspacingPercent = 0.50f;

	BarData[] bars;
	/// <summary>
	/// Per-bar text shown as the tooltip of the bar's invisible GUI.Box, filled by
	/// AssignBarPercent.
	/// </summary>
	string[] sessionNameCache;
	/// <summary>
	/// Set only for the duration of Render(bool). It suppresses hover, clicks and touches, and
	/// makes DoRender hide mouse events from the scroll view.
	/// </summary>
	bool disableBarBehaviour;
	GUIStyle barTextureStyle = new GUIStyle();

	Texture2D[] barTexture = new Texture2D[barsNumPerGraph];
	Texture2D[] barTextureHover = new Texture2D[barsNumPerGraph];

    /// <summary>
    /// Scroll speed measurement. DoRender adds the bars scrolled each frame to scrollAmountInBars
    /// and FixedUpdate advances scrollTimer. Once a second the ratio becomes scrollingSpeedInBars.
    /// </summary>
    float scrollingSpeedInBars = 0f;
    float scrollAmountInBars = 0f;
    float scrollTimer = 0f;

    /// <summary>
    /// Shared bar label font size. LayoutBarLabels lowers it whenever a label fits only in a
    /// smaller size, and layout resets it.
    /// </summary>
    int barLabelFontSize;
	bool needsLayout;

    SwipeGestureController swipeGestureController;
	/// <summary>
	/// Last vertical offset passed to Render. A change of a pixel or more drops the swipe tracking
	/// area.
	/// </summary>
	Vector2? lastOffset;

	public Rect mainRect = new Rect(0, 0, 0, 0);
	Rect graphRect = new Rect(0, 0, 0, 0);

    Rect parentScrollRect = new Rect();

    /// <summary>
    /// Horizontal scroll position of the bar content. PlaceBars moves it past the last bar, and
    /// OnFingerMoved clamps it.
    /// </summary>
    Vector2 barScrollPos = new Vector2(90, 0);
	public Vector2 axisLabelMargin = new Vector2(4, 4);

    public bool showAxisYLabels = true;
	public bool showAxisXLabels = true;

	SessionStatistics.StatisticType dataType = SessionStatistics.StatisticType.PercentToTargetAverage;
	int numGridLinesX = 1;
	int numGridLinesY = 1;
    public float gridXProportionCoef = 1.5f;
	public Color gridColor = new Color(1, 1, 1, 0.6f);

	/// <summary>
	/// Inclusive range of bar indices in view, or -1 for both when there are no bars. DrawBars
	/// draws only this range.
	/// </summary>
	int leftMostVisibleBarIndex = -1;
	int rightMostVisibleBarIndex = -1;

    /// <summary>
    /// An ended single touch recorded by Update and consumed by the next DrawBars, which clears it.
    /// </summary>
    Touch? currentTouch;

	bool ignoreTouch;

	static SRBarGraph()
	{
		// The array holds 52 single letters plus 52 × 52 pairs. j carries on after the single
		// letters, so the pairs run in order from index 52.
		dateSuffixes = new string[abc.Length + abc.Length * abc.Length];

		int i;
		for (i = 0; i < abc.Length; i++)
		{
			dateSuffixes[i] = abc[i].ToString();
		}
		int j = abc.Length;
		for (i = 0; i < abc.Length; i++)
		{
			for (int k = 0; k < abc.Length; k++)
			{
				dateSuffixes[j++] = abc[i].ToString() + abc[k].ToString();
			}
		}
	}

	/// <summary>
	/// Must run before layout or Render. It creates the swipe controller, text styles and bar
	/// textures those methods use, then builds the bars from the current summary set.
	/// </summary>
	public void init()
	{
		barLabelFontSize = TeldeTix.Screen.AdjustFontSize(originalBarLabelFontSize);

		swipeGestureController = new SwipeGestureController();
		swipeGestureController.Type = SwipeGestureControllerType.Horizontal;
		// Removing the handler before adding it keeps a single subscription.
		swipeGestureController.FingerMoved -= OnFingerMoved;
		swipeGestureController.FingerMoved += OnFingerMoved;
		
		lastOffset = null;

        textureStyle = new GUIStyle();
        textureStyle.normal.background = (Texture2D)PlotGraph.BackgroundTexture;

        axisLabelStyleY = new GUIStyle();
        axisLabelStyleY.font = Mobile.Calc.DefaultFontProvider.GetFont(TeldeTix.Screen.AdjustFontSize(10));
        axisLabelStyleY.wordWrap = false;
		axisLabelStyleY.normal.textColor = new Color(0.247f, 0.247f, 0.247f, 1);
		axisLabelStyleY.clipping = TextClipping.Overflow;
		axisLabelStyleY.alignment = TextAnchor.MiddleCenter;

		barTextureStyle.font = Mobile.Calc.DefaultFontProvider.GetFont(barLabelFontSize);
		barTextureStyle.normal.textColor = new Color(0.96f, 0.96f, 0.96f, 1);
        barTextureStyle.hover.textColor = new Color(1, 1, 1, 1);

        barTextureStyle.clipping = TextClipping.Overflow;
        barTextureStyle.alignment = TextAnchor.MiddleCenter;

		// GUIStyle is a class, so both names now refer to one style object. The font set next, and
		// any later change through either name, applies to the Y-axis labels as well.
		axisLabelStyleX = axisLabelStyleY;
		axisLabelStyleX.font = Mobile.Calc.DefaultFontProvider.GetFont(TeldeTix.Screen.AdjustFontSize(originalBarLabelFontSize));

		// Slots are set to null before GenerateBarTextures, so that call destroys nothing here and
		// only creates the textures.
		for (int i = 0; i < barsNumPerGraph; i++)
		{
			barTexture[i] = null;
			barTextureHover[i] = null;
		}
		GenerateBarTextures();

		CreateLabels();
	}

	public bool Empty
	{
		// True when there are no bars or no Y-axis labels. CreateLabels leaves bars null when the
		// summary set is empty or when building a bar throws.
		get { return !(bars != null && numLabelsAxisY > 0); }
		private set { ; }
	}

	/// <summary>
	/// Only stores the type. Bar types, heights and Y labels reflect it after the next
	/// CreateLabels, for example through ResetReview.
	/// </summary>
	public void SetDataType(SessionStatistics.StatisticType _dataType)
	{
		dataType = _dataType;
	}

    /// <summary>
    /// Recomputes all geometry from mainRect, and the order matters. Label sizing shrinks graphRect
    /// before CalcBarWidth reads its width. scrollWidth decides the scroll bar strip before labels
    /// and grid are placed. The grid and bar textures are uploaded with Apply only at the end,
    /// after their pixels are set.
    /// </summary>
    public void layout()
    {
        // Clearing the tracking area makes the next DoRender rebuild it from the new graphRect.
        swipeGestureController.AreaRectToTrack = null;

        this.needsLayout = false;
		this.graphRect = this.mainRect;

        this.graphRect.x = Mathf.Floor(this.graphRect.x);
        this.graphRect.y = Mathf.Floor(this.graphRect.y);
        this.graphRect.width = Mathf.Floor(this.graphRect.width);
        this.graphRect.height = Mathf.Floor(this.graphRect.height);

        GenerateAxisYLabel();
        GenerateAxisXLabel();
        CalcBarWidth();

        if (!this.Empty)
        {
            // Example: with a graph width of 400, CalcBarWidth gives bars of 95 and gaps of 20/3.
            // Ten bars give 950 + 60 = 1010, which is wider than 400, so a 16-pixel strip is kept
            // for the scroll bar.
            this.scrollWidth = bars.Length * this.barWidth + (bars.Length - 1) * this.barMarginX;

            if (this.scrollWidth >= graphRect.width)
            {
                graphHeightScrollDelta = 16;
            }
            else
            {
                graphHeightScrollDelta = 0;
            }
        }
        else
        {
            // With no bars, the content is one bar wide and no strip is reserved.
            this.scrollWidth = this.barWidth;
            graphHeightScrollDelta = 0;
        }

        PlaceAxisYLabel();
        PlaceAxisXLabel();

        GenerateGridTexture();
        DrawGridLines(ref gridTexture);
		// Resetting to the full size lets PlaceBars shrink it again only as far as the current
		// bars require.
		barLabelFontSize = TeldeTix.Screen.AdjustFontSize(originalBarLabelFontSize);
		barTextureStyle.font = Mobile.Calc.DefaultFontProvider.GetFont(barLabelFontSize);
        PlaceBars();
        CalculateVisibleBarRange();

        gridTexture.Apply();

		for (int i = 0; i < SRBarGraph.barsNumPerGraph; i++)
		{
			this.barTexture[i].Apply();
			this.barTextureHover[i].Apply();
		}
    }

    /// <summary>
    /// Creates or resizes the grid texture to the plot area, which excludes the scroll bar strip.
    /// It then clears the texture to transparent so DrawGridLines draws onto an empty canvas.
    /// </summary>
    void GenerateGridTexture()
    {
        if (gridTexture != null)
        {
            gridTexture.Resize((int)this.graphRect.width, (int)(this.graphRect.height - graphHeightScrollDelta), TextureFormat.ARGB32, false);
        }
        else
        {
            gridTexture = new Texture2D((int)this.graphRect.width, (int)(this.graphRect.height - graphHeightScrollDelta), TextureFormat.ARGB32, false);
        }

		int pixelCount = gridTexture.GetPixels().Length;
		// The texture is cleared to transparent whenever it has any pixels.
		if (pixelCount > 0)
		{
			Color[] emptyColor = new Color[pixelCount];
	        for (var index = 0; index < pixelCount; index++)
	        {
	            emptyColor[index].r = 0;
	            emptyColor[index].g = 0;
	            emptyColor[index].b = 0;

	            emptyColor[index].a = 0;
	        }
	        gridTexture.SetPixels(emptyColor, 0);
		}
    }

	/// <summary>
	/// Builds one 12×12 solid texture per BarType for the normal state, plus a more opaque one for
	/// hover. Any textures left from earlier calls are destroyed first; this runs from both init
	/// and OnEnable.
	/// </summary>
	void GenerateBarTextures()
	{
        for (int i = 0; i < barsNumPerGraph; i++)
        {
            if (barTexture[i] != null)
                Destroy(barTexture[i]);

            if (barTextureHover[i] != null)
                Destroy(barTextureHover[i]);
        }

		Texture2D canvas = null;
		Texture2D hoverCanvas = null;

		Color barColor = new Color(0, 0, 0, 0);
		Color hoverColor = barColor;
		// k walks the BarType values in order, so texture slot k belongs to bar type k.
		for (var k = 0; k < (int)BarType.Count; k++)
		{
            // create a bar color
			canvas = new Texture2D(12, 12, TextureFormat.ARGB32, false);
			hoverCanvas = new Texture2D(12, 12, TextureFormat.ARGB32, false);
			
			var type = (BarType) k;
			switch (type)
			{
                case BarType.Unsatisfactory:
                    barColor = new Color(1.0f, 0.0f, 0.0f, 0.5f);
                    hoverColor = new Color(1.0f, 0.0f, 0.0f, 0.8f);
                    break;
                case BarType.Satisfactory:
                    barColor = new Color(0.0f, 0.0f, 1.0f, 0.5f);
                    hoverColor = new Color(0.0f, 0.0f, 1.0f, 0.8f);
                    break;
                case BarType.Good:
                    barColor = new Color(0.0f, 1.0f, 0.0f, 0.5f);
                    hoverColor = new Color(0.0f, 1.0f, 0.0f, 0.8f);
                    break;
                case BarType.NotReady:
                    barColor = Color.magenta;
                    barColor.a = 0.3f;
                    hoverColor = Color.magenta;
                    hoverColor.a = 0.6f;
                    break;
			}
			
			for (int y = 0; y < canvas.height; y++)
			{
				for (int x = 0; x < canvas.width; x++)
				{
					canvas.SetPixel(x, y, barColor);
				}
			}
			
			this.barTexture[k] = canvas;
			
			for (int y = 0; y < hoverCanvas.height; y++)
			{
				for (int x = 0; x < hoverCanvas.width; x++)
				{
					hoverCanvas.SetPixel(x, y, hoverColor);
				}
			}
			
			this.barTextureHover[k] = hoverCanvas;
		}
	}
	
	/// <summary>
	/// Measures the Y labels. Every label gets the height of one sample line and its own text
	/// width. graphRect then loses the widest width plus twice the margin on its left side; for
	/// example, a widest label of 30 with margin 4 moves graphRect.x right by 38 and narrows it by
	/// 38.
	/// </summary>
	void GenerateAxisYLabel()
	{
        if (showAxisYLabels)
        {
            float height;
            float width;
			float maxWidth = 0;

			Vector2 sampleSize = axisLabelStyleY.CalcSize(new GUIContent("Aypqj"));
			height = sampleSize.y;

            for (int i = 0; i < numLabelsAxisY; i++)
            {
                width = axisLabelStyleY.CalcSize(new GUIContent(labelsAxisY[i])).x;
                labelAxisYRect[i].width = width;
                labelAxisYRect[i].height = height;
                if (width > maxWidth)
                {
                    maxWidth = width;
                }
            }

            float shrinkSize = maxWidth + axisLabelMargin.y * 2;

            graphRect.width -= shrinkSize;
            graphRect.x += shrinkSize;
        }
	}

    /// <summary>
    /// With manual X labels, each label rectangle is as wide as the graph divided by the label
    /// count and as tall as one text line. The graph then loses that height plus twice
    /// axisLabelMargin.x at its bottom.
    /// </summary>
    void GenerateAxisXLabel()
    {
        if (showAxisXLabels)
        {
            // X-dimension axis labels have different styles: Manual or AutoSessionDate
            // Manual-style lets us specify how many labels we want and write them in advance.
            // AutoSessionDate-style just puts a label under each bar, listing that session's date.

            // Manual X-axis labels
            float heightX = 0;
            if (typeAxisX == AxisXLabelType.Manual && numLabelsAxisX > 0)
            {
                // Manual mode sets numGridLinesX to the label count, but DrawGridLines later
                // recomputes it from the texture size.
                this.numGridLinesX = this.numLabelsAxisX;
                axisLabelStyleX.font = Mobile.Calc.DefaultFontProvider.GetFont(TeldeTix.Screen.AdjustFontSize(originalBarLabelFontSize));
                float height;
                Vector2 sampleSize = axisLabelStyleX.CalcSize(new GUIContent("Aypqj")); // sample height
				height = sampleSize.y;
				heightX = height + axisLabelMargin.x * 2;
                float width = axisLabelStyleX.CalcSize(new GUIContent("Abqjig")).y; // width in vertical mode (hence y, not x)
                for (int i = 0; i < numLabelsAxisX; i++)
                {
					labelAxisXRect[i].width = graphRect.width / numLabelsAxisX;
                    labelAxisXRect[i].height = width;
                }
				heightX = width + axisLabelMargin.x * 2;
            }
            // Each-session-date X-axis labels
            else if (typeAxisX == AxisXLabelType.AutoSessionDate)
            {
            }

            graphRect.height -= heightX;
        }
    }

    /// <summary>
    /// Spreads the Y labels evenly from the top of the plot to its bottom, centring each on its
    /// grid position and right-aligning it just left of the graph. Example: five labels on a
    /// 184-pixel plot sit at 0, 46, 92, 138 and 184 below graphRect.y, minus half a label height.
    /// </summary>
    void PlaceAxisYLabel()
    {
        if (showAxisYLabels && numLabelsAxisY > 0)
        {
            for (int i = 0; i < numLabelsAxisY; i++)
            {
                labelAxisYRect[i].x = graphRect.x - labelAxisYRect[i].width - axisLabelMargin.x;
				labelAxisYRect[i].y = graphRect.y - labelAxisYRect[i].height / 2
					+ ((float)i / (numLabelsAxisY - 1)) * (graphRect.height - graphHeightScrollDelta);
            }
        }
    }

    /// <summary>
    /// Places every bar, then lays out again the labels of bars placed before barLabelFontSize
    /// shrank further, so all bars end with the same font size.
    /// </summary>
    void PlaceBars()
    {
        if (bars != null)
        {
            for (int i = 0; i < bars.Length; i++)
            {
                PlaceBar(i);
            }

			for (int i = 0; i < bars.Length; i++)
			{
				if (bars[i].fontSize != barLabelFontSize)
				{
					LayoutBarLabels(i);
				}
			}

            // Puts the scroll position just past the last bar, so the view opens at the right end
            // of the bar list.
            this.barScrollPos.x = bars[bars.Length - 1].rect.x + barWidth + barMarginX;
        }
    }

	/// <summary>
	/// Places the manual X labels just below the plot, splitting the width into count + 1 slices
	/// and centring each label on a slice boundary. Example: width 400 and three labels give slices
	/// of 100, with labels spanning 50–150, 150–250 and 250–350.
	/// </summary>
	void PlaceAxisXLabel()
	{
        if (showAxisXLabels && numLabelsAxisX > 0)
		{
            float y = graphRect.y + (graphRect.height - graphHeightScrollDelta) + axisLabelMargin.x;
            float widthX = graphRect.width / (numLabelsAxisX + 1);
	        for (int i = 0; i < numLabelsAxisX; i ++)
	        {
				labelAxisXRect[i].width = widthX;
				labelAxisXRect[i].x = graphRect.x + (float)i / (numLabelsAxisX + 1) * graphRect.width + widthX / 2;
	            labelAxisXRect[i].y = y;
	        }
		}
	}

    /// <summary>
    /// Draws only the visible bars inside the scroll view, taking each bar's texture from its type.
    /// For ready bars it builds a rectangle in parent coordinates for hit testing. An ended touch
    /// or a left mouse press inside it selects that summary and opens the session review page;
    /// otherwise, hovering, or any touch device, shows the hover texture.
    /// </summary>
    void DrawBars()
    {
		if (leftMostVisibleBarIndex >= 0)
		{
			for (int i = leftMostVisibleBarIndex; i <= rightMostVisibleBarIndex; i ++)
			{
				float heightDelta = 0;
				barTextureStyle.alignment = bars[i].text != string.Empty ? bars[i].alignment : TextAnchor.MiddleCenter;
                barTextureStyle.normal.textColor = new Color(0.96f, 0.96f, 0.96f, 1);

                barTextureStyle.normal.background = barTexture[(int)bars[i].type];
				barTextureStyle.hover.background = barTextureHover[(int)bars[i].type];

				// Bars 16 pixels tall or less with single text get that text anchored to the top
				// and their box grown upward by the text's overflow, so the text stays readable
				// and clickable. Example: a 10-pixel bar with 18-pixel text grows by 8.
				if (bars[i].rect.height <= 16 && bars[i].text != string.Empty)
				{
					barTextureStyle.alignment = TextAnchor.UpperCenter;
					heightDelta = barTextureStyle.CalcSize(new GUIContent(bars[i].text)).y - bars[i].rect.height;
				}
				else if (bars[i].text == string.Empty && bars[i].rect.y > bars[i].textRect.y)
				{
					heightDelta = (bars[i].rect.y - bars[i].textRect.y);
				}

				// NotReady bars, and bars drawn with behaviour disabled, get no hover feedback, no
				// hit testing and no tooltip box.
				if (disableBarBehaviour || bars[i].type == BarType.NotReady)
				{
					barTextureStyle.hover.background = barTextureStyle.normal.background;
                    barTextureStyle.hover.textColor = barTextureStyle.normal.textColor;
					DrawBar(i);
				}
				else
				{
                    barTextureStyle.hover.textColor = new Color(1, 1, 1, 1);

					// Converts the bar from scroll-content to graph coordinates by subtracting the
					// scroll position. It is then clipped horizontally to the graph, shifted by
					// the parent offset and clipped vertically to the parent scroll area.
					Rect controlRect = new Rect(
						bars[i].rect.x + graphRect.x - barScrollPos.x,
						bars[i].rect.y + graphRect.y - heightDelta,
						bars[i].rect.width,
						bars[i].rect.height + heightDelta
					);
					if (controlRect.xMin < graphRect.xMin)
						controlRect.xMin = graphRect.xMin;
					if (controlRect.xMax > graphRect.xMax)
						controlRect.xMax = graphRect.xMax;
					controlRect.x += offsetX;
					controlRect.y += offsetY;
                    if(controlRect.yMin < parentScrollRect.yMin)
                        controlRect.yMin = parentScrollRect.yMin;
                    if(controlRect.yMax > parentScrollRect.yMax)
                        controlRect.yMax = parentScrollRect.yMax;

					Rect screenRect = new Rect(
						bars[i].rect.x,
						bars[i].rect.y - heightDelta,
						bars[i].rect.width,
						bars[i].rect.height + heightDelta
					);
                    
                    if (!disableBarBehaviour && currentTouch != null && GUI.enabled)
					{
                        // Touch positions count up from the bottom of the screen, so the rectangle
                        // is flipped. With a screen height of 1000, a rectangle whose yMax is 300
                        // gets y 700.
                        Rect iOSRect = controlRect;
                        iOSRect.y = UnityEngine.Screen.height - iOSRect.yMax;

                        if(iOSRect.Contains(currentTouch.Value.position))
                        {
                            Mobile.SessionReview.SetCurrentSummary(i);
                            MainMenuNav.instance.Open(MainMenuNav.MMPage.SessionReview);
                        }
                    }
                    else if (!this.disableBarBehaviour && !Input.touchSupported &&
                        Event.current.type == EventType.MouseDown && GUI.enabled)
					{
						if (Event.current.button == 0 && Calc.MouseInRect(controlRect))
						{
                            Mobile.SessionReview.SetCurrentSummary(i);
                            MainMenuNav.instance.Open(MainMenuNav.MMPage.SessionReview);
						}
					}
					else if (!this.disableBarBehaviour)
					{
                        // On touch devices the hover texture is always shown.
                        if (Input.touchSupported || Calc.MouseInRect(controlRect))
						{
                            barTextureStyle.normal.background = barTextureStyle.hover.background;
                            barTextureStyle.normal.textColor = barTextureStyle.hover.textColor;
						}
					}

					DrawBar(i);
					// An invisible box over the bar carries the value text from sessionNameCache
					// as its tooltip.
					GUI.Box(screenRect, new GUIContent(string.Empty, sessionNameCache[i]), "label");
				}
			}
		}

        // Each recorded touch is handled in one draw pass only.
        currentTouch = null;
    }

    /// <summary>
    /// Draws numGridLinesY evenly spaced horizontal lines, then picks the vertical line count so
    /// vertical spacing roughly matches horizontal spacing. Example: a 400×184 canvas with three
    /// lines has rows at 46, 92 and 138, and 400 / (184 / 4) gives 8 vertical lines at 400·i/9. The
    /// pixels show only after layout calls Apply.
    /// </summary>
    void DrawGridLines(ref Texture2D canvas)
    {
        for (int i = 0; i < numGridLinesY; i++)
        {
            int y = canvas.height * (i + 1) / (numGridLinesY + 1);
            for (int j = 0; j < this.gridTexture.width; j++)
            {
                canvas.SetPixel(j, y, gridColor);
				canvas.SetPixel(j, y, gridColor);
            }
        }

        if (numGridLinesY > 0)
        {
            numGridLinesX = canvas.width / (canvas.height / (numGridLinesY + 1));

            for (int i = 1; i < numGridLinesX + 1; i++)
            {
                int x = (canvas.width * i) / (numGridLinesX + 1);

                for (int j = 0; j < canvas.height; j++)
                {
                    canvas.SetPixel(x, j, gridColor);
                    canvas.SetPixel(x, j, gridColor);
                }
            }
        }
    }

    /// <summary>
    /// Render for a graph inside a parent scroll view. scrollRect gives the parent area and offset
    /// its scroll position; both are used to map bar rectangles to screen space for hits and to
    /// clip them.
    /// </summary>
    public void Render(Vector2 offset, Rect scrollRect)
    {
        this.offsetX = scrollRect.x;
        this.offsetY = scrollRect.y - offset.y;

        parentScrollRect = scrollRect;

		if (lastOffset == null)
		{
			lastOffset = offset;
		}
		else if (Mathf.Abs(lastOffset.Value.y - offset.y) >= 1f)
		{
			lastOffset = offset;
			swipeGestureController.AreaRectToTrack = null;
		}

        DoRender();
    }

	/// <summary>
	/// Renders once with bar interaction off, then restores the flag so later renders are
	/// interactive.
	/// </summary>
	public void Render(bool _disableBarBehaviour)
	{
		disableBarBehaviour = _disableBarBehaviour;
		Render();
		disableBarBehaviour = false;
	}

    /// <summary>
    /// Render for a standalone graph. The clip area is mainRect itself, and the offsets keep their
    /// last values.
    /// </summary>
    public void Render()
    {
        parentScrollRect = this.mainRect;
        DoRender();
    }

    /// <summary>
    /// Lays out on the first render after enable and refreshes the swipe area if needed. It then
    /// draws the background, grid, axis labels and the scrollable bars, in that order, so the grid
    /// sits over the background and the bars over both.
    /// </summary>
    void DoRender()
    {
        if (needsLayout)
        {
            layout();
            needsLayout = false;
        }

        // The swipe controller tracks the plot area in screen coordinates, clipped to the parent
        // area, with y flipped to count from the bottom like touch positions.
        if (swipeGestureController.AreaRectToTrack == null)
        {
            Rect rect = graphRect;
            rect.height -= graphHeightScrollDelta;

            rect.x += offsetX;
            rect.y += offsetY;

            if (rect.yMin < parentScrollRect.yMin)
                rect.yMin = parentScrollRect.yMin;
            if (rect.yMax > parentScrollRect.yMax)
                rect.yMax = parentScrollRect.yMax;

			rect.y = UnityEngine.Screen.height - rect.yMax;

            swipeGestureController.AreaRectToTrack = rect;
        }

		// Draw the blank background block (the one behind the charted data)
        textureStyle.normal.background = (Texture2D) PlotGraph.BackgroundTexture;
        GUI.Label(new Rect(graphRect.x, graphRect.y, graphRect.width, graphRect.height - graphHeightScrollDelta), string.Empty, textureStyle);
		 
		// Draw the gridTexture, which sits on top of (but doesn't hide) the blank background block.
        textureStyle.normal.background = gridTexture;
        GUI.Label(new Rect(graphRect.x, graphRect.y, graphRect.width, graphRect.height - graphHeightScrollDelta), string.Empty, textureStyle);

        if (this.showAxisXLabels)
        {
            for (var i = 0; i < numLabelsAxisX; i++)
            {
                GUI.Label(labelAxisXRect[i], labelsAxisX[i], axisLabelStyleX);
            }
        }
        
		if (showAxisYLabels)
        {
            for (var i = 0; i < numLabelsAxisY; i++)
            {
                GUI.Label(labelAxisYRect[i], labelsAxisY[i], axisLabelStyleY);
            }
        }

		if (bars != null)
        {
            Event didMouseDown = null;
            // With behaviour disabled, mouse events are copied away, marked Ignore and moved to
            // the screen corner so the scroll view and bars never react. The copy is put back
            // after EndScrollView.
            if (disableBarBehaviour)
            {
                if (Event.current.type == EventType.MouseDown || Event.current.type == EventType.MouseUp || Event.current.type == EventType.MouseMove)
                {
                    didMouseDown = new Event(Event.current);
                    Event.current.type = EventType.Ignore;
                    Event.current.mousePosition = GUIUtility.ScreenToGUIPoint(new Vector2(UnityEngine.Screen.width, UnityEngine.Screen.height));
                }
            }
            
            Vector2 lastScrollPos = barScrollPos;
            // The scroll view spans the full graph height, including the strip for its horizontal
            // scroll bar, while the content is only the plot height.
            barScrollPos = GUI.BeginScrollView(new Rect(graphRect.x, graphRect.y, graphRect.width, graphRect.height), barScrollPos, new Rect(0, 0, this.scrollWidth, graphRect.height - graphHeightScrollDelta), false, false);
            CalculateVisibleBarRange();

            // Measured in bar strides: scrolling 203 pixels with a 101.67 stride counts as about 2
            // bars.
            float scrollInBars = Mathf.Abs(barScrollPos.x - lastScrollPos.x) / (barWidth + barMarginX);
            scrollAmountInBars += scrollInBars;

            if(scrollTimer >= 1f)
            {
                scrollingSpeedInBars =  scrollAmountInBars / scrollTimer;

                scrollTimer = 0f;
                scrollAmountInBars = 0f;
            }

            // Only at 3 bars per second or less is the visible range requested from SessionReview.
            // Each returned index is reset to a loading placeholder, given its type and height,
            // and placed again.
            if (scrollingSpeedInBars <= maximalScrollingSpeedInBars)
            {
	            var summaryIndices = Mobile.SessionReview.RequestSummariesFromCurrentSet(leftMostVisibleBarIndex, rightMostVisibleBarIndex - leftMostVisibleBarIndex + 1);
	            for (var i = 0; i < summaryIndices.Count; ++i)
	            {
		            bars[summaryIndices[i]] = new BarData("loading...");
		            AssignBarType(summaryIndices[i]);
		            AssignBarPercent(summaryIndices[i]);

		            PlaceBar(summaryIndices[i]);
	            }
            }

            DrawBars();
            GUI.EndScrollView();
            
            if (didMouseDown != null)
            {
                Event.current = didMouseDown;
            }
        }
	}
	
	/// <summary>
	/// The left index is the bar at the scroll position. The right index is the bar at the view's
	/// right edge, capped at the last bar.
	/// </summary>
	void CalculateVisibleBarRange()
	{
		if (bars != null)
		{
			var firstVisibleBarIndex = GetBarIndexAtPosition(barScrollPos.x);
			var firstInvisibleBarIndex = GetBarIndexAtPosition(barScrollPos.x + graphRect.width);
			if (firstInvisibleBarIndex >= bars.Length)
				firstInvisibleBarIndex = bars.Length - 1; // last index
			
			if (this.leftMostVisibleBarIndex != firstVisibleBarIndex || this.rightMostVisibleBarIndex != firstInvisibleBarIndex)
			{
				this.leftMostVisibleBarIndex = firstVisibleBarIndex;
				this.rightMostVisibleBarIndex = firstInvisibleBarIndex;
			}
		}
		else
		{
			leftMostVisibleBarIndex = -1;
			rightMostVisibleBarIndex = -1;
		}
	}

    /// <summary>
    /// Converts a content x into a bar index by stride, so a position inside the gap after a bar
    /// counts as the next bar. Example: a bar of 95 and a gap of 6.67 give a stride of 101.67 and a
    /// gap share of 0.066. x 150 gives 1.48, so bar 1; x 200 gives 1.97, whose fraction passes
    /// 0.934, so bar 2.
    /// </summary>
    int GetBarIndexAtPosition(float x)
    {
		float barDoubleWidthWithMargin = barWidth + barMarginX;
        float idxFloat = x / barDoubleWidthWithMargin;
        float floorIdx = Mathf.Floor(idxFloat);
        float partOfBarMarginInFullBar = barMarginX / barDoubleWidthWithMargin;
        float idxFractPart = idxFloat - floorIdx;
        int idx = 0;
        if ( idxFractPart < (1 - partOfBarMarginInFullBar ) )
        {
            idx = Mathf.FloorToInt(idxFloat);
        }
        else 
        {
            idx = Mathf.CeilToInt(idxFloat);
        }

        return idx;
    }

    /// <summary>
    /// Copies the first _count labels and allocates matching rectangles. _labels must hold at least
    /// _count entries.
    /// </summary>
    public void setYAxisLabels(string[] _labels, int _count)
    {
        this.numLabelsAxisY = _count;
        labelsAxisY = new string[numLabelsAxisY];
        labelAxisYRect = new Rect[numLabelsAxisY];

        for (int i = 0; i < numLabelsAxisY; i++)
        {
            labelsAxisY[i] = _labels[i];
        }
    }

    public void setXAxisLabels(string[] _labels, int _count)
    {
        this.numLabelsAxisX = _count;
        labelsAxisX = new string[numLabelsAxisX];
        labelAxisXRect = new Rect[numLabelsAxisX];

        for (int i = 0; i < numLabelsAxisX; i ++)
        {
            labelsAxisX[i] = _labels[i];
        }
    }

    /// <summary>
    /// Rebuilds the Y axis and every bar from the current summary set. A layout is still needed to
    /// give the new bars positions.
    /// </summary>
    public void ResetReview()
    {
        CreateLabels();
    }

    /// <summary>
    /// Fits exactly four bars and three gaps into the graph width, with the gaps sharing
    /// barMarginSumPercentX of it. Example: width 400 gives 20 for gaps, 6.67 each, and bars of 95.
    /// </summary>
    void CalcBarWidth()
    {
		float sumMargin = graphRect.width * barMarginSumPercentX;
		barMarginX = sumMargin / (barsNumPerGraph - 1);
        barWidth = (graphRect.width - sumMargin) / barsNumPerGraph;
    }

	/// <summary>
	/// Ready summaries get a full bar, while None and Pending ones get a loading placeholder. Type
	/// and height are then set from the summary in every case.
	/// </summary>
	void CreateLabel(int index)
	{
		var summary = Mobile.SessionReview.GetSummaryFromCurrentSet(index);
		if (summary.CurrentState == Mobile.SessionReview.Summary.State.Ready)
		{
			bars[index] = CreateBar(summary);
		}
		else if (summary.CurrentState == Mobile.SessionReview.Summary.State.None)
		{
			bars[index] = new BarData("loading...");
		}
		else if (summary.CurrentState == Mobile.SessionReview.Summary.State.Pending)
		{
			bars[index] = new BarData("loading...");
		}
		
		AssignBarType(index);
		AssignBarPercent(index);
	}

    void CreateLabels()
    {
		var numberOfSummaries = Mobile.SessionReview.GetCurrentSummarySetSize();
        if (numberOfSummaries > 0)
        {
            // must be set before assigning bar percent
            this.SetupYAxis();

            bars = new BarData[numberOfSummaries];
            sessionNameCache = new string[bars.Length];
			// If creating any bar throws, the message is logged and bars becomes null, so the
			// graph reports Empty.
			try
			{
				for (var i = 0; i < numberOfSummaries; ++i)
				{
					CreateLabel(i);
				}
			}
			catch (System.Exception ex)
			{
				Debug.Log(ex.Message);
				bars = null;
			}
        }
        else
        {
            bars = null;
        }
    }

	public Rect GetGraphRect()
	{
		return graphRect;
	}

	/// <summary>
	/// Time.deltaTime inside FixedUpdate is the fixed step, so scrollTimer tracks elapsed time for
	/// the scroll-speed measure in DoRender.
	/// </summary>
	void FixedUpdate()
	{
		scrollTimer += Time.deltaTime;
	}

	public bool IgnoreTouch
	{
		get
		{
			return ignoreTouch;
		}

		// Turning ignoring on drops any touch already recorded, so it cannot open a session.
		set
		{
			if (ignoreTouch != value)
			{
				ignoreTouch = value;

				if (ignoreTouch)
				{
					currentTouch = null;
				}
			}
		}
	}

	/// <summary>
	/// Records a single touch at the moment it ends. This happens only when the swipe controller
	/// has not claimed the finger, no modal UI is open and touches are not ignored; DrawBars then
	/// hit-tests it.
	/// </summary>
	void Update()
    {
        if (swipeGestureController != null)
        {
            swipeGestureController.Update();

            if (!ignoreTouch && !swipeGestureController.IsFingerCaptured && 
                Input.touchSupported && !GUIUtilities.Instance.IsModal &&
                Input.touchCount == 1)
            {
                var touch = Input.GetTouch(0);

                if (touch.phase == TouchPhase.Ended)
                {
                    currentTouch = touch;
                }
            }
        }
    }

    /// <summary>
    /// Places the bar at index by stride and stands it on the plot bottom. Example: a plot height
    /// of 200 − 16 = 184 with heightPercent 0.5 gives height 92 at y 92. A zero or negative percent
    /// draws a 1-pixel bar.
    /// </summary>
    void PlaceBar(int index)
    {
        float height = (graphRect.height - graphHeightScrollDelta) * bars[index].heightPercent;
		height = height > 0 ? height : 1;
        this.bars[index].rect = new Rect((barWidth + barMarginX) * index, graphRect.height - graphHeightScrollDelta - height, barWidth, height);
        LayoutBarLabels(index);
    }

	/// <summary>
	/// Handler subscribed in OnEnable. It rebuilds and places the bar that arrived, then lays out
	/// again any bars whose font no longer matches, since this bar may have shrunk the shared size.
	/// </summary>
	void OnSummaryBecomeAvailable(int summaryIndex, Mobile.SessionReview.Summary summary)
	{
		bars[summaryIndex] = CreateBar(summary);

		AssignBarType(summaryIndex);
		AssignBarPercent(summaryIndex);
		
		PlaceBar(summaryIndex);
		for (var i = 0; i < bars.Length; i++)
		{
			if (bars[i].fontSize != barLabelFontSize)
			{
				LayoutBarLabels(i);
			}
		}
	}

	/// <summary>
	/// Unsubscribes and destroys the grid and bar textures. OnEnable recreates the bar textures,
	/// and layout recreates the grid.
	/// </summary>
	void OnDisable()
	{
		Mobile.SessionReview.OnSummaryBecomeAvailable -= OnSummaryBecomeAvailable;
		if (gridTexture != null)
		{
			Destroy(gridTexture);
			gridTexture = null;
		}

		for (int i = 0; i < barsNumPerGraph; i++) 
		{
			if (barTexture[i] != null)
			{
				Destroy(barTexture[i]);
				barTexture[i] = null;
			}

			if (barTextureHover[i] != null)
			{
				Destroy(barTextureHover[i]);
				barTextureHover[i] = null;
			}

		}
	}

	/// <summary>
	/// Also flags a layout for the next DoRender.
	/// </summary>
	void OnEnable()
    {
		Mobile.SessionReview.OnSummaryBecomeAvailable += OnSummaryBecomeAvailable;
		needsLayout = true;
		GenerateBarTextures();
	}
	
	/// <summary>
	/// Bars whose summary has a label show it as single text. Otherwise the bar gets stacked
	/// labels, anchored with UpperCenter: date and time, length, training item name and, when it
	/// applies, feedback type.
	/// </summary>
	BarData CreateBar(Mobile.SessionReview.Summary summary)
	{
		var bar = new BarData(summary.Label);
        if (bar.text == string.Empty)
        {
			var dateTime = summary.Date;
			var dtLabelText = dateTime.ToString("M/d");
            dtLabelText += ' ';
			dtLabelText += dateTime.ToString("t");
			bar.dateTimeLabelText = dtLabelText;

			// Length uses the largest whole unit: 5400 s gives 1 hour, 150 s gives 2 minutes and
			// 45 s gives 45 seconds. The composed text is passed to the localization lookup.
			var duration = Mathf.FloorToInt(summary.Duration);
			int hour = duration / 3600;
			int min = duration / 60;
			var lenText = string.Empty;
			if (hour > 0)
			{
				lenText += hour.ToString();
				lenText += hour > 1 ? " hours" : " hour";
			}
			else if (min > 0)
			{
				lenText += min.ToString();
				lenText += min > 1 ? " minutes" : " minute";
			}
			else
			{
				lenText += duration.ToString();
				lenText += duration > 1 ? " seconds" : " second";
			}
			bar.lengthLabelText = TeldeTix.LocalizationProvider.GetLocalizedValue(lenText);

            bar.gameLabelText = summary.TrainingCategoryItem == null ? string.Empty : TeldeTix.LocalizationProvider.GetLocalizedValue(summary.TrainingCategoryItem.UserFriendlyName);

			bool isClinicalMode = false;
			int feedbackClassCount = 0;
			string defaultFeedbackClassName = string.Empty;
			// Without a connected client, clinical mode stays off and the class count stays at
			// zero.
			if( SVClient.instance != null && SVClient.instance.IsConnected() )
			{
				isClinicalMode = SVClient.instance.IsClinicalVersion;
				feedbackClassCount = SVClient.instance.FeedbackClassCount;
				defaultFeedbackClassName = SVClient.instance.DefaultFeedbackClass.Name;
			}

			// In clinical mode the feedback type is shown when there are several feedback classes
			// or the session used a non-default one. Outside clinical mode it is shown when it
			// differs from the default class name.
			if( ( isClinicalMode && ( ( summary.FeedbackType != defaultFeedbackClassName && feedbackClassCount < 2 ) || ( feedbackClassCount > 1 ) ) ) ||
				( ( isClinicalMode == false ) && ( summary.FeedbackType != defaultFeedbackClassName ) ) )
            {
                if (summary.FeedbackTypeUserFriendlyName != string.Empty)
                {
                    bar.feedbackTypeLabelText = TeldeTix.LocalizationProvider.GetLocalizedValue(summary.FeedbackTypeUserFriendlyName);
                }
                else
                {
                    bar.feedbackTypeLabelText = TeldeTix.LocalizationProvider.GetLocalizedValue(summary.FeedbackType);
                }
            }

			bar.alignment = TextAnchor.UpperCenter;
        }

		return bar;
	}

    /// <summary>
    /// Sizes a bar's labels to the bar width. Whenever a label fits only in a smaller font, the
    /// shared barLabelFontSize and style font drop to that size. Bars laid out earlier then need a
    /// fresh layout, which PlaceBars and OnSummaryBecomeAvailable do by comparing fontSize.
    /// </summary>
    void LayoutBarLabels(int index)
    {
        // calc sizes of labels
		int fontSize;

        Vector2 size = new Vector2(barWidth, 0);
        if (bars[index].text != string.Empty)
        {
            var count = 1;
			// Mobile.Calc.CalcSize reports, through its out argument, a font size that the code
			// compares with and adopts as the shared label size.
			Mobile.Calc.CalcSize(barTextureStyle, bars[index].text, size, barLabelFontSize, out count);
			if (count < barLabelFontSize)
			{
				barLabelFontSize = count;
				barTextureStyle.font = Mobile.Calc.DefaultFontProvider.GetFont(barLabelFontSize);
			}
			bars[index].fontSize = barLabelFontSize;
        }
        else
        {
            float labelMargin = barLabelInterspacingPercent * barTextureStyle.lineHeight;
            float biggestBar = 0;

			bars[index].dateTimeLabelTextSize = Mobile.Calc.CalcSize(barTextureStyle, bars[index].dateTimeLabelText, size, barLabelFontSize, out fontSize);
			if (bars[index].dateTimeLabelTextSize.x > biggestBar)
				biggestBar = bars[index].dateTimeLabelTextSize.x;
			if (fontSize < barLabelFontSize)
			{
				barLabelFontSize = fontSize;
				barTextureStyle.font = Mobile.Calc.DefaultFontProvider.GetFont(barLabelFontSize);
			}

			bars[index].lengthLabelTextSize = Mobile.Calc.CalcSize(barTextureStyle, bars[index].lengthLabelText, size, barLabelFontSize, out fontSize);
            if (bars[index].lengthLabelTextSize.x > biggestBar)
                biggestBar = bars[index].lengthLabelTextSize.x;
			if (fontSize < barLabelFontSize)
			{
				barLabelFontSize = fontSize;
				barTextureStyle.font = Mobile.Calc.DefaultFontProvider.GetFont(barLabelFontSize);
			}

			// Game and feedback labels wrap within the bar width, so only their height is measured
			// and their width stays the bar width.
			barTextureStyle.wordWrap = true;
			size.y = bars[index].gameLabelText != string.Empty ? barTextureStyle.CalcHeight(new GUIContent(bars[index].gameLabelText), barWidth) : 0;
			bars[index].gameLabelTextSize = size;
			if (size.x > biggestBar)
                biggestBar = size.x;
			
			size.y = bars[index].feedbackTypeLabelText != string.Empty ? barTextureStyle.CalcHeight(new GUIContent(bars[index].feedbackTypeLabelText), barWidth) : 0;
			bars[index].feedbackTypeLabelTextSize = size;
            barTextureStyle.wordWrap = false;
			bars[index].fontSize = barLabelFontSize;

            if (size.x > biggestBar)
                biggestBar = size.x;

            // The stack height adds each present label, with a gap of half a line height between
            // labels. Example: a line height of 16 gives gaps of 8, so date 16, length 16, no game
            // label and feedback 32 total 80.
            Rect textRect = new Rect(bars[index].rect.x, 0, biggestBar, 0);
            textRect.height += bars[index].dateTimeLabelTextSize.y;
            if (bars[index].lengthLabelTextSize.y > 0)
            {
                // if it isn't the top label, it has to present interspacing from above
                if (textRect.height > 0)
                    textRect.height += labelMargin;

                textRect.height += bars[index].lengthLabelTextSize.y;
            }
            if (bars[index].gameLabelTextSize.y > 0)
            {
                // if it isn't the top label, it has to present interspacing from above
                if (textRect.height > 0)
                    textRect.height += labelMargin;

                textRect.height += bars[index].gameLabelTextSize.y;
            }
            if (bars[index].feedbackTypeLabelTextSize.y > 0)
            {
                // if it isn't the top label, it has to present interspacing from above
                if (textRect.height > 0)
                    textRect.height += labelMargin;

                textRect.height += bars[index].feedbackTypeLabelTextSize.y;
            }

            // MiddleCenter centres the stack at half the bar's bottom coordinate. UpperCenter ends
            // the stack at the bar's bottom edge.
            if (bars[index].alignment == TextAnchor.MiddleCenter)
            {
                textRect.y = (bars[index].rect.y + bars[index].rect.height) / 2 - textRect.height / 2;
            }
            else if (bars[index].alignment == TextAnchor.UpperCenter)
            {
                textRect.y = bars[index].rect.y + bars[index].rect.height - textRect.height;
            }

            // Keeps the stack from starting above the content top.
            if (textRect.y < 0)
                textRect.y = 1;

            bars[index].textRect = textRect;
        }
    }

    /// <summary>
    /// Draws the bar box with its single text. For stacked-label bars it then draws each non-empty
    /// label downward from textRect, with the textures removed so only text shows. Wrapping and
    /// textures are restored afterwards because every bar shares the style.
    /// </summary>
    void DrawBar(int index)
    {
        GUI.Box(bars[index].rect, bars[index].text, barTextureStyle);
        if (bars[index].text == string.Empty)
        {
            barTextureStyle.wordWrap = true;
            float labelMargin = barLabelInterspacingPercent * barTextureStyle.lineHeight;

            Texture2D origTextureNormal = barTextureStyle.normal.background;
            Texture2D origTextureHover = barTextureStyle.hover.background;
            barTextureStyle.normal.background = null;
            barTextureStyle.hover.background = null;

			Rect pos = bars[index].textRect;
            pos.height = bars[index].dateTimeLabelTextSize.y;
            if (pos.height > 0)
            {
                GUI.Label(pos, bars[index].dateTimeLabelText, barTextureStyle);
                pos.y += pos.height + labelMargin;
            }

            pos.height = bars[index].lengthLabelTextSize.y;
            if (pos.height > 0)
            {
                GUI.Label(pos, bars[index].lengthLabelText, barTextureStyle);
                pos.y += pos.height + labelMargin;
            }


            pos.height = bars[index].gameLabelTextSize.y;
            if (pos.height > 0)
            {
                GUI.Label(pos, bars[index].gameLabelText, barTextureStyle);
                pos.y += pos.height + labelMargin;
            }


            pos.height = bars[index].feedbackTypeLabelTextSize.y;
            if (pos.height > 0)
            {
                GUI.Label(pos, bars[index].feedbackTypeLabelText, barTextureStyle);
            }


            barTextureStyle.wordWrap = false;
            barTextureStyle.normal.background = origTextureNormal;
            barTextureStyle.hover.background = origTextureHover;
        }
    }
	
	/// <summary>
	/// Classifies a ready summary's value for the current data type. Not-ready summaries become
	/// NotReady, and a missing value leaves the type unchanged. Examples: HR 75 is Satisfactory, 55
	/// is Good, and 35 or 95 is Unsatisfactory; a target percentage of 0.5 is Satisfactory.
	/// </summary>
	void AssignBarType(int index)
	{
		var summary = Mobile.SessionReview.GetSummaryFromCurrentSet(index);
		if (summary.CurrentState != Mobile.SessionReview.Summary.State.Ready)
		{
			bars[index].type = BarType.NotReady;
			return;
		}
		
		var value = summary[dataType];
		if (value == null)
		{
			return;
		}

        switch (dataType)
        {
            case SessionStatistics.StatisticType.RawSimpleHRVAverage:
            case SessionStatistics.StatisticType.PercentToTargetMin:
            case SessionStatistics.StatisticType.PercentToTargetAverage:
			case SessionStatistics.StatisticType.PercentToTargetAverageFirst15:
			case SessionStatistics.StatisticType.PercentToTargetAverageLast15:
			case SessionStatistics.StatisticType.PercentToTargetAverageFirstThird:
			case SessionStatistics.StatisticType.PercentToTargetAverageMiddleThird:
			case SessionStatistics.StatisticType.PercentToTargetAverageLastThird:
            case SessionStatistics.StatisticType.PercentToTargetMax:
                {
                    var hrv = value.Value;
					if (hrv < HRVTooLow )
						bars[index].type = BarType.Unsatisfactory;
					else if (hrv >= HRVTooLow && hrv < HRVLow)
						bars[index].type = BarType.Satisfactory;
					else if (hrv >= HRVLow)
						bars[index].type = BarType.Good;
                }
                break;
			// A negative change is Unsatisfactory, a change of 0.05 is Satisfactory, and 0.1 or
			// more is Good.
			case SessionStatistics.StatisticType.PercentToTargetChange:
				{
                    var hrvChange = value.Value;
                    if (hrvChange < 0)
                        bars[index].type = BarType.Unsatisfactory;
                    else if (hrvChange < 0.1)
                        bars[index].type = BarType.Satisfactory;
					else
						bars[index].type = BarType.Good;
                }
				break;
			case SessionStatistics.StatisticType.SCLSTAverage:
				{
                    var sclstAverage = value.Value;
                    if (sclstAverage < SCLSTTooLow)
                        bars[index].type = BarType.Unsatisfactory;
                    else if (sclstAverage >= SCLSTTooLow && sclstAverage < SCLSTLow)
                        bars[index].type = BarType.Satisfactory;
					else if (sclstAverage >= SCLSTLow)
						bars[index].type = BarType.Good;
                }
				break;
            case SessionStatistics.StatisticType.HRAverage:
            case SessionStatistics.StatisticType.HRAverageMax:
            case SessionStatistics.StatisticType.HRAverageMin:
                {
                    var hr = value.Value;
                    if (hr >= HRTooHigh || hr < HRTooLow)
                        bars[index].type = BarType.Unsatisfactory;
                    else if (hr < HRTooHigh && hr >= HRHigh)
                        bars[index].type = BarType.Satisfactory;
					else if (hr < HRHigh)
						bars[index].type = BarType.Good;
                }
                break;
			case SessionStatistics.StatisticType.HRAverageChange:
				{
                    var hrChange = value.Value;
                    if (hrChange >= 3)
                        bars[index].type = BarType.Unsatisfactory;
                    else if (hrChange > -3)
                        bars[index].type = BarType.Satisfactory;
					else
						bars[index].type = BarType.Good;
                }
				break;
			case SessionStatistics.StatisticType.HRAveragePercentChange:
                {
                    var hrChangePercent = value.Value;
                    if (hrChangePercent >= 0.01)
                        bars[index].type = BarType.Unsatisfactory;
                    else if (hrChangePercent > -0.01)
                        bars[index].type = BarType.Satisfactory;
					else
						bars[index].type = BarType.Good;
                }
				break;
			// For these change types, a decrease is Good, no change is Satisfactory and any
			// increase is Unsatisfactory.
			case SessionStatistics.StatisticType.SCLChange:
			case SessionStatistics.StatisticType.BVPAmplitudeChange:
				{
                    var sclChange = value.Value;
                    if (sclChange < 0)
                        bars[index].type = BarType.Good;
                    else if (sclChange == 0)
                        bars[index].type = BarType.Satisfactory;
					else
						bars[index].type = BarType.Unsatisfactory;
                }
				break;
			case SessionStatistics.StatisticType.SCLPercentChange:
				{
                    var sclChangePercent = value.Value;
                    if (sclChangePercent <= -0.2)
                        bars[index].type = BarType.Good;
                    else if (sclChangePercent < 0)
                        bars[index].type = BarType.Satisfactory;
					else
						bars[index].type = BarType.Unsatisfactory;
                }
				break;
			case SessionStatistics.StatisticType.BreathTime:
				{
                    var breathTime = value.Value;
                    if (breathTime < TooLittleBreathTime)
                        bars[index].type = BarType.Unsatisfactory;
                    else if (breathTime < LittleBreathTime && breathTime >= TooLittleBreathTime)
                        bars[index].type = BarType.Satisfactory;
					else if (breathTime >= LittleBreathTime)
						bars[index].type = BarType.Good;
                }
				break;
			// Any other type is drawn as Satisfactory.
			default:
                bars[index].type = BarType.Satisfactory;
                break;
        }
	}

    /// <summary>
    /// Sets the bar height fraction and tooltip text, and not-ready bars fill the full height.
    /// Absolute types map into labelMin–labelMax, so with a range of 40–100, 70 bpm gives 0.5.
    /// Percent-change types are scaled by 100 first. Other types use the value itself as the
    /// fraction, shown as a whole percent, so 0.42 gives 42%.
    /// </summary>
    void AssignBarPercent (int index)
    {
		var summary = Mobile.SessionReview.GetSummaryFromCurrentSet(index);
        bars[index].heightPercent = 0;

		var value = summary[dataType];
		
		if (summary.CurrentState != Mobile.SessionReview.Summary.State.Ready)
		{
			bars[index].heightPercent = 1;
			return;
		}

		if (value == null)
		{
			return;
		}
        
        switch (dataType)
        {
            case SessionStatistics.StatisticType.HRAverage:
            case SessionStatistics.StatisticType.HRAverageMax:
            case SessionStatistics.StatisticType.HRAverageMin:
            case SessionStatistics.StatisticType.HRAverageChange:
            case SessionStatistics.StatisticType.SCLChange:
            case SessionStatistics.StatisticType.BVPAmplitudeChange:
            case SessionStatistics.StatisticType.BreathTime:
                bars[index].heightPercent = (value.Value - labelMin) / (labelMax - labelMin);
                sessionNameCache[index] = value.Value.ToString();
                break;
            case SessionStatistics.StatisticType.HRAveragePercentChange:
            case SessionStatistics.StatisticType.SCLPercentChange:
            case SessionStatistics.StatisticType.PercentToTargetChange:
                bars[index].heightPercent = (value.Value * 100 - labelMin) / (labelMax-labelMin);
                sessionNameCache[index] = Mathf.FloorToInt(Mathf.Clamp01(value.Value) * 100).ToString() + "%";
                break;
            default:
                bars[index].heightPercent = value.Value;
                sessionNameCache[index] = Mathf.FloorToInt(Mathf.Clamp01(value.Value) * 100).ToString() + "%";
                break;
        }
    }

	/// <summary>
	/// Chooses the Y labels, value range and horizontal grid line count. Manual mode keeps the
	/// given labels and derives the increment from the current labelMax and labelMin. Otherwise
	/// each data type starts from five labels around the set's range, widened downward by 5% and
	/// adjusted by Mobile.Calc.GetGraphAxisParams, and the labels count down from the maximum.
	/// </summary>
	void SetupYAxis()
	{
		this.numGridLinesY = 0;
		float labelIncrement = 0;
		if (this.axisYLabelsManual && this.numLabelsAxisY > 0)
		{
			this.numGridLinesY = Math.Max(this.numLabelsAxisY - 2, 0); //added so the bar graphs line up

			labelIncrement = (this.labelMax - this.labelMin) / (this.numLabelsAxisY - 1); //added so the bar graphs line up
		}
		else
		{
			string txt = string.Empty;
			switch (this.dataType)
			{
				case SessionStatistics.StatisticType.HRAverage:
				case SessionStatistics.StatisticType.HRAverageMax:
				case SessionStatistics.StatisticType.HRAverageMin:
				case SessionStatistics.StatisticType.HRAverageChange:
					numLabelsAxisY = 5;
                	numGridLinesY = Math.Max(numLabelsAxisY - 2, 0);

					try
					{
						this.labelMax = Mathf.Ceil(Mobile.SessionReview.GetCurrentSummarySetMaxOf(this.dataType));
						this.labelMin = Mathf.Floor(Mobile.SessionReview.GetCurrentSummarySetMinOf(this.dataType));

						var labelRange = this.labelMax - this.labelMin;
						// Example: a maximum of 100 and a minimum of 60 give a range of 40, so the
						// minimum becomes 58 before adjustment.
						this.labelMin -= labelRange * 0.05f;

						var p = Mobile.Calc.GetGraphAxisParams(this.labelMin, this.labelMax, this.numLabelsAxisY);
						this.labelMin = p.min;
						this.labelMax = p.max;
						this.numLabelsAxisY = p.numLabels;
						labelIncrement = p.increment;
						if (this.numLabelsAxisY > 0)
						{
							this.numGridLinesY = Math.Max(this.numLabelsAxisY - 2, 0);
						}

						txt = "bpm";
					}
					catch (Exception ex)
					{
						Debug.Log(ex.Message);
					}
					break;
				case SessionStatistics.StatisticType.HRAveragePercentChange:
				case SessionStatistics.StatisticType.SCLPercentChange:
				case SessionStatistics.StatisticType.PercentToTargetChange:
					numLabelsAxisY = 5;
                	numGridLinesY = Math.Max(numLabelsAxisY - 2, 0);

					try
					{
						// Percent changes are scaled to percent units, matching AssignBarPercent,
						// which also multiplies by 100.
						this.labelMax = Mathf.Ceil(Mobile.SessionReview.GetCurrentSummarySetMaxOf(this.dataType) * 100);
						this.labelMin = Mathf.Floor(Mobile.SessionReview.GetCurrentSummarySetMinOf(this.dataType) * 100);

						var labelRange = this.labelMax - this.labelMin;
						this.labelMin -= labelRange * 0.05f;

						var p = Mobile.Calc.GetGraphAxisParams(this.labelMin, this.labelMax, this.numLabelsAxisY);
						this.labelMin = p.min;
						this.labelMax = p.max;
						this.numLabelsAxisY = p.numLabels;
						labelIncrement = p.increment;
						if (this.numLabelsAxisY > 0)
						{
							this.numGridLinesY = Math.Max(this.numLabelsAxisY - 2, 0);
						}

						txt = "%";
					}
					catch (Exception ex)
					{
						Debug.Log(ex.Message);
					}
					break;
				case SessionStatistics.StatisticType.SCLChange:
					numLabelsAxisY = 5;
                	numGridLinesY = Math.Max(numLabelsAxisY - 2, 0);

					try
					{
						this.labelMax = Mathf.Ceil(Mobile.SessionReview.GetCurrentSummarySetMaxOf(this.dataType));
						this.labelMin = Mathf.Floor(Mobile.SessionReview.GetCurrentSummarySetMinOf(this.dataType));

						var labelRange = this.labelMax - this.labelMin;
						this.labelMin -= labelRange * 0.05f;

						var p = Mobile.Calc.GetGraphAxisParams(this.labelMin, this.labelMax, this.numLabelsAxisY);
						this.labelMin = p.min;
						this.labelMax = p.max;
						this.numLabelsAxisY = p.numLabels;
						labelIncrement = p.increment;
						if (this.numLabelsAxisY > 0)
						{
							this.numGridLinesY = Math.Max(this.numLabelsAxisY - 2, 0);
						}

						txt = "uS";
					}
					catch (Exception ex)
					{
						Debug.Log(ex.Message);
					}
					break;
				case SessionStatistics.StatisticType.BreathTime:
					numLabelsAxisY = 5;
                	numGridLinesY = Math.Max(numLabelsAxisY - 2, 0);

					try
					{
						// Breath time uses a fixed 4–15 range, and the 5% widening moves the
						// minimum to 3.45.
						this.labelMax = 15;
						this.labelMin = 4;

						var labelRange = this.labelMax - this.labelMin;
						this.labelMin -= labelRange * 0.05f;

						var p = Mobile.Calc.GetGraphAxisParams(this.labelMin, this.labelMax, this.numLabelsAxisY);
						this.labelMin = p.min;
						this.labelMax = p.max;
						this.numLabelsAxisY = p.numLabels;
						labelIncrement = p.increment;
						if (this.numLabelsAxisY > 0)
						{
							this.numGridLinesY = Math.Max(this.numLabelsAxisY - 2, 0);
						}

						txt = "sec/br";
					}
					catch (Exception ex)
					{
						Debug.Log(ex.Message);
					}
					break;
				case SessionStatistics.StatisticType.BVPAmplitudeChange:
					numLabelsAxisY = 5;
                	numGridLinesY = Math.Max(numLabelsAxisY - 2, 0);

					try
					{
						this.labelMax = Mathf.Ceil(Mobile.SessionReview.GetCurrentSummarySetMaxOf(this.dataType));
						this.labelMin = Mathf.Floor(Mobile.SessionReview.GetCurrentSummarySetMinOf(this.dataType));

						var labelRange = this.labelMax - this.labelMin;
						this.labelMin -= labelRange * 0.05f;

						var p = Mobile.Calc.GetGraphAxisParams(this.labelMin, this.labelMax, this.numLabelsAxisY);
						this.labelMin = p.min;
						this.labelMax = p.max;
						this.numLabelsAxisY = p.numLabels;
						labelIncrement = p.increment;
						if (this.numLabelsAxisY > 0)
						{
							this.numGridLinesY = Math.Max(this.numLabelsAxisY - 2, 0);
						}
					}
					catch (Exception ex)
					{
						Debug.Log(ex.Message);
					}
					break;
				default:
					numLabelsAxisY = 5;
                	numGridLinesY = Math.Max(numLabelsAxisY - 2, 0);
					// Fixed percent labels with labelMax and labelMin at zero, so the loop below
					// leaves these strings in place.
					labelsAxisY = new string[] { "100%", "75%", "50%", "25%", "0%" };
					this.labelMax = 0;
					this.labelMin = 0;
					txt = "%";
					labelIncrement = 25;
					break;
			}

			labelAxisYRect = new Rect[numLabelsAxisY];
			// Existing label arrays are reused when long enough. Labels are then written from the
			// top value down, one labelIncrement per step.
			if (this.labelsAxisY == null || this.labelsAxisY.Length < numLabelsAxisY)
			{
				labelsAxisY = new string[numLabelsAxisY];
			}
			for (int i = 0; i < numLabelsAxisY; i++)
			{
				if (this.labelMax != 0 || this.labelMin != 0)
				{
					var labelValue = this.labelMax - (labelIncrement * i);
					labelsAxisY[i] = labelValue.ToString() + " " + txt;
				}
			}
		}
	}
	
	/// <summary>
	/// Swipe handler. It moves the content opposite to the finger and clamps the position between
	/// the start and the point where the last bar meets the right edge.
	/// </summary>
	void OnFingerMoved(SwipeGestureController sender, float delta)
	{
		if (ignoreTouch)
			return;

        this.barScrollPos.x -= delta;

        if (this.barScrollPos.x < 0)
        {
            this.barScrollPos.x = 0;
        }
        else if (this.barScrollPos.x > this.scrollWidth - graphRect.width)
        {
            this.barScrollPos.x = this.scrollWidth - graphRect.width;
        }
    }
}
