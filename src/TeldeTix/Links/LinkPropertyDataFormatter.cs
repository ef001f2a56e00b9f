/*
 * Supplies float-to-text formatters, chosen by indexing the shared Select value with either a
 * rounding operation or a decimal-place count.
 */
using System;
using UnityEngine;

namespace TeldeTix.Links
{
    public static class LinkPropertyDataFormatter
    {
        public static readonly Selector Select;

        public struct Selector
        {
            /// <summary>
            /// Each of these rounds to a whole number before formatting, so 2.3 gives "3" with ceil
            /// and "2" with floor.
            /// </summary>
            private static readonly Func<float, string> ceil = (float v) => { return Mathf.CeilToInt(v).ToString(); };
            private static readonly Func<float, string> floor = (float v) => { return Mathf.FloorToInt(v).ToString(); };
            private static readonly Func<float, string> round = (float v) => { return Mathf.RoundToInt(v).ToString(); };

            public Func<float, string> this[LinkPropertyResultRoundingOperation op]
            {
                get
                {
                    switch (op)
                    {
                        case LinkPropertyResultRoundingOperation.Ceil: return Selector.ceil;
                        case LinkPropertyResultRoundingOperation.Round: return Selector.round;
                        case LinkPropertyResultRoundingOperation.Floor: return Selector.floor;
                    };
                    // Any other operation value yields null rather than a formatter.
                    return null;
                }
            }

            public Func<float, string> this[NumDecimalPlaces n]
            {
                get
                {
                    // Builds a fixed-point format such as "F2", so 3.14159 with two places gives
                    // "3.14" in the current culture. A new delegate is created on each read.
                    return (float v) => { return v.ToString("F" + n.Value.ToString()); };
                }
            }
        }
    }
}
