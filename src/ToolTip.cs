/*
 * Shows a fading tooltip label while the mouse rests inside a tracked rectangle. Update runs a
 * four-state machine (Hidden, FadingIn, Visible, FadingOut) on the mouse position in GUI
 * coordinates and times the wait before display and both fades with Time.deltaTime. It never lays
 * out directly; it and the setters only set needsLayout. OnGUI then runs the pending Layout, which
 * picks a bubble style built in Awake and places the rect next to the cursor or at an offset
 * inside the tracked area. It then draws the label with an alpha taken from the fade timer.
 */
using UnityEngine;

public class ToolTip : MonoBehaviour
{
	#region Member Enums

	protected enum State
	{
		Hidden,
		FadingIn,
		FadingOut,
		Visible
	}

	#endregion

	#region Members

	protected string text					= "";
	protected float fadeInTime				= 0.0f;
	protected float fadeOutTime				= 0.0f;
	protected Rect areaToTrack				= new Rect( 0.0f, 0.0f, 0.0f, 0.0f );
	protected Rect rect						= new Rect( 0.0f, 0.0f, 0.0f, 0.0f );
	protected Rect lastRect					= new Rect( 0.0f, 0.0f, 0.0f, 0.0f );
	protected float timeToWaitBeforeDisplay	= 0.0f;
	protected float displayTimer			= 0.0f;
	protected float fadeTimer				= 0.0f;
	/// <summary>
	/// Upper limit for the wrap width of the text; when useMaxWidthAsFixed is set, it is also the
	/// width of the box itself.
	/// </summary>
	protected float maxWidth				= 200.0f;
	protected State state					= State.Hidden;
	/// <summary>
	/// Mouse position from the previous Update; a move under 1 pixel on both axes since then counts
	/// as the cursor resting.
	/// </summary>
	protected Vector2 lastMousePos			= new Vector2( 0.0f, 0.0f );
	protected Vector2 mousePos				= new Vector2( 0.0f, 0.0f );
	/// <summary>
	/// Only this style is created at field setup; Awake copies the other styles from it, so all of
	/// them share its font, colour, wrapping, clipping and alignment.
	/// </summary>
	protected GUIStyle bottomLeftToolTipStyle = new GUIStyle();
	protected GUIStyle bottomRightToolTipStyle;
	protected GUIStyle topLeftToolTipStyle;
	protected GUIStyle topRightToolTipStyle;

	protected GUIStyle verticalLeftBottomToolTipStyle;
	protected GUIStyle verticalRightBottomToolTipStyle;
	
	protected GUIStyle verticalLeftTopToolTipStyle;
	protected GUIStyle verticalRightTopToolTipStyle;
	
	/// <summary>
	/// Stays null until the first Layout. OnGUI draws only in a non-hidden state, and reaching
	/// FadingIn sets needsLayout, so Layout runs before the first draw.
	/// </summary>
	protected GUIStyle usedStyle;

	protected bool useMaxWidthAsFixed		= false;
	protected bool needsLayout				= false;
	protected bool hidesIfHoveringOverTheTrackedArea = true;
	protected bool followsMouseCursor		= true;
	
	protected Vector2 offsetRelativeToTheTrackedAreaOrigin = new Vector2( 0.0f, 0.0f );
	/// <summary>
	/// In cursor-following layout, x is the distance from the box edge to the cursor; in
	/// tracked-area layout, y lifts the box.
	/// </summary>
	protected static readonly Vector2 tipOffset = new Vector2( 34.0f, 9.0f );

	#endregion

	#region Init

