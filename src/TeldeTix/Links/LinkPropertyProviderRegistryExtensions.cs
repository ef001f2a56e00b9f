namespace TeldeTix.Links
{
	/// <summary>
	/// Picks the registry of one link type on an object that is a registry for several.
	/// </summary>
	public static class LinkPropertyProviderRegistryExtensions
	{
		public static ILinkPropertyProvider<T> GetLinkPropertyProviderForFeedback<T>(this ILinkPropertyProviderRegistry<T> registry, string feedback)
		{
			return registry.GetLinkPropertyProviderForFeedback(feedback);
		}
	}
}
