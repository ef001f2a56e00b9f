/*
 * A graph line that raises events when points are added or removed.
 */
using UnityEngine;

namespace TeldeTix.Graphing
{
	public interface IObservableGraphLine : IGraphLine
	{
        event GraphLinePointAddedDelegate PointAdded;
        event GraphLinePointRemovedDelegate PointRemoved;
	}
}