	// Built in Awake, not in a constructor, since resources cannot be loaded in a constructor.
	private void Awake()
	{		
		this.bottomLeftToolTipStyle.normal.background = (Texture2D) ResourceLoader.Instance.Get( "gui/rollover_top_left" );
		// GUIStyle borders mark the texture edges that keep their pixel size while the middle
		// stretches, so they must match the texture art.
		this.bottomLeftToolTipStyle.border.top = 12;
		this.bottomLeftToolTipStyle.border.left = 42;
		this.bottomLeftToolTipStyle.border.right = 4;
		this.bottomLeftToolTipStyle.border.bottom = 4;
		this.bottomLeftToolTipStyle.padding.left = 9;
		this.bottomLeftToolTipStyle.padding.right = 9;
		// Text padding clears each border by 5 pixels: border.top 12 gives padding.top 17, and
		// border.bottom 4 gives padding.bottom 9.
		this.bottomLeftToolTipStyle.padding.top = this.bottomLeftToolTipStyle.border.top + 5;
		this.bottomLeftToolTipStyle.padding.bottom = this.bottomLeftToolTipStyle.border.bottom + 5;
		this.bottomLeftToolTipStyle.clipping = TextClipping.Overflow;
		this.bottomLeftToolTipStyle.alignment = TextAnchor.MiddleLeft;
		this.bottomLeftToolTipStyle.font = (Font) Resources.Load("Fonts/DIN 18");
		this.bottomLeftToolTipStyle.normal.textColor = Color.white;
		this.bottomLeftToolTipStyle.wordWrap = true;

		// The copy keeps the shared settings; the background, border and padding are then all
		// reassigned for this texture.
		this.bottomRightToolTipStyle = new GUIStyle( this.bottomLeftToolTipStyle );
		this.bottomRightToolTipStyle.normal.background = (Texture2D) ResourceLoader.Instance.Get( "gui/rollover_top_right" );
		this.bottomRightToolTipStyle.border.right = 42;
		this.bottomRightToolTipStyle.border.left = 4;
		this.bottomRightToolTipStyle.border.top = 12;
		this.bottomRightToolTipStyle.border.bottom = 4;
		this.bottomRightToolTipStyle.padding.left = 9;
		this.bottomRightToolTipStyle.padding.right = 9;
		this.bottomRightToolTipStyle.padding.top = this.bottomRightToolTipStyle.border.top + 5;
		this.bottomRightToolTipStyle.padding.bottom = this.bottomRightToolTipStyle.border.bottom + 5;

		this.topLeftToolTipStyle = new GUIStyle( this.bottomLeftToolTipStyle );
		this.topLeftToolTipStyle.normal.background = (Texture2D) ResourceLoader.Instance.Get( "gui/rollover_bottom_left" );
		this.topLeftToolTipStyle.border.right = 4;
		this.topLeftToolTipStyle.border.left = 42;
		this.topLeftToolTipStyle.border.top = 4;
		this.topLeftToolTipStyle.border.bottom = 12;
		this.topLeftToolTipStyle.padding.left = 9;
		this.topLeftToolTipStyle.padding.right = 9;
		this.topLeftToolTipStyle.padding.top = this.topLeftToolTipStyle.border.top + 5;
		this.topLeftToolTipStyle.padding.bottom = this.topLeftToolTipStyle.border.bottom + 5;

		this.topRightToolTipStyle = new GUIStyle( this.bottomLeftToolTipStyle );
		this.topRightToolTipStyle.normal.background = (Texture2D) ResourceLoader.Instance.Get( "gui/rollover_bottom_right" );
		this.topRightToolTipStyle.border.right = 42;
		this.topRightToolTipStyle.border.left = 4;
		this.topRightToolTipStyle.border.top = 4;
		this.topRightToolTipStyle.border.bottom = 12;
		this.topRightToolTipStyle.padding.left = 9;
		this.topRightToolTipStyle.padding.right = 9;
		this.topRightToolTipStyle.padding.top = this.topRightToolTipStyle.border.top + 5;
		this.topRightToolTipStyle.padding.bottom = this.topRightToolTipStyle.border.bottom + 5;

		// The vertical styles keep the 42-pixel border on the top or bottom edge and 12 on one
		// side, and pad that side by 12 + 5 = 17.
		this.verticalLeftBottomToolTipStyle = new GUIStyle( this.bottomLeftToolTipStyle );
		this.verticalLeftBottomToolTipStyle.normal.background = (Texture2D) ResourceLoader.Instance.Get( "gui/vrollover_left_bottom" );
		this.verticalLeftBottomToolTipStyle.border.right = 12;
		this.verticalLeftBottomToolTipStyle.border.left = 4;
		this.verticalLeftBottomToolTipStyle.border.top = 4;
		this.verticalLeftBottomToolTipStyle.border.bottom = 42;
		this.verticalLeftBottomToolTipStyle.padding.left = 9;
		this.verticalLeftBottomToolTipStyle.padding.right = this.verticalLeftBottomToolTipStyle.border.right + 5;
		this.verticalLeftBottomToolTipStyle.padding.top = 9;
		this.verticalLeftBottomToolTipStyle.padding.bottom = 9;

		this.verticalLeftTopToolTipStyle = new GUIStyle( this.bottomLeftToolTipStyle );
		this.verticalLeftTopToolTipStyle.normal.background = (Texture2D) ResourceLoader.Instance.Get( "gui/vrollover_left_top" );
		this.verticalLeftTopToolTipStyle.border.right = 12;
		this.verticalLeftTopToolTipStyle.border.left = 4;
		this.verticalLeftTopToolTipStyle.border.bottom = 4;
		this.verticalLeftTopToolTipStyle.border.top = 42;
		this.verticalLeftTopToolTipStyle.padding.left = 9;
		this.verticalLeftTopToolTipStyle.padding.right = this.verticalLeftTopToolTipStyle.border.right + 5;
		this.verticalLeftTopToolTipStyle.padding.top = 9;
		this.verticalLeftTopToolTipStyle.padding.bottom = 9;

		this.verticalRightTopToolTipStyle = new GUIStyle( this.bottomLeftToolTipStyle );
		this.verticalRightTopToolTipStyle.normal.background = (Texture2D) ResourceLoader.Instance.Get( "gui/vrollover_right_top" );
		this.verticalRightTopToolTipStyle.border.right = 4;
		this.verticalRightTopToolTipStyle.border.left = 12;
		this.verticalRightTopToolTipStyle.border.bottom = 4;
		this.verticalRightTopToolTipStyle.border.top = 42;
		this.verticalRightTopToolTipStyle.padding.left = this.verticalRightTopToolTipStyle.border.left + 5;
		this.verticalRightTopToolTipStyle.padding.right = 9;
		this.verticalRightTopToolTipStyle.padding.top = 9;
		this.verticalRightTopToolTipStyle.padding.bottom = 9;

		this.verticalRightBottomToolTipStyle = new GUIStyle( this.bottomLeftToolTipStyle );
		this.verticalRightBottomToolTipStyle.normal.background = (Texture2D) ResourceLoader.Instance.Get( "gui/vrollover_right_bottom" );
		this.verticalRightBottomToolTipStyle.border.right = 4;
		this.verticalRightBottomToolTipStyle.border.left = 12;
		this.verticalRightBottomToolTipStyle.border.bottom = 42;
		this.verticalRightBottomToolTipStyle.border.top = 4;
		this.verticalRightBottomToolTipStyle.padding.left = this.verticalRightBottomToolTipStyle.border.left + 5;
		this.verticalRightBottomToolTipStyle.padding.right = 9;
		this.verticalRightBottomToolTipStyle.padding.top = 9;
		this.verticalRightBottomToolTipStyle.padding.bottom = 9;
	}

