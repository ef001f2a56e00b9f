/*
 * Three audio recording choices for a session: always record, never record, or ask the user.
 */
namespace TeldeTix.Session
{
	public enum SessionAudioMode
	{
        AlwaysRecordAudio,
        NeverRecordAudio,
        AskUser,
    }
}
