/*
 * Handler type for a clipper's ChunkUpdated event, naming the clipper and the chunk index.
 */
namespace TeldeTix.Graphing
{
    public delegate void GraphLineChunkUpdatedDelegate(IGraphLineClipper sender, int chunkIndex);
}
