/// <summary>
/// A graph interface for classes that support Pause(), Resume() and Stop() methods.  This interface extension is used
/// to select the subset of graphs that support such methods. 
/// </summary>
public interface IRunnableGraph {
	/// <summary>
	/// Pause this instance.  May return <c>false</c> if the underlying graph allows only Stop()
	/// </summary>
	bool Pause ();

	/// <summary>
	/// Stop this instance
	/// </summary>
	void Stop ();

	/// <summary>
	/// Gets if the graph can run.  An indicator that Run() will have an effect
	/// </summary>
	bool CanRun { get; }

	/// <summary>
	/// Gets a value indicating whether this instance is running
	/// </summary>
	/// <value><c>true</c> if this instance is running; otherwise, <c>false</c>.</value>
	bool IsRunning { get; }

	/// <summary>
	/// Gets a value indicating whether this instance's is paused
	/// </summary>
	/// <value><c>true</c> if this instance's is paused; otherwise, <c>false</c>.</value>
	bool IsPaused { get; }

	/// <summary>
	/// Run the current instance.  Accepts an optional starting X axis value (perpendicular to timeline)
	/// </summary>
	/// <remarks>Most graphs are time-based, so x axis is almost always time.  
	/// Some types of graphs, such as centrogram, do not use time as an independant axis, so this value
	/// controls the start of independant axis.</remarks>
	/// <returns><c>true</c> if run, <c>false</c> otherwise.</returns>
	/// <param name="xAxisOffset">Independant axis offset.  <c>0</c> is passed by default, and is an acceptable value for all
	/// graph types.</param>
	bool Run (float xAxisOffset = 0);

	/// <summary>
	/// Resume graphing.  This method supported only on select graphs, and sometimes returns false.  It may also cause (1)
	/// various graph shifting, or (2) the underlying buffers to overflow and cause a problem in the graph.
	/// </summary>
	/// <returns><c>true</c>, if operation is supported, <c>false</c> otherwise.</returns>
	bool Resume ();

	/// <summary>
	/// Whether the graph in the current instance is an XAxis graph
	/// </summary>
	bool XAxisIsTime { get; }
}
