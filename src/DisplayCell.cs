/*
 * Draws one rectangular cell with a background texture, a value shown either as a read-only label
 * or as an editable text field, an optional label below it and an optional button at the bottom
 * right. Setters only mark the cell dirty through needsLayout and checkUsedStyle; the work is
 * deferred to OnGUI, which builds the editable styles once, picks the style for the value, runs
 * LayoutCell, then draws. LayoutCell splits the padded rect into rows and shrinks each font
 * through Calc.CalcSize, starting from the original size. OnGUI returns flags for a button press
 * or a committed value edit.
 */
using UnityEngine;
using TeldeTix.Mobile;

/// <summary>
/// Class encapsulating a "beveled" display cell.  It can show a bit of information, an editable 
/// information, or a button.
/// </summary>
public class DisplayCell 
{
	/// <summary>
	/// My flags flags for configuring this cell
	/// </summary>
	[System.Flags]
	public enum Flags
	{
		None			 = 0x00,
		
		/// <summary>
		/// Editable makes OnGUI draw a text field for the value; NumericOnly is only read when an
		/// edit is committed, where it makes the text go through float.TryParse.
		/// </summary>
		Editable		 = 0x01,
		NumericOnly		 = 0x02,

		EditableNumericOnly = (Editable | NumericOnly),
		
		/// <summary>
		/// The reserve flags keep a row's share of the height in LayoutCell even when that row's
		/// text is empty, so cells with and without text line up.
		/// </summary>
		ReserveSpaceForButton =  0x04,
		ReserveSpaceForLabel =   0x08,
		ReserveSpaceForValue =   0x10,

		ReserveSpaceForAll = 	 (ReserveSpaceForButton | ReserveSpaceForLabel | ReserveSpaceForValue),
		
		/// <summary>
		/// 0x1F is the union of the five single bits defined above (0x01, 0x02, 0x04, 0x08, 0x10).
		/// </summary>
		All = 0x1F,
	}
	
	/// <summary>
	/// The action results of OnGUI.
	/// </summary>
	[System.Flags]
	public enum ActionResult
	{
		None			 	= 0x00,
		
		/// <summary>
		/// Both bits can be set in one OnGUI result; test them with IsActionFlagSet.
		/// </summary>
		ButtonPressed		 = 0x01,
		ValueChanged 		= 0x02,
		
		All 				= ButtonPressed | ValueChanged,
	}
	
	/// <summary>
	/// The style used to display the value when the cell is editable.
	/// </summary>
	public enum EditableStyleType
	{
		/// <summary>
		/// Just the value, no special background style stuff.  Useful when used in an editable manner 
		/// as a place to grab numbers, etc... but not for displaying stuff
		/// </summary>
		Default = 0,

		/// <summary>
		/// Background with a text style the same as the "value" param
		/// </summary>
		Custom,

		/// <summary>
		/// Count only sizes the editableStyle array and is not a style itself.
		/// </summary>
		Count
	}
	
	//
	// Member variables
	//

	/* Initial font sizes before adjusting them to the screen. */
	protected const int initialButtonFontSize = 15;
	/// <summary>
	/// These base sizes are scaled to the screen by AdjustFontSize in the constructor before any
	/// font is loaded.
	/// </summary>
	protected const int initialValueFontSize = 36;
	protected const int initialLabelFontSize = 11;

	/* Rect representing the full value of the display cell's rectangle. */
	protected Rect rect = new Rect(0.0f, 0.0f, 0.0f, 0.0f);

	/* Value to display */
	protected string value = string.Empty;
	/* Numeric form of the value. */
	protected float numericValue;
	/* Optional label to be be shown above the value. */
	protected string labelText = string.Empty;
	
