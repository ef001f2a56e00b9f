/*
 * Arranges groups of GUI elements as a grid inside a titled Unity IMGUI scroll view, draws them,
 * and reports selection and hover through callbacks. Setters that change geometry only raise
 * guiNeedsLayout. The next PassOnGUI call or Bounds read then runs Layout. Layout measures every
 * item, picks a column count, gives each group header and item a Frame in scroll-content
 * coordinates, decides which scroll bars are needed, and centres the title and viewport inside
 * frame when the content is smaller. PassOnGUI draws the title and the items and routes the mouse.
 * GetVisibleRect and GetVisibleScreenRect map a laid-out item's Frame back through the current
 * scroll position.
 */
using System.Collections;
using UnityEngine;

using TeldeTix.Mobile;
using GUIElement = TeldeTix.Mobile.GUIElement;


public class SVGUIGroupContainerView {
    protected Rect frame = new Rect(0, 0, 0, 0);
    protected Rect bounds = new Rect(0, 0, 0, 0);
    protected Rect scrollViewRect = new Rect(0, 0, 0, 0);
    protected Rect titleRect = new Rect(0, 0, 0, 0);
    protected Rect controlBounds = new Rect(0, 0, 0, 0);
    protected Vector2 interElementSpacing = new Vector2(0,0);
    protected Vector2 scrollPosition = new Vector2(0,0);
    protected ArrayList containedElements = new ArrayList();
    protected string title = string.Empty;
    protected GUIStyle titleStyle = new GUIStyle();
    protected Font originalTitleFont;
    /// <summary>
    /// Vertical gap in pixels between the bottom of the title and the top of the scroll view. It is
    /// used only when the title has a height.
    /// </summary>
    protected static readonly float contentSpacing = 15.0f;
    /// <summary>
    /// Title padding on all four sides as a fraction of frame width, cast to int. A frame 400 wide
    /// gives (int)(0.015*400) = 6 pixels.
    /// </summary>
    protected static readonly float titlePaddingPercent = 0.015f;
    protected static readonly int originalTitleFontSize = 22;//don't change this value... need it for font scaling code
    /// <summary>
    /// Raised by each setter that affects geometry and cleared only after Layout runs in PassOnGUI
    /// or Bounds. The Position setter leaves it untouched.
    /// </summary>
    protected bool guiNeedsLayout = true;
    /// <summary>
    /// When true, Layout rounds the column count up, so content may be wider than frame and scroll
    /// sideways. When false, it rounds down to at least one column.
    /// </summary>
    protected bool allowHorizontalScrolling = true;
	
	protected ElementStateDelegate elementSelectionCallback;
	protected ElementStateDelegate elementHoverCallback;
	
	/// <summary>
	/// Applies the same title style setup as the parameterless constructor and also stores the
	/// target size flags. The font path is built from originalTitleFontSize, giving "Fonts/DIN 22".
	/// </summary>
	public SVGUIGroupContainerView(bool _useTargetSize, Vector2 _targetSize)
	{
		targetSize = _targetSize;
		useTargetSize = _useTargetSize;
		
        titleStyle.normal.background = (Texture2D)ResourceLoader.Instance.Get("gui/title_bg");	
        titleStyle.clipping = TextClipping.Overflow;
        titleStyle.alignment = TextAnchor.MiddleLeft;
        originalTitleFont = (Font)Resources.Load("Fonts/DIN " + originalTitleFontSize);
        titleStyle.font = originalTitleFont;
		titleStyle.normal.textColor = Color.white;
		titleStyle.border.left = 1;
		titleStyle.border.right = 1;
	}
	
	/// <summary>
	/// Sets up only the title style, so targetSize keeps its 400x300 default and useTargetSize
	/// stays false.
	/// </summary>
	public SVGUIGroupContainerView()
	{

        titleStyle.normal.background = (Texture2D)ResourceLoader.Instance.Get("gui/title_bg");	
        titleStyle.clipping = TextClipping.Overflow;
        titleStyle.alignment = TextAnchor.MiddleLeft;
        originalTitleFont = (Font)Resources.Load("Fonts/DIN " + originalTitleFontSize);
        titleStyle.font = originalTitleFont;
		titleStyle.normal.textColor = Color.white;
		titleStyle.border.left = 1;
		titleStyle.border.right = 1;
	}
	
	
	/// <summary>
	/// Called with the element that reported Active or Hover. The hover callback is also called
	/// with null when no item is hovered during a pass.
	/// </summary>
	public delegate void ElementStateDelegate(GUIElement element);

