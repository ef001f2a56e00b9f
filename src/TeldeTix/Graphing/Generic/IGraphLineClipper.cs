/*
 * Typed clipper over an observable typed line that exposes typed chunks; its new members hide the
 * base ones.
 */
namespace TeldeTix.Graphing.Generic
{
	public interface IGraphLineClipper<TPoint> : TeldeTix.Graphing.IGraphLineClipper where TPoint : struct, IGraphLinePoint
	{
        new IObservableGraphLine<TPoint> GraphLine { get; set; }

        new IGraphLineChunk<TPoint> this[int index] { get; }
	}
}
