/*
 * Read-only line of 2D points with indexed access, nullable bounds on both axes, an emptiness
 * check, and cloning.
 */
using UnityEngine;

namespace TeldeTix.Graphing
{
	public interface IGraphLine
	{
        int PointCount { get; }

        bool IsEmpty { get; }

        Vector2? this[int index] { get; }
 
        float? MaxY { get; }
        float? MinY { get; }

        float? MaxX { get; }
        float? MinX { get; }

        IGraphLine Clone();
	}
}
