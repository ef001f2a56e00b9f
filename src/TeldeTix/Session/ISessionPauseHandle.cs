/*
 * A handle from the session manager that is released by calling Close.
 */
namespace TeldeTix.Session
{
    public interface ISessionPauseHandle
    {
        void Close();
    }
}
