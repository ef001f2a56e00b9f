using UnityEngine;

using System.Collections.Generic;
using TeldeTix;
using TeldeTix.Localization;
using TeldeTix.Diagnostics;
using TeldeTix.Mobile;

/// <summary>
/// A <see cref="MMTextGUIElement"/> that also provides buttons and a logo.
/// </summary>
public class MMVerticalNavBar : MMTextGUIElement
{
	/// <summary>
	/// Used to get this element's <see cref="TeldeTix.Mobile.RollButton">buttons</see>.
	/// </summary>
	protected List<RollButton> buttons = new List<RollButton>();
	/// <summary>
	/// Texture to draw behind the individual buttons. If no texture is assigned, nothing will be drawn.
	/// </summary>
	protected Texture background = null;
	/// <summary>
	/// The logo texture. If no texture is assigned, nothing will be drawn.
	/// </summary>
	protected Texture logo = null;
	/// <summary>
	/// The button background texture. If no texture is assigned, nothing will be drawn.
	/// </summary>
	protected Texture buttonBackground = null;

	/// <summary>
	/// The current value of the text style.
	/// </summary>
	/// <remarks>
	/// This is a value and changed directly when flashing the text so that we don't generate garbage.
	/// </remarks>
	GUIStyle textStyle = new GUIStyle();

	/// <summary>
	/// The original font used by the label.
	/// </summary>
	protected Font originalFont = null;
	/// <summary>
	/// The current value of the caption style.
	/// </summary>
	/// <remarks>
	/// This is a value and changed directly so that we don't generate garbage.
	/// </remarks>
	protected GUIStyle captionStyle = new GUIStyle();
	/// <summary>
	/// The original font used by the caption.
	/// </summary>
	protected Font originalCaptionFont = null;

	/// <summary>
	/// The <see cref="StopWatch"/> used to animated the text.
	/// </summary>
	StopWatch textAnimationStopWatch = null;

	protected const int originalFontSize = 18;
	protected const int originalCaptionFontSize = 19;
	/// <summary>
	/// The rectangle that the text will occupy.
	/// </summary>
	protected Rect textRect = new Rect();
	/// <summary>
	/// The rectangle that the logo will occupy.
	/// </summary>
	protected Rect logoRect = new Rect();
	/// <summary>
	/// The rectangle that the buttons will occupy.
	/// </summary>
	protected Rect buttonBackgroundRect = new Rect();
	/// <summary>
	/// The rectangle that the caption will occupy.
	/// </summary>
	protected Rect captionRect = new Rect();
	/// <summary>
	/// The percentage of this element's height that each button occupies.
	/// </summary>
	protected const float buttonHeightPercent = 0.12f; // make it a parameter.

	/// <summary>
	/// Gets or sets the color of the flash when animating the text in the center of the label.
	/// </summary>
	public Color TextFlashColor { get; set; }
	float? textFlashDuration;
	/// <summary>
	/// Gets or sets the amount of time that should elapse in seconds from the beginning of one flash to the end.
	/// </summary>
	/// <value>The amount of time that should elapse in seconds from beginning of one flash to end, <c>null</c> to disable soft glow animation.</value>
	/// <remarks>
	/// When changing the flash duration from a non-<c>null</c> value to a <c>null</c> the text flash color is reset to <see cref="Color.white"/>.
	/// </remarks>
	public float? TextFlashDuration 
	{
		get
		{
			return this.textFlashDuration;
		}
		
		set
		{
			// Ignores a set that keeps the same null state, or the same duration within
			// floating-point tolerance, so an ongoing flash is not restarted.
			if ( this.textFlashDuration.HasValue == value.HasValue && (!value.HasValue || Mathf.Approximately( value.Value, this.textFlashDuration.Value )) )
			{
				return;
			}
			
			this.textFlashDuration = value;
			if ( !this.textFlashDuration.HasValue )
			{
				this.textStyle.normal.textColor = Color.white;
				this.TextAnimationStopWatch.Pause();
			}
			else if ( !string.IsNullOrEmpty( Text ) )
			{
				// A new duration restarts the flash only when there is text to flash.
				this.TextAnimationStopWatch.Start( 0F );
				UpdateTextColor();
			}
		}
	}

	/// <summary>
	/// Created lazily and paused, so a bar that never flashes never runs a stopwatch.
	/// </summary>
	private StopWatch TextAnimationStopWatch
	{
		get
		{
			if ( this.textAnimationStopWatch == null )
			{
				this.textAnimationStopWatch = new StopWatch();
				this.textAnimationStopWatch.Pause();
			}
			return this.textAnimationStopWatch;
		}
	}

