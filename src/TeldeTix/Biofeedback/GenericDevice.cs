/*
 * Presents every device held by an IDeviceManager as one IDevice. Each member reads DeviceCount
 * and GetDeviceAt at call time, so results follow whatever devices the manager holds at that
 * moment. Commands such as levels, recalibration, restart and configuration go to all devices in
 * index order, and they do nothing when there are no devices. Queries and event subscriptions that
 * need a single answer go to device 0 and throw InvalidOperationException unless exactly one
 * device is present. Names and error state are merged across all devices.
 */
using System;
using System.Text;
using TeldeTix;
using TeldeTix.Biofeedback;
using TeldeTix.Data;

namespace TeldeTix.Biofeedback {
	public class GenericDevice : IDevice {
		#region Properties
		/// <summary>
		/// Source of the device list, stored as given by the constructor and dereferenced by every
		/// member.
		/// </summary>
		protected IDeviceManager deviceManager;
		#endregion

		#region Events
		/// <summary>
		/// Adding attaches the handler to device 0's own event, so it stays on that device even if
		/// the manager's list changes later. Removing also needs exactly one device and detaches
		/// from whatever device sits at index 0 at that time.
		/// </summary>
		public event DataChannelUpdatedDelegate DataChannelUpdated {
			add {
				// One-device guard shared by the single-answer members: two or more devices throw,
				// and so does zero.
				if (deviceManager.DeviceCount > 1) {
					throw new InvalidOperationException("Two many devices! Can not tell which one to use");
				} else if (deviceManager.DeviceCount < 1) {
					throw new InvalidOperationException("No devices available for the time being");
				}

				deviceManager.GetDeviceAt(0).DataChannelUpdated += value;
			}
			remove {
				if (deviceManager.DeviceCount > 1) {
					throw new InvalidOperationException("Two many devices! Can not tell which one to use");
				} else if (deviceManager.DeviceCount < 1) {
					throw new InvalidOperationException("No devices available for the time being");
				}

				deviceManager.GetDeviceAt(0).DataChannelUpdated -= value;
			}
		}

		/// <summary>
		/// Works like DataChannelUpdated: the handler lives on device 0's spectral event, with the
		/// same one-device guard on add and remove.
		/// </summary>
		public event SpectralDataChannelUpdatedDelegate SpectralDataChannelUpdated {
			add {
				if (deviceManager.DeviceCount > 1) {
					throw new InvalidOperationException("Two many devices! Can not tell which one to use");
				} else if (deviceManager.DeviceCount < 1) {
					throw new InvalidOperationException("No devices available for the time being");
				}

				deviceManager.GetDeviceAt(0).SpectralDataChannelUpdated += value;
			}
			remove {
				if (deviceManager.DeviceCount > 1) {
					throw new InvalidOperationException("Two many devices! Can not tell which one to use");
				} else if (deviceManager.DeviceCount < 1) {
					throw new InvalidOperationException("No devices available for the time being");
				}

				deviceManager.GetDeviceAt(0).SpectralDataChannelUpdated -= value;
			}
		}
		#endregion

		#region Methods
		/// <summary>
		/// Joins each device's Name in index order with single spaces. Devices "A" and "B" give "A
		/// B", and no devices give an empty string.
		/// </summary>
		public string Name {
			get {
				var name = new StringBuilder();
				for (int i = 0; i < deviceManager.DeviceCount; i++) {
					// The space is added only once the builder already holds text, so the result
					// never starts with a separator.
					if (name.Length != 0) {
						name.Append(' ');
					}

					name.Append(deviceManager.GetDeviceAt(i).Name);
				}

				return name.ToString();
			}
		}

		/// <summary>
		/// Built the same way as Name, but from each device's UserFriendlyName.
		/// </summary>
		public string UserFriendlyName {
			get {
				var name = new StringBuilder();
				for (int i = 0; i < deviceManager.DeviceCount; i++) {
					if (name.Length != 0) {
						name.Append(' ');
					}

					name.Append(deviceManager.GetDeviceAt(i).UserFriendlyName);
				}

				return name.ToString();
			}
		}

