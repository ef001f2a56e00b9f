using UnityEngine;

namespace TeldeTix.Input
{
    /// <summary>
    /// Keyboard event arguments.
    /// </summary>
    public struct KeyboardEventArgs
    {
        /// <summary>
        /// State of the key.
        /// </summary>
        public KeyState KeyState { get; set; }

        /// <summary>
        /// Keyboard event flags.
        /// </summary>
        public EventModifiers Modifiers { get; set; }

        /// <summary>
        /// Key that was affected.
        /// </summary>
        public KeyCode Key { get; set; }
    }
}
