/*
 * Extends a horizontal navigation bar so that each button carries a caller-chosen tag and can be
 * looked up by it. AddButton creates a nested CustomPushButton and appends it to the inherited
 * buttons list. It grows the inherited width arrays to match and records the button in a tag-keyed
 * dictionary, refusing duplicate tags. Each button raises a change event when its title,
 * visibility or icons are set, and the strip answers every such event by flagging itself for
 * layout. Clicks are read back through the inherited last-clicked index, either as a button or as
 * its tag.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using TeldeTix;
using TeldeTix.Mobile;

using UnityEngine;

    public class HorizontalTaggedButtonStrip<ButtonTagType> : MMHorizontalNavBar
    {

        protected new class CustomPushButton<TagType> : PushButton
        {
            public enum ChangeType { Title, Visible, Icon, IconHover }
            public delegate void OnCustomPushButtonChange(CustomPushButton<TagType> sender, ChangeType changeType);

            public CustomPushButton(int _index, HorizontalTaggedButtonStrip<TagType> _owner, TagType _tag)
            {
                index = _index;
                owner = _owner;
                customTag = _tag;
            }

            public override string Title
            {
                get { return base.Title; }
                set
                {
                    // The event fires only when the stored title differs from the one read before
                    // assignment, so setting the same text again triggers no relayout.
                    string lastTitle = base.Title;
                    base.Title = value;
                    if (lastTitle != title)
                        if (CustomPushButtonChangeHandler != null)
                            CustomPushButtonChangeHandler(this, ChangeType.Title);
                }
            }
            public override bool Visible
            {
                get { return base.Visible; }
                set
                {
                    // Same rule as Title: reassigning the current visibility raises no event.
                    bool lastVisible = base.Visible;
                    base.Visible = value;
                    if (lastVisible != visible)
                        if (CustomPushButtonChangeHandler != null)
                            CustomPushButtonChangeHandler(this, ChangeType.Visible);
                }
            }
            public override Texture Icon
            {
                get { return base.Icon; }
                set
                {
                    // Unlike Title and Visible, icon changes are reported on every assignment,
                    // even when the same texture is set again.
                    base.Icon = value;
                    if (CustomPushButtonChangeHandler != null)
                        CustomPushButtonChangeHandler(this, ChangeType.Icon);
                }
            }
            public override Texture IconHover
            {
                get { return base.IconHover; }
                set
                {
                    base.IconHover = value;
                    if (CustomPushButtonChangeHandler != null)
                        CustomPushButtonChangeHandler(this, ChangeType.IconHover);
                }
            }
            public int Index { get { return index; } set { index = value; } }
            public HorizontalTaggedButtonStrip<TagType> Owner { get { return owner; } set { owner = value; } }
            public TagType Tag { get { return customTag; } set { customTag = value; } }
            public event OnCustomPushButtonChange CustomPushButtonChangeHandler;

            /// <summary>
            /// Stays -1 until the constructor assigns it; AddButton passes the list count, so it
            /// matches the button's slot in buttons.
            /// </summary>
            protected int index = -1;
            protected HorizontalTaggedButtonStrip<TagType> owner = null;
            protected TagType customTag;
        }

        // Member data
        protected Dictionary<ButtonTagType, CustomPushButton<ButtonTagType>> buttonByTagDictionary = new Dictionary<ButtonTagType, CustomPushButton<ButtonTagType>>();

        public HorizontalTaggedButtonStrip()
            : base()
        {
            fillFrame = false;
        }

        public PushButton AddButton(string title, ButtonTagType tag)
        {
            CustomPushButton<ButtonTagType> button = null;
            // Tags are unique: a tag already in the dictionary makes the method return null and
            // add nothing. A null tag would make Dictionary throw ArgumentNullException.
            if (buttonByTagDictionary.TryGetValue(tag, out button) == false)
            {
                // The index is taken before the Add below, so with two buttons present the new one
                // gets index 2 and lands at buttons[2].
                button = new CustomPushButton<ButtonTagType>(buttons.Count, this, tag);
                button.Title = title;
                SetButtonUp(button);
                // The handler is subscribed after the Title assignment above, so the initial title
                // raises no change event; needsLayout is set directly further down instead.
                button.CustomPushButtonChangeHandler += OnCustomPushButtonChange;
                buttons.Add(button);
                // Both width arrays are kept the same length as buttons. Continuing the example,
                // they grow to length 3, and the new desired-width slot is set to -1 instead of
                // the default 0.
                Array.Resize(ref buttonsDesiredWidth, buttons.Count);
                Array.Resize(ref buttonsActualWidth, buttons.Count);
                buttonsDesiredWidth[buttons.Count - 1] = -1;
                buttonByTagDictionary.Add(tag, button);
                needsLayout = true;
            }
            else
                button = null;

            return button;
        }

        protected void OnCustomPushButtonChange(CustomPushButton<ButtonTagType> sender,
            CustomPushButton<ButtonTagType>.ChangeType changeType)
        {
            // Every change type is treated the same way: the strip only marks itself for layout
            // and leaves the work to the inherited layout pass.
            needsLayout = true;
        }

        protected override void OnButtonClicked(int buttonIndex)
        {
            state = GUIElement.State.Active;
        }

        public PushButton LastClickedButton
        {
            get
            {
                PushButton button = null;
                // A negative index means no click is recorded, which gives null.
                if (lastClickedButtonIndex >= 0)
                    button = buttons[lastClickedButtonIndex];
                return button;
            }
            private set
            {
            }
        }

        public ButtonTagType LastClickedButtonTag
        {
            get
            {
                ButtonTagType tag = default(ButtonTagType);
                // With no recorded click the result is default(ButtonTagType), which can't be told
                // apart from a real tag equal to that default. The cast relies on the clicked
                // entry having been created by AddButton.
                if(lastClickedButtonIndex >= 0)
                {
                    CustomPushButton<ButtonTagType> button = (CustomPushButton<ButtonTagType>)buttons[lastClickedButtonIndex];
                    tag = button.Tag;
                }
                return tag;
            }
            private set
            {
            }
        }

        public PushButton GetButton(ButtonTagType tag)
        {
            CustomPushButton<ButtonTagType> button = null;
            // TryGetValue leaves button null when the tag is unknown, so callers get null rather
            // than an exception.
            buttonByTagDictionary.TryGetValue(tag, out button);
            return button;
        }

    }