	/* How to display the value. */
	protected GUIStyle readonlyStyle = new GUIStyle();
	/// <summary>
	/// Indexed by EditableStyleType and left null until the first OnGUI, because it copies
	/// GUI.skin.textField, which is read inside the GUI pass.
	/// </summary>
	protected GUIStyle[] editableStyle = null;
	/* How to display the value for display purposes at any given moment. */
	protected GUIStyle usedStyle = null;
	/* Which editable style is used. */
	protected EditableStyleType editableStyleType;
	/* The used style has to be chosen again. */
	protected bool checkUsedStyle;
	
	/* Font size for the value that needs to be rescaled */
	protected int valueFontSize = 0;
	
	/* How to display the optional label. */
	protected GUIStyle labelStyle = new GUIStyle();

    /* Font size for the label that needs to be rescaled */
    protected int labelFontSize = 0;
	
    /* Font size for the button that needs to be rescaled */
    protected int buttonFontSize = 0;
	
	/* Optional button title. */
	protected string buttonTitle = string.Empty;
	/* How to display the optional button. */
	protected GUIStyle buttonStyle = new GUIStyle();
	
	/* The texture background in the rect */
	protected Texture background = null;
	
	/* Everything needs to be rescaled. */
	protected bool needsLayout = true;
	
	/// <summary>
	/// Screen-space rects written by LayoutCell; the Position setter moves them without a new
	/// layout.
	/// </summary>
	protected Rect buttonRect = new Rect(0.0f, 0.0f, 0.0f, 0.0f);
	protected Rect labelRect = new Rect(0.0f, 0.0f, 0.0f, 0.0f);
	protected Rect valueRect = new Rect(0.0f, 0.0f, 0.0f, 0.0f);
	
	/// <summary>
	/// Default is NumericOnly without Editable, so a new cell is read-only and uses readonlyStyle.
	/// </summary>
	protected Flags flags = Flags.NumericOnly;
	
	//
	// Scaling stuff
	//
	/// <summary>
	/// Fonts and font sizes before rescaling, dependent on the current screen height.
	/// </summary>
	protected Font originalButtonFont;
	/// <summary>
	/// These fonts and sizes are the upper limit handed to Calc.CalcSize; the fitted sizes it
	/// returns go into valueFontSize, labelFontSize and buttonFontSize.
	/// </summary>
	protected Font originalValueFont;
	protected Font originalLabelFont;

	protected int originalButtonFontSize;
	protected int originalValueFontSize;
	protected int originalLabelFontSize;

	/// <summary>
	/// Runs the parameterless constructor first; the flags go through ProcessFlags, so passing
	/// Editable sets checkUsedStyle, since the default flags lack it.
	/// </summary>
	public DisplayCell(string _labelText, string _buttonTitle, Flags _flags) : this()
	{
		this.labelText = _labelText;
		this.buttonTitle = _buttonTitle;
		this.CellFlags = _flags;
	}

	public DisplayCell() {
		this.originalButtonFontSize = TeldeTix.Screen.AdjustFontSize(initialButtonFontSize);
		this.originalValueFontSize = TeldeTix.Screen.AdjustFontSize(initialValueFontSize);
		this.originalLabelFontSize = TeldeTix.Screen.AdjustFontSize(initialLabelFontSize);

        this.valueFontSize = this.originalValueFontSize;
        this.labelFontSize = this.originalLabelFontSize;
        this.buttonFontSize = this.originalButtonFontSize;

		// The font asset is picked by the screen-adjusted size, so each size needs its own
		// "Fonts/DIN <size>" resource.
		this.readonlyStyle.font = (Font)Resources.Load("Fonts/DIN " + valueFontSize);
		this.readonlyStyle.normal.textColor = Color.white;
		this.readonlyStyle.clipping = TextClipping.Overflow;
		this.readonlyStyle.alignment = TextAnchor.LowerRight;
		this.usedStyle = this.readonlyStyle;
		this.originalValueFont = readonlyStyle.font;

		this.labelStyle.font = (Font)Resources.Load("Fonts/DIN " + labelFontSize);
		this.labelStyle.normal.textColor = Color.black;
		this.labelStyle.clipping = TextClipping.Clip;
        this.labelStyle.alignment = TextAnchor.UpperRight;
		this.originalLabelFont = labelStyle.font;

		this.buttonStyle.clipping = TextClipping.Overflow;
		this.buttonStyle.alignment = TextAnchor.MiddleCenter;
		this.buttonStyle.normal.background = Resources.Load<Texture2D>("Mobile/Textures/MMBottomButton");
		this.buttonStyle.font = (Font)Resources.Load("Fonts/DIN " + buttonFontSize);
		this.buttonStyle.normal.textColor = new Color(0.698f, 0.698f, 0.698f, 1.0f);
		this.buttonStyle.hover.background = Resources.Load<Texture2D>("Mobile/Textures/MMBottomButtonOver");
		this.buttonStyle.hover.textColor = Color.white;
		this.originalButtonFont = buttonStyle.font;
		
		background = Resources.Load<Texture>("Mobile/Textures/single_number_bg");
	}

