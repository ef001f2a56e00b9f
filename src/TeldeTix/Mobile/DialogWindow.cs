/*
 * Draws a dialog box with Unity's immediate-mode GUI and reports which button was pressed. A
 * caller first stores the target area, title, message, modality and type with Init, which also
 * decides whether the dialog is usable. Build then loads the skin through Layout, picks button
 * labels for the type, and lets PostBuild size the message, window and buttons. ShowWindow(true)
 * makes it visible, and GUIWindow must be called on every GUI pass to draw it and return the
 * press. A press hides the window, and ReInit flags a rebuild when the target area changes.
 */
using System;
using System.Threading;
using UnityEngine;
using TeldeTix.Mobile;

namespace TeldeTix.Mobile
{
	public class DialogWindow
	{
        protected const int originalFontSize = 16;

		public enum Type
		{
			Unknown,
			OK,
			YesNo,
			CustomButtons,
			ShowAgainButtons,
			MainMenu,
            NoButtons
		}

		public enum ButtonType
		{
			Unknown,
			Yes,
			No,
			OK,
			First,
			Second,
			Third,
			Fourth,
			DontShowAgain,
			MainMenu,
			// Other names the callers use for "no button pressed yet".
			NoButtonPress = Unknown,
			None = Unknown,
			NULL = Unknown
		}

		public enum ButtonArrangement
		{
			Center,
			Sides
		}

		#region members
		protected bool isModal;
		private Type dialogType;
		private ButtonArrangement buttonArrangement;
		/// <summary>
		/// Set by Init and ReInit when inputs change. Build skips its work only when this is false
		/// and the window is already shown.
		/// </summary>
		private bool toBuild;

		/// <summary>
		/// Set by Build: instanceID for dialogs with buttons and instanceID + 1 for NoButtons.
		/// GUIWindow compares it with instanceID + 1 to choose how to draw.
		/// </summary>
		protected int windowID;
		private float[] buttonWidths;
		private RollButton[] buttons;
		private Rect[] buttonRects;
        protected GUIStyle windowStyle;
        protected Texture2D windowTexture;
		private int buttonCount;
		private float buttonSectionWidth;
		private float buttonSectionHeight;
		private Rect mainRect = new Rect(0, 0, 0, 0);
		protected Rect windowRect = new Rect(0, 0, 0, 0);
		protected TeldeTix.Localization.String title = string.Empty;
		protected TeldeTix.Localization.String message = string.Empty;
		private Rect messageAreaRect = new Rect(0, 0, 0, 0);
		private Rect messageRect = new Rect(0, 0, 0, 0);
		/// <summary>
		/// Four label slots; empty or null slots are skipped, so the filled slots are packed into
		/// consecutive buttons.
		/// </summary>
		private string[] buttonText = new string[4];
        /// <summary>
        /// Fraction of the free space placed left of and above the window. With 0.5, an 800-wide
        /// area and a 400-wide window, the window's x is 200 from the area's left edge.
        /// </summary>
        public Vector2 offset = new Vector2(0.5f,0.5f);
		private GUIStyle messageTextStyle = new GUIStyle();

		private float messageAreaRectMinHeight = 100;
		//what percent of the width of mainRect
		private float maxWindowWidthPercent = 0.75f;
		//what percent of the width of messageAreaRect is the message
		private float messageWidthPercent = 0.80f;
		//what percent of the height of messageAreaRect is the message
		private float messageHeightPercent = 0.90f;
        private float windowTitleHeight = 20;
		/// <summary>
		/// Standard button width as a fraction of mainRect's width. Height is width divided by
		/// buttonRatio, so an 800-wide area gives 120 by 48.
		/// </summary>
		private float buttonPercentX = 0.15f;
		private float buttonRatio = 2.5f;
		private float buttonSpacing = 10;
		private float buttonMarginBottom = 15;
		private float buttonMarginTop = 5;
		/// <summary>
		/// Space added on each side of the row of buttons when it is measured and placed.
		/// </summary>
		private float edgeButtonLRMargin = 50;
		/// <summary>
		/// When true, the skin is loaded again before the next build or draw.
		/// </summary>
		protected bool needsLayout = true;
        protected bool bringToFront = true;


