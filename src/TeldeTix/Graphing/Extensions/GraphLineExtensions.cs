/*
 * Adds GetPoint, which reads an IGraphLine point through the line's indexer.
 */
using UnityEngine;

namespace TeldeTix.Graphing.Extensions
{
    public static class GraphLineExtensions
    {
        public static Vector2? GetPoint(this IGraphLine graphLine, int index)
        {
            return graphLine[index];
        }
    }
}
