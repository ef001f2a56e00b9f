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
    }
}
