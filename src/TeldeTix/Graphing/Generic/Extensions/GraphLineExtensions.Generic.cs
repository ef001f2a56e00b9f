/*
 * Adds a generic GetPoint extension that reads an IGraphLine<TPoint> point by index through its
 * indexer and returns it as a nullable TPoint.
 */
using TeldeTix.Graphing;
using UnityEngine;

namespace TeldeTix.Graphing.Generic.Extensions
{
    public static class GraphLineExtensions
    {
        public static TPoint? GetPoint<TPoint>(this IGraphLine<TPoint> graphLine,
                                               int index)
            where TPoint : struct,
                           IGraphLinePoint
        {
            return graphLine[index];
        }
    }
}