	#endregion

	#region Monobehavior

	private void Start()
	{
	}

	private void Update()
	{
		// Input reports y from the bottom of the screen; flipping it by the screen height gives
		// top-down GUI pixels. For example, height 768 and mouse y 700 give 68.
		this.mousePos = new Vector2( TeldeTix.Screen.Input.MousePosition.x, TeldeTix.Screen.Height - TeldeTix.Screen.Input.MousePosition.y );

		// If mouse position is within the area to track...
		if( this.mousePos.x >= this.areaToTrack.x && 
		    this.mousePos.x < this.areaToTrack.x + this.areaToTrack.width && 
		    this.mousePos.y >= this.areaToTrack.y && 
		    this.mousePos.y < this.areaToTrack.y + this.areaToTrack.height )
		{
			// We are over the rect... but is it a hover or navigation?
			if( this.state == State.FadingIn ) // We are in the process of fading in. Decide what to do with that!
			{
				// To give the user a chance to continue... we have to check if mouse is still hovering within this tiny space...
				if( this.hidesIfHoveringOverTheTrackedArea == false || 
					( ( Mathf.Abs(this.mousePos.x - this.lastMousePos.x ) < 1.0f ) && 
				    ( Mathf.Abs(this.mousePos.y - this.lastMousePos.y ) < 1.0f ) ) )
				{
					// Yes, it is indeed hovering...
					if( this.hidesIfHoveringOverTheTrackedArea == false && this.followsMouseCursor == true )
					{
						// Re-layout so the bubble keeps up with the moving cursor.
						this.needsLayout = true;
					}
						
					// Fade in further. If fade completes, we'll show the tooltip fully then.
					this.fadeTimer += Time.deltaTime;
					
					// A fade-in time of 0 moves to Visible on the first Update after entering
					// FadingIn.
					if( this.fadeTimer >= this.fadeInTime )
					{
						this.state = State.Visible;
					}
				}
				else
				{
					// User moved the cursor slightly, so we can dismiss this tooltip
					this.state = State.FadingOut;
					// Any movement during the fade-in starts a fade-out from zero instead of
					// finishing the fade-in.
					this.fadeTimer = 0.0f;
				}
			}
			else if( this.state == State.Hidden ) // Neutral state / ready to display, but waiting for mouse to stop.
			{
				// The wait grows only on still frames and any move resets it: with a 0.5 s wait at
				// 60 fps, about 30 consecutive still frames are needed.
				if( Mathf.Abs(this.mousePos.x - this.lastMousePos.x ) < 1.0f && 
				    Mathf.Abs(this.mousePos.y - this.lastMousePos.y ) < 1.0f )
				{
					this.displayTimer += Time.deltaTime;
					
					if( ( this.displayTimer - 0.0f ) >= this.timeToWaitBeforeDisplay )
					{
						this.state = State.FadingIn;
						this.fadeTimer = 0.0f;
						// Layout at this moment fixes the bubble at the cursor position where the
						// wait ended.
						this.needsLayout = true;
					}
				}
				else
				{
					this.displayTimer = 0.0f;
				}
			}
			else if( this.state == State.FadingOut ) // We're already fading out tooltip.
			{
				// The fade-out keeps running even if the cursor stops. When it ends, the reset
				// wait timer makes the cursor rest for the full delay again before the tooltip
				// reappears.
				this.fadeTimer += Time.deltaTime;

				if( this.fadeTimer >= this.fadeOutTime )
				{
					this.state = State.Hidden;
					this.displayTimer = 0.0f;
				}
			}
			else if( this.state == State.Visible )
			{
				// Check if mouse moved within the visible element...
				if( Mathf.Abs( this.mousePos.x - this.lastMousePos.x ) >= 1.0f || 
				   	Mathf.Abs( this.mousePos.y - this.lastMousePos.y ) >= 1.0f )
				{
					// Without cursor following, movement leaves a visible tooltip where it is.
					if( this.followsMouseCursor == true )
					{
						if( this.hidesIfHoveringOverTheTrackedArea == false )
						{
							this.needsLayout = true;
						}
						else
						{
							this.state = State.FadingOut;
							this.fadeTimer = 0.0f;
						}
					}
				}
			}
		}
		else
		{
			// Ok, don't hover here, reset to defaults.
			this.state = State.Hidden;
			this.displayTimer = 0.0f;
		}

		// Stored after every branch, so the next frame compares against this frame's position.
		this.lastMousePos = this.mousePos;
	}

