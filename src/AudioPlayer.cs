/*
 * Drives a Unity AudioSource on the same GameObject and draws an immediate-mode control bar for
 * it: play/pause, stop, a seek slider with a time label, mute and volume. Init must run first to
 * find or add the source and load the button images. Build then lays out the rectangles and
 * styles, and PassOnGUI is called on every GUI pass to draw the bar, handle clicks and poll clips
 * that are still loading. Playback intent lives in the state field rather than in the source, so
 * commands given before a clip is ready are applied by Synchronize once it is. Pauses from callers
 * (Pause/Resume) and from the bar's own buttons are tracked separately, so neither side's resume
 * cancels the other's pause.
 */
using UnityEngine;

using System;


/// <summary>
/// A simple audio player with playlist management capabilities. Plays from the selected timeslice on a given AudioSource.
/// </summary>
public class AudioPlayer : MonoBehaviour
{
	/// <summary>
	/// Found or added by Init; every member except IsReadyToPlay uses it without a null check, so
	/// Init has to run first.
	/// </summary>
	private AudioSource audioPlayerSource;
	/// <summary>
	/// Bar rectangle set by Build, with its height forced to the button height and its y moved down
	/// by the 2-pixel gap.
	/// </summary>
	private Rect rect;
    private Texture2D background;
	/// <summary>
	/// Playback position in seconds. While Stopped it is the slider's free value and becomes the
	/// start point of the next play; otherwise PassOnGUI overwrites it with the source's time on
	/// each pass. Stop resets it to 0.
	/// </summary>
	private float seekSliderPosition;
	private	bool muted;

	public GUIStyle sliderStyle;
	public GUIStyle seekSliderThumbStyle;
	private GUIStyle volumeSliderThumbStyle;
	
	/// <summary>
	/// Optional source of the clip; while it is set and no clip is assigned, PassOnGUI polls its
	/// current entry on each pass.
	/// </summary>
	private Playlist<AudioClip> playList;
	/// <summary>
	/// Internal means paused by the bar's own pause button, External means paused by a call to
	/// Pause, and PausedBothWays holds both; each kind of resume removes only its own kind.
	/// Example: the user pauses (PausedInternally), a caller calls Pause (PausedBothWays), then
	/// Resume leaves PausedInternally, so the audio stays paused until the user presses play.
	/// </summary>
	private enum State
	{
		Stopped,
		Playing,
		PausedInternally,
		PausedExternally,
		PausedBothWays,
	};
	private State state;
	/// <summary>
	/// True when a loaded clip was not yet ready; PassOnGUI clears it and calls Synchronize once
	/// the clip becomes ready.
	/// </summary>
	private bool waitingForClip = false;
	
	private Rect playButtonRect = new Rect(0,0,0,0);
	private Rect stopButtonRect = new Rect(0,0,0,0);
	private TeldeTix.Mobile.RollButton playButton = new TeldeTix.Mobile.RollButton();
	private TeldeTix.Mobile.RollButton pauseButton = new TeldeTix.Mobile.RollButton();
	private TeldeTix.Mobile.RollButton stopButton = new TeldeTix.Mobile.RollButton();
	
	private TeldeTix.Mobile.RollButton muteButton = new TeldeTix.Mobile.RollButton();
	private TeldeTix.Mobile.RollButton muteButtonMuted = new TeldeTix.Mobile.RollButton();
	
	private Rect muteButtonRect = new Rect(0,0,0,0);
	private Rect seekSliderRect = new Rect(0,0,0,0);
	private Rect volumeSliderRect = new Rect(0,0,0,0);
	private Rect seekSliderAreaRect = new Rect(0,0,0,0);
	private Rect volumeSliderAreaRect = new Rect(0,0,0,0);
	
	private float volumeSliderPosition = 1.0f;
	/// <summary>
	/// Volume restored on leaving mute; captured by Mute(true).
	/// </summary>
	private float unmutedVolume = 1.0f;

	private GUIStyle timeStyle = new GUIStyle();
	private Rect timeRect = new Rect(0,0,0,0);

    public AudioPlayer()
    {
    }

