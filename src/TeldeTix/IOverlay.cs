namespace TeldeTix
{
    /// <summary>
    /// An overlay that is laid out within a given rectangle and rendered on GUI refresh.
    /// </summary>
    public interface IOverlay
    {
        /// <summary>
        /// This delegate is called on each GUI refresh when visual entries are enabled
        /// </summary>
        void Render();

        /// <summary>
        /// Takes the offered rectangle and a size limit and returns the rectangle the overlay will
        /// occupy.
        /// </summary>
        UnityEngine.Rect Layout(UnityEngine.Rect rect, UnityEngine.Vector2 maxSize);
    }
}