	/// <summary>
	/// When false, OnGUI turns GUI.enabled off while drawing this cell only.
	/// </summary>
	protected bool active = true;

	/* How the layout is arranged vertically - the sum of all three shouldn't go over 1! */
	static protected readonly float horizontalPaddingPercent = .07f;
	static protected readonly float verticalPaddingPercent = .05f;
	static protected readonly float valueHeightPercent = .52f;
	static protected readonly float labelHeightPercent = .15f;
	static protected readonly float buttonHeightPercent = .33f;
	static protected readonly float spacing = 4.0f;
	
	/// <summary>
	/// Below zero the value is formatted with a plain ToString; zero truncates toward zero; above
	/// zero uses an "F" format with that many digits.
	/// </summary>
	protected int fixedFractionDigitCount = -1;
	
	/// <summary>
	/// Only an editable cell reselects its style, since a read-only cell always draws with
	/// readonlyStyle.
	/// </summary>
	public EditableStyleType EditableStyle {
		get {return this.editableStyleType;}
		set {
			if(this.editableStyleType != value)
			{
				this.editableStyleType = value;
				if(IsFlagSet(Flags.Editable))
				{
					checkUsedStyle = true;
					needsLayout = true;
				}
			}
		}
	}

	public bool Active {
		get {return this.active;}
		set {this.active = value;}
	}
	
	public Flags CellFlags {
		get { return this.flags;}
		set { ProcessFlags(value); }
	}

	/// <summary>
	/// Changing the rect forces a full relayout, unlike Position, which only translates.
	/// </summary>
	public Rect Rect {
		get {return this.rect;}
		set { 
			this.rect = value;
			this.needsLayout = true;
		}
	}

	// ValueFontSize
	// Must recalculate font size if we specify a font size
	public int ValueFontSize {
		// Runs a pending layout first, so the size returned fits the current rect and text.
		get {
			if(needsLayout) 
			{
				LayoutCell();
				needsLayout = false;
			}
			return valueFontSize; 
		}
		set {
			// Loads the font for the new base size; the next layout shrinks it again to fit.
			if (this.originalValueFontSize != value) {
				this.originalValueFontSize = value;
				originalValueFont = (Font)Resources.Load("Fonts/DIN " + originalValueFontSize);
                needsLayout = true;
			}
		}
	}

	public int LabelFontSize {
		get { 
			if(needsLayout) 
			{
				LayoutCell();
				needsLayout = false;
			}
			return labelFontSize;
		}
		set {
			if (this.originalLabelFontSize != value) {
				this.originalLabelFontSize = value;
				originalLabelFont = (Font)Resources.Load("Fonts/DIN " + originalLabelFontSize);
				needsLayout = true;
			}
		}
	}
	
	/// <summary>
	/// The value displayed in the cell.
	/// </summary>
	public string Value 
	{
		get {return this.value;}
		set
		{
			// Sets only the string; numericValue is left as it was.
			if(this.value != value)
			{
				this.value = value;
				needsLayout = true;
			}
		}
	}

