namespace TeldeTix.Graphing.Generic
{
	/// <summary>
	/// Typed chunk of a clipped line: the typed points of the line and the ranged points of the chunk.
	/// </summary>
	public interface IGraphLineChunk<TPoint> : IGraphLine<TPoint>, TeldeTix.Graphing.IGraphLineChunk where TPoint : struct, IGraphLinePoint
	{
	}
}