    /// <summary>
    /// Adds a single contained element to the group
    /// </summary>
    /// <param name="element"></param>
    public void AddElement(GUIElement element)
    {
        // Loose elements go into containedElements, which drawing and layout never read. Only
        // ElementCount sees them. Items drawn on screen come through AddElements or AddGroup/AddGroups.
        containedElements.Add(element);
        guiNeedsLayout = true;
    }

    /// <summary>
    /// Adds an array of contained elements to the group
    /// </summary>
    /// <param name="elements"></param>
    public void AddElements(GUIElement[] elements)
    {
        // Recorded here as well, so ElementCount includes these elements.
        containedElements.AddRange(elements);
        // Drawing and layout read only groups, so the elements go in as a group without caption.
        containedGroups.Add(new SVGUIElementGroup(string.Empty, elements));
        guiNeedsLayout = true;
    }

    /// <summary>
    /// The list that Layout, PassOnGUI and GetOptimalElementSizeThatFits iterate. Each entry is
    /// cast to SVGUIElementGroup, so any other type stored in this ArrayList makes those casts
    /// throw.
    /// </summary>
    protected ArrayList containedGroups = new ArrayList();

    public void AddGroup(SVGUIElementGroup _group)
    {
        containedGroups.Add(_group);
        guiNeedsLayout = true;
    }

    public void AddGroups(SVGUIElementGroup[] _groups)
    {
        containedGroups.AddRange(_groups);
        guiNeedsLayout = true;
    }

    /// <summary>
    /// Removes all contained elements
    /// </summary>
    public void RemoveAll()
    {
        containedElements.Clear();
        guiNeedsLayout = true;
    }
    #region GUI/Layout
    /// <summary>
    /// Must run inside Unity's OnGUI, because it reads GUI.skin and calls GUI drawing functions. A
    /// pending layout is done first so the rects below are current.
    /// </summary>
    public void PassOnGUI()
    {
        if (guiNeedsLayout)
        {
            // The skin's fixed scroll bar sizes are captured here, and Layout zeroes its working
            // copies for any bar the content does not need.
            GUISkinHorizontalScrollBarSize = new Vector2(GUI.skin.horizontalScrollbar.fixedWidth, GUI.skin.horizontalScrollbar.fixedHeight);
            GUISkinVerticalScrollBarSize = new Vector2(GUI.skin.verticalScrollbar.fixedWidth, GUI.skin.verticalScrollbar.fixedHeight);

            Layout();
            guiNeedsLayout = false;
        }

        // Height is zero unless AdjustTitleRect measured a non-empty title, so an empty title
        // draws nothing.
        if (titleRect.height > 0)
        {
            GUI.Label(titleRect, title, titleStyle);
        }
		
		Vector2 mouseSave = Event.current.mousePosition;
		// Tested in screen coordinates before the scroll view shifts them. The scroll bar strips
		// are excluded, and a strip counts as zero wide when Layout decided that bar is not
		// needed.
		bool mouseInGroup = mouseSave.x >= scrollViewRect.x && mouseSave.x <= scrollViewRect.x + scrollViewRect.width - verticalScrollBarSize.x && 
							mouseSave.y >= scrollViewRect.y && mouseSave.y <= scrollViewRect.y + scrollViewRect.height - horizontalScrollBarSize.y;
		
        // bounds is the content rect. Inside the scroll view, coordinates are content-local, which
        // matches the Frames Layout assigned to groups and items.
        scrollPosition = GUI.BeginScrollView(scrollViewRect, scrollPosition, bounds);
		// Saved in scroll-view coordinates so it can be restored after items have seen a moved
		// mouse position.
		mouseSave = Event.current.mousePosition;
        GUIElement mouseOverItem = null;
        for (int i = 0; i < containedGroups.Count; i++)
        {
            // Each group draws its header first, then its items are drawn and polled one by one.
            GUIElement[] items = ((SVGUIElementGroup)containedGroups[i]).GetAllItems();

            ((SVGUIElementGroup)containedGroups[i]).OnGUI();
            for (int j = 0; j < items.Length; j++)
            {
                GUIElement lElement = items[j];
                if (!mouseInGroup)
                {
                    // Moves the mouse just above and left of the content origin, so an item cannot
                    // report hover or activation while the real pointer is outside the visible
                    // viewport.
                    Event.current.mousePosition = new Vector2(bounds.x - 1, bounds.y - 1);
                }
                // Active fires the selection callback, and Hover fires the hover callback. If
                // several items report hover, each gets a callback and mouseOverItem keeps the
                // last one.
                GUIElement.State lItemState = lElement.OnGUI();
                if (lItemState == GUIElement.State.Active)
                {
                    if (elementSelectionCallback != null)
                    {
                        elementSelectionCallback(lElement);
                    }
                }
                else if (lItemState == GUIElement.State.Hover)
                {
                    if (elementHoverCallback != null)
                    {
                        elementHoverCallback(lElement);
                    }
                    mouseOverItem = lElement;
                }
            }
        }
		// Passes null so a hover listener learns that nothing is under the mouse in this pass.
		if (mouseOverItem == null && elementHoverCallback != null)
		{
			elementHoverCallback(mouseOverItem);	
		}
		
		if (!mouseInGroup)
		{
			// Restored before EndScrollView so code after this view sees the real pointer.
			Event.current.mousePosition = mouseSave;
		}
		
        GUI.EndScrollView();

        
    }