	/// <summary>
	/// Compares the formatted string rather than the number, so a change that formats the same is
	/// ignored. With 2 fraction digits, setting 3.141 stores "3.14"; setting 3.144 afterwards also
	/// gives "3.14" and numericValue stays 3.141. With 0 digits, 2.7 becomes 2 and -2.7 becomes -2.
	/// </summary>
	public float NumericValue {
		get {return numericValue;}
		set {
			if (fixedFractionDigitCount < 0) 
			{
				string tempValue = value.ToString();
				if (this.value != tempValue) {
					numericValue = value;
					this.value = tempValue;
					needsLayout = true;
				}
			} 
			else if (fixedFractionDigitCount == 0) 
			{
				int iValue = 0;
				if (value >= 0) {
					iValue = Mathf.FloorToInt(value);
				} else {
					iValue = Mathf.CeilToInt(value);
				}
				string tempValue = iValue.ToString();
				if (this.value != tempValue) {
					this.value = tempValue;
					numericValue = iValue;
					needsLayout = true;
				}
			} 
			else if (fixedFractionDigitCount > 0) 
			{
				string tempValue = value.ToString("F" + fixedFractionDigitCount);
				if (this.value != tempValue) {
					numericValue = value;
					this.value = tempValue;
					needsLayout = true;
				}
			}
		}
	}

	/// <summary>
	/// The title of the change button.
	/// </summary>
	public string ButtonTitle
	{
		set
		{
			if(this.buttonTitle != value)
			{
				this.buttonTitle = value;
				needsLayout = true;
			}
		}
		
		get {return this.buttonTitle;}
	}

	/// <summary>
	/// The button's font size.
	/// </summary>
	public int ButtonFontSize {
		get {
			if (needsLayout)
			{
				LayoutCell ();
				needsLayout = false;
			}
			return buttonFontSize;
		}
		set {
			if (this.originalButtonFontSize != value) {
				this.originalButtonFontSize = value;
				originalButtonFont = (Font)Resources.Load("Fonts/DIN " + originalButtonFontSize);
				needsLayout = true;
			}
		}
	}

