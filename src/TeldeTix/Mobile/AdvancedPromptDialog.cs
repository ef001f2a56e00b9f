/*
 * Extends PromptDialog so that a button can carry extra options, shown in a DropdownList anchored
 * to that button. Per-button list data lives in buttonsData, indexed like the base buttons. Around
 * the base window drawing, the pre- and post-render hooks hide or restore
 * Event.current.mousePosition so that buttons beneath an open list do not react to the pointer.
 * OnWindowPostRender then draws each list and records a picked option in lastSelection. Render
 * swallows clicks on buttons that own a list and instead returns the owning button's ID once an
 * option is picked, with SelectedOptionIndex giving the option.
 */
using TeldeTix.Localization;
using System;
using UnityEngine;

namespace TeldeTix.Mobile {
    public class AdvancedPromptDialog: PromptDialog {
        /// <summary>
        /// Extra options for one button; both fields are null for a plain button.
        /// </summary>
        protected struct ButtonData {
            public string[] additionalOptions;
            public DropdownList dropdownList;

            /// <summary>
            /// Clears a slot before it is filled, so a plain button does not inherit an earlier
            /// list.
            /// </summary>
            public void Reset() {
                additionalOptions = null;
                dropdownList = null;
            }
        }

        /// <summary>
        /// Parallel to the base button arrays; entry i belongs to the button at index i.
        /// </summary>
        protected ButtonData[] buttonsData = new ButtonData[8];

        /// <summary>
        /// First is the button index and Second the option index of the last pick; (-1, -1) means
        /// no pick.
        /// </summary>
        protected Util.Pair<int, int> lastSelection = new Util.Pair<int, int>(-1, -1);

        /// <summary>
        /// Real pointer position saved on each window pass before it is hidden from the buttons.
        /// </summary>
        protected Vector2 mousePosition = new Vector2(-1, -1);


        public AdvancedPromptDialog(): base() {
        }



        /// <summary>
        /// Add a new button to the dialog with an array of additional options.
        /// </summary>
        /// <typeparam name="T">A type of ID.</typeparam>
        /// <param name="title">A title of the button that will be rendered above the options.</param>
        /// <param name="options">Names o the options.</param>
        /// <param name="id">ID of the button. Must be unique among all button IDs of this dialog.</param>
        public void AddButton<T>(string title, string[] options, T id) {
            // Doubles buttonsData when actualButtonCount has reached buttons.Length, before the
            // slot at actualButtonCount is written.
            if(actualButtonCount == buttons.Length) {
                // need to resize
                Array.Resize(ref buttonsData, buttonsData.Length * 2);
            }

            // The slot is filled at the current count, before the base AddButton call.
            buttonsData[actualButtonCount].Reset();

            if(options != null && options.Length > 0) {
                buttonsData[actualButtonCount].additionalOptions = options;
                buttonsData[actualButtonCount].dropdownList = new DropdownList();
                for(int idx = 0; idx < options.Length; idx++) {
                    // Each option's item data is its own index, which OnWindowPostRender casts
                    // back to int.
                    buttonsData[actualButtonCount].dropdownList.Add(options[idx], idx);
                }

                // Lists start hidden until a click or a hover opens them.
                buttonsData[actualButtonCount].dropdownList.Visible = false;
            }
            AddButton<T>(title, id);
        }



        public override object Render() {
            object result = base.Render();


            // A click on a button that owns a list is swallowed, clearing lastResult as well, so
            // the click yields no result by itself.
            if(result != null) {
                if(buttonsData[lastPressedButtonIndex].dropdownList != null) {
                    lastResult = null;
                    result = null;
                }
                else {
                    // base class returned a value => we need to know that this
                    // button did not have additional options associated
                    lastSelection.First = -1;
                    lastSelection.Second = -1;
                }
            }
            else if(lastSelection.First >= 0) {
                // The owning button's ID is returned; lastSelection is reset only when a plain
                // button is pressed or the dialog is shown again, so later Render calls keep
                // returning this ID.
                result = buttonsIDs[lastSelection.First];

                // this value can be read by the caller
            }

            return result;
        }

        protected override void OnPostButtonDraw(int buttonIndex) {
        }

        protected override void OnWindowPreRender() {
            // collecting the mousePosition
            mousePosition = Event.current.mousePosition;

            // While any list is open on a non-touch device, the pointer is moved to (-1, -1) for
            // the base drawing, so no button reacts to it.
            if(!TeldeTix.Screen.Input.TouchSupported) {
                for(int idx = 0; idx < actualButtonCount; idx++) {
                    if(buttonsData[idx].dropdownList != null && buttonsData[idx].dropdownList.Visible) {
                        Event.current.mousePosition = new Vector2(-1, -1);
                        break;
                    }
                }
            }
        }

        protected override void OnPreButtonDraw(int buttonIndex) {
            if(!TeldeTix.Screen.Input.TouchSupported) {
                return;
            }

            // On touch, the real pointer is seen by every button when no list is open, or
            // otherwise only by the button that opened the visible list; the other buttons see
            // (-1, -1).
            if(lastPressedButtonIndex < 0 ||
                buttonsData[lastPressedButtonIndex].dropdownList == null ||
                !buttonsData[lastPressedButtonIndex].dropdownList.Visible ||
                buttonIndex == lastPressedButtonIndex
                ) {
                Event.current.mousePosition = mousePosition;
            }
            else {
                Event.current.mousePosition = new Vector2(-1, -1);
            }
        }

