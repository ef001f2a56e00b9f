/*
 * Handler type for a chunk's Grown event; it passes only the chunk.
 */
namespace TeldeTix.Graphing
{
    public delegate void GraphLineChunkGrownDelegate(IGraphLineChunk sender);
}
