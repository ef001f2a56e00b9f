/*
 * Handler type for a clipper's Updated event; it passes only the clipper.
 */
namespace TeldeTix.Graphing
{
    public delegate void GraphLineClipperUpdatedDelegate(IGraphLineClipper sender);
}
