using UnityEngine;

using TeldeTix.Localization;

namespace TeldeTix.Mobile {
	public partial class PushButton : GUIElement {
		
		public enum BackgroundType
		{
			Black,
			Blue,
		}
		
		/// <summary>
		/// Base font size before screen scaling; the FontSize property replaces the scaled result
		/// but never this constant.
		/// </summary>
		const int originalFontSize = 16;
		int fontSize;
		
		protected GUIStyle style = new GUIStyle();
		protected Font originalFont;
		
		protected Localization.String title = string.Empty;
		protected Texture currentIcon;
		protected Texture2D normalBackground;
		protected Texture2D selectedBackground;
		protected Texture currentIconHover;
		protected Rect iconRect = new Rect(0, 0, 0, 0);
		protected BackgroundType backgroundType = BackgroundType.Blue;
		protected int titleLeftPadding;

		public PushButton()
		{
			fontSize = Screen.AdjustFontSize(originalFontSize);
			
			style.clipping = TextClipping.Overflow;
			style.alignment = TextAnchor.MiddleLeft;
			style.font = Calc.DefaultFontProvider.GetFont(fontSize);
			
			// Kept so the font can be restored after sizing code swaps style.font out.
			originalFont = style.font;
			
			// Tells the base class that reading Bounds must run Layout first, because Layout
			// rewrites the width and height of bounds.
			this.layoutChangesBounds = true;

			// backgroundType starts as Blue, so this assignment differs from it and the Black
			// textures and colors really get applied; setting Blue here would load nothing, since
			// the setter skips equal values.
			Background = BackgroundType.Black;
		}
		
		/// <summary>
		/// Icon which gets drawn onstage
		/// </summary>		
		public virtual Texture Icon
		{
			get
			{
				return currentIcon;
			}
			set
			{
				currentIcon = value;
				
				needsLayout = true;
			}
		}
		
		/// <summary>
		/// Icon which gets drawn onstage when the button is hovered
		/// </summary>			
		public virtual Texture IconHover
		{
			get
			{
				return currentIconHover;
			}
		 	set
			{
				currentIconHover = value;
				
				needsLayout = true;
			}
		}
		
		/// <summary>
		/// Computes the actual size of the button, calculating the size for title and icon
		/// </summary>
		/// <param name='size'>
		/// Size.
		/// </param>
		public override Vector2 GetSizeThatFits(Vector2 size)
		{
			// Computing the size changes the internal Font object and the left padding of the style,
			// so both are saved here and restored afterwards.
			Font font = style.font;
			// The helper writes style.padding.left as well as the font, so a sizing query would
			// otherwise shift the title of an already laid out button.
			int leftPadding = style.padding.left;
			float marginForNonMobile = 0f;
			Vector2 iconSize = new Vector2(0f, 0f);
			Vector2 returnValue = InternalGetSizeThatFits(size, out iconSize, out marginForNonMobile);
			style.font = font;
			style.padding.left = leftPadding;
			return returnValue;
		}
		
		protected override void PassOnGUI()
		{	
			// Bounds sit at the origin because OnGUI draws inside a group placed at the frame's
			// position.
			if(GUI.Button(bounds, title.LocalizedValue, style))
			{
				// A click only sets Active here; the base class recomputes state on the next OnGUI
				// call.
				state = State.Active;
			}
			
			Texture texture;
			// With no hover icon set, the normal icon is still drawn during hover.
			if(state == State.Hover && currentIconHover != null)
			{
				texture = currentIconHover;				
			}
			else
			{
				texture = currentIcon;
			}
			
			if(texture != null)
			{
				GUI.DrawTexture(iconRect, texture);
			}
		}
	
		/// <summary>
		/// Title of the button. It will be localized.
		/// </summary>
		public virtual string Title
		{
			get
			{
				return title.RawValue;
			}
			set
			{
				// Comparing before assigning avoids a relayout when the same title is set again.
				if(title != value)
				{
					title = value;
					needsLayout = true;
				}
			}
		}
		
