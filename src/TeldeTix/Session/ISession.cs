/*
 * Read-only view of a session's status, time, type and subtype.
 */
using System;

namespace TeldeTix.Session
{
    public interface ISession
    {
        SessionStatus Status { get; }
        float Time { get; }
        string Type { get; }
        string Subtype { get; }
    }
}
