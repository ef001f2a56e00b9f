/*
 * Combines a button with a dropdown list of selectable items. Render draws both once per GUI pass
 * and returns the data of an item picked during that pass, or null otherwise. On touch devices the
 * button is a toggle that opens and closes the list; otherwise hovering the button or the list
 * keeps the list open. Adding items and changing button settings raise a layout flag, so the next
 * Render places the list under the button, or above it when it does not fit the screen. Render
 * reads and may rewrite Event.current, so it has to run inside a GUI pass.
 */
using UnityEngine;

namespace TeldeTix.Mobile
{
    public class DropdownListButton
    {
        /// <summary>
        /// Holds a ToggleButton on touch devices, which is why the touch-only code casts it back.
        /// </summary>
        protected PushButton button;
        /// <summary>
        /// Created together with the wrapper and hidden by the constructor, so nothing shows until
        /// Render opens it.
        /// </summary>
        protected DropdownList dropdownList = new DropdownList();

        /// <summary>
        /// Raised by item additions and by several setters, and cleared by Render once Layout has
        /// run.
        /// </summary>
        protected bool needsLayout = true;
        /// <summary>
        /// Checked at every point where Render or a setter would make the list visible, so clearing
        /// it keeps the list closed.
        /// </summary>
        private bool canShowDropdownList = true;

        public DropdownListButton()
        {
            dropdownList.Visible = false;

            if (Screen.Input.TouchSupported)
            {
                button = new ToggleButton(false);
                (button as ToggleButton).ToggleChangesBackground = true;
            }
            else
            {
                button = new PushButton();
            }
        }

        /// <summary>
        /// Each AddItem overload forwards to the list and marks the layout dirty. The returned item
        /// can be changed later, for example its Visible or Text.
        /// </summary>
        public DropdownList.Item AddItem(string text, object data)
        {
            needsLayout = true;
            return dropdownList.Add(text, data);
        }

        public DropdownList.Item AddItem(string text, string description, object data)
        {
            needsLayout = true;
            return dropdownList.Add(text, description, data);
        }

        public DropdownList.Item AddItem(string text)
        {
            needsLayout = true;
            return dropdownList.Add(text);
        }

        public DropdownList.Item AddItem(string text, string description)
        {
            needsLayout = true;
            return dropdownList.Add(text, description);
        }

        /// <summary>
        /// Separators also change the list's size, so they raise the layout flag like items do.
        /// </summary>
        public void AddSeparatorItem()
        {
            dropdownList.AddSeparator();
            needsLayout = true;
        }

        /// <summary>
        /// Returns null when the button is hidden, because nothing is drawn then, and also on any
        /// pass where no item was selected.
        /// </summary>
        public object Render()
        {
            object selectedObject = null;

