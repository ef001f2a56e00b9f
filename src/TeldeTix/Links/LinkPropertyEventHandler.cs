/*
 * Handler type passing the link, its property, and flags saying which parts were updated.
 */
namespace TeldeTix.Links
{
    public delegate void LinkPropertyEventHandler<T>(T link, ILinkProperty linkProperty, LinkPropertyUpdateFlags flags);
}
