/*
 * A graph point that may also carry a color, which can be null.
 */
using UnityEngine;

namespace TeldeTix.Graphing
{
	public interface IColoredGraphLinePoint : IGraphLinePoint
	{
        Color? Color { get; }
	}
}
