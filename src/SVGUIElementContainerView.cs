/*
 * Arranges a list of GUIElements as a grid inside a scrolling view, optionally under a title, and
 * draws them with Unity's immediate-mode GUI. Layout is lazy: setters and list changes only raise
 * guiNeedsLayout, and the next PassOnGUI call or Bounds read captures the skin's scrollbar sizes
 * and runs Layout. Layout measures the elements through GetSizeThatFits and picks a column count.
 * It gives each element a Frame in scroll-content coordinates, decides which scrollbars show, and
 * centres a smaller view inside frame. PassOnGUI then draws the title and each element, and
 * forwards Active and Hover states to the two callbacks. GetVisibleRect and GetVisibleScreenRect
 * map an element's frame back through the current scroll position.
 */
using System.Collections;

using UnityEngine;

using TeldeTix.Mobile;

using GUIElement = TeldeTix.Mobile.GUIElement;

public class SVGUIElementContainerView
{


    #region Delegates

    /// <summary>
    /// Receives the element whose OnGUI reported the state; the hover callback can also receive
    /// null.
    /// </summary>
    public delegate void ElementStateDelegate(
        GUIElement element
    );

    #endregion //Delegates
	

    #region Event Handlers

    /// <summary>
    /// Invoked during PassOnGUI for every element whose OnGUI returns Active, in list order.
    /// </summary>
    protected ElementStateDelegate elementSelectionCallback;


    /// <summary>
    /// Invoked for each element returning Hover, and once more with null on any pass in which no
    /// element was hovered, so a listener can clear its hover display.
    /// </summary>
    protected ElementStateDelegate elementHoverCallback;


    /// <summary>
    /// Loaded once in the constructor; AdjustTitleRect puts it back on titleStyle before every
    /// title measurement.
    /// </summary>
    protected Font originalTitleFont;


    /// <summary>
    /// Scrollbar sizes in effect after the last Layout; only y (bar height) of this one is read.
    /// Layout sets it to zero when it hides the bar.
    /// </summary>
    protected Vector2 horizontalScrollBarSize;


    /// <summary>
    /// Only x (bar width) is read, and Layout zeroes it when no vertical bar is needed.
    /// </summary>
    protected Vector2 verticalScrollBarSize;


    /// <summary>
    /// Upper limit on columns, where 0 means no limit; with horizontal scrolling off it also sets
    /// the width each element is asked to fit.
    /// </summary>
    protected int maxColumnCount;


    /// <summary>
    /// Full skin sizes captured just before each Layout, so Layout always starts from unhidden bars
    /// even after zeroing its own copies.
    /// </summary>
    protected Vector2 GUISkinHorizontalScrollBarSize;


    protected Vector2 GUISkinVerticalScrollBarSize;


    /// <summary>
    /// Field initializers, including titleStyle and the static font size, run before this body, so
    /// the style already exists and the font path ends in "DIN 22".
    /// </summary>
    public SVGUIElementContainerView() {

        titleStyle.normal.background =
            (Texture2D)ResourceLoader.Instance.Get("gui/title_bg");

        titleStyle.clipping = TextClipping.Overflow;
        titleStyle.alignment = TextAnchor.MiddleLeft;

        originalTitleFont = (Font)Resources.Load("Fonts/DIN "+originalTitleFontSize);

        titleStyle.font = originalTitleFont;
        titleStyle.normal.textColor = Color.white;

        // A one-pixel border on each side keeps the texture's edge columns from being stretched
        // with the rest of the background.
        titleStyle.border.left = 1;
        titleStyle.border.right = 1;

    }

    /// <summary>
    /// Gap between the title's bottom and the scroll view's top, added only when the title has
    /// height.
    /// </summary>
    protected static readonly float contentSpacing = 15;
    /// <summary>
    /// Title padding on all four sides is this share of frame width, e.g. a frame 800 wide gives 12
    /// pixels.
    /// </summary>
    protected static readonly float titlePaddingPercent = 0.015f;
    protected static readonly int originalTitleFontSize = 22;

