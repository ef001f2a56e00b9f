/*
 * Defines the nested types SVClient keeps engine data in: writable subclasses of registry types,
 * latest-value holders for scalar and spectral channels, devices with per-measurement listener
 * tables, training categories, the session and its pause handles, and a sub-session review that
 * answers statistics queries asynchronously. Many of these reach back into the singleton
 * SVClient.instance for calibration, data channels, the pause list, session syncing and
 * coroutines, so they only work once that instance exists. Sub-session statistics flow from
 * ProcessQuery, which marks measurements pending and starts a request, through
 * CheckPendingResultSets, which marks result sets ready, to Advance, which walks a ready cursor
 * across sub-sessions and statistics.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TeldeTix;
using TeldeTix.Activation;
using TeldeTix.Biofeedback;
using TeldeTix.Data;
using TeldeTix.Input;
using TeldeTix.Session;
using Range = TeldeTix.Math.Range;

/// <summary>
/// The types SVClient keeps its engine data in.
/// </summary>
public partial class SVClient
{
	/// <summary>
	/// A registry measurement whose fields SVClient fills from the engine.
	/// </summary>
	private class MeasurementImpl : Measurement
	{
		/// <summary>
		/// The new members only take effect through a MeasurementImpl reference; through a
		/// Measurement reference the base members apply.
		/// </summary>
		public new string Id { get { return id; } set { id = value; } }
		public new string Name { get { return name; } set { name = value; } }
		public new string Units { get { return base.Units; } set { units = value; } }
		public new string ShortUnits { get { return base.ShortUnits; } set { shortUnits = value; } }
		public new Range Range { get { return range; } set { range = value; } }
		public new bool IsSpectral { get { return isSpectral; } set { isSpectral = value; } }
		public new bool IsActual { get { return isActual; } set { isActual = value; } }
	}

	private class FeedbackClassImpl : FeedbackClass
	{
		/// <summary>
		/// As with MeasurementImpl, these setters exist only when the object is seen as
		/// FeedbackClassImpl.
		/// </summary>
		public new string Name { get { return base.Name; } set { base.Name = value; } }
		public new string UserFriendlyName { get { return base.UserFriendlyName; } set { base.UserFriendlyName = value; } }
		public new string ShortCharacteristic { get { return base.ShortCharacteristic; } set { base.ShortCharacteristic = value; } }
		public new string Characteristic { get { return base.Characteristic; } set { base.Characteristic = value; } }
		public new string PrimaryMeasurementID { get { return base.PrimaryMeasurementID; } set { base.PrimaryMeasurementID = value; } }
		public new string Description { get { return base.Description; } set { base.Description = value; } }
		public new int ChannelCount { get { return base.ChannelCount; } set { base.ChannelCount = value; } }
	}

	/// <summary>
	/// Latest scalar reading of one measurement; Time is set only for urgent samples.
	/// </summary>
	private class DataChannel : IDataChannel
	{
		public bool IsActual { get; set; }
		public float? Data { get; set; }
		public float? Time { get; set; }
		public Color? Color { get; set; }

		public void Clear()
		{
			// IsActual and Color are left as they were; only the reading itself is cleared.
			Data = null;
			Time = null;
		}
	}

	/// <summary>
	/// Latest spectrum of one measurement; setting a bin past the end grows BinCount.
	/// </summary>
	private class SpectralDataChannel : ISpectralDataChannel
	{
		private readonly List<Vector2> bins = new List<Vector2>();

		public bool IsActual { get; set; }
		public float? Time { get; set; }
		public int BinCount { get { return bins.Count; } }

		public Vector2? this[int binIndex]
		{
			// An index outside 0..BinCount-1 reads as null instead of throwing.
			get { return binIndex >= 0 && binIndex < bins.Count ? bins[binIndex] : (Vector2?)null; }
			set
			{
				while (bins.Count <= binIndex) bins.Add(Vector2.zero);
				bins[binIndex] = value.Value;
			}
		}

		public void Clear()
		{
			// Empties every bin, so BinCount drops to 0 and every index reads as null.
			bins.Clear();
			Time = null;
		}
	}

	/// <summary>
	/// Subscribers of one urgent measurement and the engine buffer its samples are read from.
	/// </summary>
	private class UrgentMeasurementEvent
	{
		public IntPtr Buffer;

		public event UrgentMeasurementDelegate ManagedEvent;

		/// <summary>
		/// True once every subscriber has been removed.
		/// </summary>
		public bool IsEmpty { get { return ManagedEvent == null; } }

		public void Invoke(Measurement measurement, IDataChannel dataChannel)
		{
			// Callers check IsEmpty first, because with no subscribers ManagedEvent is null.
			ManagedEvent(measurement, dataChannel);
		}
	}

	/// <summary>
	/// Device status as the engine reports it.
	/// </summary>
	private struct Status
	{
		public int Code;
		public string DeviceName;
		public string Description;
		public string RestartOptionText;
	}

	/// <summary>
	/// A device of the engine. Its data channels and calibration are SVClient's; the levels and
	/// options set on it are kept here.
	/// </summary>
	private class Device : IDevice, IDeviceStatusExtras, IDeviceScalarDataChannelEvents, IDeviceSpectralDataChannelEvents
	{
		/// <summary>
		/// Levels are keyed by feedback name; the event tables are keyed by measurement id and
		/// filled on demand by the indexers below.
		/// </summary>
		private readonly Dictionary<string, float> startingLevels = new Dictionary<string, float>();
		private readonly Dictionary<string, float> targetLevels = new Dictionary<string, float>();
		private readonly Dictionary<string, string> configurationOptions = new Dictionary<string, string>();
		private readonly Dictionary<string, DeviceStatusExtra> statusExtras = new Dictionary<string, DeviceStatusExtra>();
		private readonly Dictionary<string, ScalarChannelEvents> scalarEvents = new Dictionary<string, ScalarChannelEvents>();
		private readonly Dictionary<string, SpectralChannelEvents> spectralEvents = new Dictionary<string, SpectralChannelEvents>();

		public Device(string name, string userFriendlyName)
		{
			Name = name;
			UserFriendlyName = userFriendlyName;
			// Created up front so RestartOptionText can index the dictionary without a missing-key
			// check.
			statusExtras.Add("RestartOption", new DeviceStatusExtra { Name = "RestartOption" });
		}

		public event DataChannelUpdatedDelegate DataChannelUpdated;
		public event SpectralDataChannelUpdatedDelegate SpectralDataChannelUpdated;

		public string Name { get; private set; }
		public string UserFriendlyName { get; private set; }
		public DeviceErrorKind LastErrorKind { get; set; }
		public string LastErrorMessage { get; set; }

		public string RestartOptionText
		{
			get { return statusExtras["RestartOption"].Value; }
			// Set raises Updated only when the text actually changes.
			set { statusExtras["RestartOption"].Set(this, value); }
		}

		public IDeviceStatusExtras StatusExtras { get { return this; } }
		public IDeviceScalarDataChannelEvents ScalarDataChannelEvents { get { return this; } }
		public IDeviceSpectralDataChannelEvents SpectralDataChannelEvents { get { return this; } }
		/// <summary>
		/// All devices share the singleton client as their registry.
		/// </summary>
		public IMeasurementRegistry MeasurementRegistry { get { return SVClient.instance; } }

		public void SetTargetLevel(string feedback, float targetLevel) { targetLevels[feedback] = targetLevel; }
		public void SetStartingLevel(string feedback, float startingLevel) { startingLevels[feedback] = startingLevel; }
		public bool TryGetTargetLevel(string feedback, out float targetLevel) { return targetLevels.TryGetValue(feedback, out targetLevel); }
		public bool TryGetStartingLevel(string feedback, out float startingLevel) { return startingLevels.TryGetValue(feedback, out startingLevel); }

		/// <summary>
		/// All three recalibration calls go to the same SVClient.Recalibrate, so starting and
		/// target level are recalibrated together.
		/// </summary>
		public void Recalibrate(string feedback) { SVClient.instance.Recalibrate(this, feedback); }
		public void RecalibrateStartingLevel(string feedback) { SVClient.instance.Recalibrate(this, feedback); }
		public void RecalibrateTargetLevel(string feedback) { SVClient.instance.Recalibrate(this, feedback); }
		public void EnableAutoRecalibrate(string feedback) { SVClient.instance.SetAutoCalibrate(this, feedback, true); }
		public void DisableAutoRecalibrate(string feedback) { SVClient.instance.SetAutoCalibrate(this, feedback, false); }

		/// <summary>
		/// Channels come from SVClient by measurement id, so every device returns the same channel
		/// object for a measurement.
		/// </summary>
		public IDataChannel GetDataChannel(string measurementId) { return SVClient.instance.GetDataChannel(measurementId); }
		public ISpectralDataChannel GetSpectralDataChannel(string measurementId) { return SVClient.instance.GetSpectralDataChannel(measurementId); }

		public void TryRestart()
		{
			Debug.LogError("Method not implemented");
		}

		public string GetConfigurationOption(string optionName)
		{
			string optionValue;
			// An option that was never set comes back as null.
			configurationOptions.TryGetValue(optionName, out optionValue);
			return optionValue;
		}

		public void SetConfigurationOption(string optionName, string optionValue) { configurationOptions[optionName] = optionValue; }

		/// <summary>
		/// Tells the listeners of this device and of the measurement that its channel was updated.
		/// </summary>
		public void OnDataChannelUpdated(string measurementId, IDataChannel dataChannel)
		{
			// Device-wide listeners are notified first, then those of this measurement, which
			// exist only if the indexer was used for it.
			if (DataChannelUpdated != null) DataChannelUpdated(this, measurementId, dataChannel);
			ScalarChannelEvents events;
			if (scalarEvents.TryGetValue(measurementId, out events)) events.Invoke(this, measurementId, dataChannel);
		}

		public void OnSpectralDataChannelUpdated(string measurementId, ISpectralDataChannel dataChannel)
		{
			if (SpectralDataChannelUpdated != null) SpectralDataChannelUpdated(this, measurementId, dataChannel);
			SpectralChannelEvents events;
			if (spectralEvents.TryGetValue(measurementId, out events)) events.Invoke(this, measurementId, dataChannel);
		}

		IDeviceStatusExtra IDeviceStatusExtras.this[string extra]
		{
			get
			{
				DeviceStatusExtra statusExtra;
				// An unknown extra name yields null.
				statusExtras.TryGetValue(extra, out statusExtra);
				return statusExtra;
			}
		}

		IEnumerator<IDeviceStatusExtra> IEnumerable<IDeviceStatusExtra>.GetEnumerator()
		{
			foreach (var statusExtra in statusExtras.Values) yield return statusExtra;
		}

		IEnumerator IEnumerable.GetEnumerator() { return statusExtras.Values.GetEnumerator(); }

		IScalarDataChannelEvents IDeviceScalarDataChannelEvents.this[string measurementId]
		{
			get
			{
				ScalarChannelEvents events;
				// Creating the entry on first access lets listeners subscribe before any update
				// arrives; later accesses return the same object.
				if (!scalarEvents.TryGetValue(measurementId, out events)) scalarEvents.Add(measurementId, events = new ScalarChannelEvents());
				return events;
			}
		}

		ISpectralDataChannelEvents IDeviceSpectralDataChannelEvents.this[string measurementId]
		{
			get
			{
				SpectralChannelEvents events;
				if (!spectralEvents.TryGetValue(measurementId, out events)) spectralEvents.Add(measurementId, events = new SpectralChannelEvents());
				return events;
			}
		}
	}

	private class DeviceStatusExtra : IDeviceStatusExtra
	{
		public event DeviceStatusExtraUpdatedDelegate Updated;

		public string Name { get; set; }
		public string Value { get; private set; }

		public void Set(IDevice device, string value)
		{
			// Setting the same text twice raises Updated once.
			if (Value == value) return;
			Value = value;
			if (Updated != null) Updated(device, value);
		}
	}

	private class ScalarChannelEvents : IScalarDataChannelEvents
	{
		public event DataChannelUpdatedDelegate Updated;

		public void Invoke(IDevice device, string measurementId, IDataChannel dataChannel)
		{
			if (Updated != null) Updated(device, measurementId, dataChannel);
		}
	}

	private class SpectralChannelEvents : ISpectralDataChannelEvents
	{
		public event SpectralDataChannelUpdatedDelegate Updated;

		public void Invoke(IDevice device, string measurementId, ISpectralDataChannel dataChannel)
		{
			if (Updated != null) Updated(device, measurementId, dataChannel);
		}
	}

	/// <summary>
	/// The device that stands for all devices; it remembers an error none of them could report.
	/// </summary>
	private class MyGenericDevice : GenericDevice
	{
		public MyGenericDevice(SVClient client) : base(client) { }

		public bool SevereErrorOccured { get; set; }
	}

	private class TrainingCategory : ITrainingCategory
	{
		private readonly List<ITrainingCategoryItem> items = new List<ITrainingCategoryItem>();
		private readonly TrainingCategoryItem separatorItem;

		public TrainingCategory()
		{
			// The separator has an empty name and belongs to this category.
			separatorItem = new TrainingCategoryItem { Name = string.Empty, Category = this };
		}

		public string Name { get; set; }
		public string UserFriendlyName { get; set; }
		public int ItemCount { get { return items.Count; } }
		public int SeparatorItemCount { get { return 0; } }
		public ITrainingCategoryItem SeparatorItem { get { return separatorItem; } }

		public ITrainingCategoryItem GetItemAt(int index)
		{
			// An index outside the list yields null rather than throwing.
			return index >= 0 && index < items.Count ? items[index] : null;
		}

		public ITrainingCategoryItem FindItem(string itemName)
		{
			// Returns the first match; TryAddItem keeps names unique within the category.
			return items.Find(item => item.Name == itemName);
		}

		public bool ItemExists(ITrainingCategoryItem item)
		{
			return items.Contains(item);
		}

		/// <summary>
		/// Only an item of this category whose name is not taken yet is added.
		/// </summary>
		public bool TryAddItem(ITrainingCategoryItem item)
		{
			// Rejects null, an item whose category differs by name, and a name already present; an
			// item pointing at a different category object with the same name is accepted.
			if (item == null || !Equals(item.Category) || FindItem(item.Name) != null) return false;
			items.Add(item);
			return true;
		}

		public bool Equals(ITrainingCategory other)
		{
			// Categories compare by Name only.
			return other != null && other.Name == Name;
		}
	}

	public class TrainingCategoryItem : ITrainingCategoryItem, Game.IRunnable
	{
		/// <summary>
		/// The new members expose setters for the base values; they apply only through a
		/// TrainingCategoryItem reference.
		/// </summary>
		public new bool IsActive { get { return base.IsActive; } set { base.IsActive = value; } }
		public new string Name { get { return base.Name; } set { base.Name = value; } }
		public new string UserFriendlyName { get { return base.UserFriendlyName; } set { base.UserFriendlyName = value; } }
		public new ITrainingCategory Category { get { return base.Category; } set { base.Category = value; } }
		public new string DisplayName { get { return base.DisplayName; } set { base.DisplayName = value; } }
		public new string SessionType { get { return base.SessionType; } set { base.SessionType = value; } }
		public new string SessionSubtype { get { return base.SessionSubtype; } set { base.SessionSubtype = value; } }

		public override bool Equals(ITrainingCategoryItem other)
		{
			// Equal when names match and the categories are equal by name.
			return other != null && other.Name == Name && other.Category != null && other.Category.Equals(Category);
		}

		public bool CanRun { get { return IsActive; } }

		/// <summary>
		/// The item's game is the scene of its own name.
		/// </summary>
		public void Run()
		{
			// Loads the scene whose name equals the item name.
			Application.LoadLevel(Name);
		}

		public override string ToString()
		{
			return Name;
		}
	}

	private class Product : IProduct
	{
		public ProductStatus Status { get; set; }
		public string Version { get; set; }
		public string Name { get; set; }
	}

	private struct KeyStatus
	{
		public int FrameNumber;
		public KeyState State;
	}

	private class ConcreteSession : ISession
	{
		public SessionStatus Status { get; set; }
		public float Time { get; set; }
		public string Type { get; set; }
		public string Subtype { get; set; }
	}

	/// <summary>
	/// One pause of the current session, held in the engine until closed.
	/// </summary>
	private class SessionPauseHandle : ISessionPauseHandle
	{
		/// <summary>
		/// Zeroed after release so a second Close does nothing.
		/// </summary>
		private IntPtr pause;

		public SessionPauseHandle(IntPtr pause)
		{
			this.pause = pause;
		}

		public void Close()
		{
			if (pause == IntPtr.Zero) return;
			// Removed from the client list before the engine release, then the session is re-read
			// so its status reflects the remaining pauses.
			SVClient.instance.sessionPauseHandles.Remove(this);
			new BFBLibResult(SVPrototypeApplicationReleasePause(SVClient.instance.appHandle, ref pause));
			pause = IntPtr.Zero;
			SVClient.instance.SyncCurrentSession();
		}
	}

	/// <summary>
	/// Sub-session statistics of one session file, requested from the engine one measurement at a
	/// time: a query marks the measurement pending in every sub-session, and its result set is
	/// ready once the engine has answered for all of them.
	/// </summary>
	private class AdvancedMutableSubSessionReview : MutableSubSessionReview
	{
		public enum State
		{
			Pending,
			Complete
		}

		/// <summary>
		/// Cursors returned by ProcessQuery that are not ready yet; CheckPendingResultSets removes
		/// them as they become ready.
		/// </summary>
		private readonly List<ResultSetCursor> pendingResultSets = new List<ResultSetCursor>();

		public AdvancedMutableSubSessionReview(string sessionFileName, int subSessionCount) : base(sessionFileName, subSessionCount) { }

		public State CurrentState { get; set; }
		public int CompletedSubSessionsCount { get; set; }

		public override ResultSet ProcessQuery(string subSessionName, string measurementID)
		{
			// With three sub-sessions and a new measurement, each slot gets a pending entry and
			// one request covering all three starts; querying it again adds nothing and starts no
			// request.
			var resultSet = new ResultSetCursor { SubSessionFilter = subSessionName, MeasurementID = measurementID };
			pendingResultSets.Add(resultSet);
			bool requested = false;
			for (int i = 0; i < SubSessionCount; ++i)
			{
				var subSession = subSessions[i];
				if (subSession == null)
				{
					// A missing slot gets a placeholder sub-session with an empty name, pending
					// completion, so the measurement can be marked pending in it.
					PutSubSession(i, subSession = new MutableSubSession(string.Empty) { CurrentState = SubSession.State.PendingCompletion });
				}
				if (subSession[measurementID] == null)
				{
					subSession.AddMeasurement(new MutableSubSession.MutableMeasurement(measurementID) { CurrentState = SubSession.Measurement.State.Pending });
					requested = true;
				}
			}
			if (requested)
			{
				SVClient.instance.StartCoroutine(SVClient.instance.RequestSubSessionReviewData(sessionFileName, measurementID, 0, SubSessionCount));
			}
			// Checked at once so a measurement already answered for every sub-session is ready on
			// return.
			CheckPendingResultSets();
			return resultSet;
		}

		/// <summary>
		/// A result set is ready once no sub-session still waits for its measurement.
		/// </summary>
		public void CheckPendingResultSets()
		{
			pendingResultSets.RemoveAll(resultSet =>
			{
				for (int i = 0; i < SubSessionCount; ++i)
				{
					var measurement = subSessions[i] == null ? null : subSessions[i][resultSet.MeasurementID];
					// Any empty slot or pending entry keeps the set waiting; a slot with no entry
					// for the measurement does not block it.
					if (subSessions[i] == null || (measurement != null && measurement.CurrentState == SubSession.Measurement.State.Pending))
					{
						return false;
					}
				}
				resultSet.Ready = true;
				return true;
			});
		}

		public override bool CanAdvance(ResultSet resultSet)
		{
			int subSessionIndex, statistic;
			// Runs the same search as Advance without moving the cursor.
			return FindNext(resultSet as ResultSetCursor, out subSessionIndex, out statistic);
		}

		/// <summary>
		/// Moves the result set to the next statistic of its measurement, sub-session by sub-session.
		/// </summary>
		public override bool Advance(ResultSet resultSet)
		{
			var cursor = resultSet as ResultSetCursor;
			int subSessionIndex, statistic;
			if (!FindNext(cursor, out subSessionIndex, out statistic)) return false;
			var subSession = subSessions[subSessionIndex];
			// Index writes the field read back as SubSessionIndex, so the next search starts from
			// this sub-session.
			cursor.Index = subSessionIndex;
			cursor.SubSessionName = subSession.Name;
			cursor.SubSessionEmotion = subSession.Emotion;
			cursor.SubSessionStartTime = subSession.StartTime;
			cursor.SubSessionEndTime = subSession.EndTime;
			cursor.Statistic = (SubSession.Measurement.Statistic)statistic;
			cursor.StatisticValue = subSession[cursor.MeasurementID][cursor.Statistic];
			// Started makes the next search resume at the statistic after this one instead of at
			// 0.
			cursor.Started = true;
			return true;
		}

		private bool FindNext(ResultSetCursor cursor, out int subSessionIndex, out int statistic)
		{
			// A cursor that has not started searches from statistic 0; a started one resumes after
			// its current statistic; a cursor not yet ready finds nothing.
			subSessionIndex = cursor == null ? SubSessionCount : cursor.SubSessionIndex;
			statistic = cursor != null && cursor.Started ? (int)cursor.Statistic + 1 : 0;
			if (cursor == null || !cursor.Ready) return false;
			// From sub-session 1 at statistic 2 the search tries statistics 3 and up there, then
			// sub-session 2 from 0, counting only statistics that have a value.
			for (; subSessionIndex < SubSessionCount; ++subSessionIndex, statistic = 0)
			{
				var subSession = subSessions[subSessionIndex];
				// An empty filter matches every sub-session; otherwise only sub-sessions of that
				// exact name are visited.
				if (subSession == null || (!string.IsNullOrEmpty(cursor.SubSessionFilter) && subSession.Name != cursor.SubSessionFilter)) continue;
				var measurement = subSession[cursor.MeasurementID];
				float value;
				for (; measurement != null && statistic < (int)SubSession.Measurement.Statistic.Count; ++statistic)
				{
					if (measurement.TryGetValue((SubSession.Measurement.Statistic)statistic, out value)) return true;
				}
			}
			return false;
		}

		private class ResultSetCursor : MutableResultSet
		{
			public string SubSessionFilter { get; set; }
			public bool Started { get; set; }
			public int Index { set { subSessionIndex = value; } }
		}
	}
}
