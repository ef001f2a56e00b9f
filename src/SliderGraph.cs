/*
 * Draws a horizontal slider whose dot tracks a linked ranged value, together with min, max,
 * average, session time, remaining time and middle text labels. Rects are kept with y measured
 * upward from the screen bottom and are flipped to GUI coordinates only when drawn;
 * hrvBackgroundRect is the exception and is stored already flipped. LayoutAll places the fixed
 * pieces from hrvRect and texture aspect ratios, and DynamicLabelsLayout places the optional
 * labels. Update moves the dot only when the value changes. The average, session time and
 * remaining time labels are created lazily by their text setters and dropped by their Disable
 * methods.
 */
using UnityEngine;
using TeldeTix;
using TeldeTix.Localization;
using TeldeTix.Mobile;
using TeldeTix.Links;

[AddComponentMenu("TeldeTix/Mobile/GUI/HR/HR Slider")]
public class SliderGraph : MonoBehaviour
{
	public float valueMin = 0.0f;
	public float valueMax = 1.0f;
	
	private Rect hrvBackgroundRect = new Rect(0, 0, 0, 0);
	private Rect sliderRect = new Rect(0, 0, 0, 0);
	private Rect dotRect = new Rect(0, 0, 0, 0);
	private float currentValue = 0.0f;
	/// <summary>
	/// A start value that differs from the usual values forces the first Update to position the
	/// dot.
	/// </summary>
	private float lastValue = -0.1f;
	private bool paused = false;
	
	// hrv graphics
	private Texture hrvBackground;
	private Texture hrvBar;
	private Texture hrvDot;
	
	private TeldeTix.GUIText hrvMin, hrvMax, hrvAverage, hrvSessionTime, sessionTimeRemain;
	
	public Rect hrvRect = new Rect (650, 0, 400, 150);
	public float hrvBarPercent = 0.5f;
	public float hrvDotPercent = 0.16f;
	
	private float opacity = 1.0f;
	public float targetOpacity = 1.0f;
	public Texture opacityCover;

	public ILinkProperty linkProp = null;
    
    private GUIStyle middleLabelStyle = new GUIStyle();
    private TeldeTix.Localization.String middleLabel = (string)null;
    private Rect middleLabelRect;

    /// <summary>
    /// The shortened text is shown only when the full min and max texts overlap.
    /// </summary>
    struct Label
    {
        public string FullText;
        public string ShortenedText;
    }

    private Label minLabel, maxLabel;
	
	protected bool visible = true;
	
	void Awake (){
		// Going through the setter creates and styles the average label with empty text.
		AverageLabelText = string.Empty;

		hrvMax = new TeldeTix.GUIText();
		hrvMax.Anchor = TextAnchor.LowerRight;
		hrvMax.FontProvider = Calc.DefaultFontProvider;
        hrvMax.MaximalFontSize = TeldeTix.Screen.AdjustFontSize(12);
		hrvMax.Color = Color.white;
		
		hrvMin = new TeldeTix.GUIText();
		hrvMin.Anchor = TextAnchor.LowerLeft;
		hrvMin.FontProvider = Calc.DefaultFontProvider;
        hrvMin.MaximalFontSize = TeldeTix.Screen.AdjustFontSize(12);
        hrvMin.Color = Color.white;
		
		hrvBackground = Resources.Load<Texture>("Mobile/Textures/hrv_bg");
		hrvBar = Resources.Load("Mobile/Textures/hrv_bar") as Texture;
		hrvDot = Resources.Load("Mobile/Textures/hrv_dot") as Texture;
	}
	
	// Use this for initialization
	void Start () {
		LayoutAll();
        middleLabelStyle.font = Calc.DefaultFontProvider.GetFont(TeldeTix.Screen.AdjustFontSize(12));
        middleLabelStyle.normal.textColor = new Color(1,1,1,1);
        middleLabelStyle.alignment = TextAnchor.LowerCenter;
        middleLabel = string.Empty;
	}
	
