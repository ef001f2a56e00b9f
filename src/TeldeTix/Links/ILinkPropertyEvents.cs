/*
 * Carries the update event for link properties keyed by link type T.
 */
namespace TeldeTix.Links
{
	public interface ILinkPropertyEvents<T>
	{
        event LinkPropertyEventHandler<T> LinkPropertyUpdated;
    }
}