	/// <summary>
	/// Do the layout of the full cell.
	/// </summary>
	public ActionResult OnGUI()
	{
		ActionResult result = ActionResult.None;
		
		// Custom copies Default and then gives every state the same textfield background and black
		// text; padding equals the 20/10 border so the text sits inside the stretched edges.
		if(this.editableStyle == null)
		{
			editableStyle = new GUIStyle[(int)EditableStyleType.Count];
			
			GUIStyle editableStyleDefault = new GUIStyle(GUI.skin.textField);
			{
				editableStyleDefault.alignment = TextAnchor.MiddleRight;
				editableStyleDefault.clipping = TextClipping.Clip;
				editableStyleDefault.font = originalValueFont;
			}
			editableStyle[(int)EditableStyleType.Default] = editableStyleDefault;
		
			GUIStyle editableStyleCustom = new GUIStyle(editableStyleDefault);
			{
				editableStyleCustom.normal.background = (Texture2D)ResourceLoader.Instance.Get("gui/GraphTraining/textfield");
				editableStyleCustom.focused.background = editableStyleCustom.normal.background;
				editableStyleCustom.active.background = editableStyleCustom.normal.background;
				editableStyleCustom.onActive.background = editableStyleCustom.normal.background;
				editableStyleCustom.onFocused.background = editableStyleCustom.normal.background;
				editableStyleCustom.onHover.background = editableStyleCustom.normal.background;
				editableStyleCustom.hover.background = editableStyleCustom.normal.background;
				
				editableStyleCustom.normal.textColor = Color.black;
				editableStyleCustom.hover.textColor = editableStyleCustom.normal.textColor;
				editableStyleCustom.onHover.textColor = editableStyleCustom.normal.textColor;
				editableStyleCustom.onFocused.textColor = editableStyleCustom.normal.textColor;
				editableStyleCustom.onActive.textColor = editableStyleCustom.normal.textColor;
				editableStyleCustom.active.textColor = editableStyleCustom.normal.textColor;
				editableStyleCustom.focused.textColor = editableStyleCustom.normal.textColor;
				
				editableStyleCustom.border.left = 20;
				editableStyleCustom.border.top = 10;
				editableStyleCustom.border.right = 20;
				editableStyleCustom.border.bottom = 10;
				
				editableStyleCustom.padding.left = editableStyleCustom.border.left;
				editableStyleCustom.padding.top = editableStyleCustom.border.top;
				editableStyleCustom.padding.right = editableStyleCustom.border.right;
				editableStyleCustom.padding.bottom = editableStyleCustom.border.bottom;
			}
			editableStyle[(int)EditableStyleType.Custom] = editableStyleCustom;
		}

		// Must come before LayoutCell, which sets the font on usedStyle.
		if(checkUsedStyle)
		{
			this.usedStyle = !IsFlagSet(Flags.Editable) ? this.readonlyStyle : this.editableStyle[(int)this.editableStyleType];
			checkUsedStyle = false;
		}
		
		if(this.needsLayout)
		{
			LayoutCell();
			this.needsLayout = false;
		}

		GUI.DrawTexture(this.rect, this.background);

		bool guiWasEnabled = GUI.enabled;
		// Only switches GUI off if it was on, and restores it at the end, so an already disabled
		// GUI is left disabled.
		if(guiWasEnabled && !this.active)
		{
			GUI.enabled = false;
		}
		
		if(IsFlagSet(Flags.Editable))
		{
			// Read before TextField, because the field consumes a key it handles and changes the
			// event type to Used. A key-down followed by Used therefore means the field took that
			// key, and any such key, not just Enter, commits the text.
			bool isEnterEvent = Event.current.isKey && Event.current.type == EventType.KeyDown;
			
			string editedText = GUI.TextField(this.valueRect, this.value, this.usedStyle);
			
			if(isEnterEvent && Event.current.type == EventType.Used)
			{
				result |= ActionResult.ValueChanged;
				
				// Empty text is stored as it is and numericValue keeps its old number; a parse
				// failure leaves both value and numericValue unchanged.
				if(IsFlagSet(Flags.NumericOnly))
				{
					bool isParseError = false;
					bool requiresGuiTextFieldRedraw = false;
					if(string.IsNullOrEmpty(editedText))
					{
						this.value = editedText;
					}
					else if(this.fixedFractionDigitCount < 0)
					{
						float parsedValue;
						isParseError = !float.TryParse(editedText, out parsedValue);
						
						if(!isParseError)
						{
							this.numericValue = parsedValue;
							this.value = editedText;
						}
					}
					else if(this.fixedFractionDigitCount == 0)
					{
						float parsedValue;
						isParseError = !float.TryParse(editedText, out parsedValue);
						
						if(!isParseError)
						{
							this.numericValue = parsedValue;
							// Truncates toward zero: "7.9" becomes 7 and "-7.9" becomes -7.
							int dummyValue = 0;
							if(this.numericValue >= 0)
							{
								dummyValue = Mathf.FloorToInt(this.numericValue);
							}
							else
							{
								dummyValue = Mathf.CeilToInt(this.numericValue);
							}
							this.value = dummyValue.ToString();
							this.numericValue = dummyValue;
							requiresGuiTextFieldRedraw = true;
						}
					}
					else if(this.fixedFractionDigitCount > 0)
					{
						float parsedValue;
						isParseError = !float.TryParse(editedText, out parsedValue);
						
						if(!isParseError)
						{
							this.numericValue = parsedValue;
							// With 2 digits, "3.14159" is stored and shown as "3.14".
							this.value = this.numericValue.ToString("F" + this.fixedFractionDigitCount);
							requiresGuiTextFieldRedraw = true;
						}
					}

					// A parse error drops the ValueChanged bit. The field is then drawn again with
					// the stored text, so the normalized or previous value shows instead of what
					// was typed.
					if(isParseError || requiresGuiTextFieldRedraw)
					{
						if(isParseError)
						{
							ClearActionFlag(ref result, ActionResult.ValueChanged);
						}
						Event.current.Use();
						GUI.TextField(this.valueRect, this.value, this.usedStyle);
					}
				}
				else
				{
					// Without NumericOnly, any typed text is accepted unchanged.
					this.value = editedText;
				}
			}
		}
		else if(this.value != string.Empty)
		{
			// A read-only cell with an empty value draws nothing over the background.
			GUI.Label(this.valueRect, this.value, this.usedStyle);
		}
		
		if(this.labelText != string.Empty)
		{
			GUI.Label(this.labelRect, this.labelText, this.labelStyle);
		}
		// The button is drawn only when it has a title; GUI.Button returns true on the click.
		if(this.buttonTitle != string.Empty && GUI.Button(this.buttonRect, this.buttonTitle, this.buttonStyle))
		{
			result |= ActionResult.ButtonPressed;
		}
		
		if(guiWasEnabled && !this.active)
		{
			GUI.enabled = true;
		}
		
		return result;
	}
	