	public void LayoutAll()
	{
		hrvBackgroundRect = hrvRect;
		hrvBackgroundRect.y = TeldeTix.Screen.Height - (hrvRect.y + hrvRect.height);
		
		// Width-to-height ratio of the bar texture, or 1 when it failed to load.
		float sliderRatio = (hrvBar == null) ? 1.0f : (float)hrvBar.width*1.0f / (float)hrvBar.height;
		float sliderWidth = hrvBarPercent*hrvRect.width;
		float sliderHeight = sliderWidth / sliderRatio;
		
		// The slider is centered in hrvRect. For a 400x150 hrvRect at x 650, a 0.5 bar percent and
		// a 400x40 texture, it is 200x20 at x 750 and y 65.
		sliderRect = new Rect(hrvRect.x + (hrvRect.width - sliderWidth)/2.0f, hrvRect.y + (hrvRect.height-sliderHeight)/2.0f, sliderWidth, sliderHeight);
		
		float dotRatio = (hrvDot == null) ? 1.0f : (float)hrvDot.width*1.0f / (float)hrvDot.height;
		float dotWidth = hrvDotPercent*hrvRect.width;
		float dotHeight = dotWidth / dotRatio;
		
		// The dot is vertically centered on the slider and starts at its left edge until Update
		// positions it.
		dotRect = new Rect(sliderRect.x, sliderRect.y + sliderRect.height/2.0f - dotHeight/2.0f, dotWidth, dotHeight);
		
		// Min, max and middle labels sit this far beyond the slider's far y edge, 30% of the
		// slider height.
		float min_max_y_move = sliderRect.height * 0.3f;
		
		hrvMin.PixelOffset = new Vector2(sliderRect.x, sliderRect.y + sliderRect.height + min_max_y_move);
		hrvMax.PixelOffset = new Vector2(sliderRect.x + sliderRect.width, sliderRect.y + sliderRect.height + min_max_y_move);

        // Runs after the min and max offsets are set, because the overlap test depends on them.
        CheckMinMaxLabels();

		Vector2 tmpTextSize = middleLabelStyle.CalcSize(new GUIContent(middleLabel.LocalizedValue));
		middleLabelRect = new Rect(sliderRect.x + sliderRect.width/2.0f - tmpTextSize.x/2.0f,
		                           sliderRect.y+sliderRect.height + min_max_y_move,
		                           tmpTextSize.x,
		                           tmpTextSize.y);

  		DynamicLabelsLayout();

		// The dot was just reset to the slider's left edge, so this makes the next Update
		// recompute its x.
		lastValue = -0.1f;
	}

  /// <summary>
  /// Positions the optional labels. The remaining time label is centered at 80% of hrvRect's
  /// height. Average and session time form one row whose width is the sum of both widths plus a 4
  /// px gap when both exist; the row is centered and then clamped inside hrvRect. With widths 80
  /// and 60 in a 400-wide hrvRect at x 650, the row is 144 wide starting at x 778. Labels created
  /// after this call get no offset until it runs again.
  /// </summary>
  public void DynamicLabelsLayout()
  {
    if (hrvAverage != null) {
      hrvAverage.MaximalHeight = hrvRect.height * 0.35f;
      hrvAverage.MaximalWidth = null;
    }
    if (sessionTimeRemain != null) {
      sessionTimeRemain.PixelOffset =
        new Vector2(
          hrvRect.x + (hrvRect.width - sessionTimeRemain.Size.x) / 2.0f,
          hrvRect.y + (hrvRect.height * 0.8f));
    }
    Rect r = new Rect();
    if (hrvAverage != null) {
      r.width += hrvAverage.Size.x;
      r.height = Mathf.Max(r.height, hrvAverage.Size.y);
    }
    if (hrvSessionTime != null) {
      if (r.width > 0) {
        r.width += TeldeTix.Screen.ScalePixelsY(4.0f);
      }
      r.width += hrvSessionTime.Size.x;
      r.height = Mathf.Max(r.height, hrvSessionTime.Size.y);
    }
    r.x = hrvRect.center.x - r.width / 2.0f;
    // The row's bottom edge lies at 40% of hrvRect's height.
    r.y = hrvRect.y + (hrvRect.height * 0.4f) - r.height;
    if (r.x < hrvRect.x) {
      r.x = hrvRect.x;
    }
    if (r.xMax > hrvRect.xMax) {
      // Setting xMax after the left clamp narrows the row instead of moving it.
      r.xMax = hrvRect.xMax;
    }
    if (hrvAverage != null) {
      // The average label is right-anchored, so this offset is its right edge.
      hrvAverage.PixelOffset = new Vector2(r.x + hrvAverage.Size.x, r.center.y);
    }
    if (hrvSessionTime != null) {
      if (hrvAverage != null) {
        // Session time starts where the average ends and may only use the space left in hrvRect.
        hrvSessionTime.MaximalWidth = hrvRect.xMax - hrvAverage.ScreenRect.xMax;
        hrvSessionTime.PixelOffset =
          new Vector2(hrvAverage.ScreenRect.xMax, r.center.y);
      } else {
        hrvSessionTime.PixelOffset = new Vector2(r.xMax - hrvSessionTime.Size.x, r.center.y);
      }
    }
  }

