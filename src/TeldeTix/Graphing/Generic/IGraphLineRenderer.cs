/*
 * Draws one chunk of colored points into a viewport rectangle, with a settable line color and
 * thickness, when Render is called.
 */
using UnityEngine;

namespace TeldeTix.Graphing.Generic
{
	public interface IGraphLineRenderer<TPoint> where TPoint : struct, IColoredGraphLinePoint
	{
        Rect ViewPort { get; set; }

        IGraphLineChunk<TPoint> GraphLine { get; set; }

        Color GraphLineColor { get; set; }
        int GraphLineThickness { get; set; }

        void Render();
    }
}
