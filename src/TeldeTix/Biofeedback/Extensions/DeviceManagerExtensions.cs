/*
 * Tells whether the manager holds a device of the given name: true exactly when FindDevice returns
 * non-null.
 */
using TeldeTix.Biofeedback;
using TeldeTix.Data;
using static TeldeTix.Math;

namespace TeldeTix.Biofeedback.Extensions {
	public static class DeviceManagerExtensions {
		public static bool DeviceExists(this IDeviceManager deviceManager, string deviceName) {
			return deviceManager.FindDevice(deviceName) != null;
		}
	}
}
