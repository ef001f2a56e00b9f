namespace TeldeTix.Activation
{
	/// <summary>
	/// Feedback activation manager.  Represents the current activation status for the installed
	/// application.  Makes it possible to determine whether a particular feedback class is enabled
	/// </summary>
	public interface IFeedbackActivationManager
	{
		/// <summary>
		/// Determines whether feedback class specified by <paramref name="feedbackClassName"/> is active in
		/// the current activation session 
		/// </summary>
		/// <returns><c>true</c> if feedback class is active; otherwise, <c>false</c>.</returns>
		/// <param name="feedbackClassName">Feedback class name to check</param>
		bool IsFeedbackClassActive (string feedbackClassName);

		/// <summary>
		/// Gets feedback class registry.
		/// </summary>
		/// <value>The feedback class registry.</value>
		IFeedbackClassRegistry FeedbackClassRegistry { get; }
	}
}
