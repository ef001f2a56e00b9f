/*
 * Key states as distinct bit values, so Up is 1 and Down is 2.
 */
namespace TeldeTix.Input
{
    public enum KeyState
    {
        Up   = 1 << 0,
        Down = 1 << 1,
    }
}
