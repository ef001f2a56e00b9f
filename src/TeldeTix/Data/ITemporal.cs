/*
 * Gives an optional time value, shared by scalar and spectral channels.
 */
namespace TeldeTix.Data
{
    public interface ITemporal
    {
        float? Time { get; }
    }
}
