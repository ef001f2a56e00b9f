namespace TeldeTix {
	/// <summary>
	/// Manager of the server display.  Allows GUI entry points to pause the display by
	/// holding a <see cref="IServerDisplayPause"/> instance
	/// </summary>
	public interface IServerDisplayManager
	{
		/// <summary>
		/// Acquires the display pause.
		/// </summary>
		/// <returns>The display pause.</returns>
		/// <param name="displayName">Display name.</param>
		IServerDisplayPause AcquireDisplayPause(string displayName);
	}
}
