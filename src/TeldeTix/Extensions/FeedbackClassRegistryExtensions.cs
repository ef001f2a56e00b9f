namespace TeldeTix.Extensions
{
	/// <summary>
	/// Lookups by name on any feedback class registry.
	/// </summary>
	public static class FeedbackClassRegistryExtensions
	{
		public static bool HasFeedbackClass(this IFeedbackClassRegistry registry, string feedbackClassName)
		{
			return registry.FindFeedbackClass(feedbackClassName) != null;
		}

		/// <summary>
		/// Null when the class is unknown or has no such channel.
		/// </summary>
		public static string GetPrimaryMeasurementId(this IFeedbackClassRegistry registry, FeedbackChannelHandle handle)
		{
			FeedbackClass feedbackClass = registry.FindFeedbackClass(handle.ClassName);
			if (feedbackClass == null || handle.ChannelNumber < 0 || handle.ChannelNumber >= feedbackClass.ChannelCount) return null;
			return feedbackClass.PrimaryMeasurementID;
		}
	}
}