    public Rect Frame
    {
        get
        {
            return frame;
        }
        set
        {
            frame = value;
			Calc.RoundRectParameters(ref frame);
            guiNeedsLayout = true;
        }
    }

    public Vector2 Position
    {
        get
        {
            // Returns the title origin. After Layout centres the content, this can differ from the
            // frame origin.
            return new Vector2(titleRect.x, titleRect.y);
        }
        set
        {
            // Shifts all computed rects by the same delta without a new layout. Moving the title
            // from (10,20) to (30,20) gives diffX 20 and diffY 0, and frame, scroll view and
            // controlBounds move 20 to the right.
            float diffX = value.x - titleRect.x;
            float diffY = value.y - titleRect.y;
            scrollViewRect.y += diffY;
            scrollViewRect.x += diffX;

            titleRect.y += diffY;
            titleRect.x += diffX;

            frame.y += diffY;
            frame.x += diffX;

            controlBounds.x += diffX;
            controlBounds.y += diffY;
        }
    }

    public Rect Bounds
    {
        get
        {
            // Runs a pending layout the same way PassOnGUI does, so callers get controlBounds for
            // the current settings.
            if (guiNeedsLayout)
            {
                GUISkinHorizontalScrollBarSize = new Vector2(GUI.skin.horizontalScrollbar.fixedWidth, GUI.skin.horizontalScrollbar.fixedHeight);
                GUISkinVerticalScrollBarSize = new Vector2(GUI.skin.verticalScrollbar.fixedWidth, GUI.skin.verticalScrollbar.fixedHeight);

                Layout();
                guiNeedsLayout = false;
            }
            return controlBounds;
        }
        private set { }
    }

    public ElementStateDelegate ElementSelectionCallback
    {
        get
        {
            return elementSelectionCallback;
        }
        set
        {
            elementSelectionCallback = value;
        }
    }
	
	public ElementStateDelegate ElementHoverCallback
	{
		get
		{
			return elementHoverCallback;	
		}
		set
		{
			elementHoverCallback = value;	
		}
	}
	
    public Vector2 InterElementSpacing
    {
        get
        {
            return interElementSpacing;
        }
        set
        {
            interElementSpacing = value;
            guiNeedsLayout = true;
        }
    }

