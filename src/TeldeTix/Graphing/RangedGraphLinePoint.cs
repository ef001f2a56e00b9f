using UnityEngine;

namespace TeldeTix.Graphing
{
    /// <summary>
    /// A point ranged within some value.
    /// </summary>
    public struct RangedGraphLinePoint
    {
        /// <summary>
        /// Coordinates.
        /// </summary>
        public readonly Vector2 Coords;

        /// <summary>
        /// Value of the point is computed as the percentage to the original point.
        /// </summary>
        public readonly float PercentToOriginal;

        /// <summary>
        /// Initializes instance.
        /// </summary>
        /// <param name="coords"></param>
        public RangedGraphLinePoint(Vector2 coords,
                                    float percentToOriginal)
        {
            // PercentToOriginal is the share of the original segment that this clipped point still
            // covers, and 1 means the point was not clipped.
            Coords = coords;
            PercentToOriginal = percentToOriginal;
        }

        /// <summary>
        /// Initializes instance.
        /// </summary>
        /// <param name="coords"></param>
        public RangedGraphLinePoint(Vector2 coords)
        {
            Coords = coords;
            // A point inside the bounds was not moved, so it keeps the whole of its segment.
            PercentToOriginal = 1.0f;
        }
    }
}
