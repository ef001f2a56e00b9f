/*
 * Handler type for a chunk's Rebuilt event; it passes only the chunk.
 */
namespace TeldeTix.Graphing
{
    public delegate void GraphLineChunkRebuiltDelegate(IGraphLineChunk sender);
}