    protected int maxColumnCount;
    public int MaxColumnCount
    {
        get
        {
            return maxColumnCount;
        }
        set
        {
            // Negative values are stored as 0. Layout treats 0 as no column limit, because it only
            // applies the cap when maxColumnCount > 0.
            if (maxColumnCount != value)
            {
                maxColumnCount = Mathf.Max(value, 0);
                guiNeedsLayout = true;
            }
        }
    }

    /// <summary>
    /// Default extra vertical space between consecutive groups, added in both the height estimate
    /// and the placement pass of Layout.
    /// </summary>
    protected int groupVertInterSpacing = 50;  
    public int GroupVertInterSpacing
    {
        get
        {
            return groupVertInterSpacing;
        }
        set
        {
            groupVertInterSpacing = value;
            guiNeedsLayout = true;
        }
    }
	
	protected bool useTargetSize = false;
	protected Vector2 GUISkinHorizontalScrollBarSize = Vector2.zero;
	protected Vector2 GUISkinVerticalScrollBarSize = Vector2.zero;
	/// <summary>
	/// Working copies of the skin sizes. Only .y of this one and .x of verticalScrollBarSize are
	/// read, and Layout sets each to 0 when its bar is not needed.
	/// </summary>
	protected Vector2 horizontalScrollBarSize;
    protected Vector2 verticalScrollBarSize;
	protected Vector2 targetSize = new Vector2(400, 300);
	