    #endregion //Event Handlers
	

    #region Public Methods

    /// <summary>
    /// Appended elements take the next grid cell in reading order; nothing stops the same element
    /// being added twice.
    /// </summary>
    public void AddElement(GUIElement element){
        containedElements.Add(element);
        guiNeedsLayout = true;
    }

    public void AddElements(GUIElement[] elements){
        containedElements.AddRange(elements);
        guiNeedsLayout = true;

    }

    /// <summary>
    /// With no elements the next Layout gets a zero size from GetOptimalElementSizeThatFits, so no
    /// columns are chosen and the content bounds collapse to zero.
    /// </summary>
    public void RemoveAll() {
        containedElements.Clear();
        guiNeedsLayout = true;
    }

    /// <summary>
    /// Meant to run inside an OnGUI pass every frame; it lays out lazily, then draws the title, the
    /// scroll view and every element in order.
    /// </summary>
    public void PassOnGUI(){

        if (guiNeedsLayout) {

            // Taken from the current skin on every relayout because Layout overwrites its working
            // copies.
            GUISkinHorizontalScrollBarSize = new Vector2(
                GUI.skin.horizontalScrollbar.fixedWidth,
                GUI.skin.horizontalScrollbar.fixedHeight
            );

            GUISkinVerticalScrollBarSize = new Vector2(
                GUI.skin.verticalScrollbar.fixedWidth,
                GUI.skin.verticalScrollbar.fixedHeight
            );

            Layout();

            guiNeedsLayout = false;

        }

        // Height is nonzero only when AdjustTitleRect measured a non-empty title.
        if (titleRect.height > 0) {
            GUI.Label(
			    titleRect,
			    title,
			    titleStyle
            );
        }

		Vector2 oldMousePos = Event.current.mousePosition;
		
		// True when the pointer lies outside the scroll view's usable area, i.e. outside it or
		// over a scrollbar strip.
		bool checkMousePosition = (oldMousePos.x < scrollViewRect.x)
				                  || (oldMousePos.x > scrollViewRect.x + scrollViewRect.width - verticalScrollBarSize.x)
		                          || (oldMousePos.y < scrollViewRect.y)
		                          || (oldMousePos.y > scrollViewRect.y + scrollViewRect.height - horizontalScrollBarSize.y);
		
		// BeginScrollView returns the updated offset, which is kept for the next frame and for the
		// visibility methods.
		scrollPosition =
				GUI.BeginScrollView(
							scrollViewRect,
			                scrollPosition,
			                bounds);
		// Read again inside the scroll view so the position restored later is in the same
		// content-local coordinates.
		oldMousePos = Event.current.mousePosition;
		
		GUIElement elementBeingHovered = null;
		
		for (int i = 0; i < containedElements.Count; i++) {
			
			GUIElement element = (GUIElement)containedElements[i];
			
			if (checkMousePosition) {
				// Parks the pointer just above and left of the content origin before each element
				// draws, so no element can report Hover or Active from a pointer outside the
				// visible area.
				Event.current.mousePosition = new Vector2(bounds.x-1,bounds.y-1);
			}
			
			GUIElement.State elementLastState = element.OnGUI();
			
			if (elementLastState == GUIElement.State.Active) {

                if (elementSelectionCallback != null) {

                    elementSelectionCallback((GUIElement)element);

                }

			}
            else if (elementLastState == GUIElement.State.Hover) {

                if (elementHoverCallback != null) {

                    elementHoverCallback((GUIElement)element);

                }
                
                // Only checked for null afterwards; if several elements hover, the last one in
                // list order is kept.
                elementBeingHovered = element;

			}

		}

        // Check to see if hover state has reverted to no element being hovered
        if (elementBeingHovered == null && elementHoverCallback != null) {

            elementHoverCallback(elementBeingHovered);

        }
		
		// Restored before EndScrollView, while the coordinates still match those it was read in.
		if (checkMousePosition) {
			Event.current.mousePosition = oldMousePos;
		} 
				
		GUI.EndScrollView();

    }
    #endregion //Public Methods
	

