/*
 * Finds a link property by link value and exposes the matching per-link events.
 */
namespace TeldeTix.Links
{
	public interface ILinkPropertyProvider<T>
	{
		ILinkProperty FindLinkProperty(T link);

        ILinkPropertyProviderEvents<T> Events { get; }
    }
}
