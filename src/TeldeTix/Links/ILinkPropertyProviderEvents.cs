/*
 * Gives the update events for one link value, looked up through the indexer.
 */
namespace TeldeTix.Links
{
	public interface ILinkPropertyProviderEvents<T>
	{
        ILinkPropertyEvents<T> this[T link] { get; }
	}
}
