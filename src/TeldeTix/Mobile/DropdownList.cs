/*
 * Shows a popup list of selectable text items with Unity's immediate-mode GUI: a small tip texture
 * drawn at an anchor point, a background box of rows below or above it, and an optional
 * description balloon beside a row. Items go through Add into allItems (with any pending
 * separator) and items. Layout filters allItems into visibleItems and sizes rows and padding, then
 * CalculateRectangles places the box inside the frame; when the box overflows and scrolling is
 * enabled, ScrollList picks a window of rows framed by arrow rows. Layout is lazy: setters mark
 * needsLayout, and the Offset setter and the TipRect and FitsIntoFrame getters run it. PassOnGUI
 * draws rows, handles arrow, hover and wheel scrolling, and reports selections through
 * ItemSelectionHandler; on touch input an item is first highlighted, then selected by a second tap
 * or after a half-second delay.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace TeldeTix.Mobile
{
	/// <summary>
	/// Geometry is frame-local, since bounds x and y are reset to zero. Item rects are relative to
	/// itemsRect because rows are drawn inside a GUI group. Description rects are in frame space
	/// and are drawn after that group ends.
	/// </summary>
	public class DropdownList : GUIElement
	{
	    /// <summary>
	    /// Auto-repeat state while a mouse hovers over an arrow row. Wheel scrolling is accepted
	    /// only while it is None, so hover scrolling and wheel scrolling don't mix.
	    /// </summary>
	    protected enum ScrollingState
	    {
	        None,
	        ScrollingUp,
	        ScrollingDown
	    }

	    //! Item is a base class for elements of Menu component.
		public class Item
		{
	        /// <summary>
	        /// Value handed back on selection: it is copied into lastSelectedItemData, and the
	        /// handler can read it through the item's Data.
	        /// </summary>
	        protected object data;

	        public Item()
	        {
	        }

	        /// <summary>
	        /// Starts as an empty localized string; AdvancedItem's constructor writes this field
	        /// directly, bypassing the Text setter.
	        /// </summary>
	        protected TeldeTix.Localization.String text = (TeldeTix.Localization.String)string.Empty;
	        public virtual TeldeTix.Localization.String Text
	        {
	            get
	            {
	                return text;
	            }
	            set
	            {
	                text = value;
	            }
	        }

	        protected bool active = true;
	        public virtual bool Active
	        {
	            get
	            {
	                return active;
	            }
	            set
	            {
	                active = value;
	            }
	        }

	        /// <summary>
	        /// Layout skips hidden items, so they take no row. The arrow items use the same flag to
	        /// tell PassOnGUI whether to draw and handle them.
	        /// </summary>
	        protected bool visible = true;
	        public virtual bool Visible
	        {
	            get
	            {
	                return visible;
	            }
	            set
	            {
	                visible = value;
	            }
	        }

	        /// <summary>
	        /// Only the protected field holds the value, so outside code can read Data but only the
	        /// AdvancedItem constructor sets it.
	        /// </summary>
	        public object Data
	        {
	            get
	            {
	                return data;
	            }
	            private set
	            {
	            }
	        }

	        /// <summary>
	        /// Row rectangle relative to itemsRect. Layout sets its width and height, and
	        /// ScrollList and CalculateRectangles move only its y.
	        /// </summary>
	        protected Rect rect = new Rect(0f, 0f, 0f, 0f);
	        public Rect Rect
	        {
	            get
	            {
	                return rect;
	            }
	            private set
	            {
	            }
            }

            /// <summary>
            /// Plain auto-property in the base; AdvancedItem overrides only the setter, so reads
            /// still come from this backing value.
            /// </summary>
            public virtual TeldeTix.Localization.String Description { get; set; }
		}

		/// <summary>
		/// Raised with the list and the chosen item when a selection completes, either at once or
		/// from the delayed touch coroutine.
		/// </summary>
		public delegate void OnItemSelect(DropdownList sender, Item item);

	    /// <summary>
	    /// Concrete row type used for every entry, separator and arrow. Its overridden setters
	    /// raise AdvancedItemChangeHandler only when the stored value actually changes, which lets
	    /// the owning list mark itself for layout.
	    /// </summary>
	    protected class AdvancedItem : Item
	    {
	        /// <summary>
	        /// No handler is attached yet, so assigning Description here raises nothing; Add
	        /// subscribes afterwards.
	        /// </summary>
	        public AdvancedItem(string text, string description, object data)
	        {
                this.text = (TeldeTix.Localization.String)text;
	            Description = (TeldeTix.Localization.String)description;
	            this.data = data;
	        }

	        /// <summary>
	        /// Used only by CreateSeparator; a separator keeps the empty text and its Description
	        /// is never assigned.
	        /// </summary>
	        private AdvancedItem() : base()
	        {
	        }

	        public enum ChangeType
	        {
	            Text,
	            Description,
	            Visible,
                Active
	        }

	        /// <summary>
	        /// changeType names which property moved, so the listener can ignore changes that need
	        /// no layout.
	        /// </summary>
	        public delegate void OnAdvancedItemChange(AdvancedItem sender, ChangeType changeType);

	        public event OnAdvancedItemChange AdvancedItemChangeHandler;

	        private bool isSeparator = false;
	        /// <summary>
	        /// Separators are only ever put in allItems, never in items, so they don't count toward
	        /// ItemCount or shift GetItemAt indices.
	        /// </summary>
	        public static AdvancedItem CreateSeparator()
	        {
	            AdvancedItem item = new AdvancedItem();
	            item.isSeparator = true;
	            return item;
	        }

	        public bool IsSeparator
	        {
	            get
	            {
	                return isSeparator;
	            }
	        }

	        /// <summary>
	        /// The old and new values are compared after the base assignment, so setting "A" over
	        /// "A" raises nothing while setting "B" over "A" raises a Text change.
	        /// </summary>
	        public override TeldeTix.Localization.String Text
	        {
	            get
	            {
	                return base.Text;
	            }
	            set
	            {
	                TeldeTix.Localization.String lastText = base.Text;
	                base.Text = value;
		            if (lastText != text && AdvancedItemChangeHandler != null)
			            AdvancedItemChangeHandler(this, ChangeType.Text);
	            }
	        }

	        /// <summary>
	        /// The owning list ignores Active changes for layout, because they only switch between
	        /// active and inactive styles when drawing.
	        /// </summary>
	        public override bool Active
	        {
	            get
	            {
	                return base.Active;
	            }
	            set
	            {
	                bool lastActive = base.Active;
	                base.Active = value;
		            if (lastActive != active && AdvancedItemChangeHandler != null)
			            AdvancedItemChangeHandler(this, ChangeType.Active);
	            }
	        }

	        /// <summary>
	        /// Visibility decides which rows Layout keeps, so a real change here makes the list
	        /// relayout.
	        /// </summary>
	        public override bool Visible
	        {
	            get
	            {
	                return base.Visible;
	            }
	            set
	            {
	                var lastVisible = base.Visible;
	                base.Visible = value;
		            if (lastVisible != visible && AdvancedItemChangeHandler != null)
			            AdvancedItemChangeHandler(this, ChangeType.Visible);
	            }
	        }

	        /// <summary>
	        /// Hides the base read-only Rect with a writable one. Code that holds the object as an
	        /// Item sees the base getter, which returns the same field.
	        /// </summary>
	        public new Rect Rect
	        {
	            get
	            {
	                return rect;
	            }
	            set
	            {
	                rect = value;
	            }
	        }

	        /// <summary>
	        /// A public field, not a property, so callers can assign its x or y in place; as a
	        /// property those member assignments on the returned copy would not compile. Holds
	        /// frame-space coordinates.
	        /// </summary>
	        public Rect DescriptionRect = new Rect();
	        /// <summary>
	        /// Always one of the four per-instance description styles; ScrollList uses reference
	        /// equality with the flipped styles to tell which side the balloon is on.
	        /// </summary>
	        public GUIStyle DescriptionStyle;

	        /// <summary>
	        /// The comparison uses the value stored after assignment, so only real changes reach
	        /// the listener.
	        /// </summary>
	        public override TeldeTix.Localization.String Description
	        {
	            set
	            {
	                var lastText = base.Description;
                    base.Description = value;
		            if (lastText != base.Description && AdvancedItemChangeHandler != null)
			            AdvancedItemChangeHandler(this, ChangeType.Description);
	            }
	        }
	    }

	    /// <summary>
	    /// Padding is 8% of the smaller box dimension; for example, a box 200 wide and 300 tall
	    /// gets min(16, 24) = 16.
	    /// </summary>
	    protected const float paddingPercent = 0.08f;


		public event OnItemSelect ItemSelectionHandler;


		/// <summary>
		/// Tip anchor in frame-local coordinates. Horizontally it is the tip's center; vertically
		/// it is the tip's top edge, or its bottom edge when TipIsAtBottom.
		/// </summary>
		protected Vector2 offset = new Vector2(0.0f, 0.0f);

		/// <summary>
		/// Every added entry, separators included, in insertion order; Layout reads only this list.
		/// </summary>
		protected List<AdvancedItem> allItems = new List<AdvancedItem>();
        /// <summary>
        /// Real items only, with no separators; backs ItemCount and GetItemAt, so public indices
        /// skip separators.
        /// </summary>
        private List<AdvancedItem> items = new List<AdvancedItem>();

        /// <summary>
        /// itemsRect is the background box and itemsTopRect the tip, both frame-local;
        /// itemsTopRect's size is fixed in the constructor at half the tip texture's size.
        /// </summary>
        protected Rect itemsRect = new Rect(0.0f, 0.0f, 0.0f, 0.0f);
        protected Rect itemsTopRect = new Rect(0.0f, 0.0f, 0.0f, 0.0f);
		protected int itemFontSize = Screen.AdjustFontSize(16);
		/// <summary>
		/// With the base styles, Unity lights a row under the mouse. The Highlighted copies always
		/// draw lit because normal is replaced by hover, and the NonHighlighted copies never light
		/// because hover is replaced by normal. PassOnGUI uses the latter two on touch input, so
		/// lighting follows the tap highlight rather than the pointer.
		/// </summary>
		protected GUIStyle itemStyle = new GUIStyle();
	    protected GUIStyle itemStyleHighlighted;
	    protected GUIStyle itemStyleNonHighlighted;
	    protected GUIStyle inactiveItemStyle = new GUIStyle();
	    protected GUIStyle inactiveItemStyleHighlighted;
	    protected GUIStyle inactiveItemStyleNonHighlighted;

	    protected Texture itemsBackground;
	    protected Texture itemsBackgroundTop;
	    protected Texture itemsBackgroundBottom;
	    /// <summary>
	    /// Horizontal inset of row text and top inset of the first row, computed in Layout from
	    /// paddingPercent.
	    /// </summary>
	    protected float padding;

	    /// <summary>
	    /// Item whose description balloon is drawn; on touch input it is also the item awaiting a
	    /// confirming second tap or the delayed selection.
	    /// </summary>
	    private AdvancedItem highLightedItem;
	    /// <summary>
	    /// Pending delayed selection, started by a touch tap on an item without a description. It
	    /// is stopped on any new click and when the list is hidden.
	    /// </summary>
	    private Coroutine currentCompleteItemSelectionCoroutine;

	    private GUIStyle standardDescriptionStyle;
        /// <summary>
        /// Rebuilds its copy when none is cached or when the cached background texture is gone,
        /// since a destroyed Unity texture compares equal to null. The font is set one size below
        /// the item font.
        /// </summary>
        private GUIStyle AltDescriptionStyle
	    {
	        get
	        {
	            if (altDescriptionStyle != null && altDescriptionStyle.normal.background != null)
	                return altDescriptionStyle;
	            altDescriptionStyle = new GUIStyle(CommonAltDescriptionStyle);
	            SetDescriptionStyleFontSize(altDescriptionStyle, itemFontSize - 1);
	            return altDescriptionStyle;
	        }
	    }

	    private GUIStyle altDescriptionStyle;
        private GUIStyle StandardDescriptionStyle
	    {
	        get
	        {
	            if (standardDescriptionStyle != null && standardDescriptionStyle.normal.background != null)
	                return standardDescriptionStyle;
	            standardDescriptionStyle = new GUIStyle(CommonStandardDescriptionStyle);
                SetDescriptionStyleFontSize(standardDescriptionStyle, itemFontSize - 1);
	            return standardDescriptionStyle;
	        }
	    }

	    private GUIStyle standardFlippedDescriptionStyle;
        private GUIStyle StandardFlippedDescriptionStyle
	    {
	        get
	        {
                if (standardFlippedDescriptionStyle != null && standardFlippedDescriptionStyle.normal.background != null)
	                return standardFlippedDescriptionStyle;
                standardFlippedDescriptionStyle = new GUIStyle(CommonStandardFlippedDescriptionStyle);
                SetDescriptionStyleFontSize(standardFlippedDescriptionStyle, itemFontSize - 1);
	            return standardFlippedDescriptionStyle;
	        }
	    }

	    private GUIStyle altFlippedDescriptionStyle;
        private GUIStyle AltFlippedDescriptionStyle
	    {
	        get
	        {
                if (altFlippedDescriptionStyle != null && altFlippedDescriptionStyle.normal.background != null)
	                return altFlippedDescriptionStyle;
                altFlippedDescriptionStyle = new GUIStyle(CommonAltFlippedDescriptionStyle);
                SetDescriptionStyleFontSize(altFlippedDescriptionStyle, itemFontSize - 1);
	            return altFlippedDescriptionStyle;
	        }
	    }

	    /// <summary>
	    /// Static templates shared by every list. Instance properties copy them so that
	    /// SetDescriptionStyleFontSize on one list never changes another list's font or padding.
	    /// </summary>
	    private static GUIStyle commonStandardDescriptionStyle;
        private static GUIStyle CommonStandardDescriptionStyle
	    {
	        get
	        {
	            if (commonStandardDescriptionStyle != null && commonStandardDescriptionStyle.normal.background != null)
	                return commonStandardDescriptionStyle;
	            commonStandardDescriptionStyle = new GUIStyle();
                // The borders make GUI.Box stretch only the middle of the texture, keeping the
                // edge rows and columns at their own size.
                commonStandardDescriptionStyle.normal.background = ChangeTransparency(Resources.Load<Texture2D>("Mobile/Textures/MMOverItem"), 1.8f);
	            commonStandardDescriptionStyle.hover.background = commonStandardDescriptionStyle.normal.background;
	            commonStandardDescriptionStyle.border.left = 15;
	            commonStandardDescriptionStyle.border.top = 36;
	            commonStandardDescriptionStyle.border.bottom = 2;
	            commonStandardDescriptionStyle.border.right = 1;
	            commonStandardDescriptionStyle.normal.textColor = Color.white;
	            commonStandardDescriptionStyle.clipping = TextClipping.Overflow;
	            commonStandardDescriptionStyle.alignment = TextAnchor.MiddleLeft;
	            commonStandardDescriptionStyle.wordWrap = true;
	            return commonStandardDescriptionStyle;
	        }
	    }

	    private static GUIStyle commonAltDescriptionStyle;
        private static GUIStyle CommonAltDescriptionStyle
	    {
	        get
	        {
	            if (commonAltDescriptionStyle != null && commonAltDescriptionStyle.normal.background != null)
	                return commonAltDescriptionStyle;
	            // Derived from the standard template but using the vertically flipped texture, so
	            // the top and bottom borders are swapped to match it.
	            commonAltDescriptionStyle = new GUIStyle(CommonStandardDescriptionStyle);
                commonAltDescriptionStyle.normal.background = ChangeTransparency(Resources.Load<Texture2D>("Mobile/Textures/MMOverItemFlipped"), 1.8f);
	            commonAltDescriptionStyle.hover.background = commonAltDescriptionStyle.normal.background;
	            commonAltDescriptionStyle.border.top = 2;
	            commonAltDescriptionStyle.border.bottom = 36;
	            return commonAltDescriptionStyle;
	        }
	    }

	    private static GUIStyle commonStandardFlippedDescriptionStyle;
        private static GUIStyle CommonStandardFlippedDescriptionStyle
	    {
	        get
	        {
                if (commonStandardFlippedDescriptionStyle != null && commonStandardFlippedDescriptionStyle.normal.background != null)
	                return commonStandardFlippedDescriptionStyle;
                // Mirrors the standard texture left to right at runtime, swaps the left and right
                // borders and right-aligns the text, for a balloon placed left of the box.
                commonStandardFlippedDescriptionStyle = new GUIStyle(CommonStandardDescriptionStyle);
                commonStandardFlippedDescriptionStyle.normal.background = FlipHorizontally(commonStandardFlippedDescriptionStyle.normal.background);
                commonStandardFlippedDescriptionStyle.hover.background = commonStandardFlippedDescriptionStyle.normal.background;
                commonStandardFlippedDescriptionStyle.border.left = 1;
                commonStandardFlippedDescriptionStyle.border.right = 15;
                commonStandardFlippedDescriptionStyle.alignment = TextAnchor.MiddleRight;
	            return commonStandardFlippedDescriptionStyle;
	        }
	    }

	    private static GUIStyle commonAltFlippedDescriptionStyle;
        private static GUIStyle CommonAltFlippedDescriptionStyle
	    {
	        get
	        {
                if (commonAltFlippedDescriptionStyle != null && commonAltFlippedDescriptionStyle.normal.background != null)
	                return commonAltFlippedDescriptionStyle;
                // Applies the same mirroring to the vertically flipped texture, giving the fourth
                // combination of sides.
                commonAltFlippedDescriptionStyle = new GUIStyle(CommonAltDescriptionStyle);
                commonAltFlippedDescriptionStyle.normal.background = FlipHorizontally(commonAltFlippedDescriptionStyle.normal.background);
                commonAltFlippedDescriptionStyle.hover.background = commonAltFlippedDescriptionStyle.normal.background;
                commonAltFlippedDescriptionStyle.border.left = 1;
                commonAltFlippedDescriptionStyle.border.right = 15;
                commonAltFlippedDescriptionStyle.alignment = TextAnchor.MiddleRight;
	            return commonAltFlippedDescriptionStyle;
	        }
	    }

        /// <summary>
        /// Text margins track the font's line height. For the standard style, a lineHeight of 18.6
        /// gives a margin of 18 and a left padding of border.left 15 + 18 = 33; the bottom padding
        /// is the larger of 18 and the scaled 16 pixels.
        /// </summary>
        private static void SetDescriptionStyleFontSize(GUIStyle style, int fontSize)
        {
            style.font = Calc.DefaultFontProvider.GetFont(fontSize);
            int textMargin = Mathf.FloorToInt(style.lineHeight);
            style.padding.left = style.border.left + textMargin;
            style.padding.right = textMargin;
            style.padding.top = textMargin;
            style.padding.bottom = System.Math.Max(textMargin, Screen.ScalePixelsY(16));
        }

	    private static GUIStyle separatorStyle;
        /// <summary>
        /// Built in code from a 16x2 texture: the leftmost column has alpha 0.3, the rightmost
        /// 153/255, and the middle 0.75. The null checks rebuild the style if either state's
        /// texture was destroyed.
        /// </summary>
        private static GUIStyle SeparatorStyle
	    {
	        get
	        {
	            if (separatorStyle != null && separatorStyle.normal.background != null && separatorStyle.hover.background != null)
	                return separatorStyle;
	            separatorStyle = new GUIStyle();
                separatorStyle.border.left = 1;
                separatorStyle.border.right = 1;
	            Texture2D texture = new Texture2D(16, 2, TextureFormat.ARGB32, false);
	            Color centerColor = new Color(0.258f, 0.262f, 0.266f, 0.75f);
		        Color leftColor = centerColor;
		        leftColor.a = 0.3f;
		        Color rightColor = centerColor;
		        rightColor.a = 153f / 255f;
	            for (int x = 0; x < texture.width; x++)
	            {
	                for (int y = 0; y < texture.height; y++)
	                {
		                Color c = centerColor;
		                if (x < separatorStyle.border.left)
		                    c = leftColor;
		                else if (x >= texture.width - separatorStyle.border.right)
		                    c = rightColor;
		                texture.SetPixel(x, y, c);
				        texture.SetPixel(x, y, c);
	                }
	            }
	            texture.Apply();
	            // Keeps the generated texture alive across scene loads, since the static style
	            // outlives any scene.
	            UnityEngine.Object.DontDestroyOnLoad(texture);
                separatorStyle.normal.background = texture;
                separatorStyle.hover.background = texture;
	            // Row height is 6 plus the texture height, bumped by one when the parities differ,
	            // so the spare space splits evenly above and below. For height 2 this gives 8,
	            // with top and bottom padding of 8/2 - 2/2 = 3 each.
	            int padding = 6 + texture.height;
	            bool textureHeightIsEven = (texture.height & 1) == 0;
	            bool paddingIsEven = (padding & 1) == 0;
	            if (texture.height > 1 &&
	                (textureHeightIsEven && !paddingIsEven || !textureHeightIsEven && paddingIsEven))
	            {
	                ++padding;
	            }
	            separatorStyle.padding.top = padding / 2 - texture.height / 2;
                separatorStyle.padding.bottom = separatorStyle.padding.top;
                separatorStyle.padding.left = Screen.ScalePixelsY(4);
                separatorStyle.padding.right = Screen.ScalePixelsY(4);
                // AddVisibleItem measures a separator through CalcSize, which reports this
                // fixedHeight, so a separator measures 8 and becomes a row of 12 after the 1.5
                // factor.
                separatorStyle.fixedHeight = padding;
                separatorStyle.stretchWidth = true;
                separatorStyle.stretchHeight = false;
	            return separatorStyle;
	        }
	    }

	    /// <summary>
	    /// Raises each visible pixel's alpha toward 1 by a share of its remaining transparency: a'
	    /// = a + (1 - a) / changeAmount. For example, 0.4 with 1.8 becomes 0.4 + 0.6 / 1.8 ≈ 0.73.
	    /// Pixels at or below 0.01 alpha are left alone, so transparent areas stay clear. GetPixels
	    /// needs a source texture readable from the CPU.
	    /// </summary>
	    private static Texture2D ChangeTransparency(Texture2D sourceTex, float changeAmount)
        {
            Texture2D newTex = new Texture2D(sourceTex.width, sourceTex.height, TextureFormat.ARGB32, false);

            // Get Pixel matrix from original texture
            Color[] pixelColor = sourceTex.GetPixels();

            // Raise the opacity of non-transparent pixels
            for (int index = 0; index < pixelColor.Length; index++)
            {
                if (pixelColor[index].a > 0.01f)
                {
                    pixelColor[index].a = Mathf.Clamp01(pixelColor[index].a + (1f - pixelColor[index].a) / changeAmount);
                }
            }

            // Apply the pixel matrix to the texture
            newTex.SetPixels(pixelColor);
            newTex.Apply();
            UnityEngine.Object.DontDestroyOnLoad(newTex);

            return newTex;
        }

	    /// <summary>
	    /// Builds a mirrored copy row by row, swapping pixels from both ends inward; with an odd
	    /// width the middle pixel stays in place.
	    /// </summary>
	    private static Texture2D FlipHorizontally(Texture2D tex)
	    {
	        Texture2D newTex = new Texture2D(tex.width, tex.height, TextureFormat.ARGB32, false);

	        for (int y = 0; y < tex.height; ++y)
	        {
	            Color[] row = tex.GetPixels(0, y, tex.width, 1);
	            for (int x = 0; x < row.Length / 2; ++x)
	            {
	                var changingValue = row[x];
	                row[x] = row[row.Length - x - 1];
	                row[row.Length - x - 1] = changingValue;
	            }
	            newTex.SetPixels(0, y, tex.width, 1, row);
	        }

            newTex.Apply();
            UnityEngine.Object.DontDestroyOnLoad(newTex);
            return newTex;
	    }

        /// <summary>
        /// Centers the texture strip vertically in the row and insets it by the style's side
        /// padding. fixedHeight is switched to the texture height only around GUI.Box and restored
        /// afterwards, because AddVisibleItem measures separators through that same value.
        /// </summary>
        private void DrawSeparator(Rect rect)
	    {
	        rect.x += SeparatorStyle.padding.left;
	        rect.width -= SeparatorStyle.padding.right + SeparatorStyle.padding.left;
	        rect.y = rect.y + rect.height / 2f - SeparatorStyle.normal.background.height / 2f;
	        rect.height = SeparatorStyle.normal.background.height;
	        float normalFixedHeight = SeparatorStyle.fixedHeight;
	        SeparatorStyle.fixedHeight = SeparatorStyle.normal.background.height;
	        GUI.Box(rect, GUIContent.none, SeparatorStyle);
	        SeparatorStyle.fixedHeight = normalFixedHeight;
	    }


		/// <summary>
		/// Ignores zero, negative and unchanged sizes. Otherwise it updates the six item styles and
		/// the four description styles, which use one size smaller, and marks layout dirty because
		/// row sizes depend on the font.
		/// </summary>
		public int FontSize
		{
			get
			{
				return itemFontSize;
			}
			set
			{
				if (value > 0 && value != itemFontSize)
				{
					needsLayout = true;
				    itemFontSize = value;
                    itemStyle.font = Calc.DefaultFontProvider.GetFont(itemFontSize);
				    itemStyleHighlighted.font = itemStyle.font;
				    itemStyleNonHighlighted.font = itemStyle.font;
				    inactiveItemStyle.font = itemStyle.font;
				    inactiveItemStyleHighlighted.font = inactiveItemStyle.font;
				    inactiveItemStyleNonHighlighted.font = inactiveItemStyle.font;
				    SetDescriptionStyleFontSize(StandardDescriptionStyle, itemFontSize - 1);
				    SetDescriptionStyleFontSize(AltDescriptionStyle, itemFontSize - 1);
				    SetDescriptionStyleFontSize(StandardFlippedDescriptionStyle, itemFontSize - 1);
				    SetDescriptionStyleFontSize(AltFlippedDescriptionStyle, itemFontSize - 1);
				}
			}
		}

		/// <summary>
		/// Moving the anchor needs only repositioning when nothing else changed; otherwise a full
		/// Layout runs and clears the flag.
		/// </summary>
		public Vector2 Offset
		{
			get
			{
				return offset;
			}
			set
			{
				offset = value;
				if (needsLayout)
				{
					Layout();
					needsLayout = false;
				}
				else
				{
					CalculateRectangles();
					LayoutDescriptions();
				}
			}
		}

	    /// <summary>
	    /// Returns the proposed size unchanged; the box is then placed within that frame by
	    /// CalculateRectangles.
	    /// </summary>
	    public override Vector2 GetSizeThatFits(Vector2 size)
		{
	        return size;
		}

		/// <summary>
		/// Data of the most recently selected item; it is cleared each time the list is shown
		/// again.
		/// </summary>
		protected object lastSelectedItemData;
		public object LastSelectedItemData
		{
			get
			{
				return lastSelectedItemData;
			}
		}

		/// <summary>
		/// Showing the list resets the previous selection and highlight. Hiding it cancels a
		/// pending delayed touch selection, so that selection can't fire for a list that is no
		/// longer shown. Setting the current value again does nothing.
		/// </summary>
		public override bool Visible
		{
			get
			{
				return base.Visible;
			}
			set
			{
				bool previousVisible = base.Visible;
				base.Visible = value;
				if (previousVisible != visible)
				{
					if (visible)
					{
						lastSelectedItemData = null;
                        highLightedItem = null;
					}
                    else if (currentCompleteItemSelectionCoroutine != null)
                    {
                        CoroutineRunner.Instance.StopCoroutine(currentCompleteItemSelectionCoroutine);
                        currentCompleteItemSelectionCoroutine = null;
                    }
				}
			}
		}

		protected bool tipIsAtBottom;
		/// <summary>
		/// Runs a pending Layout first, so callers get the tip rectangle for the current items and
		/// offset.
		/// </summary>
		public Rect TipRect
		{
			get
			{
				if (needsLayout)
				{
					Layout();
					needsLayout = false;
				}
				return itemsTopRect;
			}
			private set
			{
			}
		}

		/// <summary>
		/// Changing the side only marks layout dirty; the position is recomputed on the next
		/// Layout.
		/// </summary>
		public bool TipIsAtBottom
		{
			get
			{
				return tipIsAtBottom;
			}
			set
			{
				if (tipIsAtBottom != value)
				{
					tipIsAtBottom = value;
					needsLayout = true;
				}
			}
		}

		protected float minWidth;
		/// <summary>
		/// Negative values become 0, and Approximately skips a relayout for differences within
		/// float precision.
		/// </summary>
		public float MinWidth
		{
			get
			{
				return minWidth;
			}
			set
			{
				float v = value;
				if (v < 0.0f)
					v = 0.0f;
				if (!Mathf.Approximately(minWidth, v))
				{
					minWidth = v;
					needsLayout = true;
				}
			}
		}

		protected bool fitsIntoFrame;
		/// <summary>
		/// After CalculateRectangles this is true whenever scrolling is enabled, because the box is
		/// then shrunk to fit; it is false only for a non-scrollable list that overflows.
		/// </summary>
		public bool FitsIntoFrame
		{
			get
			{
				if (needsLayout)
				{
					Layout();
					needsLayout = false;
				}
				return fitsIntoFrame;
			}
			private set
			{
			}
		}

		/// <summary>
		/// Number of rows in the shrunk scrollable box, arrow rows included.
		/// </summary>
		protected int totalItemCountToDraw;
		/// <summary>
		/// Time.time at which the next hover auto-scroll step may happen.
		/// </summary>
		protected float waitingEndTime;
		
		protected bool isScrollable;
		public bool IsScrollable
		{
			get
			{
				return isScrollable;
			}
			set
			{
				if (isScrollable != value)
				{
					isScrollable = value;
					needsLayout = true;
				}
			}
		}
		
		protected GUIStyle arrowItemStyle;
		protected GUIContent arrowUpGUIContent;
		protected GUIContent arrowDownGUIContent;
		/// <summary>
		/// Hover scrolling waits 0.3 s before the first step and then steps every 0.12 s; wheel
		/// deltas are multiplied by 4 before being compared with a row height.
		/// </summary>
		protected const float timeToWaitPriorToScrolling = 0.3f;
		protected const float secondsPerScrolling = 0.12f;
		protected const float scrollWheelSpeedMultiplier = 4f;
		protected float maxItemHeight;
		/// <summary>
		/// Both are -1 until the first CalculateRectangles; together they give the inclusive range
		/// of visibleItems that is drawn.
		/// </summary>
		protected int firstItemIndexToDraw = -1;
		protected int lastItemIndexToDraw = -1;
		/// <summary>
		/// The arrow rows are AdvancedItems used only for their Rect and Visible flag; they are
		/// never in allItems or items.
		/// </summary>
		protected AdvancedItem arrowUp;
		protected AdvancedItem arrowDown;
        /// <summary>
        /// Items kept by Layout in draw order, separators included; the draw range indices refer to
        /// this list.
        /// </summary>
        protected List<AdvancedItem> visibleItems = new List<AdvancedItem>();
		protected ScrollingState scrollingState;
		/// <summary>
		/// Wheel movement not yet turned into whole rows; negative values mean up and positive
		/// values mean down.
		/// </summary>
		protected float scrollWheelAmount;
		
		/// <summary>
		/// The tip texture must load, because its size is read here to set itemsTopRect at half
		/// scale.
		/// </summary>
		public DropdownList() : base()
		{
            ShowDescriptions = true;

            // Set up two item styles
            itemStyle.font = Calc.DefaultFontProvider.GetFont(itemFontSize);
            itemStyle.normal.textColor = new Color(0.247f, 0.247f, 0.247f, 1.0f);
            itemStyle.hover.textColor = new Color(1.0f, 1.0f, 1.0f, 1.0f);
			itemStyle.hover.background = Resources.Load("Mobile/Textures/MMLeftButtonOver") as Texture2D;
            itemStyle.alignment = TextAnchor.MiddleLeft;
            
            itemStyleHighlighted = new GUIStyle(itemStyle);
            // Copying the hover state into normal makes the row look lit without the pointer over
            // it.
            itemStyleHighlighted.normal = itemStyleHighlighted.hover;
            itemStyleNonHighlighted = new GUIStyle(itemStyle);
            itemStyleNonHighlighted.hover = itemStyleNonHighlighted.normal;
            
            inactiveItemStyle = new GUIStyle(itemStyle);
            inactiveItemStyle.normal.textColor = new Color(0.247f, 0.247f, 0.247f, 0.8f);
            
            inactiveItemStyleHighlighted = new GUIStyle(inactiveItemStyle);
            inactiveItemStyleHighlighted.normal = inactiveItemStyleHighlighted.hover;
            
            inactiveItemStyleNonHighlighted = new GUIStyle(inactiveItemStyle);
            inactiveItemStyleNonHighlighted.hover = inactiveItemStyleNonHighlighted.normal;

            // Load textures
			itemsBackground = Resources.Load("Mobile/Textures/MMOverSection") as Texture;
			itemsBackgroundTop = Resources.Load("Mobile/Textures/MMOverSectionTop") as Texture;
			itemsBackgroundBottom = Resources.Load("Mobile/Textures/MMOverSectionBottom") as Texture;

	        float tipScale = 0.5f;
	        itemsTopRect.width = itemsBackgroundTop.width * tipScale;
	        itemsTopRect.height = itemsBackgroundTop.height * tipScale;
                
            layoutChangesBounds = true;
            
            // Initialize scrolling items
            arrowUp = new AdvancedItem(string.Empty, null, null);
            // Arrows start hidden; ScrollList shows them once the list is scrolled.
            arrowUp.Visible = false;
            arrowDown = new AdvancedItem(string.Empty, null, null);
            arrowDown.Visible = false;
            
            // Set up arrows' style
            arrowItemStyle = new GUIStyle(itemStyle);
            arrowItemStyle.imagePosition = ImagePosition.ImageOnly;
            arrowItemStyle.alignment = TextAnchor.MiddleCenter;
            
            // Set up arrow images
            arrowUpGUIContent = new GUIContent(Resources.Load("Mobile/Textures/arrow_up") as Texture);
            arrowDownGUIContent = new GUIContent(Resources.Load("Mobile/Textures/arrow_down") as Texture);
			
		}

		/// <summary>
		/// Measures one row: its width is the content width and its height 1.5 times the content
		/// height, so 120x20 text gives a row 30 tall. It widens itemsRect to the widest row,
		/// tracks maxItemHeight for scrolling and adds the height to itemsRect. The row's y is set
		/// later.
		/// </summary>
		private void AddVisibleItem(AdvancedItem item)
		{
			Rect rect = new Rect();
			Vector2 size;
			if (item.IsSeparator)
				size = SeparatorStyle.CalcSize(GUIContent.none);
			else
				size = itemStyle.CalcSize(new GUIContent(item.Text.LocalizedValue));
			if (itemsRect.width < size.x)
				itemsRect.width = size.x;
			rect.height = size.y * 1.5f;
			if (rect.height > maxItemHeight)
				maxItemHeight = rect.height;
			item.Rect = rect;
			itemsRect.height += rect.height;
			visibleItems.Add(item);
		}

		/// <summary>
		/// Rebuilds every row from allItems. Row paddings are zeroed while measuring, so widths are
		/// bare content widths, and are then set to the new padding. LayoutDescriptions runs last
		/// because it needs the final itemsRect.
		/// </summary>
		protected override void Layout()
		{
            // Any scrolling in progress refers to the old rows, so it is dropped.
            scrollingState = ScrollingState.None;
            scrollWheelAmount = 0f;

            bounds = frame;
            bounds.x = 0f;
            bounds.y = 0f;
            
            itemsRect.height = 0f;
            itemsRect.width = 0f;
            
            Rect rect = new Rect(0f, 0f, 0f, 0f);
            
            // Discard widths of items' paddings when calc sizes
            itemStyle.padding.left = 0;
            itemStyle.padding.right = 0;
            itemStyleHighlighted.padding.left = 0;
            itemStyleHighlighted.padding.right = 0;
            itemStyleNonHighlighted.padding.left = 0;
            itemStyleNonHighlighted.padding.right = 0;
            inactiveItemStyle.padding.left = 0;
            inactiveItemStyle.padding.right = 0;
            inactiveItemStyleHighlighted.padding.left = 0;
            inactiveItemStyleHighlighted.padding.right = 0;
            inactiveItemStyleNonHighlighted.padding.left = 0;
            inactiveItemStyleNonHighlighted.padding.right = 0;
            arrowItemStyle.padding.left = 0;
            arrowItemStyle.padding.right = 0;
            
            Vector2 size = new Vector2(0f, 0f);
            maxItemHeight = 0f;

            visibleItems.Clear();

            // A separator is held back and added only when a visible item follows. Separators
            // therefore never lead or trail the list, and runs of separators collapse into one
            // even when the items between them are hidden.
            AdvancedItem separatorNode = null;

            // Calc heights and widths of items. Calc maximum width of items and maximum height
            // of each item.
            for (int i = 0; i < allItems.Count; i++)
            {
		        if (allItems[i].IsSeparator)
		        {
		            if (visibleItems.Count == 0)
		                continue;
		            if (visibleItems[visibleItems.Count - 1].IsSeparator)
		                continue;
		            separatorNode = allItems[i];
		        }
		        else if (allItems[i].Visible)
		        {
		            if (separatorNode != null)
		            {
		                AddVisibleItem(separatorNode);
		                separatorNode = null;
		            }
		            AddVisibleItem(allItems[i]);
		        }
            }
            
            // Calc height of arrows if list is scrollable
            if (isScrollable)
            {
                // Calc height and width of arrow up item
                size = arrowItemStyle.CalcSize(arrowUpGUIContent);
                if (itemsRect.width < size.x)
                    itemsRect.width = size.x;
                rect.height = size.y * 1.5f;
                arrowUp.Rect = rect;
                if (rect.height > maxItemHeight)
                    maxItemHeight = rect.height;
                
                // Calc height and width of arrow down item
                size = arrowItemStyle.CalcSize(arrowDownGUIContent);
                if (itemsRect.width < size.x)
                    itemsRect.width = size.x;
                rect.height = size.y * 1.5f;
                arrowDown.Rect = rect;
                if (rect.height > maxItemHeight)
                    maxItemHeight = rect.height;
                
                // A scrollable list gives every row the tallest height seen, arrows included, so
                // one scroll step always moves by the same distance.
                itemsRect.height = visibleItems.Count * maxItemHeight;
            }
            
            // Calc padding of widest item
            float widestItemPadding = paddingPercent * itemsRect.width;
            // For example, content 200 wide and 300 tall gives min(16, 24) = 16.
            padding = paddingPercent * itemsRect.height;
            if (padding > widestItemPadding)
                padding = widestItemPadding;

            // Expand widest node if it's width not enought for menu item
            if (itemsRect.width < minWidth)
                itemsRect.width = minWidth;
            
            // Expand container to calc each item's size
            itemsRect.width += padding * 2f;
            
            // Calc each item's rect
            rect.width = itemsRect.width;
			// Rows stack downward from the top padding, each as wide as the whole box, both
			// paddings included.
			rect.y = padding;
            for (int i = 0; i < visibleItems.Count; i++)
            {
                rect.height = isScrollable ? maxItemHeight : visibleItems[i].Rect.height;
                visibleItems[i].Rect = rect;
                rect.y += rect.height;
            }
            
            // Calc arrows' rects
            if (isScrollable)
            {
                // Both arrows take the first row's position for now; ScrollList later moves the
                // down arrow below the drawn items.
                rect.y = padding;
                rect.height = maxItemHeight;
                arrowUp.Rect = rect;
                arrowDown.Rect = rect;
            }
            
            // Calc item container size
            itemsRect.height += padding * 2f;
            
            // Calc itemsRect, itemsTopRect's positions and sizes
            CalculateRectangles();
            
            // Restore item's padding
            itemStyle.padding.left = (int)padding;
            // Styles take whole pixels, so the padding is truncated; 16.8 becomes 16 for the text
            // inset while the box keeps 16.8.
            itemStyle.padding.right = (int)padding;
            itemStyleHighlighted.padding.left = (int)padding;
            itemStyleHighlighted.padding.right = (int)padding;
            itemStyleNonHighlighted.padding.left = (int)padding;
            itemStyleNonHighlighted.padding.right = (int)padding;
            inactiveItemStyle.padding.left = (int)padding;
            inactiveItemStyle.padding.right = (int)padding;
            inactiveItemStyleHighlighted.padding.left = (int)padding;
            inactiveItemStyleHighlighted.padding.right = (int)padding;
            inactiveItemStyleNonHighlighted.padding.left = (int)padding;
            inactiveItemStyleNonHighlighted.padding.right = (int)padding;
            arrowItemStyle.padding.left = (int)padding;
            arrowItemStyle.padding.right = (int)padding;
            
            // Balloon x positions come from itemsRect's edges, so they are placed only after the
            // box is final.
            LayoutDescriptions();
		}

		// Places the list and its tip relative to the offset and decides whether it has to scroll
		protected void CalculateRectangles()
		{
			// The height is recomputed because an earlier pass may have shrunk the box to the rows
			// that fit.
			if (isScrollable)
				itemsRect.height = visibleItems.Count * maxItemHeight + padding * 2f;

			bounds = frame;
			bounds.x = 0f;
			bounds.y = 0f;

			// Put the tip at the offset and the list right under it
			itemsRect.x = bounds.x + offset.x - itemsTopRect.width / 2f - padding;
			itemsRect.y = bounds.y + offset.y + itemsTopRect.height;
			itemsTopRect.x = itemsRect.x + padding;
			itemsTopRect.y = bounds.y + offset.y;

			// Keep the list inside the frame horizontally
			if (itemsRect.x + itemsRect.width > bounds.x + bounds.width)
			{
				// The box is pushed flush with the right edge. The tip moves left only if it would
				// cross the right padding, so it stays over the box.
				itemsRect.x = bounds.x + bounds.width - itemsRect.width;
				if (itemsTopRect.x + itemsTopRect.width > itemsRect.x + itemsRect.width - padding)
					itemsTopRect.x = itemsRect.x + itemsRect.width - padding - itemsTopRect.width;
			}
			else if (itemsRect.x < bounds.x)
			{
				// Against the left edge, the tip sits one padding in from the box edge, so it no
				// longer lines up with offset.x.
				itemsRect.x = bounds.x;
				itemsTopRect.x = itemsRect.x + padding;
			}

			// Put the list above the tip if the tip is at the bottom
			if (tipIsAtBottom)
			{
				// The tip goes below the box: the box bottom meets the tip's top, and the tip's
				// bottom lands on offset.y.
				itemsRect.y = bounds.y + offset.y - itemsRect.height - itemsTopRect.height;
				itemsTopRect.y = bounds.y + offset.y - itemsTopRect.height;
				// The box grows upward here, so only its top edge can leave the frame.
				fitsIntoFrame = itemsRect.y >= bounds.y;
			}
			else
			{
				fitsIntoFrame = itemsRect.y + itemsRect.height <= bounds.y + bounds.height;
			}

			// An overflowing scrollable list drops whole rows. With 10 rows of 30 and an overflow
			// of 45, ceil(45 / 30) = 2 rows go, leaving 8 drawn. With the tip at the bottom, the
			// box is re-anchored so its bottom stays on the tip, and
			// ScrollList(visibleItems.Count) jumps to the last rows; otherwise ScrollList(0)
			// starts at the top.
			if (!fitsIntoFrame && isScrollable)
			{
				if (tipIsAtBottom)
				{
					firstItemIndexToDraw = 0;
					lastItemIndexToDraw = 0;
					float overflow = bounds.y - itemsRect.y;
					totalItemCountToDraw = visibleItems.Count - Mathf.CeilToInt(overflow / maxItemHeight);
					itemsRect.height = padding * 2f + totalItemCountToDraw * maxItemHeight;
					itemsRect.y = bounds.y + offset.y - itemsRect.height - itemsTopRect.height;
					ScrollList(visibleItems.Count);
				}
				else
				{
					firstItemIndexToDraw = 0;
					lastItemIndexToDraw = 0;
					float overflow = itemsRect.y + itemsRect.height - (bounds.y + bounds.height);
					totalItemCountToDraw = visibleItems.Count - Mathf.CeilToInt(overflow / maxItemHeight);
					itemsRect.height = padding * 2f + totalItemCountToDraw * maxItemHeight;
					ScrollList(0);
				}
				fitsIntoFrame = true;
			}
			else
			{
				// All rows are drawn with arrows hidden, and the rows are restacked from the top
				// padding, undoing positions left by an earlier ScrollList.
				firstItemIndexToDraw = 0;
				lastItemIndexToDraw = visibleItems.Count - 1;
				totalItemCountToDraw = visibleItems.Count;
				arrowUp.Visible = false;
				arrowDown.Visible = false;
				float rowY = padding;
				for (int i = 0; i < visibleItems.Count; i++)
				{
					Rect rowRect = visibleItems[i].Rect;
					rowRect.y = rowY;
					visibleItems[i].Rect = rowRect;
					rowY += rowRect.height;
				}
			}

			// Bounds cover the list together with its tip
			if (tipIsAtBottom)
			{
				bounds = itemsRect;
				bounds.height += itemsTopRect.height;
			}
			else
			{
				bounds = itemsRect;
				bounds.height += itemsTopRect.height;
				bounds.y -= itemsTopRect.height;
			}
		}
		
		// Scrolls list
		protected void ScrollList(int itemCountToScroll)
		{
            // Actual shown items count is different when arrowUp or arrowDown item present
            int tmpTotalItemCountToDraw = totalItemCountToDraw;
			
			// New position of first item
			firstItemIndexToDraw = firstItemIndexToDraw + itemCountToScroll;
			
			// Prevent scroll from top of the list if first item isn't leftmost
			if (firstItemIndexToDraw == 1)
			{
				// Starting at index 1 would put the up arrow where item 0 was and reveal nothing
				// new. So a downward step skips to 2, and an upward step returns to 0.
				if (itemCountToScroll > 0)
				{
					firstItemIndexToDraw++;
				}
				else if (itemCountToScroll < 0)
				{
					firstItemIndexToDraw = 0;
				}
			}
			
			// If item after last presendable item, set index to show last page
			int itemsStoleCount = 1;
			// Counts the rows taken by arrows: one for the down arrow, plus one for the up arrow
			// once the start is past 0.
			if (firstItemIndexToDraw > 0)
				++itemsStoleCount;
			// If the range would reach the last item, the start is pulled back to the last full
			// page. For example, 10 items, 6 rows and a start of 6 give 6 + 6 - 2 = 10 ≥ 9, so the
			// start becomes 9 - 4 = 5.
			if (firstItemIndexToDraw + totalItemCountToDraw - itemsStoleCount >= visibleItems.Count - 1)
			{
				firstItemIndexToDraw = System.Math.Max(visibleItems.Count - 1 - (totalItemCountToDraw - itemsStoleCount), 0);
			}
			else if (firstItemIndexToDraw < 0)
			{
				firstItemIndexToDraw = 0;
			}
			
			// Calc shown arrows' visibility
			if (firstItemIndexToDraw > 0)
			{
				// Show arrow up item
				arrowUp.Visible = true;
				// Decrease real show items count by one
				tmpTotalItemCountToDraw--;
			}
			else
			{
                arrowUp.Visible = false;
			}
			
			// Calc position of last item
			lastItemIndexToDraw = firstItemIndexToDraw + tmpTotalItemCountToDraw - 1;
			// The end index counts the rows left after the up arrow. If it stops before the final
			// item, the down arrow needs a row, so one more item is dropped. With 10 items, 6 rows
			// and a start of 3: 3 + 5 - 1 = 7, which is below 9, so the end becomes 6 and the rows
			// are arrow, items 3 to 6, arrow.
			if (lastItemIndexToDraw < visibleItems.Count - 1)
			{
				// Decrease real show items count by one
				lastItemIndexToDraw--;
				
				if (lastItemIndexToDraw == visibleItems.Count - 2)
				{
					if (itemCountToScroll > 0)
					{
						// prevent list show items with arrowDown item after last item
						lastItemIndexToDraw = visibleItems.Count - 1;
                        arrowDown.Visible = false;
					}
					else if (itemCountToScroll < 0)
					{
                        // prevent list show items with arrowDown item after last item
						lastItemIndexToDraw = visibleItems.Count - 3;
                        arrowDown.Visible = true;
					}
				}
				else
				{
                    arrowDown.Visible = true;
				}
			}
			else
			{
                // When the range already reaches the final item, no down arrow is needed and the
                // end is pinned to that item.
                arrowDown.Visible = false;
				lastItemIndexToDraw = visibleItems.Count - 1;
			}
			
			// Calc items' rects and descriptions rects
			Rect rect = new Rect(0f, 0f, 0f, 0f);
			// Rows of the drawn range stack from the top padding, below the up arrow when it is
			// shown.
			float y = padding;
			if (arrowUp.Visible)
			{
				rect = arrowUp.Rect;
				rect.y = y;
                arrowUp.Rect = rect;
				y += rect.height;
			}
			for (int i = firstItemIndexToDraw; i <= lastItemIndexToDraw; ++i)
			{
				rect = visibleItems[i].Rect;
				rect.y = y;
				visibleItems[i].Rect = rect;

                // Each balloon follows its row: its y is 24 pixels above the row's center in frame
                // space, and it keeps its current side. If its bottom passes the frame height, it
                // switches to the Alt style with its bottom 24 pixels below the center. If that
                // pushes its top above 0, the description is laid out again on the left.
                if (!string.IsNullOrEmpty(visibleItems[i].Description.LocalizedValue))
                {
                    visibleItems[i].DescriptionRect.y = itemsRect.y + rect.y + rect.height / 2 - 24;
                    bool flipped = ReferenceEquals(visibleItems[i].DescriptionStyle, StandardFlippedDescriptionStyle) ||
                        ReferenceEquals(visibleItems[i].DescriptionStyle, AltFlippedDescriptionStyle);
                    visibleItems[i].DescriptionStyle = flipped ? StandardFlippedDescriptionStyle : StandardDescriptionStyle;
                    var frame = Frame;
                    if (visibleItems[i].DescriptionRect.yMax > frame.height)
                    {
                        visibleItems[i].DescriptionStyle = flipped ? AltFlippedDescriptionStyle : AltDescriptionStyle;
                        visibleItems[i].DescriptionRect.y = itemsRect.y + rect.y + rect.height / 2 - visibleItems[i].DescriptionRect.height + 24;
                        if (visibleItems[i].DescriptionRect.y < 0)
                            LayoutDescription(visibleItems[i], true);
                    }
                }

				y += rect.height;
			}
			if (arrowDown.Visible)
			{
				rect = arrowDown.Rect;
				rect.y = y;
                arrowDown.Rect = rect;
				y += rect.height;
			}
		}

        /// <summary>
        /// Draws through Event.current, so the same pass handles clicks, hover timing and wheel
        /// input as well as drawing. The tip and box go in frame space, the rows inside a group at
        /// itemsRect, and the balloon after the group.
        /// </summary>
        protected override void PassOnGUI()
		{
			// Draw tip of the tooltip
            GUI.DrawTexture(itemsTopRect, tipIsAtBottom ? itemsBackgroundBottom : itemsBackgroundTop);
			// Draw list container
            GUI.DrawTexture(itemsRect, itemsBackground);

            // Inside the group, row rects and the mouse position are both relative to itemsRect's
            // top-left corner.
            GUI.BeginGroup(itemsRect);
			
			// Mouse position
			Vector2 mousePosition = Event.current.mousePosition;
			
			if (arrowUp.Visible)
            {
                if (GUI.Button(arrowUp.Rect, arrowUpGUIContent, arrowItemStyle))
                {
                    // Scroll on click
                    ScrollList(-1);
                    state = State.Hover;
                }
                else if (!Screen.Input.TouchSupported && arrowUp.Rect.Contains(mousePosition))
                {
                    // Start scrolling by 300 ms
                    if (scrollingState == ScrollingState.None)
                    {
                        // A hovering mouse starts a timer; one row then scrolls after 0.3 s and
                        // again every 0.12 s, so hovering 0.6 s steps at about 0.3, 0.42 and 0.54
                        // s.
                        waitingEndTime = Time.time + timeToWaitPriorToScrolling;
                        scrollingState = ScrollingState.ScrollingUp;
                    }
                    else if (scrollingState == ScrollingState.ScrollingUp)
                    {
                        if (waitingEndTime <= Time.time)
                        {
                            // Scroll up
                            ScrollList(-1);
                            waitingEndTime = Time.time + secondsPerScrolling;
                        }
                    }
                }
                else
                {
                    // Leaving the up arrow cancels only an upward auto-repeat.
                    if (scrollingState == ScrollingState.ScrollingUp)
                        scrollingState = ScrollingState.None;

                    // Scroll by scroll wheel
                    if (scrollingState == ScrollingState.None && Event.current.type == EventType.ScrollWheel && Event.current.delta.y < 0.0f)
                    {
                        // Leftover downward wheel movement is discarded when the wheel turns up.
                        // Deltas times 4 build up until they reach a full row, and ceil keeps the
                        // remainder: with rows of 30 and three events of delta -3, the total is
                        // -36, ceil(-1.2) = -1 scrolls one row up, and -6 is left.
                        if (scrollWheelAmount > 0.0f)
                            scrollWheelAmount = 0.0f;
                        scrollWheelAmount += Event.current.delta.y * scrollWheelSpeedMultiplier;
                        if (scrollWheelAmount <= -maxItemHeight)
                        {
                            int c = Mathf.CeilToInt(scrollWheelAmount / maxItemHeight);
                            ScrollList(c);
                            scrollWheelAmount -= c * maxItemHeight;
                        }
                    }
                }
            }
            else
            {
                // With the up arrow hidden the list is at its top, so upward hover state and
                // leftover upward wheel movement are dropped.
                if (scrollingState == ScrollingState.ScrollingUp)
		            scrollingState = ScrollingState.None;
		        if (scrollWheelAmount < 0.0f)
		            scrollWheelAmount = 0.0f;
            }
			
			if (arrowDown.Visible)
            {
                if (GUI.Button(arrowDown.Rect, arrowDownGUIContent, arrowItemStyle))
                {
                    // Scroll on click
                    ScrollList(1);
                    state = State.Hover;
                }
                else if (!Screen.Input.TouchSupported && arrowDown.Rect.Contains(mousePosition))
                {
                    // Start scrolling by 300 ms
                    if (scrollingState == ScrollingState.None)
                    {
                        waitingEndTime = Time.time + timeToWaitPriorToScrolling;
                        scrollingState = ScrollingState.ScrollingDown;
                    }
                    else if (scrollingState == ScrollingState.ScrollingDown)
                    {
                        if (waitingEndTime <= Time.time)
                        {
                            // Scroll down
                            ScrollList(1);
                            waitingEndTime = Time.time + secondsPerScrolling;
                        }
                    }
                }
                else
                {
                    if (scrollingState == ScrollingState.ScrollingDown)
                        scrollingState = ScrollingState.None;

                    // Scroll by scroll wheel
                    if (scrollingState == ScrollingState.None && Event.current.type == EventType.ScrollWheel && Event.current.delta.y > 0.0f)
                    {
                        if (scrollWheelAmount < 0.0f)
                            scrollWheelAmount = 0.0f;
                        scrollWheelAmount += Event.current.delta.y * scrollWheelSpeedMultiplier;
                        // Mirrors the upward case using floor, so a total of 36 with rows of 30
                        // scrolls one row down and leaves 6.
                        if (scrollWheelAmount >= maxItemHeight)
                        {
                            int n = Mathf.FloorToInt(scrollWheelAmount / maxItemHeight);
                            ScrollList(n);
                            scrollWheelAmount -= n * maxItemHeight;
                        }
                    }
                }
            }
            else
            {
                // With the down arrow hidden the list is at its bottom, so downward state and
                // leftover movement are dropped.
                if (scrollingState == ScrollingState.ScrollingDown)
		            scrollingState = ScrollingState.None;
		        if (scrollWheelAmount > 0.0f)
		            scrollWheelAmount = 0.0f;
            }
			
			// highlightedItem collects a new highlight from this pass. highlightOnRelease
			// remembers the touch highlight drawn in this pass, so it survives when nothing new is
			// tapped.
			AdvancedItem highlightedItem = null;
			AdvancedItem highlightOnRelease = null;
			for (int i = firstItemIndexToDraw; i <= lastItemIndexToDraw; ++i)
			{
                // Draw separator
			    if (visibleItems[i].IsSeparator)
			    {
			        // Separators are drawn but take no clicks.
			        DrawSeparator(visibleItems[i].Rect);
			        continue;
			    }

				// Get current style
                GUIStyle style = null;
			    // With a mouse, the base styles light rows by hover; on touch input, only the
			    // remembered highlight is lit.
			    if (!Screen.Input.TouchSupported)
			    {
			        style = !visibleItems[i].Active ? inactiveItemStyle : (itemStyle);
			    }
                else if (ReferenceEquals(highLightedItem, visibleItems[i]))
			    {
			        style = !visibleItems[i].Active ? inactiveItemStyleHighlighted : (itemStyleHighlighted);
			        highlightOnRelease = highLightedItem;
			    }
			    else
			    {
			        style = !visibleItems[i].Active ? inactiveItemStyleNonHighlighted : (itemStyleNonHighlighted);
			    }
				
                
					// Draw item and get clicked state
                    bool clicked = GUI.Button(visibleItems[i].Rect, visibleItems[i].Text.LocalizedValue, style);
                    // Call handler if item selected
                    if (clicked)
                    {
                        // Any new click cancels a pending delayed selection, so only the latest
                        // tap can complete.
                        if (currentCompleteItemSelectionCoroutine != null)
                        {
                            CoroutineRunner.Instance.StopCoroutine(currentCompleteItemSelectionCoroutine);
                            currentCompleteItemSelectionCoroutine = null;
                        }
                        // On touch input, a tap on an item without a description, or on one not
                        // yet highlighted, only highlights it. Items without a description then
                        // complete after 0.5 s through the coroutine. Items with a description
                        // wait for a second tap on the same item, which takes the other branch.
                        if (Screen.Input.TouchSupported && (string.IsNullOrEmpty(visibleItems[i].Description.LocalizedValue) ||
                            !ReferenceEquals(highLightedItem, visibleItems[i])))
                        {
                            highlightedItem = visibleItems[i];
			                state = State.Hover;
                            if (string.IsNullOrEmpty(visibleItems[i].Description.LocalizedValue))
                                currentCompleteItemSelectionCoroutine = CoroutineRunner.Instance.StartCoroutine(CompleteItemSelectionCoroutine());
                        }
                        else
                        {
                            // Mouse clicks and confirming second taps select at once.
                            if (ItemSelectionHandler != null)
                                ItemSelectionHandler(this, visibleItems[i]);
                            lastSelectedItemData = visibleItems[i].Data;
                        }
                    }
				
				// A mouse hovering over an item with a description highlights it, so that item's
				// balloon is shown.
				if (!Screen.Input.TouchSupported && !string.IsNullOrEmpty(visibleItems[i].Description.LocalizedValue) && visibleItems[i].Rect.Contains(mousePosition))
					highlightedItem = visibleItems[i];
			}
			
            GUI.EndGroup();

            // With a mouse, highlightOnRelease is never set, so the highlight clears as soon as
            // the pointer leaves the described items.
            highLightedItem = highlightedItem != null ? highlightedItem : highlightOnRelease;

            // Draw description
            if (ShowDescriptions && highLightedItem != null &&
                !string.IsNullOrEmpty(highLightedItem.Description.LocalizedValue))
            {
                // Drawn after EndGroup because DescriptionRect is in frame space, not group space.
                GUI.Box(highLightedItem.DescriptionRect, highLightedItem.Description.LocalizedValue, highLightedItem.DescriptionStyle);
            }
		}

        /// <summary>
        /// Uses the highlight current when the delay ends; if showing the list again has cleared
        /// it, nothing is selected.
        /// </summary>
        private void CompleteItemSelection()
        {
            if (highLightedItem == null)
                return;
            if (ItemSelectionHandler != null)
                ItemSelectionHandler(this, highLightedItem);
            lastSelectedItemData = highLightedItem.Data;
        }

        /// <summary>
        /// realtimeSinceStartup keeps the 0.5 s delay independent of Time.timeScale; the loop
        /// yields once per frame until then.
        /// </summary>
        private IEnumerator CompleteItemSelectionCoroutine()
        {
            float start = Time.realtimeSinceStartup;
            while (Time.realtimeSinceStartup < start + 0.5f)
            {
                yield return null;
            }
            CompleteItemSelection();
        }

		/// <summary>
		/// The text doubles as the item's data.
		/// </summary>
		public Item Add(string text)
		{
			return Add(text, null, text);
		}

	    public Item Add(string text, object data)
	    {
		    return Add(text, null, data);
	    }

	    /// <summary>
	    /// A string second argument binds to this overload rather than the object one, so Add("a",
	    /// "b") sets "b" as the description and uses "a" as data.
	    /// </summary>
	    public Item Add(string text, string description)
	    {
		    return Add(text, description, text);
	    }

		/// <summary>
		/// A separator requested by AddSeparator is inserted just before this item. Every item is
		/// subscribed to change events, so later edits to text, visibility or description trigger a
		/// relayout.
		/// </summary>
		public Item Add(string text, string description, object data)
		{
			if (addSeparator)
			{
				addSeparator = false;
				allItems.Add(AdvancedItem.CreateSeparator());
			}
			AdvancedItem newItem = new AdvancedItem(text, description, data);
			newItem.AdvancedItemChangeHandler += OnAdvancedItemChange;
			items.Add(newItem);
			allItems.Add(newItem);
			needsLayout = true;
			return newItem;
		}

		private bool addSeparator = false;
		/// <summary>
		/// Ignored when the list is empty or already ends with a separator. Otherwise only a flag
		/// is set, so repeated calls give one separator, and none is stored until another item is
		/// added.
		/// </summary>
		public void AddSeparator()
		{
			if (allItems.Count == 0)
				return;
			if (allItems[allItems.Count - 1].IsSeparator)
				return;
			addSeparator = true;
		}

	    protected void OnAdvancedItemChange(AdvancedItem sender, AdvancedItem.ChangeType changeType)
	    {
            // Active only changes which style draws the row, so no layout is needed.
            if (changeType == AdvancedItem.ChangeType.Active)
                return;
	        needsLayout = true;
	    }

        /// <summary>
        /// Counts real items only; separators are excluded.
        /// </summary>
        public int ItemCount
		{
			get
			{
				return items.Count;
			}
		}
		
		/// <summary>
		/// Indexes the same separator-free list; an index out of range throws, as with any List.
		/// </summary>
		public Item GetItemAt(int index)
		{
			return items[index];
		}

	    /// <summary>
	    /// Set to true by the constructor. Turning it off hides balloons, but on touch input a
	    /// described item still needs a second tap to be selected.
	    /// </summary>
	    public bool ShowDescriptions { get; set; }

        /// <summary>
        /// Places each visible item's balloon; items without a description return early inside.
        /// </summary>
        private void LayoutDescriptions()
        {
            for (int i = 0; i < visibleItems.Count; i++)
                LayoutDescription(visibleItems[i]);
        }

	    /// <summary>
	    /// A null flipHorizontally means the first try, placing the balloon right of the box; true
	    /// places it on the left. The first try may recurse once with true, and a call with true
	    /// never recurses.
	    /// </summary>
	    private void LayoutDescription(AdvancedItem item, bool? flipHorizontally = null)
        {
            if (string.IsNullOrEmpty(item.Description.LocalizedValue))
                return;

            var frame = Frame;

            // Calc item's fields
            item.DescriptionStyle = flipHorizontally == null || !flipHorizontally.Value ? StandardDescriptionStyle : StandardFlippedDescriptionStyle;
            bool originalWordWrap = item.DescriptionStyle.wordWrap;
            var itemRect = item.Rect;
            // Room on the chosen side: from the box's left edge to 0, or from its right edge to
            // the frame width, rounded.
            float screenRest = (flipHorizontally != null && flipHorizontally.Value)
                ? Mathf.Round(itemsRect.xMin)
                : Mathf.Round(frame.width - itemsRect.xMax);
            // If the right side can't hold the horizontal padding plus one pixel, the left side is
            // used instead.
            if (screenRest < item.DescriptionStyle.padding.right + item.DescriptionStyle.padding.left + 1 && flipHorizontally == null)
            {
                LayoutDescription(item, true);
                return;
            }
            GUIContent content = new GUIContent(item.Description.LocalizedValue);
            item.DescriptionStyle.wordWrap = false;
            // The text is measured unwrapped first. If it is too wide, it is wrapped to the
            // available room and its height measured at that width, so 300-wide text with 200 of
            // room becomes 200 wide and taller.
            var size = item.DescriptionStyle.CalcSize(content);
            if (size.x > screenRest)
            {
                item.DescriptionStyle.wordWrap = true;
                size.x = screenRest;
                size.y = item.DescriptionStyle.CalcHeight(content, size.x);
            }
            // On the right, the balloon overlaps the box by its left border width; on the left,
            // its right edge sits border.right inside the box's left edge.
            item.DescriptionRect.x = (flipHorizontally == null || !flipHorizontally.Value)
                ? itemsRect.xMax - item.DescriptionStyle.border.left
                : itemsRect.xMin + item.DescriptionStyle.border.right - size.x;
            item.DescriptionRect.y = itemsRect.y + itemRect.y + itemRect.height / 2 - 24;
            item.DescriptionRect.width = size.x;
            item.DescriptionRect.height = size.y;
            // wordWrap belongs to a style shared by every item using it, so the value is restored
            // after measuring.
            item.DescriptionStyle.wordWrap = originalWordWrap;
            // A balloon that passes the frame bottom grows upward instead, with its bottom 24
            // pixels below the row center. If its top then goes above 0 on the first try, the left
            // side is tried; otherwise the Alt style for the current side is used.
            if (item.DescriptionRect.yMax > frame.height)
            {
                item.DescriptionRect.y = itemsRect.y + itemRect.y + itemRect.height / 2 - item.DescriptionRect.height + 24;
                if (item.DescriptionRect.y < 0 && flipHorizontally == null)
                    LayoutDescription(item, true);
                // Use alternative description style
                else
                    item.DescriptionStyle = flipHorizontally == null || !flipHorizontally.Value ? AltDescriptionStyle : AltFlippedDescriptionStyle;
            }
        }
	}
}
