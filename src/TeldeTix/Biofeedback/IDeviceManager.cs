/*
 * Lists the known devices by index or name, checks whether a device exists, and exposes a shared
 * generic device.
 */
namespace TeldeTix.Biofeedback
{
    public interface IDeviceManager : IFeedbackClassRegistry
    {
        IDevice GenericDevice { get; }

        int DeviceCount { get; }
        bool DeviceExists(IDevice device);
        IDevice FindDevice(string deviceName);
        IDevice GetDeviceAt(int index);
    }
}
