using UnityEngine;

using TeldeTix;
using TeldeTix.Localization;
using TeldeTix.Mobile;

public class MMReviewNavigationBar : MMHorizontalNavBar {

	public enum ButtonEnum
	{
		ClinicalView,
		/// <summary>
		/// The order here must match buttonTitles; button indices are these values offset by
		/// dummyButtonCount.
		/// </summary>
		SaveScreenshot,
		Back,

		Count
	}

	protected const int dummyButtonCount = 1;
	protected ButtonEnum lastClickedButton = ButtonEnum.Count;

	protected static readonly string[] buttonTitles = {
		"clinical view",
		"save",
		"back"
	};

	/// <summary>
	/// Prepends dummyButtonCount placeholder titles; for example, 3 titles give 4 entries, with
	/// "dummy" at index 0 and "clinical view" at index 1.
	/// </summary>
	protected static string[] GetButtonTitles() {
		string[] ButtonTitles = buttonTitles;

		ButtonTitles = new string[buttonTitles.Length + dummyButtonCount];
		for ( int i = 0; i < ButtonTitles.Length; i++ ) {
			if ( i < dummyButtonCount ) { // "dummy" buttons, invisible; they're here to fool a widget that needs a small mimimum width.
				ButtonTitles[i] = "dummy";
			}
			else
			{
				ButtonTitles[i] = buttonTitles[i-dummyButtonCount];
			}
		}

		return ButtonTitles;
	}

	public MMReviewNavigationBar ()
		: base (GetButtonTitles (), true)
	{
		for ( int i = 0; i < this.buttons.Count; i++ ) {

			if ( i < dummyButtonCount ) { // "dummy" buttons, invisible; they're here to fool a widget that needs a small mimimum width.
				this.buttons[i].Visible = false;
			}
			else
			{
				this.buttons[i].FontSize = TeldeTix.Screen.AdjustFontSize( 28 );
			}

		}
		PushButton saveBtn = this.buttons[(int)ButtonEnum.SaveScreenshot+dummyButtonCount];
		saveBtn.Icon = (Texture)ResourceLoader.Instance.Get("gui/save_screenshot");
		saveBtn.IconHover = saveBtn.Icon;
		// The save button is built with its icon but starts hidden; nothing in this class shows it
		// again.
		saveBtn.Visible = false;
	}
	
	/// <summary>
	/// Gets the last clicked button on this nav object.
	/// </summary>
	/// <value>The last clicked button.</value>
	public MMReviewNavigationBar.ButtonEnum LastClickedButton {
		get { return this.lastClickedButton; }
	}
	
	/// <summary>
	/// This method is called when a button on this nav object is clicked.
	/// </summary>
	/// <param name='buttonIndex'>Button index.</param>
	protected override void OnButtonClicked(int buttonIndex)
	{
		// Removes the dummy offset so the index maps back onto ButtonEnum; the dummy itself is
		// invisible and should not reach here.
		this.lastClickedButton = (ButtonEnum)(buttonIndex - dummyButtonCount );
		switch (this.lastClickedButton)
		{

		case ButtonEnum.SaveScreenshot:
			break;

		case ButtonEnum.Back:
			break;
		}
	}
	
	/// <summary>
	/// This method is called every frame during this nav object's OnGUI method.
	/// </summary>
	protected override void PassOnGUI ()
	{
		// Only writes and flags a relayout when visibility actually changes, so the bar is not
		// laid out again every frame. "Multi" shows it too: its back returns to the main menu.
		if ( this.buttons[(int)ButtonEnum.Back+dummyButtonCount].Visible != !MainMenuNav.instance.userPage ) { // enable Back if it's not a control button return.
			this.buttons[(int)ButtonEnum.Back+dummyButtonCount].Visible = !MainMenuNav.instance.userPage;
			this.needsLayout = true;
		}

		// Show the clinical view button only when more info is available:
		PushButton clinicalViewBtn = this.buttons[(int)ButtonEnum.ClinicalView+dummyButtonCount];
		// Clinical view needs both the more-info mode and at least one summary in the current set.
		bool clinicalViewEnabled = SessionReview.IsMoreInfoEnabled() && (SessionReview.GetCurrentSummarySetSize() > 0);

		if ( clinicalViewBtn.Visible != clinicalViewEnabled ) {
			clinicalViewBtn.Visible = clinicalViewEnabled;
			this.needsLayout = true;
		}

		base.PassOnGUI();
	}
}