    /// <summary>
    /// Rebuilds every rect from frame and the current items, reading frame, title, spacing, column
    /// limit and the skin sizes copied just before the call. With no items, or items of zero width,
    /// columnsThatFit stays 0. In that case bounds remains 0x0 and no item Frame is assigned.
    /// </summary>
    protected void Layout()
    {		
		horizontalScrollBarSize = GUISkinHorizontalScrollBarSize;
		verticalScrollBarSize = GUISkinVerticalScrollBarSize;
		
		// Only width and height are reset. bounds.x and bounds.y are never assigned in this class,
		// so placement starts at the content origin.
		bounds.width = 0;
        bounds.height = 0;

        Vector2 itemMaxSize = new Vector2(0, 0);
        if (maxColumnCount > 0 && !allowHorizontalScrolling)
        {
            // Splits the frame width evenly among the column limit. A frame 400 wide with 4
            // columns and 10 spacing gives (400-30)/4 = 92.5, passed as a width hint with height
            // 0.
            itemMaxSize.x = (frame.width - interElementSpacing.x * (maxColumnCount - 1)) / maxColumnCount;
            itemMaxSize = GetOptimalElementSizeThatFits(itemMaxSize);
        }
        else
        {
			itemMaxSize = GetOptimalElementSizeThatFits(itemMaxSize);
        }

		// The title starts as the whole frame with zero height. AdjustTitleRect gives it a height
		// only for a non-empty title, and the scroll view then takes the rest of frame below it.
		titleRect = frame;
		titleRect.height = 0;
		
        titleStyle.padding.left = (int)(titlePaddingPercent * frame.width);
        titleStyle.padding.right = titleStyle.padding.left;
        titleStyle.padding.top = titleStyle.padding.left;
        titleStyle.padding.bottom = titleStyle.padding.left;

		scrollViewRect = frame;
        AdjustTitleRect();

        if (titleRect.height > 0)
        {
            scrollViewRect.y = titleRect.y + titleRect.height + contentSpacing;
        }
        else
        {
            scrollViewRect.y = titleRect.y;
        }
        scrollViewRect.height = frame.y + frame.height - scrollViewRect.y;
		
		int columnsThatFit = 0;
        float actualColumnCount = 0;

        if (itemMaxSize.x > 0)
        {
            // An item wider than the frame, with no sideways scrolling, forces one column. The
            // items are then measured again against the full frame width.
            if (itemMaxSize.x > frame.width && !allowHorizontalScrolling)
            {
                columnsThatFit = 1;
                actualColumnCount = 1;
                itemMaxSize = GetOptimalElementSizeThatFits(new Vector2(frame.width, 0));
            }
            else
            {
                // A frame 400 wide, item width 90 and spacing 10 give 400/100 = 4.0, so 4 columns
                // either way. With item width 104, the ratio is about 3.5, which becomes 3 columns
                // (floor) without horizontal scrolling and 4 (ceil) with it. Any positive column
                // limit then caps the result.
                actualColumnCount = frame.width / (itemMaxSize.x + interElementSpacing.x);
                columnsThatFit = !allowHorizontalScrolling ? Mathf.Max(1, Mathf.FloorToInt(actualColumnCount)) : Mathf.CeilToInt(actualColumnCount);
                if (maxColumnCount > 0 && columnsThatFit > maxColumnCount)
                {
                    columnsThatFit = maxColumnCount;
                }
            }
        }
		
		if (columnsThatFit > 0)
        {
            // Four columns of width 90 with spacing 10 give a content width of 4*90 + 3*10 = 390.
            bounds.width = columnsThatFit * itemMaxSize.x + (columnsThatFit - 1) * interElementSpacing.x;
            bounds.height = 0;

            foreach (SVGUIElementGroup eachGroup in containedGroups)
            {
                if (bounds.height > 0)
                {
                    bounds.height += groupVertInterSpacing;
                }
                int numberItems = eachGroup.GetItemCount();
                // Rounds rows up. Seven items in 3 columns give 2 + 1 = 3 rows. With item height
                // 50, spacing.y 10 and header height 20, the group height is 150 + 20 + 10 + 20 =
                // 200.
                int numRows = numberItems / columnsThatFit + (numberItems % columnsThatFit > 0 ? 1 : 0);
                Vector2 headerSize = eachGroup.GetSizeThatFits(new Vector2(0, 0));
                int bHeight = (int)(numRows * itemMaxSize.y + (numRows - 1) * interElementSpacing.y + (interElementSpacing.y) + headerSize.y);
                bounds.height += bHeight;
            }

            // Content taller than the viewport needs a vertical bar. Without sideways scrolling,
            // the columns are recounted for the width left after the bar plus one pixel, and the
            // heights are summed again.
            if (!allowHorizontalScrolling && bounds.height > scrollViewRect.height)
            {
                //recalc columns
                if (itemMaxSize.x > scrollViewRect.width - verticalScrollBarSize.x - 1)
                {
                    columnsThatFit = 1;
                    actualColumnCount = 1;
                    itemMaxSize = GetOptimalElementSizeThatFits(new Vector2(scrollViewRect.width - verticalScrollBarSize.x - 1, 0));
                }
                else
                {
                    actualColumnCount = (scrollViewRect.width - verticalScrollBarSize.x - 1) / (itemMaxSize.x + interElementSpacing.x);
                    columnsThatFit = Mathf.Max(1, Mathf.FloorToInt(actualColumnCount));
                    if (maxColumnCount > 0 && columnsThatFit > maxColumnCount)
                    {
                        columnsThatFit = maxColumnCount;
                    }
                }
                bounds.width = columnsThatFit * itemMaxSize.x + (columnsThatFit - 1) * interElementSpacing.x;
                bounds.height = 0;

                foreach (SVGUIElementGroup eachGroup in containedGroups)
                {
                    if (bounds.height > 0)
                    {
                        bounds.height += groupVertInterSpacing;
                    }
                    int numberItems = eachGroup.GetItemCount();
                    int numRows = numberItems / columnsThatFit + (numberItems % columnsThatFit > 0 ? 1 : 0);
                    Vector2 headerSize = eachGroup.GetSizeThatFits(new Vector2(0, 0));
                    int bHeight = (int)(numRows * itemMaxSize.y + (numRows - 1) * interElementSpacing.y + (interElementSpacing.y) + headerSize.y);
                    bounds.height += bHeight;
                }
            }

       
            //do math for new sizes of each item
            Rect currentPosition = new Rect(bounds.x, bounds.y, itemMaxSize.x, itemMaxSize.y);
            Debug.Log(currentPosition);
            Vector2 curGroupPosition = new Vector2(bounds.x, bounds.y);
            Debug.Log(curGroupPosition);
            foreach (SVGUIElementGroup eachGroup in containedGroups)
            {
                GUIElement[] items = eachGroup.GetAllItems();
                Vector2 headerSize = eachGroup.GetSizeThatFits(new Vector2(0, 0));
                // Each group header spans the full content width at its measured height. The items
                // then start one spacing.y below it.
                eachGroup.Frame = new Rect(curGroupPosition.x, curGroupPosition.y, bounds.width, headerSize.y);
                currentPosition.y += eachGroup.Frame.height + interElementSpacing.y;
                curGroupPosition.y += eachGroup.Frame.height + interElementSpacing.y;
                currentPosition.x = bounds.x;

                bool isLastInRow = false;
                foreach (GUIElement item in items)
                {
                    item.Frame = currentPosition;
                    currentPosition.x += itemMaxSize.x + interElementSpacing.x;
                    isLastInRow = false;
                    // Wraps when the next cell's right edge would pass the content's right edge.
                    // The row then moves down by item height plus spacing.y, and the last-in-row
                    // flag records that the move already happened.
                    if (currentPosition.x + currentPosition.width > bounds.x + bounds.width) //at end of the row reset to the left and down one row with y element spacing
                    {
                        currentPosition.x = bounds.x;
                        currentPosition.y += interElementSpacing.y + currentPosition.height;
                        curGroupPosition.y += (interElementSpacing.y + currentPosition.height);
                        isLastInRow = true;
                    }
                }

                // A partly filled last row has not moved down yet, so this adds a row height plus
                // the group spacing. After a full row, the wrap already added spacing.y, so only
                // the group spacing minus spacing.y is added.
                if (!isLastInRow && items.Length > 0)
                {
                    curGroupPosition.y += currentPosition.height + groupVertInterSpacing;
                    currentPosition.y += currentPosition.height + groupVertInterSpacing;//go down one row height and add optional group spacing
                }
                else
                {
                    curGroupPosition.y += groupVertInterSpacing - interElementSpacing.y;
                    currentPosition.y += groupVertInterSpacing - interElementSpacing.y;
                }
            }
        
        }

        // Drops the horizontal bar when the content fits the width. Otherwise it drops the
        // vertical bar if the content height fits above the horizontal bar strip.
        if (bounds.width <= scrollViewRect.width)
        {
            horizontalScrollBarSize.y = 0;
        }
		else if (bounds.height < scrollViewRect.height - horizontalScrollBarSize.y)
        {
            verticalScrollBarSize.x = 0;
        }

        // The same test for the other axis. The order matters, because each check reads a size the
        // check before it may have just zeroed.
        if (bounds.height <= scrollViewRect.height)
        {
            verticalScrollBarSize.x = 0;
        }
        else if (bounds.width < scrollViewRect.width - verticalScrollBarSize.x)
        {
            horizontalScrollBarSize.y = 0;
        }
        //reposition if needed
        if (bounds.width < scrollViewRect.width - verticalScrollBarSize.x)
        {
            horizontalScrollBarSize.y = 0;
            float newWidth = bounds.width + verticalScrollBarSize.x + 1;
            float newX = Mathf.Floor(frame.x + frame.width / 2 - newWidth / 2);
            titleRect.x = newX;
            scrollViewRect.x = newX;
            scrollViewRect.width = newWidth;
            titleRect.width = newWidth;
            // The title width changed, so its wrapped height is measured again before the scroll
            // view is placed below it.
            AdjustTitleRect();

            if (titleRect.height > 0)
            {
                scrollViewRect.y = titleRect.y + titleRect.height + contentSpacing;
            }
            else
            {
                scrollViewRect.y = titleRect.y;
            }
            scrollViewRect.height = frame.y + frame.height - scrollViewRect.y;
        }
        // Shorter content shrinks the viewport and centres the title and viewport together
        // vertically inside frame, keeping contentSpacing between them.
        if (bounds.height < scrollViewRect.height - horizontalScrollBarSize.y)
        {
            //they can fit w/o scroll bars so postition centered
            float newHeight = bounds.height + horizontalScrollBarSize.y + 1;
            float totalHeightWithTitle = newHeight + titleRect.height + contentSpacing;
            float newY = Mathf.Floor(frame.y + frame.height / 2 - totalHeightWithTitle / 2);
            titleRect.y = newY;
            if (titleRect.height > 0)
            {
                scrollViewRect.y = titleRect.y + titleRect.height + contentSpacing;
            }
            else
            {
                scrollViewRect.y = titleRect.y;
            }
            scrollViewRect.height = newHeight;
        }
        // Spans from the title's top to the viewport's bottom. This is what Bounds returns.
        controlBounds = titleRect;
        controlBounds.height = scrollViewRect.y + scrollViewRect.height - controlBounds.y;        
    }