	private void OnGUI()
	{
		// Switches GUI drawing to a screen-pixel matrix, so the rects built in Layout are drawn in
		// pixels.
		TeldeTix.Screen.GUI.LoadPixelMatrix();

		if( GUI.enabled == true )
		{
			// A lower depth draws on top of GUI scripts with higher depth values.
			GUI.depth = -2000;
		
			if( this.needsLayout == true )
			{
				// Layout runs at most once per OnGUI and only after something flagged it.
				this.Layout();
				this.needsLayout = false;
			}

			if( this.state == State.Visible )
			{
				GUI.Label( this.rect, this.text, this.usedStyle );
			}
			else if( this.state == State.FadingIn )
			{
				// Alpha rises linearly: fadeTimer 0.1 of fadeInTime 0.4 gives 0.25.
				float lerp = this.fadeTimer / this.fadeInTime;
				GUI.backgroundColor = new Color( 1.0f, 1.0f, 1.0f, lerp );
				GUI.contentColor = new Color( 1.0f, 1.0f, 1.0f, lerp );	// For text to show correctly
				GUI.Label( this.rect, this.text, this.usedStyle );
			}
			else if( this.state == State.FadingOut )
			{
				// Alpha falls from 1 to 0 over fadeOutTime: 0.1 of 0.4 gives 0.75.
				float lerp = 1.0f - ( this.fadeTimer / this.fadeOutTime );
				GUI.backgroundColor = new Color( 1.0f, 1.0f, 1.0f, lerp );
				GUI.contentColor = new Color( 1.0f, 1.0f, 1.0f, lerp );	// For text to show correctly
				GUI.Label( this.rect, this.text, this.usedStyle );
			}
		}
	}

