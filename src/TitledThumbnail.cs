using UnityEngine;
using TeldeTix.Mobile;

/// <summary>
/// Picture tile with a title button under it. The tile's height follows the thumbnail's aspect
/// ratio and the title's height, and the button switches to a hover style while the pointer is over
/// the element.
/// </summary>
public class TitledThumbnail : TeldeTix.Mobile.GUIElement
{
	#region Members

	protected string					title;
	protected Texture2D					thumbnail;
	protected string					toolTip;
	protected float						thumbnailPaddingPercent;
	protected GUIStyle					buttonNormalStyle	= new GUIStyle ();
	protected GUIStyle					buttonHoverStyle	= new GUIStyle ();
	protected GUIStyle					backgroundBoxStyle	= new GUIStyle ();
	protected GUIStyle					thumbnailBoxStyle;
	protected Rect						buttonRect			= new Rect(0.0f, 0.0f, 0.0f, 0.0f);
	protected Rect						thumbnailRect		= new Rect(0.0f, 0.0f, 0.0f, 0.0f);
	protected Rect						backgroundRect		= new Rect(0.0f, 0.0f, 0.0f, 0.0f);

	protected Font						originalFont;

	/// <summary>
	/// Shared by every tile as the box behind the thumbnail. It is loaded once when the type is
	/// first used.
	/// </summary>
	protected static readonly Texture2D	background	= (Texture2D) ResourceLoader.Instance.Get( "thumbs/element_bg" );

	#endregion

	#region Init

	public TitledThumbnail( string _title, string pathToThumbnail, string _toolTip ) : base()
	{
		this.title		= _title;
		this.thumbnail	= (Texture2D) ResourceLoader.Instance.Get( pathToThumbnail );

		// A missing thumbnail is only logged. The sizing and layout code later reads its width and
		// height without checking it.
		if( this.thumbnail == null )
		{
			Debug.LogWarning( "Thumbnail is NULL; Path:" + pathToThumbnail );
		}

		this.toolTip	= _toolTip;

		// Style for button
		this.buttonNormalStyle.clipping = TextClipping.Overflow;
		this.buttonNormalStyle.alignment = TextAnchor.MiddleCenter;
		this.buttonNormalStyle.normal.background = Resources.Load<Texture2D>("Mobile/Textures/MMBottomButton");

		// Kept aside so that sizing and layout can put this font back on the button style before
		// they measure the title.
		this.originalFont = (Font) Resources.Load ("Fonts/DIN 18");
		this.buttonNormalStyle.font = this.originalFont;
		this.buttonNormalStyle.normal.textColor = new Color(0.698f, 0.698f, 0.698f, 1.0f);

		// Now the Hover style
		this.buttonHoverStyle = new GUIStyle( this.buttonNormalStyle );
		this.buttonHoverStyle.normal.background = Resources.Load<Texture2D>("Mobile/Textures/MMBottomButtonOver");
		this.buttonHoverStyle.normal.textColor = Color.white;

		// Style for background
		this.backgroundBoxStyle.normal.background = background;

		// Style for thumbnail
		this.thumbnailBoxStyle = new GUIStyle ( this.backgroundBoxStyle );
		this.thumbnailBoxStyle.normal.background = this.thumbnail;
	}

	#endregion

	#region Overrides