	// Update is called once per frame
	void Update () 
	{
		//opacity
		if(opacity != targetOpacity)
			opacity = Calc.TargetOpacity( opacity, targetOpacity );
					
        if (paused == true)
        {
            // don't do anything, which will keep the visuals
            // static in their current state
        }
        else
        {
		  // sets the current value from the linked property
            currentValue = (linkProp != null && linkProp.RangedResult != null) ? (float)linkProp.RangedResult : 0.0f;
    
		    if(lastValue != currentValue)
		    {
			    lastValue = currentValue;

			    // Normalized and clamped to [0,1]. With min 0, max 1 and a value of 0.25, a slider
			    // at x 750 that is 200 wide and a 64-wide dot, the dot lands at x 768, centered on
			    // the 25% mark.
			    float p = Mathf.Clamp01((currentValue - valueMin) / (valueMax - valueMin));
			    
			    dotRect.x = sliderRect.x + sliderRect.width * p - dotRect.width/2.0f;
		    }
        }	
	}

  public void Pause()
  {
    paused = true;
  }

  public void Resume()
  {
    paused = false;
  }

  public bool IsPaused
  {
    get { return paused; }
    private set
    {
    }
  }
	
  public Color? GUIColor { get; set; }

	void OnGUI ()
	{
    // The pixel matrix is loaded even when the slider is hidden.
    TeldeTix.Screen.GUI.LoadPixelMatrix();
    if (!visible) {
      return;
    }
    GUI.depth = 301;
    if (GUIColor != null) {
      GUI.color = (Color)GUIColor;
    }
		// draw background
		if(hrvBackground != null)
			GUI.DrawTexture(hrvBackgroundRect, hrvBackground);
		
		// draw slider
		if(hrvBar != null)
		{
			Rect r = sliderRect;
			// Flips the bottom-up slider rect into GUI coordinates. The dot below is flipped the
			// same way.
			r.y = TeldeTix.Screen.Height - (sliderRect.y + sliderRect.height);
			GUI.DrawTexture (r, hrvBar);
		}
		
		// draw dot
		if(hrvDot != null)
		{
			Rect r = dotRect;
			r.y = TeldeTix.Screen.Height - (dotRect.y + dotRect.height);
			GUI.DrawTexture (r, hrvDot);
		}

		hrvMin.Render();
		hrvMax.Render();
		if (hrvAverage != null) {
			hrvAverage.Render();
		}
		if (hrvSessionTime != null) {
			hrvSessionTime.Render();
		}
		if (sessionTimeRemain != null) {
			sessionTimeRemain.Render();
		}

        GUI.Label(Calc.RectToGUI(middleLabelRect), middleLabel.LocalizedValue, middleLabelStyle);
		
		if(opacity != 1.0f)
		{
			// The cover's alpha is the inverse of the opacity, so an opacity of 0.25 draws it at
			// 0.75 alpha over hrvRect.
			GUI.color = new Color(1,1,1, 1.0f - opacity);
			GUI.DrawTexture(Calc.RectToGUI(hrvRect), opacityCover);
		}
	}
	
