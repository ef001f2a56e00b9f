/*
 * Provides 2D line and 1D range helpers built on Unity's Mathf. Line classifies two points as
 * vertical, horizontal or sloped (Steep) and keeps only the values its type needs, so GetX and
 * GetY answer from either a slope and intercept or a fixed coordinate. Range maps values between
 * its bounds and a normalized 0-1 scale, with the bounds in either order, and maps differences
 * onto a -1 to 1 scale. A range whose bounds are approximately equal is Empty and maps to 0 or
 * Min.
 */
using UnityEngine;

namespace TeldeTix
{
    public static class Math
    {
        public enum LineType { None, Horizontal, Vertical, Steep };

        public enum RangeType { Empty, Positive, Negative };

        /// <summary>
        /// Approximately equal bounds give Empty even if max is slightly below min; otherwise the
        /// sign of max - min decides, e.g. (10, 2) is Negative.
        /// </summary>
        public static RangeType GetRangeType(float min, float max)
        {
            if (Mathf.Approximately(max - min, 0f))
            {
                return RangeType.Empty;
            }
            else if (max > min)
            {
                return RangeType.Positive;
            }
            else
            {
                return RangeType.Negative;
            }
        }

        /// <summary>
        /// Fields that the line's Type does not use stay NaN; default(Line) has Type None and every
        /// field 0.
        /// </summary>
        public struct Line
        {
            private readonly float x;
            private readonly float y;
            private readonly float slope;
            private readonly float intercept;

            public readonly LineType Type;

            public Line(Vector2 start, Vector2 end)
            {
                Type = LineType.None;
                x = float.NaN;
                y = float.NaN;
                slope = float.NaN;
                intercept = float.NaN;

                // Vertical is tested first, so two nearly coincident points count as Vertical.
                if (Mathf.Approximately(start.x, end.x))
                {
                    Type = LineType.Vertical;
                    this.x = start.x;
                }
                else if (Mathf.Approximately(start.y, end.y))
                {
                    Type = LineType.Horizontal;
                    this.y = start.y;
                }
                else
                {
                    this.Type = LineType.Steep;
                    // Steep covers every non-axis slope, shallow ones included; e.g. (0,1) to
                    // (2,5) gives slope 2 and intercept 1.
                    this.slope = (end.y - start.y) / (end.x - start.x);
                    this.intercept = start.y - slope * start.x;
                }
            }

            private Line(LineType type, float x, float y, float slope, float intercept)
            {
                Type = type;
                this.x = x;
                this.y = y;
                this.slope = slope;
                this.intercept = intercept;
            }

            /// <summary>
            /// For a Steep line this solves y = slope*x + intercept for x; any other type returns
            /// the stored x, which is NaN for a Horizontal line.
            /// </summary>
            public float GetX(float y)
            {
                if (Type == LineType.Steep)
                {
                    return (y - intercept) / slope;
                }
                else
                {
                    return x;
                }
            }

            /// <summary>
            /// For any type but Steep this returns the stored y, which is NaN for a Vertical line.
            /// </summary>
            public float GetY(float x)
            {
                if (Type == LineType.Steep)
                {
                    return slope * x + intercept;
                }
                else
                {
                    return y;
                }
            }

            public float this[float x]
            {
                get { return GetY(x); }
            }

            public static Line Vertical(float x)
            {
                return new Line(LineType.Vertical, x, float.NaN, float.NaN, float.NaN);
            }

            public static Line Horizontal(float y)
            {
                return new Line(LineType.Horizontal, float.NaN, y, float.NaN, float.NaN);
            }

            /// <summary>
            /// Returns the perpendicular through pivot. For a Steep line the angle is turned by a
            /// right angle through tan(atan(slope) + pi/2), which equals -1/slope; e.g. slope 2
            /// through (1,1) gives slope -0.5 and intercept 1.5. A None line gives default(Line).
            /// </summary>
            public static Line Orthogonal(Line line, Vector2 pivot)
            {
                if (line.Type == LineType.None)
                {
                    return new Line();
                }
                else if (line.Type == LineType.Horizontal)
                {
                    return Vertical(pivot.x);
                }
                else if (line.Type == LineType.Vertical)
                {
                    return Horizontal(pivot.y);
                }

                var slope = Mathf.Tan(Mathf.Atan(line.slope) + Mathf.PI / 2f);
                var intercept = pivot.y - slope * pivot.x;
                return new Line(LineType.Steep, float.NaN, float.NaN, slope, intercept);
            }
        }

        /// <summary>
        /// Min and Max may come in either order; Type, computed once in the constructor, decides
        /// how every mapping treats them.
        /// </summary>
        public struct Range : System.IEquatable<Range>
        {
            public Range(float min, float max)
            {
                this.Min = min;
                this.Max = max;
                this.Type = Math.GetRangeType(min, max);
            }

            /// <summary>
            /// Both bounds are included, in either order; an Empty range contains only values
            /// approximately equal to Min.
            /// </summary>
            public bool Contains(float value)
            {
                switch (Type)
                {
                    case RangeType.Positive:
                        return value >= Min && value <= Max;
                    case RangeType.Negative:
                        return value >= Max && value <= Min;
                    default:
                        return Mathf.Approximately(value, Min);
                };
            }

            /// <summary>
            /// Outputs a normalized position only for contained values, so the result lies between
            /// 0 and 1, or is 0 for an Empty range.
            /// </summary>
            public bool TryClamp(float value, out float ranged)
            {
                ranged = 0f;
                if (!Contains(value))
                {
                    return false;
                }

                ranged = DoUncheckedClamp(value);
                return true;
            }