		protected bool show;
		private bool isInit;
		protected ButtonType pressedButton;
		private static int instanceCount;
		private static int nextInstanceID;
		private int instanceID;
		#endregion members

	    public DialogWindow() {
			// This constructor skips Init, so ShowWindow returns false until Init succeeds.
			isInit = false;
			show = false;
			pressedButton = ButtonType.Unknown;

			// Interlocked keeps both counters consistent when the finalizer, which runs on its own
			// thread, lowers the count while new instances are created.
			Interlocked.Add(ref instanceCount, 2);
			// IDs step by 2 (2, 4, 6, ...), so they are even and instanceID + 1, used by NoButtons
			// dialogs, never equals another instance's ID.
			instanceID = Interlocked.Add(ref nextInstanceID, 2);
		}

		public DialogWindow(Rect _mainRect, String _title, String _message,
							bool _isModal, Type _dialogType) {

			isInit = false;
			show = false;
			pressedButton = ButtonType.Unknown;

			Interlocked.Add(ref instanceCount, 2);
			instanceID = Interlocked.Add(ref nextInstanceID, 2);

			Init(_mainRect, _title, _message, _isModal, _dialogType);
		}


		~DialogWindow() {
			Interlocked.Add(ref instanceCount, -2);
		}

		public bool IsStatusAlert {
			get { return isStatusAlert; }
			set { isStatusAlert = value; }
		}

		protected bool isStatusAlert = false;

		public String Title {
			// The setter is empty, so only Init changes the title.
			get { return title.RawValue; }
			private set { }
		}

		public String Message {
			get { return message.RawValue; }
			private set { }
		}

		public bool IsModal {
			get { return isModal; }
			private set { }
		}

		public Type DialogType {
			get { return dialogType; }
			private set { }
		}

        //---------------------------
        // ReInit
        //---------------------------
        public void ReInit(Rect _mainRect)
        {
            // Before a successful Init this does nothing. An unchanged area clears toBuild, so
            // Build skips while the window is shown.
            if (!isInit)
                return;
            if (mainRect == _mainRect)
            {
                toBuild = false;
                return;
            }
            mainRect = _mainRect;
            toBuild = true;
        }
        //---------------------------

        //---------------------------
        // Init
        //---------------------------
        public void Init(Rect _mainRect, String _title, String _message, 
							bool _isModal, Type _dialogType) {

			// Identical inputs leave everything as it is, so calling Init on every frame costs
			// nothing.
			if (mainRect == _mainRect && title == _title && message == _message && 
				isModal == _isModal && dialogType == _dialogType) {
				toBuild = false;
				return;
			}
            Debug.Log("Dialog text set " + _message);
			mainRect = _mainRect;
			title = _title;
			message = _message;
			isModal = _isModal;
			dialogType = _dialogType;

			isInit = true;

			//if mainRect is 0, then no chance it was initialized
			if (mainRect == new Rect(0, 0, 0, 0))
				isInit = false;
			if (message == String.Empty || dialogType == Type.Unknown) 
				isInit = false;

			toBuild = isInit;

            // The font comes from the base size of 16 after screen scaling. originalFont keeps it
            // so PostBuild can restore the style before each measurement.
            messageTextStyle.font = Calc.DefaultFontProvider.GetFont(Screen.AdjustFontSize(originalFontSize));
			messageTextStyle.normal.textColor = new Color(.247f, .247f, .247f, 1f);
			messageTextStyle.clipping = TextClipping.Overflow;
			originalFont = messageTextStyle.font;
		}
        //---------------------------