    public string Title
    {
        get
        {
            return title;
        }
        set
        {
            title = value;
            guiNeedsLayout = true;
        }
    }

    public bool WordWrapTitle
    {
        get
        {
            return titleStyle.wordWrap;
        }
        set
        {
            titleStyle.wordWrap = value;
            guiNeedsLayout = true;
        }
    }

    /// <summary>
    /// Returns the rect of the area of the element that is actually visible on screen accounting for scrollposition of the control.
    /// </summary>
    /// <param name="element"></param>
    /// <returns></returns>
    public Rect GetVisibleScreenRect(GUIElement element)
    {
        // Converts the item's content-local Frame to screen space and clips each edge to the
        // viewport minus any scroll bar strip. With viewport x 100, width 300, bar 15, item x 250,
        // width 100 and no scroll, the left edge is 350 and the right edge 450 is clipped to 385,
        // giving width 35. An item fully outside gets width or height 0.
        Rect elementFrame = element.Frame;
        Rect visibleFrame = new Rect(0, 0, 0, 0);
        float tempX = scrollViewRect.x + elementFrame.x - scrollPosition.x;
        if (tempX < scrollViewRect.x)
        {
            tempX = scrollViewRect.x;
        }
        else if (tempX > scrollViewRect.x + scrollViewRect.width - verticalScrollBarSize.x)
        {
            tempX = scrollViewRect.x + scrollViewRect.width - verticalScrollBarSize.x;
        }
        float tempX2 = scrollViewRect.x + elementFrame.x + elementFrame.width - scrollPosition.x;
        if (tempX2 > scrollViewRect.x + scrollViewRect.width - verticalScrollBarSize.x)
        {
            tempX2 = scrollViewRect.x + scrollViewRect.width - verticalScrollBarSize.x;
        }
        else if (tempX2 < scrollViewRect.x)
        {
            tempX2 = scrollViewRect.x;
        }
        visibleFrame.width = tempX2 - tempX;
        visibleFrame.x = tempX;

        float tempY = scrollViewRect.y + elementFrame.y - scrollPosition.y;
        if (tempY < scrollViewRect.y)
        {
            tempY = scrollViewRect.y;
        }
        else if (tempY > scrollViewRect.y + scrollViewRect.height - horizontalScrollBarSize.y)
        {
            tempY = scrollViewRect.y + scrollViewRect.height - horizontalScrollBarSize.y;
        }
        float tempY2 = scrollViewRect.y + elementFrame.y + elementFrame.height - scrollPosition.y;
        if (tempY2 > scrollViewRect.y + scrollViewRect.height - horizontalScrollBarSize.y)
        {
            tempY2 = scrollViewRect.y + scrollViewRect.height - horizontalScrollBarSize.y;
        }
        else if (tempY2 < scrollViewRect.y)
        {
            tempY2 = scrollViewRect.y;
        }
        visibleFrame.height = tempY2 - tempY;
        visibleFrame.y = tempY;

        return visibleFrame;
    }