        protected override void OnButtonClicked(int buttonIndex) {
            if(!TeldeTix.Screen.Input.TouchSupported) {
                return;
            }

            // Tapping a different button closes the previously pressed button's list; tapping a
            // button with a list toggles that list.
            if(lastPressedButtonIndex >= 0 && buttonIndex != lastPressedButtonIndex && buttonsData[lastPressedButtonIndex].dropdownList != null) {
                // if this is a new button and the last pressed button had a dropdown menu, we close the menu
                buttonsData[lastPressedButtonIndex].dropdownList.Visible = false;
            }
            if(buttonsData[buttonIndex].dropdownList != null) {
                buttonsData[buttonIndex].dropdownList.Visible = !buttonsData[buttonIndex].dropdownList.Visible;
            }
        }

        protected override void OnWindowPostRender() {
            // The real pointer is restored so that each list receives it.
            Event.current.mousePosition = mousePosition;
            for(int idx = 0; idx < actualButtonCount; idx++) {
                if(buttonsData[idx].dropdownList != null) {
                    // With a mouse, hovering a button opens its list before the list is drawn.
                    if(!TeldeTix.Screen.Input.TouchSupported && hoveredButtonIndex == idx) {
                        buttonsData[idx].dropdownList.Visible = true;
                    }

                    GUIElement.State state = buttonsData[idx].dropdownList.OnGUI();

                    // A pick is taken only from a visible list; the button and option indices are
                    // stored and the list is closed.
                    if(buttonsData[idx].dropdownList.Visible && buttonsData[idx].dropdownList.LastSelectedItemData != null) {
                        lastSelection.First = idx;
                        lastSelection.Second = (int)buttonsData[idx].dropdownList.LastSelectedItemData;

                        buttonsData[idx].dropdownList.Visible = false;
                    }
                    else if(!TeldeTix.Screen.Input.TouchSupported) {
                        // Otherwise, with a mouse, the list stays open only while OnGUI reports
                        // Hover; hovering the button reopens it on the next pass.
                        buttonsData[idx].dropdownList.Visible = state == GUIElement.State.Hover;
                    }
                }
            }

        }

        protected override void Layout() {
            base.Layout();

            // Lists are framed by the window area below the title, in window-local coordinates
            // starting at x 0.
            Rect area = windowRect;
            area.y = windowTitleHeight;
            area.x = 0;
            area.height -= windowTitleHeight;

            // This will be relative to buttonsData[idx].dropdownList.Frame
            Vector2 offset = new Vector2(0, 0);


            for(int idx = 0; idx < actualButtonCount; idx++) {
                if(buttonsData[idx].dropdownList != null) {
                    Rect buttonExtents = buttons[idx].rect;
                    buttonsData[idx].dropdownList.Frame = area;
                    // The offset is zeroed first, so TipRect is read relative to the frame alone.
                    buttonsData[idx].dropdownList.Offset = offset;

                    // try layout with tip at top
                    buttonsData[idx].dropdownList.TipIsAtBottom = false;
                    Rect tipRect = buttonsData[idx].dropdownList.TipRect;
                    // Centres the tip horizontally on the button, and with the tip on top sets y
                    // to the button's bottom edge minus the tip height and the title height.
                    Vector2 newOffset = new Vector2(
                        buttonExtents.x + tipRect.x + tipRect.width / 2,
                        buttonExtents.y + buttonExtents.height - tipRect.height - windowTitleHeight
                   );
                    buttonsData[idx].dropdownList.Offset = newOffset;

                    if(!buttonsData[idx].dropdownList.FitsIntoFrame) {
                        // tip at top does not fit -> try layout at bottom
                        buttonsData[idx].dropdownList.TipIsAtBottom = true;
                        // With the tip at the bottom, y becomes the button's top plus the tip
                        // height minus the title height, reusing the tip size measured for the top
                        // layout.
                        newOffset.y = buttonExtents.y + tipRect.height - windowTitleHeight;
                        buttonsData[idx].dropdownList.Offset = newOffset;

                        // whatever the result, we will use this configuration
                    }

                    // For example, a 90-pixel-wide button gives a list at least 30 pixels wide.
                    buttonsData[idx].dropdownList.MinWidth = buttonExtents.width / 3;
                }
            }
        }

        public override bool Visible {
            get { return base.Visible; }
            set {
                bool previousValue = base.Visible;
                base.Visible = value;
                // Clears the last pick when the dialog goes from hidden to shown, so a reopened
                // dialog does not report an earlier option.
                if(!previousValue && visible) {
                    lastSelection.First = -1;
                    lastSelection.Second = -1;
                }
            }
        }

        /// <summary>
        /// -1 until an option is picked and after each reset; it is meaningful together with a
        /// button ID returned by Render.
        /// </summary>
        public int SelectedOptionIndex {
            get { return lastSelection.Second; }
            private set { }
        }

        public void SetButtonTitle(int index, string title) {
            if(index >= 0 && index < buttons.Length) {
                buttons[index].text = title;

                // Needed width is the title width, plus Caret.instance.GetTextLeft of that width,
                // plus buttonRightOffset.
                float tw = buttons[index].Style.CalcSize(new UnityEngine.GUIContent(title)).x;
                float bw = tw + Caret.instance.GetTextLeft(tw) + buttonRightOffset;

                // The shared button size only grows; the height follows buttonRatio and is capped
                // by maxButtonHeight when that is positive. For example, bw 150 with ratio 3 gives
                // height 50, cut to 40 if maxButtonHeight is 40.
                if(bw > buttonSize.x) {
                    buttonSize.x = bw;
                    buttonSize.y = bw / buttonRatio;
                    if(maxButtonHeight > 0 && buttonSize.y > maxButtonHeight) {
                        buttonSize.y = maxButtonHeight;
                    }
                }

                needsLayout = true;
            }
        }
    }//class AdvancedPromptDialog         
}//namespace TeldeTix.Mobile