	#endregion

	#region Getters Setters

	public float FadeInTime
	{
		get
		{
			return this.fadeInTime;
		}
		set
		{
			this.fadeInTime = value;
		}
	}

	public float FadeOutTime
	{
		get
		{
			return this.fadeOutTime;
		}
		set
		{
			this.fadeOutTime = value;
		}
	}

	public string Text
	{
		get
		{
			return this.text;
		}
		set 
		{
			// Only a changed string triggers a re-layout.
			if( this.text != value )
			{
				this.text = value;
				this.needsLayout = true;
			}
		}
	}

	public Rect AreaToTrack
	{
		get
		{
			return this.areaToTrack;
		}
		set
		{
			// We don't recalc data every frame, only if changes are made
			if( Mathf.Approximately( this.areaToTrack.x, value.x ) == false || 
			    Mathf.Approximately( this.areaToTrack.y, value.y ) == false || 
			    Mathf.Approximately( this.areaToTrack.width, value.width ) == false || 
			    Mathf.Approximately( this.areaToTrack.height, value.height ) == false )
			{
				this.areaToTrack = value;
				this.needsLayout = true;
			}
		}
	}

	/// <summary>
	/// Measured in seconds, since it is compared with summed Time.deltaTime.
	/// </summary>
	public float TimeToWaitBeforeDisplay 
	{
		get
		{
			return this.timeToWaitBeforeDisplay;
		}
		set
		{
			this.timeToWaitBeforeDisplay = value;
		}
	}

	public float MaxWidth
	{
		get
		{
			return this.maxWidth;
		}
		set
		{
			this.maxWidth = value;
		}
	}


	#endregion

	#region Layout