        // Layout
        public void Layout()
        {
            windowTexture = (Texture2D)Resources.Load("Mobile/Skins/window");
            // GUI.skin is only reachable during a GUI pass, so a call from elsewhere throws. The
            // catch leaves windowStyle null, Build then keeps needsLayout set, and GUIWindow
            // retries.
            try
            {
                if (windowStyle == null)
                {
                    windowStyle = new GUIStyle(GUI.skin.GetStyle("window"));
                }
            }
            catch (Exception)
            {
                windowStyle = null;
            }
            if (windowStyle != null)
            {
                windowStyle.font = Calc.DefaultFontProvider.GetFont(Screen.AdjustFontSize(12));
                windowStyle.normal.textColor = new Color(1, 1, 1, 1);
                windowStyle.onNormal.textColor = new Color(1, 1, 1, 1);
                windowStyle.onHover.textColor = new Color(1, 1, 1, 1);
                if (!String.IsNullOrEmpty(title.LocalizedValue))
                {
                    Vector2 size = windowStyle.CalcSize(new GUIContent(title.LocalizedValue));
                    size.y -= windowStyle.padding.top + windowStyle.padding.bottom;
                    // A title taller than the texture height minus 10 switches to a taller
                    // texture. Each step moves the content up 17 and adds 17 to the top border and
                    // padding, and the second check is made against the new texture.
                    if (size.y > windowTexture.height - 10)
                    {
                        windowTexture = (Texture2D)Resources.Load("Mobile/Skins/window_x2");
                        windowStyle.contentOffset = new Vector2(windowStyle.contentOffset.x, windowStyle.contentOffset.y - 17);
                        windowStyle.border.top += 17;
                        windowStyle.padding.top += 17;
                        if (size.y > windowTexture.height - 10)
                        {
                            windowTexture = (Texture2D)Resources.Load("Mobile/Skins/window_x3");
                            windowStyle.contentOffset = new Vector2(windowStyle.contentOffset.x, windowStyle.contentOffset.y - 17);
                            windowStyle.border.top += 17;
                            windowStyle.padding.top += 17;
                        }
                    }
                }
                windowStyle.normal.background = windowTexture;
                windowStyle.onNormal.background = windowTexture;
                windowStyle.onHover.background = windowTexture;
            }
            // The title bar height follows whichever texture was chosen, and PostBuild uses it to
            // fit the message and buttons.
            windowTitleHeight = windowTexture.height - 10;
        }

        //---------------------------
        // Build
        //---------------------------
        public void Build()
		{
            // Skips only when nothing changed and the window is already shown. A hidden window is
            // rebuilt on every call.
            if(!toBuild && show)
                return;
            if(needsLayout)
            {
                Layout();
                needsLayout = (windowStyle == null);
            }
			// Count, arrangement and ratio are reset on every build, so a type change does not
			// keep values from the previous type.
			buttonCount = 0;
			buttonArrangement = ButtonArrangement.Center;
			buttonRatio = 2.5f;
			switch (dialogType) {
				case Type.OK:
					buttonCount = 1;
					// Built-in types overwrite the label slots, so labels set by the caller apply
					// only to CustomButtons.
					SetButtonsText("OK", string.Empty, string.Empty);
					windowID = this.instanceID;
					break;
				case Type.YesNo:
					buttonCount = 2;
					SetButtonsText("Yes", "No", string.Empty);
					windowID = this.instanceID;
					break;
				case Type.ShowAgainButtons:
					buttonCount = 2;
					SetButtonsText("Don't Show Next Time", "Show Next Time", string.Empty);
					buttonRatio = 3.3f;
					buttonArrangement = ButtonArrangement.Sides;
					windowID = this.instanceID;
					break;
				case Type.CustomButtons:
					// CustomButtons uses the labels set earlier through SetButtonsText. If all
					// four slots are empty, isInit is cleared, PostBuild is skipped, and
					// ShowWindow will refuse to show the dialog.
					for (int i = 0; i < buttonText.Length; i++)
						if (!String.IsNullOrEmpty(buttonText[i]))
							buttonCount++;
					if (buttonCount < 1 || buttonCount > 4) {
						isInit = false;
						Debug.LogError("can create at least 1 button but no more than 4");
						return;
					}
					windowID = this.instanceID;
					break;
				case Type.MainMenu:
					buttonCount = 1;
					SetButtonsText("Main Menu", string.Empty, string.Empty);
					windowID = this.instanceID;
					break;
                case Type.NoButtons:
                    buttonCount = 0;
                    // The odd ID marks a dialog with no buttons; GUIWindow draws these without the
                    // status check.
                    windowID = this.instanceID+1;
                    break;
				default: 
					break;
			}
			PostBuild();
		}//----------------------- Build End

