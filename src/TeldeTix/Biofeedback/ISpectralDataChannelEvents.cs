/*
 * Carries the single event raised when a spectral data channel is updated.
 */
namespace TeldeTix.Biofeedback
{
    public interface ISpectralDataChannelEvents
    {
        event SpectralDataChannelUpdatedDelegate Updated;
    }
}