	protected void Layout()
	{
		// Choose sides
		if( this.mousePos.x <= ( this.areaToTrack.x + ( this.areaToTrack.width / 2.0f ) ) )
		{
			this.usedStyle = this.bottomLeftToolTipStyle;
		}
		else
		{
			this.usedStyle = this.bottomRightToolTipStyle;
		}

		// Layout is simple if we're tracking a specific area...
		float paddingDynamic = this.maxWidth - this.usedStyle.padding.left - this.usedStyle.padding.right;
		System.Int32 actualLines;

		Vector2 textSize = TeldeTix.Mobile.Calc.CalcSize( this.text, usedStyle, paddingDynamic, out actualLines );

		if( this.useMaxWidthAsFixed == false )
		{
			// The box is sized to the measured text plus padding on each side.
			this.rect.width = this.usedStyle.padding.left + this.usedStyle.padding.right + textSize.x;
		}
		else
		{
			this.rect.width = this.maxWidth;
		}

		this.rect.height = this.usedStyle.padding.top + this.usedStyle.padding.bottom + textSize.y;

		if( this.followsMouseCursor == true )
		{
			// Adjust to current style and align next to mouse cursor...
			this.rect.y = this.mousePos.y + Cursor.Instance.Size.y - Cursor.Instance.ActivePointOffset.y;
			// The cursor sits tipOffset.x from the near edge: the left style gives x = mouse.x −
			// 34, and the right style gives x = mouse.x − (width − 34).
			this.rect.x = this.mousePos.x - ( this.usedStyle != this.bottomRightToolTipStyle ? tipOffset.x : this.rect.width - tipOffset.x );
		}
		else
		{
			// Adjust to the offset of the tracked area...
			this.rect.y = this.areaToTrack.y + this.offsetRelativeToTheTrackedAreaOrigin.y - tipOffset.y;
			this.rect.x = this.areaToTrack.x + this.offsetRelativeToTheTrackedAreaOrigin.x;
		}

		// Check if we are going off screen based on y-axis...
		if( this.rect.y + this.rect.height > TeldeTix.Screen.Height )
		{
			if( this.usedStyle == this.bottomLeftToolTipStyle )
			{
				this.usedStyle = this.topLeftToolTipStyle;
			}
			else
			{
				this.usedStyle = this.topRightToolTipStyle;
			}

			if( this.followsMouseCursor == true )
			{
				// The bottom of the box lands at the cursor plus its active point offset.
				this.rect.y = this.mousePos.y + Cursor.Instance.ActivePointOffset.y - this.rect.height;
			}
			else
			{
				this.rect.y = this.areaToTrack.y + tipOffset.y - this.rect.height;
			}
		}

		this.lastRect = this.rect;
	}
	
	#endregion

	#region Setters

	public bool HidesIfHoveringOverTheTrackedArea
	{
		get
		{
			return this.hidesIfHoveringOverTheTrackedArea;
		}
		set
		{
			this.hidesIfHoveringOverTheTrackedArea = value;
		}
	}

	public bool FollowsMouseCursor
	{
		get
		{
			return this.followsMouseCursor;
		}
		set
		{
			this.followsMouseCursor = value;
		}
	}

	public bool UseMaxWidthAsFixed
	{
		get
		{
			return this.useMaxWidthAsFixed;
		}
		set
		{
			this.useMaxWidthAsFixed = value;
		}
	}

	public Vector2 OffsetRelativeToTheTrackedAreaOrigin
	{
		get
		{
			return this.offsetRelativeToTheTrackedAreaOrigin;
		}
		set
		{
			// Constrain it to current area size...

			this.offsetRelativeToTheTrackedAreaOrigin = value;

			// Clamps the offset into the current area, so AreaToTrack has to be set first. For
			// example, width 100 and x 150 give x 99, and a zero width gives -1.
			if( this.offsetRelativeToTheTrackedAreaOrigin.x < 0.0f )
			{
				this.offsetRelativeToTheTrackedAreaOrigin.x = 0.0f;
			}

			if( this.offsetRelativeToTheTrackedAreaOrigin.y < 0.0f )
			{
				this.offsetRelativeToTheTrackedAreaOrigin.y = 0.0f;
			}

			if( this.offsetRelativeToTheTrackedAreaOrigin.x >= this.areaToTrack.width )
			{
				this.offsetRelativeToTheTrackedAreaOrigin.x = this.areaToTrack.width - 1.0f;
			}

			if( this.offsetRelativeToTheTrackedAreaOrigin.y >= this.areaToTrack.height )
			{
				this.offsetRelativeToTheTrackedAreaOrigin.y = this.areaToTrack.height - 1.0f;
			}

			if( this.followsMouseCursor == true )
			{
				this.needsLayout = true;
			}
		}
	}

	#endregion

}