    #region Properties

    /// <summary>
    /// Outer area shared by the title and the scroll view; Layout may use less of it and centre
    /// inside it.
    /// </summary>
    public Rect Frame {
        get {
            return frame;
        }
        set {
            frame = value;

            // The stored frame is passed by reference to Calc.RoundRectParameters, so the getter
            // returns the adjusted rectangle, not the raw value set.
            Calc.RoundRectParameters(ref frame);

            guiNeedsLayout = true;

        }
    }


    /// <summary>
    /// Position is the top-left of titleRect, the top of the whole control.
    /// </summary>
    public Vector2 Position {
        get {
            return new Vector2(titleRect.x, titleRect.y);
        }
        set {

            // Moves every outer rectangle by the same offset without relayout, e.g. moving from
            // (10,20) to (40,20) shifts all of them 30 to the right. Element frames are
            // content-local and need no change.
            float offsetX = value.x - titleRect.x;
            float offsetY = value.y - titleRect.y;

            scrollViewRect.y += offsetY;
            scrollViewRect.x += offsetX;

            titleRect.y += offsetY;
            titleRect.x += offsetX;

            frame.y += offsetY;
            frame.x += offsetX;

            controlBounds.x += offsetX;
            controlBounds.y += offsetY;

        }
    }


    /// <summary>
    /// Area the title and scroll view actually occupy after layout; reading it lays out first, just
    /// as PassOnGUI does.
    /// </summary>
    public Rect Bounds {
        get {

            if (guiNeedsLayout) {

                GUISkinHorizontalScrollBarSize = new Vector2(
                    GUI.skin.horizontalScrollbar.fixedWidth,
                    GUI.skin.horizontalScrollbar.fixedHeight
                );

                GUISkinVerticalScrollBarSize = new Vector2(
                    GUI.skin.verticalScrollbar.fixedWidth,
                    GUI.skin.verticalScrollbar.fixedHeight
                );

                Layout();

                guiNeedsLayout = false;            

            }

            return controlBounds;
        }
        private set {}
    }


    public ElementStateDelegate ElementSelectionCallback {
        get {
            return elementSelectionCallback;
        }
        set {
            elementSelectionCallback = value;
        }
    }
    

    public ElementStateDelegate ElementHoverCallback {
        get {
            return elementHoverCallback;
        }
        set {
            elementHoverCallback = value;
        }
    }


    public Vector2 InterElementSpacing {
        get {
            return interElementSpacing;
        }
        set {
            interElementSpacing = value;
            guiNeedsLayout = true;
        }
    }


    public int MaxColumnCount {
        get {
            return maxColumnCount;
        }
        set {
            // Assigning the current value does nothing; negative values become 0, meaning no
            // column limit.
            if (maxColumnCount != value) {
                maxColumnCount = Mathf.Max(value, 0);
                guiNeedsLayout = true;
            }
        }
    }
    #endregion //Properties


    #region Private Methods

