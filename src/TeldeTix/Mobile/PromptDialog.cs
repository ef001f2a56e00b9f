/*
 * An immediate-mode dialog with a title, wrapped text and a vertical stack of `RollButton`s, each
 * tied to a caller id. `Render` must be called on every `OnGUI` pass. It reruns `Layout` when
 * content changed or the screen size differs, draws the window through `WindowFunc`, and returns
 * the id of the last button clicked. That result persists until the dialog is shown again.
 * Subclasses can hook each window and button draw and each click. When modal, `Render` leaves
 * `GUI.enabled` false, so controls drawn after it in the same pass are disabled.
 */
using System;
using UnityEngine;

using TeldeTix.Localization;
using LocalizedString = TeldeTix.Localization.String;

namespace TeldeTix.Mobile {
    public class PromptDialog {

        /// <summary>
        /// Shown/hidden flag; `Render` draws nothing while false but still returns `lastResult`.
        /// </summary>
        protected bool visible = false;

        protected int actualButtonCount = 0;

		protected static readonly float    buttonRightOffset      = 25f;
		protected static readonly float    textAreaPercentWidth   =  0.21f;
        protected static readonly float   buttonVMargin          =  5f;
        protected static readonly float   buttonHMargin          = 12f;
        protected static readonly float   buttonRatio            =  4.1f;	

        /// <summary>
        /// Arrays grow together in `AddButton`, so index i pairs a button with its id; only the
        /// first `actualButtonCount` entries are live.
        /// </summary>
        protected RollButton[] buttons = new RollButton[8];
        protected object[] buttonsIDs = new object[8];

        protected LocalizedString text = (LocalizedString)string.Empty, title = (LocalizedString)string.Empty;

        protected object lastResult = null;

        /// <summary>
        /// Set by every change to content or rect, so the next `Render` measures again.
        /// </summary>
        protected bool needsLayout = true;

        protected Rect windowRect = new Rect(0, 0, 0, 0);
        protected GUIStyle windowStyle;
        protected GUIStyle textStyle = new GUIStyle();

        protected Texture2D windowTexture;

        protected int textFontSize = 16;
        protected int titleTextFontSize = 10;

        protected Rect textRect = new Rect(0, 0, 0, 0);
        protected bool modal = true;

        protected int lastScreenWidth = 0,
            lastScreenHeight = 0;

        protected float windowTitleHeight = 20;

        protected Vector2 buttonSize = new Vector2(0, 0);
        protected float maxButtonHeight = 0f;

        protected int windowID = 2;

        /// <summary>
        /// `lastPressedButtonIndex` keeps the last click until the dialog is reopened;
        /// `hoveredButtonIndex` is refreshed on each window pass and is -1 when nothing is hovered.
        /// </summary>
        protected int lastPressedButtonIndex = -1;
        protected int hoveredButtonIndex = -1;

        public PromptDialog() {
            textStyle.clipping = TextClipping.Overflow;
            textStyle.font = Calc.DefaultFontProvider.GetFont(Screen.AdjustFontSize(textFontSize));
            textStyle.normal.textColor = new Color(0.247f, 0.247f, 0.247f, 1.0f);
            textStyle.alignment = TextAnchor.MiddleLeft;
            textStyle.wordWrap = true;
        }

        public Color TextColor {
            get {
                return textStyle.normal.textColor;
            }

            set {
                textStyle.normal.textColor = value;
            }
        }

        public Rect Rect {
			get { return windowRect; }
			set {
				windowRect = value; needsLayout = true;
			}
		}

        public virtual bool Visible {
            set {
                // Only a hidden-to-visible change clears the previous result, so reading
                // `LastResult` after hiding still works.
                if (!visible && value) {
                    lastResult = null;
                    lastPressedButtonIndex = -1;
                }
                visible = value;
            }

            get {
                return visible;
            }
        }

        public string Title {
			set{ 
                title = value;
                needsLayout = true;
            }

            get {
                return title.RawValue;
            }
        }

        public string Text {
			set { 
                text = value;
                needsLayout = true;
            }
		
            get {
                return text.RawValue;
            }
        }

        public bool Modal {
            get {
                return modal;
            }

            set {
                modal = value;
            }
        }

        public float MaxButtonHeight {
            get {
                return maxButtonHeight;
            }

            set {
                maxButtonHeight = value;
            }
        }
	
