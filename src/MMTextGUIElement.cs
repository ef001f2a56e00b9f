using UnityEngine;

using TeldeTix;
using TeldeTix.Localization;
using TeldeTix.Mobile;

/// <summary>
/// A GUIElement that has a text and caption member. Defaults to the empty string.
/// </summary>
public abstract class MMTextGUIElement : TeldeTix.Mobile.GUIElement
{
	/// <summary>
	/// The <see cref="TeldeTix.Localization.String"/> displayed in this element's main text area.
	/// </summary>
	protected TeldeTix.Localization.String text = (TeldeTix.Localization.String)string.Empty;
	/// <summary>
	/// The <see cref="TeldeTix.Localization.String"/> displayed in this element's small caption area.
	/// </summary>
	protected TeldeTix.Localization.String caption = (TeldeTix.Localization.String)string.Empty;
	
		/// <summary>
		/// Gets or sets the value of this element's <see cref="TeldeTix.Localization.String"/> <see cref="text"/> member.
		/// </summary>
		/// <value>The value of the text member.</value>
		public virtual string Text {
			get { return this.text.RawValue; }
			set
			{
				// Setting an equal value leaves needsLayout untouched; subclasses rely on that
				// flag to tell a real change from a repeat.
				if ( this.text != value )
				{
					this.text = value;
					this.needsLayout = true;
				}
			}
		}
		
		/// <summary>
		/// Gets or sets this element's <see cref="TeldeTix.Localization.String"/> <see cref="caption"/> member.
		/// </summary>
		/// <value>The value of the caption member.</value>
		public virtual string Caption {
			get { return this.caption.RawValue; }
			set
			{
				if ( this.caption != value )
				{
					this.caption = value;
					this.needsLayout = true;
				}
			}
		}

	/// <summary>
	/// Creates a new <see cref="MMTextGUIElement"/>.
	/// </summary>
	protected MMTextGUIElement() {}
}