		/// <summary>
		/// Zero devices report None, and a single device reports its own kind.
		/// </summary>
		public virtual DeviceErrorKind LastErrorKind {
			get {
				if (deviceManager.DeviceCount < 1) {
					// No devices
					return DeviceErrorKind.None;
				} else if (deviceManager.DeviceCount == 1) {
					return deviceManager.GetDeviceAt(0).LastErrorKind;
				}

				// Several devices.
				// Pausing errors from any of the devices takes the precedence.
				// If none of the devices has a pausing error then any other error from any of the devices is returned.
				var errorKind = DeviceErrorKind.None;
				// With several devices, the first PausingError in index order wins and ends the
				// scan. Otherwise the last non-None kind seen is kept, so if devices 0 and 2 have
				// different non-pausing errors, the result is device 2's.
				for (int i = 0; i < deviceManager.DeviceCount; i++) {
					var device = deviceManager.GetDeviceAt(i);
					if (device.LastErrorKind == DeviceErrorKind.PausingError) {
						errorKind = device.LastErrorKind;
						break;
					} else if (device.LastErrorKind != DeviceErrorKind.None) {
						errorKind = device.LastErrorKind;
					}
				}
				return errorKind;
			}
		}

		/// <summary>
		/// No devices give an empty string, and a single device gives its message unchanged,
		/// without the name prefix used below.
		/// </summary>
		public virtual string LastErrorMessage {
			get {
				if (deviceManager.DeviceCount < 1) {
					return string.Empty; // No devices
				} else if (deviceManager.DeviceCount == 1) {
					return deviceManager.GetDeviceAt(0).LastErrorMessage;
				}

				// With several devices, each non-empty message becomes a line "<UserFriendlyName>
				// error: <message>". Devices with null or empty messages are skipped, so if none
				// has a message the result is empty.
				var errorMessage = new StringBuilder();
				for (int i = 0; i < deviceManager.DeviceCount; i++) {
					var device = deviceManager.GetDeviceAt(i);
					if (string.IsNullOrEmpty(device.LastErrorMessage)) {
						continue;
					}
					// The line break goes before every line after the first, so the text has no
					// trailing newline.
					if (errorMessage.Length != 0) {
						errorMessage.AppendLine();
					}
					errorMessage.Append(device.UserFriendlyName);
					errorMessage.Append(" error: ");
					errorMessage.Append(device.LastErrorMessage);
				}

				return errorMessage.ToString();
			}
		}

		/// <summary>
		/// Every device gets the same feedback name and level.
		/// </summary>
		public virtual void SetStartingLevel(string feedback, float startingLevel) {
			for (int i = 0; i < deviceManager.DeviceCount; i++)
				deviceManager.GetDeviceAt(i).SetStartingLevel(feedback, startingLevel);
		}

		public virtual void SetTargetLevel(string feedback, float targetLevel) {
			for (int i = 0; i < deviceManager.DeviceCount; i++)
				deviceManager.GetDeviceAt(i).SetTargetLevel(feedback, targetLevel);
		}

		/// <summary>
		/// Needs exactly one device and returns that device's answer, unlike the setters above,
		/// which write to every device.
		/// </summary>
		public bool TryGetStartingLevel(string feedback, out float startingLevel) {
			if (deviceManager.DeviceCount > 1) {
				throw new InvalidOperationException("Two many devices! Can not tell which one to use");
			} else if (deviceManager.DeviceCount < 1) {
				throw new InvalidOperationException("No devices available for the time being");
			}

			return deviceManager.GetDeviceAt(0).TryGetStartingLevel(feedback, out startingLevel);
		}

		public bool TryGetTargetLevel(string feedback, out float targetLevel) {
			if (deviceManager.DeviceCount > 1) {
				throw new InvalidOperationException("Two many devices! Can not tell which one to use");
			} else if (deviceManager.DeviceCount < 1) {
				throw new InvalidOperationException("No devices available for the time being");
			}

			return deviceManager.GetDeviceAt(0).TryGetTargetLevel(feedback, out targetLevel);
		}

		/// <summary>
		/// The recalibration calls, like the setters, reach every device in index order.
		/// </summary>
		public virtual void Recalibrate(string feedback) {
			for (int i = 0; i < deviceManager.DeviceCount; i++)
				deviceManager.GetDeviceAt(i).Recalibrate(feedback);
		}
		public virtual void RecalibrateTargetLevel(string feedback) {
			for (int i = 0; i < deviceManager.DeviceCount; i++)
				deviceManager.GetDeviceAt(i).RecalibrateTargetLevel(feedback);
		}
		public virtual void RecalibrateStartingLevel(string feedback) {
			for (int i = 0; i < deviceManager.DeviceCount; i++)
				deviceManager.GetDeviceAt(i).RecalibrateStartingLevel(feedback);
		}