	void UpdateTextColor()
	{
		if ( this.textFlashDuration == null || this.TextAnimationStopWatch.IsPaused )
		{
			return;
		}

		Color color = this.TextFlashColor;
		// Alpha ramps up linearly over the first half and back down over the second; with a 2
		// second duration, 0.5 s gives 0.5, 1 s gives 1 and 1.5 s gives 0.5.
		if ( this.TextAnimationStopWatch.Time > this.textFlashDuration.Value / 2F )
		{
			color.a = Mathf.Clamp01( 2F - 2F * this.TextAnimationStopWatch.Time / this.textFlashDuration.Value );
		}
		else
		{
			color.a = Mathf.Clamp01( this.TextAnimationStopWatch.Time / ( this.textFlashDuration.Value / 2F ) );
		}
		this.textStyle.normal.textColor = color;
		
		// Once a full flash has elapsed the watch pauses, which also stops DrawText drawing the
		// glow copy.
		if ( this.TextAnimationStopWatch.Time > this.textFlashDuration.Value )
		{
			this.TextAnimationStopWatch.Pause();
		}
	}

	void DrawText()
	{
		UpdateTextColor();
		
		if ( this.textRect.height > 0 )
		{
			Color originalColor = this.textStyle.normal.textColor;
			string textValue = text.LocalizedValue;
			
			// Main text is always drawn white; the flash colour goes only onto a copy offset one
			// pixel left and down while the animation runs.
			this.textStyle.normal.textColor = Color.white;
			GUI.Label( this.textRect, textValue, this.textStyle );
			if ( !this.TextAnimationStopWatch.IsPaused )
			{
				Rect copyRect = this.textRect;
				copyRect.x -= 1F;
				copyRect.y += 1F;
				this.textStyle.normal.textColor = originalColor;
				GUI.Label( copyRect, textValue, this.textStyle );
			}
		}
	}

	/// <summary>
	/// Gets or sets the value of this element's <see cref="TeldeTix.Localization.String"/> <see cref="MMTextGUIElement.text"/> member.
	/// </summary>
	/// <value>The value of the text member.</value>
	/// <remarks>
	/// This will reset the text flash animation. If you do not want that behavior, use <see cref="MMTextGUIElement.Text"/> instead.
	/// </remarks>
	public override string Text 
	{
		get { return base.Text; }
		set 
		{
			base.Text = value;
			// Relies on the base setter raising needsLayout only on a real change, so setting the
			// same text does not restart the glow.
			if ( needsLayout ) // If this is really a new value, reset the soft glow animation.
			{
				if ( string.IsNullOrEmpty( this.Text ) )
				{
					this.textStyle.normal.textColor = Color.white;
					this.TextAnimationStopWatch.Pause();
				}
				else if ( this.textFlashDuration != null )
				{
					this.TextAnimationStopWatch.Start( 0F );
					UpdateTextColor();
				}
			}
		}
	}
		
	/// <summary>
	/// Creates a new <see cref="MMVerticalNavBar"/>.
	/// </summary>
	/// <param name="buttonTitles">The titles of the buttons.</param>
	public MMVerticalNavBar( string[] buttonTitles )
	{
		for ( int i = 0; i < buttonTitles.Length; i++ )
		{
			buttons.Add( new RollButton( RollButton.Type.MMLeft, buttonTitles[i] ) );
		}

		logo = (Texture)ResourceLoader.Instance.Get ("gui/MainMenu/MMSVLogo2");
		buttonBackground = Resources.Load<Texture>("Mobile/Textures/white");

		this.textStyle.font = TeldeTix.Mobile.Calc.DefaultFontProvider.GetFont( TeldeTix.Screen.AdjustFontSize( originalFontSize ) );
		this.originalFont = this.textStyle.font;
		this.textStyle.normal.textColor = new Color( 1, 1, 1, 1 );
		this.textStyle.wordWrap = true;

		this.captionStyle.font = TeldeTix.Mobile.Calc.DefaultFontProvider.GetFont( TeldeTix.Screen.AdjustFontSize( originalCaptionFontSize ) );

		this.originalCaptionFont = this.captionStyle.font;
		this.captionStyle.normal.textColor = new Color( 1, 1, 1, 1 );
		this.captionStyle.wordWrap = true;
	}

	/// <summary>
	/// Gets the size that fits in the given size.
	/// </summary>
	/// <returns>The given size.</returns>
	public override Vector2 GetSizeThatFits( Vector2 size )
	{
		return size;
	}

	/// <summary>
	/// Layouts the logo.
	/// </summary>
	protected virtual void LayoutLogo()
	{
		if ( this.logo != null )
		{
			float aspect = (float)logo.width / (float)logo.height;
			this.logoRect = TeldeTix.Mobile.Calc.SizeRectInRect( this.bounds, 0.8f, 0.4f, TeldeTix.Mobile.Calc.Align.TopCenter, new Vector2( 0, 10 ), aspect, true );
		}
		else
		{
			this.logoRect = new Rect();
		}
	}