	/// <summary>Layout the cell rectangles bases on the value of the member "rect"."</summary>
	protected void LayoutCell()
	{
		// Example: a 200x100 rect gives a layout area of 172x90 whose origin is offset by (14, 5).
		float layoutHeight = this.rect.height - (DisplayCell.verticalPaddingPercent * this.rect.height * 2.0f);
		float layoutWidth = this.rect.width - (DisplayCell.horizontalPaddingPercent * this.rect.width * 2.0f);
		Rect layoutRect = new Rect(this.rect.x + (DisplayCell.horizontalPaddingPercent * this.rect.width), this.rect.y + (DisplayCell.verticalPaddingPercent * this.rect.height), layoutWidth, layoutHeight);
		float valueHeightPercentAdjusted = DisplayCell.valueHeightPercent;
		float labelHeightPercentAdjusted = DisplayCell.labelHeightPercent;
		float buttonHeightPercentAdjusted = DisplayCell.buttonHeightPercent;
		int amtFlagsSet = 0;
		
		// With no button, its share is split between value and label in their original ratio:
		// ratio 0.15/0.52 ≈ 0.288, so value ≈ 0.776 and label ≈ 0.224.
		if(this.buttonTitle != string.Empty || IsFlagSet(Flags.ReserveSpaceForButton))
		{
			amtFlagsSet++;
		}
		else
		{
			float ratio = labelHeightPercentAdjusted / valueHeightPercentAdjusted;
			valueHeightPercentAdjusted = 1.0f / (1.0f + ratio);
			labelHeightPercentAdjusted = 1.0f - valueHeightPercentAdjusted;
			buttonHeightPercentAdjusted = 0;
		}
		
		// With no label, value and button keep their ratio: 0.33/0.52 ≈ 0.635 gives value ≈ 0.612
		// and button ≈ 0.388. If the button was already dropped, the ratio is 0 and the value
		// takes all of the height.
		if(this.labelText != string.Empty || IsFlagSet(Flags.ReserveSpaceForLabel))
		{
			amtFlagsSet++;
		}
		else 
		{
			float ratio = buttonHeightPercentAdjusted / valueHeightPercentAdjusted;
			valueHeightPercentAdjusted = 1.0f / (1.0f + ratio);
			buttonHeightPercentAdjusted = 1.0f - valueHeightPercentAdjusted;
			labelHeightPercentAdjusted = 0;
		}
		
		// With no value row, the height goes to whichever of label and button remain; if neither
		// remains, no row gets any height.
		if(this.value != string.Empty || IsFlagSet(Flags.ReserveSpaceForValue) || IsFlagSet(Flags.Editable))
		{
			amtFlagsSet++;
		}
		else 
		{
			if(labelHeightPercentAdjusted > 0 && buttonHeightPercentAdjusted > 0)
			{
				// If we have both activated, adjust the value
				float ratio = buttonHeightPercentAdjusted / labelHeightPercentAdjusted;
				labelHeightPercentAdjusted = 1.0f / (1.0f + ratio);
				buttonHeightPercentAdjusted = 1.0f - labelHeightPercentAdjusted;		
			}
			else if(labelHeightPercentAdjusted > 0)
			{
				// Neither numeric or button is activated so just set our total to 1.0
				labelHeightPercentAdjusted = 1.0f;
			}
			else if(buttonHeightPercentAdjusted > 0)
			{
				// Neither numeric or label is activated so just set our total to 1.0
				buttonHeightPercentAdjusted = 1.0f;
			}
			valueHeightPercentAdjusted = 0.0f;
		}
		
		// One spacing per gap between rows, so three rows remove 8 pixels of height.
		if(amtFlagsSet > 1)
		{
			layoutHeight -= ((float)(amtFlagsSet -1) * spacing);
		}
		
		// A reserved button row with an empty title keeps its height share but no button rect is
		// computed.
		if(this.buttonTitle != string.Empty)
		{
			this.buttonRect.height = layoutHeight * buttonHeightPercentAdjusted;
			this.buttonRect.width = layoutWidth;
			this.buttonStyle.font = this.originalButtonFont;
			// The title is fitted into the full width and half the row height, starting from the
			// original font size; the fitted size goes to buttonFontSize.
			Vector2 buttonMinSize = Calc.CalcSize(this.buttonStyle, this.buttonTitle, new Vector2(this.buttonRect.width, this.buttonRect.height / 2), this.originalButtonFontSize, out this.buttonFontSize);
			// Clamps the height to between one and two times the measured text height, and the
			// width to between the text width and the text width plus one text height. The button
			// is then anchored to the bottom-right corner.
			this.buttonRect.height = Mathf.Max(buttonMinSize.y, Mathf.Min(this.buttonRect.height, buttonMinSize.y * 2));
			this.buttonRect.width = Mathf.Max(buttonMinSize.x, Mathf.Min(this.buttonRect.width, buttonMinSize.x + buttonMinSize.y));
			this.buttonRect.x = layoutRect.x + layoutRect.width - this.buttonRect.width;
			this.buttonRect.y = layoutRect.y + layoutRect.height - this.buttonRect.height;
		}
		
		if(this.value != string.Empty || IsFlagSet(Flags.Editable))
		{
			this.valueRect.height = layoutHeight * valueHeightPercentAdjusted;
			this.valueRect.width = layoutWidth;
			this.usedStyle.font = this.originalValueFont;
			// An editable field gets unlimited width here, so its font only shrinks to fit the
			// height and long input scrolls inside the field.
			Vector2 valueMinSize = 
				Calc.CalcSize(
						this.usedStyle, 
						this.value, 
						new Vector2(IsFlagSet(Flags.Editable) ? float.MaxValue : this.valueRect.width, this.valueRect.height), 
						originalValueFontSize, 
						out this.valueFontSize);
			this.valueRect.x = layoutRect.x;
			this.valueRect.y = layoutRect.y;
			this.valueRect.height = valueMinSize.y;
			// Moves the cursor down so the label row starts just under the value row.
			layoutRect.y += this.valueRect.height + spacing;
		}
		
		if(this.labelText != string.Empty)
		{
			this.labelRect.height = layoutHeight * labelHeightPercentAdjusted;
			this.labelRect.width = layoutWidth;
			this.labelStyle.font = this.originalLabelFont;
			Vector2 labelMinSize = Calc.CalcSize(this.labelStyle, this.labelText, new Vector2(this.labelRect.width, this.labelRect.height), originalLabelFontSize, out labelFontSize);
			// Text wider than the rect is aligned left so its start stays visible when the label
			// style clips.
			if(labelMinSize.x > this.labelRect.width)
			{
				this.labelStyle.alignment = TextAnchor.UpperLeft;
			}
			else
			{
				this.labelStyle.alignment = TextAnchor.UpperRight;
			}
			this.labelRect.x = layoutRect.x;
			this.labelRect.y = layoutRect.y;
			this.labelRect.height = labelMinSize.y;
			layoutRect.y += this.labelRect.height + spacing;
		}
	}
	
