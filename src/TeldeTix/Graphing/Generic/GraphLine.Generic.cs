using TeldeTix.Graphing;
using System.Collections.Generic;
using UnityEngine;

namespace TeldeTix.Graphing.Generic
{
    /// <summary>
    /// A graphing line holds points.
    /// </summary>
    /// <typeparam name="TPoint">Type of point.</typeparam>
    public class GraphLine<TPoint> : IGraphLine,
                                     IGraphLine<TPoint>
        where TPoint : struct,
                       IGraphLinePoint
    {
        /// <summary>
        /// Calculation flags.
        /// </summary>
        [System.FlagsAttribute]
        private enum CalcFlags
        {
            /// <summary>
            /// None.
            /// </summary>
            None              = 0,

            /// <summary>
            /// Axis boundaries.
            /// </summary>
            AxisRanges        = 1,

            /// <summary>
            /// All.
            /// </summary>
            All               = 1
        }

        /// <summary>
        /// Calculation flags.
        /// </summary>
        private CalcFlags calcFlags;

        /// <summary>
        /// List of points.
        /// </summary>
        private List<TPoint> points = new List<TPoint>();

        /// <summary>
        /// Minimum boundaries of the graph line.
        /// </summary>
        private Vector2 axisMin = new Vector2(float.MaxValue, float.MaxValue);

        /// <summary>
        /// Maximum boundaries of the graph line.
        /// </summary>
        private Vector2 axisMax = new Vector2(float.MinValue, float.MinValue);

        /// <summary>
        /// Initializes instance.
        /// </summary>
        public GraphLine()
        {
        }

        /// <summary>
        /// Gets a point at an index.
        /// </summary>
        /// <param name="index">Index.</param>
        /// <returns>Indexed point.</returns>
        Vector2? IGraphLine.this[int index]
        {
            // Copies only X and Y into a Vector2, so any extra data carried by TPoint is lost
            // through this interface.
            get
            {
                if (index < 0 ||
                    index >= points.Count)
                {
                    return null;
                }

                return new Vector2(points[index].X,
                                   points[index].Y);
            }
        }

        /// <summary>
        /// Processes calculation flags.
        /// </summary>
        private void ProcessCalcFlags()
        {
            // Axis ranges.
            if ((calcFlags & CalcFlags.AxisRanges) == CalcFlags.AxisRanges)
            {
                // Starts from the opposite extremes, so the first point always replaces both min
                // and max. With no points the bounds stay at float.MaxValue and float.MinValue.
                axisMin = new Vector2(float.MaxValue,
                                      float.MaxValue);
                axisMax = new Vector2(float.MinValue,
                                      float.MinValue);

                foreach (TPoint point in points)
                {
                    // X.
                    if (point.X > axisMax.x)
                    {
                        axisMax.x = point.X;
                    }

                    if (point.X < axisMin.x)
                    {
                        axisMin.x = point.X;
                    }

                    // Y.
                    if (point.Y > axisMax.y)
                    {
                        axisMax.y = point.Y;
                    }

                    if (point.Y < axisMin.y)
                    {
                        axisMin.y = point.Y;
                    }
                }

                // Clears the flag only after the full scan, so the next read skips the recount
                // until a removal or Clear sets it again.
                calcFlags &= ~CalcFlags.AxisRanges;
            }
        }

        /// <summary>
        /// Attempts to add a point.
        /// 
        /// It will not add a point if the two points are approximately the same.
        /// </summary>
        /// <param name="point">Point.</param>
        /// <returns>True if successful.</returns>
        public virtual bool TryAddPoint(TPoint point)
        {
            // Check that it has different coordinates than the last point.
            if (points.Count > 0)
            {
                TPoint other = points[points.Count - 1];

                // Skips a point that matches the last one within Mathf.Approximately. Duplicates
                // only count against the previous point, so a line can still return to an earlier
                // position.
                if (Mathf.Approximately(point.X,
                                        other.X) &&
                    Mathf.Approximately(point.Y,
                                        other.Y))
                {
                    return false;
                }
            }

            // Add, set min/max.
            points.Add(point);

            // Adding can only widen the bounds, so they are updated at once instead of flagging a
            // full recount.
            if (point.X > axisMax.x)
            {
                axisMax.x = point.X;
            }

            if (point.X < axisMin.x)
            {
                axisMin.x = point.X;
            }

            if (point.Y > axisMax.y)
            {
                axisMax.y = point.Y;
            }

            if (point.Y < axisMin.y)
            {
                axisMin.y = point.Y;
            }

            return true;
        }

        /// <summary>
        /// Gets the number of points.
        /// </summary>
        public int PointCount
        {
            get { return points.Count; }
        }

        /// <summary>
        /// True if the line is empty.
        /// </summary>
        public bool IsEmpty
        {
            // Fewer than two points counts as empty because one point cannot form a line segment.
            // The Min and Max properties use the same threshold and return null.
            get { return points.Count < 2; }
        }

        /// <summary>
        /// Attempts to remove a point.
        /// </summary>
        /// <param name="index">Index.</param>
        /// <returns>Removed point, if any.</returns>
        public virtual TPoint? TryRemovePoint(int index)
        {
            if (index < 0 ||
                index >= points.Count)
            {
                return null;
            }

            // Grab the point.
            TPoint point = points[index];

            // Remove from list.
            points.RemoveAt(index);

            // Flag to recalculate mins/maxs if we just removed one on the edge.
            // Only a removed point that sat on or beyond an edge can shrink the bounds, so only
            // then is a recount needed, however few points are left: points added later only
            // widen the bounds they find.
            if (point.X <= axisMin.x ||
                point.Y <= axisMin.y ||
                point.X >= axisMax.x ||
                point.Y >= axisMax.y)
            {
                calcFlags |= CalcFlags.AxisRanges;
            }

            return point;
        }

        /// <summary>
        /// Gets a point.
        /// </summary>
        /// <param name="index">Index.</param>
        /// <returns>Point if the index is valid.</returns>
        public TPoint? this[int index]
        {
            get
            {
                if (index < 0 ||
                    index >= points.Count)
                {
                    return null;
                }

                return points[index];
            }
        }

        /// <summary>
        /// Maximum Y.
        /// </summary>
        public float? MaxY
        {
            get
            {
                if (points.Count < 2)
                {
                    return null;
                }

                // Recounts here if a removal flagged it, so the returned bound is current.
                ProcessCalcFlags();

                return axisMax.y;
            }
        }

        /// <summary>
        /// Minimum Y.
        /// </summary>
        public float? MinY
        {
            get
            {
                if (points.Count < 2)
                {
                    return null;
                }

                ProcessCalcFlags();

                return axisMin.y;
            }
        }

        /// <summary>
        /// Maximum X.
        /// </summary>
        public float? MaxX
        {
            get
            {
                if (points.Count < 2)
                {
                    return null;
                }

                ProcessCalcFlags();

                return axisMax.x;
            }
        }

        /// <summary>
        /// Minimum X.
        /// </summary>
        public float? MinX
        {
            get
            {
                if (points.Count < 2)
                {
                    return null;
                }

                ProcessCalcFlags();

                return axisMin.x;
            }
        }

        /// <summary>
        /// Clears the graph line.
        /// </summary>
        public virtual void Clear()
        {
            points.Clear();

            // Sets the flag instead of resetting the bounds, so the stale values are thrown away
            // by the next recount before anything reads them.
            calcFlags |= CalcFlags.AxisRanges;
        }

        /// <summary>
        /// Clones the graph line.
        /// </summary>
        /// <returns>Clone.</returns>
        public IGraphLine Clone()
        {
            GraphLine<TPoint> clone = new GraphLine<TPoint>();

            // Copies the list so later edits to the clone do not change this line. The points are
            // structs, so they are copied too. Events are not copied.
            clone.points = new List<TPoint>(points);
            clone.axisMin = axisMin;
            clone.axisMax = axisMax;
            clone.calcFlags = calcFlags;

            return clone;
        }
    }