            /// <summary>
            /// Rejects fractions outside 0-1 and leaves Min in value; otherwise 0 maps to Min and 1
            /// maps to Max.
            /// </summary>
            public bool TryLerp(float ranged, out float value)
            {
                value = Min;
                if (ranged < 0f || ranged > 1f)
                {
                    return false;
                }

                value = DoUncheckedLerp(ranged);
                return true;
            }

            /// <summary>
            /// Like TryClamp but clamps out-of-range results instead of failing; e.g. in (10, 20)
            /// the value 12 gives 0.2 and 25 gives 1.5, clamped to 1. In (20, 10) the value 12
            /// gives 0.8.
            /// </summary>
            public float Clamp(float value)
            {
                float ranged = DoUncheckedClamp(value);
                if (ranged < 0f)
                {
                    ranged = 0f;
                }
                else if (ranged > 1f)
                {
                    ranged = 1f;
                }

                return ranged;
            }

            /// <summary>
            /// Maps a fraction to a value and clamps it between the bounds in either order; e.g. in
            /// (10, 20) a fraction of 1.5 gives 25, clamped to 20. An Empty range returns Min.
            /// </summary>
            public float Lerp(float ranged)
            {
                float value = DoUncheckedLerp(ranged);
                switch (Type)
                {
                    case RangeType.Positive:
                        if (value < Min)
                        {
                            value = Min;
                        }
                        else if (value > Max)
                        {
                            value = Max;
                        }
                        break;
                    case RangeType.Negative:
                        if (value < Max)
                        {
                            value = Max;
                        }
                        else if (value > Min)
                        {
                            value = Min;
                        }
                        break;
                }

                return value;
            }

            /// <summary>
            /// Divides a difference by Max - Min and clamps it to -1..1, so the sign follows the
            /// bound order; e.g. a delta of 5 gives 0.5 in (10, 20) and -0.5 in (20, 10). An Empty
            /// range gives 0.
            /// </summary>
            public float ClampDelta(float value)
            {
                float ranged = DoUncheckedDeltaClamp(value);
                if (ranged < -1f)
                {
                    ranged = -1f;
                }
                else if (ranged > 1f)
                {
                    ranged = 1f;
                }

                return ranged;
            }

            /// <summary>
            /// Inverse of ClampDelta: multiplies by Max - Min and clamps to plus or minus the
            /// span's size; in (20, 10) a fraction of 0.5 gives -5.
            /// </summary>
            public float LerpDelta(float ranged)
            {
                float value = DoUncheckedDeltaLerp(ranged);
                if (Type != RangeType.Empty)
                {
                    var magnitude = Mathf.Abs(Max - Min);
                    if (value < -magnitude)
                    {
                        value = -magnitude;
                    }
                    else if (value > magnitude)
                    {
                        value = magnitude;
                    }
                }

                return value;
            }

            /// <summary>
            /// One formula serves both orders because dividing by a negative span still measures
            /// from Min toward Max. The Empty case returns 0 instead of dividing by a near-zero
            /// span.
            /// </summary>
            private float DoUncheckedClamp(float value)
            {
                switch (Type)
                {
                    case RangeType.Positive:
                        return (value - Min) / (Max - Min);
                    case RangeType.Negative:
                        return (value - Min) / (Max - Min);
                    default:
                        return 0f;
                }
            }

            private float DoUncheckedLerp(float value)
            {
                switch (Type)
                {
                    case RangeType.Positive:
                        return Min + (Max - Min) * value;
                    case RangeType.Negative:
                        return Min + (Max - Min) * value;
                    default:
                        return Min;
                }
            }

            private float DoUncheckedDeltaClamp(float value)
            {
                switch (Type)
                {
                    case RangeType.Positive:
                        return value / (Max - Min);
                    case RangeType.Negative:
                        return value / (Max - Min);
                    default:
                        return 0f;
                }
            }

            private float DoUncheckedDeltaLerp(float value)
            {
                switch (Type)
                {
                    case RangeType.Positive:
                        return (Max - Min) * value;
                    case RangeType.Negative:
                        return (Max - Min) * value;
                    default:
                        return 0f;
                }
            }

            #region IEquatable<Range> Implementation

            public override bool Equals(object obj)
            {
                if (obj == null)
                {
                    return false;
                }

                if (!(obj is Range))
                {
                    return false;
                }

                Range otherRange = (Range)obj;
                return Equals(otherRange);
            }

            /// <summary>
            /// Types must match and each bound must lie within Epsilon of the other range's bound.
            /// </summary>
            public bool Equals(Range other)
            {
                return Type == other.Type &&
                       Mathf.Abs(Min - other.Min) < Range.Epsilon &&
                       Mathf.Abs(Max - other.Max) < Range.Epsilon;
            }

            /// <summary>
            /// XORs the Type with the floored bounds; e.g. Positive (10.3, 20.7) gives 1 ^ 10 ^ 20.
            /// </summary>
            public override int GetHashCode()
            {
                int hashcode = (int)Type;

                hashcode ^= Mathf.FloorToInt(Min);
                hashcode ^= Mathf.FloorToInt(Max);

                return hashcode;
            }

            #endregion IEquatable<Range> Implementation

            public const float Epsilon = 0.0001f;

            public readonly float Min;
            public readonly float Max;
            public readonly RangeType Type;
        }
    }
}
