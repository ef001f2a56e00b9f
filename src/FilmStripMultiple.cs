using UnityEngine;

/// <summary>
/// An animation of several film strips played one after the other, in a loop or once. Each strip
/// shows its numbered frames (Resources folder/prefix + number) over a given time and may then hold
/// its last frame.
/// </summary>
public class FilmStripMultiple
{
	class FilmStrip
	{
		public Texture[] frames = new Texture[0];
		public float seconds;    // time the frames take
		public float pauseAtEnd; // time the last frame is held
		public float Length { get { return seconds + pauseAtEnd; } }
	}

	FilmStrip[] strips = new FilmStrip[0];
	bool loop;
	bool playing;
	bool backgroundRender;
	float position; // seconds into the sequence
	float lastTime; // Time.time of the last Render or Play
	Rect rect;

	public void Init(int stripCount, bool loop)
	{
		strips = new FilmStrip[stripCount];
		for (int i = 0; i < stripCount; i++)
			strips[i] = new FilmStrip();
		this.loop = loop;
		Stop();
	}

	/// <summary>
	/// Frames first..last, named prefix + the number padded to digits; they take seconds, or run at
	/// fps when seconds is not positive.
	/// </summary>
	public void SetFilmStrip(int index, string folder, string prefix, int digits, int first, int last, float fps, float seconds)
	{
		FilmStrip s = strips[index];
		s.frames = new Texture[last - first + 1];
		for (int n = first; n <= last; n++)
			s.frames[n - first] = (Texture)Resources.Load(folder + "/" + prefix + n.ToString().PadLeft(digits, '0'));
		s.seconds = seconds > 0 ? seconds : s.frames.Length / fps;
	}

	public void SetFilmStripPauseAtEnd(int index, float seconds) { strips[index].pauseAtEnd = seconds; }

	public void Play()
	{
		if (!playing)
			lastTime = Time.time;
		playing = true;
	}

	public void Pause() { playing = false; }

	public void Stop() { playing = false; position = 0; }

	public void SetRect(Rect r) { rect = r; }

	/// <summary>
	/// In the background the animation goes on but is not drawn.
	/// </summary>
	public void SetBackgroundRender(bool bg) { backgroundRender = bg; }

	float TotalLength
	{
		get
		{
			float total = 0;
			foreach (FilmStrip s in strips)
				total += s.Length;
			return total;
		}
	}

	/// <summary>
	/// How far the sequence has played, 0..1.
	/// </summary>
	public float GetPercent()
	{
		float total = TotalLength;
		return total > 0 ? position / total : 0;
	}

	/// <summary>
	/// Advances by the time since the last call (nothing within one frame) and draws the current
	/// frame; true when the sequence wrapped round to its start.
	/// </summary>
	public bool Render()
	{
		bool wrapped = false;
		float now = Time.time;
		float total = TotalLength;
		if (playing && total > 0)
		{
			position += now - lastTime;
			if (position >= total)
			{
				if (loop)
				{
					position %= total;
					wrapped = true;
				}
				else
				{
					position = total;
					playing = false;
				}
			}
		}
		lastTime = now;
		Draw(position);
		return wrapped;
	}

	/// <summary>
	/// Draws the frame at a fraction of the sequence, as the pacer gives it, without playing.
	/// </summary>
	public void RenderPercent(float percent)
	{
		Draw(Mathf.Clamp01(percent) * TotalLength);
	}

	void Draw(float t)
	{
		if (backgroundRender)
			return;
		for (int i = 0; i < strips.Length; i++)
		{
			FilmStrip s = strips[i];
			if (t < s.Length || i == strips.Length - 1)
			{
				if (s.frames.Length == 0)
					return;
				int frame = s.seconds > 0 ? (int)(t / s.seconds * s.frames.Length) : s.frames.Length - 1;
				GUI.DrawTexture(rect, s.frames[frame < s.frames.Length ? frame : s.frames.Length - 1]);
				return;
			}
			t -= s.Length;
		}
	}
}
