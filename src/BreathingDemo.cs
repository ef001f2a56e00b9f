#if (UNITY_IPHONE)
using Eppy;
#endif
using UnityEngine;
using TeldeTix;
using TeldeTix.Mobile;
using Calc = TeldeTix.Mobile.Calc;


public class BreathingDemo {

	private FilmStripMultiple anim = new FilmStripMultiple(); //this gets displayed
	
	public static BreathingDemo instance;	
	private float breathTime; //how long is one breath?
	private float inTime; //aka pacer seconds: how long should the pacer inhale?
	private float holdInTime;//* how long should the pacer hold the breath in
	private float outTime; //* how long should it exhale?
	private float holdOutTime; //* how long should it hold the breath away
	private bool init = false;
	private float outInRatio = 1.5f; //this might get tweaked so we'll define it here (inhale:exhale) 
	private float holdInPercent = .1f; //10% of each breath for a hold
	private float holdOutPercent = .1f; //10% of each breath for a hold

	//this determines how/when the animation gets drawn
	private Rect animRect = new Rect(10f, 10f, 433f, 343f); //default rect
	private float originalWidth = 433f; // for now at least, all animations are 433x 343
	private float originalHeight = 343f;

	public bool IsInit() { return init; }
		
	private BreathingDemo() { Debug.Log("BreathingDemo() ctor"); }

	//create the singleton
	public static BreathingDemo Instance ()	{
		if (instance == null) {
			instance = new BreathingDemo ();			
		}			
		return instance;
	}
	
	//inits and calls play
	public void Init(float secondsPerBreath) {
		if (!init || secondsPerBreath != breathTime) { 
			init = true; 
			anim.Init(2, true); 
			SetSecondsPerBreath(secondsPerBreath); //this calls CalculateBreathTimes()
			SetRect(animRect);
			anim.Play();
			Debug.Log("BreathingDemo.Init("+ secondsPerBreath+")");
		} else {
			Play();
		}
	}

	public void Pause() { anim.Pause(); }
	public void Play() { anim.Play(); SyncPacer(); }
		
	public void SetRect(Rect theRect) { animRect = theRect; anim.SetRect(animRect); }
	public Rect AnimRect { get { return animRect; } set { animRect = value; anim.SetRect(animRect); } }
		
	public void SizeInRect(Rect inRect, float percentWidth, float percentHeight) {
		float originalProportions = originalWidth/originalHeight;
		Rect tempRect = Calc.SizeRectInRect(inRect, percentWidth, percentHeight, Calc.Align.CenterCenter, new Vector2(0f, 0f), originalProportions, true);
		if (tempRect.height > originalHeight || tempRect.width > originalWidth) {
			tempRect.height = originalHeight;
			tempRect.width = originalWidth;
			Calc.AlignRectInRect(tempRect, inRect, Calc.Align.CenterCenter, new Vector2(0f, 0f), true);
		}
		tempRect.x=inRect.x+((inRect.width-tempRect.width)/2); 
		SetRect(tempRect);
	}

	public float GetOriginalProportions() { return originalWidth/originalHeight; }

	//render
	public void Render() { 
		if (init) { bool wrap = anim.Render(); if (wrap) SyncPacer(); }
	}

	//set if the breathing anim animates without player visible
	public void SetBackgroundRender(bool bg) {
		anim.SetBackgroundRender(bg);
	}

	public void RenderSyncToPacer(float pacer) { anim.RenderPercent(pacer); }
	
	public void SetSecondsPerBreath(float secondsPerBreath) {
		if (breathTime != secondsPerBreath) { breathTime = secondsPerBreath; CalculateBreathTimes(); } else { SyncPacer(); }
	}
		
	//this sends the current pacer position, from 0-1, to the connected client
	public void SyncPacer() {
		if (SVClient.instance != null && SVClient.instance.IsConnected()) {
			SVClient.instance.SVSetBreathPercent(anim.GetPercent());
		}
	}
	
	//this is mostly called internally via SetSecondsPerBreath()
	public void CalculateBreathTimes() {
		holdInTime = holdInPercent * breathTime;
		holdOutTime = holdOutPercent *  breathTime;
		float tempTime = breathTime - holdInTime - holdOutTime;
		outTime = tempTime*outInRatio/(outInRatio+1);
		inTime = tempTime - outTime;
		anim.SetFilmStrip(0, "filmstrips/Breathing", "b", 4, 1, 50, 15f, inTime);
		anim.SetFilmStripPauseAtEnd(0, holdInTime);
		anim.SetFilmStrip(1, "filmstrips/Breathing", "b", 4, 100, 150, 15f, outTime);
		anim.SetFilmStripPauseAtEnd(1, holdOutTime);
		anim.Stop();
		anim.Play();
		SyncPacer();
	}
}
