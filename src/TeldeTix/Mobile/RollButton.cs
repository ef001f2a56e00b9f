using System;
using UnityEngine;

namespace TeldeTix.Mobile {

	/// <summary>
	/// A plain IMGUI button with a caret graphic. Init and then Build must run before drawing,
	/// since the styles and caretRect are only created there.
	/// </summary>
	public class RollButton
	{
		public Rect rect;
		public Vector2 offset;
		
		public Texture2D texture;
		public Texture2D textureOver;

		public Rect caretRect;

		GUIStyle style;
		GUIStyle styleHover;
		GUIStyle styleNoHover;

		public bool active;

		Texture2D caret;
		Texture2D caretOver;
		Texture2D caretLeft;
		Texture2D caretLeftOver;
		Vector2 caretSize;
		GUIStyle caretStyle;
		GUIStyle caretStyleOver;

		Caret bCaret;

		bool showCaretLeft;
		
		public enum Type
		{
			Default,
			DefaultSmall,
			DefaultLarge,
			MMLeft,
			UserName,
			UserNameNoHighlight,
			UserNameSmall,
			UserNameSmallNoHighlight,
			History,
			Start,
			StartSmall,
			Pause,
			PauseSmall,
			Stop,
			StopSmall
		}
		
		public enum BoxType
		{
			Normal,
			AsIfHovered,
			AsIfNotHovered
		}

		public string text {
			get {
				return internalText.RawValue;
			}
			set {
				internalText = value;
			}
		}

		public RollButton()
		{
		}

		public RollButton(Type buttonType, string _text)
		{
			Init(buttonType, _text);
		}

		/// <summary>
		/// The cast picks the string conversion so that the field starts from a null string.
		/// </summary>
		private Localization.String internalText = (string)null;

		bool rolloverChangesBackground = true;
		bool showCaret = true;

