/*
 * Typed removal handler that passes the line, the removed index and the point struct.
 */
using UnityEngine;

namespace TeldeTix.Graphing.Generic
{
	public delegate void GraphLinePointRemovedDelegate<TPoint>(IGraphLine<TPoint> sender, int index, TPoint point) where TPoint : struct, IGraphLinePoint;
}