		public int TitleLeftPadding
		{
			get
			{
				return titleLeftPadding;
			}
			set
			{
				if(titleLeftPadding != value)
				{
					titleLeftPadding = value;
					
					needsLayout = true;
				}
			}
		}
		
		/// <summary>
		/// Font size of the button. It should be able to calculate the best font size for every screen
		/// size based on the original font size (16). If this somehow does not work, use this method
		/// to change the text size manually.
		/// </summary>
		/// <value>
		/// The font size.
		/// </value>
		public int FontSize
		{
			get
			{
				// The getter lays the button out first, so a read after a pending change runs
				// Layout.
				if(needsLayout)
				{
					Layout();
					needsLayout = false;
				}
				return fontSize;
			}
			set
			{
				if(fontSize != value)
				{
					fontSize = value;
					// A new size loads a matching font, and the reference kept for restoring is
					// updated with it.
					style.font = Calc.DefaultFontProvider.GetFont(fontSize);
					originalFont = style.font;
					needsLayout = true;
				}
			}
		}
		
		protected override void Layout()
		{		
			// Bounds are relative to the frame, so the origin is zeroed and only the size is
			// carried over.
			bounds = frame;
			bounds.x = 0;
			bounds.y = 0;
			
			float marginForNonMobile = 0f;
			Vector2 iconSize = new Vector2(0, 0);
			Vector2 newSize = InternalGetSizeThatFits(new Vector2(bounds.width, bounds.height), out iconSize, out marginForNonMobile);
			
			this.iconRect.width = iconSize.x;
			this.iconRect.height = iconSize.y;
			
			bounds.width = newSize.x;
			bounds.height = newSize.y;
			
			iconRect.x = bounds.x;
			// Text starts after the icon. For example, a 24 px icon with TitleLeftPadding 4 gives
			// a left padding of 28.
			style.padding.left = (int)iconRect.width + titleLeftPadding;
			if(marginForNonMobile > 0)
			{
				// A positive margin is split one third before the icon and two thirds added to the
				// text padding. For example, a margin of 30 moves the icon 10 px and adds 20 px to
				// the padding.
				iconRect.x += marginForNonMobile / 3;
				style.padding.left += (int)(2 * marginForNonMobile / 3);
			}
			// Centers the icon vertically inside the button's height.
			iconRect.y = bounds.y + (bounds.height / 2) - (iconRect.height / 2);
		}
		
		/// <summary>
		/// Position of the button in the parent control. Use it to change the position of ths
		/// button in pixels.
		/// </summary>
		public Vector2 Position
		{
			get
			{
				return new Vector2(frame.x, frame.y);
			}
			set
			{
				// Only the position changes and needsLayout stays false, because Layout uses only
				// the frame's size.
				this.frame.x = value.x;
				this.frame.y = value.y;
			}
		}
		
		/// <summary>
		/// Background type of the button
		/// </summary>
		public BackgroundType Background
		{
			get
			{
				return backgroundType;
			}
			set
			{
				// Equal values return early, so assigning the current type never reloads textures.
				if(value != backgroundType)
				{
					backgroundType = value;
					
					if(backgroundType == BackgroundType.Black)
					{
						style.normal.textColor = new Color(0.698f, 0.698f, 0.698f, 1f);
						style.hover.textColor = Color.white;
						normalBackground = Resources.Load("Mobile/Textures/MMBottomButton") as Texture2D;
						style.normal.background = normalBackground;
						selectedBackground = Resources.Load("Mobile/Textures/MMBottomButtonOver") as Texture2D;
						style.hover.background = selectedBackground;
					}
					else if(backgroundType == BackgroundType.Blue)
					{
						style.hover.textColor = Color.white;
						style.normal.textColor = new Color(0.247f, 0.247f, 0.247f, 1f);
						normalBackground = Resources.Load("Mobile/Textures/UserButton") as Texture2D;
						style.normal.background = normalBackground;
						// Both themes share the same hover background and hover text color; they
						// differ only in their normal state.
						selectedBackground = Resources.Load("Mobile/Textures/MMBottomButtonOver") as Texture2D;
						style.hover.background = selectedBackground;
					}
				}
			}
		}
	}
}