            if (button.Visible)
            {
                // The full layout, including the list frame and minimum width, runs only when this
                // wrapper is dirty.
                if (needsLayout)
                {
                    Layout();
                    needsLayout = false;
                }

                // The list can ask for layout on its own; in that case only its position relative
                // to the button is recomputed.
                if (dropdownList.NeedsLayout)
                {
                    AdjustDropdownListLayout();
                }

                // Saved before the button's OnGUI, which may mark the event as Used, so the type
                // can be put back below.
                var originalEventType = Event.current.type;
                GUIElement.State buttonState, ddlState;

                if (Screen.Input.TouchSupported)
                {
                    var toggleButton = button as ToggleButton;

                    // For touch support: 
                    // Trying to close an opened ddl by tapping on the button(toggle up) will also lead
                    // to a tap out of the ddl. A used event gets restored to its original type when
                    // the toggle does not accept user input. This in turn is important when wanting to 
                    // have the tapped-out-of-ddl-is-a-hover-event behaviour.
                    var respondsToEvent = GUIElement.RespondsToEvent(Event.current) && toggleButton.AcceptsUserInput;
                    // respondsToEvent is taken above before the button handles the event, so it
                    // still reflects the raw tap.
                    buttonState = toggleButton.OnGUI();

                    if (!toggleButton.AcceptsUserInput && (Event.current.type == EventType.Used))
                    {
                        Event.current.type = originalEventType;
                    }

                    // Toggle button and ddl handling.
                    switch (toggleButton.ToggleState)
                    {
                        // A toggle that is on, or turning on, shows the list on every pass unless
                        // showing is disabled.
                        case ToggleButton.ToggleStateType.FromOffToOn:
                        case ToggleButton.ToggleStateType.On:
                            if (canShowDropdownList) dropdownList.Visible = true;
                            break;
                        // An off toggle forces the list closed, so the toggle state is what
                        // finally decides visibility on touch devices.
                        case ToggleButton.ToggleStateType.FromOnToOff:
                        case ToggleButton.ToggleStateType.Off:
                            dropdownList.Visible = false;
                            break;
                    }

                    // A toggle that rejects input leaves the list undrawn and reports its state as
                    // None.
                    ddlState = toggleButton.AcceptsUserInput ? dropdownList.OnGUI() : GUIElement.State.None;

                    if (dropdownList.Visible)
                    {
                        // Close when an item was picked, or when a tap the button responds to fell
                        // outside it, meaning it was neither hovering nor active.
                        if (((dropdownList.LastSelectedItemData != null) && toggleButton.AcceptsUserInput) ||
                            (respondsToEvent && buttonState != GUIElement.State.Hover && buttonState != GUIElement.State.Active))
                        {
                            if (dropdownList.LastSelectedItemData != null)
                            {
                                dropdownList.Visible = false;
                                selectedObject = dropdownList.LastSelectedItemData;
                            }
                            else if (ddlState != GUIElement.State.Hover)
                            {
                                dropdownList.Visible = false;
                            }

                            // Switching the toggle off here matters: a toggle left On would reopen
                            // the list through the switch above on the next pass.
                            if (!dropdownList.Visible)
                            {
                                toggleButton.Toggle();
                            }
                        }
                    }
                }
                else
                {
                    // Pointer path: the list follows hover instead of a toggle state.
                    buttonState = button.OnGUI();

                    // For non-touch support: 
                    // Trying to close(i.e. leave with the mouse pointer) an opened ddl by mouse over the button
                    // will also lead to a mouse leave of the ddl. This gets avoided by not closing if the 
                    // mouse-over happens on the button, after the mouse has left its bounds.
                    if (!button.AcceptsUserInput && (Event.current.type == EventType.Used))
                    {
                        Event.current.type = originalEventType;
                    }

                    // Hovering the button opens the list.
                    if (canShowDropdownList && (buttonState == GUIElement.State.Hover))
                    {
                        dropdownList.Visible = true;
                    }

                    ddlState = button.AcceptsUserInput ? dropdownList.OnGUI() : GUIElement.State.None;

                    // A pick closes the list and becomes the return value.
                    if (dropdownList.Visible && (dropdownList.LastSelectedItemData != null))
                    {
                        dropdownList.Visible = false;
                        selectedObject = dropdownList.LastSelectedItemData;
                    }
                    else if (button.AcceptsUserInput)
                    {
                        // Otherwise the list stays open only while the pointer is over the list or
                        // the button, so leaving both closes it. When input is rejected,
                        // visibility is left unchanged.
                        dropdownList.Visible = canShowDropdownList && ((ddlState == GUIElement.State.Hover) || (buttonState == GUIElement.State.Hover));
                    }
                }
            }

            return selectedObject;
        }

        /// <summary>
        /// Uses the whole screen as the list frame, so the fit test in AdjustDropdownListLayout is
        /// made against the screen. The minimum width is a third of the button width; a 240-wide
        /// button gives 80.
        /// </summary>
        protected void Layout()
        {
            Rect frame = new Rect(0.0f, 0.0f, Screen.Width, Screen.Height);
            Rect buttonFrame = button.Frame;
            buttonFrame.width = button.Bounds.width;
            buttonFrame.height = button.Bounds.height;

            dropdownList.Frame = frame;
            AdjustDropdownListLayout();

            dropdownList.MinWidth = buttonFrame.width / 3.0f;
        }

        /// <summary>
        /// Offset and tip side are reset before TipRect and FitsIntoFrame are read, so a flip made
        /// on an earlier layout does not carry over.
        /// </summary>
        private void AdjustDropdownListLayout()
        {
            Rect buttonFrame = button.Frame;
            buttonFrame.width = button.Bounds.width;
            buttonFrame.height = button.Bounds.height;

            // Reset to default.
            dropdownList.Offset = Vector2.zero;
            dropdownList.TipIsAtBottom = false;

            Rect tipRect = dropdownList.TipRect;
            // Example: a button at (100, 50) sized 200x40, with a tip rect at x 10 and sized
            // 20x12, gives x = 100 + 10 + 10 = 120 and y = 50 + 40 - 12 = 78.
            Vector2 offset = new Vector2(buttonFrame.x + tipRect.x + tipRect.width / 2.0f, buttonFrame.y + buttonFrame.height - tipRect.height);
            dropdownList.Offset = offset;

            if (!dropdownList.FitsIntoFrame)
            {
                // With the tip at the bottom the list is moved above the button; in the same
                // example y becomes 50 + 12 = 62.
                dropdownList.TipIsAtBottom = true;

                offset.y = buttonFrame.y + tipRect.height;
                dropdownList.Offset = offset;
            }
        }

