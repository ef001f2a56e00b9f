/*
 * Looks up the scalar update events of one device by measurement id.
 */
namespace TeldeTix.Biofeedback
{
    public interface IDeviceScalarDataChannelEvents
    {
        IScalarDataChannelEvents this[string measurementId] { get; }
    }
}
