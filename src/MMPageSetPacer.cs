/*
 * Runs a page where a slider sets the seconds per breath, a centered label shows the value, and a
 * breathing demo below it animates at that speed. InitPage loads the user's range and last breath
 * time. LayoutPage places the slider, the units label, the demo and the button strip inside
 * mainBackgroundRect. PassOnGUIPage draws them on each GUI pass. SetSecondsPerBreath only raises
 * static flags, which the next PassOnGUIPage reads to rebuild the label rect and restart the demo.
 * SendSecondsPerBreath also stores the value on the active user and passes it to SVClient when
 * connected.
 */
using UnityEngine;

using TeldeTix;
using TeldeTix.Localization;
using TeldeTix.Mobile;

public class MMPageSetPacer : MMPageBase
{
	public enum PacerButtonEnum
	{
		Back,
		OptimizeBreathPacer,
		Count
	}

	HorizontalTaggedButtonStrip<PacerButtonEnum> pacerButtons = null;

	// Slider stuff
	static BreathingDemo breathingDemo = BreathingDemo.Instance();
	static float breathTime = 7.5f; // a slow demo speed.
	static string breathTimeText = "7.5";

	float sliderWidth = 300;
	float sliderHeight = 25;
	Rect  sliderRect = new Rect(0,0,0,0);
	/// <summary>
	/// These are defaults only; InitPage replaces both with the active user's limits before any
	/// layout happens.
	/// </summary>
	float sliderMin = 7.5f;	// 8 bpm.
	float sliderMax = 15.0f; // 4 bpm
	
	Rect  sliderLabelRect = new Rect(0,0,0,0);
	GUIStyle sliderLabelStyle = new GUIStyle();
	static bool refreshSliderLabel = false;

	string sliderLabelUnits = ActiveUser.instance.GetSecondsPerBreathLabel();
	Rect  sliderLabelUnitsRect = new Rect(0,0,0,0);
	GUIStyle sliderLabelUnitsStyle = new GUIStyle();

	static bool refreshBreathingSpeed = false;

	/// <summary>
	/// Updates shared state without touching the GUI, so it can be called from outside a GUI pass;
	/// the flags defer the label and demo work to the next PassOnGUIPage.
	/// </summary>
	public static void SetSecondsPerBreath( float secondsPerBreath )
	{
		Debug.Log( "MMPageSetPacer.SetSecondsPerBreath(" + secondsPerBreath + ")" );

		breathTime = secondsPerBreath;
		breathTimeText = ActiveUser.instance.GetBPMStringIfNeeded(breathTime);
		refreshSliderLabel = true;
		refreshBreathingSpeed = true;
	}

	public override void InitPage(MainMenuNav.MMPage page)
	{
		sliderMin = ActiveUser.instance.MinSecondsPerBreath;
		sliderMax = ActiveUser.instance.MaxSecondsPerBreath;

		pacerButtons = new HorizontalTaggedButtonStrip<PacerButtonEnum>();
		
		Texture btnLeftCaret = (Texture)Resources.Load("Mobile/Textures/MMCaretLeft");
		Texture btnLeftCaretHover = (Texture)Resources.Load("Mobile/Textures/MMCaretLeftOver");
		PushButton backButton = pacerButtons.AddButton("main menu", PacerButtonEnum.Back);
		backButton.Icon = btnLeftCaret;
		backButton.IconHover = btnLeftCaretHover;

		sliderLabelStyle.font = TeldeTix.Mobile.Calc.DefaultFontProvider.GetFont(TeldeTix.Screen.AdjustFontSize(24));
		sliderLabelUnitsStyle.font = TeldeTix.Mobile.Calc.DefaultFontProvider.GetFont(TeldeTix.Screen.AdjustFontSize(12));
		
		breathingDemo.SetBackgroundRender(false);
		
		SetSecondsPerBreath( ActiveUser.instance.BreathTime ); // from last session.
	}
	