	public void Init()
	{
		Debug.Log("Creating Audio Player");
		
        // Reuses an AudioSource already on this GameObject and adds one only when none exists.
        this.audioPlayerSource = (AudioSource)gameObject.GetComponent("AudioSource");
        if (this.audioPlayerSource == null)
        {
        	this.audioPlayerSource = (AudioSource) gameObject.AddComponent("AudioSource");
        }
		
		this.audioPlayerSource.volume = 1.0f;
		this.audioPlayerSource.playOnAwake = false;
		// With looping off the source stops at the end of the clip, and PassOnGUI detects the end
		// through isPlaying.
		this.audioPlayerSource.loop = false;

		muteButton.Init(TeldeTix.Mobile.RollButton.Type.Default,string.Empty);
		muteButton.SetImages("gui/AudioCtrl/AudioCtrlMuteOff","gui/AudioCtrl/AudioCtrlMuteOffOver",false);
		
		muteButtonMuted.Init(TeldeTix.Mobile.RollButton.Type.Default,string.Empty);
		muteButtonMuted.SetImages("gui/AudioCtrl/AudioCtrlMuteOn","gui/AudioCtrl/AudioCtrlMuteOnOver",false);
		
		playButton.Init(TeldeTix.Mobile.RollButton.Type.Default,string.Empty);
		playButton.SetImages("gui/AudioCtrl/AudioCtrlPlay","gui/AudioCtrl/AudioCtrlPlayOver",false);
		
		stopButton.Init(TeldeTix.Mobile.RollButton.Type.Default,string.Empty);
		stopButton.SetImages("gui/AudioCtrl/AudioCtrlStop","gui/AudioCtrl/AudioCtrlStopOver",false);
		
		pauseButton.Init(TeldeTix.Mobile.RollButton.Type.Default,string.Empty);
		pauseButton.SetImages("gui/AudioCtrl/AudioCtrlPause","gui/AudioCtrl/AudioCtrlPauseOver",false);
		
		background = (Texture2D)ResourceLoader.Instance.Get("gui/AudioCtrl/AudioCtrlBarBackground");
		
		seekSliderPosition = 0.0f;
		playList = null;
		state = State.Stopped;
		
		volumeSliderPosition = audioPlayerSource.volume;
		unmutedVolume = volumeSliderPosition;
		
		muted = false;
    }

    void Start ()
    {
    }

	/// <summary>
	/// Pushes the logical state onto the source, but only once the clip is present and ready, so
	/// callers can invoke it unconditionally. For any paused state the source is started, paused at
	/// once and given the seek time, so a later Play continues from seekSliderPosition.
	/// </summary>
	private void Synchronize()
	{
		if (audioPlayerSource.clip == null || audioPlayerSource.clip.isReadyToPlay == false)
		{
			return;
		}
		
		if (state == State.Stopped)
		{
			audioPlayerSource.Stop();
		}
		else if (state == State.Playing)
		{
			audioPlayerSource.Play();
			audioPlayerSource.time = seekSliderPosition;
		}
		else
		{
			audioPlayerSource.Play();
			audioPlayerSource.Pause();
			audioPlayerSource.time = seekSliderPosition;
		}
	}

	/// <summary>
	/// Stop runs while the old clip is still assigned, so the source is actually stopped and the
	/// state and position are reset before the clip and playlist are dropped.
	/// </summary>
	public void Unload()
	{
		Stop();
		audioPlayerSource.clip = null;
		waitingForClip = false;
		playList = null;
	}
	
	public void LoadFile(string audioFile)
	{
		Unload();
		
		Debug.Log ("Audio Player loading: " + audioFile);
        this.audioPlayerSource.clip = (AudioClip)Resources.Load(audioFile);
		// A missing resource leaves the clip null and waitingForClip false, and PassOnGUI then
		// draws nothing.
		waitingForClip = audioPlayerSource.clip != null && !audioPlayerSource.clip.isReadyToPlay;
	}
	
	public void LoadClip(AudioClip ac)
	{
		Unload();
		
		audioPlayerSource.clip = ac;
		waitingForClip = ac != null && !ac.isReadyToPlay;
	}
	
	/// <summary>
	/// The current entry's clip is assigned at once only when the entry reports Ready; otherwise
	/// PassOnGUI assigns it later, once the entry is Ready and its clip isReadyToPlay.
	/// </summary>
	public void LoadPlayList( Playlist<AudioClip> list)
	{
		Unload();
		playList = list;
		if (playList != null && playList.CurrentEntry.Ready == true)
		{
			audioPlayerSource.clip = playList.CurrentEntry.Clip;
		}
	}
	