		private void PostBuild() {
            // An unwrapped message is measured first. It is wrapped and fitted with Calc.CalcSize
            // only if it is wider than 80 percent of 75 percent of the area: 480 pixels for an
            // 800-wide area.
            stdButtonWidth = mainRect.width * buttonPercentX;
			buttonsHeight = stdButtonWidth/buttonRatio;

			messageTextStyle.font = originalFont;
			messageTextStyle.alignment = TextAnchor.MiddleCenter;
			messageTextStyle.wordWrap = false;
            Vector2 messageSize = messageTextStyle.CalcSize(new GUIContent(message.LocalizedValue));
            
			float maxWindowWidth = mainRect.width * maxWindowWidthPercent;
			//the amount of space the messageText gets to play with
			float maxMessageWidth = maxWindowWidth * messageWidthPercent;
			// Vertical space outside the message: 48 + 5 + 15 = 68 with the 48-high buttons above,
			// or only the bottom margin, 15, with no buttons.
			float maxOtherHeight = (buttonCount > 0) ? 
                buttonsHeight + buttonMarginTop + buttonMarginBottom : buttonMarginBottom;

			//if messageSize is wider than maxMessageWidth
			if (messageSize.x > maxMessageWidth) {
				messageTextStyle.alignment = TextAnchor.MiddleLeft;
				messageTextStyle.wordWrap = true;
				float maxMessageHeight = (mainRect.height - windowTitleHeight - maxOtherHeight) * messageHeightPercent;
				int textSize;
				messageSize = Calc.CalcSize(messageTextStyle, message.LocalizedValue,
												   new Vector2(maxMessageWidth, maxMessageHeight),
												   Screen.AdjustFontSize(originalFontSize), out textSize);
			}

			//set the messageAreaRect to a percentage of the maxWindowWidth
			messageAreaRect.width = messageSize.x / messageWidthPercent;
			messageRect.width = messageSize.x; //it uses this to wordwrap
			messageRect.height = messageSize.y;
			//set the messageAreaRect's height to the minimum message height
			messageAreaRect.height = messageRect.height / messageHeightPercent;
			//if the messageArea height is less than the min height, then we override it with the min height
			if (messageAreaRect.height < messageAreaRectMinHeight)
				messageAreaRect.height = messageAreaRectMinHeight;

			//if the assigned height is not already too large
			if (mainRect.height < windowTitleHeight + messageAreaRect.height + maxOtherHeight)
				messageAreaRect.height =  mainRect.height - windowTitleHeight - maxOtherHeight;

			if (buttonCount > 0) {
				//create the dialog buttons
				buttons = new RollButton[buttonCount];
				//create the rect so the texture can be placed there
				buttonRects = new Rect[buttonCount];
				
				// Fills buttonRects with sizes only. Positions are set below.
				CalcButtonWidths();
				
				//get the corrects height and width calculated
				buttonSectionWidth = edgeButtonLRMargin * 2;
				for (int i = 0; i < buttonCount; i++) {
					buttonSectionWidth += buttonRects[i].width;
					if (i != buttonCount - 1)
						buttonSectionWidth += buttonSpacing;
				}

				//find out the max height
				float maxHeight = buttonRects[0].height + buttonMarginTop + buttonMarginBottom;

				//final checks before moving on
				windowRect.width = (buttonSectionWidth > messageAreaRect.width) ? 
										buttonSectionWidth : messageAreaRect.width;
				windowRect.height = windowTitleHeight + messageAreaRect.height + maxHeight;

				//now that we have the dimensions, we can place it in its center
				windowRect = Calc.AlignRectInRect(windowRect, mainRect,
										Calc.Align.CenterCenter,
										new Vector2(0, 0), false);
                windowRect.x = mainRect.x + (mainRect.width - (windowRect.width)) * offset.x;
                windowRect.y = mainRect.y + (mainRect.height - (windowRect.height)) * offset.y;

				// Inside GUI.Window, controls use window-local coordinates, so the message area
				// starts at x 0, just below the title bar.
				messageAreaRect.x = 0;
				messageAreaRect.width = windowRect.width;
				messageAreaRect.y = windowTitleHeight;

				messageRect = Calc.AlignRectInRect(messageRect, messageAreaRect,
											Calc.Align.CenterCenter,
											new Vector2(0, 0), false);

				//position the buttons
				float buttonsY = windowTitleHeight + messageAreaRect.height + buttonMarginTop;
				// Centers the row of buttons: a 500-wide window and a 350-wide row start the first
				// button at 75 + 50 = 125.
				float nextButtonX = (windowRect.width - buttonSectionWidth) / 2 + edgeButtonLRMargin;
				if (buttonArrangement == ButtonArrangement.Center) {
					//now lets center them
					int buttonsIndex = 0;
					// Skips the same empty slots as CalcButtonWidths, so buttonsIndex meets each
					// rect in the order it was measured.
					for (int i = 0; i < buttonText.Length; i++) {
						if (String.IsNullOrEmpty(buttonText[i])) //skip if there's no text
							continue;

						//set each button's rect
						//set x
						buttonRects[buttonsIndex].x = nextButtonX;
						//then make buttons the same height and set y
						buttonRects[buttonsIndex].y = buttonsY;

						nextButtonX += buttonRects[buttonsIndex].width + buttonSpacing;

						//create the button
						buttons[buttonsIndex] = new RollButton(RollButton.Type.Default, buttonText[i]);
						buttons[buttonsIndex].rect = buttonRects[buttonsIndex];
						buttons[buttonsIndex].Build();
						buttonsIndex++;
					}
				} else { //Sides
					//set x and y for 0
					buttonRects[0].x = messageAreaRect.x + edgeButtonLRMargin;
					buttonRects[0].y = buttonsY;
					//create the button
					buttons[0] = new RollButton(RollButton.Type.Default, buttonText[0]);
					buttons[0].rect = buttonRects[0];
					buttons[0].Build();

					//set x and y for 1
					buttonRects[1].x = messageAreaRect.x + messageAreaRect.width 
													- buttonRects[1].width - edgeButtonLRMargin;
					buttonRects[1].y = buttonsY;
					//create the button
					buttons[1] = new RollButton(RollButton.Type.Default, buttonText[1]);
					buttons[1].rect = buttonRects[1];
					buttons[1].Build();
				}
			} else { //if(buttonCount > 0)
				// With no buttons, the window is as wide as the message area and leaves only the
				// bottom margin below it.
				windowRect.width = messageAreaRect.width;
				windowRect.height = windowTitleHeight + messageAreaRect.height + buttonMarginBottom;

				//now that we have the dimensions, we can place it in its center
				windowRect = Calc.AlignRectInRect(windowRect, mainRect,
										Calc.Align.CenterCenter,
										new Vector2(0, 0), false);
                windowRect.x = mainRect.x + (mainRect.width - (windowRect.width)) * offset.x;
                windowRect.y = mainRect.y + (mainRect.height - (windowRect.height)) * offset.y;

				messageAreaRect.x = 0;
				messageAreaRect.width = windowRect.width;
				messageAreaRect.y = windowTitleHeight;

				messageRect = Calc.AlignRectInRect(messageRect, messageAreaRect,
											Calc.Align.CenterCenter,
											new Vector2(0, 0), false);
			}
		}//----------------------- PostBuild End