    /// <summary>
    /// Measures elements, chooses columns and rows, places each element, then hides unneeded
    /// scrollbars and centres the view. Every pass starts again from frame and the skin sizes.
    /// </summary>
    protected void Layout() {
        
        horizontalScrollBarSize = GUISkinHorizontalScrollBarSize;
        verticalScrollBarSize = GUISkinVerticalScrollBarSize;

        // Only width and height are reset; x and y stay 0, the content origin inside the scroll
        // view.
        bounds.width = 0;
        bounds.height = 0;

        Vector2 elementMaxSize = new Vector2(0,0);


        Vector2 idealElementSize = elementMaxSize;

        if (maxColumnCount > 0 && !allowHorizontalScrolling) {
            // Splits frame width evenly among the capped columns; e.g. width 1000, spacing 20 and
            // 4 columns give (1000 - 60) / 4 = 235 to fit.
            idealElementSize.x = (frame.width - interElementSpacing.x * (maxColumnCount - 1)) / maxColumnCount;
            idealElementSize = GetOptimalElementSizeThatFits(idealElementSize);
        }
        else {
            idealElementSize = GetOptimalElementSizeThatFits(elementMaxSize);
        }


        // Title and scroll view start as the whole frame; the title has no height until
        // AdjustTitleRect measures it.
        titleRect = frame;
        titleRect.height = 0;
        titleStyle.padding.left = (int)(titlePaddingPercent * frame.width);
        titleStyle.padding.right = titleStyle.padding.left;
        titleStyle.padding.top = titleStyle.padding.left;
        titleStyle.padding.bottom = titleStyle.padding.left;
        scrollViewRect = frame;

        AdjustTitleRect();        

        if (titleRect.height > 0) {
            scrollViewRect.y = titleRect.y + titleRect.height + contentSpacing;
        }
        else {
            scrollViewRect.y = titleRect.y;
        }

        // The scroll view takes whatever frame height remains below the title.
        scrollViewRect.height = (frame.y + frame.height) - scrollViewRect.y;
        
        int numberOfColumns = 0;

        float maxNumberOfColumns = 0;

        // If no element reports a positive width, numberOfColumns stays 0 and no element frame is
        // assigned.
        if (idealElementSize.x > 0) {

            // One element too wide for the frame forces a single column, and the elements are
            // measured again at frame width.
            if (idealElementSize.x > frame.width && !allowHorizontalScrolling) {
            
                numberOfColumns = 1;
                maxNumberOfColumns = 1;

                idealElementSize = GetOptimalElementSizeThatFits(new Vector2(frame.width, 0));

            }
            else {

                // E.g. frame 1000 wide, element 180 and spacing 20 give 1000 / 200 = 5 columns.
                // Scrolling rounds up so a partial column can spill past the frame; without
                // scrolling it rounds down with at least one column.
                maxNumberOfColumns = frame.width /(idealElementSize.x + interElementSpacing.x);

                numberOfColumns = allowHorizontalScrolling ? Mathf.CeilToInt(maxNumberOfColumns) : Mathf.Max(1, Mathf.FloorToInt(maxNumberOfColumns));    

                if (maxColumnCount > 0 && numberOfColumns > maxColumnCount) {
                    numberOfColumns = maxColumnCount;
                }
            
            }
        
        }

        if (numberOfColumns > 0) {

            bounds.width = (numberOfColumns * idealElementSize.x) + ((numberOfColumns - 1) * interElementSpacing.x);

            // Ceiling division: 12 elements in 5 columns give 2 full rows plus 1 for the
            // remainder, so 3 rows.
            int numRows = (containedElements.Count / numberOfColumns) + ((containedElements.Count % numberOfColumns) > 0 ? 1 : 0);

            // E.g. 3 rows of height 100 with spacing 20 give 3 * 100 + 2 * 20 = 340.
            bounds.height = (numRows * idealElementSize.y) + ((numRows - 1) * interElementSpacing.y);

            // Content taller than the view needs a vertical bar, so columns are recomputed for the
            // width left beside it, less one more pixel.
            if (!allowHorizontalScrolling && bounds.height > scrollViewRect.height) {

                if (idealElementSize.x > (scrollViewRect.width - verticalScrollBarSize.x - 1)) {
                
                    numberOfColumns = 1;
                    maxNumberOfColumns = 1;

                idealElementSize = GetOptimalElementSizeThatFits(new Vector2(scrollViewRect.width - verticalScrollBarSize.x - 1, 0));

                }
                else {

                    maxNumberOfColumns = (scrollViewRect.width - verticalScrollBarSize.x - 1)/(idealElementSize.x + interElementSpacing.x);

                    numberOfColumns = Mathf.Max(1, Mathf.FloorToInt(maxNumberOfColumns));

                    if (maxColumnCount > 0 && numberOfColumns > maxColumnCount) {
                        numberOfColumns = maxColumnCount;
                    }

                }

                bounds.width = (numberOfColumns * idealElementSize.x) + ((numberOfColumns - 1) * interElementSpacing.x);

                numRows = (containedElements.Count / numberOfColumns) + ((containedElements.Count % numberOfColumns) > 0 ? 1 : 0);

                bounds.height = (numRows * idealElementSize.y) + ((numRows - 1) * interElementSpacing.y);


            }


            // Elements are placed left to right at the shared ideal size, starting a new row
            // whenever the next cell would pass the content's right edge.
            Rect nextElementFrame = new Rect(bounds.x,bounds.y,idealElementSize.x,idealElementSize.y);

            for (int i = 0; i < containedElements.Count; i++) {

                ((GUIElement)containedElements[i]).Frame = nextElementFrame;

                nextElementFrame.x += (interElementSpacing.x + nextElementFrame.width);

                // With 5 columns of 180 and spacing 20 the sixth cell would start at 1000 and end
                // at 1180, past 980, so it wraps to the next row.
                if (nextElementFrame.x + nextElementFrame.width > bounds.x + bounds.width) {

                    nextElementFrame.x = bounds.x;
                    nextElementFrame.y += (interElementSpacing.y + nextElementFrame.height);

                }
            
            }

        }

        // A horizontal bar is hidden when the content fits the width; otherwise the vertical bar
        // is hidden if the content height still fits above the horizontal bar. The next block
        // applies the same rule with the axes swapped.
        if (bounds.width <= scrollViewRect.width) {

            horizontalScrollBarSize.y = 0;

        }
        else if (bounds.height < (scrollViewRect.height - horizontalScrollBarSize.y)) {

            verticalScrollBarSize.x = 0;

        }

        if (bounds.height <= scrollViewRect.height) {

            verticalScrollBarSize.x = 0;

        }
        else if (bounds.width < (scrollViewRect.width - verticalScrollBarSize.x)) {

            horizontalScrollBarSize.y = 0;

        }

        // Narrow content shrinks the view to fit it and centres it in frame. E.g. content 965
        // wide, bar 15, frame 0 to 1000: the view is 981 wide at floor(500 - 490.5) = 9. The title
        // is measured again at the new width.
        if (bounds.width < ((scrollViewRect.width) - verticalScrollBarSize.x)) {

            horizontalScrollBarSize.y = 0;

            float viewWidth = bounds.width + verticalScrollBarSize.x + 1;

            float viewPosX = Mathf.Floor(frame.x + (frame.width/2.0f) - (viewWidth/2.0f));

            titleRect.x = viewPosX;

            scrollViewRect.x = viewPosX;
            scrollViewRect.width = viewWidth;

            titleRect.width = viewWidth;

            AdjustTitleRect();            

            if (titleRect.height > 0) {
                scrollViewRect.y = titleRect.y + titleRect.height + contentSpacing;
            }
            else {
                scrollViewRect.y = titleRect.y;
            }

            scrollViewRect.height = (frame.y + frame.height) - scrollViewRect.y;

        }

        // Short content shrinks the view to its height and centres title plus view vertically in
        // frame.
        if (bounds.height < ((scrollViewRect.height) - horizontalScrollBarSize.y)) {

            float viewHeight = bounds.height + horizontalScrollBarSize.y + 1;

            float containerHeight = viewHeight + titleRect.height + contentSpacing;

            float containerPosY = Mathf.Floor(frame.y + (frame.height/2.0f) - (containerHeight/2.0f));

            titleRect.y = containerPosY;

            if (titleRect.height > 0) {
                scrollViewRect.y = titleRect.y + titleRect.height + contentSpacing;
            }
            else {
                scrollViewRect.y = titleRect.y;
            }

            scrollViewRect.height = viewHeight;

        }

        // Overall control bounds run from the top of the title to the bottom of the scroll view.
        controlBounds = titleRect;
        controlBounds.height = (scrollViewRect.y + scrollViewRect.height) - controlBounds.y; 

    }