    /// <summary>
    /// Returns the rect of the area of the element that is actually visible on screen in relation to the view coordinates (0,0 = top left of the scrolling view).
    /// </summary>
    /// <param name="element"></param>
    /// <returns></returns>
    public Rect GetVisibleRect(GUIElement element)
    {
        // Same clipping as GetVisibleScreenRect, but the result is relative to the viewport's
        // top-left corner, not the screen.
        Rect elementFrame = element.Frame;
        Rect visibleFrame = new Rect(0, 0, 0, 0);
        float tempX = elementFrame.x - scrollPosition.x;
        if (tempX < 0)
        {
            tempX = 0;
        }
        else if (tempX > scrollViewRect.width - verticalScrollBarSize.x)
        {
            tempX = scrollViewRect.width - verticalScrollBarSize.x;
        }
        float tempX2 = elementFrame.x + elementFrame.width - scrollPosition.x;
        if (tempX2 > scrollViewRect.width - verticalScrollBarSize.x)
        {
            tempX2 = scrollViewRect.width - verticalScrollBarSize.x;
        }
        else if (tempX2 < 0)
        {
            tempX2 = 0;
        }
        visibleFrame.width = tempX2 - tempX;
        visibleFrame.x = tempX;

        float tempY = elementFrame.y - scrollPosition.y;
        if (tempY < 0)
        {
            tempY = 0;
        }
        else if (tempY > scrollViewRect.height - horizontalScrollBarSize.y)
        {
            tempY = scrollViewRect.height - horizontalScrollBarSize.y;
        }
        float tempY2 = elementFrame.y + elementFrame.height - scrollPosition.y;
        if (tempY2 > scrollViewRect.height - horizontalScrollBarSize.y)
        {
            tempY2 = scrollViewRect.height - horizontalScrollBarSize.y;
        }
        else if (tempY2 < 0)
        {
            tempY2 = 0;
        }
        visibleFrame.height = tempY2 - tempY;
        visibleFrame.y = tempY;

        return visibleFrame;
    }

