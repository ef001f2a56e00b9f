using TeldeTix.Graphing;
using System.Collections.Generic;
using UnityEngine;

namespace TeldeTix.Graphing.Generic
{
    /// <summary>
    /// A graph line clipper clips point of a graph line according to boundaries.
    /// 
    /// The class produces chunks of points, each one represented by
    /// a IGraphLineChunk.
    /// </summary>
    /// <typeparam name="TPoint">Type of graph line point.</typeparam>
    public class GraphLineClipper<TPoint> : IGraphLineClipper,
                                            IGraphLineClipper<TPoint>
        where TPoint : struct,
                       IGraphLinePoint
    {
        /// <summary>
        /// A graph line chunk holds points according to a set of boundaries.
        /// 
        /// If points exist outside the boundaries, additional points are added as 
        /// approximations of where the two lines would have intersected.
        /// </summary>
        private class GraphLineChunk : GraphLine<TPoint>,
                                       IGraphLine<TPoint>,
                                       IGraphLineChunk,
                                       IGraphLineChunk<TPoint>
        {
            /// <summary>
            /// Event that is thrown when a point is added.
            /// </summary>
            public event GraphLineChunkGrownDelegate Grown;

            /// <summary>
            /// Event that is thrown when a rebuild occurs.
            /// </summary>
            public event GraphLineChunkRebuiltDelegate Rebuilt;

            /// <summary>
            /// Ranged points.
            /// </summary>
            private List<RangedGraphLinePoint> rangedPoints = new List<RangedGraphLinePoint>();

            /// <summary>
            /// Graph line chunk is complete.
            /// </summary>
            private bool isComplete = false;

            /// <summary>
            /// X axis range.
            /// </summary>
            private Math.Range xAxisRange = new Math.Range();

            /// <summary>
            /// Y axis range.
            /// </summary>
            private Math.Range yAxisRange = new Math.Range();

            /// <summary>
            /// Previous point added.
            /// </summary>
            private TPoint? previousPoint = null;

            /// <summary>
            /// Initializes instance.
            /// </summary>
            public GraphLineChunk()
            {
                // Events are on by default. Rebuild turns them off while it refills a chunk and
                // turns them back on when done.
                SendEvents = true;
            }

            /// <summary>
            /// Gets a point.
            /// </summary>
            /// <param name="index">Index.</param>
            /// <returns>Point.</returns>
            RangedGraphLinePoint? IGraphLineChunk.this[int index]
            {
                get
                {
                    if (index < 0 ||
                        index >= rangedPoints.Count)
                    {
                        return null;
                    }

                    return rangedPoints[index];
                }
            }

            /// <summary>
            /// Gets or sets whether events are sent.
            /// </summary>
            public bool SendEvents
            {
                get;
                set;
            }

            /// <summary>
            /// Sends the rebuilt notification.
            /// </summary>
            public void SendRebuilt()
            {
                if (Rebuilt != null)
                {
                    Rebuilt(this);
                }
            }

            /// <summary>
            /// True if the chunk is complete.
            /// </summary>
            public bool IsComplete
            {
                get { return isComplete; }
            }

            /// <summary>
            /// Gets the distance between two vectors.
            /// </summary>
            /// <param name="first">First vector.</param>
            /// <param name="second">Second vector.</param>
            /// <returns>Distance.</returns>
            private static float GetDistance(Vector2 first, Vector2 second)
            {
                float distanceX = first.x - second.x;

                float distanceY = first.y - second.y;

                float distanceXSquared = distanceX * distanceX;

                float distanceYSquared = distanceY * distanceY;

                return Mathf.Sqrt(distanceXSquared + distanceYSquared);
            }

            /// <summary>
            /// Finds an intersection between two points.
            /// </summary>
            /// <param name="first">First point.</param>
            /// <param name="second">Second point.</param>
            /// <returns>New point.</returns>
            private Vector2 FindIntersection(TPoint first,
                                             TPoint second)
            {
                // Tries the four edges in order: min X, max X, min Y, max Y. The first edge where
                // the line gives a real coordinate wins. That crossing may lie outside the other
                // axis range, which is why callers clamp it afterwards.
                Math.Line line = new Math.Line(new Vector2(first.X, first.Y),
                                               new Vector2(second.X, second.Y));

                // Check min X.
                Vector2 newPoint = new Vector2(xAxisRange.Min,
                                               line.GetY(xAxisRange.Min));
                if (!float.IsNaN(newPoint.y))
                {
                    return newPoint;
                }

                // Check max X.
                newPoint.x = xAxisRange.Max;
                newPoint.y = line.GetY(newPoint.x);
                if (!float.IsNaN(newPoint.y))
                {
                    return newPoint;
                }

                // Check min Y.
                newPoint.y = yAxisRange.Min;
                newPoint.x = line.GetX(newPoint.y);
                if (!float.IsNaN(newPoint.x))
                {
                    return newPoint;
                }

                // Check max Y.
                newPoint.y = yAxisRange.Max;
                newPoint.x = line.GetX(newPoint.y);
                if (!float.IsNaN(newPoint.x))
                {
                    return newPoint;
                }

                // NaN on both axes means no edge gave a crossing.
                return new Vector2(float.NaN,
                                   float.NaN);
            }

            /// <summary>
            /// Attempts to add a point.
            /// </summary>
            /// <param name="point"></param>
            /// <returns></returns>
            public override bool TryAddPoint(TPoint point)
            {
                // If this chunk already has a point that is outside its boundary, do not add anything.
                if (isComplete)
                {
                    return false;
                }

                // Get the last point.
                TPoint? lastPoint = this[PointCount - 1];

                // If the new point is within the boundaries defined by this chunk, add.
                if (xAxisRange.Contains(point.X) &&
                    yAxisRange.Contains(point.Y))
                {
                    // Is this the first point that is being added?
                    if (PointCount == 0 &&
                        previousPoint != null &&
                        (!xAxisRange.Contains(previousPoint.Value.X) ||
                         !yAxisRange.Contains(previousPoint.Value.Y)))
                    {
                        // If there is an intersection between the two points, create an approximation.
                        Vector2 firstPoint = FindIntersection(previousPoint.Value,
                                                              point);

                        if (!float.IsNaN(firstPoint.x) &&
                            !float.IsNaN(firstPoint.y) &&
                            base.TryAddPoint(previousPoint.Value))
                        {
                            // Determine the percentage...
                            float totalDistance = GetDistance(new Vector2(previousPoint.Value.X,
                                                                          previousPoint.Value.Y),
                                                              new Vector2(point.X,
                                                                          point.Y));

                            float distance = GetDistance(new Vector2(previousPoint.Value.X,
                                                                     previousPoint.Value.Y),
                                                         new Vector2(firstPoint.x,
                                                                     firstPoint.y));

                            // Gives the share of the segment that lies inside the bounds. For
                            // example, a segment of length 10 that enters 4 units from the outside
                            // point gives 1 - 4/10 = 0.6.
                            float percent = 1.0f - (distance / totalDistance);

                            // Create a ranged point.
                            float newPointX = xAxisRange.Clamp(firstPoint.x);

                            float newPointY = yAxisRange.Clamp(firstPoint.y);

                            rangedPoints.Add(new RangedGraphLinePoint(new Vector2(newPointX,
                                                                                  newPointY),
                                                                      percent));

                            // Send notification.
                            if (SendEvents && Grown != null)
                            {
                                Grown(this);
                            }
                        }
                    }

                    // Add.
                    if (base.TryAddPoint(point))
                    {
                        // Create a ranged point.
                        float x = xAxisRange.Clamp(point.X);

                        float y = yAxisRange.Clamp(point.Y);

                        rangedPoints.Add(new RangedGraphLinePoint(new Vector2(x,
                                                                              y)));

                        // Send notification.
                        if (SendEvents && Grown != null)
                        {
                            Grown(this);
                        }

                        return true;
                    }
                }

                // Else, since the new point is out of bounds, create an approximation and add it.
                else if (lastPoint != null)
                {
                    // Exit case: the line leaves the bounds, so it is cut at the edge and the
                    // chunk is closed.
                    Vector2 newPoint = FindIntersection(lastPoint.Value,
                                                        point);
                    // This chunk is now complete.
                    isComplete = true;

                    // If previous and current are outside the boundaries, we won't create an approximation.
                    if (float.IsNaN(newPoint.x) ||
                        float.IsNaN(newPoint.y))
                    {
                        return false;
                    }

                    if (!base.TryAddPoint(point))
                    {
                        return false;
                    }

                    // Determine the percentage...
                    float totalDistance = GetDistance(new Vector2(lastPoint.Value.X,
                                                                  lastPoint.Value.Y),
                                                      new Vector2(point.X,
                                                                  point.Y));

                    float distance = GetDistance(new Vector2(lastPoint.Value.X,
                                                             lastPoint.Value.Y),
                                                 new Vector2(newPoint.x,
                                                             newPoint.y));

                    // Here the inside part runs from the last point to the edge. For example, a
                    // crossing 3 units along a segment of length 12 gives 3/12 = 0.25.
                    float percent = distance / totalDistance;

                    // Create a ranged point.
                    float newPointX = xAxisRange.Clamp(newPoint.x);

                    float newPointY = yAxisRange.Clamp(newPoint.y);

                    rangedPoints.Add(new RangedGraphLinePoint(new Vector2(newPointX,
                                                                          newPointY),
                                                              percent));
                        
                    // Send notification.
                    if (SendEvents && Grown != null)
                    {
                        Grown(this);
                    }

                    return true;
                }

                // Only a point that was not added reaches this line. Remembering it lets the next
                // inside point build the entry point at the edge.
                previousPoint = point;

                return false;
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

                if (!removePoint.HasValue)
                {
                    return removePoint;
                }

                // Remove ranged point.
                rangedPoints.RemoveAt(index);

                return removePoint;
            }

            /// <summary>
            /// Clears the graph line chunk.
            /// </summary>
            public override void Clear()
            {
                base.Clear();

                rangedPoints.Clear();

                isComplete = false;
                previousPoint = null;
            }

            /// <summary>
            /// Configures this chunk.
            /// </summary>
            /// <param name="bounds"></param>
            public void Configure(Rect bounds)
            {
                // Clearing first drops the old points, so nothing clipped to the previous bounds
                // stays in the chunk.
                Clear();

                xAxisRange = new Math.Range(bounds.xMin, bounds.xMax);
                yAxisRange = new Math.Range(bounds.yMin, bounds.yMax);
            }
        }

        /// <summary>
        /// Updated event.
        /// </summary>
        public event GraphLineClipperUpdatedDelegate Updated;

        /// <summary>
        /// Event that is thrown when the value of a point within a chunk is updated.
        /// </summary>
        public event GraphLineChunkUpdatedDelegate ChunkUpdated;

        /// <summary>
        /// Number of chunks.
        /// 
        /// We may have buffer chunks, so this value may be less than the 
        /// count of the List<T>.
        /// </summary>
        private int chunkCount = 0;

        /// <summary>
        /// Observable.
        /// </summary>
        private IObservableGraphLine<TPoint> graphLine;

        /// <summary>
        /// True if the graph line should be rebuilt.
        /// </summary>
        private bool needsRebuild = false;

        /// <summary>
        /// Chunks.
        /// </summary>
        private List<GraphLineChunk> chunks = new List<GraphLineChunk>();

        /// <summary>
        /// Range.
        /// </summary>
        private Rect bounds = new Rect(0.0f,
                                       0.0f,
                                       0.0f,
                                       0.0f);

        /// <summary>
        /// Initializes the instance.
        /// </summary>
        public GraphLineClipper()
        {
        }

        /// <summary>
        /// Gets the observed graph line.
        /// </summary>
        IGraphLine IGraphLineClipper.GraphLine
        {
            get { return graphLine; }
        }

        /// <summary>
        /// Gets a graph line chunk
        /// </summary>
        /// <param name="index">Index.</param>
        /// <returns>Graph line chunk.</returns>
        IGraphLineChunk IGraphLineClipper.this[int index]
        {
            get { return this[index]; }
        }
        
        /// <summary>
        /// Rebuilds this clipper.
        /// </summary>
        private void Rebuild()
        {
            // Clear all chunks.
            for (int i = 0;
                    i < chunks.Count;
                    i++)
            {
                chunks[i].Clear();

                // Send a rebuild request quickly if the graph line is null.
                if (graphLine == null)
                {
                    chunks[i].SendRebuilt();
                }
            }

            // Clear count.
            chunkCount = 0;

            // Exit if graph line is null.
            if (graphLine == null)
            {
                if (Updated != null)
                {
                    Updated(this);
                }

                return;
            }

            // Current chunk.
            GraphLineChunk chunk = null;

            // Loop through each point of the graph line.
            for (int i = 0;
                 i < graphLine.PointCount;
                 i++)
            {
                // Create a chunk.
                if (chunk == null)
                {
                    // Request a new graph line chunk.
                    if (chunkCount >= chunks.Count)
                    {
                        chunk = new GraphLineChunk();
                        chunks.Add(chunk);
                    }
                    else
                    {
                        chunk = chunks[chunkCount];
                    }

                    // Configure the chunk.
                    chunk.Configure(bounds);

                    // Disable events temporarily since graph line points could
                    // possibly exist outside this chunk.
                    chunk.SendEvents = false;
                }

                // Add the point.
                TPoint? point = graphLine[i];

                // The return value is ignored. A point refused by one chunk is not offered to the
                // next, but the point that closes a chunk is offered again to the next chunk.
                chunk.TryAddPoint(point.Value);

                // When it has filled up, move to use the next chunk.
                if (chunk.IsComplete)
                {
                    // Enable events.
                    chunk.SendEvents = true;

                    // Send events.
                    chunk.SendRebuilt();

                    // Null out the current chunk.
                    chunk = null;

                    // Increment chunk count.
                    chunkCount++;

                    // Offer the closing point to the next chunk so it can build the entry point.
                    i--;
                }
            }

            // Make sure last chunk is enabled.
            if (chunk != null)
            {
                // Enable events.
                chunk.SendEvents = true;

                // Send events.
                chunk.SendRebuilt();

                chunkCount++;
            }

            // Notify.
            if (Updated != null)
            {
                Updated(this);
            }
        }

        /// <summary>
        /// Called when a graph line's point is removed.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="index">Index.</param>
        /// <param name="point">Value.</param>
        private void OnGraphLinePointRemoved(IGraphLine<TPoint> sender,
                                             int index,
                                             TPoint point)
        {
            // A removal can change any chunk, so the whole line is rebuilt at once.
            needsRebuild = false;

            Rebuild();
        }

        /// <summary>
        /// Called when a graph line's point is added.
        /// </summary>
        /// <param name="sender">Sender.</param>
        private void OnGraphLinePointAdded(IGraphLine sender)
        {
            // Is there a current chunk..check if it is full.
            GraphLineChunk chunk = null;

            // Create a new chunk.
            if (chunkCount == 0 ||
                chunks[chunkCount - 1].IsComplete)
            {
                chunkCount++;

                // Request a new graph line chunk.
                if (chunkCount > chunks.Count)
                {
                    chunk = new GraphLineChunk();
                    chunks.Add(chunk);
                }
                else
                {
                    chunk = chunks[chunkCount - 1];
                }

                // Configure the chunk.
                chunk.Configure(bounds);

                // Offer the point that closed the previous chunk so it can build the entry point.
                if (chunkCount > 1 && graphLine.PointCount > 1)
                {
                    chunk.TryAddPoint(graphLine[graphLine.PointCount - 2].Value);
                }
            }
            else
            {
                chunk = chunks[chunkCount - 1];
            }

            // Add the point.
            TPoint? point = graphLine[graphLine.PointCount - 1];

            chunk.TryAddPoint(point.Value);

            // Send notification.
            if (ChunkUpdated != null)
            {
                ChunkUpdated(this,
                             chunkCount - 1);
            }
        }

        /// <summary>
        /// Gets or sets the observed graph line.
        /// </summary>
        public IObservableGraphLine<TPoint> GraphLine
        {
            get { return graphLine; }
            set
            {
                if (graphLine != value)
                {
                    if (graphLine != null)
                    {
                        // Handlers are removed from the old line first, so its later changes no
                        // longer reach this clipper.
                        graphLine.PointRemoved -= OnGraphLinePointRemoved;
                        graphLine.PointAdded -= OnGraphLinePointAdded;
                    }
                    
                    graphLine = value;
                    // The new line is rebuilt lazily, when ChunkCount or the indexer is next read.
                    needsRebuild = true;

                    if (graphLine != null)
                    {
                        graphLine.PointRemoved += OnGraphLinePointRemoved;
                        graphLine.PointAdded += OnGraphLinePointAdded;
                    }
                }
            }
        }

        /// <summary>
        /// Gets the count of chunks.
        /// </summary>
        public int ChunkCount
        {
            get
            {
                // Check if a rebuild needs to occur.
                if (needsRebuild)
                {
                    needsRebuild = false;

                    Rebuild();
                }

                return chunkCount;
            }
        }

        /// <summary>
        /// Gets a graph line chunk.
        /// </summary>
        /// <param name="index">Index of the graph line chunk.</param>
        /// <returns>Graph line chunk if any.</returns>
        public IGraphLineChunk<TPoint> this[int index]
        {
            get
            {
                // Check if a rebuild needs to occur.
                if (needsRebuild)
                {
                    needsRebuild = false;

                    Rebuild();
                }

                // Check index.
                if (index < 0 ||
                    index >= chunkCount)
                {
                    return null;
                }

                // Indices at or above chunkCount return null even when a spare chunk exists at
                // that position.
                return chunks[index];
            }
        }

        /// <summary>
        /// Gets or sets a range to clip to.
        /// </summary>
        public Rect Bounds
        {
            get { return bounds; }
            set
            {
                // Small float differences in the new bounds do not force a rebuild.
                if (!Mathf.Approximately(bounds.x,
                                         value.x) ||
                    !Mathf.Approximately(bounds.y,
                                         value.y) ||
                    !Mathf.Approximately(bounds.width,
                                         value.width) ||
                    !Mathf.Approximately(bounds.height,
                                         value.height))
                {
                    bounds = value;
                    needsRebuild = true;
                }
            }
        }
    }
}