	// value types
	public bool Visible
	{
      get { return visible; }
	  // Label visibility changes only on a real transition. Labels created later copy the current
	  // flag when they are built.
	  set { 
        if (!visible && value != false) {
          hrvMin.Visible = true;
          hrvMax.Visible = true;
          if (hrvAverage != null) {
            hrvAverage.Visible = true;
          }
          if (hrvSessionTime != null) {
            hrvSessionTime.Visible = true;
          }
	      if (sessionTimeRemain != null) {
	        sessionTimeRemain.Visible = true;
	      }
        } else if (visible && !value) {
          hrvMin.Visible = false;
          hrvMax.Visible = false;
	      if (hrvAverage != null) {
	        hrvAverage.Visible = false;
	      }
	      if (hrvSessionTime != null) {
	        hrvSessionTime.Visible = false;
	      }
	      if (sessionTimeRemain != null) {
	        sessionTimeRemain.Visible = false;
	      }
        }
        visible = value;
      }
	}

    public string MinLabelFullText
    {
        get { return minLabel.FullText; }
        set
        {
            // Shown at once; the switch to shortened text happens only in CheckMinMaxLabels.
            minLabel.FullText = value;
            hrvMin.Text = value;
        }
    }

    public string MinLabelShortenedText
    {
        get { return minLabel.ShortenedText; }
        set { minLabel.ShortenedText = value; }
    }

    public string MaxLabelFullText
    {
        get { return maxLabel.FullText; }
        set
        {
            maxLabel.FullText = value;
            hrvMax.Text = value;
        }
    }

    public string MaxLabelShortenedText
    {
        get { return maxLabel.ShortenedText; }
        set { maxLabel.ShortenedText = value; }
    }

	public string SessionTimeRemainLabelText
	{
		get { return (sessionTimeRemain == null) ? null : sessionTimeRemain.Text; }
		// Builds and styles the label on the first assignment, including after
		// DisableSessionTimeRemainLabel. It gets a position only from the next
		// DynamicLabelsLayout.
		set {
			if (sessionTimeRemain == null) {
				sessionTimeRemain = new TeldeTix.GUIText();
				sessionTimeRemain.Anchor = TextAnchor.LowerLeft;
				sessionTimeRemain.FontProvider = Calc.DefaultFontProvider;
				sessionTimeRemain.MaximalFontSize = TeldeTix.Screen.AdjustFontSize(16);
                sessionTimeRemain.Color = new Color(1, 1, 1, 0.8f);
                sessionTimeRemain.Visible = visible;
			}
			sessionTimeRemain.Text = value;
		}
	}

	public void DisableSessionTimeRemainLabel()
	{
		sessionTimeRemain = null;
	}

	public bool SessionTimeRemainLabelEnabled { get { return (sessionTimeRemain != null); } }

	public string AverageLabelText
	{
		get { return (hrvAverage == null) ? null : hrvAverage.Text; }
		set {
			if (hrvAverage == null) {
				hrvAverage = new TeldeTix.GUIText();
				hrvAverage.Anchor = TextAnchor.MiddleRight;
				hrvAverage.FontProvider = Calc.DefaultFontProvider;
				hrvAverage.MaximalFontSize = TeldeTix.Screen.AdjustFontSize(32);
				hrvAverage.Color = Color.white;
                hrvAverage.Visible = visible;
			}
			hrvAverage.Text = value;
		}
	}
	
	public void DisableAverageLabel()
	{
		hrvAverage = null;
	}
	
	public bool AverageLabelEnabled { get { return (hrvAverage != null); } }