	/// <summary>
	/// Query if this cell has a flag.
	/// </summary>
	/// <param name="flag"></param>
	/// <returns></returns>
	public bool IsFlagSet(Flags flag) {
		return IsFlagSet(this.flags, flag);
	}

   /// <summary>
   /// Clear a flag.
   /// </summary>
   /// <param name="flag"></param>
	public void ClearFlag(Flags flag) {
		// Goes through ProcessFlags so clearing a flag also marks the style or layout as dirty.
		ProcessFlags((this.flags & ~flag));
	}
	
	public static bool IsFlagSet(Flags inFlags, Flags flag) {
		return (inFlags & flag) == flag;
	}
	
	public static bool IsActionFlagSet(ActionResult result, ActionResult actionFlag)
	{
		return (result & actionFlag) == actionFlag;
	}
	
	public static void ClearActionFlag(ref ActionResult result, ActionResult actionFlag)
	{
		result = result & ~actionFlag;
	}
	
	public static bool FlagDiffers(Flags flag, Flags inOldFlags, Flags inNewFlags) 
	{
		// True when the flag is present in exactly one of the two sets.
		return (IsFlagSet(inOldFlags, flag) && !IsFlagSet(inNewFlags, flag)) ||
			(!IsFlagSet(inOldFlags, flag) && IsFlagSet(inNewFlags, flag));
	}
	
