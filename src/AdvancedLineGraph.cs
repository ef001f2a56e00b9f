using TeldeTix.Biofeedback;
using TeldeTix.Data;
using UnityEngine;

/// <summary>
/// Line graph that can take every sample of its measurements from the engine's urgent buffers,
/// placed at the samples' own time stamps, and that starts on a short x axis that grows with the
/// time run.
/// </summary>
public class AdvancedLineGraph : LineGraphTraining
{
	private bool useUrgentMeasurement;
	private bool subscribed;
	private bool hasUrgentTimeBase;
	private float urgentTimeBase;

	/// <summary>
	/// Takes every sample of the lines' measurements (SVClient.SubscribeToUrgentMeasurement)
	/// instead of reading the channels each UpdateInterval.
	/// </summary>
	public bool UseUrgentMeasurement
	{
		get { return useUrgentMeasurement; }
		set
		{
			useUrgentMeasurement = value;
			if (!value)
				Unsubscribe();
		}
	}

	/// <summary>
	/// The x axis starts this long and grows with the time run to its full length; 0 shows the full
	/// length at once.
	/// </summary>
	public float XAxisMinRange { get; set; }

	/// <summary>
	/// The smallest y range the zoom goes to, as a share of the size of the axis centre.
	/// </summary>
	public float YAxisZoomMaxLevel { get; set; } = 0.001f;

	/// <summary>
	/// A sample came within the last second.
	/// </summary>
	public bool IsReceivingData
	{
		get { return lastSampleRealtime >= 0f && Time.realtimeSinceStartup - lastSampleRealtime < 1f; }
	}

	protected override float XAxisLength
	{
		get
		{
			float length = base.XAxisLength;
			if (XAxisMinRange <= 0f || !IsRunning)
				return length;
			return Mathf.Clamp(currentTime - runStartTime, Mathf.Min(XAxisMinRange, length), length);
		}
	}

	protected override float MinYAxisZoomRange
	{
		get { return YAxisZoomMaxLevel * Mathf.Max(1f, Mathf.Abs((AxisMin.y + AxisMax.y) / 2f)); }
	}

	public override bool Run(float xAxisOffset = 0)
	{
		if (!base.Run(xAxisOffset))
			return false;
		hasUrgentTimeBase = false;
		if (useUrgentMeasurement && !subscribed && SVClient.instance != null)
		{
			foreach (var line in lines)
				SVClient.instance.SubscribeToUrgentMeasurement(line.MeasurementId, OnUrgentSample);
			subscribed = true;
		}
		return true;
	}

	public override bool Resume()
	{
		if (!base.Resume())
			return false;
		// The next sample continues the x axis where the pause left it.
		hasUrgentTimeBase = false;
		return true;
	}

	public override void ResetAll()
	{
		Unsubscribe();
		base.ResetAll();
	}

	private void OnDestroy()
	{
		Unsubscribe();
	}

	private void Unsubscribe()
	{
		if (!subscribed)
			return;
		subscribed = false;
		if (SVClient.instance == null)
			return;
		foreach (var line in lines)
			SVClient.instance.UnsubscribeToUrgentMeasurement(line.MeasurementId, OnUrgentSample);
	}

	protected override void SampleLines(float elapsed)
	{
		if (!useUrgentMeasurement)
			base.SampleLines(elapsed);
	}

	/// <summary>
	/// Engine time stamps map onto the graph's x axis from the first sample after a run or a
	/// resume.
	/// </summary>
	protected override float ToGraphTime(float time)
	{
		return useUrgentMeasurement && hasUrgentTimeBase ? time - urgentTimeBase : time;
	}

	private void OnUrgentSample(Measurement measurement, IDataChannel dataChannel)
	{
		if (!IsRunning || IsPaused || !dataChannel.Data.HasValue || !dataChannel.Time.HasValue)
			return;
		float time = dataChannel.Time.Value;
		if (!hasUrgentTimeBase)
		{
			urgentTimeBase = time - currentTime;
			hasUrgentTimeBase = true;
		}
		time -= urgentTimeBase;
		if (time > currentTime)
			currentTime = time;
		foreach (var line in lines)
		{
			if (line.MeasurementId == measurement.Id)
				AddSample(line, time, dataChannel.Data.Value, dataChannel.Color);
		}
	}
}