        public Texture Icon
        {
            // These setters set the layout flag from the button's own NeedsLayout after the
            // change, rather than always setting it to true.
            set { button.Icon = value; needsLayout = button.NeedsLayout; }
            get { return button.Icon; }
        }

        public Texture IconHover
        {
            set { button.IconHover = value; needsLayout = button.NeedsLayout; }
            get { return button.IconHover; }
        }

        public Vector2 GetSizeThatFits(Vector2 size)
        {
            return button.GetSizeThatFits(size);
        }

        public string Title
        {
            set { button.Title = value; needsLayout = button.NeedsLayout; }
            get { return button.Title; }
        }

        public int ButtonFontSize
        {
            set { button.FontSize = value; needsLayout = button.NeedsLayout; }
            get { return button.FontSize; }
        }

        public int DropdownListFontSize
        {
            // Uses the list's NeedsLayout, because the font size belongs to the list.
            set { dropdownList.FontSize = value; needsLayout = dropdownList.NeedsLayout; }
            get { return dropdownList.FontSize; }
        }

        public Vector2 Position
        {
            // Moving the button always requires placing the list again.
            set { button.Position = value; needsLayout = true; }
            get { return button.Position; }
        }

        public PushButton.BackgroundType Background
        {
            set { button.Background = value; }
            get { return button.Background; }
        }

        public Rect Bounds
        {
            get { return button.Bounds; }
            private set { }
        }

        public Rect Frame
        {
            set { button.Frame = value; needsLayout = button.NeedsLayout; }
            get { return button.Frame; }
        }

        public bool Visible
        {
            set { button.Visible = value; needsLayout = button.NeedsLayout; }
            get { return button.Visible; }
        }

        public bool Enabled
        {
            // Enabled is passed to both the button and the list; the getter reports only the
            // button.
            set { button.Enabled = value; dropdownList.Enabled = value; }
            get { return button.Enabled; }
        }

        /// <summary>
        /// Only false has an effect; true is ignored, so the list opens only through Render. On
        /// touch devices the toggle is switched off first so its On state does not reopen the list.
        /// </summary>
        public bool DropdownListVisible
        {
            set {
                if (!value)
                {
                    if (Screen.Input.TouchSupported && dropdownList.Visible)
                    {
                        var toggleButton = button as ToggleButton;
                        toggleButton.Toggle();
                    }
                    dropdownList.Visible = value;
                }
            }
            get { return dropdownList.Visible; }
        }

        public bool CanShowDropdownList
        {
            // Turning this off hides an open list at once; turning it on does not open the list.
            set
            {
                if (canShowDropdownList != value)
                {
                    canShowDropdownList = value;
                    if (!canShowDropdownList)
                    {
                        dropdownList.Visible = false;
                    }
                }
            }
            get { return canShowDropdownList; }
        }

        public bool DropdownListScrollable
        {
            set { dropdownList.IsScrollable = value; needsLayout = dropdownList.NeedsLayout; }
            get { return dropdownList.IsScrollable; }
        }

        /// <summary>
        /// When false, Render neither draws the list nor changes its visibility through hover or
        /// taps.
        /// </summary>
        public bool AcceptsUserInput
        {
            set { button.AcceptsUserInput = value; }
            get { return button.AcceptsUserInput; }
        }

        public bool AutoFitsByHeight
        {
            set { button.AutoFitsByHeight = value; needsLayout = button.NeedsLayout; }
            get { return button.AutoFitsByHeight; }
        }

        public bool AutoFitsByWidth
        {
            set { button.AutoFitsByWidth = value; needsLayout = button.NeedsLayout; }
            get { return button.AutoFitsByWidth; }
        }

        public int ListItemCount
        {
            get { return dropdownList.ItemCount; }
        }

        public DropdownList.Item GetListItemAt(int index)
        {
            return dropdownList.GetItemAt(index);
        }

        public bool ShowDescriptions
        {
            set { dropdownList.ShowDescriptions = value; }
            get { return dropdownList.ShowDescriptions; }
        }
    }
}
