/*
 * Holds a mouse position as whole-number screen coordinates. It converts to and from Unity vectors
 * by rounding each axis to the nearest integer, and compares two positions by value on both axes.
 */
using UnityEngine;

namespace TeldeTix.Input
{
    /// <summary>
    /// Represents the coordinates of the mouse's position.
    /// </summary>
    public struct MousePosition : System.IEquatable<MousePosition>
    {
        /// <summary>
        /// Defines the x coordinate.
        /// </summary>
        public int X;

        /// <summary>
        /// Defines the y coordinate.
        /// </summary>
        public int Y;

        /// <summary>
        /// True when either coordinate falls outside [0, width) or [0, height) of the current
        /// screen. On a 1920-wide screen, X = 1920 counts as off screen.
        /// </summary>
        public bool IsOffScreen
        {
            get { return X < 0 || Y < 0 || X >= Screen.width || Y >= Screen.height; }
        }

        public static MousePosition Current
        {
            // Goes through the Vector3 conversion below, so z is dropped and x and y are rounded.
            get { return UnityEngine.Input.mousePosition; }
        }
        public override bool Equals(object obj)
        {
            if (null == obj) { return false; }
            if (!(obj is MousePosition)) { return false; }

            MousePosition m = (MousePosition)obj;
            return this.Equals(m);
        }

        public bool Equals(MousePosition other)
        {
            return this.X == other.X && this.Y == other.Y;
        }

        public override int GetHashCode()
        {
            // XOR of both axes, so swapped coordinates such as (3, 5) and (5, 3) share a hash.
            return this.X ^ this.Y;
        }

        public override string ToString()
        {
            // Doubled braces emit literal braces, giving text such as {x: 3, y: 5}.
            return string.Format("{{x: {0}, y: {1}}}", this.X, this.Y);
        }

        /// <summary>
        /// Mathf.RoundToInt rounds halves to even: 2.5 becomes 2 and 3.5 becomes 4.
        /// </summary>
        public static implicit operator MousePosition(Vector2 v)
        {
            return new MousePosition
            {
                X = Mathf.RoundToInt(v.x),
                Y = Mathf.RoundToInt(v.y)
            };
        }

        public static implicit operator Vector2(MousePosition mousePos)
        {
            return new Vector2()
            {
                x = mousePos.X,
                y = mousePos.Y
            };
        }

        public static implicit operator MousePosition(Vector3 v)
        {
            return new MousePosition()
            {
                X = Mathf.RoundToInt(v.x),
                Y = Mathf.RoundToInt(v.y)
            };
        }

        public static bool operator ==(MousePosition first, MousePosition second)
        {
            return first.Equals(second);
        }

        public static bool operator !=(MousePosition first, MousePosition second)
        {
            return !first.Equals(second);
        }
    }
}