		/// <summary>
		/// Init can be called again to re-theme the button: it resets rolloverChangesBackground,
		/// offset and active, but not showCaret or showCaretLeft.
		/// </summary>
		public void Init(Type buttonType, string _text)
		{
			text = _text;
			rolloverChangesBackground = true;

			// The first switch only picks the caret and the highlight flag. Any Type value that
			// has no case leaves bCaret unassigned, and the caret calls below it would then fail.
			switch(buttonType)
			{
				case Type.Default:
					bCaret = Caret.instance;
					break;
				case Type.DefaultSmall:
					bCaret = Caret.instance;
					break;
				case Type.DefaultLarge:
					bCaret = Caret.instance;
					break;
				case Type.MMLeft:
					bCaret = Caret.instance;
					break;
				case Type.UserName:
					bCaret = Caret.instance;
					break;
				case Type.UserNameNoHighlight:
					bCaret = Caret.instance;
					// The NoHighlight types also load no textureOver, so their hover background is
					// left null.
					rolloverChangesBackground = false;
					break;
				case Type.UserNameSmall:
					bCaret = Caret.instance;
					break;
				case Type.UserNameSmallNoHighlight:
					bCaret = Caret.instance;
					rolloverChangesBackground = false;
					break;
				case Type.History:
					bCaret = Caret.instance;
					break;
				case Type.Start:
					bCaret = PlayCaret.instance;
					break;
				case Type.StartSmall:
					bCaret = PlayCaret.instance;
					break;
				case Type.Pause:
					bCaret = PauseCaret.instance;
					break;
				case Type.PauseSmall:
					bCaret = PauseCaret.instance;
					break;
				case Type.Stop:
					bCaret = StopCaret.instance;
					break;
				case Type.StopSmall:
					bCaret = StopCaret.instance;
					break;
			}

			caret = bCaret.GetTexture();
			caretOver = bCaret.GetTextureOver();
			caretSize = bCaret.GetCaretSize();
			caretStyle = bCaret.GetStyle();
			// This copy's normal background is the caret's hover background, so a box drawn with
			// it looks hovered without the pointer over it.
			caretStyleOver = new GUIStyle(caretStyle);
			caretStyleOver.normal.background = caretStyle.hover.background;

			style = new GUIStyle();
			style.clipping = TextClipping.Overflow;
			style.hover.textColor = new Color(1, 1, 1, 1);
			style.alignment = TextAnchor.MiddleLeft;

			offset = new Vector2(0, 0);
			active = true;
			
			switch(buttonType)
			{
				case Type.Default:
					texture = Resources.Load("Mobile/Textures/MMBottomButton") as Texture2D;
					textureOver = Resources.Load("Mobile/Textures/MMBottomButtonOver") as Texture2D;
					style.font = Calc.DefaultFontProvider.GetFont(Screen.AdjustFontSize(16));
					style.normal.textColor = new Color(0.698f, 0.698f, 0.698f, 1f);
					break;
				case Type.DefaultSmall:
					texture = Resources.Load("Mobile/Textures/MMBottomButton") as Texture2D;
					textureOver = Resources.Load("Mobile/Textures/MMBottomButtonOver") as Texture2D;
					style.font = Calc.DefaultFontProvider.GetFont(Screen.AdjustFontSize(14));
					style.normal.textColor = new Color(0.698f, 0.698f, 0.698f, 1f);
					break;
				case Type.DefaultLarge:
					texture = Resources.Load("Mobile/Textures/MMBottomButton") as Texture2D;
					textureOver = Resources.Load("Mobile/Textures/MMBottomButtonOver") as Texture2D;
					style.font = Calc.DefaultFontProvider.GetFont(Screen.AdjustFontSize(15));
					style.normal.textColor = new Color(0.698f, 0.698f, 0.698f, 1f);
					break;
				case Type.MMLeft:
					texture = Resources.Load("Mobile/Textures/MMLeftButton") as Texture2D;
					textureOver = Resources.Load("Mobile/Textures/MMLeftButtonOver") as Texture2D;
					style.font = Calc.DefaultFontProvider.GetFont(Screen.AdjustFontSize(15));
					style.normal.textColor = new Color(0.247f, 0.247f, 0.247f, 1f);
					break;
				case Type.UserName:
					texture = Resources.Load("Mobile/Textures/UserButton") as Texture2D;
					textureOver = Resources.Load("Mobile/Textures/MMBottomButtonOver") as Texture2D;
					style.font = Calc.DefaultFontProvider.GetFont(Screen.AdjustFontSize(16));
					style.normal.textColor = new Color(0.247f, 0.247f, 0.247f, 1f);
					break;
				case Type.UserNameNoHighlight:
					texture = Resources.Load("Mobile/Textures/UserButton") as Texture2D;
					style.font = Calc.DefaultFontProvider.GetFont(Screen.AdjustFontSize(16));
					style.normal.textColor = new Color(0.247f, 0.247f, 0.247f, 1f);
					break;
				case Type.UserNameSmall:
					texture = Resources.Load("Mobile/Textures/UserButton") as Texture2D;
					textureOver = Resources.Load("Mobile/Textures/MMBottomButtonOver") as Texture2D;
					style.font = Calc.DefaultFontProvider.GetFont(Screen.AdjustFontSize(12));
					style.normal.textColor = new Color(0.247f, 0.247f, 0.247f, 1f);
					break;
				case Type.UserNameSmallNoHighlight:
					texture = Resources.Load("Mobile/Textures/UserButton") as Texture2D;
					style.font = Calc.DefaultFontProvider.GetFont(Screen.AdjustFontSize(12));
					style.normal.textColor = new Color(0.247f, 0.247f, 0.247f, 1f);
					break;
				case Type.History:
					texture = Resources.Load("Mobile/Textures/MMLabelHistory") as Texture2D;
					textureOver = Resources.Load("Mobile/Textures/MMLabelHistory") as Texture2D;
					style.font = Calc.DefaultFontProvider.GetFont(Screen.AdjustFontSize(15));
					style.normal.textColor = new Color(0.698f, 0.698f, 0.698f, 1f);
					break;
				case Type.Start:
					texture = Resources.Load("Mobile/Textures/MMBottomButton") as Texture2D;
					// The playback types use the same texture for both states, so hovering does
					// not change their background.
					textureOver = Resources.Load("Mobile/Textures/MMBottomButton") as Texture2D; // No over for this one!
					style.font = Calc.DefaultFontProvider.GetFont(Screen.AdjustFontSize(13));
					style.normal.textColor = new Color(0.698f, 0.698f, 0.698f, 1f);
					break;
				case Type.StartSmall:
					texture = Resources.Load("Mobile/Textures/MMBottomButton") as Texture2D;
					textureOver = Resources.Load("Mobile/Textures/MMBottomButton") as Texture2D;
					style.font = Calc.DefaultFontProvider.GetFont(Screen.AdjustFontSize(10));
					style.normal.textColor = new Color(0.698f, 0.698f, 0.698f, 1f);
					break;
				case Type.Pause:
					texture = Resources.Load("Mobile/Textures/MMBottomButton") as Texture2D;
					textureOver = Resources.Load("Mobile/Textures/MMBottomButton") as Texture2D; // No over for this one!
					style.font = Calc.DefaultFontProvider.GetFont(Screen.AdjustFontSize(13));
					style.normal.textColor = new Color(0.698f, 0.698f, 0.698f, 1f);
					break;
				case Type.PauseSmall:
					texture = Resources.Load("Mobile/Textures/MMBottomButton") as Texture2D;
					textureOver = Resources.Load("Mobile/Textures/MMBottomButton") as Texture2D;
					style.font = Calc.DefaultFontProvider.GetFont(Screen.AdjustFontSize(10));
					style.normal.textColor = new Color(0.698f, 0.698f, 0.698f, 1f);
					break;
				case Type.Stop:
					texture = Resources.Load("Mobile/Textures/MMBottomButton") as Texture2D;
					textureOver = Resources.Load("Mobile/Textures/MMBottomButton") as Texture2D; // No over for this one!
					style.font = Calc.DefaultFontProvider.GetFont(Screen.AdjustFontSize(13));
					style.normal.textColor = new Color(0.698f, 0.698f, 0.698f, 1f);
					break;
				case Type.StopSmall:
					texture = Resources.Load("Mobile/Textures/MMBottomButton") as Texture2D;
					textureOver = Resources.Load("Mobile/Textures/MMBottomButton") as Texture2D;
					style.font = Calc.DefaultFontProvider.GetFont(Screen.AdjustFontSize(10));
					style.normal.textColor = new Color(0.698f, 0.698f, 0.698f, 1f);
					break;
			}
			
			style.normal.background = texture;
			style.hover.background = textureOver;

			styleHover = new GUIStyle(style);
			// styleHover always looks hovered because its normal state holds the hover background
			// and hover text color.
			styleHover.normal.background = textureOver; // Set background to hover in styleHover normal state (as if it is hovered)
			styleHover.normal.textColor = style.hover.textColor;

			styleNoHover = new GUIStyle(style);
			// styleNoHover never looks hovered because its hover state mirrors the normal state.
			styleNoHover.hover.background = style.normal.background; // Set hover background to normal in styleNoHover hover state (as if it is not hovered)
			styleNoHover.hover.textColor = style.normal.textColor;
		}