		public void SetButtonsText(String firstButtonText, String secondButtonText, 
								   String thirdButtonText, String fourthButtonText) { 
			// Overloads fill unused slots with null. Call one before Build for CustomButtons;
			// built-in types overwrite the slots.
			buttonText[0] = firstButtonText;
			buttonText[1] = secondButtonText;
			buttonText[2] = thirdButtonText;
			buttonText[3] = fourthButtonText;
		} //----------------------- SetButtonsText End
		
		public void SetButtonsText(String firstButtonText, String secondButtonText, 
								   String thirdButtonText) { 
			buttonText[0] = firstButtonText;
			buttonText[1] = secondButtonText;
			buttonText[2] = thirdButtonText;
			buttonText[3] = null;
		} //----------------------- SetButtonsText End
		
		public void SetButtonsText(String firstButtonText, String secondButtonText) { 
			buttonText[0] = firstButtonText;
			buttonText[1] = secondButtonText;
			buttonText[2] = null;
			buttonText[3] = null;
		} //----------------------- SetButtonsText End
		
		public void SetButtonsText(String firstButtonText) { 
			buttonText[0] = firstButtonText;
			buttonText[1] = null;
			buttonText[2] = null;
			buttonText[3] = null;
		} //----------------------- SetButtonsText End

		//---------------------------
		// CalcButtonWidths
		//---------------------------
		private void CalcButtonWidths() {
			// OK and YesNo get the fixed standard size. Other types measure each label in the
			// message font, then add the caret text offset computed for that width and 24 pixels:
			// an 80-pixel label with a 6.5 caret gives 80 + 4 + 6.5 + 9 + 24 = 123.5.
			if (buttonCount < 3 && dialogType != Type.ShowAgainButtons 
								&& dialogType != Type.MainMenu && dialogType != Type.CustomButtons) {
				for (int i = 0; i < buttonCount; i++)
					buttonRects[i] = new Rect(0, 0, stdButtonWidth, buttonsHeight);
			} else {
				GUIStyle _style = new GUIStyle();
				_style.font = messageTextStyle.font;

                
                int n = 0;
				for (int i = 0; i < buttonText.Length; i++) {
					if (String.IsNullOrEmpty(buttonText[i])) //skip if there's no text
						continue;

					Vector2 buttonSize = _style.CalcSize(new GUIContent(buttonText[i]));
					buttonRects[n] = new Rect(0, 0, buttonSize.x + Caret.instance.GetTextLeft(buttonSize.x) + 24, 
                              buttonsHeight);
					n++;
				}
			}
		} //----------------------- CalcButtonWidths End
		//---------------------------

