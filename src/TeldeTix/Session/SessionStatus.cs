namespace TeldeTix.Session
{
    /// <summary>
    /// Recording state of a session.
    /// </summary>
    public enum SessionStatus
    {
        Stopped,
        Recording,
        Paused,
        // Not reported by the engine: no session known yet, and a session not started yet.
        None,
        New,
    }
}