		/// <summary>
		/// Set custom images for the not rollovered and the rollovered state. Also specify if we want
		/// to show a caret for this button. The caret will be the default caret.
		/// </summary>
		/// <param name="textureFileNotOver">Texture file not over.</param>
		/// <param name="textureFileOver">Texture file over.</param>
		/// <param name="doShowCaret">If set to <c>true</c> do show caret.</param>
		public void SetImages(string textureFileNotOver, string textureFileOver, bool doShowCaret)
		{
			texture = Resources.Load(textureFileNotOver) as Texture2D;
			textureOver = Resources.Load(textureFileOver) as Texture2D;
			// All three styles are updated together; changing only style would leave
			// GUIButtonAsBox drawing the old images.
			style.normal.background = texture;
			style.hover.background = textureOver;

			styleHover.normal.background = textureOver;
			styleHover.hover.background = textureOver;

			styleNoHover.normal.background = texture;
			styleNoHover.hover.background = texture;

			showCaret = doShowCaret;
		}

		/// <summary>
		/// Set the color of the button text.
		/// </summary>
		/// <value>The color of the text.</value>
		public Color TextColor
		{
			get
			{
				return style.normal.textColor;
			}
			set
			{
				style.normal.textColor = value;
			}
		}

		/// <summary>
		/// Gets the width/height ratio of the source texture file, no matter what the size of the actual
		/// button is.
		/// </summary>
		/// <returns>The source texture ratio.</returns>
		public float GetSourceTextureRatio()
		{
			// Reads the texture's own pixel size, so the ratio stays the same whatever rect is. A
			// null texture, for example from a failed load, throws here.
			return ((float)texture.width / texture.height);
		}
		
