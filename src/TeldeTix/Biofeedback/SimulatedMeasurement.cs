/*
 * Adds one locally fed scalar measurement on top of an existing device and measurement registry,
 * and acts as measurement, data channel, device and registry at once. Device members forward to
 * the wrapped device, and registry members forward to the wrapped registry. The exception is a
 * lookup whose id equals this measurement's own id, which returns this object. Callers supply
 * values by setting Time, Data and Color. Enumeration lists the registry's measurements followed
 * by this one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TeldeTix;
using TeldeTix.Biofeedback;
using TeldeTix.Biofeedback.Extensions;
using TeldeTix.Data;
using static TeldeTix.Math;
using TeldeTix.Session;



namespace TeldeTix.Biofeedback {
	#region Declarations
	public partial class SimulatedMeasurement : Measurement, IEnumerable, IEnumerable<Measurement>, ITemporal, IDataChannel, IDevice, IMeasurementRegistry {
		#region Properties
		private IMeasurementRegistry measurementRegistry;
		/// <summary>
		/// The constructor rejects a null device, so the forwarding members dereference it
		/// directly.
		/// </summary>
		private IDevice device;
		#endregion

		#region Events
		/// <summary>
		/// Handlers go straight to the wrapped device's event, and setting Data on this object
		/// raises nothing.
		/// </summary>
		public event DataChannelUpdatedDelegate DataChannelUpdated {
			add { device.DataChannelUpdated += value; }
			remove { device.DataChannelUpdated -= value; }
		}
		public event SpectralDataChannelUpdatedDelegate SpectralDataChannelUpdated {
			add { device.SpectralDataChannelUpdated += value; }
			remove { device.SpectralDataChannelUpdated -= value; }
		}
		/// <summary>
		/// Registry change events come from the wrapped registry only; this class has no event
		/// storage of its own.
		/// </summary>
		public event Action MeasurementAdded {
			add { measurementRegistry.MeasurementAdded += value; }
			remove { measurementRegistry.MeasurementAdded -= value; }
		}
		public event Action MeasurementRemoved {
			add { measurementRegistry.MeasurementRemoved += value; }
			remove { measurementRegistry.MeasurementRemoved -= value; }
		}
		#endregion

		#region Methods
		/// <summary>
		/// Through an IDevice reference, Name gives the device's name, while the inherited public
		/// Name gives this measurement's name.
		/// </summary>
		string IDevice.Name { get { return device.Name; } }

		/// <summary>
		/// Routes to the generic enumerator, so both forms list the same measurements.
		/// </summary>
		System.Collections.IEnumerator IEnumerable.GetEnumerator() {
			return ((IEnumerable<Measurement>)this).GetEnumerator();
		}
		#endregion
	}
	#endregion

	#region Methods
	#region DataChannel
	public partial class SimulatedMeasurement {
		#region Properties
		/// <summary>
		/// Time and Data are plain nullable slots that stay null until a caller sets them.
		/// </summary>
		public Nullable<float> Time { get; set; }
		public Nullable<float> Data { get; set; }

		/// <summary>
		/// Always reports the channel as actual, matching the isActual flag the constructor sets.
		/// </summary>
		bool IDataChannel.IsActual { get { return true; } }

		public Nullable<Color> Color { get; set; }
		#endregion
	}
	#endregion

	#region Device
	public partial class SimulatedMeasurement {
		#region Properties
		public string UserFriendlyName { get { return device.UserFriendlyName; } }

		public DeviceErrorKind LastErrorKind { get { return device.LastErrorKind; } }
		public string LastErrorMessage { get { return device.LastErrorMessage; } }
		#endregion

		#region Methods
		public void SetStartingLevel(string feedback, float startingLevel) {
			device.SetStartingLevel(feedback, startingLevel);
		}
		public void SetTargetLevel(string feedback, float targetLevel) {
			device.SetTargetLevel(feedback, targetLevel);
		}
		public bool TryGetStartingLevel(string feedback, out float startingLevel) {
			return device.TryGetStartingLevel(feedback, out startingLevel);
		}
		public bool TryGetTargetLevel(string feedback, out float targetLevel) {
			return device.TryGetTargetLevel(feedback, out targetLevel);
		}
		public void Recalibrate(string feedback) {
			device.Recalibrate(feedback);
		}
		public void RecalibrateTargetLevel(string feedback) {
			device.RecalibrateTargetLevel(feedback);
		}
		public void RecalibrateStartingLevel(string feedback) {
			device.RecalibrateStartingLevel(feedback);
		}
		public void EnableAutoRecalibrate(string feedback) {
			device.EnableAutoRecalibrate(feedback);
		}
		public void DisableAutoRecalibrate(string feedback) {
			device.DisableAutoRecalibrate(feedback);
		}

		/// <summary>
		/// A request for its own id returns this object as the channel; any other id goes to the
		/// device.
		/// </summary>
		public IDataChannel GetDataChannel(string measurementId) {
			if (measurementId == id) {
				return this;
			}
			return device.GetDataChannel(measurementId);
		}
		/// <summary>
		/// Always forwarded, because isSpectral is never set and stays false.
		/// </summary>
		public ISpectralDataChannel GetSpectralDataChannel(string measurementId) {
			return device.GetSpectralDataChannel(measurementId);
		}

		/// <summary>
		/// Returns this object, so lookups through it see the simulated measurement as well as the
		/// wrapped registry's measurements.
		/// </summary>
		public IMeasurementRegistry MeasurementRegistry { get { return this; } }

		public void TryRestart() {
			device.TryRestart();
		}

		public void SetConfigurationOption(string optionName, string optionValue) {
			device.SetConfigurationOption(optionName, optionValue);
		}

		public IDeviceStatusExtras StatusExtras { get { return device.StatusExtras; } }

		public string GetConfigurationOption(string optionName) {
			return device.GetConfigurationOption(optionName);
		}

		public IDeviceScalarDataChannelEvents ScalarDataChannelEvents { get { return device.ScalarDataChannelEvents; } }

		public IDeviceSpectralDataChannelEvents SpectralDataChannelEvents { get { return device.SpectralDataChannelEvents; } }
		#endregion
	}
	#endregion

	#region Measurement Registry
	public partial class SimulatedMeasurement {
		#region Methods
		/// <summary>
		/// Its own id is checked first, so this object is returned even if the registry also holds
		/// a measurement with that id.
		/// </summary>
		public Measurement FindMeasurement(string measurementId) {
			if (measurementId == id) {
				return this;
			}
			return measurementRegistry.FindMeasurement(measurementId);
		}

		public bool IsReady { get { return measurementRegistry.IsReady; } }

		/// <summary>
		/// Copies the registry into a new list and appends this measurement, so it always comes
		/// last. Registry changes made later don't affect an enumeration already running.
		/// </summary>
		public IEnumerator<Measurement> GetEnumerator() {
			var measurements = new List<Measurement>(measurementRegistry);
			measurements.Add(this);
			return measurements.GetEnumerator();
		}
		#endregion
	}
	#endregion

	#region Initialization
	public partial class SimulatedMeasurement {
		/// <summary>
		/// Checks all inputs before storing anything: a null or empty id throws ArgumentException,
		/// and a null registry or device throws NullReferenceException.
		/// </summary>
		public SimulatedMeasurement(IMeasurementRegistry measurementRegistry, IDevice device, MeasurementInfo measurementInfo)
			: base() {
			if (string.IsNullOrEmpty(measurementInfo.Id)) {
				throw new ArgumentException("Measurement ID is not specified");
			}
			if (measurementRegistry == null) {
				throw new NullReferenceException("Measurement registry is null");
			}
			if (device == null) {
				throw new NullReferenceException("Device is null");
			}

			id = measurementInfo.Id;
			name = measurementInfo.Name;
			units = measurementInfo.Units;
			shortUnits = measurementInfo.ShortUnits;
			range = measurementInfo.Range;
			isActual = true;

			this.measurementRegistry = measurementRegistry;
			this.device = device;
		}
	}
	#endregion
	#endregion
}
