/*
 * Looks up the spectral update events of one device by measurement id.
 */
namespace TeldeTix.Biofeedback
{
    public interface IDeviceSpectralDataChannelEvents
    {
        ISpectralDataChannelEvents this[string measurementId] { get; }
    }
}