	/// <summary>
	/// A change to NumericOnly marks nothing dirty, since that flag is only read when an edit is
	/// committed.
	/// </summary>
	protected void ProcessFlags(Flags newFlags)
	{
		if(FlagDiffers(Flags.Editable, this.flags, newFlags))
		{
			checkUsedStyle = true;
			needsLayout = true;
		}
		if(FlagDiffers(Flags.ReserveSpaceForButton, this.flags, newFlags))
		{
			needsLayout = true;
		}
		if(FlagDiffers(Flags.ReserveSpaceForLabel, this.flags, newFlags))
		{
			needsLayout = true;
		}
		if(FlagDiffers(Flags.ReserveSpaceForValue, this.flags, newFlags))
		{
			needsLayout = true;
		}
		this.flags = newFlags;
	}

	/// <summary>
	/// Gets or sets the position.
	/// </summary>
	/// <value>
	/// The position.
	/// </value>
	public Vector2 Position
	{
		get
		{
			return new Vector2(this.rect.x, this.rect.y);
		}
		// Each sub-rect keeps its offset from the cell's corner, so these lines must run before
		// rect is updated. Example: with rect at (10, 10) and valueRect at (24, 15), moving to
		// (110, 10) puts valueRect at (124, 15). Font sizes are not changed.
		set
		{
			this.buttonRect.x = value.x + (this.buttonRect.x - this.rect.x);
			this.buttonRect.y = value.y + (this.buttonRect.y - this.rect.y);
			this.labelRect.x = value.x + (this.labelRect.x - this.rect.x);
			this.labelRect.y = value.y + (this.labelRect.y - this.rect.y);
			this.valueRect.x = value.x + (this.valueRect.x - this.rect.x);
			this.valueRect.y = value.y + (this.valueRect.y - this.rect.y);
			this.rect.x = value.x;
			this.rect.y = value.y;
		}
	}
	
	public int FixedFractionDigitCount
	{
		get{return this.fixedFractionDigitCount;}
		// Changing this does not reformat the current text; it applies on the next NumericValue
		// set or committed edit.
		set{this.fixedFractionDigitCount = value;}
	}

}
