/*
 * Handler type passing the session together with its previous and new status.
 */
namespace TeldeTix.Session
{
    public delegate void OnSessionStatusChanged(ISession session, SessionStatus fromStatus, SessionStatus toStatus);
}
