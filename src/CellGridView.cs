/*
 * Draws a scrollable table of text cells with immediate-mode GUI, with a header row and a vertical
 * scrollbar that appears only when the rows overflow. Callers add columns and rows through
 * AddColumn and AddRow, which return Column and Row handles; setting a cell through a Row handle
 * routes back to the grid, which stores the text in a column-major table and grows the row height.
 * Layout runs lazily from Render, Bounds or a column's HeaderHeight after anything marks it dirty,
 * sizing columns by percentage and rows by their tallest cell. Update must be called each frame to
 * feed the vertical swipe controller, whose finger moves scroll the cells.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TeldeTix;
using TeldeTix.Mobile;
using Calc = TeldeTix.Mobile.Calc;

public class CellGridView {
    // ----------------------------------------------------------------------------------------------------------------
    #region Column class

    // ----------------------------------------------------------------------------------------------------------------
    public abstract class Column {
        /// <summary>
        /// Header text; the AdvancedColumn override of Name also forces a relayout, because header
        /// height is measured from this text.
        /// </summary>
        protected string name = string.Empty;
        /// <summary>
        /// Fraction of the grid width, clamped to 0..1 by the setter. Layout only honours it once
        /// it has been assigned through AdvancedColumn; until then the column shares the leftover
        /// width.
        /// </summary>
        protected float percentWidth = 1f;

        protected Color headerBackgroundColor = Color.clear;

        protected Color cellBackgroundColor = Color.clear;
        protected Color cellTextColor = Color.grey;

        protected Color headerTextColor = Color.grey;
        protected int headerFontSize = 16;
        protected int cellFontSize = 16;
        protected TextAnchor headerAlignment = TextAnchor.MiddleCenter;
        protected TextAnchor cellAlignment = TextAnchor.MiddleCenter;
        protected bool wordWrapCells = false;
        protected bool wordWrapHeader = false;
        /// <summary>
        /// Position of the column in the grid's columns list, assigned by the AdvancedColumn
        /// constructor and used as the first index into cellTable.
        /// </summary>
        protected int index = 0;

        public Column(string _name) { name = _name; }

        public virtual string Name { get { return name; } set { name = value; } }
        public virtual float PercentWidth { get { return percentWidth; } set { percentWidth = Mathf.Clamp01(value); } }

        public virtual Color HeaderBackgroundColor { get { return headerBackgroundColor; } set { headerBackgroundColor = value; } }
        public virtual Color CellBackgroundColor { get { return cellBackgroundColor; } set { cellBackgroundColor = value; } }
        public virtual Color CellTextColor { get { return cellTextColor; } set { cellTextColor = value; } }
        public virtual Color HeaderTextColor { get { return headerTextColor; } set { headerTextColor = value; } }
        public virtual int CellFontSize { get { return cellFontSize; } set { cellFontSize = value; } }
        public virtual int HeaderFontSize { get { return headerFontSize; } set { headerFontSize = value; } }
        public virtual TextAnchor HeaderAlignment { get { return headerAlignment; } set { headerAlignment = value; } }
        public virtual TextAnchor CellAlignment { get { return cellAlignment; } set { cellAlignment = value; } }
        public virtual bool WordWrapHeader { get { return wordWrapHeader; } set { wordWrapHeader = value; } }
        public virtual bool WordWrapCells { get { return wordWrapCells; } set { wordWrapCells = value; } }
        public int Index { get { return index; } private set { } }
    }
    #endregion // Column class

    // ----------------------------------------------------------------------------------------------------------------
    #region Row class

    // ----------------------------------------------------------------------------------------------------------------
    public abstract class Row {
        /// <summary>
        /// Position of the row in the grid's rows list, used as the second index into cellTable.
        /// </summary>
        protected int index = 0;

        public abstract void SetCellValue(Column column, string value);
        protected Row() { }

        public int Index { get { return index; } private set { } }
    }
    #endregion // Row class

    // ----------------------------------------------------------------------------------------------------------------
    #region AdvancedColumn class

    // ----------------------------------------------------------------------------------------------------------------
    protected class AdvancedColumn : Column {
        public delegate void ColumnCellFontSizeChangeDelegate(int columnIndex);
        public delegate void ColumnCellWordWrapChangeDelegate(int columnIndex);
        protected Vector2 columnOrigin = new Vector2(0f, 0f);
        protected float columnWidth = 0f;
        protected float headerHeight = 0f;
        /// <summary>
        /// True only after PercentWidth has been assigned; until then the grid gives this column an
        /// equal share of whatever percentage the custom columns leave.
        /// </summary>
        protected bool customPercentWidth = false;
        protected GUIStyle headerStyle = null;
        protected GUIStyle cellStyle = null;
        /// <summary>
        /// Starts true so the first RenderHeader or HeaderHeight read builds both styles;
        /// RenderHeader relies on headerStyle existing once this check has run.
        /// </summary>
        protected bool needsLayout = true;
        protected CellGridView owner = null;
        public event ColumnCellFontSizeChangeDelegate ColumnCellFontSizeChangeHandler;
        public event ColumnCellWordWrapChangeDelegate ColumnCellWordWrapChangeHandler;

        // ------------------------------------------------------------------------------------------------------------
        public AdvancedColumn(string columnName, int columnIndex, CellGridView columnOwner) : base(columnName) {
            index = columnIndex;
            owner = columnOwner;
        }

        // ------------------------------------------------------------------------------------------------------------
        public void RenderHeader() {
            if (needsLayout) {
                Layout();
                needsLayout = false;
            }

            Color oldBGColor = GUI.backgroundColor;
            Rect headerRect = new Rect(columnOrigin.x, columnOrigin.y, columnWidth, headerHeight);
            GUI.backgroundColor = headerBackgroundColor;

            Event prevEvent = null;

            // On touch devices, mouse down, up and move events are copied aside, turned into
            // Ignore and moved to the far screen corner while the text field draws, so the field
            // does not react to them; the original event is put back afterwards. RenderCell does
            // the same.
            if (Input.touchSupported == true) {
                if ((Event.current.type == EventType.mouseDown) || (Event.current.type == EventType.mouseUp) || (Event.current.type == EventType.mouseMove)) {
                    prevEvent = new Event(Event.current);
                    Event.current.type = EventType.Ignore;
                    Event.current.mousePosition = GUIUtility.ScreenToGUIPoint(new Vector2(UnityEngine.Screen.width, UnityEngine.Screen.height));
                }
            }
            // The style's own wordWrap picks the control: a single-line TextField, or a TextArea
            // when wrapping. The text the control returns is discarded, so the header is
            // display-only.
            if (headerStyle.wordWrap == false) {
                GUI.TextField(headerRect, name, headerStyle);
            } else {
                GUI.TextArea(headerRect, name, headerStyle);
            }
            if (prevEvent != null) {
                Event.current = prevEvent;
            }
            GUI.backgroundColor = oldBGColor;
        }

        // ------------------------------------------------------------------------------------------------------------
        protected void Layout() {
            // Styles are only created when missing; the wrap setters null a style so it is rebuilt
            // here from the matching skin entry. Every state shares the normal background texture
            // and text colour, so hover, focus and active look the same as normal.
            if (headerStyle == null) {
                headerStyle = new GUIStyle((wordWrapHeader == false) ? GUI.skin.textField : GUI.skin.textArea);
                headerStyle.font = Calc.DefaultFontProvider.GetFont(TeldeTix.Screen.AdjustFontSize(headerFontSize));
                headerStyle.normal.textColor = headerTextColor;
                headerStyle.clipping = TextClipping.Clip;
                headerStyle.normal.background = Resources.Load<Texture2D>("Mobile/Textures/white");
                headerStyle.alignment = headerAlignment;
                headerStyle.focused.background = headerStyle.normal.background;
                headerStyle.active.background = headerStyle.normal.background;
                headerStyle.onActive.background = headerStyle.normal.background;
                headerStyle.onFocused.background = headerStyle.normal.background;
                headerStyle.onHover.background = headerStyle.normal.background;
                headerStyle.hover.background = headerStyle.normal.background;
                headerStyle.hover.textColor = headerStyle.normal.textColor;
                headerStyle.onHover.textColor = headerStyle.normal.textColor;
                headerStyle.onFocused.textColor = headerStyle.normal.textColor;
                headerStyle.onActive.textColor = headerStyle.normal.textColor;
                headerStyle.active.textColor = headerStyle.normal.textColor;
                headerStyle.focused.textColor = headerStyle.normal.textColor;
                headerStyle.wordWrap = wordWrapHeader;
            }
            // Same construction for cells; until this runs, CalcCellSize returns zero and
            // RenderCell draws nothing.
            if (cellStyle == null) {
                cellStyle = new GUIStyle((wordWrapCells == false) ? GUI.skin.textField : GUI.skin.textArea);
                cellStyle.font = Calc.DefaultFontProvider.GetFont(TeldeTix.Screen.AdjustFontSize(cellFontSize));
                cellStyle.normal.textColor = cellTextColor;
                cellStyle.clipping = TextClipping.Clip;
                cellStyle.normal.background = Resources.Load<Texture2D>("Mobile/Textures/white");
                cellStyle.alignment = cellAlignment;
                cellStyle.focused.background = cellStyle.normal.background;
                cellStyle.active.background = cellStyle.normal.background;
                cellStyle.onActive.background = cellStyle.normal.background;
                cellStyle.onFocused.background = cellStyle.normal.background;
                cellStyle.onHover.background = cellStyle.normal.background;
                cellStyle.hover.background = cellStyle.normal.background;
                cellStyle.hover.textColor = cellStyle.normal.textColor;
                cellStyle.onHover.textColor = cellStyle.normal.textColor;
                cellStyle.onFocused.textColor = cellStyle.normal.textColor;
                cellStyle.onActive.textColor = cellStyle.normal.textColor;
                cellStyle.active.textColor = cellStyle.normal.textColor;
                cellStyle.focused.textColor = cellStyle.normal.textColor;
                cellStyle.wordWrap = wordWrapCells;
            }
            // Header height is re-measured on every layout because, when wrapping, it depends on
            // columnWidth, which the Width setter invalidates.
            LayoutHeader();
        }

        // ------------------------------------------------------------------------------------------------------------
        protected void LayoutHeader() {
            // Wrapped headers are measured at the current column width and can span several lines;
            // unwrapped ones take the single-line height of the text.
            if (headerStyle.wordWrap == true) {
                headerHeight = headerStyle.CalcHeight(new GUIContent(name), columnWidth);
            } else {
                headerHeight = headerStyle.CalcSize(new GUIContent(name)).y;
            }
        }

        // ------------------------------------------------------------------------------------------------------------
        public CellGridView Owner { get { return owner; } private set { } }
        public Vector2 Origin { get { return columnOrigin; } set { columnOrigin = value; } }
        /// <summary>
        /// Setting Width marks the column dirty, so reading HeaderHeight afterwards rebuilds styles
        /// if needed and re-measures the header at the new width.
        /// </summary>
        public float Width { get { return columnWidth; } set { columnWidth = value; needsLayout = true; } }
        public override string Name { get { return base.Name; } set { base.Name = value; needsLayout = true; } }
        public override float PercentWidth { get { return base.PercentWidth; } set { base.PercentWidth = value; customPercentWidth = true; } }

        public override Color CellTextColor {
            get { return base.CellTextColor; }
            set {
                base.CellTextColor = value;
                if (cellStyle != null) {
                    SetTextColor(cellStyle, cellTextColor);
                }
            }
        }
        public override Color HeaderTextColor {
            get { return base.HeaderTextColor; }
            set {
                base.HeaderTextColor = value;
                if (headerStyle != null) {
                    SetTextColor(headerStyle, headerTextColor);
                }
            }
        }
        public override int CellFontSize {
            get { return base.CellFontSize; }
            set {
                // Comparing with the old size means the font swap, the owner notification and the
                // relayout only happen on a real change; the grid's handler marks the whole grid
                // for layout because row heights depend on the cell font.
                int oldValue = cellFontSize;
                base.CellFontSize = value;
                if (oldValue != cellFontSize) {
                    if (cellStyle != null) {
                        cellStyle.font = Calc.DefaultFontProvider.GetFont(TeldeTix.Screen.AdjustFontSize(cellFontSize));
                    }
                    if (ColumnCellFontSizeChangeHandler != null) {
                        ColumnCellFontSizeChangeHandler(index);
                    }
                    needsLayout = true;
                }
            }
        }
        public override int HeaderFontSize {
            get { return base.HeaderFontSize; }
            set {
                // Unlike CellFontSize, this always marks layout, even when the size is unchanged.
                base.HeaderFontSize = value;
                if (headerStyle != null) {
                    headerStyle.font = Calc.DefaultFontProvider.GetFont(TeldeTix.Screen.AdjustFontSize(headerFontSize));
                }
                needsLayout = true;
            }
        }

        public override TextAnchor HeaderAlignment {
            get { return base.HeaderAlignment; }
            set {
                base.HeaderAlignment = value;
                if (headerStyle != null) {
                    headerStyle.alignment = headerAlignment;
                }
            }
        }
        public override TextAnchor CellAlignment {
            get { return base.CellAlignment; }
            set {
                base.CellAlignment = value;
                if (cellStyle != null) {
                    cellStyle.alignment = cellAlignment;
                }
            }
        }
        public override bool WordWrapHeader { 
            get { return base.WordWrapHeader; } 
            set { 
                // Changing the wrap mode drops the header style, since it was copied from a
                // different skin entry; Layout recreates it from the other one.
                bool oldValue = wordWrapHeader;
                base.WordWrapHeader = value; 
                if (wordWrapHeader != oldValue) {
                    needsLayout = true;
                    headerStyle = null;
                }
            } 
        }
        public override bool WordWrapCells {
            get { return base.WordWrapCells; }
            set {
                bool oldValue = wordWrapCells;
                base.WordWrapCells = value;
                // Dropping cellStyle makes CalcCellSize return zero until this column lays out
                // again; the grid is notified, and its Layout reads HeaderHeight, which rebuilds
                // the style before rows are measured.
                if (wordWrapCells != oldValue) {
                    needsLayout = true;
                    cellStyle = null;
                    if (ColumnCellWordWrapChangeHandler != null) {
                        ColumnCellWordWrapChangeHandler(index);
                    }
                }
            }
        }
        // ------------------------------------------------------------------------------------------------------------
        public bool CustomPercentWidth { get { return customPercentWidth; } private set { } }
        // ----------------------------------------------------------------------------
        public float HeaderHeight { get { if (needsLayout) { Layout(); needsLayout = false; } return headerHeight; } set { headerHeight = value; } }

        /// <summary>
        /// Returns (0,0) while cellStyle has not been built. Wrapped cells take the full column
        /// width and the height needed at that width; unwrapped cells take their natural
        /// single-line size.
        /// </summary>
        public Vector2 CalcCellSize(string cellValue) {
            Vector2 size = new Vector2(0f, 0f);
            if (cellStyle != null) {
                if (cellStyle.wordWrap == true) {
                    size.x = columnWidth;
                    size.y = cellStyle.CalcHeight(new GUIContent(cellValue), size.x);
                } else {
                    size = cellStyle.CalcSize(new GUIContent(cellValue));
                }
            }
            return size;
        }
        /// <summary>
        /// Draws nothing before Layout has created cellStyle, and the edited text returned by the
        /// control is discarded, so cells are display-only.
        /// </summary>
        public void RenderCell(Rect inRect, string cellValue) {
            if (cellStyle != null) {
                Event prevEvent = null;

                if (Input.touchSupported == true) {
                    if ((Event.current.type == EventType.mouseDown) || (Event.current.type == EventType.mouseUp) || (Event.current.type == EventType.mouseMove)) {
                        prevEvent = new Event(Event.current);
                        Event.current.type = EventType.Ignore;
                        Event.current.mousePosition = GUIUtility.ScreenToGUIPoint(new Vector2(UnityEngine.Screen.width, UnityEngine.Screen.height));
                    }
                }
                if (cellStyle.wordWrap == false) {
                    GUI.TextField(inRect, cellValue, cellStyle);
                } else {
                    GUI.TextArea(inRect, cellValue, cellStyle);
                }
                if (prevEvent != null) {
                    Event.current = prevEvent;
                }
            }
        }
        /// <summary>
        /// Copies the colour into every state so text looks the same whether hovered, focused or
        /// active.
        /// </summary>
        protected static void SetTextColor(GUIStyle style, Color textColor) {
            style.normal.textColor = textColor;
            style.hover.textColor = style.normal.textColor;
            style.onHover.textColor = style.normal.textColor;
            style.onFocused.textColor = style.normal.textColor;
            style.onActive.textColor = style.normal.textColor;
            style.active.textColor = style.normal.textColor;
            style.focused.textColor = style.normal.textColor;
        }
    }
    #endregion // AdvancedColumn class

    // ----------------------------------------------------------------------------------------------------------------
    #region AdvancedRow class

    // ----------------------------------------------------------------------------------------------------------------
    protected class AdvancedRow : Row {
        public delegate void CellValueChangeDelegate(int columnIndex, int rowIndex, string newValue);
        protected float height = 0f;
        protected CellGridView owner = null;
        public event CellValueChangeDelegate CellValueChangeHandler;

        // ------------------------------------------------------------------------------------------------------------
        public AdvancedRow(CellGridView rowOwner, int rowIndex) {
            index = rowIndex;
            owner = rowOwner;
        }

        // ------------------------------------------------------------------------------------------------------------
        public override void SetCellValue(Column column, string value) {
            // Writes with a column from another grid, or with a Column that is not an
            // AdvancedColumn, are ignored without any error.
            if (CheckColumn(column) == true) {
                if (CellValueChangeHandler != null) {
                    CellValueChangeHandler(column.Index, index, value);
                }
            }
        }

        // ------------------------------------------------------------------------------------------------------------
        public float Height { get { return height; } set { height = value; } }

        // ------------------------------------------------------------------------------------------------------------
        protected virtual bool CheckColumn(Column column) {
            return ((column is AdvancedColumn) && ((column as AdvancedColumn).Owner == owner));
        }
    }
    #endregion // AdvancedRow class

    // ----------------------------------------------------------------------------------------------------------------
    // State
    // ----------------------------------------------------------------------------------------------------------------
    protected float scrollPos = 0f;
    /// <summary>
    /// The total height of all rows.
    /// </summary>
    protected float extent = 0f;
    /// <summary>
    /// Always columns.Count times rows.Count, kept so by AddColumn and AddRow; RenderCells walks
    /// exactly this many cells.
    /// </summary>
    protected int cellCount = 0;
    /// <summary>
    /// Tallest column header from the last Layout; cellsRect starts this far below the top of
    /// bounds.
    /// </summary>
    protected float headerHeight = 0f;
    protected List<AdvancedColumn> columns = new List<AdvancedColumn>();
    protected List<AdvancedRow> rows = new List<AdvancedRow>();
    private SwipeGestureController swipeGestureController = null;
    /// <summary>
    /// Set by callers through Frame; bounds starts as a copy each Layout and is then narrowed for
    /// the scrollbar or resized to fit the rows.
    /// </summary>
    protected Rect frame = new Rect(0f, 0f, 0f, 0f); //not scrolled
    /// <summary>
    /// Starts true; set by AddColumn, AddRow, Frame and the column font and wrap notifications,
    /// cleared after Layout runs in Render or Bounds.
    /// </summary>
    protected bool needsLayout = true;
    /// <summary>
    /// Zero width means no scrollbar; Layout gives it a width only when rows overflow the space
    /// under the header.
    /// </summary>
    protected Rect verticalScrollBarRect = new Rect(0f, 0f, 0f, 0f);
    protected Rect bounds = new Rect(0f, 0f, 0f, 0f); //not scrolled
    /// <summary>
    /// The area cells draw in, used as the GUI group in Render and as the source of the rectangle
    /// the swipe controller tracks.
    /// </summary>
    protected Rect cellsRect = new Rect(0f, 0f, 0f, 0f); //not scrolled
        
    // Data
    protected List<List<string>> cellTable = new List<List<string>>();
    /// <summary>
    /// Parent scroll position seen on the last Render; null until the first call.
    /// </summary>
    private Vector2? lastParentScrollPos = null;
    // ----------------------------------------------------------------------------------------------------------------
    public CellGridView() {
        // Swipes are tracked vertically only, and each finger move scrolls the cells through
        // OnFingerMoved.
        swipeGestureController = new SwipeGestureController();
        swipeGestureController.Type = SwipeGestureControllerType.Vertical;
        swipeGestureController.FingerMoved += OnFingerMoved;
    }

    /// <summary>
    /// Render does not call this, so the owner must call it every frame for swipes to be tracked.
    /// </summary>
    public void Update()
	{
        swipeGestureController.Update();
    }
    // ----------------------------------------------------------------------------------------------------------------
    void OnFingerMoved(SwipeGestureController sender, float delta) {
        // A finger moving one way scrolls the content the other way. The position is kept between
        // 0 and extent minus the visible height, the same range the scrollbar uses.
        scrollPos -= delta;
        // Example: 500 pixels of rows in a 200-pixel cell area allow positions 0 to 300; when the
        // rows fit, Max keeps the limit at 0 so the content cannot move.
        float maxScrollPos = Mathf.Max(0f, extent - cellsRect.height);
        if (scrollPos < 0f) {
            scrollPos = 0f;
        } else
        if (scrollPos > maxScrollPos) {
            scrollPos = maxScrollPos;
        }
    }

    // ----------------------------------------------------------------------------------------------------------------
    protected void OnColumnCellFontSizeChange(int columnIndex) {
        // A new cell font changes every row's measured height, so the whole grid must lay out
        // again.
        needsLayout = true;
    }

    // ----------------------------------------------------------------------------------------------------------------
    protected void OnColumnCellWordWrapChange(int columnIndex) {
        needsLayout = true;
    }

    // ----------------------------------------------------------------------------------------------------------------
    protected void OnCellValueChange(int columnIndex, int rowIndex, string newValue) {
        // cellTable is indexed [column][row]. The row only grows here; a shorter value keeps the
        // old height until the next grid Layout recomputes every row from scratch, and extent is
        // not updated here.
        cellTable[columnIndex][rowIndex] = newValue;
        Vector2 newSize = columns[columnIndex].CalcCellSize(newValue);
        if (newSize.y > rows[rowIndex].Height) {
            rows[rowIndex].Height = newSize.y;
        }
    }

    // ----------------------------------------------------------------------------------------------------------------
    public CellGridView.Column AddColumn(string columnName, string defaultCellValue) {
        // The new column's index is its position in columns, matching the cellTable list added
        // below.
        AdvancedColumn column = new AdvancedColumn(columnName, columns.Count, this);
        column.ColumnCellFontSizeChangeHandler += OnColumnCellFontSizeChange;
        column.ColumnCellWordWrapChangeHandler += OnColumnCellWordWrapChange;
        columns.Add(column);
        int defaultCellCount = rows.Count; //make sure the cells match the existing row counts
        List<string> cells = new List<string>();
        for (int i = 0; i < defaultCellCount; ++i) {
            cells.Add(defaultCellValue);
        }
        // Example: 2 rows and 3 columns give 6 cells; a fourth column adds 2, making 8, which is
        // still 4 × 2.
        cellCount += defaultCellCount;
        cellTable.Add(cells);
        needsLayout = true;
        return column;
    }

    // ----------------------------------------------------------------------------------------------------------------
    public CellGridView.Row AddRow(string defaultValue) {
        Vector2 defaultSize = new Vector2(0f, 0f);
        float rowHeight = 0f;
        // Each column's list gets the default value, and the row starts as tall as the tallest
        // measured default; columns whose styles are not built yet measure 0, which the next
        // Layout corrects.
        for (int i = 0; i < cellTable.Count; ++i) {
            cellTable[i].Add(defaultValue);
            defaultSize = columns[i].CalcCellSize(defaultValue);
            if (defaultSize.y > rowHeight) {
                rowHeight = defaultSize.y;
            }
        }
        cellCount += cellTable.Count;
        // The row index is its position in rows, the second index into cellTable.
        AdvancedRow row = new AdvancedRow(this, rows.Count);
        row.CellValueChangeHandler += OnCellValueChange;
        row.Height = rowHeight;
        rows.Add(row);
        needsLayout = true;
        return row;
    }

    // ----------------------------------------------------------------------------------------------------------------
    public void Render(Rect parentRect, Vector2 parentScrollPos) {
        // When the parent scrolls by at least a pixel the cells have moved on screen, so the
        // tracked rectangle is cleared and rebuilt below.
        if (lastParentScrollPos == null) {
            lastParentScrollPos = parentScrollPos;
        } else 
        if(Mathf.Abs (((Vector2)lastParentScrollPos).y - parentScrollPos.y) >= 1f) 
        {
            lastParentScrollPos = parentScrollPos; // Update position.
			
            swipeGestureController.AreaRectToTrack = null; // This will force re-calc the area rect.                 
        }

        if (needsLayout == true) {
            Layout();
            needsLayout = false;
        }
        // Converts cellsRect from GUI to screen position, clips it vertically to parentRect, then
        // flips y because GUI space counts down from the top while the stored rect measures y from
        // the screen bottom. Example: screen height 1000 and a clipped span of 100 to 400 gives y
        // 600 with height 300.
        if (swipeGestureController.AreaRectToTrack == null) {
            Rect temp = cellsRect;

            temp.position = GUIUtility.GUIToScreenPoint(cellsRect.position);
            if (temp.yMin < parentRect.yMin) {
                temp.yMin = parentRect.yMin;
            }
            if (temp.yMax > parentRect.yMax) {
                temp.yMax = parentRect.yMax;
            }
            temp.y = UnityEngine.Screen.height - temp.yMax;
            swipeGestureController.AreaRectToTrack = temp;
        }
        // A scrollbar exists only when Layout found overflow; its thumb size is the visible height
        // and its range 0 to extent. Without one the scroll position is reset to 0.
        if (verticalScrollBarRect.width > 0f) {
            scrollPos = GUI.VerticalScrollbar(verticalScrollBarRect, scrollPos, verticalScrollBarRect.height, 0f, extent);
            
        }
        else {
            scrollPos = 0f;
        }
        // Headers draw at their Origin in frame coordinates, outside the group, so they stay fixed
        // while cells scroll.
        for (int k = 0; k < columns.Count; ++k) {
            columns[k].RenderHeader();
        }
        // Inside the group, cell coordinates start at cellsRect's corner and anything scrolled
        // past its edges is clipped.
        GUI.BeginGroup(cellsRect);

		//render the cells
		RenderCells();

        GUI.EndGroup();
    }

    // ----------------------------------------------------------------------------------------------------------------
    protected void Layout() {
        // Any layout can move cellsRect, so the tracked rect is cleared and rebuilt on the next
        // Render.
        swipeGestureController.AreaRectToTrack = null; //force re-calculate rect the gesture controller should track
        Vector2 currentColumnOrigin = new Vector2(frame.x, frame.y); //start at left
        float percentRemaining = 1f;
        int percentUndefinedColumnCount = 0;
        bounds = frame;
        verticalScrollBarRect = frame;
        verticalScrollBarRect.width = 0f;
        extent = 0f;
        headerHeight = 0f;
        //loop through the columns and see if there's any width remaining
        for (int k = 0; k < columns.Count; ++k) {
            if (columns[k].CustomPercentWidth == true) {
                percentRemaining-=columns[k].PercentWidth;
                if (percentRemaining < 0f) {
                    percentRemaining = 0f;
                }
            } else {
                ++percentUndefinedColumnCount;
            }
        }
        // Example: frame width 400 and three columns, one set to 0.5: it gets 200, and the other
        // two share the remaining 0.5 and get 100 each. The division only runs for columns without
        // a custom width, so the count is at least 1 there; if custom widths reach 100%, the
        // others get zero width.
        for (int k = 0; k < columns.Count; ++k) {
            if (columns[k].CustomPercentWidth == true) {
                columns[k].Width = columns[k].PercentWidth * frame.width;
            } else {
                columns[k].Width = (percentRemaining/percentUndefinedColumnCount)*frame.width;
            }
            columns[k].Origin = currentColumnOrigin;
            currentColumnOrigin.x += columns[k].Width;
            // Reading HeaderHeight after setting Width re-lays out the column, so wrapped headers
            // are measured at the new width; the grid keeps the tallest.
            if (columns[k].HeaderHeight > headerHeight) {
                headerHeight = columns[k].HeaderHeight;
            }
        }
        CalculateRowHeights();
        // When rows are taller than the space under the header, a scrollbar is placed at the right
        // edge below the header, bounds is narrowed by its width and the width pass is repeated,
        // since narrower wrapped cells may grow. extent and headerHeight are reset first because
        // the passes add to them.
        if (extent > bounds.height-headerHeight) {
            verticalScrollBarRect.width = GUI.skin.verticalScrollbar.fixedWidth;
            verticalScrollBarRect.x = (frame.x + frame.width) - verticalScrollBarRect.width;
            verticalScrollBarRect.y += headerHeight;
            verticalScrollBarRect.height -= headerHeight;
            bounds.width -= verticalScrollBarRect.width;
            currentColumnOrigin.x = frame.x;
            headerHeight = 0f;
            extent = 0f;
            for (int k = 0; k < columns.Count; ++k) {
                if (columns[k].CustomPercentWidth == true) {
                    columns[k].Width = columns[k].PercentWidth*bounds.width;
                } else {
                    columns[k].Width = (percentRemaining/percentUndefinedColumnCount)*bounds.width;
                }
                columns[k].Origin = currentColumnOrigin;
                currentColumnOrigin.x += columns[k].Width;
                if (columns[k].HeaderHeight > headerHeight) {
                    headerHeight = columns[k].HeaderHeight;
                }
            }
            CalculateRowHeights();
        } else {
            // When everything fits, bounds is resized to exactly the header plus all rows, so
            // Bounds reports the grid's real height.
            bounds.height = extent + headerHeight;
        }
        // The cell area is bounds minus the header strip at the top.
        cellsRect = bounds;
        cellsRect.y = cellsRect.y + headerHeight;
        cellsRect.height -= headerHeight;
    }
    // ----------------------------------------------------------------------------
    public int CellCount { get { return cellCount; } private set { } }
    public bool IsSwipeGestureCaptured { get { return swipeGestureController.IsFingerCaptured; } }
    // ----------------------------------------------------------------------------------------------------------------
    protected void RenderCells() {
        Color oldBGColor = GUI.backgroundColor;
        int x = 0;
        int y = 0;
        Rect cellRect = new Rect(0f, 0f, 0f, 0f);
        float cellOriginY = 0f;
        float cellOriginX = 0f;
        AdvancedColumn c = null;
        AdvancedRow r = null;
        // Walks cells row by row: x is the column and y the row, wrapping to the next row after
        // the last column, which relies on cellCount equalling columns times rows. Example: widths
        // 100 and 200, row heights 20 and 30: cell (1,0) sits at x 100, y 0; cell (0,1) at x 0, y
        // 20 minus scrollPos.
        for (int i = 0; i < cellCount; ++i) {
            c = columns[x];
            r = rows[y];
            GUI.backgroundColor = c.CellBackgroundColor;
            // Positions are relative to the group opened in Render, so x starts at 0 rather than
            // at the column Origin.
            cellRect.x = cellOriginX;
            cellRect.y = cellOriginY - scrollPos; // Offset the cells by the scroll value.
            cellRect.width = c.Width;
            cellRect.height = r.Height;
            c.RenderCell(cellRect, cellTable[x][y]);
            ++x;
            cellOriginX += c.Width;
            if (x >= columns.Count) {
                cellOriginY += r.Height;
                cellOriginX = 0f;
                ++y;
                x = 0;
            }
        }
        GUI.backgroundColor = oldBGColor;
    }

    // ----------------------------------------------------------------------------------------------------------------
    protected void CalculateRowHeights() {
        // Adds to extent instead of resetting it, so Layout clears extent before each call. Each
        // row takes the height of its tallest measured cell; with no rows nothing runs and columns
        // keep their own header heights.
        Vector2 defaultSize = new Vector2(0f, 0f);
        for (int i = 0; i < rows.Count; ++i) {
            float rowHeight = 0f;
            for (int j = 0; j < columns.Count; ++j) {
                defaultSize = columns[j].CalcCellSize(cellTable[j][i]);
                if (defaultSize.y > rowHeight) {
                    rowHeight = defaultSize.y;
                }
                // Pushes the grid's header height into every column, so each header draws at the
                // tallest height rather than its own.
                columns[j].HeaderHeight = headerHeight;
            }
            rows[i].Height = rowHeight;
            extent += rowHeight;
        }
    }
    /// <summary>
    /// Setting the frame only marks layout; sizes change on the next Render or Bounds read.
    /// </summary>
    public Rect Frame { get { return frame; } set { frame = value; needsLayout = true; } }
    /// <summary>
    /// Lays out on demand, so the returned rect reflects pending changes, such as the height
    /// resized to fit the rows.
    /// </summary>
    public Rect Bounds { get { if (needsLayout) { Layout(); needsLayout = false; } return bounds; } private set { } }

}