	public override void LayoutPage()
	{
		string menuBarText = "Set the pacer to the breathing speed you would like to breathe at, then press \"main menu\" to return to the main menu.";
		MainMenuLayout.instance.SetLeftBarLabel(menuBarText);

		float bgRectLeft = mainBackgroundRect.x;
		float bgRectTop  = mainBackgroundRect.y;

		float sliderLeft = bgRectLeft + (mainBackgroundRect.width - sliderWidth) / 2.0f;
		
		// Puts the slider a quarter of the free height below the top, e.g. a height of 425 minus a
		// 25 slider leaves 400, giving an offset of 100.
		float sliderInterval = ( mainBackgroundRect.height - sliderHeight ) * 0.25f;
		float sliderTop = bgRectTop + sliderInterval;
		sliderRect = new Rect( sliderLeft, sliderTop, sliderWidth, sliderHeight );

		Vector2 labelUnitsSize = sliderLabelUnitsStyle.CalcSize( new GUIContent(sliderLabelUnits) );
		float sliderLabelUnitsLeft = bgRectLeft + (mainBackgroundRect.width - labelUnitsSize.x) / 2.0f;
		// The units label sits 10 pixels above the slider, and the value label in PassOnGUIPage
		// stacks directly above the units label.
		float sliderLabelUnitsTop = sliderRect.y - labelUnitsSize.y - 10;
		sliderLabelUnitsRect = new Rect( sliderLabelUnitsLeft, sliderLabelUnitsTop, labelUnitsSize.x, labelUnitsSize.y );

		float demoTop = sliderRect.y + sliderRect.height;
		Rect aDemoLayoutRect = new Rect( mainBackgroundRect.x, demoTop, mainBackgroundRect.width, mainBackgroundRect.y + mainBackgroundRect.height - demoTop );
		breathingDemo.SizeInRect( aDemoLayoutRect, 1.0f, 1.0f );
		
		Rect demoRect = breathingDemo.AnimRect;
		// The button strip fills the space from the bottom of the demo animation down to the
		// bottom of the background.
		demoRect.y += demoRect.height;
		demoRect.height = mainBackgroundRect.y + mainBackgroundRect.height - demoRect.y;
		pacerButtons.Frame = demoRect;

		// The value label's rect depends on sliderLabelUnitsRect, so it must be rebuilt after
		// every layout.
		refreshSliderLabel = true;
	}
	
	public override void PassOnGUIPage()
	{
		TeldeTix.Mobile.GUIElement.State ret = pacerButtons.OnGUI();
		if (ret == TeldeTix.Mobile.GUIElement.State.Active)
		{
			if (pacerButtons.LastClickedButton != null)
			{
				PacerButtonClicked (pacerButtons.LastClickedButtonTag);
			}
		}
		
		// Slider stuff
		// Slider -- beats per minute.
		float sliderNewVal = GUI.HorizontalSlider( sliderRect, breathTime, sliderMin, sliderMax ); // Min 7.5s ~ 8BPM max 15 = 4BPM

		// The slider is redrawn at breathTime on each pass, so a drag that rounds back to the
		// current value sends nothing and snaps back.
		if ( sliderNewVal != breathTime )
		{
			Debug.Log( "newSliderVal: " + sliderNewVal + ", breathTime: " + breathTime  );
			
			float roundedSliderVal = TeldeTix.Mobile.Calc.RoundTenthsToHalf( sliderNewVal );
			if ( roundedSliderVal != breathTime ) { // Round to nearest quantum.
				SendSecondsPerBreath( roundedSliderVal );
			}
		}

		if ( refreshSliderLabel )
		{
			
			Vector2 labelSize = sliderLabelStyle.CalcSize( new GUIContent(breathTimeText) );
			float sliderLabelLeft = mainBackgroundRect.x + (mainBackgroundRect.width  - labelSize.x) / 2.0f;
			float sliderLabelTop = sliderLabelUnitsRect.y - labelSize.y;
			
			sliderLabelRect = new Rect( sliderLabelLeft, sliderLabelTop, labelSize.x, labelSize.y );
			refreshSliderLabel = false;	
		}
		GUI.Label( sliderLabelUnitsRect, sliderLabelUnits, sliderLabelUnitsStyle );
		GUI.Label( sliderLabelRect, breathTimeText, sliderLabelStyle );

		if ( refreshBreathingSpeed ) {
			breathingDemo.Init( breathTime );
			refreshBreathingSpeed = false;
		}

		// Breathing demo
		breathingDemo.Render();
	}
	
	// This will send the breathe rate to the server via an SVClient message.
	public void SendSecondsPerBreath( float secondsPerBreath )
	{
		Debug.Log( "SendSecondsPerBreath: " + secondsPerBreath );

		SetSecondsPerBreath( secondsPerBreath );
		ActiveUser.instance.BreathTime = secondsPerBreath;
		
		// When no server is connected, the value is still kept locally on ActiveUser.
		if ( (SVClient.instance != null) && (SVClient.instance.IsConnected()) )
		{
			SVClient.instance.SVSetBreathTime( breathTime, 1 );
		}
	}

	private void PacerButtonClicked (PacerButtonEnum button)
	{
		switch (button)
		{
		case PacerButtonEnum.Back:
			MainMenuNav.instance.Open (MainMenuNav.MMPage.MainMenu);
			break;
		}
	}
}