    /// <summary>
    /// An observable graph line sends notifications about changes to the graph line.
    /// </summary>
    /// <typeparam name="TPoint">Type of point.</typeparam>
    public class ObservableGraphLine<TPoint> : GraphLine<TPoint>,
                                               IObservableGraphLine,
                                               IObservableGraphLine<TPoint>
        where TPoint : struct,
                       IGraphLinePoint
    {
        /// <summary>
        /// Event that is thrown when a point is removed.
        /// </summary>
        private event GraphLinePointRemovedDelegate pointRemoved;

        /// <summary>
        /// Event that is thrown when a point is removed.
        /// </summary>
        public event GraphLinePointRemovedDelegate<TPoint> PointRemoved;

        /// <summary>
        /// Event that is thrown when a point is added.
        /// </summary>
        public event GraphLinePointAddedDelegate PointAdded;

        /// <summary>
        /// Event that is thrown when a point is removed.
        /// </summary>
        event GraphLinePointRemovedDelegate IObservableGraphLine.PointRemoved
        {
            // The non-generic interface event is backed by its own private field, so handlers on
            // it and on the generic PointRemoved are kept and raised separately.
            add { pointRemoved += value; }
            remove { pointRemoved -= value; }
        }

        /// <summary>
        /// Initializes the instance.
        /// </summary>
        public ObservableGraphLine()
        {
        }

        /// <summary>
        /// Attempts to add a point.
        /// 
        /// This will not add the point if it is approximately the same as the previous point added.
        /// </summary>
        /// <param name="point"></param>
        /// <returns></returns>
        public override bool TryAddPoint(TPoint point)
        {
            // Base class.
            if (!base.TryAddPoint(point))
            {
                return false;
            }

            // Post notification.
            if (PointAdded != null)
            {
                PointAdded(this);
            }

            return true;
        }

        /// <summary>
        /// Attempts to remove a point.
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public override TPoint? TryRemovePoint(int index)
        {
            // Base class.
            TPoint? removePoint = base.TryRemovePoint(index);

            // Nothing was removed, so no event is raised.
            if (!removePoint.HasValue)
            {
                return removePoint;
            }

            // Posts notification.
            if (PointRemoved != null)
            {
                PointRemoved(this,
                             index,
                             removePoint.Value);
            }

            // Non-generic listeners get the removed point as a Vector2 made from its X and Y.
            if (pointRemoved != null)
            {
                pointRemoved(this,
                             index,
                             new Vector2(removePoint.Value.X, removePoint.Value.Y));
            }

            return removePoint;
        }
    }
}