	/// <summary>
	/// A positive width means the width decides the size and the incoming height is ignored.
	/// Otherwise the size is built from the texture's own pixel size and the title's natural size.
	/// </summary>
	public override Vector2 GetSizeThatFits( Vector2 size )
	{
		Vector2 targetSize = new Vector2( 0.0f, 0.0f );

		// Thumbnail adjusts to available width or a whole bunch of room if width isn't restrained.
		if( size.x > 0.0f )
		{
			// The width restraint will determine the size. Ignore incoming height.
			size.y = 0.0f;

			// Start with width constraie.
			targetSize.x = size.x;

			// Measure how high the title needs to be, so we can add it on later.
			int actualLines = 0;
			this.buttonNormalStyle.font = this.originalFont;
			// The result is used only for its height. The width is already fixed by the caller.
			Vector2 titleSize = Calc.CalcSize( this.buttonNormalStyle, this.title, size, TeldeTix.Screen.AdjustFontSize(18), out actualLines );
			// Doubled so the title button has room above and below its text.
			titleSize.y *= 2.0f;	// Adding a little extra padding.

			// First part is the title.
			targetSize.y += titleSize.y;

			// Measure thumbnail in relation to the size, taking into account padding too.
			Vector2 thumbnailSize = new Vector2( (float) ( (Texture) this.thumbnail ).width, (float) ( (Texture) this.thumbnail ).height );
			// A texture with zero height makes this ratio infinite or NaN, and the height below
			// becomes zero or NaN.
			float ratio = thumbnailSize.x / thumbnailSize.y;

			// Start with an assumption that thumbnail fits perfectly into bottom part
			float padding = size.x * this.thumbnailPaddingPercent;

			// The image fills the width minus padding on both sides, and the padding is added back
			// to the height. For example, width 200 with padding 0.1 gives 20 px per side, so the
			// image is 160 px wide; a 4:3 image adds 120 + 40 = 160 to the title height.
			targetSize.y += ( ( size.x - ( padding * 2.0f ) )  / ratio ) + ( padding * 2.0f );
		}
		else
		{
			// Height restraint wins priority, and width has no restraint, which means we can allocate just about anything.
			// All we need to do is to find out who'll eat more space; thumbnail or title.
			Vector2 thumbnailSize = new Vector2( (float) ( (Texture) this.thumbnail ).width, (float) ( (Texture) this.thumbnail ).height );
			// Here the padding is taken from the shorter texture side rather than the available
			// width, so padding is equal on all four sides.
			float padding = Mathf.Min( thumbnailSize.x, thumbnailSize.y ) * this.thumbnailPaddingPercent;
			Vector2 totalThumbnailImageSize = new Vector2( thumbnailSize.x + padding * 2.0f, thumbnailSize.y + padding * 2.0f );

			// Title height needs about twice as much in order to look good
			Vector2 titleSize = this.buttonNormalStyle.CalcSize( new GUIContent( this.title ) );
			titleSize.y *= 2.0f;

			// Width is easy; just pick the bigger of the two
			targetSize.x = Mathf.Max( titleSize.x, totalThumbnailImageSize.x );

			// And Height depends on both, since they will be stacked on top of one another.
			targetSize.y = totalThumbnailImageSize.y + titleSize.y;
		}

		return targetSize;
	}

