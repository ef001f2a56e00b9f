/*
 * Builds and manages a strip of graphs along the bottom of the screen. It holds a grid, two line
 * graphs (the top one fed by the link properties registered for the current feedback, the bottom
 * one by the breath pacer provider), a slider graph, and two number readouts with unit labels.
 * Awake creates the child components once. Update then copies link property data into the
 * readouts, lays everything out again when the screen, orientation or readout emptiness changes,
 * and keeps per-feedback percent-to-target averages while a session records. The property setters
 * rebind the link properties, and VisibleHeightPercent slides the whole strip vertically through
 * ApplyPixelOffset.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using TeldeTix;
using TeldeTix.Mobile;
using TeldeTix.Links;
using TeldeTix.Extensions;
using TeldeTix.Links.Enumeration;
using TeldeTix.Session;

using Screen = TeldeTix.Screen;
using GUIText = TeldeTix.GUIText;

public class BottomGraphsManager : MonoBehaviour {
	// -----------------------------------------------------

	private BottomGraphsManager()
	{
	}

	/// <summary>
	/// Fraction of the right-hand margin inside the numbers box, taken from the box width; with a
	/// 126 px box the margin is 12.6 px.
	/// </summary>
	private const float numbersRightMarginPercent = 0.1f;
	/// <summary>
	/// Layout splits the standard width into the numbers box (this share), the slider (hrvPercentX)
	/// and the graphs (the remainder, 1 - 0.124 - 0.371 = 0.505).
	/// </summary>
	private const float numbersPercentX = 0.124f;
	private const float hrvPercentX = 0.371f;
	/// <summary>
	/// Height of the strip as a share of the standard height, divided by a further 1.8 when the
	/// screen is not wider than it is tall.
	/// </summary>
	private const float numbersPercentY = 0.2f;


	LineGraph topGraph;
	LineGraph bottomGraph;
	LineGraphGrid graphGrid;
	SliderGraph sliderGraph;
	Texture graphBackgroundTexture;
	Texture numbersBackgroundTexture;
	/// <summary>
	/// These three rects are kept in GUI coordinates, with y running down from the top of the
	/// screen. Layout rebuilds them and ApplyPixelOffset shifts them.
	/// </summary>
	Rect graphBackgroundTextureRect = new Rect(0, 0, 0, 0);
	Rect numbersBackgroundTextureRect = new Rect(0, 0, 0, 0);
	Rect guiRect = new Rect(0, 0, 0, 0);

	GUIText topNumberText;
	GUIText bottomNumberText;

	GUIText topNumberUnitsText;
	GUIText bottomNumberUnitsText;

	GUIStyle plusMinusButtonStyle = new GUIStyle();
	Rect plusRect = new Rect(0, 0, 0, 0);
	Rect minusRect = new Rect(0, 0, 0, 0);

	/// <summary>
	/// Cached inverse of the user's breaths-per-minute setting, so Update can spot a change and
	/// refresh the seconds-per-breath unit label.
	/// </summary>
	bool isSecondsPerBreath = true;

	/// <summary>
	/// Screen size used by the last Layout. A mismatch with the current size triggers a new layout.
	/// </summary>
	int screenWidth;
	int screenHeight;

	/// <summary>
	/// Dirty flag for layout. It is set on orientation changes, readouts turning empty or
	/// non-empty, setters and OnEnable. It is cleared wherever Layout is run.
	/// </summary>
	bool needsLayout = true;
	/// <summary>
	/// Vertical offset last passed to the children. VisibleHeightPercent applies only the
	/// difference from it.
	/// </summary>
	float currentPixelOffset;

	ILinkPropertyProviderRegistry<GenericLinkProperty> genericLinkPropertyProviderRegistry = null;
	ILinkPropertyProvider<UtilLinkProperty> utilLinkPropertyProvider = null;

	/// <summary>
	/// Selects which util property feeds the bottom readout. SecondsPerBreath is special: its text
	/// comes from NonRangedResult formatted by ActiveUser, and its unit label comes from ActiveUser
	/// instead of the property label.
	/// </summary>
	UtilLinkProperty bottomGraphNumberLinkPropertyEnum = UtilLinkProperty.SecondsPerBreath;
	ILinkProperty topGraphNumberLinkProperty;
	ILinkProperty bottomGraphNumberLinkProperty;
	/// <summary>
	/// Accumulator for the current feedback; the slider's average label is drawn from it.
	/// </summary>
	PercentToTargetSessionData currentPercentToTargetSessionData = null;
	/// <summary>
	/// May be set by Pause before Awake runs. Awake then replays the pause onto the graphs it
	/// creates.
	/// </summary>
	bool isPaused = false;

	ISessionManager sessionManager = null;

	bool showBottomPacer = true;

	DeviceOrientation deviceOrientation;

	/// <summary>
	/// Feedback class name, used both to look up a provider in the registry and as the key into
	/// percentToTargetSessionDataEntries.
	/// </summary>
	string feedback;
	IOverlay topGraphNumberOverlay;

	/// <summary>
	/// Single tracked instance. Awake overwrites it and OnDestroy clears it, so a later instance
	/// replaces an earlier one.
	/// </summary>
	static BottomGraphsManager instance;

	// -----------------------------------------------------

	public delegate void LayoutChangedDelegate(BottomGraphsManager sender);

	public event LayoutChangedDelegate LayoutChanged;

	// -----------------------------------------------------

	public delegate void VisibleHeightPercentChangedDelegate(BottomGraphsManager sender);

	public event VisibleHeightPercentChangedDelegate VisibleHeightPercentChanged;

	// -----------------------------------------------------

	public delegate void EnablednessChangedDelegate(BottomGraphsManager sender);

	public event EnablednessChangedDelegate EnablednessChanged;

	// -----------------------------------------------------

	public static BottomGraphsManager Instance
	{
		// Null before Awake and after OnDestroy.
		get { return instance; }
		private set { }
	}

	// -----------------------------------------------------

	void Awake () {
		// Registered first, so the instance is reachable even when a later creation step fails and
		// the object is destroyed.
		BottomGraphsManager.instance = this;

		  // Tapping the bottom half of the numbers box may open the pacer control panel by
		  // default.
		  this.CanOpenBreathPacerControlPanel = true;

		// Starting orientation, compared in Update to detect rotations.
		this.deviceOrientation = Input.deviceOrientation;

		GameObject sliderObject = new GameObject("Slider");
		sliderObject.transform.parent = this.gameObject.transform;
		sliderObject.transform.localScale = new Vector3(0,0,1);
		// Each creation step below checks its result. On failure it logs, destroys this whole
		// object and stops Awake, leaving later fields null; the null checks in the other methods
		// rely on that.
		this.sliderGraph = sliderObject.AddComponent<SliderGraph>();
		if(this.sliderGraph == null)
		{
			Debug.LogError("Failed to create a slider graph");

			GameObject.Destroy(this.gameObject);
			return;
		}

		GameObject graphsObject = new GameObject("Line Graphs");
		graphsObject.transform.parent = this.gameObject.transform;
		graphsObject.transform.localScale = new Vector3(0,0,1);

		Camera graphsCamera = graphsObject.AddComponent<Camera>();
		if(graphsCamera == null)
		{
			Debug.LogError("Failed to create a camera for the graphs");

			GameObject.Destroy(this.gameObject);
			return;
		}

		// Clears nothing and culls every layer, so this camera adds no scene rendering of its own.
		// Depth 3 orders it after cameras of lower depth.
		graphsCamera.clearFlags = CameraClearFlags.Nothing;
		graphsCamera.cullingMask = 0; // Nothing.
		graphsCamera.depth = 3;

		this.graphGrid = graphsObject.AddComponent<LineGraphGrid>();
		if(this.graphGrid == null)
		{
			Debug.LogError("Failed to create a graph grid");

			GameObject.Destroy(this.gameObject);
			return;
		}

		// Both line graphs live on the same object as the grid, so they share the camera created
		// above.
		this.topGraph = graphsObject.AddComponent<LineGraph>();	
		if(this.topGraph == null)
		{
			Debug.LogError("Failed to create a top graph");

			GameObject.Destroy(this.gameObject);
			return;
		}

		this.bottomGraph = graphsObject.AddComponent<LineGraph>();
		if(this.bottomGraph == null)
		{
			Debug.LogError("Failed to create a bottom graph");

			GameObject.Destroy(this.gameObject);
			return;
		}

		this.topNumberText = new GUIText();
		this.topNumberText.Anchor = TextAnchor.LowerRight;

		this.topNumberText.FontProvider = Calc.DefaultFontProvider;
		this.topNumberText.Color = Color.white;

		this.bottomNumberText = new GUIText();
		this.bottomNumberText.Anchor = TextAnchor.LowerRight;
		this.bottomNumberText.FontProvider = this.topNumberText.FontProvider;
		this.bottomNumberText.Color = Color.white;

		this.topNumberUnitsText = new GUIText();
		this.topNumberUnitsText.Anchor = TextAnchor.LowerRight;
		this.topNumberUnitsText.FontProvider = this.topNumberText.FontProvider;
		// Unit labels are capped at a small adjusted size, while the numbers get their cap in
		// Layout from the screen size.
		this.topNumberUnitsText.MaximalFontSize = Screen.AdjustFontSize(10);
		this.topNumberUnitsText.Color = Color.black;

		this.bottomNumberUnitsText = new GUIText();
		this.bottomNumberUnitsText.Anchor = TextAnchor.LowerRight;
		this.bottomNumberUnitsText.FontProvider = this.topNumberUnitsText.FontProvider;
		this.bottomNumberUnitsText.MaximalFontSize = Screen.AdjustFontSize(10);
		this.bottomNumberUnitsText.Color = Color.black;

		// The two-number background goes with the pacer and the single-number one without it.
		// OnEnable and ShowBottomPacer make the same choice.
		if (this.showBottomPacer) {
			this.numbersBackgroundTexture = Resources.Load("Mobile/Textures/numbers_bg") as Texture;
		} else {
			this.numbersBackgroundTexture = Resources.Load("Mobile/Textures/single_number_bg") as Texture;
		}
		
		
		// Initial value only; Layout replaces it with a quarter or a half of the graph height.
		this.graphGrid.boxSize = 37.5f;
		this.graphGrid.targetOpacity = 1;
		this.graphGrid.opacityCover = Resources.Load("Mobile/Textures/black") as Texture;
		// contentColor holds whatever ContentColor was set to before Awake. Until then the
		// children were null, so they pick it up here.
		this.graphGrid.ContentColor = this.contentColor;

		this.topGraph.lineColor = new Color(1, 0.5f, 0, 1);
		this.topGraph.labelColor = new Color(0.177f, 0.177f, 0.177f, 1);
		this.topGraph.labelFont = Calc.DefaultFontProvider.GetFont(Screen.AdjustFontSize(10));
		this.topGraph.labelBackground = Resources.Load("Mobile/Textures/graph_label") as Texture;
		this.topGraph.opacityCover = this.graphGrid.opacityCover;
		this.topGraph.updateInterval = 0.02f;
		// Only the top graph gets an error line color, because only it is given an errorLinkProp
		// (see CheckGenericLinkProperties).
		this.topGraph.lineErrorColor = new Color(0.82f, 0.176f, 0.176f, 1);
		this.topGraph.ContentColor = this.contentColor;

		this.bottomGraph.lineColor = new Color(0.55f, 0.84f, 0.96f, 1);
		this.bottomGraph.labelColor = this.topGraph.labelColor;
		this.bottomGraph.labelFont = this.topGraph.labelFont;
		this.bottomGraph.labelBackground = this.topGraph.labelBackground;
		this.bottomGraph.opacityCover = this.graphGrid.opacityCover;
		this.bottomGraph.updateInterval = this.topGraph.updateInterval;
		this.bottomGraph.ContentColor = this.contentColor;

		this.sliderGraph.hrvBarPercent = 0.8f;
		this.sliderGraph.targetOpacity = 1;
		this.sliderGraph.opacityCover = this.graphGrid.opacityCover;
		this.sliderGraph.GUIColor = this.contentColor;

		WindowLayout.OnWindowResize();

		plusMinusButtonStyle.normal.textColor = Color.white;
		plusMinusButtonStyle.alignment = TextAnchor.LowerCenter;


		// Initial sync of the unit preference that Update watches.
		this.isSecondsPerBreath = !ActiveUser.instance.IsBreathsPerMinute;

		if (this.bottomGraphNumberLinkPropertyEnum == UtilLinkProperty.SecondsPerBreath) {
			this.bottomNumberUnitsText.Text = ActiveUser.instance.GetSecondsPerBreathLabel();
		}

		// Stays empty until Update has a current accumulator with at least one counted frame.
		this.sliderGraph.AverageLabelText = "";

		// The flag must be cleared first, because Pause returns early when it is already set.
		if (this.isPaused) {
			this.isPaused = false;
			this.Pause();
		}

		// A SessionManager assigned before Awake could not update the slider, which did not exist
		// yet, so the session state is applied again here.
		if (this.sessionManager != null && this.sessionManager.CurrentSession != null) {
			this.CheckCurrentSession(this.sessionManager.CurrentSession.Status);
		} else {
			this.CheckCurrentSession(null);
		}
	}

	// -----------------------------------------------------

	void Update() {
		// Relayout only when moving from one of the four upright orientations to another. Changes
		// to or from FaceUp, FaceDown or Unknown just update the stored value. A real resize is
		// still caught by the screen size check further down.
		if(this.deviceOrientation != Input.deviceOrientation)
		{
			if(
				(this.deviceOrientation == DeviceOrientation.PortraitUpsideDown ||
					this.deviceOrientation == DeviceOrientation.LandscapeRight ||
					this.deviceOrientation == DeviceOrientation.LandscapeLeft ||
					this.deviceOrientation == DeviceOrientation.Portrait) &&
				(Input.deviceOrientation == DeviceOrientation.PortraitUpsideDown ||
					Input.deviceOrientation == DeviceOrientation.LandscapeRight ||
					Input.deviceOrientation == DeviceOrientation.LandscapeLeft ||
					Input.deviceOrientation == DeviceOrientation.Portrait))
			{
				needsLayout = true;
			}
			
			this.deviceOrientation = Input.deviceOrientation;
		}

		// -----------------------------------------------------

		if(this.topGraphNumberLinkProperty != null && this.topGraphNumberLinkProperty.Data != null)
		{
			// A full layout is requested only when the readout switches between empty and
			// non-empty. For example, "" to "72" triggers one, while "72" to "73" does not.
			if(!String.IsNullOrEmpty(this.topNumberText.Text) != !String.IsNullOrEmpty(this.topGraphNumberLinkProperty.Data))
			{
				needsLayout = true;
			}

			this.topNumberText.Text = this.topGraphNumberLinkProperty.Data;
		}

		// For properties other than SecondsPerBreath, the readout shows the property's Data string
		// as is.
		if(this.bottomGraphNumberLinkPropertyEnum != UtilLinkProperty.SecondsPerBreath && this.bottomGraphNumberLinkProperty != null && this.bottomGraphNumberLinkProperty.Data != null)
		{
			if(!String.IsNullOrEmpty(this.bottomNumberText.Text) != !String.IsNullOrEmpty(this.bottomGraphNumberLinkProperty.Data))
			{
				needsLayout = true;
			}

			this.bottomNumberText.Text = this.bottomGraphNumberLinkProperty.Data;
		}

		// For SecondsPerBreath, the numeric result is formatted by ActiveUser, which follows the
		// user's breaths-per-minute setting.
		if (this.bottomGraphNumberLinkPropertyEnum == UtilLinkProperty.SecondsPerBreath && this.bottomGraphNumberLinkProperty != null && this.bottomGraphNumberLinkProperty.NonRangedResult != null) {
			string newText = ActiveUser.instance.GetBPMStringIfNeeded(this.bottomGraphNumberLinkProperty.NonRangedResult.Value);
			string currentText = this.bottomNumberText.Text;
			this.bottomNumberText.Text = newText;
			if (!String.IsNullOrEmpty(currentText) != !String.IsNullOrEmpty(newText)) {
				needsLayout = true;
			} else if (this.showBottomPacer && !this.needsLayout && this.bottomNumberUnitsText.MaximalWidth != null && currentText != newText) {
				var bottomNumberTextScreenRect = bottomNumberText.ScreenRect;
				bottomNumberUnitsText.MaximalWidth = bottomNumberTextScreenRect.x;
				Vector2 newBottomNumberUnitsTextPixelOffset = bottomNumberUnitsText.PixelOffset;
				newBottomNumberUnitsTextPixelOffset.x = bottomNumberTextScreenRect.x;
				bottomNumberUnitsText.PixelOffset = newBottomNumberUnitsTextPixelOffset;
			}
		}

		// The user switched between seconds per breath and breaths per minute, so the unit label
		// must follow.
		if (this.isSecondsPerBreath != !ActiveUser.instance.IsBreathsPerMinute) {
			this.isSecondsPerBreath = !ActiveUser.instance.IsBreathsPerMinute;

			if (this.bottomGraphNumberLinkPropertyEnum == UtilLinkProperty.SecondsPerBreath) {
				this.bottomNumberUnitsText.Text = ActiveUser.instance.GetSecondsPerBreathLabel();
			}
		}

		// The same check guards Layout in GUIRect, VisibleHeightPercent and
		// SliderGraphVacantAreaScreenRect. The size is stored and the flag cleared before Layout
		// runs.
		if (this.screenWidth != Screen.Width ||
			this.screenHeight != Screen.Height ||
			this.needsLayout) {

			screenWidth = Screen.Width;
			screenHeight = Screen.Height;
			this.needsLayout = false;
			Layout();
		}

		// -----------------------------------------------------
		
		if (this.genericLinkPropertyProviderRegistry != null && this.sessionManager != null) {
			// Adds accumulators for providers that carry a PercentToTarget property but had no
			// entry yet. Providers without that property are skipped.
			foreach (var reg in genericLinkPropertyProviderRegistry) {
				PercentToTargetSessionData percentToTargetSessionData = null;
				percentToTargetSessionDataEntries.TryGetValue(reg.FeedbackClassName, out percentToTargetSessionData);
				if (percentToTargetSessionData == null) {
					var percentToTargetLinkProp = reg.LinkPropertyProvider.FindLinkProperty(GenericLinkProperty.PercentToTarget);
					if (percentToTargetLinkProp == null) {
						continue;
					}

					percentToTargetSessionData = new PercentToTargetSessionData() {
						LinkProperty = percentToTargetLinkProp
					};
					percentToTargetSessionDataEntries.Add(reg.FeedbackClassName, percentToTargetSessionData);

					// If the current feedback's provider appears only now, its new accumulator
					// becomes the current one.
					if (this.currentPercentToTargetSessionData == null && feedback == reg.FeedbackClassName) {
						this.currentPercentToTargetSessionData = percentToTargetSessionData;
					}
				}
			}

			// Averaging is per frame and runs only while recording. A frame without a ranged
			// result still counts, as zero. For example, 0.5, none, 1.0 gives Sum 1.5 over 3
			// frames, so 50%.
			if (sessionManager.CurrentSession != null && sessionManager.CurrentSession.Status == SessionStatus.Recording) {
				foreach (var ptt in this.percentToTargetSessionDataEntries) {
					if (ptt.Value.LinkProperty.RangedResult != null) {
						ptt.Value.Sum += ptt.Value.LinkProperty.RangedResult.Value;
					}
					ptt.Value.SumDivider += 1;
				}
			}
		}
		
		if (this.sliderGraph.AverageLabelEnabled && this.currentPercentToTargetSessionData != null) {
			if (this.currentPercentToTargetSessionData.SumDivider > 0) {
				// The session average is clamped to 0..1 before being shown as a percent, so 1.234
				// displays as "100%".
				var percent = Mathf.Clamp01(this.currentPercentToTargetSessionData.Sum / this.currentPercentToTargetSessionData.SumDivider) * 100;
				// RoundToInt rounds halves to the even integer, so 87.5 shows as "88%" and 86.5 as
				// "86%".
				this.sliderGraph.AverageLabelText = Mathf.RoundToInt(percent).ToString() + "%";
				this.sliderGraph.DynamicLabelsLayout();
			}
		}

		this.UpdateSliderGraphSessionTimeLabel();

		if (this.showBottomPacer && this.CanOpenBreathPacerControlPanel) {
			Vector2? tapCoords = null;
			
			if (Input.touchSupported) {
				// Touch controls
				if(Input.touchCount == 1)
				{
					Touch touch = Input.GetTouch(0);
					if(touch.phase == TouchPhase.Ended)
					{
						tapCoords = touch.position;
					}
				}
			} else {
				// Mouse controls because there's no touch screen available
				if(Input.GetMouseButtonUp(0))
				{
					// Without a touch screen, a left-button release counts as a tap.
					tapCoords = TeldeTix.Screen.Input.MousePosition;
				}
			}
			
			if(tapCoords != null)
			{
				// numbersBackgroundTextureRect is top-down. Flipping y back gives bottom-up
				// coordinates, matching touch positions, and halving the height keeps the lower
				// half, where the bottom readout sits.
				Rect controlTapRect = numbersBackgroundTextureRect;
				controlTapRect.y = Screen.Height - controlTapRect.yMax;
				controlTapRect.height /= 2;
				if (controlTapRect.Contains(tapCoords.Value)){
					BreathPacerControlPanel.Open();
				}
			}
		}
	}

	/// <summary>
	/// Keyed by feedback class name. The GenericLinkPropertyProviderRegistry setter rebuilds it,
	/// and Update adds to it.
	/// </summary>
	private Dictionary<string, PercentToTargetSessionData> percentToTargetSessionDataEntries = new Dictionary<string, PercentToTargetSessionData>();
	/// <summary>
	/// Running average of a PercentToTarget property: Sum of results over SumDivider counted
	/// frames.
	/// </summary>
	private class PercentToTargetSessionData {
		public float Sum { get; set; }
		public int SumDivider { get; set; }
		public ILinkProperty LinkProperty { get; set; }
	}

	// -----------------------------------------------------
	public bool CanOpenBreathPacerControlPanel { get; set; }

	/// <summary>
	/// Rebuilds every rect from the current screen and then applies the full VisibleHeightPercent
	/// offset. Rects are computed bottom-up and flipped to GUI coordinates where they are stored
	/// for drawing.
	/// </summary>
	void Layout()
	{
		// Screens below 1024 in width or 768 in height, in either dimension, get the smaller font
		// set.
		if(Screen.Width < 1024 || Screen.Height < 768)
		{
			plusMinusButtonStyle.font = Calc.DefaultFontProvider.GetFont(Screen.AdjustFontSize(20));
			this.topNumberText.MaximalFontSize = Screen.AdjustFontSize(21);
			this.bottomNumberText.MaximalFontSize = Screen.AdjustFontSize(21);
		}
		else
		{
			plusMinusButtonStyle.font = Calc.DefaultFontProvider.GetFont(Screen.AdjustFontSize(28));
			this.topNumberText.MaximalFontSize = Screen.AdjustFontSize(30);
			this.bottomNumberText.MaximalFontSize = Screen.AdjustFontSize(30);
		}
		
		WindowLayout.OnWindowResize();
		int extraWidthPortrait = WindowLayout.GetExtraWidth();
		int standardWidth = WindowLayout.GetStandardWidth();
		int standardHeight = Screen.Height;

		// In landscape the strip height is based on the standard height; otherwise the full screen
		// height is used.
		if (Screen.AspectRatio > 1){
			standardHeight = WindowLayout.GetStandardHeight();
		}

		// Numbers box at the origin. For example, a standard width of 1024 and height of 768 give
		// floor(126.976) = 126 by floor(153.6) = 153.
		Rect numbersTextureRectSize = new Rect(
			0,
			0,
			Mathf.Floor(numbersPercentX * standardWidth),
			Mathf.Floor(numbersPercentY * standardHeight));

		// Portrait or square screens get a shorter strip; for example, 0.2 × 1024 = 204 becomes
		// 113.3.
		if (Screen.AspectRatio <= 1) {
			numbersTextureRectSize.height /= 1.8f;
		}

		float graphsPercentX = 1 - numbersPercentX - hrvPercentX;
		float graphsX = graphsPercentX * standardWidth;


		Rect graphsTextureRect;
		// The graph area starts right of the numbers box and takes the extra width WindowLayout
		// reports on top of its 0.505 share.
		graphsTextureRect = new Rect(
			numbersTextureRectSize.width,
			numbersTextureRectSize.y,
			Mathf.Floor(graphsX + extraWidthPortrait),
			numbersTextureRectSize.height);

		this.graphBackgroundTextureRect= graphsTextureRect;
		// Flip to GUI coordinates. With a screen height of 768, y 0 and height 153, the GUI y is
		// 615, so the strip hugs the bottom of the screen.
		this.graphBackgroundTextureRect.y = Screen.Height - (graphsTextureRect.y + graphsTextureRect.height);


		this.graphGrid.graphRect = graphsTextureRect;
		// Four grid rows with the pacer, two without.
		if(this.showBottomPacer){
			this.graphGrid.boxSize = graphsTextureRect.height / 4;
		} else {
			this.graphGrid.boxSize = graphsTextureRect.height / 2;
		}

		if (this.showBottomPacer) {
			// With the pacer, the bottom graph takes the lower half of the graph area and the top
			// graph the upper half, starting at the bottom graph's height. The bottom graph must
			// be laid out first.
			this.bottomGraph.graphRect = graphsTextureRect;
			this.bottomGraph.graphRect.height = graphsTextureRect.height / 2;
			this.bottomGraph.LayoutAll();
		}

		if (this.showBottomPacer) {
			this.topGraph.graphRect = graphsTextureRect;
			this.topGraph.graphRect.y = this.bottomGraph.graphRect.height;
			this.topGraph.graphRect.height = this.bottomGraph.graphRect.height;
			this.topGraph.LayoutAll();
		} else {
			this.topGraph.graphRect = graphsTextureRect;
			this.topGraph.LayoutAll();
		}

		// The slider fills everything right of the graphs up to the screen edge, whatever the
		// leftover width is.
		this.sliderGraph.hrvRect = new Rect(graphsTextureRect.x + graphsTextureRect.width, numbersTextureRectSize.y,
		                                    Screen.Width - graphsTextureRect.x - graphsTextureRect.width, numbersTextureRectSize.height);
		this.sliderGraph.LayoutAll();

		this.numbersBackgroundTextureRect = numbersTextureRectSize;
		this.numbersBackgroundTextureRect.y = Screen.Height - (numbersTextureRectSize.y + numbersTextureRectSize.height);

		Rect numbersRect = numbersTextureRectSize;

		// With the pacer, numbersRect becomes the upper half of the box, the top readout's area;
		// the bottom readout uses the lower half further down.
		if (this.showBottomPacer) {
			numbersRect.height /= 2;
			numbersRect.y += numbersRect.height;
		}

		// -----------------------------------------------------

		if(this.topGraphNumberOverlay != null)
		{
			// The overlay is rendered inside a GUI group, so its space is given at the origin, in
			// group-local coordinates, and covers only the top readout's half.
			Rect overlayVacantSpace = this.numbersBackgroundTextureRect;
			overlayVacantSpace.position = Vector2.zero;

			if (this.showBottomPacer) {
				overlayVacantSpace.height /= 2;
			}

			// The overlay may report a rect as wide as the numbers box plus the graph. It is
			// clamped back into the vacant space, and the largest strip left beside it is kept for
			// the top readout.
			Rect overlayRect = this.topGraphNumberOverlay.Layout(overlayVacantSpace, new Vector2(overlayVacantSpace.width + graphsTextureRect.width, overlayVacantSpace.height));

			if(overlayRect.x < overlayVacantSpace.x)
			{
				overlayRect.x = overlayVacantSpace.x;
			}
			// -----------------------------------------------------
			if(overlayRect.xMax > overlayVacantSpace.xMax)
			{
				overlayRect.xMax = overlayVacantSpace.xMax;
			}
			// -----------------------------------------------------
			if(overlayRect.y < overlayVacantSpace.y)
			{
				overlayRect.y = overlayVacantSpace.y;
			}
			// -----------------------------------------------------
			if(overlayRect.yMax > overlayVacantSpace.yMax)
			{
				overlayRect.yMax = overlayVacantSpace.yMax;
			}

			var vacantSpace = BottomGraphsManager.GetVacantSpace(overlayVacantSpace, overlayRect);

			// GUI coordinates.
			vacantSpace.y = overlayVacantSpace.yMax - vacantSpace.yMax;

			overlayVacantSpace = vacantSpace;

			// The top readout is moved and shrunk into that leftover strip, offset from its
			// previous origin.
			numbersRect.width = overlayVacantSpace.width;
			numbersRect.height = overlayVacantSpace.height;
			// -----------------------------------------------------
			numbersRect.x += overlayVacantSpace.x;
			numbersRect.y += overlayVacantSpace.y;
		}

		// -----------------------------------------------------
		float numbersRightMargin = numbersTextureRectSize.width * numbersRightMarginPercent;

		this.topNumberUnitsText.WordWrap = false;
		this.topNumberUnitsText.MaximalWidth = null;
		// Each layout starts from the unwrapped single-line unit label.
		var topNumberTopMargin = Screen.ScalePixelsY(6);

		string[] TopNumberTexts;
		// Candidate unit labels go full first, then short. Without any label the list is a single
		// empty string, so TopNumberTexts[0] below always exists.
		if(this.topGraphNumberLinkProperty != null &&
			(this.topGraphNumberLinkProperty.Label != null || this.topGraphNumberLinkProperty.ShortLabel != null))
		{
			if(this.topGraphNumberLinkProperty.Label == null)
			{
				TopNumberTexts = new String[] { this.topGraphNumberLinkProperty.ShortLabel };
			}
			else if(this.topGraphNumberLinkProperty.ShortLabel == null)
			{
				TopNumberTexts = new String[] { this.topGraphNumberLinkProperty.Label };
			}
			else
			{
				TopNumberTexts = new String[] { this.topGraphNumberLinkProperty.Label, this.topGraphNumberLinkProperty.ShortLabel };
			}
		}
		else
		{
			TopNumberTexts = new String[] { String.Empty };
		}

		// Tries each candidate and stops at the first whose unit label fits right of numbersRect's
		// left edge. If none fits, the last one tried stays set until the fallback below.
		for (int topNumberTextIndex = 0; topNumberTextIndex < TopNumberTexts.Length; topNumberTextIndex++) {
			topNumberUnitsText.Text = TopNumberTexts[topNumberTextIndex];

			if (this.showBottomPacer) {
				topNumberUnitsText.Anchor = TextAnchor.LowerRight;
				topNumberText.Anchor = TextAnchor.LowerRight;

				// With the pacer, the unit label sits at the top margin and the number is stacked
				// on top of it at the same right edge.
				this.topNumberUnitsText.PixelOffset = new Vector2(numbersRect.xMax - numbersRightMargin, numbersRect.y + topNumberTopMargin);
				this.topNumberText.PixelOffset = new Vector2(numbersRect.xMax - numbersRightMargin, this.topNumberUnitsText.PixelOffset.y + this.topNumberUnitsText.Size.y);
			} else {
				topNumberUnitsText.Anchor = TextAnchor.LowerRight;
				topNumberText.Anchor = TextAnchor.UpperRight;

				var vacantSpace = numbersRect;
				// Without the pacer, the number and unit label are centered as a pair on
				// numbersRect's center line, inside the right margin.
				vacantSpace.height = this.topNumberUnitsText.Size.y + this.topNumberText.Size.y;
				vacantSpace.y = numbersRect.center.y - vacantSpace.height / 2;
				vacantSpace.width -= numbersRightMargin;

				this.topNumberText.PixelOffset = new Vector2(vacantSpace.xMax, vacantSpace.yMax);
				this.topNumberUnitsText.PixelOffset = new Vector2(vacantSpace.xMax, vacantSpace.y);
			}

			if (this.topNumberUnitsText.ScreenRect.x >= numbersRect.x) {
				break;
			}
		}

		// Fallback when the label still overflows left or below: the full label wraps into the
		// width left of the number, and both are centered on numbersRect's middle with MiddleRight
		// anchors.
		if(this.topNumberUnitsText.ScreenRect.x < numbersRect.x || this.topNumberUnitsText.ScreenRect.y < numbersRect.y)
		{
			this.topNumberUnitsText.Text = TopNumberTexts[0];

			this.topNumberUnitsText.WordWrap = true;
			this.topNumberUnitsText.MaximalWidth = this.topNumberText.ScreenRect.x - numbersTextureRectSize.x;
			this.topNumberUnitsText.PixelOffset = new Vector2(this.topNumberText.ScreenRect.x, numbersRect.center.y);
			this.topNumberText.PixelOffset = new Vector2(this.topNumberText.PixelOffset.x, this.topNumberUnitsText.PixelOffset.y);

			this.topNumberUnitsText.Anchor = TextAnchor.MiddleRight;
			this.topNumberText.Anchor = TextAnchor.MiddleRight;
		}

		// -----------------------------------------------------

		if (this.showBottomPacer) {
			this.bottomNumberText.Anchor = TextAnchor.LowerRight;

			// The bottom readout uses the lower half of the box, measured from the box origin
			// rather than from numbersRect.
			if (this.bottomNumberUnitsText.Visible) {
				this.bottomNumberUnitsText.PixelOffset = new Vector2(
					numbersTextureRectSize.width - numbersRightMargin,
					topNumberTopMargin);
				this.bottomNumberText.PixelOffset = new Vector2(
					numbersTextureRectSize.width - numbersRightMargin,
					this.bottomNumberUnitsText.PixelOffset.y + this.bottomNumberUnitsText.Size.y);

				this.bottomNumberUnitsText.WordWrap = false;
				this.bottomNumberUnitsText.MaximalWidth = null;
				this.bottomNumberUnitsText.Anchor = TextAnchor.LowerRight;

				// Same fallback as for the top label: wrap left of the number, center at a quarter
				// of the box height (the middle of the lower half), and cap its height at half the
				// box.
				if (this.bottomNumberUnitsText.ScreenRect.x < numbersTextureRectSize.x || this.bottomNumberUnitsText.ScreenRect.y < numbersTextureRectSize.y) {
					this.bottomNumberUnitsText.WordWrap = true;
					this.bottomNumberUnitsText.MaximalWidth = this.bottomNumberText.ScreenRect.x - numbersTextureRectSize.x;
					this.bottomNumberUnitsText.PixelOffset = new Vector2(this.bottomNumberText.ScreenRect.x, numbersTextureRectSize.y + numbersTextureRectSize.height / 4);
					this.bottomNumberText.PixelOffset = new Vector2(this.bottomNumberText.PixelOffset.x, this.bottomNumberUnitsText.PixelOffset.y);

					this.bottomNumberUnitsText.Anchor = TextAnchor.MiddleRight;
					this.bottomNumberText.Anchor = TextAnchor.MiddleRight;

					this.bottomNumberUnitsText.MaximalHeight = numbersTextureRectSize.height / 2;
				}
			} else {
				// With the unit label hidden, the number alone takes the unit label's place at the
				// top margin.
				this.bottomNumberText.PixelOffset = new Vector2(
					numbersTextureRectSize.width - numbersRightMargin,
					topNumberTopMargin);
			}

			// -----------------------------------------------------
			if(this.topNumberText.ScreenRect.yMax > numbersRect.yMax)
			{
				this.topNumberText.MaximalHeight = numbersRect.yMax - this.topNumberText.ScreenRect.y;
			}
			// -----------------------------------------------------
			if(this.bottomNumberText.ScreenRect.yMax > numbersRect.y)
			{
				this.bottomNumberText.MaximalHeight = numbersRect.y - this.bottomNumberText.ScreenRect.y;
			}

			// -----------------------------------------------------

			Vector2 minusRectSize = this.plusMinusButtonStyle.CalcSize(new GUIContent("-"));
			Vector2 plusRectSize = this.plusMinusButtonStyle.CalcSize(new GUIContent("+"));

			// Both buttons share the larger size of the "-" and "+" glyphs, so they line up. Minus
			// starts at the left margin and plus directly follows it.
			Vector2 buttonSize = new Vector2(Mathf.Max(minusRectSize.x, plusRectSize.x), Mathf.Max(minusRectSize.y, plusRectSize.y));
			minusRect.width = buttonSize.x;
			minusRect.height = buttonSize.y;
			minusRect.x = numbersTextureRectSize.x + numbersRightMargin;
			// Vertically centered on the bottom number's top edge, flipped to GUI coordinates.
			minusRect.y = Screen.Height - (this.bottomNumberText.PixelOffset.y + this.bottomNumberText.Size.y) - minusRect.height / 2;

			plusRect = minusRect;
			plusRect.x = minusRect.x + minusRect.width;
		}
		
		// -----------------------------------------------------

		this.guiRect.height = graphsTextureRect.height;
		this.guiRect.y = Screen.Height - (graphsTextureRect.y + graphsTextureRect.height);
		this.guiRect.x = 0;
		this.guiRect.width = Screen.Width;

		// -----------------------------------------------------

		Vector2 pixelOffset = new Vector2(0, graphsTextureRect.height * (this.visibleHeightPercent - 1));
		this.currentPixelOffset = pixelOffset.y;
		this.ApplyPixelOffset(pixelOffset);
	}

	// -----------------------------------------------------

	private Color? contentColor = null;
	/// <summary>
	/// Null means no tint. The value is pushed to the children that already exist; Awake applies it
	/// to children created later.
	/// </summary>
	public Color? ContentColor
	{
		set
		{
			this.contentColor = value;

			if(this.sliderGraph != null)
			{
				this.sliderGraph.GUIColor = this.contentColor;
			}

			if(this.graphGrid != null)
			{
				this.graphGrid.ContentColor = this.contentColor;
			}

			if(this.topGraph != null)
			{
				this.topGraph.ContentColor = this.contentColor;
			}

			if(this.bottomGraph != null)
			{
				this.bottomGraph.ContentColor = this.contentColor;
			}
		}

		get
		{
			return this.contentColor;
		}
	}

	void OnGUI()
	{
		TeldeTix.Screen.GUI.LoadPixelMatrix();

		// Fixed GUI depth so the strip orders consistently against other OnGUI drawing.
		GUI.depth = 301;

		if(this.contentColor != null)
		{
			GUI.color = this.contentColor.Value;
		}

		// Background
		if(this.graphBackgroundTexture != null)
		{
			GUI.DrawTexture(this.graphBackgroundTextureRect, this.graphBackgroundTexture);
		}

		if(this.numbersBackgroundTexture != null)
		{
			GUI.DrawTexture(this.numbersBackgroundTextureRect, this.numbersBackgroundTexture);
		}

		
		this.topNumberText.Render();
		this.bottomNumberText.Render();
		this.topNumberUnitsText.Render();

		// A seconds-per-breath unit label is drawn only in landscape; other unit labels are always
		// drawn.
		if (this.bottomGraphNumberLinkPropertyEnum != UtilLinkProperty.SecondsPerBreath || Screen.Width > Screen.Height) {
			this.bottomNumberUnitsText.Render();
		}

		if(topGraphNumberOverlay != null)
		{
			// The group spans the numbers box plus the top graph's width, in its upper half when
			// the pacer is shown. This matches the local space Layout gave the overlay.
			Rect overlayRect = this.numbersBackgroundTextureRect;
			overlayRect.width = overlayRect.width + this.topGraph.graphRect.width;

			if (this.showBottomPacer) {
				overlayRect.height /= 2;
			}

			GUI.BeginGroup(overlayRect);
			this.topGraphNumberOverlay.Render();
			GUI.EndGroup();
		}
	}

	public Rect GUIRect
	{
		get
		{
			// Runs any pending layout first, so callers never get a stale rect.
			if(screenWidth != Screen.Width ||
				screenHeight != Screen.Height ||
				this.needsLayout) {

				screenWidth = Screen.Width;
				screenHeight = Screen.Height;
				this.needsLayout = false;
				Layout();
			}

			return this.guiRect;
		}
	}

	// -----------------------------------------------------

	void CheckGenericLinkProperties()
	{
		// A provider is looked up only when there is a registry and a non-empty feedback name.
		// Otherwise everything fed by generic properties is cleared.
		var LinkPropertyProvider = this.genericLinkPropertyProviderRegistry != null && !String.IsNullOrEmpty(this.feedback)
			? this.genericLinkPropertyProviderRegistry.GetLinkPropertyProviderForFeedback(this.feedback)
			: null;

		if(LinkPropertyProvider == null)
		{
			if(this.topGraph != null)
			{
				this.topGraph.errorLinkProp = null;

				// Graph data is reset only when a line property was actually bound, so repeated
				// clears keep the graph history.
				if(this.topGraph.linkProp != null)
				{
					this.topGraph.linkProp = null;
					this.topGraph.resetData();
				}
			}
			
			if(this.sliderGraph != null)
			{
				this.sliderGraph.linkProp = null;
			}
			
			this.topGraphNumberLinkProperty = null;
			
			if(this.topNumberText != null)
			{
				this.topNumberText.Text = String.Empty;
			}
			
			if(this.topNumberUnitsText != null)
			{
				this.topNumberUnitsText.Text = String.Empty;
			}
			
			
			if(this.sliderGraph != null)
			{
				this.sliderGraph.MaxLabelFullText = String.Empty;
				this.sliderGraph.MinLabelFullText = String.Empty;
				
				this.sliderGraph.MaxLabelShortenedText = String.Empty;
				this.sliderGraph.MinLabelShortenedText = String.Empty;
				
				if(this.sliderGraph.AverageLabelEnabled)
				{
					this.sliderGraph.AverageLabelText = String.Empty;
				}
			}

			// Only the current link is dropped; the accumulators in the dictionary keep their
			// sums.
			currentPercentToTargetSessionData = null;
		}
		else
		{
			if(this.topGraph != null)
			{
				this.topGraph.errorLinkProp = LinkPropertyProvider.FindLinkProperty(GenericLinkProperty.TopGraphLineError);

				var topGraphLineProp = LinkPropertyProvider.FindLinkProperty(GenericLinkProperty.TopGraphLine);

				// Data is reset only when the bound property object changes, so rebinding the same
				// instance keeps the plotted history.
				if(!object.ReferenceEquals(this.topGraph.linkProp, topGraphLineProp))
				{
					this.topGraph.linkProp = topGraphLineProp;
					this.topGraph.resetData();
				}
			}

			currentPercentToTargetSessionData = null;
			// TryGetValue leaves null on a miss, and a missing accumulator is created when the
			// provider has a PercentToTarget property.
			percentToTargetSessionDataEntries.TryGetValue(feedback, out currentPercentToTargetSessionData);
			if (currentPercentToTargetSessionData == null) {
				var percentToTargetLinkProp = LinkPropertyProvider.FindLinkProperty(GenericLinkProperty.PercentToTarget);
				if (percentToTargetLinkProp != null) {
					this.currentPercentToTargetSessionData = new PercentToTargetSessionData() {
						LinkProperty = percentToTargetLinkProp
					};
					percentToTargetSessionDataEntries.Add(feedback, currentPercentToTargetSessionData);
				}
			}

			if (this.sliderGraph != null && currentPercentToTargetSessionData != null) {
				this.sliderGraph.linkProp = this.currentPercentToTargetSessionData.LinkProperty;
			}
			
			this.topGraphNumberLinkProperty = LinkPropertyProvider.FindLinkProperty(GenericLinkProperty.TopGraphNumber);
			
			if(this.topNumberText != null)
			{
				// Cleared here and refilled by Update from the property's Data.
				this.topNumberText.Text = String.Empty;
			}
			
			if(this.topNumberUnitsText != null)
			{
				if(this.topGraphNumberLinkProperty != null)
				{
					this.topNumberUnitsText.Text = this.topGraphNumberLinkProperty.Label ?? String.Empty;
				}
				else
				{
					this.topNumberUnitsText.Text = String.Empty;
				}
			}
			
			if(this.sliderGraph != null)
			{
				// The slider's maximum and minimum labels come from the TargetLevel and
				// StartingLevel properties, with empty text when either is absent.
				var maximumLinkProp = LinkPropertyProvider.FindLinkProperty(GenericLinkProperty.TargetLevel);
				if(maximumLinkProp != null)
				{
					this.sliderGraph.MaxLabelFullText = maximumLinkProp.Label ?? String.Empty;
					this.sliderGraph.MaxLabelShortenedText = maximumLinkProp.ShortLabel ?? String.Empty;
				}
				else
				{
					this.sliderGraph.MaxLabelFullText = String.Empty;
					this.sliderGraph.MaxLabelShortenedText = String.Empty;
				}
				
				var minimumLinkProp = LinkPropertyProvider.FindLinkProperty(GenericLinkProperty.StartingLevel);
				if(minimumLinkProp != null)
				{
					this.sliderGraph.MinLabelFullText = minimumLinkProp.Label ?? String.Empty;
					this.sliderGraph.MinLabelShortenedText = minimumLinkProp.ShortLabel ?? String.Empty;
				}
				else
				{
					this.sliderGraph.MinLabelFullText = String.Empty;
					this.sliderGraph.MinLabelShortenedText = String.Empty;
				}
				
				if(this.sliderGraph.AverageLabelEnabled)
				{
					this.sliderGraph.AverageLabelText = String.Empty;
				}
			}
		}
	}

	void CheckUtilLinkProperties()
	{
		// The bottom graph's error line is always unbound; only the top graph uses one.
		if(this.utilLinkPropertyProvider == null)
		{
			if(this.bottomGraph != null)
			{
				this.bottomGraph.errorLinkProp = null;

				if(this.bottomGraph.linkProp != null)
				{
					this.bottomGraph.linkProp = null;
					this.bottomGraph.resetData();
				}
			}

			this.bottomGraphNumberLinkProperty = null;

			if(this.bottomNumberText != null)
			{
				this.bottomNumberText.Text = String.Empty;
			}
			
			// The seconds-per-breath unit label comes from ActiveUser and is left untouched here.
			if(this.bottomGraphNumberLinkPropertyEnum != UtilLinkProperty.SecondsPerBreath && this.bottomNumberUnitsText != null)
			{
				this.bottomNumberUnitsText.Text = String.Empty;
			}
		}
		else
		{
			if(this.bottomGraph != null)
			{
				this.bottomGraph.errorLinkProp = null;

				var breathPacerLinkProp = this.utilLinkPropertyProvider.FindLinkProperty(UtilLinkProperty.BreathPacer);
				if(!object.ReferenceEquals(this.bottomGraph.linkProp, breathPacerLinkProp))
				{
					this.bottomGraph.linkProp = breathPacerLinkProp;
					this.bottomGraph.resetData();
				}
			}

			// -----------------------------------------------------

			this.bottomGraphNumberLinkProperty = this.utilLinkPropertyProvider.FindLinkProperty(this.bottomGraphNumberLinkPropertyEnum);
			
			if(this.bottomNumberUnitsText != null && this.bottomGraphNumberLinkPropertyEnum != UtilLinkProperty.SecondsPerBreath)
			{
				if(this.bottomGraphNumberLinkProperty != null)
				{
					this.bottomNumberUnitsText.Text = this.bottomGraphNumberLinkProperty.Label ?? String.Empty;
				}
				else
				{
					this.bottomNumberUnitsText.Text = String.Empty;
				}
			}

			if(this.bottomNumberText != null)
			{
				this.bottomNumberText.Text = String.Empty;
			}
		}
	}

	public ILinkPropertyProviderRegistry<GenericLinkProperty> GenericLinkPropertyProviderRegistry
	{
		get
		{
			return this.genericLinkPropertyProviderRegistry;
		}
		
		set
		{
			this.genericLinkPropertyProviderRegistry = value;

			// Replacing the registry discards every accumulated sum and builds fresh entries for
			// providers that expose PercentToTarget.
			this.percentToTargetSessionDataEntries.Clear();
			currentPercentToTargetSessionData = null;

			if (this.genericLinkPropertyProviderRegistry != null) {
				foreach (var reg in genericLinkPropertyProviderRegistry) {
					var genericLinkProp = reg.LinkPropertyProvider.FindLinkProperty(GenericLinkProperty.PercentToTarget);
					if (genericLinkProp == null) {
						continue;
					}

					this.percentToTargetSessionDataEntries.Add(reg.FeedbackClassName, new PercentToTargetSessionData() {
						LinkProperty = genericLinkProp
					});
				}
			}
			
			// Rebinding uses the new registry and entries, so it must follow the rebuild above.
			this.CheckGenericLinkProperties();
		}
	}
	
	public ILinkPropertyProvider<UtilLinkProperty> UtilLinkPropertyProvider
	{
		get
		{
			return this.utilLinkPropertyProvider;
		}
		
		set
		{
			this.utilLinkPropertyProvider = value;
			
			this.CheckUtilLinkProperties();
		}
	}
	
	public void Pause()
	{
		// Idempotent. Before Awake the graphs are null, so only the flag is set, and Awake replays
		// it.
		if(this.isPaused == true)
		{
			return;
		}
		
		this.isPaused = true;
		
		if(this.topGraph != null)
		{
			this.topGraph.Pause();
		}
		
		if(this.bottomGraph != null)
		{
			this.bottomGraph.Pause();
		}
	}
	
	public void Resume()
	{
		if(!this.isPaused)
		{
			return;
		}
		
		this.isPaused = false;
		
		if(this.topGraph != null)
		{
			this.topGraph.Resume();
		}
		
		if(this.bottomGraph != null)
		{
			this.bottomGraph.Resume();
		}
	}

	public ISessionManager SessionManager {
		get {
			return this.sessionManager;
		}

		set {
			// Unsubscribes from the old manager before the swap so it no longer drives this
			// object.
			if (this.sessionManager != null) {
				this.sessionManager.CurrentSessionStatusChanged -= this.OnCurrentSessionStatusChanged;
			}
			this.sessionManager = value;

			// Sums are zeroed on every manager change, even when the new one is null.
			ZeroPercentToTargetSessionData();

			if (this.sessionManager != null) {
				this.sessionManager.CurrentSessionStatusChanged += this.OnCurrentSessionStatusChanged;

				if (this.sessionManager.CurrentSession != null) {
					this.CheckCurrentSession(this.sessionManager.CurrentSession.Status);
				} else {
					this.CheckCurrentSession(null);
				}
			} else {
				this.CheckCurrentSession(null);
			}
		}
	}

	private void OnCurrentSessionStatusChanged(TeldeTix.Session.ISession session, TeldeTix.Session.SessionStatus fromStatus, TeldeTix.Session.SessionStatus toStatus) {
		this.CheckCurrentSession(toStatus);
	}

	private void ZeroPercentToTargetSessionData() {
		foreach (var ptt in this.percentToTargetSessionDataEntries) {
			ptt.Value.Sum = 0;
			ptt.Value.SumDivider = 0;
		}
	}

	/// <summary>
	/// Null status, or no session, zeroes the sums and hides the session time label. New zeroes
	/// them too. Any other status keeps the sums, so the average carries across status changes
	/// within a session, and shows the time label.
	/// </summary>
	private void CheckCurrentSession(TeldeTix.Session.SessionStatus? sessionStatus) {
		if (sessionStatus == null) {
			ZeroPercentToTargetSessionData();

			if (this.sliderGraph != null) {
				this.sliderGraph.DisableSessionTimeLabel();
			}

			return;
		}

		if (sessionStatus == TeldeTix.Session.SessionStatus.New) {
			ZeroPercentToTargetSessionData();
		}

		if (this.sliderGraph != null) {
			if (sessionStatus != TeldeTix.Session.SessionStatus.New) {
				this.sliderGraph.SessionTimeLabelText = String.Empty;
				this.UpdateSliderGraphSessionTimeLabel(true);
			} else {
				this.sliderGraph.DisableSessionTimeLabel();
			}
		}
	}

	// -----------------------------------------------------

	float visibleHeightPercent = 1;
	public float VisibleHeightPercent
	{
		get
		{
			return this.visibleHeightPercent;
		}

		set
		{
			// Clamped to 0..1, and a value approximately equal to the current one is ignored and
			// raises no event.
			float clampedValue = Mathf.Clamp01(value);

			if(Mathf.Approximately(visibleHeightPercent, clampedValue))
			{
				return;
			}

			visibleHeightPercent = Mathf.Clamp01(value);

			// A pending layout already applies the full offset, so only that case skips the delta
			// step below.
			if(screenWidth != Screen.Width ||
				screenHeight != Screen.Height ||
				this.needsLayout) {
				
				screenWidth = Screen.Width;
				screenHeight = Screen.Height;
				this.needsLayout = false;
				Layout();
			}
			else
			{
				// Applies only the change. For a 150 px graph, going from 1 to 0.5 moves by -75,
				// and from 0.5 to 0 by -150 - (-75) = -75.
				Vector2 pixelOffset = new Vector2(0, this.guiRect.height * (this.visibleHeightPercent - 1));

				float currentPixelOffset = this.currentPixelOffset;
				this.currentPixelOffset =  pixelOffset.y;

				pixelOffset.y -= currentPixelOffset;

				this.ApplyPixelOffset(pixelOffset);
			}

			if(this.VisibleHeightPercentChanged != null)
			{
				this.VisibleHeightPercentChanged(this);
			}
		}
	}

	/// <summary>
	/// Adds a delta to every laid-out element. Graphs and text offsets are bottom-up, so y is
	/// added; the GUI-space rects run top-down, so y is subtracted. Bottom-pacer items move only
	/// when the pacer is shown, and LayoutChanged fires after every move.
	/// </summary>
	private void ApplyPixelOffset(Vector2 pixelOffset)
	{
		if(this.topGraph != null)
		{
			this.topGraph.ApplyOffset(pixelOffset);
		}

		if(this.showBottomPacer && this.bottomGraph != null)
		{
			this.bottomGraph.ApplyOffset(pixelOffset);
		}

		if(this.graphGrid != null)
		{
			// The grid exposes its rect directly, so it is shifted in place without a layout call.
			this.graphGrid.graphRect.x += pixelOffset.x;
			this.graphGrid.graphRect.y += pixelOffset.y;
		}

		if(this.sliderGraph != null)
		{
			this.sliderGraph.ApplyOffset(pixelOffset);
		}

		this.graphBackgroundTextureRect.x += pixelOffset.x;
		this.graphBackgroundTextureRect.y -= pixelOffset.y;

		this.numbersBackgroundTextureRect.x += pixelOffset.x;
		this.numbersBackgroundTextureRect.y -= pixelOffset.y;

		Vector2 offset = Vector2.zero;

		if(this.topNumberText != null)
		{
			offset = this.topNumberText.PixelOffset;
			offset.x += pixelOffset.x;
			offset.y += pixelOffset.y;
			this.topNumberText.PixelOffset = offset;
		}

		if(this.showBottomPacer && this.bottomNumberText != null)
		{
			offset = this.bottomNumberText.PixelOffset;
			offset.x += pixelOffset.x;
			offset.y += pixelOffset.y;
			this.bottomNumberText.PixelOffset = offset;
		}

		if(this.topNumberUnitsText != null)
		{
			offset = this.topNumberUnitsText.PixelOffset;
			offset.x += pixelOffset.x;
			offset.y += pixelOffset.y;
			this.topNumberUnitsText.PixelOffset = offset;
		}

		if(this.showBottomPacer && this.bottomNumberUnitsText != null)
		{
			offset = this.bottomNumberUnitsText.PixelOffset;
			offset.x += pixelOffset.x;
			offset.y += pixelOffset.y;
			this.bottomNumberUnitsText.PixelOffset = offset;
		}

		this.guiRect.x += pixelOffset.x;
		this.guiRect.y -= pixelOffset.y;

		this.plusRect.x += pixelOffset.x;
		this.plusRect.y -= pixelOffset.y;

		this.minusRect.x += pixelOffset.x;
		this.minusRect.y -= pixelOffset.y;

		if(this.LayoutChanged != null)
		{
			this.LayoutChanged(this);
		}
	}

	// -----------------------------------------------------

	public void ClearLineGraphs()
	{
		// Clears plotted data but keeps the bound link properties.
		if(this.topGraph != null)
		{
			this.topGraph.resetData();
		}

		if(this.bottomGraph != null)
		{
			this.bottomGraph.resetData();
		}
	}
	
	void OnEnable()
	{
		if(this.topGraph != null)
		{
			this.topGraph.enabled = true;
		}

		if(this.bottomGraph != null)
		{
			// The bottom graph and its texts come back only when the pacer is shown. The unit
			// label also needs CanShowBottomGraphNumberUnitsText.
			this.bottomGraph.enabled = this.showBottomPacer;
		}

		if(this.graphGrid != null)
		{
			this.graphGrid.enabled = true;
		}

		if(this.sliderGraph != null)
		{
			this.sliderGraph.Visible = true;
		}

		if(this.topNumberText != null)
		{
			this.topNumberText.Visible = true;
		}

		if(this.bottomNumberText != null)
		{
			this.bottomNumberText.Visible = this.showBottomPacer;
		}

		if(this.topNumberUnitsText != null)
		{
			this.topNumberUnitsText.Visible = true;
		}

		if(this.bottomNumberUnitsText != null)
		{
			this.bottomNumberUnitsText.Visible = this.showBottomPacer && this.canShowBottomGraphNumberUnitsText;
		}

		// Visibility changes alter the layout, so a new one is requested for the next Update.
		this.needsLayout = true;

		if (this.showBottomPacer) {
			this.numbersBackgroundTexture = Resources.Load("Mobile/Textures/numbers_bg") as Texture;
		} else {
			this.numbersBackgroundTexture = Resources.Load("Mobile/Textures/single_number_bg") as Texture;
		}

		if(this.EnablednessChanged != null)
		{
			this.EnablednessChanged(this);
		}
	}
	
	/// <summary>
	/// Hides every child regardless of the pacer setting; OnEnable restores the right subset.
	/// </summary>
	void OnDisable()
	{
		if(this.topGraph != null)
		{
			this.topGraph.enabled = false;
		}
		
		if(this.bottomGraph != null)
		{
			this.bottomGraph.enabled = false;
		}
		
		if(this.graphGrid != null)
		{
			this.graphGrid.enabled = false;
		}

		if(this.sliderGraph != null)
		{
			this.sliderGraph.Visible = false;
		}

		if(this.topNumberText != null)
		{
			this.topNumberText.Visible = false;
		}
		
		if(this.bottomNumberText != null)
		{
			this.bottomNumberText.Visible = false;
		}

		if(this.topNumberUnitsText != null)
		{
			this.topNumberUnitsText.Visible = false;
		}
		
		if(this.bottomNumberUnitsText != null)
		{
			this.bottomNumberUnitsText.Visible = false;
		}
		
		if(this.EnablednessChanged != null)
		{
			this.EnablednessChanged(this);
		}
	}
	
	public bool ShowBottomPacer
	{
		get
		{
			return this.showBottomPacer;
		}
		
		set
		{
			if(this.showBottomPacer == value)
			{
				return;
			}

			this.showBottomPacer = value;

			// While disabled, only the flag is stored, and OnEnable applies it when the object is
			// enabled again.
			if(this.enabled == false)
			{
				return;
			}

			if(this.bottomGraph != null)
			{
				this.bottomGraph.enabled = this.showBottomPacer;
			}

			if(this.bottomNumberText != null)
			{
				this.bottomNumberText.Visible = this.showBottomPacer;
			}
			
			if(this.bottomNumberUnitsText != null)
			{
				this.bottomNumberUnitsText.Visible = this.showBottomPacer && this.canShowBottomGraphNumberUnitsText;
			}
			
			this.needsLayout = true;
			
			if (this.showBottomPacer) {
				this.numbersBackgroundTexture = Resources.Load("Mobile/Textures/numbers_bg") as Texture;
			} else {
				this.numbersBackgroundTexture = Resources.Load("Mobile/Textures/single_number_bg") as Texture;
			}
		}
	}
	
	public string Feedback
	{
		get
		{
			return this.feedback;
		}
		
		set
		{
			// An unchanged name does nothing, so re-setting the same feedback keeps the bound
			// properties and graph data.
			if(this.feedback == value)
			{
				return;
			}
			
			this.feedback = value;
			
			// Both property sets are rebound and their readouts cleared, and Update refills them.
			this.CheckUtilLinkProperties();
			this.CheckGenericLinkProperties();
			this.UpdateSliderGraphSessionTimeLabel(false);
			
			this.needsLayout = true;
		}
	}
	
	public IOverlay TopGraphNumberOverlay
	{
		set
		{
			this.topGraphNumberOverlay = value;
			
			// The overlay reshapes the top readout's area, so layout is redone.
			this.needsLayout = true;
		}
		
		get
		{
			return this.topGraphNumberOverlay;
		}
	}
	
	/// <summary>
	/// Returns the largest of four strips around innerRect inside outerRect: left, below its y,
	/// right, and past its yMax. For example, an outer rect of 0,0,100,50 and an inner rect of
	/// 60,0,40,50 give areas 3000, 0, 0 and 0, so the left strip wins.
	/// </summary>
	private static Rect GetVacantSpace(Rect outerRect, Rect innerRect)
	{
		Rect[] spaces = { 
			new Rect(outerRect.x, outerRect.y, 
			         innerRect.x - outerRect.x, outerRect.height),
			
			new Rect(outerRect.x, outerRect.y, 
			         outerRect.width, innerRect.y - outerRect.y),
			
			new Rect(innerRect.xMax, outerRect.y,
			         outerRect.xMax - innerRect.xMax, outerRect.height),
			
			new Rect(outerRect.x, innerRect.yMax,
			         outerRect.width, outerRect.yMax - innerRect.yMax)
		};

		float vacantSpaceArea = 0;
		// Ties keep the earlier strip. If no strip has positive area, the last one is returned;
		// negative sizes give negative areas and are never chosen.
		int vacantSpaceIndex = spaces.Length - 1;
		
		for(int i = 0; i < spaces.Length; i++)
		{
			float area = spaces[i].width * spaces[i].height;
			
			if(vacantSpaceArea < area)
			{
				vacantSpaceArea = area;
				vacantSpaceIndex = i;
			}
		}

		return spaces[vacantSpaceIndex];
	}

	private void UpdateSliderGraphSessionTimeLabel(bool force = false)
	{
	}

	void OnDestroy()
	{
		// Detaches from the session manager and clears the singleton, so neither keeps pointing at
		// this destroyed object.
		if (this.sessionManager != null) {
			this.sessionManager.CurrentSessionStatusChanged -= this.OnCurrentSessionStatusChanged;
		}
		BottomGraphsManager.instance = null;
	}

	// -----------------------------------------------------

	public Rect SliderGraphVacantAreaScreenRect
	{
		get
		{
			// Without a slider, an empty rect at the origin is returned.
			Rect rect = new Rect();

			if(this.sliderGraph != null)
			{
				if(screenWidth != Screen.Width ||
					screenHeight != Screen.Height ||
					this.needsLayout) {
				
					screenWidth = Screen.Width;
					screenHeight = Screen.Height;
					this.needsLayout = false;
					Layout();
				}

				rect = this.sliderGraph.VacantAreaScreenRect;
			}

			return rect;
		}
	}

	// -----------------------------------------------------
    public TeldeTix.Links.Enumeration.UtilLinkProperty BottomGraphLinkProperty
    {
		get
		{
			return this.bottomGraphNumberLinkPropertyEnum;
		}
		
		set
		{
			if(this.bottomGraphNumberLinkPropertyEnum == value)
			{
				return;
			}
			
			this.bottomGraphNumberLinkPropertyEnum = value;
			
			// Switching to SecondsPerBreath sets the unit label from ActiveUser right away. The
			// rest mirrors CheckUtilLinkProperties without touching the bottom graph's line.
			if(this.bottomNumberUnitsText != null && this.bottomGraphNumberLinkPropertyEnum == UtilLinkProperty.SecondsPerBreath)
			{
				this.bottomNumberUnitsText.Text = ActiveUser.instance.GetSecondsPerBreathLabel();
			}

			if(this.utilLinkPropertyProvider == null)
			{
				this.bottomGraphNumberLinkProperty = null;

				if(this.bottomNumberText != null)
				{
					this.bottomNumberText.Text = String.Empty;
				}
				
				if(
				   this.bottomGraphNumberLinkPropertyEnum != UtilLinkProperty.SecondsPerBreath && 
				   this.bottomNumberUnitsText != null)
				{
					this.bottomNumberUnitsText.Text = String.Empty;
				}
			}
			else
			{
				this.bottomGraphNumberLinkProperty = this.utilLinkPropertyProvider.FindLinkProperty(this.bottomGraphNumberLinkPropertyEnum);
				
				if(this.bottomNumberUnitsText != null && this.bottomGraphNumberLinkPropertyEnum != UtilLinkProperty.SecondsPerBreath)
				{
					if(this.bottomGraphNumberLinkProperty != null)
					{
						this.bottomNumberUnitsText.Text = this.bottomGraphNumberLinkProperty.Label ?? String.Empty;
					}
					else
					{
						this.bottomNumberUnitsText.Text = String.Empty;
					}
				}

				if(this.bottomNumberText != null)
				{
					this.bottomNumberText.Text = String.Empty;
				}
			}
		}
	}

	public bool CanShowBottomGraphNumberUnitsText
	{
		get
		{
			return this.canShowBottomGraphNumberUnitsText;
		}
		
		set
		{
			if(this.canShowBottomGraphNumberUnitsText == value)
			{
				return;
			}
			
			this.canShowBottomGraphNumberUnitsText = value;
			
			// While disabled, only the flag is stored; OnEnable combines it with the pacer
			// setting.
			if(this.enabled == false)
			{
				return;
			}
			
			if(this.bottomNumberUnitsText != null)
			{
				this.bottomNumberUnitsText.Visible = this.showBottomPacer && this.canShowBottomGraphNumberUnitsText;
			}
			
			this.needsLayout = true;
		}
	}

	/// <summary>
	/// Default true, so the bottom unit label shows whenever the pacer does.
	/// </summary>
	private bool canShowBottomGraphNumberUnitsText = true;
    
	// -----------------------------------------------------
}