    public string Title {
        get {
            return title;
        }
        set {
            title = value;
            guiNeedsLayout = true;
        }
    }

    
    /// <summary>
    /// Chooses between measuring the title as wrapped text at a fixed width or as one line that
    /// must fit the frame.
    /// </summary>
    public bool WordWrapTitle {
        get {
            return titleStyle.wordWrap;
        }
        set {
            titleStyle.wordWrap = value;
            guiNeedsLayout = true;
        }
    }


    /// <summary>
    /// Visible part of the element in the scroll view's parent coordinates, excluding scrollbar
    /// strips. E.g. a view at x 100, 400 wide with a 15 bar, no scroll, and an element at x 350,
    /// 100 wide: the element spans 450 to 550, is clipped to 485, and the width is 35. A fully
    /// hidden element gets zero width or height.
    /// </summary>
    public Rect GetVisibleScreenRect(GUIElement element) {

        Rect elLocalFrame = element.Frame;

        Rect visibleRect = new Rect(0,0,0,0);

        float visX = scrollViewRect.x + elLocalFrame.x - scrollPosition.x;

        if (visX < scrollViewRect.x) {

            visX = scrollViewRect.x;

        }
        else if (visX > (scrollViewRect.x + scrollViewRect.width - verticalScrollBarSize.x)) {
            
            visX = scrollViewRect.x + scrollViewRect.width - verticalScrollBarSize.x;

        }

        float visXE = scrollViewRect.x + elLocalFrame.x + elLocalFrame.width - scrollPosition.x;

        if (visXE > (scrollViewRect.x + scrollViewRect.width - verticalScrollBarSize.x)) {

            visXE = scrollViewRect.x + scrollViewRect.width - verticalScrollBarSize.x;

        }
        else if (visXE < scrollViewRect.x) {

            visXE = scrollViewRect.x;

        }

        visibleRect.width = visXE - visX;
        visibleRect.x = visX;

        float visY = scrollViewRect.y + elLocalFrame.y - scrollPosition.y;

        if (visY < scrollViewRect.y) {

            visY = scrollViewRect.y;

        }
        else if (visY > (scrollViewRect.y + scrollViewRect.height - horizontalScrollBarSize.y)) {
            
            visY = scrollViewRect.y + scrollViewRect.height - horizontalScrollBarSize.y;

        }

        float visYE = scrollViewRect.y + elLocalFrame.y + elLocalFrame.height - scrollPosition.y;

        if (visYE > (scrollViewRect.y + scrollViewRect.height - horizontalScrollBarSize.y)) {

            visYE = scrollViewRect.y + scrollViewRect.height - horizontalScrollBarSize.y;

        }
        else if (visYE < scrollViewRect.y) {

            visYE = scrollViewRect.y;

        }


        visibleRect.height = visYE - visY;
        visibleRect.y = visY;

        return visibleRect;

    }


