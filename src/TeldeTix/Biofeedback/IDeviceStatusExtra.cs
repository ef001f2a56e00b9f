/*
 * Describes one named status value of a device, with an event raised when it is updated.
 */
namespace TeldeTix.Biofeedback
{
    public interface IDeviceStatusExtra
    {
        event DeviceStatusExtraUpdatedDelegate Updated;

        string Name { get; }
        string Value { get; }
    }
}
