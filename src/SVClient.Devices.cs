/*
 * Keeps the device and measurement side of the client in sync with the native library. It loads
 * the feedback-class registry and maps device status codes onto error kinds. It also copies scalar
 * and spectral readings into cached data channels keyed by measurement id, and drains per-id
 * native sample buffers for urgent subscribers. Native arrays are walked by pointer arithmetic
 * from an entries pointer to entries plus Size times the entry size, and every native list or
 * string is released in a finally block. A change of the generic device's error kind clears or
 * reloads state, and measurement lookups go through a lazily loaded id map.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System.Runtime.InteropServices;
using TeldeTix;
using TeldeTix.Biofeedback;
using TeldeTix.Data;
using TeldeTix.Links;
using TeldeTix.Links.Enumeration;
using TeldeTix.Input;
using TeldeTix.Session;
using TeldeTix.Activation;
using TeldeTix.Extensions;
using TeldeTix.SessionStatistics;
using TeldeTix.Alive.Links.Enumeration;
using BFBLibLocalDataSourceId = System.UInt32;
using BFBLibInterop = TeldeTix.BFBLibInterop;

public partial class SVClient : Singleton<SVClient>,
	IDeviceManager,
	ISessionManager,
	IFeedbackClassRegistry,
	IProductActivationManager,
	IFeedbackActivationManager,
	IMeasurementRegistry,
	IKeyboardMonitor,
	ITrainingCategoryManager,
	IBreathPacer,
	ILinkPropertyProviderRegistry<FeedbackLinkProperty>,
	ILinkPropertyProviderRegistry<GenericLinkProperty>,
	ILinkPropertyProvider<UtilLinkProperty>,
	ILinkPropertyProvider<LegacyLinkProperty>,
	IEnumerable<Measurement>,
	IEnumerable,
	ISessionStatisticProvider

{
	#region IDeviceManager implementation

	/// <summary>
	/// Accepts the call only when the named feedback class is registered and currently active, and
	/// throws ArgumentException naming the class otherwise; the device argument is not read.
	/// </summary>
	private void SetAutoCalibrate( TeldeTix.Biofeedback.IDevice device, string feedback, bool autoCalibrate )
	{
		if( !this.HasFeedbackClass( feedback ) ) {
			throw new ArgumentException( feedback + " feedback class is not supported" );
		}
		if( !this.IsFeedbackClassActive( feedback ) ) {
			throw new ArgumentException( feedback + " feedback class is not active" );
		}
		Debug.LogError( "Method not implemented" );
	}

	#endregion

	#region IDeviceManager members

	/// <summary>
	/// Created once on first access, bound to this client, and then returned unchanged on every
	/// later call.
	/// </summary>
	public IDevice GenericDevice
	{
		get
		{
			if( this.genericDevice == null ) {
				this.genericDevice = new MyGenericDevice( this );
			}
			return this.genericDevice;
		}
	}

	public int DeviceCount
	{
		get { return this.deviceList.Count; }
	}

	/// <summary>
	/// Matches with ==, so two distinct objects with the same name do not count as the same device.
	/// </summary>
	public bool DeviceExists( IDevice device )
	{
		foreach( Device d in this.deviceList ) {
			if( d == device ) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Returns the first device whose Name equals the argument by ordinal string comparison, or
	/// null when none matches.
	/// </summary>
	public IDevice FindDevice( string deviceName )
	{
		foreach( Device d in this.deviceList ) {
			if( d.Name == deviceName ) {
				return d;
			}
		}
		return null;
	}

	/// <summary>
	/// An out-of-range index returns null rather than throwing, so callers can probe from 0 to
	/// DeviceCount - 1.
	/// </summary>
	public IDevice GetDeviceAt( int index )
	{
		if( index >= 0 && index < this.deviceList.Count ) {
			return this.deviceList[index];
		}
		return null;
	}

	#endregion

	#region IFeedbackClassRegistry members

	public FeedbackClass DefaultFeedbackClass
	{
		get { return this.defaultFeedback; }
	}

	public int FeedbackClassCount
	{
		get { return this.feedbackList.Count; }
	}

	public bool HasFeedbackClass( FeedbackClass feedbackClass )
	{
		foreach( FeedbackClassImpl fb in this.feedbackList ) {
			if( fb == feedbackClass ) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// A null name short-circuits to null before the list is scanned.
	/// </summary>
	public FeedbackClass FindFeedbackClass( string feedbackClassName )
	{
		if( feedbackClassName == null ) {
			return null;
		}
		foreach( FeedbackClassImpl fb in this.feedbackList ) {
			if( fb.Name == feedbackClassName ) {
				return fb;
			}
		}
		return null;
	}

	public FeedbackClass GetFeedbackClassAt( int index )
	{
		if( index >= 0 && index < this.feedbackList.Count ) {
			return this.feedbackList[index];
		}
		return null;
	}

	#endregion

	/// <summary>
	/// Rebuilds the feedback list from the native registry. It reuses an existing FeedbackClassImpl
	/// whenever the name matches, so references held elsewhere stay valid, creates objects only for
	/// new names and drops old names the registry no longer lists. If the native call fails, the
	/// list stays empty and the default stays null, and DefaultCalibrate is not reached.
	/// </summary>
	private void LoadFeebackClassRegistry()
	{
		this.defaultFeedback = null;

		// The old list is copied before clearing so matches can be reused, and each matched slot
		// is nulled so a name repeated in the native registry gets a fresh object instead of the
		// same instance twice.
		FeedbackClassImpl[] oldFeedbackList = this.feedbackList.ToArray();
		this.feedbackList.Clear();

		IntPtr handle;
		var result = new BFBLibResult(
			SVPrototypeApplicationGetFeedbackClassRegistry( this.appHandle,
															out handle ) );
		if( ! result ) {
			return;
		}

		try {
			var registry = (SVPrototypeApplicationFeedbackClassRegistry)Marshal.PtrToStructure(
				handle, typeof( SVPrototypeApplicationFeedbackClassRegistry ) );
			int entrySize = Marshal.SizeOf( typeof( SVPrototypeApplicationFeedbackClass ) );
			IntPtr iter = registry.Entries;
			// The end pointer is base + Size * entrySize, for example Size 3 and entrySize 48 give
			// base + 144; the loop stops on equality, so Size 0 runs no iterations.
			IntPtr endIter = new IntPtr( registry.Entries.ToInt64() + ( registry.Size * entrySize ) );
			while( iter != endIter ) {	
				var entry = (SVPrototypeApplicationFeedbackClass)Marshal.PtrToStructure(
					iter, typeof( SVPrototypeApplicationFeedbackClass ) );

				var fbName = (string)(BFBLibInterop.SVString)Marshal.PtrToStructure(
					entry.Name, typeof( BFBLibInterop.SVString ) );
				// Entries with a null or empty name are skipped, but the pointer still advances
				// past them.
				if( !string.IsNullOrEmpty(fbName) ) {
					FeedbackClassImpl feedback = null;
					for( int i = 0; i < oldFeedbackList.Length; ++i ) {
						if( oldFeedbackList[i] == null ) {
							continue;
						}
						if( oldFeedbackList[i].Name == fbName ){
							feedback = oldFeedbackList[i];
							oldFeedbackList[i] = null;
							break;
						}
					}
					if( feedback != null ) {
						this.feedbackList.Add( feedback );
					} else {
						var friendlyName = (string)(BFBLibInterop.SVString)Marshal.PtrToStructure(
							entry.UserFriendlyName, typeof( BFBLibInterop.SVString ) );

						// Only new classes read the remaining native strings; a reused object
						// keeps its earlier texts, and ChannelCount is always 1 here.
						this.feedbackList.Add( new FeedbackClassImpl() {
							Name = fbName,
							UserFriendlyName = friendlyName,
							ShortCharacteristic = (string)(BFBLibInterop.SVString)Marshal.PtrToStructure(
								entry.Characteristic, typeof( BFBLibInterop.SVString ) ),
							Characteristic = (string)(BFBLibInterop.SVString)Marshal.PtrToStructure(
								entry.LongCharacteristic, typeof( BFBLibInterop.SVString ) ),
							PrimaryMeasurementID = (string)(BFBLibInterop.SVString)Marshal.PtrToStructure(
								entry.PrimaryMeasurementId, typeof( BFBLibInterop.SVString ) ),
							Description = (string)(BFBLibInterop.SVString)Marshal.PtrToStructure(
								entry.Description, typeof( BFBLibInterop.SVString ) ),
							ChannelCount = 1
						} );
					}
				}
				iter = new IntPtr( iter.ToInt64() + entrySize );
			}
		} finally {
			// Releasing in finally frees the native registry even when marshalling an entry
			// throws.
			SVPrototypeApplicationReleaseFeedbackClassRegistry( this.appHandle, ref handle );
		}

		// The class named SimpleHRV is mandatory: without it the whole list is discarded and
		// FeedbackClassCount drops to 0, yet DefaultCalibrate still runs afterwards.
		this.defaultFeedback = FindFeedbackClass( "SimpleHRV" ) as FeedbackClassImpl;
		if( this.defaultFeedback == null ) {
			Debug.LogError( "HRV feedback is not declared" );
			this.feedbackList.Clear();
		}
		DefaultCalibrate();
	}

	/// <summary>
	/// The device list is reset to exactly one Device named HMD on every call.
	/// </summary>
	private void LoadDeviceList()
	{
		this.deviceList.Clear();
		Device device = new Device( "HMD", "Generic device" );
		this.deviceList.Add( device );
		DefaultCalibrate();
	}

	/// <summary>
	/// Compares the generic device's error kind before and after applying the status. Entering
	/// PausingError clears link properties and all data channels. Changing to any other kind
	/// reloads the measurement registry, but only while measurement data is being received; an
	/// unchanged kind does nothing more.
	/// </summary>
	private void UpdateDeviceStatus( Status? status )
	{
		DeviceErrorKind currentDeviceErrorKind = GenericDevice.LastErrorKind;

		DoUpdateDeviceStatus( status );

		DeviceErrorKind newDeviceErrorKind = GenericDevice.LastErrorKind;
		if( currentDeviceErrorKind != newDeviceErrorKind ) {
			if( newDeviceErrorKind == DeviceErrorKind.PausingError ) {
				ClearAllLinkProperties();
				ClearAllDataChannels();
			}
			if( newDeviceErrorKind != DeviceErrorKind.PausingError && mReceivingMeasurementData ) {
				LoadMeasurementRegistry();
			}
		}
	}

	/// <summary>
	/// The while loop acts as a breakable block: every handled case returns, and every break, or a
	/// null status that never enters the loop, falls through to the severe-error path below.
	/// </summary>
	private void DoUpdateDeviceStatus( Status? status )
	{
		while( status != null ) {
			if( string.IsNullOrEmpty( ((Status)status).DeviceName ) ) {
				Debug.LogError( "Device name attribute value is null or empty" );
				break;
			}
			// Lookup tries the device Name first and then falls back to UserFriendlyName, so a
			// status may name a device either way.
			Device device = FindDevice( ((Status)status).DeviceName ) as Device;
			if( device == null ) {
				foreach( Device d in this.deviceList ) {
					if( d.UserFriendlyName == ((Status)status).DeviceName ) {
						device = d;
						break;
					}
				}
			}
			if( device == null ) {
				Debug.LogWarning( ((Status)status).DeviceName + " - no such the device exists" );
				break;
			}

			// Code 10 returns before any field or the severe-error flag is touched.
			if( ((Status)status).Code == 10 ) {
				// Nothing to report while the device is restarting.
				return;
			}

			// Codes map as 1 to None, -1 to PausingError and -4 to NonPausingError; any other code
			// breaks out and is handled as an internal failure.
			if( ((Status)status).Code == 1 ) {
				device.LastErrorKind = DeviceErrorKind.None;
			} else if( ((Status)status).Code == -1 ) {
				device.LastErrorKind = DeviceErrorKind.PausingError;
			} else if( ((Status)status).Code == -4 ) {
				device.LastErrorKind = DeviceErrorKind.NonPausingError;
			} else {
				Debug.LogWarning( "Unknown device status code " + ((Status)status).Code );
				break;
			}
			// A null description is stored as an empty string so readers of LastErrorMessage need
			// no null check.
			device.LastErrorMessage = ((Status)status).Description ?? string.Empty;
			device.RestartOptionText = ((Status)status).RestartOptionText;

			// Once set, the severe-error flag is cleared only when every device in the list
			// reports None; any device still in error returns with the flag kept.
			if( (GenericDevice as MyGenericDevice).SevereErrorOccured ){
				for( int i = 0; i < this.deviceList.Count; ++i ) {
					device = this.deviceList[i];
					if( device.LastErrorKind != DeviceErrorKind.None ) {
						return;
					}
				}
				(GenericDevice as MyGenericDevice).SevereErrorOccured = false;
				Debug.Log( "Finally recovered from severe error" );
			}
			return;
		}

		(GenericDevice as MyGenericDevice).SevereErrorOccured = true;
		// The failure path marks every device as PausingError with the message Internal error and
		// raises the severe-error flag.
		for( int i = 0; i < this.deviceList.Count; ++i ) {
			Device device = this.deviceList[i];
			device.LastErrorKind = DeviceErrorKind.PausingError;
			device.LastErrorMessage = "Internal error";
		}
	}

	/// <summary>
	/// Returns null for ids unknown to the registry, and on first request creates and caches a
	/// channel marked IsActual; reading MeasurementByIdMap may load the registry.
	/// </summary>
	private IDataChannel GetDataChannel( string measurementId )
	{
		if( !this.MeasurementByIdMap.ContainsKey( measurementId ) ) {
			return null;
		}
		DataChannel channel = null;
		if( !this.dataChannels.TryGetValue( measurementId, out channel ) ) {
			channel = new DataChannel();
			channel.IsActual = true;
			this.dataChannels.Add( measurementId, channel );
		}
		return channel;
	}

	private ISpectralDataChannel GetSpectralDataChannel( string measurementId )
	{
		if ( !this.MeasurementByIdMap.ContainsKey( measurementId ) ) {
			return null;
		}
		SpectralDataChannel channel = null;
		if ( !this.spectralDataChannels.TryGetValue( measurementId, out channel ) ) {
			channel = new SpectralDataChannel();
			channel.IsActual = true;
			this.spectralDataChannels.Add( measurementId, channel );
		}
		return channel;
	}

	/// <summary>
	/// Does nothing during a pausing error. A failed call or null handle clears the existing scalar
	/// channels but keeps them in the dictionary.
	/// </summary>
	private void UpdateScalarDataChannels()
	{
		if( GenericDevice.LastErrorKind == DeviceErrorKind.PausingError ){
			return;
		}

		IntPtr handle;
		var result = new BFBLibResult(
			SVPrototypeApplicationGetScalarMeasurementReadingList( this.appHandle,
				out handle ) );
		if( !result || handle == IntPtr.Zero ) {
			ClearScalarDataChannels();
			return;
		}

		try {
			var list = (SVPrototypeApplicationScalarMeasurementReadingList)Marshal.PtrToStructure(
				handle, typeof( SVPrototypeApplicationScalarMeasurementReadingList ) );
			int entrySize = Marshal.SizeOf( typeof( SVPrototypeApplicationScalarMeasurementReading ) );
			IntPtr iter = list.Entries;
			IntPtr endIter = new IntPtr( list.Entries.ToInt64() + ( list.Size * entrySize ) );
			while( iter != endIter ) {	
				var entry = (SVPrototypeApplicationScalarMeasurementReading)Marshal.PtrToStructure(
					iter, typeof( SVPrototypeApplicationScalarMeasurementReading ) );

				var measurementId = (string)(BFBLibInterop.SVString)Marshal.PtrToStructure(
					entry.MeasurementId, typeof( BFBLibInterop.SVString ) );
				MeasurementImpl measurement = null;
				// Unknown ids are logged and skipped, while the pointer still advances so later
				// entries stay aligned.
				if ( !this.MeasurementByIdMap.TryGetValue( measurementId, out measurement ) ) {
					Debug.LogError( "Unknown measurement with id of '" + measurementId + "'" );
				} else {
					DataChannel channel = null;
					if ( !this.dataChannels.TryGetValue( measurementId, out channel ) ) {
						channel = new DataChannel();
						channel.IsActual = true;
						this.dataChannels.Add( measurementId, channel );
					}
					// An Empty reading clears the channel; otherwise the value is stored with Time
					// set to null, unlike urgent samples, which carry a timestamp.
					if( entry.Status != SVPrototypeApplicationMeasurementReadingStatus.Empty ) {
						channel.Data = (float)entry.Value;
						channel.Time = null;
					} else {
						channel.Clear();
					}
					// The update event fires for both filled and cleared channels.
					OnDataChannelUpdated( measurementId, channel );
				}

				iter = new IntPtr( iter.ToInt64() + entrySize );
			}
		} finally {
			SVPrototypeApplicationReleaseScalarMeasurementReadingList( this.appHandle,
				ref handle );
		}
	}

	/// <summary>
	/// Unlike the scalar path, a channel is created for any id in the list without checking the
	/// measurement registry. An existing channel is cleared before being refilled.
	/// </summary>
	private void UpdateSpectralDataChannels()
	{
		if ( GenericDevice.LastErrorKind == DeviceErrorKind.PausingError ) {
			return;
		}

		IntPtr handle;
		var result = new BFBLibResult(
			SVPrototypeApplicationGetSpectralMeasurementReadingList( this.appHandle,
				out handle ) );
		if ( !result || handle == IntPtr.Zero ) {
			ClearSpectralDataChannels();
			return;
		}

		SpectralDataChannel channel = null;
		try {
			var list = (SVPrototypeApplicationSpectralMeasurementReadingList)Marshal.PtrToStructure(
				handle, typeof( SVPrototypeApplicationSpectralMeasurementReadingList ) );
			int entrySize = Marshal.SizeOf( typeof( SVPrototypeApplicationSpectralMeasurementReading ) );
			IntPtr iter = list.Entries;
			IntPtr endIter = new IntPtr( list.Entries.ToInt64() + (list.Size * entrySize) );
			while ( iter != endIter ) {
				var entry = (SVPrototypeApplicationSpectralMeasurementReading)Marshal.PtrToStructure(
					iter, typeof( SVPrototypeApplicationSpectralMeasurementReading ) );

				var measurementId = (string)(BFBLibInterop.SVString)Marshal.PtrToStructure(
					entry.MeasurementId, typeof( BFBLibInterop.SVString ) );
				channel = null;
				if ( !this.spectralDataChannels.TryGetValue( measurementId, out channel ) ) {
					channel = new SpectralDataChannel();
					channel.IsActual = true;
					this.spectralDataChannels.Add( measurementId, channel );
				} else {
					channel.Clear();
				}
				var spectrumBinSize = Marshal.SizeOf( typeof( SVPrototypeApplicationSpectrumBin ) );
				int count = 0;
				IntPtr binIter = entry.Spectrum;
				// Bins are walked the same way and written at indices 0 to NumBins - 1 as
				// (Frequency, Value); for example, NumBins 64 fills channel[0] through
				// channel[63].
				IntPtr binEnd = new IntPtr( entry.Spectrum.ToInt64() + entry.NumBins * spectrumBinSize);
				while ( binIter != binEnd ) {
					var spectrumBin = (SVPrototypeApplicationSpectrumBin)Marshal.PtrToStructure(
						binIter, typeof( SVPrototypeApplicationSpectrumBin ) );
					channel[count] = new Vector2( (float)spectrumBin.Frequency, (float)spectrumBin.Value );
					binIter = new IntPtr( binIter.ToInt64() + spectrumBinSize );
					++count;
				}
				OnSpectralDataChannelUpdated( measurementId, channel );
				// Resetting to null after the event lets the catch block clear only the channel
				// that was partly filled when an exception occurred, before rethrowing.
				channel = null;
				iter = new IntPtr( iter.ToInt64() + entrySize );
			}
		} catch ( Exception ){
			if ( channel != null ) {
				channel.Clear();
			}
			throw;
		} finally {
			SVPrototypeApplicationReleaseSpectralMeasurementReadingList( this.appHandle,
				ref handle );
		}
	}

	/// <summary>
	/// Runs scalar, then spectral, then urgent buffer draining; each step also checks for a pausing
	/// error on its own.
	/// </summary>
	private void UpdateDataChannels()
	{
		if( GenericDevice.LastErrorKind == DeviceErrorKind.PausingError ){
			return;
		}
		UpdateScalarDataChannels();
		UpdateSpectralDataChannels();
		UpdateUrgentScalarMeasurements();
	}

	private void ClearScalarDataChannels()
	{
		// Keys are copied first and entries are cleared, not removed, so channel objects handed
		// out earlier stay the same instances.
		List<string> measurementIds = new List<string>( dataChannels.Keys );
		foreach( var measurementId in measurementIds ){
			this.dataChannels[measurementId].Clear();
		}
	}

	private void ClearSpectralDataChannels()
	{
		List<string> measurementIds = new List<string>( spectralDataChannels.Keys );
		foreach( var measurementId in measurementIds ) {
			this.spectralDataChannels[measurementId].Clear();
		}
	}

	/// <summary>
	/// Keeping the channel objects means consumers holding them see empty data rather than stale
	/// readings.
	/// </summary>
	private void ClearAllDataChannels()
	{
		// Clear ALL channels (both - received AND preallocated) 
		ClearScalarDataChannels();
		ClearSpectralDataChannels();
	}

	/// <summary>
	/// Fetches one reading on demand for a known id, branching on IsSpectral. The channel is
	/// cleared before the native call, so a failed or empty read leaves it empty.
	/// </summary>
	private void UpdateDataChannel( string measurementId )
	{
		MeasurementImpl measurement = null;
		if ( !this.MeasurementByIdMap.TryGetValue( measurementId, out measurement ) ) {
			Debug.LogError( "Unknown measurement id '" + measurementId + "'" );
			return;
		}
		if( !measurement.IsSpectral ) {
			DataChannel scalarChannel = null;
			if( !this.dataChannels.TryGetValue( measurementId, out scalarChannel ) ) {
				scalarChannel = new DataChannel();
				scalarChannel.IsActual = true;
				this.dataChannels.Add( measurementId, scalarChannel );
			} else {
				scalarChannel.Clear();
			}

			// The native id string is freed in finally, so the early return on failure does not
			// leak it.
			var id = BFBLibInterop.SVString.Alloc(measurementId);
			try {
				SVPrototypeApplicationScalarMeasurementReading value;
				BFBLibResult result = new BFBLibResult( SVPrototypeApplicationGetScalarMeasurementReading(
					appHandle, id, out value ) );
				if ( !result ) {
					return;
				}
				if( value.Status != SVPrototypeApplicationMeasurementReadingStatus.Empty ) {
					scalarChannel.Data = (float)value.Value;
					scalarChannel.Time = null;
				}
			} finally {
				BFBLibInterop.SVString.Free(ref id);
			}
		} else {
			SpectralDataChannel spectralChannel = null;
			if( !this.spectralDataChannels.TryGetValue( measurementId, out spectralChannel ) ) {
				spectralChannel = new SpectralDataChannel();
				spectralChannel.IsActual = true;
				this.spectralDataChannels.Add( measurementId, spectralChannel );
			} else {
				spectralChannel.Clear();
			}
			var id = BFBLibInterop.SVString.Alloc( measurementId );
			IntPtr pReading = IntPtr.Zero;
			try {
				BFBLibResult result = new BFBLibResult( SVPrototypeApplicationGetSpectralMeasurementReading(
					appHandle, id, out pReading ) );
				if( !result || pReading == IntPtr.Zero ) {
					return;
				}

				SVPrototypeApplicationSpectralMeasurementReading value = (SVPrototypeApplicationSpectralMeasurementReading)Marshal.PtrToStructure(
					pReading, typeof( SVPrototypeApplicationSpectralMeasurementReading ) );

				var spectrumBinSize = Marshal.SizeOf( typeof( SVPrototypeApplicationSpectrumBin ) );
				int count = 0;
				IntPtr iter = value.Spectrum;
				IntPtr endIter = new IntPtr( value.Spectrum.ToInt64() + ( value.NumBins * spectrumBinSize ) );
				while( iter != endIter ) {
					var spectrumBin = (SVPrototypeApplicationSpectrumBin)Marshal.PtrToStructure(
						iter, typeof( SVPrototypeApplicationSpectrumBin ) );
					spectralChannel[count] = new Vector2( (float)spectrumBin.Frequency, (float)spectrumBin.Value );
					iter = new IntPtr( iter.ToInt64() + spectrumBinSize );
					++count;
				}
			} catch( Exception ) {
				spectralChannel.Clear();
				throw;
			} finally {
				BFBLibInterop.SVString.Free( ref id );
				// The reading is released only when the native call produced one, since pReading
				// starts as IntPtr.Zero.
				if( pReading != IntPtr.Zero ) {
					SVPrototypeApplicationReleaseSpectralMeasurementReading( this.appHandle, ref pReading );
				}
			}
		}
	}

	/// <summary>
	/// Forwards the channel's Data and Time as floats to the heartbeat handlers, and only when at
	/// least one is subscribed.
	/// </summary>
	private void OnHeartBeatDetected( Measurement measurement, IDataChannel dataChannel )
	{
		if( this.HeartBeatEventImpl != null ){
			HeartBeatEventImpl( (float) dataChannel.Data, (float) dataChannel.Time );
		}
	}

	/// <summary>
	/// The first subscriber for an id acquires a native sample buffer; if that fails, the method
	/// returns without adding the delegate. Later subscribers share the existing buffer.
	/// </summary>
	public void SubscribeToUrgentMeasurement( string measurementID, UrgentMeasurementDelegate d )
	{
		UrgentMeasurementEvent urgent;
		if( !urgentMeasurementSubscribers.TryGetValue( measurementID, out urgent ) ) {
			IntPtr buffer = IntPtr.Zero;
			var id = BFBLibInterop.SVString.Alloc( measurementID );
			try {
				if( !new BFBLibResult( SVPrototypeApplicationAcquireScalarMeasurementReadingBuffer( appHandle,
					id, out buffer ) ) ) {
					return;
				}
			} finally {
				BFBLibInterop.SVString.Free( ref id );
			}
			urgent = new UrgentMeasurementEvent();
			urgent.Buffer = buffer;
			urgentMeasurementSubscribers.Add( measurementID, urgent );
		}
		urgent.ManagedEvent += d;
	}

	/// <summary>
	/// Removing the last delegate drops the entry and releases its native buffer; the release
	/// result is not checked.
	/// </summary>
	public void UnsubscribeToUrgentMeasurement( string measurementID, UrgentMeasurementDelegate d )
	{
		UrgentMeasurementEvent urgent;
		if( urgentMeasurementSubscribers.TryGetValue( measurementID, out urgent ) ) {
			urgent.ManagedEvent -= d;
			if( urgent.IsEmpty ) {
				urgentMeasurementSubscribers.Remove( measurementID );
				new BFBLibResult( SVPrototypeApplicationReleaseScalarMeasurementReadingBuffer( appHandle,
					ref urgent.Buffer ) );
			}
		}
	}

	/// <summary>
	/// Drains each subscribed buffer. Every native call takes the sample array's length as capacity
	/// and returns in sampleCount how many were written. A pass repeats only while droppedTotal is
	/// nonzero, and it stops on failure or zero samples.
	/// </summary>
	private void UpdateUrgentScalarMeasurements(){
		if( GenericDevice.LastErrorKind == DeviceErrorKind.PausingError ) {
			return;
		}

		foreach( var pair in urgentMeasurementSubscribers ) {
			MeasurementImpl measurement = null;
			if( !this.MeasurementByIdMap.TryGetValue( pair.Key, out measurement ) ) {
				Debug.LogError( "Unknown measurement with id of '" + pair.Key + "'" );
			}

			DataChannel channel = null;
			// A channel is created only for known measurements; otherwise TryGetValue returns the
			// cached one.
			if ( measurement != null && !this.dataChannels.TryGetValue( pair.Key, out channel ) ) {
				channel = new DataChannel();
				channel.IsActual = true;
				this.dataChannels.Add( pair.Key, channel );
			}

			while( true ) {
				// Capacity is reset on each pass because the native call overwrites sampleCount
				// with the number actually written.
				int sampleCount = this.scalarMeasurementReadingBufferSamples.Length;
				int droppedTotal = 0;
				var result = new BFBLibResult( SVPrototypeApplicationConsumeScalarMeasurementReadingBufferSamples(
					appHandle, pair.Value.Buffer, scalarMeasurementReadingBufferSamples,
					ref sampleCount, out droppedTotal ) );
				if( !result ) {
					break;
				}
				if( sampleCount == 0 ) {
					break;
				}
				// For an unknown id, samples are still consumed so the buffer empties, but they
				// are discarded.
				if( measurement == null ) {
					if( droppedTotal == 0 ) {
						break;
					}
				} else {
					// Each sample is written with its value and timestamp. Then the channel-update
					// event fires, followed by the subscriber delegates, so subscribers see the
					// sample already in the channel.
					for( int i = 0; i < sampleCount; ++i ) {
						channel.Data = (float)this.scalarMeasurementReadingBufferSamples[i].Value;
						channel.Time =
							(float)this.scalarMeasurementReadingBufferSamples[i].TimeStamp;
						OnDataChannelUpdated( pair.Key, channel );
						if( !pair.Value.IsEmpty ) {
							pair.Value.Invoke( measurement, channel );
						}
					}
					// Another pass happens only when the native side reports a nonzero dropped
					// total; zero ends draining for this id.
					if( droppedTotal == 0 ) {
						break;
					}
				}
			}
		}
	}

	#region IMeasurementRegistry support methods

	/// <summary>
	/// Loads the registry on first use and returns whatever the load leaves in the field.
	/// </summary>
	private Dictionary<string, MeasurementImpl> MeasurementByIdMap
	{
		get
		{
			if( this.measurementByIdMap == null ) {
				LoadMeasurementRegistry();
			}
			return this.measurementByIdMap;
		}
	}

	#endregion

	#region IMeasurementRegistry members

	/// <summary>
	/// Returns null for an id not present in the registry.
	/// </summary>
	public Measurement FindMeasurement( string measurementId )
	{
		MeasurementImpl rv = null;
		this.MeasurementByIdMap.TryGetValue( measurementId, out rv );
		return rv;
	}

	/// <summary>
	/// Reports the ready flag without triggering a registry load.
	/// </summary>
	public bool IsReady
	{
		get { return this.isMeasurementRegistryReady; }
	}

	#endregion

	#region IEnumerable<TeldeTix.Biofeedback.Measurement> Members

	public IEnumerator<Measurement> GetEnumerator()
	{
		// IMPORTANT: use 'foreach' cause MeasurementByIdMap might be null at the
		//            moment when GetEnumerator gets called. To prevent app from crash,
		//            we need to make sure that LoadMeasurementRegistry will be called,
		//            if the registry is still null. So, let 'foreach' take care
		//            of that.
		foreach( var kvp in this.MeasurementByIdMap ) {
			yield return kvp.Value;
		}
	}

	#endregion
}
