/*
 * A piece of a line whose indexer returns ranged points, with events for growing and rebuilding.
 */
using UnityEngine;

namespace TeldeTix.Graphing
{
	public interface IGraphLineChunk : IGraphLine
    {
        event GraphLineChunkGrownDelegate Grown;
        event GraphLineChunkRebuiltDelegate Rebuilt;

        new RangedGraphLinePoint? this[int index] { get; }

	}
}
