/*
 * Reads a link property's ranged or non-ranged result, falling back to a caller-given default when
 * that result is null.
 */
using UnityEngine;

namespace TeldeTix.Links
{
    public static class Extensions
    {
        /// <summary>
        /// linkProp must not be null, because reading its property would throw.
        /// </summary>
        public static float GetRangedResult(this ILinkProperty linkProp, float defaultValue)
        {
            if (linkProp.RangedResult != null) { return linkProp.RangedResult.Value; }
            return defaultValue;
        }

        public static float GetNonRangedResult(this ILinkProperty linkProp, float defaultValue)
        {
            if (linkProp.NonRangedResult != null) { return linkProp.NonRangedResult.Value; }
            return defaultValue;
        }
    }
}