	    public void AddButton<T>(string title, T id) {
            // Both arrays double when full, for example 8 to 16.
            if (actualButtonCount == buttons.Length) {
                Array.Resize(ref buttons, buttons.Length * 2);
                Array.Resize(ref buttonsIDs, buttonsIDs.Length * 2);
            }

            buttons[actualButtonCount] = new RollButton(RollButton.Type.Default, title);
            buttonsIDs[actualButtonCount] = id;
            buttons[actualButtonCount].Build();
           
            float textSize = buttons[actualButtonCount].Style.CalcSize(new GUIContent(title)).x;
					
            // All buttons share one size, set by the widest title. Height is width / 4.1 and is
            // capped by `maxButtonHeight` when positive; a 164-pixel-wide button is 40 high, or 30
            // with a cap of 30.
            float buttonWidth = textSize + Caret.instance.GetTextLeft(textSize) + buttonRightOffset;	
            if (buttonWidth > buttonSize.x) {
                buttonSize.x = buttonWidth;
                buttonSize.y = buttonWidth / buttonRatio;
                if (maxButtonHeight > 0.0f && buttonSize.y > maxButtonHeight) {
                    buttonSize.y = maxButtonHeight;
                }
            }

            ++actualButtonCount;
            needsLayout = true;
        }

        public void RemoveAllButtons() {
            // Only the count and size are reset; old array entries stay and are overwritten by
            // later `AddButton` calls.
            actualButtonCount = 0;
            buttonSize.x = 0.0f;
            buttonSize.y = 0.0f;
            needsLayout = true;
        }
	
	    public virtual object Render() {
		    if (visible) {
			    if (needsLayout || Screen.Width!=lastScreenWidth || Screen.Height!=lastScreenHeight) {
					Layout();
					needsLayout=false;
					lastScreenWidth=Screen.Width;
					lastScreenHeight=Screen.Height;
				} 

				
				Color newColor = Color.white;
				// Alpha 0.75 makes the window slightly translucent. `GUI.color` is not restored
				// afterwards.
				newColor.a = 0.75f;
				GUI.color = newColor;

                // `GUI.Window` returns the rect after any drag, and storing it keeps the window
                // where it was dragged until the next `Layout` recenters it.
                windowRect = GUI.Window(windowID, windowRect, WindowFunc, title.LocalizedValue, windowStyle);
			    GUI.enabled = !modal;
		    } 
            return lastResult;		
        }

        public object LastResult {
            get {
                return lastResult;
            }
        }

