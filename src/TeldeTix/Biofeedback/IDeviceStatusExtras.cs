/*
 * Enumerates a device's extra status values and finds one by its name.
 */
using System.Collections.Generic;

namespace TeldeTix.Biofeedback
{
    public interface IDeviceStatusExtras : IEnumerable<IDeviceStatusExtra>
    {
        IDeviceStatusExtra this[string extra] { get; }
    }
}