		/// <summary>
		/// Auto-recalibration is switched on each device in turn.
		/// </summary>
		public virtual void EnableAutoRecalibrate(string feedback) {
			for (int i = 0; i < deviceManager.DeviceCount; i++)
				deviceManager.GetDeviceAt(i).EnableAutoRecalibrate(feedback);
		}
		public virtual void DisableAutoRecalibrate(string feedback) {
			for (int i = 0; i < deviceManager.DeviceCount; i++)
				deviceManager.GetDeviceAt(i).DisableAutoRecalibrate(feedback);
		}

		/// <summary>
		/// Channel lookups need exactly one device, and measurementId is passed to device 0
		/// unchanged.
		/// </summary>
		public IDataChannel GetDataChannel(string measurementId) {
			if (deviceManager.DeviceCount > 1) {
				throw new InvalidOperationException("Two many devices! Can not tell which one to use");
			} else if (deviceManager.DeviceCount < 1) {
				throw new InvalidOperationException("No devices available for the time being");
			}

			return deviceManager.GetDeviceAt(0).GetDataChannel(measurementId);
		}

		public ISpectralDataChannel GetSpectralDataChannel(string measurementId) {
			if (deviceManager.DeviceCount > 1) {
				throw new InvalidOperationException("Two many devices! Can not tell which one to use");
			} else if (deviceManager.DeviceCount < 1) {
				throw new InvalidOperationException("No devices available for the time being");
			}

			return deviceManager.GetDeviceAt(0).GetSpectralDataChannel(measurementId);
		}

		/// <summary>
		/// Device 0's own registry, behind the one-device guard.
		/// </summary>
		public IMeasurementRegistry MeasurementRegistry {
			get {
				if (deviceManager.DeviceCount > 1) {
					throw new InvalidOperationException("Two many devices! Can not tell which one to use");
				} else if (deviceManager.DeviceCount < 1) {
					throw new InvalidOperationException("No devices available for the time being");
				}

				return deviceManager.GetDeviceAt(0).MeasurementRegistry;
			}
		}

		/// <summary>
		/// Asks each device in turn to restart.
		/// </summary>
		public void TryRestart() {
			for (int i = 0; i < deviceManager.DeviceCount; i++)
				deviceManager.GetDeviceAt(i).TryRestart();
		}

		/// <summary>
		/// The option is written to every device, while GetConfigurationOption reads it back from
		/// device 0 only.
		/// </summary>
		public void SetConfigurationOption(string optionName, string optionValue) {
			for (int i = 0; i < deviceManager.DeviceCount; i++) {
				deviceManager.GetDeviceAt(i).SetConfigurationOption(optionName, optionValue);
			}
		}

		/// <summary>
		/// Status extras and the two event sources below come from device 0 and share the
		/// one-device guard.
		/// </summary>
		public IDeviceStatusExtras StatusExtras {
			get {
				if (deviceManager.DeviceCount > 1) {
					throw new InvalidOperationException("Two many devices! Can not tell which one to use");
				} else if (deviceManager.DeviceCount < 1) {
					throw new InvalidOperationException("No devices available for the time being");
				}

				return deviceManager.GetDeviceAt(0).StatusExtras;
			}
		}

		public string GetConfigurationOption(string optionName) {
			if (deviceManager.DeviceCount > 1) {
				throw new InvalidOperationException("Two many devices! Can not tell which one to use");
			} else if (deviceManager.DeviceCount < 1) {
				throw new InvalidOperationException("No devices available for the time being");
			}

			return deviceManager.GetDeviceAt(0).GetConfigurationOption(optionName);
		}

		public IDeviceScalarDataChannelEvents ScalarDataChannelEvents {
			get {
				if (deviceManager.DeviceCount > 1) {
					throw new InvalidOperationException("Two many devices! Can not tell which one to use");
				} else if (deviceManager.DeviceCount < 1) {
					throw new InvalidOperationException("No devices available for the time being");
				}

				return deviceManager.GetDeviceAt(0).ScalarDataChannelEvents;
			}
		}

		public IDeviceSpectralDataChannelEvents SpectralDataChannelEvents {
			get {
				if (deviceManager.DeviceCount > 1) {
					throw new InvalidOperationException("Two many devices! Can not tell which one to use");
				} else if (deviceManager.DeviceCount < 1) {
					throw new InvalidOperationException("No devices available for the time being");
				}

				return deviceManager.GetDeviceAt(0).SpectralDataChannelEvents;
			}
		}
		#endregion

		#region Initialization
		/// <summary>
		/// Holds the manager by reference, so devices added to it or removed from it later change
		/// what this object reports.
		/// </summary>
		public GenericDevice(IDeviceManager deviceManager) {
			this.deviceManager = deviceManager;
		}
		#endregion
	}
}