        protected virtual void Layout() {
            windowTexture = Resources.Load<Texture2D>("Mobile/Skins/window");
            windowStyle = new GUIStyle(GUI.skin.GetStyle("window"));
            windowStyle.font = Calc.DefaultFontProvider.GetFont(Screen.AdjustFontSize(titleTextFontSize));
            windowStyle.normal.textColor = new Color(1.0f, 1.0f, 1.0f, 1.0f);
            windowStyle.onNormal.textColor = new Color(1.0f, 1.0f, 1.0f, 1.0f);
            windowStyle.onHover.textColor = new Color(1.0f, 1.0f, 1.0f, 1.0f);

            if (!string.IsNullOrEmpty(title.LocalizedValue)) {
                Vector2 titleSize = windowStyle.CalcSize(new GUIContent(title.LocalizedValue));
                titleSize.y -= (windowStyle.padding.top + windowStyle.padding.bottom);
                // A title taller than the skin's header moves to the x2 and then x3 skins. Each
                // step raises the content by 17 pixels and adds 17 to the top border and padding
                // to match the taller texture.
                if (titleSize.y > windowTexture.height - 10) {
                    windowTexture = Resources.Load<Texture2D>("Mobile/Skins/window_x2");
                    windowStyle.contentOffset = new Vector2 {
                       x = windowStyle.contentOffset.x,
                       y = windowStyle.contentOffset.y - 17
                    };
                    windowStyle.border.top += 17;
                    windowStyle.padding.top += 17;

                    if (titleSize.y > windowTexture.height - 10) {
                        windowTexture = Resources.Load<Texture2D>("Mobile/Skins/window_x3");
                        windowStyle.contentOffset = new Vector2 {
                           x = windowStyle.contentOffset.x,
                           y = windowStyle.contentOffset.y - 17
                        };
                        windowStyle.border.top += 17;
                        windowStyle.padding.top += 17;
                    }
                }
            }

            windowStyle.normal.background = windowTexture;
            windowStyle.onNormal.background = windowTexture;
            windowStyle.onHover.background = windowTexture;
		
            // The title band is the texture height minus 10, and the content stack is built below
            // it.
            windowTitleHeight=windowTexture.height-10;
            float runningHeight = windowTitleHeight;

            //to make sure we have space between text and buttons
			textRect.width = Screen.Width*textAreaPercentWidth;
			 
			Vector2 localButtonSize = buttonSize;
		
            //calc text/text area size
            if (text != (LocalizedString)string.Empty) {
                int numberOfLines = 0;
                Vector2 textSize = Calc.CalcSize(text.LocalizedValue,
                    textStyle, textRect.width, out numberOfLines);

                // One-line text shrinks to its own width. Text narrower than the buttons is
                // widened to button width and re-measured if it wraps. Wider text makes the
                // buttons grow to match it, with height width / `buttonRatio`.
                if (numberOfLines == 1) {
                    textRect.width = textSize.x;
                }
            
                if (textRect.width < localButtonSize.x) {
                    textRect.width = localButtonSize.x;
                    if (numberOfLines > 1) {
                        textSize = Calc.CalcSize(text.LocalizedValue,
                            textStyle, textRect.width, out numberOfLines);
                    }
                }
                else if (textRect.width > localButtonSize.x) {
                    localButtonSize.x = textRect.width;
                    localButtonSize.y = localButtonSize.x / buttonRatio;
                }

                //accurate vertical margins
                runningHeight += buttonVMargin;

                textRect.x = buttonHMargin;
                textRect.y = runningHeight;
                textRect.height = textSize.y;

                //get ready for buttons
                runningHeight += textSize.y + buttonVMargin;
            }

            //calc button positions, we want an extra margin from the text
	        runningHeight += buttonVMargin;
	        for (int i = 0; i < actualButtonCount; i ++) {
		        buttons[i].rect.x = buttonHMargin;
                buttons[i].rect.y = runningHeight;
                buttons[i].rect.width = localButtonSize.x;
                buttons[i].rect.height = localButtonSize.y;

                runningHeight += localButtonSize.y + buttonVMargin;
		        buttons[i].Build();
	        }
            runningHeight += buttonVMargin; //extra margin for the bottom
	
            // The window is one button wide plus a 12-pixel margin each side, and is centered on
            // screen each time layout runs.
            windowRect.width = buttonHMargin  * 2 + localButtonSize.x;
            windowRect.height = runningHeight;
			windowRect.x=(Screen.Width-windowRect.width)/2;
            windowRect.y = (Screen.Height - windowRect.height) / 2;
        }

        protected virtual void OnPostButtonDraw(int buttonIndex) { }
        protected virtual void OnPreButtonDraw(int buttonIndex) { }

        protected virtual void OnWindowPreRender() { }
        protected virtual void OnWindowPostRender() { }

        protected void WindowFunc(int id) {
            OnWindowPreRender();
	
            GUI.Label(textRect, text.LocalizedValue, textStyle);

            hoveredButtonIndex = -1;

            // `actualButtonCount` marks "no click"; if several buttons report a click in one pass,
            // the last one's id and index win.
            int lastClickedButtonIndex = actualButtonCount;
            for (int i = 0; i < actualButtonCount; i++) {
                OnPreButtonDraw(i);

                if (buttons[i].GUIButton()) {
                    lastResult = buttonsIDs[i];
                    lastClickedButtonIndex = i;
                }

                if (buttons[i].Over()) {
                    hoveredButtonIndex = i;
                }

                OnPostButtonDraw(i);
            }

            OnWindowPostRender();

            // The click hook runs after the window post-render hook and before
            // `lastPressedButtonIndex` is updated.
            if (lastClickedButtonIndex < actualButtonCount) {
                OnButtonClicked(lastClickedButtonIndex);
                lastPressedButtonIndex = lastClickedButtonIndex;
            }

            // The top 20 pixels act as a drag handle, with a width large enough to cover any
            // window width.
            GUI.DragWindow(new Rect(0f, 0f, 10000f, 20f));
        }

        protected virtual void OnButtonClicked(int buttonIndex) { }
    }
}
