using UnityEngine;

namespace TeldeTix.Mobile {
	/// <summary>
	/// A push button that stays on or off; each press flips it. The From states last the pass in
	/// which the button flipped, so callers act on a change exactly once.
	/// </summary>
	public class ToggleButton : PushButton {
		public enum ToggleStateType {
			Off,
			FromOffToOn,
			On,
			FromOnToOff,
		}

		/// <summary>
		/// The icons the button shows for on and off.
		/// </summary>
		public enum Kind {
			Bulb,
			UpDown,
			LeftRight,
		}

		private ToggleStateType toggleState;
		private Kind buttonKind = Kind.Bulb;
		private bool toggleChangesBackground;

		public ToggleButton(bool initiallyOn)
		{
			toggleState = initiallyOn ? ToggleStateType.On : ToggleStateType.Off;
			UpdateLook();
		}

		public ToggleStateType ToggleState {
			get { return toggleState; }
			set {
				toggleState = value;
				UpdateLook();
			}
		}

		public Kind ButtonKind {
			get { return buttonKind; }
			set {
				buttonKind = value;
				UpdateLook();
			}
		}

		/// <summary>
		/// When set, the button shows its hover background while it is on.
		/// </summary>
		public bool ToggleChangesBackground {
			get { return toggleChangesBackground; }
			set {
				toggleChangesBackground = value;
				UpdateLook();
			}
		}

		private bool IsOn {
			get { return toggleState == ToggleStateType.On || toggleState == ToggleStateType.FromOffToOn; }
		}

		public void Toggle()
		{
			ToggleState = IsOn ? ToggleStateType.FromOnToOff : ToggleStateType.FromOffToOn;
		}

		protected override void PassOnGUI()
		{
			// A change seen in the previous pass settles now.
			if(toggleState == ToggleStateType.FromOffToOn)
				ToggleState = ToggleStateType.On;
			else if(toggleState == ToggleStateType.FromOnToOff)
				ToggleState = ToggleStateType.Off;

			base.PassOnGUI();

			if(state == State.Active)
				Toggle();
		}

		private void UpdateLook()
		{
			switch(buttonKind)
			{
				case Kind.UpDown:
					Icon = Resources.Load<Texture>(IsOn ? "Mobile/Textures/arrow_up" : "Mobile/Textures/arrow_down");
					break;
				case Kind.LeftRight:
					Icon = Resources.Load<Texture>(IsOn ? "Mobile/Textures/MMCaretLeft" : "Mobile/Textures/MMCaret");
					break;
				default:
					Icon = null;
					break;
			}
			style.normal.background = (toggleChangesBackground || buttonKind == Kind.Bulb) && IsOn ? selectedBackground : normalBackground;
		}
	}
}
