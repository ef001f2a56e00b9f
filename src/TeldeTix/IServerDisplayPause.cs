namespace TeldeTix
{
	/// <summary>
	/// Base interface for all server pause instances.  Hold one of these instances to prevent the underlying implementation from
	/// showing the associated GUI
	/// </summary>
	public interface IServerDisplayPause
	{
		/// <summary>
		/// Release this instance.  This method must be called for each instance acquire was called.  
		/// After calling this method, the underlying data is no longer valid. 
		/// </summary>
		void Release ();
	}
}
