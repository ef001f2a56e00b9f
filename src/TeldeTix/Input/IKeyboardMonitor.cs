/*
 * Queries key states by Unity KeyCode and raises KeyStateChanged with KeyboardEventArgs.
 */
using UnityEngine;

namespace TeldeTix.Input
{
    public interface IKeyboardMonitor
    {
        event KeyboardEventHandler KeyStateChanged;
        bool GetKeyDown(KeyCode key);
        bool GetKeyUp(KeyCode key);
        bool GetKey(KeyCode key);
    }
}