		//---------------------------
		// ShowDialogWindow
		//---------------------------
		public bool ShowWindow(bool _show) {
			// Showing clears any earlier press, so the next GUIWindow result reflects only new
			// input. Returns false and changes nothing while the dialog is unusable.
			if (isInit) {
				show = _show;
				pressedButton = ButtonType.Unknown;
                return true;
			}
            return false;
		}
		//---------------------------
        protected Font originalFont;
        protected float buttonsHeight;
        protected float stdButtonWidth;

		//---------------------------
		// DialogWindow
		//---------------------------
		// Main Menu Dialog Window GUI
		//---------------------------
		public virtual ButtonType GUIWindow() {
            // Must run on every GUI pass while shown, and returns Unknown once hidden. If the skin
            // was not ready at build time, layout and sizing run again here.
            if (!show)
                return ButtonType.Unknown;
            
            if(needsLayout)
            {
                // trying to recreate the complete GUIWindow state as in the beginning
                Layout();
                PostBuild();
                needsLayout = false;
            }

            GUI.depth = 100;
            if (windowID == instanceID + 1)
            {
                windowRect = GUI.Window(windowID, windowRect, WindowFunc, title.LocalizedValue, windowStyle);
				if(bringToFront || alwaysOnTop)
				{
					GUI.BringWindowToFront(windowID);
					bringToFront = false;
				}
                // In a modal dialog show is true here, so GUI.enabled becomes false and GUI
                // controls drawn after this call in the same pass ignore input.
                if (isModal)
                    GUI.enabled = !show;
            }
            else if (global::StatusAlert.GetStatusAsPausing() != -1 || isStatusAlert)
			{
				var prevEnabled = GUI.enabled;
				// An always-on-top dialog temporarily re-enables the GUI that an earlier modal
				// disabled, so its own buttons respond, then restores the disabled state.
				if(!prevEnabled && alwaysOnTop)
				{
					GUI.enabled = true;
				}
				windowRect = GUI.Window(windowID, windowRect, WindowFunc, title.LocalizedValue, windowStyle);
				if(bringToFront || alwaysOnTop)
				{
					GUI.BringWindowToFront(windowID);
					bringToFront = false;
				}
				if(!prevEnabled && alwaysOnTop)
				{
					GUI.enabled = false;
				}
				if (isModal)
					GUI.enabled = !show;
			}

            // A press is returned once and hides the window. Later calls return Unknown through
            // the show check.
            if (pressedButton != ButtonType.Unknown)
                show = false;
            return pressedButton;
		}//----------------------- DialogWindow GUI End

