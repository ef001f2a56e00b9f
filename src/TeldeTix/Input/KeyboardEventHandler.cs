/*
 * Handler type for KeyStateChanged, passing the monitor and its event arguments.
 */
namespace TeldeTix.Input
{
    public delegate void KeyboardEventHandler(IKeyboardMonitor sender, KeyboardEventArgs keyboardEventArgs);
}
