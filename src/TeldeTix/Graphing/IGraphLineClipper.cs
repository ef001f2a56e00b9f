/*
 * Exposes a line as indexed chunks under a settable bounds rectangle, with one event for whole
 * updates and one for a single chunk by index.
 */
using UnityEngine;

namespace TeldeTix.Graphing
{
	public interface IGraphLineClipper
	{
        event GraphLineClipperUpdatedDelegate Updated;
        event GraphLineChunkUpdatedDelegate ChunkUpdated;

        Rect Bounds { get; set; }

        IGraphLine GraphLine { get; }

        int ChunkCount { get; }
        IGraphLineChunk this[int index] { get; }
    }
}