	/// <summary>
	/// Caller-side pause. From Playing it pauses the source (if the clip is ready) and marks
	/// PausedExternally; from PausedInternally it adds the external pause; in any other state it
	/// does nothing.
	/// </summary>
	public void Pause()
	{
		if (state == State.Playing)
		{
			if (audioPlayerSource.clip != null && audioPlayerSource.clip.isReadyToPlay == true)
			{
				audioPlayerSource.Pause();
			}
			state = State.PausedExternally;
		}
		else if (state == State.PausedInternally)
		{
			state = State.PausedBothWays;
		}
	}
	
	/// <summary>
	/// Removes only the caller's pause: PausedExternally starts playing again, and PausedBothWays
	/// drops to PausedInternally so the bar's pause still holds.
	/// </summary>
	public void Resume()
	{
		if (state == State.PausedExternally)
		{
			if (audioPlayerSource.clip != null && audioPlayerSource.clip.isReadyToPlay == true)
			{
				audioPlayerSource.Play();
			}
			state = State.Playing;
		}
		else if (state == State.PausedBothWays)
		{
			state = State.PausedInternally;
		}
	}

	/// <summary>
	/// Counterpart of Resume for the bar's own pause.
	/// </summary>
	private void InternalResume()
	{
		if (state == State.PausedInternally)
		{
			if (audioPlayerSource.clip != null && audioPlayerSource.clip.isReadyToPlay == true)
			{
				audioPlayerSource.Play();
			}
			state = State.Playing;
		}
		else if (state == State.PausedBothWays)
		{
			state = State.PausedExternally;
		}
	}
	
	/// <summary>
	/// Counterpart of Pause for the bar's pause button, which PassOnGUI calls.
	/// </summary>
	private void InternalPause()
	{
		if (state == State.Playing)
		{
			if (audioPlayerSource.clip != null && audioPlayerSource.clip.isReadyToPlay == true)
			{
				audioPlayerSource.Pause();
			}
			state = State.PausedInternally;
		}
		else if (state == State.PausedExternally)
		{
			state = State.PausedBothWays;
		}
	}
	
	/// <summary>
	/// Caller-side play, which never overrides the bar's pause: PausedInternally returns unchanged,
	/// and PausedBothWays only loses its external pause. From Stopped or PausedExternally it starts
	/// the source at seekSliderPosition when the clip is ready; otherwise only the state becomes
	/// Playing, and Synchronize applies it later.
	/// </summary>
	public void Play()
	{
		if (state == State.Playing)
		{
			return;
		}
		
		if (state == State.PausedInternally)
		{
			return;
		}
		
		if (state == State.PausedBothWays)
		{
			state = State.PausedInternally;
			return;
		}
		
		if (audioPlayerSource.clip != null && audioPlayerSource.clip.isReadyToPlay == true)
		{
			audioPlayerSource.Play();
			
			audioPlayerSource.time = seekSliderPosition;
		}
		state = State.Playing;
	}
	
	/// <summary>
	/// Play as pressed on the bar: the same logic as Play with the two pause kinds swapped, so it
	/// does not override a caller's pause.
	/// </summary>
	private void InternalPlay()
	{
		if (state == State.Playing)
		{
			return;
		}
		
		if (state == State.PausedExternally)
		{
			return;
		}
		
		if (state == State.PausedBothWays)
		{
			state = State.PausedExternally;
			return;
		}
		
		if (audioPlayerSource.clip != null && audioPlayerSource.clip.isReadyToPlay == true)
		{
			audioPlayerSource.Play();
			
			audioPlayerSource.time = seekSliderPosition;
		}
		state = State.Playing;
	}

	public void Stop()
	{		
		// The position is reset to 0 even when already Stopped, so pressing stop rewinds the seek
		// slider; stopping also clears both kinds of pause.
		if (state == State.Stopped)
		{
			seekSliderPosition = 0.0f;
			return;
		}
		
		seekSliderPosition = 0.0f;		
		if (audioPlayerSource.clip != null && audioPlayerSource.clip.isReadyToPlay == true)
		{
			audioPlayerSource.Stop();
		}
		
		state = State.Stopped;
	}
	
	/// <summary>
	/// A repeated call with the same value returns early, so a second mute cannot overwrite
	/// unmutedVolume with 0. Example: at volume 0.7, Mute(true) stores 0.7 and sets 0, and
	/// Mute(false) restores 0.7; the volume slider is then moved to match.
	/// </summary>
	public void Mute( bool mute )
	{
		if (muted == mute)
		{
			return;
		}
		
		muted = mute;
		
		if (muted)
		{
			unmutedVolume = audioPlayerSource.volume;
			audioPlayerSource.volume = 0.0f;
		}
		else
		{
			audioPlayerSource.volume = unmutedVolume;
		}
		
		volumeSliderPosition = audioPlayerSource.volume;
	}
	