	public string SessionTimeLabelText {
		get { return hrvSessionTime == null ? null : hrvSessionTime.Text; }
		set {
			if (hrvSessionTime == null) {
				hrvSessionTime = new TeldeTix.GUIText();
				hrvSessionTime.Anchor = TextAnchor.MiddleLeft;
				hrvSessionTime.FontProvider = Calc.DefaultFontProvider;
				hrvSessionTime.MaximalFontSize = TeldeTix.Screen.AdjustFontSize(14);
				hrvSessionTime.Color = Color.black;
                hrvSessionTime.Visible = visible;
			}
			hrvSessionTime.Text = value;
		}
	}

	public void DisableSessionTimeLabel()
	{
		hrvSessionTime = null;
	}

	public bool SessionTimeLabelEnabled { get { return (hrvSessionTime != null); } }

	/// <summary>
	/// Moves every rect and label offset by the same amount. The background rect's y is subtracted
	/// because it is stored in flipped coordinates.
	/// </summary>
	public void ApplyOffset(Vector2 offset)
	{
		hrvRect.x += offset.x;
		hrvRect.y += offset.y;
		hrvBackgroundRect.x += offset.x;
		hrvBackgroundRect.y -= offset.y;
		Vector2 o = Vector2.zero;
		if (hrvMin != null) {
			o = hrvMin.PixelOffset;
			o.x += offset.x;
			o.y += offset.y;
			hrvMin.PixelOffset = o;
		}
		if (hrvMax != null) {
			o = hrvMax.PixelOffset;
			o.x += offset.x;
			o.y += offset.y;
			hrvMax.PixelOffset = o;
		}
		if (hrvAverage != null) {
			o = hrvAverage.PixelOffset;
			o.x += offset.x;
			o.y += offset.y;
			hrvAverage.PixelOffset = o;
		}
		if (hrvSessionTime != null) {
			o = hrvSessionTime.PixelOffset;
			o.x += offset.x;
			o.y += offset.y;
			hrvSessionTime.PixelOffset = o;
		}
		if (sessionTimeRemain != null) {
			o = sessionTimeRemain.PixelOffset;
			o.x += offset.x;
			o.y += offset.y;
			sessionTimeRemain.PixelOffset = o;
		}
		sliderRect.x += offset.x;
		sliderRect.y += offset.y;
		dotRect.x += offset.x;
		dotRect.y += offset.y;
		middleLabelRect.x += offset.x;
		middleLabelRect.y += offset.y;

        // The move can change whether min and max overlap, so the text choice is checked again.
        CheckMinMaxLabels();
	}

    /// <summary>
    /// Puts the full texts back first so that labels with room again lose their shortening. Both
    /// switch to short text if the full ones overlap.
    /// </summary>
    private void CheckMinMaxLabels()
    {
        if (hrvMin != null)
        {
            hrvMin.Text = this.minLabel.FullText;
        }
        if (hrvMax != null)
        {
            hrvMax.Text = this.maxLabel.FullText;
        }
        if (hrvMin != null && hrvMax != null)
        {
            if (hrvMin.GUIRect.Overlaps(hrvMax.GUIRect))
            {
                hrvMin.Text = this.minLabel.ShortenedText;
                hrvMax.Text = this.maxLabel.ShortenedText;
            }
        }
    }

	/// <summary>
	/// Returns hrvRect with its bottom raised past any visible min or max label, while keeping its
	/// top. Setting y moves yMax as well, so yMax is restored to shrink the height.
	/// </summary>
	public Rect VacantAreaScreenRect
	{
		get {
			Rect r = hrvRect;
			if (hrvMin.Visible) {
				float maxY = hrvMin.ScreenRect.yMax;
				if (r.y < maxY) {
					r.y = maxY;
					r.yMax = hrvRect.yMax;
				}
			}
			if (hrvMax.Visible) {
				float maxY = hrvMax.ScreenRect.yMax;
				if (r.y < maxY) {
					r.y = maxY;
					r.yMax = hrvRect.yMax;
				}
			}
			return r;
		}
	}
}
