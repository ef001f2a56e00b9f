using UnityEngine;
using TeldeTix.Localization;

namespace TeldeTix.Mobile {
	/// <summary>
	///	A gui element which might be layed out manually using the Layout() function.<br/>
	///	WARNING: Do not use this class directly, only inherit from it!
	/// </summary>
	public abstract class GUIElement {

		/// <summary>
		/// Per frame: Hover while the pointer is inside, Active on the release that counts as a
		/// press, Leave once on the frame after the pointer exits, and Normal otherwise.
		/// </summary>
		public enum State {
			None,
			Normal,
			Hover,
			Leave,
			Active,
		}

		protected bool autoFitsByHeight;
		protected bool autoFitsByWidth;
		
		protected Rect frame = new Rect(0f, 0f, 0f, 0f);
		protected Rect bounds = new Rect(0f, 0f, 0f, 0f);
		protected object tag;
		protected State state = State.Normal;
		protected bool needsLayout = true;
		protected bool visible = true;
		protected bool enabled = true;
		protected bool layoutChangesBounds = false;
		protected bool acceptsUserInput = true;
		
		// Internal
		private EventType? prevMouseDownUpEvent;

		/// <summary>
		/// Computes the size that this GUIElement would need to halt.
		/// </summary>
		/// <param name='size'>
		/// A suggestion. No guarantee is made that the size returned from this function will fit into the given size.
		/// </param>
		public abstract Vector2 GetSizeThatFits(Vector2 size);

		/// <summary>
		///	This method gets called automatically by the properties which change the layout<br/>
		///	WARNING: This method may get called as often as the element is drawn on the screen
		/// </summary>
		protected abstract void Layout();

		protected GUIElement()
		{
		}
		
		/// <summary>
		///	Lets you draw the element and returns the current GUIElement state<br/>
		///	WARNING: This method must only be called between OnGUI()
		/// </summary>
		public State OnGUI()
		{
			Event currentEvent = Event.current;
			
			if(!visible)
			{
				// Forgets the last press or release so a hidden element does not carry it over
				// when it is shown again.
				prevMouseDownUpEvent = null;		// invalidate
				return State.None;
			}
			
			if(needsLayout)	// we only do magic if we need our layout to be redone
			{
				this.Layout();
				this.needsLayout = false;
			}
			
			// A frame with zero or negative height uses the laid-out height so the group still has
			// a clip area.
			Rect screenBounds = frame;
			
			// set height to the computed height, since we don't set it manually!
			if(screenBounds.height <= 0)
			{
				screenBounds.height = bounds.height;
			}
			
			Vector2 mousePosition = currentEvent.mousePosition;

			// Uses bounds inside frame, so the hit area is the laid-out size and not the requested
			// frame.
			bool isInside = GUI.enabled
					&& acceptsUserInput
					&& mousePosition.x >= frame.x + bounds.x
					&& mousePosition.x <= frame.x + bounds.x + bounds.width
					&& mousePosition.y >= frame.y + bounds.y
					&& mousePosition.y <= frame.y + bounds.y + bounds.height;
			
			if(Screen.Input.TouchSupported)
			{
				// we can rely on the event frequency when we run on a device
				if(RespondsToEvent(currentEvent))
				{
					if(isInside)
					{
						// On touch, an Active state survives until the finger lifts, so a release
						// is not turned back into Hover.
						if(state != State.Active)
							state = State.Hover;
					}
					else if(state == State.Hover || state == State.Active)
						state = State.Leave;
					else
						state = State.Normal;
				}
				else
				{
					// Touch events give no hover between touches: a Hover that gets no release
					// event becomes Active, and Active then becomes Leave.
					if(state == State.Hover)
						state = State.Active;
					else if(state == State.Active)
						state = State.Leave;
					else
						state = State.Normal;
				}				
			}
			else
			{
				// we have to keep state when running with the mouse
				if(isInside)
				{
					if(RespondsToEvent(currentEvent))
					{
						state = State.Active;
					}
					else
						state = State.Hover;
					
					if(currentEvent.type == EventType.MouseDown || currentEvent.type == EventType.MouseUp)
						prevMouseDownUpEvent = currentEvent.type;
				}
				else
				{
					// Only mouse events clear the stored press, so repaint and layout events
					// outside keep it.
					if(currentEvent.isMouse)
						prevMouseDownUpEvent = null;
					
					if(state == State.Hover)
						state = State.Leave;
					else
						state = State.Normal;
				}
			}
			
			GUI.BeginGroup(screenBounds);
			Vector2 previousMousePosition = currentEvent.mousePosition;
			if(!acceptsUserInput)
			{
				// Moves the mouse far away while the element draws, so its IMGUI controls see no
				// hover or click; the real position is put back right after.
				currentEvent.mousePosition = new Vector2(float.MaxValue, float.MaxValue);
			}
			this.PassOnGUI();
			if(!acceptsUserInput)
			{
				currentEvent.mousePosition = previousMousePosition;
			}
			GUI.EndGroup();
			
			return state;
		}
		