	public void BuildStandardLocation(Rect imageArea)
	{
		// Moving y down by the height puts the bar's top at the image area's bottom edge.
		imageArea.y += imageArea.height;
		Build(imageArea);
	}
	
	/// <summary>
	/// Creates the slider styles and lays out the controls left to right, then widens the seek area
	/// so the bar fills audioPlayerRect. It copies styles from GUI.skin, which Unity only allows
	/// inside OnGUI, so it must run during a GUI pass; PassOnGUI draws into the rectangles computed
	/// here, which are zero-sized until it runs.
	/// </summary>
	public void Build(Rect audioPlayerRect)
	{
		//Slider
		
        Texture2D sliderBackgroundTexture2d = (Texture2D)ResourceLoader.Instance.Get("gui/AudioCtrl/AudioCtrlSlider");
        sliderStyle = new GUIStyle(GUI.skin.GetStyle("horizontalslider"));
        sliderStyle.normal.background = sliderBackgroundTexture2d;
		
        Texture2D seekThumbTexture2d = (Texture2D)ResourceLoader.Instance.Get("gui/AudioCtrl/AudioCtrlSliderThumb");
        seekSliderThumbStyle = new GUIStyle(GUI.skin.GetStyle("horizontalsliderthumb"));
        seekSliderThumbStyle.normal.background = seekThumbTexture2d;
		seekSliderThumbStyle.hover.background = seekThumbTexture2d;;
		seekSliderThumbStyle.active.background = seekThumbTexture2d;
		seekSliderThumbStyle.fixedWidth = 17.0f;
		seekSliderThumbStyle.fixedHeight = 14.0f;
		seekSliderThumbStyle.stretchWidth = false;
		seekSliderThumbStyle.stretchHeight = true;
		seekSliderThumbStyle.alignment = TextAnchor.MiddleCenter;
		seekSliderThumbStyle.contentOffset = new Vector2(0.0f,7.0f);
		

        Texture2D volumeThumbTexture2d = (Texture2D)ResourceLoader.Instance.Get("gui/AudioCtrl/AudioCtrlSliderThumbVolume");
        volumeSliderThumbStyle = new GUIStyle(GUI.skin.GetStyle("horizontalsliderthumb"));
        volumeSliderThumbStyle.normal.background = volumeThumbTexture2d;
		volumeSliderThumbStyle.hover.background = volumeThumbTexture2d;
		volumeSliderThumbStyle.active.background = volumeThumbTexture2d;
		volumeSliderThumbStyle.fixedWidth = 17.0f;
		volumeSliderThumbStyle.fixedHeight = 14.0f;
		volumeSliderThumbStyle.stretchWidth = false;
		volumeSliderThumbStyle.stretchHeight = true;
		volumeSliderThumbStyle.alignment = TextAnchor.MiddleCenter;
		volumeSliderThumbStyle.contentOffset = new Vector2(0.0f,7.0f);

		rect = audioPlayerRect;
		
		float	bpb_width = 44.0f;
		float	mb_width = 37.0f;
		float	button_height = 44.0f;
		
		
		float	ss_width = 200.0f;
		
		
		float	vs_width = 75.0f;
		
		float	gap_x = 2.0f;
		
		float	param_x = 15.0f;
		float	param_y = 7.0f;
		
		
		rect.height = button_height;
		rect.y += gap_x;
		
		float	x = audioPlayerRect.x;
		
		playButtonRect = new Rect(x,rect.y,bpb_width,button_height);
		playButton.rect = playButtonRect;
		playButton.Build();
		
		// Play and pause share one rectangle; PassOnGUI draws only one of them, chosen by state.
		pauseButton.rect = playButtonRect;
		pauseButton.Build();
		
		x += playButtonRect.width;
		x += gap_x;
		
		stopButtonRect = new Rect(x,rect.y,bpb_width,button_height);
		stopButton.rect = stopButtonRect;
		stopButton.Build();
		
		x += stopButtonRect.width;
		x += gap_x;
		
		
		//Seek Slider
		
		
		seekSliderAreaRect = new Rect(x,rect.y,ss_width,button_height);
		seekSliderRect = TeldeTix.Mobile.Calc.SizeRectInRect(seekSliderAreaRect,1.0f,0.6f,TeldeTix.Mobile.Calc.Align.CenterCenter,new Vector2(0.0f,0.0f),0.0f,true);
		
		// The seek track is inset 15 px from both sides of its area and lowered 7 px.
		seekSliderRect.x += param_x;
		seekSliderRect.width -= param_x * 2.0f;
		
		
		seekSliderRect.y += param_y;
		
		
		x += seekSliderAreaRect.width;
		
		x += gap_x;
		
		
		muteButtonRect = new Rect(x,rect.y,mb_width,button_height);
		
		x += muteButtonRect.width;
		
		
		volumeSliderAreaRect = new Rect(x,rect.y,vs_width,button_height);
		volumeSliderRect = TeldeTix.Mobile.Calc.SizeRectInRect(volumeSliderAreaRect,1.0f,0.6f,TeldeTix.Mobile.Calc.Align.CenterCenter,new Vector2(0.0f,0.0f),0.0f,true);
		
		// The volume track is trimmed on its right side only.
		volumeSliderRect.width -= param_x;
		volumeSliderRect.y += param_y;
		
		x += volumeSliderAreaRect.width;
		
		
		// cx is the total fixed width, 44+2+44+2+200+2+37+75 = 406, and dx is the leftover space,
		// all of it given to the seek area while mute and volume shift right. Example: a 600-wide
		// bar gives dx 194 and a 394-wide seek area, so the volume area ends at x+600. A bar
		// narrower than 406 gives a negative dx and shrinks the seek area.
		float cx = x - rect.x;
		float dx = rect.width - cx;
		
		seekSliderAreaRect.width += dx;
		seekSliderRect.width += dx;
		
		muteButtonRect.x += dx;
		
		volumeSliderAreaRect.x += dx;
		volumeSliderRect.x += dx;
		
		
		//Mute
		
		muteButton.rect = muteButtonRect;
		muteButtonMuted.rect = muteButtonRect;
		
		muteButton.Build();
		muteButtonMuted.Build();
		
		//Time
		
		timeStyle = new GUIStyle();
		timeStyle.font = (Font)Resources.Load("Fonts/DIN 14");
		timeStyle.wordWrap = true;
		timeStyle.normal.textColor = new Color(1.0f,1.0f,1.0f,1.0f);
		timeStyle.clipping = TextClipping.Overflow;
		
		// The label size is measured from a sample string of the mm:ss / mm:ss form.
		Vector2 timeStyleSize = timeStyle.CalcSize(new GUIContent("00:00 / 00:00"));
		timeRect = new Rect(0.0f, 0.0f, timeStyleSize.x, timeStyleSize.y);
		timeRect = TeldeTix.Mobile.Calc.AlignRectInRect(timeRect, seekSliderAreaRect, TeldeTix.Mobile.Calc.Align.CenterRight,new Vector2(0.0f,0.0f),true);
		
		// AlignRectInRect supplies y; x is then set so the label's right edge meets the right end
		// of the seek track.
		timeRect.x = seekSliderRect.x + seekSliderRect.width - timeStyleSize.x;
		
		
		// The track is shortened by the label width plus 15 px, so it ends 15 px before the label.
		seekSliderRect.width -= (timeStyleSize.x + param_x);
	}
	