    /// <summary>
    /// Same clipping as GetVisibleScreenRect but relative to the scroll view's own origin, so the
    /// view's x and y are not added.
    /// </summary>
    public Rect GetVisibleRect(GUIElement element) {

        Rect elLocalFrame = element.Frame;

        Rect visibleRect = new Rect(0,0,0,0);

        float visX = elLocalFrame.x - scrollPosition.x;

        if (visX < 0) {

            visX = 0;

        } else if (visX > scrollViewRect.width - verticalScrollBarSize.x) {
            
            visX = scrollViewRect.width - verticalScrollBarSize.x;

        }

        float visXE = elLocalFrame.x + elLocalFrame.width - scrollPosition.x;

        if (visXE > (scrollViewRect.width - verticalScrollBarSize.x)) {

            visXE = scrollViewRect.width - verticalScrollBarSize.x;

        } else if (visXE < 0) {

            visXE = 0;

        }

        visibleRect.width = visXE - visX;
        visibleRect.x = visX;

        float visY = elLocalFrame.y - scrollPosition.y;

        if (visY < 0) {

            visY = 0;

        } else if (visY > scrollViewRect.height - horizontalScrollBarSize.y) {
            
            visY = scrollViewRect.height - horizontalScrollBarSize.y;

        }

        float visYE = elLocalFrame.y + elLocalFrame.height - scrollPosition.y;

        if (visYE > (scrollViewRect.height - horizontalScrollBarSize.y)) {

            visYE = scrollViewRect.height - horizontalScrollBarSize.y;

        } else if (visYE < 0) {

            visYE = 0;

        }


        visibleRect.height = visYE - visY;
        visibleRect.y = visY;

        return visibleRect;

    }