		/// <summary>
		/// This function gives PassOnGUI the chance to do anything before
		/// the render call of Unity.
		/// </summary>
		protected virtual void PassOnPostRender()
		{
		}
		
		/// <summary>
		/// Check whether we are accepting the current Event as input.
		/// Normally (without mobile touch device) we accept it when mouse has pressed and released the left mouse button.
		/// </summary>
		/// <param name="e">Event Input</param>
		/// <returns></returns>
		public static bool RespondsToEvent(Event e)
		{
			// Only a left-button release counts, so a press made inside and dragged out never
			// triggers.
			return e.isMouse && e.button == 0 && e.type == EventType.MouseUp;
		}

		protected abstract void PassOnGUI();

		/// <summary>
		///	Bounds of this GUIElement relative to the screen
		/// </summary>
		public Rect Bounds {
			get {
				if(layoutChangesBounds)
				{
					if(needsLayout)
					{
						Layout();
						needsLayout = false;
					}
				}
				return bounds;
			}
			private set {}
		}
		
		/// <summary>
		/// Position and size which this element should have. Actual bounds depend on the implementation and are
		/// usually relative to the size here.
		/// </summary>
		public Rect Frame {
			get {
				return frame;
			}
			set {
				frame = value;
				
				// Bounds take the new size right away; Layout can later replace it with the fitted
				// size.
				bounds.width = frame.width;
				bounds.height = frame.height;
				needsLayout = true;
			}
		}
		
		/// <summary>
		/// Initally the size of the element is set to the smallest size to fit the
		/// content. If set to false, with the width of the frame, the rendering
		/// will automatically be scaled down if necessary.
		/// </summary>		
		public virtual bool AutoFitsByHeight {
			get {
				return autoFitsByHeight;
			}
			set {
				if(autoFitsByHeight != value) {
					autoFitsByHeight = value;
					needsLayout = true;					
				}
			}
		}
		
		/// <summary>
		/// Initally the size of the element is set to the smallest size to fit the
		/// content. If set to false, with the width of the frame, the rendering
		/// will automatically be scaled down if necessary.
		/// </summary>		
		public virtual bool AutoFitsByWidth {
			get {
				return autoFitsByWidth;
			}
			set {
				if(autoFitsByWidth != value) {
					autoFitsByWidth = value;
					needsLayout = true;
				}
			}
		}

		/// <summary>
		/// Sets and retrieves if an element is visible or not.
		/// </summary>
		public virtual bool Visible {
			get {
				return visible;
			}
			set {
				// A layout is only requested on a hidden-to-visible change, because changes made
				// while hidden still set needsLayout themselves.
				if(!visible) {
					if(value) {
						needsLayout = true;	// changing to visible means we need a layout
					}
				}
				visible = value;				
			}
		}

		/// <summary>
		/// Stores a Tag for quick association of extra information. Similar to the Windows Forms Tag Property
		/// </summary>
		public object Tag {
			get {
				return tag;
			}
			set {
				tag = value;
			}
		}

		/// <summary>
		/// Sets and retrieves if an element is enabled or not.
		/// </summary>
		public bool Enabled {
			get {
				return enabled;
			}
			set {
				enabled = value;
			}
		}
		
		/// <summary>
		/// True if an element has not layed itself out since the last change.
		/// </summary>
		public bool NeedsLayout {
			get {
				return needsLayout;
			}
			private set {}
		}
		
		/// <summary>
		/// Gets or sets whether an element accepts mouse input. If an element is interactive,
		/// set this to false to prevent transparent element from accepting input.
		/// </summary>
		public virtual bool AcceptsUserInput {
			get {
				return acceptsUserInput;
			}
			set {
				acceptsUserInput = value;
			}
		}

		/// <summary>
		/// Returns whether there's any content at all. For instance, an empty label will return false.
		/// </summary>
		public virtual bool HasContent {
			get {
				// by default, there is always content
				return true;
			}
		}
	}
}