		/// <summary>
		/// Calling Build() is mandatory after setting all custom styling values for the button.
		/// Specifying texture files here is allowed, but will be overwritten by SetImages (see above).
		/// NOTE: The special aspect which needs building additionally is putting the caret in the
		/// correct position. Above, you can specify the size of the caret with your own caret class if
		/// you want. Please refer to any of the given examples in here if you want to quickly create
		/// your own caret (i.e. StopCaret).
		/// </summary>
		public void Build()
		{
			// Call Build again whenever rect changes. The caret is centered vertically: a rect 40
			// high with an 18 px caret gives y = rect.y + 11.
			caretRect = new Rect(rect.x + bCaret.GetCaretLeft(rect.width), rect.y + (rect.height - caretSize.y) / 2, caretSize.x, caretSize.y);
			
			// The text padding comes from the caret so the text clears it; it is copied to the
			// other two styles so every box variant aligns the same way.
			style.padding.left = (int)bCaret.GetTextLeft(rect.width);

			styleHover.padding.left = style.padding.left;
			styleNoHover.padding.left = style.padding.left;
		}
		
		/// <summary>
		/// Regular button style
		/// </summary>
		public bool GUIButton()
		{
			bool isHit = false;
			
			if(active)
			{
				if(GUI.Button(rect, internalText.LocalizedValue, style))
				{
					isHit = true;
				}

				if(showCaret)
				{
					// The caret's hover look follows Over(), and Over() adds offset to rect, while
					// the button's own hover follows the unshifted rect.
					if(rolloverChangesBackground && Over())
					{
						if(showCaretLeft)
						{
							GUI.Box(caretRect, caretLeftOver, caretStyle);
						}
						else
						{
							GUI.Box(caretRect, caretOver, caretStyle);
						}
					}
					else
					{
						if(showCaretLeft)
						{
							GUI.Box(caretRect, caretLeft, caretStyle);
						}
						else
						{
							GUI.Box(caretRect, caret, caretStyle);
						}
					}
				}
			}
			return isHit;
		}
		
		/// <summary>
		///	GUI Button style disguised as under/overlay
		/// </summary>
		/// <param name='boxType'>
		/// Box Type.
		/// </param>
		public void GUIButtonAsBox(BoxType boxType = BoxType.Normal)
		{
			if(active)
			{
				// The style is chosen to force the hovered or unhovered look whatever the pointer
				// does. Nothing here responds to a click.
				GUI.Box(rect, internalText.LocalizedValue, (boxType == BoxType.AsIfHovered ? styleHover : (boxType == BoxType.AsIfNotHovered ? styleNoHover : style)));
		
				if(showCaret)
				{
					if(showCaretLeft)
					{
						// The caret only shows as hovered for AsIfHovered; AsIfNotHovered and
						// Normal draw it the same way.
						GUI.Box(caretRect, caretLeft, (boxType == BoxType.AsIfHovered ? caretStyleOver : caretStyle));
					}
					else
					{
						GUI.Box(caretRect, caret, (boxType == BoxType.AsIfHovered ? caretStyleOver : caretStyle));
					}
				}
			}
		}

		public bool Over()
		{
			// Returns false while the GUI is disabled, so a disabled button never shows a hovered
			// caret.
			if(GUI.enabled)
			{
				// offset lets a caller shift the hit test, for example when rect is given in
				// coordinates of an enclosing group while the mouse position is not.
				Rect r = new Rect(rect.x + offset.x, rect.y + offset.y, rect.width, rect.height);
				return r.Contains(Event.current.mousePosition);
			}
			else
			{
				return false;
			}
		}

		public void ShowCaretLeft()
		{
			// The left textures must be loaded before showCaretLeft is set; otherwise drawing
			// would use null textures.
			caretLeft = bCaret.GetTextureLeft();
			caretLeftOver = bCaret.GetTextureLeftOver();
			showCaretLeft = true;
		}

		/// <summary>
		/// Swaps the carets.
		/// </summary>
		public void SwapCarets()
		{
			// Only the set currently shown is swapped, so a swap done before ShowCaretLeft does
			// not carry over to the left carets.
			if(showCaretLeft)
			{
				Texture2D tExchanger = caretLeft;
				caretLeft = caretLeftOver;
				caretLeftOver = tExchanger;
			}
			else
			{
				Texture2D tExchanger = caret;
				caret = caretOver;
				caretOver = tExchanger;
			}
		}
		
		/// <summary>
		/// Gets the style for further customizations.
		/// </summary>
		/// <value>The style.</value>
		public GUIStyle Style
		{
			get
			{
				return style;
			}
		}
	}
}
