/*
 * Plays a two-part heartbeat, a first clip followed by a second one at half volume, paced by
 * heart-rate and ECG values read each frame from the singleton client's link properties, but only
 * while paused is false.
 */
using UnityEngine;
using TeldeTix.Links;

public class PulseAudio : MonoBehaviour
{
	
	GameObject pulseAudio;
	AudioSource lub;
	AudioSource dup;
	public AudioClip lubClip;
	public AudioClip dupClip;
	float timeCounter;
	bool canPlayDup;
	float dupTimer;
	public float vol = 1;
	public float dupStartTimePercent = 0.3f;
	public bool paused = true;
	
	void Start()
	{
		pulseAudio = new GameObject("Pulse Audio");
		lub = (AudioSource)pulseAudio.AddComponent("AudioSource");
		lub.volume = vol;
		lub.clip = lubClip;
		lub.playOnAwake = false;
		
		dup = (AudioSource)pulseAudio.AddComponent("AudioSource");
		dup.volume = vol * 0.5f;
		dup.clip = dupClip;
		dup.playOnAwake = false;
	}
	
	void Update()
	{
		if (paused) return;
		timeCounter += Time.deltaTime;
		// interval is seconds per beat, 60 / rate. A beat fires once half an interval has passed
		// and the ECG value exceeds 0.5, and the second sound follows dupStartTimePercent of an
		// interval later. Example: 75 bpm gives 0.8 s, so a beat can fire after 0.4 s and the
		// second sound comes 0.24 s later.
		float interval = 60f / Singleton<SVClient>.Instance.FindLinkProperty(TeldeTix.Alive.Links.Enumeration.LegacyLinkProperty.AbsHeartRate).GetNonRangedResult(0);
		if (timeCounter > interval / 2 &&
		    Singleton<SVClient>.Instance.FindLinkProperty(TeldeTix.Alive.Links.Enumeration.LegacyLinkProperty.ECG).GetRangedResult(0) > 0.5f)
		{
			timeCounter = 0;
			PlayBeat();
		}
		if (canPlayDup)
		{
			dupTimer += Time.deltaTime;
			if (dupTimer > interval * dupStartTimePercent)
			{
				PlayDup();
				canPlayDup = false;
			}
		}
	}
	
	void PlayBeat()
	{
		PlayLub();
		canPlayDup = true;
		dupTimer = 0f;
	}
	
	void PlayLub()
	{
		lub.Play();
	}
	
	void PlayDup()
	{
		if (dupClip != null)
			dup.Play();
	}
}
