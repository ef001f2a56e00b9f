/*
 * Handler type that passes the device, the measurement id and the updated spectral channel.
 */
using TeldeTix.Data;

namespace TeldeTix.Biofeedback
{
    public delegate void SpectralDataChannelUpdatedDelegate(IDevice device, string measurementId, ISpectralDataChannel dataChannel);
}
