namespace TeldeTix
{
	/// <summary>
	/// The log of the client's own messages: it writes to the Unity log.
	/// </summary>
	public static class MonoLog
	{
		public static void Info(string message)
		{
			UnityEngine.Debug.Log(message);
		}
	}
}