	/// <summary>
	/// This method is called when this element needs to layout.
	/// </summary>
	protected override void Layout ()
	{
		// Button height comes from the standard window height, not this element's bounds; for
		// example, a 1000 high standard layout gives 120 pixel buttons.
		int height = TeldeTix.Mobile.WindowLayout.GetStandardHeight();
		float buttonHeight = buttonHeightPercent * height;
		// Buttons are stacked upward from the bottom of the bounds; inactive buttons take no
		// space.
		float buttonY = this.bounds.height;

		this.buttonBackgroundRect = this.bounds;
		this.buttonBackgroundRect.height = 0;

		for ( int i = 0; i < buttons.Count; i++ )
		{
			if ( buttons[i].active )
			{
				this.buttons[i].rect = new Rect( this.bounds.x, buttonY - buttonHeight, this.bounds.width, buttonHeight );
				this.buttons[i].Build();
				buttonY -= buttonHeight;
				this.buttonBackgroundRect.height += buttonHeight;
			}
		}

		this.buttonBackgroundRect.y = buttonY;

		LayoutLogo();

		// Text should be positioned at logo height below the logo and 1 logo height-ish paddings left and right (40 is the right padding)
		float textRectY = logoRect.y + logoRect.height + logoRect.height;
		float textHeight = this.buttonBackgroundRect.y - textRectY;
		this.textRect = new Rect( logoRect.x, textRectY, this.bounds.width - logoRect.x - 40, textHeight );

		// fit the string and the font in the rect.
		int usedFontSize;
		this.textStyle.font = this.originalFont;
		// Empty text gets zero height, which also makes DrawText skip drawing it.
		if ( this.text == "" )
		{
			this.textRect.height = 0;
		}
		else
		{
			this.textRect.height = TeldeTix.Mobile.Calc.CalcSize( this.textStyle, this.text.LocalizedValue, new Vector2( this.textRect.width, this.textRect.height ), TeldeTix.Screen.AdjustFontSize(originalFontSize), out usedFontSize ).y;
		}

		// Caption should be positioned at logo height above the buttons and below the text and 1 logo height-ish paddings left and right (40 is the right padding)
		if ( this.textRect.height > 0 ) {
			// The space left for the caption is what remains after the text and one line of
			// spacing.
			textHeight -= this.textRect.height + this.textStyle.lineHeight;     
		}

		this.captionRect = this.textRect;
		this.captionRect.height = textHeight;

		this.captionStyle.font = this.originalCaptionFont;
		// The caption is dropped entirely when empty or when the text has used up all the space.
		if ( this.caption == "" || this.captionRect.height <= 0 )
		{
			this.captionRect.height = 0;
		}
		else
		{
			this.captionRect.height = TeldeTix.Mobile.Calc.CalcSize( this.captionStyle, this.caption.LocalizedValue, new Vector2( this.captionRect.width, this.captionRect.height ), TeldeTix.Screen.AdjustFontSize(originalCaptionFontSize), out usedFontSize ).y;
		}

		// move this.textRect position itself below the caption and one textStyle.lineHeight.
		if ( this.captionRect.height > 0 ) {
			// Caption is placed in the text's original slot, and the text moves down below it by
			// one line of spacing.
			this.textRect.y += this.captionRect.height + this.textStyle.lineHeight;
		}
	}
		
	/// <summary>
	/// Draws buttons.
	/// </summary>
	protected virtual void DrawButtons()
	{
		GUI.DrawTexture( buttonBackgroundRect, buttonBackground );
		for ( int i = 0; i < this.buttons.Count; i++ )
		{
			if ( this.buttons[i].active && this.buttons[i].GUIButton() )
			{
				this.OnButtonClicked( i );
			}
		}
	}

	/// <summary>
	/// Draws the information panel.
	/// </summary>
	protected void DrawInformationPanel()
	{
		if ( this.background != null )
		{
			GUI.DrawTexture( this.bounds, this.background );
		}

		if ( this.logo != null )
		{
			GUI.DrawTexture( this.logoRect, this.logo );
		}
	}

	/// <summary>
	/// Draws this panel.
	/// </summary>
	protected override void PassOnGUI()
	{ 
		// Flatten GUI.enabled. At the moment the button background is enabled and
		// the buttons are disabled so we need to flatten before we layout them all.
		bool enabled = GUI.enabled;
		GUI.enabled = true;
		DrawInformationPanel();
		DrawText();

		// Draw the caption
		if ( this.captionRect.height > 0 )
		{	
			GUI.Label( this.captionRect, this.caption.LocalizedValue, this.captionStyle );
		}
		
		GUI.enabled = enabled;

		if ( this.enabled ) {
			DrawButtons();
		}
	}

	/// <summary>
	/// This method is called each frame that a button on this panel is clicked.
	/// </summary>
	/// <param name="buttonIndex">The index of the clicked button.</param>
	protected virtual void OnButtonClicked( int buttonIndex ) {}
}
