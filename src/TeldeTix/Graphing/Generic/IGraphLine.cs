/*
 * Typed graph line whose indexer hides the base Vector2 indexer and returns TPoint values.
 */
using UnityEngine;

namespace TeldeTix.Graphing.Generic
{
	public interface IGraphLine<TPoint> : TeldeTix.Graphing.IGraphLine where TPoint : struct, IGraphLinePoint
	{
        new TPoint? this[int index] { get; }
	}
}
