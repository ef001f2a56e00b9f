/*
 * Enumerates registry entries and returns the link property provider for a feedback name.
 */
using System.Collections.Generic;

namespace TeldeTix.Links
{
    public interface ILinkPropertyProviderRegistry<T> : IEnumerable<LinkPropertyProviderRegistryEntry<T>>
	{
        ILinkPropertyProvider<T> GetLinkPropertyProviderForFeedback(string feedback);
    }
}
