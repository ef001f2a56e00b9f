/*
 * Carries the single event raised when a scalar data channel is updated.
 */
using TeldeTix.Data;

namespace TeldeTix.Biofeedback
{
    public interface IScalarDataChannelEvents
    {
        event DataChannelUpdatedDelegate Updated;
    }
}