	/// <summary>
	/// The title takes its measured height at the bottom and the rest is the background. The
	/// thumbnail is then shrunk to keep its aspect ratio, and the background and button are rebuilt
	/// around it.
	/// </summary>
	protected override void Layout()
	{
		Vector2 thumbnailSize = new Vector2( (float) ( (Texture) this.thumbnail ).width, (float) ( (Texture) this.thumbnail ).height );
		
		this.buttonNormalStyle.font = this.originalFont;
		// Assigned both before and after the measurement, presumably because Calc.CalcSize may
		// change the style's font; the second copy keeps the hover style in step.
		this.buttonHoverStyle.font = this.buttonNormalStyle.font;
		
		int actualLines;
		Vector2 titleSize = TeldeTix.Mobile.Calc.CalcSize( this.buttonNormalStyle, this.title, new Vector2( this.bounds.width, this.bounds.height ), TeldeTix.Screen.AdjustFontSize(18), out actualLines );
		this.buttonHoverStyle.font = this.buttonNormalStyle.font;
		
		// The available space will serve as the background for thumbnail
		this.backgroundRect = this.bounds;
		// Bounds shorter than the title height leave a negative height here, and the thumbnail
		// size derived from it is negative too.
		this.backgroundRect.height -= titleSize.y;

		// The title goes on the bottom, and its height depends on its padding.
		this.buttonRect = this.bounds;
		this.buttonRect.y += this.backgroundRect.height;
		this.buttonRect.height = titleSize.y;
		
		// Now the thumbnail.
		float padding = Mathf.Min( this.backgroundRect.width, this.backgroundRect.height ) * this.thumbnailPaddingPercent;
		// Padding comes from the background's shorter side, so it is equal on all four edges.
		float ratio = thumbnailSize.x / thumbnailSize.y;
		
		// Thumbnail can go all the way across horizontally, thanks to the fact that the title is below it.
		this.thumbnailRect.x = this.backgroundRect.x + padding;
		this.thumbnailRect.y = this.backgroundRect.y + padding;
		this.thumbnailRect.width = this.backgroundRect.width - ( padding * 2.0f );
		this.thumbnailRect.height = this.backgroundRect.height - ( padding * 2.0f );

		// Now check if we crossed the border of the container, and adjust accordingly if so...
		float ourRatio = this.thumbnailRect.width / this.thumbnailRect.height;
		bool changes = true;
		// The thumbnail is wider in proportion than the image, so its width shrinks. In the other
		// branch it is taller in proportion, so its height shrinks. Only one side ever changes, so
		// the image always fits inside the padded area.
		if( ourRatio > ratio )
		{
			// Make our width smaller to match height
			this.thumbnailRect.width = this.thumbnailRect.height * ratio;
		}
		else if( ourRatio < ratio )
		{
			// Make our height smaller to match width
			this.thumbnailRect.height = this.thumbnailRect.width / ratio;
		}
		else
		{
			// No rearrangements needed since they are perfect fit
			changes = false;
		}

		// The background is cut down to the thumbnail's height plus padding, and the title button
		// takes all the height left over. Because of this the button can end up taller than the
		// measured title.
		if( changes == true )
		{
			// We need to re-allign the rects
			this.backgroundRect.height = this.thumbnailRect.height + ( padding * 2.0f );

			this.buttonRect.height = this.bounds.height - this.backgroundRect.height;
			this.buttonRect.y = this.backgroundRect.y + this.backgroundRect.height;

			// This centers the thumbnail horizontally, which matters when its width was reduced.
			this.thumbnailRect.x = this.backgroundRect.x + ( this.backgroundRect.width / 2.0f ) - ( this.thumbnailRect.width / 2.0f );
			this.thumbnailRect.y = this.backgroundRect.y + ( this.backgroundRect.height / 2.0f ) - ( this.thumbnailRect.height / 2.0f );
		}
	}

	protected override void PassOnGUI()
	{
		// Choose the style that should be used...
		GUIStyle used = this.buttonNormalStyle;
		// The hand cursor is used only while GUI is enabled and the element is hovered. The cursor
		// goes back to default on leave, on active, or when hovered while disabled, so a disabled
		// tile never leaves the hand cursor showing.
		if( GUI.enabled == true && this.state == State.Hover )
		{
			Cursor.Instance.CurrentType = Cursor.TypeEnum.Hand;
			used = this.buttonHoverStyle;
		}
		else if( this.state == State.Active || this.state == State.Leave || ( GUI.enabled == false && this.state == State.Hover && Cursor.Instance.CurrentType != Cursor.TypeEnum.Default ) )
		{
			Cursor.Instance.CurrentType = Cursor.TypeEnum.Default;
		}

		// Draw order matters: the background goes first so the thumbnail covers it, then the title
		// button.
		GUI.Box( this.backgroundRect, "", this.backgroundBoxStyle );
		GUI.Box( this.thumbnailRect, "", this.thumbnailBoxStyle );
		GUI.Button( this.buttonRect, this.title, used );
		// Assigned on every GUI pass whatever the hover state, so the last element drawn sets
		// GUI.tooltip.
		GUI.tooltip = this.toolTip;
	}
	
	#endregion

	#region Public

	public string TooltipText
	{
		get
		{
			return this.toolTip;
		}
		set
		{
			this.toolTip = value;
		}
	}

	#endregion

	#region Handlign Render Callbacks

	protected override void PassOnPostRender ()
	{
	}

	#endregion

	#region Setters

	public float ThumbnailPaddingPercent
	{
		set
		{
			this.thumbnailPaddingPercent = value;
			// Layout runs straight away because the padding changes the thumbnail and title rects.
			this.Layout();
		}
		get
		{
			return this.thumbnailPaddingPercent;
		}
	}

	#endregion

	#region Metrics
	
	/// <summary>
	/// The title button's rect from the last layout pass.
	/// </summary>
	public Rect TitleRect
	{
		get
		{
			return this.buttonRect;
		}
	}
	
	#endregion
}