    /// <summary>
    /// On by default; when on, columns may spill past the frame width and the column-limit width
    /// split is not used.
    /// </summary>
    public bool AllowHorizontalScrolling {
        get {
            return allowHorizontalScrolling;
        }
        set {
            allowHorizontalScrolling = value;
            guiNeedsLayout = true;
        }
    }


    /// <summary>
    /// Leaves titleRect.height untouched for an empty title, so the zero set by Layout stands and
    /// no title is drawn.
    /// </summary>
    protected void AdjustTitleRect() {
        if (title != string.Empty) {

            Vector2 titleSize = new Vector2(0,0);

            titleStyle.font = originalTitleFont;

            float titleContentWidth = titleRect.width - titleStyle.padding.left - titleStyle.padding.right;

            if (titleStyle.wordWrap) {

                int fitFontSize = 0;

                titleSize = Calc.CalcSize(
			        title,
			        titleStyle,
			        titleContentWidth,
                    out fitFontSize
                );
            
            }
            else {

                // Without wrapping, the available height comes from the whole frame, and the base
                // font size is passed along with the content box.
                float titleContentHeight = frame.height - titleStyle.padding.top - titleStyle.padding.bottom;

                int fitFontSize = 0;

                titleSize = Calc.CalcSize(
                    titleStyle,
                    title,
                    new Vector2(titleContentWidth, titleContentHeight),
                    originalTitleFontSize,
                    out fitFontSize
                );

            }

            // Padding is added back so the rectangle encloses the measured text.
            titleRect.height = titleSize.y + titleStyle.padding.top + titleStyle.padding.bottom;

        }

    }

    /// <summary>
    /// Takes the per-axis maximum over all elements, so width and height may come from different
    /// elements; an empty list yields (0,0).
    /// </summary>
    protected Vector2 GetOptimalElementSizeThatFits(Vector2 sizeToFit) {
        Vector2 optSize = new Vector2(0,0);
        foreach (GUIElement contentEl in containedElements) {
            Vector2 elSize = contentEl.GetSizeThatFits(sizeToFit);
            if (elSize.x > optSize.x) {
                optSize.x = elSize.x;
            }
            if (elSize.y > optSize.y) {
                optSize.y = elSize.y;
            }
        }
        return optSize;
    }

    #endregion //Private Methods


    #region Protected Vars

    protected Rect frame = new Rect(0,0,0,0);


    protected Rect bounds = new Rect(0,0,0,0);


    protected Rect scrollViewRect = new Rect(0,0,0,0);


    protected Rect titleRect = new Rect(0,0,0,0);


    protected Rect controlBounds = new Rect(0,0,0,0);


    protected Vector2 interElementSpacing = new Vector2(0,0);


    protected Vector2 scrollPosition = new Vector2(0,0);


    /// <summary>
    /// Untyped list, so every read casts to GUIElement; list order is grid order.
    /// </summary>
    protected ArrayList containedElements = new ArrayList();


    /// <summary>
    /// Empty by default, which leaves the title unmeasured and undrawn.
    /// </summary>
    protected string title = string.Empty;


    protected GUIStyle titleStyle = new GUIStyle();

    #endregion //Protected Vars


    #region Private Vars

    /// <summary>
    /// Starts true so the first PassOnGUI or Bounds read performs a layout.
    /// </summary>
    protected bool guiNeedsLayout = true;


    protected bool allowHorizontalScrolling = true;


    public int ElementCount {
        get {
            return containedElements.Count;
        }
        private set {}
    }

    #endregion //Private Vars

}