		//---------------------------

		public void BringToFront()
		{
			// One-shot flag that the next draw uses and clears; AlwaysOnTop instead brings the
			// window to the front on every draw.
			bringToFront = true;
		}

		public bool AlwaysOnTop 
	    {
	    	get { return alwaysOnTop; }
	    	set { alwaysOnTop = value; }
	    }

	    protected bool alwaysOnTop = false;

		protected virtual void WindowFunc(int id) {
			// Runs inside GUI.Window with window-local coordinates. The drag strip is 10000 wide
			// so it covers the title bar at any window width.
			GUI.Label(messageRect, message.LocalizedValue, messageTextStyle);

			for (int i = 0; i < buttonCount; i++)
				if (buttons[i].GUIButton()) //if one of the buttons is pressed
					ButtonPressed(i);

			//allow for dragging of window
			GUI.DragWindow(new Rect(0, 0, 10000, 20));
		}//----------------------- WindowFunc End

		private void ButtonPressed(int buttonIndex) {
			// Translates the button index into a result for each type. In ShowAgainButtons the
			// second button reports OK, and NoButtons dialogs have no buttons to press.
			if (dialogType == Type.OK)
				pressedButton = ButtonType.OK;
			else if (dialogType == Type.YesNo) {
				switch (buttonIndex) {
					case 0:
						pressedButton = ButtonType.Yes;
						break;
					case 1:
						pressedButton = ButtonType.No;
						break;
					default:
						break;
				}
			} else if (dialogType == Type.CustomButtons) {
				switch (buttonIndex) {
					case 0:
						pressedButton = ButtonType.First;
						break;
					case 1:
						pressedButton = ButtonType.Second;
						break;
					case 2:
						pressedButton = ButtonType.Third;
						break;
					case 3:
						pressedButton = ButtonType.Fourth;
						break;
					default:
						break;
				}
			} else if (dialogType == Type.ShowAgainButtons) {
				switch (buttonIndex) {
					case 0:
						pressedButton = ButtonType.DontShowAgain;
						break;
					case 1:
						pressedButton = ButtonType.OK;
						break;
					default:
						break;
				}
			} else if (dialogType == Type.MainMenu) {
				pressedButton = ButtonType.MainMenu;
			}
		}//----------------------- Button Function End

		public bool IsShown()
		{
			return this.show;
		}
	}
}
