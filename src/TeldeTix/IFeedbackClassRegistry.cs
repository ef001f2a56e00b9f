namespace TeldeTix
{
	/// <summary>
	/// A registry of all feedback classes in a given version of the application
	/// </summary>
	public interface IFeedbackClassRegistry
	{
		/// <summary>
		/// Gets the default feedback class.  This is the first element in XML data documents.
		/// </summary>
		/// <value>The default feedback class.</value>
		FeedbackClass DefaultFeedbackClass { get; }

		/// <summary>
		/// Gets the number of attached (known) feedback classes
		/// </summary>
		/// <value>The number of attached (known) feedback classes</value>
		int FeedbackClassCount { get; }

		/// <summary>
		/// Whether the current registry instance has a given feedback class
		/// </summary>
		/// <param name="feedbackClass">Feedback class to look for</param>
		/// <returns>Whether the current instance has that feedback class</returns>
		bool HasFeedbackClass (FeedbackClass feedbackClass);

		/// <summary>
		/// Finds feedback class by name, in the current instance
		/// </summary>
		/// <param name="feedbackClassName">Feedback class name to find</param>
		/// <returns>A matching feedback class, or <c>null</c> if not found</returns>
		FeedbackClass FindFeedbackClass (string feedbackClassName);

		/// <summary>
		/// Valid indices are assumed to be 0 up to FeedbackClassCount minus one.
		/// </summary>
		FeedbackClass GetFeedbackClassAt (int index);
	}
}
