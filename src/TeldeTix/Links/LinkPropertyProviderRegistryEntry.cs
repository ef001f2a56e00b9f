/*
 * Pairs a feedback class name with the link property provider registered for it.
 */
namespace TeldeTix.Links
{
    public struct LinkPropertyProviderRegistryEntry<T>
    {
        public string FeedbackClassName { get; set; }
        public ILinkPropertyProvider<T> LinkPropertyProvider { get; set; }
    }
}