	/// <summary>
	/// Called on every GUI pass after Build. It first tries to take a clip from the playlist and
	/// returns without drawing while no clip is assigned. It greys out the bar while the clip is
	/// loading, then draws the controls and applies their input.
	/// </summary>
	public void PassOnGUI()
	{
		if (playList != null && audioPlayerSource.clip == null)
		{
			if (playList.CurrentEntry.Ready == true)
			{
				if (playList.CurrentEntry.Clip.isReadyToPlay == true)
				{
					audioPlayerSource.clip = playList.CurrentEntry.Clip;
					Synchronize();
				}
			}
		}
		
		if (audioPlayerSource.clip == null)
		{
			return;
		}
			
		// Saved here and restored at the end, so disabling the bar for a loading clip does not
		// carry over into later GUI code.
		bool	GUIEnabled = GUI.enabled;
		
		if (audioPlayerSource.clip.isReadyToPlay == false)
		{
			GUI.enabled = false;
		}
		else if (waitingForClip)
		{
			// The clip became ready after a load, so the state requested while it loaded is
			// applied now.
			waitingForClip = false;
			Synchronize();
		}

		// When the source stops on its own at the end of the clip, state returns to Stopped and
		// the seek position resets to zero. A clip not yet ready has not started, so it has not ended.
		if (audioPlayerSource.isPlaying == false && audioPlayerSource.clip.isReadyToPlay)
		{
			if (state == State.Playing)
			{
				Stop();
			}
		}
		
		if (state == State.Playing)
		{
			// Only the button matching the state is drawn, in the shared rectangle.
			if (pauseButton.GUIButton() == true)
			{
				InternalPause();
			}
		}
		else
		{
			if (playButton.GUIButton() == true)
			{
				InternalPlay();
			}
		}
	
		if (stopButton.GUIButton() == true)
		{
			Stop();
		}
		
		if (GUI.enabled)
		{
			GUI.DrawTexture(seekSliderAreaRect,background);
			GUI.DrawTexture(volumeSliderAreaRect,background);
		}
		else
		{
			GUI.color = new Color(1.0f,1.0f,1.0f,0.5f);
			GUI.DrawTexture(seekSliderAreaRect,background);
			GUI.DrawTexture(volumeSliderAreaRect,background);
			GUI.color = new Color(1.0f,1.0f,1.0f,1.0f);
		}


		// While Stopped the slider edits seekSliderPosition freely, choosing where the next play
		// starts. While playing or paused it shows the source time, and a value that differs from
		// it means the user dragged the thumb, so the source seeks.
		if (state == State.Stopped)
		{
			seekSliderPosition = GUI.HorizontalSlider(seekSliderRect,seekSliderPosition,
			                                          0.0f,audioPlayerSource.clip.length,sliderStyle,seekSliderThumbStyle);
		}
		else
		{
			seekSliderPosition = GUI.HorizontalSlider(seekSliderRect,audioPlayerSource.time,
			                                          0.0f,audioPlayerSource.clip.length,sliderStyle,seekSliderThumbStyle);
			
			if (Mathf.Approximately(seekSliderPosition,audioPlayerSource.time) == false)
	        {
				// Dragging to the very end seeks half a second before it. Example: a 30 s clip
				// dragged to 30 continues from 29.5.
				if (seekSliderPosition >= audioPlayerSource.clip.length)
				{
					audioPlayerSource.time = audioPlayerSource.clip.length - 0.5f;
				}
				else
				{
					audioPlayerSource.time = seekSliderPosition;
				}
			}
		}
		
		// Times are truncated to whole seconds before formatting.
		string	timeCurrent = TeldeTix.Mobile.Calc.GetAudioTimeLabel((int)seekSliderPosition);
		string	timeMax = TeldeTix.Mobile.Calc.GetAudioTimeLabel((int)audioPlayerSource.clip.length);
		
		string	time = timeCurrent + " / " + timeMax;
		
		GUI.Label(timeRect,time,timeStyle);
		
		if (muted == true)
		{
			if (muteButtonMuted.GUIButton() == true)
			{
				Mute(false);
			}
		}
		else
		{
			if (muteButton.GUIButton() == true)
			{
				Mute(true);
			}
		}
		
		volumeSliderPosition = GUI.HorizontalSlider(volumeSliderRect,volumeSliderPosition,
		                                         0.0f,1.0f,sliderStyle,volumeSliderThumbStyle);
			
		// A dragged volume is written to the source, then mute is matched to it: 0 mutes, and
		// anything above 0 calls Mute(false). When it was muted, that call resets the volume and
		// slider to unmutedVolume.
		if (Mathf.Approximately(volumeSliderPosition,audioPlayerSource.volume) == false)
        {
			Debug.Log("from " + audioPlayerSource.volume + " to " + volumeSliderPosition);
			audioPlayerSource.volume = volumeSliderPosition;
			Mute(audioPlayerSource.volume > 0.0f ? false : true);
		}
		
		GUI.enabled = GUIEnabled;
	}
	
	public bool IsReadyToPlay
	{
		get
		{
			// The source is checked for null too, so this returns false before Init has run.
			if (audioPlayerSource != null && audioPlayerSource.clip != null && audioPlayerSource.clip.isReadyToPlay)
			{
				return (true);
			}
			else
			{
				return (false);
			}
		}
	}
	/// <summary>
	/// Current playback time in seconds, or null while stopped or while the clip is missing or
	/// loading; paused states still report their time.
	/// </summary>
	public float? Time
	{
		get
		{
			if (audioPlayerSource.clip != null && audioPlayerSource.clip.isReadyToPlay == true && this.state != State.Stopped)
			{
				return (this.audioPlayerSource.time);
			}
			return (null);
		}
	}
}
