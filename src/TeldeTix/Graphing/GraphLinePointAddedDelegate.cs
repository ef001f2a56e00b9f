/*
 * Handler type for a line's PointAdded event; it passes the line but not the added point.
 */
namespace TeldeTix.Graphing
{
    public delegate void GraphLinePointAddedDelegate(IGraphLine sender);
}