    public bool AllowHorizontalScrolling
    {
        get
        {
            return allowHorizontalScrolling;
        }
        set
        {
            allowHorizontalScrolling = value;
            guiNeedsLayout = true;
        }
    }

    /// <summary>
    /// Adjust title's height (based on its calculated size, padding values and specfied max area size)
    /// </summary>
    protected void AdjustTitleRect()
    {
        // An empty title keeps whatever height the caller set, which is 0 in Layout. Only the
        // height is changed here.
        if (title != string.Empty)
        {
            Vector2 size = new Vector2(0, 0);
            // Restores the original font before each measurement, so every measurement starts from
            // the same font.
            titleStyle.font = originalTitleFont;
            float width = titleRect.width - titleStyle.padding.left - titleStyle.padding.right;
            if (titleStyle.wordWrap)
            {
                int startIndex;
                size = Calc.CalcSize(title, titleStyle, width, out startIndex);
            }
            else
            {
                // Without word wrap, the measurement is bounded by the frame height less the
                // vertical padding and uses the original font size.
                float height = frame.height - titleStyle.padding.top - titleStyle.padding.bottom;
                int startIndex;
                size = Calc.CalcSize(titleStyle, title, new Vector2(width, height), originalTitleFontSize, out startIndex);
            }

            titleRect.height = size.y + titleStyle.padding.top + titleStyle.padding.bottom;
        }
    }

    /// <summary>
    /// Takes the largest width and the largest height separately over every item in every group, so
    /// they may come from different items. Items measuring (80,40) and (60,70) give (80,70), and no
    /// items give (0,0).
    /// </summary>
    protected Vector2 GetOptimalElementSizeThatFits(Vector2 sizeToFit)
    {
        Vector2 returnSize = new Vector2(0, 0);
        foreach (SVGUIElementGroup eachGroup in containedGroups)
        {
            GUIElement[] items = eachGroup.GetAllItems();

            foreach (GUIElement item in items)
            {
                Vector2 itemSize = item.GetSizeThatFits(sizeToFit);
                if (itemSize.x > returnSize.x)
                {
                    returnSize.x = itemSize.x;
                }
                if (itemSize.y > returnSize.y)
                {
                    returnSize.y = itemSize.y;
                }
            }
        }
        return returnSize;
    }

    public int ElementCount
    {
        get
        {
            // Counts only containedElements. Groups added through AddGroup or AddGroups are not
            // included.
            return containedElements.Count;
        }
        private set { }
    }
    #endregion
}
