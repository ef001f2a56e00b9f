/*
 * Typed observable line whose PointRemoved event hides the base event and passes the TPoint struct
 * instead of a Vector2.
 */
namespace TeldeTix.Graphing.Generic
{
	public interface IObservableGraphLine<TPoint> : TeldeTix.Graphing.IGraphLine, TeldeTix.Graphing.IObservableGraphLine, IGraphLine<TPoint> where TPoint : struct, IGraphLinePoint
	{
        new event GraphLinePointRemovedDelegate<TPoint> PointRemoved;
    }
}
