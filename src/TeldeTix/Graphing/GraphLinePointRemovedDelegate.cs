/*
 * Handler type for a line's PointRemoved event, giving the removed point's index and value.
 */
using UnityEngine;

namespace TeldeTix.Graphing
{
    public delegate void GraphLinePointRemovedDelegate(IGraphLine sender, int index, Vector2 point);
}
