/*
 * Exposes the current session, an event for changes to its status, and a way to acquire pause
 * handles on it.
 */
namespace TeldeTix.Session
{
    public interface ISessionManager
    {
        event OnSessionStatusChanged CurrentSessionStatusChanged;

        ISession CurrentSession { get; }

        ISessionPauseHandle AcquireCurrentSessionPauseHandle();

    }
}
